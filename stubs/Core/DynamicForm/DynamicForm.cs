// Stand-in for the host platform's SDK: form view, model and show-parameter types.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public enum ShowType { Default, Floating, MainNewTabPage, NewTabPage, InContainer, Modal, NonModal, FloatTop }
    public enum OperationStatus { ADDNEW, VIEW, EDIT }
    public enum MessageBoxOptions { OK, YesNo }
    public enum MessageBoxResult { None, OK, Yes, No, Cancel }
    public enum MessageBoxType { Notice, Advise, Tips, Error }

    public class OpenStyle
    {
        public ShowType ShowType { get; set; }
        public string TagetKey { get; set; }
        public string CacheId { get; set; }
    }

    public class DynamicFormShowParameter
    {
        public string FormId { get; set; }
        public string PageId { get; set; }
        public string ParentPageId { get; set; }
        public string ObjectTypeId { get; set; }
        public string SubSystemId { get; set; }
        public string Caption { get; set; }
        public string PermissionItemId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool SyncCallBackAction { get; set; }
        public Context Context { get; set; }
        public OpenStyle OpenStyle { get; set; } = new OpenStyle();
        public Dictionary<string, object> CustomParams { get; set; } = new Dictionary<string, object>();
        public Action<CustomUIMetaDataArgs> CustomUIMetaData { get; set; }
        public List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn> DynamicPlugins { get; set; } = new List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn>();
    }

    public class CustomUIMetaDataArgs : EventArgs
    {
        public int LCId { get; set; }
        public FormMetadata FormMetadata { get; set; }
    }

    public class FormResult
    {
        public FormResult() { }
        public FormResult(object returnData) { ReturnData = returnData; }
        public object ReturnData { get; set; }
    }

    public class DynamicFormOpenParameter
    {
        readonly Dictionary<string, object> custom = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public string FormId { get; set; }
        public string PageId { get; set; }
        public string ParentPageId { get; set; }
        public object PKey { get; set; }
        public FormMetadata FormMetaData { get; set; }
        public OperationStatus Status { get; set; }
        public ShowType ShowType { get; set; }
        public string TagetKey { get; set; }
        public object GetCustomParameter(string key)
        {
            object v;
            return key != null && custom.TryGetValue(key, out v) ? v : null;
        }
        public void SetCustomParameter(string key, object value) { custom[key] = value; }
        public Dictionary<string, object> GetCustomParameters() { return custom; }
    }

    public interface IDynamicFormState
    {
        void SetControlProperty(string key, string property, object value);
        void SetControlProperty(string key, int row, string property, object value);
        void SetControlProperty(Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance appearance, int row, string property, object value);
    }

    public interface IDynamicFormViewService
    {
        void CustomEvents(string key, string eventName, string eventArgs);
        void EntityRowClick(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.EntityRowClickEventArgs e);
    }

    public interface IDynamicFormModel
    {
        DynamicObject DataObject { get; set; }
        BusinessInfo BusinessInfo { get; }
        List<UserType> UserTypes { get; }
        object GetValue(string key);
        object GetValue(string key, int row);
        void SetValue(string key, object value);
        void SetValue(string key, object value, int row);
        void SetItemValueByNumber(string key, string number, int row);
        int GetEntryRowCount(string entityKey);
        int GetEntryCurrentRowIndex(string entityKey);
        void SetEntryCurrentRowIndex(string entityKey, int row);
        DynamicObjectCollection GetEntityDataObject(Entity entity);
        DynamicObject GetEntityDataObject(Entity entity, int row);
        void CreateNewEntryRow(Entity entity, int index);
        void DeleteEntryRow(string entityKey, int row);
        void DeleteEntryData(string entityKey);
        object GetPKValue();
        void BeginIniti();
        void EndIniti();
        void WriteLog(LogObject log);
        object LoadFieldDataWithCoreFilter(BaseDataField field, object id, DynamicObject row);
    }

    public interface IDynamicFormView
    {
        Context Context { get; }
        string PageId { get; }
        IDynamicFormModel Model { get; }
        DynamicFormOpenParameter OpenParameter { get; }
        IDynamicFormView ParentFormView { get; }
        Dictionary<string, object> Session { get; }
        BusinessInfo BusinessInfo { get; }
        BusinessInfo BillBusinessInfo { get; }
        LayoutInfo LayoutInfo { get; }
        StyleManager StyleManager { get; }
        RuleContainer RuleContainer { get; }
        IDynamicFormView GetView(string pageId);
        Control GetControl(string key);
        T GetControl<T>(string key) where T : Control;
        FieldEditor GetFieldEditor(string key, int row);
        T GetFieldEditor<T>(string key, int row = -1) where T : FieldEditor;
        BarItemControl GetMainBarItem(string key);
        BarItemControl GetBarItem(string parentKey, string key);
        void UpdateView(string key);
        void UpdateView(string key, int row);
        void SetEntityFocusRow(string entityKey, int row);
        void Refresh();
        void Close();
        void SendDynamicFormAction(IDynamicFormView view);
        void SendAynDynamicFormAction(IDynamicFormView view);
        void ShowForm(DynamicFormShowParameter param, Action<FormResult> callback = null);
        void ReturnToParentWindow(FormResult result);
        void ShowMessage(string msg, MessageBoxOptions options = MessageBoxOptions.OK, Action<MessageBoxResult> callback = null, string title = "", MessageBoxType type = MessageBoxType.Notice);
        void ShowMessage(string msg, MessageBoxType type);
        void ShowErrMessage(string msg, string title = "", MessageBoxType type = MessageBoxType.Error);
        void ShowWarnningMessage(string msg, string title = "", MessageBoxOptions options = MessageBoxOptions.OK, Action<MessageBoxResult> callback = null, MessageBoxType type = MessageBoxType.Advise);
        void ShowNotificationMessage(string msg);
        void ShowOperateResult(OperateResultCollection results, string formId = null);
        void SetFormTitle(LocaleValue title);
        LocaleValue GetFormTitle();
        void AddAction(string action, object param);
        void DownloadDotNet4(string title, string urlTitle);
    }

    public class StyleManager
    {
        readonly Func<string, int, FieldEditor> editor;
        readonly Func<string, object, int> rowOf;
        /// <param name="rowOf">The index of a row object in the entity of a field (-1: none), for row styles.</param>
        public StyleManager(Func<string, int, FieldEditor> editor, Func<string, object, int> rowOf = null) { this.editor = editor; this.rowOf = rowOf; }
        public void SetEnabled(string key, string service, bool enabled) { editor(key, -1).Enabled = enabled; }
        public void SetEnabled(object field, object row, string service, bool enabled) { editor(KeyOf(field), row == null || rowOf == null ? -1 : rowOf(KeyOf(field), row)).Enabled = enabled; }
        public bool GetEnabled(Field field, DynamicObject row) { return field == null || editor(field.Key, -1).Enabled; }
        public void SetVisible(object appearance, object row, bool visible) { editor(KeyOf(appearance), -1).Visible = visible; }
        static string KeyOf(object o) { return o is string ? (string)o : o is Field ? ((Field)o).Key : ((Appearance)o).Key; }
    }

    public class PluginRule
    {
        public string EntityKey { get; set; }
        public RaiseEventType EventType { get; set; }
        public Action<DynamicObject, dynamic> Action { get; set; }
        public string[] FieldKeys { get; set; }
    }

    public class RuleContainer
    {
        public List<PluginRule> Rules { get; } = new List<PluginRule>();
        public void AddPluginRule(string entityKey, RaiseEventType eventType, Action<DynamicObject, dynamic> action, params string[] fieldKeys)
        {
            Rules.Add(new PluginRule { EntityKey = entityKey, EventType = eventType, Action = action, FieldKeys = fieldKeys });
        }
    }

    public interface IOperationResult
    {
        bool IsSuccess { get; set; }
        OperateResultCollection OperateResult { get; }
    }

    public class OperationResult : IOperationResult
    {
        public bool IsSuccess { get; set; }
        public OperateResultCollection OperateResult { get; } = new OperateResultCollection();
    }

    public enum MessageType { Normal, Warning, Fail, FatalError }

    public class OperateResult
    {
        public object PKValue { get; set; }
        public string Name { get; set; }
        public bool SuccessStatus { get; set; }
        public MessageType MessageType { get; set; }
        public string Message { get; set; }
    }

    public class OperateResultCollection : List<OperateResult> { }
}

namespace Kingdee.BOS.Core.DynamicForm
{
    public static class FormBusinessServiceUtil
    {
        public static DynamicObject GetActiveRow(IDynamicFormModel model, string entityKey, int row)
        {
            return model.GetEntityDataObject(model.BusinessInfo.GetEntity(entityKey), row);
        }
    }
}
