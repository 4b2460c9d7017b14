/*
 * List plug-in for translation solutions. Clicking a tree node stores the node id and refreshes
 * the list, and PrepareFilterParameter then narrows the rows to FID equal to that id. The list
 * refuses to open unless the context uses at least two languages, and GetSolutionData loads one
 * whole solution record by its primary key.
 */
using System;
using System.Linq;
using Kingdee.BOS.Cloud.Migration;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DbEntity;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Lang.ExportObject;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.TreeElement;
using Kingdee.BOS.Core.Metadata.ORMapping;
using Kingdee.BOS.Core.Metadata.RelationMapping;
using Kingdee.BOS.Core.Metadata.SchemaElement;
using Kingdee.BOS.Core.Metadata.XMLConfiguration;
using Kingdee.BOS.Core.MultiLanguage;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Lang.Build.Data;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServerModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Enums;

namespace Kingdee.BOS.Lang.PlugIn
{
	public class LangSolutionList : AbstractListPlugIn
	{
		private TreeView _tvField = new TreeView();
		private string listFilter = "";

		public override void TreeNodeClick(TreeNodeArgs e)
		{
			base.TreeNodeClick(e);
			// The node id is kept for PrepareFilterParameter, and the default handling is
			// cancelled so that the refresh applies the filter instead.
			this.listFilter = e.NodeId;
			e.Cancel = true;
			this.View.Refresh();
		}

		public override void PrepareFilterParameter(FilterArgs e)
		{
			base.PrepareFilterParameter(e);
			string str = "";
			// Nothing is appended until a node has been clicked, and node "0" or a non-numeric id
			// appends an empty string. Node "15" with no existing filter gives " FID = 15"; with
			// an existing filter X it gives "X AND  FID = 15".
			if (listFilter.Length > 0)
			{
				long nodeId;
				if (listFilter != "0" && long.TryParse(listFilter, out nodeId))
				{
					if (string.IsNullOrWhiteSpace(e.FilterString))
						str = string.Format(" FID = {0}", nodeId);
					else
						str = e.FilterString + " AND " + string.Format(" FID = {0}", nodeId);
				}

				e.AppendQueryFilter(str);
			}
		}
		public override void PreOpenForm(PreOpenFormEventArgs e)
		{
			base.PreOpenForm(e);
			if (e.Context.UseLanguages.Count <= 1)
			{
				e.CancelMessage = ResManager.LoadKDString("当前数据中心未启用多语言！", "002014030024516", SubSystemType.BOS, new object[0]);
				e.Cancel = true;
			}
		}

		public DynamicObject GetSolutionData(string pkValue)
		{
			// The form metadata is taken from the cache to get the dynamic object type, and then
			// the single record with that primary key is loaded.
			FormMetadata metaData = CacheManagerHelper.GetFormMetaData(this.Context, FormIdConst.BOS_LangTranSolution);
			return BusinessDataServiceHelper.LoadSingle(this.View.Context, pkValue, metaData.BusinessInfo.GetDynamicObjectType(), null);
		}

	}
}
