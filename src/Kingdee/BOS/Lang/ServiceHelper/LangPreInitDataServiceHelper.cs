using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Preset-data tables registered for translation and their words.
    /// </summary>
    public static class LangPreInitDataServiceHelper
    {
        public static TreeNode GetInitDataRootNode(Context ctx, Context metaCtx, int sourceLocaleId, int destLocaleId, bool includeNotFinished, bool loadExistData, bool includeInvalid)
        {
            throw new NotImplementedException();
        }

        public static string GetTableInsertSqlList(Context ctx, Context metaCtx, string tableName, int sourceLocaleId, int destLocaleId)
        {
            throw new NotImplementedException();
        }

        public static int ExecuteInsertSqlList(Context ctx, Context metaCtx, string tableName, int sourceLocaleId, int destLocaleId)
        {
            throw new NotImplementedException();
        }

        public static DynamicObjectCollection GetInitTableAndColumn(Context ctx)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject GetInitTableAndColumn(Context ctx, string tableName, string fieldName)
        {
            throw new NotImplementedException();
        }

        public static void InsertInitWordItems(Context ctx, Context metaCtx, DynamicObject tableColumn)
        {
            throw new NotImplementedException();
        }

        public static int GetResTableFieldLength(Context metaCtx, string tableName, string fieldName)
        {
            throw new NotImplementedException();
        }

        public static IEnumerable<DynamicObject> GetInitDataTables(Context ctx, Context metaCtx, string likeName, bool onlyNotRegistered, DynamicObjectType rowType)
        {
            throw new NotImplementedException();
        }

        public static string AddResTableAndResFieldToMl(Context ctx, Context metaCtx, Dictionary<string, string> tableSubSystems)
        {
            throw new NotImplementedException();
        }
    }
}
