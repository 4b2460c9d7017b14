/*
 * Re-syncs language word entries for each traversed metadata item on a background worker, for
 * Chinese-to-English solutions only. FSTART uses the shared start guard and queues
 * SyncMultiLangWordList; the callback resets CancelTask on success and logs a failure that has an
 * exception. MatchPreCondition adds the 2052/1033 solution check to the base checks.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    public class ProgressBarHandlerForSyncWords : ProgressBarHandler
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            string buttonKey = e.Key.ToUpper();
            switch (buttonKey)
            {
                // 按钮点击（同步新增词条）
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
                    MainWorker.QuequeTask(this.Context, SyncMultiLangWordList,
                            result =>
                            {
                                if (!result.Success && result.Exception != null)
                                {
                                    Logger.Error("LangPlugIn", "ProgressBarHandlerForSyncWords", result.Exception);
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

        /// <summary>
        /// 从服务器上重新同步语言词条
        /// </summary>
        protected void SyncMultiLangWordList()
        {
            // Per-item failures are logged here, so the traversal goes on to the next item.
            var logWriter = LogWriter.NewInstance(this.GetType().ToString());
            //词条同步地方不判断存在翻译项，因为新增翻译项后，不存在翻译项
            TraversePermissionItems((mlCtx, langToolCtx, metaCtx) =>
            {
                // The locale ids on each traversed context are overwritten with 2052 and 1033
                // before the proxy is built, matching the pair MatchPreCondition requires.
                langToolCtx.SourceLocaleID = "2052";
                langToolCtx.DestLocaleID = "1033";
                var proxy = new MultiLangMetaDataProxy(mlCtx, langToolCtx, metaCtx);
                try
                {
                    proxy.SyncMultiLangWordList();
                }
                catch (System.Exception ex)
                {
                    logWriter.WirteException(ex, langToolCtx, metaCtx);
                }
            });
            // Called once the traversal returns, and followed by a refresh of the progress bar.
            DoCancel();
            View.UpdateView(FProgressBarKey);
        }

        protected override bool MatchPreCondition()
        {
            if (!base.MatchPreCondition())
            {
                return false;
            }
            // A null solution or any other locale pair shows the message and blocks the start.
            var objSolType = View.Model.DataObject[FSolutionKey] as Orm.DataEntity.DynamicObject;
            if (objSolType == null || objSolType["SourceLocaleId"].ToString() != "2052"
                || objSolType["DestLocaleId"].ToString() != "1033")
            {
                View.ShowMessage(ResManager.LoadKDString("同步新增词条功能仅对中译英方案有效!", "002073030013246", SubSystemType.LANG));
                return false;
            }
            return true;
        }
    }
}
