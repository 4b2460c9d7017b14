using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// The form metadata whose words a metadata proxy translates.
    /// </summary>
    public class MultiLangMetaData
    {
        public FormMetadata MetaData { get; set; }
    }

    /// <summary>
    /// The XML object whose words an XML proxy translates.
    /// </summary>
    public class MultiLangXmlData
    {
        public AbstractBusinessMetadata XmlData { get; set; }
    }
}
