using System;

namespace Kingdee.BOS.Lang.ServiceFacade.KDServiceClient
{
    /// <summary>
    /// Client of the language-package build service.
    /// </summary>
    public class ProcessLangPackageServiceProxy
    {
        public void BuildCancel(Context ctx, string packageId)
        {
            throw new NotImplementedException();
        }
    }
}
