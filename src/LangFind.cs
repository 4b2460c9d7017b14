/*
 * Runs a find dialog that steps through matching rows in a grid on the parent form. On open, it
 * reads the target entity key and the two locale IDs from its open parameters and picks a text
 * matcher for each locale. OnLoad takes the parent's grid control. Each "find next" click builds
 * the match list, or reuses it, and moves the parent grid to the next matched row. Changing the
 * search text or any option clears the cached list, so the next click searches again from the
 * first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// 查找表格内容
    /// </summary>
    public class LangFind : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// This is the parent form's grid control, taken in OnLoad and used by GotoRow to move the
        /// current row.
        /// </summary>
        private EntryGrid grid;
        private string targetEntityKey;
        public string TargetEntityKey
        {
            get { return this.targetEntityKey; }
        }

        /// <summary>
        /// One matcher is chosen for each locale ID: SourceReplacer tests SourceValue, and
        /// DestReplacer tests DestValue.
        /// </summary>
        private IReplacer SourceReplacer;
        private IReplacer DestReplacer;

        public override void OnInitialize(InitializeEventArgs e) {
            base.OnInitialize(e);
            // All three custom parameters must be present, because ToString is called on them
            // directly.
            targetEntityKey = View.OpenParameter.GetCustomParameter("TargetKey").ToString();
            SourceReplacer = ReplacerFactory.GetReplacer(View.OpenParameter.GetCustomParameter("SourceLocaleId").ToString());
            DestReplacer = ReplacerFactory.GetReplacer(View.OpenParameter.GetCustomParameter("DestLocaleId").ToString());
        }

        public override void OnLoad(EventArgs e) {
            grid = View.ParentFormView.GetControl<EntryGrid>(TargetEntityKey);
        }

        public override void DataChanged(DataChangedEventArgs e) {
            switch (e.Field.Key.ToUpper()) {
                case "FSEARCHTEXT":
                case "FISMATCHCASE":
                case "FISMATCHWHOLE":
                case "FISNOTTRAN":
                case "FISTRAN":
                case "FISAPPROVE":
                case "FISINVALIDE":
                    // Setting the index to -1 and clearing the list forces GetMatchData to run
                    // again on the next search, with the new options.
                    matchDataNowId = -1; matchDatas.Clear(); break;
                default: break;
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e) {
            switch (e.Key.ToUpper()) {
                case "FBTNSEARCHNEXT": SearchTranData("NEXT"); break;

                case "FBTNCANCEL": View.Close(); break;
                default: break;
            }
        }

        /// <summary>
        /// Holds references to the matched rows of the parent entity collection, in grid order.
        /// matchDataNowId is the position of the current match, and -1 means before the first one.
        /// </summary>
        List<DynamicObject> matchDatas = new List<DynamicObject>();
        int matchDataNowId = -1;

        private void SearchTranData(string searchType) {
            if (View.Model.GetValue("FSearchText") != null && View.Model.GetValue("FSearchText").ToString().Trim() != "") {
                int rowIdx = 0;
                string message = "";
                DynamicObjectCollection entrys = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
                String searchText = View.Model.GetValue("FSearchText").ToString();
                if (matchDatas.Count == 0 || matchDataNowId == -1) {
                    matchDatas = GetMatchData(searchText);
                } else if (entrys.IndexOf(matchDatas[matchDataNowId]) == -1) {
                    //行号发生了变化
                    matchDatas = GetMatchData(searchText);
                    // The current match is no longer in the parent collection, for example after
                    // the grid was rebuilt, so the matches are recomputed and the search starts
                    // from the first match again.
                    matchDataNowId = -1;
                }
                if (matchDatas.Count == 0) {
                    View.ShowMessage(ResManager.LoadKDString("对不起,未匹配到符合项!", "002073030013249", SubSystemType.MULTILANG));
                    View.SendDynamicFormAction(View.ParentFormView);
                    return;
                }

                switch (searchType) {
                    // With 3 matches, clicks move to positions 0, 1 and 2. On the fourth click the
                    // position becomes 3, which is >= 3, so it resets to -1 and the end message
                    // appears without moving. The fifth click returns to position 0.
                    case "NEXT": matchDataNowId++; if (matchDataNowId >= matchDatas.Count) { matchDataNowId = -1; View.ShowMessage(ResManager.LoadKDString("已完成对列表的查找。", "002073030013252", SubSystemType.MULTILANG)); return; } break;
                    default: break;
                }
                // The row index is looked up by object reference, so it reflects where the row
                // sits in the grid now.
                rowIdx = entrys.IndexOf(matchDatas[matchDataNowId]);
                GridHelper.GotoRow(grid, rowIdx, View.ParentFormView, TargetEntityKey);
                View.SendDynamicFormAction(View.ParentFormView);
            } else {
                View.ShowErrMessage(ResManager.LoadKDString("请输入查询内容!", "002073030013255", SubSystemType.MULTILANG), ResManager.LoadKDString("查找出错了", "002073030013258", SubSystemType.MULTILANG));
            }
        }

        protected virtual List<DynamicObject> GetMatchData(string searchText) {
            // Each option value is turned into text and then into a bool, so it must read "True"
            // or "False".
            bool isMatchCase = System.Convert.ToBoolean(View.Model.GetValue("FIsMatchCase").ToString());//是否区分大小写
            bool isMatchWhole = System.Convert.ToBoolean(View.Model.GetValue("FIsMatchWhole").ToString());//整个源词匹配
            bool isNotTran = System.Convert.ToBoolean(View.Model.GetValue("FIsNotTran").ToString());//没有翻译
            bool isTran = System.Convert.ToBoolean(View.Model.GetValue("FIsTran").ToString());//已翻译
            bool isApprove = System.Convert.ToBoolean(View.Model.GetValue("FIsApprove").ToString());//已审核
            List<DynamicObject> datas = new List<DynamicObject>();
            List<DynamicObject> wherestatusdatas = new List<DynamicObject>();
            DynamicObjectCollection entrys = (DynamicObjectCollection)this.View.ParentFormView.Model.DataObject[TargetEntityKey];
            // Source texts are matched in the source locale and target texts in the target locale,
            // ignoring case unless "match case" is ticked.
            datas = entrys.Where(data => SourceReplacer.IsMatch(System.Convert.ToString(data["SourceValue"]), searchText, !isMatchCase)
                    || DestReplacer.IsMatch(System.Convert.ToString(data["DestValue"]), searchText, !isMatchCase)).ToList();
            if (datas.Count == 0) return datas;
            if (isMatchWhole) {//整个源词匹配
                // Whole-word matching then keeps only rows whose full source or destination text
                // equals the search text. The comparison is ordinal, so with match case off "save"
                // equals "SAVE".
                StringComparison comparison = isMatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                datas = datas.Where(data =>
                    string.Equals(System.Convert.ToString(data["SourceValue"]), searchText, comparison)
                     || string.Equals(System.Convert.ToString(data["DestValue"]), searchText, comparison)).ToList();
            }

            // The status filters are joined with OR, and the matches stay in grid order.
            wherestatusdatas = datas.Where(data => (isNotTran && data["DocumentStatus"].ToString() == "A") //未翻译
                || (isTran && data["DocumentStatus"].ToString() == "B") //已翻译
                || (isApprove && data["DocumentStatus"].ToString() == "C")).ToList(); //已审核
            // If none of the three status boxes is ticked, the result is empty, so every search
            // then reports no match.
            if (isNotTran || isTran || isApprove) {//符合词条状态
                return wherestatusdatas;
            }
            return new List<DynamicObject>();
        }
    }
}
