using System;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.LangEntity
{
    /// <summary>
    /// One translatable text of a business object's metadata: the element property it comes from,
    /// its text in the source and destination locales, and the state of its stored translation.
    /// </summary>
    public class MetaDataMultiLangTransItem
    {
        /// <summary>
        /// Key of the word in the translation store (0 when the word is not stored yet).
        /// </summary>
        public int WordPK { get; set; }

        /// <summary>
        /// Key of the element whose text this is.
        /// </summary>
        public string ElementKey { get; set; }

        /// <summary>
        /// Names the text within its object: element type, element key and property.
        /// </summary>
        public string ItemKey
        {
            get { return TypeName + "." + ElementKey + "." + PropertyName; }
        }

        public string ObjectId { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Type name of the metadata element, e.g. "Form" for the form itself.
        /// </summary>
        public string TypeName { get; set; }

        public string PropertyName { get; set; }

        public string SourceValue { get; set; }

        public string DestValue { get; set; }

        public string InValidStatus { get; set; }

        public long InValiderId { get; set; }

        public DateTime? InValidDate { get; set; }

        public DateTime? SubmitDate { get; set; }

        /// <summary>
        /// True for the name of the form itself.
        /// </summary>
        public bool IsFormNameItem()
        {
            return StringUtils.EqualsIgnoreCase(TypeName, "Form") && StringUtils.EqualsIgnoreCase(PropertyName, "Name");
        }
    }
}
