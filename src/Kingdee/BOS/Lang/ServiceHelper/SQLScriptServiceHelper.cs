using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Metadata of a business object as XML per locale.
    /// </summary>
    public static class SQLScriptServiceHelper
    {
        /// <summary>
        /// For each locale ("metaData" + LCID), an XML document of the object's texts in that locale:
        /// one Text element per element text (type, key, property).
        /// </summary>
        public static Dictionary<string, string> GetBusinessObjectMetaData(Context metaCtx, string formId, int[] localeIds)
        {
            var meta = MetaDataServiceHelper.Load(metaCtx, formId, false);
            var texts = MultiLangWordProxyBase.GetTexts(meta);
            return localeIds.ToDictionary(lcid => "metaData" + lcid, lcid =>
            {
                var doc = new XDocument(new XDeclaration("1.0", "utf-16", null), new XElement("MetaData", new XAttribute("Id", meta.Id), new XAttribute("LocaleId", lcid),
                    texts.Values.Where(t => t.Item2[lcid] != null).Select(t => new XElement("Text", new XAttribute("Type", t.Item1.TypeName),
                        new XAttribute("Key", t.Item1.ElementKey), new XAttribute("Property", t.Item1.PropertyName), t.Item2[lcid]))));
                return doc.Declaration + "\n" + doc;
            });
        }
    }
}
