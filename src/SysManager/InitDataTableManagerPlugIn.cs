/*
 * Lets a user pick a data center, list that database's init-data tables in the FEntity grid, and
 * submit the ticked tables with their subsystem to the translation resources. After binding, the
 * FDataCenterIds combo is filled from a cached data-center list. Both buttons first call
 * ValidateDataHasError, which turns the chosen data center into a Context or yields an error
 * message. Query replaces the grid rows inside BeginIniti/EndIniti and refreshes the grid. Add
 * builds a table-to-subsystem map from the ticked rows and passes it, with the plug-in context and
 * the target context, to the service.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.SysManager
{
    /// <summary>
    /// 数据库基础数据查询插入翻译项
    /// </summary>
    public class InitDataTableManagerPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// 切换数据库后，用于保存切换前数据中心列表
        /// </summary>
        List<DataCenter> _allDataCenters = null;

        /// <summary>
        /// 数据中心类别
        /// </summary>
        List<DataCenter> AllDataCenters
        {
            // Loads the list from the service on first read and again whenever the cached list is
            // empty, so an empty result is requested again on every access.
            get
            {
                if (ListUtils.IsEmpty(this._allDataCenters))
                {
                    this._allDataCenters = DataCenterServiceHelper.GetAllDataCenterList();
                }
                return this._allDataCenters;
            }
            // Replaces the cache; assigning an empty list makes the next read fetch from the
            // service again.
            set
            {
                this._allDataCenters = value;
            }
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            // This combo is the only source of the data center that both the query and add buttons
            // require.
            this.BindDataCenterComboField();
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            // Keys are upper-cased so the case labels match however the control key is cased.
            string upperKey = e.Key.ToUpper();

            Context curCtx;
            string errMsg;
            switch (upperKey)
            {
                case "FBTNQUERY":
                    // 是否过滤已插入记录
                    var objNotExistFilter = this.Model.GetValue("FIsQueryJustNotExist");
                    bool notExistFilter = false;
                    // A missing checkbox value, or one that does not parse as a bool, ends the
                    // query with no message; otherwise notExistFilter is passed on to the service.
                    if (objNotExistFilter == null || !bool.TryParse(objNotExistFilter.ToString(), out notExistFilter))
                    {
                        return;
                    }

                    if (this.ValidateDataHasError(out curCtx, out errMsg))
                    {
                        this.View.ShowErrMessage(errMsg, "");
                        return;
                    }

                    var objlike = this.Model.GetValue("FLikeName");
                    // With no name filter an empty string is sent; the grid's DynamicObjectType is
                    // passed so the returned rows fit the FEntity entry.
                    var lst = LangPreInitDataServiceHelper.GetInitDataTables(this.Context,
                        curCtx, objlike == null ? "" : objlike.ToString(), notExistFilter, this.Model.BusinessInfo.GetEntryEntity("FEntity").DynamicObjectType);
                    // The grid is cleared even when the service returns nothing, so an empty
                    // result leaves an empty grid.
                    this.Model.BeginIniti();
                    var entryData = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntryEntity("FEntity"));
                    entryData.Clear();
                    if (!ListUtils.IsEmpty(lst))
                    {
                        foreach (var row in lst)
                        {
                            entryData.Add(row);
                        }
                    }
                    this.Model.EndIniti();

                    // Only the FEntity grid is refreshed.
                    this.View.UpdateView(this.Model.BusinessInfo.GetEntryEntity("FEntity").Key);
                    break;
                case "FBTNADD":
                    if (this.ValidateDataHasError(out curCtx, out errMsg))
                    {
                        this.View.ShowErrMessage(errMsg, "");
                        return;
                    }
                    var dyEntryDatas = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntryEntity("FEntity"));
                    // A row counts only when it is ticked and both its table name and columns are
                    // filled; rows without columns are skipped with no message.
                    var selectedTables = from w in dyEntryDatas
                                         where Convert.ToBoolean(w["FISSELECT"].ToString())
                                         && !w["FTABLENAME"].IsNullOrEmptyOrWhiteSpace()
                                         && !w["FColumns"].IsNullOrEmptyOrWhiteSpace()
                                         select w;
                    // Keyed by table name, so a table ticked in two rows keeps the subsystem of
                    // the later row.
                    var dicAddTableCols = new Dictionary<string, string> ();
                    var isAbort = false;
                    foreach (var s in selectedTables)
                    {
                        var tableName = s["FTABLENAME"].ToString();
                        // The first ticked row without a subsystem aborts the whole add, including
                        // the rows already collected.
                        if (s["FSubSys"].IsNullOrEmptyOrWhiteSpace())
                        {
                            isAbort = true;
                            this.View.ShowErrMessage($"{tableName}请选择所属领域!", "");
                            break;
                        }
                        dicAddTableCols[tableName] = s["FSubSys"].ToString();
                    }
                    if (!isAbort)
                    {
                        // Reached only when every selected row had a subsystem; with nothing
                        // ticked an empty map is still sent, and the returned text is shown as is.
                        var errMsgs = LangPreInitDataServiceHelper.AddResTableAndResFieldToMl(this.Context, curCtx, dicAddTableCols);
                        this.View.ShowMessage(errMsgs);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// 绑定数据中心下拉框
        /// </summary>
        private void BindDataCenterComboField()
        {
            var items = new List<EnumItem>();
            if (!ListUtils.IsEmpty(this.AllDataCenters))
            {
                // Seq takes iSeq before the increment and EnumId reads it after, so EnumId is one
                // ahead: the first center gets Seq 1 and EnumId "2", the second Seq 2 and EnumId
                // "3". Value is the data center id, which ValidateDataHasError later resolves to a
                // context.
                var iSeq = 1;
                items.AddRange(this.AllDataCenters.Select(
                    s => new EnumItem()
                    {
                        Seq = iSeq++,
                        Value = s.Id,
                        EnumId = iSeq.ToString(),
                        Caption = new LocaleValue
                        (
                            $"{s.Name}_{s.Number}",
                            this.Context.UserLocale.LCID
                        )
                    }));
            }
            // An empty data-center list leaves the combo with no items.
            var cboFld = this.View.GetFieldEditor<ComboFieldEditor>("FDataCenterIds");
            cboFld.SetComboItems(items);
        }

        /// <summary>
        /// Returns true on error, with curCtx left null, so callers must not use curCtx then. On
        /// success errMsg is empty and curCtx is the context of the data center selected in the
        /// combo.
        /// </summary>
        private bool ValidateDataHasError(out Context curCtx, out string errMsg)
        {
            errMsg = string.Empty;
            curCtx = null;
            var objCurrentDataCenter = this.View.Model.GetValue("FDataCenterIds");
            if (objCurrentDataCenter.IsNullOrEmptyOrWhiteSpace())
            {
                errMsg = "请选择当前查询数据库!";
                return true;
            }
            // 指定业务数据中心
            curCtx = DataCenterService.GetDataCenterContextByID(objCurrentDataCenter.ToString());
            return false;
        }
    }
}
