/*
 * Hosts an editable grid of translation words inside a parent form, built at runtime from one of
 * three translation bill templates chosen by resource type. When the business info is set up, the
 * template's first-entity fields are copied into the second entity of the opening form, and the
 * layout step copies the matching appearances in the same ListTabIndex order. Both steps read
 * fields filled earlier in the setup, so the order OnInitialize, OnSetBusinessInfo,
 * OnSetLayoutInfo matters. Rows come from the parent view's session before binding. Each edit is
 * queued in NeedSaveData by SourceEntryId until a toolbar save, auto-translation or state command
 * runs. Row clicks open or retarget one translation bill form, tracked through TranFormPageId.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Lang.BusinessEntity;
using Kingdee.BOS.Lang.Command.ShowFormCommand;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.Filter;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Lang;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using ResSourceType = Kingdee.BOS.Lang.Enum.LangEnums.ResSourceType;

namespace Kingdee.BOS.Lang.PlugIn.LangTools
{
    public class TranDataDynamicContainerPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Property name of the word entity in the model; it holds the same literal as
        /// WordListEntityKey further down.
        /// </summary>
        private const string EntityKey = "FEntity";
        /// <summary>
        /// Key in the parent view's session under which LoadWordList expects an array of
        /// DynamicObject word rows.
        /// </summary>
        private const string WordListObjsSessionKey = "WordListObjsSessionKey";
        /// <summary>
        /// Parsed from the "ResSourceType" custom parameter by InitResourceType. It selects the
        /// template form and is passed to the save and auto-translation services.
        /// </summary>
        private ResSourceType _resSourceType;
        /// <summary>
        /// Template business and layout info, copied in OnSetBusinessInfo and read again in
        /// OnSetLayoutInfo.
        /// </summary>
        private BusinessInfo _formBusinessInfo;
        LayoutInfo _formLayoutinfo;
        /// <summary>
        /// Key of the template's first entity, whose fields become the grid columns.
        /// </summary>
        private string _formHeadEntityKey;
        /// <summary>
        /// Key of the opening form's second entity, which receives the copied fields and the grid.
        /// Toolbar visibility looks bar items up under this key.
        /// </summary>
        private string _wordListEntityKey;
        /// <summary>
        /// EntryName of the template's second entity, left null when the template has a single
        /// entity. It is given to TranslateCommand and used as the history collection's property
        /// name in DoAutoTranFromTranWords.
        /// </summary>
        private string HistroyEntityKey { get; set; }
        private Dictionary<ResSourceType, string> _ResSourceTypeFormId;
        /// <summary>
        /// Built on first read and kept. Only CodeString, InitData and Metadata have entries, so
        /// any other type makes OnSetBusinessInfo throw.
        /// </summary>
        Dictionary<ResSourceType, string> ResSourceTypeFormId
        {
            get
            {
                if (_ResSourceTypeFormId == null)
                {
                    _ResSourceTypeFormId = GetResSourceTypeFormIdDictionary();
                }
                return _ResSourceTypeFormId;
            }
        }

        /// <summary>
        /// Edited rows waiting to be saved, keyed by the row's SourceEntryId string. Editing one
        /// row twice leaves a single entry that points at the live row object.
        /// </summary>
        protected Dictionary<string, DynamicObject> needSaveData;

        protected Dictionary<string, DynamicObject> NeedSaveData
        {
            get
            {
                if (needSaveData == null)
                {
                    needSaveData = new Dictionary<string, DynamicObject>();
                }
                return needSaveData;
            }
            set
            {
                needSaveData = value;
            }
        }
        private LangToolContext _langContext;
        /// <summary>
        /// Shared state handed to commands, services and the translation form: the source and
        /// destination locale ids and the form ids. It is created on first access.
        /// </summary>
        public LangToolContext LangContext
        {
            get
            {
                if (_langContext == null)
                {
                    _langContext = new LangToolContext();
                }
                return _langContext;
            }
            set
            {
                _langContext = value;
            }
        }
        #region ability

        /// <summary>
        /// Throws a KDException when the resource type parameter is missing or not an integer,
        /// before any metadata is built.
        /// </summary>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            InitResourceType(e.Paramter);
        }

        public override sealed void OnSetBusinessInfo(SetBusinessInfoArgs e)
        {
            #region init resource type
            // Parses the view's open parameter again, with the same checks and exceptions as in
            // OnInitialize.
            InitResourceType(this.View.OpenParameter);
            string formId;
            // For example, ResSourceType.InitData gives FormIdConst.BOS_LangInitDataTransBill; an
            // unmapped type stops form setup with an exception.
            if (!ResSourceTypeFormId.TryGetValue(_resSourceType, out formId))
            {
                throw new KDException("", "此ResSourceType类型未处理!");
            }
            var frm = CacheManagerHelper.GetFormMetaData(this.View.Context, formId);
            // Works on a copy, so the FireUpdateEvent and EntityKey changes below land on the copy
            // and not on the instance returned by the cache helper.
            var copyFrm = (FormMetadata)frm.CreateCopy();
            _formBusinessInfo = copyFrm.BusinessInfo;
            _formLayoutinfo = copyFrm.GetLayoutInfo();
            _formHeadEntityKey = this._formBusinessInfo.Entrys[0].Key;
            //get two entity object key
            if (this._formBusinessInfo.Entrys.Count > 1)
            {
                // Only a template with two or more entities gets a history key.
                HistroyEntityKey = this._formBusinessInfo.Entrys[1].EntryName;
            }


            #endregion

            #region biz

            // The opening form must have at least two entities, because index 1 is read without a
            // check.
            var newBInfo = (BusinessInfo)this.View.OpenParameter.FormMetaData.BusinessInfo.CreateCopy();
            _wordListEntityKey = newBInfo.Entrys[1].Key;

            // Fields are added in ListTabIndex order, so the column order follows the template's
            // tab order; OnSetLayoutInfo sorts the appearances the same way.
            foreach (var f in this._formBusinessInfo.Entrys[0].Fields.OrderBy(c => c.ListTabIndex))
            {

                // Each copied field fires the update event, which reaches DataChanged and queues
                // the row. Moving it to the word entity turns the template's head fields into grid
                // columns.
                f.FireUpdateEvent = FireUpdateEvent.Yes;
                f.EntityKey = _wordListEntityKey;

                newBInfo.Add(f);
            }

            newBInfo.Entrys[0].TableName = this._formBusinessInfo.Entrys[0].TableName;
            newBInfo.Entrys[1].EntryPkFieldName = this._formBusinessInfo.GetForm().PkFieldName;

            // The merged info serves as both the form and the bill business info.
            e.BusinessInfo = newBInfo;
            e.BillBusinessInfo = newBInfo;
            #endregion
        }

        public override sealed void OnSetLayoutInfo(SetLayoutInfoArgs e)
        {
            var layoutinfo = (LayoutInfo)this.View.OpenParameter.FormMetaData.GetLayoutInfo().CreateCopy();
            // through layout to override field  meta by applinacation biz.
            var headAp = _formLayoutinfo.GetEntityAppearance(_formHeadEntityKey);
            // The join keeps only the head-layout appearances whose key matches a head field, so
            // appearances with no field are dropped. It then sorts them by that field's
            // ListTabIndex.
            var copyAppers = from appearance in headAp.Layoutinfo.Appearances
                             join field in this._formBusinessInfo.Entrys[0].Fields on appearance.Key equals field.Key
                             select new { appearance, field }
                             into c
                             orderby c.field.ListTabIndex
                             select c.appearance;

            foreach (ControlAppearance appearance in copyAppers)
            {
                // Passes the appearance's own Visible value back, so visibility is unchanged and
                // only the width is set.
                SetGridColAppearance(appearance, appearance.Visible);
                appearance.Height = new LocaleValue("21", (int)LangEnums.LocalLngEnum.ZH_CN);
                appearance.EntityKey = _wordListEntityKey;
                layoutinfo.Add(appearance);
            }

            e.LayoutInfo = layoutinfo;
            // Enables the double-click that EntityRowDoubleClick handles, then rebuilds the grid's
            // columns from the merged appearance of the word entity.
            var entryGrid = this.View.GetControl<EntryGrid>(_wordListEntityKey);
            entryGrid.SetFireDoubleClickEvent(true);
            entryGrid.CreateDyanmicList(layoutinfo.GetEntityAppearance(_wordListEntityKey));

        }
        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);
            // Rows must be in the model before binding, so the grid shows the parent's words.
            LoadWordList();
            // Applies only when the TranDestValueDiff parameter was passed: selected-row sync is
            // shown and auto-translation is hidden.
            if (_bTranDestValueDiff)
            {
                SetListEntityBarItemVisiable("tbSyncSelectRow", true);
                SetListEntityBarItemVisiable("tbAutoTranSelect", false);
            }
        }
        /// <summary>
        /// After binding, each row is locked or unlocked from its status through SetGridRowsStatus.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            //set field readonly
            SetGridRowsStatus();
        }

        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            base.EntryBarItemClick(e);
            // Keys are compared in upper case, so the bar item keys match in any case. TBPREVIEW
            // and unknown keys do nothing.
            switch (e.BarItemKey.ToUpper())
            {
                case "TBSAVE":
                    // Saves only rows edited since the last save; the buffer is cleared once the
                    // save succeeds, so edits of a failed save stay queued.
                    this.ExecuteStateCommand(new TranslateCommand(true, HistroyEntityKey), NeedSaveData.Values.ToList());
                    break;
                case "TBAUTOTRANSELECT":
                    // Copies translations of matching source text into the selected rows and saves
                    // them, reporting the count.
                    DoAutoTranFromTranWords();
                    break;
                case "TBSYNCSELECTROW":
                    // Syncs the current selection with a LazyFilter, using SourceEntryId as the
                    // row key.
                    LangToolUtil.SyncCurSelectRow(this.View, EntityKey, new LazyFilter(), "SourceEntryId");
                    break;
                case "TBTRANSSEARCH":
                    // Opens the search form for the resource type held in LangContext.
                    this.ExecuteShowFormCommand(new SearchCommand(LangContext.ResSourceType), null);
                    break;
                case "TBSAVESELECT":
                    // With no list given, ExecuteStateCommand works on the selected rows, and it
                    // refuses while any edit is still queued.
                    this.ExecuteStateCommand(new TranslateCommand(true, HistroyEntityKey));
                    break;
                case "TBPREVIEW":
                    break;
                default:
                    break;
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // Every change to any field of any row queues that row.
            RecordChangedData(e.Row, e.OldValue, e.NewValue, e.Field.Key);
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            // The preset-data editor reads the allowed length of its column from the session; a word
            // list has no column, so no limit.
            BindEntryRowToTranForm(e.Row, _resSourceType == ResSourceType.InitData ? new Dictionary<string, object> { { "AllowLength", int.MaxValue } } : null);
        }

        /// <summary>
        /// A single click only retargets a translation form that is already open; opening one takes
        /// a double-click.
        /// </summary>
        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            if (!string.IsNullOrEmpty(TranFormPageId))
            {
                BindEntryRowToTranForm(e.Row);
            }

        }



        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);
            // "EditSave" saves the focused row at once through the metadata save helper and then
            // moves focus to the next row. The grid is looked up by WordListEntityKey and the data
            // by EntityKey, both "FEntity".
            if (e.EventName == "EditSave")
            {
                var entryGrid = this.View.GetControl<EntryGrid>(WordListEntityKey);
                var currentIndex = entryGrid.GetFocusRowIndex();
                var entry = this.View.BusinessInfo.GetEntity(EntityKey);
                var curData = this.View.Model.GetEntityDataObject(entry, currentIndex);

                LangToolUtil.SaveOperateDataMeta(this.Context, LangContext, _resSourceType, new List<DynamicObject> { curData });
                GoToNext(entryGrid, currentIndex);
            }
        }

        #endregion

        #region methods

        private Dictionary<ResSourceType, string> GetResSourceTypeFormIdDictionary()
        {
            var ResSourceTypeFormId = new Dictionary<ResSourceType, string>();
            // This map is local to the plugin and picks the template in OnSetBusinessInfo.
            // InitResourceType fills LangContext.FormID from LangToolUtil's own map instead.
            ResSourceTypeFormId.Add(ResSourceType.CodeString, FormIdConst.BOS_LangCodeStringTransBill);
            ResSourceTypeFormId.Add(ResSourceType.InitData, FormIdConst.BOS_LangInitDataTransBill);
            ResSourceTypeFormId.Add(ResSourceType.Metadata, FormIdConst.BOS_LangFormTransBill);
            return ResSourceTypeFormId;
        }

        /// <summary>
        /// Throws when "ResSourceType" is missing or not an integer; for example "2" becomes
        /// (ResSourceType)2. SourceLocaleId and DestLocaleId are read with ToString, so a missing
        /// one fails there.
        /// </summary>
        private void InitResourceType(DynamicFormOpenParameter openParameter)
        {
            //default initial resource type
            var resSourceType = openParameter.GetCustomParameter("ResSourceType");
            int resSourceTypeValue;
            if (resSourceType != null && int.TryParse(resSourceType.ToString(), out resSourceTypeValue))
            {
                _resSourceType = (ResSourceType)resSourceTypeValue;
            }
            else
            {
                throw new KDException("", "ResSourceType未正确初始化!");
            }
            //init language type
            LangContext.SourceLocaleID = openParameter.GetCustomParameter("SourceLocaleId").ToString();
            LangContext.DestLocaleID = openParameter.GetCustomParameter("DestLocaleId").ToString();

            // If the type is not in this map, FormID and ListFormID keep their earlier values.
            // LoadLangTranForm opens whatever FormID holds.
            var resSourceType2FormId = LangToolUtil.GetResSourceTypeFormIdDictionary();
            string formId;
            if (resSourceType2FormId
                .TryGetValue(_resSourceType, out formId))
            {
                LangContext.FormID = formId;
                LangContext.ListFormID = formId;
            }

            // 判断是否显示自动翻译项和选行翻译这个按钮，待翻译中显示这个
            _bTranDestValueDiff = openParameter.GetCustomParameter("TranDestValueDiff") == null ? false : true;
        }

        /// <summary>
        /// Empties the word entity, then fills it from the parent's session. With no parent view,
        /// no session key or an empty array, the grid stays empty.
        /// </summary>
        private void LoadWordList()
        {
            var entry = this.View.BusinessInfo.GetEntity(EntityKey);
            var curEntryData = this.View.Model.GetEntityDataObject(entry);
            curEntryData.Clear();
            if (this.View.ParentFormView != null && this.View.ParentFormView.Session.ContainsKey(WordListObjsSessionKey))
            {
                var words = this.View.ParentFormView.Session[WordListObjsSessionKey] as DynamicObject[];
                if (!ListUtils.IsEmpty(words))
                {
                    foreach (var w in words)
                    {
                        curEntryData.Add(w);
                    }
                }
            }
            // Pushes the rebuilt rows to the client.
            this.View.UpdateView(EntityKey);
        }

        /// <summary>
        /// Works in two modes. A given list (from TBSAVE) must be non-empty, otherwise a "no data
        /// changed" message shows. With no list, queued edits block the command and the selected
        /// rows are used, needing at least one. The proxy takes three callbacks. The first reloads
        /// base-data names, saves metadata, clears the queue, relocks rows and restores focus. The
        /// second shows an error titled with the command name. The third shows the operation
        /// result.
        /// </summary>
        protected void ExecuteStateCommand(AbstractStateConvertCommand command, List<DynamicObject> objs = null)
        {
            List<DynamicObject> needOperateData;
            if (objs != null)
            {
                if (objs.Count <= 0)
                {
                    this.View.ShowMessage(ResManager.LoadKDString("没有修改任何数据！", "002073010000460", SubSystemType.BOS));
                    return;
                }
                needOperateData = objs;
            }
            else
            {
                if (NeedSaveData.Count > 0)
                {
                    this.View.ShowWarnningMessage(ResManager.LoadKDString("请先将修改的词条保存后再进行操作!", "002073030013063", SubSystemType.BOS));
                    return;
                }
                needOperateData = GetSelectedWords(new AbstractDynamicObjectFilter());
                if (needOperateData.Count <= 0)
                {
                    this.View.ShowErrMessage(ResManager.LoadKDString("至少选择一条记录!", "002073010000493", SubSystemType.BOS), command.CommandName + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.BOS));
                    return;
                }
            }

            CommandExecuteProxy.ExecuteStateCommand(command, needOperateData, this.View.Context,
                () =>
                {
                    LoadBaseDataFieldRef(needOperateData);
                    LangToolUtil.SaveOperateDataMeta(Context, LangContext, _resSourceType, needOperateData);
                    NeedSaveData.Clear();
                    var entryGrid = this.View.GetControl<EntryGrid>(WordListEntityKey);
                    // The focus index is read before UpdateView, so GotoRow can return to the same
                    // row after the refresh.
                    var currentIndex = entryGrid.GetFocusRowIndex();
                    this.SetGridRowsStatus();
                    this.View.UpdateView(WordListEntityKey);
                    GridHelper.GotoRow(entryGrid, currentIndex, this.View, WordListEntityKey);
                    View.SendDynamicFormAction(View);
                }, p =>
                {
                    this.View.ShowErrMessage(p, command.CommandName + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.BOS));
                }, p =>
                {
                    InteractionHelper.ShowOperationResult(this.View, p);
                });
        }

        /// <summary>
        /// Maps the grid's selected indexes onto the model collection and keeps the rows the filter
        /// accepts; for example, selected rows [0, 3] with an accept-all filter return rows 0 and
        /// 3. An empty collection returns before the grid is read.
        /// </summary>
        protected List<DynamicObject> GetSelectedWords(AbstractDynamicObjectFilter filter)
        {
            var needOperateData = new List<DynamicObject>();
            var entry = this.View.BusinessInfo.GetEntity(EntityKey);
            var curEntryData = this.View.Model.GetEntityDataObject(entry);
            if (curEntryData.Count <= 0) return needOperateData;
            var entryGrid = View.GetControl<EntryGrid>(WordListEntityKey);
            foreach (var i in entryGrid.GetSelectedRows())
            {
                var w = curEntryData[i];
                if (filter.Filter(w))
                {
                    needOperateData.Add(w);
                }
            }
            return needOperateData;
        }
        //load base data field 
        // 注意：命名管理的列表内码字段，在Service扩展事件内执行基础资料的保存操作后，内码字段会被更新为基础资料主键，所以再从BD取一下名称
        private void LoadBaseDataFieldRef(IEnumerable<DynamicObject> curSaveDatas)
        {
            // For each base-data field, a row whose "<name>_Id" holds a non-zero id but whose
            // object is null gets the object loaded. For example, ModifierId_Id = 100 with
            // ModifierId null loads ModifierId.
            var fields = View.BusinessInfo.GetFieldList().Where(w => w is BaseDataField).Select(s => s as BaseDataField).ToList();
            if (!fields.IsEmpty() && !ListUtils.IsEmpty(curSaveDatas))
            {
                //set field value,but no noticy client field data changed
                foreach (var e in curSaveDatas)
                {
                    foreach (var f in fields)
                    {
                        var name = f.DynamicProperty.Name;
                        var nameField = name + "_Id";
                        // An id of "0" counts as no reference and is skipped; objects already
                        // loaded are left as they are.
                        if (e[nameField] != null && e[nameField].ToString() != "0" && e[name] == null)
                        {
                            e[name] = this.View.Model.LoadFieldDataWithCoreFilter(f, e[nameField], e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows with FDocumentStatus "C" or FInvalideStatus "B" get their FDestValue and
        /// FDescription editors disabled; every other row gets them enabled.
        /// DoAutoTranFromTranWords skips rows by the same "C"/"B" test.
        /// </summary>
        private void SetGridRowsStatus()
        {
            var entry = this.View.BusinessInfo.GetEntity(EntityKey);
            var curEntryData = this.View.Model.GetEntityDataObject(entry);
            for (var i = 0; i < curEntryData.Count; i++)
            {
                if (this.View.Model.GetValue("FDocumentStatus", i).ToString() == "C" || this.View.Model.GetValue("FInvalideStatus", i).ToString() == "B")
                {
                    this.View.GetFieldEditor("FDestValue", i).Enabled = false;
                    this.View.GetFieldEditor("FDescription", i).Enabled = false;
                }
                else
                {
                    this.View.GetFieldEditor("FDestValue", i).Enabled = true;
                    this.View.GetFieldEditor("FDescription", i).Enabled = true;
                }
            }



        }

        /// <summary>
        /// 被数据变化时，调该方法
        /// </summary>
        protected virtual void RecordChangedData(int row, object oldValue, object newValue, string fieldKey)
        {
            var entry = this.View.BusinessInfo.GetEntity(EntityKey);
            var curEntryData = this.View.Model.GetEntityDataObject(entry);
            var curData = curEntryData[row];

            if (fieldKey.Equals("FDestValue"))
            {
                curData["SourceWordCount"] = WordHelper.Instance.ComputeWordsCount(curData["SourceValue"].ToString(), int.Parse(LangContext.SourceLocaleID));
                curData["DESTWORDCOUNT"] = WordHelper.Instance.ComputeWordsCount(curData["DestValue"].ToString(), int.Parse(LangContext.DestLocaleID));
            }
            if (NeedSaveData.ContainsKey(curData["SourceEntryId"].ToString()))
            {
                NeedSaveData[curData["SourceEntryId"].ToString()] = curData;
            }
            else
            {
                NeedSaveData.Add(curData["SourceEntryId"].ToString(), curData);
            }

        }

        /// <summary>
        /// Width is picked from the upper-cased OriginKey; for example, "FSourceValue" gets 120 and
        /// any unlisted key gets 100. Visibility is set from the argument. The method is virtual,
        /// so subclasses can change the column sizing.
        /// </summary>
        protected virtual void SetGridColAppearance(ControlAppearance ap, int visible)
        {

            switch (ap.OriginKey.ToUpper())
            {
                case "FBILLNO":
                    ap.Width = new LocaleValue("40", (int)LangEnums.LocalLngEnum.ZH_CN);
                    break;
                case "FDOCUMENTSTATUS":
                case "FINVALIDESTATUS":
                    ap.Width = new LocaleValue("70", (int)LangEnums.LocalLngEnum.ZH_CN);
                    break;
                case "FSOURCEENTRYID":
                case "FMODIFIERID":
                case "FAPPROVERID":
                case "FINVALIDERID":
                    ap.Width = new LocaleValue("60", (int)LangEnums.LocalLngEnum.ZH_CN);
                    break;
                case "FSOURCEVALUE":
                case "FDESTVALUE":
                    ap.Width = new LocaleValue("120", (int)LangEnums.LocalLngEnum.ZH_CN);
                    break;

                case "FMODIFYDATE":
                case "FAPPROVEDATE":
                case "FINVALIDEDATE":
                case "FDESCRIPTION":
                    ap.Width = new LocaleValue("70", (int)LangEnums.LocalLngEnum.ZH_CN);
                    break;

                default:
                    ap.Width = new LocaleValue("100", (int)LangEnums.LocalLngEnum.ZH_CN);
                    break;


            }
            ap.Visible = visible;


        }


        /// <summary>
        /// A bar item that does not exist under the word entity is ignored.
        /// </summary>
        private void SetListEntityBarItemVisiable(string barKey, bool visiable)
        {
            BarItemControl barItem = View.GetBarItem(_wordListEntityKey, barKey);
            if (barItem != null)
            {
                barItem.Visible = visiable;
            }
        }


        /// <summary>
        /// All selected rows are returned through selectWords. Only rows with a non-blank
        /// SourceValue and an integer Id go into the Id-to-source map, so Id "12" with "Save" is
        /// kept and a blank Id is skipped. The service is asked for data between the two locales of
        /// this resource type.
        /// </summary>
        protected virtual DynamicObject[] GetAutoTranTranWordsFromSelectRows(out List<DynamicObject> selectWords)
        {
            Dictionary<int, string> ids = new Dictionary<int, string>();
            selectWords = GetSelectedWords(new LazyFilter());
            foreach (var w in selectWords)
            {
                int id;
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(w["SourceValue"]) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(w["Id"]) ||
                    !int.TryParse(w["Id"].ToString(), out id))
                {

                    continue;
                }
                ids[id] = w["SourceValue"].ToString();
            }
            return LangTranSameServiceHelper.GetTranlateSameDataBySourceValue(Context, ids, int.Parse(LangContext.SourceLocaleID),
                 int.Parse(LangContext.DestLocaleID), _resSourceType);
        }

        /// <summary>
        /// Skips rows that are approved ("C") or forbidden ("B"). Each other selected row takes the
        /// first returned record with the same source text and a non-blank destination. It copies
        /// the translation, modifier and date, sets status "B", appends a history line and queues
        /// the row. The whole queue is then saved, including earlier manual edits, and the saved
        /// count is returned.
        /// </summary>
        protected virtual int DoAutoTranFromTranWords()
        {
            List<DynamicObject> selectWords;
            var tranSameWords = GetAutoTranTranWordsFromSelectRows(out selectWords);
            var wCount = 0;
            if (tranSameWords != null && !tranSameWords.IsEmpty())
            {
                foreach (var sw in selectWords)
                {
                    if (StringUtils.EqualsIgnoreCase(sw["DocumentStatus"].ToString(), "C") || StringUtils.EqualsIgnoreCase(sw["InvalideStatus"].ToString(), "B")) continue;
                    var sSourceValue = sw["SourceValue"].ToString();
                    // The source texts are compared with ==, which is exact and case-sensitive,
                    // and the first match wins.
                    var findSameOne = tranSameWords.FirstOrDefault(w => w["SourceValue"].ToString() == sSourceValue && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(w["DestValue"])); //trensform all matchd.
                    if (findSameOne != null)
                    {
                        //change state if word state in inStock now.
                        sw["DocumentStatus"] = "B";
                        sw["DestValue"] = findSameOne["DestValue"];
                        sw["ModifierId_Id"] = findSameOne["ModifierId_Id"];
                        sw["ModifierId"] = findSameOne["ModifierId"];
                        sw["ModifyDate"] = findSameOne["ModifyDate"];
                        // The history rows are stored on the word under the template's
                        // second-entity name.
                        var histories = (DynamicObjectCollection)sw[HistroyEntityKey];
                        var newRow = new DynamicObject(histories.DynamicCollectionItemPropertyType);
                        newRow["ModDate"] = DateTime.Now;
                        newRow["ModUserId_Id"] = this.View.Context.UserId;
                        newRow["ModText"] = ResManager.LoadKDString("自动翻译为：", "002073030013141", SubSystemType.BOS) + findSameOne["DestValue"].ToString();
                        histories.Add(newRow);
                        NeedSaveData[sw["SourceEntryId"].ToString()] = sw;
                    }
                }
                // The save runs only when something is queued, whether from this pass or from
                // earlier edits.
                if (!ListUtils.IsEmpty(NeedSaveData))
                {
                    wCount = BusinessDataServiceHelper.Save(View.Context, this.NeedSaveData.Values.ToArray()).Count();
                }
            }

            // The "no match" message also shows when matches were found but the save returned
            // nothing. In that case the queue is kept.
            if (wCount > 0)
            {
                View.UpdateView(WordListEntityKey);
                this.NeedSaveData.Clear();
                View.ShowMessage(String.Format(ResManager.LoadKDString("成功翻译{0}条词条!", "002073030013066", SubSystemType.BOS), wCount));
            }
            else
            {
                View.ShowMessage(ResManager.LoadKDString("无匹配词条!", "002073030013069", SubSystemType.BOS));
            }

            return wCount;

        }

        /// <summary>
        /// Shows the command's form with the shared context; the action receives the form's result.
        /// </summary>
        protected void ExecuteShowFormCommand(AbstractShowFormCommand command, Action<FormResult> action)
        {
            command.Show(View, LangContext, action);
        }

        /// <summary>
        /// Key used for the grid control and the DataObject collection; it equals EntityKey.
        /// </summary>
        private string WordListEntityKey = "FEntity";

        /// <summary>
        /// Page id of the open translation form. Empty means none is open; LoadLangTranForm sets it
        /// and its close callback clears it.
        /// </summary>
        protected string TranFormPageId { get; set; }

        /// <summary>
        /// Negative or out-of-range rows are ignored. The param entries are used only when a new
        /// form opens; refreshing an open form skips them.
        /// </summary>
        protected void BindEntryRowToTranForm(int row, Dictionary<string, object> param = null)
        {
            if (row < 0) return;
            var collection = (DynamicObjectCollection)View.Model.DataObject[WordListEntityKey];
            if (collection.Count > row)
            {
                var word = collection[row];
                // Approved or forbidden rows open the translation form in VIEW state and the
                // others in EDIT state, as the grid locks them. When the form is already open it
                // is refreshed in place on the clicked row.
                if (StringUtils.EqualsIgnoreCase(word["DocumentStatus"].ToString(), BillStatus.Approved) || StringUtils.EqualsIgnoreCase(word["InvalideStatus"].ToString(), BillStatus.Forbid))
                {
                    if (string.IsNullOrEmpty(TranFormPageId))
                    {
                        LoadLangTranForm(word, ShowType.MainNewTabPage, OperationStatus.VIEW, param);
                    }
                    else
                    {
                        var frmView = View.GetView(TranFormPageId);
                        if (frmView != null)
                        {
                            frmView.OpenParameter.Status = OperationStatus.VIEW;
                            frmView.OpenParameter.SetCustomParameter("GetFocusRowIndex", row);
                            frmView.Refresh();
                            View.SendDynamicFormAction(frmView);
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(TranFormPageId))
                    {
                        LoadLangTranForm(word, ShowType.MainNewTabPage, OperationStatus.EDIT, param);
                    }
                    else
                    {
                        var frmView = View.GetView(TranFormPageId);
                        if (frmView != null)
                        {
                            frmView.OpenParameter.Status = OperationStatus.EDIT;
                            frmView.OpenParameter.SetCustomParameter("GetFocusRowIndex", row);
                            frmView.Refresh();
                            View.SendDynamicFormAction(frmView);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the bill form named by LangContext.FormID as non-modal, with a new page id stored
        /// in TranFormPageId. New words with Id null or "0" open without a primary key. The
        /// formParam entries, such as AllowLength = int.MaxValue from a double-click on preset
        /// data, go into this view's session while the form is open. The close callback nulls them.
        /// </summary>
        protected virtual void LoadLangTranForm(DynamicObject word, ShowType showType, OperationStatus statusType, Dictionary<string, object> formParam)
        {
            //pass target key param to id form . must pass target key and find the entity to bind
            var billView = new BillShowParameter();
            billView.FormId = LangContext.FormID;
            billView.OpenStyle.ShowType = ShowType.NonModal;
            if (string.IsNullOrEmpty(TranFormPageId))
            {
                TranFormPageId = Guid.NewGuid().ToString();
                billView.PageId = TranFormPageId;
            }
            if (word["Id"] != null && word["Id"].ToString() != "0")
            {
                billView.PKey = word["Id"].ToString();
            }
            billView.Status = statusType;
            billView.CustomParams.Add("TargetKey", WordListEntityKey);
            billView.CustomParams.Add("SourceLocaleID", LangContext.SourceLocaleID);
            billView.CustomParams.Add("DestLocaleID", LangContext.DestLocaleID);
            //special view
            if (!ListUtils.IsEmpty(formParam))
            {
                foreach (var kv in formParam)
                {
                    this.View.Session[kv.Key] = kv.Value;
                }
            }
            this.View.ShowForm(billView, w =>
             {
                 // Clearing the page id lets the next double-click open a fresh form, and makes
                 // single clicks do nothing until then.
                 TranFormPageId = string.Empty;
                 if (!ListUtils.IsEmpty(formParam))
                 {
                     foreach (var kv in formParam)
                     {
                         this.View.Session[kv.Key] = null;
                     }
                 }
             });
        }
        //翻译目标值存在，不同时就去支持自动翻译以及选中行翻译
        private Boolean _bTranDestValueDiff = false;

        /// <summary>
        /// Moves focus one row down. At the last row (index &gt;= rowCount - 1) it only shows a
        /// message; with 5 rows, index 3 moves to 4 and index 4 shows the message.
        /// </summary>
        private void GoToNext(EntryGrid grid, int currentIndex)
        {
            var rowCount = View.Model.GetEntryRowCount(WordListEntityKey);
            if (currentIndex >= rowCount - 1)
            {
                View.ShowMessage(String.Format(ResManager.LoadKDString("当前译文已经是末张！", "002073030013075", SubSystemType.BOS)));
                return;
            }
            GridHelper.GotoRow(grid, currentIndex + 1, View, WordListEntityKey);
            View.SendDynamicFormAction(View);
        }
        #endregion
    }
}
