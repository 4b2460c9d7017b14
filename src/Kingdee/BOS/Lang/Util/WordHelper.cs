using System.Text.RegularExpressions;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Word counts of texts: each ideograph, kana or hangul letter counts as a word, and so does
    /// each run of other letters or digits.
    /// </summary>
    public class WordHelper
    {
        private static readonly WordHelper _instance = new WordHelper();
        private static readonly Regex WordRegex = new Regex(@"[\u3040-\u30ff\u3400-\u4dbf\u4e00-\u9fff\uac00-\ud7af\uf900-\ufaff]|[\p{L}\p{N}_'-[\u3040-\u30ff\u3400-\u4dbf\u4e00-\u9fff\uac00-\ud7af\uf900-\ufaff]]+");

        public static WordHelper Instance
        {
            get { return _instance; }
        }

        public int ComputeWordsCount(string text, int localeId)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            return WordRegex.Matches(text).Count;
        }
    }
}
