using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Objects that translation permissions can name, per data centre.
    /// </summary>
    public static class LangPermissionServiceHelper
    {
        public static Dictionary<string, DynamicObjectCollection> GetAllPermissionObjsForDbs(Context ctx, List<string> dataCenterIds)
        {
            throw new NotImplementedException();
        }

        public static List<string> GetModelTypeAllObjsForDbs(Context ctx, Context metaCtx, int modelTypeId)
        {
            throw new NotImplementedException();
        }
    }
}
