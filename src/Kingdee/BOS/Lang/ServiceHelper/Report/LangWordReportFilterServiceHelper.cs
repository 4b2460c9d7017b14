/*
 * Lists the filter choices of the word statistics report and maps subsystems to their top classes
 * across data centres. GetSubSystems runs one query per data centre and keeps the first row seen
 * for each subsystem id. It reads the top class names in the user's locale. GetTopClassNames turns
 * the distinct top classes into numbered enum items. DataCenterContexts opens the data centres
 * lazily for both of these and for the report service.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang.ServiceHelper.Report
{
    /// <summary>
    /// Choices of the word statistics report's filter.
    /// </summary>
    public static class LangWordReportFilterServiceHelper
    {
        /// <summary>
        /// The top classes of the subsystems of every data centre, one item a class id.
        /// </summary>
        public static List<EnumItem> GetTopClassNames(Context ctx)
        {
            var items = new List<EnumItem>();
            // A top class appears once for each subsystem under it, so grouping by its id and
            // keeping the first entry leaves one item per top class.
            foreach (var top in GetSubSystems(ctx, DataCenterServiceHelper.GetAllDataCenterList().Select(d => d.Id)).Values.GroupBy(t => t.Key).Select(g => g.First()))
            {
                // Seq counts from 1 in the order the items are added. The class id serves as both
                // Value and EnumId.
                items.Add(new EnumItem { Seq = items.Count + 1, Value = top.Key, EnumId = top.Key, Caption = new LocaleValue(top.Value, ctx.UserLocale.LCID) });
            }
            return items;
        }

        /// <summary>
        /// Subsystem id → (top class id, top class name) over the data centres; the first data centre naming a subsystem wins.
        /// </summary>
        internal static Dictionary<string, KeyValuePair<string, string>> GetSubSystems(Context ctx, IEnumerable<string> dataCenterIds)
        {
            var result = new Dictionary<string, KeyValuePair<string, string>>();
            foreach (Context dc in DataCenterContexts(ctx, dataCenterIds))
            {
                // The left join keeps a top class that has no name in the user's locale. The order
                // by puts the rows in top-class sequence, then subsystem sequence.
                foreach (var row in DBServiceHelper.ExecuteDynamicObject(dc, @"select s.FID, t.FID as FTOPCLASSID, l.FNAME from T_META_SUBSYSTEM s
                    inner join T_META_TOPCLASS t on t.FID = s.FTOPCLASSID left join T_META_TOPCLASS_L l on l.FID = t.FID and l.FLOCALEID = @LCID
                    order by t.FSEQ, s.FSEQ", null, null, CommandType.Text, new SqlParam("@LCID", KDDbType.Int32, ctx.UserLocale.LCID)))
                {
                    string id = Convert.ToString(row["FID"]);
                    // Only the first data centre that names a subsystem sets its entry, so later
                    // data centres never overwrite it.
                    if (!result.ContainsKey(id))
                    {
                        result[id] = new KeyValuePair<string, string>(Convert.ToString(row["FTOPCLASSID"]), Convert.ToString(row["FNAME"]));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A lazy iterator: each context is looked up only as the caller enumerates. Ids whose
        /// context lookup returns null are skipped silently.
        /// </summary>
        internal static IEnumerable<Context> DataCenterContexts(Context ctx, IEnumerable<string> dataCenterIds)
        {
            foreach (string id in dataCenterIds)
            {
                Context dc = DataCenterService.GetDataCenterContextByID(id);
                if (dc != null)
                {
                    // The returned context is given the caller's locale before any query runs on
                    // it.
                    dc.UserLocale = ctx.UserLocale;
                    yield return dc;
                }
            }
        }
    }
}
