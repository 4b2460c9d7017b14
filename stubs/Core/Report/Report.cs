// Stand-in for the host platform's SDK: system report plug-in base and its cell format arguments.
using System;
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

namespace Kingdee.BOS.Core.Report.PlugIn
{
    public abstract class AbstractSysReportPlugIn : AbstractDynamicFormPlugIn
    {
        public IDynamicFormView SysReportView { get { return View; } }
        public virtual void FormatCellValue(FormatCellValueArgs e) { }
    }
}
