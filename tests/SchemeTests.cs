/*
 * Seeds the language database with organisations 100 and 200, translation scheme 1004 from 2052 to
 * 3076 with its character mappings, scheme selections, source words and two console functions,
 * then tests the scheme bill, its list and the selection function. SchemeDataTest runs that seed
 * in its constructor so derived test classes start from the same rows. It also supplies
 * OpenFunction, which clicks menu, tree node and function list in that order, and DbScalar and
 * Convert, which read results back as strings. SchemeTests drives the forms as Administrator or as
 * translator and checks both what they show and what reaches the tables.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Host;
using Xunit;

/// <summary>The seed plus organisations, a zh-HK scheme with its character library, scheme selections, words and console functions.</summary>
public abstract class SchemeDataTest : ConsoleTest
{
    /// <summary>
    /// Copying FID into FMASTERID first makes every scheme already in the table its own master.
    /// Scheme 1004 admits organisation 200 both by name in FADMITORGS and by row in
    /// t_bas_solutionorg, and is linked to data centres DC1 and DC2. Selection 1 gives scheme 1001
    /// to translator 2 and selection 2 gives scheme 1002 to translator 1, both enabled.
    /// </summary>
    public const string Data = @"update T_BAS_RESTEXTTRANFILTER set FMASTERID = FID;
insert into T_ORG_ORGANIZATIONS(FORGID,FNUMBER,FORGFUNCTIONS) values(100,'ORG100','201,202'),(200,'ORG200','203');
insert into T_ORG_ORGANIZATIONS_L(FORGID,FLOCALEID,FNAME) values(100,2052,'翻译公司'),(200,2052,'测试公司');
insert into T_BAS_RESTEXTTRANFILTER(FID,FMASTERID,FNUMBER,FSOURCELOCALEID,FDESTLOCALEID,FDOCUMENTSTATUS,FADMITORGS) values(1004,1004,'S4',2052,3076,'C','测试公司');
insert into T_BAS_RESTEXTTRANFILTER_L(FID,FLOCALEID,FNAME) values(1004,2052,'简繁方案');
insert into t_bas_solutionorg(FID,FORGID) values(1004,200);
insert into t_bas_solutiondbid(FID,FDATACENTERID) values(1004,'DC1'),(1004,'DC2');
insert into T_BAS_CHARLIB(FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE) values(3076,'订','訂'),(3076,'单','單'),(3076,'采购','採購');
insert into T_META_CONSOLEDETAIL(FDETAILFUNCID,FOBJECTID,FSUBFUNCID) values('DF5','BOS_SolutionSelect','SF2'),('DF6','BOS_LangWordReport','SF2');
insert into T_META_OBJECTTYPE(FID,FMODELTYPEID) values('BOS_SolutionSelect',100),('BOS_LangWordReport',900);
insert into T_BAS_SolutionSelect(FID,FBILLNO,FTRANSOLUTION,FTRANSLATOR,FENABLE) values(1,'SS1',1001,2,'1'),(2,'SS9',1002,1,'1');
insert into t_bas_restexttran(FID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS,FSOURCEWORDCOUNT,FSUBSYSID) values
 (1,2052,1033,'保存成功','Saved','C','A',1200,'PUR'),(2,2052,1033,'删除失败','','A','A',4,'PUR'),(3,2052,1033,'没有权限','','A','A',4,'SAL'),
 (4,2052,3076,'采购订单','','A','A',4,'PUR'),(5,2052,3076,'订单','旧','C','A',2,'PUR'),(6,2052,3076,'单','','A','B',1,'PUR');
insert into t_bas_resmetadatawordstran(FID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FSOURCEWORDCOUNT,FOBJECTID) values
 (1,2052,1033,'采购订单','Purchase Order','B',4,'PUR_PurchaseOrder'),(2,2052,1033,'供应商','','A',3,'PUR_PurchaseOrder'),(3,2052,3076,'订单','','A',2,'SAL_Order');";

    /// <summary>
    /// C# runs the ConsoleTest constructor before this body, so these rows are added on top of
    /// whatever that base sets up.
    /// </summary>
    protected SchemeDataTest() { Sql("LANG", Data); }

    /// <summary>Opens a console function of the menu page (a bill opens as its list).</summary>
    protected static HostView OpenFunction(HostSession host, string node, string funcId)
    {
        // Opening the menu first makes the menu page current, so the tree and list clicks land on
        // it. The view returned is whatever the function made current, and a bill function yields
        // its list.
        OpenMenu(host);
        host.ClickTreeNode("FSYSTEMTREEVIEW", node);
        host.ClickListItem("FListView", funcId);
        return host.Current;
    }

    protected static object DbScalar(string sql)
    {
        // Each call builds a new Context that sets only DBId, pointing the query at the LANG
        // database.
        return Kingdee.BOS.App.Data.DBUtils.ExecuteScalar(new Context { DBId = "LANG" }, sql);
    }

    /// <summary>
    /// System.Convert has to be written out here, because inside this class the bare name Convert
    /// resolves to this method.
    /// </summary>
    protected static string Convert(object value) { return System.Convert.ToString(value); }
}

/// <summary>Translation schemes (bill and list) and their selection.</summary>
public class SchemeTests : SchemeDataTest
{
    static HostView OpenSchemeList(HostSession host) { return OpenFunction(host, "245c99b600134d6bbc4ccd1829abf679", "DF1"); }

    [Fact]
    public void SchemeFormsAreRefusedWithOneLanguage()
    {
        // Forbidding every scheme still lets the list open; the refusal below comes from the
        // language count alone.
        Sql("LANG", "update T_BAS_RESTEXTTRANFILTER set FFORBIDSTATUS = 'B'");
        HostView list = OpenSchemeList(Start("Administrator"));
        Assert.True(list.IsList && list.Metadata.Id == "BOS_LangTranSolution");
        // With language 1033 removed, one language is left. Each of the three openings that follow
        // (the list, bill 1001 and the translator's DF5) opens no form and gives one message,
        // which is why 3 messages are counted across both sessions.
        Sql("LANG", "delete from T_BD_LANGUAGE where FMSNUMBER = 1033");
        HostSession host = Start("Administrator");
        OpenSchemeList(host);
        host.OpenForm("BOS_LangTranSolution", null, 1001);
        HostSession translator = Start("translator");
        OpenFunction(translator, "BF8EBD40-91BE-455B-B881-1A5C51EA84D6", "DF5");
        Assert.DoesNotContain(host.Views.Concat(translator.Views), v => v.Metadata.Id == "BOS_LangTranSolution" || v.Metadata.Id == "BOS_SolutionSelect");
        Assert.Equal(3, host.Messages.Concat(translator.Messages).Count(m => m.Text == "当前数据中心未启用多语言！"));
    }

    [Fact]
    public void SchemeListShowsTheClickedTreeNodesSchemeOrAll()
    {
        HostView list = OpenSchemeList(Start("Administrator"));
        HostSession host = list.Host;
        // The tree's root node has one child per scheme, in id order.
        Assert.Equal(new[] { "1001", "1002", "1003", "1004" }, list.GetControl<TreeView>("FTreeView").RootNode.children.Select(n => n.id));
        host.ClickTreeNode("FTreeView", "1002");
        Assert.Equal(new object[] { 1002L }, list.Rows.Select(r => r.Id));
        // Node "0" is the root, and clicking it removes the scheme filter so all four schemes come
        // back.
        host.ClickTreeNode("FTreeView", "0");
        Assert.Equal(4, list.Rows.Count);
    }

    [Fact]
    public void NewSchemeWithADuplicateNumberOrLocalePairIsRefusedAndClosingRefreshesTheList()
    {
        HostView list = OpenSchemeList(Start("Administrator"));
        HostSession host = list.Host;
        // Only messages added after this count are compared, because opening the list may already
        // have produced some.
        int seen = host.Messages.Count;
        host.ClickBarItem("tbNew");
        host.SetValue("FNumber", "S3");
        host.SetValue("FName", "繁体台湾");
        host.SetValue("FSourceLocaleId", "2052");
        host.SetValue("FDestLocaleId", "1033");
        // S3 repeats an existing number and 2052→1033 repeats an existing scheme's locale pair,
        // and one save reports both errors in that order.
        host.ClickBarItem("tbSave");
        Assert.Equal(new[] { "编码重复!", "当前来源语言及目标语言的翻译方案已经存在!" }, host.Messages.Skip(seen).Select(m => m.Text));
        host.SetValue("FNumber", "S5");
        host.SetValue("FDestLocaleId", "1028");
        host.ClickBarItem("tbSave");
        // A save with a free number and locale pair adds no message, so the count is unchanged
        // since the two errors.
        Assert.Equal(seen + 2, host.Messages.Count);
        // Closing the bill returns to the list, which now has the new scheme as its last row.
        host.Close();
        Assert.Same(list, host.Current);
        Assert.Equal("S5", list.Rows.Last().Values.Single(v => v.Key == "FNumber").Value);
        // The saved scheme gets id 1005, is made its own master, and starts in status A.
        Assert.Equal("1005|A", Convert(DbScalar("select FMASTERID || '|' || FDOCUMENTSTATUS from T_BAS_RESTEXTTRANFILTER where FNUMBER = 'S5'")));
    }

    [Fact]
    public void AdmittedOrganisationsTextFollowsTheRowsBothWaysAndTheLookupRebuildsThem()
    {
        HostSession host = Start("Administrator");
        HostView bill = host.OpenForm("BOS_LangTranSolution", null, 1004);
        // FAdmitOrgs is built from the names of the organisation rows; for scheme 1004 that is
        // only organisation 200.
        Assert.Equal("测试公司", bill.Model.GetValue("FAdmitOrgs"));
        // Filling organisation 100 into entry row 1 appends its name with ';' as the separator.
        host.SetValue("FOrgId", 100, 1);
        Assert.Equal("测试公司;翻译公司", bill.Model.GetValue("FAdmitOrgs"));
        // Typing names into the text goes the other way and rebuilds the entry rows, here down to
        // a single row.
        host.SetValue("FAdmitOrgs", "翻译公司");
        Assert.Equal("翻译公司", bill.Model.GetValue("FAdmitOrgs"));
        Assert.Equal(1, bill.Model.GetEntryRowCount("FOrgEntity"));

        // F7 opens the organisation lookup. Returning both picked rows rewrites both the text and
        // the entry rows.
        host.F7("FAdmitOrgs");
        HostView lookup = host.Current;
        Assert.Equal("ORG_Organizations", lookup.Metadata.Id);
        host.ClickRow("FList", 0);
        host.ClickRow("FList", 1);
        host.ClickBarItem("tbReturnData");
        Assert.True(lookup.IsClosed);
        Assert.Equal("测试公司;翻译公司", bill.Model.GetValue("FAdmitOrgs"));
        Assert.Equal(2, bill.Model.GetEntryRowCount("FOrgEntity"));
    }

    [Fact]
    public void AutoTranslateShowsOnlyForSavedChineseToTraditionalSchemesAndFillsTheUntranslatedWords()
    {
        HostSession host = Start("Administrator");
        // Scheme 1001 is 2052→1033 and never shows the button.
        Assert.False(host.OpenForm("BOS_LangTranSolution", null, 1001).GetMainBarItem("tbAutoTrans").Visible);
        // Status Z hides the button on scheme 1004, and status C shows it.
        Sql("LANG", "update T_BAS_RESTEXTTRANFILTER set FDOCUMENTSTATUS = 'Z' where FID = 1004");
        Assert.False(host.OpenForm("BOS_LangTranSolution", null, 1004).GetMainBarItem("tbAutoTrans").Visible);
        Sql("LANG", "update T_BAS_RESTEXTTRANFILTER set FDOCUMENTSTATUS = 'C' where FID = 1004");
        HostView bill = host.OpenForm("BOS_LangTranSolution", null, 1004);
        Assert.True(bill.GetMainBarItem("tbAutoTrans").Visible);
        // Only untranslated, non-forbidden words are filled, using the character library. Text 4
        // becomes 採購訂單 by way of 采购+订+单 and moves to status B. Text 5 keeps 旧 and status C, and
        // text 6 stays empty because it is forbidden (FINVALIDESTATUS B). Metadata word 3 becomes
        // 訂單, so two entries are counted.
        host.ClickBarItem("tbAutoTrans");
        Assert.Equal("自动翻译完成！ (此次共翻译词条数为 2 )", host.Messages.Last().Text);
        Assert.Equal("採購訂單|B,旧|C,|A", Convert(DbScalar("select group_concat(FDESTVALUE || '|' || FDOCUMENTSTATUS) from t_bas_restexttran where FDESTLOCALEID = 3076")));
        Assert.Equal("訂單", Convert(DbScalar("select FDESTVALUE from t_bas_resmetadatawordstran where FID = 3")));
    }

    [Fact]
    public void SelectionIsTheTranslatorsOwnOnceASchemeAndEnablingOneDisablesTheOthers()
    {
        HostSession host = Start("translator");
        HostView list = OpenFunction(host, "BF8EBD40-91BE-455B-B881-1A5C51EA84D6", "DF5");
        // The translator sees only selection 1, their own, and not selection 2, which belongs to
        // translator 1.
        Assert.Equal(new object[] { 1L }, list.Rows.Select(r => r.Id));
        host.ClickBarItem("tbNew");
        HostView bill = host.Current;
        // A new selection's FTranslator defaults to the signed-in user.
        Assert.Equal("translator", Convert(((Kingdee.BOS.Orm.DataEntity.DynamicObject)bill.Model.GetValue("FTranslator"))["Name"]));
        host.SetValue("FTranSolution", "1001");
        // The refusal is per translator: this translator already holds 1001, while 1002 is
        // accepted below even though translator 1 holds it.
        host.ClickBarItem("tbSave");
        Assert.Equal("翻译方案已经被选用过了，不允许重复选用!", host.Messages.Single().Text);
        host.SetValue("FTranSolution", "1002");
        host.SetValue("FEnable", "true");
        host.ClickBarItem("tbSave");
        // Saving an enabled selection turns off this translator's other selection (1001:0:2).
        // Translator 1's selection of 1002 stays enabled.
        Assert.Equal("1001:0:2,1002:1:1,1002:1:2", Convert(DbScalar("select group_concat(FTRANSOLUTION || ':' || FENABLE || ':' || FTRANSLATOR) from T_BAS_SolutionSelect")));
        host.Close();
        // The list is not refreshed on return from the bill, so tbRefresh is what shows the second
        // row.
        host.ClickBarItem("tbRefresh");
        Assert.Equal(2, list.Rows.Count);
    }
}
