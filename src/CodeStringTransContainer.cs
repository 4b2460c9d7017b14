/*
 * Runs the translation workbench for code strings. A subsystem tree selects which strings load
 * into the grid and which domain the automatic-translation calls use. Loading the tree stores the
 * root node, and the export later searches that root for the selected node. The export writes one
 * .NET .resources file under the fixed id "APP" to a temporary path and a second copy into the web
 * site's Bin folder. The metadata context for file paths is read from the parent form's session at
 * initialization.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Lang.BasePlugIn;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using System.Globalization;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.Trans;
using Kingdee.BOS.Lang.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.CommonOperations.Base;
using Kingdee.BOS.Lang.Util;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class CodeStringTransContainer : TreeGridContainerBase
    {
        #region 属性及自定义变量

        /// <summary>
        /// Typed as object rather than Context because it is passed as the out argument of
        /// TryGetValue on a Dictionary&lt;string, object&gt;; MetaContext casts it back on read.
        /// </summary>
        protected object _metaContext = null;
        protected Context MetaContext
        {
            get { return (Context)_metaContext; }
            set { _metaContext = value; }
        }
        // 当前选中的根结点
        private TreeNode curRootNode = null;
        #endregion

        #region 构造函数

        /// <summary>
        /// The edit form and the list form are both the code-string translation bill.
        /// </summary>
        public CodeStringTransContainer()
            : base()
        {
            LangContext.FormID = FormIdConst.BOS_LangCodeStringTransBill;
            LangContext.ListFormID = FormIdConst.BOS_LangCodeStringTransBill;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Without a parent view the metadata context stays null. If the session lacks
            // "MetaContext", TryGetValue also leaves it null.
            if (this.View.ParentFormView != null)
            {
                Dictionary<string, object> session = this.View.ParentFormView.Session as Dictionary<string, object>;
                session.TryGetValue("MetaContext", out _metaContext);
            }
        }
        #endregion

        #region 自动获取翻译相关方法
        /// <summary>
        /// Returns the count reported by the service for strings of the selected subsystem filled
        /// from the common word bank.
        /// </summary>
        protected override int DoAutoTranFromCommonWordBank()
        {
            return MultiLangToolServiceHelper.TranCodeStringFromCommonWordBank(View.Context, LangContext.SourceLocaleID, LangContext.DestLocaleID, SelectedNodeID);
        }

        /// <summary>
        /// Same as the common-bank version, but the domain bank is narrowed by the top class mapped
        /// from the selected subsystem.
        /// </summary>
        protected override int DoAutoTranFromDomainWordBank()
        {
            return MultiLangToolServiceHelper.TranCodeStringFromDomainWordBank(View.Context, LangContext.SourceLocaleID, LangContext.DestLocaleID, SelectedNodeID,
                this.GetTopClassID());
        }

        protected override DynamicObject[] GetAutoTranTranWords()
        {
            // Locale ids are held as strings and parsed here, so a non-numeric id throws
            // FormatException.
            return LangTranSameServiceHelper.GetTranlateSameData_ForCodeTip(base.Context, SelectedNodeID, int.Parse(LangContext.SourceLocaleID), int.Parse(LangContext.DestLocaleID), FilterParam);
        }
        #endregion

        #region 树加载相关方法
        /// <summary>
        /// Builds a two-level tree: a fixed root "0" whose children are the subsystems from
        /// CreateSysTree. The first subsystem is selected by default only when nothing is selected
        /// yet. An existing selection is kept across reloads.
        /// </summary>
        protected override void LoadTreeData()
        {
            List<TreeNode> sysList = CreateSysTree();

            //根节点
            var root = new TreeNode
            {
                id = "0",
                text = Kingdee.BOS.Resource.ResManager.LoadKDString("领域", "002073030013096",SubSystemType.BOS),
                cls = "parentnode",
                children = sysList
            };
            TreeInstance = View.GetControl<TreeView>("FTreeViewSubSys");
            TreeInstance.SetRootNode(root);
            this.curRootNode = root;
            if (sysList.Count > 0)
            {
                if (string.IsNullOrWhiteSpace(SelectedNodeID))
                {
                    SelectedNodeID = sysList[0].id;
                }
            }
            TreeInstance.Select(this.SelectedNodeID);
            View.UpdateView("FTreeViewSubSys");

        }

        #endregion

        #region 根容器分录相关方法
        /// <summary>
        /// Only FBILLNO gets a fixed width of 100, stored under the simplified-Chinese locale. All
        /// other columns keep the base appearance. Visibility is applied to every column after the
        /// switch, including FBILLNO.
        /// </summary>
        protected override void SetGridColAppearance(ControlAppearance ap, int visible)
        {
            switch (ap.OriginKey.ToUpper())
            {
                case "FBILLNO":
                    ap.Width = new LocaleValue("100", (int)Enum.LangEnums.LocalLngEnum.ZH_CN);
                    break;
                default:
                    base.SetGridColAppearance(ap, visible);
                    break;
            }
            ap.Visible = visible;
        }

        protected override void CommitToDomainWordBank(List<DynamicObject> words)
        {
            WordBankProxy.CommitToDomainWordBank(words, (int)LangContext.ResSourceType, this.GetTopClassID(), SelectedNodeID);
        }

        /// <summary>
        /// Both values are converted with ToString, so the grid stores text even if the source
        /// columns are numeric.
        /// </summary>
        protected override void CustomBindDataToGrid(DynamicObject gridRow, DynamicObject sourceRow)
        {
            gridRow["BillNo"] = sourceRow["FBILLNO"].ToString();
            gridRow["SubSysId"] = sourceRow["FSUBSYSID"].ToString();
        }

        protected override void OnBindDataToGrid()
        {
            base.OnBindDataToGrid();
            // Loads rows for the selected subsystem and locale pair after the base binding has
            // run.
            DynamicObjectCollection dynamicObjectCollection = MulLangGetDataServiceHelper.GetTranlateItemData_ForCodeTip2(base.Context, SelectedNodeID, int.Parse(LangContext.SourceLocaleID), int.Parse(LangContext.DestLocaleID), FilterParam);
            LoadDataToGrid(dynamicObjectCollection);
        }

        /// <summary>
        /// Returns the path of the local resource file, or an empty string when the selected node
        /// is missing or has no text or when no rows are found. Although a node must be selected,
        /// rows are always fetched for the fixed id "APP".
        /// </summary>
        protected override string ExportMultiDataFile(int SrcLCID, int DesLCID)
        {
            var existNode = GetTreeNode(new List<TreeNode> { curRootNode }, SelectedNodeID);
            if (existNode == null || ObjectUtils.IsNullOrEmpty(existNode.text))
                return string.Empty;

            #region 按领域导出 

            var fid = "APP";

            var dateIterator = MulLangGetDataServiceHelper.GetTranlateItemData_ForCodeTipNew(base.Context, fid, SrcLCID, DesLCID, null);
            if (ListUtils.IsEmpty(dateIterator)) return string.Empty;

            // The file name is built from the BusinessProcessStep resource type, the "APP" id and
            // the target locale.
            var localResFileName = GetResourceTempFilePath(MetaContext, Enum.LangEnums.ResSourceType.BusinessProcessStep, fid, DesLCID);
            // For simplified-to-traditional Chinese exports the converter is initialized once
            // here, before either write loop uses S2T.
            if (DesLCID == (int)Enum.LangEnums.LocalLngEnum.ZH_TW && SrcLCID == (int)Enum.LangEnums.LocalLngEnum.ZH_CN)
                KDTransTool.InitInstance(LangToolServiceHelper.InitDbWordCharLibInstance(Context, SrcLCID, DesLCID), DesLCID);
            using (ResourceWriter writer = new ResourceWriter(localResFileName))
            {
                foreach (var item in dateIterator)
                {
                    DynamicObject row = item;
                    var key = row["fresfileid"];
                    // An empty translation is written as the literal "untranslate"; e.g. key K1
                    // with no fdestvalue becomes K1 = "untranslate".
                    var value = !ObjectUtils.IsNullOrEmpty(row["fdestvalue"]) ? row["fdestvalue"].ToString() : "untranslate";
                    //从简体中文导出繁体中文时，使用KDTransTool转换原文
                    if (DesLCID == (int)Enum.LangEnums.LocalLngEnum.ZH_TW && SrcLCID == (int)Enum.LangEnums.LocalLngEnum.ZH_CN
                        && (item["fsourcevalue"] != null))
                    {
                        // In the simplified-to-traditional case the source text is converted and
                        // replaces any stored translation, even when fdestvalue is not empty.
                        value = KDTransTool.S2T(item["fsourcevalue"].ToString(), DesLCID);
                    }
                    writer.AddResource(key.ToString(), value);
                }
                writer.Close();
            }

            //同时导出WIB站点的资源文件，用于预览
            try
            {
                // Writes the same rows with the same value rules to the web Bin folder. Any
                // exception here is caught and only logged, so the local file path is still
                // returned.
                var webResFileName = GetResourceWibSiteBin(MetaContext, Enum.LangEnums.ResSourceType.BusinessProcessStep, fid, DesLCID);
                using (ResourceWriter writer = new ResourceWriter(webResFileName))
                {
                    foreach (var item in dateIterator)
                    {
                        DynamicObject row = item;
                        var key = row["fresfileid"];
                        var value = !ObjectUtils.IsNullOrEmpty(row["fdestvalue"]) ? row["fdestvalue"].ToString() : "untranslate";
                        //从简体中文导出繁体中文时，使用KDTransTool转换原文
                        if (DesLCID == (int)Enum.LangEnums.LocalLngEnum.ZH_TW && SrcLCID == (int)Enum.LangEnums.LocalLngEnum.ZH_CN
                            && (item["fsourcevalue"] != null))
                        {
                            value = KDTransTool.S2T(item["fsourcevalue"].ToString(), DesLCID);
                        }
                        writer.AddResource(key.ToString(), value);
                    }
                    writer.Close();
                }
            }
            catch (System.Exception)
            {
                WriteLog("BOS_LangCodeStringTransContainer", Kingdee.BOS.Resource.ResManager.LoadKDString("提示语的翻译资源已经成功生成，只供语言包的构建！", "002073000004293",SubSystemType.BOS));
            }

            return localResFileName;

            #endregion
        }

        /// <summary>
        /// Maps the selected subsystem id to a top class id. Ids missing from DbConst.TopClassID
        /// fall back to the "OTHER" entry.
        /// </summary>
        private string GetTopClassID()
        {
            if (DbConst.TopClassID.ContainsKey(SelectedNodeID))
            {
                return DbConst.TopClassID[SelectedNodeID];
            }
            else
            {
                return DbConst.TopClassID["OTHER"];
            }
        }

        #endregion

        #region 其他
        /// <summary>
        /// Each row of the subsystem table becomes a leaf node whose id is FID and whose text is
        /// FNAME. An empty table yields an empty list, and then LoadTreeData selects no default.
        /// </summary>
        private List<TreeNode> CreateSysTree()
        {
            var dt = MultiLangToolServiceHelper.GetCodeStringSubSystemData(this.View.Context);
            var list = dt.Rows.Cast<DataRow>().Select(row =>
            {
                var node = new TreeNode();
                node.cls = "normalnode";
                node.id = row["FID"].ToString();
                node.text = row["FNAME"].ToString();
                node.children = null;
                return node;
            }).ToList();
            return list;
        }

        /// <summary>
        /// Builds "&lt;Bin&gt;\\&lt;fid&gt;.&lt;culture&gt;.resources"; e.g. fid "APP" with LCID
        /// 1028 gives "...\\Bin\\APP.zh-TW.resources". An empty fid returns just the folder, and
        /// any type other than BusinessProcessStep throws KDException.
        /// </summary>
        private string GetResourceWibSiteBin(Context ctx, Enum.LangEnums.ResSourceType resSourceType, string fid, int lcid)
        {
            var wibSitePath = PathUtils.GetPhysicalPath("Bin", "");

            if (ObjectUtils.IsNullOrEmpty(fid)) return wibSitePath;
            if (resSourceType == Enum.LangEnums.ResSourceType.BusinessProcessStep)
            {
                return string.Format("{0}\\{1}.{2}.resources", wibSitePath, fid
                    , new CultureInfo(lcid).Name);
            }
            else
            {
                throw new KDException("Not Handler ResType!", "Not Handler ResType!");
            }

        }
        #endregion

    }
}
