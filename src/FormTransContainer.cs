/*
 * Plug-in for the container form that translates one form's metadata words from a source locale to
 * a destination locale. OnInitialize reads the target form ID and takes MetaContext from the
 * parent view's session, then builds the two proxies that the lazy properties use to load the
 * target metadata and its translation items. OnBindDataToGrid merges those items with the stored
 * translated rows into the word-list grid. Edits, word-bank auto translation and save commands
 * write new text both to the grid rows and to the cached items, and UpdateMetaDataAndStatus then
 * saves the translated metadata and queues a status update. A floating panel shows a decorated
 * copy of the target form, and a preview tab renders that copy in the destination locale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.SystemParameter;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

using Kingdee.BOS.Resource;
using Kingdee.BOS.Lang.Core;
namespace Kingdee.BOS.Lang.PlugIn
{
    [Description("单据元数据翻译容器插件")]
    public class FormTransContainer : TransContainerBase
    {
        #region 业务对象扩展框架，不要放属性在这里
        /// <summary>
        /// _metaContext is typed object so it can be passed straight to Session.TryGetValue in
        /// OnInitialize. MetaContext casts it, so a value of another type stored under that session
        /// key makes the getter throw InvalidCastException.
        /// </summary>
        protected object _metaContext;
        protected Context MetaContext
        {
            get { return (Context)_metaContext; }
            set { _metaContext = value; }
        }
        #endregion 业务对象扩展框架，不要放属性在这里

        private FormMetadata _UIMetaData;
        /// <summary>
        /// 界面显示元数据
        /// </summary>
        protected FormMetadata UIMetaData
        {
            get
            {
                // Built on first read from ToTranslateMetaData through ObjectUtils.CreateCopy.
                // OnRefresh, the SaveLayout event and ReloadMetaDataProxyItem set it to null, so
                // the next read rebuilds it from whatever ToTranslateMetaData holds at that time.
                if (_UIMetaData == null)
                {
                    _UIMetaData = (FormMetadata)ObjectUtils.CreateCopy(ToTranslateMetaData);
                }
                return _UIMetaData;
            }
            private set { _UIMetaData = value; }
        }

        private FormMetadata _toTranslateMetaData;
        /// <summary>
        /// 待翻译的基础资料元数据
        /// </summary>
        private FormMetadata ToTranslateMetaData
        {
            get
            {
                if (_toTranslateMetaData == null)
                {
                    // Loaded from the proxy on first read. Setting it to null, together with the
                    // proxy's FormMultiLangMetaData, makes the next read fetch the metadata again.
                    _toTranslateMetaData = multiLangMetaDataProxy.GetToTranslateMetaData();
                }
                return _toTranslateMetaData;
            }
            set { _toTranslateMetaData = value; }
        }

        protected Dictionary<string, MetaDataMultiLangTransItem> _multiLangWordTransList;
        protected Dictionary<string, MetaDataMultiLangTransItem> MultiLangWordTransList
        {
            get
            {
                if (_multiLangWordTransList == null)
                {
                    bool changed;
                    // The changed flag is ignored here; only OnBindDataToGrid acts on it. The rest
                    // of this class never looks items up by their dictionary key: it matches them
                    // to grid rows by comparing WordPK with a row's SourceEntryId.
                    _multiLangWordTransList = multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out changed, true, FilterParam);
                }
                return _multiLangWordTransList;
            }
            set { _multiLangWordTransList = value; }
        }

        protected WordBankProxy wordBankProxy;
        protected MultiLangMetaDataProxy multiLangMetaDataProxy;

        /// <summary>
        /// Counts the binds that narrowed the grid to words whose source text changed. After three
        /// such binds the grid shows all words again, even when changed ones remain.
        /// </summary>
        protected int notSyncContentWordsEscapeCount = 0;

        /// <summary>
        /// Page ID of the floating metadata form. ShowMetaDataForm checks it so that no second
        /// panel opens while that view still exists.
        /// </summary>
        private string pageid = null;

        public FormTransContainer()  
        {
            // The list form is the translation bill. LoadLangTranForm opens it, and
            // OnBindDataToGrid builds new grid rows from its metadata.
            LangContext.ListFormID = FormIdConst.BOS_LangFormTransBill;
        }

        protected override void OnInitialize()
        {
            // The form to translate arrives as the custom parameter TransTargetFormID.
            // TranslateBaseObject opens this same container with that parameter set to a base
            // object ID.
            LangContext.FormID = Convert.ToString(this.View.OpenParameter.GetCustomParameter("TransTargetFormID"));
            if (View.ParentFormView != null)
            {
                // MetaContext is read from the parent view's session key MetaContext, which
                // TranslateBaseObject sets before it opens a container. Without a parent view, or
                // without that key, MetaContext stays null.
                View.ParentFormView.Session.TryGetValue("MetaContext", out _metaContext);
            }
            this.wordBankProxy = new WordBankProxy(this.View);
            // Both proxies must exist before any lazy property is read, because
            // ToTranslateMetaData and MultiLangWordTransList load through multiLangMetaDataProxy.
            this.multiLangMetaDataProxy = new MultiLangMetaDataProxy(this.Context, this.LangContext, this.MetaContext);       
        }

        protected override void AfterBindDataToGrid()
        {
            base.AfterBindDataToGrid();
            //翻译目标界面标题
            this.View.SetFormTitle(new LocaleValue(string.Format("{0}-翻译", ((AbstractBusinessMetadata)this.ToTranslateMetaData).Name)));

            try
            {
                // A failure while opening the floating panel is shown to the user. It does not
                // stop the cache cleanup and the name check below.
                ShowMetaDataForm(ShowType.Floating, OperationStatus.ADDNEW);
            }
            catch (Exception ex)
            {
                this.View.ShowErrMessage(ex.Message);
            }
            try
            {
                // Removes any row for the target form's ID from t_Meta_ObjectTypeCache in the
                // metadata database. The existence check lets databases without that table pass
                // without an error.
                if (DBServiceHelper.IsExistTable(MetaContext, "t_Meta_ObjectTypeCache"))
                {
                    List<SqlParam> sqlParams = new List<SqlParam>();
                    sqlParams.Add(new SqlParam("@FID", KDDbType.String, ((AbstractBusinessMetadata)this.ToTranslateMetaData).Id));
                    DBServiceHelper.Execute(MetaContext, "delete from t_Meta_ObjectTypeCache where fid = @FID", sqlParams);
                }
            }
            catch (Exception ex)
            {
                this.View.ShowErrMessage(ex.Message);
            }

            // 增加单表显示非持久化时的判断的元数据名称一致性
            this.CheckMetadataName(this.ToTranslateMetaData, this.MultiLangWordTransList);
        }

        /// <summary>
        /// 提交到公共词条库
        /// </summary>
        /// <param name="words">单据体行集合</param>
        protected override void CommitToCommonWordBank(List<DynamicObject> words)
        {
            this.wordBankProxy.CommitToCommonWordBank(words, (int)LangContext.ResSourceType);
        }

        /// <summary>
        /// 提交到域词条库
        /// </summary>
        /// <param name="words">单据体行集合</param>
        protected override void CommitToDomainWordBank(List<DynamicObject> words)
        {
            // Domain words are filed under the target form's subsystem, which is looked up in the
            // metadata database by the form's SubsysId. Both the top class ID and the subsystem ID
            // are passed to the proxy.
            SubSystem subSystem = MetaDataServiceHelper.GetSubSystemByID(MetaContext, this.ToTranslateMetaData.BusinessInfo.GetForm().SubsysId);
            this.wordBankProxy.CommitToDomainWordBank(words, (int)LangContext.ResSourceType, subSystem.TopClassID, subSystem.Id);
        }

        /// <summary>
        /// 快速翻译单据体，查找公共词条库
        /// </summary>
        /// <returns>成功翻译词条数量</returns>
        protected override int DoAutoTranFromCommonWordBank()
        {
            // Fetches the common bank's source and destination pairs for the current locale pair.
            // AutoTransFromWordBank then applies them to the grid rows.
            System.Data.DataTable commonBankWords = MultiLangToolServiceHelper.GetCommonBankWord(this.Context, LangContext.SourceLocaleID, LangContext.DestLocaleID);

            return this.AutoTransFromWordBank(commonBankWords);
        }

        /// <summary>
        /// 快速翻译单据体，查找本域词条库
        /// </summary>
        /// <returns>成功翻译词条数量</returns>
        protected override int DoAutoTranFromDomainWordBank()
        {
            SubSystem subSystem = MetaDataServiceHelper.GetSubSystemByID(MetaContext, this.ToTranslateMetaData.BusinessInfo.GetForm().SubsysId);
            // Unlike the common bank, the domain bank query is narrowed by the subsystem's
            // TopClassID only.
            System.Data.DataTable domainBankWords = MultiLangToolServiceHelper.GetDomainBankWord(this.Context, LangContext.SourceLocaleID, LangContext.DestLocaleID, subSystem.TopClassID);

            return this.AutoTransFromWordBank(domainBankWords);
        }

        /// <summary>
        /// 自动翻译，查找对应的词条库
        /// </summary>
        /// <param name="Words">词条库的数据</param>
        /// <returns>成功翻译词条数量</returns>
        private int AutoTransFromWordBank(System.Data.DataTable Words)
        {
            // The projection is lazy, so the loop below enumerates the bank table again for every
            // grid row that it checks.
            var wordBank = Words.AsEnumerable().Select(word => new { SourceValue = word["FSOURCEVALUE"], DestValue = word["FDESTVALUE"], Translator = word["FMODIFIERID"], TranslateDate = word["FMODIFYDATE"] });

            DynamicObjectCollection entryData = (DynamicObjectCollection)this.View.Model.DataObject[this.WordListEntityKey];
            bool anyRowTranslated = false;
            foreach (var entryWord in entryData)
            {
                // Rows with DocumentStatus C or InvalideStatus B are never overwritten with bank
                // text.
                if (StringUtils.EqualsIgnoreCase(entryWord["DocumentStatus"].ToString(), "C") || StringUtils.EqualsIgnoreCase(entryWord["InvalideStatus"].ToString(), "B"))
                {
                    continue;
                }
                // Matching ignores case on the source text. A row that already holds one of the
                // bank's translations of its source is passed over, so a row is only counted when
                // its value really changes and reruns keep it. Otherwise the first match wins when
                // the bank holds several translations for one source.
                var bankWords = wordBank.Where(p => StringUtils.EqualsIgnoreCase(p.SourceValue.ToString(), entryWord["SourceValue"].ToString()));
                var bankWord = bankWords.Any(p => StringUtils.EqualsIgnoreCase(p.DestValue.ToString(), Convert.ToString(entryWord["DestValue"]))) ? null : bankWords.FirstOrDefault();

                // Example: a row has source 'OK' and an empty destination, and the bank holds
                // 'ok'→'Confirm' and then 'OK'→'Accept'. Neither 'Confirm' nor 'Accept' equals the
                // empty destination, so the first match wins and the row gets 'Confirm' together
                // with that bank row's modifier and date.
                if (bankWord != null)
                {
                    // Status B marks the row as filled from the bank. ModifierId and ModifyDate
                    // are copied from the bank row, while the history entry below records the
                    // current user and time.
                    entryWord["DocumentStatus"] = "B";
                    entryWord["DestValue"] = bankWord.DestValue;
                    entryWord["ModifierId_Id"] = bankWord.Translator;
                    entryWord["ModifyDate"] = bankWord.TranslateDate;

                    DynamicObjectCollection histories = (DynamicObjectCollection)entryWord[HistroyEntityKey];
                    // 添加修改日志
                    DynamicObject logItem = new DynamicObject(histories.DynamicCollectionItemPropertyType);
                    logItem["ModDate"] = DateTime.Now;
                    logItem["ModUserId_Id"] = this.View.Context.UserId;
                    logItem["ModText"] = ResManager.LoadKDString("自动翻译为：", "002073030013141", SubSystemType.LANG) + bankWord.DestValue.ToString();
                    histories.Add(logItem);

                    // 更新translationItemsInfo
                    this.UpdateTransItemDestValue(entryData.IndexOf(entryWord), bankWord.DestValue.ToString(), false);

                    // NeedSaveData is keyed by SourceEntryId, so a row that is translated twice
                    // before a save is stored once, holding the latest object.
                    if (this.NeedSaveData.ContainsKey(entryWord["SourceEntryId"].ToString()))
                    {
                        this.NeedSaveData[entryWord["SourceEntryId"].ToString()] = entryWord;
                    }
                    else
                    {
                        this.NeedSaveData.Add(entryWord["SourceEntryId"].ToString(), entryWord);
                    }

                    anyRowTranslated = true;
                }
            }

            // The && chain runs AutoSaveData whenever NeedSaveData has entries, even if no row was
            // translated in this run, and AutoSaveData runs UpdateMetaDataAndStatus when it
            // succeeds. The result is NeedSaveData.Count only when rows changed and the save
            // returned objects; otherwise it is 0.
            return (this.NeedSaveData.Count > 0 && this.AutoSaveData() && anyRowTranslated) ? this.NeedSaveData.Count : 0;
        }

        protected override int DoAutoTranFromTranWords()
        {
            // After the base run, a positive count refreshes the view and then saves the
            // translated metadata without reloading the translation items first.
            int count = base.DoAutoTranFromTranWords();
            if (count > 0)
            {
                this.Refresh();
                this.UpdateMetaDataAndStatus(false);
            }
            return count;
        }

        protected override void OnBarItemClick(BarItemClickEventArgs e)
        {
            // Keys are compared in upper case, so a toolbar key matches whatever its case.
            switch (e.BarItemKey.ToUpper())
            {
                // 预览翻译结果
                case "TBPREVIEW":
                    {
                        PreviewResult();
                        break;
                    }
                case "TBTRANSBASEOBJ":
                    {
                        TranslateBaseObject();
                        break;
                    }
                default:
                    break;
            }
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            // Binds the clicked row whether or not the translation form is open, unlike
            // EntityRowClick.
            BindEntryRowToTranForm(e.Row);
        }

        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            //点击行，右侧备注表单中自动转换到对应的一行
            if (!string.IsNullOrEmpty(this.TranFormPageId))
            {
                // TranFormPageId is set while the translation form is open: LoadLangTranForm sets
                // it when it opens the form and clears it when the form closes.
                BindEntryRowToTranForm(e.Row);
            }
        }

        /// <summary>
        /// 实现保存按钮功能
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBarItemClick(AfterBarItemClickEventArgs e)
        {
            switch (e.BarItemKey.ToUpper())
            {
                case "TBSAVE":
                case "TBSAVESELECT":
                    // The save and the status update go to MainWorker.QuequeTask. A failure is
                    // only logged with its exception and is not shown to the user. Unlike
                    // EditSave, this path does not reload the items first.
                    MainWorker.QuequeTask(this.Context, () =>
                    {
                        this.UpdateMetaDataAndStatus();
                    }, (result) =>
                    {
                        if (!result.Success && result.Exception != null)
                        {
                            Logger.Error("LangPlugIn", "FormTransContainer", result.Exception);
                        }
                    });
                    break;

                case "TBBUILDWORDS"://词条预获取
                    // Asks for confirmation and names the target form and the metadata data
                    // center. Only a Yes answer pulls new or changed words, reports completion,
                    // writes a log entry and rebinds the grid.
                    this.View.ShowMessage(string.Format("确认获取当前表单[{0}]在当前库（{1})中的新增或修改词条(仅当你更新了翻译目标库的元数据时使用)？", ((AbstractBusinessMetadata)this.ToTranslateMetaData).Name, this.MetaContext.DataCenterName), MessageBoxOptions.YesNo, delegate (MessageBoxResult result)
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            this.multiLangMetaDataProxy.SyncMultiLangWordList(true, true, false);
                            this.View.ShowMessage(ResManager.LoadKDString("获取新增词条完成!", "002073030013144", SubSystemType.LANG));
                            this.WriteLog("BOS_LangFormTransContainer", ResManager.LoadKDString("获取新增词条完成!", "002073030013144", SubSystemType.LANG));
                            // Rebinding fetches the translation items again, so newly synced words
                            // show up as rows.
                            this.OnBindDataToGrid();
                        }
                    });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 处理自定义事件中的参数值
        /// </summary>
        /// <param name="e"></param>
        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);

            switch (e.EventName)
            {
                case "EditSave":
                    // EditSave passes true, so the proxy's cached metadata and items are dropped
                    // and reloaded before the save. AfterExecuteStateCommand raises this event
                    // after a translate command.
                    MainWorker.QuequeTask(this.Context, () => this.UpdateMetaDataAndStatus(true), (result) =>
                        {
                            if (!result.Success && result.Exception != null)
                            {
                                Logger.Error("LangPlugIn", "FormTransContainer", result.Exception);
                            }
                        });
                    break;
                case "SaveLayout":
                    // After a layout save these three caches are cleared, so the next reads load
                    // the metadata again and build a new UI copy. The item list is left as it is.
                    multiLangMetaDataProxy.FormMultiLangMetaData = null;
                    this.ToTranslateMetaData = null;
                    this.UIMetaData = null;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 导出多语表XML文件。语言包生成功能中用到此方法
        /// </summary>
        /// <param name="SrcLCID"></param>
        /// <param name="DesLCID"></param>
        /// <returns>导出的xml文件路径</returns>
        protected override string ExportMultiDataFile(int SrcLCID, int DesLCID)
        {
            // The metadata items for this locale pair are updated first, so the exported XML holds
            // the current translations.
            UpdateMetaData(SrcLCID, DesLCID); // 更新元数据翻译的词条
            string pkid = this.LangContext.FormID;

            // The result is keyed by 'metaData' followed by a locale ID. Only the key for DesLCID
            // is written to a file.
            Dictionary<string, string> metaDataXml = SQLScriptServiceHelper.GetBusinessObjectMetaData(this.MetaContext, pkid.ToString(), new int[] { DesLCID });

            // 返回带格式的文档，未格式化的文档太难读
            foreach (var key in metaDataXml.Keys)
            {
                // Example: the key 'metaData1033' gives '1033', which matches a DesLCID of 1033. A
                // bare 'metaData' key gives an empty string and is skipped.
                string keyLCID = key.Replace("metaData", "");
                if (keyLCID.Length > 0 && keyLCID.EqualsIgnoreCase(DesLCID.ToString()))
                {
                    string fileName = GetResourceTempFilePath(this.MetaContext, LangEnums.ResSourceType.DEFINATION, pkid, DesLCID);
                    // The file is written with Encoding.Unicode (UTF-16). Its temp path is built
                    // from the metadata context, the definition source type, the form ID and the
                    // locale.
                    using (XmlTextWriter xtw = new XmlTextWriter(fileName, Encoding.Unicode))
                    {
                        xtw.Formatting = Formatting.Indented;
                        xtw.WriteRaw(metaDataXml[key]); // metaDataXml[key] 此为完整的XML文档
                        xtw.Close();
                    }
                    return fileName;
                }
            }
            // An empty string means no key matched DesLCID and no file was written.
            return string.Empty;
        }

        private void UpdateMetaData(int sourceLocaleId, int destLocaleId)
        {
            // A separate tool context lets the locale pair differ from the pair being translated,
            // as in the zh-CN to zh-TW update in UpdateMetaDataAndStatus.
            LangToolContext context = new LangToolContext()
            {
                FormID = this.LangContext.FormID,
                SourceLocaleID = sourceLocaleId.ToString(),
                DestLocaleID = destLocaleId.ToString()
            };
            try
            {
                LangToolUtil.UpdateMetaDataItem(this.Context, context, this.MetaContext);
            }
            catch (Exception ex)
            {
                // Errors are shown with message, source and stack trace and are not rethrown, so
                // ExportMultiDataFile and UpdateMetaDataAndStatus continue after a failure here.
                StringBuilder msg = new StringBuilder();
                msg.AppendFormat("Message: {0}", ex.Message);
                msg.AppendLine();
                msg.AppendFormat("Source: {0}", ex.Source);
                msg.AppendLine();
                msg.AppendFormat("StackTrace: {0}", ex.StackTrace);
                this.View.ShowErrMessage(msg.ToString());
            }
        }

        protected override DynamicObject[] GetAutoTranTranWords()
        {
            // Same-word data is looked up by the form's multilingual metadata ID and the locale
            // pair, narrowed by the current filter. Both locale IDs are parsed with int.Parse,
            // which throws on a non-numeric value.
            return LangTranSameServiceHelper.GetTranlateSameData_ForMeta(this.Context, this.multiLangMetaDataProxy.FormMultiLangMetaData.MetaData.Id, int.Parse(this.LangContext.SourceLocaleID), int.Parse(this.LangContext.DestLocaleID), FilterParam);
        }

        /// <summary>
        /// 行字符串被修改时执行
        /// </summary>
        /// <param name="row">行号</param>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        /// <param name="fieldKey">列标识</param>
        protected override void RecordChangedData(int row, string oldValue, string newValue, string fieldKey)
        {
            // Only edits to the destination column are pushed into the cached items, and they also
            // spread to other rows with the same source text. The field key comparison is
            // case-sensitive.
            if (fieldKey.Equals("FDestValue"))
            {
                this.UpdateTransItemDestValue(row, newValue, true);
            }
            base.RecordChangedData(row, oldValue, newValue, fieldKey);
        }

        protected override void SetGridColAppearance(ControlAppearance ap, int visible)
        {
            base.SetGridColAppearance(ap, visible);
            // Both text columns are forced visible with a width of 200, whatever visibility and
            // width the base call gave them.
            switch (ap.OriginKey.ToUpper())
            {
                case "FSOURCEVALUE": // 原文本
                    {
                        ap.Visible = -1;
                        ap.Width = new LocaleValue("200");
                        break;
                    }
                case "FDESTVALUE": // 译文本
                    {
                        ap.Visible = -1;
                        ap.Width = new LocaleValue("200");
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// 自动保存，用于快速切换翻译，保存翻译结果。
        /// 会自动更新元数据。
        /// </summary>
        /// <returns></returns>
        protected bool AutoSaveData()
        {
            // The save counts as successful when the service returns at least one object, and only
            // then does the metadata and status update run. NeedSaveData is not cleared here.
            bool isSaveSuccess = BusinessDataServiceHelper.Save(this.View.Context, this.NeedSaveData.Values.ToArray()).Length > 0;
            if (isSaveSuccess)
            {
                this.UpdateMetaDataAndStatus();
            }

            return isSaveSuccess;
        }

        protected override void OnRefresh()
        {
            // The old copy is dropped first and a new one is built from ToTranslateMetaData, so
            // decorations made to the previous copy are gone.
            UIMetaData = null;
            UIMetaData = (FormMetadata)ObjectUtils.CreateCopy(ToTranslateMetaData);
        }

        /// <summary>
        /// 根据存储结构加载专业化的弹性域翻译表单
        /// </summary>
        /// <param name="word"></param>
        /// <param name="showType"></param>
        /// <param name="statusType"></param>
        /// <param name="formParam"></param>
        protected override void LoadLangTranForm(DynamicObject word, ShowType showType, OperationStatus statusType, Dictionary<string, object> formParam)
        {
            BillShowParameter param = new BillShowParameter();
            param.FormId = LangContext.ListFormID;
            param.OpenStyle.ShowType = ShowType.InContainer;
            // A row with an Id other than 0 opens that stored record. A new row opens with no key.
            if (word["Id"].ToString() != "0")
            {
                param.PKey = word["Id"].ToString();
            }
            // A new page ID is made only when no translation form is open. Otherwise the parameter
            // keeps its default page ID and TranFormPageId is not replaced.
            if (string.IsNullOrEmpty(TranFormPageId))
            {
                TranFormPageId = Guid.NewGuid().ToString();
                param.PageId = TranFormPageId;
            }
            param.Status = statusType;

            // 自定义参数
            param.CustomParams.Add("TargetKey", this.WordListEntityKey);
            param.CustomParams.Add("SourceLocaleID", LangContext.SourceLocaleID);
            param.CustomParams.Add("DestLocaleID", LangContext.DestLocaleID);
            if (!ListUtils.IsEmpty(formParam))
            {
                foreach (var p in formParam)
                {
                    // Extra parameters reach the form through the view session. The close callback
                    // below sets each of those keys back to null.
                    this.View.Session[p.Key] = p.Value;
                }
            }

            // 显示翻译表单
            this.View.ShowForm(param, delegate (FormResult result)
            {
                // Clearing the page ID on close stops EntityRowClick from binding rows to a form
                // that is no longer open.
                TranFormPageId = string.Empty;
                if (!ListUtils.IsEmpty(formParam))
                {
                    foreach (var p in formParam)
                    {
                        this.View.Session[p.Key] = null;
                    }
                }
            });
        }

        protected override void OnBindDataToGrid()
        {
            bool changed;
            // The items are fetched anew on each bind, not through the lazy getter, so the changed
            // flag reflects this fetch.
            _multiLangWordTransList = multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out changed, true, FilterParam);
            // The prompt and the tbBuildWords button appear only for an unfiltered view that
            // translates 2052 (zh-CN) to 1033 (en-US) and has changed items.
            if (changed
                && (FilterParam == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(FilterParam.FilterString))
                && LangContext.DestLocaleID == "1033" && LangContext.SourceLocaleID == "2052")
            {
                this.View.ShowMessage(ResManager.LoadKDString("库版本发生变化存在新增未同步的词条， 请获取新增词条！", "002073030013147", SubSystemType.LANG), MessageBoxType.Advise);         
                BarItemControl control = this.View.GetBarItem(string.Empty, "tbBuildWords");
                if (control != null)
                {
                    control.Visible = true;
                }
            }

            DynamicObjectCollection entryData = (DynamicObjectCollection)View.Model.DataObject[WordListEntityKey];

            entryData.Clear();
            // The translation bill's metadata supplies the object type for new rows.
            FormMetadata metaData = CacheManagerHelper.GetFormMetaData(this.View.Context, LangContext.ListFormID);
            DynamicObject[] translatedWords = multiLangMetaDataProxy.GetTranslatedWords(LangContext.FormID, LangContext.SourceLocaleID, LangContext.DestLocaleID);
            List<DynamicObject> modifyValue = new List<DynamicObject>();
            foreach (var item in MultiLangWordTransList)
            {
                var wordItem = item.Value;
                // Stored rows are matched to items by comparing SourceEntryId with WordPK as
                // strings. When several rows match, the first is used.
                var word = translatedWords.FirstOrDefault(f => f["SourceEntryId"].ToString() == wordItem.WordPK.ToString());
                if (word != null)
                {
                    // A stored translation replaces the item's DestValue, so the cached items hold
                    // what was saved. A null stored value leaves the item's value as it was.
                    if (word["DestValue"] != null)
                    {
                        wordItem.DestValue = word["DestValue"].ToString();
                    }
                    this.UpdateWordInfo(word, wordItem);
                    // The row is marked not dirty after UpdateWordInfo writes item data into it,
                    // so those writes alone do not count as edits. Only a source text change below
                    // is collected.
                    word.DataEntityState.SetDirty(false);
                    // Example: the item source 'Name' and the stored source 'name' count as equal.
                    // 'Name' and 'Full name' differ, so the row takes the new source and is added
                    // to modifyValue.
                    if (!StringUtils.EqualsIgnoreCase(wordItem.SourceValue, word["SourceValue"].ToString()))
                    {
                        word["SourceValue"] = wordItem.SourceValue;
                        modifyValue.Add(word);
                    }

                    entryData.Add(word);
                }
                else if (wordItem.WordPK > 0)
                {
                    // 不存在时，根据新的元数据词条新增
                    DynamicObject newWord = new DynamicObject(metaData.BusinessInfo.GetDynamicObjectType());

                    // An item with no stored row and a positive WordPK becomes a new row with
                    // status A, stamped with the current user and time. Each one is inserted at
                    // the top, so new words appear first, in reverse item order.
                    newWord["BillNo"] = wordItem.WordPK;            // 随便写。
                    newWord["SourceEntryId"] = wordItem.WordPK;
                    newWord["ObjectId"] = wordItem.ObjectId;
                    newWord["Version"] = wordItem.Version;
                    newWord["SourceValue"] = wordItem.SourceValue;
                    newWord["DestValue"] = wordItem.DestValue;
                    newWord["SourceLocaleId"] = LangContext.SourceLocaleID;
                    newWord["DestLocaleId"] = LangContext.DestLocaleID;
                    newWord["DocumentStatus"] = "A";
                    newWord["InvalideStatus"] = "A";    // 无效列默认值设置为A
                    newWord["CreatorId_Id"] = this.View.Context.UserId;
                    newWord["CreateDate"] = DateTime.Now;

                    this.UpdateWordInfo(newWord, wordItem);

                    entryData.Insert(0, newWord);
                }
                else
                {
                    // 没有词条ID的，忽略
                }
            }

            // When source texts changed, the grid is cut down to only those rows. This happens at
            // most three times per container instance.
            if (modifyValue.Count > 0 && notSyncContentWordsEscapeCount++ < 3)
            {
                this.View.ShowErrMessage(string.Format("存在下述{0}条词条内容在新版本中已经修改！请重新翻译！", modifyValue.Count));
                entryData.Clear();
                foreach (var item in modifyValue)
                {
                    entryData.Add(item);
                }
            }
            View.UpdateView(WordListEntityKey);
            // The status is recomputed only when no source text changed. Otherwise it is left as
            // it was.
            if (modifyValue.IsEmpty())
            {
                UpdateTranslatedStatus();
            }   
        }

        protected override void AfterExecuteStateCommand(AbstractStateConvertCommand command, List<DynamicObject> objs)
        {
            base.AfterExecuteStateCommand(command, objs);

            // Runs only for translate commands that have rows. Each row's new DestValue is copied
            // into its cached item. If a row has no item, the items are reloaded from the proxy
            // and the loop stops, so later rows take their values from that reload.
            if (command is TranslateCommand && !objs.IsEmpty())
            {
                // 当前词条在中文包中有，同时也要修改中文包中的destValue
                foreach (var item in objs)
                {
                    object destValue = item["DestValue"];
                    MetaDataMultiLangTransItem wordItem = this.MultiLangWordTransList.Values.FirstOrDefault(w => item["SourceEntryId"].ToString() == w.WordPK.ToString());
                    if (wordItem != null)
                    {
                        // A null destination is stored in the item as an empty string.
                        wordItem.DestValue = destValue == null ? "" : destValue.ToString();
                    }
                    else
                    {
                        ReloadMetaDataProxyItem();
                        break;
                    }
                }

                // 保存弹性域
                IDynamicFormViewService formViewService = View as IDynamicFormViewService;
                // Raises EditSave on this same page through the view service, which reaches
                // CustomEvents and a save that reloads first. If the view does not implement the
                // service, nothing is saved here.
                if (formViewService != null)
                {
                    formViewService.CustomEvents(this.View.PageId, "EditSave", null);
                }
            }
        }

        private void ReloadMetaDataProxyItem()
        {
            // Clears the proxy's cached form metadata, the target metadata and its UI copy, then
            // fetches the items again. The lazy getters reload the metadata on the next access.
            MultiLangMetaDataProxy proxy = multiLangMetaDataProxy;
            proxy.FormMultiLangMetaData = null;
            this.ToTranslateMetaData = null;
            this.UIMetaData = null;

            bool changed;
            _multiLangWordTransList = proxy.GetMetaDataMultiLangTransItems(out changed, true, FilterParam);
        }

        /// <summary>
        /// 更新单据体中词条的其他信息
        /// </summary>
        /// <param name="tranItem">单据体</param>
        /// <param name="wordItem">对应的元数据</param>
        protected void UpdateWordInfo(DynamicObject tranItem, MetaDataMultiLangTransItem wordItem)
        {
            tranItem["TypeName"] = wordItem.TypeName;
            tranItem["PropertyName"] = wordItem.PropertyName;
            // An empty or whitespace invalid status becomes A, the default that new rows also get,
            // so UpdateTranslatedStatus counts these rows.
            tranItem["InvalideStatus"] = ObjectUtils.IsNullOrEmptyOrWhiteSpace(wordItem.InValidStatus) ? "A" : wordItem.InValidStatus;
            tranItem["InvaliderId_Id"] = wordItem.InValiderId;
            // The invalid date is set only when the invalider ID converts to a nonzero number. An
            // ID of 0 gives null.
            tranItem["InvalideDate"] = Convert.ToInt32(wordItem.InValiderId) == 0 ? null : (object)wordItem.InValidDate;
            tranItem["SubmitDate"] = wordItem.SubmitDate;
        }

        /// <summary>
        /// 更新翻译状态，翻译完成后调用
        /// </summary>
        private void UpdateMetaDataAndStatus(bool needReloads = false)
        {
            // The status update in finally runs even when the save throws. The exception still
            // reaches the caller, and for the queued callers it ends up in the logged result.
            try
            {
                // 翻译保存时会改变MultiLangWordTransList对象，需要重新加载
                if (needReloads)
                {
                    this.ReloadMetaDataProxyItem();
                }

                // 保存翻译后的元数据
                this.multiLangMetaDataProxy.SaveTranslatedMetaData();

                // 如果翻译为英文且源语言为简体中文时，将多语包资料更新到繁体中文中
                if (int.Parse(LangContext.DestLocaleID) == 1033 && int.Parse(LangContext.SourceLocaleID) == (int)LangEnums.LocalLngEnum.ZH_CN)
                {
                    // UpdateMetaData shows its own errors instead of throwing, so a failure in the
                    // zh-TW update does not stop the status update.
                    this.UpdateMetaData((int)LangEnums.LocalLngEnum.ZH_CN, (int)LangEnums.LocalLngEnum.ZH_TW);
                }
            }
            finally
            {
                // 更新翻译进度
                this.UpdateTranslatedStatus();
            }
        }

        /// <summary>
        /// The status is computed on the calling thread from the grid or the items, and only the
        /// write is queued.
        /// </summary>
        protected virtual void UpdateTranslatedStatus()
        {
            DynamicObjectCollection entryData = (DynamicObjectCollection)View.Model.DataObject[WordListEntityKey];

            BOSEnums.Enu_MetaObjTransStatus metaStatus = BOSEnums.Enu_MetaObjTransStatus.Translated;

            // The form stays "Translating" while any row with InvalideStatus "A" has an empty or
            // null DestValue. Otherwise it is "Translated". An empty grid therefore counts as
            // translated. A filtered grid holds only some words, so then all of them are counted.
            if (FilterParam != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(FilterParam.FilterString))
            {
                bool changed;
                // With a filter, the full unfiltered item list is fetched and passed to
                // LangToolUtil.GetTranslatedStatus.
                metaStatus = LangToolUtil.GetTranslatedStatus(this.multiLangMetaDataProxy.GetMetaDataMultiLangTransItems(out changed, true).Values.ToList(), false);
            }
            else if (entryData.FirstOrDefault(p => (p["DestValue"] == null || StringUtils.IsEmpty(p["DestValue"].ToString()))
                && p["INVALIDESTATUS"].ToString() == "A") != null)
            {
                // Example: rows (A, 'Save'), (A, '') and (B, '') give Translating because of the
                // second row. Without that row, the B row alone would leave the status Translated.
                metaStatus = BOSEnums.Enu_MetaObjTransStatus.Translating;
            }

            // The computed value is captured before queuing, so later grid changes do not affect
            // this write. A failure is only logged.
            MainWorker.QuequeTask(this.Context, () => { this.multiLangMetaDataProxy.UpdateTranslatedStatus(metaStatus); }, (result) =>
            {
                if (!result.Success && result.Exception != null)
                {
                    Logger.Error("LangPlugIn", "FormTransContainer", result.Exception);
                }
            });
        }

        /// <summary>
        /// 根据翻译结果动态创建元数据并展示在面板中
        /// </summary>
        private void ShowMetaDataForm(ShowType showType, OperationStatus statusType)
        {
            // Returns early while the floating view from an earlier call still exists. If that
            // view is gone, a new one opens with a new page ID.
            if (!StringUtils.IsEmpty(pageid))
            {
                var formView = View.GetView(pageid);
                if (formView != null)
                {
                    return;
                }
            }

            // Decoration is applied to the UI copy, leaving ToTranslateMetaData, which is what
            // gets saved, untouched. The floating form is made translatable in place: its own
            // plug-ins are disabled and the translation edit plug-in (a disabled-function one)
            // takes their place.
            new TranslatableDecorator().Decorate(UIMetaData.BusinessInfo.GetForm());

            string pluginname;

            // Only the show parameter is used here, and the plug-in name output is ignored. The
            // parameter carries the metadata's form ID and the multilangCenterHandled flag.
            var param = GetDynamicFormShowParameter(ToTranslateMetaData, out pluginname);

            // The form is shown in this container's FPanelTranForm panel.
            param.OpenStyle.TagetKey = "FPanelTranForm";
            param.OpenStyle.ShowType = showType;
            if (param is BillShowParameter)
            {
                ((BillShowParameter)param).Status = statusType;
            }

            // 自定义参数
            param.CustomParams.Add("TargetKey", this.WordListEntityKey);
            param.CustomParams.Add("SourceLocaleID", LangContext.SourceLocaleID);
            param.CustomParams.Add("DestLocaleID", LangContext.DestLocaleID);

            // CustomizeMetaData supplies the decorated UI copy and the source locale, so the panel
            // shows the source-language text.
            param.CustomUIMetaData = CustomizeMetaData;

            // These writes change the MetaContext object itself and are not undone. The time zones
            // are copied from the current user's context.
            MetaContext.UserId = 16394;
            MetaContext.CurrentUserTimeZone = Context.CurrentUserTimeZone;
            MetaContext.SystemTimeZone = Context.SystemTimeZone;
            param.Context = MetaContext;
            // The new page ID is kept in pageid so that the next call can find this view.
            param.PageId = pageid = Guid.NewGuid().ToString();

            this.View.ShowForm(param);
        }

        private void PreviewResult()
        {
            string pluginname;

            // Unlike the panel, the preview opens in a new main tab and uses the destination
            // locale through CustomPreViewUIMetaData. It adds the layout plug-in chosen by
            // GetDynamicFormShowParameter and the disabled-function edit plug-in.
            var param = GetDynamicFormShowParameter(ToTranslateMetaData, out pluginname);
            param.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.MainNewTabPage;
            param.CustomUIMetaData = CustomPreViewUIMetaData;
            // The user locale is switched to the destination locale for the preview and restored
            // when the preview closes. The user ID and time zones are not restored.
            var currentinfo = MetaContext.UserLocale;
            CultureInfo destLocale = new CultureInfo(int.Parse(LangContext.DestLocaleID));
            MetaContext.UserLocale = destLocale;
            MetaContext.UserId = 16394;
            MetaContext.CurrentUserTimeZone = Context.CurrentUserTimeZone;
            MetaContext.SystemTimeZone = Context.SystemTimeZone;
            // Example: model sub type 100 gives CustomLayoutEditForBill, so the class name becomes
            // Kingdee.BOS.Lang.PlugIn.CustomLayout.CustomLayoutEditForBill in the
            // Kingdee.BOS.Lang.PlugIn assembly.
            param.DynamicPlugins.Add(new Kingdee.BOS.Core.Metadata.FormElement.PlugIn() { ClassName = string.Format("Kingdee.BOS.Lang.PlugIn.CustomLayout.{0}, Kingdee.BOS.Lang.PlugIn", pluginname), IsEnabled = true });
            param.DynamicPlugins.Add(new Kingdee.BOS.Core.Metadata.FormElement.PlugIn() { ClassName = "Kingdee.BOS.Lang.PlugIn.DisabledFuncFormEditPlugIn,Kingdee.BOS.Lang.PlugIn", IsEnabled = true });
            param.Context = MetaContext;

            // 设置窗体大小，宽高从元数据重新取值
            LangToolUtil.DoContextAction(param.Context, () =>
            {
                // Width and height are read from the target layout through
                // LangToolUtil.DoContextAction with the metadata context. The int casts drop any
                // fractional part.
                FormAppearance fa = ToTranslateMetaData.GetLayoutInfo().GetFormAppearance();

                param.Width = (int)fa.Width;
                param.Height = (int)fa.Height;
            });

            // The metadata context is put in this view's session for the preview and removed when
            // the preview closes.
            this.View.Session["MetaContext"] = MetaContext;
            this.View.ShowForm(param, delegate (FormResult p)
            {
                this.View.Session.Remove("MetaContext");

                this.MetaContext.UserLocale = currentinfo;
            });
        }

        private DynamicFormShowParameter GetDynamicFormShowParameter(FormMetadata meta, out string customlayoutpluginname)
        {
            DynamicFormShowParameter param = null;
            customlayoutpluginname = null;
            // The model sub type picks the show parameter and the layout plug-in: 100 gets a bill
            // parameter and 220 a system parameter one. 500/502 and 900–902 get generic parameters
            // with their own plug-ins, and any other value gets the dynamic-form plug-in.
            switch (((AbstractBusinessMetadata)meta).ModelTypeSubId)
            {
                // 单据
                case 100:
                    param = new BillShowParameter();
                    customlayoutpluginname = "CustomLayoutEditForBill";
                    break;
                case 220:
                    param = new SystemParameterShowParameter();
                    customlayoutpluginname = "CustomLayoutEditForDynamicForm";
                    break;
                case 500:
                case 502:
                    customlayoutpluginname = "CustomLayoutEditForCommonFilter";
                    param = new DynamicFormShowParameter();
                    break;
                case 900:
                case 901:
                case 902:
                    customlayoutpluginname = "CustomLayoutEditForSysReport";
                    param = new DynamicFormShowParameter();
                    break;
                default:
                    customlayoutpluginname = "CustomLayoutEditForDynamicForm";
                    param = new DynamicFormShowParameter();
                    break;
            }

            param.FormId = ((AbstractBusinessMetadata)meta).Id;
            // Every parameter built here carries multilangCenterHandled set to true.
            param.CustomParams.Add("multilangCenterHandled", "true");
            return param;
        }

        /// <summary>
        /// 装饰翻译目标（主要是Disable掉功能按钮、菜单），方便翻译
        /// </summary>
        /// <param name="uiMetaData"></param>
        private void DecorateMetaDataForm(FormMetadata uiMetaData)
        {
            // Disables business functions on the given form in place. CustomPreViewUIMetaData
            // applies this to the cached UI copy, so the decoration stays on that copy until
            // OnRefresh or a cache reset rebuilds it.
            Form form = uiMetaData.BusinessInfo.GetForm();
            FormDecorator decorator = new DisableBizFuncDecorator();

            decorator.Decorate(form);
        }

        private void CustomizeMetaData(CustomUIMetaDataArgs e)
        {
            // The panel renders with the source locale ID, parsed from the context string.
            e.LCId = int.Parse(this.LangContext.SourceLocaleID);
            e.FormMetadata = UIMetaData;
        }

        private void CustomPreViewUIMetaData(CustomUIMetaDataArgs e)
        {
            // The preview uses the destination locale and the same cached UI copy. After
            // decoration, the copy gets a new GUID as its version on every preview.
            e.LCId = int.Parse(this.LangContext.DestLocaleID);
            e.FormMetadata = UIMetaData;
            this.DecorateMetaDataForm(e.FormMetadata);

            ((AbstractBusinessMetadata)e.FormMetadata).Version = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 获得触发批量事件的行集合
        /// </summary>
        /// <param name="row">当前行号</param>
        /// <returns></returns>
        private IEnumerable<MetaDataMultiLangTransItem> GetFireEventRow(int row)
        {
            // Finds every cached item whose WordPK equals the row's SourceEntryId parsed as an
            // int, and int.Parse throws on a non-numeric value. The query is lazy and runs when
            // the caller enumerates it.
            DynamicObjectCollection entryData = (DynamicObjectCollection)View.Model.DataObject[WordListEntityKey];
            DynamicObject tranData = entryData[row];
            var selectRows = from tranItem in this.MultiLangWordTransList
                             where tranItem.Value.WordPK == int.Parse(tranData["SourceEntryId"].ToString())
                             select tranItem.Value;
            return selectRows;
        }

        /// <summary>
        /// 展示当前多语翻译的基对象
        /// </summary>
        private void TranslateBaseObject()
        {
            // There is no base object when the metadata does not inherit or its BaseObjectId is
            // blank. Then only a message is shown.
            if (((AbstractBusinessMetadata)ToTranslateMetaData).IsInheritElement == false || string.IsNullOrWhiteSpace(((AbstractBusinessMetadata)ToTranslateMetaData).BaseObjectId))//判断是否有基元数据，没有则弹出提示框
            {
                this.View.ShowMessage(ResManager.LoadKDString("没有基对象！", "002073030002965", SubSystemType.LANG));
            }
            else
            {
                // Reads the base object's name and subsystem from the metadata database. If no row
                // comes back, nothing opens.
                DataTable baseClass = MultiLangToolServiceHelper.GetObject(MetaContext, ((AbstractBusinessMetadata)ToTranslateMetaData).BaseObjectId);
                if (baseClass != null && baseClass.Rows.Count > 0)
                {
                    DynamicFormShowParameter param = new DynamicFormShowParameter();
                    param.OpenStyle.ShowType = ShowType.Modal;
                    param.OpenStyle.TagetKey = "FMainTab";
                    param.Caption = baseClass.Rows[0]["FName"].ToString();
                    param.SubSystemId = baseClass.Rows[0]["fsubsystemid"].ToString();
                    param.PermissionItemId = "";
                    // Opens another instance of this container for the base object.
                    // TransTargetFormID carries the base ID that OnInitialize reads, and the
                    // locale IDs are passed on.
                    param.CustomParams["TransTargetFormID"] = ((AbstractBusinessMetadata)ToTranslateMetaData).BaseObjectId;
                    param.FormId = param.ObjectTypeId = "BOS_LangFormTransContainer";
                    param.CustomParams["SourceLocaleId"] = LangContext.SourceLocaleID;
                    param.CustomParams["DestLocaleId"] = LangContext.DestLocaleID;
                    // The new container's OnInitialize reads MetaContext from its parent's
                    // session. That is why it is set on the parent before showing and cleared on
                    // close.
                    View.ParentFormView.Session["MetaContext"] = MetaContext;
                    View.ParentFormView.ShowForm(param, result =>
                    {
                        View.ParentFormView.Session["MetaContext"] = null;
                    });
                    // The action is sent to the parent view, since that is where the new form was
                    // shown.
                    View.SendDynamicFormAction(View.ParentFormView);
                }
            }
        }

        /// <summary>
        /// 更新译文
        /// </summary>
        /// <param name="row">行号</param>
        /// <param name="newValue">新的译文值</param>
        /// <param name="isUpdateSameWords">是否更新相同词条，编辑时修改是true，自动翻译时修改为false</param>
        private void UpdateTransItemDestValue(int row, string newValue, bool isUpdateSameWords)
        {
            // Each matching cached item takes the new text. With isUpdateSameWords set, every
            // other grid row whose source text matches, ignoring case, is set through the model.
            IEnumerable<MetaDataMultiLangTransItem> allWords = this.GetFireEventRow(row);
            foreach (var item in allWords)
            {
                item.DestValue = newValue;
                // 更新相同词条
                if (isUpdateSameWords)
                {
                    DynamicObjectCollection entryData = (DynamicObjectCollection)View.Model.DataObject[WordListEntityKey];
                    IEnumerable<DynamicObject> entrys = entryData.Where(entry => StringUtils.EqualsIgnoreCase(entry["SourceValue"].ToString(), item.SourceValue));
                    foreach (var entry in entrys)
                    {
                        // 如果是当前修改的行则跳过
                        if (entryData[row].Equals(entry))
                        {
                            continue;
                        }
                        else
                        {
                            // Example: rows 0 and 3 both have the source 'Cancel'. Changing row
                            // 0's destination to 'Abort' sets row 3 to 'Abort' through the model,
                            // using row 3's grid index.
                            View.Model.SetValue("FDestValue", newValue, entryData.IndexOf(entry));
                        }
                    }
                }
            }
        }
    }
}
