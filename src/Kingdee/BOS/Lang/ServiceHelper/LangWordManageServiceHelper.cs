/*
 * Adds translated words to the common or the domain word bank as new bank bills. Both entry points
 * hand their words to Commit, which differs only in form, table and, for the domain bank, the top
 * class and subsystem. For each word, Commit checks that a translation exists and that the bank
 * does not already hold the source text for the locale pair (in the domain bank, within the top
 * class). It then builds the entry and saves it through BusinessDataServiceHelper.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Submission of words to the word banks.
    /// </summary>
    public static class LangWordManageServiceHelper
    {
        /// <summary>
        /// Adds the translated words to the common bank as translated entries; false when a word
        /// has no translation or the bank already holds its source text for the locale pair.
        /// </summary>
        public static bool CommitToCommonWordBank(Context ctx, List<DynamicObject> words, int resSourceType)
        {
            return Commit(ctx, FormIdConst.BOS_LangCommonWordsBill, DbConst.ResCommonWordsTable, words, resSourceType, null, null);
        }

        /// <summary>
        /// The same for the domain bank, under the top class and subsystem.
        /// </summary>
        internal static bool CommitToDomainWordBank(Context ctx, List<DynamicObject> words, int resSourceType, string topClassId, string subSystemId)
        {
            return Commit(ctx, FormIdConst.BOS_LangDomainWordsBill, DbConst.ResDomainWordsTable, words, resSourceType, topClassId, subSystemId);
        }

        private static bool Commit(Context ctx, string formId, string table, List<DynamicObject> words, int resSourceType, string topClassId, string subSystemId)
        {
            // Stays true for an empty list; a skipped word makes the result false, but the
            // remaining words are still committed.
            bool all = true;
            FormMetadata meta = CacheManagerHelper.GetFormMetaData(ctx, formId);
            foreach (DynamicObject word in words)
            {
                string source = Convert.ToString(word["SourceValue"]), dest = Convert.ToString(word["DestValue"]);
                // @T is always bound, but only the domain query reads it.
                SqlParam[] ps =
                {
                    new SqlParam("@SRC", KDDbType.Int32, Convert.ToInt32(word["SourceLocaleId"])), new SqlParam("@DEST", KDDbType.Int32, Convert.ToInt32(word["DestLocaleId"])),
                    new SqlParam("@V", KDDbType.String, source), new SqlParam("@T", KDDbType.String, topClassId ?? "")
                };
                string sql = string.Format("select count(*) from {0} where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST and FSOURCEVALUE = @V{1}", table, topClassId == null ? "" : " and FTOPCLASSID = @T");
                // A blank or whitespace-only translation, or any existing row with the same source
                // text, skips the word.
                if (string.IsNullOrWhiteSpace(dest) || Convert.ToInt32(DBServiceHelper.ExecuteDataSet(ctx, sql, ps).Tables[0].Rows[0][0]) > 0)
                {
                    all = false;
                    continue;
                }
                long next = LangToolUtil.NextId(ctx, table);
                DynamicObject entry = new DynamicObject(meta.BusinessInfo.GetDynamicObjectType());
                // Example: next 42 gives "CW000042" in the common bank and "DW000042" in the
                // domain bank; D6 pads to at least six digits and does not cut longer numbers.
                entry["BillNo"] = (topClassId == null ? "CW" : "DW") + next.ToString("D6");
                entry["SourceEntryId"] = word["SourceEntryId"];
                entry["SourceLocaleId"] = word["SourceLocaleId"];
                entry["DestLocaleId"] = word["DestLocaleId"];
                entry["SourceValue"] = source;
                entry["DestValue"] = dest;
                // The entry starts as translated ('B') and valid ('A').
                entry["DocumentStatus"] = "B";
                entry["InvalideStatus"] = "A";
                // Each side's word count uses that side's own locale.
                entry["SourceWordCount"] = WordHelper.Instance.ComputeWordsCount(source, Convert.ToInt32(word["SourceLocaleId"]));
                entry["DESTWORDCOUNT"] = WordHelper.Instance.ComputeWordsCount(dest, Convert.ToInt32(word["DestLocaleId"]));
                entry["CreatorId_Id"] = entry["ModifierId_Id"] = ctx.UserId;
                entry["CreateDate"] = entry["ModifyDate"] = DateTime.Now;
                entry["SourceType"] = resSourceType;
                // SourceId holds the id of the word the entry was taken from, and SourceType the
                // kind passed in.
                entry["SourceId"] = Convert.ToString(word["Id"]);
                if (topClassId != null)
                {
                    entry["TopClassId_Id"] = topClassId;
                    entry["SubSysId_Id"] = subSystemId;
                }
                BusinessDataServiceHelper.Save(ctx, entry);
            }
            return all;
        }
    }
}
