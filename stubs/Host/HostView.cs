// Stand-in for the host platform's SDK: an open form (view), its plug-ins, controls and the event order it fires.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using PlugInElement = Kingdee.BOS.Core.Metadata.FormElement.PlugIn;

namespace Kingdee.BOS.Host
{
    /// <summary>A line of a list (a record of the form) or of a report (its formatted cells and colour).</summary>
    public class HostRow
    {
        public object Id { get; set; }
        public string Name { get; set; }
        public List<KeyValuePair<string, object>> Values { get; } = new List<KeyValuePair<string, object>>();
        public string BackColor { get; set; }
        public bool Bold { get; set; }
        public bool Selected { get; set; }
    }

    public class HostView : IDynamicFormView, IDynamicFormViewService, IDynamicFormState
    {
        readonly Dictionary<string, Control> controls = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, BarItemControl> barItems = new Dictionary<string, BarItemControl>(StringComparer.OrdinalIgnoreCase);
        readonly Action<FormResult> callback;
        AbstractDynamicFormDataBinder binder;
        FormResult result;
        LocaleValue title;
        DynamicObject reportFilter;

        public HostView(HostSession host, Context context, FormMetadata metadata, DynamicFormShowParameter param, HostView parent, Action<FormResult> callback)
        {
            Host = host;
            Context = context;
            Metadata = metadata;
            ShowParameter = param;
            Parent = parent;
            this.callback = callback;
            BusinessInfo = BillBusinessInfo = metadata.BusinessInfo;
            LayoutInfo = metadata.GetLayoutInfo() ?? new LayoutInfo();
            var bill = param as BillShowParameter;
            OpenParameter = new DynamicFormOpenParameter
            {
                FormId = metadata.Id, PageId = param.PageId ?? Guid.NewGuid().ToString(), ParentPageId = parent == null ? param.ParentPageId : parent.PageId,
                FormMetaData = metadata, PKey = bill == null ? null : bill.PKey, Status = bill == null ? OperationStatus.ADDNEW : bill.Status,
                ShowType = param.OpenStyle.ShowType, TagetKey = param.OpenStyle.TagetKey
            };
            foreach (var kv in param.CustomParams) OpenParameter.SetCustomParameter(kv.Key, kv.Value);
            Model = new HostModel(this);
            StyleManager = new StyleManager((k, r) => GetFieldEditor(k, r), RowOf);
            RuleContainer = new RuleContainer();
            var form = metadata.BusinessInfo.GetForm();
            string replaced;
            IEnumerable<PlugInElement> formPlugIns = param is ListShowParameter ? form.ListPlugins
                : host.FormPlugIns.TryGetValue(metadata.Id, out replaced) ? new[] { new PlugInElement { ClassName = replaced } } : form.FormPlugins;
            foreach (PlugInElement p in formPlugIns.Concat(form.WebFormBuilderPlugins).Concat(param.DynamicPlugins).Where(p => p.IsEnabled))
            {
                object plugIn = Activator.CreateInstance(FindType(p.ClassName));
                var formPlugIn = plugIn as AbstractDynamicFormPlugIn;
                var builder = plugIn as AbstractDynamicWebFormBuilderPlugIn;
                if (formPlugIn != null) { formPlugIn.SetView(this); PlugIns.Add(formPlugIn); }
                if (builder != null) { builder.SetView(this); BuilderPlugIns.Add(builder); }
            }
        }

        public HostSession Host { get; private set; }
        public HostView Parent { get; private set; }
        public FormMetadata Metadata { get; private set; }
        public DynamicFormShowParameter ShowParameter { get; private set; }
        public List<AbstractDynamicFormPlugIn> PlugIns { get; } = new List<AbstractDynamicFormPlugIn>();
        public List<AbstractDynamicWebFormBuilderPlugIn> BuilderPlugIns { get; } = new List<AbstractDynamicWebFormBuilderPlugIn>();
        public bool IsClosed { get; private set; }
        public bool IsBill { get { return !IsList && (ShowParameter is BillShowParameter || PlugIns.Any(p => p is AbstractBillPlugIn)); } }
        public bool IsList { get { return ShowParameter is ListShowParameter; } }
        public bool IsReport { get { return BusinessInfo.GetForm().ReportService != null; } }
        /// <summary>The lines a list or a report shows.</summary>
        public List<HostRow> Rows { get; } = new List<HostRow>();
        public IEnumerable<Control> Controls { get { lock (controls) return controls.Values.ToList(); } }
        public IEnumerable<BarItemControl> BarItems { get { return barItems.Values; } }

        public Context Context { get; private set; }
        public string PageId { get { return OpenParameter.PageId; } }
        public IDynamicFormModel Model { get; private set; }
        public DynamicFormOpenParameter OpenParameter { get; private set; }
        public IDynamicFormView ParentFormView { get { return Parent; } }
        public Dictionary<string, object> Session { get { return Host.Session; } }
        public BusinessInfo BusinessInfo { get; private set; }
        public BusinessInfo BillBusinessInfo { get; private set; }
        public LayoutInfo LayoutInfo { get; private set; }
        public StyleManager StyleManager { get; private set; }
        public RuleContainer RuleContainer { get; private set; }

        static Type FindType(string className)
        {
            Type t = Type.GetType(className);
            if (t != null) return t;
            string name = className.Split(',')[0].Trim();
            t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
            if (t == null) throw new TypeLoadException("Plug-in class not found: " + className);
            return t;
        }

        internal HostView Fire(Action<AbstractDynamicFormPlugIn> handler)
        {
            foreach (AbstractDynamicFormPlugIn p in PlugIns.ToList()) handler(p);
            return this;
        }

        internal bool Open()
        {
            var pre = new PreOpenFormEventArgs { Context = Context, OpenParameter = OpenParameter };
            Fire(p => p.PreOpenForm(pre));
            if (pre.Cancel)
            {
                if (!string.IsNullOrEmpty(pre.CancelMessage)) ShowErrMessage(pre.CancelMessage);
                return false;
            }
            foreach (IMenuSurport owner in LayoutInfo.Appearances.OfType<IMenuSurport>())
            {
                foreach (var item in owner.Menu.BarItems.Where(b => b.Visible == 0)) GetBarItem(owner is Kingdee.BOS.Core.Metadata.FormElement.FormAppearance ? "" : ((Appearance)owner).Key, item.Key).Visible = false;
            }
            Fire(p => p.OnInitialize(new InitializeEventArgs { Paramter = OpenParameter }));
            // The web form's controls: a must-input field is marked, a grid lists its columns; builder plug-ins may change them.
            foreach (ControlAppearance a in LayoutInfo.Appearances.OfType<ControlAppearance>())
            {
                var control = new JSONObject();
                control["key"] = a.Key;
                if (a is FieldAppearance && ((FieldAppearance)a).MustInput != 0) control["mustinput"] = true;
                if (a is EntryEntityAppearance)
                {
                    var columns = new JSONArray();
                    columns.AddRange(LayoutInfo.Appearances.OfType<FieldAppearance>().Where(f => f.EntityKey == a.Key).Select(f => new JSONObject { { "key", f.Key }, { "editor", new JSONObject { { "xtype", f.Kind } } } }));
                    control["columns"] = columns;
                }
                foreach (var b in BuilderPlugIns) b.CreateControl(new CreateControlEventArgs { ControlAppearance = a, Control = control });
                foreach (var kv in control.Where(kv => kv.Key != "key" && kv.Key != "columns")) GetControl(a.Key).CustomProperties[kv.Key] = kv.Value;
            }
            foreach (var b in BuilderPlugIns)
            {
                var fa = LayoutInfo.GetFormAppearance();
                if (fa != null) b.CreateMainMenu(fa.Menu);
            }
            var bi = new SetBusinessInfoArgs { BusinessInfo = BusinessInfo, BillBusinessInfo = BillBusinessInfo };
            Fire(p => p.OnSetBusinessInfo(bi));
            BusinessInfo = bi.BusinessInfo ?? BusinessInfo;
            BillBusinessInfo = bi.BillBusinessInfo ?? BusinessInfo;
            var li = new SetLayoutInfoArgs { LayoutInfo = LayoutInfo };
            Fire(p => p.OnSetLayoutInfo(li));
            LayoutInfo = li.LayoutInfo ?? LayoutInfo;
            var db = new CreateDataBinderArgs { FormState = this };
            Fire(p => p.OnCreateDataBinder(db));
            binder = db.DataBinder;
            LoadModelData();
            Fire(p => p.OnLoad(EventArgs.Empty));
            Bind();
            foreach (TreeView tree in LayoutInfo.Controls.Where(a => a.Kind == "TreeView").Select(a => GetControl<TreeView>(a.Key)).ToList())
            {
                var args = new TreeNodeArgs { Key = tree.Key, NodeId = "0" };
                List<TreeNode> nodes = PlugIns.Select(p => p.GetTreeViewData(args)).FirstOrDefault(n => n != null)
                    ?? (IsList ? Rows.Select(r => new TreeNode { id = Convert.ToString(r.Id), text = r.Name, parentid = "0" }).ToList() : null);
                if (nodes == null) continue;
                if (tree.RootNode == null) tree.SetRootNode(new TreeNode { id = "0", parentid = "", text = tree.Key, children = nodes });
                CustomEvents(tree.Key, "TreeViewDataSourceChanged", null);
            }
            string filterForm = BusinessInfo.GetForm().FilterFormId;
            if (IsReport && filterForm != null)
            {
                ShowFormView(new DynamicFormShowParameter { FormId = filterForm, OpenStyle = new OpenStyle { ShowType = ShowType.Modal } }, r =>
                {
                    var filter = r.ReturnData as FilterParameter;
                    if (filter == null || IsClosed) return;
                    reportFilter = filter.CustomFilter;
                    LoadRows();
                });
            }
            return true;
        }

        void LoadModelData()
        {
            var model = (HostModel)Model;
            DynamicObjectType type = BusinessInfo.Entrys.Count > 0 ? BusinessInfo.GetDynamicObjectType() : new DynamicObjectType(Metadata.Id);
            if (IsBill)
            {
                DynamicObject data = null;
                if (OpenParameter.PKey != null && !"0".Equals(Convert.ToString(OpenParameter.PKey)))
                {
                    data = BusinessDataServiceHelper.Load(Context, new[] { OpenParameter.PKey }, type).FirstOrDefault();
                }
                var e = new LoadDataEventArgs { PrimaryKeyValue = OpenParameter.PKey, BizDataObject = data ?? new DynamicObject(type) };
                Fire(p => { if (p is AbstractBillPlugIn) ((AbstractBillPlugIn)p).LoadData(e); });
                model.DataObject = e.BizDataObject;
                Fire(p => { if (p is AbstractBillPlugIn) ((AbstractBillPlugIn)p).AfterLoadData(EventArgs.Empty); });
            }
            else
            {
                var e = new BizDataEventArgs { BizDataObject = new DynamicObject(type), IsExecuteRule = true };
                Fire(p => p.CreateNewData(e));
                model.DataObject = e.BizDataObject;
            }
            model.RunRules(RaiseEventType.ViewCreate | RaiseEventType.CreateNewData, null, model.DataObject);
        }

        public string ListFilter { get; private set; }

        void Bind()
        {
            if (PlugIns.Any(p => p is AbstractListPlugIn))
            {
                var f = new FilterArgs();
                Fire(p => { if (p is AbstractListPlugIn) ((AbstractListPlugIn)p).PrepareFilterParameter(f); });
                ListFilter = f.FilterString;
            }
            LoadRows();
            Fire(p => p.BeforeBindData(EventArgs.Empty));
            if (binder != null) binder.UpdateView();
            Fire(p => p.AfterBindData(EventArgs.Empty));
        }

        void LoadRows()
        {
            var form = BusinessInfo.GetForm();
            if (IsList)
            {
                Rows.Clear();
                foreach (DynamicObject obj in BusinessDataServiceHelper.Load(Context, Metadata.Id, null, OQLFilter.CreateHeadEntityFilter(ListFilter)))
                {
                    var row = new HostRow { Id = obj["Id"], Name = Convert.ToString(obj["Name"] ?? obj["Number"] ?? obj["Id"]) };
                    row.Values.AddRange(BusinessInfo.Entrys[0].Fields.Where(f => f.PropertyType != null).Select(f => new KeyValuePair<string, object>(f.Key, obj[f.PropertyName])));
                    Rows.Add(row);
                }
            }
            else if (IsReport && (form.FilterFormId == null || reportFilter != null))
            {
                var service = (SysReportBaseService)Activator.CreateInstance(FindType(form.ReportService));
                System.Data.DataTable table = service.GetData(Context, new ReportParameter { CustomParams = OpenParameter.GetCustomParameters(), CustomFilter = reportFilter });
                Rows.Clear();
                foreach (System.Data.DataRow r in table.Rows)
                {
                    var row = new HostRow();
                    foreach (System.Data.DataColumn c in table.Columns)
                    {
                        var e = new FormatCellValueArgs { Header = new ReportHeader { Key = c.ColumnName }, Value = r[c] is DBNull ? null : r[c] };
                        Fire(p => { if (p is AbstractSysReportPlugIn) ((AbstractSysReportPlugIn)p).FormatCellValue(e); });
                        row.Values.Add(new KeyValuePair<string, object>(c.ColumnName, e.FormateValue ?? Convert.ToString(e.Value)));
                    }
                    foreach (FormatCondition fc in form.ListFormatConditions.Where(fc => fc.Condition == ConditionType.Equals && table.Columns.Contains(fc.Key)
                        && Convert.ToString(r[fc.Key]) == fc.Cellvalue1))
                    {
                        row.BackColor = fc.BackColor;
                        row.Bold = fc.FontBold;
                    }
                    Rows.Add(row);
                }
            }
        }

        /// <summary>A click on a list line selects it (a look-up may keep several); a double click opens the record, or returns it from a look-up.</summary>
        internal HostView ListRowClick(int row, bool doubleClick)
        {
            if (row < 0 || row >= Rows.Count) return this;
            var list = (ListShowParameter)ShowParameter;
            if (!doubleClick || list.IsLookUp)
            {
                if (!list.MultiSelect || doubleClick) Rows.ForEach(r => r.Selected = false);
                Rows[row].Selected = doubleClick || !Rows[row].Selected;
                if (doubleClick) ReturnSelectedRows();
                return this;
            }
            return Host.Show(new BillShowParameter { FormId = Metadata.Id, PKey = Rows[row].Id, Status = OperationStatus.EDIT }, this, null);
        }

        void ReturnSelectedRows()
        {
            var rows = new ListSelectedRowCollection();
            rows.AddRange(Rows.Where(r => r.Selected).Select(r => new ListSelectedRow { PrimaryKeyValue = r.Id, Name = r.Name }));
            ReturnToParentWindow(new FormResult(rows));
            Close();
        }

        internal HostView UserSetValue(string key, object value, int row)
        {
            Field field = BusinessInfo.GetField(key);
            Entity entity = field == null ? null : BusinessInfo.GetEntity(field.EntityKey);
            // Typing into a grid's blank last row adds the row.
            if (entity is EntryEntity && row >= 0 && row == Model.GetEntryRowCount(entity.Key)) Model.CreateNewEntryRow(entity, -1);
            // A locked field, or any field of a bill shown for viewing (until tbModify), takes no edit.
            if (field != null && (!GetFieldEditor(key, row).Enabled || IsBill && OpenParameter.Status == OperationStatus.VIEW))
            {
                Host.Add(new HostMessage { PageId = PageId, Kind = "Locked", Text = key + " can't be edited" });
                return this;
            }
            var e = new BeforeUpdateValueEventArgs { Key = key, Row = row, Value = value };
            Fire(p => p.BeforeUpdateValue(e));
            if (!e.Cancel) Model.SetValue(key, ((HostModel)Model).Convert(key, e.Value), row);
            return this;
        }

        internal HostView ClickBarItem(string key, string parentKey)
        {
            // A user can click only a bar item that the form holds, enabled and shown.
            BarItemControl item;
            if (!LayoutInfo.Appearances.OfType<IMenuSurport>().Any(m => m.Menu.GetBarItem(key) != null)
                || barItems.TryGetValue((parentKey ?? "") + "/" + key, out item) && (!item.Enabled || !item.Visible))
            {
                Host.Add(new HostMessage { PageId = PageId, Kind = "Locked", Text = key + " can't be clicked" });
                return this;
            }
            var e = new BarItemClickEventArgs { BarItemKey = key, ParentKey = parentKey };
            bool entry = parentKey != null && BusinessInfo.GetEntity(parentKey) != null;
            Fire(p =>
            {
                if (entry) p.EntryBarItemClick(e);
                else if (!string.IsNullOrEmpty(parentKey)) p.ToolBarItemClick(e);
                else p.BarItemClick(e);
            });
            if (e.Cancel) return this;
            if (IsList && string.Equals(key, "tbNew", StringComparison.OrdinalIgnoreCase)) return Host.Show(new BillShowParameter { FormId = Metadata.Id }, this, null);
            if (IsList && string.Equals(key, "tbReturnData", StringComparison.OrdinalIgnoreCase)) ReturnSelectedRows();
            if (IsBill && key.ToUpperInvariant() == "TBMODIFY") OpenParameter.Status = OperationStatus.EDIT;
            string k = key.ToUpperInvariant();
            string op = IsBill && k == "TBSAVE" ? FormOperation.Operation_Save
                : IsBill && BusinessInfo.GetForm().BarOperations.ContainsKey(key) ? k
                : k == "TBREFRESH" ? FormOperation.Operation_Refresh
                : k == "TBCLOSE" ? FormOperation.Operation_Close : null;
            if (op != null) DoOperation(op);
            if (!IsClosed) Fire(p => p.AfterBarItemClick(new AfterBarItemClickEventArgs { BarItemKey = key, ParentKey = parentKey }));
            return this;
        }

        public bool DoOperation(string operation)
        {
            var before = new BeforeDoOperationEventArgs { Operation = new DoOperation { FormOperation = new FormOperation { Operation = operation } } };
            Fire(p => p.BeforeDoOperation(before));
            if (before.Cancel) return false;
            IOperationResult r = new OperationResult { IsSuccess = true };
            if (operation == FormOperation.Operation_Close)
            {
                Close();
                return true;
            }
            if (operation == FormOperation.Operation_Refresh) Refresh();
            Dictionary<string, object> sets;
            if (BusinessInfo.GetForm().BarOperations.TryGetValue(operation, out sets))
            {
                // An operation runs only from the states its rule ("@When") names.
                object rule;
                if (sets.TryGetValue("@When", out rule) && ((Dictionary<string, object>)rule).Any(kv => !Equals(Convert.ToString(Model.DataObject[BusinessInfo.GetField(kv.Key).PropertyName]), kv.Value)))
                {
                    ShowErrMessage(operation + " can't run in this state");
                    return false;
                }
                foreach (var kv in sets.Where(kv => kv.Key != "@When")) Fill(BusinessInfo.GetField(kv.Key), kv.Value);
                r = BusinessDataServiceHelper.Save(Context, BusinessInfo, Model.DataObject);
            }
            if (operation == FormOperation.Operation_Save)
            {
                var save = new BeforeSaveEventArgs { DynamicObjects = new[] { Model.DataObject } };
                Fire(p => { if (p is AbstractBillPlugIn) ((AbstractBillPlugIn)p).BeforeSave(save); });
                if (!save.Cancel) ((HostModel)Model).RunRules(RaiseEventType.BeforeSave, null, Model.DataObject);
                // Saving a temporarily saved bill (status Z) creates it (status A).
                Field status = BusinessInfo.GetField("FDocumentStatus");
                if (!save.Cancel && status != null && "Z".Equals(Model.DataObject[status.PropertyName])) Model.DataObject[status.PropertyName] = "A";
                // The save records who modified the bill, and when.
                if (!save.Cancel)
                {
                    foreach (Field f in BusinessInfo.GetFieldList().Where(f => f.Kind == "Modifier" || f.Kind == "ModifyDate")) Fill(f, f.Kind == "Modifier" ? "@User" : "@Now");
                }
                r = save.Cancel ? new OperationResult() : BusinessDataServiceHelper.Save(Context, BusinessInfo, Model.DataObject);
            }
            Fire(p => p.AfterDoOperation(new AfterDoOperationEventArgs { Operation = new FormOperation { Operation = operation }, ExecuteResult = r.IsSuccess, OperationResult = r }));
            return r.IsSuccess;
        }

        void Fill(Field field, object value)
        {
            Model.DataObject[field.PropertyName + (field is BaseDataField ? "_Id" : "")] = "@User".Equals(value) ? Context.UserId : "@Now".Equals(value) ? (object)DateTime.Now : value;
        }

        internal void UserClose() { DoOperation(FormOperation.Operation_Close); }

        public IDynamicFormView GetView(string pageId) { return Host.GetView(pageId); }

        public Control GetControl(string key)
        {
            if (key == null) return null;
            Control c;
            lock (controls) if (controls.TryGetValue(key, out c)) return c;
            ControlAppearance a = LayoutInfo.GetControlAppearance(key);
            Field field = BusinessInfo.GetField(key);
            string kind = a != null ? a.Kind : BusinessInfo.GetEntity(key) != null ? "EntryGrid" : field != null ? field.Kind : null;
            if (kind == null) return null;
            c = kind == "TreeView" ? new TreeView() : kind == "ListView" ? new ListView() : kind == "Button" ? new Button() : kind == "EntryGrid" || a is EntityAppearance ? new EntryGrid()
                : kind == "Tab" || kind == "TabControl" ? new TabControl() : kind == "SplitContainer" ? new SplitContainer() : kind == "ProgressBar" ? new ProgressBar()
                : kind == "Panel" ? new Panel() : kind == "Combo" ? new ComboFieldEditor() : field != null ? new FieldEditor() : new Control();
            return Keep(key, a, c);
        }

        Control Keep(string key, ControlAppearance a, Control c)
        {
            c.Key = key;
            c.ControlAppearance = a;
            if (c.Text == null && a != null && a.Caption != null) c.Text = a.Caption[Context.UserLocale.LCID] ?? a.Caption.ToString();
            lock (controls) controls[key] = c;
            return c;
        }

        public T GetControl<T>(string key) where T : Control
        {
            Control c = GetControl(key);
            if (c == null || c is T) return (T)c;
            T t = Activator.CreateInstance<T>();
            t.Text = c.Text;
            t.Enabled = c.Enabled;
            t.Visible = c.Visible;
            t.Value = c.Value;
            foreach (var kv in c.CustomProperties) t.CustomProperties[kv.Key] = kv.Value;
            return (T)Keep(key, c.ControlAppearance, t);
        }

        public FieldEditor GetFieldEditor(string key, int row) { return GetFieldEditor<FieldEditor>(key, row); }

        public T GetFieldEditor<T>(string key, int row = -1) where T : FieldEditor
        {
            string k = row < 0 ? key : key + "#" + row;
            Control c;
            lock (controls) if (controls.TryGetValue(k, out c) && c is T) return (T)c;
            T t = Activator.CreateInstance<T>();
            if (c != null) { t.Enabled = c.Enabled; t.Visible = c.Visible; t.Text = c.Text; }
            return (T)Keep(k, LayoutInfo.GetControlAppearance(key), t);
        }

        public BarItemControl GetMainBarItem(string key) { return GetBarItem("", key); }

        public BarItemControl GetBarItem(string parentKey, string key)
        {
            string k = (parentKey ?? "") + "/" + key;
            BarItemControl b;
            if (!barItems.TryGetValue(k, out b)) barItems[k] = b = new BarItemControl { Key = key, ParentKey = parentKey ?? "" };
            return b;
        }

        public void SetControlProperty(string key, string property, object value) { SetControlProperty(key, -1, property, value); }

        public void SetControlProperty(ControlAppearance appearance, int row, string property, object value) { SetControlProperty(appearance.Key, row, property, value); }

        public void SetControlProperty(string key, int row, string property, object value)
        {
            Control c = barItems.Values.FirstOrDefault(b => string.Equals(b.Key, key, StringComparison.OrdinalIgnoreCase)) ?? (row < 0 ? GetControl(key) : GetFieldEditor(key, row));
            if (c == null) return;
            switch ((property ?? "").ToLowerInvariant())
            {
                case "enabled": c.Enabled = Convert.ToBoolean(value); break;
                case "disabled": c.Enabled = !Convert.ToBoolean(value); break;
                case "visible": c.Visible = Convert.ToBoolean(value); break;
                case "text": c.Text = Convert.ToString(value); break;
                case "value": c.Value = value; break;
            }
            c.CustomProperties[property ?? ""] = value;
        }

        /// <summary>
        /// Rows sent again to a grid lose the colours set on them, and their row styles: then the entity's
        /// AfterRefreshEntry rules run on each row.
        /// </summary>
        public void UpdateView(string key)
        {
            Control c;
            lock (controls) controls.TryGetValue(key ?? "", out c);
            if (c is EntryGrid)
            {
                ((EntryGrid)c).RowBackcolors.Clear();
                c.CustomProperties.Remove("rowBackcolor");
            }
            Entity entity = key == null ? null : BusinessInfo.GetEntity(key);
            if (entity == null || entity is HeadEntity || !RuleContainer.Rules.Any(r => (r.EventType & RaiseEventType.AfterRefreshEntry) != 0 && StringUtils.EqualsIgnoreCase(r.EntityKey, key))) return;
            lock (controls)
            {
                foreach (string k in controls.Keys.Where(k => k.Contains("#") && entity.Fields.Any(f => k.StartsWith(f.Key + "#", StringComparison.OrdinalIgnoreCase))).ToList()) controls.Remove(k);
            }
            ((HostModel)Model).RunRules(RaiseEventType.AfterRefreshEntry, null, Model.DataObject);
        }

        int RowOf(string fieldKey, object row)
        {
            Field field = BusinessInfo.GetField(fieldKey);
            DynamicObjectCollection rows = field == null ? null : Model.GetEntityDataObject(BusinessInfo.GetEntity(field.EntityKey));
            return rows == null ? -1 : rows.IndexOf(row as DynamicObject);
        }

        /// <summary>
        /// This stub leaves the empty body in place, so the grid keeps the row as last shown. In
        /// the platform, this call refreshes the given row of the entry grid on the client.
        /// </summary>
        public void UpdateView(string key, int row) { }

        public void SetEntityFocusRow(string entityKey, int row)
        {
            EntryGrid grid = GetControl<EntryGrid>(entityKey);
            if (grid != null) grid.FocusRow = row;
            if (BusinessInfo.GetEntity(entityKey) != null) Model.SetEntryCurrentRowIndex(entityKey, row);
        }

        public void Refresh()
        {
            if (IsBill)
            {
                LoadModelData();
                Fire(p => p.OnLoad(EventArgs.Empty));
            }
            Bind();
        }

        public void Close()
        {
            if (IsClosed) return;
            var e = new BeforeClosedEventArgs();
            Fire(p => p.BeforeClosed(e));
            if (e.Cancel) return;
            foreach (HostView child in Host.Views.Where(v => v.Parent == this).ToList()) child.Close();
            IsClosed = true;
            Fire(p => p.Dispose());
            Host.Closed(this);
            if (callback != null) callback(result ?? new FormResult());
        }

        /// <summary>
        /// This stub does nothing with the view passed in. In the platform, this call sends the
        /// view's pending client actions to the browser.
        /// </summary>
        public void SendDynamicFormAction(IDynamicFormView view) { }

        /// <summary>
        /// This stub ignores the view passed in, just as the synchronous overload above does. In
        /// the platform, this call sends the view's pending actions to the client asynchronously.
        /// </summary>
        public void SendAynDynamicFormAction(IDynamicFormView view) { }

        public void ShowForm(DynamicFormShowParameter param, Action<FormResult> callback = null) { ShowFormView(param, callback); }

        internal HostView ShowFormView(DynamicFormShowParameter param, Action<FormResult> callback) { return Host.Show(param, this, callback); }

        public void ReturnToParentWindow(FormResult result) { this.result = result; }

        void Message(string kind, string msg, string title, Action<MessageBoxResult> callback, MessageBoxType type)
        {
            Host.Add(new HostMessage { PageId = PageId, Kind = kind, Text = msg, Title = title, Callback = callback, Type = type });
        }

        /// <summary>
        /// The options argument is ignored here, so every message is queued the same way whatever
        /// buttons were asked for. In the platform, MessageBoxOptions chooses the buttons the box
        /// shows, such as OK or Yes/No, and so the answers the callback can get.
        /// </summary>
        public void ShowMessage(string msg, MessageBoxOptions options = MessageBoxOptions.OK, Action<MessageBoxResult> callback = null, string title = "", MessageBoxType type = MessageBoxType.Notice)
        {
            Message("Message", msg, title, callback, type);
        }

        public void ShowMessage(string msg, MessageBoxType type) { Message("Message", msg, "", null, type); }

        public void ShowErrMessage(string msg, string title = "", MessageBoxType type = MessageBoxType.Error) { Message("Error", msg, title, null, type); }

        /// <summary>
        /// The options argument is ignored here as well, so a warning never offers the buttons the
        /// platform would show for values such as YesNo.
        /// </summary>
        public void ShowWarnningMessage(string msg, string title = "", MessageBoxOptions options = MessageBoxOptions.OK, Action<MessageBoxResult> callback = null, MessageBoxType type = MessageBoxType.Advise)
        {
            Message("Warning", msg, title, callback, type);
        }

        public void ShowNotificationMessage(string msg) { Message("Notification", msg, "", null, MessageBoxType.Notice); }

        public void ShowOperateResult(OperateResultCollection results, string formId = null)
        {
            Message("OperateResult", string.Join(Environment.NewLine, results.Select(r => (r.SuccessStatus ? "OK " : "Fail ") + r.Name + " " + r.Message)), formId, null, MessageBoxType.Notice);
        }

        public void SetFormTitle(LocaleValue title) { this.title = title; }

        public LocaleValue GetFormTitle() { return title ?? new LocaleValue(ShowParameter.Caption ?? Metadata.Name[Context.UserLocale.LCID] ?? Metadata.Name.ToString()); }

        public void AddAction(string action, object param) { Host.Actions.Add(new HostAction { PageId = PageId, Name = action, Param = param }); }

        public void DownloadDotNet4(string title, string urlTitle) { AddAction("DownloadDotNet4", title); }

        public void EntityRowClick(EntityRowClickEventArgs e)
        {
            SetEntityFocusRow(e.Key, e.Row);
            Fire(p => p.EntityRowClick(e));
        }

        public void CustomEvents(string key, string eventName, string eventArgs)
        {
            var e = new CustomEventsArgs { Key = key, EventName = eventName, EventArgs = eventArgs };
            Fire(p => p.CustomEvents(e));
        }
    }
}
