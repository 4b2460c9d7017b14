/*
 * Edit plug-in for code-string translations; its only change is pointing the base bill at the
 * resource-text translation table.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Const;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class CodeStringTransEditPlugIn : TransEditBillBase
    {
        public CodeStringTransEditPlugIn()
            : base()
        {
            TranTable = DbConst.ResTextTranTable;
        }
    }
}
