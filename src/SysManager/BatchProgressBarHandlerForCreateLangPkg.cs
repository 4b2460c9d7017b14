/*
 * Builds the language package as a batch of four tasks. Each task drives its own progress bar and
 * checkbox on the form. OnLoad copies the solution and data-center ids from the open parameters
 * into the model. BeginStart calls the base first, then rebuilds the task list and initializes the
 * log helper. Each builder method resolves the context of the first selected data center and
 * creates a builder proxy for the source and destination locales. It attaches that proxy to the
 * current task, records the proxy's total count, and runs it. Path helpers map a subsystem or top
 * class id to a folder under the translation directory for a version and locale.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Trans;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{   
    public class BatchProgressBarHandlerForCreateLangPkg : BatchProgressBarHandler
    {
        /// <summary>
        /// Folder name the path helpers below fall back to when a key has no mapping.
        /// </summary>
        public const string OtherFolder = "02BD";

        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The data center is written only when a solution id was passed; an open without
            // FSolutionId leaves both model fields untouched.
            GetParameter(View.OpenParameter, out object solutionid, out object datacenterid);
            if (solutionid != null)
            {
                this.Model.SetValue(FSolutionKey, solutionid); //方案
                this.Model.SetValue(FDataCenterIdKey, datacenterid); //账套
            }
        }
       
        protected override void BeginStart()
        {
            base.BeginStart();
            // Rebuilt on every start, so each run begins with the same four tasks.
            InitTasksStack();
            LogHelper.InitInstance();
        }
        //抽取元数据
        private void MetaDataBuilder(List<string> dbids, int srclocaleid, int destlocaleid)
        {
            // Does nothing when no task is current. Only the first data center id is used, and
            // First() throws on an empty list, so at least one id must be passed. A data center
            // whose context cannot be resolved is skipped without error.
            if (CurBatchProcessingTask == null) return;

            string id = dbids.First();
            Context dcContext = DataCenterService.GetDataCenterContextByID(id);
            if (dcContext != null)
            {
                Proxy.CreateLangPkg.MetaDataBuilderProxy proxy = new Proxy.CreateLangPkg.MetaDataBuilderProxy(this.Context, dcContext, srclocaleid, destlocaleid);
                // The proxy and its total count are stored on the task before
                // ProcessResourceExecute, so the task holds both the builder and its total while
                // the build runs.
                CurBatchProcessingTask.ResBuilderProxy = proxy;
                CurBatchProcessingTask.AllCount = proxy.GetProcessAllCount();
                proxy.ProcessResourceExecute();
            }
        }

        //抽取xml数据
        private void XmlDataBuilder(List<string> dbids, int srclocaleid, int destlocaleid)
        {
            // Same steps as MetaDataBuilder, using the XML data builder proxy.
            if (CurBatchProcessingTask == null) return;

            string id = dbids.First();
            Context dcContext = DataCenterService.GetDataCenterContextByID(id);
            if (dcContext != null)
            {
                Proxy.CreateLangPkg.XmlDataBuilderProxy proxy = new Proxy.CreateLangPkg.XmlDataBuilderProxy(this.Context, dcContext, srclocaleid, destlocaleid);
                CurBatchProcessingTask.ResBuilderProxy = proxy;
                CurBatchProcessingTask.AllCount = proxy.GetProcessAllCount();
                proxy.ProcessResourceExecute();
            }
        }

        private void PreInitDataBuilder(List<string> dbids, int srclocaleid, int destlocaleid)
        {
            // Same steps as MetaDataBuilder, using the pre-insert data builder proxy.
            if (CurBatchProcessingTask == null) return;

            string id = dbids.First();
            Context dcContext = DataCenterService.GetDataCenterContextByID(id);
            if (dcContext != null)
            {
                Proxy.CreateLangPkg.PreInitDataBuilderProxy proxy = new Proxy.CreateLangPkg.PreInitDataBuilderProxy(this.Context, dcContext, srclocaleid, destlocaleid);
                CurBatchProcessingTask.ResBuilderProxy = proxy;
                CurBatchProcessingTask.AllCount = proxy.GetProcessAllCount();
                proxy.ProcessResourceExecute();
            }
        }

        private void CodeResBuilder(List<string> dbids, int srclocaleid, int destlocaleid)
        {
            // Same steps as MetaDataBuilder, using the code resource builder proxy.
            if (CurBatchProcessingTask == null) return;

            string id = dbids.First();
            Context dcContext = DataCenterService.GetDataCenterContextByID(id);
            if (dcContext != null)
            {
                Proxy.CreateLangPkg.CodeResBuilderProxy proxy = new Proxy.CreateLangPkg.CodeResBuilderProxy(this.Context, dcContext, srclocaleid, destlocaleid);
                CurBatchProcessingTask.ResBuilderProxy = proxy;
                CurBatchProcessingTask.AllCount = proxy.GetProcessAllCount();
                proxy.ProcessResourceExecute();
            }
        }

        private void InitTasksStack()
        {
            if (TasksStack == null)
                TasksStack = new List<BatchProcessingTasks>();
            // Cleared so that a repeated start does not append a second copy of each task.
            TasksStack.Clear();

            // Tasks are added in this order: pre-insert data, program prompts, XML metadata, then
            // UI metadata. Each task binds a progress bar key, a checkbox key and one of the
            // builder methods above.
            TasksStack.Add(new BatchProcessingTasks(FProgressBarKey, "FCheckBox", PreInitDataBuilder)
            { Caption = ResManager.LoadKDString("正在处理预插数据", "002073030013183", SubSystemType.GL) });

            TasksStack.Add(new BatchProcessingTasks("FProgressBar1", "FCheckBox1", CodeResBuilder)
            { Caption = ResManager.LoadKDString("正在处理程序提示语", "002073030013186", SubSystemType.GL) });

            TasksStack.Add(new BatchProcessingTasks("FProgressBar2", "FCheckBox2", XmlDataBuilder)
            { Caption = "正在处理XML元数据" });

            TasksStack.Add(new BatchProcessingTasks("FProgressBar3", "FCheckBox3", MetaDataBuilder)
            { Caption = ResManager.LoadKDString("正在处理界面元数据", "002073030013189", SubSystemType.GL) });
        }

        protected void SetProgressBarVisableFalse(string progressBarKey)
        {
            // A key with no matching control is ignored.
            ProgressBar progressbar = View.GetControl<ProgressBar>(progressBarKey);
            if (progressbar != null)
            {
                progressbar.Visible = false;
            }
        }

        private void GetParameter(DynamicFormOpenParameter openParameter, out object solutionid, out object datacenterid)
        {
            // OnLoad uses the data center value only when this solution value is non-null.
            solutionid = openParameter.GetCustomParameter("FSolutionId");
            datacenterid = openParameter.GetCustomParameter("FDataCenterId");
        }

        public Dictionary<string, string> SubSysToPath
        {
            get { return ConfigUtil.SubSysToPath; }
        }

        private string GetK3MultilangTransPath(string version, int localeid)
        {
            // For version "1.0" and locale 1033, this gives RelativeSearchPath followed by
            // \Lang\K3MultilangTrans\1.0\1033.
            return string.Format("{0}\\Lang\\K3MultilangTrans\\{1}\\{2}", AppDomain.CurrentDomain.RelativeSearchPath, version, localeid);
        }

        private string GetInitDataPath(int localeid, string subsys, string version = "1.0")
        {
            var rundir = "02BD";
            // A subsystem missing from SubSysToPath keeps the fallback folder. For example, an
            // unmapped subsystem with locale 1033 yields ...\1.0\1033\02BD\InitData.
            if (SubSysToPath.ContainsKey(subsys))
            {
                rundir = SubSysToPath[subsys];
            }

            return string.Format("{0}\\{1}\\InitData", GetK3MultilangTransPath(version, localeid), rundir);
        }

        private string GetMetaDataPath(int localeid, string topclassid, string version = "1.0")
        {
            var rundir = "02BD";
            // Looks the id up in TopClassToPath. For example, "20" maps to 04SCM, so locale 1033
            // gives ...\1.0\1033\04SCM\MetaData.
            if (TopClassToPath.ContainsKey(topclassid))
            {
                rundir = TopClassToPath[topclassid];
            }

            return string.Format("{0}\\{1}\\MetaData", GetK3MultilangTransPath(version, localeid), rundir);

        }

        private string GetXmlDataPath(int localeid, string topclassid, string version = "1.0")
        {
            var rundir = "02BD";
            // Uses the same lookup as GetMetaDataPath, but the result ends in InitData\XML instead
            // of MetaData.
            if (TopClassToPath.ContainsKey(topclassid))
            {
                rundir = TopClassToPath[topclassid];
            }

            return string.Format("{0}\\{1}\\InitData\\XML", GetK3MultilangTransPath(version, localeid), rundir);
        }

        private string GetResourceFilePath(int localeid, string subsys, string version = "1.0")
        {
            var rundir = "02BD";
            // Uses the same lookup as GetInitDataPath, but the result ends in ResourceFile.
            if (SubSysToPath.ContainsKey(subsys))
            {
                rundir = SubSysToPath[subsys];
            }

            return string.Format("{0}\\{1}\\ResourceFile", GetK3MultilangTransPath(version, localeid), rundir);
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="fullpath"></param>
        /// <returns></returns>
        private bool ExistFile(string fullpath)
        {

            // When the file is missing, its parent folder is created before false is returned, so
            // a later write to that path finds the folder. For example, C:\a\b.txt causes C:\a to
            // be created. A path with no backslash, or whose only backslash is at index 0, creates
            // nothing.
            if (!System.IO.File.Exists(fullpath))
            {
                int filenameLastIndex = fullpath.LastIndexOf('\\');
                if (filenameLastIndex > 0 && filenameLastIndex < fullpath.Length)
                {
                    CreateFileDir(fullpath.Substring(0, filenameLastIndex));
                }
                return false;
            }

            return true;
        }

        private string CreateFileDir(string dir)
        {
            // Creates the folder only when it is missing, and returns the same string so the call
            // can be used inline.
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Maps a top class id to its folder for GetMetaDataPath and GetXmlDataPath. Several ids
        /// share one folder, and any id not listed falls back to 02BD.
        /// </summary>
        public readonly Dictionary<string, string> TopClassToPath = new Dictionary<string, string>()
        {
            { "27ddc008-7442-4b63-9aaf-917bd9f7b4e0", "01BOS" },
            { "8b77d5d800e5480eb84dd4de03cbf608", "01BOS" },
            { "45744283f76a455caeb6fc2357ca5130", "01BOS" },
            { "60", "02BD" },
            { "1", "03FIN" },
            { "99a03c3418e9459b99235e527402d88e", "03FIN" },
            { "b604ce92831b44a09f4025e73c6e141b", "03FIN" },
            { "20", "04SCM" },
            { "30", "05MFG" },
            { "fd1e82470267457fa433d2bf0f6ad028", "06HR" },
            { "b03d8f1dfed24018806e4c6fb48f4f56", "07MC" },
            { "6de46c17d89d4a0caf3a4c41f90ea8a3", "07MC" },
            { "197ed8d5267447d18a378155baea9dd0", "08ML" },
            { "f46cb8de277648579f17157b141a9311", "08ML" },
            { "d206c295fb914fcca5a9567a19990f35", "08ML" },
            { "98b3b3e5de92400780325d61ee5fdc72", "08ML" },
            { "2a27bf412be6447780e77392bdd27b05", "08ML" },
            { "8deef06c81ba423b81051de8d8ff5852", "08ML" }
        };
    }
}
