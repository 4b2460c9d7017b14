using Kingdee.BOS.Orm.DataEntity;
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
        public static bool DeleteCommonWords(Context ctx, List<DynamicObject> words)
        {
            throw new NotImplementedException();
        }

        public static bool DeleteDomainWords(Context ctx, List<DynamicObject> words)
        {
            throw new NotImplementedException();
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

        public static DataTable GetCommonBankWord(Context ctx, string sourceLocaleId, string destLocaleId)
        {
            throw new NotImplementedException();
        }

        public static DataTable GetDomainBankWord(Context ctx, string sourceLocaleId, string destLocaleId, string topClassId)
        {
            throw new NotImplementedException();
        }

        public static DataTable GetObject(Context metaCtx, string objectId)
        {
            throw new NotImplementedException();
        }

        public static void UpdateMedadataVersion(Context metaCtx, string formId, string oldVersion)
        {
            throw new NotImplementedException();
        }
    }
}
