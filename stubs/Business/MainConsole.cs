// Stand-in for the host platform's SDK: main console plug-ins (menu page, home page, info panel) and their helpers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Business.PlugIn
{
    public class SystemMenuProxy
    {
        public SystemMenuProxy(IDynamicFormView view) { View = view; }
        public IDynamicFormView View { get; private set; }
        public Context Context { get { return View.Context; } }
        protected virtual List<ObjectPermissionAction> FilterDetailFuncByUserType(List<ObjectPermissionAction> actions) { return actions; }
        public List<ObjectPermissionAction> FilterFuncs(List<ObjectPermissionAction> actions) { return FilterDetailFuncByUserType(actions); }
    }

    public class MainSystemMenu : AbstractDynamicFormPlugIn
    {
        protected List<TopClass> topClasses;
        protected List<TreeNode> treeNodes;
        public SystemMenuProxy MenuProxy { get; set; }

        public override List<TreeNode> GetTreeViewData(TreeNodeArgs e) { return treeNodes; }

        protected virtual JSONArray GetMenuArray(string subSystemId)
        {
            return MainConsoleHelper.GetMenuArray(Context, subSystemId, MenuProxy == null ? (Func<List<ObjectPermissionAction>, List<ObjectPermissionAction>>)null : MenuProxy.FilterFuncs);
        }
    }

    public static class MainConsoleHelper
    {
        public static JSONArray GetMenuArray(Context ctx, string subSystemId, Func<List<ObjectPermissionAction>, List<ObjectPermissionAction>> filter)
        {
            DynamicObjectCollection rows = DBServiceHelper.ExecuteDynamicObject(ctx, @"select c.FSUBFUNCID, d.FNAME as FSUBFUNCNAME, a.FDETAILFUNCID, b.FNAME, a.FOBJECTID
from T_META_CONSOLEDETAIL a inner join T_META_CONSOLESUBFUNC c on c.FSUBFUNCID = a.FSUBFUNCID
left join T_META_CONSOLEDETAIL_L b on b.FDETAILFUNCID = a.FDETAILFUNCID and b.FLOCALEID = @LCID
left join T_META_CONSOLESUBFUNC_L d on d.FSUBFUNCID = c.FSUBFUNCID and d.FLOCALEID = @LCID
where c.FSUBSYSTEMID = @SUBSYS and a.FSTATUS = '1' order by c.FSUBFUNCID, a.FDETAILFUNCID", null, null, CommandType.Text,
                new SqlParam("@LCID", DbType.Int32, ctx.UserLocale.LCID), new SqlParam("@SUBSYS", DbType.String, subSystemId ?? ""));
            var actions = rows.ToDictionary(r => new ObjectPermissionAction { SubSystemId = subSystemId }, r => r);
            IEnumerable<ObjectPermissionAction> allowed = filter == null ? actions.Keys : filter(actions.Keys.ToList()) ?? new List<ObjectPermissionAction>();
            var groups = new JSONArray();
            foreach (var g in allowed.Where(actions.ContainsKey).Select(a => actions[a]).GroupBy(r => Convert.ToString(r["FSUBFUNCID"])))
            {
                var items = new JSONArray();
                foreach (DynamicObject r in g)
                {
                    var item = new JSONObject();
                    item.Put("id", Convert.ToString(r["FDETAILFUNCID"]));
                    item.Put("icon", "ListItem.png");
                    item.Put("text", Convert.ToString(r["FNAME"]));
                    item.Put("tooltip", Convert.ToString(r["FNAME"]));
                    items.Add(item);
                }
                var group = new JSONObject();
                group.Put("id", g.Key);
                group.Put("icon", "ListItems.png");
                group.Put("text", Convert.ToString(g.First()["FSUBFUNCNAME"]));
                group.Put("items", items);
                groups.Add(group);
            }
            return groups;
        }

        public static DynamicFormShowParameter GetDynamicFormShowParameter(string funcId, Context ctx, IDynamicFormModel model, ref string sslId)
        {
            DynamicObjectCollection rows = DBServiceHelper.ExecuteDynamicObject(ctx, @"select a.FOBJECTID, b.FNAME, o.FMODELTYPEID from T_META_CONSOLEDETAIL a
left join T_META_CONSOLEDETAIL_L b on b.FDETAILFUNCID = a.FDETAILFUNCID and b.FLOCALEID = @LCID
left join T_META_OBJECTTYPE o on o.FID = a.FOBJECTID where a.FDETAILFUNCID = @ID", null, null, CommandType.Text,
                new SqlParam("@LCID", DbType.Int32, ctx.UserLocale.LCID), new SqlParam("@ID", DbType.String, funcId));
            // A bill (model type 100) opens as its list.
            var param = rows.Count > 0 && Convert.ToString(rows[0]["FMODELTYPEID"]) == "100" ? new Kingdee.BOS.Core.List.ListShowParameter() : new DynamicFormShowParameter();
            param.FormId = funcId;
            param.PermissionItemId = "";
            if (rows.Count > 0)
            {
                param.FormId = Convert.ToString(rows[0]["FOBJECTID"]);
                param.Caption = Convert.ToString(rows[0]["FNAME"]);
            }
            param.ObjectTypeId = param.FormId;
            param.OpenStyle.ShowType = ShowType.MainNewTabPage;
            param.OpenStyle.TagetKey = "FMainTab";
            return param;
        }
    }

    public class LoginBOSDesignerParam
    {
        public ENUM_LOGINTACTION Action { get; set; }
    }

    public enum ENUM_LOGINTACTION { ENUM_OPEN_DESIGNER = 1 }
}

namespace Kingdee.BOS.Business.PlugIn.NetWorkCtrl
{
    public class NetWorkCtrlUtils
    {
        public NetWorkCtrlUtils(IDynamicFormView view) { }
        /// <summary>
        /// This stub ignores the function id and always returns true, only making sure results is
        /// not null. The platform's network control can refuse a function that is already in use
        /// elsewhere and report the conflicts in results.
        /// </summary>
        public bool NetWorkCtrl(string funcId, ref List<NetworkCtrlResult> results)
        {
            results = results ?? new List<NetworkCtrlResult>();
            return true;
        }
    }
}

namespace Kingdee.BOS.Business.PlugIn.MainConsole
{
    public class HomePageSutra : AbstractDynamicFormPlugIn
    {
        protected bool SearchMenuDataLoaded { get; set; }

        public override void AfterBindData(EventArgs e) { BuildInfoPanel((JSONObject)null); }

        protected virtual void BuildInfoPanel(JSONObject skin) { BuildInfoPanel("ConsoleLayoutDefault", "Default"); }

        protected void BuildInfoPanel(string layout, string key)
        {
            var param = new DynamicFormShowParameter { FormId = FormConst.INFOPANEL_ID, PageId = FormConst.INFOPANEL_ID, ParentPageId = View.PageId };
            param.OpenStyle.ShowType = ShowType.InContainer;
            param.OpenStyle.TagetKey = "FInfoPanelContainer";
            param.CustomParams["Layout"] = layout + "." + key;
            View.ShowForm(param);
        }

        protected virtual void CallFunction(FormResult result) { }

        protected void LoadAllFeatureByCustomerEvent(CustomEventsArgs e, Action<FormResult> callBack, DynamicFormShowParameter param)
        {
            View.ShowForm(param, callBack);
        }
    }
}

namespace Kingdee.BOS.Business.PlugIn.InfoComponent
{
    public class InfoPanelContainerPlugIn : AbstractDynamicFormPlugIn
    {
        public override void AfterBindData(EventArgs e) { BuildInfoPanel((JSONObject)null); }

        protected virtual void BuildInfoPanel(JSONObject skin) { BuildInfoPanel("ConsoleLayoutDefault", "Default"); }

        protected void BuildInfoPanel(string layout, string key) { View.GetControl("FInfoPanelContainer").SetCustomPropertyValue("layout", layout + "." + key); }

        public override void CustomEvents(CustomEventsArgs e)
        {
            if (!string.Equals(e.EventName, "LoadInfoForms", StringComparison.OrdinalIgnoreCase)) return;
            foreach (JSONObject item in KDObjectConverter.DeserializeObject<JSONArray>(e.EventArgs).OfType<JSONObject>())
            {
                string pageId = View.PageId + "_" + item["id"];
                IDynamicFormView old = View.GetView(pageId);
                if (old != null) old.Close();
                var param = new DynamicFormShowParameter { FormId = Convert.ToString(item["formid"]), PageId = pageId, ParentPageId = View.PageId };
                param.OpenStyle.ShowType = ShowType.InContainer;
                param.OpenStyle.TagetKey = e.Key;
                View.ShowForm(param);
            }
        }
    }
}
