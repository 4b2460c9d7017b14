using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System.Data;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Rows of the common and domain word banks for a locale pair.
    /// </summary>
    public static class MulLangGetWordsServiceHelper
    {
        public static DynamicObjectCollection GetWordsItemData_ForCommond(Context ctx, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            return GetWords(ctx, DbConst.ResCommonWordsTable, "", sourceLocaleId, destLocaleId, filter);
        }

        public static DynamicObjectCollection GetWordsItemData_ForDommain(Context ctx, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            return GetWords(ctx, DbConst.ResDomainWordsTable, ", FSUBSYSID, FTOPCLASSID", sourceLocaleId, destLocaleId, filter);
        }

        /// <summary>
        /// The bank's rows of the locale pair; the filter's condition and sort are the filter
        /// dialog's, over the bank's own columns.
        /// </summary>
        private static DynamicObjectCollection GetWords(Context ctx, string table, string columns, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            string sql = string.Format("select FID as FTRANID, FSOURCEENTRYID, FSOURCEVALUE, FDESTVALUE, FSOURCEID, FSOURCETYPE, FBILLNO{0} from {1} where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST", columns, table);
            if (filter != null && !string.IsNullOrWhiteSpace(filter.FilterString))
                sql += " and (" + filter.FilterString + ")";
            sql += " order by " + (filter != null && !string.IsNullOrWhiteSpace(filter.SortString) ? filter.SortString : "FBILLNO");
            return DBServiceHelper.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text,
                new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId), new SqlParam("@DEST", KDDbType.Int32, destLocaleId));
        }
    }
}
