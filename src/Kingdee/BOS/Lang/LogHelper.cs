using System;

namespace Kingdee.BOS.Lang
{
    /// <summary>
    /// The log of a language-package build.
    /// </summary>
    public static class LogHelper
    {
        public static void InitInstance()
        {
            throw new NotImplementedException();
        }
    }
}
