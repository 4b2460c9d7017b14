/*
 * Runs a multilingual XML update as a background task started from a progress-bar form. A Start
 * click checks that no run is active and that preconditions hold, then shows the progress bar and
 * queues the work on a worker thread. The work visits every XML data item and updates each one,
 * logging failures per item. CancelTask, shared with the base handler, marks whether the form is
 * idle.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using Kingdee.BOS.Resource;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.ServiceHelper;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    public class ProgressBarHandlerForUpdateXml : ProgressBarHandler
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key.ToUpper())
            {
                case "FSTART":
                    // CancelTask false means a run is already queued, so a second click only shows
                    // a busy message instead of starting another run.
                    if (!CancelTask)
                    {
                        View.ShowMessage(ResManager.LoadKDString("正在处理....", "002073030013180", SubSystemType.BASE));
                        break;
                    }
                    if (!MatchPreCondition())
                    {
                        return;
                    }
                    CancelTask = false;
                    SetProgressBarVisable(true);
                    View.SendAynDynamicFormAction(View);
                    // The completion callback logs the exception when the run fails, and otherwise
                    // sets CancelTask back to true so Start works again.
                    MainWorker.QuequeTask(this.Context, () => {
                        //更新多语言数据到xml
                        UpdateTranXml();
                    }, result =>
                    {
                        //检查
                        if (!result.Success && result.Exception != null)
                        {
                            Logger.Error("LangPlugIn", "ProgressBarHandlerForUpdateXml", result.Exception);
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

        /// <summary>
        /// 生成多语言XML文件逻辑
        /// </summary>
        protected void UpdateTranXml()
        {
            LogWriter logWriter = LogWriter.NewInstance(this.GetType().ToString());
            // Each item is updated in its own try block, so one failing item is logged with its
            // contexts and model type id while the traversal continues.
            TraverseXmlDataItems((mlCtx, langToolCtx, metaCtx, modeltypeid) => {
                try
                {
                    LangToolUtil.UpdateXmlDataItem(mlCtx, langToolCtx, metaCtx, modeltypeid);
                }
                catch (Exception e)
                {
                    logWriter.WirteException(e, langToolCtx, metaCtx, string.Format("ModelTypeId: {0}", modeltypeid));
                }
            });

            // After the traversal, DoCancel runs and the progress bar control is refreshed.
            DoCancel();
            View.UpdateView(FProgressBarKey);
        }
    }
}
