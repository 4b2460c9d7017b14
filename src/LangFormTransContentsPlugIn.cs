/*
 * Shows a tree of top classes and their subsystems. Clicking a subsystem lists its business
 * objects grouped by model type, and clicking an object opens the translation container form in a
 * new main tab, with the chosen form id kept in CustomParams. OnInitialize first reads the user's
 * enabled translation solution into LangContext, or warns and closes the view when there is none.
 * GetTreeViewData fills treeNodes, which GetMenuArray later searches to tell top-class nodes from
 * subsystem nodes. Before opening a form, ListViewClick puts this context into the root view's
 * session under MetaContext and clears it once the form returns.
 */
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.Business.PlugIn.NetWorkCtrl;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace Kingdee.BOS.Lang.PlugIn
{
    #region 界面翻译目录
    /// <summary>
    /// 界面翻译目录的插件
    /// </summary>
    [Description("界面翻译目录的插件")]
    public class LangFormTransContentsPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// These lists are refilled by GetTreeViewData on each tree request. GetMenuArray searches
        /// treeNodes, so a click before the tree is built finds no node there.
        /// </summary>
        List<TopClass> topClasses;
        List<SubSystem> subSystems;
        List<TreeNode> treeNodes;
        #region 属性
        /// <summary>
        /// 语言包工具上下文
        /// </summary>
        private LangToolContext _langContext;
        /// <summary>
        /// Created on first access. OnInitialize stores the source and destination locale ids of
        /// the user's translation solution here.
        /// </summary>
        public LangToolContext LangContext
        {
            get
            {
                if (_langContext == null)
                {
                    _langContext = new LangToolContext();
                }
                return _langContext;
            }
            set
            {
                _langContext = value;
            }
        }
        private FormMetadata _langFormTransContainerMeta;
        /// <summary>
        /// 浏览界面翻译内容界面元数据
        /// </summary>
        private FormMetadata LangFormTransContainerMeta
        {
            get
            {
                if (_langFormTransContainerMeta == null)
                {
                    _langFormTransContainerMeta = FormMetaDataCache.GetCachedFormMetaData(Context, "BOS_LangFormTransContainer");
                }
                return _langFormTransContainerMeta;
            }
            set
            {
                _langFormTransContainerMeta = value;
            }
        }
        public TreeView _tvSubSystem;
        #endregion
        #region 生命周期
        /// <summary>
        /// Only the first row is used when several enabled solutions match. Without one, a warning
        /// is shown whose OK button closes the view, yet the tree view is still fetched and base
        /// initialization still runs. The method is sealed, so subclasses cannot replace this
        /// check.
        /// </summary>
        public sealed override void OnInitialize(InitializeEventArgs e)
        {
            //判断当前用户有没有指定的翻译方案存在并有效
            string sql = $@"select T1.FSOURCELOCALEID,T1.FDESTLOCALEID 
                                         from T_BAS_RESTEXTTRANFILTER T1 
                                         join T_BAS_SolutionSelect T2 on T1.FMASTERID = T2.FTRANSOLUTION 
                                         where T2.FTRANSLATOR = {Context.UserId} and T2.FENABLE = '1' ";
            var dt = DBServiceHelper.ExecuteDataSet(Context, sql).Tables[0];
            if (!ObjectUtils.IsNullOrEmpty(dt) && dt.Rows.Count > 0)
            {
                LangContext.SourceLocaleID = dt.Rows[0]["FSOURCELOCALEID"].ToString();
                LangContext.DestLocaleID = dt.Rows[0]["FDESTLOCALEID"].ToString();
            }
            else//没有
            {
                View.ShowWarnningMessage(ResManager.LoadKDString("当前用户还没有在翻译方案选用中开启某种翻译方案，请前往配置！", "002073000004073", SubSystemType.ML),
                ResManager.LoadKDString("请先启用一种翻译方案，指定来源语言和目标语言！", "002073000004473", SubSystemType.ML),
                MessageBoxOptions.OK, (msgResult) => { View.Close(); }, MessageBoxType.Advise);
            }
            _tvSubSystem = View.GetControl<TreeView>("FTreeView");
            _tvSubSystem.SetRequestLock(true);
            base.OnInitialize(e);
        }

        /// <summary>
        /// Rebuilds the two-level tree on every call for FTreeView. Top-class ids get a _top
        /// prefix, so top class 5 becomes _top5, while subsystem nodes keep their raw id;
        /// GetMenuArray relies on that prefix. Subsystems are sorted by Seq under their top class,
        /// and a subsystem whose TopClassID matches no top class does not appear.
        /// </summary>
        public override List<TreeNode> GetTreeViewData(TreeNodeArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FTreeView"))
            {
                topClasses = MetaDataServiceHelper.GetTopClasses(Context);
                subSystems = MetaDataServiceHelper.GetSubSystems(Context);
                treeNodes = new List<TreeNode>();
                foreach (TopClass top in topClasses)
                {
                    TreeNode topc = new TreeNode
                    {
                        children = new List<TreeNode>(),
                        id = $"_top{top.Id}",
                        text = top.Name.ToString()
                    };
                    treeNodes.Add(topc);
                    List<SubSystem> subSystemList = subSystems.Where<SubSystem>(p => p.TopClassID == top.Id)
                        .OrderBy(p => p.Seq).ToList();
                    foreach (SubSystem subsys in subSystemList)
                    {
                        TreeNode subNode = new TreeNode
                        {
                            children = new List<TreeNode>(),
                            id = subsys.Id,
                            text = subsys.Name.ToString()
                        };
                        topc.children.Add(subNode);
                    }
                }
                return treeNodes;
            }
            else
            {
                return base.GetTreeViewData(e);
            }
        }
        public override void AfterBindData(EventArgs e)
        {
            SystemTreeData treeData = new SystemTreeData();
            topClasses = treeData.GetTopClasses(this.View.Context);
        }
        #endregion
        #region 事件
        /// <summary>
        /// 加载指定子系统下的单据列表
        /// </summary>
        /// <param name="e"></param>
        public override void TreeNodeClick(TreeNodeArgs e)
        {
            // Any node id is passed on. A top-class node yields an empty array, which clears
            // FListView.
            JSONArray items = GetMenuArray(e.NodeId);
            View.GetControl("FListView").SetValue(items);
        }

        #endregion

        #region 私有

        ///<summary>
        /// 获取菜单列表
        ///</summary>
        ///<param name="strSubSystemId"></param>
        private JSONArray GetMenuArray(string strSubSystemId)
        {
            // If the id is not found in treeNodes, the query still runs with it and returns rows
            // only where it matches a subsystem id.
            TreeNode node = GetTreeNode(this.treeNodes, strSubSystemId);
            if (node != null && node.id.Contains("_top"))
            {
                return new JSONArray();
            }
            // Single quotes are doubled so the id stays inside the quoted SQL literal; a null id
            // stays null.
            string safeSubSystemId = strSubSystemId?.Replace("'", "''");
            // Names are taken for the user's locale. Model type 600 is left out and rows are
            // limited to the subsystem. Objects whose supplier or installed package vendor equals
            // the fixed vendor value are excluded, while objects with no package are kept. Rows
            // are ordered by model type, then by name.
            string strSqlBillType =
                $@"select t1.FID,t2.FName,t3.FName as FModelName,t1.FModelTypeID from {"T_META_OBJECTTYPE"} t1            
                            --inner join t_bas_resmetadataindex t4 on t1.FID=t4.FObjectId 
                            left join {"T_META_OBJECTTYPE_L"} t2
                            on t1.FID=t2.FID and t2.FLOCALEID={Context.UserLocale.LCID}
                            left join {"T_MDL_DOMAINMODETYPE_L"} t3 
                            on t1.FModelTypeID = t3.FID and t3.FLOCALEID={Context.UserLocale.LCID}
                            left join T_BOS_INSTALLEDPACKAGE t4
                            on t1.FPACKAGEID = t4.FPKGID 
                            where t1.FModelTypeID != 600 --t1.FModelTypeID in (100,400,500,220,800,900,1300,1400,1600)--单据、动态表单、基础资料、系统参数、弹性域、账表、预警对象、移动业务、万能报表
                            and t1.FSUBSYSID='{safeSubSystemId}'
                            AND t1.FSUPPLIERNAME !='Kingdee'
                            AND (t4.FISVID !='Kingdee' or t1.FPACKAGEID is null)
                            order by t1.FModelTypeID,t2.FName";
            DataTable dtSource = DBServiceHelper.ExecuteDataSet(Context, strSqlBillType).Tables[0];

            try
            {
                Dictionary<string, JSONObject> itemsDict = new Dictionary<string, JSONObject>();
                JSONObject menuGroup = new JSONObject();
                List<string> metaList = new List<string>();
                foreach (DataRow row in dtSource.Rows)
                {
                    metaList.Add(row["FID"].ToString());
                }
                // Each new FModelTypeID starts a group, and menuGroup keeps pointing at it. Items
                // are added to menuGroup rather than looked up in itemsDict, so correct grouping
                // depends on the ORDER BY keeping equal model types together. For example, rows of
                // types 100, 100 and 400 give a 100 group with two items and a 400 group with one.
                foreach (DataRow row in dtSource.Rows)
                {
                    if (!itemsDict.ContainsKey(row["FModelTypeID"].ToString()))
                    {
                        menuGroup = new JSONObject();
                        menuGroup.Put("id", row["FModelTypeID"].ToString());
                        menuGroup.Put("icon", "ListItems.png");
                        menuGroup.Put("text", row["FModelName"].ToString());
                        menuGroup.Put("items", new JSONArray());
                        itemsDict.Add(row["FModelTypeID"].ToString(), menuGroup);
                    }
                    JSONObject menuItem = new JSONObject();
                    menuItem.Put("id", row["fid"].ToString());
                    menuItem.Put("icon", "ListItem.png");
                    // Text and tooltip read name-[id]. An object without a localized name shows
                    // -[id].
                    menuItem.Put("text", $"{row["FName"]}-[{row["fid"]}]");
                    menuItem.Put("tooltip", $"{row["FName"]}-[{row["fid"]}]");
                    ((JSONArray)menuGroup["items"]).Add(menuItem);//把菜单加到添加到菜单分组的节点中
                }
                JSONArray retItems = new JSONArray();
                foreach (JSONObject dic in itemsDict.Values)
                {
                    menuGroup = dic;
                    JSONArray Jitems = ((JSONArray)menuGroup["items"]);
                    // Only groups holding at least one item are returned.
                    if (Jitems.Count > 0)
                        retItems.Add(menuGroup);
                }
                return retItems;
            }
            finally
            {
                // The table is disposed whether building the menu succeeds or throws.
                if (dtSource != null)
                    dtSource.Dispose();
            }
        }


        /// <summary>
        /// Depth-first, case-insensitive search that looks through a node's children before its
        /// later siblings. It returns the first node whose id matches, and null for a null or empty
        /// list.
        /// </summary>
        protected TreeNode GetTreeNode(List<TreeNode> root, string strSubSystemId)
        {
            if (ListUtils.IsEmpty(root))
            {
                return null;
            }
            TreeNode retNode;
            foreach (TreeNode node in root)
            {
                if (StringUtils.EqualsIgnoreCase(node.id, strSubSystemId))
                    return node;
                retNode = GetTreeNode(node.children, strSubSystemId);
                if (retNode != null)
                {
                    return retNode;
                }
            }
            return null;
        }

        /// <summary>
        /// 加载指定菜单
        /// </summary>
        /// <param name="e"></param>
        public override void ListViewClick(ListViewClickArgs e)
        {
            ListView objMenuList = (ListView)View.GetControl(e.Key);
            //获取业务对象权限控制的数据
            List<NetworkCtrlResult> networkCtrlResult = null;
            NetWorkCtrlUtils networkCtrlWorkUtil = new NetWorkCtrlUtils(this.View);
            // When NetWorkCtrl returns false, nothing is opened. Otherwise, any results it filled
            // in travel to the opened form as a string under NetCtrlResult.
            if (networkCtrlWorkUtil.NetWorkCtrl(e.SelectItemId, ref networkCtrlResult))
            {
                DynamicFormShowParameter showParameter = GetDynamicFormShowParameter(e.SelectItemId);
                //权限控制
                if (showParameter != null && networkCtrlResult != null && networkCtrlResult.Count > 0)
                {
                    showParameter.CustomParams["NetCtrlResult"] = NetworkCtrlResult.ConvertToString(networkCtrlResult);
                }

                /* 将父视图，业务上下文当前内容传到子界面（这个会覆盖跳转目标上下文的内容）*/
                var parentView = View.GetView(FormConst.MainPageId);//找到根视图，不能直接父视图
                if (parentView == null)
                {
                    parentView = View.ParentFormView;
                }
                // CustomLayoutUtil.SaveLayout reads this key from its parent view's session when
                // its own context lacks the edited locale. The ShowForm callback clears it once
                // the shown form returns.
                parentView.Session["MetaContext"] = Context;

                /* 显示目标窗口 ，移除本次传递的的上下文数据*/
                parentView.ShowForm(showParameter, result => { parentView.Session["MetaContext"] = null; });
                // Sends the queued actions, including the ShowForm, to the parent view.
                View.SendDynamicFormAction(parentView);

                // This view closes only when IsOpenedInMainTab is the text false, in any letter
                // case; otherwise it stays open.
                object openedInMainTab = View.OpenParameter.GetCustomParameter("IsOpenedInMainTab");
                if (openedInMainTab != null && StringUtils.EqualsIgnoreCase(openedInMainTab.ToString(), "false"))
                {
                    View.Close();
                }
            }
        }

        /// <summary>
        /// 获取单据参数
        /// </summary>
        /// <param name="funcDetailId"></param>
        /// <returns></returns>
        protected DynamicFormShowParameter GetDynamicFormShowParameter(string funcDetailId)
        {
            // A null or empty id throws before any query runs.
            if (string.IsNullOrEmpty(funcDetailId))
            {
                throw new ArgumentNullException(ResManager.LoadKDString("没有传入功能标识。", "002011010000523", SubSystemType.ML));
            }
            //获取单据的窗体信息
            DynamicFormShowParameter showParam;
            //获取单据对应的功能中心的id
            string strSql = $@"select t1.FID,t2.FName,t3.FID as fsubsystemid 
                                        from {"T_META_OBJECTTYPE"} t1
                                        left join {"T_META_OBJECTTYPE_L"} t2
                                        on t1.FID=t2.FID and t2.FLOCALEID={Context.UserLocale.LCID}
                                        left join {"T_META_SUBSYSTEM"} t3 
                                        on t1.FSUBSYSID=t3.FID
                                        where t1.FID='{funcDetailId.Replace("'", "''")}'";
            DataSet dsMenu = DBServiceHelper.ExecuteDataSet(Context, strSql);
            DataTable dtMenu = dsMenu.Tables[0];
            try
            {
                // An id with no matching object type row throws. The finally block disposes the
                // table in either case.
                if (dtMenu.Rows.Count == 0)
                {
                    throw new System.EntryPointNotFoundException(ResManager.LoadKDString("错误的功能调用。", "002011010000526", SubSystemType.ML));
                }
                string formID = dtMenu.Rows[0]["FID"].ToString();
                string caption = dtMenu.Rows[0]["FName"].ToString();
                string subsysid = dtMenu.Rows[0]["fsubsystemid"].ToString();

                ShowTranForm(out showParam, formID, caption, subsysid);
            }
            finally
            {
                if (dtMenu!=null)
                    dtMenu.Dispose();
            }

            // Source and destination locale ids are copied from the parent view's open parameters
            // as strings, each only when it is present.
            if (showParam != null && View.ParentFormView.OpenParameter.GetCustomParameter("SourceLocaleId")!=null)
            {
                showParam.CustomParams["SourceLocaleId"] = View.ParentFormView.OpenParameter.GetCustomParameter("SourceLocaleId").ToString();
            }

            if (showParam != null && View.ParentFormView.OpenParameter.GetCustomParameter("DestLocaleId") != null)
            {
                showParam.CustomParams["DestLocaleId"] = View.ParentFormView.OpenParameter.GetCustomParameter("DestLocaleId").ToString();
            }

            return showParam;
        }

        /// <summary>
        /// 显示翻译窗口
        /// </summary>
        /// <param name="showParam"></param>
        /// <param name="formid"></param>
        /// <param name="caption"></param>
        /// <param name="subsysid"></param>
        void ShowTranForm(out DynamicFormShowParameter showParam, string formid, string caption, string subsysid)
        {
            // The form id is placed into a JSON text with ShowType 1 and formType bill. That text
            // is then deserialized and converted into a DynamicFormShowParameter.
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            StringBuilder builder = new StringBuilder();
            builder.Append("{");
            builder.Append($"\"FormId\":\"{formid}\",\"ShowType\":\"1\",\"formType\":\"bill\"");
            builder.Append("}");
            IDictionary<string, object> dictValue = jsSerializer.Deserialize<IDictionary<string, object>>(builder.ToString());
            showParam = (DynamicFormShowParameter)KDObjectConverter.ConvertObjectToType(dictValue, typeof(DynamicFormShowParameter), jsSerializer);

            // Opens the form as a new page of the main tab control FMainTab.
            showParam.OpenStyle.ShowType = ShowType.MainNewTabPage;
            showParam.OpenStyle.TagetKey = "FMainTab";

            showParam.Caption = caption;
            showParam.PermissionItemId = "";
            showParam.SubSystemId = subsysid;
            showParam.ObjectTypeId = dictValue["FormId"].ToString();
            //记录原有目标窗体ID
            showParam.CustomParams["TransTargetFormID"] = showParam.FormId;
            // FormId and ObjectTypeId are replaced only after the requested id has been saved
            // under TransTargetFormID. For requested form X, TransTargetFormID is X and both ids
            // become the container's id.
            showParam.FormId = showParam.ObjectTypeId = LangFormTransContainerMeta.Id;//指向浏览翻译内容界面

            //记录单据打开日志
            LogObject logObj = new LogObject
            {
                ObjectTypeId = showParam.FormId,
                Environment = OperatingEnvironment.Client,
                SubSystemId = showParam.SubSystemId
            };
            // The open log records the container id and the object's subsystem, not the requested
            // form id.
            View.Model.WriteLog(logObj);
        }
        #endregion
    }
    #endregion
}
