/*
 * Empties the translation of any entry not in state "A" and returns it to untranslated. It clears
 * the modifier, approver and invalider with their dates. The constructor decides whether a history
 * row is added under the given collection key. Untranslated entries are refused with a localized
 * message.
 */
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Lang.Command.StateConvertCommand
{
    /// <summary>
    /// Clears the translation of translated entries and puts them back to untranslated ("A").
    /// </summary>
    public class CancelTranslateCommand : AbstractStateConvertCommand
    {
        private readonly bool _writeHistory;
        private readonly string _historyEntityKey;

        public CancelTranslateCommand(bool writeHistory, string historyEntityKey)
        {
            _writeHistory = writeHistory;
            _historyEntityKey = historyEntityKey;
        }

        public override string CommandName => "取消翻译";

        protected override string ConvertState(Context ctx, DynamicObject obj)
        {
            // Approved entries are not refused here, so they too lose their translation.
            if (GetText(obj, "DocumentStatus") == "A")
            {
                return ResManager.LoadKDString("取消翻译失败,未翻译的词条不能取消翻译!", "002073030013081", SubSystemType.GM);
            }
            obj["DestValue"] = "";
            obj["DocumentStatus"] = "A";
            obj["ModifierId_Id"] = 0;
            obj["ModifierId"] = null;
            obj["ModifyDate"] = null;
            obj["ApproverId_Id"] = 0;
            obj["ApproveDate"] = null;
            obj["InvaliderId_Id"] = 0;
            obj["InvalideDate"] = null;
            if (_writeHistory)
            {
                // AddHistory adds nothing when the key is empty or the entry has no such
                // collection.
                AddHistory(ctx, obj, _historyEntityKey, ResManager.LoadKDString("取消翻译!", "002073010000496", SubSystemType.GM));
            }
            return null;
        }
    }
}
