/*
 * Drives a bill editor that shows one translation entry at a time from a parent form's entry grid,
 * whose key comes from the TargetKey open parameter, and keeps that grid in step with the editor.
 * OnInitialize must set TargetEntityKey first, because the load, bind, toolbar and navigation
 * handlers all read the parent collection and grid through that key. OnLoad and LoadData work out
 * the current row index and bind that row as this bill's data. AfterBindData locks or unlocks
 * editing from the entry's status and fills the count labels. Toolbar clicks move the parent
 * grid's focus. Saving, editing and cancelling a translation update the entry status and append
 * history rows, then push changes back to the parent view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Contract.Entity;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.BasePlugIn
{
    /// <summary>
	/// 待翻译、待审核、已审核详细界面编辑插件基类
	/// </summary>
    [Description("操作待翻译、待审核、已审核翻译明细BOS编辑界面")]
    public class TransEditBillBase : AbstractBillPlugIn
    {
        /// <summary>
        /// 翻译历史记录实体标识
        /// </summary>
        protected string HistroyEntityKey { get; set; }

        /// <summary>
        /// 相应业务表名
        /// </summary>
        protected string TranTable { get; set; }

        /// <summary>
        /// 翻译历史表名
        /// </summary>
        protected string TranHistoryTable { get; set; }

        /// <summary>
        /// 目标实体标识
        /// </summary>
        protected string TargetEntityKey { get; set; }

        /// <summary>
        /// 说明：当前记录所在行号
        /// </summary>
        private int currentIndex = 0;

        protected string DocumentStatus { get; set; }

        protected string ForbidStatus { get; set; }

        private DynamicObject[] perItems;
        protected DynamicObjectCollection tranHistoryCollection;

        public TransEditBillBase()
            : base()
        {
            // Starting values only; HistroyEntityKey stays "History" unless a derived plug-in
            // changes it, and TargetEntityKey is replaced in OnInitialize.
            HistroyEntityKey = "History";
            TargetEntityKey = "";
            TranTable = "";
            TranHistoryTable = "";
            DocumentStatus = "";
            ForbidStatus = "";
            currentIndex = 0;
            tranHistoryCollection = null;
        }

        /// <summary>
        /// 界面初始化
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            // Every later read of the parent collection or grid goes through this key, so it has
            // to be set here, before OnLoad and LoadData run.
            TargetEntityKey = this.View.OpenParameter.GetCustomParameter("TargetKey").ToString();
            //设置翻译记录页签排序规则
            //按照时间从大到小排序
            var grid = this.View.GetControl<EntryGrid>("FEntityHistory");
            // Sorting the history grid by FModDate descending puts the newest change to the
            // translation at the top.
            List<KeyValuePair<string, EntryGridFieldSortOrder>> entryGridSortSettings = new List<KeyValuePair<string, EntryGridFieldSortOrder>>();
            entryGridSortSettings.Add(new KeyValuePair<string, EntryGridFieldSortOrder>("FModDate", EntryGridFieldSortOrder.Descend));
            grid.SetSort(entryGridSortSettings);

            //获取权限信息
            perItems = BusinessDataServiceHelper.Load(this.Context, FormIdConst.SEC_PermissionItem);
            
        }

        /// <summary>
        /// 加载数据（只读界面需重写此方法）
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The index is worked out before the parent collection is read, so LoadData and the
            // navigation code see the same row.
            SetCurrentIndex();
            DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
            // The four navigation buttons depend only on whether the parent has any rows; the
            // first and last row limits are handled by the messages in GoToNext and GoToPrevious.
            if (collection.Count > 0)
            {
                this.View.GetMainBarItem("tbFirst").Enabled = true;
                this.View.GetMainBarItem("tbPrevious").Enabled = true;
                this.View.GetMainBarItem("tbNext").Enabled = true;
                this.View.GetMainBarItem("tbLast").Enabled = true;
            }
            else
            {
                this.View.GetMainBarItem("tbFirst").Enabled = false;
                this.View.GetMainBarItem("tbPrevious").Enabled = false;
                this.View.GetMainBarItem("tbNext").Enabled = false;
                this.View.GetMainBarItem("tbLast").Enabled = false;
            }
            //设置条目状态
            ForbidStatus = this.View.Model.DataObject["InvalideStatus"].ToString().Trim();
            //设置单据状态
            DocumentStatus = this.View.Model.DataObject["DocumentStatus"].ToString().Trim();
        }

        /// <summary>
        /// 加载详情数据
        /// </summary>
        /// <param name="e">加载参数</param>
        public override void LoadData(LoadDataEventArgs e)
        {
            base.LoadData(e); 
            // With currentIndex 3 and five parent rows, row 3's Id becomes the primary key and the
            // row object itself becomes the bill data. An index of -1 (no focus) or one past the
            // end leaves e as the base call set it.
            SetCurrentIndex();
            DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
            if (currentIndex >= 0 && currentIndex < collection.Count)
            {
                e.PrimaryKeyValue = collection[currentIndex]["Id"];
                e.BizDataObject = collection[currentIndex];
            }   
        }

        /// <summary>
        /// 绑定完数据源到界面，在这里可以对界面进行设置
        /// </summary>
        /// <param name="e">事件</param>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // IsEditable reads the DocumentStatus and ForbidStatus captured in OnLoad. Both
            // branches set explicit values, so the toolbar and the FDestValue/FDescription locks
            // match the entry being shown rather than any earlier state.
            if (!IsEditable())
            {
                this.View.GetMainBarItem("tbModify").Enabled = false;
                this.View.GetMainBarItem("tbSave").Enabled = false;
                this.View.GetMainBarItem("tbDelete").Enabled = false;
                this.View.StyleManager.SetEnabled("FDestValue", "LockFieldService", false);
                this.View.StyleManager.SetEnabled("FDescription", "LockFieldService", false);
            }
            else
            {
                this.View.GetMainBarItem("tbModify").Enabled = true;
                this.View.GetMainBarItem("tbSave").Enabled = true;
                this.View.GetMainBarItem("tbDelete").Enabled = true;
                this.View.StyleManager.SetEnabled("FDestValue", "LockFieldService", true);
                this.View.StyleManager.SetEnabled("FDescription", "LockFieldService", true);
            }
            //翻译历史记录
            tranHistoryCollection = (DynamicObjectCollection)this.View.Model.DataObject[HistroyEntityKey];

            //设置透明字数统计
            object destValue = this.Model.GetValue("FDESTVALUE");
            // The two labels use the same caption but measure differently: the translation shows a
            // character count from LengthOfChar, and the source shows a word count computed for
            // the source locale.
            object sourceValue = this.Model.GetValue("FSOURCEVALUE");
            string count = string.Empty;
            // An empty or whitespace-only translation shows "0" without calling LengthOfChar.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(destValue))
            {
                count = "0";
            }
            else
            {
                count = StringUtils.LengthOfChar(destValue.ToString()).ToString();
            }
            this.View.GetControl("FDestNum").Text = ResManager.LoadKDString("字数：", "002073030013072",SubSystemType.GM) +count;
            // A null source shows "0"; otherwise FSourceLocaleId must parse as an integer, because
            // it picks the word-count rules.
            count = sourceValue == null ? "0" : WordHelper.Instance.ComputeWordsCount(sourceValue.ToString(),int.Parse(this.Model.GetValue("FSourceLocaleId").ToString())).ToString();
            this.View.GetControl("FSourceNum").Text = ResManager.LoadKDString("字数：", "002073030013072", SubSystemType.GM) + count;
        }

        /// <summary>
        /// 菜单项点击
        /// </summary>
        /// <param name="e">参数</param>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            // 按当前用户名重新获取用户内码
            this.Context.UserId = GetCorrectUserId();
            // formId is worked out here but not read afterwards in this method.
            string formId = this.View.ParentFormView.BusinessInfo.GetForm().Id;
            if (StringUtils.EqualsIgnoreCase(formId, "Lang_TranWordList"))
            {
                formId = FormIdConst.BOS_LangFormTransContainer;
            }
            // The base handler runs before the navigation switch, and the key is upper-cased so
            // its case does not matter; keys other than the four navigation keys are left to the
            // base class.
            base.BarItemClick(e);
            switch (e.BarItemKey.ToUpper())
            {
                case "TBFIRST":
                    GoToFirst();
                    break;
                case "TBPREVIOUS":
                    GoToPrevious();
                    break;
                case "TBNEXT":
                    GoToNext();
                    break;
                case "TBLAST":
                    GoToLast();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 菜单项点击之后
        /// </summary>
        /// <param name="e">参数</param>
        public override void AfterBarItemClick(AfterBarItemClickEventArgs e)
        {
            base.AfterBarItemClick(e);
            // The parent grid is fetched once here, so both the switch cases and the confirmation
            // callback below can reposition it.
            var grid = this.View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
            switch (e.BarItemKey.ToUpper())
            {
                //保存操作
                case "TBSAVE":
                    // Nothing happens here for save; the follow-up work for a save is done in
                    // AfterDoOperation.
                    break;
                case "TBAPPROVE":
                case "TBREJECT":
                case "TBFORBID":
                case "TBENABLE":
                    // After a status operation the parent view is refreshed, the grid is put back
                    // on currentIndex, and SendDynamicFormAction sends the parent view's pending
                    // actions to the client.
                    this.View.ParentFormView.Refresh();
                    GridHelper.GotoRow(grid, currentIndex, this.View.ParentFormView, TargetEntityKey);
                    this.View.SendDynamicFormAction(this.View.ParentFormView);
                    break;
                case "TBCANCELTRAN":
                    //取消翻译
                    this.View.ShowMessage(ResManager.LoadKDString("取消翻译将清除当前译文，是否继续？", "002073030013060", SubSystemType.GM), MessageBoxOptions.YesNo, (result) =>
                    {
                        // The clearing and the parent refresh run only inside the callback and
                        // only when Yes is chosen; No leaves the entry untouched.
                        if (result == MessageBoxResult.Yes)
                        {
                            CancelTranData();
                            this.View.ParentFormView.Refresh();
                            GridHelper.GotoRow(grid, currentIndex, this.View.ParentFormView, TargetEntityKey);
                            this.View.SendDynamicFormAction(this.View.ParentFormView);
                        }
                    });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 操作执行之前
        /// </summary>
        /// <param name="e">参数</param>
        public override void BeforeDoOperation(BeforeDoOperationEventArgs e)
        {
            base.BeforeDoOperation(e);
            // The status is set before the save runs, so a saved entry is stored as "B" unless
            // AfterDoOperation later turns an empty translation back into "A".
            if (e.Operation.FormOperation.Operation.ToUpper() == "SAVE")
            {
                this.View.Model.DataObject["DocumentStatus"] = "B"; //暂存
            }
        }

        /// <summary>
        /// 保存操作之后
        /// </summary>
        /// <param name="e">参数</param>
        public override void AfterDoOperation(AfterDoOperationEventArgs e)
        {
            base.AfterDoOperation(e);
            switch (e.Operation.Operation.ToUpper())
            {
                //暂存
                case "SAVE":
                    // This follow-up work runs only when the save succeeded.
                    if (e.ExecuteResult)
                    {
                        // Saving an empty translation undoes the "B" set before the save. The
                        // status goes back to "A", the modifier fields are cleared, and the second
                        // Save below stores that reverted state.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.View.Model.DataObject["DestValue"]))
                        {
                            this.View.Model.DataObject["DocumentStatus"] = "A";
                            this.View.Model.DataObject["ModifierId_Id"] = "0";
                            this.View.Model.DataObject["ModifierId"] = null;
                            this.View.Model.DataObject["ModifyDate"] = null;
                        }
                        BusinessDataServiceHelper.Save(this.View.Context, this.View.Model.DataObject);

                        DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
                        // BatchTran returns the parent row indexes it changed. currentIndex is
                        // added so the edited row is refreshed as well, even if BatchTran did not
                        // report it.
                        var indexs = LangToolUtil.BatchTran(this.View.Context,this.View.BusinessInfo, new List<DynamicObject>() { this.View.Model.DataObject }, collection, HistroyEntityKey);
                        indexs.Add(currentIndex);
                        foreach (int index in indexs)
                        {
                            this.View.ParentFormView.UpdateView(TargetEntityKey, index);
                        }
                        this.View.SendDynamicFormAction(this.View.ParentFormView);
                        // After a successful save, focus moves on to the next untranslated entry,
                        // or stays on the current row if there is none.
                        GoToNextUnTransData();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 值改变之后
        ///  新版审批修改译文不作提交操作
        /// </summary>
        /// <param name="e">参数</param>
        public override void DataChanged(DataChangedEventArgs e)
        {
            // The base handler runs first. Only a change to FDESTVALUE marks the entry "B" and
            // writes history; the count label and parent update below run for every field.
            base.DataChanged(e);
            // 译文改变时记录历史
            if (e.Field.Key.ToUpper() == "FDESTVALUE")
            {
                DynamicObject model = this.View.Model.DataObject;
                model["DocumentStatus"] = "B";
                // Both counts are recomputed on every edit, each with the locale of its own text; a
                // cleared translation counts 0.
                model["SourceWordCount"] = WordHelper.Instance.ComputeWordsCount(model["SourceValue"].ToString(), int.Parse(this.Model.DataObject["SourceLocaleId"].ToString()));
                model["DESTWORDCOUNT"] = WordHelper.Instance.ComputeWordsCount(Convert.ToString(model["DestValue"]), int.Parse(this.Model.DataObject["DestLocaleId"].ToString()));
                // The history row is built from the history collection's item type. That
                // collection is only set in AfterBindData, so an edit before binding would find it
                // null.
                DynamicObject history = new DynamicObject(tranHistoryCollection.DynamicCollectionItemPropertyType);
                history["ModDate"] = DateTime.Now;
                history["ModUserId_Id"] = this.View.Context.UserId;
                history["ModUserId"] = LangToolUtil.GetUserData(this.View.Context, this.View.Context.UserId);
                // A change from "foo" to "bar" is logged as "foo --> bar", with the current time
                // and user.
                history["ModText"] = $"{e.OldValue} --> {e.NewValue}";
                tranHistoryCollection.Add(history);
            }

            //设置透明字数统计
            object destValue = this.Model.GetValue("FDESTVALUE");
            object sourceValue = this.Model.GetValue("FSOURCEVALUE");
            // Here only a null translation gives "0"; a whitespace-only value is counted by
            // LengthOfChar, unlike in AfterBindData.
            string count = destValue != null ? StringUtils.LengthOfChar(destValue.ToString()).ToString() : "0";
            this.View.GetControl("FDestNum").Text = ResManager.LoadKDString("字数：", "002073030013072", SubSystemType.GM) + count;
            // Pushes the changed field into parent row currentIndex, so the parent grid shows the
            // new value without a reload.
            this.View.ParentFormView.UpdateView(e.Field.Key, currentIndex);
            // 发送view状态同步指令
            this.View.SendDynamicFormAction(this.View.ParentFormView);
        }

        /// <summary>
        /// 设置当前焦点行
        /// </summary>
        private void SetCurrentIndex()
        {
            // An index passed in the GetFocusRowIndex open parameter wins over the grid's focus.
            object index = this.View.OpenParameter.GetCustomParameter("GetFocusRowIndex");
            // TryParse writes straight into currentIndex; when the parameter is missing or not
            // numeric, the grid's focus below overwrites whatever TryParse left there.
            if (index != null && int.TryParse(index.ToString(), out currentIndex))
            {
                return;
            }
            var grid = this.View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
            currentIndex = grid.GetFocusRowIndex();
        }

        /// <summary>
        ///下一张
        /// </summary>
        private void GoToNext()
        {
            // GoToNext reads the focus again from the grid rather than trusting currentIndex,
            // because the user may have moved the focus in the parent grid.
            DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];

            var grid = this.View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
            currentIndex = grid.GetFocusRowIndex();
            // With five rows, a focus of 4 shows the "last entry" message and a focus of 2 moves
            // to row 3. With no rows, currentIndex becomes -1 and the message is still shown.
            if (currentIndex >= collection.Count - 1)
            {
                currentIndex = collection.Count - 1;
                this.View.ShowMessage(string.Format(ResManager.LoadKDString("当前译文已经是末张！", "002073030013075", SubSystemType.GM)));
            }
            else
            {
                // Only the grid focus moves here; currentIndex keeps the old row until a handler
                // reads the focus again.
                GridHelper.GotoRow(grid, currentIndex + 1, this.View.ParentFormView, TargetEntityKey);
                this.View.SendDynamicFormAction(this.View.ParentFormView);
            }
        }
        /// <summary>
        /// 末张
        /// </summary>
        private void GoToLast()
        {
            DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
            var grid = this.View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
            // GoToLast does nothing on an empty collection and shows no message when the focus is
            // already on the last row.
            if (collection.Count > 0)
            {
                GridHelper.GotoRow(grid, collection.Count - 1, this.View.ParentFormView, TargetEntityKey);
                this.View.SendDynamicFormAction(this.View.ParentFormView);
            }
        }
        /// <summary>
        /// 上一张
        /// </summary>
        private void GoToPrevious()
        {
            DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
            var grid = this.View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
            currentIndex = grid.GetFocusRowIndex();
            // A focus of 0, or -1 when nothing is focused, is clamped to 0 and shows the "first
            // entry" message; otherwise focus moves up one row.
            if (currentIndex <= 0)
            {
                currentIndex = 0;
                this.View.ShowMessage(string.Format(ResManager.LoadKDString("当前译文已经是首张！", "002073030013078", SubSystemType.GM)));
            }
            else
            {
                GridHelper.GotoRow(grid, currentIndex - 1, this.View.ParentFormView, TargetEntityKey);
                this.View.SendDynamicFormAction(this.View.ParentFormView);
            }
        }
        /// <summary>
        /// 首张
        /// </summary>
        private void GoToFirst()
        {
            DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
            var grid = this.View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
            // Like GoToLast, GoToFirst only acts when rows exist and never shows a message.
            if (collection.Count > 0)
            {
                GridHelper.GotoRow(grid, 0, this.View.ParentFormView, TargetEntityKey);
                this.View.SendDynamicFormAction(this.View.ParentFormView);
            }
        }
        /// <summary>
        /// 转到下一个未翻译词条
        /// </summary>
        private void GoToNextUnTransData()
        {
            DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
            // The search starts just after currentIndex, so nothing happens when the current row
            // is the last one; this check also keeps the first collection[index] read in range.
            if (collection.Count > currentIndex + 1)
            {
                var grid = this.View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
                int index = currentIndex + 1;
                // A row qualifies when its DocumentStatus is "A" and its InvalideStatus is not
                // "B". For example, with currentIndex 2, six rows, rows 3 and 4 in status "C" and
                // row 5 in "A" and enabled, focus lands on row 5.
                while (collection[index]["DocumentStatus"].ToString() != "A" || collection[index]["InvalideStatus"].ToString() == "B")
                {
                    index++;
                    if (index >= collection.Count)
                    {
                        // If no later row qualifies, focus goes back to currentIndex rather than
                        // past the end.
                        GridHelper.GotoRow(grid, currentIndex, this.View.ParentFormView, TargetEntityKey);
                        this.View.SendDynamicFormAction(this.View.ParentFormView);
                        return;
                    }
                }
                GridHelper.GotoRow(grid, index, this.View.ParentFormView, TargetEntityKey);
                this.View.SendDynamicFormAction(this.View.ParentFormView);
            }
        }

        /// <summary>
        /// 是否可修改
        /// </summary>
        /// <returns></returns>
        private bool IsEditable()
        {
            // An approved entry or a forbidden entry is read-only; the status strings are compared
            // with the BillStatus constants, ignoring case.
            if (StringUtils.EqualsIgnoreCase(DocumentStatus, BillStatus.Approved)
                || StringUtils.EqualsIgnoreCase(ForbidStatus, BillStatus.Forbid))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取消翻译
        /// </summary>
        private void CancelTranData()
        {
            string tipMessage = "";
            // An entry that is still in status "A" has nothing to cancel, so an error is shown and
            // nothing is changed or saved.
            if (this.View.Model.DataObject["DocumentStatus"].ToString() == "A")
            {
                tipMessage = ResManager.LoadKDString("取消翻译失败,未翻译的词条不能取消翻译!", "002073030013081", SubSystemType.GM);
                this.View.ShowErrMessage(tipMessage, ResManager.LoadKDString("取消翻译失败!", "002073030013084", SubSystemType.GM));
                return;
            }
            // Clearing the translation also resets the modifier, approver and invalider ids and
            // dates and sets the status back to "A", so the entry looks untranslated again.
            this.View.Model.DataObject["DestValue"] = "";
            this.View.Model.DataObject["DocumentStatus"] = "A";
            this.View.Model.DataObject["ModifierId_Id"] = "0";
            this.View.Model.DataObject["ModifierId"] = null;
            this.View.Model.DataObject["ModifyDate"] = null;
            this.View.Model.DataObject["ApproverId_Id"] = "0";
            this.View.Model.DataObject["ApproveDate"] = null;
            this.View.Model.DataObject["InvaliderId_Id"] = "0";
            this.View.Model.DataObject["InvalideDate"] = null;

            // The cancellation is logged as a history row with a localized text instead of an old
            // --> new pair.
            DynamicObject history = new DynamicObject(tranHistoryCollection.DynamicCollectionItemPropertyType);
            history["ModDate"] = DateTime.Now;
            history["ModUserId_Id"] = this.View.Context.UserId;
            history["ModUserId"] = LangToolUtil.GetUserData(this.View.Context, this.View.Context.UserId);
            history["ModText"] = ResManager.LoadKDString("取消翻译!", "002073010000496",SubSystemType.GM);
            tranHistoryCollection.Add(history);

            // This save passes BusinessInfo, unlike the save in AfterDoOperation. If it fails,
            // only the error is shown, and the cleared values stay in the model in memory.
            IOperationResult result = BusinessDataServiceHelper.Save(this.View.Context,
                    this.View.Model.BusinessInfo, this.View.Model.DataObject);

            if (result.IsSuccess)
            {
                DynamicObjectCollection collection = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
                // Only after a successful save does BatchCancelTran apply the cancellation to the
                // parent collection; then this view is refreshed so it shows the cleared entry.
                LangToolUtil.BatchCancelTran(this.View.Context, this.View.Model.BusinessInfo, this.View.Model.DataObject, collection, HistroyEntityKey);
                tipMessage = ResManager.LoadKDString("取消翻译成功!", "002073030013087",SubSystemType.GM);
                this.View.ShowMessage(tipMessage);
                this.View.Refresh();
            }
            else
            {
                tipMessage = ResManager.LoadKDString("取消翻译失败!", "002073030013084",SubSystemType.GM);
                this.View.ShowErrMessage(tipMessage, ResManager.LoadKDString("取消翻译失败!", "002073030013084",SubSystemType.GM));
            }

        }

        /// <summary>
        /// 按当前用户名获取用户内码
        /// </summary>
        /// <returns></returns>
        protected long GetCorrectUserId()
        {
            // The id already in the context is kept as the fallback when no user matches.
            long userId = this.Context.UserId;
            // Looks up the user by the context's UserName through the @FNAME parameter;
            // BarItemClick stores the result in Context.UserId before every toolbar action, so
            // history rows record this id.
            string sql = string.Format("select FUSERID from T_SEC_USER where FNAME = @FNAME");
            SqlParam[] param = new SqlParam[]
            {
                new SqlParam("@FNAME", KDDbType.String,this.Context.UserName)
            };
            DynamicObjectCollection coll = DBServiceHelper.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, param);
            if (coll != null && coll.Count > 0)
            {
                // If several users share the name, the first returned row is used.
                DynamicObject dy = coll.FirstOrDefault();
                userId = Convert.ToInt64(dy["FUSERID"]);
            }
            return userId;
        }
    }
}
