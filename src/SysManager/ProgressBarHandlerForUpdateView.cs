/*
 * Rebuilds and saves the translated view metadata for each item the base class traverses, run on a
 * worker thread from the start button. For each item, a view-data proxy supplies the translation
 * items and the metadata to translate. For the 2052 to 3076 pair, each destination value is
 * regenerated from its source with KDTransTool.S2T. A metadata name that is blank in the
 * destination locale takes the destination value of the first item whose source equals the
 * source-locale name. Over-long names are then cut. Saving is attempted per item; a failure is
 * logged and the traversal continues, and afterwards DoCancel runs and the bar is refreshed.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    /// <summary>
    /// 单据视图工具
    /// </summary>
    public class ProgressBarHandlerForUpdateView : ProgressBarHandler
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
                            View.ShowMessage(ResManager.LoadKDString("正在处理....", "002073030013180", SubSystemType.GL));
                            return;
                        }

                        if (!MatchPreCondition()) return;

                        // Cleared before the job is queued so that a second click during the run
                        // is refused.
                        CancelTask = false;
                        SetProgressBarVisable(true);
                        View.SendAynDynamicFormAction(View);

                        MainWorker.QuequeTask(base.Context, UpdateTranView, result =>
                        {
                            if (!result.Success && result.Exception != null)
                            {
                                Logger.Error("LangPlugIn", "ProgressBarHandlerForUpdateView", result.Exception);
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

        protected void UpdateTranView()
        {
            LogWriter logWriter = LogWriter.NewInstance(this.GetType().ToString());

            TraverseViewItems((mlCtx, langToolCtx, metaCtx, dependencyObjectId) =>
            {
                MultiLangViewDataProxy proxy = new MultiLangViewDataProxy(mlCtx, langToolCtx, metaCtx, dependencyObjectId);

                bool done;
                Dictionary<string, MetaDataMultiLangTransItem> items = proxy.GetMetaDataMultiLangTransItems(out done, true);
                FormMetadata toTranslateMetaData = proxy.GetToTranslateMetaData();
                // Applies only to this exact pair: every item's DestValue is overwritten,
                // including values that already exist. Other pairs keep the values the proxy
                // returned.
                if (langToolCtx.DestLocaleID == "3076" && langToolCtx.SourceLocaleID == "2052")
                {
                    foreach (var item in items)
                    {
                        MetaDataMultiLangTransItem v = item.Value;
                        v.DestValue = Kingdee.BOS.Lang.Trans.KDTransTool.S2T(v.SourceValue, (int)Enum.LangEnums.LocalLngEnum.ZH_TW);
                    }
                }

                int destLocaleId;
                // Fills the name only when both locale ids parse as integers and the destination
                // name is blank. The first item whose SourceValue equals the source-locale name
                // wins. For example, with a 2052 name equal to one item's source, the 1033 name
                // takes that item's DestValue. With no match, the name stays blank.
                if (int.TryParse(langToolCtx.DestLocaleID, out destLocaleId) && String.IsNullOrWhiteSpace(toTranslateMetaData.Name[destLocaleId]))
                {
                    int srcLocaleId;
                    if (int.TryParse(langToolCtx.SourceLocaleID, out srcLocaleId))
                    {
                        foreach (var item in items)
                        {
                            MetaDataMultiLangTransItem v = item.Value;
                            if (v.SourceValue == toTranslateMetaData.Name[srcLocaleId])
                            {
                                toTranslateMetaData.Name[destLocaleId] = v.DestValue;
                                break;
                            }
                        }
                    }
                }

                // Cut to DbConst.MetadataNameMaxLang characters to fit the column, so a name of
                // 120 characters with a limit of 80 keeps its first 80. A name still empty is left as is.
                if (int.TryParse(langToolCtx.DestLocaleID, out destLocaleId) && toTranslateMetaData.Name[destLocaleId] != null && toTranslateMetaData.Name[destLocaleId].Length > DbConst.MetadataNameMaxLang)
                {
                    toTranslateMetaData.Name[destLocaleId] = toTranslateMetaData.Name[destLocaleId].Substring(0, DbConst.MetadataNameMaxLang);
                }

                // Saved after the name fill and the truncation, so the stored name respects the
                // length limit. An exception is logged with the dependency object id and does not
                // stop the traversal.
                try
                {
                    proxy.SaveTranslatedMetaData();
                }
                catch (Exception ex)
                {
                    logWriter.WirteException(ex, langToolCtx, metaCtx, string.Format("DependencyObjectId: {0}", dependencyObjectId));
                }

            });

            // Runs after every item has been processed; the bar is then refreshed.
            this.DoCancel();
            this.View.UpdateView(FProgressBarKey);
        }
    }
}
