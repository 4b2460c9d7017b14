/*
 * Base for translation editors that show a tree of items on the left and a grid of word entries
 * for the selected node. A tree click sets SelectedNodeID and rebuilds the grid, where
 * LoadDataToGrid turns query rows into entity rows. Rows that already have a saved translation are
 * reloaded from the database. Rows whose saved source text no longer matches the query are the
 * only ones left in the grid. Subclasses supply LoadTreeData and may fill extra columns through
 * CustomBindDataToGrid. Committing to the shared word bank sends words one at a time so each gets
 * its own result.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.Linq;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Lang.MetaElement;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Lang.BasePlugIn
{
    public abstract class TreeGridContainerBase : TransContainerBase
    {
        private WordBankProxy _wordBankProxy;
        private TreeView _treeInstance;
        private string _selectedNodeID;

        protected WordBankProxy WordBankProxy
        {
            get { return _wordBankProxy; }
            set { _wordBankProxy = value; }
        }


        protected TreeView TreeInstance
        {
            get { return _treeInstance; }
            set { _treeInstance = value; }
        }

        protected string SelectedNodeID
        {
            get { return _selectedNodeID; }
            set { _selectedNodeID = value; }
        }

        /// <summary>
        /// The grid rows and NeedSaveData are cleared before the node switches, so unsaved edits
        /// from the previous node are dropped; the grid is then rebound, the cursor moved to the
        /// first row and the actions sent to the client.
        /// </summary>
        public override void TreeNodeClick(TreeNodeArgs e)
        {
            DynamicObjectCollection wordsCollection = (DynamicObjectCollection)View.Model.DataObject[WordListEntityKey];
            wordsCollection.Clear();
            this.NeedSaveData.Clear();
            SelectedNodeID = e.NodeId;
            BindDataToGrid();

            EntryGrid entryGrid = View.GetControl<EntryGrid>(WordListEntityKey);
            GridHelper.GotoRow(entryGrid, 0, View, WordListEntityKey);

            View.SendDynamicFormAction(View);
        }

        protected override void OnInitialize()
        {
            this.WordBankProxy = new WordBankProxy(this.View);
        }

        protected override void OnPrepareData()
        {
            LoadTreeData();
            
        }

        /// <summary>
        /// Refresh reloads the tree only after a node has been selected; before any tree click it
        /// does nothing.
        /// </summary>
        protected override void OnRefresh()
        {
            if (string.IsNullOrWhiteSpace(SelectedNodeID))
                return;
            LoadTreeData();
        }

        

        /// <summary>
        /// Fills the word grid from query rows for the selected node; with no node selected it
        /// returns and leaves the grid untouched, while with empty input it leaves the grid
        /// cleared.
        /// </summary>
        protected void LoadDataToGrid(DynamicObjectCollection itemData)
        {
            if (string.IsNullOrWhiteSpace(SelectedNodeID))
                return;
            DynamicObjectCollection wordsCollection = (DynamicObjectCollection)View.Model.DataObject[WordListEntityKey];
            wordsCollection.Clear();

            if (ListUtils.IsEmpty(itemData))
                return;
            
            Dictionary<string, DynamicObject> queryUpdatedList = new Dictionary<string, DynamicObject>();
            DynamicObject tgtRow;
            foreach (DynamicObject srcRow in itemData)
            {
                tgtRow = new DynamicObject(FormMetaData.BusinessInfo.GetDynamicObjectType());
                // A non-null FTRANID other than "0" marks an already saved translation, which is
                // queued for loading by id; for example FTRANID "0" yields a new row with status
                // "A", the current user as creator and the context's source and destination
                // locales.
                if (srcRow["FTRANID"] != null && srcRow["FTRANID"].ToString() != "0")
                {
                    queryUpdatedList[srcRow["FTRANID"].ToString()] = srcRow;
                }
                else
                {

                    tgtRow["SourceEntryId"] = srcRow["FSOURCEENTRYID"];
                    tgtRow["SourceValue"] = srcRow["FSOURCEVALUE"];
                    tgtRow["DestValue"] = srcRow["FDESTVALUE"];
                    tgtRow["SourceLocaleId"] = LangContext.SourceLocaleID;
                    tgtRow["DestLocaleId"] = LangContext.DestLocaleID;
                    tgtRow["DocumentStatus"] = "A";
                    tgtRow["CreatorId_Id"] = View.Context.UserId;
                    tgtRow["CreateDate"] = DateTime.Now;

                    CustomBindDataToGrid(tgtRow, srcRow);

                    UpdateInvalidStatusFromQueryObj(tgtRow, srcRow);

                    wordsCollection.Add(tgtRow);
                }
            }
            // Saved translations are loaded in one call using the collected ids, then matched back
            // to their query rows through each loaded row's Id.
            if (queryUpdatedList.Count > 0)
            {

                List<DynamicObject> invalidStatuRowList = new List<DynamicObject>();
                DynamicObject[] updatedRows = BusinessDataServiceHelper.Load(View.Context, queryUpdatedList.Keys.ToArray(), FormMetaData.BusinessInfo.GetDynamicObjectType());
                DynamicObject queryRow;
                foreach (DynamicObject tempUpdatedRow in updatedRows)
                {
                    queryRow = queryUpdatedList[tempUpdatedRow["Id"].ToString()];
                    UpdateInvalidStatusFromQueryObj(tempUpdatedRow, queryRow);

                    // When the stored source text differs from the current query's source value,
                    // the row takes the new text and is marked as changed.
                    if (tempUpdatedRow["SourceValue"].ToString() != queryRow["FSOURCEVALUE"].ToString())
                    {
                        tempUpdatedRow["SourceValue"] = queryRow["FSOURCEVALUE"].ToString();
                        invalidStatuRowList.Add(tempUpdatedRow);
                    }
                    wordsCollection.Add(tempUpdatedRow);
                }

                // If any rows changed, the user is shown an error with their count and the grid is
                // reduced to just those rows so they can be translated again.
                if (invalidStatuRowList.Count > 0)
                {
                    View.ShowErrMessage(string.Format("存在下述{0}条词条内容在新版本中已经修改！请重新翻译！", invalidStatuRowList.Count));
                    wordsCollection.Clear();
                    foreach (DynamicObject row in invalidStatuRowList)
                        wordsCollection.Add(row);
                }
            }
        }

        /// <summary>
        /// Copies the invalidation and submit fields from a query row onto an entity row; the
        /// invalidation date is kept only when the invalider id is nonzero, so an id of 0 sets the
        /// date to null.
        /// </summary>
        private void UpdateInvalidStatusFromQueryObj(DynamicObject destObj, DynamicObject srcObj)
        {
            destObj["InvalideStatus"] = srcObj["finvalidestatus"];
            destObj["InvaliderId_Id"] = srcObj["finvaliderid"];
            destObj["InvalideDate"] = Convert.ToInt32(srcObj["finvaliderid"]) == 0 ? null : srcObj["finvalidedate"];
            destObj["SubmitDate"] = srcObj["FSUBMITDATE"];
        }

       

        protected override void CommitToCommonWordBank(List<DynamicObject> words)
        {
            DoCommit(words, (int)LangContext.ResSourceType);
        }

        /// <summary>
        /// Commits each word in its own service call, counting successes; with more than one word a
        /// batch result list is shown, with exactly one a single success or failure message, and
        /// with none a prompt to select words; any exception is caught and shown as an error.
        /// </summary>
        private void DoCommit(List<DynamicObject> words, int sourcetype)
        {
            string msg = "";
            int successCount = 0;
            try
            {
                if (words.Count > 0)
                {

                    BOS.Core.DynamicForm.OperateResultCollection results = new BOS.Core.DynamicForm.OperateResultCollection();
                    bool isSuccess = false;
                    foreach (DynamicObject o in words)
                    {
                        isSuccess = false;
                        isSuccess = LangWordManageServiceHelper.CommitToCommonWordBank(View.Context,  new List<DynamicObject>
                        {
                            o},sourcetype);
                        if (!isSuccess)
                        {
                            results.Add(GetFailCommit2BankResutl(o));
                        }
                        else
                        {
                            results.Add(GetSuccessCommit2BankResutl(o));
                            successCount++;
                        }
                    }
                    if (words.Count > 1)
                    {
                        View.ShowOperateResult(results, "BOS_ListBatchTips");
                    }
                    else
                    {
                        
                       
                        if (successCount == 0)
                        {
                            
                            msg = ResManager.LoadKDString("提交失败,已经存在相同词条!", "002439030013924", SubSystemType.LANG);
                            View.ShowMessage(msg, BOS.Core.DynamicForm.MessageBoxType.Notice);
                        }
                        else
                        {
                            msg = ResManager.LoadKDString("提交成功!", "002439030013927", SubSystemType.LANG);
                            View.ShowMessage(msg, BOS.Core.DynamicForm.MessageBoxType.Notice);
                        }
                    }
                }
                else
                {
                    View.ShowMessage(ResManager.LoadKDString("请选择要提交的词条", "002439030013930", SubSystemType.LANG), BOS.Core.DynamicForm.MessageBoxType.Notice);
                }
            }
            catch (Exception ex)
            {
                View.ShowErrMessage(ex.ToString(), ResManager.LoadKDString("提交失败,过程中发生异常!", "002439030013933", SubSystemType.LANG));
            }
        }

        /// <summary>
        /// The result is keyed and labelled by the word's SourceValue, as is the failure result
        /// below.
        /// </summary>
        private BOS.Core.DynamicForm.OperateResult GetSuccessCommit2BankResutl(DynamicObject o)
        {
            return InteractionHelper.GetNormalResult(o["SourceValue"].ToString(), ResManager.LoadKDString("词条:", "002439030013936", SubSystemType.LANG) + o["SourceValue"].ToString(), ResManager.LoadKDString("提交成功!", "002439030013927", SubSystemType.LANG));
        }

        private BOS.Core.DynamicForm.OperateResult GetFailCommit2BankResutl(DynamicObject o)
        {
            return InteractionHelper.GetFatalErrorResult(o["SourceValue"].ToString(), ResManager.LoadKDString("词条:", "002439030013936", SubSystemType.LANG) + o["SourceValue"].ToString(), ResManager.LoadKDString("提交失败,可能词库已经存在相同词条!", "002439030013939", SubSystemType.LANG));
        }

        /// <summary>
        /// Hook for subclasses to fill extra grid columns from the source query row; it is called
        /// only for new rows, not for rows loaded from saved translations.
        /// </summary>
        protected virtual void CustomBindDataToGrid(DynamicObject gridRow, DynamicObject sourceRow)
        {

        }

        /// <summary>
        /// Depth-first search comparing ids case-insensitively; it returns the first match,
        /// checking a node before its children, or null when the list is empty or nothing matches.
        /// </summary>
        protected TreeNode GetTreeNode(List<TreeNode> root, string nodeid)
        {
            if (ListUtils.IsEmpty(root))
                return null;
            foreach (TreeNode node in root)
            {
                if (StringUtils.EqualsIgnoreCase(node.id, nodeid))
                    return node;
                TreeNode temp = GetTreeNode(node.children, nodeid);
                if (temp != null)
                {
                    return temp;
                }
            }

            return null;
        }

        /// <summary>
        /// Implemented by subclasses to build the tree; it is called on prepare-data and on
        /// refresh.
        /// </summary>
        protected abstract void LoadTreeData();

    }
}
