using Kingdee.BOS.Core.Metadata;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper.Report
{
    /// <summary>
    /// Choices of the word statistics report's filter.
    /// </summary>
    public static class LangWordReportFilterServiceHelper
    {
        public static List<EnumItem> GetTopClassNames(Context ctx)
        {
            throw new NotImplementedException();
        }
    }
}
