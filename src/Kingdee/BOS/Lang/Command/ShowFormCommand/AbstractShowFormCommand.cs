using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.LangEntity;

namespace Kingdee.BOS.Lang.Command.ShowFormCommand
{
    /// <summary>
    /// Opens a tool form over the word grid of a translation view (its second entity), with the
    /// locale pair of the view.
    /// </summary>
    public abstract class AbstractShowFormCommand
    {
        protected abstract string FormId { get; }

        protected virtual void SetCustomParams(Dictionary<string, object> customParams, LangToolContext ctx)
        {
        }

        public void Show(IDynamicFormView view, LangToolContext ctx, Action<FormResult> callback)
        {
            DynamicFormShowParameter param = new DynamicFormShowParameter();
            param.FormId = FormId;
            param.OpenStyle.ShowType = ShowType.FloatTop;
            param.CustomParams.Add("TargetKey", view.BusinessInfo.Entrys[1].Key);
            param.CustomParams.Add("SourceLocaleId", ctx.SourceLocaleID);
            param.CustomParams.Add("DestLocaleId", ctx.DestLocaleID);
            SetCustomParams(param.CustomParams, ctx);
            view.ShowForm(param, callback);
        }
    }

    public class FindCommand : AbstractShowFormCommand
    {
        protected override string FormId => FormIdConst.BOS_LangFind;
    }

    public class ReplaceCommand : AbstractShowFormCommand
    {
        protected override string FormId => FormIdConst.BOS_LangReplace;
    }

    /// <summary>
    /// Opens the statistics of the view's word list, with the name of the scheme in use.
    /// </summary>
    public class StatCommand : AbstractShowFormCommand
    {
        public string SolutionName { get; set; }

        protected override string FormId => FormIdConst.BOS_LangStat;

        protected override void SetCustomParams(Dictionary<string, object> customParams, LangToolContext ctx)
        {
            customParams.Add("SolutionName", SolutionName);
        }
    }
}
