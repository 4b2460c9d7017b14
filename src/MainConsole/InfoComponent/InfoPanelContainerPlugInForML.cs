/*
 * Builds the info panel from the fixed "ConsoleLayoutDefault" layout with "ForML", ignoring the
 * skin argument it is given.
 */
using Kingdee.BOS.Business.PlugIn.InfoComponent;
using Kingdee.BOS.JSON;
using System.ComponentModel;

namespace Kingdee.BOS.Lang.PlugIn.MainConsole.InfoComponent
{
    [Description("主控信息容器-多语言平台")]
    public class InfoPanelContainerPlugInForML : InfoPanelContainerPlugIn
    {
        protected override void BuildInfoPanel(JSONObject skin)
        {
            base.BuildInfoPanel("ConsoleLayoutDefault", "ForML");
        }
    }
}
