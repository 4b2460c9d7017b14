using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Runs a status command (translate, approve, invalidate ...) over word rows and reports back.
    /// </summary>
    public static class CommandExecuteProxy
    {
        /// <summary>
        /// onSuccess runs when at least one row changed; onResult lists every row's result when
        /// some were refused; onError gets the message of a failure that stopped the command.
        /// </summary>
        public static void ExecuteStateCommand(AbstractStateConvertCommand command, List<DynamicObject> rows, Context ctx,
            Action onSuccess, Action<string> onError, Action<IOperationResult> onResult)
        {
            OperationResult result = new OperationResult();
            List<DynamicObject> done;
            try
            {
                done = command.Execute(ctx, rows, (row, reason) => result.OperateResult.Add(InteractionHelper.GetFatalErrorResult(Convert.ToString(row["Id"]), Convert.ToString(row["SourceValue"]), reason)));
            }
            catch (Exception ex)
            {
                onError(ex.Message);
                return;
            }
            foreach (DynamicObject row in done)
            {
                result.OperateResult.Add(InteractionHelper.GetNormalResult(Convert.ToString(row["Id"]), Convert.ToString(row["SourceValue"]), command.CommandName + "成功!"));
            }
            result.IsSuccess = done.Count > 0;
            if (done.Count > 0)
                onSuccess();
            if (done.Count < rows.Count)
                onResult(result);
        }
    }
}
