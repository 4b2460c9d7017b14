using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Subsystems of a data centre, for the account-type output settings.
    /// </summary>
    public static class AcctTypeToSubSysSetServiceHelper
    {
        /// <summary>
        /// The data centre's top classes (fparentid "0"), each followed by its subsystems (fparentid: the top
        /// class): fkeyid, fparentid, fnumber, fname (in the user's locale). None for an unknown data centre.
        /// </summary>
        public static DynamicObjectCollection GetDbObjTree(Context ctx, string dataCenterId)
        {
            Context dcCtx = DataCenterService.GetDataCenterContextByID(dataCenterId);
            if (dcCtx == null)
                return new DynamicObjectCollection(new DynamicObjectType("QueryRow"));
            return DBServiceHelper.ExecuteDynamicObject(dcCtx, @"select fkeyid, fparentid, fnumber, fname from (
select c.FID as fkeyid, '0' as fparentid, c.FNUMBER as fnumber, l.FNAME as fname, c.FSEQ as s1, c.FID as s2, null as s3
from T_META_TOPCLASS c left join T_META_TOPCLASS_L l on l.FID = c.FID and l.FLOCALEID = @L
union all
select s.FID, s.FTOPCLASSID, s.FNUMBER, l.FNAME, c.FSEQ, c.FID, s.FSEQ
from T_META_SUBSYSTEM s join T_META_TOPCLASS c on c.FID = s.FTOPCLASSID left join T_META_SUBSYSTEM_L l on l.FID = s.FID and l.FLOCALEID = @L
) order by s1, s2, s3", null, null, System.Data.CommandType.Text, new SqlParam("@L", KDDbType.Int32, ctx.UserLocale.LCID));
        }
    }
}
