using Kingdee.BOS.Lang.Build.Core.Helper;

namespace Kingdee.BOS.Lang.ServiceFacade.KDServiceClient
{
    /// <summary>
    /// Client of the language-package build service.
    /// </summary>
    public class ProcessLangPackageServiceProxy
    {
        /// <summary>Cancels the running build of the data centre's package.</summary>
        public void BuildCancel(Context ctx, string packageId)
        {
            ProcessPackageServiceHelper.Cancel(ctx, packageId);
        }
    }
}
