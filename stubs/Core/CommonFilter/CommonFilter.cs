// Stand-in for the host platform's SDK: filter dialog plug-in base and filter parameter.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.CommonFilter.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterColumn
    {
        public string Key { get; set; }
    }

    public class FilterParameter
    {
        public List<FilterColumn> ColumnInfo { get; set; } = new List<FilterColumn>();
        public string FilterString { get; set; }
        public string SortString { get; set; }
        public DynamicObject CustomFilter { get; set; }
    }

    public class FilterField
    {
        public string Key { get; set; }
        public LocaleValue Caption { get; set; }
        public string FieldName { get; set; }
    }

    public class FilterObject
    {
        public object FilterMetaData { get; set; }
        public List<FilterField> AllFilterFieldList { get; } = new List<FilterField>();
    }

    public interface ICommonFilterModelService
    {
        string FormId { get; set; }
        FilterObject FilterObject { get; }
    }
}

namespace Kingdee.BOS.Core.CommonFilter.PlugIn.Args
{
    public class OnParseSettingEventArgs : EventArgs { }
}

namespace Kingdee.BOS.Core.CommonFilter.PlugIn
{
    /// <summary>
    /// The host's common filter dialog: a condition (FFilterField, FCompare "like" or "=",
    /// FFilterValue), a sort (FSortField, FSortOrder), the columns to show (FColumns, keys
    /// separated by commas, all when empty) and the form's own fields, returned by FBtnOK as a
    /// FilterParameter.
    /// </summary>
    public abstract class AbstractCommonFilterPlugIn : AbstractDynamicFormPlugIn
    {
        List<FilterField> Fields { get { return ((ICommonFilterModelService)View.Model).FilterObject.AllFilterFieldList; } }

        public override void AfterBindData(EventArgs e)
        {
            var items = Fields.Select((f, i) => new Kingdee.BOS.Core.Metadata.EnumItem { Seq = i, Value = f.Key, Caption = f.Caption }).ToList();
            foreach (string key in new[] { "FFilterField", "FSortField" })
            {
                var combo = View.GetControl<ComboFieldEditor>(key);
                if (combo != null) combo.SetComboItems(items);
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (string.Equals(e.Key, "FBtnOK", StringComparison.OrdinalIgnoreCase))
            {
                var result = new FilterParameter { CustomFilter = View.Model.DataObject };
                Func<string, FilterField> chosen = key => Fields.FirstOrDefault(f => string.Equals(f.Key, Convert.ToString(View.Model.GetValue(key)), StringComparison.OrdinalIgnoreCase));
                FilterField field = chosen("FFilterField");
                string value = Convert.ToString(View.Model.GetValue("FFilterValue")).Replace("'", "''");
                if (field != null && value.Length > 0)
                {
                    result.FilterString = "=".Equals(View.Model.GetValue("FCompare")) ? field.FieldName + " = '" + value + "'" : field.FieldName + " like '%" + value + "%'";
                }
                FilterField sort = chosen("FSortField");
                if (sort != null) result.SortString = sort.FieldName + ("desc".Equals(View.Model.GetValue("FSortOrder")) ? " desc" : " asc");
                var columns = Convert.ToString(View.Model.GetValue("FColumns")).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                result.ColumnInfo.AddRange(Fields.Where(f => columns.Length == 0 || columns.Contains(f.Key, StringComparer.OrdinalIgnoreCase)).Select(f => new FilterColumn { Key = f.Key }));
                View.ReturnToParentWindow(new FormResult(result));
                View.Close();
            }
            else if (string.Equals(e.Key, "FBtnCancel", StringComparison.OrdinalIgnoreCase))
            {
                View.Close();
            }
        }

        public virtual void OnParseSetting(OnParseSettingEventArgs e) { }
        public virtual void FireBeforeBindFilterMetadata(EventArgs e) { }
        public virtual void FireBeforeSelectTreeNodeScheme(TreeNodeArgs e) { }
    }
}
