using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Automatic translation of simplified Chinese words into traditional Chinese.
    /// </summary>
    public static class MulLangTranServiceHelper
    {
        public static int AutoTransToCHT(Context ctx, bool overwrite, int destLocaleId)
        {
            throw new NotImplementedException();
        }
    }
}
