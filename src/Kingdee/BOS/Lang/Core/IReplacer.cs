using System;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Lang.Core
{
    /// <summary>
    /// Finds and replaces text in translations of one locale.
    /// </summary>
    public interface IReplacer
    {
        bool IsMatch(string text, string search, bool ignoreCase);

        string Replace(string text, string search, string replacement, bool ignoreCase);
    }

    public static class ReplacerFactory
    {
        /// <summary>
        /// The replacer for a locale id; every locale compares plain text the same way.
        /// </summary>
        public static IReplacer GetReplacer(string localeId)
        {
            return new TextReplacer();
        }

        private class TextReplacer : IReplacer
        {
            public bool IsMatch(string text, string search, bool ignoreCase)
            {
                if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search))
                    return false;
                return text.IndexOf(search, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture) >= 0;
            }

            public string Replace(string text, string search, string replacement, bool ignoreCase)
            {
                if (!IsMatch(text, search, ignoreCase))
                    return text;
                return Regex.Replace(text, Regex.Escape(search), (replacement ?? "").Replace("$", "$$"), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            }
        }
    }
}
