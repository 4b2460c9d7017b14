/*
 * Client plugins for two system reports and one filter form. Both report plugins copy the source
 * and destination locale ids from the main page's open parameters onto the report view and hide
 * the report's filter panel. The word-statistics report also groups thousands in integer columns
 * and adds list format conditions that colour subtotal and total rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core.DataEntity.OrmUtils;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugInProxy;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Bill.PlugIn;

namespace Kingdee.BOS.Lang.PlugIn.ReportPlugIn
{
    /// <summary>
    /// 翻译报表
    /// </summary>
    [Description("翻译报表客户端插件"), DisplayName("翻译报表")]
    public class LangTranReport : AbstractSysReportPlugIn
    {
        private const string SourceLocaleIdKey = "SourceLocaleId";
        private const string DestLocaleIdKey = "DestLocaleId";

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            //设置过滤界面的查询参数，传递给配置整套本地化界面
            IDynamicFormView mainView = this.View.GetView(FormConst.MainPageId);
            if (mainView != null)
            {
                // Copies only when both ids are present; one without the other passes neither.
                if (mainView.OpenParameter.GetCustomParameter(SourceLocaleIdKey) != null && mainView.OpenParameter.GetCustomParameter(DestLocaleIdKey) != null)
                {
                    SysReportView.OpenParameter.SetCustomParameter(SourceLocaleIdKey, mainView.OpenParameter.GetCustomParameter(SourceLocaleIdKey));
                    SysReportView.OpenParameter.SetCustomParameter(DestLocaleIdKey, mainView.OpenParameter.GetCustomParameter(DestLocaleIdKey));
                }
            }
            //隐藏过滤界面
            SplitContainer splitContainer = this.View.GetControl<SplitContainer>("FSpliteContainer");
            if (splitContainer != null)
            {
                // A layout without FSpliteContainer is left with its panels as they are.
                splitContainer.HideFirstPanel(true);
            }
        }
    }

    /// <summary>
    /// 翻译报表过滤界面插件
    /// </summary>
    [Description("翻译报表客户端过滤界面插件"), DisplayName("翻译报表过滤界面")]
    public class LangTranReportFilter: AbstractCommonFilterPlugIn
    {
    }

    /// <summary>
    /// 词条统计表
    /// </summary>
    [Description("词条统计表客户端插件"), DisplayName("词条统计表")]
    public class LangWordReport : AbstractSysReportPlugIn
    {
        /// <summary>
        /// Same keys as in LangTranReport, so both reports pass the ids under identical names.
        /// </summary>
        private const string sourceLocaleIdKey = "SourceLocaleId";
        private const string destLocaleIdKey = "DestLocaleId";

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            //设置过滤界面的查询参数，传递给配置整套本地化界面
            IDynamicFormView mainView = this.View.GetView(FormConst.MainPageId);
            if (mainView != null)
            {
                if (mainView.OpenParameter.GetCustomParameter(sourceLocaleIdKey) != null && mainView.OpenParameter.GetCustomParameter(destLocaleIdKey) != null)
                {
                    SysReportView.OpenParameter.SetCustomParameter(sourceLocaleIdKey, mainView.OpenParameter.GetCustomParameter(sourceLocaleIdKey));
                    SysReportView.OpenParameter.SetCustomParameter(destLocaleIdKey, mainView.OpenParameter.GetCustomParameter(destLocaleIdKey));
                }
            }
            //隐藏过滤界面
            SplitContainer splitContainer = this.View.GetControl<SplitContainer>("FSpliteContainer");
            if (splitContainer != null)
            {
            	splitContainer.HideFirstPanel(true);
            }
 
            // Registers the subtotal and total row styles on the form's list format conditions.
            this.InitListFormatCondition();
        }


        #region 报表格式化事件
        /// <summary>
        /// 格式化数据事件
        /// </summary>
        /// <param name="args"></param>
        public override void FormatCellValue(FormatCellValueArgs args)
        {
            base.FormatCellValue(args);
            // Only integer-field columns are formatted, matched by header key; other columns, and
            // values that don't parse as int, keep their default text.
            Element element = this.View.BusinessInfo.Elements.FirstOrDefault(w => w.Key == args.Header.Key && w is IntegerField);
            int value = 0;
            if (element != null && args.Value != null && int.TryParse(args.Value.ToString(), out value))
            {
                // "#,0" adds group separators, e.g. 1234567 shows as "1,234,567", and a zero shows
                // as "0".
                args.FormateValue = value.ToString("#,0");
            }
        }
        #endregion

        #region 初始化报表特殊公式

        /// <summary>
        /// 初始化列表列背景色条件格式,达到例如列表中最后一行显示不同背景色的效果
        /// </summary>
        private void InitListFormatCondition()
        {
            // Rows whose FCategory text equals the localized subtotal word get this background
            // across the whole row.
            FormatCondition fc = new FormatCondition() { Desc = new LocaleValue(ResManager.LoadKDString("小计行", "002073030013153", SubSystemType.BOS), this.View.Context.LogLocale.LCID), BackColor = "#FFFFC0", ApplayRow = true, FontBold = false, Key = "FCategory", FieldType = FieldType.Text, Condition = ConditionType.Equals, Cellvalue1 = ResManager.LoadKDString("小计", "002073030013156", SubSystemType.BOS) };
            // The clone differs only in bold font, background colour and matched text, so total
            // rows stand out from subtotal rows.
            FormatCondition fc2 = (FormatCondition)fc.Clone();
            fc2.FontBold = true;
            fc2.BackColor = "#FFC0C0";
            fc2.Cellvalue1 = ResManager.LoadKDString("总计", "002073030013159", SubSystemType.BOS);
            // Both go into the form metadata's list; AddNotExist keeps repeated initialization
            // from stacking copies.
            AddNotExist(this.View.BillBusinessInfo.GetForm().ListFormatConditions, fc);
            AddNotExist(this.View.BillBusinessInfo.GetForm().ListFormatConditions, fc2);
        }

        /// <summary>
        /// 如果当前记录在列表中不存在,添加该记录
        /// </summary>
        /// <param name="listFormatConditions"></param>
        /// <param name="fc"></param>
        /// <returns></returns>
        private bool AddNotExist(List<FormatCondition> listFormatConditions, FormatCondition fc)
        {
            // Matches on key, condition type and first value only; colour and font are not
            // compared, so an existing condition with other styling is kept and the new one
            // dropped.
            FormatCondition item = listFormatConditions.FirstOrDefault(w => w.Key == fc.Key && w.Condition == fc.Condition && w.Cellvalue1 == fc.Cellvalue1);
            if (item == null)
            {
                listFormatConditions.Add(fc);
                // The result tells whether the condition was added; InitListFormatCondition
                // ignores it.
                return true;
            }
            return false;
        }
        #endregion
    }
}
