// Stand-in for the host platform's SDK: form, entity, field, control and bar elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form : Element
    {
        public string Id { get; set; }
        public string PkFieldName { get; set; }
        public string SubsysId { get; set; }
        public List<PlugIn> FormPlugins { get; } = new List<PlugIn>();
        /// <summary>Plug-ins of the form's list (the form opened with a ListShowParameter).</summary>
        public List<PlugIn> ListPlugins { get; } = new List<PlugIn>();
        /// <summary>Stand-in: class of a system report's data service, and the report's filter form.</summary>
        public string ReportService { get; set; }
        public string FilterFormId { get; set; }
        public List<PlugIn> WebFormBuilderPlugins { get; } = new List<PlugIn>();
        public List<FormatCondition> ListFormatConditions { get; } = new List<FormatCondition>();
        /// <summary>Stand-in: bar item key to the field values its bound status operation sets before the save ("@User", "@Now").</summary>
        public Dictionary<string, Dictionary<string, object>> BarOperations { get; } = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
    }

    public class PlugIn
    {
        public string ClassName { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public class FormAppearance : Appearance, IMenuSurport
    {
        public int Width { get; set; } = 800;
        public int Height { get; set; } = 600;
        public BarDataManager Menu { get; set; } = new BarDataManager();
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    using Kingdee.BOS.Core.Metadata.FieldElement;

    public class Entity : Element
    {
        private string entryName;
        public string EntryName { get { return entryName ?? Key; } set { entryName = value; } }
        public string TableName { get; set; }
        public string EntryPkFieldName { get; set; }
        public string SeqFieldKey { get; set; }
        public List<Field> Fields { get; } = new List<Field>();
        public DynamicObjectType DynamicObjectType { get; set; }
        public DynamicProperty DynamicProperty { get; set; }
    }

    public class HeadEntity : Entity { }

    public class EntryEntity : Entity { }

    public class SubEntryEntity : EntryEntity
    {
        public string ParentEntityKey { get; set; }
    }

    public class EntityAppearance : ControlAppearance
    {
        internal LayoutInfo Owner { get; set; }
        public Entity Entity { get; set; }

        LayoutInfo layoutinfo;

        /// <summary>The entity's own appearances, taken once from its form's layout (they stay its own when code moves them elsewhere).</summary>
        public LayoutInfo Layoutinfo
        {
            get
            {
                return layoutinfo ?? (layoutinfo = new LayoutInfo(Owner == null ? Enumerable.Empty<Appearance>() : Owner.Appearances.OfType<ControlAppearance>()
                    .Where(a => a != this && StringUtils.EqualsIgnoreCase(a.EntityKey, Key)).ToList()));
            }
        }
    }

    public class HeadEntityAppearance : EntityAppearance { }

    public class SubHeadEntityAppearance : EntityAppearance { }

    public class EntryEntityAppearance : EntityAppearance, IMenuSurport
    {
        public BarDataManager Menu { get; set; } = new BarDataManager();
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    using Kingdee.BOS.Core.Metadata.ControlElement;

    public class Field : Element
    {
        public string EntityKey { get; set; }
        public string PropertyName { get; set; }
        public string FieldName { get; set; }
        public string Kind { get; set; }
        public int ListTabIndex { get; set; }
        public int FireUpdateEvent { get; set; }
        public object DefaultValue { get; set; }
        public DynamicProperty DynamicProperty { get; set; }

        public virtual Type PropertyType
        {
            get
            {
                switch (Kind)
                {
                    case "Button": case "Label": return null;
                    case "Integer": return typeof(int);
                    case "Decimal": return typeof(decimal);
                    case "Date": case "ModifyDate": return typeof(DateTime?);
                    case "Check": return typeof(bool);
                    default: return typeof(string);
                }
            }
        }
    }

    public class IntegerField : Field { }

    public class BaseDataField : Field
    {
        public string LookUpObjectId { get; set; }
        public DynamicObjectType RefFormDynamicObjectType { get; set; }
        public DynamicProperty RefIDDynamicProperty { get; set; }
        public override Type PropertyType { get { return typeof(DynamicObject); } }
    }

    public class FieldAppearance : ControlAppearance
    {
        public int MustInput { get; set; }
        public bool IsBillVisible() { return Visible != 0; }
    }
}

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class ControlAppearance : Appearance
    {
        private string originKey;
        public string OriginKey { get { return originKey ?? Key; } set { originKey = value; } }
        public string EntityKey { get; set; }
        public LocaleValue Caption { get; set; }
        public LocaleValue Left { get; set; } = new LocaleValue("0");
        public LocaleValue Top { get; set; } = new LocaleValue("0");
        public LocaleValue Width { get; set; } = new LocaleValue("100");
        public LocaleValue Height { get; set; } = new LocaleValue("21");
        public LocaleValue LabelWidth { get; set; } = new LocaleValue("80");
        public int Visible { get; set; } = -1;
        public int Locked { get; set; }
    }

    public class ToolBarCtrlAppearance : ControlAppearance, IMenuSurport
    {
        public BarDataManager Menu { get; set; } = new BarDataManager();
    }

    public interface IMenuSurport
    {
        BarDataManager Menu { get; }
    }
}

namespace Kingdee.BOS.Core.Metadata.BarElement
{
    public class BarItem
    {
        public string Key { get; set; }
        public LocaleValue Caption { get; set; }
        public int Visible { get; set; } = -1;
    }

    public class ToolBar : BarItem { }

    public class BarDataManager
    {
        public List<BarItem> BarItems { get; } = new List<BarItem>();

        public BarItem GetBarItem(string key) { return BarItems.FirstOrDefault(b => StringUtils.EqualsIgnoreCase(b.Key, key)); }
    }
}

namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class TopClass
    {
        public string Id { get; set; }
        public LocaleValue Name { get; set; }
        public int Seq { get; set; }
        public List<SubSystem> SubSystemList { get; } = new List<SubSystem>();
    }

    public class SubSystem
    {
        public string Id { get; set; }
        public string Number { get; set; }
        public LocaleValue Name { get; set; }
        public string TopClassID { get; set; }
        public int Seq { get; set; }
    }
}
