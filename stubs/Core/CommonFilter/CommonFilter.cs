// Stand-in for the host platform's SDK: filter dialog plug-in base and filter parameter.
using System;
using System.Collections.Generic;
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

    public class FilterObject
    {
        public object FilterMetaData { get; set; }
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
    public abstract class AbstractCommonFilterPlugIn : AbstractDynamicFormPlugIn
    {
        public virtual void OnParseSetting(OnParseSettingEventArgs e) { }
        public virtual void FireBeforeBindFilterMetadata(EventArgs e) { }
        public virtual void FireBeforeSelectTreeNodeScheme(TreeNodeArgs e) { }
    }
}
