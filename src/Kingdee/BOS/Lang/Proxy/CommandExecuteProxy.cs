using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.Command.StateConvertCommand;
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
        public static void ExecuteStateCommand(AbstractStateConvertCommand command, List<DynamicObject> rows, Context ctx,
            Action onSuccess, Action<string> onError, Action<IOperationResult> onResult)
        {
            throw new NotImplementedException();
        }
    }
}
