/*
 * Shows a tree of translation-data exception categories and, when a leaf is clicked, lists its
 * words in an embedded tab. BeforeBindData hides every tab and loads the tree from
 * TranDataExceptionCheckServiceHelper for one fixed source and target locale. TreeNodeClick looks
 * the node up in the cached _rootNode, parses a ResSourceType from the numeric prefix of its id or
 * its parent's id, and passes it to ShowWordList. ShowWordList captions the matching tab with the
 * node path and puts the query result in the view session for the child form to read. It then
 * closes any earlier child page for that type and opens a new Lang_TranWordList page in the tab's
 * panel. _rootNode and _resSourceTypePageId carry state between clicks, and BeforeClosed removes
 * the session entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using static Kingdee.BOS.Lang.Enum.LangEnums;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn.LangTools
{
    public class TranDataExceptionCheckPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Pairs a ResSourceType with its UI: TabIndex selects the page in "FTab", TabKey is the
        /// tab shown or hidden, and PanelKey is the container the child word-list form opens into.
        /// </summary>
        private class TabPanel
        {
            public TabPanel(int index, string tab, string panel)
            {
                TabIndex = index;
                TabKey = tab;
                PanelKey = panel;
            }

            /// <summary>
            /// 标签页索引
            /// </summary>
            public int TabIndex { get; set; }

            /// <summary>
            /// 标签页Key
            /// </summary>
            public string TabKey { get; set; }

            /// <summary>
            /// 面板Key
            /// </summary>
            public string PanelKey { get; set; }
        }

        #region const Define
        /// <summary>
        /// 源语种ID
        /// </summary>
        int _sourcelocaleid = (int)LocalLngEnum.ZH_CN;

        /// <summary>
        /// 目标语种ID
        /// </summary>
        int _destlocaleid = 1033;

        /// <summary>
        /// TreeView控件标识
        /// </summary>
        private const string TreeViewKey = "FTreeView";

        /// <summary>
        /// Session挂在微词查询结果的Key
        /// </summary>
        private const string WordListObjsSessionKey = "WordListObjsSessionKey";
        #endregion

        #region Variables Define
        /// <summary>
        /// 树形结果根节点
        /// </summary>
        private TreeNode _rootNode;

        /// <summary>
        /// 资源类型
        /// </summary>
        private Dictionary<ResSourceType, TabPanel> _resSourceTypeInContainer;

        /// <summary>
        /// 资源类型与已打开页面PageId对应关系
        /// </summary>
        private Dictionary<ResSourceType, string> _resSourceTypePageId = new Dictionary<ResSourceType, string>();

        /// <summary>
        /// 资源类型与翻译页面Form标识对应关系
        /// </summary>
        private Dictionary<ResSourceType, string> _ResSourceTypeFormId;

        /// <summary>
        /// 资源类型所在的容器
        /// </summary>
        private Dictionary<ResSourceType, TabPanel> ResSourceTypeInContainer
        {
            get
            {
                // Built on first read and kept for the plug-in's lifetime. Only the three types
                // from GetResSourceTypeInContainer are present, so ShowWordList throws for any
                // other type.
                if (_resSourceTypeInContainer == null)
                {
                    _resSourceTypeInContainer = GetResSourceTypeInContainer();
                }
                return _resSourceTypeInContainer;
            }
        }

        /// <summary>
        /// 资源类型与翻译页面Form标识对应关系
        /// </summary>
        private Dictionary<ResSourceType, string> ResSourceTypeFormId
        {
            get
            {
                // Loaded once from LangToolUtil on first use and cached. GetTranSourceValueChange
                // uses it to find the form whose records hold each type's words.
                if (_ResSourceTypeFormId == null)
                {
                    _ResSourceTypeFormId = LangToolUtil.GetResSourceTypeFormIdDictionary();
                }
                return _ResSourceTypeFormId;
            }
        }
        #endregion

        #region Event Override
        /// <summary>
        /// 数据绑定前触发
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeBindData(EventArgs e)
        {
            // All tabs are hidden before the tree loads, so nothing shows until a leaf is clicked.
            base.BeforeBindData(e);

            //默认隐藏所有的资源容器
            SetTabCtrlVisible(false);

            //加载树形列表
            LoadTreeNode();
        }

        /// <summary>
        /// 工具栏点击事件
        /// </summary>
        /// <param name="e"></param>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);

            // Keys are upper-cased before matching, so any casing of the two keys works; other
            // keys are ignored.
            switch (e.BarItemKey.ToUpper())
            {
                case "TBREFRESH":
                    // Refresh replaces _rootNode and reselects the root, but it leaves the visible
                    // tab and any open child page as they are.
                    LoadTreeNode();
                    break;

                case "TBCLOSE":
                    this.View.Close();
                    break;
            }
        }

        /// <summary>
        /// 树形控件节点点击事件
        /// </summary>
        /// <param name="e"></param>
        public override void TreeNodeClick(TreeNodeArgs e)
        {
            base.TreeNodeClick(e);

            // Only clicks on the FTreeView control are handled.
            if (StringUtils.EqualsIgnoreCase(e.Key, TreeViewKey))
            {
                // The node is looked up in the cached _rootNode, so ids always refer to the tree
                // from the last LoadTreeNode.
                TreeNode clickNode = GetTreeNodeById(_rootNode, e.NodeId);
                bool hasFound = false;

                if (clickNode != null)
                {
                    // Only leaf nodes show a list. Clicking a node with children leaves hasFound
                    // false and hides every tab.
                    if (ListUtils.IsEmpty(clickNode.children))
                    {
                        // A leaf id is read as "<type number>_<rest>". For example,
                        // "2_TranHaveChinese.ResSourceType" gives breakIndex 1 and prefix "2",
                        // which is parsed to 2 and cast to ResSourceType.
                        int breakIndex = clickNode.id.IndexOf('_');
                        string newPrefix = string.Empty;

                        //"差异-目标语系重复的译文语言"  或"译文不完整-原文无变化的错误"节点下边的节点为固定节点.
                        if (breakIndex == -1 || clickNode.parentid.EndsWith("_TranDestValueDiff.ResSourceType"))
                        {
                            // Fixed leaves either have no underscore in their id or sit under a
                            // TranDestValueDiff node, so their type prefix is taken from the
                            // parent id instead.
                            breakIndex = clickNode.parentid.IndexOf('_');
                            newPrefix = clickNode.parentid.Substring(0, breakIndex);
                        }
                        else
                        {
                            newPrefix = clickNode.id.Substring(0, breakIndex);
                        }

                        // breakIndex > 0 rejects an empty prefix. A prefix that is not an integer
                        // also leaves hasFound false.
                        if (breakIndex > 0 && int.TryParse(newPrefix, out int resourceType))
                        {
                            ResSourceType resSourceType = (ResSourceType)resourceType;
                            ShowWordList(resSourceType, clickNode);
                            hasFound = true;
                        }
                    }
                }

                // Any click that does not resolve to a type hides all tabs, so no stale list stays
                // visible.
                if (!hasFound)
                {
                    SetTabCtrlVisible(false);
                }
            }
        }

        /// <summary>
        /// 关闭窗体触发前
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeClosed(BeforeClosedEventArgs e)
        {
            base.BeforeClosed(e);

            // Drops the word list shared with the child forms so it does not stay in the session
            // after this form closes.
            if (this.View.Session.ContainsKey(WordListObjsSessionKey))
            {
                this.View.Session.Remove(WordListObjsSessionKey);
            }
        }
        #endregion

        #region Core Custom
        /// <summary>
        /// 获得所有资源容器及相关容器的控件标识
        /// </summary>
        /// <returns></returns>
        private Dictionary<ResSourceType, TabPanel> GetResSourceTypeInContainer()
        {
            // TabIndex must match the page's position in "FTab", because SetTabCtrlVisible selects
            // the tab by this index.
            return new Dictionary<ResSourceType, TabPanel>
            {
                { ResSourceType.BarCode,                     new TabPanel(0, "FTab_P0", "FPanel")   },
                { ResSourceType.FORM,                        new TabPanel(1, "FTab_P1", "FPanel1")  },
                { ResSourceType.LIST,                        new TabPanel(2, "FTab_P2", "FPanel2")  }
            };
        }

        /// <summary>
        /// 根据ID递归查询树形节点
        /// </summary>
        /// <param name="root"></param>
        /// <param name="findkey"></param>
        /// <returns></returns>
        private TreeNode GetTreeNodeById(TreeNode root, string findkey)
        {
            // Depth-first, pre-order search that returns the first node whose id matches, or null
            // when none does.
            if (root.id == findkey)
                return root;

            foreach (var item in root.children)
            {
                var ret = GetTreeNodeById(item, findkey);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// 获得当前节点的路径
        /// </summary>
        /// <param name="root"></param>
        /// <param name="curnode"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetNodePath(TreeNode root, TreeNode curnode, string path)
        {
            // Walks upward by finding each parent in the whole tree and prefixing its text. For
            // root R > A > B, a call with B and "B" gives "A->B", then "R->A->B", and it returns
            // when R is reached. The hidden root's text is therefore part of the caption. Each
            // step searches the whole tree again.
            if (root.id == curnode.id)
                return path;

            TreeNode parent = GetTreeNodeById(root, curnode.parentid);
            if (parent != null)
            {
                string newpath = $"{parent.text}->{path}";
                path = GetNodePath(root, parent, newpath);
            }

            return path;
        }

        /// <summary>
        /// 加载树形节点
        /// </summary>
        private void LoadTreeNode()
        {
            TreeView treeView = View.GetControl<TreeView>(TreeViewKey);
            // Hiding the root makes the top-level categories appear as the first visible level.
            treeView.SetRootVisible(false);
            // Replaces _rootNode, which click handling and path building both read, with a tree
            // built for the current locale pair.
            _rootNode = TranDataExceptionCheckServiceHelper.GetTranDataExceptionTreeRootNode(View.Context, _sourcelocaleid, _destlocaleid);
            treeView.SetRootNode(_rootNode);
            treeView.Select(_rootNode.id);
        }

        /// <summary>
        /// 设置指定标签页和分组框可见
        /// </summary>
        /// <param name="resSourceType"></param>
        /// <param name="caption"></param>
        private void SetTabCtrlVisible(ResSourceType resSourceType, string caption)
        {
            // Shows only the tab whose key equals resSourceType and selects it in "FTab" by
            // TabIndex. The caption is written to every tab, hidden ones included.
            foreach (var kp in ResSourceTypeInContainer)
            {
                Control ctrl = View.GetControl(kp.Value.TabKey);
                if (ctrl != null)
                {
                    bool isvisble = resSourceType == kp.Key;
                    ctrl.Visible = isvisble;
                    if (isvisble)
                    {
                        TabControl tabCtrl = View.GetControl<TabControl>("FTab");
                        tabCtrl.SelectedIndex = kp.Value.TabIndex;
                    }
                    ctrl.Text = caption;
                    ctrl.ControlAppearance.Caption = new LocaleValue(caption);
                }
            }
        }

        /// <summary>
        /// 设置所有容器的显示与隐藏
        /// </summary>
        /// <param name="visible"></param>
        private void SetTabCtrlVisible(bool visible)
        {
            // Changes visibility only and leaves captions and any open child pages untouched.
            foreach (var kp in ResSourceTypeInContainer)
            {
                Control ctrl = View.GetControl(kp.Value.TabKey);
                if (ctrl != null)
                {
                    ctrl.Visible = visible;
                }
            }
        }

        /// <summary>
        /// 获取查询结果
        /// </summary>
        /// <param name="type"></param>
        /// <param name="curnode"></param>
        /// <returns></returns>
        private DynamicObject[] GetWordList(ResSourceType type, TreeNode curnode)
        {
            // Returns null for non-leaf nodes. It also returns null when the leaf matches none of
            // the three category tests below.
            if (!ListUtils.IsEmpty(curnode.children))
                return null;

            DynamicObject[] wordList = null;

            //原文有中文 翻译文本区域还是英文
            if (curnode.id.EndsWith("_TranHaveChinese.ResSourceType"))
            {
                // The source-change query passes the same trailing 100, while the diff query
                // passes -1.
                wordList = TranDataExceptionCheckServiceHelper.LoadTranHaveChinese(View.Context, _sourcelocaleid, _destlocaleid, type, 100);
            }
            //原文变化
            else if (curnode.id.EndsWith("_TranSourceValueChange.ResSourceType"))
            {
                //微词表里存储的是表单或列表的主键，模糊匹配微词表中存储的词
                DynamicObjectCollection tranSourceValueChangeStatus = TranDataExceptionCheckServiceHelper.GetTranSourceValueChange(View.Context, _sourcelocaleid, _destlocaleid, type, 100);

                //查询微词表中的存储的匹配词对应的原文
                if (!ListUtils.IsEmpty(tranSourceValueChangeStatus))
                {
                    // Loads the form or list records whose keys are the ftranid values. The loop
                    // then copies each matching row's FSOURCEVALUE into the record's
                    // "sourcevalue".
                    wordList = GetTranSourceValueChange(View.Context, type, tranSourceValueChangeStatus.Select(s => s["ftranid"]).ToArray());

                    //查询相关原文
                    foreach (var word in wordList)
                    {
                        // Ids are compared as strings, so key values with the same text match
                        // whatever their runtime types. When ftranid repeats, the first row wins.
                        DynamicObject resDynamic = tranSourceValueChangeStatus.FirstOrDefault(f => f["ftranid"].ToString() == word["id"].ToString());
                        if (resDynamic != null)
                        {
                            word["sourcevalue"] = resDynamic["FSOURCEVALUE"];
                        }
                    }
                }
            }
            //译文不完整-原文无变化的错误
            else if (curnode.parentid.EndsWith("_TranDestValueDiff.ResSourceType"))
            {
                // The leaf's own id is passed as the query key, because these leaves are fixed
                // nodes under the diff category.
                wordList = TranDataExceptionCheckServiceHelper.LoadTranDestValueDiff(View.Context, _sourcelocaleid, _destlocaleid, type, curnode.id, -1);
            }

            return wordList;
        }

        /// <summary>
        /// 获取表单或列表原文
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="resType"></param>
        /// <param name="pkArray"></param>
        /// <returns></returns>
        private DynamicObject[] GetTranSourceValueChange(Context ctx, ResSourceType resType, object[] pkArray)
        {
            // Loads the metadata of the form mapped to resType and uses its dynamic object type to
            // load the records for pkArray. Returns null when the type has no form mapping.
            if (ResSourceTypeFormId.TryGetValue(resType, out string formId))
            {
                FormMetadata meta = (FormMetadata)MetaDataServiceHelper.Load(ctx, formId, true);
                return BusinessDataServiceHelper.Load(ctx, pkArray, meta.BusinessInfo.GetDynamicObjectType());
            }

            return null;
        }

        /// <summary>
        /// 显示指定条目的词条列表
        /// </summary>
        /// <param name="resSourceType"></param>
        /// <param name="curnode"></param>
        private void ShowWordList(ResSourceType resSourceType, TreeNode curnode)
        {
            // Only the types listed in GetResSourceTypeInContainer have a tab and panel to show
            // the list in.
            if (!ResSourceTypeInContainer.ContainsKey(resSourceType))
            {
                throw new KDException("", "Unknown LangEnums.ResSourceType");
            }

            //获得当前节点的路径作为标签页面的Caption
            string caption = GetNodePath(_rootNode, curnode, curnode.text);

            //显示相关节点容器
            SetTabCtrlVisible(resSourceType, caption);

            //加载查询结果并存放在用户会话中, 如果不保存在会话中，弹出的新窗体读取不到wordList
            this.View.Session[WordListObjsSessionKey] = GetWordList(resSourceType, curnode);

            //关闭打开的页面
            if (_resSourceTypePageId.ContainsKey(resSourceType))
            {
                // Any page opened earlier for this type is closed, and the close action is sent
                // before a new one opens, so each panel holds at most one child page. The session
                // entry is written before ShowForm so the new page can read it.
                IDynamicFormView reportView = View.GetView(_resSourceTypePageId[resSourceType]);
                if (reportView != null)
                {
                    reportView.Close();
                    View.SendDynamicFormAction(reportView);
                }
            }

            //重新打开页面显示词条明细
            DynamicFormShowParameter freport = new DynamicFormShowParameter();
            freport.Caption = caption;
            freport.FormId = "Lang_TranWordList";
            // InContainer with TagetKey embeds the child form in this type's panel instead of
            // opening a separate window.
            freport.OpenStyle.TagetKey = ResSourceTypeInContainer[resSourceType].PanelKey;
            // The new GUID is stored in _resSourceTypePageId, so the next click for the same type
            // can find and close this page.
            freport.PageId = _resSourceTypePageId[resSourceType] = Guid.NewGuid().ToString();
            freport.OpenStyle.ShowType = ShowType.InContainer;
            // The child form gets TranDataDynamicContainerPlugIn attached. It receives the type as
            // an integer string and both locale ids as custom parameters.
            freport.DynamicPlugins.Add(new Kingdee.BOS.Core.Metadata.FormElement.PlugIn
            {
                ClassName = "Kingdee.BOS.Lang.PlugIn.LangTools.TranDataDynamicContainerPlugIn,Kingdee.BOS.Lang.PlugIn",
                IsEnabled = true
            });
            freport.CustomParams.Add("ResSourceType", ((int)resSourceType).ToString());
            freport.CustomParams.Add("SourceLocaleId", _sourcelocaleid.ToString());
            freport.CustomParams.Add("DestLocaleId", _destlocaleid.ToString());

            //判断是否为“译文不完整-原文无变化”节点下的词条
            if (curnode.parentid.EndsWith("_TranDestValueDiff.ResSourceType"))
            {
                // Uses the same parent-id test as GetWordList to tell the child that these words
                // come from the TranDestValueDiff category.
                freport.CustomParams.Add("TranDestValueDiff", "1");
            }

            //显示词条明细
            View.ShowForm(freport);
        }
        #endregion
    }
}
