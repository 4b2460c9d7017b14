using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Lang.PlugIn.MainConsole;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Data centres known to the management centre.
    /// </summary>
    public static class DataCenterServiceHelper
    {
        /// <summary>
        /// All accessible data centres, one per id; the menu page holds the lookup.
        /// </summary>
        public static List<DataCenter> GetAllDataCenterList(string serverUrl = "")
        {
            return MainSystemMenuForMultiLang.GetAllDataCenterList(serverUrl);
        }
    }
}
