using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Settings of the language-package build.
    /// </summary>
    public static class ConfigUtil
    {
        private static readonly Dictionary<string, string> _subSysToPath = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Subsystem id → folder of its files in a language package; a subsystem not set here goes to the
        /// common folder ("02BD").
        /// </summary>
        public static Dictionary<string, string> SubSysToPath
        {
            get { return _subSysToPath; }
        }
    }
}
