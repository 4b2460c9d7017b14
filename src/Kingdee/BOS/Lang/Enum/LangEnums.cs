namespace Kingdee.BOS.Lang.Enum
{
    public static class LangEnums
    {
        /// <summary>
        /// Kind of a translation entry. The first values equal the type codes of the search
        /// results (0 code string ... 5 xml); upper-case names are aliases used by the exception
        /// check. The file kinds of exported resources start at 10, with the export aliases of
        /// the callers.
        /// </summary>
        public enum ResSourceType
        {
            CodeString = 0,
            BarCode = CodeString,
            InitData = 1,
            LIST = InitData,
            Metadata = 2,
            Form = Metadata,
            FORM = Metadata,
            EditMeta = Metadata,
            CommonWord = 3,
            Domain = 4,
            XmlItem = 5,
            ResBD = 10,
            BusinessProcessStep = ResBD,
            DataDBSQL = 11,
            InitDataRes = DataDBSQL,
            Dyform = 12,
            DEFINATION = Dyform
        }

        /// <summary>
        /// Locale ids; ZH_TW is the traditional Chinese target the tool converts into.
        /// </summary>
        public enum LocalLngEnum
        {
            ZH_CN = 2052,
            ZH_TW = 3076
        }

        /// <summary>
        /// Depth of a permission tree node; a deeper level has a larger number.
        /// </summary>
        public enum ResExpandToType
        {
            DbCenter = 1,
            TopClass = 2,
            SubSysDomain = 3,
            DataEntity = 4,
            Items = 5
        }
    }
}
