using Kingdee.BOS.Computing;
using System;

namespace Kingdee.BOS.Lang.Build.Core.Helper
{
    /// <summary>
    /// Builds and queries a language package of a data centre.
    /// </summary>
    public static class ProcessPackageServiceHelper
    {
        public static SimpleComputeTask BuildQuery(Context ctx, string packageId)
        {
            throw new NotImplementedException();
        }

        public static void JustBuildResourceSubmitAnsyc(Context ctx, Context dataCenterContext, string packageId, bool rebuild, string orderField)
        {
            throw new NotImplementedException();
        }
    }
}
