using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang
{
    /// <summary>
    /// Translation permissions of users per data centre (T_LANG_FUNCPERMISSION).
    /// </summary>
    public static class LangSysManagerServiceHelper
    {
        /// <summary>
        /// The current user's permission rows for each data centre asked for, keyed "userId_dataCenterId".
        /// </summary>
        public static Dictionary<string, DynamicObjectCollection> GetPermissionInfo(Context ctx, List<string> dataCenterIds)
        {
            Dictionary<string, DynamicObjectCollection> result = new Dictionary<string, DynamicObjectCollection>();
            string sql = @"select FUSERID,FDATACENTERID,FOBJECTID,FSUBSYSID,FENABLE from T_LANG_FUNCPERMISSION
                           where FUSERID = @FUSERID and FDATACENTERID = @FDATACENTERID";
            foreach (string dataCenterId in dataCenterIds.Distinct())
            {
                result[string.Format("{0}_{1}", ctx.UserId, dataCenterId)] = DBServiceHelper.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text,
                    new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                    new SqlParam("@FDATACENTERID", KDDbType.String, dataCenterId));
            }
            return result;
        }

        /// <summary>
        /// The data centres the user works on: those of the audited, enabled schemes admitted to the
        /// user's organisation.
        /// </summary>
        public static List<string> GetDataCenters(Context ctx, int userId)
        {
            return DBServiceHelper.ExecuteDynamicObject(ctx, @"select distinct d.FDATACENTERID from t_bas_solutiondbid d
                inner join T_BAS_RESTEXTTRANFILTER s on s.FID = d.FID inner join t_bas_solutionorg o on o.FID = d.FID
                inner join T_SEC_USER u on u.FORGID = o.FORGID
                where u.FUSERID = @FUSERID and s.FDOCUMENTSTATUS = 'C' and s.FFORBIDSTATUS <> 'B'", null, null, CommandType.Text,
                new SqlParam("@FUSERID", KDDbType.Int64, userId)).Select(r => Convert.ToString(r["FDATACENTERID"])).ToList();
        }

        public static Dictionary<string, DynamicObjectCollection> GetDbObjTrees(Context ctx, int userId, List<string> dataCenterIds, int expandTo, DynamicObjectType entryType)
        {
            throw new NotImplementedException();
        }

        public static void ClearPermissionInfoForUsers(Context ctx, int userId, List<string> dataCenterIds)
        {
            throw new NotImplementedException();
        }

        public static void ProcessPermissionInfoForUsers(Context ctx, int userId, List<DynamicObject> itemRows)
        {
            throw new NotImplementedException();
        }
    }
}
