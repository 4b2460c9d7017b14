// Stand-in for the host platform's SDK: system report plug-in base and its cell format arguments.
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;

namespace Kingdee.BOS.Core.Report.PlugIn.Args
{
    public class ReportHeader
    {
        public string Key { get; set; }
    }

    public class FormatCellValueArgs : EventArgs
    {
        public ReportHeader Header { get; set; }
        public object Value { get; set; }
        public string FormateValue { get; set; }
    }
}

namespace Kingdee.BOS.Core.Report
{
    /// <summary>What a system report's data service gets: the report's open parameters and the values of its filter form (null without one).</summary>
    public class ReportParameter
    {
        public Dictionary<string, object> CustomParams { get; set; }
        public Kingdee.BOS.Orm.DataEntity.DynamicObject CustomFilter { get; set; }
    }

    /// <summary>The server-side data service that a system report's definition names: one row a report line, columns named by the report's field keys.</summary>
    public abstract class SysReportBaseService
    {
        public abstract DataTable GetData(Context ctx, ReportParameter parameter);
    }
}

namespace Kingdee.BOS.Core.Report.PlugIn
{
    public abstract class AbstractSysReportPlugIn : AbstractDynamicFormPlugIn
    {
        public IDynamicFormView SysReportView { get { return View; } }
        public virtual void FormatCellValue(FormatCellValueArgs e) { }
    }
}
