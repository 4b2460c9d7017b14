// Stand-in for the host platform's SDK: form plug-in base classes with their virtual events.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public abstract class AbstractDynamicFormPlugIn
    {
        public IDynamicFormView View { get; private set; }
        public IDynamicFormModel Model { get { return View == null ? null : View.Model; } }
        public Context Context { get { return View == null ? null : View.Context; } }
        public void SetView(IDynamicFormView view) { View = view; }

        public virtual void PreOpenForm(PreOpenFormEventArgs e) { }
        public virtual void OnInitialize(InitializeEventArgs e) { }
        public virtual void OnSetBusinessInfo(SetBusinessInfoArgs e) { }
        public virtual void OnSetLayoutInfo(SetLayoutInfoArgs e) { }
        public virtual void OnCreateDataBinder(CreateDataBinderArgs e) { }
        public virtual void CreateNewData(BizDataEventArgs e) { }
        public virtual void OnLoad(EventArgs e) { }
        public virtual void BeforeBindData(EventArgs e) { }
        public virtual void AfterBindData(EventArgs e) { }
        public virtual void BeforeUpdateValue(BeforeUpdateValueEventArgs e) { }
        public virtual void DataChanged(DataChangedEventArgs e) { }
        public virtual void ButtonClick(ButtonClickEventArgs e) { }
        public virtual void BarItemClick(BarItemClickEventArgs e) { }
        public virtual void AfterBarItemClick(AfterBarItemClickEventArgs e) { }
        public virtual void EntryBarItemClick(BarItemClickEventArgs e) { }
        public virtual void ToolBarItemClick(BarItemClickEventArgs e) { }
        public virtual void ContextMenuItemClick(ContextMenuItemClickEventArgs e) { }
        public virtual void EntityRowClick(EntityRowClickEventArgs e) { }
        public virtual void EntityRowDoubleClick(EntityRowClickEventArgs e) { }
        public virtual List<TreeNode> GetTreeViewData(TreeNodeArgs e) { return null; }
        public virtual void TreeNodeClick(TreeNodeArgs e) { }
        public virtual void ListViewClick(ListViewClickArgs e) { }
        public virtual void CustomEvents(CustomEventsArgs e) { }
        public virtual void BeforeDoOperation(BeforeDoOperationEventArgs e) { }
        public virtual void AfterDoOperation(AfterDoOperationEventArgs e) { }
        public virtual void BeforeF7Select(BeforeF7SelectEventArgs e) { }
        public virtual void AfterDeleteRow(AfterDeleteRowEventArgs e) { }
        public virtual void OnQueryProgressValue(QueryProgressValueEventArgs e) { }
        public virtual void BeforeClosed(BeforeClosedEventArgs e) { }
        public virtual void Dispose() { }
    }

    public abstract class AbstractDynamicWebFormBuilderPlugIn
    {
        public IDynamicFormView View { get; private set; }
        public void SetView(IDynamicFormView view) { View = view; }
        public virtual void CreateControl(CreateControlEventArgs e) { }
        public virtual void CreateMainMenu(BarDataManager menu) { }
    }

    public class AbstractDynamicFormDataBinder
    {
        protected IDynamicFormView View { get; private set; }
        protected IDynamicFormModel Model { get { return View == null ? null : View.Model; } }
        protected IDynamicFormState FormState { get; private set; }
        public virtual void Initialize(IDynamicFormState state, IDynamicFormView view)
        {
            FormState = state;
            View = view;
        }
        public virtual void UpdateView() { }
    }
}
