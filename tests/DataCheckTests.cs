/*
 * Exercises the translation data checks against seeded translation rows, each built to trip one
 * check. It covers the account-type form, which maps a data centre's account type to selected
 * subsystems and output folders, and the exception check, whose tree nodes open word lists of
 * suspect translations. Check starts one translator session per test lazily and opens the
 * exception check once, then clicks a node and returns the word list it opened, so later calls
 * reuse both. Tests edit through Act, which activates the list's page first, and read results back
 * through Grid or through a LANG query.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Host;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Xunit;

/// <summary>Data checks: account type → subsystem output, the translation exception check and its word lists.</summary>
public class DataCheckTests : ConsoleTest
{
    public DataCheckTests()
    {
        // Gives DC1 account type STD and DC2 account type ENT in the management database; the
        // account-type form reads these when a data centre is picked.
        Sql("mc", "update T_MC_DATACENTER set FACCTTYPE = 'STD' where FID = 'DC1'; update T_MC_DATACENTER set FACCTTYPE = 'ENT' where FID = 'DC2';");
        Sql("DC2", @"insert into T_META_TOPCLASS(FID,FNUMBER,FSEQ) values('FIN','FIN',1);
insert into T_META_SUBSYSTEM(FID,FNUMBER,FTOPCLASSID,FSEQ) values('GL','GL','FIN',1);");
        // Each translation row targets one check. FID 2 keeps Chinese in its English text. FID 3's
        // source 采购单 no longer matches item PUR_ORDER's 采购订单. FIDs 4 and 5 share entry PUR_DELETE
        // but differ in text. FIDs 1, 4, 5 and 6 share the source 删除 with four texts. FID 8 holds
        // Chinese but is marked invalid, and FID 9 targets locale 3076. The preset rows follow the
        // same pattern: FID 3's source 重量 differs from item 3 and keeps Chinese, and FIDs 1 and 2
        // differ for 长度单位.
        Sql("LANG", @"insert into T_LANG_OUTPUTFOLDER(FID,FNUMBER,FNAME) values(1,'02SCM','02SCM'),(2,'02FIN','02FIN');
insert into T_LANG_ACCTTYPESUBSYS(FID,FDBACCTTYPE) values(1,'STD'),(2,'ENT');
insert into T_LANG_ACCTTYPESUBSYSENTRY(FID,FSUBSYSID) values(1,'PUR'),(2,'GL');
insert into T_LANG_SUBSYSFOLDER(FSUBSYSID,FFOLDERID) values('PUR',1),('SAL',1),('GL',2);
insert into t_bas_restextitem(FRESFILEID,FSUBSYSID,FLOCALEID,FVALUE) values('PUR_SAVE','PUR',2052,'保存'),('PUR_ORDER','PUR',2052,'采购订单'),('PUR_DELETE','PUR',2052,'删除');
insert into t_bas_restexttran(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS) values
 (1,'BOS_DELETE','BOS_DELETE',2052,1033,'删除','Delete','B','A'),(2,'PUR_SAVE','PUR_SAVE',2052,1033,'保存','Save 保存','B','A'),
 (3,'PUR_ORDER','PUR_ORDER',2052,1033,'采购单','Purchase bill','B','A'),(4,'PUR_DELETE','PUR_DELETE',2052,1033,'删除','Remove','B','A'),
 (5,'PUR_DELETE2','PUR_DELETE',2052,1033,'删除','Erase','B','A'),(6,'SAL_DELETE','SAL_DELETE',2052,1033,'删除','Del','C','A'),
 (7,'BOS_ORDER','BOS_ORDER',2052,1033,'采购订单','Purchase Order','C','A'),(8,'SAL_SAVE','SAL_SAVE',2052,1033,'保存','保存','B','B'),
 (9,'TW_SAVE','TW_SAVE',2052,3076,'保存','保存','B','A');
insert into t_bas_resinitdataitem(FID,FTABLEID,FFIELDID,FLOCALEID,FVALUE) values(3,1,5,2052,'重量单位'),(4,1,5,2052,'长度单位'),(6,2,5,2052,'长度单位');
insert into t_bas_resinitdataitemtran(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS) values
 (1,'000004','4',2052,1033,'长度单位','Length unit','B'),(2,'000006','6',2052,1033,'长度单位','Unit of length','B'),(3,'000003','3',2052,1033,'重量','Weight 重量','B');");
    }

    /// <summary>
    /// Session and exception-check view; both stay null until the first Check call of a test.
    /// </summary>
    HostSession host;
    HostView check;

    /// <summary>Clicks a node of the exception check's tree (opening the check first) and returns the word list it opened.</summary>
    HostView Check(string node)
    {
        // Each test runs on a new instance with host null, so the check form opens once per test
        // and later calls only click nodes.
        if (host == null)
        {
            host = Start("translator");
            check = host.OpenForm("Lang_TranDataExceptionCheck");
        }
        host.Activate(check.PageId);
        // Node keys start with the kind's position among the tree's roots (0 code strings, 1
        // preset data, 2 form metadata), followed by the check and its key.
        host.ClickTreeNode("FTreeView", node);
        // The clicked node opens or refreshes a word list, which becomes the current view.
        return host.Current;
    }

    void Act(HostView view, System.Action action)
    {
        host.Activate(view.PageId);
        action();
    }

    static DynamicObjectCollection Words(HostView view)
    {
        return Rows(view, "FEntity");
    }

    static string Grid(HostView view)
    {
        // Rows render as bill no=dest:status, for example 'PUR_SAVE=Save 保存:B'.
        return string.Join(";", Words(view).Select(w => w["BillNo"] + "=" + w["DestValue"] + ":" + w["DocumentStatus"]));
    }

    static string Scalar(string sql)
    {
        return Scalar("LANG", sql);
    }

    [Fact]
    public void AccountTypeShowsTheChosenDataCentresSubsystemsWithTheirOutputAndFolder()
    {
        host = Start("translator");
        HostView v = host.OpenForm("Lang_AcctTypeToSubSysSet");
        Assert.Equal("DC1,DC2,LANG", string.Join(",", v.GetControl<ComboFieldEditor>("FDataCenter").ComboItems.Select(i => i.Value)));
        host.SetValue("FDataCenter", "DC1");
        // Picking a data centre fills in its account type from T_MC_DATACENTER.
        Assert.Equal("STD", v.Model.GetValue("FDbAcctType"));
        var rows = v.Model.GetEntityDataObject(v.BusinessInfo.GetEntity("FTreeEntity"));
        // Each tree row gives the subsystem's parent, whether the STD mapping selects it, and its
        // output folder. PUR is selected because STD maps to PUR; SAL shares folder 02SCM but is
        // not selected; the SCM top class has parent 0 and no folder.
        Assert.Equal("SCM<0:False:;PUR<SCM:True:02SCM;SAL<SCM:False:02SCM",
            string.Join(";", rows.Select(r => r["fkeyid"] + "<" + r["fparentid"] + ":" + r["fisselect"] + ":" + (r["FFolderName"] as DynamicObject)?["Name"])));
        host.SetValue("FDataCenter", "DC2");
        Assert.Equal("ENT", v.Model.GetValue("FDbAcctType"));
        // The same collection now holds DC2's FIN and GL, with GL selected through the ENT
        // mapping.
        Assert.Equal("FIN:False;GL:True", string.Join(";", rows.Select(r => r["fkeyid"] + ":" + r["fisselect"])));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void ExceptionCheckLeavesOpenTheWordsTheirCheckFindsInTheKindsTab()
    {
        HostView list = Check("0_TranHaveChinese.ResSourceType");
        Assert.Equal(new[] { "提示语", "预置数据", "界面元数据" }, check.GetControl<TreeView>("FTreeView").RootNode.children.Select(n => n.text));
        Assert.Equal("Lang_TranWordList", list.Metadata.Id);
        // Exactly one word list exists, and it is the one returned.
        Assert.Equal(list.PageId, host.Views.Single(v => v.Metadata.Id == "Lang_TranWordList").PageId);
        Assert.Equal("FPanel", list.OpenParameter.TagetKey);
        // Only the code-string tab is visible while its list is shown.
        Assert.Equal("True,False,False", string.Join(",", new[] { "FTab_P0", "FTab_P1", "FTab_P2" }.Select(k => check.GetControl(k).Visible)));
        // Only FID 2 is reported: FID 8 is marked invalid and FID 9 targets locale 3076.
        Assert.Equal("PUR_SAVE=Save 保存:B", Grid(list));
        Assert.Contains("FModifierId", list.BusinessInfo.GetEntity("FEntity").Fields.Select(f => f.Key));
        Assert.Equal("PUR_ORDER=Purchase bill:B", Grid(Check("0_TranSourceValueChange.ResSourceType")));
        // The list shows the item's current source, not the stored 采购单.
        Assert.Equal("采购订单", Words(host.Current)[0]["SourceValue"]);
        // Grouping by entry id pairs the two PUR_DELETE texts. Grouping by source value adds every
        // 删除 translation, including BOS_DELETE and SAL_DELETE, which has status C.
        Assert.Equal("PUR_DELETE=Remove:B;PUR_DELETE2=Erase:B", Grid(Check("0_TranDestValueDiff.SourceEntryId")));
        Assert.Equal("BOS_DELETE=Delete:B;PUR_DELETE=Remove:B;PUR_DELETE2=Erase:B;SAL_DELETE=Del:C", Grid(Check("0_TranDestValueDiff.SourceValue")));
        // Preset checks open their list in FPanel2.
        Assert.Equal("000003=Weight 重量:B", Grid(list = Check("1_TranSourceValueChange.ResSourceType")));
        Assert.Equal("FPanel2", list.OpenParameter.TagetKey);
        Assert.Equal("000004=Length unit:B;000006=Unit of length:B", Grid(Check("1_TranDestValueDiff.SourceValue")));
        // The code-string nodes reuse one list and the preset tab adds a second, so two exist.
        Assert.Equal(2, host.Views.Count(v => v.Metadata.Id == "Lang_TranWordList"));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void WordListSavesEditsAndSelectedRowsFillsFromIdenticalTranslationsAndSearches()
    {
        HostView list = Check("0_TranHaveChinese.ResSourceType");
        // Saving an edit stores the new text with status B and modifier 2, and logs old and new
        // text in the history.
        Act(list, () => host.SetValue("FDestValue", "Save", 0));
        Act(list, () => host.ClickBarItem("tbSave", "FEntity"));
        Assert.Equal("Save|B|2", Scalar("select FDESTVALUE || '|' || FDOCUMENTSTATUS || '|' || FMODIFIERID from t_bas_restexttran where FID = 2"));
        Assert.Equal("Save 保存 --> Save", Scalar("select FMODTEXT from t_bas_restexttran_his where FID = 2"));

        list = Check("0_TranSourceValueChange.ResSourceType");
        Act(list, () => host.SelectRows("FEntity", 0));
        // Auto-translating the source-changed row takes the item's current source 采购订单 and
        // BOS_ORDER's status-C translation of the identical text.
        Act(list, () => host.ClickBarItem("tbAutoTranSelect", "FEntity"));
        Assert.Contains(host.Messages, m => m.Text == "成功翻译1条词条!");
        Assert.Equal("采购订单|Purchase Order|B", Scalar("select FSOURCEVALUE || '|' || FDESTVALUE || '|' || FDOCUMENTSTATUS from t_bas_restexttran where FID = 3"));
        Act(list, () => host.ClickBarItem("tbSaveSelect", "FEntity"));
        // Saving the selection logs a second history line after the auto-translation line, in
        // FENTRYID order.
        Assert.Equal("自动翻译为：Purchase Order;Purchase Order --> Purchase Order", string.Join(";", DBUtils.ExecuteDynamicObject(new Context { DBId = "LANG" },
            "select FMODTEXT from t_bas_restexttran_his where FID = 3 order by FENTRYID").Select(r => r["FMODTEXT"])));

        // The search form opens with the focused row's source text.
        Act(list, () => host.ClickBarItem("tbTransSearch", "FEntity"));
        Assert.Equal("BOS_LangSearch", host.Current.Metadata.Id);
        Assert.Equal("采购订单", host.Current.Model.GetValue("FSearchText"));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void DiffWordListSyncsTheSelectedTranslationToTheRowsOfItsEntry()
    {
        // The sync item is hidden outside the diff lists, and the auto-translate item is hidden on
        // the diff list.
        Assert.False(Check("0_TranHaveChinese.ResSourceType").GetBarItem("FEntity", "tbSyncSelectRow").Visible);
        HostView list = Check("0_TranDestValueDiff.SourceEntryId");
        Assert.False(list.GetBarItem("FEntity", "tbAutoTranSelect").Visible);
        Assert.True(list.GetBarItem("FEntity", "tbSyncSelectRow").Visible);
        Act(list, () => host.SelectRows("FEntity", 0));
        // Syncing copies row 0's text Remove to the other row of entry PUR_DELETE. After saving,
        // both stored rows agree, so the repeated check finds nothing.
        Act(list, () => host.ClickBarItem("tbSyncSelectRow", "FEntity"));
        Act(list, () => host.ClickBarItem("tbSave", "FEntity"));
        Assert.Equal("Remove,Remove", Scalar("select group_concat(FDESTVALUE) from t_bas_restexttran where FSOURCEENTRYID = 'PUR_DELETE'"));
        Assert.Equal("", Grid(Check("0_TranDestValueDiff.SourceEntryId")));
    }

    [Fact]
    public void RowEditorOpensOnTheClickedRowWhateverItsStatusAndSavesIntoTheList()
    {
        HostView list = Check("0_TranDestValueDiff.SourceValue");
        // The call with true opens the editor; the later plain clicks load the clicked row into
        // that same editor.
        Act(list, () => host.ClickRow("FEntity", 0, true));
        HostView bill = host.Current;
        Assert.Equal("BOS_LangCodeStringTransBill", bill.Metadata.Id);
        Act(list, () => host.ClickRow("FEntity", 1));
        Assert.Equal("PUR_DELETE", bill.Model.GetValue("FBillNo"));
        // Rows with status B open for editing, while SAL_DELETE with status C opens read-only with
        // its text field disabled.
        Assert.Equal(OperationStatus.EDIT, bill.OpenParameter.Status);
        Act(list, () => host.ClickRow("FEntity", 3));
        Assert.Equal("SAL_DELETE", bill.Model.GetValue("FBillNo"));
        Assert.Equal(OperationStatus.VIEW, bill.OpenParameter.Status);
        Assert.False(bill.GetFieldEditor("FDestValue", -1).Enabled);

        list = Check("1_TranDestValueDiff.SourceValue");
        Act(list, () => host.ClickRow("FEntity", 0, true));
        Assert.Equal("BOS_LangInitDataTransBill", host.Current.Metadata.Id);
        // Saving the preset editor writes the text to both rows that share 长度单位, in the list and
        // in LANG.
        host.SetValue("FDestValue", "Length");
        host.ClickBarItem("tbSave");
        Assert.Equal("000004=Length:B;000006=Length:B", Grid(list));
        Assert.Equal("Length", Scalar("select FDESTVALUE from t_bas_resinitdataitemtran where FID = 2"));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void RefusedSaveKeepsTheEditsPending()
    {
        HostView list = Check("0_TranDestValueDiff.SourceValue");
        // Saving after a change to row 3's source is refused, so the edit stays pending. The
        // selection save then asks for pending edits to be saved first, and the stored source
        // stays 删除.
        Act(list, () => host.SetValue("FSourceValue", "删掉", 3));
        Act(list, () => host.ClickBarItem("tbSave", "FEntity"));
        Act(list, () => host.ClickBarItem("tbSaveSelect", "FEntity"));
        Assert.Equal("请先将修改的词条保存后再进行操作!", host.Messages.Last().Text);
        Assert.Equal("删除", Scalar("select FSOURCEVALUE from t_bas_restexttran where FID = 6"));
    }

    [Fact]
    public void FormWordListsFindChangedSourcesInTheFormAndTheEditorsSaveWritesTheFormAndMovesOn()
    {
        // Adds form-metadata translations. FBillNo's stored source 单据号 differs from the name in
        // DC1's form, while FDate and FEntryDate share 日期 with different texts.
        Sql("LANG", @"update T_BAS_RESTEXTTRANFILTER set FMASTERID = FID;
insert into T_BAS_SolutionSelect(FID,FBILLNO,FTRANSOLUTION,FTRANSLATOR,FENABLE) values(1,'SS1',1001,2,'1');
insert into t_bas_resmetadatawordstran(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID,FTYPENAME,FELEMENTKEY,FPROPERTYNAME) values
 (1,'1','1',2052,1033,'单据号','Bill No','B','PUR_PurchaseOrder','Field','FBillNo','Name'),(2,'2','2',2052,1033,'日期','Date','B','PUR_PurchaseOrder','Field','FDate','Name'),
 (3,'3','3',2052,1033,'日期','Day','B','PUR_PurchaseOrder','Field','FEntryDate','Name');");
        // Replaces the form's metadata in DC1 so the check compares against these names.
        Sql("DC1", @"update T_META_OBJECTTYPE set FKERNELXML = '{""Id"":""PUR_PurchaseOrder"",""Name"":{""2052"":""采购订单""},""Entities"":[{""Key"":""FBillHead"",""Kind"":""Header"",
 ""Fields"":[{""Key"":""FBillNo"",""Name"":{""2052"":""单据编号""}},{""Key"":""FDate"",""Name"":{""2052"":""日期""}}]},{""Key"":""FEntry"",""Kind"":""Entry"",""Fields"":[{""Key"":""FEntryDate"",""Name"":{""2052"":""日期""}}]}]}'
 where FID = 'PUR_PurchaseOrder';");
        HostView list = Check("2_TranSourceValueChange.ResSourceType");
        // Form-metadata lists open in FPanel1.
        Assert.Equal("FPanel1", list.OpenParameter.TagetKey);
        Assert.Equal("1=Bill No:B", Grid(list));
        Assert.Equal("单据编号", Words(list)[0]["SourceValue"]);

        list = Check("2_TranDestValueDiff.SourceValue");
        Act(list, () => host.ClickRow("FEntity", 0, true));
        HostView bill = host.Current;
        host.SetValue("FDestValue", "Day");
        host.ClickBarItem("tbSave");
        // Saving the editor writes the English name into the form's metadata in DC1, moves the
        // list's focus to the next row and loads its bill 3 into the editor.
        Assert.Equal("Day", MetaDataServiceHelper.Load(new Context { DBId = "DC1" }, "PUR_PurchaseOrder").BusinessInfo.GetField("FDate").Name[1033]);
        Assert.Equal(1, list.GetControl<EntryGrid>("FEntity").GetFocusRowIndex());
        Assert.Equal("3", bill.Model.GetValue("FBillNo"));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void ChecksKeepToTheLocalePairAndValidWordsAndFillingSkipsTheWordsThemselves()
    {
        HostView list = Check("0_TranHaveChinese.ResSourceType");
        Act(list, () => host.SelectRows("FEntity", 0));
        Act(list, () => host.ClickBarItem("tbAutoTranSelect", "FEntity"));
        // The only other translations with the same source as PUR_SAVE are the invalid SAL_SAVE
        // and TW_SAVE for locale 3076, so the fill reports no match.
        Assert.Equal("无匹配词条!", host.Messages.Last().Text);
    }
}
