// Stand-in for the host platform's SDK: form metadata (business info, layout, copies).
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Core.Metadata
{
    public abstract class MetadataObject
    {
        public object CreateCopy() { return ObjectUtils.CreateCopy(this); }
    }

    public abstract class AbstractBusinessMetadata : MetadataObject
    {
        public string Id { get; set; }
        public LocaleValue Name { get; set; }
        public int ModelTypeId { get; set; }
        public int ModelTypeSubId { get; set; }
        public bool IsInheritElement { get; set; }
        public string BaseObjectId { get; set; }
        public string Version { get; set; }
        public string OldId { get; set; }
    }

    public class FormMetadata : AbstractBusinessMetadata
    {
        public bool _bUpdateIdToKey;
        public BusinessInfo BusinessInfo { get; set; }
        public List<LayoutInfo> LayoutInfos { get; } = new List<LayoutInfo>();
        public List<object> WizardSteps { get; } = new List<object>();

        public LayoutInfo GetLayoutInfo() { return LayoutInfos.FirstOrDefault(); }
    }

    public abstract class Element : MetadataObject
    {
        public string Key { get; set; }
        public LocaleValue Name { get; set; }
    }

    public class BusinessInfo : MetadataObject
    {
        public Form Form { get; set; }
        public List<Entity> Entrys { get; } = new List<Entity>();

        public List<Element> Elements
        {
            get { return new Element[] { Form }.Concat(Entrys).Concat(GetFieldList()).ToList(); }
        }

        public Form GetForm() { return Form; }

        public Entity GetEntity(int index) { return Entrys[index]; }

        public Entity GetEntity(string key) { return Entrys.FirstOrDefault(e => StringUtils.EqualsIgnoreCase(e.Key, key)); }

        public EntryEntity GetEntryEntity(string key) { return GetEntity(key) as EntryEntity; }

        public List<Field> GetFieldList() { return Entrys.SelectMany(e => e.Fields).ToList(); }

        public Field GetField(string key) { return Entrys.SelectMany(e => e.Fields).FirstOrDefault(f => StringUtils.EqualsIgnoreCase(f.Key, key)); }

        public void Add(Field field)
        {
            (GetEntity(field.EntityKey) ?? Entrys[0]).Fields.Add(field);
        }

        public DynamicObjectType GetDynamicObjectType()
        {
            Entity head = Entrys[0];
            if (head.DynamicObjectType == null)
            {
                DynamicObjectType type = BuilderHeaderDataType(Form, (HeadEntity)head);
                foreach (Entity e in Entrys.Where(e => e is EntryEntity && !(e is SubEntryEntity)))
                {
                    RegisterEntry(type, e);
                }
                head.DynamicObjectType = type;
            }
            return head.DynamicObjectType;
        }

        private void RegisterEntry(DynamicObjectType owner, Entity entity)
        {
            DynamicObjectType type = BuildType(entity.Key, entity);
            foreach (SubEntryEntity sub in Entrys.OfType<SubEntryEntity>().Where(s => StringUtils.EqualsIgnoreCase(s.ParentEntityKey, entity.Key)))
            {
                RegisterEntry(type, sub);
            }
            entity.DynamicObjectType = type;
            entity.DynamicProperty = owner.RegisterCollectionProperty(entity.EntryName, type);
        }

        public static DynamicObjectType BuilderHeaderDataType(Form form, HeadEntity headEntity)
        {
            return BuildType(form.Id, headEntity);
        }

        private static DynamicObjectType BuildType(string name, Entity entity)
        {
            DynamicObjectType type = new DynamicObjectType(name);
            type.RegisterSimpleProperty("Id", typeof(object));
            foreach (Field f in entity.Fields.Where(f => f.PropertyType != null))
            {
                f.DynamicProperty = type.RegisterSimpleProperty(f.PropertyName, f.PropertyType, f.DefaultValue);
                if (f is BaseDataField)
                {
                    ((BaseDataField)f).RefIDDynamicProperty = type.RegisterSimpleProperty(f.PropertyName + "_Id", typeof(object));
                }
            }
            return type;
        }
    }

    public class LayoutInfo : MetadataObject
    {
        public LayoutInfo() { }

        /// <summary>An entity's own layout: its controls are its fields.</summary>
        internal LayoutInfo(IEnumerable<Appearance> appearances) { Appearances.AddRange(appearances); entityLayout = true; }

        private readonly bool entityLayout;

        public List<Appearance> Appearances { get; } = new List<Appearance>();

        public List<ControlAppearance> Controls
        {
            get { return Appearances.OfType<ControlAppearance>().Where(c => entityLayout || string.IsNullOrEmpty(c.EntityKey) || c is EntityAppearance).ToList(); }
        }

        public void Add(Appearance appearance)
        {
            EntityAppearance ea = appearance as EntityAppearance;
            if (ea != null) ea.Owner = this;
            Appearances.Add(appearance);
        }

        public FormAppearance GetFormAppearance() { return Appearances.OfType<FormAppearance>().FirstOrDefault(); }

        public ControlAppearance GetAppearance(string key) { return GetControlAppearance(key); }

        public ControlAppearance GetControlAppearance(string key)
        {
            return Appearances.OfType<ControlAppearance>().FirstOrDefault(a => StringUtils.EqualsIgnoreCase(a.Key, key));
        }

        public EntityAppearance GetEntityAppearance(string key) { return GetControlAppearance(key) as EntityAppearance; }

        public EntryEntityAppearance GetEntryEntityAppearance(string key) { return GetControlAppearance(key) as EntryEntityAppearance; }
    }

    public abstract class Appearance : MetadataObject
    {
        public string Key { get; set; }
        public string Kind { get; set; }
    }

    public class EnumItem
    {
        public int Seq { get; set; }
        public string Value { get; set; }
        public string EnumId { get; set; }
        public LocaleValue Caption { get; set; }
    }

    public class TreeNode
    {
        public string id { get; set; }
        public string text { get; set; }
        public string cls { get; set; }
        public string parentid { get; set; }
        public List<TreeNode> children { get; set; } = new List<TreeNode>();
    }

    public class FormatCondition : ICloneable
    {
        public string Key { get; set; }
        public LocaleValue Desc { get; set; }
        public string BackColor { get; set; }
        public bool ApplayRow { get; set; }
        public bool FontBold { get; set; }
        public Kingdee.BOS.Core.Enums.FieldType FieldType { get; set; }
        public Kingdee.BOS.Core.Enums.ConditionType Condition { get; set; }
        public string Cellvalue1 { get; set; }

        public object Clone() { return MemberwiseClone(); }
    }

    public static class FireUpdateEvent
    {
        public const int No = 0;
        public const int Yes = 1;
    }
}
