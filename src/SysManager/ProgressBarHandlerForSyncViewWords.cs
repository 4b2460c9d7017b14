/*
 * Synchronizes the multilanguage word list from the view data of every item the base class
 * traverses. The start button refuses while a run is in progress and checks MatchPreCondition,
 * which here also requires a solution from locale 2052 to 1033. It then queues
 * SyncMultiLangWordList on a worker thread. For each view item, that method sets the locale pair
 * on the tool context, builds a view-data proxy and syncs the proxy's word list. A failing item is
 * logged and the traversal continues; afterwards DoCancel runs and the progress bar is refreshed.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    public class ProgressBarHandlerForSyncViewWords : ProgressBarHandler
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            switch (e.Key.ToUpper())
            {
                case "FSTART"://开始处理
                    {
                        // CancelTask false means a run is already in progress, so the click only
                        // shows a message.
                        if (!CancelTask)
                        {
                            View.ShowMessage(ResManager.LoadKDString("正在处理....", "002073030013180", SubSystemType.LANG));
                            return;
                        }

                        if (!MatchPreCondition()) return;

                        // Cleared before the job is queued so that a second click during the run
                        // is refused.
                        CancelTask = false;
                        SetProgressBarVisable(true);
                        View.SendAynDynamicFormAction(View);

                        MainWorker.QuequeTask(base.Context, SyncMultiLangWordList, result =>
                        {
                            if (!result.Success && result.Exception != null)
                            {
                                Logger.Error("LangPlugIn", "ProgressBarHandlerForSyncViewWords", result.Exception);
                            }
                            else
                            {
                                CancelTask = true;
                            }
                        });

                        SetCancelButtonEnabled(true);
                    }
                    break;
            }
        }

        protected void SyncMultiLangWordList()
        {
            LogWriter logWriter = LogWriter.NewInstance(this.GetType().ToString());

            TraverseViewItems((mlCtx, langToolCtx, metaCtx, dependencyObjectId) =>
            {
                // Set for every item; this is the only pair MatchPreCondition lets through.
                langToolCtx.SourceLocaleID = "2052";
                langToolCtx.DestLocaleID = "1033";
                MultiLangViewDataProxy proxy = new MultiLangViewDataProxy(mlCtx, langToolCtx, metaCtx, dependencyObjectId);

                // An exception from one item is logged with its dependency object id, and
                // traversal moves on to the next item.
                try
                {
                    proxy.SyncMultiLangWordList(true, false, false);
                }
                catch (Exception ex)
                {
                    logWriter.WirteException(ex, langToolCtx, metaCtx, string.Format("DependencyObjectId: {0}", dependencyObjectId));
                }
            });

            // Runs after the traversal returns; the bar is then refreshed.
            this.DoCancel();
            this.View.UpdateView(FProgressBarKey);
        }

        protected override bool MatchPreCondition()
        {
            if (!base.MatchPreCondition()) return false;


            DynamicObject solution = View.Model.DataObject[FSolutionKey] as DynamicObject;
            // Compares the locale fields as strings. A missing solution, or any other pair such as
            // 2052 to 3076, shows a message and blocks the start.
            if (solution == null || solution["SourceLocaleId"].ToString()!= "2052" || solution["DestLocaleId"].ToString() != "1033")
            {
                View.ShowMessage(ResManager.LoadKDString("同步新增词条功能仅对中译英方案有效!", "002073030013246", SubSystemType.LANG));
                return false;
            }

            return true;
        }
    }
}
