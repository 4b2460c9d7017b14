/*
 * On an FSTART click, queues a background job that walks every XML data item, updates word-item
 * statuses and recomputes each item's translation status. When the walk ends, the job marks the
 * word items of objects it never met. CancelTask is shared between the click and the job: FSTART
 * sets it to false, and a later start is refused while it stays false. The job ends by calling
 * DoCancel and refreshing the progress bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Authentication;

using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Lang.ServiceHelper;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    /// <summary>
    /// 二开xml翻译进度处理
    /// </summary>
    public class ProgressBarHandlerForXmlStatus : ProgressBarHandler
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            string key = e.Key.ToUpper();
            switch (key)
            {
                case "FSTART":
                    // CancelTask is false while a run is in progress, so a second start only shows
                    // a notice.
                    if (!CancelTask)
                    {
                        View.ShowMessage(ResManager.LoadKDString("正在处理....", "002073030013180", SubSystemType.BOS), MessageBoxType.Notice);
                        return;
                    }
                    if (!MatchPreCondition())
                        return;
                    CancelTask = false;
                    SetProgressBarVisable(true);
                    // The progress bar is shown and sent to the client before the job is queued,
                    // so it appears while the work runs.
                    View.SendAynDynamicFormAction(View);
                    // The callback logs a failed job that has an exception; in every other case it
                    // sets CancelTask back to true.
                    MainWorker.QuequeTask(Context, InvalidateWordsAndUpdateTranslateStatus, result =>
                    {
                        if (!result.Success && result.Exception != null)
                        {
                            Logger.Error("LangPlugIn", "ProgressBarHandlerForXmlStatus", result.Exception);
                        }
                        else
                        {
                            CancelTask = true;
                        }
                    });
                    SetCancelButtonEnabled(true);
                    break;
            }
        }

        protected void InvalidateWordsAndUpdateTranslateStatus()
        {
            LogWriter logWriter = LogWriter.NewInstance(this.GetType().ToString());
            // Maps each model type id to its object ids, each paired with whether the traversal
            // met that object.
            Dictionary<int, Dictionary<string, bool>> dicstatus = new Dictionary<int, Dictionary<string, bool>>();
            // This flag is never changed here, so the seen-tracking and the pass over unmet
            // objects both run.
            bool invalidateDeleteWordOpen = true;
            // 提取字词库，并分析各个状态
            TraverseXmlDataItems((mlCtx, langToolCtx, metaCtx, modeltypeid) =>
            {
                if (invalidateDeleteWordOpen)
                {
                    // On the first visit to a model type, every XmlItem object id of that type is
                    // loaded as unmet (false).
                    if (!dicstatus.ContainsKey(modeltypeid))
                    {
                        Dictionary<string, bool> dicformid = new Dictionary<string, bool>();
                        List<string> lstfromid = LangToolServiceHelper.GetAllObjectIdsByType(mlCtx, metaCtx, LangEnums.ResSourceType.XmlItem, modeltypeid);
                        foreach (string formid in lstfromid)
                        {
                            dicformid[formid] = false;
                        }
                        dicstatus[modeltypeid] = dicformid;
                    }

                    // Only form ids already in the word library are flagged as met and have their
                    // word items set to status 'A'.
                    if (dicstatus[modeltypeid].ContainsKey(langToolCtx.FormID))
                    {
                        dicstatus[modeltypeid][langToolCtx.FormID] = true;
                        LangToolServiceHelper.UpdateWordItemsStatusByObjectId(mlCtx, LangEnums.ResSourceType.XmlItem, 'A', langToolCtx.FormID, modeltypeid, true);
                    }
                }
                MultiLangXmlProxy xmlProxy = new MultiLangXmlProxy(mlCtx, langToolCtx, metaCtx, modeltypeid);
                xmlProxy.InvalidateDeleteWordOpen = invalidateDeleteWordOpen;
                bool moreThan1000;
                Dictionary<string, MetaDataMultiLangTransItem> dic = xmlProxy.GetMetaDataMultiLangTransItems(out moreThan1000, true, null);
                // Items with no existing translated status are skipped, so their status is neither
                // computed nor written.
                if (!xmlProxy.ExistTranslatedStatus())
                    return;
                // The status is derived from all translation items collected for this item.
                BOSEnums.Enu_MetaObjTransStatus transStatus = LangToolUtil.GetTranslatedStatus(dic.Values.ToList(), true);
                try
                {
                    xmlProxy.UpdateTranslatedStatus(transStatus);
                }
                catch (Exception e)
                {
                    // A failed update is logged with its contexts and model type, and the
                    // traversal moves on to the next item.
                    logWriter.WirteException(e, langToolCtx, metaCtx, string.Format("ModelTypeId: {0}", modeltypeid));
                }
            });
            // This pass runs only while CancelTask is still false after the traversal.
            if (!CancelTask && invalidateDeleteWordOpen)
            {
                //更新已删除单据的字词库翻译状态
                foreach (KeyValuePair<int, Dictionary<string, bool>> kvpair in dicstatus)
                {
                    int modelTypeId = kvpair.Key;
                    // If type 1 held form ids A and B and only A was met, B is selected here and
                    // its word items get status 'B'.
                    List<string> lstnotexistformid = kvpair.Value.Where(w => w.Value == false).Select(s => s.Key).ToList();
                    foreach (string notexistformid in lstnotexistformid)
                    {
                        // This call uses the plugin's own Context rather than the traversal's
                        // mlCtx.
                        LangToolServiceHelper.UpdateWordItemsStatusByObjectId(Context, LangEnums.ResSourceType.XmlItem, 'B', notexistformid, modelTypeId, true);
                    }
                }
            }
            // Resets the task state and refreshes the progress bar whether or not the pass above
            // ran.
            DoCancel();
            View.UpdateView(FProgressBarKey);
        }
    }
}
