/*
 * Builds the per-entry operation results of the translation commands, marked as success or
 * failure, and hands a result's entries to the view with the "BOS_ListBatchTips" key for display.
 */
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Operation results of the translation commands and their display.
    /// </summary>
    public static class InteractionHelper
    {
        /// <summary>
        /// A success entry, with SuccessStatus true and a normal message type.
        /// </summary>
        public static OperateResult GetNormalResult(string pkValue, string name, string message)
        {
            return new OperateResult { PKValue = pkValue, Name = name, Message = message, SuccessStatus = true, MessageType = MessageType.Normal };
        }

        /// <summary>
        /// A failure entry, with SuccessStatus false and a fatal-error message type.
        /// </summary>
        public static OperateResult GetFatalErrorResult(string pkValue, string name, string message)
        {
            return new OperateResult { PKValue = pkValue, Name = name, Message = message, SuccessStatus = false, MessageType = MessageType.FatalError };
        }

        /// <summary>
        /// Lists the result of each entry.
        /// </summary>
        public static void ShowOperationResult(IDynamicFormView view, IOperationResult result)
        {
            view.ShowOperateResult(result.OperateResult, "BOS_ListBatchTips");
        }
    }
}
