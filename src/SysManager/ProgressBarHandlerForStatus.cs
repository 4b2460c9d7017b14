/*
 * Runs a background pass that marks each form's word items as active or inactive and recomputes
 * each metadata object's translation status. FSTART refuses to start while CancelTask is false,
 * checks the preconditions, clears CancelTask, shows the progress bar and queues
 * InvalidateWordsAndUpdateTranslateStatus on MainWorker. The job walks items through the inherited
 * TraversePermissionItems, records in a dictionary which forms were met, and afterwards marks the
 * forms never met with status 'B'. The completion callback sets CancelTask back to true, or logs
 * the exception and calls DoCancel when the job failed with one.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    public class ProgressBarHandlerForStatus : ProgressBarHandler
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            string buttonKey = e.Key.ToUpper();
            switch (buttonKey)
            {
                // 按钮点击（开始校验）
                case "FSTART":
                    //如果没有执行翻譯覆盖任务
                    if (!CancelTask)
                    {
                        // CancelTask false means a job is running, so a second click only shows a
                        // busy message.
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
                    // The callback runs after the job; on success it sets CancelTask so the button
                    // can start a new run.
                    MainWorker.QuequeTask(this.Context, InvalidateWordsAndUpdateTranslateStatus,
                         result =>
                         {
                             // A failure with an exception is logged and cancelled here, as the
                             // job body's own DoCancel call was skipped.
                             if (!result.Success && result.Exception != null)
                             {
                                 Logger.Error("LangPlugIn", "ProgressBarHandlerForStatus", result.Exception);
                                 DoCancel();
                             }
                             else
                             {
                                 this.CancelTask = true;
                             }
                         });
                    // The cancel button is enabled once the job has been queued.
                    SetCancelButtonEnabled(true);
                    break;
            }
        }

        /// <summary>
        /// 失效删除词条及更新元数据翻译状态
        /// </summary>
        protected void InvalidateWordsAndUpdateTranslateStatus() 
        {
            // Failures while saving a status are written here, and the traversal carries on with
            // the next item.
            var logWriter = LogWriter.NewInstance(this.GetType().ToString());
            //用于判断是否为对新建数据库进行元数据翻译
            var dicstatus = new Dictionary<string, bool>();
            //进行词条失效判断
            bool invalidateDeleteWordOpen = true;
            TraversePermissionItems((mlCtx, langToolCtx, metaCtx) =>
            {
                // invalidateDeleteWordOpen is a local set to true and never changed, so this
                // branch runs for every item.
                if (invalidateDeleteWordOpen)
                {
                    // Filled on the first item with every form id set to false. If the service
                    // returns no forms, the dictionary stays empty and the load is repeated for
                    // the next item.
                    if (ListUtils.IsEmpty(dicstatus))
                    {
                        /*
                             *单必校验使用服务器检验，如果没有该功能的翻译项，存储翻译方案数据库为空为失效删除的判断提供依据
                             */
                        List<string> lstForms = LangToolServiceHelper.GetAllObjectIdsByType(mlCtx, metaCtx, LangEnums.ResSourceType.Form);
                        foreach (var form in lstForms)
                        {
                            dicstatus[form] = false;
                        }
                    }
                    // A form met during traversal is flipped to true and its word items get status
                    // 'A'; ids absent from the loaded list are left untouched.
                    if (dicstatus.ContainsKey(langToolCtx.FormID))
                    {
                        dicstatus[langToolCtx.FormID] = true;
                        LangToolServiceHelper.UpdateWordItemsStatusByObjectId(mlCtx, LangEnums.ResSourceType.Form, 'A', langToolCtx.FormID);
                    }
                }
                var proxy = new Proxy.MultiLangMetaDataProxy(mlCtx, langToolCtx, metaCtx);
                //失效词条控制
                proxy.InvalidateDeleteWordOpen = invalidateDeleteWordOpen;
                //先获取翻译项，然后再重新计算翻译状态 
                bool isOnlyMetadata = false;
                // Items are read before the existence check; objects without a translated status
                // then return early and skip the recalculation and save.
                var metaTransItems = proxy.GetMetaDataMultiLangTransItems(out isOnlyMetadata);
                //如果不存在翻译
                if (!proxy.ExistTranslatedStatus()) return;
                //获取最新翻译状态,重新计算状态时，重新计算重点翻译项
                BOSEnums.Enu_MetaObjTransStatus translationstatus = LangToolUtil.GetTranslatedStatus(metaTransItems.Values.ToList(), true);
                // A save failure is logged with both contexts rather than thrown, so one object
                // does not stop the pass.
                try
                {
                    //save new translation status
                    proxy.UpdateTranslatedStatus(translationstatus);
                }
                catch (Exception ex)
                {
                    logWriter.WirteException(ex, langToolCtx, metaCtx);
                }
            });

            //删除不存在的词条并插入新增的
            if (!CancelTask && invalidateDeleteWordOpen)
            {
                /*
                 * 排查：无翻译项，但存在状态标记的项
                 * 数据量大，客户反馈过
                 */
                var lstFormsIsFalse = dicstatus.Where(w => !w.Value).Select(s => s.Key).ToList();
                // Example: forms F1 and F2 are loaded and only F1 is met, so F2 gets status 'B'
                // here through the plug-in's own context. This whole step is skipped when
                // CancelTask is true.
                foreach (var noTranslateForm in lstFormsIsFalse)
                {
                    LangToolServiceHelper.UpdateWordItemsStatusByObjectId(this.Context, LangEnums.ResSourceType.Form, 'B', noTranslateForm);
                }

            }

            // Runs whether or not the pass was cancelled, and is followed by a refresh of the
            // progress bar.
            DoCancel();
            View.UpdateView(FProgressBarKey);
        }
    }
}
