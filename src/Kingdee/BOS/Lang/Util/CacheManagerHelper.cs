using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Cached form metadata; callers copy it before changing it.
    /// </summary>
    public static class CacheManagerHelper
    {
        public static FormMetadata GetFormMetaData(Context ctx, string formId)
        {
            return FormMetaDataCache.GetCachedFormMetaData(ctx, formId);
        }
    }
}
