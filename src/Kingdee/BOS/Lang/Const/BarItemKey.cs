/*
 * Upper-case keys of the translation toolbar items, compared with a clicked item's key.
 */
namespace Kingdee.BOS.Lang.Const
{
    /// <summary>
    /// Bar item keys of the translation containers, upper case because callers compare them
    /// with the upper-cased key of the clicked item.
    /// </summary>
    public static class BarItemKey
    {
        /// <summary>
        /// DbConst.BarItemKeyPerItemMap maps this key alone to a permission item.
        /// </summary>
        public const string TBSAVE = "TBSAVE";
        public const string TBDELETE = "TBDELETE";
        public const string TBREFRESH = "TBREFRESH";
        public const string TBCANCELTRAN = "TBCANCELTRAN";
        public const string TBAPPROVE = "TBAPPROVE";
        public const string TBSPLITAPPROVE = "TBSPLITAPPROVE";
        public const string TBUNAPPROVE = "TBUNAPPROVE";
        public const string TBINVALID = "TBINVALID";
        public const string TBSPLITINVALID = "TBSPLITINVALID";
        public const string TBEFFECTIVE = "TBEFFECTIVE";
        public const string TBFIND = "TBFIND";
        public const string TBSEARCH = "TBSEARCH";
        public const string TBREPLACE = "TBREPLACE";
        public const string TBSTAT = "TBSTAT";
        public const string TBFILTER = "TBFILTER";
        public const string TBCWB = "TBCWB";
        public const string TBDWB = "TBDWB";
        public const string TBFROMCWB = "TBFROMCWB";
        public const string TBFROMDWB = "TBFROMDWB";
        public const string TBSYNCFROMTRANS = "TBSYNCFROMTRANS";
        public const string TBSAVESELECT = "TBSAVESELECT";
        public const string TBEXPORTMULTIDATA = "TBEXPORTMULTIDATA";
    }
}
