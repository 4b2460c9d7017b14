/*
 * Holds form ids as string constants, each equal to its own name, so callers can refer to a
 * constant rather than a literal. LangToolContext.ResSourceType switches on the list-form values
 * to tell the entry kind of a screen. The search objects load the record type of the bill forms
 * named here.
 */
namespace Kingdee.BOS.Lang
{
    /// <summary>
    /// Form ids of the translation tool's forms, and of the host forms it loads.
    /// </summary>
    public static class FormIdConst
    {
        public const string SEC_PermissionItem = "SEC_PermissionItem";
        public const string BOS_LangCommonWordsBill = "BOS_LangCommonWordsBill";
        public const string BOS_LangDomainWordsBill = "BOS_LangDomainWordsBill";
        public const string BOS_LangCodeStringTransBill = "BOS_LangCodeStringTransBill";
        public const string BOS_LangCodeStringTransContainer = "BOS_LangCodeStringTransContainer";
        public const string BOS_LangInitDataTransBill = "BOS_LangInitDataTransBill";
        /// <summary>
        /// LangToolContext gives both this form and BOS_LangViewTransBill the Metadata entry kind.
        /// </summary>
        public const string BOS_LangFormTransBill = "BOS_LangFormTransBill";
        public const string BOS_LangFormTransContainer = "BOS_LangFormTransContainer";
        public const string BOS_LangViewTransBill = "BOS_LangViewTransBill";
        public const string BOS_LangXmlTransBill = "BOS_LangXmlTransBill";
        public const string BOS_LangFormMenuTran = "BOS_LangFormMenuTran";
        public const string BOS_LangReplace = "BOS_LangReplace";
        public const string BOS_LangFind = "BOS_LangFind";
        public const string BOS_LangSearch = "BOS_LangSearch";
        public const string BOS_LangStat = "BOS_LangStat";
        public const string BOS_LangFilter = "BOS_LangFilter";
        public const string BOS_LangTranSolution = "BOS_LangTranSolution";
    }
}
