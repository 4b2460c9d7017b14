/*
 * Builds the word statistics table. It first maps every object id and subsystem id to a top class,
 * using the chosen data centre or all of them. It then reads the valid words of both stores for
 * the locale pair and applies the group and type filters. Last, it writes one line per group and
 * type, a subtotal per group and a grand total. Each line is filled by AddLine from the same word
 * rows.
 */
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang.ServiceHelper.Report
{
    /// <summary>
    /// Data of the word statistics report: the valid words of the report's locale pair by group (code
    /// strings, form words) and type (the top class of the word's subsystem in the chosen data centre,
    /// or in any data centre), each group closed by a subtotal line and the whole by a total line.
    /// </summary>
    public class LangWordReportService : SysReportBaseService
    {
        /// <summary>
        /// Each filter value counts as empty when the custom filter is null or the field is blank.
        /// </summary>
        public override DataTable GetData(Context ctx, ReportParameter parameter)
        {
            // The index into this array is the FGROUP value of the query below: 0 for code
            // strings, 1 for form words. The group filter is matched against these captions.
            string[] groups = { ResManager.LoadKDString("程序提示语", "002073030013165", SubSystemType.BOS), ResManager.LoadKDString("界面翻译", "002073030013174", SubSystemType.BOS) };
            DynamicObject filter = parameter.CustomFilter;
            string dataCenterId = filter == null ? null : Convert.ToString(filter["DataCenterId_Filter"]);
            string group = filter == null ? null : Convert.ToString(filter["CATEGORY0_Filter"]);
            string type = filter == null ? null : Convert.ToString(filter["CATEGORY_Filter"]);
            // With no data centre chosen, every data centre takes part, both for the subsystem map
            // and for the object map.
            List<string> dataCenterIds = string.IsNullOrEmpty(dataCenterId) ? DataCenterServiceHelper.GetAllDataCenterList().Select(d => d.Id).ToList() : new List<string> { dataCenterId };
            var subSystems = LangWordReportFilterServiceHelper.GetSubSystems(ctx, dataCenterIds);
            var objects = new Dictionary<string, string>();
            foreach (Context dc in LangWordReportFilterServiceHelper.DataCenterContexts(ctx, dataCenterIds))
            {
                // Maps each form id to its subsystem. As with subsystems, the first data centre
                // that lists an object wins.
                foreach (var row in DBServiceHelper.ExecuteDynamicObject(dc, "select FID, FSUBSYSID from T_META_OBJECTTYPE"))
                {
                    if (!objects.ContainsKey(Convert.ToString(row["FID"]))) objects[Convert.ToString(row["FID"])] = Convert.ToString(row["FSUBSYSID"]);
                }
            }
            // A locale parameter of 0 drops that locale condition. Rows with invalid status 'B'
            // are left out of both stores.
            var words = DBServiceHelper.ExecuteDynamicObject(ctx, @"select 0 as FGROUP, FSUBSYSID as FKEY, FDOCUMENTSTATUS, FSOURCEWORDCOUNT from t_bas_restexttran
                where FINVALIDESTATUS <> 'B' and (@SRC = 0 or FSOURCELOCALEID = @SRC) and (@DEST = 0 or FDESTLOCALEID = @DEST)
                union all select 1, FOBJECTID, FDOCUMENTSTATUS, FSOURCEWORDCOUNT from t_bas_resmetadatawordstran
                where FINVALIDESTATUS <> 'B' and (@SRC = 0 or FSOURCELOCALEID = @SRC) and (@DEST = 0 or FDESTLOCALEID = @DEST)", null, null, CommandType.Text,
                new SqlParam("@SRC", KDDbType.Int32, LangTranReportService.LocaleOf(parameter, "SourceLocaleId")),
                new SqlParam("@DEST", KDDbType.Int32, LangTranReportService.LocaleOf(parameter, "DestLocaleId")));
            var lines = new List<KeyValuePair<KeyValuePair<int, string>, DynamicObject>>();
            foreach (DynamicObject word in words)
            {
                int g = Convert.ToInt32(word["FGROUP"]);
                string key = Convert.ToString(word["FKEY"]) ?? "", subSystem;
                // A form word's key is its object id, replaced here by the object's subsystem. An
                // object not found in the map gets an empty key.
                if (g == 1) key = objects.TryGetValue(key, out subSystem) ? subSystem : "";
                KeyValuePair<string, string> top;
                // A word without a known top class is dropped once a data centre or a type is
                // chosen. Otherwise it stays with a default pair, whose null name becomes the
                // empty type "".
                if (!subSystems.TryGetValue(key, out top) && (!string.IsNullOrEmpty(dataCenterId) || !string.IsNullOrEmpty(type))) continue;
                // && binds tighter than ||, so each filter is checked on its own. The group filter
                // compares captions, and the type filter compares top class ids.
                if (!string.IsNullOrEmpty(group) && group != groups[g] || !string.IsNullOrEmpty(type) && type != top.Key) continue;
                lines.Add(new KeyValuePair<KeyValuePair<int, string>, DynamicObject>(new KeyValuePair<int, string>(g, top.Value ?? ""), word));
            }
            var table = new DataTable();
            // The column order must match the value order of Rows.Add in AddLine.
            foreach (string column in new[] { "FCategory0", "FCategory" }) table.Columns.Add(column, typeof(string));
            foreach (string column in new[] { "FTotalCount", "FUnTranCount", "FTranCount", "FApproveCount", "FWordCount" }) table.Columns.Add(column, typeof(int));
            // Groups come out as code strings, then form words. Types inside a group keep the
            // order in which they are first met.
            foreach (var byGroup in lines.GroupBy(l => l.Key.Key).OrderBy(l => l.Key))
            {
                foreach (var byType in byGroup.GroupBy(l => l.Key.Value))
                {
                    AddLine(table, groups[byGroup.Key], byType.Key, byType.Select(l => l.Value));
                }
                AddLine(table, groups[byGroup.Key], ResManager.LoadKDString("小计", "002073030013156", SubSystemType.BOS), byGroup.Select(l => l.Value));
            }
            // The total line has an empty group. It still gets a row of zeros when no word passes
            // the filters.
            AddLine(table, "", ResManager.LoadKDString("总计", "002073030013159", SubSystemType.BOS), lines.Select(l => l.Value));
            return table;
        }

        private static void AddLine(DataTable table, string group, string type, IEnumerable<DynamicObject> words)
        {
            var list = words.ToList();
            Func<string, int> count = status => list.Count(w => Convert.ToString(w["FDOCUMENTSTATUS"]) == status);
            // Statuses A, B and C go to FUnTranCount, FTranCount and FApproveCount. For example,
            // words with statuses A, B, B and source counts 2, 5, 1 give 3, 1, 2, 0 and 8.
            table.Rows.Add(group, type, list.Count, count("A"), count("B"), count("C"), list.Sum(w => Convert.ToInt32(w["FSOURCEWORDCOUNT"])));
        }
    }
}
