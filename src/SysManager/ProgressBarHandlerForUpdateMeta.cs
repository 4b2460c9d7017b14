/*
 * Recomputes translation data for each traversed metadata item on a background worker, and offers
 * a per-locale-pair cache of translation item data. FSTART uses the shared start guard and queues
 * UpdateTranMeta, which calls LangToolUtil.UpdateMetaDataItem for each item and logs failures.
 * GetMetaNameDataByContext returns the cached data for a matching source and destination pair, or
 * fetches and stores it.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    public class ProgressBarHandlerForUpdateMeta : ProgressBarHandler
    {
        /// <summary>
        /// 获取多语言工具
        /// </summary>
        public IEnumerable<DynamicObject> GetMetaNameDataByContext(LangToolContext toolContext)
        {
            // The cache is created on the first call.
            if (_metaNameDataDic == null)
            {
                _metaNameDataDic = new Dictionary<LangToolContext, IEnumerable<DynamicObject>>();
            }
            foreach (var metaNameData in _metaNameDataDic)
            {
                var eachKey = metaNameData.Key;
                // Matching is by locale pair rather than by the key object, so two contexts with
                // the same pair share one entry.
                if (eachKey.SourceLocaleID == toolContext.SourceLocaleID
                    && eachKey.DestLocaleID == toolContext.DestLocaleID)
                {
                    return metaNameData.Value;
                }
            }
            // On a miss the locale ids are parsed as integers, so a non-numeric id throws before
            // anything is cached.
            var metaObjCols = MulLangGetDataServiceHelper.GetTranlateItemData_ForInitData(this.Context,
                "1566628624-4", int.Parse(toolContext.SourceLocaleID), int.Parse(toolContext.DestLocaleID));
            // The new entry is keyed by this context object.
            this._metaNameDataDic[toolContext] = metaObjCols;
            return metaObjCols;
        }

        private Dictionary<LangToolContext, IEnumerable<DynamicObject>> _metaNameDataDic = null;

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            string buttonKey = e.Key.ToUpper();
            switch (buttonKey)
            {
                // 按钮点击（按钮更新元数据翻译信息)
                case "FSTART":
                    //如果没有执行翻譯覆盖任务
                    if (!CancelTask)
                    {
                        View.ShowMessage(ResManager.LoadKDString("正在处理....", "002073030013180", SubSystemType.LANG));
                        break;
                    }

                    //匹配前提条件
                    if (!MatchPreCondition()) return;
                    //关闭取消当前任务的状态
                    CancelTask = false;

                    SetProgressBarVisable(true);
                    //更新UI
                    View.SendAynDynamicFormAction(View);
                    MainWorker.QuequeTask(this.Context, UpdateTranMeta,
                             result =>
                             {
                                 // Success resets CancelTask for the next run; a failure with an
                                 // exception is only logged.
                                 if (!result.Success && result.Exception != null)
                                 {
                                     Logger.Error("LangPlugIn", "ProgressBarHandlerForUpdateMeta", result.Exception);
                                 }
                                 else
                                 {
                                     this.CancelTask = true;
                                 }
                             });
                    SetCancelButtonEnabled(true);
                    break;
            }
        }

        protected void UpdateTranMeta()
        {
            var logWriter = LogWriter.NewInstance(this.GetType().ToString());
            TraversePermissionItems((mlCtx, langToolCtx, metaCtx) =>
            {
                try
                {
                    // Exceptions are logged per item with both contexts, so one failing object
                    // does not end the pass.
                    LangToolUtil.UpdateMetaDataItem(mlCtx, langToolCtx, metaCtx);
                }
                catch (Exception ex)
                {
                    logWriter.WirteException(ex, langToolCtx, metaCtx);
                }
            });
            // DoCancel and the progress refresh run after the traversal returns.
            DoCancel();
            View.UpdateView(FProgressBarKey);
        }
    }
}
