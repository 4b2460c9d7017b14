/*
 * Answers the translation platform's lookups over its word stores: a pattern search across the
 * stores named in SearchStores, ranked by match rate, the character library of a locale pair, the
 * objects that own words in the metadata or XML store, a bulk change of those words' valid status,
 * and a copy of top classes and subsystems from a data-centre context. Each method runs its own
 * queries through DBServiceHelper and keeps no state between calls. SearchStores is only read.
 * AutoTransToCHT hands the character library built here to KDTransTool before it converts words.
 */
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.ServiceHelper;
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Search, word status and character library of the translation platform.
    /// </summary>
    public static class LangToolServiceHelper
    {
        /// <summary>
        /// Resource type the search names → store table, result type code (LangEnums.ResSourceType)
        /// and the column that tells where an entry lives.
        /// </summary>
        private static readonly Dictionary<string, string[]> SearchStores = new Dictionary<string, string[]>
        {
            { "RESTEXTTRAN", new[] { DbConst.ResTextTranTable, ((int)LangEnums.ResSourceType.CodeString).ToString(), "FRESFILEID" } },
            { "RESINITDATAITEMTRAN", new[] { DbConst.ResInitDataItemTran, ((int)LangEnums.ResSourceType.InitData).ToString(), "FTABLEID" } },
            { "RESMETADATAWORDSTRAN", new[] { DbConst.ResMetadataWordsTran, ((int)LangEnums.ResSourceType.Metadata).ToString(), "FOBJECTID" } },
            { "RESCOMMONWORDS", new[] { DbConst.ResCommonWordsTable, ((int)LangEnums.ResSourceType.CommonWord).ToString(), "FBILLNO" } },
            { "RESDOMAINWORDS", new[] { DbConst.ResDomainWordsTable, ((int)LangEnums.ResSourceType.Domain).ToString(), "FSUBSYSID" } },
            { "RESXMLDATAWORDSTRAN", new[] { DbConst.ResXmlDataWordsTran, ((int)LangEnums.ResSourceType.XmlItem).ToString(), "FOBJECTID" } }
        };

        /// <summary>
        /// Entries of the locale pair in the chosen stores whose source and target texts are like
        /// the filter's patterns ("%" matches any text), best match first: FMATCHRATE is the share
        /// (in percent) of the matched text that the searched text covers.
        /// </summary>
        public static DataTable GetSearchData(Context ctx, Dictionary<string, string> filter, string sourceLocaleId, string destLocaleId, List<string> resTypes)
        {
            DataTable result = new DataTable();
            foreach (string column in new[] { "FMATCHRATE", "FSOURCEVALUE", "FDESTVALUE", "FSource", "FTranID", "FType", "FDOCUMENTSTATUS", "FINVALIDESTATUS", "FMODIFIERID", "FMODIFYDATE" })
            {
                // FMATCHRATE is typed int because the sort below reads it with an (int) cast;
                // every other column takes the store's value as it is.
                result.Columns.Add(column, column == "FMATCHRATE" ? typeof(int) : typeof(object));
            }
            // Both keys must be in the filter, or the dictionary indexer throws; each pattern goes
            // to LIKE unchanged, so "%" alone matches every text.
            string sourcePattern = filter["FSOURCEVALUE"], destPattern = filter["FDESTVALUE"];
            // The rate is measured on the source text unless the source pattern holds nothing but
            // "%"; in that case the destination pattern and text are used.
            bool bySource = sourcePattern.Trim('%') != "";
            // Types with no entry in SearchStores are skipped without error, and stores are read
            // in the order of resTypes.
            foreach (string resType in resTypes.Where(SearchStores.ContainsKey))
            {
                string[] store = SearchStores[resType];
                // store[0] is the table and store[2] the column returned as FSOURCE, both taken
                // from the fixed map; the locales and patterns are parameters, and each store's
                // rows come in FID order.
                string sql = string.Format(@"select FID, FSOURCEVALUE, FDESTVALUE, FDOCUMENTSTATUS, FINVALIDESTATUS, FMODIFIERID, FMODIFYDATE, {1} as FSOURCE from {0}
where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST and isnull(FSOURCEVALUE, '') like @SV and isnull(FDESTVALUE, '') like @DV order by FID", store[0], store[2]);
                // Locale ids arrive as text, and int.Parse throws on anything that is not a whole
                // number.
                DataTable rows = DBServiceHelper.ExecuteDataSet(ctx, sql, new SqlParam("@SRC", KDDbType.Int32, int.Parse(sourceLocaleId)),
                    new SqlParam("@DEST", KDDbType.Int32, int.Parse(destLocaleId)), new SqlParam("@SV", KDDbType.String, sourcePattern),
                    new SqlParam("@DV", KDDbType.String, destPattern)).Tables[0];
                foreach (DataRow row in rows.Rows)
                {
                    string matched = Convert.ToString(row[bySource ? "FSOURCEVALUE" : "FDESTVALUE"]);
                    int searched = (bySource ? sourcePattern : destPattern).Trim('%').Length;
                    // Example: the pattern "%abc%" trims to "abc" (3); the matched text "abcdef"
                    // (6) gives 3 * 100 / 6 = 50, and "abcd" gives 75 by integer division. Inner
                    // "%" signs still count, so "a%c" (3) on "ac" (2) gives 150, which Math.Min
                    // caps at 100. Empty matched text counts as 100.
                    result.Rows.Add(matched.Length == 0 ? 100 : Math.Min(100, searched * 100 / matched.Length), row["FSOURCEVALUE"], row["FDESTVALUE"], row["FSOURCE"],
                        row["FID"], store[1], row["FDOCUMENTSTATUS"], row["FINVALIDESTATUS"], row["FMODIFIERID"], row["FMODIFYDATE"]);
                }
            }
            // The clone carries the columns only; OrderByDescending is stable, so rows of equal
            // rate keep the order of resTypes and then FID.
            DataTable sorted = result.Clone();
            foreach (DataRow row in result.Rows.Cast<DataRow>().OrderByDescending(r => (int)r["FMATCHRATE"]))
            {
                sorted.ImportRow(row);
            }
            return sorted;
        }

        /// <summary>
        /// The character library of the locale pair (T_BAS_CHARLIB): each source character or word to its target form.
        /// </summary>
        public static Dictionary<string, string> InitDbWordCharLibInstance(Context ctx, int sourceLocaleId, int destLocaleId)
        {
            // A source value that occurs in more than one row keeps the target of the last row
            // read.
            var charLib = new Dictionary<string, string>();
            foreach (var row in DBServiceHelper.ExecuteDynamicObject(ctx, "select FSOURCEVALUE, FDESTVALUE from T_BAS_CHARLIB where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST",
                null, null, CommandType.Text, new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId), new SqlParam("@DEST", KDDbType.Int32, destLocaleId)))
            {
                charLib[Convert.ToString(row["FSOURCEVALUE"])] = Convert.ToString(row["FDESTVALUE"]);
            }
            return charLib;
        }

        /// <summary>
        /// The objects that have words in the store of the type (forms: not the data centre's views; XML:
        /// of the model type).
        /// </summary>
        public static List<string> GetAllObjectIdsByType(Context ctx, Context metaCtx, LangEnums.ResSourceType resSourceType, int modelTypeId = 0)
        {
            // For XML the store is filtered by model type; for any other type @M is still passed,
            // but the SQL does not use it.
            bool xml = resSourceType == LangEnums.ResSourceType.XmlItem;
            var ids = DBServiceHelper.ExecuteDynamicObject(ctx, string.Format("select distinct FOBJECTID from {0} where FOBJECTID is not null{1} order by FOBJECTID", StoreOf(resSourceType), xml ? " and FMODELTYPEID = @M" : ""),
                null, null, CommandType.Text, new SqlParam("@M", KDDbType.Int32, modelTypeId)).Select(r => Convert.ToString(r["FOBJECTID"])).ToList();
            // The query already returns distinct, sorted ids. The views of T_META_OBJECTTYPEVIEW
            // are taken out only for non-XML types and only when a data-centre context is given,
            // and RemoveAll keeps the sorted order.
            if (!xml && metaCtx != null)
            {
                var views = new HashSet<string>(DBServiceHelper.ExecuteDynamicObject(metaCtx, "select FID from T_META_OBJECTTYPEVIEW").Select(r => Convert.ToString(r["FID"])));
                ids.RemoveAll(views.Contains);
            }
            return ids;
        }

        /// <summary>
        /// Sets the valid status (FINVALIDESTATUS: 'A' valid, 'B' invalid) of all words of an object.
        /// </summary>
        public static void UpdateWordItemsStatusByObjectId(Context ctx, LangEnums.ResSourceType resSourceType, char status, string objectId, int modelTypeId = 0, bool byModelType = false)
        {
            // Every word of the object in the store is changed; byModelType alone decides whether
            // the model type narrows the update, whatever resSourceType is.
            DBServiceHelper.Execute(ctx, string.Format("update {0} set FINVALIDESTATUS = @S where FOBJECTID = @O{1}", StoreOf(resSourceType), byModelType ? " and FMODELTYPEID = @M" : ""),
                new List<SqlParam> { new SqlParam("@S", KDDbType.String, status.ToString()), new SqlParam("@O", KDDbType.String, objectId), new SqlParam("@M", KDDbType.Int32, modelTypeId) });
        }

        /// <summary>
        /// Every type other than XmlItem maps to the metadata words store, so code strings, preset
        /// data or bank types would also address it.
        /// </summary>
        private static string StoreOf(LangEnums.ResSourceType resSourceType)
        {
            return resSourceType == LangEnums.ResSourceType.XmlItem ? DbConst.ResXmlDataWordsTran : DbConst.ResMetadataWordsTran;
        }

        /// <summary>
        /// Copies the data centre's top classes and subsystems (with their names) that the translation
        /// platform lacks into it; returns the number of top classes and subsystems added.
        /// </summary>
        public static int SynchroTopClass(Context ctx, Context metaCtx)
        {
            // Without a data-centre context nothing is read or written.
            if (metaCtx == null)
            {
                return 0;
            }
            int count = 0;
            // Top classes are copied before subsystems, whose rows carry FTOPCLASSID.
            foreach (string table in new[] { "T_META_TOPCLASS", "T_META_SUBSYSTEM" })
            {
                string columns = table == "T_META_TOPCLASS" ? "FID, FNUMBER, FSEQ" : "FID, FNUMBER, FTOPCLASSID, FSEQ";
                // FIDs are compared as text, and only rows whose FID is absent from the platform
                // are copied, so a second run adds nothing for rows already there.
                var have = new HashSet<string>(DBServiceHelper.ExecuteDynamicObject(ctx, "select FID from " + table).Select(r => Convert.ToString(r["FID"])));
                foreach (var row in DBServiceHelper.ExecuteDynamicObject(metaCtx, string.Format("select {0} from {1}", columns, table)).Where(r => !have.Contains(Convert.ToString(r["FID"]))))
                {
                    // Each column becomes a parameter of the same name, e.g. FTOPCLASSID becomes
                    // @FTOPCLASSID, bound to the data centre's value for that row.
                    var names = columns.Split(',').Select(c => c.Trim()).ToList();
                    DBServiceHelper.Execute(ctx, string.Format("insert into {0}({1}) values({2})", table, columns, string.Join(", ", names.Select(n => "@" + n))),
                        names.Select(n => new SqlParam("@" + n, KDDbType.Object, row[n])).ToList());
                    // The names in every locale come from the _L table beside the main one and are
                    // inserted under the same FID.
                    foreach (var name in DBServiceHelper.ExecuteDynamicObject(metaCtx, string.Format("select FLOCALEID, FNAME from {0}_L where FID = @ID", table), null, null, CommandType.Text,
                        new SqlParam("@ID", KDDbType.String, Convert.ToString(row["FID"]))))
                    {
                        DBServiceHelper.Execute(ctx, string.Format("insert into {0}_L(FID, FLOCALEID, FNAME) values(@ID, @L, @N)", table), new List<SqlParam> {
                            new SqlParam("@ID", KDDbType.String, Convert.ToString(row["FID"])), new SqlParam("@L", KDDbType.Int32, name["FLOCALEID"]), new SqlParam("@N", KDDbType.String, name["FNAME"]) });
                    }
                    // Only main rows are counted, not name rows.
                    count++;
                }
            }
            return count;
        }
    }
}
