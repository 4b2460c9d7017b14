using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Const
{
    /// <summary>
    /// Tables of the translation store and fixed maps over them.
    /// </summary>
    public static class DbConst
    {
        public const string ResCommonWordsTable = "t_bas_rescommonwords";
        public const string ResDomainWordsTable = "t_bas_resdomainwords";
        public const string ResTextTranTable = "t_bas_restexttran";
        public const string ResInitDataItemTran = "t_bas_resinitdataitemtran";
        public const string ResMetadataWordsTran = "t_bas_resmetadatawordstran";
        public const string ResXmlDataWordsTran = "t_bas_resxmldatawordstran";

        /// <summary>
        /// Translated status of each form or view, and of each XML object.
        /// </summary>
        public const string ResMetadataIndex = "t_bas_resmetadataindex";
        public const string ResXmlDataIndex = "t_bas_resxmldataindex";

        /// <summary>
        /// Longest translated form name that the name column takes.
        /// </summary>
        public const int MetadataNameMaxLang = 80;

        /// <summary>
        /// Code-string subsystem id to the top class its words are filed under in the domain word
        /// bank; subsystems without an entry use "OTHER". The subsystems' own top classes are added
        /// as the code-string subsystems are read (MultiLangToolServiceHelper.GetCodeStringSubSystemData).
        /// </summary>
        public static readonly Dictionary<string, string> TopClassID = new Dictionary<string, string>
        {
            { "OTHER", "OTHER" }
        };

        /// <summary>
        /// Bar item key to the id of the permission item that allows it.
        /// </summary>
        public static readonly Dictionary<string, string> BarItemKeyPerItemMap = new Dictionary<string, string>
        {
            { BarItemKey.TBSAVE, "LangTranSave" }
        };
    }
}
