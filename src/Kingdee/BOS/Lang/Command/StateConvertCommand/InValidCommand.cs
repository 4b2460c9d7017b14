/*
 * Switches InvalideStatus between forbidden ("B") and valid ("A"). InValidCommand records who
 * forbade the entry and when, and ValidCommand clears both. Each refuses entries already in the
 * target state. The resource kind is only stored in ResSourceType and does not affect the
 * conversion.
 */
using System;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Lang.Command.StateConvertCommand
{
    /// <summary>
    /// Forbids entries of the given kind (InvalideStatus "B").
    /// </summary>
    public class InValidCommand : AbstractStateConvertCommand
    {
        public InValidCommand(LangEnums.ResSourceType resSourceType)
        {
            ResSourceType = resSourceType;
        }

        public LangEnums.ResSourceType ResSourceType { get; private set; }

        public override string CommandName => "禁用";

        protected override string ConvertState(Context ctx, DynamicObject obj)
        {
            // Forbidding works on any DocumentStatus; only an already forbidden entry is refused.
            if (GetText(obj, "InvalideStatus") == BillStatus.Forbid)
            {
                return "词条已失效!";
            }
            obj["InvalideStatus"] = BillStatus.Forbid;
            obj["InvaliderId_Id"] = ctx.UserId;
            obj["InvalideDate"] = DateTime.Now;
            return null;
        }
    }

    /// <summary>
    /// Makes forbidden entries of the given kind valid again (InvalideStatus "A").
    /// </summary>
    public class ValidCommand : AbstractStateConvertCommand
    {
        public ValidCommand(LangEnums.ResSourceType resSourceType)
        {
            ResSourceType = resSourceType;
        }

        public LangEnums.ResSourceType ResSourceType { get; private set; }

        public override string CommandName => "生效";

        protected override string ConvertState(Context ctx, DynamicObject obj)
        {
            if (GetText(obj, "InvalideStatus") != BillStatus.Forbid)
            {
                return "只有已失效的词条才能生效!";
            }
            // Any status other than "B" counts as valid, so a non-forbidden entry is refused
            // rather than set again.
            obj["InvalideStatus"] = "A";
            obj["InvaliderId_Id"] = 0;
            obj["InvalideDate"] = null;
            return null;
        }
    }
}
