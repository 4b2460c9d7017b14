// Stand-in for the host platform's SDK: bill plug-in base, bill show parameter and bill event arguments.
using System;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill
{
    public class BillShowParameter : DynamicFormShowParameter
    {
        public object PKey { get; set; }
        public OperationStatus Status { get; set; } = OperationStatus.ADDNEW;
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class LoadDataEventArgs : EventArgs
    {
        public object PrimaryKeyValue { get; set; }
        public DynamicObject BizDataObject { get; set; }
    }

    public class BeforeSaveEventArgs : EventArgs
    {
        public DynamicObject[] DynamicObjects { get; set; }
        public bool Cancel { get; set; }
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    public abstract class AbstractBillPlugIn : AbstractDynamicFormPlugIn
    {
        public virtual void LoadData(LoadDataEventArgs e) { }
        public virtual void AfterLoadData(EventArgs e) { }
        public virtual void BeforeSave(BeforeSaveEventArgs e) { }
    }
}
