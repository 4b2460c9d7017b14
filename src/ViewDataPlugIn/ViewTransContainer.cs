/*
 * Works as the translation container for views. The list form is the view translation bill, and
 * the form being translated comes from TransTargetViewID when that parameter is given. Committing
 * to the common or domain word bank throws NotImplementedException, and the after-binding and
 * translated-status hooks do nothing. OnInitialize takes the metadata context from the parent
 * session and builds the two proxies.
 */
using Kingdee.BOS.Business.PlugIn;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn.ViewDataPlugIn
{
    /// <summary>
    /// 视图翻译容器插件
    /// </summary>
    public class ViewTransContainer : FormTransContainer
    {
        public ViewTransContainer() {
            LangContext.ListFormID = "BOS_LangViewTransBill";
        }


        protected override void CommitToCommonWordBank(List<DynamicObject> words) {
            throw new NotImplementedException("未实现！");
        }

        protected override void CommitToDomainWordBank(List<DynamicObject> words) {
            throw new NotImplementedException("未实现！");
        }

        protected override void AfterBindDataToGrid() {
        }

        protected override void OnInitialize() {
            if (CustomParameters.ContainsKey("TransTargetViewID")) {
                LangContext.FormID = CustomParameters["TransTargetViewID"].ToString();
            }
            if (View.ParentFormView != null) {
                // If the parent session has no MetaContext entry, TryGetValue leaves _metaContext
                // at its type's default.
                View.ParentFormView.Session.TryGetValue("MetaContext", out _metaContext);
            }
            wordBankProxy = new WordBankProxy(this.View);
            // Unlike TransTargetViewID, TransTargetFormID is read without a ContainsKey check, and
            // it selects the form whose view data the proxy handles.
            multiLangMetaDataProxy = new MultiLangViewDataProxy(this.Context, LangContext, MetaContext,CustomParameters["TransTargetFormID"].ToString());
        }

        protected override void UpdateTranslatedStatus() {
        }
    }
}
