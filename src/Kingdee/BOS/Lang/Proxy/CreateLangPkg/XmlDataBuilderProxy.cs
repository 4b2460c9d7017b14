/*
 * Builds the XML part of a language package, stored under InitData/XML, from stored XML-object
 * words whose object still exists in the data centre under some registered model type.
 */
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: XML objects of the data centre, one file an object.
    /// </summary>
    public class XmlDataBuilderProxy : CreateLangPkgBaseProxy
    {
        public XmlDataBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }

        protected override string PartFolder
        {
            get { return System.IO.Path.Combine("InitData", "XML"); }
        }

        protected override IEnumerable<string[]> GetItems()
        {
            // Ids of all registered model types share one set. A type whose table lookup fails, or
            // a missing data-centre context, adds no ids.
            var objects = new HashSet<string>(LangToolUtil.GetModelTypeTables().Keys.SelectMany(m => LangPermissionServiceHelper.GetModelTypeAllObjsForDbs(_ctx, _dataCenterContext, m)));
            return GetWords(DbConst.ResXmlDataWordsTran, "FOBJECTID, FSOURCEENTRYID").Where(w => objects.Contains(Convert.ToString(w["FOBJECTID"])))
                .Select(w => Item(w["FOBJECTID"], w["FSOURCEENTRYID"], w));
        }
    }
}
