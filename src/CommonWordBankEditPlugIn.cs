/*
 * Edit plug-in for common word bank entries; it only sets the table the base bill edits to the
 * common words table.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Const;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class CommonWordBankEditPlugIn : TransEditBillBase
    {
        public CommonWordBankEditPlugIn()
            : base()
        {
            TranTable = DbConst.ResCommonWordsTable;
        }
    }
}
