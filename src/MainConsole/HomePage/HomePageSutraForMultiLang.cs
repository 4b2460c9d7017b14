/*
 * Translation management console plug-in. After data binding it reads the translation solutions
 * linked to the current organization, fills the FBtnOrg button menu with them, caches them by ID
 * and makes the first one current. Making a solution current writes its ID, name and locale IDs
 * into the view's open parameters and registers its target language in the context. Choosing a
 * menu entry applies the cached solution the same way, then sends a "ChangeCurrentSolution" event
 * to the embedded menu page and a reload to the info panel. Front-end events open that menu page
 * under one lazily created page ID or fill the search box, and list clicks open either the
 * standard console form or a translation container around the target form. tranSolutionList is
 * filled only in AddOrgChangeMenu, so menu clicks resolve nothing until AfterBindData has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.Business.PlugIn.MainConsole;
using Kingdee.BOS.Business.PlugIn.NetWorkCtrl;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System.Web.Script.Serialization;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;

namespace Kingdee.BOS.Lang.PlugIn.MainConsole.HomePage
{
    /// <summary>
    /// 功能 ：翻译管理主控台插件
    /// </summary>
    public class HomePageSutraForMultiLang : HomePageSutra
    {

        #region 构造函数
        public HomePageSutraForMultiLang()
        {
        }

        #endregion

        /// <summary>
        /// 正在加载的翻译管理主控台
        /// </summary>
        private const string infoItemPara = @"[
                                              {
                                                ""id"": ""INFOITEM1"",
                                                ""formid"": ""BOS_MainSystemMenu_MultiLang"",
                                                ""paramsformid"": """"
                                              }
                                            ]";
        /// <summary>
        /// 根节点
        /// </summary>
        private const string StrRootTag = "StringRoot";

        /// <summary>
        /// ConsoleLayoutDefault
        /// </summary>
        private const string ConsoleLayoutTag = "ConsoleLayoutDefault";

        /// <summary>
        /// 配置的翻译方案对接表缓存
        /// </summary>
        private Dictionary<string, TranSolutionItem> tranSolutionList = new Dictionary<string, TranSolutionItem>();

        /// <summary>
        /// 翻译方案对象
        /// </summary>
        private struct TranSolutionItem
        {
            /// <summary>
            /// 方案ID
            /// </summary>
            public string ID { get; set; }
            /// <summary>
            /// 方案源语言ID
            /// </summary>
            public int SourceLocaleID { get; set; }
            /// <summary>
            /// 方案目标语言ID
            /// </summary>
            public int DestLocaleID { get; set; }
            /// <summary>
            /// 方案名称
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// PageId pageholder
        /// </summary>
        private string _mainSystemMenu_PageId;

        /// <summary>
        /// 主系统菜单页面的PageId
        /// </summary>
        protected string MainSystemMenu_PageId
        {
            get
            {
                // The GUID is created on the first read and reused afterwards, so the page opened
                // in CustomEvents and the view looked up in ButtonClick share one ID; a new value
                // on each read would leave ButtonClick unable to find the opened page.
                if (string.IsNullOrWhiteSpace(_mainSystemMenu_PageId))
                {
                    _mainSystemMenu_PageId = Guid.NewGuid().ToString();
                }
                return _mainSystemMenu_PageId;
            }
        }

        #region 从数据中心绑定数据
        /// <summary>
        /// 从数据中心绑定数据
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            // The base binding runs first, then the solution menu is rebuilt and a default
            // solution is applied.
            base.AfterBindData(e);
            //绑定翻译方案菜单到组织切换按钮
            AddOrgChangeMenu();
        }
        #endregion 从数据中心绑定数据

        #region 处理按钮点击事件
        /// <summary>
        /// 处理按钮点击事件
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // Only FBtnOrg, the solution menu button, is handled here; every other key goes to the
            // base console handling.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FBtnOrg"))
            {
                //按钮切换翻译方案
                TranSolutionItem tranSolutionItem;
                // MenuKey is the key of the chosen menu entry, which AddOrgChangeMenu sets to the
                // solution FID. A null key becomes "" because Dictionary.TryGetValue throws on
                // null. An unknown key returns without changing the caption or the current
                // solution.
                if (!tranSolutionList.TryGetValue(e.MenuKey ?? "", out tranSolutionItem)) return;
                var control = View.GetControl("FBtnOrg");
                if (null != control)
                    control.Text = tranSolutionItem.Name;
                // This runs after the caption update and before either page is notified, so both
                // pages read the new solution's parameters.
                ChangeCurrentSolution(tranSolutionItem);
                //通知翻译工具页面切换翻译方案
                IDynamicFormView dynamicForm_MainSystemMenu = View.GetView(MainSystemMenu_PageId) as IDynamicFormView;
                // The menu page exists only after a LoadAllFeature event has opened it under
                // MainSystemMenu_PageId. The notification is also skipped when the first user type
                // is Guest or the list of user types is empty.
                if (dynamicForm_MainSystemMenu != null && dynamicForm_MainSystemMenu is IDynamicFormViewService && !ListUtils.IsEmpty(View.Model.UserTypes) && View.Model.UserTypes[0] != UserType.Guest)
                {
                    (dynamicForm_MainSystemMenu as IDynamicFormViewService).CustomEvents(View.PageId, "ChangeCurrentSolution", null);
                    // The custom event is only queued on the child view; SendDynamicFormAction
                    // pushes it to the client.
                    View.SendDynamicFormAction(dynamicForm_MainSystemMenu);
                }
                //刷新INFOPANEL_ID区域的视图
                IDynamicFormView dynamicForm_INFOPANEL_ID = View.GetView(FormConst.INFOPANEL_ID) as IDynamicFormView;
                if (dynamicForm_INFOPANEL_ID != null && dynamicForm_INFOPANEL_ID is IDynamicFormViewService && !ListUtils.IsEmpty(View.Model.UserTypes) && View.Model.UserTypes[0] != UserType.Guest)
                {
                    (dynamicForm_INFOPANEL_ID as IDynamicFormViewService).CustomEvents("FInfoPanelContainer", "LoadInfoForms", infoItemPara);
                    View.SendDynamicFormAction(dynamicForm_INFOPANEL_ID);
                }
            }
            else
            {
                base.ButtonClick(e);
            }
        }


        #endregion

        #region 处理脚本触发事件

        /// <summary>
        /// 统一处理所有脚本触发的自定义事件
        /// </summary>
        /// <param name="e"></param>
        public override void CustomEvents(CustomEventsArgs e)
        {
            // 前台事件统一处理
            // 获取所有应用=====================
            if (StringUtils.EqualsIgnoreCase(e.Key, "FMAINTAB"))
            {
                if (StringUtils.EqualsIgnoreCase(e.EventName, "LoadAllFeature"))
                {
                    var eventArgs = "";
                    try
                    {
                        // EventArgs may be a JSON object whose "key" member names the target
                        // container. If deserializing or reading that member throws, the raw
                        // argument string is used as the container key instead.
                        JSONObject parameters = KDObjectConverter.DeserializeObject<JSONObject>(e.EventArgs);
                        eventArgs = parameters["key"].ToString();
                    }
                    catch
                    {
                        eventArgs = e.EventArgs;
                    }
                    // PageId and CacheId both use MainSystemMenu_PageId, so repeated loads reuse
                    // one cached page, and ButtonClick can find that page through View.GetView.
                    var showParameter = new DynamicFormShowParameter()
                    {
                        FormId = "BOS_MainSystemMenu_MultiLang",
                        PageId = MainSystemMenu_PageId,
                        ParentPageId = this.View.PageId
                    };
                    showParameter.OpenStyle.ShowType = ShowType.InContainer;
                    showParameter.OpenStyle.TagetKey = eventArgs;
                    showParameter.OpenStyle.CacheId = MainSystemMenu_PageId;
                    showParameter.CustomParams.Add("IsOpenedInMainTab", "false");
                    showParameter.SyncCallBackAction = true;
                    // The show parameter is handed to the base helper together with CallFunction
                    // as its callback.
                    LoadAllFeatureByCustomerEvent(e, CallFunction, showParameter);
                }
            }

            else if (StringUtils.EqualsIgnoreCase(e.Key, "FSearch"))
            {
                //绑定搜索菜单
                if (StringUtils.EqualsIgnoreCase(e.EventName, "setSearchMenuData"))
                {
                    // This fills the FSearch control's data only when the front end asks for it.
                    setSearchMenuData();
                }
            }

        }


        #endregion

        #region 捕捉单据控制相关事件
        /// <summary>
        /// 捕捉单据控制相关事件
        /// </summary>
        /// <param name="e"></param>
        public override void ListViewClick(ListViewClickArgs e)
        {
            // NetWorkCtrl fills ctrlResultList by reference, and the form opens only when it
            // returns true.
            List<NetworkCtrlResult> ctrlResultList = null;
            NetWorkCtrlUtils netWorkCtrlUtils = new NetWorkCtrlUtils(View);

            if (netWorkCtrlUtils.NetWorkCtrl(e.SelectItemId, ref ctrlResultList))
            {
                DynamicFormShowParameter dynamicFormShowParameter = GetDynamicFormShowParameter(e.SelectItemId);
                // Network control results are serialized into NetCtrlResult only when there is at
                // least one result.
                if (dynamicFormShowParameter != null && ctrlResultList != null && ctrlResultList.Count > 0)
                {
                    dynamicFormShowParameter.CustomParams["NetCtrlResult"] = NetworkCtrlResult.ConvertToString(ctrlResultList);
                }
                // MetaContext is put into the session before the form opens and cleared in the
                // ShowForm callback.
                View.Session["MetaContext"] = Context;
                View.ShowForm(dynamicFormShowParameter, result => { View.Session["MetaContext"] = null; });
            }
        }

        /// <summary>
        /// Looks up the function's object type, localized name and subsystem, then returns either
        /// the standard console show parameter or a floating translation container that targets the
        /// function's form.
        /// </summary>
        protected DynamicFormShowParameter GetDynamicFormShowParameter(string funcDetailId)
        {
            string strSslId = "";
            // An empty or null function ID raises ArgumentNullException with a localized message.
            if (string.IsNullOrEmpty(funcDetailId))
            {
                throw new ArgumentNullException(ResManager.LoadKDString("没有传入功能标识。", "002011010000523", SubSystemType.ENT));
            }
            // Table names are filled in through the placeholders. Single quotes in the ID are
            // doubled so it stays inside the SQL literal. The left joins mean a missing name or
            // subsystem reads as DBNull, which ToString turns into "".
            string sqlB = string.Format(@"select t1.FID,t2.FName,t3.FID as fsubsystemid 
                                            from {0} t1
                                            left join {1} t2
                                            on t1.FID=t2.FID and t2.FLOCALEID={3}
                                            left join {2} t3 
                                            on t1.FSUBSYSID=t3.FID
                                            where t1.FID='{4}'", "T_META_OBJECTTYPE", "T_META_OBJECTTYPE_L", "T_META_SUBSYSTEM", Context.UserLocale.LCID, funcDetailId.Replace("'", "''"));
            var dtList = DBServiceHelper.ExecuteDataSet(Context, sqlB).Tables[0];
            try
            {
                // When no object type row is found, or the function's subsystem equals
                // FormConst.MC_MultilanguageCenter, the show parameter comes from
                // MainConsoleHelper; all other functions go through the container path below.
                if (dtList.Rows.Count == 0 || IsMultiLangSubSystemID(dtList.Rows[0]["fsubsystemid"].ToString()))  //非多语言子系统下面的功能点
                    return MainConsoleHelper.GetDynamicFormShowParameter(funcDetailId, this.View.Context, this.View.Model, ref strSslId);

                // JSON text is built with FormId set to the row's FID, ShowType "1" and formType
                // "bill". For example, FID "X" gives
                // {"FormId":"X","ShowType":"1","formType":"bill"}, which KDObjectConverter turns
                // into a DynamicFormShowParameter.
                JavaScriptSerializer json = new JavaScriptSerializer();
                var sb = new StringBuilder();
                sb.Append("{");
                sb.Append(string.Format(@"""FormId"":""{0}"",""ShowType"":""1"",""formType"":""bill""", dtList.Rows[0]["FID"]));
                sb.Append("}");
                IDictionary<string, object> jsonMap = json.Deserialize<IDictionary<string, object>>(sb.ToString());
                DynamicFormShowParameter showParameter = (DynamicFormShowParameter)KDObjectConverter.ConvertObjectToType(jsonMap, typeof(DynamicFormShowParameter), json);
                // These values override what came from the JSON: the form opens floating,
                // targeting FMainTab.
                showParameter.OpenStyle.ShowType = ShowType.Floating;
                showParameter.OpenStyle.TagetKey = "FMainTab";
                showParameter.Caption = dtList.Rows[0]["FName"].ToString();
                showParameter.PermissionItemId = "";
                showParameter.SubSystemId = dtList.Rows[0]["fsubsystemid"].ToString();
                // ObjectTypeId first takes the function's own form ID, read back from the parsed
                // map.
                showParameter.ObjectTypeId = jsonMap["FormId"].ToString();
                // The order matters: the target form ID is saved into TransTargetFormID before the
                // next line overwrites FormId and ObjectTypeId with BOS_LangFormTransContainer.
                showParameter.CustomParams["TransTargetFormID"] = showParameter.FormId;
                showParameter.FormId = showParameter.ObjectTypeId = "BOS_LangFormTransContainer";

                // The log entry records the container form ID, not the translated target form.
                this.View.Model.WriteLog(new LogObject()
                {
                    ObjectTypeId = showParameter.FormId,
                    Environment = OperatingEnvironment.OnLine,
                    SubSystemId = showParameter.SubSystemId
                });
                return showParameter;
            }
            finally
            {
                // The table is disposed in finally, so it is released on both return paths and
                // when building the parameter throws.
                if (dtList != null)
                    dtList.Dispose();
            }
        }

        private bool IsMultiLangSubSystemID(string subSystemID)
        {
            // The comparison ignores case.
            return StringUtils.EqualsIgnoreCase(subSystemID, FormConst.MC_MultilanguageCenter);
        }
        #endregion

        /// <summary>
        /// 绑定翻译方案菜单到组织切换按钮
        /// </summary>
        private void AddOrgChangeMenu()
        {
            //使用按钮菜单来切换翻译方案
            Control consoleButton = View.GetControl("FBtnOrg");
            JSONArray menuData = new JSONArray();
            String currentSchemeName = "";
            //查询翻译方案并添加到菜单中
            //一个组织可以设置多个翻译方案，其中B层中的FID都是翻译方案的ID，关联T_BAS_RESTEXTTRANFILTER 的FID 把相关的记录找出来
            string schemeSql = string.Format(@"SELECT T1.FID,T1.FSOURCELOCALEID,T1.FDESTLOCALEID,T2.FNAME FROM T_BAS_RESTEXTTRANFILTER T1 
 LEFT JOIN T_BAS_RESTEXTTRANFILTER_L T2 ON T1.FID=T2.FID AND T2.FLOCALEID={0} WHERE T1.FDOCUMENTSTATUS='{1}' AND T1.FFORBIDSTATUS<>'{2}' 
 and T1.FID in (select fid from t_bas_solutionorg where forgid = {3})", Context.UserLocale.LCID, 'C', 'B', View.Context.CurrentOrganizationInfo.ID);
            DataTable schemeTable = DBServiceHelper.ExecuteDataSet(Context, schemeSql).Tables[0];

            // With no rows, the button shows a localized "no solution" caption with an empty menu,
            // no solution is applied, and the cache stays empty.
            if (schemeTable.Rows.Count > 0)
            {
                // The first returned row becomes the default. The query has no ORDER BY, so the
                // database's row order decides which solution that is.
                currentSchemeName = schemeTable.Rows[0]["FNAME"].ToString();
                //设置默认的翻译方案
                ChangeCurrentSolution(new TranSolutionItem()
                {
                    ID = schemeTable.Rows[0]["FID"].ToString(),
                    SourceLocaleID = int.Parse(schemeTable.Rows[0]["FSOURCELOCALEID"].ToString()),
                    DestLocaleID = int.Parse(schemeTable.Rows[0]["FDESTLOCALEID"].ToString()),
                    Name = currentSchemeName
                });
                foreach (DataRow dataRow in schemeTable.Rows)
                {
                    JSONObject menu = new JSONObject();
                    var fid = dataRow["FID"].ToString();
                    var name = dataRow["FNAME"].ToString();
                    menu.Put("key", fid);
                    menu.Add("text", name);
                    menuData.Add(menu);
                    // Assigning by indexer lets a repeated FID overwrite its entry instead of
                    // throwing. The dictionary is never cleared, so entries from earlier bindings
                    // remain.
                    tranSolutionList[fid] = new TranSolutionItem()
                    {
                        ID = fid,
                        SourceLocaleID = int.Parse(dataRow["FSOURCELOCALEID"].ToString()),
                        DestLocaleID = int.Parse(dataRow["FDESTLOCALEID"].ToString()),
                        Name = name,
                    };
                }
            }
            else
            {
                currentSchemeName = ResManager.LoadKDString("无翻译方案", "002014010000733", SubSystemType.ENT);
            }
            // The button is always enabled and shown, even when its menu array is empty.
            consoleButton.SetCustomPropertyValue("menu", menuData);
            consoleButton.Text = currentSchemeName;
            consoleButton.Enabled = true;
            consoleButton.Visible = true;
        }
        /// <summary>
        /// 切换当前翻译方案
        /// </summary>
        /// <param name="item"></param>
        private void ChangeCurrentSolution(TranSolutionItem item)
        {
            // Storing the values in the view's open parameters is what makes the current solution
            // readable from this view's parameters.
            View.OpenParameter.SetCustomParameter("TranSolutionID", item.ID);
            //保存翻译方案名称
            View.OpenParameter.SetCustomParameter("TranSolutionName", item.Name);
            View.OpenParameter.SetCustomParameter("SourceLocaleId", item.SourceLocaleID);
            View.OpenParameter.SetCustomParameter("DestLocaleId", item.DestLocaleID);

            //缓存对应的翻译方案中的目标语言id

            string sqlstr = string.Format(@"
select t1.FMSNUMBER,t2.FNAME from T_BD_Language t1
left join T_BD_Language_L t2
on t1.FID=t2.FID and t2.FLOCALEID={1}
where t1.FMSNUMBER={0}", item.DestLocaleID, Context.UserLocale.LCID);
            DataTable dataTableNumber = DBServiceHelper.ExecuteDataSet(Context, sqlstr).Tables[0];
            if (dataTableNumber.Rows.Count > 0)
            {
                LanguageInfo languageInfoValue = new LanguageInfo()
                {
                    LocaleId = int.Parse(dataTableNumber.Rows[0]["FMSNUMBER"].ToString()),
                    LocaleName = dataTableNumber.Rows[0]["FNAME"].ToString()
                };
                // A language is added only if its ID is missing. Nothing is removed when
                // switching, so the context keeps every target language applied during the
                // session.
                if (!Context.UseLanguageIds.Contains(languageInfoValue.LocaleId))
                {
                    Context.UseLanguageIds.Add(languageInfoValue.LocaleId);
                    Context.UseLanguages.Add(languageInfoValue);
                }
            }
        }

        /// <summary>
        /// 绑定查询元数据表列表
        /// </summary>
        private void setSearchMenuData()
        {
            Control control = this.View.GetControl("FSearch");
            // The union joins two sets. The first is object types with the listed model type IDs
            // outside the given subsystem ID. The second is console details with status '1' whose
            // sub-functions belong to that subsystem ID. The result columns take the first query's
            // names: FID, FName, FSubSysNumber and FSubSysName.
            string sql = string.Format(@"select t1.FID,t2.FName,t3.FNumber as FSubSysNumber,t4.FName as FSubSysName from {1} t1
                            left join {2} t2
                            on t1.FID=t2.FID and t2.FLOCALEID={0}
                            left join {3} t3
                            on t3.FID = t1.FSUBSYSID
                            left join {4} t4
                            on t3.FID = t4.FID and t4.FLOCALEID={0}
                            where t1.FModelTypeID in(100,400,500,220,800,900,1300)--单据、动态表单、基础资料、系统参数、弹性域、账表、业务预警
                            and t1.FSUBSYSID not in('245c99b600134d6bbc4ccd1829abf679')    --非多语言查元数据表
                            union 
                            select a.fDetailfuncid as fid,  b.fname, a.Fnumber as fnumber,d.FName
                            from {5} a inner join {6} b
                            on a.FDetailFuncID = b.FDetailfuncid and b.flocaleid = {0}
                            inner join {1} h on h.fid=a.fobjectid
                            inner join {7} c on c.fSubFuncID=a.fSubFuncID
                            inner join {8} d on d.FSUBFUNCID=c.FSUBFUNCID and d.flocaleid = {0}
                            where a.fstatus ='1' and
                            c.Fsubsystemid = '245c99b600134d6bbc4ccd1829abf679'  -- 多语言查主控台发布表",
                Context.UserLocale.LCID, "T_META_OBJECTTYPE", "T_META_OBJECTTYPE_L", "T_META_SUBSYSTEM",
                "T_META_SUBSYSTEM_L", "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L", "T_META_CONSOLESUBFUNC", "T_META_CONSOLESUBFUNC_L");
            var dt = DBServiceHelper.ExecuteDataSet(this.Context, sql).Tables[0];
            try
            {

                JSONArray jsondata = new JSONArray();

                // DataRow column lookup ignores case, so "fid" reads FID. Each row becomes a
                // six-entry array: raw ID, ID as a string, name, an icon file, a group label and
                // false. A subsystem with number "A" and name "B" gives the label "A-B".
                foreach (DataRow dr in dt.Rows)
                {
                    JSONArray data = new JSONArray();
                    data.Add(dr["fid"]);
                    data.Add(dr["fid"].ToString());
                    data.Add(dr["fname"]);
                    data.Add("arrowy.gif");
                    data.Add(dr["FSubSysNumber"].ToString() + "-" + dr["FSubSysName"].ToString());
                    data.Add(false);
                    jsondata.Add(data);
                }

                // The whole array replaces the control's Data property in one call.
                control.SetCustomPropertyValue("Data", jsondata);
            }
            finally
            {
                // The table is disposed even if building the array or setting the property throws.
                if (dt != null)
                    dt.Dispose();
            }
        }
    }
}
