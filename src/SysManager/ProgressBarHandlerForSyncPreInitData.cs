/*
 * Copies the initial word items of every init table and column into each selected data center, for
 * Chinese (2052) to English (1033) solutions only. FSTART follows the shared start guard and
 * queues SyncPreInitData. TraverseDbItems drives the nested loop and the progress count, and
 * MatchPreCondition adds the locale check on top of the base checks.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    public class ProgressBarHandlerForSyncPreInitData : ProgressBarHandler
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            string buttonKey = e.Key.ToUpper();
            switch (buttonKey)
            {
                // 按钮点击（同步预插数据）
                case "FSTART":
                    //如果没有执行翻譯覆盖任务
                    if (!CancelTask)
                    {
                        // CancelTask false means a job is running, so the click only shows a busy
                        // message.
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
                    // On success CancelTask is set back to true; a failure with an exception is
                    // only logged here.
                    MainWorker.QuequeTask(this.Context, SyncPreInitData,
                         result =>
                         {
                             if (!result.Success && result.Exception != null)
                             {
                                 Logger.Error("LangPlugIn", "ProgressBarHandlerForSyncPreInitData", result.Exception);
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

        protected void SyncPreInitData()
        {
            // Each call gets the plug-in context first and the target data center's context
            // second, together with one table/column entry.
            TraverseDbItems((mlctx, dbctx, tbcol) =>
            {
                LangPreInitDataServiceHelper.InsertInitWordItems(mlctx, dbctx, tbcol);
            });
            // The progress bar is hidden before DoCancel and the final refresh.
            SetProgressBarVisable(false);
            DoCancel();
            View.UpdateView(FProgressBarKey);
        }

        protected void TraverseDbItems(Action<Context, Context, DynamicObject> exetueProxyFunc)
        {
            // With no data centers nothing runs and no progress task is created.
            var lstDataCenterId = this.GetDataCenterIds();
            //如果存储数据中心数据为空
            if (ListUtils.IsEmpty(lstDataCenterId)) return;
            var initTables = LangPreInitDataServiceHelper.GetInitTableAndColumn(this.Context);
            //进度条任务创建
            this.processingTask = new BatchProcessingTask
            {
                AllCount = initTables.Count * lstDataCenterId.Count
            };
            // Example: 3 table/column entries and 2 data centers give AllCount 6, and CurCount
            // reaches 6 when the run is not cancelled.
            foreach (var tbColumn in initTables)
            {
                foreach (var dbid in lstDataCenterId)
                {
                    // Cancellation is checked before each pair, so it stops between inserts and
                    // returns out of both loops.
                    if (CancelTask) return;
                    //循环向每个建立的数据库中插入
                    Context otherCtx = DataCenterService.GetDataCenterContextByID(dbid);
                    // A null action skips the insert, but the pair is still counted.
                    exetueProxyFunc?.Invoke(this.Context, otherCtx, tbColumn);
                    processingTask.CurCount++;
                }
            }
        }

        protected override bool MatchPreCondition()
        {
            if (!base.MatchPreCondition())
            {
                return false;
            }
            // The solution's source must be locale 2052 and its destination 1033; otherwise, or
            // when no solution is set, a message is shown and the start is refused.
            var objSolType = View.Model.DataObject[FSolutionKey] as DynamicObject;
            if (objSolType == null || objSolType["SourceLocaleId"].ToString() != "2052"
                || objSolType["DestLocaleId"].ToString() != "1033")
            {
                View.ShowMessage(ResManager.LoadKDString("同步预插数据功能仅对中译英方案有效!", "002073030013243", SubSystemType.LANG));
                return false;
            }
            return true;
        }
    }
}
