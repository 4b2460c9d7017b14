/*
 * Gives a multi-language console home page a search menu of translatable items. The items are
 * gathered from the data centers of the current solution and keyed in resourceItems. Picking an
 * item opens the translation container form under that item's data center context. A user-menu
 * entry opens a data-center picker and then launches the BOS designer through an openUrlWindow
 * action. The container metadata and the data-center lists are loaded lazily and kept for the life
 * of the plug-in instance.
 */
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Lang;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;

namespace Kingdee.BOS.Lang.PlugIn.MainConsole.HomePage
{
    [Description("主控台经典版-多语言平台")]
    public class HomePageSutraForML: HomePageSutraForMultiLang
    {

        /// <summary>
        /// Menu key of the user-menu entry that starts the data-center picker and then the
        /// designer.
        /// </summary>
        protected const string tbButton_BosDesigner = "tbButton_BosDesigner";

        /// <summary>
        /// Backing field for LangFormTransContainerMeta; it stays null until the property is first
        /// read.
        /// </summary>
        private FormMetadata _langFormTransContainerMeta;

        private List<DataCenter> _allDataCenters;

        /// <summary>
        /// Built once by CurrentDataCenters; while it is non-null, later reads reuse the same list.
        /// </summary>
        protected List<DataCenter> _currentDataCenters;

        /// <summary>
        /// Search entries keyed by ResourceItem.ToString(). setSearchMenuData fills it and
        /// ListViewClick reads it. It is never cleared, so entries from earlier fills stay, and an
        /// entry is replaced only when a later one has the same key.
        /// </summary>
        protected Dictionary<string, ResourceItem> resourceItems = new Dictionary<string, ResourceItem>();

        /// <inheritdoc />
        public override void ListViewClick(ListViewClickArgs e)
        {
            // Only the search control is handled here; every other list key goes to the base
            // class.
            if (e.Key.EqualsIgnoreCase("FSEARCH"))
            {
                // An id that is not in resourceItems does nothing, and no error is shown.
                if (this.resourceItems.ContainsKey(e.SelectItemId))
                {
                    ResourceItem resourceItem = this.resourceItems[e.SelectItemId];
                    string dataCenterId = resourceItem.DataCenter.Id;
                    string formId = resourceItem.FormId;
                    // The target form's metadata lives in the item's own data center, so that data
                    // center's context is needed; if none is returned, no form opens.
                    Context dataCenterContextByID = DataCenterService.GetDataCenterContextByID(dataCenterId);
                    if (dataCenterContextByID != null)
                    {
                        DynamicFormShowParameter dynamicFormShowParameter = this.getDynamicFormShowParameter(formId);
                        // XML model items open the same container form, but with a model type
                        // parameter and the metadata swapped in by CustomizeMetaData.
                        if (resourceItem is XmlResourceItem)
                        {
                            dynamicFormShowParameter.Caption = "XML元数据翻译";
                            dynamicFormShowParameter.CustomParams.Add("ModelTypeId", ((XmlResourceItem)resourceItem).ModelTypeId.ToString());
                            dynamicFormShowParameter.CustomUIMetaData = CustomizeMetaData;
                        }
                        // The context is stored in the session before ShowForm so the opened form
                        // can read it, and the close callback clears it again.
                        this.View.Session["MetaContext"] = dataCenterContextByID;

                        base.View.ShowForm(dynamicFormShowParameter, result =>
                        {
                            this.View.Session["MetaContext"] = null;
                        });
                    }
                }
            }
            else
            {
                base.ListViewClick(e);
            }
        }

        /// <inheritdoc />
        public override void CustomEvents(CustomEventsArgs e)
        {
            // For FSearch only the setSearchMenuData event does anything; other FSearch events are
            // not passed to the base class.
            if (e.Key.EqualsIgnoreCase("FSearch"))
            {
                if (e.EventName.EqualsIgnoreCase("setSearchMenuData"))
                {
                    this.setSearchMenuData();
                }

            }
            else
            {
                base.CustomEvents(e);
            }
        }

        /// <inheritdoc />
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // Users whose first user type is Customer always fall through to the base handling,
            // even for the designer menu key.
            if (this.View.Model.UserTypes.FirstOrDefault() != Kingdee.BOS.Core.Permission.UserType.Customer
                && e.Key.EqualsIgnoreCase("FBTNUSER"))
            {
                if(e.MenuKey.EqualsIgnoreCase(tbButton_BosDesigner))
                {
                    ShowSelectDataCenterForm();
                }
                else
                {
                    base.ButtonClick(e);
                }

            }
            else
            {
                base.ButtonClick(e);
            }
        }

        /// <inheritdoc/>
        protected override void BuildInfoPanel(JSONObject skin)
        {
            // The incoming skin is ignored; the base overload is called with a fixed layout name
            // and suffix.
            this.BuildInfoPanel("ConsoleLayoutDefault", "ForML");
        }

        #region 资料翻译界面-新

        /// <summary>
        /// Opens the data-center picker as a modal dialog, with SelectLoginDataCenterPlugIn
        /// attached at run time instead of through the form's metadata.
        /// </summary>
        private void ShowSelectDataCenterForm()
        {
            DynamicFormShowParameter parameter = new DynamicFormShowParameter();

            parameter.FormId = "Lang_SelectLoginDataCenter";
            parameter.ParentPageId = this.View.PageId;
            parameter.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.Modal;
            Kingdee.BOS.Core.Metadata.FormElement.PlugIn item = new Kingdee.BOS.Core.Metadata.FormElement.PlugIn
            {
                ClassName = typeof(SelectLoginDataCenterPlugIn).AssemblyQualifiedName,
                IsEnabled = true
            };
            parameter.DynamicPlugins.Add(item);
            this.View.ShowForm(parameter, delegate (FormResult r)
            {
                // The designer starts only when the dialog returns a Context; a cancel or any
                // other return type does nothing.
                Context dataCenterCtx = r.ReturnData as Context;
                if (dataCenterCtx != null)
                {
                    NewBosDesigner(this.View, dataCenterCtx);
                }
            });
        }

        /// <summary>
        /// 新打开设计器方式
        /// </summary>
        /// <param name="view"></param>
        /// <param name="ctx"></param>
        public void NewBosDesigner(IDynamicFormView view,Context ctx)
        {
            string title = ResManager.LoadKDString("BOS设计器", "002011030023079", SubSystemType.BOS) + "-" + ctx.DataCenterName;
            string urlTitle = ResManager.LoadKDString("打开BOS设计器", "002011030023080", SubSystemType.BOS);

            if(RequestUtils.CheckRequestDotNet4())
            {
                string serverUrlKey = RequestUtils.GetUrlKey("DesignerUrl", null);
                string param = "[{\"url\":\"{Url}?SessionId={SessionId}&UserToken={UserToken}&AcctID={AcctID}&ExeType={ExeType}&LoginUrl={LoginUrl}&LoginParam={LoginParam}\",\"title\":\"{Title}\",\"urltitle\":\"{UrlTitle}\"}]";
                param = this.OpenUrlWindowsDealParams(ctx, serverUrlKey, param, "BOSIDE", title, urlTitle);
                JSONArray actions = KDObjectConverter.DeserializeObject<JSONArray>(param);
                view.AddAction("openUrlWindow", actions);
            }
            else
            {
                view.DownloadDotNet4(title, urlTitle);
            }
        }

        /// <summary>
        /// Fills the placeholders by plain string Replace in a fixed order, with no escaping. For
        /// example, {AcctID} becomes ctx.DBId and {ExeType} becomes the passed exeType, such as
        /// "BOSIDE".
        /// </summary>
        private string OpenUrlWindowsDealParams(Context ctx, string strUrl, string strParam, string exeType, string strTitle, string strUrlTitle)
        {
            string returnUrl = strParam;
            string loginUrl = RequestUtils.GetLoginUrl();
            returnUrl = returnUrl.Replace("{Url}", strUrl);
            returnUrl = returnUrl.Replace("{SessionId}", ctx.SessionId);
            returnUrl = returnUrl.Replace("{UserToken}", ctx.UserToken);
            returnUrl = returnUrl.Replace("{AcctID}", ctx.DBId);
            returnUrl = returnUrl.Replace("{ExeType}", exeType);
            returnUrl = returnUrl.Replace("{LoginUrl}", loginUrl);
            returnUrl = returnUrl.Replace("{Title}", strTitle);
            returnUrl = returnUrl.Replace("{UrlTitle}", strUrlTitle);
            string param = string.Empty;
            param = KDObjectConverter.SerializeObject(new LoginBOSDesignerParam
            {
                Action = ENUM_LOGINTACTION.ENUM_OPEN_DESIGNER
            }).Replace("\"", "'");
            returnUrl = returnUrl.Replace("{LoginParam}", param);
            return returnUrl;
        }

        /// <summary>
        /// Builds the FSearch menu data. For each eligible data center it reads the objects the
        /// user has rows for in T_LANG_FUNCPERMISSION. It then reads their names in the source and
        /// target locales from that data center, adds every row of each model type table, and
        /// pushes all entries to the control.
        /// </summary>
        protected void setSearchMenuData()
        {
            var searchJson = new JSONArray();
            string sourceId = this.View.OpenParameter.GetCustomParameter("SourceLocaleId")?.ToString();
            string destination = this.View.OpenParameter.GetCustomParameter("DestLocaleId")?.ToString();
            int srcLocalId = (int)LangEnums.LocalLngEnum.ZH_CN;
            int destLocalId = 1033;
            // int.TryParse writes 0 to its out value when it fails, so on any failure both ids are
            // set back to the defaults. For example, a SourceLocaleId of "2052" with no
            // DestLocaleId still ends with the default source and 1033.
            if (string.IsNullOrWhiteSpace(sourceId) || string.IsNullOrWhiteSpace(sourceId)
                || !int.TryParse(sourceId, out srcLocalId)
                || !int.TryParse(destination, out destLocalId))
            {
                srcLocalId = (int)LangEnums.LocalLngEnum.ZH_CN;
                destLocalId = 1033;
            }

            foreach (DataCenter dataCenter in CurrentDataCenters)
            {
                // Data centers with either of these two numbers, and the one this session is
                // logged into, add no entries.
                if (dataCenter.Number == "K3CloudLangStdNew" ||
                    dataCenter.Number == "K3CloudLangMCNew" ||
                    dataCenter.Id == this.Context.DBId)
                {

                }
                else
                {
                    Context tarctx = DataCenterService.GetDataCenterContextByID(dataCenter.Id);
                    if (tarctx == null)
                    {
                        continue;
                    }

                    // The permission rows are read from this session's database and filtered by
                    // the user and the data center id, while the names are read from the target
                    // data center through tarctx.
                    string sql = $@"select FOBJECTID, FSUBSYSID, FENABLE 
from T_LANG_FUNCPERMISSION 
where FUSERID = {this.Context.UserId} and FDATACENTERID = @FDATACENTERID";
                    SqlParam dataCenterParam = new SqlParam("@FDATACENTERID", KDDbType.String, dataCenter.Id);
                    DynamicObjectCollection permissionRows = DBServiceHelper.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, dataCenterParam);
                    // A data center with no permission rows adds nothing, not even its XML model
                    // entries.
                    if (ListUtils.IsEmpty(permissionRows))
                    {
                        continue;
                    }

                    // The distinct object ids go into one parameter that fn_StrSplit splits on
                    // commas on the database side.
                    string[] ids = permissionRows.Select(s => s["FOBJECTID"] as string).Distinct().ToArray();
                    SqlParam param = new SqlParam("@FID", KDDbType.String, ids);

                    // Left joins keep objects with no name in a locale; such names come back null,
                    // and then both SrcName and DestName on the item can be null.
                    sql = $@"select tm.FID, tmlsrc.FNAME FSRCNAME, tmldest.FNAME FDESTNAME
from T_META_OBJECTTYPE tm 
left join T_META_OBJECTTYPE_L tmlsrc 
on tmlsrc.FID = tm.FID and tmlsrc.FLOCALEID={srcLocalId}
left join T_META_OBJECTTYPE_L tmldest 
on tmldest.FID = tm.FID and tmldest.FLOCALEID={destLocalId} 
where exists (select 1 from table(fn_StrSplit(@FID, ',',2)) B where B.FID = tm.FID)";
                    var nameRows = DBServiceHelper.ExecuteDynamicObject(tarctx, sql, null, null, CommandType.Text, param);

                    foreach (DynamicObject dyc in nameRows)
                    {
                        string fid = dyc["FID"] as string;
                        if (!string.IsNullOrWhiteSpace(fid))
                        {
                            string srcName = dyc["FSRCNAME"] as string;
                            string destName = dyc["FDESTNAME"] as string;
                            ResourceItem resource = new ResourceItem
                            {
                                FormId = fid,
                                DataCenter = dataCenter,
                                SrcName = srcName,
                                DestName = destName
                            };
                            // Same FormId and data center gives the same key, so a repeated object
                            // replaces the earlier entry instead of being added twice.
                            this.resourceItems[resource.ToString()] = resource;
                        }
                    }

                    // Each pair maps a model type id to a table name. The table name is pasted
                    // into the SQL, and its _L table is assumed to hold the localized names.
                    Dictionary<int, string> models = LangToolUtil.GetModelTypeTables();
                    foreach (KeyValuePair<int, string> model in models)
                    {
                        int modelTypeId = model.Key;
                        string table = model.Value;
                        sql = $@"select tm.FID,tm.FModelTypeID, tmlsrc.FName FSRCNAME, tmldest.FName FDESTNAME, t3.FName as FModelName
                            from {table} tm            
                            left join {table}_L tmlsrc
                            on tm.FID=tmlsrc.FID and tmlsrc.FLOCALEID={srcLocalId}
                            left join {table}_L tmldest
                            on tm.FID=tmldest.FID and tmldest.FLOCALEID={destLocalId}
                            left join {"T_MDL_DOMAINMODETYPE_L"} t3 
                            on tm.FModelTypeID = t3.FID and t3.FLOCALEID={Context.UserLocale.LCID}";
                        nameRows = DBServiceHelper.ExecuteDynamicObject(tarctx, sql);

                        foreach (DynamicObject dyc in nameRows)
                        {
                            string fid = dyc["FID"] as string;
                            if (!string.IsNullOrWhiteSpace(fid))
                            {
                                string srcName = dyc["FSRCNAME"] as string;
                                string destName = dyc["FDESTNAME"] as string;
                                XmlResourceItem resourceXml = new XmlResourceItem
                                {
                                    FormId = fid,
                                    DataCenter = dataCenter,
                                    SrcName = srcName,
                                    DestName = destName,
                                    ModelTypeId = modelTypeId
                                };
                                // The XML key ends in ".XML" plus the model type id. For example,
                                // FormId "A", data center "D" and model 3 give "A.D.XML3", which
                                // cannot collide with the plain key "A.D".
                                this.resourceItems[resourceXml.ToString()] = resourceXml;
                            }
                        }
                    }
                }
            }

            foreach (var pair in this.resourceItems)
            {
                string key = pair.Key;
                ResourceItem item = pair.Value;
                // Each menu row holds: the key that ListViewClick receives back, the form id, the
                // source name, an icon file name, "destination name-data center name" text and a
                // false flag.
                JSONArray itemJson = new JSONArray();
                itemJson.Add(pair.Key);
                itemJson.Add(item.FormId);
                itemJson.Add(item.SrcName);
                itemJson.Add("arrowy.gif");
                itemJson.Add($"{item.DestName}-{item.DataCenter.Name}");
                itemJson.Add(false);
                searchJson.Add(itemJson);
            }

            var ctrlSearch = this.View.GetControl("FSearch");
            ctrlSearch.SetCustomPropertyValue("Data", searchJson);
            // This is set only after the control data is assigned.
            this.SearchMenuDataLoaded = true;
        }

        /// <summary>
        /// Builds the show parameter from a small JSON text, then repoints it at the translation
        /// container. The requested form id is first copied into TransTargetFormID, and only then
        /// are FormId and ObjectTypeId replaced by the container's id. Swapping those two steps
        /// would pass the container's own id as the target.
        /// </summary>
        private DynamicFormShowParameter getDynamicFormShowParameter(string formid)
        {
            var serializer = new JavaScriptSerializer();
            var sb = new System.Text.StringBuilder();
            sb.Append("{");
            sb.Append($"\"FormId\":\"{formid}\",\"ShowType\":\"1\",\"formType\":\"bill\"");
            sb.Append("}");

            var deserializeObject = serializer.Deserialize<IDictionary<string, object>>(sb.ToString());
            var openParam = (DynamicFormShowParameter)KDObjectConverter.ConvertObjectToType(deserializeObject,
                typeof(DynamicFormShowParameter), serializer);
            openParam.OpenStyle.ShowType = ShowType.Floating;
            openParam.OpenStyle.TagetKey = "FMainTab"; // 传入实际的tabPageID
            openParam.PermissionItemId = ""; // 直接访问，不进行权限校验
            openParam.ObjectTypeId = formid;
            openParam.CustomParams["TransTargetFormID"] = openParam.FormId;
            openParam.FormId = openParam.ObjectTypeId = LangFormTransContainerMeta.Id;
            return openParam;
        }

        /// <summary>
        /// Changes are made on the result of ObjectUtils.CreateCopy, not on the object the
        /// LangFormTransContainerMeta property holds. A new GUID version is set on each call, every
        /// existing form plug-in is disabled, and XmlTransContainer is added as the only enabled
        /// one.
        /// </summary>
        private void CustomizeMetaData(CustomUIMetaDataArgs e)
        {
            e.LCId = this.Context.UserLocale.LCID;
            e.FormMetadata = (FormMetadata)ObjectUtils.CreateCopy(LangFormTransContainerMeta);
            e.FormMetadata.Version = Guid.NewGuid().ToString();
            Form form = e.FormMetadata.BusinessInfo.GetForm();
            foreach (Kingdee.BOS.Core.Metadata.FormElement.PlugIn item in form.FormPlugins)
            {
                item.IsEnabled = false;
            }

            Kingdee.BOS.Core.Metadata.FormElement.PlugIn xmlPlugIn = new Kingdee.BOS.Core.Metadata.FormElement.PlugIn
            {
                ClassName = typeof(XmlTransContainer).FullName + "," + typeof(XmlTransContainer).Assembly.GetName().Name,
                IsEnabled = true
            };
            form.FormPlugins.Add(xmlPlugIn);
        }
        #endregion

        /// <summary>
        /// Loads the BOS_LangFormTransContainer metadata through FormMetaDataCache on first read
        /// and reuses it after that, unless the setter replaces it.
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

        /// <summary>
        /// Reloads the full data-center list whenever ListUtils.IsEmpty reports the held list
        /// empty, so an empty result is asked for again on the next read.
        /// </summary>
        protected List<DataCenter> AllDataCenters
        {
            get
            {
                if (ListUtils.IsEmpty(_allDataCenters))
                {
                    _allDataCenters = DataCenterServiceHelper.GetAllDataCenterList("");
                }
                return _allDataCenters;
            }
            set
            {
                _allDataCenters = value;
            }
        }

        protected List<DataCenter> CurrentDataCenters
        {
            get
            {
                if (_currentDataCenters == null)
                {
                    _currentDataCenters = new List<DataCenter>();
                    List<string> iDbs = this.GetCurrentSolutionDataCenters();

                    // Keeps the AllDataCenters order; an id with no matching data center is simply
                    // left out.
                    _currentDataCenters.AddRange(AllDataCenters.Where(w => iDbs.Contains(w.Id)));
                }
                return _currentDataCenters;
            }
        }

        /// <summary>
        /// A DestLocaleId that parses to a non-zero int limits the ids to data centers of the
        /// solutions whose translation filter has that target locale. A missing, non-numeric or "0"
        /// value returns every data center id instead.
        /// </summary>
        private List<string> GetCurrentSolutionDataCenters()
        {
            List<string> iDbs = new List<string>();
            string destination = this.View.OpenParameter.GetCustomParameter("DestLocaleId")?.ToString();
            int destLocalId = 0;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(destination) && int.TryParse(destination, out destLocalId)
                && destLocalId != 0)
            {
                string selSql = $@"select FDATACENTERID from t_bas_solutiondbid where FID in 
(select fid from T_BAS_RESTEXTTRANFILTER where FDESTLOCALEID = {destLocalId})";
                using (var data = DBServiceHelper.ExecuteDataSet(Context, selSql).Tables[0])
                {
                    iDbs = data.AsEnumerable().Select(p => p["fdatacenterid"].ToString()).ToList();
                }
            }
            else
            {
                iDbs = AllDataCenters.Select(s => s.Id).ToList();
            }
            return iDbs;
        }
    }

    /// <summary>
    /// One search entry. ToString gives "FormId.DataCenter.Id", which is the dictionary key and the
    /// id the search control sends back; it needs DataCenter to be set.
    /// </summary>
    public class ResourceItem
    {
        public string FormId { get; set; }

        public DataCenter DataCenter { get; set; }

        public string SrcName { get; set; }

        public string DestName { get; set; }

        public override string ToString()
        {
            return $"{this.FormId}.{this.DataCenter.Id}";
        }
    }

    /// <summary>
    /// A search entry for an XML model row; ModelTypeId is passed to the container form as the
    /// ModelTypeId custom parameter and added to the key.
    /// </summary>
    public class XmlResourceItem : ResourceItem
    {
        public int ModelTypeId { get; set; }

        public override string ToString()
        {
            return $"{base.ToString()}.XML{this.ModelTypeId}";
        }
    }
}
