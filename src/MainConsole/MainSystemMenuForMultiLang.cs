/*
 * Drives the multilingual console's left tree and right function list. After binding, it filters
 * the top classes by the user's system permissions and builds a tree; for users other than admins,
 * the tree also has one branch per data centre of the current translation solution. Data-centre
 * node ids carry the data centre or database id as a prefix and are mapped to that centre's
 * Context in TreeNodeContextDic, so later queries run against the right database. A tree click
 * stores the node id in currentSubSystemID, and GetMenuArray picks one of four list builders from
 * the node's top class. A list click uses the same id to build a show parameter that opens the
 * translation container form, with the target object passed in custom parameters. Data centres,
 * per-user permission rows and the container metadata are loaded lazily and kept on the instance.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.Business.PlugIn.NetWorkCtrl;
using Kingdee.BOS.Resource;
using Kingdee.BOS.DataCenterInfo;
using FormPlugIn = Kingdee.BOS.Core.Metadata.FormElement.PlugIn;



namespace Kingdee.BOS.Lang.PlugIn.MainConsole
{
    /// <summary>
    /// Extends MainSystemMenu and reuses its inherited topClasses and treeNodes fields and its
    /// GetMenuArray for the language top classes; the data-centre, XML and view branches are
    /// handled here. Tree node ids come in several shapes that the helpers below parse: plain ids
    /// for language top classes, "dcId_id" for data-centre children, "topcls"/"subsys" prefixes
    /// under the UI node, and "DBId_xmltransaltenode" or "DBId_viewtransaltenode".
    /// </summary>
    public class MainSystemMenuForMultiLang : MainSystemMenu
    {
        #region 系统模块编码常量
        /// <summary>
        /// 在线构建菜单的菜单编码
        /// </summary>
        protected const string TOPSYSTEM_BUILDONLINE = "BuildOnLine";
        /// <summary>
        /// 管理类编码
        /// </summary>
        protected const string TOPSYSTEM_MANAGENODEID = "197ed8d5267447d18a378155baea9dd0";
        /// <summary>
        /// 方案管理编码
        /// </summary>
        protected const string SUBSYSTEM_SOLUTIONNODEID = "48BC91DE-6653-4AF3-8824-FABB6FACE484";
        /// <summary>
        /// 用户管理编码
        /// </summary>
        protected const string SUBSYSTEM_USERNODEID = "A8A860F7-8CC0-404F-829C-5793D065B2DA";
        /// <summary>
        /// 报表类编码
        /// </summary>
        protected const string TOPSYSTEM_REPORTNODEID = "f46cb8de277648579f17157b141a9311";
        /// <summary>
        /// 自定义报表管理
        /// </summary>
        protected const string SUBSYSTEM_REPORTNODEID = "BF8EBD40-91BE-455B-B881-1A5C51EA84D6";
        /// <summary>
        /// 词库管理类
        /// </summary>
        protected const string TOPSYSTEM_WORDBANKNODEID = "d206c295fb914fcca5a9567a19990f35";
        /// <summary>
        /// 普通词库管理
        /// </summary>
        protected const string SUBSYSTEM_COMMONBANKNNODEID = "FBBCD491-4A25-42B9-8DF8-6A5E51C568ED";
        /// <summary>
        /// 专业域词库管理
        /// </summary>
        protected const string SUBSYSTEM_DOMAINBANKNODEID = "2F2A04EC-2991-415D-A85A-236901FFDDAA";
        /// <summary>
        /// 代码翻译
        /// </summary>
        protected const string TOPSYSTEM_CODESTRINGNODEID = "8deef06c81ba423b81051de8d8ff5852";
        /// <summary>
        /// 代码翻译
        /// </summary>
        protected const string SUBSYSTEM_CODESTRINGNODEID = "D515A61A-10D8-4F52-8210-1180A1B04060";
        /// <summary>
        /// 初始化数据翻译
        /// </summary>
        protected const string TOPSYSTEM_INITDATANODEID = "98b3b3e5de92400780325d61ee5fdc72";
        /// <summary>
        /// 元数据UI
        /// </summary>
        protected const string TOPSYSTEM_UINODEID = "2a27bf412be6447780e77392bdd27b05";
        /// <summary>
        /// viewtransaltenode
        /// </summary>
        public const string ViewNodeSubSysId = "viewtransaltenode";
        /// <summary>
        /// xmltransaltenode
        /// </summary>
        public const string XmlNodeSubSysId = "xmltransaltenode";



        #endregion




        /// <summary>
        /// Id of the tree node last clicked or selected. It decides the branch in
        /// GetDynamicFormShowParameter and is the key CurrentNodeContext looks up. Only
        /// TreeNodeClick and the admin path of CustomEvents set it, so it is null until one of them
        /// runs.
        /// </summary>
        protected string currentSubSystemID;
        // 当前在线用户的用户类型
        protected List<UserType> lstUserType;

        // 按方案获取的在线用户缓存起来
        protected Dictionary<string, Context> _treeNodeContextDic;
        /// <summary>
        /// Maps a data-centre tree node id to the Context of that data centre; ConstructTreeView,
        /// AddXmlNode and AddViewNode fill it while building the tree. The map is created on first
        /// read. Entries are only added or overwritten here, so after a solution change the ids
        /// from the previous solution stay in it.
        /// </summary>
        protected Dictionary<string, Context> TreeNodeContextDic
        {
            get
            {
                if (_treeNodeContextDic == null)
                {
                    _treeNodeContextDic = new Dictionary<string, Context>();
                }
                return _treeNodeContextDic;
            }
            set { _treeNodeContextDic = value; }
        }

        /// <summary>
        /// Context that queries for the selected node run against: the data centre's Context when
        /// currentSubSystemID was registered during tree building, otherwise the page's own
        /// Context. Language top classes, the build-online nodes, data-centre roots, the XML parent
        /// node and the UI top node are not registered. Dictionary.TryGetValue throws on a null
        /// key, so a node must have been selected before this is read.
        /// </summary>
        protected Context CurrentNodeContext
        {
            get
            {
                Context ctx;
                if (!TreeNodeContextDic.TryGetValue(currentSubSystemID, out ctx))
                {
                    ctx = Context;
                }
                return ctx;
            }
        }

        #region [事件]
        /// <summary>
        /// Swaps in MLSystemProxy as the menu proxy and caches the user types. lstUserType must be
        /// filled before AfterBindData, because permission filtering and tree construction both
        /// branch on its first entry.
        /// </summary>
        public override void OnLoad(EventArgs e)
        {
            MenuProxy = new MLSystemProxy(this.View);
            // 当期在线用户的用户类型
            lstUserType = this.View.Model.UserTypes;
        }

        /// <summary>
        /// Builds the tree in three steps whose order matters: load the top classes with the page
        /// Context, strip those the user may not see, then turn what is left into treeNodes.
        /// ConstructTreeView reads topClasses, so filtering first keeps unauthorised subsystems out
        /// of the tree. GetTopClassIdBySubSystemID later searches treeNodes, so it must exist
        /// before any click.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            SystemTreeData treeData = new SystemTreeData();
            // 顶级目录
            // 只读取需要的数据
            this.topClasses = treeData.GetTopClasses(this.View.Context);
            // 过滤掉没有权限的子系统
            FilterTopClassBySystemPermission();
            this.treeNodes = ConstructTreeView();
        }

        public override void TreeNodeClick(TreeNodeArgs e)
        {
            // Set before building the list, because GetMenuArray's database reads go through
            // CurrentNodeContext, which is keyed by this id. ListViewClick later reuses the id to
            // decide how to open the chosen item.
            this.currentSubSystemID = e.NodeId;
            JSONArray Menu = GetMenuArray(e.NodeId);
            this.View.GetControl("FListView").SetValue(Menu);
        }

        public override void CustomEvents(CustomEventsArgs e)
        {
            // The key is compared upper-cased, so any casing of the tree key matches. Only the
            // first entry of lstUserType decides between the admin and the normal path.
            if (e.EventName == "TreeViewDataSourceChanged" && e.Key.ToUpper() == "FSYSTEMTREEVIEW")
            {
                // An admin only has the translation-centre top class, so the list is reset to the
                // multilingual centre. Everyone else is pointed at the UI metadata node of the
                // first data centre.
                if (lstUserType[0] == UserType.Admin)
                {
                    // Set before GetMenuArray runs, so that the refreshed list and any later list
                    // click are resolved against the multilingual centre id.
                    this.currentSubSystemID = FormConst.MC_MultilanguageCenter;
                    var treeControl = this.View.GetControl<TreeView>("FSYSTEMTREEVIEW");
                    treeControl.SetAutoScroll(true);
                    treeControl.SetMenuRootVisible(true);
                    // 回到管理类
                    treeControl.Select(this.currentSubSystemID);
                    // 并刷新子模块列表
                    this.View.GetControl("FListView").SetValue(GetMenuArray(FormConst.MC_MultilanguageCenter));
                }
                else
                {
                    // 非管理员恢复正常逻辑
                    var treeControl = this.View.GetControl<TreeView>("FSYSTEMTREEVIEW");
                    // The node selected next is the first data centre's id plus "_" plus
                    // TOPSYSTEM_UINODEID, which is the UI node ConstructTreeView adds for that
                    // centre when it has children. With no data centres, FirstOrDefault yields
                    // null and the id becomes "_" plus the UI id. Unlike the admin branch, this
                    // branch leaves currentSubSystemID and the list unchanged.
                    treeControl.SetAutoScroll(true);
                    treeControl.SetMenuRootVisible(true);
                    // 回到元数据UI节点
                    treeControl.Select(CurrentDataCenters.Select(d => d.Id).FirstOrDefault() + "_" + TOPSYSTEM_UINODEID);
                }
            }
            else if (e.EventName == "ChangeCurrentSolution")
            {
                // Rebuilds the tree under a synthetic root with id "0", the parentid every
                // top-level node carries. CurrentDataCenters is cleared first so its getter
                // re-reads the data centres of the newly chosen solution. The new list is stored
                // in treeNodes, which the lookup helpers search, and is also handed to the tree
                // control.
                TreeNode allDCRootNode = new TreeNode()
                {
                    parentid = "0",
                    id = "0",
                    text = ResManager.LoadKDString("全部", "002011010000535", SubSystemType.SERVICE)
                };
                // 清空当前的DataCenter列表, 从根节点重新加载
                CurrentDataCenters = null;
                allDCRootNode.children = this.treeNodes = ConstructTreeView();
                var treeControl = this.View.GetControl<TreeView>("FSYSTEMTREEVIEW");
                treeControl.SetRootNode(allDCRootNode);
            }
            else
            {
                // Any other event keeps the base menu's handling.
                base.CustomEvents(e);
            }
        }

        public override void ListViewClick(ListViewClickArgs e)
        {
            // 节点ID，判断是否有双击事件
            ListView lvItem = (ListView)this.View.GetControl(e.Key);
            // NetWorkCtrl decides whether the item may be opened and returns its results through
            // lstNetCtrlRet; nothing is opened when it returns false.
            List<NetworkCtrlResult> lstNetCtrlRet = null;
            NetWorkCtrlUtils ctrlUtil = new NetWorkCtrlUtils(this.View);
            if (ctrlUtil.NetWorkCtrl(e.SelectItemId, ref lstNetCtrlRet))
            {
                // 获取功能显示参数
                var param = GetDynamicFormShowParameter(e.SelectItemId);
                // When network-control results are present, they travel to the opened form as the
                // NetCtrlResult custom parameter in their string form.
                if (param != null && lstNetCtrlRet != null && lstNetCtrlRet.Count > 0)
                {
                    param.CustomParams["NetCtrlResult"] = NetworkCtrlResult.ConvertToString(lstNetCtrlRet);
                }
                // Forms open through the portal main page when it exists, otherwise through the
                // parent view that hosts this menu.
                var parentView = this.View.GetView(FormConst.MainPageId);
                if (parentView == null)
                {
                    // 没有本窗体没有用Portal框架
                    parentView = this.View.ParentFormView;
                }
                // 设置加载业务对象的上下文
                parentView.Session["MetaContext"] = this.CurrentNodeContext;
                // MetaContext is placed in the parent view's session before ShowForm, so the
                // opened form can load its business object from the selected data centre. The
                // callback clears it again once the shown form returns.
                parentView.ShowForm(param, (result) => { parentView.Session["MetaContext"] = null; });
                // 把显示的窗体提交给Portal
                this.View.SendDynamicFormAction(parentView);
                // When the menu was opened with IsOpenedInMainTab equal to "false" (compared
                // ignoring case), it closes itself after handing the form to the portal.
                var openedInMainTab = this.View.OpenParameter.GetCustomParameter("IsOpenedInMainTab");
                if (openedInMainTab != null && openedInMainTab.ToString().EqualsIgnoreCase("false"))
                {
                    this.View.Close();
                }
            }
        }

        #endregion

        #region[Private Void Method]
        /// <summary>
        /// 过滤用户无权限的子系统
        /// </summary>
        protected void FilterTopClassBySystemPermission()
        {
            // 根据权限改造列表数据
            // 只保留有权限的顶级系统,同时过滤掉没有权限的子系统

            if (lstUserType[0] == UserType.Admin)
            {
                // 多语言管理员能过看到的是...翻译中心
                this.topClasses.RemoveAll(p => !p.Id.EqualsIgnoreCase(TOPSYSTEM_MANAGENODEID));
            }
            else
            {
                // 就剔除掉翻译中心
                this.topClasses.RemoveAll(p => p.Id.EqualsIgnoreCase(TOPSYSTEM_MANAGENODEID));
                // Authorised subsystems come from the system permission rows of all the user's
                // roles whose entry status is '0'. A user with no roles gets an empty list, which
                // below removes every subsystem and therefore every top class.
                List<string> authorizedSubSystemIds;
                var userRoles = PermissionServiceHelper.GetUserRole(this.Context, true);
                var arryRoleID = userRoles.Select(p => p.Id).ToArray();
                if (ListUtils.IsEmpty(arryRoleID))
                {
                    authorizedSubSystemIds = new List<string>();
                }
                else
                {
                    // DISTINCT is over role and subsystem together, so a subsystem granted to
                    // several roles appears once per role. List.Contains below is unaffected by
                    // these duplicates but compares the ids case-sensitively.
                    string stmt = string.Format
                    (@"
                select distinct FROLEID,FSUBSYSTEMID from T_SEC_SYSPERMISSIONINFO t1
                inner join  t_SEC_SysPermissionInfoEntry t2 on 
                t1.FID=t2.FID and t2.FPERMISSIONSTATUS='0'
                 where t1.FROLEID in({0})
                ", string.Join(",", arryRoleID));
                    using (DataTable authDT = DBServiceHelper.ExecuteDataSet(this.Context, stmt).Tables[0])
                    {
                        authorizedSubSystemIds = authDT.AsEnumerable().Select(p => p["FSUBSYSTEMID"].ToString()).ToList();
                    }
                }
                List<int> authorizedSubSystemLst = new List<int>();
                // Unauthorised subsystems are collected first and removed afterwards, so
                // SubSystemList is not changed while it is being walked. Example: a top class with
                // subsystems A, B and C where only B is authorised keeps [B]; one with nothing
                // authorised ends empty and is dropped by the RemoveAll that follows.
                this.topClasses.ForEach(p =>
                {
                    List<SubSystem> unAuthorizedSusSystems = new List<SubSystem>();
                    p.SubSystemList.ToList().ForEach(sys =>
                    {
                        if (!authorizedSubSystemIds.Contains(sys.Id))
                        {
                            unAuthorizedSusSystems.Add(sys);
                        }
                    });
                    foreach (var sys in unAuthorizedSusSystems)
                    {
                        p.SubSystemList.Remove(sys);
                    }

                });
                this.topClasses.RemoveAll(p => p.SubSystemList.Count <= 0);
            }
        }

        #endregion

        /// <summary>
        /// Depth-first search in pre-order with a case-insensitive id comparison; it returns the
        /// first match, or null. A null or empty child list ends a branch. The synthetic root "0"
        /// set in CustomEvents is not part of treeNodes, so it is never found here.
        /// </summary>
        protected TreeNode GetTreeNode(List<TreeNode> root, string strSubSystemId)
        {
            if (ListUtils.IsEmpty(root)) return null;
            foreach (TreeNode item in root)
            {
                if (item.id.EqualsIgnoreCase(strSubSystemId)) return item;
                TreeNode inner = GetTreeNode(item.children, strSubSystemId);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }

        // 对外的菜单服务...
        protected override JSONArray GetMenuArray(string strSubSystemId)
        {
            // Routing depends on the top class resolved from the tree, not on the raw id. Clicking
            // "DC1_S" under "DC1_T", where T is the code-string top class, resolves to T, which
            // ISMultiLangTopSystem accepts, so the base menu is asked for "S". A child "DB1_790"
            // of the XML node resolves to XmlNodeSubSysId, and the view node is recognised by its
            // id suffix. Everything else, chiefly the subsystems under the UI node, falls through
            // to the query below.
            string topSysID = GetTopClassIdBySubSystemID(strSubSystemId);
            if (ISMultiLangTopSystem(topSysID))
            {
                return base.GetMenuArray(GetRealSubSystemID(strSubSystemId));
            }
            else if (topSysID == XmlNodeSubSysId)
            {
                return GetXmlNodeMenuArray(strSubSystemId);
            }
            else if (IsViewNodeId(strSubSystemId))
            {
                return GetViewNodeMenuArray(strSubSystemId);
            }
            else
            {
                // A node with children (a data-centre root, the XML parent, or a top class under
                // the UI node) shows an empty list; only leaf subsystems are queried.
                TreeNode treeNode = GetTreeNode(this.treeNodes, strSubSystemId);
                if (treeNode != null && !ListUtils.IsEmpty(treeNode.children)) return new JSONArray();
                // Lists the business objects whose FSUBSYSID equals the real subsystem id; for
                // example, "subsysDC1_S" queries "S". Names come in the user's locale, and rows
                // are sorted by model type, then name. The sort keeps the rows of one model type
                // adjacent, which the grouping loop below relies on.
                string stmt = string.Format
                        (@"select t1.FID,t2.FName,t3.FName as FModelName,t1.FModelTypeID from {2} t1            
 --inner join t_bas_resmetadataindex t4 on t1.FID=t4.FObjectId 
                            left join {3} t2
                            on t1.FID=t2.FID and t2.FLOCALEID={0}
                            left join {4} t3 
                            on t1.FModelTypeID = t3.FID and t3.FLOCALEID={0}
                            where 1 = 1 --t1.FModelTypeID in (100,400,500,220,800,900,1300,1400,1600)--单据、动态表单、基础资料、系统参数、弹性域、账表、预警对象、移动业务、万能报表
                            and t1.FSUBSYSID='{1}'
                            order by t1.FModelTypeID,t2.FName",
                       this.Context.UserLocale.LCID, GetRealSubSystemID(strSubSystemId).Replace("'", "''"), "T_META_OBJECTTYPE", "T_META_OBJECTTYPE_L", "T_MDL_DOMAINMODETYPE_L");
                using (DataTable tbGroupMetas = DBServiceHelper.ExecuteDataSet(this.CurrentNodeContext, stmt).Tables[0])
                {
                    Dictionary<string, JSONObject> dic = new Dictionary<string, JSONObject>();
                    JSONObject menuGroup = new JSONObject();
                    DynamicObjectCollection statusRows = null;
                    List<string> LstFID = new List<string>();
                    foreach (DataRow dr in tbGroupMetas.Rows)
                    {
                        LstFID.Add(dr["FID"].ToString());
                    }
                    // Status rows are read with the page Context rather than the node Context.
                    // They cover only objects that have a T_LANG_FUNCPERMISSION row for this user
                    // and data centre, and isnull turns a missing index row into status 0.
                    string strSql = string.Format(@"select t0.fobjectid, isnull(t1.fstatus, 0) fstatus
from T_LANG_FUNCPERMISSION t0 left join t_bas_resmetadataindex t1 
on t0.fobjectid = t1.fobjectid where t0.fuserid = {0} and t0.fdatacenterid = '{1}' and t0.fobjectid in ('{2}')", this.Context.UserId, CurrentNodeContext.DBId, string.Join("','", LstFID));
                    statusRows = DBServiceHelper.ExecuteDynamicObject(this.Context, strSql);
                    // A group opens on the first row of each FModelTypeID. Items go into
                    // menuGroup, the group created most recently, which is the right one only
                    // because the rows arrive ordered by model type. An object is listed only when
                    // it has a permission row, and it gets the new tip icon unless its status is
                    // "2". Example: FID ORD01 named Order shows as "Order-[ORD01]".
                    foreach (DataRow dr in tbGroupMetas.Rows)
                    {
                        if (!dic.ContainsKey(dr["FModelTypeID"].ToString()))
                        {
                            menuGroup = new JSONObject();
                            menuGroup.Put("id", dr["FModelTypeID"].ToString());
                            menuGroup.Put("icon", "ListItems.png");
                            menuGroup.Put("text", dr["FModelName"].ToString());
                            menuGroup.Put("items", new JSONArray());
                            dic.Add(dr["FModelTypeID"].ToString(), menuGroup);
                        }
                        var item = new JSONObject();
                        item.Put("id", dr["fid"].ToString());
                        item.Put("icon", "ListItem.png");

                        DynamicObject t = statusRows.FirstOrDefault(f => Convert.ToString(f["fobjectid"]) == dr["fid"].ToString());
                        if (t != null)
                        {
                            if (!Convert.ToString(t["fstatus"]).EqualsIgnoreCase("2"))
                            {
                                item.Put("tipicon", "new.png");
                            }
                            item.Put("text", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));
                            item.Put("tooltip", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));
                            ((JSONArray)menuGroup["items"]).Add(item);
                        }
                    }
                    // Groups left without items, for instance because the user has no permission
                    // row for any of their objects, are not sent to the list.
                    JSONArray menuList = new JSONArray();
                    foreach (var itmGroup in dic.Values)
                    {
                        var menuItmGroup = itmGroup;
                        var groupChildItem = ((JSONArray)menuItmGroup["items"]);
                        if (groupChildItem.Count > 0) menuList.Add(menuItmGroup);
                    }
                    return menuList;
                }
            }
        }

        protected DynamicFormShowParameter GetDynamicFormShowParameter(string funcDetailId)
        {
            string strSslId = "";
            // Mirrors GetMenuArray's routing but is keyed on currentSubSystemID, since the list
            // item id alone does not tell which kind of node it came from. Language top classes
            // use the MainConsoleHelper parameter. The XML, view and metadata branches look the
            // item up in the node's database and open the translation container through
            // ShowTranForm. An empty id throws ArgumentNullException; an id the lookup cannot find
            // throws EntryPointNotFoundException.
            if (string.IsNullOrEmpty(funcDetailId))
            {
                throw new ArgumentNullException(ResManager.LoadKDString("没有传入功能标识。", "002011010000523", SubSystemType.SERVICE));
            }
            DynamicFormShowParameter param;
            if (ISMultiLangTopSystem(GetTopClassIdBySubSystemID(currentSubSystemID)))
            {
                param = MainConsoleHelper.GetDynamicFormShowParameter(funcDetailId,
                    this.View.Context, this.View.Model, ref strSslId);
            }
            else if (GetTopClassIdBySubSystemID(currentSubSystemID) == XmlNodeSubSysId)
            {
                // The XML node id must still parse to one of the GetModelTypeTables keys. That
                // table's name is then used both as the object table and, with the _L suffix, as
                // its name table. The row's FModelTypeID comes back as fsubsystemid and is also
                // passed as ModelTypeId, and CustomizeMetaData swaps in the XML container plug-in.
                var dic = GetModelTypeTables();
                int idNum;
                if (!int.TryParse(GetRealSubSystemID(currentSubSystemID), out idNum) ||
                    !dic.ContainsKey(idNum))
                {
                    throw new EntryPointNotFoundException(ResManager.LoadKDString("错误的功能调用。", "002011010000526", SubSystemType.SERVICE));
                }
                string layout = dic[idNum];
                string stmt = string.Format
                        (@"select t1.FID,t2.FName,t3.FName as FModelName,t1.FModelTypeID as fsubsystemid from {1} t1            
                            left join {1}_L t2
                            on t1.FID=t2.FID and t2.FLOCALEID={0}
                            left join {2} t3 
                            on t1.FModelTypeID = t3.FID and t3.FLOCALEID={0}
                            where t1.FID = '{3}'",
                       this.Context.UserLocale.LCID, layout, "T_MDL_DOMAINMODETYPE_L", funcDetailId.Replace("'", "''"));
                using (DataTable tbGroupMetas = DBServiceHelper.ExecuteDataSet(this.CurrentNodeContext, stmt).Tables[0])
                {

                    if (tbGroupMetas.Rows.Count == 0)
                    {
                        throw new EntryPointNotFoundException(ResManager.LoadKDString("错误的功能调用。", "002011010000526", SubSystemType.SERVICE));
                    }
                    string formId = tbGroupMetas.Rows[0]["FID"].ToString();
                    string caption = tbGroupMetas.Rows[0]["FName"].ToString();
                    string subSysId = tbGroupMetas.Rows[0]["fsubsystemid"].ToString();
                    ShowTranForm(out param, formId, caption, subSysId);
                    param.CustomParams.Add("ModelTypeId", subSysId);
                    param.CustomUIMetaData = this.CustomizeMetaData;
                }
            }
            else if (IsViewNodeId(currentSubSystemID))
            {
                // Views are matched by their own FID. The form to open is the object the view
                // depends on (FDEPENDENCYOBJECTID), the view id goes along as TransTargetViewID,
                // and the caption joins the view name and the object name, e.g. "Summary_Order".
                // Because of the inner joins, a view or object lacking a name row in the user's
                // locale is not found.
                string stmt = string.Format(@"select tv.FID, tvl.FNAME, tml.FNAME FModelName, tml.FID FModelTypeID, tm.FSubSysId  
from {0} tv
inner join {1} tvl 
on tv.FID = tvl.FID and tvl.FLOCALEID = {4}
inner join {2} tm on tm.FID = tv.FDEPENDENCYOBJECTID
inner join {3} tml on tm.FID = tml.FID and tml.FLOCALEID = {4} 
where tv.FID = '{5}'", "T_META_OBJECTTYPEVIEW", "T_META_OBJECTTYPEVIEW_L", "T_META_OBJECTTYPE", "T_META_OBJECTTYPE_L", this.Context.UserLocale.LCID, funcDetailId.Replace("'", "''"));
                using (DataTable tbView = DBServiceHelper.ExecuteDataSet(this.CurrentNodeContext, stmt).Tables[0])
                {
                    if (tbView.Rows.Count == 0)
                    {
                        throw new EntryPointNotFoundException(ResManager.LoadKDString("错误的功能调用。", "002011010000526", SubSystemType.SERVICE));
                    }
                    string viewId = tbView.Rows[0]["FID"].ToString();
                    // 视图所在的窗体
                    string formId = tbView.Rows[0]["FModelTypeID"].ToString();
                    string caption = string.Format("{0}_{1}", tbView.Rows[0]["FName"], tbView.Rows[0]["FModelName"]);
                    string subSysId = tbView.Rows[0]["FSubSysId"].ToString();
                    ShowTranForm(out param, formId, caption, subSysId);
                    param.CustomParams["TransTargetViewID"] = viewId;
                    param.CustomUIMetaData = this.CustomizeViewData;
                }
            }
            else
            {
                // Metadata objects from the UI node are looked up in T_META_OBJECTTYPE by id, with
                // the subsystem taken from the joined T_META_SUBSYSTEM row. CustomUIMetaData is
                // not set on this path.
                string stmt = string.Format(@"select t1.FID,t2.FName,t3.FID as fsubsystemid 
                                            from {0} t1
                                            left join {1} t2
                                            on t1.FID=t2.FID and t2.FLOCALEID={3}
                                            left join {2} t3 
                                            on t1.FSUBSYSID=t3.FID
                                            where t1.FID='{4}'",
                      "T_META_OBJECTTYPE", "T_META_OBJECTTYPE_L", "T_META_SUBSYSTEM", this.Context.UserLocale.LCID, funcDetailId.Replace("'", "''"));
                using (DataTable tbGroupMetas = DBServiceHelper.ExecuteDataSet(this.CurrentNodeContext, stmt).Tables[0])
                {

                    if (tbGroupMetas.Rows.Count == 0)
                    {
                        throw new EntryPointNotFoundException(ResManager.LoadKDString("错误的功能调用。", "002011010000526", SubSystemType.SERVICE));
                    }
                    string formId = tbGroupMetas.Rows[0]["FID"].ToString();
                    string caption = tbGroupMetas.Rows[0]["FName"].ToString();
                    string subSysId = tbGroupMetas.Rows[0]["fsubsystemid"].ToString();
                    ShowTranForm(out param, formId, caption, subSysId);
                }
            }
            // Source and destination locale ids chosen on the parent view are passed to the opened
            // form whenever the parent supplied them, whichever branch built the parameter.
            if (param != null && this.View.ParentFormView.OpenParameter.GetCustomParameter("SourceLocaleId") != null)
            {
                param.CustomParams["SourceLocaleId"] = this.View.ParentFormView.OpenParameter.GetCustomParameter("SourceLocaleId").ToString();
            }
            if (param != null && this.View.ParentFormView.OpenParameter.GetCustomParameter("DestLocaleId") != null)
            {
                param.CustomParams["DestLocaleId"] = this.View.ParentFormView.OpenParameter.GetCustomParameter("DestLocaleId").ToString();
            }
            return param;
        }

        protected void ShowTranForm(
            out DynamicFormShowParameter showParam, string formid,
            string caption, string subsysid)
        {
            // The parameter is built by deserialising a small JSON object into a
            // DynamicFormShowParameter; for example, formid ORD01 gives
            // {"FormId":"ORD01","ShowType":"1","formType":"bill"}. It is then re-pointed: the real
            // form id is kept as TransTargetFormID, and both FormId and ObjectTypeId become the
            // translation container's id. As a result, every caller opens the container in a new
            // main tab.
            JavaScriptSerializer xser = new JavaScriptSerializer();
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            sb.Append(String.Format("\"FormId\":\"{0}\",\"ShowType\":\"1\",\"formType\":\"bill\"", formid));
            sb.Append("}");
            IDictionary<string, object> result = xser.Deserialize<IDictionary<string, object>>(sb.ToString());
            showParam = (DynamicFormShowParameter)KDObjectConverter.ConvertObjectToType(result, typeof(DynamicFormShowParameter), xser);
            showParam.OpenStyle.ShowType = ShowType.MainNewTabPage;
            showParam.OpenStyle.TagetKey = "FMainTab";
            showParam.Caption = caption;
            showParam.PermissionItemId = string.Empty;
            showParam.SubSystemId = subsysid;
            showParam.ObjectTypeId = result["FormId"].ToString();
            // This must run before the next line, which overwrites FormId with the container id.
            showParam.CustomParams["TransTargetFormID"] = showParam.FormId;
            showParam.FormId = showParam.ObjectTypeId = this.LangFormTransContainerMeta.Id;
            // The open is logged under the container's form id, not under the translated object's
            // id.
            View.Model.WriteLog(new LogObject()
            {
                ObjectTypeId = showParam.FormId,
                Environment = OperatingEnvironment.Client,
                SubSystemId = showParam.SubSystemId
            });
        }
        protected void CustomizeMetaData(CustomUIMetaDataArgs e)
        {
            e.LCId = this.Context.UserLocale.LCID;
            e.FormMetadata = ObjectUtils.CreateCopy(this.LangFormTransContainerMeta) as FormMetadata;
            e.FormMetadata.Version = Guid.NewGuid().ToString();
            Form formElement = e.FormMetadata.BusinessInfo.GetForm();
            foreach (FormPlugIn pluginElement in formElement.FormPlugins)
            {
                pluginElement.IsEnabled = false;
            }
            FormPlugIn plugin = new FormPlugIn();
            plugin.ClassName = "Kingdee.BOS.Lang.PlugIn.XmlTransContainer,Kingdee.BOS.Lang.PlugIn";
            plugin.IsEnabled = true;
            formElement.FormPlugins.Add(plugin);
        }
        protected FormMetadata _langFormTransContainerMeta;
        protected FormMetadata LangFormTransContainerMeta
        {
            get
            {
                // Loaded from the form metadata cache on first use and kept for the life of this
                // menu. ShowTranForm needs its Id, and both customize callbacks start from it.
                if (_langFormTransContainerMeta == null)
                {
                    _langFormTransContainerMeta = FormMetaDataCache.GetCachedFormMetaData(this.Context, "BOS_LangFormTransContainer");
                }
                return _langFormTransContainerMeta;
            }
            set { _langFormTransContainerMeta = value; }
        }

        protected string GetTopClassIdBySubSystemID(string subSystemID)
        {
            // Resolves a node to the id that names its kind. Unknown ids come back unchanged;
            // otherwise the parent's real id is used, except that nodes under a data centre's UI
            // node resolve to TOPSYSTEM_UINODEID. Examples: "subsysDC1_S" under "topclsDC1_T"
            // under "DC1_" plus the UI id gives the UI id, and so does "topclsDC1_T" itself;
            // "DC1_S" under "DC1_T" gives "T"; a data-centre root gives "0".
            TreeNode m = GetTreeNode(treeNodes, subSystemID);
            if (m == null) return subSystemID;
            string parentSubSystemID = GetRealSubSystemID(m.parentid);
            TreeNode parent = GetTreeNode(treeNodes, m.parentid);
            if (parent == null) return parentSubSystemID;
            string gParentSubSystemID = GetRealSubSystemID(parent.parentid);
            if (parent.parentid != "0" && gParentSubSystemID == TOPSYSTEM_UINODEID)
            {
                return gParentSubSystemID;
            }
            return parentSubSystemID;
        }

        protected string GetRealSubSystemID(string subSystemID)
        {
            // Strips everything up to and including the first underscore: "DC1_S" gives "S" and
            // "topclsDC1_T" gives "T". Only the first underscore counts, so "A_B_C" gives "B_C".
            // Null or blank ids, ids without an underscore and ids ending in one come back
            // unchanged.
            string realSubSystemID = subSystemID;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(subSystemID))
            {
                int dI = subSystemID.IndexOf('_');
                if (dI >= 0 && dI + 1 < subSystemID.Length)
                {
                    realSubSystemID = subSystemID.Substring(dI + 1, subSystemID.Length - dI - 1);
                }
            }
            return realSubSystemID;
        }

        protected static bool ISMultiLangTopSystem(string topClassID)
        {
            // Six top classes whose lists come from the base menu and whose items open through
            // MainConsoleHelper. The code-string and init-data ids appear here as well as in
            // IsDbTopClassID, so their per-data-centre subsystems also take this route.
            return topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_MANAGENODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_REPORTNODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_WORDBANKNODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_CODESTRINGNODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_INITDATANODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_BUILDONLINE)
                ;
        }
        protected bool IsLangTopClassID(string topClassID)
        {
            // Top classes shown once at tree level, with plain ids and no data-centre prefix.
            return topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_MANAGENODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_REPORTNODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_WORDBANKNODEID)
                ;
        }
        protected bool IsDbTopClassID(string topClassID)
        {
            // Top classes repeated under every data centre of the solution; the UI id among them
            // gets a per-database object-model subtree instead of its own subsystems.
            return topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_CODESTRINGNODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_INITDATANODEID)
                || topClassID.EqualsIgnoreCase(MainSystemMenuForMultiLang.TOPSYSTEM_UINODEID)
                ;
        }
        public bool IsViewNodeId(string id)
        {
            // Case-sensitive suffix test that matches the id AddViewNode gives,
            // "DBId_viewtransaltenode". A null id throws NullReferenceException.
            return id.EndsWith(string.Format("_{0}", ViewNodeSubSysId));
        }

        protected void AddViewNode(TreeNode dbNode, Context dbCtx)
        {
            // 增加一个xml语言翻译的视图节点
            TreeNode viewNode = new TreeNode()
            {
                id = string.Format("{0}_{1}", dbCtx.DBId, ViewNodeSubSysId),
                text = ResManager.LoadKDString("View翻译节点", "002014030023961", SubSystemType.SERVICE),
                parentid = dbNode.id
            };
            // Registered so that the view list and the opened form use this data centre's Context.
            this.TreeNodeContextDic[viewNode.id] = dbCtx;
            dbNode.children.Add(viewNode);
        }

        protected JSONArray GetViewNodeMenuArray(string strSubSystemId)
        {
            // Lists every object view in the node's database, not filtered by subsystem or user.
            // Views are grouped under the localized name of the object each one depends on and
            // sorted by that object's id, so each group's rows stay together. The inner joins drop
            // views or objects lacking a name in the user's locale. No status rows are read for
            // this list.
            string stmt = string.Format(@"select tv.FID, tvl.FNAME, tml.FNAME FModelName, tml.FID FModelTypeID 
from {0} tv
inner join {1} tvl 
on tv.FID = tvl.FID and tvl.FLOCALEID = {3}
inner join {2} tml 
on tml.FID = tv.FDEPENDENCYOBJECTID and tml.FLOCALEID = {3}
order by tml.FID, tvl.FNAME",
         "T_META_OBJECTTYPEVIEW", "T_META_OBJECTTYPEVIEW_L", "T_META_OBJECTTYPE_L", this.Context.UserLocale.LCID);
            using (DataTable tbGroupMetas = DBServiceHelper.ExecuteDataSet(this.CurrentNodeContext, stmt).Tables[0])
            {
                Dictionary<string, JSONObject> dic = new Dictionary<string, JSONObject>();
                JSONObject menuGroup = new JSONObject();
                DynamicObjectCollection statusRows = null;
                List<string> LstFID = new List<string>();
                foreach (DataRow dr in tbGroupMetas.Rows)
                {
                    LstFID.Add(dr["FID"].ToString());
                }
                foreach (DataRow dr in tbGroupMetas.Rows)
                {
                    if (!dic.ContainsKey(dr["FModelTypeID"].ToString()))
                    {
                        menuGroup = new JSONObject();
                        menuGroup.Put("id", dr["FModelTypeID"].ToString());
                        menuGroup.Put("icon", "ListItems.png");
                        menuGroup.Put("text", dr["FModelName"].ToString());
                        menuGroup.Put("items", new JSONArray());
                        dic.Add(dr["FModelTypeID"].ToString(), menuGroup);
                    }
                    var item = new JSONObject();
                    item.Put("id", dr["fid"].ToString());
                    item.Put("icon", "ListItem.png");

                    DynamicObject t = null;
                    if (t != null)
                    {
                        if (!Convert.ToString(t["fstatus"]).EqualsIgnoreCase("2"))
                        {
                            item.Put("tipicon", "new.png");
                        }
                    }

                    // An item with a blank name shows its id alone; otherwise it shows
                    // "Name-[id]".
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FName"]))
                    {
                        item.Put("text", dr["fid"]);
                        item.Put("tooltip", dr["fid"]);
                    }
                    else
                    {
                        item.Put("text", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));
                        item.Put("tooltip", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));

                    }

                    ((JSONArray)menuGroup["items"]).Add(item);
                }
                JSONArray menuList = new JSONArray();
                foreach (var itmGroup in dic.Values)
                {
                    var menuItmGroup = itmGroup;
                    var groupChildItem = ((JSONArray)menuItmGroup["items"]);
                    if (groupChildItem.Count > 0) menuList.Add(menuItmGroup);
                }
                return menuList;
            }

        }

        protected void CustomizeViewData(CustomUIMetaDataArgs e)
        {
            e.LCId = this.Context.UserLocale.LCID;
            e.FormMetadata = ObjectUtils.CreateCopy(this.LangFormTransContainerMeta) as FormMetadata;
            e.FormMetadata.Version = Guid.NewGuid().ToString();
            Form formElement = e.FormMetadata.BusinessInfo.GetForm();
            foreach (FormPlugIn pluginElement in formElement.FormPlugins)
            {
                pluginElement.IsEnabled = false;
            }
            FormPlugIn plugin = new FormPlugIn();
            plugin.ClassName = "Kingdee.BOS.Lang.PlugIn.ViewDataPlugIn.ViewTransContainer,Kingdee.BOS.Lang.PlugIn";
            plugin.IsEnabled = true;
            formElement.FormPlugins.Add(plugin);
        }

        protected void AddXmlNode(TreeNode dbNode, Context dbCtx)
        {
            // 增加一个xml语言翻译的节点
            TreeNode xmlNode = new TreeNode()
            {
                id = string.Format("{0}_{1}", dbCtx.DBId, XmlNodeSubSysId),
                text = ResManager.LoadKDString("XML翻译节点", "002014030023539", SubSystemType.SERVICE),
                parentid = dbNode.id
            };
            // Adds one child per GetModelTypeTables entry, with id "DBId_key" and the table name
            // as text; for example, "DBId_790" is shown as T_META_CONVERTRULE. Each child maps to
            // the data centre's Context, but the XML parent does not. Because the parent has
            // children, GetMenuArray returns an empty list for it.
            var dic = GetModelTypeTables();
            // 增加XML对应的模型类型下的表
            foreach (var idLay in dic)
            {
                string id = string.Format("{0}_{1}", dbCtx.DBId, idLay.Key.ToString());
                xmlNode.children.Add(new TreeNode()
                {
                    id = id,
                    text = idLay.Value,
                    parentid = xmlNode.id
                });
                this.TreeNodeContextDic[id] = dbCtx;
            }
            dbNode.children.Add(xmlNode);
        }
        protected JSONArray GetXmlNodeMenuArray(string strSubSystemId)
        {
            // Only children of the XML node reach here. The part after the underscore must be one
            // of the GetModelTypeTables keys, otherwise the list is empty. Example: "DB1_770"
            // lists rows of T_BF_PROCDEF with names from T_BF_PROCDEF_L, grouped by FModelTypeID
            // and sorted so each group's rows are adjacent.
            var dic = GetModelTypeTables();
            int idNum;
            if (!int.TryParse(GetRealSubSystemID(strSubSystemId), out idNum) ||
                !dic.ContainsKey(idNum))
            {
                return new JSONArray();
            }

            string layout = dic[idNum];
            string stmt = string.Format
                    (@"select t1.FID,t2.FName,t3.FName as FModelName,t1.FModelTypeID from {1} t1            
                            left join {1}_L t2
                            on t1.FID=t2.FID and t2.FLOCALEID={0}
                            left join {2} t3 
                            on t1.FModelTypeID = t3.FID and t3.FLOCALEID={0}
                            order by t1.FModelTypeID,t2.FName",
                   this.Context.UserLocale.LCID, layout, "T_MDL_DOMAINMODETYPE_L");

            using (DataTable tbGroupMetas = DBServiceHelper.ExecuteDataSet(this.CurrentNodeContext, stmt).Tables[0])
            {
                Dictionary<string, JSONObject> dicm = new Dictionary<string, JSONObject>();
                JSONObject menuGroup = new JSONObject();
                DynamicObjectCollection statusRows = null;
                List<string> LstFID = new List<string>();
                foreach (DataRow dr in tbGroupMetas.Rows)
                {
                    LstFID.Add(dr["FID"].ToString());
                }
                // Progress here is read from the XML index for the model type, without filtering
                // by user; an object with no index row counts as new.
                string strSql = string.Format(@"select t1.fobjectid, isnull(t1.fstatus, 0) fstatus
from --T_LANG_FUNCPERMISSION t0 left join 
t_bas_resxmldataindex t1 
--on t0.fobjectid = t1.fobjectid 
where t1.FMODELTYPEID = {0}
--where t0.fuserid = {1} and t0.fdatacenterid = '{2}' and t0.fobjectid in ('{3}')", idNum, this.Context.UserId, this.CurrentNodeContext.DBId, string.Join("','", LstFID));
                // Read with the page Context, while the rows above came from the node's database.
                // Every row is listed here whatever its status, unlike the metadata list, which
                // needs a permission row.
                statusRows = DBServiceHelper.ExecuteDynamicObject(this.Context, strSql);
                foreach (DataRow dr in tbGroupMetas.Rows)
                {
                    if (!dicm.ContainsKey(dr["FModelTypeID"].ToString()))
                    {
                        menuGroup = new JSONObject();
                        menuGroup.Put("id", dr["FModelTypeID"].ToString());
                        menuGroup.Put("icon", "ListItems.png");
                        menuGroup.Put("text", dr["FModelName"].ToString());
                        menuGroup.Put("items", new JSONArray());
                        dicm.Add(dr["FModelTypeID"].ToString(), menuGroup);
                    }
                    var item = new JSONObject();
                    item.Put("id", dr["fid"].ToString());
                    item.Put("icon", "ListItem.png");

                    DynamicObject t = statusRows.FirstOrDefault(f => Convert.ToString(f["fobjectid"]) == dr["fid"].ToString());
                    if (t == null || !Convert.ToString(t["fstatus"]).EqualsIgnoreCase("2"))
                    {
                        item.Put("tipicon", "new.png");
                    }
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FName"]))
                    {
                        item.Put("text", dr["fid"]);
                        item.Put("tooltip", dr["fid"]);
                    }
                    else
                    {
                        item.Put("text", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));
                        item.Put("tooltip", string.Format("{0}-[{1}]", dr["FName"], dr["fid"]));
                    }
                    ((JSONArray)menuGroup["items"]).Add(item);
                }
                JSONArray menuList = new JSONArray();
                foreach (var itmGroup in dicm.Values)
                {
                    var menuItmGroup = itmGroup;
                    var groupChildItem = ((JSONArray)menuItmGroup["items"]);
                    if (groupChildItem.Count > 0) menuList.Add(menuItmGroup);
                }
                return menuList;
            }
        }

        protected Dictionary<int, string> GetModelTypeTables()
        {
            // Returns a fresh dictionary on each call, mapping a model type number to the table
            // holding its objects. AddXmlNode builds nodes from it, and both the XML menu and the
            // form lookup validate ids against it. Any table added must have FID and FModelTypeID
            // columns and a matching _L name table, as those queries assume.
            Dictionary<int, string> dic = new Dictionary<int, string>()
            {
                {790, "T_META_CONVERTRULE"},
                {770, "T_BF_PROCDEF"},
                {780, "T_BF_WRITEBACKRULE"},
                {760, "T_BF_DEFVERSION"},
            };
            return dic;
        }

        protected List<TreeNode> ConstructTreeView()
        {
            // 只考虑多语言关系的树形菜单，其他的菜单不需要

            List<TreeNode> result = new List<TreeNode>();

            // Language top classes that survived permission filtering come first, with plain ids,
            // parentid "0", and subsystems sorted by Seq. For a user whose first type is Admin
            // this is the whole tree, because the data-centre branches below are built only for
            // other users.
            List<TopClass> langTopClasses = this.topClasses.Where(p => this.IsLangTopClassID(p.Id)).ToList();
            var langTopNodes = langTopClasses.Select(p =>
            {
                TreeNode t = new TreeNode();
                t.id = string.Format("{0}", p.Id);
                t.text = p.Name.ToString();
                t.parentid = "0";
                t.children = p.SubSystemList.OrderBy(s => s.Seq).Select(p1 =>
                {
                    TreeNode te = new TreeNode();
                    te.id = string.Format("{0}", p1.Id);
                    te.text = p1.Name.ToString();
                    te.parentid = string.Format("{0}", p.Id);
                    te.children = new List<TreeNode>();
                    return te;
                }).ToList();
                return t;
            });
            result.AddRange(langTopNodes.ToList());
            if (lstUserType[0] != UserType.Admin)
            {
                // The build-online node is inserted at the head of the list with a single child of
                // id ML_BuildOnLine. Clicking that child resolves to TOPSYSTEM_BUILDONLINE, which
                // ISMultiLangTopSystem accepts.
                string buildOnlineNodeId = TOPSYSTEM_BUILDONLINE;
                string rootName = ResManager.LoadKDString("在线构建", "002014030027233", SubSystemType.SERVICE);
                result.Insert(
                              0,
                              new TreeNode()
                              {
                                  id = buildOnlineNodeId,
                                  text = rootName,
                                  parentid = "0",
                                  children = new List<TreeNode>()
                                  {
                                      new TreeNode(){
                                          id = FormConst.ML_BuildOnLine,
                                          text=rootName,
                                          parentid=buildOnlineNodeId,
                                          children = new List<TreeNode>()
                                      }
                                  }
                              });
                // 增加对数据中心翻译关系的构建节点
                var lstDBs = CurrentDataCenters;

                // Builds one branch per data centre of the current solution. Each branch gets its
                // own Context, with the page's used languages appended to its system and used
                // languages. It holds the database top classes, then an XML node and a view node.
                // An exception anywhere in a data centre's branch leaves that data centre out, and
                // the loop moves on.
                foreach (var dc in lstDBs)
                {
                    try
                    {
                        TreeNode allDCRootNode = new TreeNode()
                        {
                            id = string.Format("{0}", dc.Id),
                            text = dc.Name,
                            parentid = "0"
                        };
                        // 切换到
                        var cDBCtx = DataCenterService.GetDataCenterContextByID(dc.Id);
                        cDBCtx.SysLanguages.AddRange(this.Context.UseLanguages);
                        cDBCtx.UseLanguages.AddRange(this.Context.UseLanguages);
                        foreach (var topClass in this.topClasses)
                        {
                            // 离线构建的节点
                            if (!this.IsDbTopClassID(topClass.Id)) continue;
                            TreeNode tn1 = new TreeNode()
                            {

                                id = string.Format("{0}_{1}", dc.Id, topClass.Id),
                                text = topClass.Name.ToString(),
                                parentid = dc.Id,
                                children = new List<TreeNode>()
                            };
                            // The UI top class is replaced by that data centre's own top classes,
                            // read with its Context. Each keeps only the subsystems the user has
                            // permission for in that database. Ids carry "topcls" and "subsys"
                            // prefixes, so GetRealSubSystemID still yields the plain ids. A top
                            // class with no permitted subsystem is dropped, and the UI node itself
                            // is dropped only when it ends up empty; the UI node is not mapped in
                            // TreeNodeContextDic.
                            if (topClass.Id == TOPSYSTEM_UINODEID)
                            {
                                tn1.children.Clear();
                                IEnumerable<string> subSysLst = GetSubSysLstFromCache(string.Format("{0}_{1}", this.Context.UserId, cDBCtx.DBId));
                                SystemTreeData systemTree = new SystemTreeData();
                                var tps = systemTree.GetTopClasses(cDBCtx);
                                // 元数据管理-自定义-业务对象模型
                                foreach (var topc in tps)
                                {
                                    string nid = string.Format("topcls{0}_{1}", dc.Id, topc.Id);
                                    // 元数据管理
                                    TreeNode topClassNode = new TreeNode()
                                    {
                                        id = nid,
                                        text = topc.Name.ToString(),
                                        parentid = tn1.id,
                                        children = topc.SubSystemList.OrderBy(s => s.Seq).Where(w => subSysLst.Contains(w.Id)).Select(p1 =>
                                        {
                                            //自定义
                                            TreeNode te = new TreeNode()
                                            {
                                                id = string.Format("subsys{0}_{1}", dc.Id, p1.Id),
                                                text = p1.Name.ToString(),
                                                parentid = nid,
                                                children = new List<TreeNode>()
                                            };
                                            return te;
                                        }).ToList()
                                    };

                                    if (!ListUtils.IsEmpty(topClassNode.children))
                                    {
                                        tn1.children.Add(topClassNode);
                                        this.TreeNodeContextDic[topClassNode.id] = cDBCtx;
                                        topClassNode.children.ForEach(f => this.TreeNodeContextDic[f.id] = cDBCtx);
                                    }
                                }
                                if (!ListUtils.IsEmpty(tn1.children))
                                {
                                    allDCRootNode.children.Add(tn1);
                                }
                                continue;
                            }
                            // Other database top classes keep the page's subsystems under ids
                            // "dcId_subsystemId", with the top-class node as parent. The node and
                            // each child map to the data centre's Context.
                            tn1.children = topClass.SubSystemList.OrderBy(s => s.Seq).Select(p1 => new TreeNode()
                            {
                                id = string.Format("{0}_{1}", dc.Id, p1.Id),
                                text = p1.Name.ToString(),
                                parentid = string.Format("{0}_{1}", dc.Id, topClass.Id),
                                children = new List<TreeNode>()
                            }).ToList();
                            this.TreeNodeContextDic[tn1.id] = cDBCtx;
                            tn1.children.ForEach(p1 => this.TreeNodeContextDic[p1.id] = cDBCtx);
                            allDCRootNode.children.Add(tn1);
                        }
                        // 增加一个XML翻译节点
                        this.AddXmlNode(allDCRootNode, cDBCtx);
                        this.AddViewNode(allDCRootNode, cDBCtx);
                        result.Add(allDCRootNode);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        protected IEnumerable<string> GetSubSysLstFromCache(string key)
        {
            // The key is the user id and the database id joined by an underscore. Reading
            // UserDbPermissionDicCache first loads any current data centre not yet cached. A
            // missing key or an empty collection yields an empty list, which hides every subsystem
            // under that data centre's UI node. Repeated fsubsysid values are returned once.
            DynamicObjectCollection dc;
            if (!this.UserDbPermissionDicCache.TryGetValue(key, out dc) || ListUtils.IsEmpty(dc))
                return new List<string>();
            return dc.Select(s => s["fsubsysid"].ToString()).Distinct();
        }
        private List<string> GetCurrentSolutionDataCenters()
        {
            // The solution id comes from the parent view's TranSolutionID parameter, or from the
            // grandparent's when that is blank. A value that does not parse leaves solutionId at
            // 0, so the query runs with fid = 0. The result is the fdatacenterid values of
            // t_bas_solutiondbid for that solution, read with the page Context.
            List<string> dbs = new List<string>();
            object tempValue = this.View.ParentFormView.OpenParameter.GetCustomParameter("TranSolutionID");
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempValue) && this.View.ParentFormView.ParentFormView != null)
            {
                tempValue = this.View.ParentFormView.ParentFormView.OpenParameter.GetCustomParameter("TranSolutionID");
            }
            long solutionId;
            long.TryParse(Convert.ToString(tempValue), out solutionId);
            string sql = string.Format("select fdatacenterid from t_bas_solutiondbid where fid = {0}", solutionId);
            using (DataTable dt = DBServiceHelper.ExecuteDataSet(this.Context, sql).Tables[0])
            {
                dbs = dt.AsEnumerable().Select(p => p["fdatacenterid"].ToString()).ToList();
            }
            return dbs;
        }

        /// <summary>
        /// 直接避免在循环中对缓存读写， 首先判断需要读取哪些缓存
        /// </summary>
        protected Dictionary<string, DynamicObjectCollection> UserDbPermissionDicCache
        {
            // Checked on every read: each current data centre without an entry under "UserId_dcId"
            // is collected, and all of them are fetched in one GetPermissionInfo call. Entries are
            // added with Dictionary.Add, which throws if a returned key is already present.
            get
            {
                if (_userDbPermissionDicCache == null)
                {
                    _userDbPermissionDicCache = new Dictionary<string, DynamicObjectCollection>();
                }
                var loadLst = new List<string>();
                IEnumerable<string> dataCenterIds = CurrentDataCenters.Select(s => s.Id);
                loadLst.AddRange(dataCenterIds.Where(w => !_userDbPermissionDicCache.ContainsKey(string.Format("{0}_{1}", this.Context.UserId, w))));
                if (!ListUtils.IsEmpty(loadLst))
                {
                    var permissionsToAdd = LangSysManagerServiceHelper.GetPermissionInfo(this.Context, loadLst);
                    foreach (var perm in permissionsToAdd)
                    {
                        _userDbPermissionDicCache.Add(perm.Key, perm.Value);
                    }
                }
                return _userDbPermissionDicCache;
            }
        }

        /// <summary>
        /// Per-user permission rows keyed by user id and database id. This code never clears it, so
        /// entries from an earlier solution remain after a solution change.
        /// </summary>
        protected Dictionary<string, DynamicObjectCollection> _userDbPermissionDicCache;
        /// <summary>
        /// Data centres of the current solution; setting it to null, as ChangeCurrentSolution does,
        /// forces a reload on the next read.
        /// </summary>
        protected List<DataCenter> _currentDataCenters;
        protected List<DataCenter> CurrentDataCenters
        {
            get
            {
                // An empty list counts as not loaded, so a solution with no data centres is
                // queried again on every read. Only ids that are both in the solution and among
                // the accessible data centres are kept, in AllDataCenters' order.
                if (ListUtils.IsEmpty(_currentDataCenters))
                {
                    _currentDataCenters = new List<DataCenter>();
                    var iDbs = this.GetCurrentSolutionDataCenters();
                    var dbsDc = this.AllDataCenters.Where(w => iDbs.Contains(w.Id));
                    _currentDataCenters.AddRange(dbsDc);
                }
                return _currentDataCenters;
            }
            set { _currentDataCenters = value; }
        }

        protected List<DataCenter> _allDataCenters;
        protected List<DataCenter> AllDataCenters
        {
            get
            {
                // All accessible data centres, loaded through GetAllDataCenterList with an empty
                // server URL. As with CurrentDataCenters, an empty result is fetched again on the
                // next read.
                if (ListUtils.IsEmpty(_allDataCenters))
                {
                    _allDataCenters = MainSystemMenuForMultiLang.GetAllDataCenterList("");
                }
                return _allDataCenters;
            }
            set { _allDataCenters = value; }
        }
        /// <summary>
        /// 加载可访问的所有数据中心
        /// </summary>
        public static List<DataCenter> GetAllDataCenterList(string ServerUrl)
        {
            // Queries three database categories in turn: partner framework, industry, then master.
            // Results are keyed by data-centre id, so an id returned by more than one category
            // keeps the object from the later category. A null or empty result for a category is
            // skipped.
            var dcsDic = new Dictionary<string, DataCenter>();
            Context.DataBaseCategory[] cats = new Context.DataBaseCategory[]
            {Context.DataBaseCategory.PartnerFramework ,Context.DataBaseCategory.Industry,Context.DataBaseCategory.Master};
            foreach (Context.DataBaseCategory c in cats)
            {
                var dcs = DataCenterService.GetDataCentersFromMC(ServerUrl, c, null);
                if (dcs != null && dcs.Count > 0)
                {
                    foreach (var dataCenter in dcs)
                    {
                        dcsDic[dataCenter.Id] = dataCenter;
                    }
                }
            }
            return dcsDic.Values.ToList();
        }
    }
}
