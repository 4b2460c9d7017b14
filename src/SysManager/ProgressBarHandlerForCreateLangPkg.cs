/*
 * Builds language packages by submitting one asynchronous resource build per selected data center,
 * all tracked under the fixed package id in Pkgid. The start button checks the busy flag and the
 * preconditions, shows the bar, and queues CreateLangPkg on a worker thread; the worker's
 * completion callback sets CancelTask back to true. CreateLangPkg fills DbContexts while
 * submitting, then polls until every build reports 100 or CancelTask becomes true. It then cancels
 * the builds and hides the bar. Meanwhile, OnQueryProgressValue averages the progress of the
 * tracked builds and joins their titles, and DoCancel sends a cancel to each one.
 */
using Kingdee.BOS.Computing;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.Build.Core.Helper;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{   
    public class ProgressBarHandlerForCreateLangPkg : ProgressBarHandler
    {
        #region 抽取多语言
        ProcessLangPackageServiceProxy _packageProxy = null;
        /// <summary>
        /// Created on first use and reused for every later cancel.
        /// </summary>
        private ProcessLangPackageServiceProxy PackageProxy {
            get {
               if (_packageProxy == null)
                {
                    _packageProxy = new ProcessLangPackageServiceProxy();
                }
                return _packageProxy;
            }
        }
        /// <summary>
        /// The data centers submitted; progress queries and cancel act on all of them.
        /// </summary>
        readonly List<Context> DbContexts = new List<Context>();
        /// <summary>
        /// Ties each submit, progress query and cancel to the same package.
        /// </summary>
        string Pkgid = "5a583b84-a957-4e68-a8a7-59c348199705";
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key.ToUpper())
            {
                case "FSTART"://开始处理
                    {
                        // CancelTask also serves as the idle flag: false means a run is in
                        // progress, so a second click only shows a message.
                        if (!CancelTask)
                        {
                            View.ShowMessage(ResManager.LoadKDString("正在处理....", "002073030013180", SubSystemType.GL));
                            return;
                        }
                        if (!MatchPreCondition()) return;

                        // Cleared before queuing so that the polling loop in CreateLangPkg runs
                        // and any repeat click is refused.
                        CancelTask = false;
                        SetProgressBarVisable(true);
                        View.SendAynDynamicFormAction(View);

                        // The job runs on a worker thread. Its end clears the busy flag; a
                        // failure with an exception is logged too.
                        MainWorker.QuequeTask(base.Context, CreateLangPkg, result =>
                        {
                            if (!result.Success && result.Exception != null)
                            {
                                Logger.Error("LangPlugIn", "ProgressBarHandlerForCreateLangPkg", result.Exception);
                                CancelTask = true;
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

        public override void OnQueryProgressValue(QueryProgressValueEventArgs e)
        {
            // Each poll queries every build afresh, over a ToList copy of DbContexts. For example,
            // builds at 40 and 91 average 65.5, which the cast truncates to 65. With no tracked
            // data centers, the event is left unchanged.
            List<SimpleComputeTask> tasks = DbContexts.ToList().Select(c => Build.Core.Helper.ProcessPackageServiceHelper.BuildQuery(c, Pkgid)).ToList();
            if (tasks.Count == 0) return;

            e.Value = (int)tasks.Average(t => t.Progress);
            e.Caption = string.Join("; ", tasks.Select(t => t.Title));

        }

        public override void DoCancel()
        {
            base.DoCancel();
            // Iterates over a copy, so a list change during the loop does not break the
            // enumeration.
            foreach (Context dbContext in DbContexts.ToList())
            {
                PackageProxy.BuildCancel(dbContext, Pkgid);
            }
        }

        public void CreateLangPkg()
        {
            // Creates a fresh task and log writer per run; InPutDescription writes to both.
            processingTask = new BatchProcessingTask();
            logWriter = LogWriter.NewInstance(this.GetType().ToString());

            // Cleared first, so data centers from an earlier run are neither polled nor cancelled.
            DbContexts.Clear();
            TraverseDbItems((mlCtx, dbCtx, lcid) =>
            {
                // A data center whose context cannot be resolved is neither tracked nor submitted.
                if (dbCtx == null) return;
                DbContexts.Add(dbCtx);
                // The submit is asynchronous; progress comes from polling by Pkgid.
                Build.Core.Helper.ProcessPackageServiceHelper.JustBuildResourceSubmitAnsyc(mlCtx, dbCtx, Pkgid, false, "FNUMBER");
            });
            // The run lasts until every build has ended or the user cancels, so Cancel reaches the builds.
            while (!CancelTask && DbContexts.Any(c => Build.Core.Helper.ProcessPackageServiceHelper.BuildQuery(c, Pkgid).Progress < 100))
            {
                // Each pass queries every tracked build, and the 100 ms sleep limits the polling
                // rate. With nothing tracked, Any is false and the loop ends at once.
                System.Threading.Thread.Sleep(100);
            }
            // Reached on both exits of the loop, after all builds finish as well as after a
            // cancel.
            DoCancel();
            SetProgressBarVisable(false);
            this.View.UpdateView(FProgressBarKey);
        }
        #endregion

        protected void TraverseDbItems(Action<Context, Context, int> exetueProxyFunc)
        {
            // Calls the action once per selected data center with this form's context, the data
            // center context (possibly null) and the solution's destination locale. Nothing runs
            // when no ids are selected or when the solution value is not a DynamicObject.
            List<string> dbids = GetDataCenterIds();
            object solution = this.View.Model.GetValue(FSolutionKey);
            if (!ListUtils.IsEmpty(dbids) && solution != null && solution is DynamicObject)
            {
                DynamicObject dyObject = solution as DynamicObject;
                int srcLocaleId = Convert.ToInt32(dyObject["SourceLocaleId"]);
                int destLocaleId = Convert.ToInt32(dyObject["DestLocaleId"]);

                foreach (string dbId in dbids)
                {
                    Context dcContext = DataCenterService.GetDataCenterContextByID(dbId);
                    if (exetueProxyFunc != null)
                    {
                        exetueProxyFunc(this.Context, dcContext, destLocaleId);
                    }
                }
            }
        }

        protected void InPutDescription(string value)
        {
            // Creates a task if none exists so that the message always has a target. The text is
            // logged only once CreateLangPkg has set logWriter.
            if (processingTask == null)
            {
                processingTask = new BatchProcessingTask();
            }
            processingTask.Message = value;

            if (logWriter != null)
            {
                logWriter.WriteLogText(value);
            }
        }

        LogWriter logWriter = null;
    }
}
