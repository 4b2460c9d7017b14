namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: code strings.
    /// </summary>
    public class CodeResBuilderProxy : CreateLangPkgBaseProxy
    {
        public CodeResBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }
    }
}
