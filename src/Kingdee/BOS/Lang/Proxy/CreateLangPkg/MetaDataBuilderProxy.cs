namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: form metadata.
    /// </summary>
    public class MetaDataBuilderProxy : CreateLangPkgBaseProxy
    {
        public MetaDataBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }
    }
}
