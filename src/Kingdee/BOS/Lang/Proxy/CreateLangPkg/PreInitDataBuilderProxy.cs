/*
 * Builds the preset-data part of a language package from every stored preset-data word, with no
 * filtering, and names each item by its table id.
 */
using Kingdee.BOS.Lang.Const;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: preset data, one file a registered table (key: field id and row).
    /// </summary>
    public class PreInitDataBuilderProxy : CreateLangPkgBaseProxy
    {
        public PreInitDataBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }

        protected override string PartFolder
        {
            get { return "InitData"; }
        }

        protected override IEnumerable<string[]> GetItems()
        {
            // Field id and word key are joined, so field FNAME with word key 1001 gives
            // "FNAME:1001", and equal word keys of different fields stay apart.
            return GetWords(DbConst.ResInitDataItemTran, "FTABLEID, FFIELDID, FSOURCEENTRYID").Select(w => Item(w["FTABLEID"], w["FFIELDID"] + ":" + w["FSOURCEENTRYID"], w));
        }
    }
}
