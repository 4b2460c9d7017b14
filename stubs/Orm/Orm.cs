// Stand-in for the host platform's SDK: the ORM's property bags and their types.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    /// <summary>
    /// Values live in a case-insensitive dictionary, unset names fall back to the type's registered
    /// default, and child collections are made on first read, but no change tracking is kept, since
    /// SetDirty below records nothing.
    /// </summary>
    public abstract class DynamicMetadata
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public class DynamicProperty : DynamicMetadata
    {
        public DynamicProperty(string name, Type propertyType, object defaultValue = null)
        {
            this.Name = name;
            this.PropertyType = propertyType;
            this.DefaultValue = defaultValue ?? (propertyType != null && propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null);
        }

        public Type PropertyType { get; set; }

        public object DefaultValue { get; set; }
    }

    public class DynamicCollectionProperty : DynamicProperty
    {
        public DynamicCollectionProperty(string name, DynamicObjectType itemType)
            : base(name, typeof(Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection))
        {
            this.CollectionItemPropertyType = itemType;
        }

        public DynamicObjectType CollectionItemPropertyType { get; set; }
    }

    public class DynamicPropertyCollection : KeyedCollection<string, DynamicProperty>
    {
        public DynamicPropertyCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public bool ContainsKey(string name)
        {
            return this.Contains(name);
        }

        public bool TryGetValue(string name, out DynamicProperty property)
        {
            property = this.Contains(name) ? this[name] : null;
            return property != null;
        }

        protected override string GetKeyForItem(DynamicProperty item)
        {
            return item.Name;
        }
    }

    public class DynamicObjectType : DynamicMetadata
    {
        public DynamicObjectType(string name)
        {
            this.Name = name;
            this.Properties = new DynamicPropertyCollection();
        }

        public DynamicPropertyCollection Properties { get; private set; }

        public DynamicProperty RegisterProperty(DynamicProperty property)
        {
            this.Properties.Remove(property.Name);
            this.Properties.Add(property);
            return property;
        }

        public DynamicProperty RegisterSimpleProperty(string name, Type propertyType, object defaultValue = null)
        {
            return this.RegisterProperty(new DynamicProperty(name, propertyType, defaultValue));
        }

        public DynamicProperty RegisterCollectionProperty(string name, DynamicObjectType itemType)
        {
            return this.RegisterProperty(new DynamicCollectionProperty(name, itemType));
        }
    }
}

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DataEntityState
    {
        /// <summary>
        /// SetDirty has an empty body in this stub, so an object never knows whether it was
        /// modified, unlike the platform's ORM, which records that state on each change and clears
        /// it after loading or saving.
        /// </summary>
        public void SetDirty(bool value)
        {
        }
    }

    public class DynamicObject : System.Dynamic.DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DynamicObject(DynamicObjectType dt)
        {
            this.DynamicObjectType = dt;
            this.DataEntityState = new DataEntityState();
        }

        public DynamicObjectType DynamicObjectType { get; private set; }

        public DataEntityState DataEntityState { get; private set; }

        public object Parent { get; set; }

        public IEnumerable<string> Keys
        {
            get { return this.values.Keys; }
        }

        public object this[string name]
        {
            get
            {
                object value;
                if (this.values.TryGetValue(name, out value))
                {
                    return value;
                }
                DynamicProperty p;
                if (this.DynamicObjectType == null || !this.DynamicObjectType.Properties.TryGetValue(name, out p))
                {
                    return null;
                }
                var cp = p as DynamicCollectionProperty;
                if (cp != null)
                {
                    value = new DynamicObjectCollection(cp.CollectionItemPropertyType, this);
                    this.values[name] = value;
                    return value;
                }
                return p.DefaultValue;
            }
            set
            {
                this.values[name] = value;
                this.DataEntityState.SetDirty(true);
            }
        }

        public object this[DynamicProperty property]
        {
            get { return this[property.Name]; }
            set { this[property.Name] = value; }
        }

        public bool Contains(string name)
        {
            return this.values.ContainsKey(name) || (this.DynamicObjectType != null && this.DynamicObjectType.Properties.ContainsKey(name));
        }

        public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(System.Dynamic.SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return this.values.Keys.ToList();
        }
    }

    public class DynamicObjectCollection : Collection<DynamicObject>
    {
        public DynamicObjectCollection(DynamicObjectType dt, object parent = null)
        {
            this.DynamicCollectionItemPropertyType = dt;
            this.Parent = parent;
        }

        public DynamicObjectType DynamicCollectionItemPropertyType { get; private set; }

        public object Parent { get; set; }

        public void AddRange(IEnumerable<DynamicObject> items)
        {
            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        protected override void InsertItem(int index, DynamicObject item)
        {
            if (item != null && this.Parent != null)
            {
                item.Parent = this.Parent;
            }
            base.InsertItem(index, item);
        }
    }

    public class OQLFilter
    {
        public string FilterString { get; set; }

        public static OQLFilter CreateHeadEntityFilter(string filter)
        {
            return new OQLFilter { FilterString = filter };
        }
    }
}
