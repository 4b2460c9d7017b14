using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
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
using System.Data;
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
                // Counted as the grid counts an edited translation.
                same.ForEach(r =>
                {
                    r["DestValue"] = dest;
                    r["SourceWordCount"] = WordHelper.Instance.ComputeWordsCount(Convert.ToString(r["SourceValue"]), Convert.ToInt32(r["SourceLocaleId"]));
                    r["DESTWORDCOUNT"] = WordHelper.Instance.ComputeWordsCount(dest, Convert.ToInt32(r["DestLocaleId"]));
                });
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
            return BusinessDataServiceHelper.LoadSingle(ctx, userId, metaData.BusinessInfo.GetDynamicObjectType(), null);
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

        /// <summary>
        /// The bill form of each kind of store word (the upper-case names of the exception check are aliases).
        /// </summary>
        public static Dictionary<LangEnums.ResSourceType, string> GetResSourceTypeFormIdDictionary()
        {
            return new Dictionary<LangEnums.ResSourceType, string>
            {
                { LangEnums.ResSourceType.CodeString, FormIdConst.BOS_LangCodeStringTransBill },
                { LangEnums.ResSourceType.InitData, FormIdConst.BOS_LangInitDataTransBill },
                { LangEnums.ResSourceType.Metadata, FormIdConst.BOS_LangFormTransBill }
            };
        }

        /// <summary>
        /// Gives the translation of each chosen row (selected and kept by the filter) to the grid's
        /// other rows of the same key value and source text that are neither approved nor
        /// forbidden; the edits go through the model, so the view queues them for saving.
        /// </summary>
        public static void SyncCurSelectRow(IDynamicFormView view, string entityKey, AbstractDynamicObjectFilter filter, string keyPropertyName)
        {
            DynamicObjectCollection rows = view.Model.GetEntityDataObject(view.BusinessInfo.GetEntity(entityKey));
            foreach (DynamicObject chosen in view.GetControl<EntryGrid>(entityKey).GetSelectedRows().Where(i => i >= 0 && i < rows.Count).Select(i => rows[i]).Where(filter.Filter).ToList())
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    DynamicObject row = rows[i];
                    if (row != chosen && Convert.ToString(row[keyPropertyName]) == Convert.ToString(chosen[keyPropertyName]) && Convert.ToString(row["SourceValue"]) == Convert.ToString(chosen["SourceValue"])
                        && Convert.ToString(row["DestValue"]) != Convert.ToString(chosen["DestValue"])
                        && Convert.ToString(row["DocumentStatus"]) != BillStatus.Approved && Convert.ToString(row["InvalideStatus"]) != BillStatus.Forbid)
                    {
                        view.Model.SetValue("FDestValue", chosen["DestValue"], i);
                    }
                }
            }
            view.UpdateView(entityKey);
        }

        /// <summary>
        /// Writes the saved translations of metadata words back into their forms: each form of the
        /// rows is updated in every data centre of the user's enabled scheme that holds it. The
        /// other kinds of words reach their objects through the language packages.
        /// </summary>
        public static void SaveOperateDataMeta(Context ctx, LangToolContext langContext, LangEnums.ResSourceType resSourceType, IEnumerable<DynamicObject> rows)
        {
            List<string> objectIds = rows.Select(r => Convert.ToString(r["ObjectId"])).Where(id => id != "").Distinct().ToList();
            if (resSourceType != LangEnums.ResSourceType.Metadata || objectIds.Count == 0)
                return;
            foreach (Context metaCtx in GetEnabledSchemeDataCenters(ctx))
            {
                foreach (string objectId in objectIds.Where(id => HoldsObject(metaCtx, id)))
                {
                    UpdateMetaDataItem(ctx, new LangToolContext { FormID = objectId, SourceLocaleID = langContext.SourceLocaleID, DestLocaleID = langContext.DestLocaleID }, metaCtx);
                }
            }
        }

        /// <summary>
        /// The contexts of the data centres of the user's enabled scheme.
        /// </summary>
        internal static List<Context> GetEnabledSchemeDataCenters(Context ctx)
        {
            return DBServiceHelper.ExecuteDataSet(ctx, @"select distinct D.FDATACENTERID from t_bas_solutiondbid D
join T_BAS_RESTEXTTRANFILTER S on S.FID = D.FID join T_BAS_SolutionSelect T on T.FTRANSOLUTION = S.FMASTERID
where T.FTRANSLATOR = @U and T.FENABLE = '1'", new SqlParam("@U", KDDbType.Int64, ctx.UserId)).Tables[0].AsEnumerable()
                .Select(r => DataCenterService.GetDataCenterContextByID(r[0].ToString())).Where(c => c != null).ToList();
        }

        /// <summary>
        /// The next free id (FID) of a table of the tool.
        /// </summary>
        internal static long NextId(Context ctx, string table)
        {
            return Convert.ToInt64(DBServiceHelper.ExecuteDataSet(ctx, "select isnull(max(FID), 0) + 1 from " + table).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// Whether the data centre holds the business object (form).
        /// </summary>
        internal static bool HoldsObject(Context metaCtx, string objectId)
        {
            return Convert.ToInt32(DBServiceHelper.ExecuteDataSet(metaCtx, "select count(*) from T_META_OBJECTTYPE where FID = @ID",
                new SqlParam("@ID", KDDbType.String, objectId)).Tables[0].Rows[0][0]) > 0;
        }
    }
}
