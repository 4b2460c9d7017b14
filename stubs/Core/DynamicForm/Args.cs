// Stand-in for the host platform's SDK: form plug-in event arguments.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class FormOperation
    {
        public const string Operation_Close = "CLOSE";
        public const string Operation_Refresh = "REFRESH";
        public const string Operation_Save = "SAVE";
        public string Operation { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.Operation
{
    public class DoOperation
    {
        public FormOperation FormOperation { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class InitializeEventArgs : EventArgs
    {
        public DynamicFormOpenParameter Paramter { get; set; }
    }

    public class PreOpenFormEventArgs : EventArgs
    {
        public Context Context { get; set; }
        public DynamicFormOpenParameter OpenParameter { get; set; }
        public bool Cancel { get; set; }
        public string CancelMessage { get; set; }
    }

    public class SetBusinessInfoArgs : EventArgs
    {
        public BusinessInfo BusinessInfo { get; set; }
        public BusinessInfo BillBusinessInfo { get; set; }
    }

    public class SetLayoutInfoArgs : EventArgs
    {
        public LayoutInfo LayoutInfo { get; set; }
    }

    public class BizDataEventArgs : EventArgs
    {
        public DynamicObject BizDataObject { get; set; }
        public bool IsExecuteRule { get; set; }
    }

    public class DataChangedEventArgs : EventArgs
    {
        public Field Field { get; set; }
        public string Key { get { return Field == null ? null : Field.Key; } }
        public int Row { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }

    public class BeforeUpdateValueEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int Row { get; set; }
        public object Value { get; set; }
        public bool Cancel { get; set; }
    }

    public class ButtonClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string MenuKey { get; set; }
        public bool Cancel { get; set; }
    }

    public class BarItemClickEventArgs : EventArgs
    {
        public string BarItemKey { get; set; }
        public string ParentKey { get; set; }
        public bool Cancel { get; set; }
    }

    public class AfterBarItemClickEventArgs : EventArgs
    {
        public string BarItemKey { get; set; }
        public string ParentKey { get; set; }
    }

    public class EntityRowClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int Row { get; set; }
    }

    public class CustomEventsArgs : EventArgs
    {
        public string Key { get; set; }
        public string EventName { get; set; }
        public string EventArgs { get; set; }
    }

    public class TreeNodeArgs : EventArgs
    {
        public string Key { get; set; }
        public string NodeId { get; set; }
        public bool Cancel { get; set; }
    }

    public class ListViewClickArgs : EventArgs
    {
        public string Key { get; set; }
        public string SelectItemId { get; set; }
    }

    public class ContextMenuItemClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string BarItemKey { get; set; }
        public JSONArray Datas { get; set; }
        public bool Cancel { get; set; }
    }

    public class BeforeDoOperationEventArgs : EventArgs
    {
        public Kingdee.BOS.Core.DynamicForm.Operation.DoOperation Operation { get; set; }
        public bool Cancel { get; set; }
    }

    public class AfterDoOperationEventArgs : EventArgs
    {
        public FormOperation Operation { get; set; }
        public bool ExecuteResult { get; set; }
        public IOperationResult OperationResult { get; set; }
    }

    public class CreateDataBinderArgs : EventArgs
    {
        public IDynamicFormState FormState { get; set; }
        public Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractDynamicFormDataBinder DataBinder { get; set; }
    }

    public class CreateControlEventArgs : EventArgs
    {
        public ControlAppearance ControlAppearance { get; set; }
        public JSONObject Control { get; set; }
    }

    public class QueryProgressValueEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int Value { get; set; }
        public string Caption { get; set; }
    }

    public class BeforeClosedEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class AfterDeleteRowEventArgs : EventArgs
    {
        public string EntityKey { get; set; }
        public int Row { get; set; }
    }

    public class BeforeF7SelectEventArgs : EventArgs
    {
        public string FieldKey { get; set; }
        public int Row { get; set; }
        public bool Cancel { get; set; }
    }
}
