// Stand-in for the host platform's SDK: the data layer, one SQLite file per data centre in the folder named by LANG_DATA_DIR.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Mono.Data.Sqlite;

namespace Kingdee.BOS.App.Data
{
    public static class DBUtils
    {
        public const string DataDirVariable = "LANG_DATA_DIR";
        public const string ManagementCenterId = "mc";

        private static readonly Regex IsNull = new Regex(@"\bisnull\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex StrSplit = new Regex(@"\btable\s*\(\s*fn_StrSplit\s*\(\s*(@\w+)\s*,\s*'[^']*'\s*,\s*\d+\s*\)\s*\)", RegexOptions.IgnoreCase);
        private static readonly object CreateLock = new object();

        public static string DataFolder
        {
            get { return Environment.GetEnvironmentVariable(DataDirVariable) ?? Directory.GetCurrentDirectory(); }
        }

        public static string GetDbPath(string dbId)
        {
            if (string.IsNullOrEmpty(dbId) || dbId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new KDException("DB", "Invalid data centre id: " + dbId);
            }
            return Path.Combine(DataFolder, dbId + ".db");
        }

        public static SqliteConnection Open(Context ctx)
        {
            return Open(ctx == null ? null : ctx.DBId);
        }

        /// <summary>
        /// In this stub each data-centre id maps to a local SQLite file, which is created on first
        /// use and given the HostSchema.sql and LangSchema.sql scripts found beside the assemblies.
        /// Only isnull and fn_StrSplit are rewritten for SQLite. The platform's DBUtils instead
        /// runs each call against the data centre's existing database, without creating files or
        /// schema.
        /// </summary>
        public static SqliteConnection Open(string dbId)
        {
            string path = GetDbPath(dbId);
            lock (CreateLock)
            {
                bool create = !File.Exists(path);
                if (create)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                var con = new SqliteConnection("Data Source=" + path + ";Version=3;");
                con.Open();
                if (create)
                {
                    foreach (string file in new[] { "HostSchema.sql", "LangSchema.sql" })
                    {
                        string script = FindFile(file);
                        if (script != null)
                        {
                            using (var cmd = new SqliteCommand(File.ReadAllText(script), con))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                return con;
            }
        }

        public static string FindFile(string name)
        {
            var dirs = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            foreach (var a in new[] { typeof(DBUtils).Assembly, Assembly.GetEntryAssembly() }.Where(a => a != null))
            {
                dirs.Add(Path.GetDirectoryName(a.Location));
                dirs.Add(Path.GetDirectoryName(new Uri(a.CodeBase).LocalPath));
            }
            return dirs.Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);
        }

        public static string ToSqlite(string sql)
        {
            sql = IsNull.Replace(sql, "ifnull(");
            return StrSplit.Replace(sql, "(select value as FID from json_each($1))");
        }

        private static SqliteCommand Command(SqliteConnection con, string sql, IEnumerable<SqlParam> ps)
        {
            var cmd = new SqliteCommand(ToSqlite(sql), con);
            foreach (var p in ps ?? new SqlParam[0])
            {
                string name = p.Name.StartsWith("@") || p.Name.StartsWith(":") || p.Name.StartsWith("$") ? p.Name : "@" + p.Name;
                object v = p.Value;
                if ((v is string || v is string[]) && Regex.IsMatch(sql, @"fn_StrSplit\s*\(\s*" + Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase))
                {
                    v = new JavaScriptSerializer().Serialize(v as string[] ?? ((string)v).Split(','));
                }
                else if (v is string[])
                {
                    v = string.Join(",", (string[])v);
                }
                cmd.Parameters.AddWithValue(name, v ?? DBNull.Value);
            }
            return cmd;
        }

        public static int Execute(Context ctx, string sql, IEnumerable<SqlParam> ps = null)
        {
            using (var con = Open(ctx))
            using (var cmd = Command(con, sql, ps))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(Context ctx, string sql, IEnumerable<SqlParam> ps = null)
        {
            using (var con = Open(ctx))
            using (var cmd = Command(con, sql, ps))
            {
                object v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        public static IDataReader ExecuteReader(Context ctx, string sql, IEnumerable<SqlParam> ps = null)
        {
            var con = Open(ctx);
            try
            {
                return Command(con, sql, ps).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                con.Dispose();
                throw;
            }
        }

        public static DataSet ExecuteDataSet(Context ctx, string sql, IEnumerable<SqlParam> ps = null)
        {
            var ds = new DataSet();
            using (var reader = ExecuteReader(ctx, sql, ps))
            {
                do
                {
                    var table = ds.Tables.Add();
                    var names = ColumnNames(reader);
                    foreach (var n in names)
                    {
                        table.Columns.Add(n, typeof(object));
                    }
                    while (reader.Read())
                    {
                        var values = new object[names.Count];
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                while (reader.NextResult());
            }
            return ds;
        }

        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, DynamicObjectType type = null, IEnumerable<SqlParam> ps = null)
        {
            using (var reader = ExecuteReader(ctx, sql, ps))
            {
                var names = ColumnNames(reader);
                if (type == null)
                {
                    type = new DynamicObjectType("QueryRow");
                    for (int i = 0; i < names.Count; i++)
                    {
                        type.RegisterSimpleProperty(names[i], typeof(object));
                    }
                }
                var rows = new DynamicObjectCollection(type);
                while (reader.Read())
                {
                    var row = new DynamicObject(type);
                    for (int i = 0; i < names.Count; i++)
                    {
                        object v = reader.GetValue(i);
                        row[names[i]] = v is DBNull ? null : v;
                    }
                    row.DataEntityState.SetDirty(false);
                    rows.Add(row);
                }
                return rows;
            }
        }

        /// <summary>Sets a text of a record in the locale, in the table's "_L" companion.</summary>
        public static void SetLocaleText(Context ctx, string table, string pk, object id, int lcid, string column, string value)
        {
            var ps = new[] { new SqlParam("@ID", KDDbType.Object, id), new SqlParam("@L", KDDbType.Int32, lcid), new SqlParam("@V", KDDbType.String, value) };
            if (Execute(ctx, string.Format("update {0}_L set {1} = @V where {2} = @ID and FLOCALEID = @L", table, column, pk), ps) == 0)
            {
                Execute(ctx, string.Format("insert into {0}_L ({2}, FLOCALEID, {1}) values (@ID, @L, @V)", table, column, pk), ps);
            }
        }

        public static bool IsExistTable(Context ctx, string table)
        {
            return Convert.ToInt64(ExecuteScalar(ctx, "select count(*) from sqlite_master where type in ('table', 'view') and name = @T collate nocase",
                new[] { new SqlParam("@T", KDDbType.String, table) })) > 0;
        }

        public static bool IsExistTableField(Context ctx, string table, string field)
        {
            return Convert.ToInt64(ExecuteScalar(ctx, "select count(*) from pragma_table_info(@T) where name = @F collate nocase",
                new[] { new SqlParam("@T", KDDbType.String, table), new SqlParam("@F", KDDbType.String, field) })) > 0;
        }

        private static List<string> ColumnNames(IDataReader reader)
        {
            var names = new List<string>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string n = reader.GetName(i), unique = n;
                for (int k = 1; names.Contains(unique, StringComparer.OrdinalIgnoreCase); k++)
                {
                    unique = n + k;
                }
                names.Add(unique);
            }
            return names;
        }
    }
}
