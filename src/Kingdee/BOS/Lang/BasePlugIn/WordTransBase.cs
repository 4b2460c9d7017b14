/*
 * Provides the shared grid handling for translation plugins. OnBindDataToGrid rebuilds the word
 * grid from GetData. A row with a non-zero FTRANID is reloaded as a saved record by that ID. Any
 * other row becomes a new record with status A, finished by the CustomBindDataToGrid hook.
 * DeleteWord deletes the selected words one at a time through the overridable DoDeleteWord,
 * skipping audited ones, then reports, logs and refreshes. CommitToCommonWordBank splits words by
 * source type and sends each group through WordBankProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Lang.Core;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Resource;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.BusinessRelation;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.ServiceHelper.BaseData;
using Kingdee.BOS.Core.List;

namespace Kingdee.BOS.Lang.BasePlugIn
{
    /// <summary>
    /// 翻译相关实体插件基类
    /// </summary>
    public abstract class WordTransBase : TransContainerBase
    {
        protected override void CommitToCommonWordBank(List<DynamicObject> words) {
            var wordBankProxy = new WordBankProxy(this.View);
            // Each distinct sourcetype makes one proxy call. For example, words with types 1, 2, 1
            // give one commit of two words for type 1 and one commit of one word for type 2.
            var group_Words = words.GroupBy(g => g["sourcetype"]);
            foreach (var wordGroup in group_Words) {
                var sourcetype = Convert.ToInt32(wordGroup.Key.ToString());
                wordBankProxy.CommitToCommonWordBank(wordGroup.ToList<DynamicObject>(), sourcetype);
            }
        }

        protected override void OnBindDataToGrid() {
            var entityRows = ((DynamicObjectCollection)this.View.Model.DataObject[WordListEntityKey]);
            // The entity rows are cleared first, so binding again replaces the grid contents
            // instead of adding to them.
            entityRows.Clear();
            var datas = GetData();
            var tranIds = new List<string>();
            var trandatas = new Dictionary<string, DynamicObject>();
            foreach (var item in datas) {
                // A null or "0" FTRANID means the word has no saved translation record yet, so it
                // is built in the else branch instead of being loaded.
                if (item["FTRANID"] != null && item["FTRANID"].ToString() != "0") {
                    try {
                        // A duplicate FTRANID makes Add throw; the exception is swallowed, so the
                        // first row wins in the map and the ID is listed once in tranIds.
                        trandatas.Add(item["FTRANID"].ToString(), item);
                        tranIds.Add(item["FTRANID"].ToString());
                    } catch (Exception) {
                    }
                } else {
                    // The new row uses the form's own entity type. Source entry, source value and
                    // destination value are copied as strings only when they are not empty.
                    var row = new DynamicObject(this.FormMetaData.BusinessInfo.GetDynamicObjectType());
                    if (!ObjectUtils.IsNullOrEmpty(item["FSOURCEENTRYID"])) row["SourceEntryId"] = item["FSOURCEENTRYID"].ToString();
                    if (!ObjectUtils.IsNullOrEmpty(item["FSOURCEVALUE"])) row["SourceValue"] = item["FSOURCEVALUE"].ToString();
                    if (!ObjectUtils.IsNullOrEmpty(item["FDESTVALUE"])) row["DestValue"] = item["FDESTVALUE"].ToString();
                    row["sourceid"] = item["fsourceid"];
                    row["sourcetype"] = item["fsourcetype"];
                    // New rows start as document status A, which LangFind's filter treats as not
                    // yet translated.
                    row["DocumentStatus"] = 'A';
                    row["InvalideStatus"] = 'A';
                    row["SourceLocaleId"] = this.LangContext.SourceLocaleID;
                    row["DestLocaleId"] = this.LangContext.DestLocaleID;
                    // The hook runs after all the defaults are set, so a subclass can add fields
                    // or overwrite any of them.
                    CustomBindDataToGrid(row, item);
                    entityRows.Add(row);
                }
            }
            // At this point entityRows holds only the newly built rows, so only those get their
            // referenced objects loaded here.
            Kingdee.BOS.ServiceHelper.DBServiceHelper.LoadReferenceObject(this.View.Context, entityRows.ToArray(), this.FormMetaData.BusinessInfo.GetDynamicObjectType(), true);
            // Saved records are loaded as full objects of the same entity type and added after the
            // new rows, so unsaved words always come first in the grid.
            var savedRows = BusinessDataServiceHelper.Load(View.Context, tranIds.ToArray(), this.FormMetaData.BusinessInfo.GetDynamicObjectType());

            // When a sort is set, rows are added in the order of tranIds, that is, the order
            // GetData returned, since Load may not keep that order.
            if (FilterParam != null && !string.IsNullOrWhiteSpace(FilterParam.SortString)) {
                foreach (var pk in tranIds) {
                    // An ID that Load did not return is simply skipped.
                    var obj = savedRows.FirstOrDefault(f => f["Id"] != null && f["Id"].ToString() == pk);
                    if (obj != null) {
                        entityRows.Add(obj);
                    }
                }
            } else {
                foreach (var obj in savedRows) {
                    entityRows.Add(obj);
                }
            }

        }

        /// <summary>
        /// 自定义绑定词条至表格
        /// </summary>
        /// <param name="gridRow"></param>
        /// <param name="sourceRow"></param>
        protected virtual void CustomBindDataToGrid(DynamicObject gridRow, DynamicObject sourceRow) { }

        /// <summary>
        /// 删除词条
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual bool DoDeleteWord(DynamicObject data) {
            // By default a single row is passed to the common-word delete service, and its boolean
            // result decides success.
            return MultiLangToolServiceHelper.DeleteCommonWords(View.Context, new List<DynamicObject>() { data });
        }

        /// <summary>
        /// 删除词条
        /// </summary>
        protected override void DeleteWord() {
            // An empty filter is passed, so every selected row is returned without further
            // filtering.
            var datas = GetSelectedWords(new Core.AbstractDynamicObjectFilter());
            if (!(datas.Count > 0)) {
                this.View.ShowNotificationMessage(ResManager.LoadKDString("请选择要删除的词条！", "002073010000454"));
                return;
            }
            // selectResultMsg stays empty unless an audited word was met, and it is later placed
            // in front of the single-word failure message.
            string message = "";
            string selectResultMsg = "";
            string otherOperationTips = ResManager.LoadKDString("删除", "002073030013090", SubSystemType.MULTILANG);
            int successCount = 0;
            try {
                OperateResultCollection operateResultCollection = new OperateResultCollection();
                foreach (DynamicObject data in datas) {
                    // Status C marks an audited word. Such a row is recorded as failed and
                    // DoDeleteWord is never called for it.
                    if (data["DocumentStatus"].ToString() == "C") {
                        selectResultMsg = ResManager.LoadKDString("只有未审核状态的词条才能", "002073030013093", SubSystemType.MULTILANG) + otherOperationTips + ",";
                        operateResultCollection.Add(new OperateResult() {
                            PKValue = data["BillNo"].ToString(),
                            Name = ResManager.LoadKDString("编号:", "002073030002779", SubSystemType.MULTILANG) + data["BillNo"].ToString(),
                            SuccessStatus = false,
                            MessageType = MessageType.Fail,
                            Message = selectResultMsg + otherOperationTips + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.MULTILANG)
                        });
                        continue;
                    }
                    if (DoDeleteWord(data)) {
                        successCount++;
                        operateResultCollection.Add(new OperateResult() {
                            PKValue = data["BillNo"].ToString(),
                            Name = ResManager.LoadKDString("编号:", "002073030002779", SubSystemType.MULTILANG) + data["BillNo"].ToString(),
                            SuccessStatus = true,
                            MessageType = MessageType.Normal,
                            Message = otherOperationTips + ResManager.LoadKDString("成功!", "002073010000490", SubSystemType.MULTILANG)
                        });
                    } else {
                        operateResultCollection.Add(new OperateResult() {
                            PKValue = data["BillNo"].ToString(),
                            Name = ResManager.LoadKDString("编号:", "002073030002779", SubSystemType.MULTILANG) + data["BillNo"].ToString(),
                            SuccessStatus = false,
                            MessageType = MessageType.Fail,
                            Message = otherOperationTips + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.MULTILANG)
                        });
                    }
                }
                // When more than one word is selected, the results are shown per row in the batch
                // form. The log records the success count, and the grid refreshes even if nothing
                // was deleted.
                if (datas.Count > 1) {
                    this.View.ShowOperateResult(operateResultCollection, "BOS_ListBatchTips");
                    this.WriteLog("BOS_LangCommonWordBankContainer", string.Format(ResManager.LoadKDString("从公共词库删除{0}条词条！", "002073000004295", SubSystemType.MULTILANG), successCount));
                    this.Refresh();
                } else {
                    // With a single word, a failure shows an error, including the audited reason
                    // if that was the cause. The log entry and the refresh happen only on success.
                    if (successCount == 0) {
                        message = selectResultMsg + otherOperationTips + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.MULTILANG);
                        this.View.ShowErrMessage(message, otherOperationTips + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.MULTILANG));
                    } else {
                        message = otherOperationTips + ResManager.LoadKDString("成功!", "002073010000490", SubSystemType.MULTILANG);
                        this.View.ShowMessage(message);
                        this.WriteLog("BOS_LangCommonWordBankContainer", ResManager.LoadKDString("从公共词库删除1条词条！", "002073000004294", SubSystemType.MULTILANG));
                        this.Refresh();
                    }
                }
            } catch (Exception ex) {
                // If an exception is thrown mid-loop, words already deleted stay deleted, the grid
                // is not refreshed, and the full exception text is shown.
                this.View.ShowErrMessage(ex.ToString(), otherOperationTips + ResManager.LoadKDString("失败!", "002073010000469", SubSystemType.MULTILANG));
            }
        }

    }
}
