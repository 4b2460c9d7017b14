using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;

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

        public static int TranCodeStringFromCommonWordBank(Context ctx, string sourceLocaleId, string destLocaleId, string subSystemId)
        {
            throw new NotImplementedException();
        }

        public static int TranCodeStringFromDomainWordBank(Context ctx, string sourceLocaleId, string destLocaleId, string subSystemId, string topClassId)
        {
            throw new NotImplementedException();
        }

        public static DataTable GetCodeStringSubSystemData(Context ctx)
        {
            throw new NotImplementedException();
        }

        public static int TranInitDataFromCommonWordBank(Context ctx, string sourceLocaleId, string destLocaleId, string nodeId)
        {
            throw new NotImplementedException();
        }

        public static int GetTableID(Context ctx, string tableName)
        {
            throw new NotImplementedException();
        }

        public static int GetFieldID(Context ctx, string fieldName, string tableName)
        {
            throw new NotImplementedException();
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
                DBServiceHelper.Execute(metaCtx, "update " + table + " set FVERSION = @NEW where FID = @ID and ifnull(FVERSION, '') = @OLD", ps);
            }
            DBServiceHelper.Execute(metaCtx, "delete from t_Meta_ObjectTypeCache where FID = @ID", ps);
        }
    }
}
