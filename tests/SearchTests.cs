/*
 * Tests the translator tools reached from the common word bank workspace: search across the word
 * stores, status commands and saving from the results, find and replace in the workspace grid, and
 * statistics. The constructor seeds common words, domain words, one code text and one XML data
 * word, almost all 2052→1033, and puts function DF3 in the menu with a save permission for role
 * 10. Container opens the workspace and focuses its first row. Search builds on that by focusing a
 * chosen row, opening the search form and running it once, so each search starts from that row's
 * source text. The remaining helpers read messages, grid colours, model rows and table rows back
 * as strings.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Host;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

/// <summary>Search, find, replace and statistics, opened from the common word bank's workspace.</summary>
public class SearchTests : ConsoleTest
{
    public SearchTests()
    {
        // In the workspace, common word n sits at grid row n-1. Words 3 and 4 share the source 确定,
        // word 7 has a null translation, word 8 is forbidden, and word 9 is 2052→3076, so it never
        // shows. The last update gives each common word its own source entry id, 'S' followed by
        // its FID.
        Sql("LANG", @"update T_BAS_RESTEXTTRANFILTER set FMASTERID = FID;
insert into T_BAS_SolutionSelect(FID,FBILLNO,FTRANSOLUTION,FTRANSLATOR,FENABLE) values(1,'SS1',1001,2,'1');
insert into T_META_CONSOLESUBFUNC(FSUBFUNCID,FSUBSYSTEMID) values('SF3','FBBCD491-4A25-42B9-8DF8-6A5E51C568ED');
insert into T_META_CONSOLEDETAIL(FDETAILFUNCID,FNUMBER,FOBJECTID,FSUBFUNCID,FSTATUS) values('DF3','CWB','BOS_LangCommonWordBankContainer','SF3','1');
insert into T_META_OBJECTTYPE(FID,FMODELTYPEID,FSUBSYSID) values('BOS_LangCommonWordBankContainer',400,'FBBCD491-4A25-42B9-8DF8-6A5E51C568ED');
insert into T_SEC_FUNCPERMISSION(FROLEID,FOBJECTTYPEID,FPERMISSIONITEMID) values(10,'BOS_LangCommonWordBankContainer','LangTranSave');
insert into t_bas_rescommonwords(FID,FBILLNO,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS) values
 (1,'CW1',2052,1033,'保存','Save','C','A'), (2,'CW2',2052,1033,'删除','','A','A'), (3,'CW3',2052,1033,'确定','','A','A'),
 (4,'CW4',2052,1033,'确定','','A','A'), (5,'CW5',2052,1033,'取消','Cancel','B','A'), (6,'CW6',2052,1033,'取消订单','cancel order','A','A'),
 (7,'CW7',2052,1033,'作废 2',null,'A','A'), (8,'CW8',2052,1033,'关闭','Close cancel','B','B'), (9,'CW9',2052,3076,'确定','確定','B','A');
insert into t_bas_resdomainwords(FID,FBILLNO,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS,FSUBSYSID) values
 (1,'DW1',2052,1033,'确定','Confirm','B','A','PUR'), (3,'DW3',2052,1033,'确定订单','Confirm order','C','A','PUR');
insert into t_bas_restexttran(FID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS,FRESFILEID,FMODIFIERID,FMODIFYDATE) values
 (1,2052,1033,'确定保存','Confirm save','B','B','R1',2,'2026-11-02 09:00:00');
insert into t_bas_resxmldatawordstran(FID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FOBJECTID) values (1,2052,1033,'不确定','Unsure','CR_1');
update t_bas_rescommonwords set FSOURCEENTRYID = 'S' || FID;");
    }

    /// <summary>
    /// Set by Container and read by the helpers and tests. xUnit builds a new instance for each
    /// test, so every test gets its own session.
    /// </summary>
    HostSession host;

    HostView Container()
    {
        host = Start("translator");
        OpenMenu(host);
        host.ClickTreeNode("FSYSTEMTREEVIEW", "FBBCD491-4A25-42B9-8DF8-6A5E51C568ED");
        host.ClickListItem("FListView", "DF3");
        HostView container = host.Current;
        // Clicking a workspace row opens that word's bill on top of the workspace, so the
        // workspace page is activated again and later toolbar clicks reach it.
        host.ClickRow("FWordList", 0);
        host.Activate(container.PageId);
        return container;
    }

    /// <summary>The search opened from the workspace with its word grid's row focused, and run.</summary>
    HostView Search(int row)
    {
        HostView container = Container();
        host.ClickRow("FWordList", row);
        host.Activate(container.PageId);
        // tbSearch opens the search form with the focused row's source text filled in, and
        // FBtnSearch runs it.
        host.ClickBarItem("tbSearch");
        host.ClickButton("FBtnSearch");
        return host.Current;
    }

    static string Rows(HostView view, string entryName)
    {
        // Reads the entry rows straight from the model's data object. String concatenation turns a
        // null translation into an empty text, so common word 7 would show as '作废 2='.
        return string.Join(";", ((DynamicObjectCollection)view.Model.DataObject[entryName]).Select(r => r["SourceValue"] + "=" + r["DestValue"]));
    }

    static string Colours(HostView search)
    {
        // The keys are the indexes of the rows that have a back colour.
        return string.Join(",", search.GetControl<EntryGrid>("FSearchList").RowBackcolors.Select(c => c.Key));
    }

    /// <summary>
    /// Throws if the session has shown no message yet.
    /// </summary>
    string LastMessage { get { return host.Messages.Last().Text; } }

    string Db(string sql)
    {
        // Columns are joined with '|' and rows with ';'. System.Convert.ToString turns a null
        // column into an empty text.
        return string.Join(";", Kingdee.BOS.App.Data.DBUtils.ExecuteDynamicObject(new Context { DBId = "LANG" }, sql)
            .Select(r => string.Join("|", r.Keys.Select(k => Convert.ToString(r[k])))));
    }

    [Fact]
    public void SearchFromTheWorkspaceListsTheTickedStoresHitsBestFirstColouredWithTheCount()
    {
        // Row 2 is common word 3, so the search text is 确定.
        HostView search = Search(2);
        Assert.Equal("BOS_LangSearch", search.Metadata.Id);
        Assert.Equal("确定", search.Model.GetValue("FSearchText"));
        Assert.Equal("搜索完毕! 共搜索到6条相关记录。", LastMessage);
        // Whole-text hits come first, then partial hits by share of matched characters: 不确定 (2 of
        // 3) comes before 确定订单 and 确定保存 (2 of 4 each). Common word 9 is left out because it is in
        // another locale pair.
        Assert.Equal("确定=;确定=;确定=Confirm;不确定=Unsure;确定订单=Confirm order;确定保存=Confirm save", Rows(search, "SearchList"));
        DynamicObject code = ((DynamicObjectCollection)search.Model.DataObject["SearchList"])[5];
        // The code text's row carries 50%, which is 2 of its 4 characters. It also carries its
        // resource file R1, its FID and its modifier, 2, shown as the translator's name.
        Assert.Equal(new object[] { "50%", "R1", "1", "0", "translator" }, new[] { code["Match"], code["Path"], code["TranID"], code["Type"], ((DynamicObject)code["TranerId"])["Name"] });
        // The coloured rows are domain word 3, which is approved, and the code text, which is
        // forbidden.
        Assert.Equal("4,5", Colours(search));

        // Unticking the code text and XML stores drops those two rows. Domain word 3 moves up to
        // index 3, and the colours follow it.
        host.SetValue("FCheckBoxRESTEXTTRAN", "false");
        host.SetValue("FCheckBoxRESXMLDATAWORDSTRAN", "false");
        host.ClickButton("FBtnSearch");
        Assert.Equal("确定=;确定=;确定=Confirm;确定订单=Confirm order", Rows(search, "SearchList"));
        Assert.Equal("3", Colours(search));

        host.SetValue("FSearchText", "");
        host.SetValue("FCheckBoxTarget", "true");
        host.SetValue("FSearchTextTarget", "Confirm");
        host.ClickButton("FBtnSearch");
        // With only target text searched, 'Confirm' on 'Confirm order' matches 7 of 13 characters,
        // about 53.8%, which shows as 53%.
        Assert.Equal("100%,53%", string.Join(",", ((DynamicObjectCollection)search.Model.DataObject["SearchList"]).Select(r => r["Match"])));
    }

    [Theory]
    [InlineData("1", "Confirm", "确定=Confirm;确定保存=Confirm save;确定订单=Confirm order")]
    [InlineData("2", "confirm o", "确定订单=Confirm order")]
    [InlineData("3", "save", "保存=Save;确定保存=Confirm save")]
    [InlineData("4", "confirm", "确定=Confirm")]
    public void SearchByTargetTextMatchesByTheChosenMode(string mode, string text, string rows)
    {
        HostView search = Search(2);
        // Source search is switched off so that only the target text and its match mode decide the
        // hits.
        host.SetValue("FCheckBox", "false");
        host.SetValue("FCheckBoxTarget", "true");
        host.SetValue("FSearchTextTarget", text);
        host.SetValue("FMatchTypeTarget", mode);
        host.ClickButton("FBtnSearch");
        // In this data, mode 4 keeps only the whole value 'Confirm' when given 'confirm', so case
        // is ignored. Mode 2 with 'confirm o' finds only 'Confirm order'.
        Assert.Equal(rows, Rows(search, "SearchList"));
    }

    [Fact]
    public void SearchGridGetsAFilterRowAndAGroupSumOfTheTranslation()
    {
        EntryGrid grid = Search(2).GetControl<EntryGrid>("FSearchList");
        Assert.Equal(true, grid.CustomProperties["showFilterRow"]);
        // The grid's custom properties carry the filter row flag and a group sum of type 2 over
        // FDestValue.
        Assert.Equal("[{\"groupSumColums\":[{\"fieldKey\":\"FDestValue\",\"sumType\":2}]}]", Json(grid.CustomProperties["groupColumnsInfo"]));
    }

    [Fact]
    public void EditedResultsAreSavedOnceWithOneHistoryLineAndLaterSavesKeepLaterStatuses()
    {
        HostView search = Search(2);
        host.SetValue("FDestValue", "Sure", 5);
        // The code text is forbidden and status B, so the edit is refused and the cell keeps its
        // old value.
        Assert.Equal("审核或失效词条不允许修改!", LastMessage);
        Assert.Equal("Confirm save", search.Model.GetValue("FDestValue", 5));
        host.SetValue("FDestValue", "OK", 0);
        host.SetValue("FDestValue", "Okay", 0);
        // Two edits to the same row before one save write common word 3 once. It gets 'Okay',
        // status B, modifier 2 and a word count of 1, and the history holds a single line from
        // empty to the final value.
        host.ClickBarItem("tbSave");
        Assert.Equal("保存成功!", LastMessage);
        Assert.Equal("Okay|B|2|1", Db("select FDESTVALUE, FDOCUMENTSTATUS, FMODIFIERID, FDESTWORDCOUNT from t_bas_rescommonwords where FID = 3"));
        Assert.Equal(" --> Okay", Db("select FMODTEXT from t_bas_rescommonwords_his where FID = 3"));

        host.SelectRows("FSearchList", 0);
        host.ClickBarItem("tbApprove");
        host.SetValue("FDestValue", "Fine", 2);
        host.ClickBarItem("tbSave");
        // Approving sets word 3 to C. A later save that only edits another row leaves that C in
        // place and writes 'Fine' to domain word 1.
        Assert.Equal("C;Fine", Db("select FDOCUMENTSTATUS from t_bas_rescommonwords where FID = 3 union all select FDESTVALUE from t_bas_resdomainwords where FID = 1"));
    }

    [Fact]
    public void StatusCommandsChangeTheSelectedResultsAndRecolourThem()
    {
        HostView search = Search(2);
        host.SelectRows("FSearchList", 2);
        host.ClickBarItem("tbForbid");
        // Forbidding domain word 1 at row 2 colours that row as well.
        Assert.Equal("2,4,5", Colours(search));
        host.ClickBarItem("tbEnable");
        host.ClickBarItem("tbApprove");
        Assert.Equal("C|A", Db("select FDOCUMENTSTATUS, FINVALIDESTATUS from t_bas_resdomainwords where FID = 1"));
        // Enabling and then approving leaves it approved, so it stays coloured.
        Assert.Equal("2,4,5", Colours(search));
        host.SelectRows("FSearchList", 2, 4);
        host.ClickBarItem("tbReject");
        // Rejecting rows 2 and 4 sets both domain words back to status B and removes their
        // colours, leaving only the forbidden code text coloured.
        Assert.Equal("B;B", Db("select FDOCUMENTSTATUS from t_bas_resdomainwords order by FID"));
        Assert.Equal("5", Colours(search));
        host.SelectRows("FSearchList", 0);
        host.ClickBarItem("tbApprove");
        // Row 0 is common word 3 with no translation, so approving it is refused.
        Assert.Contains("只有已翻译且未失效的词条才能审核!", LastMessage);
    }

    [Fact]
    public void ReturningAResultFillsTheEditorsRowAndMovesToTheNextEditableRowOfAnotherText()
    {
        HostView search = Search(2);
        HostView container = search.Parent;
        // Returning result row 2 fills the workspace's row 2 with 'Confirm'. Focus then skips row
        // 3, which has the same source text, and lands on row 4, 取消. The search form is reset to
        // that text with its results cleared.
        host.ClickRow("FSearchList", 2, true);
        Assert.Equal("Confirm", container.Model.GetValue("FDestValue", 2));
        Assert.Equal(4, container.GetControl<EntryGrid>("FWordList").GetFocusRowIndex());
        Assert.Equal("取消", search.Model.GetValue("FSearchText"));
        Assert.Equal(0, search.Model.GetEntryRowCount("FSearchList"));

        host.ClickButton("FBtnSearch");
        host.SelectRows("FSearchList", 1);
        host.ClickBarItem("tbReturn");
        // Returning a result whose source differs from the focused row's source asks first, and
        // only Yes writes the value.
        Assert.Equal("目标所在行源语言为[取消]与当前选择返回行源语言[取消订单]不匹配, 您确认返回吗?", LastMessage);
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("cancel order", container.Model.GetValue("FDestValue", 4));
        host.Activate(container.PageId);
        host.ClickBarItem("tbSave");
        // Values returned from the search are saved from the workspace, here to common words 3 and
        // 5.
        Assert.Equal("Confirm;cancel order", Db("select FDESTVALUE from t_bas_rescommonwords where FID in (3, 5) order by FID"));
    }

    [Fact]
    public void SyncGivesTheChosenTranslationToTheOtherResultsOfTheSameEntryIdAndText()
    {
        // Domain word 4 is a second 确定 entry, already translated as OK.
        Sql("LANG", "insert into t_bas_resdomainwords(FID,FBILLNO,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS) values (4,'DW4',2052,1033,'确定','OK','B','A')");
        HostView search = Search(2);
        host.SelectRows("FSearchList", 2, 3);
        host.ClickBarItem("tbSyncSelectRow");
        Assert.Equal("确定=;确定=OK;确定=Confirm;确定=OK;不确定=Unsure;确定订单=Confirm order;确定保存=Confirm save", Rows(search, "SearchList"));
        host.ClickBarItem("tbSave");
        // After syncing, row 1 holds OK and row 0 stays empty. Saving therefore writes OK to
        // common word 4 only.
        Assert.Equal(";OK", Db("select FDESTVALUE from t_bas_rescommonwords where FID in (3, 4) order by FID"));
    }

    [Fact]
    public void ReplaceOnTheResultsRewritesAllReplaceableMatchesAndQueuesThemInTheSearch()
    {
        HostView search = Search(2);
        host.ClickBarItem("tbReplace");
        Assert.Equal("SearchList", host.Current.OpenParameter.GetCustomParameter("TargetKey"));
        host.SetValue("FSearchText", "confirm");
        host.SetValue("FReplaceText", "Accept");
        host.ClickButton("FBtnReplaceAll");
        // Case is ignored, so 'confirm' finds 'Confirm'. Only domain word 1 is rewritten: 'Confirm
        // order' is approved and 'Confirm save' is forbidden, so both keep their text, and one
        // replacement is reported.
        Assert.Equal("已完成搜索并已完成1处替换。 \n", LastMessage);
        Assert.Equal("确定=;确定=;确定=Accept;不确定=Unsure;确定订单=Confirm order;确定保存=Confirm save", Rows(search, "SearchList"));
        host.Close();
        // The replaced value is written on save, and the word stays in status B.
        host.ClickBarItem("tbSave");
        Assert.Equal("Accept|B", Db("select FDESTVALUE, FDOCUMENTSTATUS from t_bas_resdomainwords where FID = 1"));
    }

    [Fact]
    public void FindStepsThroughTheWorkspaceRowsInGridOrderByStatusAndCase()
    {
        HostView container = Container();
        EntryGrid grid = container.GetControl<EntryGrid>("FWordList");
        host.ClickBarItem("tbFind");
        host.SetValue("FSearchText", "cancel");
        var focus = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 4; i++)
        {
            host.ClickButton("FBtnSearchNext");
            focus.Add(grid.GetFocusRowIndex());
        }
        // 'cancel' matches rows 4, 5 and 7 in grid order, ignoring case. The fourth click finds
        // nothing further, keeps focus on row 7 and reports the end of the list.
        Assert.Equal(new[] { 4, 5, 7, 7 }, focus);
        Assert.Equal("已完成对列表的查找。", LastMessage);
        host.ClickButton("FBtnSearchNext");
        // The next click starts from the top again, and focusing the row opens the bill for 取消.
        Assert.Equal(4, grid.GetFocusRowIndex());
        Assert.Equal("取消", host.Views.Last(v => v.Metadata.Id == "BOS_LangCommonWordsBill").Model.GetValue("FSourceValue"));

        host.SetValue("FIsMatchCase", "true");
        host.SetValue("FIsTran", "false");
        host.ClickButton("FBtnSearchNext");
        // With case matched and FIsTran off, 'Cancel' on row 4 fails on case and 'Close cancel' on
        // row 7 (status B) is skipped, which leaves row 5.
        Assert.Equal(5, grid.GetFocusRowIndex());
        host.ClickButton("FBtnSearchNext");
        Assert.Equal("已完成对列表的查找。", LastMessage);
        host.SetValue("FSearchText", "zzz");
        host.ClickButton("FBtnSearchNext");
        Assert.Equal("对不起,未匹配到符合项!", LastMessage);
    }

    [Fact]
    public void ReplaceInTheWorkspaceGoesMatchByMatchThenReplacesAllButApprovedAndForbiddenRows()
    {
        HostView container = Container();
        EntryGrid grid = container.GetControl<EntryGrid>("FWordList");
        Sql("LANG", "update t_bas_rescommonwords set FDESTVALUE = 'Save, cancel' where FID = 1");
        host.ClickBarItem("tbRefresh");
        host.ClickBarItem("tbReplace");
        host.SetValue("FSearchText", "CANCEL");
        host.SetValue("FReplaceText", "Abort");
        host.ClickButton("FBtnSearchNext");
        Assert.Equal(0, grid.GetFocusRowIndex());
        host.ClickButton("FBtnReplace");
        // Row 0 is approved, so Replace leaves it unchanged and only moves on to the next match.
        Assert.Equal(4, grid.GetFocusRowIndex());
        Assert.Equal("Save, cancel", container.Model.GetValue("FDestValue", 0));
        host.ClickButton("FBtnReplace");
        // A replaceable match is rewritten, and focus moves to the next match.
        Assert.Equal("Abort", container.Model.GetValue("FDestValue", 4));
        Assert.Equal(5, grid.GetFocusRowIndex());
        host.ClickButton("FBtnReplaceAll");
        // Replace all rewrites only 'cancel order' on row 5. Row 0 is approved and row 7 is
        // forbidden, so both keep their text.
        Assert.Equal("已完成搜索并已完成1处替换。 \n", LastMessage);
        Assert.Equal("Save, cancel;Abort;Abort order;Close cancel", string.Join(";", new[] { 0, 4, 5, 7 }.Select(r => container.Model.GetValue("FDestValue", r))));
        host.Close();
        host.ClickBarItem("tbSave");
        // Saving writes both replaced words in status B.
        Assert.Equal("Abort|B;Abort order|B", Db("select FDESTVALUE, FDOCUMENTSTATUS from t_bas_rescommonwords where FID in (5, 6) order by FID"));
    }

    [Fact]
    public void StatisticsCountTheWorkspaceRowsByStatus()
    {
        Container();
        host.ClickBarItem("tbStat");
        HostView stat = host.Current;
        Assert.Equal("BOS_LangStat", stat.Metadata.Id);
        // The statistics form is given the name of the translator's enabled scheme.
        Assert.Equal("中英方案", stat.OpenParameter.GetCustomParameter("SolutionName"));
        var rows = ((DynamicObjectCollection)stat.Model.DataObject["StatList"]).Select(r => string.Join(",", r["Description"], r["StringCount"], r["WordCount"], r["LetterCount"], r["CharCount"]));
        // The total covers the eight 2052→1033 common words. Untranslated counts the five status A
        // words (2, 3, 4, 6 and 7), and translated counts the other three (1, 5 and 8). That way
        // the approved word 1 and the forbidden word 8 each also appear in their own line.
        Assert.Equal(new[] { "合计,8,9,18,20", "未翻译,5,6,12,14", "已翻译,3,3,6,6", "已审核,1,1,2,2", "已失效,1,1,2,2" }, rows);
    }
}
