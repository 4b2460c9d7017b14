// Stand-in for the host platform's SDK: form definitions read from forms/<FormId>.json, and the system tree.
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

namespace Kingdee.BOS.Core.Metadata
{
    public static class FormMetaDataCache
    {
        private static readonly Dictionary<string, FormMetadata> Cache = new Dictionary<string, FormMetadata>(StringComparer.OrdinalIgnoreCase);

        public static FormMetadata GetCachedFormMetaData(Context ctx, string formId)
        {
            lock (Cache)
            {
                FormMetadata meta;
                if (!Cache.TryGetValue(formId, out meta))
                {
                    string file = DBUtils.FindFile(Path.Combine("forms", formId + ".json"));
                    if (file == null)
                    {
                        throw new NotImplementedException("Form " + formId + " has no definition file; forms kept in the database are not read yet.");
                    }
                    Cache[formId] = meta = Parse(File.ReadAllText(file));
                }
                return meta;
            }
        }

        public static FormMetadata Parse(string json)
        {
            var d = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json);
            string id = S(d, "Id");
            var form = new Form { Id = id, Key = id, Name = new LocaleValue(S(d, "Name") ?? id), SubsysId = S(d, "SubSystemId") };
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
            var formAppearance = new FormAppearance { Key = id, Kind = "Form" };
            layout.Add(formAppearance);
            foreach (Dictionary<string, object> e in L(d, "Entities"))
            {
                string kind = S(e, "Kind");
                Entity entity = kind == "Entry" ? new EntryEntity() : kind == "SubEntry" ? new SubEntryEntity { ParentEntityKey = S(e, "Parent") } : (Entity)new HeadEntity();
                entity.Key = S(e, "Key");
                entity.Name = new LocaleValue(S(e, "Name") ?? entity.Key);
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
                    Field field = fieldKind == "BaseData" ? new BaseDataField { LookUpObjectId = S(f, "RefForm") } : fieldKind == "Integer" ? new IntegerField() : new Field();
                    field.Key = S(f, "Key");
                    field.Kind = fieldKind;
                    field.EntityKey = entity.Key;
                    field.PropertyName = S(f, "PropertyName") ?? (field.Key.StartsWith("F") ? field.Key.Substring(1) : field.Key);
                    field.FieldName = S(f, "Column");
                    field.Name = new LocaleValue(S(f, "Name") ?? field.Key);
                    field.ListTabIndex = I(f, "ListTabIndex", entity.Fields.Count);
                    field.DefaultValue = f.ContainsKey("Default") ? f["Default"] : null;
                    entity.Fields.Add(field);
                    layout.Add(new FieldAppearance { Key = field.Key, Kind = fieldKind, EntityKey = entity.Key, Caption = field.Name, Visible = I(f, "Visible", -1) });
                }
            }
            foreach (Dictionary<string, object> c in L(d, "Controls"))
            {
                string key = S(c, "Key"), kind = S(c, "Kind"), parent = S(c, "Parent");
                var caption = new LocaleValue(S(c, "Name") ?? key);
                if (kind == "BarItem")
                {
                    IMenuSurport owner = (parent == null ? null : layout.GetControlAppearance(parent) as IMenuSurport) ?? formAppearance;
                    owner.Menu.BarItems.Add(new BarItem { Key = key, Caption = caption, Visible = I(c, "Visible", 1) != 0 });
                }
                else if (layout.GetControlAppearance(key) == null)
                {
                    ControlAppearance ca = kind == "ToolBar" ? new ToolBarCtrlAppearance() : new ControlAppearance();
                    ca.Key = key;
                    ca.Kind = kind;
                    ca.Caption = caption;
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
