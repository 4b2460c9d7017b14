/*
 * Bill plug-in for the translation-solution form. It keeps the semicolon-joined FAdmitOrgs text in
 * step with the FOrgEntity rows through four paths: a dependency rule, the row-delete event, the
 * F7 selection callback, and a typed edit that prunes rows. The form refuses to open unless the
 * context uses at least two languages. The tbAutoTrans button appears only for a record not in
 * status Z, with source locale 2052 and a target in s2Tdestlocaleid, and clicking it runs the
 * automatic translation. The entry button opens the batch language-package form, and saving a
 * status-Z record is blocked when its number or its source/target pair already exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Cloud.Migration;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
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
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServerModel;
using Kingdee.BOS.Core.Interaction;


namespace Kingdee.BOS.Lang.PlugIn
{
	public class LangSolutionEdit : AbstractBillPlugIn
	{
		private const string FOrgEntityKey = "FOrgEntity";
		private const string FOrgIdKey = "FOrgId";
		private const string FDbEntityKey = "FDbEntity";
		private const string FDataCenterIDKey = "FDataCenterID";
		private const string FMulDataCenterLstKey = "FMulDataCenterLst";


		/// <summary>
		/// 现有数据中心列表
		/// </summary>
		private List<DataCenter> _dataCenterList;
		/// <summary>
		/// AfterBindData and BarItemClick both test fdestlocaleid against this list before offering
		/// or running automatic translation.
		/// </summary>
		private string[] s2Tdestlocaleid = new string[] {"3076","1028","5124"};

		public override void OnInitialize(InitializeEventArgs e)
		{
			base.OnInitialize(e);
			// Runs ResetFAdmitOrgs after FOrgId changes in FOrgEntity or when a row is deleted, so
			// the FAdmitOrgs text follows the rows.
			this.View.RuleContainer.AddPluginRule(FOrgEntityKey, RaiseEventType.AfterChange | RaiseEventType.Delete, (dataEntity, dymc) => this.ResetFAdmitOrgs(dataEntity,dymc),   FOrgIdKey);
		}

		

		/// <summary>
		/// FAdmitOrgs is never stored directly: the edit is cancelled, and each org row whose name
		/// is absent from the new ';'-separated value is deleted instead. For example, the value
		/// "A;B" with rows for A, B and C deletes only C's row, and a null value deletes every row
		/// that holds an org.
		/// </summary>
		public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
		{
			base.BeforeUpdateValue(e);
			string key = e.Key;
			if (key != null)
			{
				if (key != "FAdmitOrgs")
				{
					return;
				}
				e.Cancel = true;
				var entryEntity = View.BusinessInfo.GetEntryEntity(FOrgEntityKey);
				DynamicObjectCollection entityDataObject = this.View.Model.GetEntityDataObject(entryEntity);
				if (!entityDataObject.IsEmpty<DynamicObject>())
				{
					// The loop walks backwards so that deleting row i does not shift the indexes
					// still to be visited.
					for (int i = entityDataObject.Count - 1; i >= 0; i--)
					{
						DynamicObject dynamicObject = entityDataObject.ElementAt(i);
						if (dynamicObject["OrgId"] is DynamicObject)
						{
							// Only rows whose OrgId holds an object are tested, and names must
							// match exactly, case included.
							if (e.Value == null || !e.Value.ToString().Split(';').Contains((dynamicObject["OrgId"] as DynamicObject)["Name"].ToString()))
							{
								this.View.Model.DeleteEntryRow(entryEntity.Key, i);
							}
						}
					}
				}
			}
		}
		public override void PreOpenForm(PreOpenFormEventArgs e)
		{
			base.PreOpenForm(e);
			// Opening is refused with a message when the context uses fewer than two languages.
			if (e.Context.UseLanguages.Count <= 1)
			{
				e.CancelMessage = ResManager.LoadKDString("当前数据中心未启用多语言！", "002014030024516", SubSystemType.BOS, new object[0]);
				e.Cancel = true;
			}
		}

		public override void AfterDeleteRow(AfterDeleteRowEventArgs e)
		{
			base.AfterDeleteRow(e);
			if (e.EntityKey.Equals(FOrgEntityKey, StringComparison.OrdinalIgnoreCase))
			{
				this.ResetFAdmitOrgs(null, null);
			}
		}

		public override void AfterBindData(EventArgs e)
		{
			base.AfterBindData(e);

			bool showAutoTrans = false;
			// For example, status A, source 2052 and target 1028 show the button, while status Z
			// or a target outside s2Tdestlocaleid hides it.
			if (this.View.Model.GetValue("fdocumentstatus").ToString() !="Z"
				&& this.View.Model.GetValue("fsourcelocaleid").ToString()=="2052" //当来源语言为简体中文时
				&& s2Tdestlocaleid.Contains(this.View.Model.GetValue("fdestlocaleid").ToString()))//当目标语言包含简体，繁体，自助语言繁体时
			{
				showAutoTrans = true;
			}

			var mainBarItem = this.View.GetMainBarItem("tbAutoTrans");
			// Visible and Enabled both follow the same flag, and a form without a tbAutoTrans item
			// is left alone.
			if (mainBarItem != null)
			{
				mainBarItem.Visible = showAutoTrans;
				mainBarItem.Enabled = showAutoTrans;
			}
		}
		
		public override void BarItemClick(BarItemClickEventArgs e)
		{
			base.BarItemClick(e);
			string barItemKey = e.BarItemKey.ToUpper();
			if (barItemKey!=null)
			{
				if (barItemKey == "TBAUTOTRANS")
				{
				
					// The conditions from AfterBindData are checked again here, so a click does
					// nothing when any one of them fails.
					if (this.View.Model.GetValue("fdocumentstatus").ToString() != "Z"
					&& this.View.Model.GetValue("fsourcelocaleid").ToString() == "2052" //当来源语言为简体中文时
					&& s2Tdestlocaleid.Contains(this.View.Model.GetValue("fdestlocaleid").ToString()))//当目标语言包含简体，繁体，自助语言繁体时
					{
						// The target locale text is parsed as an int for the service, and the
						// returned number of translated entries goes into the notice.
						int translatedCount = MulLangTranServiceHelper.AutoTransToCHT(this.Context, false, Int32.Parse(this.View.Model.GetValue("fdestlocaleid").ToString()));
						this.View.ShowMessage(string.Format(ResManager.LoadKDString("自动翻译完成！ (此次共翻译词条数为 {0} )", "002073030013129", SubSystemType.BOS, new object[0]), translatedCount), MessageBoxType.Notice);
						return;
					}
				}
			}
		}

		public override void EntryBarItemClick(BarItemClickEventArgs e)
		{
			base.EntryBarItemClick(e);
			string barItemKey = e.BarItemKey.ToUpper();
			if (barItemKey != null)
			{
				// Only TBCREATELANGPKG is handled; it opens the batch form with the
				// BatchProgressBarHandlerForCreateLangPkg handler class.
				if (barItemKey != "TBCREATELANGPKG")
				{
					return;
				}
				this.ShowBatchProcessingForm(ResManager.LoadKDString("在线构建语言包", "002073030013132", SubSystemType.BOS, new object[0]), "BatchProgressBarHandlerForCreateLangPkg");
			}
		}

		public override void BeforeF7Select(BeforeF7SelectEventArgs e)
		{
			base.BeforeF7Select(e);
			string fieldKey = e.FieldKey;
			if (fieldKey != null)
			{
				if (fieldKey != "FAdmitOrgs")
				{
					return;
				}
				BaseDataField filedOrgId = this.View.BillBusinessInfo.GetField(FOrgIdKey) as BaseDataField;
				// The org-only list opens through LangCommonUtil, and the callback replaces every
				// FOrgEntity row with one row per selected org.
				LangCommonUtil.DoF7ButtonClick(this.View, e.FieldKey, filedOrgId, delegate(FormResult result)
				{
					object returnData = result.ReturnData;
					if (returnData is ListSelectedRowCollection)
					{
						ListSelectedRowCollection selectedRows = returnData as ListSelectedRowCollection;
						// An empty selection leaves the existing rows untouched.
						if (selectedRows.Count > 0)
						{
							var entryEntity = View.BusinessInfo.GetEntryEntity(FOrgEntityKey);
							// Rows are rebuilt inside BeginIniti/EndIniti, which fires no rule, so the
							// FAdmitOrgs text is rebuilt and the grid refreshed once afterwards.
							this.View.Model.BeginIniti();
							this.View.Model.DeleteEntryData(entryEntity.Key);
							foreach (ListSelectedRow data in selectedRows)
							{
								// Each new row is created at index 0, and its FOrgId is set at
								// index 0.
								this.View.Model.CreateNewEntryRow(entryEntity, 0);
								this.View.Model.SetValue(FOrgIdKey, data.PrimaryKeyValue, 0);
							}
							this.View.Model.EndIniti();
							this.ResetFAdmitOrgs(null, null);
							this.View.UpdateView(entryEntity.Key);
						}
					}
				}, true, "FNumber", true, BOSEnums.Enu_ListType.OnlyOrg, 0);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			// On close the parent form is refreshed and the pending actions are sent to it, so the
			// parent reflects changes made here.
			this.View.ParentFormView.Refresh();
			this.View.SendDynamicFormAction(this.View.ParentFormView);
		}

		public override void BeforeSave(BeforeSaveEventArgs e)
		{
			//草稿时检验编码重复
			if (this.View.Model.GetValue("FDocumentStatus").ToString() == "Z")
            {
				var s = "FNUMBER = '" + this.View.Model.GetValue("FNumber").ToString().Replace("'", "''") + "' AND FDOCUMENTSTATUS= 'A'";
				DynamicObject[] dynamicObjectArray = BusinessDataServiceHelper.Load(this.View.Context, FormIdConst.BOS_LangTranSolution, null, OQLFilter.CreateHeadEntityFilter(s));
				if (dynamicObjectArray.Length > 0)
				{
					this.View.ShowErrMessage(ResManager.LoadKDString("编码重复!", "002073030003010", SubSystemType.BOS, new object[0]), "", MessageBoxType.Notice);
					e.Cancel = true;
				}
				//检验来源语言及目标语言相同的翻译方案是否已经存在
				s = string.Format ("FSOURCELOCALEID = {0}  AND FDESTLOCALEID= {1}", this.View.Model.GetValue("FSourceLocaleId").ToString(), this.View.Model.GetValue("FDestLocaleId").ToString());
				dynamicObjectArray = BusinessDataServiceHelper.Load(this.View.Context, FormIdConst.BOS_LangTranSolution, null, OQLFilter.CreateHeadEntityFilter(s));
				if (dynamicObjectArray.Length > 0)
                {
					this.View.ShowErrMessage(ResManager.LoadKDString("当前来源语言及目标语言的翻译方案已经存在!", "002073030013135", SubSystemType.BOS, new object[0]), ResManager.LoadKDString("翻译方案已经存在!", "002073030013138", SubSystemType.BOS, new object[0]), MessageBoxType.Notice);
					e.Cancel = true;
				}
			}
		}
		protected List<DataCenter> AllDataCenter
		{
			get
			{
				// The data-center list is loaded once per plug-in instance and then reused by
				// GetDataCenterList and UpdateDataCenterPropty.
				if (_dataCenterList == null)
				{
					_dataCenterList = Kingdee.BOS.Lang.Util.DataCenterServiceHelper.GetAllDataCenterList("");
				}
				return _dataCenterList;
			}
		}

		/// <summary>
		/// 获取数据中心列表(动态枚举)
		/// </summary>
		/// <returns></returns>
		public List<EnumItem> GetDataCenterList()
		{
			if (AllDataCenter.IsEmpty()) return new List<EnumItem>();
			List<EnumItem> list = new List<EnumItem>();
			int index = 0;
			foreach (DataCenter dataCenter in AllDataCenter)
			{
				// Seq counts from 0 in list order, both the value and the enum id are the center's
				// Id, and the caption is "Name_Number" in the user's locale; a center named Main
				// with number 01 gets the caption Main_01.
				list.Add(new EnumItem()
				{
					Seq = index++,
					Value = dataCenter.Id,
					EnumId = dataCenter.Id,
					Caption = new LocaleValue(string.Format("{0}_{1}",dataCenter.Name,dataCenter.Number), this.View.Context.UserLocale.LCID)
				});
			}
			return list;
		}

		/// <summary>
		/// 更新使用的数据中心的属性
		/// </summary>
		/// <param name="dbid"></param>
		/// <param name="row"></param>
		private void UpdateDataCenterPropty(string dbid, int row)
		{
			var p = AllDataCenter.FirstOrDefault(f => f.Id == dbid);
			// An unknown dbid leaves the row's number and name unchanged.
			if (p != null)
			{
				this.View.Model.SetValue("FDataCenterNumber", p.Number, row);
				this.View.Model.SetValue("FDataCenterName", p.Name, row);
			}
		}


		/// <summary>
		/// Rebuilds FAdmitOrgs from the current FOrgEntity rows, joining the org names with ';' and
		/// skipping rows that have no org object. Rows for A and B plus one empty row give "A;B".
		/// The value is set between BeginIniti and EndIniti, and the field view is then updated
		/// explicitly.
		/// </summary>
		private void ResetFAdmitOrgs(DynamicObject dataEntity, object dymc)
		{
			var entryEntity = this.View.BusinessInfo.GetEntryEntity(FOrgEntityKey);
			var detail = this.View.Model.GetEntityDataObject(entryEntity);
			this.View.Model.BeginIniti();
			this.View.Model.SetValue("FAdmitOrgs",
				string.Join(";", detail.Where(w => w["OrgId"] != null && w["OrgId"] is DynamicObject)
					.Select(s => ((DynamicObject)s["OrgId"])["Name"])));
			this.View.Model.EndIniti();
			this.View.UpdateView("FAdmitOrgs");
		}
		/// <summary>
		/// Opens Lang_BatchProcessingTasks modally under a fresh page id and attaches the given
		/// handler class from the SysManager namespace as a plug-in.
		/// </summary>
		private void ShowBatchProcessingForm(string Caption, string ClassName)
		{
			DynamicFormShowParameter dynamicFormShowParameter = new DynamicFormShowParameter();
			dynamicFormShowParameter.Caption = Caption;
			dynamicFormShowParameter.FormId = "Lang_BatchProcessingTasks";
			dynamicFormShowParameter.PageId = Guid.NewGuid().ToString();
			dynamicFormShowParameter.Context = this.Context;
			dynamicFormShowParameter.OpenStyle.ShowType = ShowType.Modal;
			dynamicFormShowParameter.DynamicPlugins.Add(new Kingdee.BOS.Core.Metadata.FormElement.PlugIn
			{
				ClassName = string.Format("Kingdee.BOS.Lang.PlugIn.SysManager.{0}, Kingdee.BOS.Lang.PlugIn", ClassName),
				IsEnabled = true
			});
			object pkvalue = this.Model.GetPKValue();
			// A record without a primary key passes null as FSolutionId.
			dynamicFormShowParameter.CustomParams.Add("FSolutionId", (pkvalue != null) ? pkvalue.ToString() : null);
			EntryGrid control = this.View.GetControl<EntryGrid>(FDbEntityKey);
			// FDataCenterId comes from the row that has focus in the FDbEntity grid.
			object dataCenterId = this.Model.GetValue(FDataCenterIDKey, control.GetFocusRowIndex());
			dynamicFormShowParameter.CustomParams.Add("FDataCenterId", (dataCenterId != null) ? dataCenterId.ToString() : null);
			this.View.ShowForm(dynamicFormShowParameter);
		}
	}
}
