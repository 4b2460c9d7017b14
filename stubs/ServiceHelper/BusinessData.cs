// Stand-in for the host platform's SDK: loads and saves business data by the form's definition (head table, entry tables, _L texts, base-data ids).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.ServiceHelper
{
    /// <summary>
    /// Each load runs a plain select on the form's head table through OrmStore, then fills entry
    /// rows and base-data references; each save writes the head and entry rows back, while the
    /// selector and option arguments are never read.
    /// </summary>
    public static class BusinessDataServiceHelper
    {
        /// <summary>
        /// The selector is ignored here, so every field of the form is loaded, unlike the platform,
        /// where a selector limits the fields that are read.
        /// </summary>
        public static DynamicObject[] Load(Context ctx, string formId, object selector = null, OQLFilter filter = null)
        {
            var info = FormMetaDataCache.GetCachedFormMetaData(ctx, formId).BusinessInfo;
            string where = filter == null || string.IsNullOrWhiteSpace(filter.FilterString) ? "" : " where " + filter.FilterString;
            return OrmStore.Load(ctx, info, info.GetDynamicObjectType(), where, new SqlParam[0]);
        }

        public static DynamicObject[] Load(Context ctx, object[] ids, DynamicObjectType type)
        {
            var info = FormMetaDataCache.GetCachedFormMetaData(ctx, type.Name).BusinessInfo;
            var ps = ids.Select((id, i) => new SqlParam("@P" + i, KDDbType.Object, id)).ToArray();
            if (ps.Length == 0)
            {
                return new DynamicObject[0];
            }
            string where = string.Format(" where {0} in ({1})", info.GetForm().PkFieldName, string.Join(",", ps.Select(p => p.Name)));
            return OrmStore.Load(ctx, info, type, where, ps);
        }

        public static DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type, object option = null)
        {
            return Load(ctx, new[] { pk }, type).FirstOrDefault();
        }

        public static DynamicObject[] Save(Context ctx, params DynamicObject[] objs)
        {
            foreach (var obj in objs)
            {
                OrmStore.Save(ctx, FormMetaDataCache.GetCachedFormMetaData(ctx, obj.DynamicObjectType.Name).BusinessInfo, obj);
            }
            return objs;
        }

        /// <summary>
        /// IsSuccess is always true here because the write either completes or throws, so no
        /// validation errors are ever reported, unlike the platform's save, whose operation result
        /// can report a failed save.
        /// </summary>
        public static IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject obj)
        {
            OrmStore.Save(ctx, info, obj);
            return new OperationResult { IsSuccess = true };
        }
    }

    internal static class OrmStore
    {
        public static DynamicObject[] Load(Context ctx, BusinessInfo info, DynamicObjectType type, string where, SqlParam[] ps)
        {
            Entity head = info.Entrys[0];
            info.GetDynamicObjectType(); // gives the fields their properties when only a copy of the form was typed yet
            var rows = DBUtils.ExecuteDynamicObject(ctx, "select * from " + head.TableName + where, null, ps);
            var result = new List<DynamicObject>();
            foreach (var row in rows)
            {
                var obj = new DynamicObject(type);
                Fill(ctx, info, head, info.GetForm().PkFieldName, row, obj);
                result.Add(obj);
            }
            LoadReferences(ctx, result);
            foreach (var obj in result)
            {
                obj.DataEntityState.SetDirty(false);
            }
            return result.ToArray();
        }

        private static void Fill(Context ctx, BusinessInfo info, Entity entity, string pk, DynamicObject row, DynamicObject obj)
        {
            obj["Id"] = row[pk];
            foreach (Field f in entity.Fields.Where(f => f.DynamicProperty != null && !string.IsNullOrEmpty(f.FieldName)))
            {
                if (f is BaseDataField)
                {
                    obj[f.PropertyName + "_Id"] = row[f.FieldName];
                }
                else if (f.Kind == "MultiLangText")
                {
                    obj[f.PropertyName] = DBUtils.ExecuteScalar(ctx, string.Format("select {0} from {1}_L where {2} = @ID and FLOCALEID = @L", f.FieldName, entity.TableName, pk),
                        new[] { new SqlParam("@ID", KDDbType.Object, row[pk]), new SqlParam("@L", KDDbType.Int32, ctx.UserLocale.LCID) });
                }
                else if (row.Contains(f.FieldName))
                {
                    obj[f.PropertyName] = ToType(row[f.FieldName], f.DynamicProperty.PropertyType);
                }
            }
            foreach (Entity entry in Children(info, entity).Where(e => !string.IsNullOrEmpty(e.TableName)))
            {
                var items = (DynamicObjectCollection)obj[entry.EntryName];
                foreach (var r in DBUtils.ExecuteDynamicObject(ctx, string.Format("select * from {0} where {1} = @ID order by {2}", entry.TableName, pk, entry.EntryPkFieldName), null,
                    new[] { new SqlParam("@ID", KDDbType.Object, row[pk]) }))
                {
                    var item = new DynamicObject(items.DynamicCollectionItemPropertyType);
                    Fill(ctx, info, entry, entry.EntryPkFieldName, r, item);
                    items.Add(item);
                }
            }
        }

        private static IEnumerable<Entity> Children(BusinessInfo info, Entity parent)
        {
            return info.Entrys.Where(e => e is SubEntryEntity ? StringUtils.EqualsIgnoreCase(((SubEntryEntity)e).ParentEntityKey, parent.Key) : e is EntryEntity && parent is HeadEntity);
        }

        public static void LoadReferences(Context ctx, IEnumerable<DynamicObject> objs)
        {
            foreach (var obj in objs)
            {
                var info = TryInfo(ctx, obj.DynamicObjectType.Name);
                if (info == null)
                {
                    continue;
                }
                // The head's base-data fields, and those of its entries' rows.
                foreach (Entity entity in info.Entrys.Where(e => !(e is SubEntryEntity)))
                {
                    var rows = entity is HeadEntity ? new[] { obj } : (IEnumerable<DynamicObject>)obj[entity.EntryName] ?? new DynamicObject[0];
                    foreach (BaseDataField f in entity.Fields.OfType<BaseDataField>().Where(f => !string.IsNullOrEmpty(f.LookUpObjectId)))
                    {
                        var refInfo = TryInfo(ctx, f.LookUpObjectId);
                        foreach (var row in rows.Where(r => r[f.PropertyName + "_Id"] != null && refInfo != null && !string.IsNullOrEmpty(refInfo.Entrys[0].TableName)))
                        {
                            row[f.PropertyName] = Load(ctx, refInfo, refInfo.GetDynamicObjectType(), " where " + refInfo.GetForm().PkFieldName + " = @ID",
                                new[] { new SqlParam("@ID", KDDbType.Object, row[f.PropertyName + "_Id"]) }).FirstOrDefault();
                        }
                    }
                }
            }
        }

        private static BusinessInfo TryInfo(Context ctx, string formId)
        {
            try
            {
                return FormMetaDataCache.GetCachedFormMetaData(ctx, formId).BusinessInfo;
            }
            catch (KDException ex) when (ex.Code == "META")
            {
                return null;
            }
        }

        public static void Save(Context ctx, BusinessInfo info, DynamicObject obj)
        {
            Save(ctx, info, info.Entrys[0], info.GetForm().PkFieldName, null, null, obj);
        }

        private static void Save(Context ctx, BusinessInfo info, Entity entity, string pk, string parentColumn, object parentId, DynamicObject obj)
        {
            var columns = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var texts = new Dictionary<string, object>();
            if (parentColumn != null)
            {
                columns[parentColumn] = parentId;
            }
            foreach (Field f in entity.Fields.Where(f => f.DynamicProperty != null && !string.IsNullOrEmpty(f.FieldName)))
            {
                if (f.Kind == "MultiLangText")
                {
                    texts[f.FieldName] = obj[f.PropertyName] == null ? null : obj[f.PropertyName].ToString();
                }
                else
                {
                    object v = f is BaseDataField ? obj[f.PropertyName + "_Id"] ?? 0 : obj[f.PropertyName];
                    columns[f.FieldName] = v is DynamicObject ? ((DynamicObject)v)["Id"] : v is bool ? ((bool)v ? "1" : "0") : v;
                }
            }
            object id = obj["Id"];
            if (IsEmptyId(id))
            {
                string type = Convert.ToString(DBUtils.ExecuteScalar(ctx, "select type from pragma_table_info(@T) where name = @C collate nocase",
                    new[] { new SqlParam("@T", KDDbType.String, entity.TableName), new SqlParam("@C", KDDbType.String, pk) }));
                id = type.ToUpperInvariant().Contains("INT") ? DBUtils.ExecuteScalar(ctx, string.Format("select ifnull(max({0}), 0) + 1 from {1}", pk, entity.TableName))
                    : Guid.NewGuid().ToString("N");
                obj["Id"] = id;
            }
            if (parentColumn == null && columns.ContainsKey("FMASTERID") && IsEmptyId(columns["FMASTERID"]))
            {
                columns["FMASTERID"] = id; // a new master record is its own master
            }
            // An entry row is always new here: its parent's rows were deleted and a taken id cleared below.
            bool exists = parentColumn == null && Convert.ToInt64(DBUtils.ExecuteScalar(ctx, string.Format("select count(*) from {0} where {1} = @ID", entity.TableName, pk),
                new[] { new SqlParam("@ID", KDDbType.Object, id) })) > 0;
            columns[pk] = id;
            var ps = columns.Select((c, i) => new SqlParam("@P" + i, KDDbType.Object, c.Value)).ToList();
            if (exists)
            {
                ps.Add(new SqlParam("@ID", KDDbType.Object, id));
                DBUtils.Execute(ctx, string.Format("update {0} set {1} where {2} = @ID", entity.TableName,
                    string.Join(", ", columns.Keys.Select((c, i) => c + " = @P" + i)), pk), ps);
            }
            else
            {
                DBUtils.Execute(ctx, string.Format("insert into {0} ({1}) values ({2})", entity.TableName, string.Join(", ", columns.Keys),
                    string.Join(", ", ps.Select(p => p.Name))), ps);
            }
            foreach (var t in texts)
            {
                DBUtils.SetLocaleText(ctx, entity.TableName, pk, id, ctx.UserLocale.LCID, t.Key, (string)t.Value);
            }
            foreach (Entity entry in Children(info, entity).Where(e => !string.IsNullOrEmpty(e.TableName)))
            {
                DBUtils.Execute(ctx, string.Format("delete from {0} where {1} = @ID", entry.TableName, pk), new[] { new SqlParam("@ID", KDDbType.Object, id) });
                foreach (DynamicObject item in (DynamicObjectCollection)obj[entry.EntryName])
                {
                    if (!IsEmptyId(item["Id"]) && Convert.ToInt64(DBUtils.ExecuteScalar(ctx, string.Format("select count(*) from {0} where {1} = @ID", entry.TableName, entry.EntryPkFieldName),
                        new[] { new SqlParam("@ID", KDDbType.Object, item["Id"]) })) > 0)
                    {
                        item["Id"] = null;
                    }
                    Save(ctx, info, entry, entry.EntryPkFieldName, pk, id, item);
                }
            }
            obj.DataEntityState.SetDirty(false);
        }

        private static bool IsEmptyId(object id)
        {
            return id == null || id is DBNull || id.ToString() == "" || id.ToString() == "0";
        }

        private static object ToType(object v, Type type)
        {
            if (v == null || type == null || type == typeof(object) || type.IsInstanceOfType(v))
            {
                return v;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool))
            {
                string s = v.ToString();
                return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            if (type == typeof(DateTime))
            {
                return v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : Convert.ToDateTime(v);
            }
            return Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
        }
    }
}
