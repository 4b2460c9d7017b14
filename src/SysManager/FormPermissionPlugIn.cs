/*
 * Lets a user be chosen along with one or more data centres, shows each data centre's object tree
 * down to a chosen level in the FEntity grid, and saves the ticked objects as that user's
 * permissions. Changes to the user, the FExpandTo level or the data-centre field rebuild the grid
 * from DbTreeDicCache, a per-user cache filled on first use. The grid holds the cached row objects
 * themselves, so ticks made in the grid are what AuthorizePermission later reads from the cache.
 * Authorization turns a selection made at any level into item-level rows by joining each child to
 * its parent within one data centre, then saves those rows or, if none result, offers to clear the
 * user's permissions. Buttons also sync top classes and subsystems and open a modal progress form
 * that runs a named handler plug-in.
 */
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    public class FormPermissionPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Tree cache keyed by data centre id. It is null until first read, and DataChanged sets it
        /// back to null when FUserId changes.
        /// </summary>
        private Dictionary<string, DynamicObjectCollection> _iDbTreeDicCache;

        /// <summary>
        /// Replaced with a new list on every read of CurrentDataCenters, so it holds only the last
        /// result.
        /// </summary>
        private List<DataCenter> _currentDataCenters;
        /// <summary>
        /// Loaded on demand by AllDataCenters; an empty list is treated like null and triggers a
        /// reload.
        /// </summary>
        private List<DataCenter> _allDataCenters;

        /// <summary>
        /// 当前授权用户
        /// </summary>
        private int CurrentUserId
        {
            get
            {
                // FUserId holds the user as a reference object whose "Id" is the numeric user id;
                // 0 means no user is chosen, and CurrentDataCenters then yields no data centres.
                object oUser = this.View.Model.GetValue("FUserId");
                if (oUser != null && oUser is DynamicObject)
                {
                    return Convert.ToInt32((oUser as DynamicObject)["Id"]);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 以数据中心为key,ResExpandToType=5的树型数据集为Value的集合
        /// </summary>
        private Dictionary<string, DynamicObjectCollection> DbTreeDicCache
        {
            get
            {
                if (_iDbTreeDicCache == null)
                {
                    _iDbTreeDicCache = new Dictionary<string, DynamicObjectCollection>();
                }
                //认可的数据中心列表
                List<string> iKeys = new List<string>();
                //当前授权的数据中心
                List<string> iCurDbIds = this.GetDataCenterIds();

                // Only data centers missing from the cache are loaded, so each data center's tree
                // is fetched once per user and later reads reuse the same row objects, including any
                // "fisselect" values already changed on them.
                iKeys.AddRange(iCurDbIds.Where(k => !_iDbTreeDicCache.ContainsKey(k)));
                if (!ListUtils.IsEmpty(iKeys))
                {
                    EntryEntity entity = this.Model.BusinessInfo.GetEntryEntity("FEntity");
                    // Only the uncached ids are requested, always at item depth, and rows are
                    // built with the grid entry's own DynamicObjectType so they can be added
                    // straight to the grid collection.
                    Dictionary<string, DynamicObjectCollection> reslut = LangSysManagerServiceHelper.GetDbObjTrees(this.Context, this.CurrentUserId, iKeys, (int)LangEnums.ResExpandToType.Items, entity.DynamicObjectType);
                    foreach(KeyValuePair<string, DynamicObjectCollection> item in reslut)
                    {
                        // The returned key is matched against the full data-centre list to find
                        // the name for the root row.
                        var info = AllDataCenters.FirstOrDefault(f => f.Id == item.Key);
                        //数据中心缺少域对象模型
                        if (info != null)
                        {
                            // A root row with parent "0" and type DbCenter is appended to the
                            // tree, with its tick initially set to "False".
                            DynamicObject dbRoot = new DynamicObject(entity.DynamicObjectType);
                            dbRoot["fkeyid"] = info.Id;
                            dbRoot["fparentid"] = "0";
                            dbRoot["frowtype"] = 16;
                            dbRoot["fname"] = info.Name;
                            dbRoot["fobjecttype"] = (int)LangEnums.ResExpandToType.DbCenter;
                            dbRoot["fisselect"] = "False";
                            item.Value.Add(dbRoot);
                        }
                        // The tree is cached even when no data centre matched, just without a root
                        // row.
                        _iDbTreeDicCache.Add(item.Key, item.Value);
                    }
                }
                return _iDbTreeDicCache;
            }
        }

        /// <summary>
        /// 可以授权的数据中心列表
        /// </summary>
        private List<DataCenter> CurrentDataCenters
        {
            get
            {
                _currentDataCenters = new List<DataCenter>();
                if (this.CurrentUserId != 0)
                {
                    var iDbs = LangSysManagerServiceHelper.GetDataCenters(this.Context, this.CurrentUserId);
                    _currentDataCenters.AddRange(this.AllDataCenters.Where(w => iDbs.Contains(w.Id)));
                }
                return _currentDataCenters;
            }
        }

        /// <summary>
        /// 当前账套的所有数据中心
        /// </summary>
        private List<DataCenter> AllDataCenters
        {
            get
            {
                if (ListUtils.IsEmpty(_allDataCenters))
                {
                    _allDataCenters = DataCenterServiceHelper.GetAllDataCenterList();
                }
                return _allDataCenters;
            }
            set
            {
                _allDataCenters = value;
            }
        }

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

            //监听 当前授权用户发生改变事件
            this.View.RuleContainer.AddPluginRule("FBillHead", RaiseEventType.ValueChanged | RaiseEventType.CreateNewData, (objs, dymc) =>
            {
                List<EnumItem> iCombox = new List<EnumItem>();
                if (!ListUtils.IsEmpty(this.CurrentDataCenters))
                {
                    int iSeq = 1;
                    //刷新数据中心单选列表
                    iCombox.AddRange(this.CurrentDataCenters.Select(s =>
                    {
                        EnumItem item = new EnumItem();
                        item.Seq = iSeq++;
                        item.Value = s.Id;
                        item.EnumId = iSeq.ToString();
                        item.Caption = new LocaleValue(s.Name + "_" + s.Number, this.Context.UserLocale.LCID);
                        return item;
                    }));
                }
                else
                {
                    // With no user, or a user with no data centres, the grid is emptied and the
                    // combo gets an empty item list.
                    this.ClearEntity();
                }

                //更新enum
                ComboFieldEditor iSelect = this.View.GetFieldEditor<ComboFieldEditor>("FDataCenterIds", -1);
                iSelect.SetComboItems(iCombox);
            }, "FUserId");

            //当对象类型发生变化时, 判断记录行是否可以编辑
            this.View.RuleContainer.AddPluginRule("FEntity", RaiseEventType.ValueChanged | RaiseEventType.CreateNewData | RaiseEventType.AfterRefreshEntry, (objs, dymc) =>
            {
                object oTopValue = this.View.Model.GetValue("FExpandTo");

                if (oTopValue == null || dymc.ActiveObject.FObjectType == null || Convert.ToString(dymc.ActiveObject.FObjectType) != Convert.ToString(oTopValue))
                {
                    var key = this.View.BusinessInfo.GetField("FIsSelect");
                    this.View.StyleManager.SetEnabled(key, dymc.ActiveObject, key.PropertyName, false);
                }

            }, "FObjectType");
        }

        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            base.BeforeUpdateValue(e);
            // Rejects the value 1 for FExpandTo before it is stored and shows a notice saying the
            // whole database can't be authorized, so DataChanged never rebuilds the grid for that
            // level.
            if (e.Key == "FExpandTo" && e.Value!=null && Convert.ToInt32(e.Value) == 1)
            {
                e.Cancel = true;
                this.View.ShowNotificationMessage(ResManager.LoadKDString("不允许对整个库进行授权!", "002073030013192"));
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // Keys are upper-cased so the case labels match whatever casing the field key has.
            switch (e.Field.Key.ToUpper())
            {
                case "FUSERID":
                    // The cached trees hold the previous user's ticks: they and the grid are reloaded for the new user.
                    _iDbTreeDicCache = null;
                    // After the cache reset, control falls into the shared rebuild below.
                    goto case "FEXPANDTO";
                case "FEXPANDTO":
                case "FDATACENTERIDS":
                    {
                        EntryEntity entity = this.Model.BusinessInfo.GetEntryEntity("FEntity");
                        // The entry is rebuilt between BeginIniti and EndIniti; the view is then
                        // refreshed and focus moved to the first row.
                        this.Model.BeginIniti();
                        //当前授权的数据中心
                        List<string> iCurDbIds = this.GetDataCenterIds();
                        if (!ListUtils.IsEmpty(iCurDbIds))
                        {
                            DynamicObjectCollection dycObjs = this.Model.GetEntityDataObject(entity);
                            //先把生成区清空,再重新添加
                            dycObjs.Clear();
                            // Rows whose fobjecttype is not greater than FExpandTo are shown; for
                            // example, with FExpandTo at 3, rows of types 1 to 3 appear and rows
                            // above 3 stay only in the cache.
                            int iTopType = Convert.ToInt32(this.View.Model.GetValue("FExpandTo"));
                            foreach (string key in iCurDbIds)
                            {
                                // Reading the indexer loads any data centre missing from the cache
                                // before its rows are used.
                                var dbItems = this.DbTreeDicCache[key];
                                if (ListUtils.IsEmpty(dbItems))
                                {
                                    continue;
                                }
                                foreach (DynamicObject iObj in dbItems)
                                {
                                    if (iObj["fobjecttype"] != null && Convert.ToInt32(iObj["fobjecttype"]) <= iTopType)
                                    {
                                        // The cached object itself is added, so a tick set in the
                                        // grid changes the same row that AuthorizePermission
                                        // reads.
                                        dycObjs.Add(iObj);
                                    }
                                }
                            }
                        }
                        else
                        {
                            this.Model.GetEntityDataObject(entity).Clear();
                        }
                        //写入参数集
                        this.Model.EndIniti();
                        this.View.UpdateView(entity.Key);
                        this.View.SetEntityFocusRow(entity.Key, 0);
                    }
                    break;
            }
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);
            switch (e.BarItemKey.ToUpper())
            {
                case "TBAUTHORIZE":
                    // Authorization uses the current FExpandTo level and data-centre selection.
                    int iTopType = Convert.ToInt32(this.View.Model.GetValue("FExpandTo"));
                    List<string> iDbs = this.GetDataCenterIds();
                    AuthorizePermission(iTopType, iDbs);
                    break;
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key.ToUpper())
            {
                case "FBTNSYNCSYSTEM":
                    {
                        var iDbs = this.GetDataCenterIds();
                        if (ListUtils.IsEmpty(iDbs))
                        {
                            this.View.ShowMessage(ResManager.LoadKDString("请选择数据中心!", "002073030013195"), MessageBoxType.Notice);
                            return;
                        }
                        // The sync runs only when the user answers Yes; the ids read above are
                        // captured by the callback.
                        this.View.ShowMessage(ResManager.LoadKDString("确定同步当前选择数据中心的领域子系统到翻译平台?", "002073030013198"), Kingdee.BOS.Core.DynamicForm.MessageBoxOptions.YesNo, (result) =>
                        {
                            if (result == Kingdee.BOS.Core.DynamicForm.MessageBoxResult.Yes)
                            {
                                this.SyncroTopClassAndSubSys(iDbs);
                            }
                        });
                    }
                    break;
                case "FBTNSYSNCWORDS":
                    // Each of these buttons opens the same progress form; the second argument
                    // names the handler class that does the work.
                    this.ShowBatchProcessingForm(ResManager.LoadKDString("同步元数据词条", "002073030013201"), "ProgressBarHandlerForSyncWords");
                    break;
                case "FBTNUPDATEINDEXSTATUS":
                    this.ShowBatchProcessingForm(ResManager.LoadKDString("更新翻译状态", "002073030013204"), "ProgressBarHandlerForStatus");
                    break;
                case "FBTNUPDATETRANMETA":
                    this.ShowBatchProcessingForm(ResManager.LoadKDString("更新翻译方案目标元数据", "002073030013207"), "ProgressBarHandlerForUpdateMeta");
                    break;
                case "FBTNSYSNCPREINITDATAS":
                    this.ShowBatchProcessingForm(ResManager.LoadKDString("同步预插数据词条", "002073030013210"), "ProgressBarHandlerForSyncPreInitData");
                    break;
                //XML处理
                case "FBTNSYSNCXMLWORDS":
                    this.ShowBatchProcessingForm("同步XML词条", "ProgressBarHandlerForSyncXmlWords");
                    break;
                case "FBTNUPDATETRANXML":
                    this.ShowBatchProcessingForm("更新翻译方案目标XML", "ProgressBarHandlerForUpdateXml");
                    break;
                case "FBTNUPDATEXMLINDEXSTATUS":
                    this.ShowBatchProcessingForm("更新XML翻译状态", "ProgressBarHandlerForXmlStatus");
                    break;
                //View词条处理
                case "FBTNSYSNCVIEWWORDS":
                    this.ShowBatchProcessingForm("同步View词条", "ProgressBarHandlerForSyncViewWords");
                    break;
                case "FBTNUPDATETRANVIEW":
                    this.ShowBatchProcessingForm("更新翻译方案目标View", "ProgressBarHandlerForUpdateView");
                    break;
                case "FBTNUPDATEVIEWINDEXSTATUS":
                    //语言包处理
                    this.ShowBatchProcessingForm("构建语言包", "ProgressBarHandlerForCreateLangPkg");
                    break;
            }
        }

        /// <summary>
        /// 同步域子系统和顶级对象集合到数据中心
        /// </summary>
        /// <param name="Dbs"></param>
        private void SyncroTopClassAndSubSys(List<string> Dbs)
        {
            int iCount = 0;
            foreach(var iDbKey in Dbs)
            {
                // Each data centre id is turned into its own context, and the added-row counts are
                // summed; for example, 3 and 5 rows added give a message reporting 8.
                var curContext = DataCenterService.GetDataCenterContextByID(iDbKey);
                iCount+= LangToolServiceHelper.SynchroTopClass(this.Context, curContext);
            }
            this.View.ShowMessage(string.Format(ResManager.LoadKDString("同步完成, 共追加{0}条数据!", "002073030013213"), iCount), MessageBoxType.Notice);
        }

        /// <summary>
        /// 打开进度条进程
        /// </summary>
        /// <param name="Caption"></param>
        /// <param name="ClassName"></param>
        private void ShowBatchProcessingForm(string Caption, string ClassName)
        {
            Kingdee.BOS.Core.DynamicForm.DynamicFormShowParameter para = new Kingdee.BOS.Core.DynamicForm.DynamicFormShowParameter();
            para.Caption = Caption;
            para.FormId = "Lang_ProgressBarHandler";
            //生成一个随机PageID
            para.PageId = Guid.NewGuid().ToString();
            para.Context = this.Context;
            para.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.Modal;

            para.DynamicPlugins.Add(new Kingdee.BOS.Core.Metadata.FormElement.PlugIn()
            {
                ClassName = string.Format("Kingdee.BOS.Lang.PlugIn.SysManager.{0}, Kingdee.BOS.Lang.PlugIn", ClassName),
                IsEnabled = true
            });
            this.View.ShowForm(para);
        }

        /// <summary>
        /// 执行权限保存
        /// </summary>
        /// <param name="curtype">当前展开类型</param>
        /// <param name="iDbs">当前数据中心列表</param>
        private void AuthorizePermission(int curtype, List<string> iDbs)
        {
            List<DynamicObject> selList = new List<DynamicObject>();
            List<DynamicObject> topClasses = new List<DynamicObject>();
            List<DynamicObject> subDomains = new List<DynamicObject>();
            List<DynamicObject> dataEntites = new List<DynamicObject>();
            List<DynamicObject> items = new List<DynamicObject>();

            if (ListUtils.IsEmpty(iDbs))
            {
                this.View.ShowMessage(ResManager.LoadKDString("请选择数据中心!", "002073030013195"), MessageBoxType.Notice);
                return;
            }

            // Every cached row of the chosen data centres is scanned, including rows hidden from
            // the grid because they lie deeper than FExpandTo.
            foreach (string iDb in iDbs)
            {
                var dbItems = this.DbTreeDicCache[iDb];
                foreach (DynamicObject dbItem in dbItems)
                {
                    int objType = Convert.ToInt32(dbItem["fobjecttype"]);
                    //如果展开类型与控制列表类型一致，则需要处理节点是否被选中，并添加到选中的列表
                    if (objType == curtype)
                    {
                        bool bSel = false;
                        // Only rows at the chosen level count as selections; the tick is stored as
                        // the text "True" or "False", and a null or unparsable value counts as not
                        // ticked.
                        if (dbItem["fisselect"] != null && bool.TryParse(dbItem["fisselect"].ToString(), out bSel) && bSel)
                        {
                            selList.Add(dbItem);
                        }
                    }
                    // Rows of any other type, such as the DbCenter root rows, fall through the
                    // switch without being grouped.
                    switch ((LangEnums.ResExpandToType)objType)
                    {
                        case LangEnums.ResExpandToType.TopClass:
                            topClasses.Add(dbItem);
                            break;
                        case LangEnums.ResExpandToType.SubSysDomain:
                            subDomains.Add(dbItem);
                            break;
                        case LangEnums.ResExpandToType.DataEntity:
                            dataEntites.Add(dbItem);
                            break;
                        case LangEnums.ResExpandToType.Items:
                            items.Add(dbItem);
                            break;
                    }
                }
            }

            //选中的权限对象树型列表
            List<DynamicObject> targetTree = new List<DynamicObject>();
            // Rows of the chosen data centres share ids, so parent and child are joined within one data centre.
            Func<DynamicObject, string, string> joinKey = (row, prop) => row["fdatacenterid"] + "/" + row[prop];
            //根据选择授权的类型来处理已经选中的权限对象列表
            switch ((LangEnums.ResExpandToType)curtype)
            {
                case LangEnums.ResExpandToType.TopClass:
                    targetTree = items.Join(dataEntites, meta => joinKey(meta, "fparentid"), mdl => joinKey(mdl, "fkeyid"), (meta, mdl) => new { meta, mdl })
                                      .Join(subDomains, c => joinKey(c.mdl, "fparentid"), sub => joinKey(sub, "fkeyid"), (c, sub) => new { c, sub })
                                      .Join(selList, c => joinKey(c.sub, "fparentid"), top => joinKey(top, "fkeyid"), (c, top) => c.c.meta)
                                      .ToList();
                    break;
                case LangEnums.ResExpandToType.SubSysDomain:
                    targetTree = items.Join(dataEntites, meta => joinKey(meta, "fparentid"), mdl => joinKey(mdl, "fkeyid"), (meta, mdl) => new { meta, mdl })
                                      .Join(selList, c => joinKey(c.mdl, "fparentid"), sub => joinKey(sub, "fkeyid"), (c, sub) => c.meta)
                                      .ToList();
                    break;
                case LangEnums.ResExpandToType.DataEntity:
                    targetTree = items.Join(selList, meta => joinKey(meta, "fparentid"), mdl => joinKey(mdl, "fkeyid"), (meta, mdl) => meta)
                                      .ToList();
                    break;
                case LangEnums.ResExpandToType.Items:
                    // At item level the ticked rows are already the result.
                    targetTree = selList;
                    break;
                // Any other level, including DbCenter, throws.
                default:
                    throw new KDException("404", ResManager.LoadKDString("展开至参数类型未知或未处理！", "002073030013216"));
            }

            //处理非末端类型的选中行
            if (curtype != (int)LangEnums.ResExpandToType.Items)
            {
                foreach (DynamicObject dbItem in items)
                {
                    if (targetTree.Contains(dbItem))
                    {
                        dbItem["fisselect"] = "True";
                    }
                    else
                    {
                        dbItem["fisselect"] = "False";
                    }
                }
            }

            // With nothing selected, permissions are cleared for the current user across every
            // chosen data centre, but only after a Yes.
            if (ListUtils.IsEmpty(targetTree))
            {
                string confirmText = ResManager.LoadKDString("未选择任意行， 继续执行将清空当前选择数据库列表的权限， 是否继续？", "002073030013219");
                this.View.ShowWarnningMessage(confirmText, confirmText, MessageBoxOptions.YesNo, (result) =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        LangSysManagerServiceHelper.ClearPermissionInfoForUsers(this.Context, this.CurrentUserId, iDbs);
                        this.View.ShowMessage(ResManager.LoadKDString("执行成功!", "002073030013222"));
                    }
                });
            }
            else
            {
                // Only item-level rows are passed, so every level of selection is saved in the
                // same form.
                LangSysManagerServiceHelper.ProcessPermissionInfoForUsers(this.Context, this.CurrentUserId, targetTree.ToList());
                this.View.ShowMessage(ResManager.LoadKDString("授权成功!", "002073030013225"));
            }
        }

        /// <summary>
        /// 清空分录表的数据
        /// </summary>
        private void ClearEntity()
        {
            // Uses the same BeginIniti and EndIniti pattern as DataChanged but leaves the tree
            // cache and row focus untouched.
            EntryEntity entity = this.Model.BusinessInfo.GetEntryEntity("FEntity");
            this.Model.BeginIniti();
            DynamicObjectCollection dycObjs = this.Model.GetEntityDataObject(entity);
            dycObjs.Clear();
            this.Model.EndIniti();
            this.View.UpdateView(entity.Key);
        }

        /// <summary>
        /// 获取当前选择的数据中心
        /// </summary>
        /// <returns></returns>
        private List<string> GetDataCenterIds()
        {
            List<string> iDbIds = new List<string>();
            // The field holds the ids as one comma-separated string, so "A,B" gives ["A","B"]; a
            // null, empty or whitespace value gives an empty list.
            object iDbs = this.View.Model.GetValue("FDataCenterIds");
            if (!Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(iDbs))
            {
                iDbIds = iDbs.ToString().Split(',').ToList();
            }
            return iDbIds;
        }
    }
}
