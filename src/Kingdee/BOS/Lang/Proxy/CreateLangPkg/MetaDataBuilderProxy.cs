/*
 * Builds the metadata part of a language package from stored form and view words, keeping only
 * words whose object is still a form or view of the data centre.
 */
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: forms and views of the data centre, one file an object.
    /// </summary>
    public class MetaDataBuilderProxy : CreateLangPkgBaseProxy
    {
        public MetaDataBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }

        protected override string PartFolder
        {
            get { return "MetaData"; }
        }

        protected override IEnumerable<string[]> GetItems()
        {
            // Ids come from the data centre's own context. The union merges form and view ids, and
            // the set makes each lookup cheap.
            var objects = new HashSet<string>(DBServiceHelper.ExecuteDynamicObject(_dataCenterContext, "select FID from T_META_OBJECTTYPE union select FID from T_META_OBJECTTYPEVIEW")
                .Select(r => Convert.ToString(r["FID"])));
            // Objects removed from the data centre drop out here.
            return GetWords(DbConst.ResMetadataWordsTran, "FOBJECTID, FSOURCEENTRYID").Where(w => objects.Contains(Convert.ToString(w["FOBJECTID"])))
                .Select(w => Item(w["FOBJECTID"], w["FSOURCEENTRYID"], w));
        }
    }
}
