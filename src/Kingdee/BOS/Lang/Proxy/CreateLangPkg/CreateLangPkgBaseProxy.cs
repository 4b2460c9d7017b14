/*
 * Writes one part of a language package. A subclass lists its words as file, key, source and
 * translation arrays. The base groups them by file on first use and writes each group as a text
 * file, counting files for progress. GetProcessAllCount and ProcessResourceExecute read the same
 * cached groups, so the total can be asked for before the run starts.
 */
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Builds one part of a language package for a data centre and locale pair, with progress: one
    /// file a group of words (lines "key TAB source TAB translation") under
    /// LangPackage/&lt;data centre&gt;/&lt;target locale&gt;/&lt;part folder&gt; in the data folder.
    /// </summary>
    public abstract class CreateLangPkgBaseProxy
    {
        protected Context _ctx;
        protected Context _dataCenterContext;
        protected int _sourceLocaleId;
        protected int _destLocaleId;
        private List<IGrouping<string, string[]>> _files;
        private int _curCount;

        protected CreateLangPkgBaseProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
        {
            this._ctx = ctx;
            this._dataCenterContext = dataCenterContext;
            this._sourceLocaleId = sourceLocaleId;
            this._destLocaleId = destLocaleId;
        }

        public bool Cancel { get; set; }

        /// <summary>Folder of the part in the package.</summary>
        protected abstract string PartFolder { get; }

        /// <summary>The part's words: file, key, source text, translation.</summary>
        protected abstract IEnumerable<string[]> GetItems();

        public static string GetPackagePath(string dataCenterId, int destLocaleId)
        {
            return PathUtils.GetPhysicalPath(Path.Combine("LangPackage", dataCenterId, destLocaleId.ToString()));
        }

        private List<IGrouping<string, string[]>> Files
        {
            // Built once from GetItems and reused, so store changes made after the first read are
            // not seen by this instance.
            get { return _files ?? (_files = GetItems().GroupBy(i => i[0]).ToList()); }
        }

        public virtual int GetProcessCurCount()
        {
            return _curCount;
        }

        public virtual int GetProcessAllCount()
        {
            return Files.Count;
        }

        public virtual void ProcessResourceExecute()
        {
            string folder = Path.Combine(GetPackagePath(_dataCenterContext.DBId, _destLocaleId), PartFolder);
            Directory.CreateDirectory(folder);
            foreach (var file in Files)
            {
                // Checked before each file. A cancel keeps the files already written and logs how
                // many of the total were done.
                if (Cancel)
                {
                    LogHelper.WriteLog(string.Format("{0} [{1}] {2}: cancelled after {3} of {4} files", GetType().Name, _dataCenterContext.DBId, _destLocaleId, _curCount, Files.Count));
                    return;
                }
                // Each character not allowed in a file name becomes an underscore, e.g. the key
                // "A/B" gives the file "A_B.txt".
                string name = new string(file.Key.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
                // Skip(1) drops the file name, leaving key, source and translation. WriteAllLines
                // replaces any file of that name left by an earlier build.
                File.WriteAllLines(Path.Combine(folder, name + ".txt"), file.Select(i => string.Join("\t", i.Skip(1).Select(Escape))));
                _curCount++;
            }
            LogHelper.WriteLog(string.Format("{0} [{1}] {2}: {3} files", GetType().Name, _dataCenterContext.DBId, _destLocaleId, _curCount));
        }

        private static string Escape(string value)
        {
            // Backslash is escaped first so the later escapes are not doubled. A tab becomes \t
            // and a backslash \\, keeping each word on one line with exactly two tab separators.
            return (value ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// The translated (or approved) valid words of the locale pair in a store, with the given
        /// columns first.
        /// </summary>
        protected DynamicObjectCollection GetWords(string table, string columns)
        {
            // Takes only rows in status B or C that are valid (A) and have a non-empty
            // translation. Ordering by the given columns then FID keeps each file's lines grouped
            // and in a stable order.
            return DBServiceHelper.ExecuteDynamicObject(_ctx, string.Format(@"select {0}, FSOURCEVALUE, FDESTVALUE from {1} where FSOURCELOCALEID = @S and FDESTLOCALEID = @D
                and FDOCUMENTSTATUS in ('B', 'C') and FINVALIDESTATUS = 'A' and isnull(FDESTVALUE, '') <> '' order by {0}, FID", columns, table), null, null, CommandType.Text,
                new SqlParam("@S", KDDbType.Int32, _sourceLocaleId), new SqlParam("@D", KDDbType.Int32, _destLocaleId));
        }

        protected static string[] Item(object file, object key, DynamicObject word)
        {
            // Convert.ToString turns null into an empty string, so a missing key or text gives an
            // empty field, not an error.
            return new[] { Convert.ToString(file), Convert.ToString(key), Convert.ToString(word["FSOURCEVALUE"]), Convert.ToString(word["FDESTVALUE"]) };
        }
    }
}
