/*
 * Exercises the common and domain word-bank containers, opened from the console menu as
 * translator, together with the row editor, filter and menu-caption forms they launch. The
 * constructor seeds LANG with an enabled scheme for user 2, menu entries DF3 and DF4 for the two
 * containers, a save permission granted on the common container only, and common and domain words
 * in several states. Word reads a common word back from LANG as destination|document
 * status|invalid status; Messages joins every message raised so far, so Contains checks also see
 * earlier messages.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Host;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

/// <summary>The translation workspace, run in the word-bank containers as the translation menu opens them.</summary>
public class WorkspaceTests : ConsoleTest
{
    /// <summary>
    /// Key of the word grid in both containers.
    /// </summary>
    const string Grid = "FWordList";

    public WorkspaceTests()
    {
        // Scheme 1001 is enabled for user 2. LangTranSave is granted to role 10 only for the
        // common container. Five common words use 2052 to 1033 and CW6 uses 3076, and the two
        // domain words are one approved and one untranslated.
        Sql("LANG", @"update T_BAS_RESTEXTTRANFILTER set FMASTERID = FID;
insert into T_BAS_SolutionSelect(FID,FBILLNO,FTRANSOLUTION,FTRANSLATOR,FENABLE) values(1,'SS1',1001,2,'1');
insert into T_META_CONSOLESUBFUNC(FSUBFUNCID,FSUBSYSTEMID) values('SF3','FBBCD491-4A25-42B9-8DF8-6A5E51C568ED');
insert into T_META_CONSOLEDETAIL(FDETAILFUNCID,FNUMBER,FOBJECTID,FSUBFUNCID) values('DF3','CWB','BOS_LangCommonWordBankContainer','SF3'),('DF4','DWB','BOS_LangDomainWordBankContainer','SF3');
insert into T_SEC_PERMISSIONITEM(FITEMID,FNUMBER) values('LangTranSave','LangTranSave');
insert into T_SEC_PERMISSIONITEM_L(FITEMID,FLOCALEID,FNAME) values('LangTranSave',2052,'翻译保存');
insert into T_SEC_FUNCPERMISSION(FROLEID,FOBJECTTYPEID,FPERMISSIONITEMID) values(10,'BOS_LangCommonWordBankContainer','LangTranSave');
insert into t_bas_rescommonwords(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS) values
 (1,'CW1','S1',2052,1033,'保存','Save','C','A'),(2,'CW2','S2',2052,1033,'删除','','A','A'),(3,'CW3','S3',2052,1033,'确定','','A','A'),
 (4,'CW4','S4',2052,1033,'确定','','A','A'),(5,'CW5','S5',2052,1033,'取消','Cancel','B','A'),(6,'CW6','S6',2052,3076,'保存','保存','B','A');
insert into t_bas_resdomainwords(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FSUBSYSID,FTOPCLASSID) values
 (1,'DW1','D1',2052,1033,'采购订单','Purchase Order','C','PUR','SCM'),(2,'DW2','D2',2052,1033,'供应商','','A','PUR','SCM');");
    }

    static HostView OpenBank(HostSession host, string function = "DF3")
    {
        // Opens the menu, clicks the subsystem node, then the detail entry. DF3 opens the common
        // bank and DF4 the domain bank.
        OpenMenu(host);
        host.ClickTreeNode("FSYSTEMTREEVIEW", "FBBCD491-4A25-42B9-8DF8-6A5E51C568ED");
        host.ClickListItem("FListView", function);
        return host.Current;
    }

    static DynamicObjectCollection Rows(HostView view)
    {
        return Rows(view, Grid);
    }

    static string Word(long id, string columns = "FDESTVALUE || '|' || FDOCUMENTSTATUS || '|' || FINVALIDESTATUS")
    {
        // The column expression can be replaced; for example, count(*) tests whether the row still
        // exists.
        return Scalar("LANG", "select " + columns + " from t_bas_rescommonwords where FID = " + id);
    }

    string Messages(HostSession host)
    {
        // Each message's ToString is used, which is the form the Contains checks below match
        // against, such as "Fail ..." or "Locked: ...".
        return string.Join("\n", host.Messages.Select(m => m.ToString()));
    }

    [Fact]
    public void OpensOnTheEnabledSchemesLocalePairAndLocksApprovedRows()
    {
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        Assert.Equal("BOS_LangCommonWordBankContainer", bank.Metadata.Id);
        // Only the five words of the enabled scheme's 2052 to 1033 pair are listed, so CW6 is left
        // out.
        Assert.Equal(new[] { "保存", "删除", "确定", "确定", "取消" }, Rows(bank).Select(r => r["SourceValue"]));
        // Row 0 is approved (C), so its translation cell is locked.
        Assert.False(bank.GetFieldEditor("FDestValue", 0).Enabled);
        Assert.True(bank.GetFieldEditor("FDestValue", 1).Enabled);
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void WithoutAnEnabledSchemeWarnsAndClosesOnOk()
    {
        HostSession host = Start("Developer");
        HostView bank = OpenBank(host);
        // Developer has no enabled scheme. The warning is followed by Close once OK is answered.
        Assert.Contains("请先启用一种翻译方案", Messages(host));
        Assert.Empty(host.Errors);
        host.Answer(MessageBoxResult.OK);
        Assert.True(bank.IsClosed);
    }

    [Fact]
    public void GridEditIsCountedQueuedAndSavedWithHistory()
    {
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        host.SetValue("FDestValue", "Remove it", 1);
        // "Remove it" counts as two words, and the modifier is user 2.
        Assert.Equal(2, Rows(bank)[1]["DESTWORDCOUNT"]);
        Assert.Equal(2L, Rows(bank)[1]["ModifierId_Id"]);
        // Saving the selection is refused while an edit is still unsaved.
        host.ClickBarItem("tbSaveSelect");
        Assert.Contains("请先将修改的词条保存后再进行操作", Messages(host));
        // With the table renamed, the first save fails. The edit stays queued and the second save
        // writes it, moving the row to status B.
        Sql("LANG", "alter table t_bas_rescommonwords rename to t_hold");
        host.ClickBarItem("tbSave");
        Sql("LANG", "alter table t_hold rename to t_bas_rescommonwords");
        host.ClickBarItem("tbSave");
        Assert.Equal("Remove it|B|A", Word(2));
        // The history stores the change as old value --> new value, where the old value here is
        // empty.
        Assert.Equal(" --> Remove it", DBUtils.ExecuteScalar(new Context { DBId = "LANG" }, "select FMODTEXT from t_bas_rescommonwords_his where FID = 2"));
        host.ClickBarItem("tbSave");
        Assert.Contains("没有修改任何数据", Messages(host));
    }

    [Fact]
    public void StatusCommandsChangeTheSelectedRowsAndReportTheRefusedOnes()
    {
        HostSession host = Start("translator");
        OpenBank(host);
        // Approving rows 1 and 4 approves only row 4, which is translated. Row 1 is untranslated,
        // so it is refused and reported.
        host.SelectRows(Grid, 1, 4);
        host.ClickBarItem("tbApprove");
        Assert.Equal("|A|A", Word(2));
        Assert.Equal("Cancel|C|A", Word(5));
        Assert.Contains("Fail 删除 只有已翻译且未失效的词条才能审核!", Messages(host));
        host.SelectRows(Grid, 4);
        // Each command acts on the reselected row 4: unapprove returns it to B, invalid sets
        // invalid status B, effective restores A, and cancel translation, once confirmed, clears
        // the text and resets the status to A.
        host.ClickBarItem("tbUnApprove");
        host.SelectRows(Grid, 4);
        host.ClickBarItem("tbInvalid");
        Assert.Equal("Cancel|B|B", Word(5));
        host.SelectRows(Grid, 4);
        host.ClickBarItem("tbEffective");
        host.SelectRows(Grid, 4);
        host.ClickBarItem("tbCancelTran");
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("|A|A", Word(5));
    }

    [Fact]
    public void CloseWithUnsavedEditsSavesOnYesDropsOnNoAndNeedsTheSavePermission()
    {
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        host.SetValue("FDestValue", "Delete", 1);
        // Refresh discards the unsaved edit.
        host.ClickBarItem("tbRefresh");
        Assert.Equal("", Rows(bank)[1]["DestValue"]);
        host.SetValue("FDestValue", "Delete", 1);
        host.Close();
        // Answering No closes the form without saving, and answering Yes below saves before
        // closing.
        host.Answer(MessageBoxResult.No);
        Assert.True(bank.IsClosed);
        Assert.Equal("|A|A", Word(2));

        bank = OpenBank(host);
        host.SetValue("FDestValue", "Delete", 1);
        host.Close();
        host.Answer(MessageBoxResult.Yes);
        Assert.True(bank.IsClosed);
        Assert.Equal("Delete|B|A", Word(2));

        HostView domain = OpenBank(host, "DF4");
        host.SetValue("FDestValue", "Supplier", 1);
        host.Close();
        host.Answer(MessageBoxResult.Yes);
        // Role 10 has LangTranSave only on the common container, so saving from the domain bank is
        // refused and the form stays open.
        Assert.Contains("当前用户没有翻译保存的权限", Messages(host));
        Assert.False(domain.IsClosed);
    }

    [Fact]
    public void DeleteRefusesApprovedEntriesAndReportsEachRow()
    {
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        host.SelectRows(Grid, 0, 1);
        host.ClickBarItem("tbDelete");
        // Each selected row is reported on its own. CW1 is approved and cannot be deleted, while
        // CW2 is removed from both the table and the grid.
        Assert.Contains("Fail 编号:CW1 只有未审核状态的词条才能删除,删除失败!", Messages(host));
        Assert.Contains("OK 编号:CW2 删除成功!", Messages(host));
        Assert.Equal("0", Word(2, "count(*)"));
        Assert.Equal(4, Rows(bank).Count);
    }

    [Fact]
    public void DomainWordsAreCommittedToTheCommonBankOnce()
    {
        HostSession host = Start("translator");
        OpenBank(host, "DF4");
        host.SelectRows(Grid, 0, 1);
        // Only the translated domain word is committed. It becomes common word 7, after ids 1 to
        // 6, at status B.
        host.ClickBarItem("tbCWB");
        Assert.Contains("OK 词条:采购订单 提交成功!", Messages(host));
        Assert.Contains("Fail 词条:供应商 提交失败", Messages(host));
        Assert.Equal("Purchase Order|B|A", Word(7));
        host.ClickBarItem("tbCWB");
        // Messages keeps earlier messages, so the last line that mentions the word is checked; a
        // second commit of the same word fails and adds no row 8.
        Assert.Contains("Fail 词条:采购订单 提交失败", Messages(host).Split('\n').Last(l => l.Contains("采购订单")));
        Assert.Equal("", Word(8));
    }

    [Fact]
    public void FilterNarrowsSortsAndPicksTheColumns()
    {
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        host.ClickBarItem("tbFilter");
        Assert.Equal("BOS_LangFilter", host.Current.Metadata.Id);
        host.SetValue("FFilterField", "FSourceValue");
        host.SetValue("FFilterValue", "确");
        host.SetValue("FSortField", "FBillNo");
        host.SetValue("FSortOrder", "desc");
        host.SetValue("FColumns", "FBillNo,FSourceValue");
        host.ClickButton("FBtnOK");
        // The filter keeps the source values containing 确 and sorts them by bill number
        // descending.
        Assert.Equal(new[] { "CW4", "CW3" }, Rows(bank).Select(r => r["BillNo"]));
        string shown = HostRender.Render(bank);
        // The rendered grid shows only the two chosen columns.
        Assert.Contains("0: FBillNo=CW4 | FSourceValue=确定\n", shown.Replace("\r", ""));
    }

    [Fact]
    public void RowEditorFollowsTheGridTranslatesSpreadsAndMovesToTheNextUntranslatedWord()
    {
        Sql("LANG", "insert into t_bas_rescommonwords(FID,FBILLNO,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE) values(9,'CW9',2052,1033,'关闭','')");
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        // Clicking a grid row opens the row editor on that row.
        host.ClickRow(Grid, 2);
        HostView editor = host.Current;
        Assert.Equal("BOS_LangCommonWordsBill", editor.Metadata.Id);
        Assert.Equal("确定", editor.Model.GetValue("FSourceValue"));
        host.ClickBarItem("tbNext");
        Assert.Equal("CW4", editor.Model.GetValue("FBillNo"));
        host.ClickBarItem("tbPrevious");
        // Clearing and then setting the text records two history entries and marks the row B. The
        // grid row shows the new text before any save.
        host.SetValue("FDestValue", null);
        host.SetValue("FDestValue", "OK");
        Assert.Equal("B", editor.Model.GetValue("FDocumentStatus"));
        Assert.Equal("OK", Rows(bank)[2]["DestValue"]);
        Assert.Equal(new object[] { " --> ", " --> OK" }, ((DynamicObjectCollection)editor.Model.DataObject["History"]).Select(h => h["ModText"]));
        host.ClickBarItem("tbSave");
        // Saving spreads the text to every word with the same source, so CW3 and CW4 both get OK.
        Assert.Equal("OK|B|A", Word(3));
        Assert.Equal("OK|B|A", Word(4));
        Assert.Equal("2|1", Word(3, "FMODIFIERID || '|' || (FMODIFYDATE > '2000')"));
        // 确定 counts as 2 source words and OK as 1 destination word.
        Assert.Equal("2|1", Word(4, "FSOURCEWORDCOUNT || '|' || FDESTWORDCOUNT"));
        // After saving, the editor moves on to the next untranslated word, CW9.
        Assert.Equal("关闭", editor.Model.GetValue("FSourceValue"));

        host.ClickBarItem("tbLast");
        host.ClickBarItem("tbNext");
        // Stepping past the last row is refused with a message.
        Assert.Contains("当前译文已经是末张", Messages(host));
        host.Close();
        host.Activate(bank.PageId);
        host.ClickRow(Grid, 0);
        Assert.Equal("保存", host.Current.Model.GetValue("FSourceValue"));
        host.SetValue("FDestValue", "X");
        // Row 0 is approved, so both the text field and Save are locked in the editor.
        Assert.Contains("Locked: FDestValue", Messages(host));
        host.ClickBarItem("tbSave");
        Assert.Contains("Locked: tbSave", Messages(host));
        Assert.Equal("Save|C|A", Word(1));
    }

    [Fact]
    public void RowEditorCancelsTranslationsAndTheGridFollowsItsStatusOperations()
    {
        Sql("LANG", "update t_bas_rescommonwords set FDESTVALUE = 'OK', FDOCUMENTSTATUS = 'B' where FID in (3, 4)");
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        host.ClickRow(Grid, 2);
        HostView editor = host.Current;
        host.ClickBarItem("tbCancelTran");
        host.Answer(MessageBoxResult.Yes);
        // Cancelling the translation clears both rows that share the source text.
        Assert.Equal("|A|A", Word(3));
        Assert.Equal("|A|A", Word(4));
        host.ClickBarItem("tbApprove");
        // Approving an untranslated word has no effect.
        Assert.Equal("|A|A", Word(3));
        host.Activate(bank.PageId);
        // The editor follows the grid's selection, so its approve and forbid act on row 4 and the
        // grid row reflects each result.
        host.ClickRow(Grid, 4);
        host.Activate(editor.PageId);
        host.ClickBarItem("tbApprove");
        Assert.Equal("C", Rows(bank)[4]["DocumentStatus"]);
        host.ClickBarItem("tbForbid");
        Assert.Equal("Cancel|C|B", Word(5));
        // Once forbidden, the row's translation cell is locked in the grid.
        Assert.False(bank.GetFieldEditor("FDestValue", 4).Enabled);
    }

    [Fact]
    public void MenuCaptionTranslationSetsEveryContainerRowWithTheSameText()
    {
        HostSession host = Start("translator");
        HostView bank = OpenBank(host);
        host.ClickRow(Grid, 0);
        HostView menuTrans = host.OpenForm("BOS_LangFormMenuTran");
        host.SetValue("FSourceValue", "确定");
        host.SetValue("FDestValue", "OK");
        host.ClickButton("FBtnOK");
        Assert.True(menuTrans.IsClosed);
        // The caption translation fills every container row with the same source text and closes
        // the form.
        Assert.Equal(new object[] { "OK", "OK" }, Rows(bank).Where(r => (string)r["SourceValue"] == "确定").Select(r => r["DestValue"]));
        // The editor, now current, shows CW4.
        Assert.Equal("CW4", host.Current.Model.GetValue("FBillNo"));
        host.Activate(bank.PageId);
        // The filled rows are queued edits, saved from the bank.
        host.ClickBarItem("tbSave");
        Assert.Equal("OK|B|A", Word(4));
    }
}
