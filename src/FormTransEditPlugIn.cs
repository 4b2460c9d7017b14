/*
 * Form plug-in for editing translations: it sets the translation table to the metadata-words
 * table, and after a successful SAVE it raises an "EditSave" custom event on its parent view and
 * sends the pending actions to that parent.
 */
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Lang.Util;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class FormTransEditPlugIn : TransEditBillBase
    {

        public FormTransEditPlugIn()
            : base()
        {
            TranTable = DbConst.ResMetadataWordsTran;
        }

        public override void AfterDoOperation(BOS.Core.DynamicForm.PlugIn.Args.AfterDoOperationEventArgs e)
        {
            base.AfterDoOperation(e);

            string opCode = e.Operation.Operation.ToUpper();
            switch (opCode)
            {
                case "SAVE":
                    // The parent is notified only when the save succeeded and a parent view exists
                    // that implements IDynamicFormViewService; SendDynamicFormAction then pushes
                    // the queued changes to the parent's client.
                    if (e.ExecuteResult && View.ParentFormView != null && View.ParentFormView is BOS.Core.DynamicForm.IDynamicFormViewService)
                    {
                        (View.ParentFormView  as BOS.Core.DynamicForm.IDynamicFormViewService).CustomEvents(View.PageId, "EditSave", null);
                        View.SendDynamicFormAction(View.ParentFormView);
                    }
                    break;
            }
        }
    }
}
