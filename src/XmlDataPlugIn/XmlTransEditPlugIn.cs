/*
 * Edit form plug-in for word translations that points its base at the word-translation table and
 * reacts only to save, notifying a parent view after a successful save.
 */
using System;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.BasePlugIn;

namespace Kingdee.BOS.Lang.PlugIn.XmlDataPlugIn
{
    /// <summary>
    /// 文字翻译界面
    /// </summary>
    public class XmlTransEditPlugIn : TransEditBillBase
    {
        /// <summary>
        /// Sets TranTable when the plug-in is built, so the table name is in place before any form
        /// event runs.
        /// </summary>
        public XmlTransEditPlugIn()
        {
            //文字转译翻译表名
            this.TranTable = "t_bas_resxmldatawordstran";
        }


        /// <summary>
        /// 操作执行后操作
        /// </summary>
        /// <param name="e"></param>
        public override void AfterDoOperation(AfterDoOperationEventArgs e)
        {
            base.AfterDoOperation(e);
            // ToUpper makes the match case-insensitive, so "save" and "Save" both reach the SAVE
            // case.
            switch (e.Operation.Operation.ToUpper())
            {
                // The parent is told only if the save succeeded and the parent implements
                // IDynamicFormViewService; otherwise nothing happens.
                case "SAVE":
                    //如果从上页面来，则通知上页面更新数据
                    if (e.ExecuteResult && this.View.ParentFormView != null && this.View.ParentFormView is IDynamicFormViewService)
                    {
                        (this.View.ParentFormView as IDynamicFormViewService).CustomEvents(this.View.PageId, "EditSave", null);//联查平台的通知事件
                        this.View.SendDynamicFormAction(this.View.ParentFormView);//通知界面刷新
                    }
                    break;
            }
        }
    }
}
