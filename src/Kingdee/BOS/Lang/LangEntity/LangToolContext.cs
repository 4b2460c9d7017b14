using Kingdee.BOS.Lang.Enum;

namespace Kingdee.BOS.Lang.LangEntity
{
    /// <summary>
    /// What a translation screen works on: the locale pair (LCID text), the bill form of one
    /// entry, and the list form whose records are the entries.
    /// </summary>
    public class LangToolContext
    {
        public string SourceLocaleID { get; set; }

        public string DestLocaleID { get; set; }

        public string FormID { get; set; }

        public string ListFormID { get; set; }

        /// <summary>
        /// The entry kind, given by the list form.
        /// </summary>
        public LangEnums.ResSourceType ResSourceType
        {
            get
            {
                switch (ListFormID)
                {
                    case FormIdConst.BOS_LangInitDataTransBill:
                        return LangEnums.ResSourceType.InitData;
                    case FormIdConst.BOS_LangFormTransBill:
                    case FormIdConst.BOS_LangViewTransBill:
                        return LangEnums.ResSourceType.Metadata;
                    case FormIdConst.BOS_LangCommonWordsBill:
                        return LangEnums.ResSourceType.CommonWord;
                    case FormIdConst.BOS_LangDomainWordsBill:
                        return LangEnums.ResSourceType.Domain;
                    case FormIdConst.BOS_LangXmlTransBill:
                        return LangEnums.ResSourceType.XmlItem;
                    default:
                        return LangEnums.ResSourceType.CodeString;
                }
            }
        }
    }
}
