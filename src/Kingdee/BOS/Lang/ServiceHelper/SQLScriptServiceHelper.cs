using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Metadata of a business object as XML per locale.
    /// </summary>
    public static class SQLScriptServiceHelper
    {
        public static Dictionary<string, string> GetBusinessObjectMetaData(Context metaCtx, string formId, int[] localeIds)
        {
            throw new NotImplementedException();
        }
    }
}
