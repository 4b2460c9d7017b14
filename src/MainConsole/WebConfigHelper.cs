/*
 * Static web-site helpers: the login URL comes from RequestUtils, the site ID is read once from
 * App_Data\SiteInfo.xml and cached in a static field, and the upgrade plug-in list holds whatever
 * named type can be resolved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn.MainConsole
{
    internal static class WebConfigHelper
    {
        /// <summary>
        /// 取登录URL
        /// </summary>
        /// <returns></returns>
        internal static string GetLoginUrl()
        {
            return RequestUtils.GetLoginUrl();
        }

        static string curSiteId = null;

        /// <summary>
        /// 获取当前站点ID
        /// </summary>
        internal static string CurrentSiteId
        {
            get
            {
                // The first read loads the file under a lock on the class type, and later reads
                // return the cached value without locking.
                if (curSiteId == null)
                {
                    lock (typeof(WebConfigHelper))
                    {
                        try
                        {
                            var SiteInfoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data\\SiteInfo.xml");
                            var doc = new XmlDocument();
                            doc.Load(SiteInfoPath);
                            // Selects the Id child of the document's root element, whatever the
                            // root is named.
                            var element = doc.SelectSingleNode("/" + doc.DocumentElement.Name + "/Id");

                            curSiteId = element.InnerText;
                        }
                        catch (Exception ex)
                        {
                            // Any failure, such as a missing file or a missing Id element, caches
                            // a fixed default ID and logs the error, so the file is not read
                            // again.
                            curSiteId = "K3Cloud";
                            Logger.Error("", "Fail to read Site ID" + ex.Message, ex);
                        }
                    }
                }
                return curSiteId;
            }
        }

        /// <summary>
        /// 获取升级插件
        /// </summary>
        /// <returns></returns>
        internal static Type[] GetUpgradePlugIns()
        {
            List<Type> typeList = new List<Type>();
            // Type.GetType returns null when the type or its assembly cannot be found, so the
            // result holds either this one type or nothing.
            Type UpgradeType = Type.GetType("Kingdee.BOS.Bussiness.UpgradePlugIn.UpdateIntegrationValidation,Kingdee.BOS.Bussiness.UpgradePlugIn");
            if (UpgradeType != null)
                typeList.Add(UpgradeType);
            return typeList.ToArray();
        }
    }
}
