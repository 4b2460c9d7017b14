/*
 * Edit plug-in for domain word bank entries; it only sets the table the base bill edits to the
 * domain words table.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Const;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class DomainWordBankEditPlugIn : TransEditBillBase
    {
        public DomainWordBankEditPlugIn()
            : base()
        {
            TranTable = DbConst.ResDomainWordsTable;
        }
    }
}
