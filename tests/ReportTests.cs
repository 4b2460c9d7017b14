/*
 * Drives the two report functions under one menu node through a translator's session and checks
 * their rows as text. OpenFunction returns the filter form, and the report under it is reachable
 * as its Parent. Lines flattens rows so a whole grid is compared in one assertion. The rows
 * counted come from the seed that SchemeDataTest runs first.
 */
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Host;
using Xunit;

/// <summary>The translation report and the word statistics report with their filters, opened by a translator from the menu.</summary>
public class ReportTests : SchemeDataTest
{
    /// <summary>
    /// Menu tree node that lists both report functions, DF2 and DF6; SchemeTests writes the same id
    /// out for its DF5 selection function.
    /// </summary>
    const string ReportNode = "BF8EBD40-91BE-455B-B881-1A5C51EA84D6";

    static string[] Lines(HostView report)
    {
        // Cells are joined with '|', and a suffix is added only when the row has a back colour:
        // the colour, then ' bold' if the row is bold. A subtotal therefore reads '...|7 #FFFFC0',
        // while a plain row ends at its last cell.
        return report.Rows.Select(r => string.Join("|", r.Values.Select(v => v.Value)) + (r.BackColor == null ? "" : " " + r.BackColor + (r.Bold ? " bold" : ""))).ToArray();
    }

    [Fact]
    public void TranslationReportCountsTheWordsOfEachObjectInTheConsolesLocalePair()
    {
        HostSession host = Start("translator");
        HostView filter = OpenFunction(host, ReportNode, "DF2");
        HostView report = filter.Parent;
        Assert.Equal("BOS_LangTranReportFilter", filter.Metadata.Id);
        // The filter hides tab FTAB_P01, the report hides its first split panel, and the report
        // has no rows until the filter is confirmed.
        Assert.Equal(new[] { "FTAB_P01" }, filter.GetControl<TabControl>("FTab").HiddenItems);
        Assert.True(report.GetControl<SplitContainer>("FSpliteContainer").FirstPanelHidden);
        Assert.Empty(report.Rows);
        host.ClickButton("FBtnOK");
        Assert.Same(report, host.Current);
        // Columns after the locale pair are the total and then the counts of status A, B and C
        // entries. SAL's single empty A entry gives 1|1|0|0, and PUR's C entry plus its empty A
        // entry gives 2|1|0|1. The 3076 entries produce no rows.
        Assert.Equal(new[]
        {
            "程序提示语|PUR|2052|1033|2|1|0|1",
            "程序提示语|SAL|2052|1033|1|1|0|0",
            "界面元数据|PUR_PurchaseOrder|2052|1033|2|1|1|0"
        }, Lines(report));
    }

    [Fact]
    public void WordReportGroupsByGroupAndTypeWithColouredSubtotalsAndSeparatedNumbers()
    {
        HostSession host = Start("translator");
        HostView filter = OpenFunction(host, ReportNode, "DF6");
        Assert.Equal(new[] { "DC1", "DC2", "LANG" }, filter.GetFieldEditor<ComboFieldEditor>("FDataCenterId_Filter").ComboItems.Select(i => i.Value));
        Assert.Equal(new[] { "程序提示语", "界面翻译" }, filter.GetFieldEditor<ComboFieldEditor>("FCATEGORY0_Filter").ComboItems.Select(i => i.Value));
        Assert.Contains(filter.GetFieldEditor<ComboFieldEditor>("FCATEGORY_Filter").ComboItems, i => i.Value == "SCM" && i.Caption.ToString() == "供应链");
        host.ClickButton("FBtnOK");
        // Only the 2052→1033 entries appear, and PUR and SAL are summed into one 供应链 row. The last
        // number is the sum of FSOURCEWORDCOUNT, 1200+4+4 = 1,208, shown with a thousands
        // separator. Subtotals are coloured #FFFFC0, and the bold #FFC0C0 total adds both groups:
        // 1,208+7 = 1,215.
        Assert.Equal(new[]
        {
            "程序提示语|供应链|3|2|0|1|1,208",
            "程序提示语|小计|3|2|0|1|1,208 #FFFFC0",
            "界面翻译|供应链|2|1|1|0|7",
            "界面翻译|小计|2|1|1|0|7 #FFFFC0",
            "|总计|5|3|1|1|1,215 #FFC0C0 bold"
        }, Lines(host.Current));

        // Filters are set on a fresh opening, so the report is closed and opened again.
        host.Close();
        OpenFunction(host, ReportNode, "DF6");
        host.SetValue("FDataCenterId_Filter", "DC1");
        host.SetValue("FCATEGORY0_Filter", "界面翻译");
        host.ClickButton("FBtnOK");
        // With data centre DC1 and category 界面翻译 chosen, only that group is left, so the total
        // equals its subtotal.
        Assert.Equal(new[] { "界面翻译|供应链|2|1|1|0|7", "界面翻译|小计|2|1|1|0|7 #FFFFC0", "|总计|2|1|1|0|7 #FFC0C0 bold" }, Lines(host.Current));
    }

    [Fact]
    public void WordReportFilterWithoutAnEnabledSchemeWarnsAndClosesWithTheReport()
    {
        // Disables translator 2's only scheme selection, so the word report has no enabled scheme
        // to work from.
        Sql("LANG", "update T_BAS_SolutionSelect set FENABLE = '0' where FTRANSLATOR = 2");
        HostSession host = Start("translator");
        HostView filter = OpenFunction(host, ReportNode, "DF6");
        HostView report = filter.Parent;
        Assert.Equal("当前用户还没有在翻译方案选用中开启某种翻译方案，请前往配置！", host.PendingQuestions.Single().Text);
        // Answering the warning closes the filter and the report under it together.
        host.Answer(MessageBoxResult.OK);
        Assert.True(filter.IsClosed);
        Assert.True(report.IsClosed);
    }
}
