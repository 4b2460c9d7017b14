using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Submission of words to the word banks.
    /// </summary>
    public static class LangWordManageServiceHelper
    {
        public static bool CommitToCommonWordBank(Context ctx, List<DynamicObject> words, int resSourceType)
        {
            throw new NotImplementedException();
        }
    }
}
