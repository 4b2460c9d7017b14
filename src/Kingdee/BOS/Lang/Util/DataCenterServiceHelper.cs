using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Data centres known to the management centre.
    /// </summary>
    public static class DataCenterServiceHelper
    {
        /// <summary>
        /// All accessible data centres of the partner, industry and master categories, one per id.
        /// </summary>
        public static List<DataCenter> GetAllDataCenterList(string serverUrl = "")
        {
            Dictionary<string, DataCenter> dataCenters = new Dictionary<string, DataCenter>();
            Context.DataBaseCategory[] categories = new Context.DataBaseCategory[]
            {
                Context.DataBaseCategory.PartnerFramework, Context.DataBaseCategory.Industry, Context.DataBaseCategory.Master
            };
            foreach (Context.DataBaseCategory category in categories)
            {
                var list = DataCenterService.GetDataCentersFromMC(serverUrl, category, null);
                if (list != null)
                {
                    foreach (DataCenter dataCenter in list)
                    {
                        dataCenters[dataCenter.Id] = dataCenter;
                    }
                }
            }
            return dataCenters.Values.ToList();
        }
    }
}
