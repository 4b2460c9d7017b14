// Stand-in for the host platform's SDK: service helpers over the SQLite data layer (queries, data centres, permissions, metadata, log).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.ServiceHelper
{
    /// <summary>
    /// Every helper here runs SQL on the local SQLite store through DBUtils, and several take
    /// arguments they never read, such as options, command types, server addresses and site ids.
    /// </summary>
    public static class DBServiceHelper
    {
        public static DataSet ExecuteDataSet(Context ctx, string sql, params SqlParam[] ps)
        {
            return DBUtils.ExecuteDataSet(ctx, sql, ps);
        }

        /// <summary>
        /// The type, options and commandType arguments are ignored, so every command runs as plain
        /// text, unlike the platform, which passes the command type on to ADO.NET and so can run a
        /// stored procedure.
        /// </summary>
        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, DynamicObjectType type = null, object options = null, CommandType commandType = CommandType.Text, params SqlParam[] ps)
        {
            return DBUtils.ExecuteDynamicObject(ctx, sql, type, ps);
        }

        public static int Execute(Context ctx, string sql)
        {
            return DBUtils.Execute(ctx, sql);
        }

        public static int Execute(Context ctx, string sql, List<SqlParam> ps)
        {
            return DBUtils.Execute(ctx, sql, ps);
        }

        public static bool IsExistTable(Context ctx, string table)
        {
            return DBUtils.IsExistTable(ctx, table);
        }

        public static bool IsExistTableField(Context ctx, string table, string field)
        {
            return DBUtils.IsExistTableField(ctx, table, field);
        }

        /// <summary>The columns of a table in order: tablename, name, type, pk (place in the primary key, 0 outside it);
        /// a "%" in the name stands for any text, so the columns of every table whose name is like it are read.</summary>
        public static DataTable GetTableColumns(Context ctx, string table)
        {
            return DBUtils.ExecuteDataSet(ctx, @"select t.name as tablename, c.name, c.type, c.pk from sqlite_master t, pragma_table_info(t.name) c
where t.type = 'table' and t.name like @T escape '\' order by t.name, c.cid", new[] { new SqlParam("@T", KDDbType.String, table.Replace("\\", "\\\\").Replace("_", "\\_")) }).Tables[0];
        }

        public static void LoadReferenceObject(Context ctx, DynamicObject[] objs, DynamicObjectType type, bool onlyDbProperty)
        {
            OrmStore.LoadReferences(ctx, objs);
        }
    }

    public static class DataCenterService
    {
        private static Context Mc
        {
            get { return new Context { DBId = DBUtils.ManagementCenterId }; }
        }

        /// <summary>
        /// serverUrl and option are unused, since data centres are read from the management-centre
        /// table of the local store rather than requested from the server at that address.
        /// </summary>
        public static List<DataCenter> GetDataCentersFromMC(string serverUrl, Context.DataBaseCategory category, object option)
        {
            return DBUtils.ExecuteDynamicObject(Mc, "select FID, FNUMBER, FNAME, FCATEGORY, FACCTTYPE from T_MC_DATACENTER where FCATEGORY = @C collate nocase order by FNUMBER",
                null, new[] { new SqlParam("@C", KDDbType.String, category.ToString()) })
                .Select(r => new DataCenter
                {
                    Id = Convert.ToString(r["FID"]),
                    Number = Convert.ToString(r["FNUMBER"]),
                    Name = Convert.ToString(r["FNAME"]),
                    AcctType = Convert.ToString(r["FACCTTYPE"])
                }).ToList();
        }

        public static Context GetDataCenterContextByID(string id)
        {
            var row = DBUtils.ExecuteDynamicObject(Mc, "select FID, FNUMBER, FNAME from T_MC_DATACENTER where FID = @ID",
                null, new[] { new SqlParam("@ID", KDDbType.String, id) }).FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            return new Context { DBId = Convert.ToString(row["FID"]), DataCenterNumber = Convert.ToString(row["FNUMBER"]), DataCenterName = Convert.ToString(row["FNAME"]) };
        }
    }

    public class BusinessObject
    {
        public string Id { get; set; }
    }

    public class PermissionAuthResult
    {
        public bool Passed { get; set; }
    }

    public class UserRole
    {
        public long Id { get; set; }
    }

    public static class PermissionServiceHelper
    {
        public static List<UserRole> GetUserRole(Context ctx, bool includeDisabled)
        {
            return DBUtils.ExecuteDynamicObject(ctx, "select distinct FROLEID from T_SEC_USERROLE where FUSERID = @U", null,
                new[] { new SqlParam("@U", KDDbType.Int64, ctx.UserId) }).Select(r => new UserRole { Id = Convert.ToInt64(r["FROLEID"]) }).ToList();
        }

        /// <summary>Whether the user's roles hold the permission item on the form (T_SEC_FUNCPERMISSION); an administrator holds all.</summary>
        public static PermissionAuthResult FuncPermissionAuth(Context ctx, BusinessObject businessObject, string permissionItemId)
        {
            var ps = new[] { new SqlParam("@U", KDDbType.Int64, ctx.UserId), new SqlParam("@O", KDDbType.String, businessObject.Id), new SqlParam("@P", KDDbType.String, permissionItemId) };
            bool passed = IsAdmin(ctx) || Convert.ToInt64(DBUtils.ExecuteScalar(ctx, @"select count(*) from T_SEC_FUNCPERMISSION f inner join T_SEC_USERROLE r on r.FROLEID = f.FROLEID
where r.FUSERID = @U and f.FOBJECTTYPEID = @O and f.FPERMISSIONITEMID = @P", ps)) > 0;
            return new PermissionAuthResult { Passed = passed };
        }

        private static bool IsAdmin(Context ctx)
        {
            return Convert.ToString(DBUtils.ExecuteScalar(ctx, "select FUSERTYPE from T_SEC_USER where FUSERID = @U", new[] { new SqlParam("@U", KDDbType.Int64, ctx.UserId) })) == "Admin";
        }

        public static List<ObjectPermissionAction> GetAllowFuncList(Context ctx, List<ObjectPermissionAction> actions, int option)
        {
            if (IsAdmin(ctx))
            {
                return actions;
            }
            var granted = new HashSet<string>(DBUtils.ExecuteDynamicObject(ctx, @"select distinct t2.FSUBSYSTEMID from T_SEC_SYSPERMISSIONINFO t1
inner join t_SEC_SysPermissionInfoEntry t2 on t1.FID = t2.FID and t2.FPERMISSIONSTATUS = '0'
inner join T_SEC_USERROLE r on r.FROLEID = t1.FROLEID where r.FUSERID = @U", null,
                new[] { new SqlParam("@U", KDDbType.Int64, ctx.UserId) }).Select(r => Convert.ToString(r["FSUBSYSTEMID"])), StringComparer.OrdinalIgnoreCase);
            return actions.Where(a => a.SubSystemId != null && granted.Contains(a.SubSystemId)).ToList();
        }
    }

    public static class MetaDataServiceHelper
    {
        public static FormMetadata Load(Context ctx, string id, bool loadReference = true)
        {
            return (FormMetadata)ObjectUtils.CreateCopy(FormMetaDataCache.GetCachedFormMetaData(ctx, id));
        }

        public static void Save(Context ctx, FormMetadata metadata)
        {
            FormMetaDataCache.Save(ctx, metadata);
        }

        public static List<TopClass> GetTopClasses(Context ctx)
        {
            return new SystemTreeData().GetTopClasses(ctx);
        }

        public static List<SubSystem> GetSubSystems(Context ctx)
        {
            return new SystemTreeData().GetSubSystems(ctx);
        }

        public static SubSystem GetSubSystemByID(Context ctx, string id)
        {
            return GetSubSystems(ctx).FirstOrDefault(s => StringUtils.EqualsIgnoreCase(s.Id, id));
        }
    }

    public static class MainConsoleServerHelper
    {
        public static Kingdee.BOS.JSON.JSONArray GetMenuArray(Context ctx, string subSystemId, string siteId)
        {
            return Kingdee.BOS.Business.PlugIn.MainConsoleHelper.GetMenuArray(ctx, subSystemId, actions => PermissionServiceHelper.GetAllowFuncList(ctx, actions, -99));
        }
    }

    public static class QueryServiceHelper
    {
        /// <summary>
        /// Selects the items (field keys, or the primary key's column) of the form's rows that match the filter
        /// (field keys and parameters): entry fields join their entry table, texts the head's _L table.
        /// </summary>
        public static DynamicObjectCollection GetDynamicObjectCollection(Context ctx, Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter para, List<SqlParam> ps = null)
        {
            BusinessInfo info = FormMetaDataCache.GetCachedFormMetaData(ctx, para.FormId).BusinessInfo;
            string pk = info.GetForm().PkFieldName;
            var joins = new SortedSet<string>();
            Func<string, string> column = key =>
            {
                Field f = info.GetField(key);
                if (f == null || string.IsNullOrEmpty(f.FieldName)) return string.Equals(key, pk, StringComparison.OrdinalIgnoreCase) ? "t0." + pk : null;
                int i = info.Entrys.IndexOf(info.GetEntity(f.EntityKey));
                if (i > 0) joins.Add(string.Format(" left join {0} t{1} on t{1}.{2} = t0.{2}", info.Entrys[i].TableName, i, pk));
                if (f.Kind != "MultiLangText") return "t" + i + "." + f.FieldName;
                joins.Add(string.Format(" left join {0}_L l0 on l0.{1} = t0.{1} and l0.FLOCALEID = @QueryLocaleId", info.Entrys[0].TableName, pk));
                return "l0." + f.FieldName;
            };
            string select = string.Join(", ", para.SelectItems.Select(item => (column(item.Key) ?? item.Key) + " as " + item.Key));
            string where = System.Text.RegularExpressions.Regex.Replace(para.FilterClauseWihtKey ?? "", @"(?<![@\w.'])[A-Za-z_]\w*", m => column(m.Value) ?? m.Value);
            string sql = "select distinct " + select + " from " + info.Entrys[0].TableName + " t0" + string.Concat(joins) + (where.Trim().Length == 0 ? "" : " where " + where);
            var all = new List<SqlParam>(ps ?? new List<SqlParam>()) { new SqlParam("@QueryLocaleId", KDDbType.Int32, ctx.UserLocale.LCID) };
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, all);
        }
    }

    public static class CommonFilterServiceHelper
    {
        /// <summary>The filter scheme metadata of a form; the common filter's own (an empty id) has no definition of its own here.</summary>
        public static object GetFilterMetaData(Context ctx, string id)
        {
            return string.IsNullOrEmpty(id) ? null : FormMetaDataCache.GetCachedFormMetaData(ctx, id);
        }
    }

    public static class LogServiceHelper
    {
        /// <summary>
        /// Entries only collect in this in-memory list and are gone when the process ends, unlike
        /// the platform, which writes them to its operation log in the database.
        /// </summary>
        public static readonly List<LogObject> Logs = new List<LogObject>();

        public static void WriteLog(Context ctx, LogObject log)
        {
            lock (Logs)
            {
                Logs.Add(log);
            }
        }
    }
}
