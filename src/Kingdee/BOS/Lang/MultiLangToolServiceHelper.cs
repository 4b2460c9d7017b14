using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang
{
    /// <summary>
    /// Word banks, code-string and preset-data translation, and metadata lookups of the translation tool.
    /// </summary>
    public static class MultiLangToolServiceHelper
    {
        /// <summary>
        /// Deletes the stored entries and their history; false when none of them was stored.
        /// </summary>
        public static bool DeleteCommonWords(Context ctx, List<DynamicObject> words)
        {
            return DeleteWords(ctx, DbConst.ResCommonWordsTable, words);
        }

        public static bool DeleteDomainWords(Context ctx, List<DynamicObject> words)
        {
            return DeleteWords(ctx, DbConst.ResDomainWordsTable, words);
        }

        private static bool DeleteWords(Context ctx, string table, List<DynamicObject> words)
        {
            int count = 0;
            foreach (DynamicObject word in words)
            {
                List<SqlParam> ps = new List<SqlParam> { new SqlParam("@ID", KDDbType.Int64, Convert.ToInt64(word["Id"] ?? 0)) };
                DBServiceHelper.Execute(ctx, "delete from " + table + "_his where FID = @ID", ps);
                count += DBServiceHelper.Execute(ctx, "delete from " + table + " where FID = @ID", ps);
            }
            return count > 0;
        }

        /// <summary>
        /// Translates the subsystem's untranslated, valid code strings whose source text the common bank
        /// holds (approved); returns how many.
        /// </summary>
        public static int TranCodeStringFromCommonWordBank(Context ctx, string sourceLocaleId, string destLocaleId, string subSystemId)
        {
            return TranFromBank(ctx, DbConst.ResTextTranTable, MulLangGetDataServiceHelper.GetTranlateItemData_ForCodeTip2(ctx, subSystemId, int.Parse(sourceLocaleId), int.Parse(destLocaleId), null),
                GetCommonBankWord(ctx, sourceLocaleId, destLocaleId), "FSUBSYSID", "FRESFILEID");
        }

        /// <summary>
        /// The same from the domain bank's words of the top class.
        /// </summary>
        public static int TranCodeStringFromDomainWordBank(Context ctx, string sourceLocaleId, string destLocaleId, string subSystemId, string topClassId)
        {
            return TranFromBank(ctx, DbConst.ResTextTranTable, MulLangGetDataServiceHelper.GetTranlateItemData_ForCodeTip2(ctx, subSystemId, int.Parse(sourceLocaleId), int.Parse(destLocaleId), null),
                GetDomainBankWord(ctx, sourceLocaleId, destLocaleId, topClassId), "FSUBSYSID", "FRESFILEID");
        }

        /// <summary>
        /// The subsystems that have code strings (FID, FNAME); the top class of each is kept in DbConst.TopClassID.
        /// </summary>
        public static DataTable GetCodeStringSubSystemData(Context ctx)
        {
            DataTable dt = DBServiceHelper.ExecuteDataSet(ctx, @"select i.FSUBSYSID as FID, isnull(l.FNAME, i.FSUBSYSID) as FNAME, s.FTOPCLASSID
from (select distinct FSUBSYSID from t_bas_restextitem) i left join T_META_SUBSYSTEM s on s.FID = i.FSUBSYSID
left join T_META_SUBSYSTEM_L l on l.FID = i.FSUBSYSID and l.FLOCALEID = @L order by isnull(s.FSEQ, 0), i.FSUBSYSID", new SqlParam("@L", KDDbType.Int32, ctx.UserLocale.LCID)).Tables[0];
            lock (DbConst.TopClassID)
            {
                foreach (DataRow row in dt.Rows)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(row["FTOPCLASSID"])))
                        DbConst.TopClassID[row["FID"].ToString()] = row["FTOPCLASSID"].ToString();
                }
            }
            return dt;
        }

        /// <summary>
        /// Translates the untranslated, valid words of a registered column (node "tableId-fieldId", or "0"
        /// for all) from the common bank; returns how many.
        /// </summary>
        public static int TranInitDataFromCommonWordBank(Context ctx, string sourceLocaleId, string destLocaleId, string nodeId)
        {
            return TranFromBank(ctx, DbConst.ResInitDataItemTran, MulLangGetDataServiceHelper.GetTranlateItemData_ForInitData(ctx, nodeId, int.Parse(sourceLocaleId), int.Parse(destLocaleId)),
                GetCommonBankWord(ctx, sourceLocaleId, destLocaleId), "FTABLEID", "FFIELDID");
        }

        /// <summary>
        /// Gives each untranslated, valid word the bank's translation of its source text: its translation row
        /// is updated, or written when it has none (with the word's own columns), as translated, with a history line.
        /// </summary>
        private static int TranFromBank(Context ctx, string table, DynamicObjectCollection words, DataTable bank, params string[] wordColumns)
        {
            Dictionary<string, string> bankWords = new Dictionary<string, string>();
            foreach (DataRow row in bank.Rows)
            {
                string source = Convert.ToString(row["FSOURCEVALUE"]);
                if (!bankWords.ContainsKey(source)) bankWords[source] = Convert.ToString(row["FDESTVALUE"]);
            }
            int count = 0;
            foreach (DynamicObject word in words)
            {
                string dest;
                if (Convert.ToString(word["FDOCUMENTSTATUS"]) != "A" || Convert.ToString(word["FINVALIDESTATUS"]) == "B" || !string.IsNullOrWhiteSpace(Convert.ToString(word["FDESTVALUE"]))
                    || !bankWords.TryGetValue(Convert.ToString(word["FSOURCEVALUE"]), out dest))
                    continue;
                long id = Convert.ToInt64(word["FTRANID"] ?? 0L);
                List<SqlParam> ps = new List<SqlParam>
                {
                    new SqlParam("@V", KDDbType.String, dest), new SqlParam("@U", KDDbType.Int64, ctx.UserId), new SqlParam("@D", KDDbType.DateTime, DateTime.Now),
                    new SqlParam("@DC", KDDbType.Int32, WordHelper.Instance.ComputeWordsCount(dest, Convert.ToInt32(word["FDESTLOCALEID"]))),
                    new SqlParam("@SV", KDDbType.String, word["FSOURCEVALUE"]), new SqlParam("@SE", KDDbType.String, word["FSOURCEENTRYID"]), new SqlParam("@BN", KDDbType.String, word["FBILLNO"]),
                    new SqlParam("@SL", KDDbType.Int32, word["FSOURCELOCALEID"]), new SqlParam("@DL", KDDbType.Int32, word["FDESTLOCALEID"]),
                    new SqlParam("@SC", KDDbType.Int32, WordHelper.Instance.ComputeWordsCount(Convert.ToString(word["FSOURCEVALUE"]), Convert.ToInt32(word["FSOURCELOCALEID"])))
                };
                ps.AddRange(wordColumns.Select((c, i) => new SqlParam("@W" + i, KDDbType.Object, word[c])));
                if (id == 0)
                {
                    id = LangToolUtil.NextId(ctx, table);
                    ps.Add(new SqlParam("@ID", KDDbType.Int64, id));
                    DBServiceHelper.Execute(ctx, string.Format(@"insert into {0} (FID, FBILLNO, FSOURCEENTRYID, FSOURCELOCALEID, FDESTLOCALEID, FSOURCEVALUE, FDESTVALUE, FDOCUMENTSTATUS,
FINVALIDESTATUS, FSOURCEWORDCOUNT, FDESTWORDCOUNT, FCREATORID, FCREATEDATE, FMODIFIERID, FMODIFYDATE, {1}) values (@ID, @BN, @SE, @SL, @DL, @SV, @V, 'B', 'A', @SC, @DC, @U, @D, @U, @D, {2})",
                        table, string.Join(", ", wordColumns), string.Join(", ", wordColumns.Select((c, i) => "@W" + i))), ps);
                }
                else
                {
                    ps.Add(new SqlParam("@ID", KDDbType.Int64, id));
                    DBServiceHelper.Execute(ctx, "update " + table + " set FDESTVALUE = @V, FDOCUMENTSTATUS = 'B', FDESTWORDCOUNT = @DC, FMODIFIERID = @U, FMODIFYDATE = @D where FID = @ID", ps);
                }
                ps.Add(new SqlParam("@H", KDDbType.String, ResManager.LoadKDString("自动翻译为：", "002073030013141", SubSystemType.MFG) + dest));
                DBServiceHelper.Execute(ctx, "insert into " + table + "_his (FID, FMODDATE, FMODUSERID, FMODTEXT) values (@ID, @D, @U, @H)", ps);
                count++;
            }
            return count;
        }

        /// <summary>
        /// The id of a table of the database: its registered id (t_bas_restable), else the next free one;
        /// 0 when the database has no such table.
        /// </summary>
        public static int GetTableID(Context ctx, string tableName)
        {
            return DBServiceHelper.IsExistTable(ctx, tableName) ? GetRegisteredTableID(ctx, tableName) : 0;
        }

        internal static int GetRegisteredTableID(Context ctx, string tableName)
        {
            return Convert.ToInt32(DBServiceHelper.ExecuteDataSet(ctx, "select isnull((select FTABLEID from t_bas_restable where FTABLENAME = @T collate nocase), (select isnull(max(FTABLEID), 0) + 1 from t_bas_restable))",
                new SqlParam("@T", KDDbType.String, tableName)).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// The column's position (from 1) in the table; 0 when the table has no such column.
        /// </summary>
        public static int GetFieldID(Context ctx, string fieldName, string tableName)
        {
            return DBServiceHelper.GetTableColumns(ctx, tableName).Rows.Cast<DataRow>().ToList().FindIndex(c => StringComparer.OrdinalIgnoreCase.Equals(c["name"], fieldName)) + 1;
        }

        /// <summary>
        /// Approved, valid words of the common bank for the locale pair (FSOURCEVALUE, FDESTVALUE,
        /// with their translator FMODIFIERID and date FMODIFYDATE).
        /// </summary>
        public static DataTable GetCommonBankWord(Context ctx, string sourceLocaleId, string destLocaleId)
        {
            return GetBankWords(ctx, DbConst.ResCommonWordsTable, sourceLocaleId, destLocaleId, "", null);
        }

        /// <summary>
        /// The same from the domain bank, for one top class.
        /// </summary>
        public static DataTable GetDomainBankWord(Context ctx, string sourceLocaleId, string destLocaleId, string topClassId)
        {
            return GetBankWords(ctx, DbConst.ResDomainWordsTable, sourceLocaleId, destLocaleId, " and FTOPCLASSID = @T", topClassId);
        }

        private static DataTable GetBankWords(Context ctx, string table, string sourceLocaleId, string destLocaleId, string condition, string topClassId)
        {
            string sql = string.Format(@"select FSOURCEVALUE, FDESTVALUE, FMODIFIERID, FMODIFYDATE from {0} where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST
and FDOCUMENTSTATUS = 'C' and FINVALIDESTATUS = 'A'{1} order by FID", table, condition);
            return DBServiceHelper.ExecuteDataSet(ctx, sql, new SqlParam("@SRC", KDDbType.Int32, int.Parse(sourceLocaleId)),
                new SqlParam("@DEST", KDDbType.Int32, int.Parse(destLocaleId)), new SqlParam("@T", KDDbType.String, topClassId ?? "")).Tables[0];
        }

        /// <summary>
        /// Name (in the user's locale) and subsystem (FName, fsubsystemid) of a business object of
        /// the data centre; an XML object gives its model type as subsystem.
        /// </summary>
        public static DataTable GetObject(Context metaCtx, string objectId)
        {
            SqlParam[] ps = { new SqlParam("@ID", KDDbType.String, objectId), new SqlParam("@L", KDDbType.Int32, metaCtx.UserLocale.LCID) };
            DataTable table = DBServiceHelper.ExecuteDataSet(metaCtx, @"select t1.FID, t2.FNAME as FName, t3.FID as fsubsystemid from T_META_OBJECTTYPE t1
left join T_META_OBJECTTYPE_L t2 on t1.FID = t2.FID and t2.FLOCALEID = @L left join T_META_SUBSYSTEM t3 on t1.FSUBSYSID = t3.FID where t1.FID = @ID", ps).Tables[0];
            foreach (string xmlTable in LangToolUtil.GetModelTypeTables().Values)
            {
                if (table.Rows.Count > 0) break;
                table = DBServiceHelper.ExecuteDataSet(metaCtx, string.Format(@"select t1.FID, t2.FNAME as FName, t1.FMODELTYPEID as fsubsystemid from {0} t1
left join {0}_L t2 on t1.FID = t2.FID and t2.FLOCALEID = @L where t1.FID = @ID", xmlTable), ps).Tables[0];
            }
            return table;
        }

        /// <summary>
        /// Gives the form (or view) a new version, unless it changed since oldVersion was read, and
        /// drops its cached layout so it is built again.
        /// </summary>
        public static void UpdateMedadataVersion(Context metaCtx, string formId, string oldVersion)
        {
            List<SqlParam> ps = new List<SqlParam> { new SqlParam("@ID", KDDbType.String, formId), new SqlParam("@OLD", KDDbType.String, oldVersion ?? ""),
                new SqlParam("@NEW", KDDbType.String, Guid.NewGuid().ToString()) };
            foreach (string table in new[] { "T_META_OBJECTTYPE", "T_META_OBJECTTYPEVIEW" })
            {
                DBServiceHelper.Execute(metaCtx, "update " + table + " set FVERSION = @NEW where FID = @ID and isnull(FVERSION, '') = @OLD", ps);
            }
            DBServiceHelper.Execute(metaCtx, "delete from t_Meta_ObjectTypeCache where FID = @ID", ps);
        }
    }
}
