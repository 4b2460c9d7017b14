namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Language-package part: XML objects.
    /// </summary>
    public class XmlDataBuilderProxy : CreateLangPkgBaseProxy
    {
        public XmlDataBuilderProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
            : base(ctx, dataCenterContext, sourceLocaleId, destLocaleId)
        {
        }
    }
}
