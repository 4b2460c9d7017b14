/*
 * Four plug-ins, for dynamic forms, system reports, common filters and bills, each pass the
 * SAVELAYOUT and SAVEASLAYOUT context menu keys to CustomLayoutUtil.SaveLayout, together with the
 * view and the posted data, and mark every menu click cancelled. SaveLayout reloads the form
 * metadata and writes the posted positions and sizes into the first layout, for the user's locale
 * only. It then saves the metadata through SaveTranslatedMetaData and notifies the parent view.
 * When the view's own context lacks the user's locale, a context stored in the parent view's
 * session under MetaContext is used instead.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.JSON;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Core.Log;
using System.Web.Script.Serialization;
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Business.PlugIn.NetWorkCtrl;

namespace Kingdee.BOS.Lang.PlugIn.CustomLayout
{
    #region 动态表单使用插件（新方案）

    /// <summary>
    /// 布局更新，卡片插件基类
    /// </summary>
    public class CustomLayoutEditForDynamicForm : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// 客户端调用入口
        /// </summary>
        /// <param name="e"></param>
        public override void ContextMenuItemClick(ContextMenuItemClickEventArgs e)
        {
            base.ContextMenuItemClick(e);
            // The key is matched after ToUpperInvariant, so any letter case of either key reaches
            // SaveLayout, and both keys run the same save.
            switch (e.BarItemKey.ToUpperInvariant())
            {
                case "SAVELAYOUT":
                case "SAVEASLAYOUT":
                    CustomLayoutUtil.SaveLayout(View, e.Datas);
                    break;
            }
            // This is set after the switch, so every context menu click on this form is marked
            // cancelled, whether or not its key was handled.
            e.Cancel = true;
        }
    }

    #endregion

    #region 报表插件

    /// <summary>
    /// 布局更新，报表插件基类
    /// </summary>
    public class CustomLayoutEditForSysReport : AbstractSysReportPlugIn
    {
        /// <summary>
        /// 客户端调用入口
        /// </summary>
        /// <param name="e"></param>
        public override void ContextMenuItemClick(ContextMenuItemClickEventArgs e)
        {
            base.ContextMenuItemClick(e);
            // Same key handling and cancellation as the dynamic form plug-in, applied to system
            // reports.
            switch (e.BarItemKey.ToUpperInvariant())
            {
                case "SAVELAYOUT":
                case "SAVEASLAYOUT":
                    CustomLayoutUtil.SaveLayout(View, e.Datas);
                    break;
            }
            e.Cancel = true;
        }
    }

    #endregion

    #region 高级过滤器使用插件

    /// <summary>
    /// 高级过滤器使用插件
    /// </summary>
    public class CustomLayoutEditForCommonFilter : AbstractCommonFilterPlugIn
    {
        /// <summary>
        /// 客户端调用入口
        /// </summary>
        /// <param name="e"></param>
        public override void ContextMenuItemClick(ContextMenuItemClickEventArgs e)
        {
            base.ContextMenuItemClick(e);
            // Same key handling and cancellation, applied to the common filter form.
            switch (e.BarItemKey.ToUpperInvariant())
            {
                case "SAVELAYOUT":
                case "SAVEASLAYOUT":
                    CustomLayoutUtil.SaveLayout(View, e.Datas);
                    break;
            }
            e.Cancel = true;
        }
    }

    #endregion



    #region 单据插件
    /// <summary>
    /// 布局更新，单据插件
    /// </summary>
    [Description("单据个性化设置编辑插件")]
    public class CustomLayoutEditForBill : AbstractBillPlugIn
    {
        /// <summary>
        /// 客户端调用入口
        /// </summary>
        /// <param name="e"></param>
        public override void ContextMenuItemClick(ContextMenuItemClickEventArgs e)
        {
            base.ContextMenuItemClick(e);
            // Same key handling and cancellation, applied to bills.
            switch (e.BarItemKey.ToUpperInvariant())
            {
                case "SAVELAYOUT":
                case "SAVEASLAYOUT":
                    CustomLayoutUtil.SaveLayout(View, e.Datas);
                    break;
            }
            e.Cancel = true;
        }
    }
    #endregion


    /// <summary>
    /// 布局设置通用方法
    /// </summary>
    public class CustomLayoutUtil
    {
        /// <summary>
        /// 布局更新到解决方案
        /// </summary>
        /// <param name="postDatas"></param>
        public static void SaveLayout(IDynamicFormView view, JSONArray postDatas)
        {
            // The user's locale decides both the language guard below and which per-locale entry
            // of each appearance value is edited.
            var localeId = view.Context.UserLocale.LCID;
            var cultureInfo = new System.Globalization.CultureInfo(localeId);
            // A user locale that resolves to zh-CN is refused with an exception before any posted
            // data is read.
            if (cultureInfo.Name == "zh-CN")
            {
                throw new KDException("ML404", ResManager.LoadKDString("不允许更新源语言为简体中文的布局!", "002073030013099", SubSystemType.ML));
            }
            // A null or empty post means nothing changed, so only a message is shown and nothing
            // is saved.
            if (postDatas == null || postDatas.Count == 0)
            {
                view.ShowMessage(ResManager.LoadKDString("当前布局未做修改!", "002073030013102", SubSystemType.ML));
            }
            else
            {
                var _ctx = view.Context;
                //会话的_ctx不一定会有编辑的目标语言
                if (!_ctx.UseLanguageIds.Contains(localeId) && view.ParentFormView != null)
                {
                    // This reads the context that LangFormTransContentsPlugIn.ListViewClick stores
                    // under MetaContext. If it is absent or not a Context, the view's own context
                    // is kept.
                    var ctx = view.ParentFormView.Session["MetaContext"] as Kingdee.BOS.Context;
                    if (ctx != null)
                    {
                        _ctx = ctx;
                    }
                }

                var viewFormMetadata = view.OpenParameter.FormMetaData;
                //重新从数据库读取元数据，避免单据加载初始化自定义插件中的修改或者插件绑定早于语言字段刷新写值的问题
                var formMetaData = (Kingdee.BOS.Core.Metadata.FormMetadata)MetaDataServiceHelper.Load(_ctx, viewFormMetadata.Id, false);
                // Only the first layout is edited. With no layout, the method returns without
                // saving or showing any message.
                var layout = formMetaData.LayoutInfos.FirstOrDefault();
                if (layout == null) return;
                foreach (var op in postDatas)
                {
                    // Each posted entry must be a dictionary with a non-null k, the appearance
                    // key. Other entries, and keys that have no appearance, are skipped.
                    var dict = op as IDictionary<string, object>;
                    object value;
                    if (dict == null || !dict.TryGetValue("k", out value) || value == null)
                    {
                        continue;
                    }
                    var appearance = layout.GetAppearance(value.ToString());
                    if (appearance != null)
                    {
                        // Each of x, y, w, h and lw is optional and is written only when it
                        // differs from the stored value for this locale; other locales keep their
                        // values. For example, x of 120 against a stored Left of 100 sets Left to
                        // 120, while a w equal to the stored Width leaves Width untouched.
                        if (dict.TryGetValue("x", out value) && value.ToString() != appearance.Left[localeId])
                            appearance.Left[localeId] = value.ToString();
                        if (dict.TryGetValue("y", out value) && value.ToString() != appearance.Top[localeId])
                            appearance.Top[localeId] = value.ToString();
                        if (dict.TryGetValue("w", out value) && value.ToString() != appearance.Width[localeId])
                            appearance.Width[localeId] = value.ToString();
                        if (dict.TryGetValue("h", out value) && value.ToString() != appearance.Height[localeId])
                            appearance.Height[localeId] = value.ToString();
                        if (dict.TryGetValue("lw", out value) && value.ToString() != appearance.LabelWidth[localeId])
                            appearance.LabelWidth[localeId] = value.ToString();
                    }
                }

                // Saving happens only when the parent view is an IDynamicFormViewService.
                // Otherwise the edits are not persisted and an error message is shown.
                if (view.ParentFormView != null && view.ParentFormView is IDynamicFormViewService)
                {
                    // The form name for this locale is checked against
                    // DbConst.MetadataNameMaxLang. A longer name produces an error message and is
                    // cut to that length, and the save still goes ahead.
                    if (formMetaData.Name[localeId].Length > DbConst.MetadataNameMaxLang)
                    {
                        view.ShowErrMessage(string.Format("表单名称[{0}]长度超过{1}个字符!请调整后保存!", formMetaData.Name[localeId], DbConst.MetadataNameMaxLang));
                        formMetaData.Name[localeId] = formMetaData.Name[localeId].Substring(0, DbConst.MetadataNameMaxLang);
                    }

                    // The order is: persist the metadata, raise the SaveLayout custom event on the
                    // parent with this page id, push the queued actions to the parent, then report
                    // success.
                    SaveTranslatedMetaData(_ctx, formMetaData);
                    (view.ParentFormView as IDynamicFormViewService).CustomEvents(view.PageId, "SaveLayout", null);
                    view.SendDynamicFormAction(view.ParentFormView);
                    view.ShowMessage(ResManager.LoadKDString("保存布局成功!", "002073030013105", SubSystemType.ML));
                }
                else
                {
                    view.ShowErrMessage("error");
                }
            }
        }



        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="metaData"></param>
        private static void SaveTranslatedMetaData(Context ctx, FormMetadata metaData)
        {
            // The form id and version are read before Save and passed afterwards to
            // UpdateMedadataVersion. OldId is set to the form's own id.
            var originId = metaData.BusinessInfo.GetForm().Id;
            var originVersion = metaData.Version;
            metaData._bUpdateIdToKey = true;
            metaData.OldId = originId;
            MetaDataServiceHelper.Save(ctx, metaData);

            //更新版本信息
            MultiLangToolServiceHelper.UpdateMedadataVersion(ctx, originId, originVersion);
        }

    }
}
