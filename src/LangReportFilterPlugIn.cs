/*
 * On load, hides the FTab_P01 tab item of FTab, passing the name upper-cased, and selects FTab's
 * first tab.
 */
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using System;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class LangReportFilterPlugIn : AbstractCommonFilterPlugIn
    {
        public override void OnLoad(EventArgs e)
        {
            View.GetControl<TabControl>("FTab").HideTabItem("FTab_P01".ToUpper());
            View.GetControl<TabControl>("FTab").SelectedIndex = 0;
        }
    }
}
