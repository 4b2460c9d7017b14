/*
 * Runs batch language-tool work over the data centers chosen on a form, with a progress bar
 * reporting status while the work runs. Picking a translation solution refills the data-center
 * combo from the solution's data centers, and MatchPreCondition checks that both a solution and at
 * least one data center are selected. The Traverse methods build a BatchProcessingTask with a
 * total count, walk the objects of each data center, call a supplied delegate per item, and bump
 * CurCount; OnQueryProgressValue reads the same task to build the percentage and caption.
 * CancelTask is shared between the UI handlers (cancel button, close guard) and these loops, which
 * check it before each item. BatchProgressBarHandler keeps a list of tasks, each with its own
 * progress bar and checkbox, queues them on MainWorker from the FSTART button, and sets CancelTask
 * back to true when the worker ends.
 */
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Trans;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataAuth;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    /// <summary>
    /// 后台进度条更新表单
    /// </summary>
    public class ProgressBarHandler : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Field keys used with View.Model.GetValue, GetFieldEditor and GetControl; a value change
        /// on FSolutionKey triggers the data-center combo refresh registered in OnInitialize.
        /// </summary>
        protected const string FSolutionKey = "FSolution";
        protected const string FDataCenterIdKey = "FDataCenterIds";
        protected const string FProgressBarKey = "FProgressBar";
        /// <summary>
        /// 统一的后台处理任务
        /// </summary>
        protected BatchProcessingTask processingTask;
        /// <summary>
        /// Cache for AllDataCenters, filled on first read and fetched again whenever it is null or
        /// empty.
        /// </summary>
        private List<DataCenter> _allDataCenters;

        /// <summary>
        /// 开始前的校验，校验是否设置了翻译方案和数据中心
        /// </summary>
        /// <returns></returns>
        protected virtual bool MatchPreCondition()
        {
            // Reads the raw solution id from the data object; a null or "0" id means no solution
            // is chosen.
            var solutionValue = this.View.Model.DataObject["FSolution_Id"];
            if (solutionValue == null || solutionValue.ToString() == "0")
            {
                this.View.ShowMessage(ResManager.LoadKDString("请选择翻译方案选项!", "002073030013237", SubSystemType.GL));
                return false;
            }
            // The ids come from the comma-separated combo value, so an empty combo fails this
            // check.
            var dbIds = this.GetDataCenterIds();
            if (ListUtils.IsEmpty(dbIds))
            {
                this.View.ShowMessage(ResManager.LoadKDString("请选择数据库列表选项!", "002073030013240", SubSystemType.GL));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 是否撤销标记，true表示已撤销或还未开始
        /// </summary>
        protected bool CancelTask = true;

        /// <summary>
        /// Registers a plug-in rule so the data-center combo always lists only the centers bound to
        /// the currently chosen solution.
        /// </summary>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            //当选择的解决方案发生变化是，动态改变数据中心列表关联值
            this.View.RuleContainer.AddPluginRule("FBillHead", RaiseEventType.ValueChanged, new Action<DynamicObject, object>((dyObj, sender) =>
            {
                // When the solution has no data centers, this list stays empty and the combo is
                // cleared.
                List<EnumItem> enumItemList = new List<EnumItem>();
                if (!ListUtils.IsEmpty(this.CurrentDataCenters))
                {
                    // iSeq starts at 1 and is pre-incremented, so the first center gets Seq 2 and
                    // EnumId "2"; three centers give 2, 3 and 4.
                    int iSeq = 1;
                    enumItemList.AddRange(CurrentDataCenters.Select(s =>
                    {
                        var enumItem = new EnumItem();
                        enumItem.Seq = ++iSeq;
                        // The combo item value is the data center id, which GetDataCenterIds later
                        // splits back out of the field value.
                        enumItem.Value = s.Id;
                        enumItem.EnumId = iSeq.ToString();
                        // The caption shows Name_Number in the user's locale, so two centers with
                        // the same name can still be told apart.
                        enumItem.Caption = new LocaleValue(String.Format("{0}_{1}", s.Name, s.Number), this.Context.UserLocale.LCID);
                        return enumItem;
                    }));
                }
                // Row index -1 addresses the header field rather than an entry row.
                var comboEditor = this.View.GetFieldEditor<ComboFieldEditor>(FDataCenterIdKey, -1);
                comboEditor.SetComboItems(enumItemList);
            }), FSolutionKey);
        }

        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Loads a word/character dictionary for the ZH_CN and ZH_TW locales and hands it to
            // KDTransTool with ZH_TW as its locale, once per form load.
            Dictionary<string, string> dbWordCharLib = LangToolServiceHelper.InitDbWordCharLibInstance(this.Context, (int)Enum.LangEnums.LocalLngEnum.ZH_CN, (int)Enum.LangEnums.LocalLngEnum.ZH_TW);
            KDTransTool.InitInstance(dbWordCharLib, (int)Enum.LangEnums.LocalLngEnum.ZH_TW);
        }

        public override void BeforeBindData(EventArgs e)
        {
            // Nothing is running before binding, so the progress bar is hidden and cancel stays
            // disabled until a start turns them on.
            base.BeforeBindData(e);
            //隐藏进度条
            SetProgressBarVisable(false);
            SetCancelButtonEnabled(false);
        }

        /// <summary>
        /// 在按钮事件中，处理相应的按钮单击事件
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            // The key is upper-cased, so a control keyed "FCancel" matches the "FCANCEL" case.
            switch (e.Key.ToUpper())
            {
                //进度条取消按钮
                case "FCANCEL":
                    //当任务未执行结束时，显示确认信息
                    if (!this.CancelTask)
                    {
                        // Confirmation is asked only while a task runs (CancelTask false); when
                        // idle the click does nothing, and answering No leaves the work running.
                        this.View.ShowMessage(ResManager.LoadKDString("确定中止当前处理?", "002073030013228", SubSystemType.GL), MessageBoxOptions.YesNo, new Action<MessageBoxResult>((result) =>
                        {
                            if (result == MessageBoxResult.Yes)
                            {
                                //此处设置为true，接着要做处理，防止线程稍有延迟导致弹出关闭提示
                                this.DoCancel();
                            }
                        }));
                    }
                    break;
            }
        }

        /// <summary>
        /// 执行撤销进度操作
        /// </summary>
        public virtual void DoCancel()
        {
            // Setting the flag does not stop the delegate in progress; each traversal loop checks
            // CancelTask before its next item, so the current item finishes first.
            this.CancelTask = true;
            this.SetCancelButtonEnabled(false);
        }

        /// <summary>
        /// Blocks closing while work is running, because the loops still read the view model and
        /// the shared task; the user has to cancel first.
        /// </summary>
        public override void BeforeClosed(BeforeClosedEventArgs e)
        {
            base.BeforeClosed(e);
            //如果任务结束了，才允许关闭,否则需要提示正则执行任务，只能点取消
            if (!CancelTask)
            {
                e.Cancel = true;
                this.View.ShowMessage(ResManager.LoadKDString("请等待线程结束!", "002073030013231", SubSystemType.GL));
            }
        }

        public override void OnQueryProgressValue(QueryProgressValueEventArgs e)
        {
            // This handler serves a single progress bar from the one shared processingTask; before
            // any traversal has created a task, the event arguments stay as the base left them.
            base.OnQueryProgressValue(e);
            //线程处理函数
            if (this.processingTask != null)
            {
                // Integer percentage, e.g. CurCount 37 and AllCount 150 give 3700 / 150 = 24;
                // AllCount 0 gives 0 instead of dividing by zero, and values above 100 are
                // clamped.
                e.Value = this.processingTask.AllCount == 0 ? 0 : this.processingTask.CurCount * 100 / this.processingTask.AllCount;
                if (e.Value >= 100)
                {
                    e.Value = 100;
                }

                e.Caption = string.Format(ResManager.LoadKDString("正在处理{0}%....", "002073030013234", SubSystemType.GL), e.Value);
                // Appends the remaining count, e.g. 150 - 37 = 113 records left.
                e.Caption = string.Format("{0}还剩{1}条记录待处理", e.Caption, this.processingTask.AllCount - this.processingTask.CurCount);
                // Message holds the id of the item in progress, set by the traversal loops just
                // before each delegate call.
                if (!ObjectUtils.IsNullOrEmpty(this.processingTask.Message))
                {
                    e.Caption = string.Format("{0}....{1}", e.Caption, this.processingTask.Message);
                }
            }
        }

        /// <summary>
        /// 在异步开始前执行的函数
        /// </summary>
        protected virtual void BeginStart()
        {

        }

        /// <summary>
        /// 动态启用或禁用取消按钮
        /// </summary>
        /// <param name="enable"></param>
        protected virtual void SetCancelButtonEnabled(bool enable)
        {
            // The form may lack an "FCancel" button, so a null control is skipped; UpdateView
            // pushes the changed Enabled state to the client.
            var btnCancel = this.View.GetControl<Button>("FCancel");
            if (btnCancel != null)
            {
                btnCancel.Enabled = enable;
                this.View.UpdateView(btnCancel.ControlAppearance.Key);
            }
        }

        /// <summary>
        /// 动态显示或隐藏进度条
        /// </summary>
        /// <param name="visible"></param>
        protected virtual void SetProgressBarVisable(bool visible)
        {
            // Start is called only when showing, so the bar begins polling before it becomes
            // visible; hiding just sets Visible.
            ProgressBar progress = this.View.GetControl<ProgressBar>(FProgressBarKey);
            if (progress != null)
            {
                //启动
                if (visible)
                {
                    //显示为直方图形样式
                    progress.Start(2);
                }
                progress.Visible = visible;
            }
        }

        /// <summary>
        /// 遍历权限项目中的项
        /// </summary>
        /// <param name="exetueProxyFunc">具体执行函数</param>
        protected void TraversePermissionItems(Action<Context, LangToolContext, Context> exetueProxyFunc)
        {
            // Returns without creating a task when no data center is chosen or the solution value
            // is not a DynamicObject; processingTask then keeps its previous value.
            var dbIds = this.GetDataCenterIds();
            var solutionValue = this.View.Model.GetValue(FSolutionKey);
            if (ListUtils.IsEmpty(dbIds) || solutionValue == null || !(solutionValue is DynamicObject))
            {
                return;
            }
            DynamicObject solutionObj = solutionValue as DynamicObject;
            // Source and target locale ids come from the solution and are passed as strings in
            // each LangToolContext.
            int locationId = Convert.ToInt32(solutionObj["SourceLocaleId"]);
            int destLocationId = Convert.ToInt32(solutionObj["DestLocaleId"]);
            //根据数据中心和类型生成权限对象
            Dictionary<string, DynamicObjectCollection> checkObjLst = LangPermissionServiceHelper.GetAllPermissionObjsForDbs(this.Context, dbIds);

            // A fresh task replaces any earlier one; AllCount is the sum over all centers, e.g. 40
            // and 60 objects give 100.
            this.processingTask = new BatchProcessingTask();
            this.processingTask.AllCount = checkObjLst.Sum(objs => objs.Value.Count);
            foreach (var item in checkObjLst)
            {
                // Each data center gets its own context, and both locales are added so work in
                // that context covers source and target languages.
                Context langDataContext = DataCenterService.GetDataCenterContextByID(item.Key);
                this.AddLanguageToContext(langDataContext, locationId);
                this.AddLanguageToContext(langDataContext, destLocationId);
                foreach (DynamicObject obj in item.Value)
                {
                    //取消当前进度
                    if (this.CancelTask)
                    {
                        break;
                    }

                    // The permission object's fobjectid becomes the FormID handed to the delegate.
                    var formId = obj["fobjectid"].ToString();
                    LangToolContext context = new LangToolContext()
                    {
                        FormID = formId,
                        SourceLocaleID = locationId.ToString(),
                        DestLocaleID = destLocationId.ToString()
                    };
                    //更新当前进度
                    this.processingTask.Message = formId;
                    if (exetueProxyFunc != null)
                    {
                        //必须使用异常处理，确保每个form操作
                        try
                        {
                            exetueProxyFunc(this.Context, context, langDataContext);
                        }
                        catch
                        {
                            //单据处理异常，不影响后台的处理效率
                        }
                    }
                    this.processingTask.CurCount++;
                }
            }
            //关闭进度条
            this.SetProgressBarVisable(false);
        }

        /// <summary>
        /// 遍历原文集合
        /// </summary>
        /// <param name="exetueProxyFunc"></param>
        protected void TraverseXmlDataItems(Action<Context, LangToolContext, Context, int> exetueProxyFunc)
        {
            // Same guard as TraversePermissionItems: with no data centers or no solution object
            // nothing is counted or run.
            var dbIds = this.GetDataCenterIds();
            var solutionValue = this.View.Model.GetValue(FSolutionKey);
            if (ListUtils.IsEmpty(dbIds) || solutionValue == null || !(solutionValue is DynamicObject))
            {
                return;
            }
            DynamicObject solutionObj = solutionValue as DynamicObject;
            int locationId = Convert.ToInt32(solutionObj["SourceLocaleId"]);
            int destLocationId = Convert.ToInt32(solutionObj["DestLocaleId"]);
            // Counts every item over all centers and model types in a first pass, so AllCount is
            // known before any work starts.
            int curCount = 0;
            Dictionary<Context, List<ModelTypeItemList>> expItems = new Dictionary<Context, List<ModelTypeItemList>>();
            foreach (var item in dbIds)
            {
                Context langDataContext = DataCenterService.GetDataCenterContextByID(item);
                // The model type tables are the same for every center; each is queried per center
                // for the objects it holds.
                var modeltypes = LangToolUtil.GetModelTypeTables();
                List<ModelTypeItemList> mti = new List<ModelTypeItemList>();
                foreach (var modeltype in modeltypes)
                {
                    var expitems = LangPermissionServiceHelper.GetModelTypeAllObjsForDbs(this.Context, langDataContext, modeltype.Key);
                    // Empty model types are skipped, and centers with no items at all are left out
                    // of expItems.
                    if (!ListUtils.IsEmpty(expitems))
                    {
                        curCount += expitems.Count;
                        mti.Add(new ModelTypeItemList(modeltype.Key, expitems));
                    }
                }
                if (!ListUtils.IsEmpty(mti))
                {
                    expItems.Add(langDataContext, mti);
                }
            }

            // For example, two centers holding 30 and 20 items across their model types give
            // AllCount 50.
            this.processingTask = new BatchProcessingTask();
            this.processingTask.AllCount = curCount;
            foreach (var dItem in expItems)
            {
                Context langDataContext = dItem.Key;
                AddLanguageToContext(langDataContext, locationId);
                AddLanguageToContext(langDataContext, destLocationId);
                foreach (var item in dItem.Value)
                {
                    //取消当前进度
                    if (this.CancelTask)
                    {
                        break;
                    }

                    foreach (var formId in item.ItemList)
                    {
                        //取消当前进度
                        if (this.CancelTask)
                        {
                            break;
                        }

                        LangToolContext context = new LangToolContext()
                        {
                            FormID = formId,
                            SourceLocaleID = locationId.ToString(),
                            DestLocaleID = destLocationId.ToString()
                        };
                        //更新当前进度
                        this.processingTask.Message = formId;
                        if (exetueProxyFunc != null)
                        {
                            //必须使用异常处理，确保每个form操作
                            try
                            {
                                // Besides the form, the delegate gets the model type id the form
                                // was listed under.
                                exetueProxyFunc(this.Context, context, langDataContext, item.ModelTypeId);
                            }
                            catch
                            {
                                //单据处理异常，不影响后台的处理效率
                            }
                        }
                        this.processingTask.CurCount++;
                    }

                }
            }
            //关闭进度条
            this.SetProgressBarVisable(false);
        }

        /// <summary>
        /// 遍历视图集合
        /// </summary>
        /// <param name="exetueProxyFunc"></param>
        protected void TraverseViewItems(Action<Context, LangToolContext, Context, string> exetueProxyFunc)
        {
            // Same guard as the other traversals; only the delegate arguments and the item source
            // differ.
            var dbIds = this.GetDataCenterIds();
            var solutionValue = this.View.Model.GetValue(FSolutionKey);
            if (ListUtils.IsEmpty(dbIds) || solutionValue == null || !(solutionValue is DynamicObject))
            {
                return;
            }
            DynamicObject solutionObj = solutionValue as DynamicObject;
            int locationId = Convert.ToInt32(solutionObj["SourceLocaleId"]);
            int destLocationId = Convert.ToInt32(solutionObj["DestLocaleId"]);
            Dictionary<Context, DynamicObjectCollection> expItems = new Dictionary<Context, DynamicObjectCollection>();
            foreach (var item in dbIds)
            {
                Context langDataContext = DataCenterService.GetDataCenterContextByID(item);
                // Centers whose context cannot be resolved, and centers with no view rows, are
                // skipped and add nothing to AllCount.
                if (langDataContext == null)
                {
                    continue;
                }
                // Reads every row of T_META_OBJECTTYPEVIEW with its id and the object it depends
                // on.
                DynamicObjectCollection itemObjs = DBServiceHelper.ExecuteDynamicObject(langDataContext, string.Format("select FID,FDEPENDENCYOBJECTID from {0}", "T_META_OBJECTTYPEVIEW"));
                if (ListUtils.IsEmpty(itemObjs))
                {
                    continue;
                }
                // Indexer assignment, so a context seen twice keeps only its last result instead
                // of throwing.
                expItems[langDataContext] = itemObjs;
            }

            this.processingTask = new BatchProcessingTask();
            this.processingTask.AllCount = expItems.Sum(objs => objs.Value.Count);
            foreach (var dItem in expItems)
            {
                Context langDataContext = dItem.Key;
                AddLanguageToContext(langDataContext, locationId);
                AddLanguageToContext(langDataContext, destLocationId);
                foreach (DynamicObject obj in dItem.Value)
                {
                    //取消当前进度
                    if (this.CancelTask)
                    {
                        break;
                    }
                    // fid becomes the FormID, and FDEPENDENCYOBJECTID is passed to the delegate as
                    // its extra string argument.
                    var formId = obj["fid"].ToString();
                    var depObjId = obj["FDEPENDENCYOBJECTID"].ToString();
                    LangToolContext context = new LangToolContext()
                    {
                        FormID = formId,
                        SourceLocaleID = locationId.ToString(),
                        DestLocaleID = destLocationId.ToString()
                    };
                    //更新当前进度
                    this.processingTask.Message = string.Format("{0}[{1}]", formId, depObjId);
                    if (exetueProxyFunc != null)
                    {
                        //必须使用异常处理，确保每个form操作
                        try
                        {
                            exetueProxyFunc(this.Context, context, langDataContext, depObjId);
                        }
                        catch
                        {
                            //单据处理异常，不影响后台的处理效率
                        }
                    }
                    this.processingTask.CurCount++;
                }
            }
            //关闭进度条
            this.SetProgressBarVisable(false);
        }

        /// <summary>
        /// 统一的后台处理任务
        /// </summary>
        protected class BatchProcessingTask
        {
            /// <summary>
            /// AllCount starts at 100, so until a traversal sets the real total, the percentage
            /// equals CurCount.
            /// </summary>
            public BatchProcessingTask()
            {
                this.CurCount = 0;
                this.AllCount = 100;
                this.Message = string.Empty;
            }

            /// <summary>
            /// 当前进度
            /// </summary>
            public int CurCount;
            /// <summary>
            /// 总进度
            /// </summary>
            public int AllCount;
            /// <summary>
            /// 提示信息
            /// </summary>
            public string Message;
        }

        /// <summary>
        /// 添加多语言
        /// </summary>
        /// <param name="metaCtx"></param>
        /// <param name="localeId"></param>
        protected void AddLanguageToContext(Context metaCtx, int localeId)
        {
            // Each locale is added to the use and system lists only if missing, so calling this
            // twice for a context, or with equal source and target locales, adds no duplicates.
            if (!metaCtx.UseLanguageIds.Contains(localeId))
            {
                metaCtx.UseLanguageIds.Add(localeId);
                // LocaleName comes from CultureInfo for the LCID, which throws for a locale id the
                // runtime does not know.
                metaCtx.UseLanguages.Add(new LanguageInfo { LocaleId = localeId, LocaleName = new CultureInfo(localeId).Name });
            }
            if (!metaCtx.SysLanguageIds.Contains(localeId))
            {
                metaCtx.SysLanguageIds.Add(localeId);
                metaCtx.SysLanguages.Add(new LanguageInfo { LocaleId = localeId, LocaleName = new CultureInfo(localeId).Name });
            }
        }

        /// <summary>
        /// 获取选择的数据中心Ids
        /// </summary>
        /// <returns></returns>
        protected List<string> GetDataCenterIds()
        {
            // Always returns a list, empty when the combo holds nothing or only whitespace.
            List<string> dbIds = new List<string>();
            var dbIdsValue = this.View.Model.GetValue(FDataCenterIdKey);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dbIdsValue))
            {
                // Splits the comma-separated combo value and drops repeats, e.g. "a,b,a" becomes
                // [a, b].
                dbIds = dbIdsValue.ToString().Split(',').Distinct().ToList();
            }
            return dbIds;
        }

        /// <summary>
        /// Data centers bound to the selected solution, in the order of AllDataCenters; recomputed
        /// with a query on every read.
        /// </summary>
        protected List<DataCenter> CurrentDataCenters
        {
            get
            {
                List<DataCenter> dbs = new List<DataCenter>();
                var iDbs = this.GetCurrentSolutionDataCenters();
                dbs.AddRange(AllDataCenters.Where(w => iDbs.Contains(w.Id)));
                return dbs;
            }
        }

        /// <summary>
        /// 获取当前解决方案所选择的数据中心
        /// </summary>
        /// <returns></returns>
        private List<string> GetCurrentSolutionDataCenters()
        {
            // Returns an empty list when no solution is chosen or its id is not a number.
            List<string> iDbs = new List<string>();
            var curSolutionObj = this.View.Model.DataObject["FSolution_Id"];
            if (curSolutionObj == null || curSolutionObj.ToString() == "0")
            {
                return iDbs;
            }
            long solutionId;
            // Only a parsed long is formatted into the SQL, so a non-numeric id returns an empty
            // list instead of running the query.
            if (!long.TryParse(curSolutionObj.ToString(), out solutionId))
            {
                return iDbs;
            }
            string fSql = string.Format("select fdatacenterid from t_bas_solutiondbid where fid = {0}", solutionId);
            // The DataTable is disposed after the ids are copied into the list.
            using (var fdbobjs = DBServiceHelper.ExecuteDataSet(this.Context, fSql).Tables[0])
            {
                iDbs = fdbobjs.AsEnumerable().Select(p => p["fdatacenterid"].ToString()).ToList();
            }

            return iDbs;
        }

        /// <summary>
        /// Lazily loads all data centers with an empty filter string; the setter replaces the
        /// cache, e.g. to force a reload.
        /// </summary>
        protected List<DataCenter> AllDataCenters
        {
            get
            {
                if (ListUtils.IsEmpty(this._allDataCenters))
                {
                    this._allDataCenters = DataCenterServiceHelper.GetAllDataCenterList("");
                }
                return this._allDataCenters;
            }
            set
            {
                this._allDataCenters = value;
            }
        }

        /// <summary>
        /// 单个任务的数据模式
        /// </summary>
        protected class ModelTypeItemList
        {
            /// <summary>
            /// 模型类型Id
            /// </summary>
            public int ModelTypeId;
            /// <summary>
            /// 需遍历的FormId集合
            /// </summary>
            public List<string> ItemList;

            public ModelTypeItemList(int modeltypeid, List<string> itemlst)
            {
                this.ModelTypeId = modeltypeid;
                // A null list becomes empty, so TraverseXmlDataItems can enumerate ItemList
                // without a null check.
                this.ItemList = itemlst ?? new List<string>();
            }
        }
    }
    /// <summary>
    /// Runs a list of tasks one after another on a worker thread, each with its own progress bar
    /// and an enabling checkbox read from the model.
    /// </summary>
    public class BatchProgressBarHandler : ProgressBarHandler
    {
        /// <summary>
        /// 统一的后台处理任务子类
        /// </summary>
        protected class BatchProcessingTasks : BatchProcessingTask
        {
            /// <summary>
            /// CheckBoxKey names the model field that enables the task; ProgressBarKey ties the
            /// task to the progress query of that bar.
            /// </summary>
            public string CheckBoxKey;
            public string ProgressBarKey;
            /// <summary>
            /// Called once per task with the selected data center ids and the source and target
            /// locale ids.
            /// </summary>
            public Action<List<string>, int, int> TraverseDbItemsAction;
            /// <summary>
            /// When set, progress is read from this proxy and cancellation is passed to it during
            /// progress queries.
            /// </summary>
            public Kingdee.BOS.Lang.Proxy.CreateLangPkg.CreateLangPkgBaseProxy ResBuilderProxy = null;
            public string Caption;

            /// <summary>
            /// The base constructor runs first and sets Message empty; Caption and ResBuilderProxy
            /// are left for the caller to fill in.
            /// </summary>
            public BatchProcessingTasks(string progressKey, string checkboxKey, Action<List<string>, int, int> action)
            {
                this.AllCount = 100;
                this.CurCount = 0;
                this.ProgressBarKey = progressKey;
                this.CheckBoxKey = checkboxKey;
                this.TraverseDbItemsAction = action;
            }
        }

        /// <summary>
        /// 当前执行的任务
        /// </summary>
        protected BatchProcessingTasks CurBatchProcessingTask;

        /// <summary>
        /// 任务列表容器
        /// </summary>
        protected List<BatchProcessingTasks> TasksStack = new List<BatchProcessingTasks>();

        public override void OnQueryProgressValue(QueryProgressValueEventArgs e)
        {
            // Does not call the base handler; each progress bar finds its own task by key,
            // compared case-insensitively.
            var task = this.TasksStack.FirstOrDefault(f => f.ProgressBarKey.ToUpper() == e.Key.ToUpper());
            if (task != null)
            {
                //获取异步进度
                if (task.ResBuilderProxy != null)
                {
                    // With a proxy, its own count replaces CurCount, and a user cancel is
                    // forwarded so the proxy can stop mid-run.
                    task.CurCount = task.ResBuilderProxy.GetProcessCurCount();
                    if (CancelTask)
                    {
                        task.ResBuilderProxy.Cancel = true;
                    }
                }

                // Integer percentage as in the base, e.g. 45 of 200 gives 22; anything under 1%
                // rounds to 0.
                e.Value = task.AllCount == 0 ? 0 : task.CurCount * 100 / task.AllCount;
                // A value of 0 shows "not started", so a task under 1% still reads as not started.
                e.Caption = e.Value == 0 ? ResManager.LoadKDString("线程未开始", "002073030013177", SubSystemType.GL) :
                    string.Format("{0}{1}%....", task.Caption, e.Value);
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key.ToUpper())
            {
                //批量开始
                case "FSTART":
                    // While a run is in progress a second start only shows a message.
                    if (!this.CancelTask)
                    {
                        this.View.ShowMessage(ResManager.LoadKDString("正在处理....", "002073030013180", SubSystemType.GL));
                        break;
                    }
                    //用于在操作开始前可校验必填信息
                    if (!this.MatchPreCondition()) return;
                    this.BeginStart();
                    // Must be cleared before queuing, or the worker would see a cancel and skip
                    // every task.
                    this.CancelTask = false;
                    //显示进度条
                    this.SetProgressBarVisable(true);
                    //发送表单状态
                    this.View.SendAynDynamicFormAction(this.View);
                    Context ctx = this.Context;
                    // Completion callback: both branches set CancelTask back to true so another
                    // start and closing are allowed again; an exception is logged first.
                    MainWorker.QuequeTask(ctx, new Action(TaskProcessFuncStart), asyResult =>
                    {
                        // CancelTask is reset to true when the worker ends; a failure with an
                        // exception is logged too.
                        if (!asyResult.Success && asyResult.Exception != null)
                        {
                            Logger.Error("LangPlugIn", "BatchProgressBarHandler", asyResult.Exception);
                            this.CancelTask = true;
                        }
                        else
                        {
                            this.CancelTask = true;
                        }
                    });
                    //进度条可以取消
                    base.SetCancelButtonEnabled(true);
                    break;
            }
        }

        private void TaskProcessFuncStart()
        {
            // Adapter so the worker Action starts the task chain at index 0.
            this.TaskProcessFunc(0);
        }

        /// <summary>
        /// 异步处理函数
        /// </summary>
        private void TaskProcessFunc(int i = 0)
        {
            // Recursion ends once the index passes the last task.
            if (this.TasksStack == null || i >= this.TasksStack.Count) return;
            //获取当前任务
            this.CurBatchProcessingTask = this.TasksStack.ElementAt(i);

            //执行任务
            if (!IsUserCancel())
            {
                this.TraverseDbItems(this.CurBatchProcessingTask.TraverseDbItemsAction);
                // A cancel during the traversal stops the whole chain at once, without filling in
                // progress.
                if (CancelTask)
                {
                    return;
                }
                //存盘补偿处理
                this.CurBatchProcessingTask.CurCount = this.CurBatchProcessingTask.AllCount;
            }
            //执行下一个任务
            this.TaskProcessFunc(++i);
        }

        protected void TraverseDbItems(Action<List<string>, int, int> exetueProxyFunc)
        {
            // The action is called once with every selected data center id, not once per center,
            // and is not called at all when the guard fails.
            var dbIds = this.GetDataCenterIds();
            var solutionValue = this.View.Model.GetValue(FSolutionKey);
            if (ListUtils.IsEmpty(dbIds) || solutionValue == null || !(solutionValue is DynamicObject))
            {
                return;
            }
            DynamicObject solutionObj = solutionValue as DynamicObject;
            int locationId = Convert.ToInt32(solutionObj["SourceLocaleId"]);
            int destLocationId = Convert.ToInt32(solutionObj["DestLocaleId"]);

            exetueProxyFunc(dbIds, locationId, destLocationId);
        }

        /// <summary>
        /// Shows or hides the bar of every task in the list, not only the base FProgressBar.
        /// </summary>
        protected override void SetProgressBarVisable(bool visible)
        {
            foreach (var bctask in this.TasksStack)
            {
                ProgressBar progress = this.View.GetControl<ProgressBar>(bctask.ProgressBarKey);
                if (progress != null)
                {
                    //启动
                    if (visible)
                    {
                        //显示为直方图形样式
                        progress.Start(2);
                    }
                    progress.Visible = visible;
                }
            }
        }

        /// <summary>
        /// 执行取消操作时，判断当前任务是否被关闭
        /// </summary>
        /// <returns></returns>
        private bool IsUserCancel()
        {
            bool ischecked;
            var checkBoxValue = this.View.Model.GetValue(this.CurBatchProcessingTask.CheckBoxKey);
            // Counts as cancelled when CancelTask is set or the checkbox value is null or not a
            // bool string; a value whose string is "True" lets the task run.
            if (this.CancelTask || checkBoxValue == null || !bool.TryParse(checkBoxValue.ToString(), out ischecked) || !ischecked)
            {
                return true;
            }
            return false;
        }
    }
}
