using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Helpers shared by the translation containers, editors and batch jobs.
    /// </summary>
    public static class LangToolUtil
    {
        /// <summary>
        /// Model-type id → table of the XML objects of that type (the table has a "_L" companion with the names).
        /// </summary>
        public static Dictionary<int, string> GetModelTypeTables()
        {
            return new Dictionary<int, string>()
            {
                {790, "T_META_CONVERTRULE"},
                {770, "T_BF_PROCDEF"},
                {780, "T_BF_WRITEBACKRULE"},
                {760, "T_BF_DEFVERSION"},
            };
        }

        /// <summary>
        /// Runs the action for the given data centre; the context travels with each call, so it runs as is.
        /// </summary>
        public static void DoContextAction(Context ctx, Action action)
        {
            action();
        }

        public static bool IsAuthorizePermission(Context ctx, string formId, string barItemKey)
        {
            throw new NotImplementedException();
        }

        public static List<int> BatchTran(Context ctx, BusinessInfo businessInfo, List<DynamicObject> savedRows, DynamicObjectCollection gridRows, string historyEntityKey)
        {
            throw new NotImplementedException();
        }

        public static void BatchCancelTran(Context ctx, BusinessInfo businessInfo, DynamicObject current, DynamicObjectCollection gridRows, string historyEntityKey)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The user as a base-data object, for user fields such as ModifierId.
        /// </summary>
        public static DynamicObject GetUserData(Context ctx, long userId)
        {
            FormMetadata metaData = CacheManagerHelper.GetFormMetaData(ctx, "SEC_User");
            return BusinessDataServiceHelper.LoadSingle(ctx, (object)userId, metaData.BusinessInfo.GetDynamicObjectType(), null);
        }

        public static DynamicObject GetUserData(Context ctx, string userId)
        {
            return GetUserData(ctx, long.Parse(userId));
        }

        public static BOSEnums.Enu_MetaObjTransStatus GetTranslatedStatus(List<MetaDataMultiLangTransItem> items, bool recomputeKeyItems)
        {
            throw new NotImplementedException();
        }

        public static void UpdateMetaDataItem(Context ctx, LangToolContext langContext, Context metaContext)
        {
            throw new NotImplementedException();
        }

        public static void UpdateXmlDataItem(Context ctx, LangToolContext langContext, Context metaContext, int modelTypeId)
        {
            throw new NotImplementedException();
        }

        public static void InitFilterFieldList(IDynamicFormView filterView, LayoutInfo parentLayout, IEnumerable<Field> parentFields)
        {
            throw new NotImplementedException();
        }

        public static Dictionary<LangEnums.ResSourceType, string> GetResSourceTypeFormIdDictionary()
        {
            throw new NotImplementedException();
        }

        public static void SyncCurSelectRow(IDynamicFormView view, string entityKey, AbstractDynamicObjectFilter filter, string keyPropertyName)
        {
            throw new NotImplementedException();
        }

        public static void SaveOperateDataMeta(Context ctx, LangToolContext langContext, LangEnums.ResSourceType resSourceType, IEnumerable<DynamicObject> rows)
        {
            throw new NotImplementedException();
        }
    }
}
