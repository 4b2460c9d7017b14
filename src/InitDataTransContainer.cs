/*
 * Runs a translation screen for preset data. A tree lists resource tables, where a node text such
 * as "T_X(FNAME)" names a table and a column. Selecting a node fills the word grid with rows that
 * the language service returns for the source and destination locales. When LoadExistData is on,
 * the grid keeps only rows whose source text appears in that column of the MetaContext database,
 * and unmatched texts bring up a prompt that reveals a toolbar item. Three flags are shared by the
 * filter dialog, the tree loader and the grid loader. After each bind, rows whose destination text
 * is longer than the target column are recorded, then coloured and reported. Toolbar actions
 * export or run insert scripts for the selected table, or insert new word items after a Yes
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Build.Core;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using ResSourceType = Kingdee.BOS.Lang.Enum.LangEnums.ResSourceType;

namespace Kingdee.BOS.Lang.PlugIn
{
    /// <summary>
    /// 预置资料翻译主界面
    /// </summary>
    public class InitDataTransContainer : TreeGridContainerBase
    {
        /// <summary>
        /// Passed to GetInitDataRootNode when the tree is built, offered to the filter dialog as
        /// FShowNotFinishNode, and overwritten by DoFilterWords when that filter value changes.
        /// </summary>
        private bool Getnotfinish = false;               //是否包含未完成节点 - 不同的地方配置有点命名不统一
        /// <summary>
        /// When true, OnBindDataToGrid narrows the service rows to source texts found in the
        /// current database table; when false, it binds the service rows as they are. The filter
        /// key is FShowCurDbData.
        /// </summary>
        private bool LoadExistData = true;              //默认是加载库中的数据
        /// <summary>
        /// Forwarded only to tree loading; the filter key is FShowInvalidStatusData.
        /// </summary>
        private bool IncludeInvalidStatus = false;
        /// <summary>
        /// Held as object so that Session.TryGetValue can write straight into it. The MetaContext
        /// getter casts it back to Context.
        /// </summary>
        protected object _metaContext;                   //数据元数据库
        /// <summary>
        /// The root last set on the tree, after search filtering. GetCurTableName searches from it,
        /// so it is null until LoadTreeDataByTableName has run.
        /// </summary>
        private TreeNode curRootNode;

        public InitDataTransContainer()
        {
            LangContext.FormID = FormIdConst.BOS_LangInitDataTransBill;
            LangContext.ListFormID = FormIdConst.BOS_LangInitDataTransBill;
        }

        /// <summary>
        /// Falls back to the form's own Context whenever no context was taken from the parent
        /// session. The stored value is cast, so it is expected to be a Context.
        /// </summary>
        protected Context MetaContext
        {
            get
            {
                if (null == _metaContext)
                {
                    _metaContext = this.Context;
                }
                return (Context)_metaContext;
            }
            set
            {
                _metaContext = value;
            }
        }

        /// <summary>
        /// Called by the framework when a form is initialized.
        /// </summary>
        protected override void OnInitialize()
        {
            if (this.View.ParentFormView != null)
            {
                // If the parent session lacks the key, TryGetValue sets _metaContext to null, and
                // MetaContext then falls back to this.Context.
                this.View.ParentFormView.Session.TryGetValue("MetaContext", out _metaContext);
            }

            // The data center name is prefixed to the title, for example "DC1->title", so the user
            // can see which database is being edited.
            this.View.SetFormTitle(new LocaleValue(string.Format("{0}->{1}", MetaContext.DataCenterName, this.View.GetFormTitle())));
        }

        protected override void AfterBindDataToGrid()
        {
            base.AfterBindDataToGrid();
            // colorRows was rebuilt at the end of OnBindDataToGrid, so the length warning reflects
            // the rows just bound.
            ShowExceedInfo();
        }

        public override void TreeNodeClick(TreeNodeArgs e)
        {
            base.TreeNodeClick(e);
            ShowExceedInfo();
        }

        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            base.EntityRowClick(e);
            // Reapplies the yellow backgrounds from colorRows after the base class has handled the
            // click.
            SetColor();
        }

        #region 获取自动翻译源数据
        protected override int DoAutoTranFromCommonWordBank()
        {
            return MultiLangToolServiceHelper.TranInitDataFromCommonWordBank(this.View.Context, LangContext.SourceLocaleID, LangContext.DestLocaleID, this.SelectedNodeID);
        }

        protected override DynamicObject[] GetAutoTranTranWords()
        {
            // Locale IDs are kept as strings in LangContext; int.Parse throws FormatException if
            // either one is not numeric.
            return LangTranSameServiceHelper.GetTranlateSameData_ForInitData(Context, SelectedNodeID, int.Parse(LangContext.SourceLocaleID), int.Parse(LangContext.DestLocaleID), FilterParam);
        }
        #endregion

        #region 加载树形
        protected override void LoadTreeData()
        {
            this.LoadTreeDataByTableName();
        }

        /// <summary>
        /// Rebuilds the root from the service on every call, then optionally drops first-level
        /// children whose text does not contain searchText, ignoring case. Deeper levels are not
        /// filtered.
        /// </summary>
        protected virtual void LoadTreeDataByTableName(string searchText = null)
        {
            var rootnode = LangPreInitDataServiceHelper.GetInitDataRootNode(Context, this.MetaContext,
                                                                            int.Parse(LangContext.SourceLocaleID),
                                                                            int.Parse(LangContext.DestLocaleID),
                                                                            Getnotfinish, LoadExistData, IncludeInvalidStatus);

            if (!string.IsNullOrWhiteSpace(searchText) && !ListUtils.IsEmpty(rootnode.children))
            {
                // Iterating backwards keeps RemoveAt from shifting entries that have not yet been
                // visited.
                for (int i = rootnode.children.Count - 1; i >= 0; i--)
                {
                    var nodeChild = rootnode.children[i];
                    if (nodeChild.text.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        rootnode.children.RemoveAt(i);
                    }
                }
            }

            if (!ListUtils.IsEmpty(rootnode.children))
            {
                //指定的节点没有数据或没有，则选中首个节点
                if (string.IsNullOrWhiteSpace(SelectedNodeID) || rootnode.children.FirstOrDefault(w => w.id == SelectedNodeID) == null)
                {
                    SelectedNodeID = rootnode.children.First().id;
                }
            }

            TreeInstance = this.View.GetControl<TreeView>("FTreeViewIndex");

            TreeInstance.SetRootNode(rootnode);
            TreeInstance.Select(SelectedNodeID);

            // Stored after filtering, so GetCurTableName resolves only nodes that are still in the
            // tree.
            curRootNode = rootnode;
            this.View.UpdateView("FTreeViewIndex");
        }
        #endregion

        #region 绑定列表数据
        protected override void OnBindDataToGrid()
        {
            base.OnBindDataToGrid();
            // Fetched before any branch. The "0" branch and the LoadExistData-off branch bind it
            // directly, and the other branch uses it as the lookup pool.
            DynamicObjectCollection gridSrcData = MulLangGetDataServiceHelper.GetTranlateItemData_ForInitData(Context, SelectedNodeID, int.Parse(LangContext.SourceLocaleID), int.Parse(LangContext.DestLocaleID), FilterParam);

            // Node "0" skips the table check and binds every service row.
            if (SelectedNodeID == "0")
            {
                LoadDataToGrid(gridSrcData);
                colorRows = GetColorRows();
                return;
            }

            if (LoadExistData)
            {
                string fieldname;
                string tablename = GetCurTableName(out fieldname);
                // Returning here skips LoadDataToGrid and leaves colorRows with its previous
                // value.
                if (string.IsNullOrWhiteSpace(tablename) || string.IsNullOrWhiteSpace(fieldname)) return;

                //数据表和数据列必须同时存在
                if (DBServiceHelper.IsExistTableField(MetaContext, tablename, fieldname) && DBServiceHelper.IsExistTableField(MetaContext, tablename, "flocaleid"))
                {
                    // Reads every source-locale value of the column from the MetaContext database,
                    // for example "select FNAME from T_X where flocaleid = <source LCID>".
                    DynamicObjectCollection tableloaclesrcdata = DBServiceHelper.ExecuteDynamicObject(MetaContext,
                         string.Format("select {0} from {1} where flocaleid = {2}", fieldname, tablename, int.Parse(LangContext.SourceLocaleID)),
                        null, null, CommandType.Text, new SqlParam[0]);

                    // Uses the same item type as the service rows, so LoadDataToGrid receives rows
                    // of the same shape.
                    DynamicObjectCollection filterList = new DynamicObjectCollection(gridSrcData.DynamicCollectionItemPropertyType);

                    bool hasNewWord = false;
                    foreach (DynamicObject row in tableloaclesrcdata)
                    {
                        var sourceValue = row[fieldname] as string;
                        if (string.IsNullOrWhiteSpace(sourceValue)) continue;  //原语种没有值的数据忽略

                        // When the source locale is 2052, values without any Chinese letter are
                        // skipped.
                        if (LangContext.SourceLocaleID == "2052" && !StringLibUtil.HasChineseLetter(sourceValue, true)) continue;//针对中文包不包含中文的数据直接过滤

                        // Matching is exact string equality on FSOURCEVALUE, and the first
                        // matching service row wins.
                        var findrow = gridSrcData.FirstOrDefault(w => w != null && w["FSOURCEVALUE"].ToString() == sourceValue);
                        if (findrow == null)
                        {
                            hasNewWord = true;//出现新词汇
                            continue;
                        }

                        // Several table rows can share one text; the Contains check adds each grid
                        // row once. For example, three rows reading the same name yield one grid
                        // row.
                        if (!filterList.Contains(findrow)) filterList.Add(findrow);
                    }

                    LoadDataToGrid(filterList);

                    //处理查看新增功能的入口                   
                    if (hasNewWord && (FilterParam == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(FilterParam.FilterString)) && LangContext.DestLocaleID == "1033" && LangContext.SourceLocaleID == "2052")
                    {
                        this.View.ShowMessage(ResManager.LoadKDString("库版本发生变化存在新增未同步的词条， 请获取新增词条！", "002073030013147", SubSystemType.BOS), MessageBoxType.Advise);
                        // Reveals the otherwise hidden tbBuildWords toolbar item.
                        var item = this.View.GetBarItem("", "tbBuildWords");
                        if (item != null)
                        {
                            item.Visible = true;
                        }
                    }
                }
                else
                {
                    this.View.ShowMessage(string.Format("当前库[{0}]不存在表{1}(列{2})或表{1}(列flocaleid)!", MetaContext.DataCenterName, tablename, fieldname));
                }
            }
            else
            {
                LoadDataToGrid(gridSrcData);
            }

            colorRows = GetColorRows();
        }

        protected override void CustomBindDataToGrid(DynamicObject gridRow, DynamicObject sourceRow)
        {
            // Copies the bill number, table ID and field ID from the service row into each grid
            // row.
            gridRow["BillNo"] = sourceRow["FBillNo"].ToString();
            gridRow["TableId"] = sourceRow["FTABLEID"];
            gridRow["FieldId"] = sourceRow["FFIELDID"];
        }
        #endregion

        #region 导出SQL脚本文件
        /// <summary>
        /// Builds insert SQL for the selected table through the service and writes it to a temp
        /// file, then returns that path. It returns an empty string when no table resolves.
        /// File.CreateText overwrites any existing file at that path.
        /// </summary>
        protected override string ExportMultiDataFile(int SrcLCID, int DesLCID)
        {
            string fieldname;
            #region 导出当前库预置资料数据
            string tablename = GetCurTableName(out fieldname);
            if (ObjectUtils.IsNullOrEmpty(tablename)) return string.Empty;

            string sql = LangPreInitDataServiceHelper.GetTableInsertSqlList(Context, MetaContext, tablename, SrcLCID, DesLCID);

            //生成文件在本地
            string tempPath = GetResourceTempFilePath(this.MetaContext, ResSourceType.InitDataRes, tablename, DesLCID);

            using (StreamWriter sw = File.CreateText(tempPath))
            {
                sw.WriteLine(sql);
                sw.WriteLine();
            }

            return tempPath;

            #endregion
        }
        #endregion

        #region 基础方法
        private string GetCurTableName(out string fieldname)
        {
            // Wraps curRootNode in a list so the search starts at the root itself. An unmatched ID
            // yields empty text, which resolves to an empty table name.
            TreeNode node = GetTreeNode(new List<TreeNode>() { curRootNode }, this.SelectedNodeID);
            string nodetext = node != null ? node.text : string.Empty;
            return GetRealTableName(nodetext, out fieldname);
        }

        /// <summary>
        /// 获取当前选中节点的表名
        /// 表名要特殊处理：xxxxxx(fieldname)表示不同字段
        /// </summary>
        private string GetRealTableName(string nodetext, out string fieldname)
        {
            // Example: "T_BD_UNIT(FNAME)" gives table "T_BD_UNIT" and field "FNAME". Text without
            // parentheses is returned whole with an empty field. "(FNAME)" at index 0 and the
            // empty "T()" are not split.
            fieldname = string.Empty;
            var tablename = nodetext;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tablename))
            {
                int openIndex = tablename.IndexOf('(');
                int closeIndex = tablename.IndexOf(')');
                if (openIndex > 0 && closeIndex > openIndex + 1)
                {
                    fieldname = tablename.Substring(openIndex + 1, closeIndex - openIndex - 1);
                    tablename = tablename.Substring(0, openIndex);
                }
            }

            return tablename;
        }

        public override void AfterBarItemClick(AfterBarItemClickEventArgs e)
        {
            base.AfterBarItemClick(e);

            // Keys are upper-cased, so the case used for the configured key does not matter.
            switch (e.BarItemKey.ToUpper())
            {
                case "TBEXECUTEINSERTSQL":
                    //执行Insert SQL语句          
                    ExecuteInsertSql();
                    break;
                case "TBGETNEWWORDS":
                    //获取新增词条
                    GetNewWords();
                    break;
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            // Only changes in the word list entity reach the base handler; edits to other fields,
            // such as the search box, are ignored here.
            if (e.Field.EntityKey == WordListEntityKey)
            {
                base.DataChanged(e);
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key.ToUpper())
            {
                case "F_KD_SEARCHBUTTON":
                    string t = Model.GetValue("F_KD_SearchTable") as string;
                    // A blank search box does nothing, so clearing it does not restore the full
                    // tree; the full list comes back through LoadTreeData.
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        this.LoadTreeDataByTableName(t.Trim());
                    }
                    break;
            }
        }
        #endregion

        #region 过滤处理
        protected override void DoFilterWords()
        {
            if (this.FilterParam != null && this.FilterParam.CustomFilter != null)
            {
                bool needrefresh = false;
                // The three checks are separate ifs, so every changed flag is stored even after an
                // earlier one has already set needrefresh.
                if (GetValueFromFilterParam(FilterParam, ref Getnotfinish, "FShowNotFinishNode"))
                {
                    needrefresh = true;
                }

                if (GetValueFromFilterParam(FilterParam, ref IncludeInvalidStatus, "FShowInvalidStatusData"))
                {
                    needrefresh = true;
                }

                if (GetValueFromFilterParam(FilterParam, ref LoadExistData, "FShowCurDbData"))
                {
                    needrefresh = true;
                }

                // Refresh happens only when one of the flags actually changed, so reapplying
                // the same filter does not reload the tree.
                if (needrefresh) Refresh();
            }
        }

        protected override Dictionary<string, object> FilterCustomParams
        {
            get
            {

                // Built fresh on each read and nested under "CustomParamKeyValue", so the filter
                // dialog opens with the current flags. The keys match those read back in
                // DoFilterWords.
                Dictionary<string, object> param = new Dictionary<string, object>();
                Dictionary<string, object> kv = new Dictionary<string, object>();
                param.Add("CustomParamKeyValue", kv);

                kv.Add("FShowNotFinishNode", Getnotfinish);
                kv.Add("FShowCurDbData", LoadExistData);
                kv.Add("FShowInvalidStatusData", IncludeInvalidStatus);

                return param;
            }
        }

        private bool GetValueFromFilterParam(FilterParameter filterParam, ref bool value, string paramkey)
        {
            bool result = false;
            // A key missing from the custom filter's type yields null, which leaves the flag
            // untouched.
            var val = filterParam.CustomFilter.DynamicObjectType.Properties.ContainsKey(paramkey) ? filterParam.CustomFilter[paramkey] : null;
            bool b;

            // Example: a stored "True" while the flag is false sets the flag to true and returns
            // true. A value that is equal, or that does not parse as bool, returns false.
            if (val != null && bool.TryParse(val.ToString(), out b) && b != value)
            {
                value = b;
                result = true;
            }

            return result;
        }
        #endregion


        #region 执行Insert脚本
        private void ExecuteInsertSql()
        {
            string fieldname;
            string tablename = this.GetCurTableName(out fieldname);
            if (ObjectUtils.IsNullOrEmpty(tablename)) return;

            // Both locale IDs are parsed before the dialog, so the callback captures plain ints.
            int SrcLCID = int.Parse(LangContext.SourceLocaleID);
            int DestLCID = int.Parse(LangContext.DestLocaleID);

            View.ShowMessage(string.Format("确认执行当前所选表[{0}]的[{1}]脚本到库[{2}]中？",
                tablename, new CultureInfo(DestLCID).NativeName, MetaContext.DataCenterName), MessageBoxOptions.YesNo, result =>
            {
                if (result == MessageBoxResult.Yes)
                {
                    var insertedRows = LangPreInitDataServiceHelper.ExecuteInsertSqlList(this.Context, MetaContext, tablename, SrcLCID, DestLCID);

                    // Any positive inserted-row count counts as success.
                    this.View.ShowMessage(insertedRows > 0 ? "执行成功" : "执行失败, 可能的原因：1.当前库中不存在表数据或未翻译 2.存在xml列");
                }
            });
        }
        #endregion

        #region 获取新词
        private void GetNewWords()
        {
            string fieldname;
            // fieldname is empty when the node text has no "(field)" part, and it is passed on as
            // is.
            string tablename = this.GetCurTableName(out fieldname);
            if (ObjectUtils.IsNullOrEmpty(tablename)) return;

            View.ShowMessage(string.Format("确认获取当前库({2})中的表[{0}]字段[{1}]的新增词条到(请确认库中没有业务数据)？",
                tablename, fieldname, MetaContext.DataCenterName), MessageBoxOptions.YesNo, result =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // The table and column definition is looked up with this.Context, but the
                        // word items are inserted using MetaContext as well.
                        var initTable = LangPreInitDataServiceHelper.GetInitTableAndColumn(this.Context, tablename, fieldname);
                        if (initTable != null)
                        {
                            LangPreInitDataServiceHelper.InsertInitWordItems(this.Context, this.MetaContext, initTable);
                            this.View.ShowMessage("执行成功");
                            // Refresh reloads the tree and grid so the inserted words become
                            // visible.
                            this.Refresh();
                        }
                        else
                        {
                            this.View.ShowMessage("执行失败, 找不到当前表和列的字段信息!");
                        }
                    }
                });
        }
        #endregion

        #region 翻译词条单元格颜色区分

        /// <summary>
        /// Pairs of row index and background colour, rebuilt after each bind and read by SetColor
        /// and ShowExceedInfo.
        /// </summary>
        List<KeyValuePair<int, string>> colorRows;

        private List<KeyValuePair<int, string>> GetColorRows()
        {
            List<KeyValuePair<int, string>> rows = new List<KeyValuePair<int, string>>();

            int length = GetResTableFieldLength();
            // Published in the session so a child edit form can read the allowed length as
            // "AllowLength".
            this.View.Session["AllowLength"] = length;


            int count = View.Model.GetEntryRowCount(listEntryFKey);
            if (count > 0)
            {
                for (int k = 0; k < count; k++)
                {
                    object destValue = View.Model.GetValue("FDESTVALUE", k);
                    // Example: with a column length of 50, a 60-character destination value marks
                    // that row yellow. Null values are skipped.
                    if (destValue != null && destValue.ToString().Length > length)
                    {
                        rows.Add(new KeyValuePair<int, string>(k, "#FFFF00"));
                    }
                }
            }

            return rows;
        }

        private void SetColor()
        {
            var entryGrid = this.View.GetControl<EntryGrid>(listEntryFKey);
            if (!ListUtils.IsEmpty(colorRows))
            {
                entryGrid.SetRowBackcolor(colorRows);
            }
        }

        private void ShowExceedInfo()
        {
            if (!ListUtils.IsEmpty(colorRows))
            {
                View.ShowMessage("库版本存在翻译超过允许最大长度的词条，请精简翻译！", MessageBoxType.Advise);
            }
        }


        #endregion

        #region 超出长度处理

        /// <summary>
        /// Entity key of the word grid, used for row counting and for the grid control lookup.
        /// </summary>
        string listEntryFKey = "FWordList";

        /// <summary>
        /// Cache of column lengths keyed by node ID. It is never cleared, so each node's length is
        /// fetched at most once per form instance.
        /// </summary>
        Dictionary<string, int> ResTableFieldLength = new Dictionary<string, int>();

        private int GetResTableFieldLength()
        {
            // Keyed on the selected node ID while the table and field come from curRootNode, so
            // the two must refer to the same tree.
            if (!this.ResTableFieldLength.ContainsKey(this.SelectedNodeID))
            {
                string field;
                var tablename = GetCurTableName(out field);
                int length = LangPreInitDataServiceHelper.GetResTableFieldLength(MetaContext, tablename, field);
                this.ResTableFieldLength.Add(this.SelectedNodeID, length);
            }
            return this.ResTableFieldLength[this.SelectedNodeID];
        }

        #endregion
    }
}
