// Stand-in for the host platform's SDK: control objects of a form, keeping what code sets on them.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel
{
    public enum EntryGridFieldSortOrder { None, Ascend, Descend }

    public class Control
    {
        public string Key { get; set; }
        public ControlAppearance ControlAppearance { get; set; }
        public string Text { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Visible { get; set; } = true;
        public object Value { get; set; }
        public Dictionary<string, object> CustomProperties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public virtual void SetValue(object value) { Value = value; }
        public void SetCustomPropertyValue(string name, object value) { CustomProperties[name] = value; }
        /// <summary>
        /// The body is empty here, so no method is called, unlike the platform, where this calls
        /// the named method on the control in the browser client.
        /// </summary>
        public void InvokeControlMethod(string method, params object[] args) { }
    }

    public class Button : Control { }
    public class ListView : Control { }
    public class Panel : Control { }
    public class FieldEditor : Control { }

    public class ComboFieldEditor : FieldEditor
    {
        public List<EnumItem> ComboItems { get; private set; } = new List<EnumItem>();
        public void SetComboItems(List<EnumItem> items) { ComboItems = items ?? new List<EnumItem>(); }
    }

    public class TreeView : Control
    {
        public TreeNode RootNode { get; private set; }
        public string SelectedNodeId { get; private set; }
        public void SetRootNode(TreeNode node) { RootNode = node; }
        public void Select(string nodeId) { SelectedNodeId = nodeId; }
        public void SetAutoScroll(bool value) { }
        public void SetMenuRootVisible(bool value) { }
        public void SetRootVisible(bool value) { }
        public void SetRequestLock(bool value) { }
    }

    public class EntryGrid : Control
    {
        public int FocusRow { get; set; } = -1;
        public int[] SelectedRows { get; set; } = new int[0];
        public EntityAppearance DynamicList { get; private set; }
        public List<KeyValuePair<int, string>> RowBackcolors { get; } = new List<KeyValuePair<int, string>>();
        public int GetFocusRowIndex() { return FocusRow; }
        public int[] GetSelectedRows() { return SelectedRows.Length > 0 || FocusRow < 0 ? SelectedRows : new[] { FocusRow }; }
        public void SetFireDoubleClickEvent(bool value) { }
        public void CreateDyanmicList(EntityAppearance appearance) { DynamicList = appearance; }
        public void SetSort(List<KeyValuePair<string, EntryGridFieldSortOrder>> sort) { }
        /// <summary>A row keeps the last colour set on it.</summary>
        public void SetRowBackcolor(List<KeyValuePair<int, string>> colors)
        {
            RowBackcolors.RemoveAll(c => colors.Any(n => n.Key == c.Key));
            RowBackcolors.AddRange(colors);
            CustomProperties["rowBackcolor"] = string.Join(",", RowBackcolors.Select(c => c.Key + ":" + c.Value));
        }
    }

    public class TabControl : Control
    {
        public List<string> HiddenItems { get; } = new List<string>();
        public int SelectedIndex { get; set; }
        public void HideTabItem(string key)
        {
            HiddenItems.Add(key);
            CustomProperties["hiddenTabs"] = string.Join(",", HiddenItems);
        }
    }

    public class SplitContainer : Control
    {
        public bool FirstPanelHidden { get; private set; }
        public void HideFirstPanel(bool hide) { CustomProperties["firstPanelHidden"] = FirstPanelHidden = hide; }
    }

    public class ProgressBar : Control
    {
        public bool Started { get; private set; }
        /// <summary>
        /// The interval is ignored here and nothing polls, unlike the platform, where the running
        /// bar asks the form for its value through OnQueryProgressValue once per interval, in
        /// milliseconds.
        /// </summary>
        public void Start(int interval) { Started = true; }
    }

    public class BarItemControl : Control
    {
        readonly IDynamicFormState state;
        public BarItemControl() { }
        public BarItemControl(IDynamicFormState state, string key, string parentKey)
        {
            this.state = state;
            Key = key;
            ParentKey = parentKey;
        }
        public string ParentKey { get; set; }
        public override bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; if (state != null) state.SetControlProperty(Key, "enabled", value); }
        }
        public override bool Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; if (state != null) state.SetControlProperty(Key, "visible", value); }
        }
    }
}
