using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Word rows of code strings and preset data for a locale pair.
    /// </summary>
    public static class MulLangGetDataServiceHelper
    {
        /// <summary>
        /// The translation row's columns (FTRANID: its id, null while the word has none), for a source item "i"
        /// joined to its translation row "t"; a word without one reads as untranslated and valid.
        /// </summary>
        private const string TranColumns = @"t.FID as FTRANID, i.FVALUE as FSOURCEVALUE, t.FDESTVALUE, @SRC as FSOURCELOCALEID, @DEST as FDESTLOCALEID,
isnull(t.FDOCUMENTSTATUS, 'A') as FDOCUMENTSTATUS, isnull(t.FINVALIDESTATUS, 'A') as FINVALIDESTATUS, isnull(t.FINVALIDERID, 0) as FINVALIDERID, t.FINVALIDEDATE,
t.FSUBMITDATE, t.FDESCRIPTION, t.FMODIFIERID, t.FMODIFYDATE, t.FAPPROVERID, t.FAPPROVEDATE, t.FCREATORID, t.FCREATEDATE, t.FSOURCEWORDCOUNT, t.FDESTWORDCOUNT";

        internal const string CodeTipSql = "select " + TranColumns + @", i.FRESFILEID as FSOURCEENTRYID, isnull(t.FBILLNO, i.FRESFILEID) as FBILLNO, i.FSUBSYSID, i.FRESFILEID
from t_bas_restextitem i left join t_bas_restexttran t on t.FSOURCEENTRYID = i.FRESFILEID and t.FSOURCELOCALEID = @SRC and t.FDESTLOCALEID = @DEST
where i.FLOCALEID = @SRC";

        internal const string InitDataSql = "select " + TranColumns + @", cast(i.FID as text) as FSOURCEENTRYID, isnull(t.FBILLNO, printf('%06d', i.FID)) as FBILLNO, i.FTABLEID, i.FFIELDID
from t_bas_resinitdataitem i left join t_bas_resinitdataitemtran t on t.FSOURCEENTRYID = cast(i.FID as text) and t.FSOURCELOCALEID = @SRC and t.FDESTLOCALEID = @DEST
where i.FLOCALEID = @SRC";

        /// <summary>
        /// The subsystem's code strings in the source locale with their translations.
        /// </summary>
        public static DynamicObjectCollection GetTranlateItemData_ForCodeTip2(Context ctx, string subSystemId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            return Query(ctx, CodeTipSql + " and i.FSUBSYSID = @SUB", filter, sourceLocaleId, destLocaleId, new SqlParam("@SUB", KDDbType.String, subSystemId));
        }

        /// <summary>
        /// The code strings of the resource file fid with their translations (fresfileid, fsourcevalue,
        /// fdestvalue); the program's strings of every subsystem go into its one file.
        /// </summary>
        public static DynamicObjectCollection GetTranlateItemData_ForCodeTipNew(Context ctx, string fid, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            return Query(ctx, CodeTipSql, filter, sourceLocaleId, destLocaleId);
        }

        /// <summary>
        /// The words of a registered column (node "tableId-fieldId"), or of every column (node "0"), in the
        /// source locale with their translations.
        /// </summary>
        public static DynamicObjectCollection GetTranlateItemData_ForInitData(Context ctx, string nodeId, int sourceLocaleId, int destLocaleId, FilterParameter filter = null)
        {
            int tableId, fieldId;
            string sql = nodeId == "0" ? InitDataSql : InitDataSql + " and i.FTABLEID = @T and i.FFIELDID = @F";
            ParseNodeId(nodeId, out tableId, out fieldId);
            return Query(ctx, sql, filter, sourceLocaleId, destLocaleId, new SqlParam("@T", KDDbType.Int32, tableId), new SqlParam("@F", KDDbType.Int32, fieldId));
        }

        /// <summary>
        /// Splits a registered column's id "tableId-fieldId"; false (and zeros) for any other text.
        /// </summary>
        internal static bool ParseNodeId(string nodeId, out int tableId, out int fieldId)
        {
            string[] parts = (nodeId ?? "").Split('-');
            fieldId = 0;
            return int.TryParse(parts[0], out tableId) & (parts.Length == 2 && int.TryParse(parts[1], out fieldId));
        }

        /// <summary>
        /// The rows in bill-number order; the filter's condition and sort are the filter dialog's, over the
        /// store's columns.
        /// </summary>
        private static DynamicObjectCollection Query(Context ctx, string sql, FilterParameter filter, int sourceLocaleId, int destLocaleId, params SqlParam[] more)
        {
            sql = "select * from (" + sql + ") q";
            if (filter != null && !string.IsNullOrWhiteSpace(filter.FilterString))
                sql += " where (" + filter.FilterString + ")";
            sql += " order by " + (filter != null && !string.IsNullOrWhiteSpace(filter.SortString) ? filter.SortString : "FBILLNO");
            List<SqlParam> ps = new List<SqlParam> { new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId), new SqlParam("@DEST", KDDbType.Int32, destLocaleId) };
            ps.AddRange(more);
            return DBServiceHelper.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, ps.ToArray());
        }
    }
}
