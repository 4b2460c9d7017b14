namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: preset data.
    /// </summary>
    public class PreInitDataBuilderProxy : CreateLangPkgBaseProxy
    {
        public PreInitDataBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }
    }
}
