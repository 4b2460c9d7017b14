/*
 * Saves an entry's edited translation and derives its status from the text: "B" with the modifier
 * and date, or "A" with both cleared when blank. With history on, a row "old --> new" is added,
 * where the old text comes from the stored record.
 */
using System;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Lang.Command.StateConvertCommand
{
    /// <summary>
    /// Saves entries as translated ("B"), or as untranslated ("A") when the translation is
    /// blank. Approved or forbidden entries are refused.
    /// </summary>
    public class TranslateCommand : AbstractStateConvertCommand
    {
        private readonly bool _writeHistory;
        private readonly string _historyEntityKey;

        /// <summary>
        /// This constructor leaves history off, with no key.
        /// </summary>
        public TranslateCommand()
        {
        }

        public TranslateCommand(bool writeHistory, string historyEntityKey)
        {
            _writeHistory = writeHistory;
            _historyEntityKey = historyEntityKey;
        }

        public override string CommandName => "翻译";

        protected override string ConvertState(Context ctx, DynamicObject obj)
        {
            if (GetText(obj, "DocumentStatus") == BillStatus.Approved || GetText(obj, "InvalideStatus") == BillStatus.Forbid)
            {
                return ResManager.LoadKDString("审核或失效词条不允许修改!", "002073030013273", SubSystemType.BOS);
            }
            string dest = obj["DestValue"] == null ? "" : obj["DestValue"].ToString();
            // Whitespace counts as blank. For example, "  " sets status "A" and modifier 0.
            bool blank = string.IsNullOrWhiteSpace(dest);
            obj["DocumentStatus"] = blank ? "A" : "B";
            obj["ModifierId_Id"] = blank ? 0 : ctx.UserId;
            if (blank)
                obj["ModifierId"] = null;
            obj["ModifyDate"] = blank ? null : (object)DateTime.Now;
            if (_writeHistory)
            {
                // "old --> new", the old being the translation stored before the edit.
                DynamicObject stored = obj["Id"] == null ? null : BusinessDataServiceHelper.LoadSingle(ctx, obj["Id"], obj.DynamicObjectType);
                // The entry is loaded again, so the old text is the saved value, not the edited
                // one. An entry with a null Id gets "" as its old text.
                AddHistory(ctx, obj, _historyEntityKey, (stored == null ? "" : Convert.ToString(stored["DestValue"])) + " --> " + dest);
            }
            return null;
        }
    }
}
