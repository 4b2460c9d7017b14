/*
 * Moves entries between translated ("B") and approved ("C"). ApproveCommand records the approver
 * and date, and UnApproveCommand clears them. An entry in the wrong state gets a reason string
 * back, and the base Execute saves only the changed entries.
 */
using System;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Lang.Command.StateConvertCommand
{
    /// <summary>
    /// Approves translated ("B"), valid entries.
    /// </summary>
    public class ApproveCommand : AbstractStateConvertCommand
    {
        public override string CommandName => "审核";

        protected override string ConvertState(Context ctx, DynamicObject obj)
        {
            // Only translated entries qualify; forbidden ones are refused even when translated.
            if (GetText(obj, "DocumentStatus") != "B" || GetText(obj, "InvalideStatus") == BillStatus.Forbid)
            {
                return "只有已翻译且未失效的词条才能审核!";
            }
            obj["DocumentStatus"] = BillStatus.Approved;
            obj["ApproverId_Id"] = ctx.UserId;
            obj["ApproveDate"] = DateTime.Now;
            return null;
        }
    }

    /// <summary>
    /// Puts approved entries back to translated ("B").
    /// </summary>
    public class UnApproveCommand : AbstractStateConvertCommand
    {
        public override string CommandName => "反审核";

        protected override string ConvertState(Context ctx, DynamicObject obj)
        {
            if (GetText(obj, "DocumentStatus") != BillStatus.Approved)
            {
                return "只有已审核的词条才能反审核!";
            }
            obj["DocumentStatus"] = "B";
            // Approver is reset to 0 and date to null, as for a never-approved entry.
            obj["ApproverId_Id"] = 0;
            obj["ApproveDate"] = null;
            return null;
        }
    }
}
