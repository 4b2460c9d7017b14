/*
 * Backs a bilingual translation search form opened from a parent editor grid. The user searches
 * translation entries by source text, target text or both, views them in the FSearchList grid,
 * edits target values, saves them, changes their approval or validity state, and returns a chosen
 * translation into the parent grid's focused row. OnInitialize reads the open parameters and
 * builds the Type-to-entity map that every later lookup by row Type depends on. Edits to
 * FDestValue go from DataChanged into RecordChangedData, which queues full entity copies in
 * NeedSaveData until the save button writes them and hands metadata entries to a background
 * refresh. A returned value moves the parent grid on to its next editable row.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using System;
using Kingdee.BOS.Core.DynamicForm;
using System.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Lang.Filter;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.LangEntity.SearchEntity;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Lang.Command.OperateCommand;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Message.Operation;
using Kingdee.BOS.Lang.ServiceHelper;

namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// 语言翻译工具双语搜索页面
    /// </summary>
    public class LangSearch : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Holds the same value as listEntryFKey; both are the result grid's control key, while
        /// listEntryKey is the property name used to reach its rows through DataObject.
        /// </summary>
        private const string searchListKey = "FSearchList";
        private string targetEntityKey;
        /// <summary>
        /// Maps the Type column of result rows to the search object whose DType is used to load
        /// entries of that kind. It is filled once in OnInitialize with the keys "0" to "5".
        /// </summary>
        private Dictionary<string, SearchBaseObject> targetObjects;
        /// <summary>
        /// Keeps the enum's default unless all three language parameters are passed on open; only
        /// the invalidate and validate commands use it.
        /// </summary>
        private LangEnums.ResSourceType _resSourceType;
        /// <summary>
        /// Pending edits: the outer key is the row Type, the inner key is Type followed by TranID,
        /// and the value is the entity copy to save. Always reached through NeedSaveData, which
        /// recreates it after a save sets it to null.
        /// </summary>
        private Dictionary<string, Dictionary<string, DynamicObject>> needSaveData;

        protected string listEntryKey = "SearchList";
        protected string listEntryFKey = "FSearchList";

        /// <summary>
        /// These stay strings but are parsed with int.Parse when word counts are computed, so they
        /// must hold numeric locale ids.
        /// </summary>
        string _sourceLocaleId = "0";
        string _destLocaleId = "0";

        #region 覆盖基类方法
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // The opener must pass TargetKey, because ToString is called on it directly. It names
            // the grid in the parent form that receives returned values.
            targetEntityKey = View.OpenParameter.GetCustomParameter("TargetKey").ToString();

            targetObjects = new Dictionary<string, SearchBaseObject>();
            targetObjects.Add("0", new CodeStringOjbect(this.View.Context));
            targetObjects.Add("1", new InitDataObject(this.View.Context));
            targetObjects.Add("2", new MetaDataObject(this.View.Context));
            targetObjects.Add("3", new CommonWordObject(this.View.Context));
            targetObjects.Add("4", new DomainWordObject(this.View.Context));
            targetObjects.Add("5", new XmlDataObject(this.View.Context));

            // 添加语言参数
            object oSourceLocaleId = this.View.OpenParameter.GetCustomParameter("SourceLocaleId");
            object oDestLocaleId = this.View.OpenParameter.GetCustomParameter("DestLocaleId");
            object oResSourceType = this.View.OpenParameter.GetCustomParameter("ResSourceType");
            // The three values are taken only together; if any one is missing, both locales stay
            // "0" and the resource type keeps its default.
            if (oSourceLocaleId != null && oDestLocaleId != null && oResSourceType != null)
            {
                this._sourceLocaleId = oSourceLocaleId.ToString();
                this._destLocaleId = oDestLocaleId.ToString();
                this._resSourceType = (LangEnums.ResSourceType)(Convert.ToInt32(oResSourceType.ToString()));
            }
        }
        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Prefills the source search box with the source text of the parent grid's focused
            // row, so a search can start at once for the entry being translated.
            if (!string.IsNullOrWhiteSpace(targetEntityKey))
            {
                var thisEntity = View.ParentFormView.GetControl<EntryGrid>(targetEntityKey);
                var sourceValue = View.ParentFormView.Model.GetValue("FSourceValue", thisEntity.GetFocusRowIndex());
                View.Model.SetValue("FSearchText", sourceValue);
            }
        }

        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            base.BeforeUpdateValue(e);

            switch (e.Key.ToUpper())
            {
                case "FDESTVALUE":
                    // Approved ("C") or invalidated ("B") entries are read-only in the result
                    // grid. RowEditable and SetGridRowsStatus use the same status test.
                    if (View.Model.GetValue("FDocumentStatus", e.Row).ToString() == "C" ||
                        View.Model.GetValue("FInvalideStatus", e.Row).ToString() == "B")
                    {
                        e.Cancel = true;
                        // After cancelling, the cell is refreshed from the model so the rejected
                        // text does not stay on screen.
                        View.UpdateView(e.Key, e.Row);
                        View.ShowMessage(ResManager.LoadKDString("审核或失效词条不允许修改!", "002073030013273", SubSystemType.BOS, new object[0]));
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            switch (e.Key.ToUpper())
            {
                case "FBTNSEARCH":
                    bool isSearchSource = bool.Parse(this.Model.GetValue("FCheckBox").ToString());
                    bool isSearchTarget = bool.Parse(this.Model.GetValue("FCheckBoxTarget").ToString());
                    bool isSourceEmpty = this.View.Model.GetValue("FSearchText") == null
                        || this.View.Model.GetValue("FSearchText").ToString().Trim() == "";
                    bool isTargetEmpty = this.View.Model.GetValue("FSearchTextTarget") == null
                        || this.View.Model.GetValue("FSearchTextTarget").ToString().Trim() == "";

                    // The search is refused when neither side is ticked, when both texts are
                    // blank, or when the only ticked side is blank. Example: with both sides
                    // ticked, a blank source and a target of "Save" still runs a search, while the
                    // source ticked alone with "  " is refused.
                    bool noSearch = ((!isSearchSource && !isSearchTarget)
                        || (isSourceEmpty && isTargetEmpty)
                        || (isSearchSource && !isSearchTarget && isSourceEmpty)
                        || (!isSearchSource && isSearchTarget && isTargetEmpty)
                        );
                    if (!noSearch)
                    {
                        LoadTranData();
                        // Row colors depend on row indexes, so they are reapplied after every
                        // reload.
                        SetGridRowsStatus();
                    }
                    else
                    {
                        this.View.ShowErrMessage(ResManager.LoadKDString("请输入查询内容!", "002073030013255", SubSystemType.BOS, new object[0]), ResManager.LoadKDString("输入条件有误", "002073030013276", SubSystemType.BOS, new object[0]));
                    }
                    break;
                default:
                    break;
            }
        }
        #region 工具栏按钮

        /// <summary>
        /// 工具栏按钮点击事件
        /// </summary>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            switch (e.BarItemKey.ToUpper())
            {
                case "TBSAVE":
                    // A message appears only when edits were pending; with nothing to save the
                    // click is silent.
                    if (SaveChangedData())
                    {
                        this.View.ShowMessage(ResManager.LoadKDString("保存成功!", "002073010000418", SubSystemType.BOS, new object[0]));
                    }
                    break;
                case "TBAPPROVE":
                    this.ExecuteStateCommand(new ApproveCommand());
                    break;
                case "TBREJECT":
                    this.ExecuteStateCommand(new UnApproveCommand());
                    break;
                case "TBFORBID":
                    // Both validity commands take the resource type read from the open parameters.
                    this.ExecuteStateCommand(new InValidCommand(_resSourceType));
                    break;
                case "TBENABLE":
                    this.ExecuteStateCommand(new ValidCommand(_resSourceType));
                    break;
                case "TBRETURN":
                    // Only the first selected row is returned, even when several rows are
                    // selected.
                    var selectedRows = this.View.GetControl<EntryGrid>(searchListKey).GetSelectedRows();
                    if (!ListUtils.IsEmpty(selectedRows))
                    {
                        var currentRow = FormBusinessServiceUtil.GetActiveRow(this.View.Model, searchListKey, selectedRows.First());
                        ReturnSelectRow(currentRow);
                    }
                    else
                    {
                        this.View.ShowMessage(ResManager.LoadKDString("选择返回数据行为空!", "002073030022257", SubSystemType.BOS, new object[0]));
                    }
                    break;
                case "TBSYNCSELECTROW":
                    LangToolUtil.SyncCurSelectRow(this.View, searchListKey, new LazyFilter(), "TranID");
                    break;
                default:
                    break;
                case "TBREPLACE":
                    // The replace form receives the same locale pair this form was opened with,
                    // and this form's list property name as its TargetKey.
                    DynamicFormShowParameter showParameter = new DynamicFormShowParameter();
                    showParameter.FormId = FormIdConst.BOS_LangReplace;
                    showParameter.Height = 197;
                    showParameter.Width = 528;
                    showParameter.CustomParams.Add("SourceLocaleId", _sourceLocaleId);
                    showParameter.CustomParams.Add("DestLocaleId", _destLocaleId);
                    showParameter.OpenStyle.ShowType = ShowType.FloatTop;
                    showParameter.CustomParams.Add("TargetKey", this.listEntryKey);

                    this.View.ShowForm(showParameter);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// 单据体双击事件,触发返回数据操作
        /// </summary>
        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            // Double-clicks on other grids are ignored. A result row is returned with close left
            // false, the same as the toolbar return.
            if (StringUtils.EqualsIgnoreCase(e.Key, searchListKey))
            {
                var currentRow = FormBusinessServiceUtil.GetActiveRow(this.View.Model, searchListKey, e.Row);
                ReturnSelectRow(currentRow);
            }
        }
        #endregion

        #region 当前界面自定义方法

        /// <summary>
        /// 返回选择行数据
        /// </summary>
        /// <param name="curRow">要返回的数据行</param>
        private void ReturnSelectRow(DynamicObject curRow, bool close = false)
        {
            // Both callers leave close false, so a return keeps this form open and advances the
            // parent grid to its next row.
            if (curRow == null) return;

            if (this.View.Model.GetEntryRowCount(searchListKey) > 0)
            {
                // Without a TargetKey there is no parent grid to write to, so nothing happens and
                // no message is shown.
                if (!string.IsNullOrWhiteSpace(targetEntityKey))
                {
                    //获取编辑器对象控件
                    var thisEntity = View.ParentFormView.GetControl<EntryGrid>(targetEntityKey);
                    var row = thisEntity.GetFocusRowIndex();
                    // The parent model's current entry row index is the one used; it replaces the
                    // focus index read just before.
                    row = View.ParentFormView.Model.GetEntryCurrentRowIndex(targetEntityKey);
                    // Locked parent rows (approved, invalidated, or with FDestValue disabled) are
                    // refused rather than overwritten.
                    if (RowEditable(View.ParentFormView, targetEntityKey, row))
                    {
                        var sourceValue = View.ParentFormView.Model.GetValue("FSourceValue", row) as string;
                        var curSourceValue = curRow["SourceValue"] as string;
                        // A differing source text only asks for confirmation. The write happens
                        // inside the Yes callback, so answering No returns nothing.
                        if (sourceValue != curSourceValue)
                        {
                            this.View.ShowMessage(string.Format(ResManager.LoadKDString("目标所在行源语言为[{0}]与当前选择返回行源语言[{1}]不匹配, 您确认返回吗?", "002073030022260", SubSystemType.BOS, new object[0]), sourceValue, curSourceValue),
                                MessageBoxOptions.YesNo,
                                result =>
                                {
                                    if (result == MessageBoxResult.Yes)
                                    {
                                        ReturnValueToParent(curRow, close, targetEntityKey, row);
                                    }
                                });
                        }
                        else
                        {
                            ReturnValueToParent(curRow, close, targetEntityKey, row);
                        }
                    }
                    else
                    {
                        this.View.ShowErrMessage(ResManager.LoadKDString("目标数据行已锁定, 返回失败!", "002073030022259", SubSystemType.BOS, new object[0]));
                    }
                }
            }
            else
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("表体为空!", "002073030022258", SubSystemType.BOS, new object[0]));
            }
        }

        private void ReturnValueToParent(DynamicObject curRow, bool close, string parentEntityKey, int row)
        {
            // Only the target text is copied into the parent row; its source text is left as it
            // is.
            this.View.ParentFormView.Model.SetValue("FDestValue", curRow["DestValue"], row);

            this.View.ParentFormView.UpdateView("FDestValue", row);

            // 触发词条数据改变操作
            View.SendDynamicFormAction(View.ParentFormView);

            if (close)
            {
                this.View.Close();
            }
            else
            {
                View.ShowMessage(ResManager.LoadKDString("返回成功!", "002073030022261", SubSystemType.BOS, new object[0]), MessageBoxOptions.OK);

                // Passes the row just filled, so the walk starts from the row after it.
                GotoNextRow(View.ParentFormView, parentEntityKey, row);
            }
        }

        /// <summary>
        /// 判断是否行数据是否可编辑
        /// 1. 审核过的数据不可编辑
        /// 2. 失效的数据不可编辑
        /// 3. 只读状态不可编辑
        /// </summary>
        /// <param name="view"></param>
        /// <param name="entitykey"></param>
        /// <param name="currow"></param>
        /// <returns></returns>
        private bool RowEditable(IDynamicFormView view, string entitykey, int currow)
        {
            // Any one of the three tests makes a row not editable. The third asks the style
            // manager whether FDestValue is enabled for that row's data object.
            if (view.Model.GetValue("FDocumentStatus", currow).ToString() == "C" ||
                view.Model.GetValue("FInvalideStatus", currow).ToString() == "B" ||
                !view.StyleManager.GetEnabled(view.BusinessInfo.GetField("FDestValue"), FormBusinessServiceUtil.GetActiveRow(view.Model, entitykey, currow)))
            {
                // 当状态为失效或审核
                return false;
            }

            return true;
        }

        /// <summary>
        /// 跳转至下一条记录, 遇到不可编辑数据行跳转至下一条有效数据行
        /// </summary>
        /// <param name="view"></param>
        /// <param name="entitykey"></param>
        /// <param name="currow"></param>
        private void GotoNextRow(IDynamicFormView view, string entitykey, int currow)
        {
            //查找下一条可编辑的数据行
            if (currow < view.Model.GetEntryRowCount(this.targetEntityKey) - 1)
            {
                // 判断是否可编辑, 可编辑则进入编辑行状态
                if (RowEditable(view, this.targetEntityKey, currow + 1))
                {
                    // This point is reached only when a next row exists and is editable; on the
                    // last row the walk ends and the parent focus does not move. Focus, current
                    // index and the client action all move to currow + 1 before the source texts
                    // are compared.
                    var control = view.GetControl<EntryGrid>(entitykey);
                    GridHelper.GotoRow(control, currow + 1, view, entitykey);
                    view.SetEntityFocusRow(entitykey, currow + 1);
                    view.Model.SetEntryCurrentRowIndex(entitykey, currow + 1);
                    View.SendDynamicFormAction(view);

                    //修改源语言值
                    var filledSourceValue = view.Model.GetValue("FSourceValue", currow) as string;
                    // Read from the grid's focus row, which has just been set to currow + 1.
                    var nextSourceValue = view.Model.GetValue("FSourceValue", control.GetFocusRowIndex()) as string;
                    // Each step compares adjacent rows, not the row first filled. Example: rows 3,
                    // 4 and 5 hold "Save", "Save" and "Open". After row 3 is filled, focus lands
                    // on row 4, which matches row 3, so the walk recurses from 4 and lands on row
                    // 5. "Save" differs from "Open", so the search text becomes "Open".
                    if (filledSourceValue != null && nextSourceValue != null && filledSourceValue == nextSourceValue)
                    {
                        // 行数据源值相同则跳过本条记录
                        GotoNextRow(view, entitykey, currow + 1);
                    }
                    else
                    {
                        this.View.Model.SetValue("FSearchText", nextSourceValue);
                        // The old results are cleared but no new search is run; the user presses
                        // search to query the new text.
                        this.View.Model.DeleteEntryData(listEntryFKey);
                        this.View.UpdateView(listEntryFKey);
                    }
                }
                else
                {
                    // Locked rows are skipped by recursing from the next index, so the recursion
                    // depth grows with each run of consecutive locked or matching rows.
                    GotoNextRow(view, entitykey, currow + 1);
                }
            }
        }

        protected void ExecuteStateCommand(AbstractStateConvertCommand command)
        {
            // The command receives full entities loaded from storage, grouped by Type, not the
            // grid's own row objects.
            var selectedDatas = GetSelectedWords();
            if (!(selectedDatas.Count > 0))
            {
                View.ShowErrMessage(ResManager.LoadKDString("至少选择一条未审核的记录!", "002073030013279", SubSystemType.BOS, new object[0]),
                    command.CommandName + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.BOS, new object[0]));
                return;
            }

            // Passes three callbacks: one reloads the list and recolors rows, one shows an error
            // titled with the command name, and one shows the operation result.
            CommandExecuteProxy.ExecuteStateCommand(command, selectedDatas, View.Context, () =>
                {
                    LoadTranData();
                    SetGridRowsStatus();
                }, p => View.ShowErrMessage(p, command.CommandName + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.BOS, new object[0])), p => { InteractionHelper.ShowOperationResult(View, p); });
        }

        private bool SaveChangedData()
        {
            bool isChanged = false;

            if (NeedSaveData.Count > 0)
            {
                foreach (var entry in NeedSaveData.Values)
                {
                    // Makes one save call per Type, holding all pending entities of that Type.
                    BusinessDataServiceHelper.Save(View.Context, entry.Values.ToArray());
                }
                // The metadata refresh is queued to run in the background, so the success message
                // shows before it completes. It works on the saved entries; later edits start a new
                // queue.
                var savedData = NeedSaveData;
                NeedSaveData = null;
                MainWorker.QuequeTask(this.Context, () =>
                {
                    UpdateMetaData(savedData);
                }, result =>
                {
                    if (!result.Success && result.Exception != null)
                    {
                        Kingdee.BOS.Log.Logger.Error("LangPlugIn", "LangSearch", result.Exception);
                    }
                });

                // Reports success once the saves return, even if the background metadata refresh
                // later fails; a failure there is only logged.
                isChanged = true;
            }

            return isChanged;
        }

        /// <summary>
        /// 更新内存中的元数据
        /// </summary>
        private void UpdateMetaData(Dictionary<string, Dictionary<string, DynamicObject>> savedData)
        {
            foreach (var entry in savedData)
            {
                // Only the Type whose search object is a MetaDataObject gets the in-memory
                // refresh; other Types get nothing more here.
                if (targetObjects[entry.Key] is MetaDataObject)
                {
                    // Uses this form's locale pair with the EditMeta source type, not the resource
                    // type passed on open.
                    var ctx = new LangToolContext() { SourceLocaleID = this._sourceLocaleId, DestLocaleID = this._destLocaleId };
                    LangToolUtil.SaveOperateDataMeta(this.Context, ctx, LangEnums.ResSourceType.EditMeta, entry.Value.Values);
                }
            }
        }

        #endregion

        #region DataChanged
        public override void DataChanged(DataChangedEventArgs e)
        {
            // Fires for every field, but RecordChangedData keeps only FDestValue. A null new value
            // never passes IsReallyChanged, so NewValue is never null when ToString is called on
            // it.
            if (IsReallyChanged(e.OldValue, e.NewValue))
            {
                RecordChangedData(e.Row, e.OldValue == null ? "" : e.OldValue.ToString(), e.NewValue.ToString(), e.Field.Key);
            }
        }

        /// <summary>
        /// 判断数据是否是真正的被编辑了
        /// 当旧值为空而新值不为空, 或者新值不等于旧值时则为真
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        private bool IsReallyChanged(object oldValue, object newValue)
        {
            // Compares the string forms of the values. Examples: null to "x" gives true, "x" to
            // "x" gives false, and "x" to null gives false, so clearing a value to null is not
            // recorded.
            return newValue != null && (oldValue == null || oldValue.ToString() != newValue.ToString());
        }
        #endregion

        #region 获取界面已选数据
        /// <summary>
        /// 获取搜索翻译词条数据界面当前已选条数弹出框
        /// </summary>
        /// <returns></returns>
        private List<DynamicObject> GetSelectedWords()
        {
            var selectedObj = new List<DynamicObject>();
            // Rows are reached by the property name "SearchList", while the grid control is
            // reached by "FSearchList".
            var data = (DynamicObjectCollection)this.View.Model.DataObject[this.listEntryKey];

            if (data.Count > 0)
            {
                var selectedRows = this.View.GetControl<EntryGrid>(searchListKey).GetSelectedRows();
                //按类型归类ID
                Dictionary<string, List<object>> typeDic = new Dictionary<string, List<object>>();

                // Selected row indexes are used directly as positions in the model's row
                // collection.
                foreach (int index in selectedRows)
                {
                    var row = data[index];
                    string type = row["Type"].ToString();
                    if (!typeDic.ContainsKey(type))
                    {
                        typeDic.Add(type, new List<object>());
                    }
                    // IDs are grouped by Type so that each kind of entry is loaded in one call
                    // with its own DType. Example: selected rows of Types "2", "2" and "3" give
                    // two loads, the first with two IDs.
                    typeDic[type].Add(row["TranID"].ToString());
                }

                DynamicObjectType dyType;
                DynamicObject[] dynamicObjs;
                foreach (string type in typeDic.Keys)
                {
                    dyType = this.targetObjects[type].DType;
                    dynamicObjs = BusinessDataServiceHelper.Load(this.View.Context, typeDic[type].ToArray(), dyType);
                    if (dynamicObjs.Length > 0)
                    {
                        selectedObj.AddRange(dynamicObjs);
                    }
                }
                return selectedObj;
            }
            else
                return selectedObj;
        }
        #endregion

        #region 记录修改过的数据 

        /// <summary>
        /// 记录修改过的数据
        /// </summary>
        /// <param name="row">行索引 </param>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        /// <param name="fieldKey">字段标识</param>
        protected void RecordChangedData(int row, string oldValue, string newValue, string fieldKey)
        {
            // Only target text edits are tracked; changes to any other field in the grid are never
            // queued for saving.
            if (fieldKey.Equals("FDestValue"))
            {
                var data = (DynamicObjectCollection)this.View.Model.DataObject[this.listEntryKey];
                if (data.Count <= 0)
                {
                    return;
                }
                // row is the model row index passed in from DataChanged.
                var curRow = data[row];

                string type = curRow["Type"].ToString();
                // Example: Type "2" with TranID "100" gives the key "2100".
                string unionKey = type + curRow["TranID"].ToString();
                DynamicObjectType objType = targetObjects[curRow["Type"].ToString()].DType;
                // The stored entry is loaded on every edit, and if it no longer exists the edit is
                // dropped without a message. The loaded copy becomes the target only on the first
                // edit of an entry.
                DynamicObject[] objAry = BusinessDataServiceHelper.Load(View.Context, new Object[] { curRow["TranID"].ToString() }, objType);
                DynamicObject target = null;
                if (objAry.Length > 0)
                {
                    if (!NeedSaveData.ContainsKey(type))
                    {
                        NeedSaveData[type] = new Dictionary<string, DynamicObject>();
                    }
                    // An entry edited again goes on from its queued copy, whose last history line
                    // is this session's edit.
                    target = NeedSaveData[type].ContainsKey(unionKey) ? NeedSaveData[type][unionKey] : objAry[0];
                    // The queued entity is stamped with status "B", the current user and time, and
                    // the new target text.
                    target["DocumentStatus"] = "B";
                    target["ModifierId_Id"] = View.Context.UserId;
                    target["ModifyDate"] = DateTime.Now;
                    target["DestValue"] = newValue;
                    // Word counts are recomputed from the entity's source text and its new target
                    // text, using the locale ids parsed as integers.
                    target["SourceWordCount"] = WordHelper.Instance.ComputeWordsCount(target["SourceValue"].ToString(), int.Parse(this._sourceLocaleId));
                    target["DESTWORDCOUNT"] = WordHelper.Instance.ComputeWordsCount(target["DestValue"].ToString(), int.Parse(this._destLocaleId));

                    DynamicObjectCollection history = (DynamicObjectCollection)target["History"];
                    DynamicObject newRow = new DynamicObject(history.DynamicCollectionItemPropertyType);
                    newRow["ModDate"] = DateTime.Now;
                    newRow["ModUserId_Id"] = View.Context.UserId;
                    newRow["ModUserId"] = LangToolUtil.GetUserData(View.Context, View.Context.UserId);

                    //重复修改同一个值, 更新历史记录值中对应的值
                    if (NeedSaveData[type].ContainsKey(unionKey) && history.Count > 0)
                    {
                        // On a repeat edit, the last history line keeps its original old text and
                        // takes the newest value. Example: "Open --> Opne" edited again to
                        // "Opened" becomes "Open --> Opened", so one session leaves one history
                        // line per entry.
                        string modifyText = history[history.Count - 1]["ModText"].ToString();
                        newRow["ModText"] = modifyText.Substring(0, modifyText.LastIndexOf(" --> ")) + " --> " + newValue;
                        history[history.Count - 1] = newRow;
                    }
                    else
                    {
                        // On the first edit in this session a new history line records the old and
                        // new text, with a null old value shown as empty.
                        newRow["ModText"] = oldValue + " --> " + newValue;
                        history.Add(newRow);
                    }

                    // The same object is stored back under its key, so the dictionary always holds
                    // the latest copy.
                    if (NeedSaveData[type].ContainsKey(unionKey))
                    {
                        NeedSaveData[type][unionKey] = target;
                    }
                    else
                    {
                        NeedSaveData[type].Add(unionKey, target);
                    }
                }
            }
        }

        #endregion

        #region 搜索结果
        /// <summary>
        /// 加载搜索结果
        /// </summary>
        private void LoadTranData()
        {
            var data = (DynamicObjectCollection)this.View.Model.DataObject[this.listEntryKey];
            // The old rows are cleared before the query runs, so the previous results are gone
            // even if the query fails.
            data.Clear();

            //源文本
            string sourceValue = this.View.Model.GetValue("FSearchText") == null ? "" : this.View.Model.GetValue("FSearchText").ToString();
            //匹配类型
            string matchType = this.View.Model.GetValue("FMatchType").ToString();
            // The match type wraps the text with %: for "abc", type 1 gives "%abc%", type 2 gives
            // "abc%" and type 3 gives "%abc"; any other value leaves the text as typed. The target
            // side follows the same rule.
            if (int.Parse(matchType) == 1)
            {
                sourceValue = "%" + sourceValue + "%";
            }
            else if (int.Parse(matchType) == 2)
            {
                sourceValue = sourceValue + "%";
            }
            else if (int.Parse(matchType) == 3)
            {
                sourceValue = "%" + sourceValue;
            }

            //目标文本+匹配类型
            string destValue = this.View.Model.GetValue("FSearchTextTarget") == null ? "" : this.View.Model.GetValue("FSearchTextTarget").ToString();
            string matchTypeTarget = this.View.Model.GetValue("FMatchTypeTarget").ToString();
            if (int.Parse(matchTypeTarget) == 1)
            {
                destValue = "%" + destValue + "%";
            }
            else if (int.Parse(matchTypeTarget) == 2)
            {
                destValue = destValue + "%";
            }
            else if (int.Parse(matchTypeTarget) == 3)
            {
                destValue = "%" + destValue;
            }

            //资源类型
            List<string> listTypeStr = new List<string>();
            // Each ticked resource box adds its type name to the list passed to the query.
            var commonWordsCheckBox = bool.Parse(this.View.Model.GetValue("FCheckBoxRESCOMMONWORDS").ToString());
            if (commonWordsCheckBox)
                listTypeStr.Add("RESCOMMONWORDS");

            var domainWordsCheckBox = bool.Parse(this.View.Model.GetValue("FCheckBoxRESDOMAINWORDS").ToString());
            if (domainWordsCheckBox)
                listTypeStr.Add("RESDOMAINWORDS");

            var textCheckBox = bool.Parse(this.View.Model.GetValue("FCheckBoxRESTEXTTRAN").ToString());
            if (textCheckBox)
                listTypeStr.Add("RESTEXTTRAN");

            var initDataCheckBox = bool.Parse(this.View.Model.GetValue("FCheckBoxRESINITDATAITEMTRAN").ToString());
            if (initDataCheckBox)
                listTypeStr.Add("RESINITDATAITEMTRAN");

            var metaDataCheckBox = bool.Parse(this.View.Model.GetValue("FCheckBoxRESMETADATAWORDSTRAN").ToString());
            if (metaDataCheckBox)
                listTypeStr.Add("RESMETADATAWORDSTRAN");

            var xmlDataCheckBox = bool.Parse(this.View.Model.GetValue("FCheckBoxRESXMLDATAWORDSTRAN").ToString());
            if (xmlDataCheckBox)
                listTypeStr.Add("RESXMLDATAWORDSTRAN");

            Dictionary<string, string> filter = new Dictionary<string, string>();
            // An unticked side is given a lone "%" in place of its pattern. A ticked side left
            // blank with match type 1 is passed as "%%".
            filter["FSOURCEVALUE"] = bool.Parse(this.Model.GetValue("FCheckBox").ToString()) ? sourceValue : "%";
            filter["FDESTVALUE"] = bool.Parse(this.Model.GetValue("FCheckBoxTarget").ToString()) ? destValue : "%";

            DataTable dataTable = Kingdee.BOS.Lang.ServiceHelper.LangToolServiceHelper.GetSearchData(View.Context, filter, _sourceLocaleId, _destLocaleId, listTypeStr);

            if (dataTable.Rows.Count > 0)
            {
                int i = 0;
                foreach (DataRow row in dataTable.Rows)
                {
                    i++;
                    DynamicObject newRow = new DynamicObject(data.DynamicCollectionItemPropertyType);
                    // Seq numbers start at 1 in query order. Match gets a percent sign appended,
                    // so a rate of 85 shows as "85%".
                    newRow["Seq"] = i.ToString();
                    newRow["Match"] = row["FMATCHRATE"].ToString() + "%";
                    newRow["SourceValue"] = row["FSOURCEVALUE"].ToString();
                    newRow["DestValue"] = row["FDESTVALUE"].ToString();
                    newRow["Path"] = row["FSource"].ToString();
                    newRow["TranID"] = row["FTranID"].ToString();
                    newRow["Type"] = row["FType"].ToString();
                    newRow["DocumentStatus"] = row["FDOCUMENTSTATUS"].ToString();
                    newRow["InvalideStatus"] = row["FINVALIDESTATUS"].ToString();
                    // Turns the modifier id into a user object for display.
                    newRow["TranerId"] = LangToolUtil.GetUserData(View.Context, row["FMODIFIERID"].ToString());
                    // A blank modify date becomes null instead of being passed to the date
                    // conversion.
                    if (String.IsNullOrWhiteSpace(row["FMODIFYDATE"].ToString()))
                    {
                        newRow["TranDate"] = null;
                    }
                    else
                    {
                        newRow["TranDate"] = Convert.ToDateTime(row["FMODIFYDATE"].ToString());
                    }
                    data.Add(newRow);
                }
            }
            this.View.UpdateView(searchListKey);
            // The count comes from the query result, so it equals the number of rows added.
            this.View.ShowMessage(string.Format("搜索完毕! 共搜索到{0}条相关记录。", dataTable.Rows.Count));
        }

        /// <summary>
        /// 审核或失效的行数据以颜色标记
        /// </summary>
        private void SetGridRowsStatus()
        {
            var rowAndColor = new List<KeyValuePair<int, string>>();
            var entryCount = View.Model.GetEntryRowCount(listEntryFKey);
            for (int i = 0; i < entryCount; i++)
            {
                // Uses the same read-only test as BeforeUpdateValue; matching rows are marked red.
                if (this.View.Model.GetValue("FDocumentStatus", i).ToString() == "C" ||
                    this.View.Model.GetValue("FInvalideStatus", i).ToString() == "B")
                {
                    rowAndColor.Add(new KeyValuePair<int, string>(i, "#FF0000"));
                }
            }
            // The grid call is skipped when no row needs a color.
            if (rowAndColor.Count > 0)
            {
                var control = this.View.GetControl<EntryGrid>(listEntryFKey);
                control.SetRowBackcolor(rowAndColor);
            }
        }
        #endregion

        #region 属性

        public string TargetEntityKey
        {
            get { return targetEntityKey; }
        }

        /// <summary>
        /// Creates the dictionary on first read, so a null assignment leaves the old dictionary to
        /// whoever still holds it and starts an empty one on the next access.
        /// </summary>
        protected Dictionary<string, Dictionary<string, DynamicObject>> NeedSaveData
        {
            get
            {
                if (needSaveData == null)
                {
                    needSaveData = new Dictionary<string, Dictionary<string, DynamicObject>>();
                }
                return needSaveData;
            }
            set { needSaveData = value; }
        }
        #endregion
    }
}
