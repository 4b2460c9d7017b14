// Stand-in for the host platform's SDK: form definitions read from forms/<FormId>.json or from the data centre's business objects, and the system tree.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Core.Metadata
{
    public static class FormMetaDataCache
    {
        private static readonly Dictionary<string, FormMetadata> Cache = new Dictionary<string, FormMetadata>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Form ids with no definition file (the files don't change while the program runs).</summary>
        private static readonly HashSet<string> NoFile = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Form definitions in this stub come first from a forms/&lt;id&gt;.json file, and only
        /// those are cached, for the whole run. An id with no file is remembered in NoFile and read
        /// afresh from the data centre's tables on every call, so it is never cached here. If
        /// neither source has the form, the call throws a KDException. The platform reads form
        /// metadata from its database and caches it.
        /// </summary>
        public static FormMetadata GetCachedFormMetaData(Context ctx, string formId)
        {
            lock (Cache)
            {
                FormMetadata meta;
                if (!Cache.TryGetValue(formId, out meta))
                {
                    string file = NoFile.Contains(formId) ? null : DBUtils.FindFile(Path.Combine("forms", formId + ".json"));
                    if (file == null)
                    {
                        NoFile.Add(formId);
                        // A business object lives in the data centre and is read afresh, so a save shows at once.
                        return Load(ctx, formId) ?? Throw(formId);
                    }
                    Cache[formId] = meta = Parse(File.ReadAllText(file));
                }
                return meta;
            }
        }

        private static FormMetadata Throw(string formId)
        {
            throw new KDException("META", "Form " + formId + " has no definition file and no definition in the data centre.");
        }

        /// <summary>Tables of a data centre's business objects (forms, views, then the XML objects of each model type), each with its definition in FKERNELXML.</summary>
        public static readonly string[] ObjectTables = { "T_META_OBJECTTYPE", "T_META_OBJECTTYPEVIEW", "T_META_CONVERTRULE", "T_BF_PROCDEF", "T_BF_WRITEBACKRULE", "T_BF_DEFVERSION" };

        /// <summary>The object's row in the first table that holds it (a view takes model type and subsystem from the form it depends on), or null.</summary>
        public static DynamicObject FindObject(Context ctx, string id, out string table)
        {
            table = null;
            if (ctx == null || string.IsNullOrEmpty(ctx.DBId) || id == null) return null;
            var existing = new HashSet<string>(DBUtils.ExecuteDynamicObject(ctx, "select name from sqlite_master where type in ('table', 'view')").Select(r => r["name"].ToString()),
                StringComparer.OrdinalIgnoreCase);
            foreach (string t in ObjectTables.Where(existing.Contains))
            {
                string sql = t == "T_META_OBJECTTYPEVIEW"
                    ? "select v.*, o.FMODELTYPEID, o.FMODELTYPESUBID, o.FSUBSYSID from T_META_OBJECTTYPEVIEW v left join T_META_OBJECTTYPE o on o.FID = v.FDEPENDENCYOBJECTID where v.FID = @ID"
                    : "select * from " + t + " where FID = @ID";
                DynamicObject row = DBUtils.ExecuteDynamicObject(ctx, sql, null, new[] { new SqlParam("@ID", KDDbType.String, id) }).FirstOrDefault();
                if (row != null && row["FKERNELXML"] != null)
                {
                    table = t;
                    return row;
                }
            }
            return null;
        }

        private static FormMetadata Load(Context ctx, string id)
        {
            string table;
            DynamicObject row = FindObject(ctx, id, out table);
            if (row == null) return null;
            // The stored FKERNELXML text is read by the same JSON reader as the definition files,
            // so a definition must be stored as JSON to load. The platform keeps this kernel
            // definition as XML. Model type, sub-type and subsystem come from the row when it has
            // them, and the sub-type falls back to the model type.
            FormMetadata meta = Parse(row["FKERNELXML"].ToString());
            object modelType = row["FMODELTYPEID"], modelSubType = row["FMODELTYPESUBID"], subSystem = row["FSUBSYSID"];
            if (modelType != null) meta.ModelTypeId = meta.ModelTypeSubId = Convert.ToInt32(modelType);
            if (modelSubType != null) meta.ModelTypeSubId = Convert.ToInt32(modelSubType);
            if (subSystem != null) meta.BusinessInfo.GetForm().SubsysId = subSystem.ToString();
            meta.BaseObjectId = Convert.ToString(row["FBASEOBJECTID"]);
            meta.IsInheritElement = !string.IsNullOrEmpty(meta.BaseObjectId);
            meta.Version = Convert.ToString(row["FVERSION"]);
            return meta;
        }

        /// <summary>Writes the object's texts (per locale) and layout back into its stored definition and its name table.</summary>
        public static void Save(Context ctx, FormMetadata meta)
        {
            string table;
            DynamicObject row = FindObject(ctx, meta.Id, out table);
            if (row == null) throw new KDException("META", "No business object " + meta.Id + " in data centre " + ctx.DBId);
            var serializer = new JavaScriptSerializer();
            var d = (Dictionary<string, object>)serializer.DeserializeObject(row["FKERNELXML"].ToString());
            BusinessInfo info = meta.BusinessInfo;
            LayoutInfo layout = meta.GetLayoutInfo();
            d["Name"] = Loc(meta.Name);
            if (d.ContainsKey("Width")) d["Width"] = layout.GetFormAppearance().Width;
            if (d.ContainsKey("Height")) d["Height"] = layout.GetFormAppearance().Height;
            foreach (Dictionary<string, object> e in L(d, "Entities"))
            {
                Entity entity = info.GetEntity(S(e, "Key"));
                if (entity != null && e.ContainsKey("Name")) e["Name"] = Loc(entity.Name);
                foreach (Dictionary<string, object> f in L(e, "Fields"))
                {
                    Field field = info.GetField(S(f, "Key"));
                    if (field != null && f.ContainsKey("Name")) f["Name"] = Loc(field.Name);
                    WriteLayout(f, layout.GetControlAppearance(S(f, "Key")));
                }
            }
            var barItems = layout.Appearances.OfType<IMenuSurport>().SelectMany(m => m.Menu.BarItems).ToList();
            foreach (Dictionary<string, object> c in L(d, "Controls"))
            {
                BarItem item = S(c, "Kind") == "BarItem" ? barItems.FirstOrDefault(b => StringUtils.EqualsIgnoreCase(b.Key, S(c, "Key"))) : null;
                ControlAppearance ca = item == null ? layout.GetControlAppearance(S(c, "Key")) : null;
                if (c.ContainsKey("Name") && (item != null || ca != null)) c["Name"] = Loc(item != null ? item.Caption : ca.Caption);
                WriteLayout(c, ca);
            }
            var id = new SqlParam("@ID", KDDbType.String, meta.Id);
            DBUtils.Execute(ctx, "update " + table + " set FKERNELXML = @X where FID = @ID", new[] { new SqlParam("@X", KDDbType.String, serializer.Serialize(d)), id });
            foreach (var name in meta.Name ?? new LocaleValue())
            {
                DBUtils.SetLocaleText(ctx, table, "FID", meta.Id, name.Key, "FNAME", name.Value);
            }
            DBUtils.Execute(ctx, "delete from t_Meta_ObjectTypeCache where FID = @ID", new[] { id });
        }

        private static void WriteLayout(Dictionary<string, object> d, ControlAppearance ca)
        {
            if (ca == null) return;
            foreach (var p in LayoutProperties)
            {
                var v = (LocaleValue)p.GetValue(ca);
                if (v != null && v.Keys.Any()) d[p.Name] = Loc(v);
            }
        }

        private static Dictionary<string, string> Loc(LocaleValue v)
        {
            return (v ?? new LocaleValue()).ToDictionary(kv => kv.Key.ToString(), kv => kv.Value);
        }

        /// <summary>A text given as a string (the current locale's), or per locale as {"2052": "...", "1033": "..."}; null when absent.</summary>
        private static LocaleValue T(Dictionary<string, object> d, string key)
        {
            object v;
            if (!d.TryGetValue(key, out v) || v == null) return null;
            var texts = v as Dictionary<string, object>;
            if (texts == null) return new LocaleValue(v.ToString());
            var value = new LocaleValue();
            foreach (var t in texts) value[int.Parse(t.Key)] = Convert.ToString(t.Value);
            return value;
        }

        /// <summary>Position and size of a control, kept per locale.</summary>
        private static readonly System.Reflection.PropertyInfo[] LayoutProperties =
            new[] { "Left", "Top", "Width", "Height", "LabelWidth" }.Select(typeof(ControlAppearance).GetProperty).ToArray();

        private static void ReadLayout(Dictionary<string, object> d, ControlAppearance ca)
        {
            foreach (var p in LayoutProperties)
            {
                p.SetValue(ca, T(d, p.Name) ?? new LocaleValue());
            }
        }

        public static FormMetadata Parse(string json)
        {
            var d = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json);
            string id = S(d, "Id");
            var form = new Form { Id = id, Key = id, Name = T(d, "Name") ?? new LocaleValue(id), SubsysId = S(d, "SubSystemId") };
            form.FormPlugins.AddRange(L(d, "PlugIns").Select(p => new FormElement.PlugIn { ClassName = (string)p }));
            form.ListPlugins.AddRange(L(d, "ListPlugIns").Select(p => new FormElement.PlugIn { ClassName = (string)p }));
            form.ReportService = S(d, "ReportService");
            form.FilterFormId = S(d, "FilterForm");
            object ops;
            if (d.TryGetValue("Operations", out ops) && ops is Dictionary<string, object>)
            {
                foreach (var op in (Dictionary<string, object>)ops) form.BarOperations[op.Key] = (Dictionary<string, object>)op.Value;
            }
            var info = new BusinessInfo { Form = form };
            var layout = new LayoutInfo();
            var formAppearance = new FormAppearance { Key = id, Kind = "Form", Width = I(d, "Width", 800), Height = I(d, "Height", 600) };
            layout.Add(formAppearance);
            foreach (Dictionary<string, object> e in L(d, "Entities"))
            {
                string kind = S(e, "Kind");
                Entity entity = kind == "Entry" ? new EntryEntity() : kind == "SubEntry" ? new SubEntryEntity { ParentEntityKey = S(e, "Parent") } : (Entity)new HeadEntity();
                entity.Key = S(e, "Key");
                entity.Name = T(e, "Name") ?? new LocaleValue(entity.Key);
                entity.EntryName = S(e, "EntryName");
                entity.TableName = S(e, "Table");
                entity.SeqFieldKey = S(e, "SeqFieldKey");
                entity.EntryPkFieldName = S(e, "PkFieldName") ?? (entity is HeadEntity ? "FID" : "FEntryID");
                if (entity is HeadEntity && form.PkFieldName == null) form.PkFieldName = entity.EntryPkFieldName;
                info.Entrys.Add(entity);
                EntityAppearance ea = entity is HeadEntity ? new HeadEntityAppearance() : (EntityAppearance)new EntryEntityAppearance();
                ea.Key = entity.Key;
                ea.Kind = entity is HeadEntity ? "Header" : "EntryGrid";
                ea.Entity = entity;
                ea.Caption = entity.Name;
                layout.Add(ea);
                foreach (Dictionary<string, object> f in L(e, "Fields"))
                {
                    string fieldKind = S(f, "Kind") ?? "Text";
                    Field field = fieldKind == "BaseData" || fieldKind == "Modifier" ? new BaseDataField { LookUpObjectId = S(f, "RefForm") } : fieldKind == "Integer" ? new IntegerField() : new Field();
                    field.Key = S(f, "Key");
                    field.Kind = fieldKind;
                    field.EntityKey = entity.Key;
                    field.PropertyName = S(f, "PropertyName") ?? (field.Key.StartsWith("F") ? field.Key.Substring(1) : field.Key);
                    field.FieldName = S(f, "Column");
                    field.Name = T(f, "Name") ?? new LocaleValue(field.Key);
                    field.ListTabIndex = I(f, "ListTabIndex", entity.Fields.Count);
                    field.DefaultValue = f.ContainsKey("Default") ? f["Default"] : null;
                    entity.Fields.Add(field);
                    var fa = new FieldAppearance { Key = field.Key, Kind = fieldKind, EntityKey = entity.Key, Caption = field.Name, Visible = I(f, "Visible", -1), MustInput = I(f, "MustInput", 0) };
                    ReadLayout(f, fa);
                    layout.Add(fa);
                }
            }
            foreach (Dictionary<string, object> c in L(d, "Controls"))
            {
                string key = S(c, "Key"), kind = S(c, "Kind"), parent = S(c, "Parent");
                var caption = T(c, "Name") ?? new LocaleValue(key);
                if (kind == "BarItem")
                {
                    IMenuSurport owner = (parent == null ? null : layout.GetControlAppearance(parent) as IMenuSurport) ?? formAppearance;
                    owner.Menu.BarItems.Add(new BarItem { Key = key, Caption = caption, Visible = I(c, "Visible", -1) });
                }
                else if (layout.GetControlAppearance(key) == null)
                {
                    ControlAppearance ca = kind == "ToolBar" ? new ToolBarCtrlAppearance() : new ControlAppearance();
                    ca.Key = key;
                    ca.Kind = kind;
                    ca.Caption = caption;
                    ReadLayout(c, ca);
                    layout.Add(ca);
                }
            }
            var meta = new FormMetadata { Id = id, Name = form.Name, ModelTypeId = I(d, "ModelTypeId", 400), BusinessInfo = info };
            meta.ModelTypeSubId = I(d, "ModelTypeSubId", meta.ModelTypeId);
            meta.LayoutInfos.Add(layout);
            return meta;
        }

        private static string S(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v != null ? v.ToString() : null;
        }

        private static int I(Dictionary<string, object> d, string key, int value)
        {
            object v;
            return d.TryGetValue(key, out v) && v != null ? Convert.ToInt32(v) : value;
        }

        private static IEnumerable<object> L(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v is object[] ? (object[])v : new object[0];
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class SystemTreeData
    {
        public List<TopClass> GetTopClasses(Context ctx)
        {
            int lcid = ctx.UserLocale.LCID;
            List<TopClass> tops = Query(ctx, "select t.FID, t.FSEQ, l.FNAME from T_META_TOPCLASS t left join T_META_TOPCLASS_L l on l.FID = t.FID and l.FLOCALEID = @LCID order by t.FSEQ")
                .Select(r => new TopClass { Id = r["FID"].ToString(), Seq = Convert.ToInt32(r["FSEQ"]), Name = new LocaleValue(Convert.ToString(r["FNAME"]), lcid) }).ToList();
            foreach (SubSystem s in GetSubSystems(ctx))
            {
                TopClass top = tops.FirstOrDefault(t => t.Id == s.TopClassID);
                if (top != null) top.SubSystemList.Add(s);
            }
            return tops;
        }

        public List<SubSystem> GetSubSystems(Context ctx)
        {
            int lcid = ctx.UserLocale.LCID;
            return Query(ctx, "select t.FID, t.FNUMBER, t.FTOPCLASSID, t.FSEQ, l.FNAME from T_META_SUBSYSTEM t left join T_META_SUBSYSTEM_L l on l.FID = t.FID and l.FLOCALEID = @LCID order by t.FSEQ")
                .Select(r => new SubSystem
                {
                    Id = r["FID"].ToString(),
                    Number = Convert.ToString(r["FNUMBER"]),
                    TopClassID = Convert.ToString(r["FTOPCLASSID"]),
                    Seq = Convert.ToInt32(r["FSEQ"]),
                    Name = new LocaleValue(Convert.ToString(r["FNAME"]), lcid)
                }).ToList();
        }

        private static DynamicObjectCollection Query(Context ctx, string sql)
        {
            return DBServiceHelper.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam("@LCID", DbType.Int32, ctx.UserLocale.LCID));
        }
    }
}
