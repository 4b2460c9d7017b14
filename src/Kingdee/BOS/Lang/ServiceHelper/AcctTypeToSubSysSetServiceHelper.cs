using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Subsystems of a data centre, for the account-type output settings.
    /// </summary>
    public static class AcctTypeToSubSysSetServiceHelper
    {
        public static DynamicObjectCollection GetDbObjTree(Context ctx, string dataCenterId)
        {
            throw new NotImplementedException();
        }
    }
}
