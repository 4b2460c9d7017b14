/*
 * Runs a find-and-replace dialog over the rows of an entry on the parent form, matching and
 * rewriting each row's DestValue text. A button click goes through DoOperation, which rebuilds the
 * search settings from the dialog fields and validates them. It then collects the matching rows
 * and either steps to the next match, replaces the current match and steps on, or replaces every
 * match. The matched rows (_matchDatas) and the cursor into them (currentIndex) persist between
 * clicks. A cursor of -1 means the next click searches afresh. Editing the search text or the
 * match options resets both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Common;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// Dialog plugin opened from a parent form; every row it reads or writes belongs to
    /// View.ParentFormView, never to the dialog's own model.
    /// </summary>
    public class LangReplace : AbstractDynamicFormPlugIn
    {
        public string TargetEntityKey { get { return targetEntityKey; } }

        private EntryGrid parentGrid;

        /// <summary>
        /// Resolved on first use and cached, so TargetControlKey must already resolve to a grid on
        /// the parent form.
        /// </summary>
        private EntryGrid ParentGrid
        {
            get
            {
                if (parentGrid == null)
                {
                    parentGrid = View.ParentFormView.GetControl<EntryGrid>(TargetControlKey);
                }
                return parentGrid;
            }
        }

        /// <summary>
        /// Read from the parent model on every access rather than cached, so rows added or deleted
        /// on the parent are seen by later IndexOf lookups.
        /// </summary>
        private DynamicObjectCollection ParentList
        {
            get
            {
                return (DynamicObjectCollection)View.ParentFormView.Model.DataObject[targetEntityKey];
            }
        }

        /// <summary>
        /// Parent rows whose DestValue matched the last search, in parent-list order; currentIndex
        /// points into this list.
        /// </summary>
        private List<DynamicObject> _matchDatas = new List<DynamicObject>();

        /// <summary>
        /// Rebuilt or updated from the dialog fields by BuildReplaceObject before every operation.
        /// </summary>
        private ReplaceObject _replaceObject;

        // 上一步操作类型以记录可以进行的操作
        public enum OperationType
        {
            None,
            Search,
            Repale,
            ReplaceAll
        }

        /// <summary>
        /// -1 means no current match; GoToNextRow moves it forward and sets it back to -1 once it
        /// passes the last match.
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// Chosen by DestLocaleId, so matching and replacing follow that locale's rules.
        /// </summary>
        private IReplacer Replacer;

        private string targetEntityKey;

        private string _targetControlKey;

        public string TargetControlKey
        {
            get
            {
                // Prefers the key with an "F" prefix: for a TargetKey of Entity it tries FEntity,
                // and falls back to Entity when the parent has no such control. The result is
                // cached after the first lookup.
                if (_targetControlKey == null)
                {
                    _targetControlKey = "F" + TargetEntityKey;
                    if (View.ParentFormView.GetControl(_targetControlKey) == null)
                    {
                        _targetControlKey = TargetEntityKey;
                    }
                }
                return _targetControlKey;
            }
        }


        public override void OnInitialize(InitializeEventArgs e)
        {
            // Both custom parameters are read once here; every later step depends on them.
            this.targetEntityKey = View.OpenParameter.GetCustomParameter("TargetKey").ToString();
            this.Replacer = ReplacerFactory.GetReplacer(View.OpenParameter.GetCustomParameter("DestLocaleId").ToString());
        }

        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Whole-word matching is switched on by default each time the dialog opens.
            View.Model.SetValue("FIsMatchWhole", true);
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            string fieldKey = e.Field.Key.ToUpper();
            switch (fieldKey)
            {
                case "FSEARCHTEXT":
                case "FISMATCHCASE":
                case "FISMATCHWHOLE":
                    // A change to the search criteria invalidates the old match list, so the
                    // cursor reset and the cleared list force GetMatchData to search again.
                    ResetContext();
                    _matchDatas.Clear();
                    break;
                default:
                    break;
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            string key = e.Key.ToUpper();
            switch (key)
            {
                case "FBTNREPLACE":
                    DoOperation(LangReplace.OperationType.Repale);
                    break;
                case "FBTNREPLACEALL":
                    DoOperation(LangReplace.OperationType.ReplaceAll);
                    break;
                case "FBTNSEARCHNEXT":
                    DoOperation(LangReplace.OperationType.Search);
                    break;
                case "FBTNCANCEL":
                    View.Close();
                    break;
                default:
                    break;
            }
        }

        // 进行对应的搜索类型操作
        private void DoOperation(LangReplace.OperationType operationType)
        {
            // Settings are read before validation, so checks and matching always see the dialog's
            // current field values.
            BuildReplaceObject();
            if (!CheckReplaceObject(operationType))
            {
                return;
            }
            // Replace all matches the rows as they are now, so rows replaced before don't count again.
            if (operationType == LangReplace.OperationType.ReplaceAll) ResetContext();
            // Returns the cached list unless IsNeedRefind says the cursor is lost; either way the
            // list is stored back as the shared state.
            this._matchDatas = GetMatchData(_replaceObject.SearchText);
            if (_matchDatas.Count == 0)
            {
                View.ShowMessage(ResManager.LoadKDString("对不起,未匹配到符合项!", "002073030013249", SubSystemType.LANG), MessageBoxType.Notice);
                return;
            }
            switch (operationType)
            {
                case LangReplace.OperationType.Search:
                    SearchNext();
                    break;
                case LangReplace.OperationType.Repale:
                    ReplaceAndSearchNext();
                    break;
                case LangReplace.OperationType.ReplaceAll:
                    ReplaceAll();
                    break;
                default:
                    break;
            }
        }

        // 生成替换对象
        private void BuildReplaceObject()
        {
            // The settings object is recreated only when no match is current; while the user steps
            // through matches, the same instance is updated in place.
            if (_replaceObject == null || currentIndex == -1)
            {
                _replaceObject = new ReplaceObject();
            }
            if (View.Model.GetValue("FSearchText") != null && !String.IsNullOrWhiteSpace(View.Model.GetValue("FSearchText").ToString()))
            {
                _replaceObject.SearchText = View.Model.GetValue("FSearchText").ToString();
            }
            if (View.Model.GetValue("FReplaceText") != null && !String.IsNullOrWhiteSpace(View.Model.GetValue("FReplaceText").ToString()))
            {
                _replaceObject.ReplaceText = View.Model.GetValue("FReplaceText").ToString();
            }
            else
            {
                // A blank replace text is stored as null so that CheckReplaceObject rejects
                // Replace and Replace All.
                _replaceObject.ReplaceText = null;
            }
            if (View.Model.GetValue("FIsMatchCase") != null && !String.IsNullOrWhiteSpace(View.Model.GetValue("FIsMatchCase").ToString()))
            {
                // The field value is converted through its string form, so only "True" or "False"
                // in any letter case parse.
                _replaceObject.IsMatchCase = Convert.ToBoolean(View.Model.GetValue("FIsMatchCase").ToString());
            }
            if (View.Model.GetValue("FIsMatchWhole") != null && !String.IsNullOrWhiteSpace(View.Model.GetValue("FIsMatchWhole").ToString()))
            {
                _replaceObject.IsMatchWhole = Convert.ToBoolean(View.Model.GetValue("FIsMatchWhole").ToString());
            }
        }

        // 按需检查数据
        private bool CheckReplaceObject(LangReplace.OperationType operationType)
        {
            // None, or any unlisted type, fails the check, so DoOperation stops without doing
            // anything.
            bool result = false;
            switch (operationType)
            {
                case LangReplace.OperationType.Search:
                    result = CheckSearchObject();
                    break;
                case LangReplace.OperationType.Repale:
                case LangReplace.OperationType.ReplaceAll:
                    result = CheckReplaceObject();
                    break;
                default:
                    break;
            }
            return result;
        }

        /* 检查替换对象，规则如下：
        1.先检查FSearchText是否为空，再进行下一步
        2.检查FReplaceText是否为空，报错*/
        private bool CheckReplaceObject()
        {
            bool result = CheckSearchObject();
            if (result)
            {
                // Also guarantees ReplaceText is non-null before CheckReplaceAble calls Equals on
                // it.
                if (string.IsNullOrWhiteSpace(_replaceObject.ReplaceText))
                {
                    result = false;
                    View.ShowErrMessage(ResManager.LoadKDString("请输入替换内容!", "002073030013261", SubSystemType.LANG), ResManager.LoadKDString("请输入替换内容!", "002073030013261", SubSystemType.LANG), MessageBoxType.Notice);
                }
            }
            return result;
        }

        /* 检查替换对象，规则如下：
        1.先检查FSearchText是否为空，报错*/
        private bool CheckSearchObject()
        {
            bool result = true;
            if (string.IsNullOrWhiteSpace(_replaceObject.SearchText))
            {
                result = false;
                View.ShowErrMessage(ResManager.LoadKDString("请输入查找内容!", "002073030013264", SubSystemType.LANG), ResManager.LoadKDString("请输入替换内容!", "002073030013261", SubSystemType.LANG), MessageBoxType.Notice);
            }
            return result;
        }

       /* 根据SearchText获取匹配数据
        1.若无需重新搜索，返回已有的匹配数据
        2.否则重置上下文，遍历所准备替换的list，筛选DestValue与SearchText匹配的数据*/
        private List<DynamicObject> GetMatchData(string searchText)
        {
            // With a live cursor the earlier list is reused, so repeated Find Next clicks walk one
            // fixed list instead of restarting.
            if (!IsNeedRefind())
            {
                return _matchDatas;
            }
            ResetContext();
            List<DynamicObject> result = new List<DynamicObject>();
            // The third argument is ignore-case, hence the negation of IsMatchCase; rows are kept
            // in parent-list order.
            result = ParentList.Where(data => Replacer.IsMatch(Convert.ToString(data["DestValue"]), searchText, !_replaceObject.IsMatchCase)).ToList();
            return result;
        }

        /*先进行下一步操作再，判断能否进行查找下一步；若能则选中下一行，刷新视图；若不能则提示搜索完毕*/
        private void SearchNext()
        {
            // With three matches, clicks select matches 0, 1 and 2. The fourth click moves the
            // cursor to 3, which resets it to -1 and shows the finished message. The fifth click
            // searches again from match 0.
            if (GoToNextRow(LangReplace.OperationType.Search))
            {
                FocusNextRow();
                RefreshParentView();
            }
            else
            {
                View.ShowMessage(ResManager.LoadKDString("已完成对列表的查找。", "002073030013252", SubSystemType.LANG));
            }
        }

        /*替换文本，如果列表中已经搜索到最后一项，清除当前定位行；查找下一步并刷新视图，文本已替换需刷新*/
        private void ReplaceAndSearchNext()
        {
            // true表示已替换；false表示未执行替换操作，例如：已批准单据
            bool doRelace = DoReplaceCurrent();
            // On the first Replace click the cursor is -1, so DoReplaceCurrent changes nothing.
            // This call only moves to the first replaceable match, and the next click replaces it.
            bool nextRow = GoToNextRow(LangReplace.OperationType.Repale);
            if (nextRow)
            {
                FocusNextRow();
            }
            else
            {
                View.ShowMessage((doRelace ? ResManager.LoadKDString("替换成功且", "002073030013267", SubSystemType.LANG) : "")  + ResManager.LoadKDString("已完成对列表的查找。", "002073030013252", SubSystemType.LANG));
            }
            // Skips the refresh only when nothing was written and no row was focused.
            if (doRelace || nextRow)
            {
                RefreshParentView();
            }
        }

        /*替换所有文本，遍历列表中所有匹配行并替换；统计已替换的数量，定位到最后替换的行并刷新视图；重置上下文并弹出已完成提示*/
        private void ReplaceAll()
        {
            int replaceCount = 0;
            // Stays 0 when no row is replaced, so the parent grid then focuses its first row.
            int lastReplaceIndex = 0;
            foreach (var data in this._matchDatas)
            {
                if (DoReplaceCurrent(data))
                {
                    // Looked up in the parent list because grid positions differ from positions in
                    // the match list.
                    lastReplaceIndex = ParentList.IndexOf(data);
                    replaceCount++;
                }
            }
            FocusParentRow(lastReplaceIndex);
            RefreshParentView();
            // Clears the cursor so the next operation searches again instead of reusing matches
            // that were just rewritten.
            ResetContext();
            View.ShowMessage(string.Format(ResManager.LoadKDString("已完成搜索并已完成{0}处替换。 \n", "002073030013270", SubSystemType.LANG), replaceCount.ToString()));
        }

        // 根据搜索类型改变当前行行号
        private bool GoToNextRow(LangReplace.OperationType searchType)
        {
            switch (searchType)
            {
                case LangReplace.OperationType.Search:
                    currentIndex++;
                    // Passing the end sets the cursor back to -1, which makes this method return
                    // false and marks the search as finished.
                    if(currentIndex >= this._matchDatas.Count)
                    {
                        ResetContext();
                    }
                    break;
                case LangReplace.OperationType.Repale:
                    // Moves forward at least once, then skips matches that CheckReplaceAble
                    // rejects, such as approved or forbidden rows.
                    do
                    {
                        currentIndex++;
                    }
                    while (currentIndex < this._matchDatas.Count && !CheckReplaceAble(_matchDatas[currentIndex]));
                    if (currentIndex >= this._matchDatas.Count)
                    {
                        ResetContext();
                    }
                    break;
                default:
                    break;
            }
            // Returns true only when the cursor rests on a valid match index.
            return currentIndex != -1;
        }

        // 选中下一行
        private void FocusNextRow()
        {
            // 选中下一行
            int gridRowIndex = ParentList.IndexOf(this._matchDatas[currentIndex]);
            FocusParentRow(gridRowIndex);
        }

        // 判断当前是否需要重新搜索
        private bool IsNeedRefind()
        {
            // Short-circuit order matters: the index lookup runs only when the list is non-empty
            // and the cursor is set. A current row that has been removed from the parent list also
            // forces a new search.
            return _matchDatas.Count == 0 || currentIndex == -1 || (ParentList.IndexOf(_matchDatas[currentIndex]) == -1);
        }

        /* 检查可替换产品,规则如下：
        1.不为空
        2.若列DocumentStatus存在，且值为已批准,则不能替换，场景：已批准单据
        3.若列InvalideStatus存在，且值为已禁用,则不能替换，场景：已禁用
        4.忽略大小写匹配时，若replace等于match，换替换无意义，不进行替换
        5.区分大小写匹配时，若replace等于match，换替换无意义，不进行替换*/
        private bool CheckReplaceAble(DynamicObject data)
        {
            if (data == null)
            {
                return false;
            }
            if (data["DocumentStatus"] != null && StringUtils.EqualsIgnoreCase(data["DocumentStatus"].ToString(), BillStatus.Approved))
            {
                return false;
            }
            if (data["InvalideStatus"] != null && StringUtils.EqualsIgnoreCase(data["InvalideStatus"].ToString(), BillStatus.Forbid))
            {
                return false;
            }
            // When case is ignored, replacing "abc" with "ABC" counts as no change and is refused.
            if (!_replaceObject.IsMatchCase && StringUtils.EqualsIgnoreCase(_replaceObject.ReplaceText, _replaceObject.SearchText))
            {
                return false;
            }
            // With case matching on, only an exact equal is refused, so "abc" to "ABC" is allowed.
            if (_replaceObject.IsMatchCase && _replaceObject.ReplaceText.Equals(_replaceObject.SearchText))
            {
                return false;
            }
            return true;
        }

        // 替换当前目标值，若不可替换或参数不合法，返回false
        private bool DoReplaceCurrent()
        {
            // Guards the -1 cursor left by a fresh search, as on the first Replace click.
            if (currentIndex < 0 || currentIndex >= _matchDatas.Count)
            {
                return false;
            }
            if (!CheckReplaceAble(_matchDatas[currentIndex]))
            {
                return false;
            }
            // The write goes through the parent model by grid row index, so the matched object is
            // first mapped back to its position.
            int gridRowIndex = ParentList.IndexOf(_matchDatas[currentIndex]);
            string resultString = GetResultString(ParentList, gridRowIndex);
            View.ParentFormView.Model.SetValue("FDestValue", resultString, gridRowIndex);
            return true;
        }

        // 替换指定列表数据的目标值，若不可替换或参数不合法，返回false
        private bool DoReplaceCurrent(DynamicObject data)
        {
            if (!CheckReplaceAble(data))
            {
                return false;
            }
            int gridRowIndex = ParentList.IndexOf(data);
            string resultString = GetResultString(ParentList, gridRowIndex);
            View.ParentFormView.Model.SetValue("FDestValue", resultString, gridRowIndex);
            return true;
        }

        // 按需替换当前选中的文本
        private string GetResultString(DynamicObjectCollection parentList, int nowListIndex)
        {
            // Replaces within the row's current DestValue, which may already hold earlier
            // replacements, with the same ignore-case flag used for matching.
            string result = Replacer.Replace(Convert.ToString(parentList[nowListIndex]["DestValue"]), _replaceObject.SearchText, _replaceObject.ReplaceText, !_replaceObject.IsMatchCase);
            return result;
        }

        // 刷新视图
        private void RefreshParentView()
        {
            // Sends the parent view's pending updates, such as new values and row focus, together
            // with this dialog's response.
            View.SendDynamicFormAction(View.ParentFormView);
        }

        // 定位到某一行
        private void FocusParentRow(int nowListIndex)
        {
            // Moves the parent grid's selection to the given entry row.
            GridHelper.GotoRow(ParentGrid, nowListIndex, View.ParentFormView, TargetControlKey);
        }

        //重置上下文
        private void ResetContext()
        {
            // Clears only the cursor; callers that need a new search also clear _matchDatas or
            // depend on IsNeedRefind.
            this.currentIndex = -1;
        }
    }
}
