/*
 * An abstract form plug-in that runs a translation workbench. It reads the current user's enabled
 * translation scheme to get a source and a destination locale. It then rebuilds this form's
 * metadata so that its word-list entry grid shows the head fields of the list form named by
 * LangContext.ListFormID. Derived plug-ins load the rows and supply word-bank, export and delete
 * behaviour through virtual hooks. Grid edits are buffered in NeedSaveData, keyed by
 * SourceEntryId, and toolbar buttons become state-convert or show-form commands. The platform
 * events must run in order, because OnSetBusinessInfo fills the keys and metadata copies that the
 * layout, data and toolbar handlers read later.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Lang.Command.ShowFormCommand;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.Filter;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Kingdee.BOS.Lang.BasePlugIn
{
    /// <summary>
    /// 翻译处理基类
    /// </summary>
    public abstract class TransContainerBase : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Backing store for MetaContext. It is kept as object and cast to Context on every read,
        /// so a value of any other type makes the getter throw.
        /// </summary>
        protected object _metaContext;
        /// <summary>
        /// Permission-item records loaded in BeforeBindData. The close prompt looks up the display
        /// name of the save permission here when the user lacks it.
        /// </summary>
        private DynamicObject[] perItems;
        /// <summary>
        /// Created on first read of LangContext, so it is never null when read through the
        /// property.
        /// </summary>
        private LangToolContext _langContext = null;
        /// <summary>
        /// Business info of the list form, taken from a copy of its metadata. The field changes in
        /// OnSetBusinessInfo are made on this copy, not on the object returned by the cache helper.
        /// </summary>
        private BusinessInfo _formBusinessInfo;
        /// <summary>
        /// Layout info taken from the same metadata copy. OnSetLayoutInfo and the filter callback
        /// read the head appearance from it.
        /// </summary>
        private LayoutInfo _formLayoutinfo;
        /// <summary>
        /// Key of the list form's first entity, whose fields and appearances become the grid's
        /// columns.
        /// </summary>
        private string _formHeadEntityKey;
        /// <summary>
        /// Key of this form's second entity, the grid where the list form's head fields are added.
        /// </summary>
        private string _wordListEntityKey;
        private FormMetadata _formMetaData = null;
        /// <summary>
        /// Edited grid rows, one entry per SourceEntryId, however many times the row was changed.
        /// </summary>
        private Dictionary<string, DynamicObject> needSaveData = null;
        /// <summary>
        /// Page id of the embedded translation form. A non-null value makes row clicks and data
        /// changes go to that open page.
        /// </summary>
        private string _tranFormPageId = null;
        /// <summary>
        /// Filter returned by the filter form, stored by the filter callback before the grid is
        /// rebound.
        /// </summary>
        protected FilterParameter FilterParam = null;
        private Dictionary<string, object> _filterCustomParams;
        /// <summary>
        /// EntryName of the list form's second entity, if it has one. It is passed to the translate
        /// commands and used as the name of each row's history collection.
        /// </summary>
        private string _histroyEntityKey;
        private Dictionary<string, object> _customParameters;
        protected Context MetaContext
        {
            get
            {
                return (Context)this._metaContext;
            }
            set
            {
                this._metaContext = value;
            }
        }

        /// <summary>
        /// Sealed so the platform steps always run. Derived classes extend initialisation through
        /// the parameterless OnInitialize hook.
        /// </summary>
        public sealed override void OnInitialize(InitializeEventArgs e)
        {
            #region 业务处理
            // Without the main page the method returns early. The locale pair stays unset,
            // CustomParameters stays null and the OnInitialize hook is not called.
            IDynamicFormView view = base.View.GetView(FormConst.MainPageId);
            if (view == null)
            {
                return;
            }

            // Replaces the context user id with the id found by user name, so the scheme query
            // below keys on that id.
            Context.UserId = GetCorrectUserId();

            // Joins the scheme's filter rows to the user's scheme selections and keeps only
            // selections with FENABLE '1', returning each source/destination locale pair.
            string sqlStr = string.Format(
                @"select T1.FSOURCELOCALEID,T1.FDESTLOCALEID 
                                         from T_BAS_RESTEXTTRANFILTER T1 
                                         join T_BAS_SolutionSelect T2 on T1.FMASTERID = T2.FTRANSOLUTION 
                                         where T2.FTRANSLATOR = {0} and T2.FENABLE = '1' ",
                Context.UserId);
            DataTable dataTable = DBServiceHelper.ExecuteDataSet(Context, sqlStr).Tables[0];
            // Only the first returned row is used. If several schemes are enabled, the pair taken
            // depends on the row order the database gives.
            if (!ObjectUtils.IsNullOrEmpty(dataTable) && dataTable.Rows.Count > 0)
            {
                // The locale ids are kept as strings. Export, word counting and the name-length
                // check parse them with int.Parse.
                LangContext.SourceLocaleID = dataTable.Rows[0]["FSOURCELOCALEID"].ToString();
                LangContext.DestLocaleID = dataTable.Rows[0]["FDESTLOCALEID"].ToString();
            }
            else
            {
                //当前用户还没有在翻译方案选用中开启某种翻译方案，请前往配置！
                View.ShowWarnningMessage(ResManager.LoadKDString("当前用户还没有在翻译方案选用中开启某种翻译方案，请前往配置！", "002073000004073", SubSystemType.MFG), 
                    //请先启用一种翻译方案，指定来源语言和目标语言！
                    ResManager.LoadKDString("请先启用一种翻译方案，指定来源语言和目标语言！", "002073000004473", SubSystemType.MFG), MessageBoxOptions.OK, msgResult =>
                {
                    // The form closes only when the user acknowledges the warning. Code after the
                    // call still runs, because the message box only registers this callback.
                    View.Close();
                }, MessageBoxType.Advise);
            }
            #endregion

            // The open parameters' custom values are kept for derived classes. This runs whether
            // or not a scheme was found.
            CustomParameters = View.OpenParameter.GetCustomParameters();
            OnInitialize();
        }

        /// <summary>
        /// Sealed. Builds the business info of this form by adding the list form's head fields into
        /// the word-list entry.
        /// </summary>
        public sealed override void OnSetBusinessInfo(SetBusinessInfoArgs e)
        {
            #region 业务处理
            // LangContext.ListFormID must already hold the list form's id here, since the metadata
            // is fetched from the cache by it.
            FormMetadata f_metaData = CacheManagerHelper.GetFormMetaData(View.Context, LangContext.ListFormID);
            var f_metaData_copy = (FormMetadata)ObjectUtils.CreateCopy(f_metaData);
            _formBusinessInfo = f_metaData_copy.BusinessInfo;
            _formLayoutinfo = f_metaData_copy.GetLayoutInfo();
            // The list form's first entity is treated as the head, and its fields become the
            // grid's columns.
            _formHeadEntityKey = _formBusinessInfo.Entrys[0].Key;
            // With two or more entities the second one's EntryName, not its Key, becomes
            // HistroyEntityKey. With one entity it stays null.
            if (_formBusinessInfo.Entrys.Count > 1)
            {
                HistroyEntityKey = _formBusinessInfo.Entrys[1].EntryName;
            }

            // This form needs at least two entities, because index 1 is taken as the word-list
            // entry.
            BusinessInfo businessInfo = (BusinessInfo)ObjectUtils.CreateCopy(View.OpenParameter.FormMetaData.BusinessInfo);
            WordListEntityKey = businessInfo.Entrys[1].Key;

            // Fields are added in ListTabIndex order. Each is re-pointed at the word-list entity
            // before it is added to this form's business info.
            foreach (var headField in _formBusinessInfo.Entrys[0].Fields.OrderBy(c => c.ListTabIndex))
            {
                headField.FireUpdateEvent = 1;
                headField.EntityKey = WordListEntityKey;
                businessInfo.Add(headField);
            }
            // The head table name comes from the list form's head entity, and the entry's
            // primary-key field name from the list form. The grid rows therefore use the list
            // form's storage names.
            businessInfo.Entrys[0].TableName = _formBusinessInfo.Entrys[0].TableName;
            businessInfo.Entrys[1].EntryPkFieldName = _formBusinessInfo.GetForm().PkFieldName;
            // The same object is handed out as both the business info and the bill business info.
            e.BusinessInfo = businessInfo;
            e.BillBusinessInfo = businessInfo;
            #endregion
        }

        /// <summary>
        /// Sealed. Relies on _formLayoutinfo, _formHeadEntityKey and WordListEntityKey set by
        /// OnSetBusinessInfo.
        /// </summary>
        public sealed override void OnSetLayoutInfo(SetLayoutInfoArgs e)
        {
            #region 业务处理

            LayoutInfo layoutInfo = (LayoutInfo)ObjectUtils.CreateCopy(View.OpenParameter.FormMetaData.GetLayoutInfo());
            EntityAppearance headAppearance = _formLayoutinfo.GetEntityAppearance(_formHeadEntityKey);
            // Joins head appearances to head fields by key, so only appearances with a matching
            // field are kept. They are ordered by ListTabIndex, the same order in which the fields
            // were added.
            IEnumerable<Appearance> controlAppearances = from c in (from appearance in headAppearance.Layoutinfo.Appearances
                                                                    join field in _formBusinessInfo.Entrys[0].Fields on appearance.Key equals field.Key
                                                                    select new
                                                                    {
                                                                        appearance,
                                                                        field
                                                                    }).OrderBy(c => c.field.ListTabIndex)
                                                         select c.appearance;

            foreach (ControlAppearance headAp in controlAppearances)
            {
                // Each column keeps the list form's own visibility here. The filter callback later
                // replaces it with values of its own.
                SetGridColAppearance(headAp, headAp.Visible);
                headAp.Height = new LocaleValue("21");
                headAp.EntityKey = WordListEntityKey;
                layoutInfo.Add(headAp);
            }

            e.LayoutInfo = layoutInfo;

            // The grid list is built from the finished layout's word-list entity, with
            // double-click events turned on.
            EntryGrid grid = View.GetControl<EntryGrid>(WordListEntityKey);
            grid.SetFireDoubleClickEvent(true);
            grid.CreateDyanmicList(layoutInfo.GetEntityAppearance(WordListEntityKey));
            #endregion
        }

        /// <summary>
        /// Sealed. Builds the data types so that each grid row is an object of the list form's head
        /// type.
        /// </summary>
        public sealed override void CreateNewData(BizDataEventArgs e)
        {
            #region 业务处理
            HeadEntity headEntity = (HeadEntity)View.BusinessInfo.GetEntity(0);
            DynamicObjectType dynamicObjectType = BusinessInfo.BuilderHeaderDataType(View.BusinessInfo.GetForm(), headEntity);
            headEntity.DynamicObjectType = dynamicObjectType;

            Entity entryEntity = View.BusinessInfo.Entrys[1];

            // Builds a head data type for the list form and assigns it to that entity. Its
            // properties are then shared with the grid fields below.
            Entity srcEntity = _formBusinessInfo.GetEntity(0);
            srcEntity.DynamicObjectType = BusinessInfo.BuilderHeaderDataType(_formBusinessInfo.GetForm(), (HeadEntity)srcEntity);

            // Registers a collection property named after the word-list key on this form's head
            // type, with the list form's head type as the item type.
            entryEntity.DynamicProperty = dynamicObjectType.RegisterCollectionProperty(WordListEntityKey, srcEntity.DynamicObjectType);
            entryEntity.DynamicObjectType = srcEntity.DynamicObjectType;

            // Each entry field that also exists in the list form takes that field's dynamic
            // property, so the grid reads and writes the list-form row objects. Fields with no
            // counterpart keep their own.
            foreach (var field in entryEntity.Fields)
            {
                Field oriField = _formBusinessInfo.GetField(field.Key);
                if (oriField != null)
                {
                    field.DynamicProperty = oriField.DynamicProperty;
                    // Base-data fields must also share the referenced form type and the id
                    // property, or the referenced object is looked up through the wrong
                    // properties.
                    if (field is BaseDataField)
                    {
                        BaseDataField baseDataField = (BaseDataField)field;
                        BaseDataField refBaseDataField = (BaseDataField)oriField;
                        baseDataField.RefFormDynamicObjectType = refBaseDataField.RefFormDynamicObjectType;
                        baseDataField.RefIDDynamicProperty = refBaseDataField.RefIDDynamicProperty;
                    }
                }
            }

            // The grid starts empty. Rows are added later by the derived OnBindDataToGrid.
            DynamicObject dataObject = new DynamicObject(dynamicObjectType);
            e.BizDataObject = dataObject;
            #endregion
        }

        public sealed override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);

            // Loaded before the locale check, so the close prompt can name the save permission
            // even when no scheme was found.
            perItems = BusinessDataServiceHelper.Load(Context, FormIdConst.SEC_PermissionItem, null);
            // Without a plan there is no locale pair to load; the warning closes the form.
            if (LangContext.DestLocaleID == null) return;
            // OnPrepareData runs before OnBindDataToGrid, so a derived class can load its source
            // data before filling the grid.
            OnPrepareData();
            OnBindDataToGrid();
        }

        public sealed override void AfterBindData(EventArgs e)
        {
            // Editors are enabled or locked per row before the grid is redrawn. The
            // AfterBindDataToGrid hook runs last.
            SetGridRowsStatus();
            View.UpdateView(WordListEntityKey);

            AfterBindDataToGrid();
        }

        public sealed override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);
            // The key is upper-cased before matching, so the constants are compared in upper case.
            switch (e.BarItemKey.ToUpper())
            {
                case BarItemKey.TBSAVE:
                    // The save button sends only the rows that were edited. An empty NeedSaveData
                    // makes ExecuteStateCommand show "no data changed" and return. The buffer is
                    // cleared by the command's success callback, so a failed save keeps the edits.
                    ExecuteStateCommand(new TranslateCommand(true, HistroyEntityKey), NeedSaveData.Values.ToList());
                    break;
                // The base DeleteWord is empty, so this button does nothing unless a derived class
                // overrides it.
                case BarItemKey.TBDELETE:
                    DeleteWord();
                    break;
                case BarItemKey.TBREFRESH:
                    View.Refresh();
                    break;
                // The clearing runs only after the user answers Yes. With null data it acts on the
                // selected rows and is refused while edits are buffered.
                case BarItemKey.TBCANCELTRAN:
                    //取消翻译将清除当前译文，是否继续？
                    View.ShowMessage(ResManager.LoadKDString("取消翻译将清除当前译文，是否继续？", "002073030013060", SubSystemType.MFG),
                        MessageBoxOptions.YesNo, (result) =>
                        {
                            if (result == MessageBoxResult.Yes)
                                ExecuteStateCommand(new CancelTranslateCommand(true, HistroyEntityKey), null);
                        });
                    break;
                // Both approve buttons run the same approve command on the selected rows.
                case BarItemKey.TBAPPROVE:
                case BarItemKey.TBSPLITAPPROVE: //新增 审核
                    ExecuteStateCommand(new ApproveCommand(), null);
                    break;
                case BarItemKey.TBUNAPPROVE:
                    ExecuteStateCommand(new UnApproveCommand(), null);
                    break;
                // Both invalidate buttons pass the current resource source type to the command.
                case BarItemKey.TBINVALID:
                case BarItemKey.TBSPLITINVALID: //新增 禁用
                    ExecuteStateCommand(new InValidCommand(LangContext.ResSourceType), null);
                    break;
                case BarItemKey.TBEFFECTIVE:
                    ExecuteStateCommand(new ValidCommand(LangContext.ResSourceType), null);
                    break;
                // Find, search and replace open their forms with no callback, so nothing here
                // reacts to their result.
                case BarItemKey.TBFIND:
                    ExecuteShowFormCommand(new FindCommand(), null);
                    break;
                case BarItemKey.TBSEARCH:
                    ExecuteShowFormCommand(new SearchCommand(LangContext.ResSourceType), null);
                    break;
                case BarItemKey.TBREPLACE:
                    ExecuteShowFormCommand(new ReplaceCommand(), null);
                    break;
                case BarItemKey.TBSTAT:
                    // The home page keeps the name of the scheme in use.
                    object solutionName = View.GetView(FormConst.MainPageId).OpenParameter.GetCustomParameter("TranSolutionName");
                    ExecuteShowFormCommand(new StatCommand { SolutionName = Convert.ToString(solutionName) }, null);
                    break;
                // The filter form gets FilterCustomParams. Its result goes to the callback that
                // rebuilds the columns and rebinds the grid.
                case BarItemKey.TBFILTER:
                    ExecuteShowFormCommand(new FilterCommand() { CustomParams = this.FilterCustomParams }, GetFilterWordsAction());
                    break;
                // The selected rows are passed through a LazyFilter before being committed. The
                // base commit hooks are empty.
                case BarItemKey.TBCWB:
                    CommitToCommonWordBank(GetSelectedWords(new LazyFilter()));
                    break;
                case BarItemKey.TBDWB:
                    CommitToDomainWordBank(GetSelectedWords(new LazyFilter()));
                    break;
                // Runs the word-bank hook and, on a non-zero count, refreshes the grid and reports
                // the count.
                case BarItemKey.TBFROMCWB:
                    AutoTranFromCommonWordBank();
                    break;
                case BarItemKey.TBFROMDWB:
                    AutoTranFromDomainWordBank();
                    break;
                // Copies translations from earlier translated words. The returned count is not
                // used here.
                case BarItemKey.TBSYNCFROMTRANS:
                    DoAutoTranFromTranWords();
                    break;
                // Unlike the save button, this passes null data. It translates the selected rows
                // and is refused while NeedSaveData holds edits.
                case BarItemKey.TBSAVESELECT:
                    ExecuteStateCommand(new TranslateCommand(true, HistroyEntityKey), null);
                    break;
                // The current-scheme export runs in both branches. Only its show type differs,
                // depending on whether the extra export produced a file.
                case BarItemKey.TBEXPORTMULTIDATA:
                    if (!Export3076Resource(ShowType.Floating))
                        ExportCurSolutionResource();
                    else
                        ExportCurSolutionResource((ShowType.Floating));
                    break;
                // Any other key goes to the OnBarItemClick hook of the derived class.
                default:
                    OnBarItemClick(e);
                    break;
            }
        }

        private bool ExportCurSolutionResource(ShowType showType = ShowType.MainNewTabPage)
        {
            //导出多语言翻译数据
            int SrcLCID = int.Parse(LangContext.SourceLocaleID);
            // int.Parse throws when no scheme was loaded, because the locale ids are then still
            // null.
            int DesLCID = int.Parse(LangContext.DestLocaleID);
            // The base ExportMultiDataFile returns an empty string, so without an override this
            // returns false and shows nothing.
            string filepath = ExportMultiDataFile(SrcLCID, DesLCID);
            if (!ObjectUtils.IsNullOrEmpty(filepath))
            {
                //提示语的翻译资源已经成功生成！
                this.View.ShowMessage(ResManager.LoadKDString("提示语的翻译资源已经成功生成！", "002073000003981", SubSystemType.MFG),
                    MessageBoxType.Tips);
                // The success tip is also written to the operation log under the code-string
                // container object type.
                WriteLog("BOS_LangCodeStringTransContainer", ResManager.LoadKDString("提示语的翻译资源已经成功生成！", "002073000003981", SubSystemType.MFG));
                return true;
            }
            return false;
        }

        private bool Export3076Resource(ShowType showType = ShowType.Floating)
        {
            // Same parsing as the current-scheme export, so it also throws when no locale pair was
            // loaded.
            int SrcLCID = int.Parse(LangContext.SourceLocaleID);
            int DesLCID = int.Parse(LangContext.DestLocaleID);
            //导出简体中文译成繁体中文的多语言翻译数据
            if (DesLCID == 1033 && SrcLCID == (int)LangEnums.LocalLngEnum.ZH_CN)
            {
                // Only for destination 1033 with a source of ZH_CN, the destination is switched to
                // ZH_TW and a second file is exported. Any other pair returns false without
                // exporting.
                DesLCID = (int)LangEnums.LocalLngEnum.ZH_TW;
                // The path is only tested for emptiness. It is neither downloaded nor shown to the
                // user here.
                string filePath = ExportMultiDataFile(SrcLCID, DesLCID);
                if (!ObjectUtils.IsNullOrEmpty(filePath))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sealed. Intercepts close and refresh so that buffered edits are not lost without a
        /// prompt.
        /// </summary>
        public sealed override void BeforeDoOperation(BeforeDoOperationEventArgs e)
        {
            base.BeforeDoOperation(e);
            switch (e.Operation.FormOperation.Operation.ToUpper())
            {
                case FormOperation.Operation_Close:
                    // With no buffered edits the close goes ahead. Otherwise it is cancelled and
                    // the user is asked what to do.
                    if (NeedSaveData.Count > 0)
                    {
                        e.Cancel = true;
                        //内容已经修改，是否保存后退出？
                        View.ShowMessage(ResManager.LoadKDString("内容已经修改，是否保存后退出？", "002073030002953", SubSystemType.MFG),
                            MessageBoxOptions.YesNo, result =>
                            {
                                if (result == MessageBoxResult.Yes)
                                {
                                    #region 判断是否有保存按钮权限
                                    // Without the save permission a warning is shown and the form
                                    // stays open, keeping the edits.
                                    if (!LangToolUtil.IsAuthorizePermission(base.Context, View.BusinessInfo.GetForm().Id, BarItemKey.TBSAVE))
                                    {
                                        // First needs a permission item whose Id matches the id
                                        // mapped for the save button. The comparison ignores case.
                                        string perItemName =
                                            perItems
                                            .Where(p => StringUtils.EqualsIgnoreCase(p["Id"].ToString(), DbConst.BarItemKeyPerItemMap[BarItemKey.TBSAVE]))
                                            .First()["Name"].ToString();
                                        View.ShowWarnningMessage(string.Format(ResManager.LoadKDString("当前用户没有{0}的权限", "002073030013057", SubSystemType.MFG), perItemName),
                                            "", MessageBoxOptions.OK, null, MessageBoxType.Advise);
                                        return;
                                    }
                                    #endregion

                                    // The buffered rows are sent to the translate command, and
                                    // View.Close is called as soon as ExecuteStateCommand returns,
                                    // not from its success callback.
                                    ExecuteStateCommand(new TranslateCommand(true, HistroyEntityKey), NeedSaveData.Values.ToList());
                                    View.Close();
                                }

                                // No closes without saving, so the buffered edits are dropped with
                                // the form.
                                if (result == MessageBoxResult.No)
                                {
                                    View.Close();
                                }
                            });
                    }
                    break;
                // Refresh is done by this class's own Refresh, which empties the buffer and
                // restores the focus row. The platform operation is then cancelled.
                case FormOperation.Operation_Refresh:
                    Refresh();
                    e.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// Not sealed, so derived classes can add post-operation steps after calling this.
        /// </summary>
        public override void AfterDoOperation(AfterDoOperationEventArgs e)
        {
            base.AfterDoOperation(e);
            switch (e.Operation.Operation.ToUpper())
            {
                case FormOperation.Operation_Save:
                    // Runs only after a successful save operation. It hands every buffered row and
                    // the whole grid collection to BatchTran.
                    if (e.ExecuteResult)
                    {
                        DynamicObjectCollection collection = (DynamicObjectCollection)this.View.Model.DataObject[this.WordListEntityKey];
                        LangToolUtil.BatchTran(View.Context, View.BusinessInfo, NeedSaveData.Select(s => s.Value).ToList(), collection, HistroyEntityKey);
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Every row click goes through BindEntryRowToTranForm with no extra parameters.
        /// </summary>
        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            BindEntryRowToTranForm(e.Row);
        }

        /// <summary>
        /// 选中行，联动绑定翻译页签
        /// </summary>
        /// <param name="row"></param>
        protected void BindEntryRowToTranForm(int row, Dictionary<string, object> param = null)
        {
            // A negative row, and below a row past the end of the grid, are ignored.
            if (row < 0) return;
            //获取分录的行数据
            DynamicObjectCollection dynamicObjectCollection = (DynamicObjectCollection)this.View.Model.DataObject[this.WordListEntityKey];
            if (dynamicObjectCollection.Count > row)
            {
                DynamicObject dynamicObject = dynamicObjectCollection[row];
                // Rows that are approved or forbidden (compared ignoring case) open read-only. All
                // other rows open for editing.
                if (StringUtils.EqualsIgnoreCase(dynamicObject["DocumentStatus"].ToString(), BillStatus.Approved) || StringUtils.EqualsIgnoreCase(dynamicObject["InvalideStatus"].ToString(), BillStatus.Forbid))
                {
                    //加载表单界面
                    if (string.IsNullOrEmpty(TranFormPageId))
                    {
                        LoadLangTranForm(dynamicObject, ShowType.NewTabPage, OperationStatus.VIEW, param);
                    }
                    else
                    {
                        // When the embedded form is already open it is switched to VIEW, given the
                        // clicked row through GetFocusRowIndex and refreshed. The extra parameters
                        // are used only when a new form is opened.
                        var view = View.GetView(TranFormPageId);
                        // If no view matches the stored page id, the click has no effect.
                        if (view != null)
                        {
                            view.OpenParameter.Status = OperationStatus.VIEW;
                            view.OpenParameter.SetCustomParameter("GetFocusRowIndex", row);
                            view.Refresh();
                            View.SendDynamicFormAction(view);
                        }
                    }
                }
                else
                {
                    //加载表单界面
                    if (string.IsNullOrEmpty(TranFormPageId))
                    {
                        // Same as the approved branch, but the form opens or is switched in EDIT
                        // status.
                        LoadLangTranForm(dynamicObject, ShowType.NewTabPage, OperationStatus.EDIT, param);
                    }
                    else
                    {
                        var view = View.GetView(TranFormPageId);
                        if (view != null)
                        {
                            view.OpenParameter.Status = OperationStatus.EDIT;
                            view.OpenParameter.SetCustomParameter("GetFocusRowIndex", row);
                            view.Refresh();
                            View.SendDynamicFormAction(view);
                        }
                    }
                }
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            // Compares the string forms. Old null and new "abc" counts as a change, "abc" to "abc"
            // does not, and any change to a null new value is never recorded.
            if (IsReallyChanged(e.OldValue, e.NewValue))
            {
                // A null old value is passed on as an empty string. NewValue is non-null here
                // because of the check above.
                RecordChangedData(e.Row, e.OldValue == null ? "" : e.OldValue.ToString(), e.NewValue.ToString(), e.Field.Key);

                // The changed field is pushed to the open translation form, so both views show the
                // same value.
                if (!string.IsNullOrEmpty(TranFormPageId))
                {
                    var view = View.GetView(TranFormPageId);
                    if (view != null)
                    {
                        view.UpdateView(e.Field.Key);
                        View.SendDynamicFormAction(view);
                    }
                }
            }
        }

        /// <summary>
        /// 值是否真变化了
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private bool IsReallyChanged(object oldValue, object newValue)
        {
            //解决换行问题，基础资料的多行文本框
            return (newValue != null && (oldValue == null || oldValue.ToString() != newValue.ToString()));
        }

        /// <summary>
        /// 创建指定文件夹
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        protected virtual string CreateFileDir(string dir)
        {
            // Creates the folder only when it is missing, and returns the path passed in either
            // way.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// 直部署的资源文件路径
        /// </summary>
        /// <param name="resSourceType">资源类型，不同的文件格式</param>
        /// <param name="fid">元数据，如二级表格的TABLEID等</param>
        /// <returns></returns>
        protected string GetResourceTempFilePath(Context ctx, LangEnums.ResSourceType resSourceType, string fid, int lcid)
        {
            // Files are placed in the physical folder of the upload-services path.
            string folder = PathUtils.GetPhysicalPath(KeyConst.FILEUPLOADSERVICES_PATH);
            //提示语不需要加fid
            string fileName = folder;
            // With an empty fid the folder path itself is returned and the resource type is not
            // checked.
            if (!ObjectUtils.IsNullOrEmpty(fid))
                switch (resSourceType)
                {
                    case LangEnums.ResSourceType.ResBD:
                        // Resource files use the culture name built from lcid. The other types use
                        // the number itself.
                        fileName = string.Format(@"{0}\{1}.{2}.resources.deploy", folder, fid, new CultureInfo(lcid).Name);
                        break;
                    case LangEnums.ResSourceType.DataDBSQL:
                        // For example, fid "F1" with lcid 2052 gives "<folder>\F1.2052.sql".
                        fileName = string.Format(@"{0}\{1}.{2}.sql", folder, fid, lcid);
                        break;
                    case LangEnums.ResSourceType.Dyform:
                        fileName = string.Format(@"{0}\{1}.{2}.dymx", folder, fid, lcid);
                        break;
                    default:
                        // Any other resource type throws, but only when a fid was given.
                        throw new KDException("Not Handler ResType!", "Not Handler ResType!");
                }
            return fileName;
        }

        /// <summary>
        /// Opens the platform download form for a file under the temp folder.
        /// </summary>
        protected void DownLoadFile(string url, ShowType showType = ShowType.MainNewTabPage, string title = null)
        {
            // Removes the physical temp path (every occurrence) and prefixes "/" plus the temp
            // path key, giving a site-relative url.
            url = "/" + KeyConst.TEMPFILEPATH + url.Replace(PathUtils.GetPhysicalPath(KeyConst.TEMPFILEPATH), "");
            var param = new DynamicFormShowParameter();
            //下载插件
            param.FormId = "BOS_FileDownLoad";
            param.OpenStyle.ShowType = showType;
            param.CustomParams.Add("IsExportData", "true");
            param.CustomParams.Add("url", url);
            // The caption is set only when a title is given. Otherwise the download form keeps its
            // own caption.
            if (!ObjectUtils.IsNullOrEmpty(title))
            {
                param.Caption = title;
            }
            View.ShowForm(param);
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        protected void Refresh()
        {
            // The buffer is emptied first, so unsaved grid edits are dropped from NeedSaveData by
            // a refresh.
            NeedSaveData.Clear();

            // The OnRefresh hook runs before the grid is rebound, so a derived class can reload
            // its data first.
            OnRefresh();

            //刷新之后保持原焦点行
            EntryGrid control = View.GetControl<EntryGrid>(WordListEntityKey);
            // The focus row is read before rebinding and restored afterwards by index, not by
            // word.
            int focusRow = control.GetFocusRowIndex();

            BindDataToGrid();

            GridHelper.GotoRow(control, focusRow, View, WordListEntityKey);
        }


        /// <summary>
        /// 获取选中的词条
        /// </summary>
        /// <returns></returns>
        protected List<DynamicObject> GetSelectedWords(AbstractDynamicObjectFilter filter)
        {
            List<DynamicObject> words = new List<DynamicObject>();

            DynamicObjectCollection dynamicObjectCollection = (DynamicObjectCollection)this.View.Model.DataObject[WordListEntityKey];
            // With an empty grid the selection is not read and an empty list is returned.
            if (!(dynamicObjectCollection.Count > 0))
                return words;

            // Each selected index is used directly as a position in the grid collection, in the
            // order the grid returns them.
            int[] indexes = View.GetControl<EntryGrid>(WordListEntityKey).GetSelectedRows();
            foreach (int i in indexes)
            {
                var dynamicObject = dynamicObjectCollection[i];
                // Only rows that the given filter accepts are returned. The plain
                // AbstractDynamicObjectFilter is used when every selected row is wanted.
                if (filter.Filter(dynamicObject))
                {
                    words.Add(dynamicObject);
                }
            }
            return words;
        }

        /// <summary>
        /// 绑定页面数据到界面
        /// </summary>
        protected void BindDataToGrid()
        {
            // The same fill, lock and redraw steps as the first binding, without the prepare and
            // after-bind hooks.
            OnBindDataToGrid();
            SetGridRowsStatus();
            View.UpdateView(WordListEntityKey);
        }

        /// <summary>
        /// Sets edit rights row by row. Every row is reset on each call, so a row unlocks again
        /// once its status changes back.
        /// </summary>
        private void SetGridRowsStatus()
        {
            DynamicObjectCollection dynamicObjectCollection = (DynamicObjectCollection)this.View.Model.DataObject[WordListEntityKey];
            for (int e = 0; e < dynamicObjectCollection.Count; e++)
            {
                // Rows with document status "C" or invalid status "B" get both editors locked. All
                // other rows get both enabled.
                if (View.Model.GetValue("FDocumentStatus", e).ToString() == "C" || View.Model.GetValue("FInvalideStatus", e).ToString() == "B")
                {
                    View.GetFieldEditor("FDestValue", e).Enabled = (false);
                    View.GetFieldEditor("FDescription", e).Enabled = (false);
                }
                else
                {
                    View.GetFieldEditor("FDestValue", e).Enabled = (true);
                    View.GetFieldEditor("FDescription", e).Enabled = (true);
                }
            }
        }

        /// <summary>
        /// Restores referenced objects on rows returned from a state command, so base-data columns
        /// show values again.
        /// </summary>
        private void LoadBaseDataFieldRef(IEnumerable<DynamicObject> curSaveDatas)
        {
            #region 解决保存数据回来后，基础资料字段不显示问题
            //解决保存数据回来后，基础资料字段不显示问题
            List<BaseDataField> baseDataFields = (from w in View.BusinessInfo.GetFieldList() where w is BaseDataField select w as BaseDataField).ToList();
            // Nothing happens when this form has no base-data fields or no rows were passed.
            if (!ListUtils.IsEmpty(baseDataFields)
                && !ListUtils.IsEmpty(curSaveDatas))
            {
                foreach (var saveData in curSaveDatas)
                {
                    foreach (var baseDataField in baseDataFields)
                    {
                        String propertyName = ((DynamicMetadata)baseDataField.DynamicProperty).Name;
                        // The id sits beside the reference under the same name plus "_Id". For
                        // example, ModifierId is paired with ModifierId_Id.
                        String idPropertyName = propertyName + "_Id";
                        // The reference is loaded only when the id is set, is not "0" and the
                        // object itself is still null.
                        if (saveData[idPropertyName] != null && saveData[idPropertyName].ToString() != "0" && saveData[propertyName] == null)
                        {
                            saveData[propertyName] = View.Model.LoadFieldDataWithCoreFilter(baseDataField, saveData[idPropertyName], saveData);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// 执行状态转换命令
        /// </summary>
        /// <param name="command"></param>
        /// <param name="objs"></param>
        protected void ExecuteStateCommand(AbstractStateConvertCommand command, List<DynamicObject> objs = null)
        {
            // The rows the command works on come either from the caller or from the grid
            // selection.
            List<DynamicObject> needOperateData;
            // Caller-given data must hold at least one row. An empty list shows the "no data
            // changed" tip and stops.
            if (objs != null)
            {
                if (objs.Count <= 0)
                {
                    View.ShowMessage(ResManager.LoadKDString("没有修改任何数据！", "002073010000460", SubSystemType.MFG), MessageBoxType.Tips);
                    return;
                }

                needOperateData = objs;
            }
            else
            {
                // Commands on selected rows are refused while edits are buffered, so unsaved edits
                // are not mixed with them.
                if (NeedSaveData.Count > 0)
                {
                    //请先将修改的词条保存后再进行操作!
                    View.ShowWarnningMessage(ResManager.LoadKDString("请先将修改的词条保存后再进行操作!", "002073030013063", SubSystemType.MFG));
                    return;
                }

                #region 获取选中项
                // The plain filter accepts every selected row. An empty selection shows an error
                // titled with the command name.
                needOperateData = GetSelectedWords(new AbstractDynamicObjectFilter());
                if (!(needOperateData.Count() > 0))
                {
                    //至少选择一条记录!
                    View.ShowErrMessage(ResManager.LoadKDString("至少选择一条记录!", "002073010000493", SubSystemType.MFG), command.CommandName + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.MFG), MessageBoxType.Tips);
                    return;
                }
                #endregion
            }

            // The user id is set again from the user-name lookup before the command runs.
            View.Context.UserId = GetCorrectUserId();
            // Three callbacks are passed: the success steps, an error message on failure, and the
            // result display.
            CommandExecuteProxy.ExecuteStateCommand(command, needOperateData, View.Context,
                () =>
                {
                    #region 基类处理
                    //解决保存数据回来后，基础资料字段不显示问题
                    LoadBaseDataFieldRef(needOperateData);

                    // The buffer is cleared only on success, so a failed command leaves the
                    // buffered edits in place.
                    NeedSaveData.Clear();

                    // The grid is not rebound here. The rows already in it are relocked and
                    // redrawn after the OnRefresh hook.
                    OnRefresh();

                    //刷新之后保持原焦点行
                    EntryGrid control = View.GetControl<EntryGrid>(WordListEntityKey);
                    int focusRow = control.GetFocusRowIndex();

                    SetGridRowsStatus();
                    View.UpdateView(WordListEntityKey);

                    GridHelper.GotoRow(control, focusRow, View, WordListEntityKey);

                    View.SendDynamicFormAction(View);
                    #endregion

                    // The derived hook runs last, after the grid has been redrawn and sent to the
                    // client.
                    AfterExecuteStateCommand(command, needOperateData);
                },
                p =>
                {
                    // Failure text is shown in a box titled with the command name followed by the
                    // resource text "失败!".
                    View.ShowErrMessage(p, command.CommandName + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.MFG), MessageBoxType.Tips);
                },

                p =>
                {
                    // The third callback shows the operation result in the view.
                    InteractionHelper.ShowOperationResult(View, p);
                }
            );
        }

        /// <summary>
        /// Hook called after a successful state command and after copying translations from earlier
        /// words, with the rows involved.
        /// </summary>
        protected virtual void AfterExecuteStateCommand(AbstractStateConvertCommand command, List<DynamicObject> objs)
        {
        }

        /// <summary>
        /// 从公共词库中自动翻译词条
        /// </summary>
        protected void AutoTranFromCommonWordBank()
        {
            // The base hook returns 0, so without an override the "no match" tip is always shown.
            int count = DoAutoTranFromCommonWordBank();
            // A non-zero count refreshes the grid, which also empties NeedSaveData, before the
            // count is reported.
            if (count > 0)
            {
                //自动翻译完成，将词条数据刷新到界面
                Refresh();
                View.ShowMessage(string.Format(ResManager.LoadKDString("成功翻译{0}条词条!", "002073030013066", SubSystemType.MFG), count), MessageBoxType.Tips);
                // Only the common word bank writes its result to the operation log.
                WriteLog("BOS_LangFormTransContainer", string.Format(ResManager.LoadKDString("成功从公共词库获取{0}条词条的翻译！", "002073000004292", SubSystemType.MFG), count));
            }
            else
            {
                View.ShowMessage(ResManager.LoadKDString("公共词库中无匹配词条或存在词条但未经审核!", "002073000004072", SubSystemType.MFG), MessageBoxType.Tips);
            }
        }

        /// <summary>
        /// 从功能词库中自动翻译词条
        /// </summary>
        protected void AutoTranFromDomainWordBank()
        {
            // Same flow as the common word bank, but without the log entry and with a shorter "no
            // match" message.
            int count = DoAutoTranFromDomainWordBank();
            if (count > 0)
            {
                //自动翻译完成，将词条数据刷新到界面
                Refresh();
                View.ShowMessage(string.Format(ResManager.LoadKDString("成功翻译{0}条词条!", "002073030013066", SubSystemType.MFG), count), MessageBoxType.Tips);
            }
            else
            {
                View.ShowMessage(ResManager.LoadKDString("无匹配词条!", "002073030013069", SubSystemType.MFG), MessageBoxType.Tips);
            }
        }

        protected void ExecuteShowFormCommand(AbstractShowFormCommand command, Action<FormResult> action)
        {
            // The command is given the view, the shared LangContext and the callback to run with
            // its result.
            command.Show(this.View, LangContext, action);
        }

        /// <summary>
        /// 对filter进行定制化
        /// </summary>
        /// <returns></returns>
        private Action<FormResult> GetFilterWordsAction()
        {
            // The returned callback acts only on a FilterParameter result. Any other return data
            // is ignored.
            return filterResult =>
            {
                if (filterResult.ReturnData is FilterParameter)
                {
                    var f = filterResult.ReturnData as FilterParameter;
                    if (f != null)
                    {
                        // The filter is stored before the grid is rebound, so DoFilterWords and
                        // the hooks it calls can read it.
                        FilterParam = f;
                        #region 显示列动态设置
                        // The column list is rebuilt from a fresh copy of this form's layout, with
                        // the same join and ordering as OnSetLayoutInfo.
                        LayoutInfo layoutInfo = (LayoutInfo)ObjectUtils.CreateCopy(View.OpenParameter.FormMetaData.GetLayoutInfo());
                        EntityAppearance headAppearance = _formLayoutinfo.GetEntityAppearance(_formHeadEntityKey);
                        IEnumerable<Appearance> controlAppearances = from c in (from appearance in headAppearance.Layoutinfo.Appearances
                                                                                join field in _formBusinessInfo.Entrys[0].Fields on appearance.Key equals field.Key
                                                                                select new
                                                                                {
                                                                                    appearance,
                                                                                    field
                                                                                }).OrderBy(c => c.field.ListTabIndex)
                                                                     select c.appearance;

                        foreach (ControlAppearance headAp in controlAppearances)
                        {
                            // Columns whose key is listed in ColumnInfo (ignoring case) get
                            // visibility -1, all others 12. This replaces the list form's own
                            // visibility.
                            int visible = 12;
                            if (f.ColumnInfo.Exists(p => StringUtils.EqualsIgnoreCase(p.Key, headAp.Key)))
                            {
                                visible = -1;
                            }
                            SetGridColAppearance(headAp, visible);
                            headAp.Height = new LocaleValue("21");
                            headAp.EntityKey = WordListEntityKey;
                            layoutInfo.Add(headAp);
                        }

                        // The grid list is rebuilt with the new columns before the rows are bound
                        // again.
                        EntryGrid grid = View.GetControl<EntryGrid>(WordListEntityKey);
                        grid.CreateDyanmicList(layoutInfo.GetEntityAppearance(WordListEntityKey));
                        #endregion

                        // The base DoFilterWords only rebinds. Derived classes can apply
                        // FilterParam there.
                        DoFilterWords();
                    }
                }
            };
        }

        /// <summary>
        /// 处理过滤出新的词条数据集合
        /// </summary>
        protected virtual void DoFilterWords()
        {
            // Runs the derived fill, then the row locking and the redraw.
            BindDataToGrid();
        }

        /// <summary>
        /// Value passed to the filter form. Derived classes can override the getter to supply their
        /// own parameters.
        /// </summary>
        protected virtual Dictionary<string, object> FilterCustomParams
        {
            get => _filterCustomParams;
            private set => _filterCustomParams = value;
        }

        /// <summary>
        /// 导出当前翻译平台数据
        /// </summary>
        /// <param name="SrcLCID"></param>
        /// <param name="DesLCID"></param>
        /// <returns></returns>
        protected virtual string ExportMultiDataFile(int SrcLCID, int DesLCID)
        {
            // Base returns an empty path, which both export paths treat as no file produced.
            return string.Empty;
        }

        /// <summary>
        /// Empty base hook for the selected rows sent to the common word bank.
        /// </summary>
        protected virtual void CommitToCommonWordBank(List<DynamicObject> words)
        {
        }

        /// <summary>
        /// Empty base hook for the selected rows sent to the domain word bank.
        /// </summary>
        protected virtual void CommitToDomainWordBank(List<DynamicObject> words)
        {

        }

        /// <summary>
        /// 从公共词库中自动翻译
        /// </summary>
        protected virtual int DoAutoTranFromCommonWordBank()
        {
            // Returns the number of words translated. The base returns 0, which reports "no
            // match".
            return 0;
        }

        /// <summary>
        /// 从功能词库中自动翻译
        /// </summary>
        protected virtual int DoAutoTranFromDomainWordBank()
        {
            // Same contract as the common word bank hook.
            return 0;
        }

        /// <summary>
        /// Copies translations from earlier translated words into untranslated grid rows, saves
        /// them and reports the count.
        /// </summary>
        protected virtual int DoAutoTranFromTranWords()
        {
            // The base GetAutoTranTranWords returns null, which gives a count of 0 and the "no
            // match" tip.
            DynamicObject[] autoTranWords = GetAutoTranTranWords();
            int count = 0;
            if (autoTranWords != null && !ListUtils.IsEmpty(autoTranWords))
            {
                DynamicObjectCollection gridRows = (DynamicObjectCollection)this.View.Model.DataObject[WordListEntityKey];

                // Skips rows with document status "C", invalid status "B", or a destination value
                // that is not blank.
                foreach (var obj in gridRows)
                {
                    //已审核的词条不做处理
                    if (StringUtils.EqualsIgnoreCase(obj["DocumentStatus"].ToString(), "C")
                        || StringUtils.EqualsIgnoreCase(obj["InvalideStatus"].ToString(), "B")
                        || !ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj["DestValue"])
                        )
                        continue;

                    var sourcevalue = obj["SourceValue"].ToString();
                    // Takes the first earlier word with exactly the same source text (compared
                    // case-sensitively) and a non-blank translation.
                    var hasTrans = autoTranWords.FirstOrDefault(w => w["SourceValue"].ToString() == sourcevalue && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(w["DestValue"]));

                    if (hasTrans != null)
                    {
                        // The row's document status is set to "B", and the translation, modifier
                        // and modify date are copied from the match.
                        obj["DocumentStatus"] = "B";
                        obj["DestValue"] = hasTrans["DestValue"];

                        obj["ModifierId_Id"] = hasTrans["ModifierId_Id"];
                        obj["ModifierId"] = hasTrans["ModifierId"];

                        obj["ModifyDate"] = hasTrans["ModifyDate"];

                        // Needs HistroyEntityKey, so it relies on the list form having a second
                        // entity whose collection holds history rows.
                        var tranHis = (DynamicObjectCollection)obj[HistroyEntityKey];
                        // The new history row is stamped with the current time and the context
                        // user.
                        var tranHisObj = new DynamicObject(tranHis.DynamicCollectionItemPropertyType);

                        tranHisObj["ModDate"] = DateTime.Now;
                        tranHisObj["ModUserId_Id"] = View.Context.UserId;
                        tranHisObj["ModText"] = ResManager.LoadKDString("自动翻译为：", "002073030013141", SubSystemType.MFG) + hasTrans["DestValue"].ToString();
                        tranHis.Add(tranHisObj);

                        // Matched rows join any edits already buffered under the same
                        // SourceEntryId key.
                        NeedSaveData[obj["SourceEntryId"].ToString()] = obj;
                    }
                }
                // Everything in the buffer is saved, including earlier manual edits. For example,
                // three matched rows plus one pending edit send four objects, and count is the
                // number Save returns.
                if (!ListUtils.IsEmpty(NeedSaveData))
                    count = BusinessDataServiceHelper.Save(View.Context, NeedSaveData.Values.ToArray()).Count();
            }

            if (count > 0)
            {
                // A new TranslateCommand is passed so the derived hook runs as it would after a
                // translate.
                AfterExecuteStateCommand(new TranslateCommand(), NeedSaveData.Values.ToList());

                View.UpdateView(WordListEntityKey);
                // The buffer is cleared only when something was saved. With a count of 0, matched
                // rows stay buffered.
                NeedSaveData.Clear();

                View.ShowMessage(string.Format(ResManager.LoadKDString("成功翻译{0}条词条!", "002073030013066", SubSystemType.MFG), count), MessageBoxType.Tips);
            }
            else
            {
                View.ShowMessage(ResManager.LoadKDString("无匹配词条!", "002073030013069", SubSystemType.MFG), MessageBoxType.Tips);
            }
            return count;
        }

        /// <summary>
        /// Source of earlier translated words for DoAutoTranFromTranWords. The base returns null.
        /// </summary>
        protected virtual DynamicObject[] GetAutoTranTranWords()
        { return null; }

        /// <summary>
        /// Hook run before the first grid fill, once a scheme's locale pair is known.
        /// </summary>
        protected virtual void OnPrepareData()
        {
        }

        /// <summary>
        /// Hook run after the first binding, once the rows are locked and redrawn.
        /// </summary>
        protected virtual void AfterBindDataToGrid()
        { }

        /// <summary>
        /// Hook run at the end of initialisation, after CustomParameters is set.
        /// </summary>
        protected virtual void OnInitialize()
        { }

        /// <summary>
        /// Receives every toolbar key that the switch above does not handle.
        /// </summary>
        protected virtual void OnBarItemClick(BarItemClickEventArgs e)
        { }

        /// <summary>
        /// Called for each real change. It updates counts and the modifier for translation edits,
        /// then buffers the row.
        /// </summary>
        protected virtual void RecordChangedData(int row, string oldValue, string newValue, string fieldKey)
        {
            // Each call looks the user up by name in the database.
            long uid = GetCorrectUserId();
            DynamicObjectCollection dynamicObjectCollection = (DynamicObjectCollection)this.View.Model.DataObject[WordListEntityKey];
            DynamicObject dynamicObject = dynamicObjectCollection[row];
            // Only destination-value edits update the word counts and the modifier. Changes to
            // other fields are still buffered.
            if (fieldKey.Equals("FDestValue"))
            {
                // The source and destination counts are computed with their own locale ids, parsed
                // from the scheme.
                dynamicObject["SourceWordCount"] = WordHelper.Instance.ComputeWordsCount(dynamicObject["SourceValue"].ToString(), int.Parse(LangContext.SourceLocaleID));
                dynamicObject["DESTWORDCOUNT"] = WordHelper.Instance.ComputeWordsCount(dynamicObject["DestValue"].ToString(), int.Parse(LangContext.DestLocaleID));

                dynamicObject["ModifierId_Id"] = uid;
                dynamicObject["ModifierId"] = LangToolUtil.GetUserData(View.Context, uid);
            }
            // A second edit of the same row replaces its entry, so the buffer holds one object per
            // SourceEntryId.
            if (NeedSaveData.ContainsKey(dynamicObject["SourceEntryId"].ToString()))
            {
                NeedSaveData[dynamicObject["SourceEntryId"].ToString()] = dynamicObject;
            }
            else
                NeedSaveData.Add(dynamicObject["SourceEntryId"].ToString(), dynamicObject);
        }

        protected virtual void SetGridColAppearance(ControlAppearance ap, int visible)
        {
            // The width is chosen from the upper-cased OriginKey. "FDestValue" becomes
            // "FDESTVALUE" and gets 200, and any key not listed gets 100.
            switch (ap.OriginKey.ToUpper())
            {
                case "FBILLNO":
                    ap.Width = new LocaleValue("40");
                    break;
                case "FDOCUMENTSTATUS":
                case "FINVALIDESTATUS":
                    ap.Width = new LocaleValue("70");
                    break;
                case "FSOURCEENTRYID":
                case "FMODIFIERID":
                case "FAPPROVERID":
                case "FINVALIDERID":
                    ap.Width = new LocaleValue("60");
                    break;
                case "FSOURCEVALUE":
                case "FDESTVALUE":
                    ap.Width = new LocaleValue("200");
                    break;
                case "FMODIFYDATE":
                case "FAPPROVEDATE":
                case "FINVALIDEDATE":
                case "FDESCRIPTION":
                    ap.Width = new LocaleValue("70");
                    break;
                default:
                    ap.Width = new LocaleValue("100");
                    break;
            }
            // The visibility is set after the width, whatever key matched.
            ap.Visible = visible;
        }

        /// <summary>
        /// Hook run by Refresh and by a successful state command before the grid is redrawn.
        /// </summary>
        protected virtual void OnRefresh()
        {
        }

        /// <summary>
        /// 执行数据查询，并将数据填充到分录
        /// </summary>
        protected virtual void OnBindDataToGrid()
        {
        }

        /// <summary>
        /// 加载表单校验界面
        /// </summary>
        protected virtual void LoadLangTranForm(DynamicObject word, ShowType showType, OperationStatus statusType, Dictionary<string, object> formParam)
        {
            // Opens the form named by LangContext.FormID inside the panel "FPanelTranForm".
            BillShowParameter form = new BillShowParameter();
            form.FormId = LangContext.FormID;
            form.OpenStyle.TagetKey = "FPanelTranForm";
            form.OpenStyle.ShowType = showType;
            // A page id is created when the form opens, so later row clicks go to the same embedded
            // form until it closes.
            if (string.IsNullOrEmpty(TranFormPageId))
            {
                TranFormPageId = Guid.NewGuid().ToString();
                form.PageId = TranFormPageId;
            }

            // A row with a null or "0" Id opens the form without a primary key.
            if (word["Id"] != null
                && word["Id"].ToString() != "0")
            {
                form.PKey = word["Id"].ToString();
            }

            form.Status = statusType;

            // Tells the opened form the key of the grid it is linked to.
            form.CustomParams.Add("TargetKey", WordListEntityKey);

            // The extra parameters are passed through View.Session and cleared again when the form
            // closes.
            if (!ListUtils.IsEmpty(formParam))
            {
                foreach (var para in formParam)
                {
                    View.Session[para.Key] = para.Value;
                }
            }

            // The close callback resets TranFormPageId, so the next row click opens a new form.
            View.ShowForm(form, w =>
            {
                TranFormPageId = null;
                if (!ListUtils.IsEmpty(formParam))
                {
                    foreach (var para in formParam)
                    {
                        View.Session[para.Key] = null;
                    }
                }
            });
        }

        /// <summary>
        /// Base returns null. Derived classes may supply the grid data collection.
        /// </summary>
        protected virtual DynamicObjectCollection GetData()
        {
            return null;
        }

        /// <summary>
        /// Returns the id of the first user whose FNAME equals the context user name. When no user
        /// matches, it keeps the current context id.
        /// </summary>
        protected long GetCorrectUserId()
        {
            long userId = Context.UserId;
            //查找用户ID
            string sqlStrUser = string.Format(
                @"select FUSERID from T_SEC_USER where FNAME = @FNAME");

            // The name is passed as a parameter, not formatted into the SQL text.
            SqlParam[] userNameParams =
            {
                new SqlParam("@FNAME", KDDbType.String, Context.UserName)
            };
            DynamicObjectCollection users =
            DBServiceHelper.ExecuteDynamicObject(Context, sqlStrUser, null, null,
                CommandType.Text, userNameParams);
            if (users != null && users.Count > 0)
                userId = Convert.ToInt64(users[0]["FUSERID"]);
            return userId;
        }

        protected bool DoApproveData(DynamicObject data)
        {
            // Saves with the business info of FormMetaData, loaded from LangContext.FormID on
            // first use, and returns only whether the save succeeded.
            IOperationResult saveResult = BusinessDataServiceHelper.Save(View.Context, FormMetaData.BusinessInfo, data);

            return saveResult.IsSuccess;
        }

        /// <summary>
        /// Empty hook called by the delete button.
        /// </summary>
        protected virtual void DeleteWord()
        {
        }

        public LangToolContext LangContext
        {
            get
            {
                // Lazily created, so reads before OnInitialize get an empty context instead of
                // null.
                if (this._langContext == null)
                {
                    this._langContext = new LangToolContext();
                }
                return this._langContext;
            }
            set
            {
                this._langContext = value;
            }
        }

        /// <summary>
        /// 词条列表对应分录实体Key
        /// </summary>
        protected string WordListEntityKey
        {
            get { return _wordListEntityKey; }
            set { _wordListEntityKey = value; }
        }

        /// <summary>
        /// 扩展表单的元数据
        /// </summary>
        protected FormMetadata FormMetaData
        {
            get
            {
                // Loaded once from LangContext.FormID. A later change of FormID does not reload it
                // unless the setter is used.
                if (this._formMetaData == null)
                {
                    this._formMetaData = CacheManagerHelper.GetFormMetaData(this.Context, LangContext.FormID);
                }
                return this._formMetaData;
            }
            set
            {
                this._formMetaData = value;
            }
        }

        /// <summary>
        /// 记录单据体被修改的数据
        /// </summary>
        protected Dictionary<string, DynamicObject> NeedSaveData
        {
            get
            {
                // Created on first read, so assigning null only makes the next read start a new
                // empty buffer.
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

        /// <summary>
        /// 记录翻译页面形态，null表示未打开，.
        /// </summary>
        protected string TranFormPageId
        {
            get { return _tranFormPageId; }
            set { _tranFormPageId = value; }
        }

        /// <summary>
        /// Set only in OnSetBusinessInfo. It stays null when the list form has a single entity.
        /// </summary>
        protected string HistroyEntityKey
        {
            get => _histroyEntityKey;
            private set => _histroyEntityKey = value;
        }

        /// <summary>
        /// Set only in OnInitialize, from the open parameters' custom values.
        /// </summary>
        protected Dictionary<string, object> CustomParameters
        {
            get => _customParameters;
            private set => _customParameters = value;
        }



        #region 元数据与显示层级双向定位

        /// <summary>
        /// 查找单据名称字段，定位到指定行
        /// </summary>
        /// <param name="toTranslateMetaData"></param>
        /// <param name="multiLangWordTransList"></param>
        protected void CheckMetadataName(AbstractBusinessMetadata toTranslateMetaData, Dictionary<string, MetaDataMultiLangTransItem> multiLangWordTransList)
        {
            // The destination-locale form name (none yet counts as empty) must not be longer than
            // the set limit. If it is too long, the error is shown and the grid moves to the
            // form-name word row, if there is one.
            bool overCount = (toTranslateMetaData.Name[int.Parse(LangContext.DestLocaleID)] ?? "").Length > DbConst.MetadataNameMaxLang;
            // When the name fits, nothing is shown and the grid does not move.
            if (overCount)
            {
                //表单名称翻译不允许超过{0}个字符, 请重新编辑!
                this.View.ShowErrMessage(string.Format(ResManager.LoadKDString("表单名称翻译不允许超过{0}个字符, 请重新编辑!", "002073000003980", SubSystemType.MFG),
                    DbConst.MetadataNameMaxLang));
                // Only the first word flagged as the form-name item is used.
                var nameTranWord = multiLangWordTransList.Values.FirstOrDefault(w => w.IsFormNameItem());
                if (nameTranWord != null)
                {
                    DynamicObjectCollection dynamicObjectCollection = (DynamicObjectCollection)this.View.Model.DataObject[WordListEntityKey];
                    // The row position is counted while scanning, because GotoRow needs an index,
                    // not the row object.
                    int i = 0;
                    foreach (var word in dynamicObjectCollection)
                    {
                        // Rows are matched by comparing SourceEntryId and WordPK as strings. The
                        // scan stops at the first match.
                        if (word["SourceEntryId"].ToString() == nameTranWord.WordPK.ToString())
                        {
                            EntryGrid grid = View.GetControl<EntryGrid>(WordListEntityKey);
                            GridHelper.GotoRow(grid, i, View, WordListEntityKey);
                            break;
                        }
                        i++;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes a designer-environment log entry under the subsystem "TRANPLATFORM", with the
        /// caller's object type and message.
        /// </summary>
        protected void WriteLog(string objectTypeId, string message)
        {
            // The user id is looked up again so the entry is recorded under the id found by user
            // name.
            Context.UserId = GetCorrectUserId();
            LogObject logObject = new LogObject();
            logObject.Environment = OperatingEnvironment.Designer;
            logObject.OperateName = ResManager.LoadKDString("翻译平台操作", "002073000004287", SubSystemType.MFG);
            logObject.ObjectTypeId = objectTypeId;
            logObject.SubSystemId = "TRANPLATFORM";
            logObject.Description = message;
            LogServiceHelper.WriteLog(this.Context, logObject);
        }
    }
}
