/*
 * Builds the translation report in one query. The rows of the code-string, preset-data,
 * form-metadata and XML word stores are stacked, each tagged with a store order and a label, then
 * grouped per object and locale pair into counts by document status. LocaleOf turns the report's
 * custom parameters into the locale filters.
 */
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Data;

namespace Kingdee.BOS.Lang.ServiceHelper.Report
{
    /// <summary>
    /// Data of the translation report: per translated object and locale pair, its valid words by status.
    /// The report's SourceLocaleId/DestLocaleId, when given, keep only that pair.
    /// </summary>
    public class LangTranReportService : SysReportBaseService
    {
        public override DataTable GetData(Context ctx, ReportParameter parameter)
        {
            // Invalid words ('B') are left out, and a locale parameter of 0 means any locale.
            // Example: an object with ten valid words, three untranslated ('A'), five translated
            // ('B') and two approved ('C'), gives 10, 3, 5 and 2. FSEQ keeps the stores in their
            // listed order.
            string sql = @"select FObjectType, FObjectId, FSOURCELOCALEID as FSourceLocaleId, FDESTLOCALEID as FDestLocaleId, count(*) as FTotalCount,
                sum(case when FDOCUMENTSTATUS = 'A' then 1 else 0 end) as FUnTranCount, sum(case when FDOCUMENTSTATUS = 'B' then 1 else 0 end) as FTranCount,
                sum(case when FDOCUMENTSTATUS = 'C' then 1 else 0 end) as FApproveCount from (
                select 1 as FSEQ, @CODE as FObjectType, FSUBSYSID as FObjectId, FSOURCELOCALEID, FDESTLOCALEID, FDOCUMENTSTATUS, FINVALIDESTATUS from t_bas_restexttran
                union all select 2, @INIT, cast(FTABLEID as text), FSOURCELOCALEID, FDESTLOCALEID, FDOCUMENTSTATUS, FINVALIDESTATUS from t_bas_resinitdataitemtran
                union all select 3, @META, FOBJECTID, FSOURCELOCALEID, FDESTLOCALEID, FDOCUMENTSTATUS, FINVALIDESTATUS from t_bas_resmetadatawordstran
                union all select 4, @XML, FOBJECTID, FSOURCELOCALEID, FDESTLOCALEID, FDOCUMENTSTATUS, FINVALIDESTATUS from t_bas_resxmldatawordstran) t
                where FINVALIDESTATUS <> 'B' and (@SRC = 0 or FSOURCELOCALEID = @SRC) and (@DEST = 0 or FDESTLOCALEID = @DEST)
                group by FSEQ, FObjectType, FObjectId, FSOURCELOCALEID, FDESTLOCALEID order by FSEQ, FObjectId, FSOURCELOCALEID, FDESTLOCALEID";
            return DBServiceHelper.ExecuteDataSet(ctx, sql,
                new SqlParam("@CODE", KDDbType.String, "程序提示语"), new SqlParam("@INIT", KDDbType.String, "预置数据"),
                new SqlParam("@META", KDDbType.String, "界面元数据"), new SqlParam("@XML", KDDbType.String, "XML数据"),
                new SqlParam("@SRC", KDDbType.Int32, LocaleOf(parameter, "SourceLocaleId")), new SqlParam("@DEST", KDDbType.Int32, LocaleOf(parameter, "DestLocaleId"))).Tables[0];
        }

        /// <summary>
        /// The locale id the report was opened with, 0 when none.
        /// </summary>
        internal static int LocaleOf(ReportParameter parameter, string key)
        {
            object value;
            // A missing parameter map, a missing key or a null value gives 0, so that side is not
            // filtered; other values go through Convert.ToInt32.
            return parameter.CustomParams != null && parameter.CustomParams.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value) : 0;
        }
    }
}
