using Kingdee.BOS.Lang.LangEntity;
using System;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Log of a batch job of the translation tool.
    /// </summary>
    public class LogWriter
    {
        public static LogWriter NewInstance(string name)
        {
            throw new NotImplementedException();
        }

        public void WirteException(Exception ex, LangToolContext langContext, Context metaContext, string extra = null)
        {
            throw new NotImplementedException();
        }

        public void WriteLogText(string text)
        {
            throw new NotImplementedException();
        }
    }
}
