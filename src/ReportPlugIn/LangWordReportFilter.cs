/*
 * Filter-form plug-in for a word statistics report. On load it checks that the current user has at
 * least one enabled translation solution, and warns and closes the form if not. It then fills
 * three combo fields. The data-center combo lists only the user's data centers, found by filtering
 * the full data-center list by the user's ids; both lists are cached lazily in private fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Lang.ServiceHelper.Report;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn.ReportPlugIn
{
    /// <summary>
    /// 词条统计表客户端过滤界面插件,支持多翻译方案,多数据中心查询
    /// </summary>
    [DisplayName("词条统计表过滤界面")]
    [Description("词条统计表客户端过滤界面插件")]
    public class LangWordReportFilter : AbstractCommonFilterPlugIn
    {

        
        /// <summary>
        /// 下拉类型: FCATEGORY0_Filter
        /// </summary>
        private const string FGroupKey  = "FCATEGORY0_Filter";
        /// <summary>
        /// 类型: FCATEGORY_Filter
        /// </summary>
        private const string FTypeKey  = "FCATEGORY_Filter";
        /// <summary>
        /// 数据中心ID : FDataCenterId_Filter
        /// </summary>
        private const string FDataCenterIdKey = "FDataCenterId_Filter";

        #region Public Methods

        /// <summary>
        /// 表单加载时调用
        /// </summary>
        /// <param name="e"></param>
        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Selects the locale pairs of translation solutions that the current user enabled as
            // translator; only the row count is used here.
            string sql = String.Format(@"select T1.FSOURCELOCALEID,T1.FDESTLOCALEID 
                                         from T_BAS_RESTEXTTRANFILTER T1 
                                         join T_BAS_SolutionSelect T2 on T1.FMASTERID = T2.FTRANSOLUTION 
                                         where T2.FTRANSLATOR = {0} and T2.FENABLE = '1' ", Context.UserId);
            DataTable solutions = DBServiceHelper.ExecuteDataSet(Context, sql).Tables[0];
            // A null or empty result means the user has no enabled solution. The dialog closes
            // this filter view and its parent only after the user confirms.
            if (ObjectUtils.IsNullOrEmpty(solutions) || solutions.Rows.Count <= 0)
            {
                View.ShowWarnningMessage(ResManager.LoadKDString("当前用户还没有在翻译方案选用中开启某种翻译方案，请前往配置！", "002073000004073", SubSystemType.BOS),
                    ResManager.LoadKDString("请先启用一种翻译方案，指定来源语言和目标语言！", "002073000004473", SubSystemType.BOS), 
                    MessageBoxOptions.OK,
                    msgResult =>
                    {
                        View.Close();
                        View.ParentFormView.Close();
                    });
            }
            // These bindings run whether or not the warning was shown, because closing happens
            // only in the message callback.
            BindDataCenter();
            BindGroupValue();
            BindTypeValue();
        }

        /// <summary>
        /// 绑定数据中心值
        /// </summary>
        private void BindDataCenter()
        {
            List<EnumItem> items = new List<EnumItem>();
            if (!CurrentDataCenters.IsEmpty())
            {
                int iSeq = 1;
                // The object initializer assigns in order, so Seq gets the value before the
                // increment and EnumId the value after it: the first data center gets Seq 1 and
                // EnumId "2". Value holds the data center id, and the caption reads Name_Number.
                items.AddRange(CurrentDataCenters.Select(s => new EnumItem
                {
                    Seq = iSeq++,
                    Value = s.Id,
                    EnumId = iSeq.ToString(),
                    Caption = new LocaleValue(string.Format("{0}_{1}", s.Name, s.Number), Context.UserLocale.LCID)
                }));
            }
            ComboFieldEditor fieldEditor = View.GetFieldEditor<ComboFieldEditor>(FDataCenterIdKey, -1);
            // With no available data centers an empty item list is set, so the combo has no
            // options.
            fieldEditor.SetComboItems(items);
        }

        /// <summary>
        /// 绑定组别值
        /// </summary>
        private void BindGroupValue()
        {
            string[] groupValues = new string[]
            {
                ResManager.LoadKDString("程序提示语", "002073030013165", SubSystemType.BOS),
                ResManager.LoadKDString("界面翻译", "002073030013174", SubSystemType.BOS)
            };
            List<EnumItem> items = new List<EnumItem>();
            int iSeq = 1;
            // Item values are the localized captions themselves, so the selected filter value
            // depends on the user's language.
            items.AddRange(groupValues.Select(s => new EnumItem { Seq = iSeq++, Value = s, EnumId = iSeq.ToString(), Caption = new LocaleValue(s, Context.UserLocale.LCID) }));
            ComboFieldEditor fieldEditor = View.GetFieldEditor<ComboFieldEditor>(FGroupKey, -1);
            fieldEditor.SetComboItems(items);
        }

        /// <summary>
        /// 绑定类型值
        /// </summary>
        private void BindTypeValue()
        {
            // The type items come ready-built from the service helper and are set without change.
            List<EnumItem> items = LangWordReportFilterServiceHelper.GetTopClassNames(Context);
            ComboFieldEditor fieldEditor = View.GetFieldEditor<ComboFieldEditor>(FTypeKey, -1);
            fieldEditor.SetComboItems(items);
        }
        #endregion
        #region Private Method and Properties

        /// <summary>
        /// 获取当前用户可用数据中心集合
        /// </summary>
        private List<DataCenter> CurrentDataCenters
        {
            get
            {
                // The list is rebuilt whenever it is empty, so for a user with no assigned data
                // centers the service is called again on every access.
                if (_currentDataCenters.IsEmpty())
                {
                    _currentDataCenters = new List<DataCenter>();
                    List<String> iDbs = LangSysManagerServiceHelper.GetDataCenters(Context, Convert.ToInt32(View.Context.UserId));
                    // Ids missing from the full list are dropped, and the result keeps the full
                    // list's order.
                    _currentDataCenters.AddRange(AllDataCenters.Where(w => iDbs.Contains(w.Id)));
                }
                return _currentDataCenters;
            }
        }

        /// <summary>
        /// 所有数据中心集合
        /// </summary>
        private List<DataCenter> AllDataCenters
        {
            get
            {
                // Reloaded only while the cached list is empty; the setter can replace the cached
                // list.
                if (_allDataCenters.IsEmpty())
                {
                    _allDataCenters = DataCenterServiceHelper.GetAllDataCenterList("");
                }
                return _allDataCenters;
            }
            set { _allDataCenters = value; }
        }
        #endregion
        #region Member Variable

        /// <summary>
        /// Backing caches for the two properties above; they stay unset until first read.
        /// </summary>
        private List<DataCenter> _currentDataCenters;
        private List<DataCenter> _allDataCenters;
        #endregion
    }
}
