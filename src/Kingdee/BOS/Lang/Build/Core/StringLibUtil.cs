using System.Linq;

namespace Kingdee.BOS.Lang.Build.Core
{
    /// <summary>
    /// Character tests used when building language packages.
    /// </summary>
    public static class StringLibUtil
    {
        /// <summary>
        /// Whether the text holds a Chinese ideograph; Chinese punctuation and full-width symbols count too
        /// unless ignoreSymbol.
        /// </summary>
        public static bool HasChineseLetter(string text, bool ignoreSymbol)
        {
            return !string.IsNullOrEmpty(text) && text.Any(c => c >= '\u4e00' && c <= '\u9fff' || c >= '\u3400' && c <= '\u4dbf' || c >= '\uf900' && c <= '\ufaff'
                || !ignoreSymbol && (c >= '\u3000' && c <= '\u303f' || c >= '\uff00' && c <= '\uffef'));
        }
    }
}
