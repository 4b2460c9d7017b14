// Stand-in for the host platform's SDK: one login's session; opens forms and replays a user's actions on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Host
{
    public class HostMessage
    {
        public string PageId { get; set; }
        public string Kind { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public MessageBoxType Type { get; set; }
        public Action<MessageBoxResult> Callback { get; set; }
        public bool IsQuestion { get { return Callback != null; } }
        public bool Answered { get; set; }
        public override string ToString() { return Kind + ": " + (string.IsNullOrEmpty(Title) ? "" : Title + " - ") + Text; }
    }

    public class HostAction
    {
        public string PageId { get; set; }
        public string Name { get; set; }
        public object Param { get; set; }
    }

    public class HostSession
    {
        readonly List<HostView> views = new List<HostView>();

        public HostSession(Context context, IEnumerable<UserType> userTypes)
        {
            Context = context;
            UserTypes = userTypes.ToList();
        }

        public Context Context { get; private set; }
        public List<UserType> UserTypes { get; private set; }
        public Dictionary<string, object> Session { get; } = new Dictionary<string, object>();
        public List<HostMessage> Messages { get; } = new List<HostMessage>();
        public List<HostAction> Actions { get; } = new List<HostAction>();
        public List<HostView> Opened { get; } = new List<HostView>();
        public List<Exception> Errors { get; } = new List<Exception>();
        public IEnumerable<HostView> Views { get { return views; } }
        public HostView Current { get; set; }
        /// <summary>Form id to the plug-in class that replaces the form definition's plug-ins (the start picks the console variant this way).</summary>
        public Dictionary<string, string> FormPlugIns { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static HostSession Login(string dataFolder, string userName, string dataCenterId = null, int lcid = 2052)
        {
            if (!string.IsNullOrEmpty(dataFolder)) Environment.SetEnvironmentVariable(DBUtils.DataDirVariable, dataFolder);
            var mc = new Context { DBId = DBUtils.ManagementCenterId };
            dataCenterId = dataCenterId ?? Convert.ToString(DBUtils.ExecuteScalar(mc, "select FID from T_MC_DATACENTER order by FNUMBER limit 1"));
            Context ctx = string.IsNullOrEmpty(dataCenterId) ? null : DataCenterService.GetDataCenterContextByID(dataCenterId);
            if (ctx == null) throw new KDException("LOGIN", "No data centre found: " + dataCenterId);
            var user = DBUtils.ExecuteDynamicObject(ctx, "select * from T_SEC_USER where FNAME = @N", null,
                new[] { new SqlParam("@N", KDDbType.String, userName) }).FirstOrDefault();
            if (user == null) throw new KDException("LOGIN", "Unknown user: " + userName);
            ctx.UserId = Convert.ToInt64(user["FUSERID"]);
            ctx.UserName = Convert.ToString(user["FNAME"]);
            ctx.SessionId = Guid.NewGuid().ToString("N");
            ctx.UserToken = Guid.NewGuid().ToString("N");
            ctx.UserLocale = ctx.LogLocale = CultureInfo.GetCultureInfo(lcid);
            // The data centre's languages, the login locale first and once.
            foreach (int id in new[] { lcid }.Concat(DBUtils.ExecuteDynamicObject(ctx, "select FMSNUMBER from T_BD_LANGUAGE order by FID").Select(r => Convert.ToInt32(r["FMSNUMBER"]))).Distinct())
            {
                ctx.UseLanguageIds.Add(id);
                ctx.UseLanguages.Add(new LanguageInfo { LocaleId = id, LocaleName = CultureInfo.GetCultureInfo(id).NativeName });
                ctx.SysLanguageIds.Add(id);
                ctx.SysLanguages.Add(new LanguageInfo { LocaleId = id, LocaleName = CultureInfo.GetCultureInfo(id).NativeName });
            }
            if (user["FORGID"] != null) ctx.CurrentOrganizationInfo.ID = Convert.ToInt64(user["FORGID"]);
            UserType type;
            if (!Enum.TryParse(Convert.ToString(user["FUSERTYPE"]), true, out type)) type = UserType.Org;
            return new HostSession(ctx, new[] { type });
        }

        /// <summary>Replaces the permission-filtered console's plug-ins with the full-function console's.</summary>
        public void UseFullConsole()
        {
            FormPlugIns["BOS_MainConsoleSutra"] = "Kingdee.BOS.Lang.PlugIn.MainConsole.HomePage.HomePageSutraForML,Kingdee.BOS.Lang.PlugIn";
            FormPlugIns["BOS_MainSystemMenu_MultiLang"] = "Kingdee.BOS.Lang.PlugIn.MainConsole.MainSystemMenuForML,Kingdee.BOS.Lang.PlugIn";
        }

        public HostView GetView(string pageId)
        {
            return views.LastOrDefault(v => string.Equals(v.PageId, pageId, StringComparison.OrdinalIgnoreCase));
        }

        public HostView Activate(string pageOrFormId)
        {
            return Current = GetView(pageOrFormId) ?? views.LastOrDefault(v => string.Equals(v.Metadata.Id, pageOrFormId, StringComparison.OrdinalIgnoreCase)) ?? Current;
        }

        public QueryProgressValueEventArgs QueryProgress(string progressBarKey)
        {
            var e = new QueryProgressValueEventArgs { Key = progressBarKey };
            Act(() => Current.Fire(p => p.OnQueryProgressValue(e)));
            return e;
        }

        public IEnumerable<HostMessage> PendingQuestions { get { return Messages.Where(m => m.IsQuestion && !m.Answered); } }

        /// <summary>Opens a form from the current one; with a primary key, the bill of that record.</summary>
        public HostView OpenForm(string formId, string pageId = null, object pkey = null)
        {
            var p = pkey == null ? new DynamicFormShowParameter() : new Kingdee.BOS.Core.Bill.BillShowParameter { PKey = pkey, Status = OperationStatus.EDIT };
            p.FormId = formId;
            p.PageId = pageId ?? (Current == null ? Kingdee.BOS.Util.FormConst.MainPageId : null);
            return Act(() =>
            {
                HostView v = Current == null ? Show(p, null, null) : Current.ShowFormView(p, null);
                // A modal dialog the form opened on opening (a report's filter) keeps the focus.
                return Current = v == null ? Current : views.LastOrDefault(c => c.Parent == v && c.ShowParameter.OpenStyle.ShowType == ShowType.Modal) ?? v;
            });
        }

        public HostView Show(DynamicFormShowParameter param, HostView parent, Action<FormResult> callback)
        {
            HostView old = param.PageId == null ? null : GetView(param.PageId);
            if (old != null) return Current = old;
            Context ctx = param.Context ?? (parent != null ? parent.Context : Context);
            FormMetadata meta = FormMetaDataCache.GetCachedFormMetaData(ctx, param.FormId);
            if (param.CustomUIMetaData != null)
            {
                var e = new CustomUIMetaDataArgs { LCId = ctx.UserLocale.LCID, FormMetadata = meta };
                param.CustomUIMetaData(e);
                meta = e.FormMetadata;
                if (e.LCId != 0 && e.LCId != ctx.UserLocale.LCID)
                {
                    ctx = ctx.Clone();
                    ctx.UserLocale = CultureInfo.GetCultureInfo(e.LCId);
                }
            }
            var view = new HostView(this, ctx, meta, param, parent, callback);
            views.Add(view);
            Opened.Add(view);
            HostView previous = Current;
            Current = view;
            bool opened = false;
            try
            {
                opened = view.Open();
            }
            finally
            {
                if (!opened)
                {
                    views.Remove(view);
                    Current = previous;
                }
            }
            return opened ? view : null;
        }

        internal void Closed(HostView view)
        {
            views.Remove(view);
            if (Current == view) Current = view.Parent != null && views.Contains(view.Parent) ? view.Parent : views.LastOrDefault();
        }

        internal void Add(HostMessage message) { lock (Messages) Messages.Add(message); }

        public HostMessage Answer(MessageBoxResult result)
        {
            HostMessage q = PendingQuestions.FirstOrDefault();
            if (q == null) return null;
            q.Answered = true;
            Act(() => { q.Callback(result); return Current; });
            return q;
        }

        public HostView SetValue(string key, object value, int row = -1) { return Act(() => Current.UserSetValue(key, value, row)); }

        public HostView ClickButton(string key, string menuKey = null)
        {
            return Act(() => Current.Fire(p => p.ButtonClick(new ButtonClickEventArgs { Key = key, MenuKey = menuKey })));
        }

        public HostView ClickBarItem(string key, string parentKey = null) { return Act(() => Current.ClickBarItem(key, parentKey)); }

        public HostView ClickTreeNode(string treeKey, string nodeId)
        {
            return Act(() =>
            {
                TreeView tree = Current.GetControl<TreeView>(treeKey);
                if (tree != null) tree.Select(nodeId);
                return Current.Fire(p => p.TreeNodeClick(new TreeNodeArgs { Key = treeKey, NodeId = nodeId }));
            });
        }

        public HostView ClickListItem(string listKey, string itemId)
        {
            return Act(() => Current.Fire(p => p.ListViewClick(new ListViewClickArgs { Key = listKey, SelectItemId = itemId })));
        }

        public HostView ClickRow(string entityKey, int row, bool doubleClick = false)
        {
            return Act(() =>
            {
                HostView view = Current;
                if (view.IsList) return view.ListRowClick(row, doubleClick);
                var e = new EntityRowClickEventArgs { Key = entityKey, Row = row };
                if (!doubleClick)
                {
                    view.EntityRowClick(e);
                    return view;
                }
                view.SetEntityFocusRow(entityKey, row);
                return view.Fire(p => p.EntityRowDoubleClick(e));
            });
        }

        public HostView SelectRows(string entityKey, params int[] rows)
        {
            return Act(() => { Current.GetControl<EntryGrid>(entityKey).SelectedRows = rows; return Current; });
        }

        /// <summary>The look-up button (F7) of a field.</summary>
        public HostView F7(string key, int row = -1)
        {
            return Act(() => Current.Fire(p => p.BeforeF7Select(new BeforeF7SelectEventArgs { FieldKey = key, Row = row })));
        }

        /// <summary>A context-menu item of the form (e.g. SaveLayout) with the client's data: a JSON array of objects.</summary>
        public HostView ClickContextMenu(string barItemKey, string datas = null)
        {
            return Act(() =>
            {
                var items = datas == null ? new Kingdee.BOS.JSON.JSONArray() : Kingdee.BOS.Util.KDObjectConverter.DeserializeObject<Kingdee.BOS.JSON.JSONArray>(datas);
                return Current.Fire(p => p.ContextMenuItemClick(new ContextMenuItemClickEventArgs { BarItemKey = barItemKey, Datas = items }));
            });
        }

        public HostView CustomEvent(string key, string eventName, string args = null)
        {
            return Act(() => { HostView v = Current; v.CustomEvents(key, eventName, args); return v; });
        }

        public HostView Close() { return Act(() => { Current.UserClose(); return Current; }); }

        /// <summary>True while a form shows a started progress bar, which the client polls.</summary>
        public bool Polling
        {
            get { return views.ToList().Any(v => v.Controls.OfType<ProgressBar>().Any(b => b.Started && b.Visible)); }
        }

        /// <summary>Waits for the background tasks to end (the client would keep polling meanwhile).</summary>
        public void Wait()
        {
            Kingdee.BOS.KDThread.MainWorker.WaitAll();
        }

        HostView Act(Func<HostView> action)
        {
            Kingdee.BOS.KDThread.MainWorker.BeginRequest();
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                Exception inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Errors.Add(inner);
                Add(new HostMessage { PageId = Current == null ? null : Current.PageId, Kind = "Exception", Text = inner.GetType().Name + ": " + inner.Message, Type = MessageBoxType.Error });
                return Current;
            }
            finally
            {
                // Background tasks start once the request has returned; unless a progress bar is
                // being polled, the user's next action comes after they have ended.
                Kingdee.BOS.KDThread.MainWorker.EndRequest();
                if (!Polling) Wait();
            }
        }
    }
}
