// Stand-in for the host platform's SDK: the data model of an open form; values set by code fire DataChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Host
{
    public class HostModel : IDynamicFormModel, ICommonFilterModelService
    {
        readonly HostView view;
        readonly Dictionary<string, int> currentRows = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        int initializing;

        public HostModel(HostView view) { this.view = view; }

        public DynamicObject DataObject { get; set; }
        public BusinessInfo BusinessInfo { get { return view.BusinessInfo; } }
        public List<UserType> UserTypes { get { return view.Host.UserTypes; } }
        public string FormId { get; set; }
        public FilterObject FilterObject { get; } = new FilterObject();

        Entity EntityOf(Field field)
        {
            return BusinessInfo.GetEntity(field.EntityKey) ?? BusinessInfo.Entrys.FirstOrDefault();
        }

        public DynamicObjectCollection GetEntityDataObject(Entity entity)
        {
            if (entity == null || entity is HeadEntity) return null;
            DynamicObject owner = DataObject;
            var sub = entity as SubEntryEntity;
            if (sub != null)
            {
                Entity parent = BusinessInfo.GetEntity(sub.ParentEntityKey);
                owner = GetEntityDataObject(parent, GetEntryCurrentRowIndex(parent.Key));
            }
            return owner == null ? null : owner[entity.EntryName] as DynamicObjectCollection;
        }

        public DynamicObject GetEntityDataObject(Entity entity, int row)
        {
            if (entity is HeadEntity) return DataObject;
            DynamicObjectCollection rows = GetEntityDataObject(entity);
            return rows != null && row >= 0 && row < rows.Count ? rows[row] : null;
        }

        DynamicObject RowOf(Field field, int row)
        {
            Entity entity = EntityOf(field);
            if (entity == null || entity is HeadEntity) return DataObject;
            return GetEntityDataObject(entity, row < 0 ? GetEntryCurrentRowIndex(entity.Key) : row);
        }

        public object GetValue(string key) { return GetValue(key, -1); }

        public object GetValue(string key, int row)
        {
            Field field = BusinessInfo.GetField(key);
            if (field == null) return DataObject == null ? null : DataObject[key];
            DynamicObject obj = RowOf(field, row);
            return obj == null ? null : obj[field.PropertyName];
        }

        public void SetValue(string key, object value) { SetValue(key, value, -1); }

        public void SetValue(string key, object value, int row)
        {
            Field field = BusinessInfo.GetField(key);
            if (field == null)
            {
                DataObject[key] = value;
                return;
            }
            DynamicObject obj = RowOf(field, row);
            if (obj == null) throw new ArgumentOutOfRangeException("row", key + " has no row " + row);
            object old = obj[field.PropertyName];
            var baseData = field as BaseDataField;
            if (baseData != null && !(value is DynamicObject))
            {
                if (Equals(System.Convert.ToString(obj[field.PropertyName + "_Id"]), System.Convert.ToString(value))) return;
                LoadFieldDataWithCoreFilter(baseData, value, obj);
            }
            else
            {
                if (Equals(old, value)) return;
                obj[field.PropertyName] = value;
                if (baseData != null) obj[field.PropertyName + "_Id"] = value == null ? null : ((DynamicObject)value)["Id"];
            }
            if (initializing > 0) return;
            int r = EntityOf(field) is HeadEntity ? 0 : row < 0 ? GetEntryCurrentRowIndex(field.EntityKey) : row;
            RunRules(RaiseEventType.ValueChanged | RaiseEventType.AfterChange | RaiseEventType.AfterPropertyChanged, field.Key, obj);
            var e = new DataChangedEventArgs { Field = field, Row = r, OldValue = old, NewValue = obj[field.PropertyName] };
            view.Fire(p => p.DataChanged(e));
        }

        internal object Convert(string key, object value)
        {
            Field field = BusinessInfo.GetField(key);
            Type type = field == null || field is BaseDataField ? null : Nullable.GetUnderlyingType(field.PropertyType ?? typeof(string)) ?? field.PropertyType;
            if (type == null || value == null || type.IsInstanceOfType(value)) return value;
            if (value is string && string.IsNullOrEmpty((string)value)) return null;
            if (type == typeof(bool) && value is string) return (string)value == "1" || bool.Parse((string)value);
            return System.Convert.ChangeType(value, type);
        }

        internal void RunRules(RaiseEventType type, string fieldKey, DynamicObject obj)
        {
            foreach (PluginRule rule in view.RuleContainer.Rules.ToList())
            {
                if ((rule.EventType & type) == 0) continue;
                if (fieldKey != null && rule.FieldKeys != null && rule.FieldKeys.Length > 0 && !rule.FieldKeys.Contains(fieldKey, StringComparer.OrdinalIgnoreCase)) continue;
                Entity entity = BusinessInfo.GetEntity(rule.EntityKey);
                IEnumerable<DynamicObject> targets = fieldKey != null || entity == null || entity is HeadEntity ? new[] { entity is HeadEntity || entity == null ? DataObject : obj }
                    : (IEnumerable<DynamicObject>)GetEntityDataObject(entity) ?? new DynamicObject[0];
                foreach (DynamicObject target in targets.Where(t => t != null).ToList()) rule.Action(target, new RuleSender { ActiveObject = target, View = view });
            }
        }

        public void SetItemValueByNumber(string key, string number, int row)
        {
            var field = BusinessInfo.GetField(key) as BaseDataField;
            if (field == null || string.IsNullOrEmpty(field.LookUpObjectId))
            {
                SetValue(key, number, row);
                return;
            }
            BusinessInfo info = FormMetaDataCache.GetCachedFormMetaData(view.Context, field.LookUpObjectId).BusinessInfo;
            object id = DBUtils.ExecuteScalar(view.Context, string.Format("select {0} from {1} where {2} = @N", info.GetForm().PkFieldName, info.Entrys[0].TableName, info.GetField("FNumber").FieldName),
                new[] { new SqlParam("@N", KDDbType.String, number) });
            SetValue(key, id, row);
        }

        public int GetEntryRowCount(string entityKey)
        {
            DynamicObjectCollection rows = GetEntityDataObject(BusinessInfo.GetEntity(entityKey));
            return rows == null ? 0 : rows.Count;
        }

        public int GetEntryCurrentRowIndex(string entityKey)
        {
            int row;
            return entityKey != null && currentRows.TryGetValue(entityKey, out row) ? row : 0;
        }

        public void SetEntryCurrentRowIndex(string entityKey, int row) { currentRows[entityKey] = row; }

        /// <summary>
        /// This stub only adds the row. The platform's model also fires AfterCreateNewEntryRow to
        /// the plug-ins, which this never does.
        /// </summary>
        public void CreateNewEntryRow(Entity entity, int index)
        {
            DynamicObjectCollection rows = GetEntityDataObject(entity);
            var row = new DynamicObject(entity.DynamicObjectType ?? rows.DynamicCollectionItemPropertyType);
            if (index < 0 || index > rows.Count) rows.Add(row); else rows.Insert(index, row);
        }

        public void DeleteEntryRow(string entityKey, int row)
        {
            Entity entity = BusinessInfo.GetEntity(entityKey);
            DynamicObject obj = GetEntityDataObject(entity, row);
            if (obj == null) return;
            GetEntityDataObject(entity).RemoveAt(row);
            RunRules(RaiseEventType.Delete, null, DataObject);
            view.Fire(p => p.AfterDeleteRow(new AfterDeleteRowEventArgs { EntityKey = entityKey, Row = row }));
        }

        public void DeleteEntryData(string entityKey)
        {
            DynamicObjectCollection rows = GetEntityDataObject(BusinessInfo.GetEntity(entityKey));
            if (rows != null) rows.Clear();
        }

        public object GetPKValue() { return DataObject == null ? null : DataObject["Id"]; }

        public void BeginIniti() { initializing++; }

        public void EndIniti() { if (initializing > 0) initializing--; }

        public void WriteLog(LogObject log) { LogServiceHelper.WriteLog(view.Context, log); }

        public object LoadFieldDataWithCoreFilter(BaseDataField field, object id, DynamicObject row)
        {
            DynamicObject refObj = null;
            if (id != null && !string.IsNullOrEmpty(field.LookUpObjectId) && !"0".Equals(System.Convert.ToString(id)))
            {
                FormMetadata meta = FormMetaDataCache.GetCachedFormMetaData(view.Context, field.LookUpObjectId);
                refObj = BusinessDataServiceHelper.Load(view.Context, new[] { id }, meta.BusinessInfo.GetDynamicObjectType()).FirstOrDefault();
            }
            row[field.PropertyName] = refObj;
            row[field.PropertyName + "_Id"] = id;
            return refObj;
        }
    }

    /// <summary>The rule's sender; as a dynamic it also reads the active row's fields by their keys (sender.FOrgOrgId).</summary>
    public class RuleSender : System.Dynamic.DynamicObject
    {
        public DynamicObject ActiveObject { get; set; }
        public IDynamicFormView View { get; set; }

        public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
        {
            Field field = View.BusinessInfo.GetField(binder.Name);
            result = ActiveObject == null ? null : ActiveObject[field == null ? binder.Name : field.PropertyName];
            return true;
        }
    }
}
