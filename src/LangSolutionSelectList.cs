using System;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.ComponentModel;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Lang.PlugIn
{
	[Description("翻译方案选用列表插件")]
	public class LangSolutionSelectList : AbstractListPlugIn
	{
        public override void PrepareFilterParameter(FilterArgs e)
        {
            base.PrepareFilterParameter(e);
            string filterString = "";
            // Appending to an empty filter with " AND " would produce invalid syntax, so the user
            // condition stands alone in that case.
            if (string.IsNullOrWhiteSpace(e.FilterString))
            {
                filterString = string.Format(" FTRANSLATOR = {0}", this.Context.UserId);
            }
            else
            {
                // The user condition is always added, so the list shows only the current user's
                // selections whatever filter was chosen; the chosen filter is kept whole in brackets.
                filterString = "(" + e.FilterString + ") AND " + string.Format(" FTRANSLATOR = {0}", this.Context.UserId);
            }
            e.AppendQueryFilter(filterString);
        }

        public override void PreOpenForm(PreOpenFormEventArgs e)
        {
            base.PreOpenForm(e);
            //判断当前数据中心是否启用多语言
            if (e.Context.UseLanguages.Count <= 1)
            {
                e.CancelMessage = ResManager.LoadKDString("当前数据中心未启用多语言！",
                    "002014030024516", SubSystemType.BOS, new object[0]);
                e.Cancel = true;
            }
        }
    }
}
