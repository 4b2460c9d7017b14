using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Settings of the language-package build.
    /// </summary>
    public static class ConfigUtil
    {
        public static Dictionary<string, string> SubSysToPath
        {
            get { throw new NotImplementedException(); }
        }
    }
}
