using Kingdee.BOS.Lang.Util;
using System.IO;

namespace Kingdee.BOS.Lang
{
    /// <summary>
    /// The log of a language-package build (Log/LangPackage.log under the data folder).
    /// </summary>
    public static class LogHelper
    {
        private static LogWriter Writer
        {
            get { return LogWriter.NewInstance("LangPackage"); }
        }

        /// <summary>Starts a new build log.</summary>
        public static void InitInstance()
        {
            if (File.Exists(Writer.FileName))
            {
                File.Delete(Writer.FileName);
            }
        }

        public static void WriteLog(string text)
        {
            Writer.WriteLogText(text);
        }
    }
}
