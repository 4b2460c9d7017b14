/*
 * Sets up the FSearchList grid as it is built. It turns on the filter row and adds one
 * group-summary entry that totals FDestValue with sum type 2, then lets the base builder create
 * the control.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn
{
	[Description("翻译工具搜索-构建插件")]
	public class LangSearchBuilderPlugIn : AbstractDynamicWebFormBuilderPlugIn
	{
		public override void CreateControl(CreateControlEventArgs e)
		{
			if (e.ControlAppearance.Key.EqualsIgnoreCase("FSearchList"))
			{
				e.Control["showFilterRow"] = true;
                var sumColumns = new JSONArray();
				sumColumns.Add(new JSONObject{ {"fieldKey","FDestValue"},
				{"sumType",2} 
				});
				// The sum column list is nested under the key groupSumColums, inside a one-element
				// groupColumnsInfo array.
				var groupColumnsInfo = new JSONArray();
				groupColumnsInfo.Add(new JSONObject {
					{ "groupSumColums",sumColumns }
				});
				e.Control["groupColumnsInfo"] = groupColumnsInfo;
			}
			base.CreateControl(e);
		}
	}
}
