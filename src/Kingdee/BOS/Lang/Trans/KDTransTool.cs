using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.Lang.Trans
{
    /// <summary>
    /// Simplified to traditional Chinese conversion, and the model types whose objects are translated.
    /// </summary>
    public static class KDTransTool
    {
        private static Dictionary<int, Dictionary<string, string>> _charLibs = new Dictionary<int, Dictionary<string, string>>();

        /// <summary>
        /// Model-type ids of translatable objects, comma-separated for an SQL "in" list: bill,
        /// dynamic form, base data, system parameter, flex, report, alert object, mobile, universal report.
        /// </summary>
        public static string GetModelTypeIdsFilter()
        {
            return "100,400,500,220,800,900,1300,1400,1600";
        }

        /// <summary>
        /// Loads the word and character map (simplified → traditional) for the target locale.
        /// </summary>
        public static void InitInstance(Dictionary<string, string> charLib, int destLocaleId)
        {
            lock (_charLibs)
            {
                _charLibs[destLocaleId] = charLib;
            }
        }

        /// <summary>
        /// Converts the text with the map of the target locale, longest word first.
        /// </summary>
        public static string S2T(string text, int destLocaleId)
        {
            Dictionary<string, string> charLib;
            lock (_charLibs)
            {
                if (!_charLibs.TryGetValue(destLocaleId, out charLib))
                {
                    throw new InvalidOperationException(string.Format("No character library loaded for locale {0}.", destLocaleId));
                }
            }
            if (string.IsNullOrEmpty(text) || charLib.Count == 0)
            {
                return text;
            }
            int maxLength = charLib.Keys.Max(k => k.Length);
            StringBuilder sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                int length = Math.Min(maxLength, text.Length - i);
                string value = null;
                for (; length > 0; length--)
                {
                    if (charLib.TryGetValue(text.Substring(i, length), out value))
                    {
                        break;
                    }
                }
                if (length == 0)
                {
                    sb.Append(text[i]);
                    i++;
                }
                else
                {
                    sb.Append(value);
                    i += length;
                }
            }
            return sb.ToString();
        }
    }
}
