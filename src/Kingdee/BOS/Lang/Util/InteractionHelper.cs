using Kingdee.BOS.Core.DynamicForm;
using System;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Operation results of the translation commands and their display.
    /// </summary>
    public static class InteractionHelper
    {
        public static OperateResult GetNormalResult(string pkValue, string name, string message)
        {
            throw new NotImplementedException();
        }

        public static OperateResult GetFatalErrorResult(string pkValue, string name, string message)
        {
            throw new NotImplementedException();
        }

        public static void ShowOperationResult(IDynamicFormView view, IOperationResult result)
        {
            throw new NotImplementedException();
        }
    }
}
