/*
 * Form plugin that sets which subsystems a data center's account type outputs. On load, a combo is
 * filled with all data centers. A rule fires at view creation and on each change of that field,
 * and reloads the data center's database object tree into a tree entry. A row is ticked when the
 * account type's saved mapping lists its subsystem, and it takes its output folder from the
 * subsystem-to-folder mapping. Data centers and both mappings are loaded lazily and then cached in
 * the plugin.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
namespace Kingdee.BOS.Lang.PlugIn.LangTools
{
    /// <summary>
    /// 账套类型 -> 输出子系统配置
    /// </summary>
    [Description("配置账套类型输出子系统")]
    public class AcctTypeToSubSysSetPlugIn : AbstractDynamicFormPlugIn
    {
        private const string FDataCenterKey = "FDataCenter";
        private const string FDbAcctTypeKey = "FDbAcctType";
        private const string FTreeEntityKey = "FTreeEntity";

        private List<DataCenter> _allDataCenters;
        /// <summary>
        /// Reloads whenever the cache is null or empty, so an empty result is fetched again on the
        /// next read.
        /// </summary>
        protected List<DataCenter> AllDataCenters
        {
            get
            {
                if (this._allDataCenters == null || ListUtils.IsEmpty(this._allDataCenters))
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
        private DynamicObject[] _sys2fds;
        /// <summary>
        /// Loaded only while null, so an empty array stays cached; rows are matched on FSubSys_Id
        /// and supply FFolder_Id and FFolder.
        /// </summary>
        private DynamicObject[] Sys2Fds
        {
            get
            {
                if (_sys2fds == null)
                {
                    _sys2fds = BusinessDataServiceHelper.Load(base.Context, "Lang_SubSysOutputFolder", null, null);
                }
                return _sys2fds;
            }
            set
            {
                _sys2fds = value;
            }
        }
        private DynamicObject[] _acc2syss;
        /// <summary>
        /// Each object carries an account type under FDbAcctType and a subsystem list in its
        /// FEntity collection; it is cached the same way as Sys2Fds.
        /// </summary>
        private DynamicObject[] Acc2Syss
        {
            get
            {
                if (_acc2syss == null)
                {
                    _acc2syss = BusinessDataServiceHelper.Load(base.Context, "Lang_AcctTypeOutputSubSys", null, null);
                }
                return _acc2syss;
            }
            set
            {
                _acc2syss = value;
            }
        }
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // The rule is bound to FDataCenter; with no data center chosen it does nothing and the
            // tree keeps its current rows.
            View.RuleContainer.AddPluginRule("FBillHead", BOS.Core.DependencyRules.RaiseEventType.ViewCreate | BOS.Core.DependencyRules.RaiseEventType.ValueChanged, (DynamicObject dataEntity, object dym)=> {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataEntity[FDataCenterKey])) 
                {
                    // If no data center has the stored id, the account type is not set and acc2sys
                    // stays null, so no rebuilt row is ticked.
                    DataCenter curdc = AllDataCenters.FirstOrDefault(w=>w.Id == dataEntity[FDataCenterKey].ToString());
                    DynamicObject acc2sys = null;
                    if (curdc != null)
                    {
                        if (Acc2Syss != null)
                        {
                            acc2sys = Acc2Syss.FirstOrDefault(w => w[FDbAcctTypeKey].ToString() == curdc.AcctType);
                        }
                        View.Model.SetValue(FDbAcctTypeKey, curdc.AcctType);
                    }
                    Entity entryEntity = this.Model.BusinessInfo.GetEntity(FTreeEntityKey);
                    Model.BeginIniti();
                    DynamicObjectCollection dbs = AcctTypeToSubSysSetServiceHelper.GetDbObjTree(this.Context, dataEntity[FDataCenterKey].ToString());
                    DynamicObjectCollection treeRows = View.Model.GetEntityDataObject(entryEntity);
                    // Clearing first makes a new data center replace the tree rather than append
                    // to it.
                    treeRows.Clear();
                    if (ListUtils.IsEmpty(dbs) == false)
                    {
                        foreach (DynamicObject item in dbs)
                        {
                            var treeRow = new DynamicObject(entryEntity.DynamicObjectType);
                            // Only properties whose names exist on both the service row and the
                            // entry type are copied; the others keep their defaults.
                            foreach (var property in entryEntity.DynamicObjectType.Properties)
                            {
                                if (item.DynamicObjectType.Properties.ContainsKey(property.Name))
                                {
                                    treeRow[property.Name]=item[property.Name];
                                }
                            }

                            // Example: if the mapping's FEntity holds a row with FSubSys_Id 10,
                            // the tree row whose fkeyid is 10 is ticked.
                            if (acc2sys != null 
                                && (acc2sys["FEntity"] as DynamicObjectCollection)?.FirstOrDefault(w => w["FSubSys_Id"].ToString() == treeRow["fkeyid"].ToString()) != null)
                            {
                                treeRow["fisselect"] = true;
                            }

                            if (Sys2Fds != null)
                            {
                                var sys2fd = Sys2Fds.FirstOrDefault(w => w["FSubSys_Id"].ToString() == treeRow["fkeyid"].ToString());
                                if (sys2fd != null)
                                {
                                    treeRow["FFolderName_Id"] = sys2fd["FFolder_Id"];
                                    treeRow["FFolderName"] = sys2fd["FFolder"];

                                }
                            }
                            treeRows.Add(treeRow);
                        }
                    }

                    Model.EndIniti();
                    // Rows were added straight to the entity collection between BeginIniti and
                    // EndIniti, so the tree control is refreshed by key here.
                    View.UpdateView(entryEntity.Key);

                }
                
            }, new string[] { FDataCenterKey });
        }

        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.BindDataCenter();

        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
        }
        private void BindDataCenter()
        {
            var lstEnm = new List<BOS.Core.Metadata.EnumItem>();
            if (!ListUtils.IsEmpty(this.AllDataCenters))
            {
                int iSeq = 1;
                // iSeq++ gives Seq the value before incrementing while EnumId reads it after, so
                // the first data center gets Seq 1 and EnumId "2", and the second Seq 2 and EnumId
                // "3". Captions read Name_Number in the user's locale.
                lstEnm.AddRange(this.AllDataCenters.Select(s => new BOS.Core.Metadata.EnumItem
                {
                    Seq = iSeq++,
                    Value = s.Id,
                    EnumId = iSeq.ToString(),
                    Caption = new LocaleValue(string.Format("{0}_{1}", s.Name, s.Number), this.Context.UserLocale.LCID)
                }));
            }

            // With no data centers, the combo still receives an empty item list.
            ComboFieldEditor dsCombox = this.View.GetFieldEditor<ComboFieldEditor>(FDataCenterKey, -1);
            dsCombox.SetComboItems(lstEnm);
        }
    }
}
