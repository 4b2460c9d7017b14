using System;

namespace Kingdee.BOS.Lang.Build.Core
{
    /// <summary>
    /// Character tests used when building language packages.
    /// </summary>
    public static class StringLibUtil
    {
        public static bool HasChineseLetter(string text, bool ignoreSymbol)
        {
            throw new NotImplementedException();
        }
    }
}
