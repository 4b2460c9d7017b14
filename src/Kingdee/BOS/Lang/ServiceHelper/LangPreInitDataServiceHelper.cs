/*
 * Manages preset-data tables for translation, in three stages. AddResTableAndResFieldToMl
 * registers a data centre's tables and their text columns in the tool's t_bas_restable and
 * t_bas_resfield. InsertInitWordItems then collects each registered column's distinct values as
 * words, and GetInitDataRootNode lists the registered columns as a tree. GetInsertSqls, the core,
 * turns approved translations into delete and insert statements that give each source-locale row a
 * target-locale copy. ExecuteInsertSqlList runs those statements, and GetTableInsertSqlList prints
 * them as a script with the values inlined. Registration and words are read through ctx, while
 * table structure and data come through metaCtx, so the two contexts must not be swapped.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Preset-data tables registered for translation and their words. The registration and the words are
    /// the tool's (ctx); the tables themselves are a data centre's (metaCtx), translated per row: a row of
    /// the source locale (FLOCALEID) gets a row of the target locale with its registered columns translated.
    /// </summary>
    public static class LangPreInitDataServiceHelper
    {
        /// <summary>
        /// Root "0" with a node "tableId-fieldId" ("TABLE(FIELD)") per registered column; only columns the data
        /// centre has (loadExistData) and only columns with words still to translate (includeNotFinished;
        /// forbidden words count only with includeInvalid).
        /// </summary>
        public static TreeNode GetInitDataRootNode(Context ctx, Context metaCtx, int sourceLocaleId, int destLocaleId, bool includeNotFinished, bool loadExistData, bool includeInvalid)
        {
            TreeNode root = new TreeNode { id = "0", parentid = "", text = "预置数据表", cls = "parentnode", children = new List<TreeNode>() };
            foreach (DynamicObject column in GetInitTableAndColumn(ctx))
            {
                string table = column["FTABLENAME"].ToString(), field = column["FFIELDNAME"].ToString();
                // With loadExistData, a column registered in the tool but missing from this data
                // centre's table gets no node, so the tree shows only what the data centre really
                // has.
                if (loadExistData && !DBServiceHelper.IsExistTableField(metaCtx, table, field)) continue;
                // Counts the column's words that are still in status 'A' (untranslated). Forbidden
                // words count only when @INV is 1, because the condition (@INV = 1 or
                // FINVALIDESTATUS = 'A') lets every validity through then. A count of zero drops
                // the node.
                if (includeNotFinished && Convert.ToInt32(DBServiceHelper.ExecuteDataSet(ctx, "select count(*) from (" + MulLangGetDataServiceHelper.InitDataSql
                    + " and i.FTABLEID = @T and i.FFIELDID = @F) w where FDOCUMENTSTATUS = 'A' and (@INV = 1 or FINVALIDESTATUS = 'A')", ColumnParams(column, sourceLocaleId, destLocaleId)
                    .Concat(new[] { new SqlParam("@INV", KDDbType.Int32, includeInvalid ? 1 : 0) }).ToArray()).Tables[0].Rows[0][0]) == 0) continue;
                root.children.Add(new TreeNode { id = column["FID"].ToString(), parentid = "0", text = table + "(" + field + ")", cls = "normalnode" });
            }
            return root;
        }

        /// <summary>
        /// The script that writes the table's target-locale rows (see ExecuteInsertSqlList), with the values written as literals.
        /// </summary>
        public static string GetTableInsertSqlList(Context ctx, Context metaCtx, string tableName, int sourceLocaleId, int destLocaleId)
        {
            // The pattern @P\d+\b takes each parameter name whole, so @P12 is replaced by the
            // value of @P12 and never read as @P1 followed by a 2. Each statement's own parameter
            // list supplies the value.
            return string.Concat(GetInsertSqls(ctx, metaCtx, tableName, sourceLocaleId, destLocaleId)
                .Select(s => Regex.Replace(s.Key, @"@P\d+\b", m => Literal(s.Value.First(p => p.Name == m.Value).Value)) + ";" + Environment.NewLine));
        }

        /// <summary>
        /// Writes, for each source-locale row of the table with a translated registered column, its target-locale
        /// row (replacing the old one): the row's values, the translations (untranslated columns keep the
        /// source text) and a new key. Returns the number of rows written.
        /// </summary>
        public static int ExecuteInsertSqlList(Context ctx, Context metaCtx, string tableName, int sourceLocaleId, int destLocaleId)
        {
            int rows = 0;
            foreach (KeyValuePair<string, List<SqlParam>> sql in GetInsertSqls(ctx, metaCtx, tableName, sourceLocaleId, destLocaleId))
            {
                int n = DBServiceHelper.Execute(metaCtx, sql.Key, sql.Value);
                // Only insert counts are added up, so the result is the number of target-locale
                // rows written and not the rows the preceding delete removed.
                if (sql.Key.StartsWith("insert")) rows += n;
            }
            return rows;
        }

        /// <summary>
        /// The statements, each with its values as parameters @P0, @P1, ...
        /// </summary>
        private static List<KeyValuePair<string, List<SqlParam>>> GetInsertSqls(Context ctx, Context metaCtx, string tableName, int sourceLocaleId, int destLocaleId)
        {
            List<KeyValuePair<string, List<SqlParam>>> sqls = new List<KeyValuePair<string, List<SqlParam>>>();
            DataTable columns = TableColumns(metaCtx, tableName);
            // A table without FLOCALEID has no per-locale rows to copy, so it yields no statements
            // at all.
            if (!columns.Rows.Cast<DataRow>().Any(c => IsLocale(c))) return sqls;
            // The map is column name, then source text, then translation; names are compared
            // ignoring case to match the table's column names. If two words of a column share a
            // source text, the one read last wins.
            Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            foreach (DynamicObject column in GetInitTableAndColumn(ctx).Where(c => StringComparer.OrdinalIgnoreCase.Equals(c["FTABLENAME"], tableName)))
            {
                Dictionary<string, string> map = translations[column["FFIELDNAME"].ToString()] = new Dictionary<string, string>();
                // Only words that are approved or further (status B or C), valid (A) and have a
                // non-empty translation are taken, so drafts never reach the data centre.
                foreach (DynamicObject word in DBServiceHelper.ExecuteDynamicObject(ctx, MulLangGetDataServiceHelper.InitDataSql + @" and i.FTABLEID = @T and i.FFIELDID = @F
and t.FDOCUMENTSTATUS in ('B', 'C') and t.FINVALIDESTATUS = 'A' and isnull(t.FDESTVALUE, '') <> ''", null, null, CommandType.Text, ColumnParams(column, sourceLocaleId, destLocaleId)))
                {
                    map[word["FSOURCEVALUE"].ToString()] = word["FDESTVALUE"].ToString();
                }
            }
            // The first column flagged as part of the primary key is the one given a new value;
            // when none is flagged, pk stays null and the plain insert form is used.
            string pk = columns.Rows.Cast<DataRow>().Where(c => Convert.ToInt32(c["pk"]) > 0).Select(c => c["name"].ToString()).FirstOrDefault();
            // Non-text, non-key columns (other than FLOCALEID) identify which target-locale row a
            // source row corresponds to; the delete below matches on them.
            List<string> keys = columns.Rows.Cast<DataRow>().Where(c => !IsLocale(c) && !IsText(c) && !StringComparer.OrdinalIgnoreCase.Equals(c["name"], pk)).Select(c => c["name"].ToString()).ToList();
            List<string> names = columns.Rows.Cast<DataRow>().Select(c => c["name"].ToString()).ToList();
            foreach (DynamicObject row in DBServiceHelper.ExecuteDynamicObject(metaCtx, "select * from " + tableName + " where FLOCALEID = @SRC", null, null, CommandType.Text,
                new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId)))
            {
                bool translated = false;
                List<SqlParam> ps = new List<SqlParam>();
                // Each value becomes a numbered parameter @P0, @P1, ... in the order added. The
                // delete and insert of a row share this one list, so their names never clash.
                Func<object, string> param = v =>
                {
                    ps.Add(new SqlParam("@P" + ps.Count, KDDbType.Object, v));
                    return ps[ps.Count - 1].Name;
                };
                // Example: columns FPKID (pk), FID, FLOCALEID and FNAME, with FNAME translated.
                // FID becomes @P0 (the row's value), FLOCALEID becomes @P1 (the destination
                // locale) and FNAME becomes @P2 (the translation). The delete then adds FID = @P3
                // and FLOCALEID = @P4, and the insert reads "insert into T (FPKID, FID, FLOCALEID,
                // FNAME) select isnull(max(FPKID), 0) + 1, @P0, @P1, @P2 from T".
                List<string> values = names.Select(n =>
                {
                    string dest;
                    // The new key is computed in the database from the table's current maximum
                    // plus one, which is why the pk form inserts through a select from the table
                    // itself; an empty table gives 1.
                    if (StringComparer.OrdinalIgnoreCase.Equals(n, pk)) return string.Format("isnull(max({0}), 0) + 1", pk);
                    if (n.Equals("FLOCALEID", StringComparison.OrdinalIgnoreCase)) return param(destLocaleId);
                    if (translations.ContainsKey(n) && row[n] != null && translations[n].TryGetValue(row[n].ToString(), out dest))
                    {
                        translated = true;
                        return param(dest);
                    }
                    return param(row[n]);
                }).ToList();
                // Rows where no registered column found a translation are skipped entirely, so
                // their target-locale row is left as it is.
                if (!translated) continue;
                // Without identifying columns there is nothing to match an old target row on, so
                // no delete is issued and the insert simply adds a row.
                if (keys.Count > 0)
                    sqls.Add(new KeyValuePair<string, List<SqlParam>>(string.Format("delete from {0} where {1} and FLOCALEID = {2}", tableName,
                        string.Join(" and ", keys.Select(k => k + (row[k] == null ? " is null" : " = " + param(row[k])))), param(destLocaleId)), ps));
                sqls.Add(new KeyValuePair<string, List<SqlParam>>(string.Format(pk == null ? "insert into {0} ({1}) values ({2})" : "insert into {0} ({1}) select {2} from {0}",
                    tableName, string.Join(", ", names), string.Join(", ", values)), ps));
            }
            return sqls;
        }

        private static string Literal(object value)
        {
            if (value == null) return "null";
            // Single quotes are doubled, so O'Neil becomes 'O''Neil'.
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            // Dates are written invariantly to the second, e.g. '2020-01-31 08:05:00', whatever
            // the server culture.
            if (value is DateTime) return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every registered column: FID ("tableId-fieldId"), FTABLEID, FTABLENAME, FFIELDNAME, FSUBSYSID.
        /// </summary>
        public static DynamicObjectCollection GetInitTableAndColumn(Context ctx)
        {
            return RegisteredColumns(ctx, "");
        }

        /// <summary>
        /// The registered column of the table, or null.
        /// </summary>
        public static DynamicObject GetInitTableAndColumn(Context ctx, string tableName, string fieldName)
        {
            return RegisteredColumns(ctx, " where t.FTABLENAME = @T collate nocase and f.FFIELDNAME = @F collate nocase",
                new SqlParam("@T", KDDbType.String, tableName), new SqlParam("@F", KDDbType.String, fieldName)).FirstOrDefault();
        }

        private static DynamicObjectCollection RegisteredColumns(Context ctx, string condition, params SqlParam[] ps)
        {
            return DBServiceHelper.ExecuteDynamicObject(ctx, @"select f.FID, f.FTABLEID, t.FTABLENAME, f.FFIELDNAME, t.FSUBSYSID from t_bas_resfield f
inner join t_bas_restable t on t.FTABLEID = f.FTABLEID" + condition + " order by t.FTABLENAME, f.FFIELDNAME", null, null, CommandType.Text, ps);
        }

        private static SqlParam[] ColumnParams(DynamicObject column, int sourceLocaleId, int destLocaleId)
        {
            int tableId, fieldId;
            // FID has the form tableId-fieldId, as listed by GetInitTableAndColumn, and is split
            // into the two ids used as @T and @F.
            MulLangGetDataServiceHelper.ParseNodeId(column["FID"].ToString(), out tableId, out fieldId);
            return new[]
            {
                new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId), new SqlParam("@DEST", KDDbType.Int32, destLocaleId),
                new SqlParam("@T", KDDbType.Int32, tableId), new SqlParam("@F", KDDbType.Int32, fieldId)
            };
        }

        /// <summary>
        /// Adds the column's distinct values of each locale in the data centre's table as words, when they are new.
        /// </summary>
        public static void InsertInitWordItems(Context ctx, Context metaCtx, DynamicObject tableColumn)
        {
            string table = tableColumn["FTABLENAME"].ToString(), field = tableColumn["FFIELDNAME"].ToString();
            // The column and FLOCALEID must both exist in the data centre's table; otherwise
            // nothing is added and no error is raised.
            if (!DBServiceHelper.IsExistTableField(metaCtx, table, field) || !DBServiceHelper.IsExistTableField(metaCtx, table, "FLOCALEID")) return;
            foreach (DynamicObject row in DBServiceHelper.ExecuteDynamicObject(metaCtx, string.Format("select distinct FLOCALEID, {0} as FVALUE from {1} where {0} is not null", field, table)))
            {
                // Values that are blank after trimming are not treated as words.
                if (string.IsNullOrWhiteSpace(row["FVALUE"].ToString())) continue;
                // Locales 0 and 0 are passed only to get @T and @F; this insert does not use @SRC
                // or @DEST.
                List<SqlParam> ps = ColumnParams(tableColumn, 0, 0).ToList();
                ps.Add(new SqlParam("@L", KDDbType.Int32, row["FLOCALEID"]));
                ps.Add(new SqlParam("@V", KDDbType.String, row["FVALUE"].ToString()));
                // The not-exists guard makes the call repeatable: running it twice adds each
                // table, field, locale and value combination once.
                DBServiceHelper.Execute(ctx, @"insert into t_bas_resinitdataitem (FTABLEID, FFIELDID, FLOCALEID, FVALUE) select @T, @F, @L, @V
where not exists (select 1 from t_bas_resinitdataitem where FTABLEID = @T and FFIELDID = @F and FLOCALEID = @L and FVALUE = @V)", ps);
            }
        }

        /// <summary>
        /// The column's declared length (e.g. 80 for nvarchar(80)); no limit when it declares none or is unknown.
        /// </summary>
        public static int GetResTableFieldLength(Context metaCtx, string tableName, string fieldName)
        {
            DataRow column = TableColumns(metaCtx, tableName).Rows.Cast<DataRow>().FirstOrDefault(c => StringComparer.OrdinalIgnoreCase.Equals(c["name"], fieldName));
            // The first number after an opening parenthesis is taken: nvarchar(80) gives 80 and
            // decimal(23,10) gives 23. A type with no parenthesis, or an unknown column (matched
            // against ""), gives int.MaxValue.
            Match m = Regex.Match(column == null ? "" : column["type"].ToString(), @"\(\s*(\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : int.MaxValue;
        }

        /// <summary>
        /// The data centre's tables whose name contains likeName and that have translatable columns (text
        /// columns of a table with FLOCALEID, other than ids), as rows of rowType: FISSELECT, FTABLENAME,
        /// FColumns (their names) and FSubSys (the registered domain); only unregistered ones if asked.
        /// </summary>
        public static IEnumerable<DynamicObject> GetInitDataTables(Context ctx, Context metaCtx, string likeName, bool onlyNotRegistered, DynamicObjectType rowType)
        {
            List<DynamicObject> rows = new List<DynamicObject>();
            // Registered names are looked up ignoring case, so a table listed as T_X in the data
            // centre still matches t_x in the registration.
            Dictionary<string, object> registered = DBServiceHelper.ExecuteDynamicObject(ctx, "select FTABLENAME, FSUBSYSID from t_bas_restable")
                .ToDictionary(r => r["FTABLENAME"].ToString(), r => r["FSUBSYSID"], StringComparer.OrdinalIgnoreCase);
            // The name is wrapped in % wildcards, so it matches anywhere in a table name, and
            // Distinct leaves one entry per table, whatever its number of columns.
            foreach (string name in DBServiceHelper.GetTableColumns(metaCtx, "%" + likeName + "%").Rows.Cast<DataRow>().Select(c => c["tablename"].ToString()).Distinct())
            {
                List<string> columns = TranslatableColumns(metaCtx, name);
                // && binds tighter than ||, so a table is skipped when it has no translatable
                // columns, or when only unregistered tables are wanted and this one is registered.
                if (columns.Count == 0 || onlyNotRegistered && registered.ContainsKey(name)) continue;
                DynamicObject row = new DynamicObject(rowType);
                row["FISSELECT"] = false;
                row["FTABLENAME"] = name;
                row["FColumns"] = string.Join(",", columns);
                row["FSubSys"] = registered.ContainsKey(name) ? registered[name] : null;
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Registers each table (with its domain) and its translatable columns; a registered table keeps its id
        /// and gains the columns it lacks. Returns the message to show.
        /// </summary>
        public static string AddResTableAndResFieldToMl(Context ctx, Context metaCtx, Dictionary<string, string> tableSubSystems)
        {
            List<string> added = new List<string>(), errors = new List<string>();
            foreach (KeyValuePair<string, string> table in tableSubSystems)
            {
                List<string> columns = TranslatableColumns(metaCtx, table.Key);
                if (columns.Count == 0)
                {
                    errors.Add(string.Format("{0}: 表不存在或没有可翻译的列!", table.Key));
                    continue;
                }
                int tableId = MultiLangToolServiceHelper.GetRegisteredTableID(ctx, table.Key);
                List<SqlParam> ps = new List<SqlParam> { new SqlParam("@ID", KDDbType.Int32, tableId), new SqlParam("@N", KDDbType.String, table.Key), new SqlParam("@S", KDDbType.String, table.Value) };
                // Delete then insert replaces the table's name and domain under the same id; its
                // column rows are not removed, so earlier registrations survive.
                DBServiceHelper.Execute(ctx, "delete from t_bas_restable where FTABLEID = @ID", ps);
                DBServiceHelper.Execute(ctx, "insert into t_bas_restable (FTABLEID, FTABLENAME, FSUBSYSID) values (@ID, @N, @S)", ps);
                foreach (string column in columns)
                {
                    ps = new List<SqlParam>
                    {
                        new SqlParam("@FID", KDDbType.String, tableId + "-" + MultiLangToolServiceHelper.GetFieldID(metaCtx, column, table.Key)),
                        new SqlParam("@ID", KDDbType.Int32, tableId), new SqlParam("@N", KDDbType.String, column)
                    };
                    // A column already registered under the same tableId-fieldId is left
                    // untouched, so registering a table again only adds the columns it lacks.
                    DBServiceHelper.Execute(ctx, "insert into t_bas_resfield (FID, FTABLEID, FFIELDNAME) select @FID, @ID, @N where not exists (select 1 from t_bas_resfield where FID = @FID)", ps);
                }
                added.Add(string.Format("{0}({1})", table.Key, string.Join(",", columns)));
            }
            // The first line reports the count and list of registered tables; each failed table
            // follows on a line of its own.
            return string.Join(Environment.NewLine, new[] { string.Format("成功注册{0}张表: {1}", added.Count, string.Join("; ", added)) }.Concat(errors));
        }

        private static List<string> TranslatableColumns(Context metaCtx, string tableName)
        {
            List<DataRow> columns = TableColumns(metaCtx, tableName).Rows.Cast<DataRow>().ToList();
            // Example: with FLOCALEID present, FNAME nvarchar(80) is kept and FMATERIALID
            // nvarchar(36) is dropped for its ID ending; a table without FLOCALEID gives an empty
            // list.
            return columns.Any(IsLocale) ? columns.Where(c => IsText(c) && !c["name"].ToString().EndsWith("ID", StringComparison.OrdinalIgnoreCase)).Select(c => c["name"].ToString()).ToList() : new List<string>();
        }

        /// <summary>
        /// name, type and pk of each column, in order.
        /// </summary>
        private static DataTable TableColumns(Context metaCtx, string tableName)
        {
            return DBServiceHelper.GetTableColumns(metaCtx, tableName ?? "");
        }

        private static bool IsLocale(DataRow column)
        {
            return column["name"].ToString().Equals("FLOCALEID", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsText(DataRow column)
        {
            string type = column["type"].ToString().ToUpperInvariant();
            // The check is upper-cased and by substring, so nvarchar(80), varchar, ntext and clob
            // all count as text.
            return type.Contains("CHAR") || type.Contains("TEXT") || type.Contains("CLOB");
        }
    }
}
