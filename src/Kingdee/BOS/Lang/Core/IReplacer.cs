using System;
using System.Globalization;
using System.Text;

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
        /// The replacer for a locale id: case is folded by the rules of that locale; an unknown id
        /// (such as "0") folds case by the invariant rules.
        /// </summary>
        public static IReplacer GetReplacer(string localeId)
        {
            int lcid;
            CultureInfo culture = CultureInfo.InvariantCulture;
            try
            {
                if (int.TryParse(localeId, out lcid) && lcid > 0)
                    culture = CultureInfo.GetCultureInfo(lcid);
            }
            catch (CultureNotFoundException)
            {
            }
            return new TextReplacer(culture);
        }

        private class TextReplacer : IReplacer
        {
            private readonly CultureInfo _culture;

            public TextReplacer(CultureInfo culture)
            {
                _culture = culture;
            }

            // Upper-casing keeps the length of a text, so positions found in the folded text hold
            // in the original.
            private int IndexOf(string text, string search, int start, bool ignoreCase)
            {
                return ignoreCase ? text.ToUpper(_culture).IndexOf(search.ToUpper(_culture), start, StringComparison.Ordinal)
                    : text.IndexOf(search, start, StringComparison.Ordinal);
            }

            public bool IsMatch(string text, string search, bool ignoreCase)
            {
                return !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(search) && IndexOf(text, search, 0, ignoreCase) >= 0;
            }

            public string Replace(string text, string search, string replacement, bool ignoreCase)
            {
                if (!IsMatch(text, search, ignoreCase))
                    return text;
                StringBuilder result = new StringBuilder();
                int start = 0, found;
                while ((found = IndexOf(text, search, start, ignoreCase)) >= 0)
                {
                    result.Append(text, start, found - start).Append(replacement);
                    start = found + search.Length;
                }
                return result.Append(text, start, text.Length - start).ToString();
            }
        }
    }
}
