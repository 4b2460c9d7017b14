/*
 * Supplies the code-string part of a language package. It reads translated code strings of the
 * locale pair from the text translation store and writes one file per subsystem under
 * ResourceFile, keyed by the resource file id.
 */
using Kingdee.BOS.Lang.Const;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: code strings, one resource file a subsystem (key: the resource key).
    /// </summary>
    public class CodeResBuilderProxy : CreateLangPkgBaseProxy
    {
        public CodeResBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }

        protected override string PartFolder
        {
            get { return "ResourceFile"; }
        }

        protected override IEnumerable<string[]> GetItems()
        {
            // A word whose subsystem value is null is written to the file named OTHER.
            return GetWords(DbConst.ResTextTranTable, "FSUBSYSID, FRESFILEID").Select(w => Item(w["FSUBSYSID"] ?? "OTHER", w["FRESFILEID"], w));
        }
    }
}
