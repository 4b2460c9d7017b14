/*
 * Appends timestamped lines to one log file per name, at the path PathUtils resolves from "Log"
 * and the name plus ".log". WirteException formats an exception with the form id, data-centre id
 * and source and destination locales, then passes the text to WriteLogText. A static lock
 * serialises appends from every instance, and the folder is created if it is missing before each
 * write.
 */
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Util;
using System;
using System.IO;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Log of a batch job of the translation tool: the file Log/&lt;name&gt;.log under the data folder.
    /// </summary>
    public class LogWriter
    {
        private static readonly object Sync = new object();

        public string FileName { get; private set; }

        public static LogWriter NewInstance(string name)
        {
            return new LogWriter { FileName = PathUtils.GetPhysicalPath("Log", name + ".log") };
        }

        public void WirteException(Exception ex, LangToolContext langContext, Context metaContext, string extra = null)
        {
            // A null context or extra leaves its fields empty: with both contexts null and no
            // extra, the text is " [] ->: " followed by ex.ToString().
            WriteLogText(string.Format("{0} [{1}] {2}->{3}: {4}{5}", langContext == null ? "" : langContext.FormID, metaContext == null ? "" : metaContext.DBId,
                langContext == null ? "" : langContext.SourceLocaleID, langContext == null ? "" : langContext.DestLocaleID, ex.ToString(), extra == null ? "" : " " + extra));
        }

        public void WriteLogText(string text)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                File.AppendAllText(FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }
}
