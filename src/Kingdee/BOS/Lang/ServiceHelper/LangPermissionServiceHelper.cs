using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Objects that translation permissions can name, per data centre.
    /// </summary>
    public static class LangPermissionServiceHelper
    {
        /// <summary>
        /// Per data centre, the objects some user holds an enabled grant on (rows with "fobjectid").
        /// </summary>
        public static Dictionary<string, DynamicObjectCollection> GetAllPermissionObjsForDbs(Context ctx, List<string> dataCenterIds)
        {
            var result = new Dictionary<string, DynamicObjectCollection>();
            foreach (string dcId in dataCenterIds.Distinct())
            {
                result[dcId] = DBServiceHelper.ExecuteDynamicObject(ctx, "select distinct FOBJECTID fobjectid from T_LANG_FUNCPERMISSION where FDATACENTERID = @D and FENABLE = '1' order by FOBJECTID",
                    null, null, CommandType.Text, new SqlParam("@D", KDDbType.String, dcId));
            }
            return result;
        }

        /// <summary>
        /// The ids of the data centre's objects of an XML model type (the model type's table).
        /// </summary>
        public static List<string> GetModelTypeAllObjsForDbs(Context ctx, Context metaCtx, int modelTypeId)
        {
            string table;
            if (metaCtx == null || !LangToolUtil.GetModelTypeTables().TryGetValue(modelTypeId, out table))
            {
                return new List<string>();
            }
            return DBServiceHelper.ExecuteDynamicObject(metaCtx, string.Format("select FID from {0} order by FID", table)).Select(r => Convert.ToString(r["FID"])).ToList();
        }
    }
}
