/*
 * Translates the words of an XML-based metadata object from a source locale to a destination
 * locale in an editable grid. OnInitialize builds a MultiLangXmlProxy from the launch parameters
 * and the parent's metadata context, and every later step goes through that proxy. Binding asks
 * the proxy for translation items and matches them with stored word rows. Matched rows are reused,
 * and the remaining items get new draft rows. Grid edits, word-bank fills and translate commands
 * write the target text into the cached items. After that the translated metadata is saved, and
 * the object's translation status is recomputed and queued on a worker.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.ControlExts;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Lang.Enums;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using static Kingdee.BOS.Core.Enums.BOSEnums;
using static Kingdee.BOS.Lang.Util.Constants;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Lang.Enums.Env.Product;
namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// Grid plug-in for XML metadata words. LangContext, CustomParameters, FilterParam,
    /// NeedSaveData, TranFormPageId and the entity keys are not declared here and come from
    /// TransContainerBase.
    /// </summary>
    public class XmlTransContainer : TransContainerBase
    {
        /// <summary>
        /// 元数据名称翻译的上下文
        /// </summary>
        private Context MetaContext { get => (Context)_metaContext; set => _metaContext = value; }

        /// <summary>
        /// 元数据上下文对象
        /// </summary>
        private object _metaContext;

        /// <summary>
        /// 被翻译的元数据对象
        /// </summary>
        private AbstractBusinessMetadata _toTranslateMetaData;

        /// <summary>
        /// 元数据翻译项
        /// </summary>
        private Dictionary<string, MetaDataMultiLangTransItem> _multiLangWordTransList;

        /// <summary>
        /// 词库代理
        /// </summary>
        private WordBankProxy wordBankProxy;

        /// <summary>
        /// 多语言元数据处理代理
        /// </summary>
        private MultiLangXmlProxy multiLangMetaDataProxy;

        /// <summary>
        /// Sets the list form ID at construction, before any other member runs. LoadLangTranForm
        /// opens that form for a row, and OnBindDataToGrid takes the type of new rows from its
        /// metadata.
        /// </summary>
        public XmlTransContainer()
        {
            LangContext.ListFormID = FormIdConst.BOS_LangXmlTransBill;
        }

        /// <summary>
        /// Reads the launch parameters and builds both proxies. The MultiLangXmlProxy created here
        /// gets the metadata context, so this must run before binding, saving or any status update.
        /// </summary>
        protected override void OnInitialize()
        {
            // Without TransTargetFormID, LangContext.FormID keeps whatever value it already had.
            if (CustomParameters.ContainsKey("TransTargetFormID"))
            {
                LangContext.FormID = CustomParameters["TransTargetFormID"].ToString();
            }
            // 处理翻译元数据名称的上下文
            if (this.View.ParentFormView != null)
            {
                // TryGetValue leaves _metaContext null when the parent session lacks the key.
                // TranslateBaseObject sets this key on the parent session just before opening a
                // child form and clears it when that form closes.
                this.View.ParentFormView.Session.TryGetValue("MetaContext", out _metaContext);
            }
            wordBankProxy = new WordBankProxy(this.View);
            // Stays 0 when ModelTypeId is missing; a non-numeric value also gives 0, because
            // TryParse writes 0 on failure.
            int modeTypeId = 0;
            if (CustomParameters.ContainsKey("ModelTypeId"))
            {
                int.TryParse(CustomParameters["ModelTypeId"].ToString(), out modeTypeId);
            }
            // The model type passed here is read back from the proxy for same-word lookups and
            // when opening a base object.
            multiLangMetaDataProxy = new MultiLangXmlProxy(base.Context, this.LangContext, MetaContext, modeTypeId);
        }

        /// <summary>
        /// Runs after the base binding, so the title uses the metadata that ToTranslateMetaData
        /// fetched once and cached.
        /// </summary>
        protected override void AfterBindDataToGrid()
        {
            // 修改标题
            base.AfterBindDataToGrid();
            // The title is the metadata name, a hyphen, then the data center name, as in
            // "Order-Main". It reads MetaContext.DataCenterName, so the parent session must have
            // supplied a context.
            this.View.SetFormTitle(new LocaleValue($"{this.ToTranslateMetaData.Name}-{MetaContext.DataCenterName}"));
            this.CheckMetadataName(this.ToTranslateMetaData, this.MultiLangWordTransList);
        }

        protected override void CommitToCommonWordBank(List<DynamicObject> words)
        {
            // Forwards the words together with the current resource source type as its integer
            // code.
            wordBankProxy.CommitToCommonWordBank(words, (int)this.LangContext.ResSourceType);
        }

        protected override int DoAutoTranFromCommonWordBank()
        {
            // Loads the common word bank for this locale pair as a DataTable.
            // AutoTransFromWordBank reads its FSOURCEVALUE, FDESTVALUE, FMODIFIERID and
            // FMODIFYDATE columns.
            var dt = MultiLangToolServiceHelper.GetCommonBankWord(Context, this.LangContext.SourceLocaleID, this.LangContext.DestLocaleID);
            // Returns the number of rows queued for saving, or 0 when nothing was queued or the
            // save returned no result.
            return this.AutoTransFromWordBank(dt);
        }

        protected override DynamicObject[] GetAutoTranTranWords()
        {
            // Locale IDs are held as strings and parsed here, so a non-numeric ID throws
            // FormatException. The XML data ID limits the same-word query to the metadata being
            // translated.
            return LangTranSameServiceHelper.GetTranlateSameData_ForXml(Context, multiLangMetaDataProxy.ModelTypeId, multiLangMetaDataProxy.MultiLangXmlDataList.XmlData.Id, int.Parse(this.LangContext.SourceLocaleID), int.Parse(this.LangContext.DestLocaleID), FilterParam);
        }

        /// <summary>
        /// Fills eligible grid rows from the bank and adds a history entry per change. Each changed
        /// row is queued in NeedSaveData by its SourceEntryId, and the queue is saved as one batch
        /// at the end.
        /// </summary>
        private int AutoTransFromWordBank(DataTable Words)
        {
            // The projection is lazy, so the bank table is enumerated again for every grid row the
            // filters below examine.
            var wordData = Words.AsEnumerable().Select(word => new
            {
                SourceValue = word["FSOURCEVALUE"],
                DestValue = word["FDESTVALUE"],
                Translator = word["FMODIFIERID"],
                TranslateDate = word["FMODIFYDATE"],
            });

            var allWordList = this.View.Model.DataObject[this.WordListEntityKey] as DynamicObjectCollection;
            foreach (var entryWord in allWordList)
            {
                // Rows skipped here keep their current target even when the bank offers a
                // different one.
                if (StringUtils.EqualsIgnoreCase(entryWord["DocumentStatus"].ToString(), "C") || StringUtils.EqualsIgnoreCase(entryWord["InvalideStatus"].ToString(), "B"))//提交或者失效的词条不再自动修改
                { continue; }

                // Takes the first bank entry whose source matches case-insensitively; rows already
                // holding one of the bank's targets for that source are skipped, so rerunning adds
                // no history or save entries.
                var bankWords = wordData.Where(p => StringUtils.EqualsIgnoreCase(p.SourceValue.ToString(), entryWord["SourceValue"].ToString()));
                var bankWord = bankWords.Any(p => StringUtils.EqualsIgnoreCase(p.DestValue.ToString(), Convert.ToString(entryWord["DestValue"]))) ? null : bankWords.FirstOrDefault();
                if (bankWord != null)
                {
                    // The row moves to DocumentStatus B and takes the bank entry's text, modifier
                    // and modify date, not the current user and time.
                    entryWord["DocumentStatus"] = "B";
                    entryWord["DestValue"] = bankWord.DestValue;
                    entryWord["ModifierId_Id"] = bankWord.Translator;
                    entryWord["ModifyDate"] = bankWord.TranslateDate;

                    // The history line, by contrast, records the current user and the current
                    // time.
                    var histroyList = entryWord[this.HistroyEntityKey] as DynamicObjectCollection;
                    var histroy = new DynamicObject(histroyList.DynamicCollectionItemPropertyType);
                    histroy["ModDate"] = DateTime.Now;
                    histroy["ModUserId_Id"] = this.View.Context.UserId;
                    histroy["ModText"] = $"{ResManager.LoadKDString("自动翻译为：", "002073030013141", SubSystemType.BOS)}" + bankWord.DestValue.ToString();
                    histroyList.Add(histroy);

                    // Updates only the cached items for this row (false means no propagation),
                    // since every other matching row is handled by this same loop.
                    this.UpdateTransItemDestValue(allWordList.IndexOf(entryWord), bankWord.DestValue.ToString(), false);
                    // NeedSaveData is keyed by SourceEntryId, so a row already queued by an
                    // earlier edit is replaced rather than added a second time.
                    if (this.NeedSaveData.ContainsKey(entryWord["SourceEntryId"].ToString()))
                    {
                        this.NeedSaveData[entryWord["SourceEntryId"].ToString()] = entryWord;//更新为最新的Word
                    }
                    else
                    {
                        this.NeedSaveData.Add(entryWord["SourceEntryId"].ToString(), entryWord);
                    }
                }
            }

            // 保存数据
            return (this.NeedSaveData.Count > 0 && this.AutoSaveData()) ? this.NeedSaveData.Count : 0;
        }

        /// <summary>
        /// Only the tbTransBaseObj item is handled here; the key is upper-cased first, so its
        /// casing in the bar definition doesn't matter.
        /// </summary>
        protected override void OnBarItemClick(BarItemClickEventArgs e)
        {
            switch (e.BarItemKey.ToUpper())
            {
                case "TBTRANSBASEOBJ":
                    this.TranslateBaseObject();
                    break;
            }
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            // A double-click binds the row whether or not the detail form is open; a single click
            // does so only while one is open.
            this.BindEntryRowToTranForm(e.Row);
        }

        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            // 有翻译详情界面时，每次点击行都需要刷新
            if (!string.IsNullOrEmpty(this.TranFormPageId))
            {
                this.BindEntryRowToTranForm(e.Row);
            }
        }

        /// <summary>
        /// Both save buttons save the translated metadata after the base has handled the click.
        /// </summary>
        public override void AfterBarItemClick(AfterBarItemClickEventArgs e)
        {
            switch (e.BarItemKey.ToUpper())
            {
                case "TBSAVE":
                case "TBSAVESELECT":
                    try
                    {
                        multiLangMetaDataProxy.SaveTranslatedMetaData();
                    }
                    finally
                    {
                        // The status is recomputed even when the metadata save throws, and the
                        // exception still propagates afterward.
                        this.UpdateTranslatedStatus();
                    }
                    break;
                case "TBBUILDWORDS":
                    // Syncs the proxy's word list with the flags shown, then rebinds, which
                    // rebuilds both the cached items and the grid rows.
                    multiLangMetaDataProxy.SyncMultiLangWordList(true, true, false);
                    this.View.ShowMessage(ResManager.LoadKDString("获取新增词条完成!", "002073030013144", SubSystemType.BOS), MessageBoxType.Notice);
                    this.OnBindDataToGrid();
                    break;
            }
        }

        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);
            // EditSave is raised on this page by AfterExecuteStateCommand after a translate
            // command.
            switch (e.EventName)
            {
                case "EditSave":
                    try
                    {
                        // The saved words (also those saved by the row editor) are read again, so
                        // the metadata gets their translations.
                        _multiLangWordTransList = multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out var isNewWord, true, FilterParam);
                        // As with the toolbar save, the finally block recomputes the status even
                        // if this save throws.
                        multiLangMetaDataProxy.SaveTranslatedMetaData();
                    }
                    finally
                    {
                        this.UpdateTranslatedStatus();
                    }
                    break;
            }
        }

        protected override void RecordChangedData(int row, string oldValue, string newValue, string fieldKey)
        {
            // Only FDestValue edits reach the cached items. They are also copied to every other
            // row whose source text matches, ignoring case.
            if (fieldKey.Equals("FDestValue"))
            {
                this.UpdateTransItemDestValue(row, newValue, true);
            }
            base.RecordChangedData(row, oldValue, newValue, fieldKey);
        }
        /// <summary>
        /// Both the source and the target column get the same appearance, whatever visible argument
        /// is passed in.
        /// </summary>
        protected override void SetGridColAppearance(ControlAppearance ap, int visible)
        {
            base.SetGridColAppearance(ap, visible);

            switch (ap.OriginKey.ToUpper())
            {
                case "FSOURCEVALUE":
                    ap.Visible = -1; ap.Width = new LocaleValue("150", (int)Enum.LangEnums.LocalLngEnum.ZH_CN); break;
                case "FDESTVALUE":
                    ap.Visible = -1; ap.Width = new LocaleValue("150", (int)Enum.LangEnums.LocalLngEnum.ZH_CN); break;
            }
        }

        /// <summary>
        /// 自动保存词条
        /// </summary>
        /// <returns></returns>
        protected bool AutoSaveData()
        {
            // The metadata is saved before the rows, and it stays saved even if the row save that
            // follows fails.
            multiLangMetaDataProxy.SaveTranslatedMetaData();

            // Success means the service returned at least one result for the queued rows.
            // NeedSaveData is not cleared here.
            bool isSave = Kingdee.BOS.ServiceHelper.BusinessDataServiceHelper.Save(this.View.Context, this.NeedSaveData.Values.ToArray()).Length > 0;
            if (isSave)
            {
                // The status is recomputed only after a successful row save.
                this.UpdateTranslatedStatus();
            }

            return isSave;
        }

        /// <summary>
        /// 加载多语言词条翻译表单
        /// </summary>
        /// <param name="word"></param>
        protected override void LoadLangTranForm(DynamicObject word, ShowType showType, OperationStatus statusType, Dictionary<string, object> formParam)
        {
            // Shows the list form inside the container for a single word row.
            var showParameter = new BillShowParameter();
            showParameter.FormId = LangContext.ListFormID;
            showParameter.OpenStyle.ShowType = ShowType.InContainer;
            // A row whose Id is "0" gets no PKey, so the bill opens without a key.
            if (word["Id"].ToString() != "0")
            {
                showParameter.PKey = word["Id"].ToString();
            }
            // A page ID is assigned only when no detail form is open. Later calls leave PageId
            // unset, and while TranFormPageId is set, EntityRowClick keeps rebinding rows.
            if (string.IsNullOrEmpty(this.TranFormPageId))
            {
                this.TranFormPageId = Guid.NewGuid().ToString();
                showParameter.PageId = this.TranFormPageId;
            }
            showParameter.Status = statusType;
            showParameter.CustomParams.Add("TargetKey", this.WordListEntityKey);
            showParameter.CustomParams.Add("SourceLocaleID", this.LangContext.SourceLocaleID);
            showParameter.CustomParams.Add("DestLocaleID", this.LangContext.DestLocaleID);
            // Extra form parameters go through this view's session, not CustomParams, and the
            // close callback sets each of those keys back to null.
            if (!ListUtils.IsEmpty(formParam))
            {
                foreach (var item in formParam)
                {
                    this.View.Session[item.Key] = item.Value;
                }
            }

            View.ShowForm(showParameter, new Action<FormResult>((p) =>
            {
                // Clearing the page ID on close stops single clicks from rebinding rows to a form
                // that is gone.
                TranFormPageId = string.Empty;
                if (!ListUtils.IsEmpty(formParam))
                {
                    foreach (var item in formParam)
                    {
                        this.View.Session[item.Key] = null;
                    }
                }
            }));
        }

        /// <summary>
        /// Rebuilds the grid from scratch. Stored rows that match an item are reused, items with a
        /// positive WordPK and no stored row get a new draft row, and all other items get no row.
        /// </summary>
        protected override void OnBindDataToGrid()
        {
            // 1.获取被翻译的元数据与词条的对应关系
            _multiLangWordTransList = multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out var isNewWord, true, FilterParam);

            // The new-words prompt appears only for an unfiltered load with destination locale ID
            // "1033". The tbBuildWords button is then made visible.
            if (isNewWord && (FilterParam == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(FilterParam.FilterString)) && LangContext.DestLocaleID == "1033")//如果单据查询的时候，就不提示了
            {
                this.View.ShowMessage(Kingdee.BOS.Resource.ResManager.LoadKDString($"库版本发生变化存在新增未同步的词条， 请获取新增词条！", "002073030013147", SubSystemType.BOS), MessageBoxType.Advise);
                var barItem = this.View.GetBarItem("", "tbBuildWords");
                if (barItem != null)
                {
                    barItem.Visible = true;
                }
            }
            var wordList = this.View.Model.DataObject[this.WordListEntityKey] as DynamicObjectCollection;
            // Clearing first means rows from an earlier bind or filter never survive a rebind.
            wordList.Clear();

            // The list form's metadata supplies the dynamic object type for new rows.
            var viewForm = Kingdee.BOS.Lang.Util.CacheManagerHelper.GetFormMetaData(View.Context, this.LangContext.ListFormID);
            // 2. 判断哪些词条已经翻译过了
            var transItems = multiLangMetaDataProxy.GetTranslatedWords(this.LangContext.FormID, this.LangContext.SourceLocaleID, this.LangContext.DestLocaleID);

            var notSyncContentWords = new List<DynamicObject>();//有相同的word，但是value不同（翻译的时候翻译的原文在数据库不存在）

            foreach (var item in this.MultiLangWordTransList)
            {
                // Matches SourceEntryId to WordPK as strings; when several stored rows share an
                // ID, only the first is used.
                var dbWordItem = transItems.FirstOrDefault(f => f["SourceEntryId"].ToString() == item.Value.WordPK.ToString());
                if (dbWordItem != null)
                {
                    // A stored null target leaves the item's current DestValue unchanged.
                    if (dbWordItem["DestValue"] != null)
                    {
                        item.Value.DestValue = dbWordItem["DestValue"].ToString();
                    }
                    this.UpdateWordInfo(dbWordItem, item.Value);
                    // The dirty flag is reset after UpdateWordInfo and before the SourceValue
                    // overwrite below, so only that overwrite comes after the reset.
                    dbWordItem.DataEntityState.SetDirty(false);
                    // When the metadata's current source text differs from the stored one
                    // (ignoring case), the row takes the new text and is listed as out of sync.
                    if (!StringUtils.EqualsIgnoreCase(item.Value.SourceValue, dbWordItem["SourceValue"].ToString()))
                    {
                        dbWordItem["SourceValue"] = item.Value.SourceValue;
                        notSyncContentWords.Add(dbWordItem);
                    }
                    wordList.Add(dbWordItem);
                }
                else
                {
                    // Items whose WordPK is 0 or less are left out of the grid.
                    if (item.Value.WordPK > 0)
                    {
                        var dynWord = new DynamicObject(viewForm.BusinessInfo.GetDynamicObjectType());
                        dynWord["BillNo"] = item.Value.WordPK;
                        dynWord["SourceEntryId"] = item.Value.WordPK;
                        dynWord["ObjectId"] = item.Value.ObjectId;
                        dynWord["Version"] = item.Value.Version;
                        dynWord["SourceValue"] = item.Value.SourceValue;
                        dynWord["DestValue"] = item.Value.DestValue;
                        dynWord["SourceLocaleId"] = this.LangContext.SourceLocaleID;
                        dynWord["DestLocaleId"] = this.LangContext.DestLocaleID;
                        // New rows start with DocumentStatus A and InvalideStatus A.
                        // UpdateWordInfo below may then replace InvalideStatus with the item's
                        // value.
                        dynWord["DocumentStatus"] = "A";
                        dynWord["InvalideStatus"] = "A";
                        dynWord["CreatorId_Id"] = View.Context.UserId;
                        dynWord["CreateDate"] = DateTime.Now;
                        this.UpdateWordInfo(dynWord, item.Value);
                        // Inserting at index 0 puts new rows ahead of stored ones, in reverse item
                        // order: items X then Y produce Y, X, then the stored rows.
                        wordList.Insert(0, dynWord);
                    }
                }
            }

            // The counter rises only when out-of-sync rows exist, so the grid narrows to them on
            // at most three binds. On the fourth such bind the counter is 3, 3 < 3 fails, and the
            // full list stays.
            if (notSyncContentWords.Count > 0 && notSyncContentWordsEscapeCount++ < 3)
            {
                this.View.ShowErrMessage(string.Format("存在下述{0}条词条内容在新版本中已经修改！请先处理这些词条！", notSyncContentWords.Count), "", MessageBoxType.Notice);
                wordList.Clear();
                foreach (var item in notSyncContentWords)
                {
                    wordList.Add(item);
                }
            }

            // The grid is refreshed before the status is recomputed, and the status then reads the
            // rows now in the model.
            this.View.UpdateView(this.WordListEntityKey);
            this.UpdateTranslatedStatus();
        }

        /// <summary>
        /// After a translate command, copies each row's target into its cached item, then raises
        /// EditSave on this page so the metadata gets saved.
        /// </summary>
        protected override void AfterExecuteStateCommand(AbstractStateConvertCommand command, List<DynamicObject> objs)
        {
            base.AfterExecuteStateCommand(command, objs);
            if ((command is TranslateCommand) && !ListUtils.IsEmpty(objs))
            {
                foreach (var o in objs)
                {
                    var destValue = o["DestValue"];
                    // Uses the same SourceEntryId-to-WordPK string match as binding.
                    var wordItem = this.MultiLangWordTransList.Values.FirstOrDefault(w => o["SourceEntryId"].ToString() == w.WordPK.ToString());
                    if (wordItem != null)
                    {
                        // A null target is stored in the item as an empty string.
                        wordItem.DestValue = destValue == null ? "" : destValue.ToString();
                    }
                    else
                    {
                        // An unmatched row drops the proxy's XML data and the cached metadata and
                        // reloads the items. The remaining rows are then not copied one by one.
                        multiLangMetaDataProxy.MultiLangXmlDataList = null;
                        this.ToTranslateMetaData = null;
                        _multiLangWordTransList = multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out var isNewWord, true, FilterParam);
                        break;
                    }
                }

                // EditSave is raised only when the view implements IDynamicFormViewService;
                // otherwise no metadata save happens here.
                if (View is IDynamicFormViewService viewService)
                {
                    viewService.CustomEvents(this.View.PageId, "EditSave", null);
                }
            }
        }

        /// <summary>
        /// 更新词条信息
        /// </summary>
        /// <param name="tranItem"></param>
        /// <param name="wordItem"></param>
        private void UpdateWordInfo(DynamicObject tranItem, MetaDataMultiLangTransItem wordItem)
        {
            tranItem["TypeName"] = wordItem.TypeName;
            tranItem["PropertyName"] = wordItem.PropertyName;
            // An empty or whitespace status from the item falls back to A.
            tranItem["InvalideStatus"] = ObjectUtils.IsNullOrEmptyOrWhiteSpace(wordItem.InValidStatus) ? "A" : wordItem.InValidStatus;
            tranItem["InvaliderId_Id"] = wordItem.InValiderId;
            // The invalidation date is kept only when the invalidator ID converts to a nonzero
            // integer. A null ID also converts to 0 and clears the date.
            tranItem["InvalideDate"] = Convert.ToInt32(wordItem.InValiderId) == 0 ? null : (object)wordItem.InValidDate;
            tranItem["SubmitDate"] = wordItem.SubmitDate;
        }

        /// <summary>
        /// 更新元数据翻译状态
        /// </summary>
        private void UpdateTranslatedStatus()
        {
            // Reads the current grid rows; the status starts as All and can only drop to Part
            // below.
            var wordList = this.View.Model.DataObject[this.WordListEntityKey] as DynamicObjectCollection;
            Kingdee.BOS.Core.Enums.BOSEnums.Enu_MetaObjTransStatus metaStatus = Kingdee.BOS.Core.Enums.BOSEnums.Enu_MetaObjTransStatus.All;
            // The object is Part when at least one valid (status A) row has a null or empty
            // target; invalid rows never lower the status. An empty grid yields All. A filtered
            // grid holds only some words, so then all of them are counted.
            if (FilterParam != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(FilterParam.FilterString))
            {
                // This reload passes no filter, and its changed flag is ignored.
                metaStatus = LangToolUtil.GetTranslatedStatus(multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out var changed, true).Values.ToList(), false);
            }
            else if (wordList.FirstOrDefault(p => (p["DestValue"] == null || StringUtils.IsEmpty(p["DestValue"].ToString())) && p["INVALIDESTATUS"].ToString() == "A") != null)
            {//词条列表中是否有一条的译文为空，并且是有效的，如果有，则修改元数据的状态为部分译文
                metaStatus = Kingdee.BOS.Core.Enums.BOSEnums.Enu_MetaObjTransStatus.Part;
            }

            // The status write is queued on a worker, so this method returns before the write
            // finishes.
            MainWorker.QuequeTask(this.Context, () => multiLangMetaDataProxy.UpdateTranslatedStatus(metaStatus), result =>
            {
                // Failures are logged only when the result carries an exception; nothing is shown
                // to the user.
                if (!result.Success && result.Exception != null)
                {
                    Logger.Error("LangPlugIn", "XmlTransContainer", result.Exception);
                }
            });
        }

        /// <summary>
        /// 点击事件所在行对应的词条翻译项
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private IEnumerable<MetaDataMultiLangTransItem> GetFireEventRow(int row)
        {
            // Both the row index and the numeric SourceEntryId are required: a bad index or a
            // non-numeric ID throws.
            var wordList = this.View.Model.DataObject[this.WordListEntityKey] as DynamicObjectCollection;
            var tranData = wordList[row];
            // Several items can share one WordPK, so all matches are returned. The query is
            // deferred and runs when the caller enumerates it.
            var tranItems = this.MultiLangWordTransList.Where(tranItem => tranItem.Value.WordPK == int.Parse(tranData["SourceEntryId"].ToString())).Select(tranItem => tranItem.Value);
            return tranItems;
        }

        /// <summary>
        /// 跟据当前表单信息到基对象界面
        /// </summary>
        private void TranslateBaseObject()
        {
            // The message is shown only when there is no base object. When the lookup below
            // returns no rows, nothing is shown at all.
            if (this.ToTranslateMetaData.IsInheritElement && !string.IsNullOrWhiteSpace(this.ToTranslateMetaData.BaseObjectId))
            {
                // Looks up the base object through MetaContext, and takes its caption and
                // subsystem from the first row.
                DataTable dt = MultiLangToolServiceHelper.GetObject(MetaContext, ToTranslateMetaData.BaseObjectId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    var showParameter = new DynamicFormShowParameter();
                    showParameter.OpenStyle.ShowType = ShowType.Default;
                    showParameter.OpenStyle.TagetKey = "FMainTab";
                    showParameter.Caption = dt.Rows[0]["FName"].ToString();
                    showParameter.SubSystemId = dt.Rows[0]["fsubsystemid"].ToString();
                    // The permission item is left empty for the child form.
                    showParameter.PermissionItemId = "";
                    showParameter.CustomParams["TransTargetFormID"] = this.ToTranslateMetaData.BaseObjectId;
                    // The form ID and the object type ID are both set to the container form.
                    showParameter.FormId = showParameter.ObjectTypeId = "BOS_LangFormTransContainer";
                    // The base object is an XML object of the same model type, so it opens in this
                    // same XML container.
                    showParameter.CustomParams["ModelTypeId"] = multiLangMetaDataProxy.ModelTypeId.ToString();
                    // The child form reuses this view's form metadata.
                    showParameter.CustomUIMetaData = e => e.FormMetadata = this.View.OpenParameter.FormMetaData;
                    showParameter.CustomParams["SourceLocaleId"] = this.LangContext.SourceLocaleID;
                    showParameter.CustomParams["DestLocaleId"] = this.LangContext.DestLocaleID;
                    // 处理翻译元数据名称的上下文
                    this.View.ParentFormView.Session["MetaContext"] = this.MetaContext;
                    // The key set on the parent session just above is cleared to null in the close
                    // callback.
                    this.View.ParentFormView.ShowForm(showParameter, result =>
                    {
                        this.View.ParentFormView.Session["MetaContext"] = null;
                    });
                    // 必须加上这一行才能获取元数据翻译上下文
                    this.View.SendDynamicFormAction(this.View.ParentFormView);
                }
            }
            else
            {
                this.View.ShowMessage(Kingdee.BOS.Resource.ResManager.LoadKDString("没有基对象！", "002073030002965", SubSystemType.BOS));
            }
        }

        /// <summary>
        /// 修改译文
        /// </summary>
        /// <param name="row"></param>
        /// <param name="newValue"></param>
        private void UpdateTransItemDestValue(int row, string newValue, bool isUpdateSameWords)
        {
            // Every cached item linked to the row gets the new text. With isUpdateSameWords set,
            // other rows with the same source text get it through the model.
            var items = this.GetFireEventRow(row);
            foreach (var item in items)
            {
                item.DestValue = newValue;
                if (isUpdateSameWords)
                {
                    var wordList = this.View.Model.DataObject[this.WordListEntityKey] as DynamicObjectCollection;
                    var sameWords = wordList.Where(entry => StringUtils.EqualsIgnoreCase(entry["SourceValue"].ToString(), item.SourceValue));
                    foreach (var word in sameWords)
                    {
                        if (wordList[row].Equals(word))
                        {
                            continue;//当前行已经改过了，不需要再去修改了，否则，可能会导致两次修改，第二次会在词条日志的修改时间的地方写上当前的修改时间
                        }
                        // Each target row is found by IndexOf, so the first row equal to that
                        // object is the one updated.
                        this.View.Model.SetValue("FDestValue", newValue, wordList.IndexOf(word));
                    }
                }
            }
        }

        /// <summary>
        /// 当前翻译的元数据对象
        /// </summary>
        private AbstractBusinessMetadata ToTranslateMetaData
        {
            // Loaded lazily once. AfterExecuteStateCommand sets it to null, which makes the next
            // read fetch it again from the proxy.
            get
            {
                // 降低MetaDataMultiLangProcessor的粘性，不能多次调用它，否则会导致多次查询数据库改变_metaData的值，从而导致问题
                if (_toTranslateMetaData == null)
                {
                    _toTranslateMetaData = multiLangMetaDataProxy.GetToTranslateMetaData();
                }
                return _toTranslateMetaData;
            }
            set => _toTranslateMetaData = value;
        }

        /// <summary>
        /// 元数据翻译项
        /// </summary>
        private Dictionary<string, MetaDataMultiLangTransItem> MultiLangWordTransList
        {
            // Loads the items lazily with the current filter. OnBindDataToGrid, EditSave and
            // AfterExecuteStateCommand also replace the field directly.
            get
            {
                if (this._multiLangWordTransList == null)
                {
                    var isNewWord = false;
                    this._multiLangWordTransList = multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out isNewWord, true, FilterParam);
                }
                return this._multiLangWordTransList;
            }
            set => this._multiLangWordTransList = value;
        }

        /// <summary>
        /// 词条自动保存次数标识， 避免一直循环
        /// </summary>
        protected int notSyncContentWordsEscapeCount = 0;
    }
}
