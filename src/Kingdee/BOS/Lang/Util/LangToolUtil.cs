using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// Whether the user holds the permission item that the bar item needs on the form; a bar
        /// item without one is always allowed.
        /// </summary>
        public static bool IsAuthorizePermission(Context ctx, string formId, string barItemKey)
        {
            string itemId;
            return !DbConst.BarItemKeyPerItemMap.TryGetValue(barItemKey.ToUpperInvariant(), out itemId)
                || PermissionServiceHelper.FuncPermissionAuth(ctx, new BusinessObject { Id = formId }, itemId).Passed;
        }

        /// <summary>
        /// Gives each saved translation to the grid's other rows with the same source text that are
        /// neither approved nor forbidden, saves them as translated and returns their grid indexes.
        /// </summary>
        public static List<int> BatchTran(Context ctx, BusinessInfo businessInfo, List<DynamicObject> savedRows, DynamicObjectCollection gridRows, string historyEntityKey)
        {
            List<int> indexes = new List<int>();
            foreach (DynamicObject saved in savedRows.Where(s => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(s["DestValue"])))
            {
                string dest = saved["DestValue"].ToString();
                List<DynamicObject> same = SameSourceRows(saved, gridRows, "A", "B").Where(r => Convert.ToString(r["DestValue"]) != dest).ToList();
                same.ForEach(r => r["DestValue"] = dest);
                new TranslateCommand(true, historyEntityKey).Execute(ctx, same, null);
                indexes.AddRange(same.Select(r => gridRows.IndexOf(r)));
            }
            return indexes;
        }

        /// <summary>
        /// Cancels the translation of the grid's other translated rows with the current row's
        /// source text.
        /// </summary>
        public static void BatchCancelTran(Context ctx, BusinessInfo businessInfo, DynamicObject current, DynamicObjectCollection gridRows, string historyEntityKey)
        {
            new CancelTranslateCommand(true, historyEntityKey).Execute(ctx, SameSourceRows(current, gridRows, "B").ToList(), null);
        }

        private static IEnumerable<DynamicObject> SameSourceRows(DynamicObject row, DynamicObjectCollection gridRows, params string[] documentStatus)
        {
            return gridRows.Where(r => r != row && Convert.ToString(r["SourceValue"]) == Convert.ToString(row["SourceValue"])
                && documentStatus.Contains(Convert.ToString(r["DocumentStatus"])) && Convert.ToString(r["InvalideStatus"]) != BillStatus.Forbid);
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

        /// <summary>
        /// Translated when every valid word has a translation, else translating. Only the stored
        /// words count, unless recomputeKeyItems asks for every text of the object.
        /// </summary>
        public static BOSEnums.Enu_MetaObjTransStatus GetTranslatedStatus(List<MetaDataMultiLangTransItem> items, bool recomputeKeyItems)
        {
            return items.Any(i => (recomputeKeyItems || i.WordPK > 0) && i.InValidStatus != BillStatus.Forbid && string.IsNullOrEmpty(i.DestValue))
                ? BOSEnums.Enu_MetaObjTransStatus.Translating : BOSEnums.Enu_MetaObjTransStatus.Translated;
        }

        /// <summary>
        /// Writes the stored translations of the form (or view) langContext.FormID, of its locale
        /// pair, into its metadata in the data centre of metaContext and saves it.
        /// </summary>
        public static void UpdateMetaDataItem(Context ctx, LangToolContext langContext, Context metaContext)
        {
            new MultiLangMetaDataProxy(ctx, langContext, metaContext).SaveTranslatedMetaData();
        }

        /// <summary>
        /// The same for an XML object of the model type.
        /// </summary>
        public static void UpdateXmlDataItem(Context ctx, LangToolContext langContext, Context metaContext, int modelTypeId)
        {
            new MultiLangXmlProxy(ctx, langContext, metaContext, modelTypeId).SaveTranslatedMetaData();
        }

        /// <summary>
        /// Offers the filter dialog the parent's stored fields that its layout shows.
        /// </summary>
        public static void InitFilterFieldList(IDynamicFormView filterView, LayoutInfo parentLayout, IEnumerable<Field> parentFields)
        {
            List<FilterField> fields = ((ICommonFilterModelService)filterView.Model).FilterObject.AllFilterFieldList;
            fields.Clear();
            foreach (Field field in parentFields.Where(f => !string.IsNullOrEmpty(f.FieldName)))
            {
                ControlAppearance appearance = parentLayout.GetAppearance(field.Key);
                if (appearance != null && appearance.Visible != 0)
                    fields.Add(new FilterField { Key = field.Key, Caption = field.Name, FieldName = field.FieldName });
            }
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
