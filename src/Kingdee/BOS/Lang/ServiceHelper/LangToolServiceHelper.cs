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
            { "RESXMLDATAWORDSTRAN", new[] { "t_bas_resxmldatawordstran", ((int)LangEnums.ResSourceType.XmlItem).ToString(), "FOBJECTID" } }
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
                result.Columns.Add(column, column == "FMATCHRATE" ? typeof(int) : typeof(object));
            }
            string sourcePattern = filter["FSOURCEVALUE"], destPattern = filter["FDESTVALUE"];
            bool bySource = sourcePattern != "%";
            foreach (string resType in resTypes.Where(SearchStores.ContainsKey))
            {
                string[] store = SearchStores[resType];
                string sql = string.Format(@"select FID, FSOURCEVALUE, FDESTVALUE, FDOCUMENTSTATUS, FINVALIDESTATUS, FMODIFIERID, FMODIFYDATE, {1} as FSOURCE from {0}
where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST and isnull(FSOURCEVALUE, '') like @SV and isnull(FDESTVALUE, '') like @DV order by FID", store[0], store[2]);
                DataTable rows = DBServiceHelper.ExecuteDataSet(ctx, sql, new SqlParam("@SRC", KDDbType.Int32, int.Parse(sourceLocaleId)),
                    new SqlParam("@DEST", KDDbType.Int32, int.Parse(destLocaleId)), new SqlParam("@SV", KDDbType.String, sourcePattern),
                    new SqlParam("@DV", KDDbType.String, destPattern)).Tables[0];
                foreach (DataRow row in rows.Rows)
                {
                    string matched = Convert.ToString(row[bySource ? "FSOURCEVALUE" : "FDESTVALUE"]);
                    int searched = (bySource ? sourcePattern : destPattern).Trim('%').Length;
                    result.Rows.Add(matched.Length == 0 ? 100 : Math.Min(100, searched * 100 / matched.Length), row["FSOURCEVALUE"], row["FDESTVALUE"], row["FSOURCE"],
                        row["FID"], store[1], row["FDOCUMENTSTATUS"], row["FINVALIDESTATUS"], row["FMODIFIERID"], row["FMODIFYDATE"]);
                }
            }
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
            var charLib = new Dictionary<string, string>();
            foreach (var row in DBServiceHelper.ExecuteDynamicObject(ctx, "select FSOURCEVALUE, FDESTVALUE from T_BAS_CHARLIB where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST",
                null, null, CommandType.Text, new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId), new SqlParam("@DEST", KDDbType.Int32, destLocaleId)))
            {
                charLib[Convert.ToString(row["FSOURCEVALUE"])] = Convert.ToString(row["FDESTVALUE"]);
            }
            return charLib;
        }

        public static List<string> GetAllObjectIdsByType(Context ctx, Context metaCtx, LangEnums.ResSourceType resSourceType, int modelTypeId = 0)
        {
            throw new NotImplementedException();
        }

        public static void UpdateWordItemsStatusByObjectId(Context ctx, LangEnums.ResSourceType resSourceType, char status, string objectId, int modelTypeId = 0, bool byModelType = false)
        {
            throw new NotImplementedException();
        }

        public static int SynchroTopClass(Context ctx, Context metaCtx)
        {
            throw new NotImplementedException();
        }
    }
}
