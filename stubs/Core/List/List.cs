// Stand-in for the host platform's SDK: list plug-in base, look-up show parameter and selected rows.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;

namespace Kingdee.BOS.Core.List
{
    /// <summary>Opens a form's list: its rows, filtered by the list plug-ins; a look-up returns the selected rows.</summary>
    public class ListShowParameter : DynamicFormShowParameter
    {
        public bool IsLookUp { get; set; }
        public bool MultiSelect { get; set; } = true;
    }

    public class ListSelBillShowParameter : ListShowParameter
    {
        public bool IsShowApproved { get; set; }
        public bool IsShowUsed { get; set; }
    }

    public class ListSelectedRow
    {
        public object PrimaryKeyValue { get; set; }
        public string Name { get; set; }
    }

    public class ListSelectedRowCollection : List<ListSelectedRow> { }
}

namespace Kingdee.BOS.Core.List.PlugIn.Args
{
    public class FilterArgs : EventArgs
    {
        public string FilterString { get; set; }
        public void AppendQueryFilter(string filter)
        {
            FilterString = string.IsNullOrWhiteSpace(FilterString) || FilterString == filter ? filter : FilterString + " AND " + filter;
        }
    }
}

namespace Kingdee.BOS.Core.List.PlugIn
{
    public abstract class AbstractListPlugIn : AbstractDynamicFormPlugIn
    {
        public virtual void PrepareFilterParameter(FilterArgs e) { }
    }
}
