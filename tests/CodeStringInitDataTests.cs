/*
 * Drives the translation console's code-string and preset-data containers through a headless host
 * session and checks both the grids the user sees and the rows written to the LANG and DC1
 * databases. The constructor seeds both databases before each test. Open then logs in as a
 * translator, walks the menu tree to one container and keeps the session in the host field, which
 * Act, Messages and later assertions read. Tests click toolbar items through Act so each click
 * lands on the container's page, then compare Grid's compact text or a Scalar query. The last two
 * tests register live tables as an administrator instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Host;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

/// <summary>Code strings and preset data: their containers, editors and the preset-table registration.</summary>
public class CodeStringInitDataTests : ConsoleTest
{
    /// <summary>
    /// Tree node key made of data centre DC1 joined with the subsystem id that the seed gives to
    /// sub-function SF5, whose detail DF5 opens the code-string container.
    /// </summary>
    const string CodeNode = "DC1_D515A61A-10D8-4F52-8210-1180A1B04060";

    public CodeStringInitDataTests()
    {
        // Seeds the translation database with two subsystems ordered by FSEQ (PUR 10, BOS 11), six
        // code strings with one existing English translation (BOS_DELETE), per-character mappings
        // for locale 3076, common and domain word banks, and two registered preset tables. Each
        // registered field id pairs the table id with the column's position: '1-4' is FNAME, the
        // fourth column of T_BD_UNIT_L. T_BD_TAX_L, table 2, is created here but not in DC1, and
        // the preset tree's default filter relies on that.
        Sql("LANG", @"update T_BAS_RESTEXTTRANFILTER set FMASTERID = FID;
insert into T_BAS_SolutionSelect(FID,FTRANSOLUTION,FTRANSLATOR,FENABLE) values(1,1001,2,'1');
insert into T_META_CONSOLESUBFUNC(FSUBFUNCID,FSUBSYSTEMID) values('SF5','D515A61A-10D8-4F52-8210-1180A1B04060'),('SF6','INITSUB');
insert into T_META_CONSOLEDETAIL(FDETAILFUNCID,FOBJECTID,FSUBFUNCID,FSTATUS) values('DF5','BOS_LangCodeStringTransContainer','SF5','1'),('DF6','BOS_LangInitDataTransContainer','SF6','1');
insert into T_META_CONSOLEDETAIL_L(FDETAILFUNCID,FLOCALEID,FNAME) values('DF6',2052,'预置数据翻译');
insert into T_META_SUBSYSTEM(FID,FNUMBER,FTOPCLASSID,FSEQ) values('PUR','PUR','SCM',10),('BOS','BOS','BOSCORE',11);
insert into T_META_SUBSYSTEM_L(FID,FLOCALEID,FNAME) values('PUR',2052,'采购管理'),('BOS',2052,'基础平台');
insert into t_bas_restextitem(FRESFILEID,FSUBSYSID,FLOCALEID,FVALUE) values('PUR_SAVE','PUR',2052,'保存'),('PUR_ORDER','PUR',2052,'采购订单'),('PUR_SUPPLIER','PUR',2052,'供应商'),
 ('PUR_DELETE','PUR',2052,'删除'),('BOS_DELETE','BOS',2052,'删除'),('BOS_AUDIT','BOS',2052,'审核');
insert into t_bas_restexttran(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FSUBSYSID) values(1,'BOS_DELETE','BOS_DELETE',2052,1033,'删除','Delete','B','BOS');
insert into T_BAS_CHARLIB(FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE) values(3076,'采','採'),(3076,'购','購'),(3076,'订','訂'),(3076,'单','單'),(3076,'删','刪');
insert into t_bas_rescommonwords(FID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS) values(1,2052,1033,'保存','Save','C'),(2,2052,1033,'米','Metre','C'),(3,2052,1033,'千克','Kg','B');
insert into t_bas_resdomainwords(FID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FSUBSYSID,FTOPCLASSID) values(1,2052,1033,'采购订单','Purchase Order','C','PUR','SCM'),(2,2052,1033,'供应商','Vendor','C','SAL','OTHERTOP');
CREATE TABLE T_BD_TAX_L (FPKID INTEGER PRIMARY KEY, FTAXID INTEGER, FLOCALEID INTEGER, FNAME NVARCHAR(20), FDESCRIPTION NVARCHAR(100));
CREATE TABLE T_BD_COLOR_L (FPKID INTEGER PRIMARY KEY, FCOLORID INTEGER, FLOCALEID INTEGER, FNAME NVARCHAR(20));
insert into t_bas_restable(FTABLEID,FTABLENAME,FSUBSYSID) values(1,'T_BD_UNIT_L','PUR'),(2,'T_BD_TAX_L','FIN');
insert into t_bas_resfield(FID,FTABLEID,FFIELDNAME) values('1-4',1,'FNAME'),('1-5',1,'FDESCRIPTION'),('2-5',2,'FDESCRIPTION');
insert into t_bas_resinitdataitem(FID,FTABLEID,FFIELDID,FLOCALEID,FVALUE) values(1,1,4,2052,'千克'),(2,1,4,2052,'米'),(3,1,5,2052,'重量单位'),(4,1,5,2052,'长度单位'),(5,2,5,2052,'长度单位'),(6,1,4,2052,'吨'),(7,1,5,2052,'计数单位');
insert into t_bas_resinitdataitemtran(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS) values(1,'000001','1',2052,1033,'千克','Kilogram (mass)','B'),(2,'000005','5',2052,1033,'长度单位','Unit of length','B');");
        // Live table in DC1. FNAME is NVARCHAR(10), so the stored translation 'Kilogram (mass)'
        // (15 characters) is overlong. 个 has no preset item yet, which the fetch test adds, and
        // row 4 is an old 1033 row that the export script replaces.
        Sql("DC1", @"CREATE TABLE T_BD_UNIT_L (FPKID INTEGER PRIMARY KEY, FUNITID INTEGER, FLOCALEID INTEGER, FNAME NVARCHAR(10), FDESCRIPTION NVARCHAR(100));
CREATE TABLE T_BD_COLOR_L (FPKID INTEGER PRIMARY KEY, FCOLORID INTEGER, FLOCALEID INTEGER, FNAME NVARCHAR(20));
insert into T_BD_UNIT_L(FPKID,FUNITID,FLOCALEID,FNAME,FDESCRIPTION) values(1,1,2052,'千克','重量单位'),(2,2,2052,'米','长度单位'),(3,3,2052,'个','计数单位'),(4,1,1033,'kg','old');");
    }

    /// <summary>
    /// Session of the current test, set by Open or by the registration tests and read by every
    /// helper below.
    /// </summary>
    HostSession host;

    /// <summary>Opens the container from the data centre's node of the translation menu, as a translator.</summary>
    HostView Open(string node, string item)
    {
        host = Start("translator");
        host.Activate(OpenMenu(host).PageId);
        host.ClickTreeNode("FSYSTEMTREEVIEW", node);
        host.ClickListItem("FListView", item);
        // Picks the last opened view whose metadata id ends in Container, which is the one the
        // list click just opened.
        return host.Opened.Last(v => v.Metadata.Id.EndsWith("Container"));
    }

    void Act(HostView view, System.Action action)
    {
        // Activating the view's page first makes host actions such as ClickBarItem apply to that
        // view rather than to whichever page was opened last.
        host.Activate(view.PageId);
        action();
    }

    static DynamicObjectCollection Words(HostView view)
    {
        return Rows(view, "FWordList");
    }

    /// <summary>The grid's words (new ones first, then the stored ones, as the container binds them).</summary>
    static string Grid(HostView view)
    {
        // Renders each row as source=dest:status joined by ';', so a translated row reads
        // '删除=Delete:B' and an untranslated one '审核=:A'.
        return string.Join(";", Words(view).Select(w => w["SourceValue"] + "=" + w["DestValue"] + ":" + w["DocumentStatus"]));
    }

    static int Row(HostView view, string source)
    {
        // Index of the first grid row with that source text, or -1 if none. It is read after
        // fills, since filling can reorder the rows.
        return Words(view).ToList().FindIndex(w => (string)w["SourceValue"] == source);
    }

    string Messages()
    {
        // Joins every message shown in the session, so Contains checks pass whatever order the
        // messages came in.
        return string.Join("\n", host.Messages.Select(m => m.Text));
    }

    [Fact]
    public void CodeStringsShowTheSubsystemTreeAndTheChosenSubsystemsWords()
    {
        HostView c = Open(CodeNode, "DF5");
        TreeView tree = c.GetControl<TreeView>("FTreeViewSubSys");
        // Roots follow the subsystems' FSEQ, 10 before 11.
        Assert.Equal(new[] { "PUR 采购管理", "BOS 基础平台" }, tree.RootNode.children.Select(n => n.id + " " + n.text));
        // With no subsystem clicked, the grid shows the four PUR strings, all untranslated (status
        // A).
        Assert.Equal("删除=:A;采购订单=:A;保存=:A;供应商=:A", Grid(c));
        Assert.Equal("PUR_DELETE", Words(c)[0]["BillNo"]);
        Act(c, () => host.ClickTreeNode("FTreeViewSubSys", "BOS"));
        // BOS_DELETE shows its seeded English translation with status B, while BOS_AUDIT stays
        // untranslated.
        Assert.Equal("审核=:A;删除=Delete:B", Grid(c));
        Act(c, () => host.ClickBarItem("tbStat"));
        // The statistics page shows the name of the solution enabled by the seeded
        // T_BAS_SolutionSelect row.
        Assert.Equal("中英方案", host.Current.Model.GetValue("FSolutionName"));
    }

    [Fact]
    public void CodeStringsTranslateFromTheCommonAndDomainBanksAndFromIdenticalTexts()
    {
        // Adds a subsystem with no top class whose only string 确定 has a domain word filed under
        // XSYS. The fill at the end of the test expects the subsystem match to be enough.
        Sql("LANG", @"insert into T_META_SUBSYSTEM(FID,FNUMBER,FSEQ) values('XSYS','XSYS',20);
insert into t_bas_restextitem(FRESFILEID,FSUBSYSID,FLOCALEID,FVALUE) values('XS_OK','XSYS',2052,'确定');
insert into t_bas_resdomainwords(FID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FSUBSYSID,FTOPCLASSID) values(3,2052,1033,'确定','OK','C','XSYS','OTHER')");
        HostView c = Open(CodeNode, "DF5");
        // Three fills run in turn. The common bank gives 保存=Save. The domain bank gives
        // 采购订单=Purchase Order from its PUR/SCM entry, while 供应商 stays empty because its domain
        // word is filed under SAL/OTHERTOP. Syncing copies Delete from the BOS_DELETE translation
        // of the identical source 删除.
        Act(c, () => host.ClickBarItem("tbFromCWB"));
        Act(c, () => host.ClickBarItem("tbFromDWB"));
        Act(c, () => host.ClickBarItem("tbSyncFromTrans"));
        Assert.Equal("删除=Delete:B;供应商=:A;保存=Save:B;采购订单=Purchase Order:B", Grid(c));
        // A fill writes the translation row itself, carrying the subsystem and resource key with
        // status B, and logs an auto-translation line in the history table.
        Assert.Equal("PUR|PUR_SAVE|B", Scalar("LANG", "select FSUBSYSID || '|' || FRESFILEID || '|' || FDOCUMENTSTATUS from t_bas_restexttran where FSOURCEENTRYID = 'PUR_SAVE'"));
        Assert.Equal("自动翻译为：Save", Scalar("LANG", "select h.FMODTEXT from t_bas_restexttran_his h join t_bas_restexttran t on t.FID = h.FID where t.FSOURCEENTRYID = 'PUR_SAVE'"));
        Act(c, () => host.ClickTreeNode("FTreeViewSubSys", "XSYS"));
        Act(c, () => host.ClickBarItem("tbFromDWB"));
        Assert.Equal("确定=OK:B", Grid(c));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void CodeStringsCommitToTheDomainBankUnderTheSelectedSubsystem()
    {
        HostView c = Open(CodeNode, "DF5");
        Act(c, () => host.ClickBarItem("tbFromCWB"));
        // Looks the row up by source after the fill, since its position may have changed.
        Act(c, () => host.SelectRows("FWordList", Row(c, "保存")));
        Act(c, () => host.ClickBarItem("tbDWB"));
        Assert.Empty(host.Errors);
        // The committed domain word takes its top class SCM from subsystem PUR's seeded
        // FTOPCLASSID.
        Assert.Equal("Save|PUR|SCM", Scalar("LANG", "select FDESTVALUE || '|' || FSUBSYSID || '|' || FTOPCLASSID from t_bas_resdomainwords where FSOURCEVALUE = '保存'"));
    }

    [Fact]
    public void CodeStringExportWritesEachKeysTranslationAndTraditionalChineseConvertedFromTheSource()
    {
        HostView c = Open(CodeNode, "DF5");
        Act(c, () => host.ClickBarItem("tbExportMultiData"));
        Assert.Contains("提示语的翻译资源已经成功生成！", Messages());
        // Keys without a translation are written as 'untranslate'; BOS_DELETE gets its English
        // text.
        Assert.Equal("BOS_AUDIT=untranslate;BOS_DELETE=Delete;PUR_ORDER=untranslate", Resources("APP.en-US.resources.deploy", "BOS_AUDIT", "BOS_DELETE", "PUR_ORDER"));
        // The zh-HK file (locale 3076) converts each source character through T_BAS_CHARLIB and
        // keeps characters that have no mapping. 删除 becomes 刪除 because only 删 is mapped, and 保存
        // stays unchanged.
        Assert.Equal("BOS_DELETE=刪除;PUR_ORDER=採購訂單;PUR_SAVE=保存", Resources("APP.zh-HK.resources.deploy", "BOS_DELETE", "PUR_ORDER", "PUR_SAVE"));
    }

    string Resources(string file, params string[] keys)
    {
        // Searches the whole test folder for exactly one matching file; Single throws if the
        // export wrote none or several.
        string path = Directory.GetFiles(Folder, "*" + file, SearchOption.AllDirectories).Single();
        using (var reader = new ResourceReader(path))
        {
            var values = reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => (string)e.Value);
            // A key missing from the file makes the dictionary lookup throw, which fails the test.
            return string.Join(";", keys.Select(k => k + "=" + values[k]));
        }
    }

    [Fact]
    public void PresetDataShowsTheTablesOfTheDataCentreAndTheWordsItsTableHolds()
    {
        HostView c = Open("DC1_INITSUB", "DF6");
        // The title joins the data centre's name and the name seeded for detail DF6.
        Assert.Equal("业务中心一->预置数据翻译", c.GetFormTitle().ToString());
        TreeView tree = c.GetControl<TreeView>("FTreeViewIndex");
        // Only tables present in the opened data centre DC1 are listed, so '2-5' of T_BD_TAX_L,
        // which exists only in LANG, is absent.
        Assert.Equal(new[] { "1-5 T_BD_UNIT_L(FDESCRIPTION)", "1-4 T_BD_UNIT_L(FNAME)" }, tree.RootNode.children.Select(n => n.id + " " + n.text));
        Assert.False(c.GetBarItem("", "tbBuildWords").Visible);
        Act(c, () => host.ClickTreeNode("FTreeViewIndex", "1-4"));
        // 吨 is hidden because DC1's live table has no such name. 个 is in the live table but not
        // yet a preset item, which the next message reports as unsynced and which makes
        // tbBuildWords visible.
        Assert.Equal("米=:A;千克=Kilogram (mass):B", Grid(c));
        Assert.Contains("库版本发生变化存在新增未同步的词条， 请获取新增词条！", Messages());
        Assert.True(c.GetBarItem("", "tbBuildWords").Visible);
        // The search text is lower case yet keeps the FNAME node, so the test expects a
        // case-insensitive match; FDESCRIPTION does not contain the text.
        Act(c, () => host.SetValue("F_KD_SearchTable", "name"));
        Act(c, () => host.ClickButton("F_KD_SearchButton"));
        Assert.Equal(new[] { "1-4" }, tree.RootNode.children.Select(n => n.id));
    }

    [Fact]
    public void PresetDataMarksOverlongTranslationsAndTheEditorShowsTheExpectedLength()
    {
        HostView c = Open("DC1_INITSUB", "DF6");
        Act(c, () => host.ClickTreeNode("FTreeViewIndex", "1-4"));
        // FNAME is NVARCHAR(10) in DC1 and 'Kilogram (mass)' has 15 characters, so loading warns
        // and paints only that row yellow.
        Assert.Contains("库版本存在翻译超过允许最大长度的词条，请精简翻译！", Messages());
        Assert.Equal(new[] { new KeyValuePair<int, string>(Row(c, "千克"), "#FFFF00") }, c.GetControl<EntryGrid>("FWordList").RowBackcolors.Distinct());
        HostView editor = host.Opened.Last(v => v.Metadata.Id == "BOS_LangInitDataTransBill");
        // The editor opened next to the container shows the column's length, 10, as the expected
        // count.
        Assert.Equal("期望字数10", editor.GetControl("FAllowNum").Text);
    }

    [Fact]
    public void PresetDataTranslatesFromTheCommonBankAndFromIdenticalTexts()
    {
        HostView c = Open("DC1_INITSUB", "DF6");
        Act(c, () => host.ClickTreeNode("FTreeViewIndex", "1-4"));
        // 千克 keeps its existing translation and 米 takes Metre from the common bank.
        Act(c, () => host.ClickBarItem("tbFromCWB"));
        Assert.Equal("千克=Kilogram (mass):B;米=Metre:B", Grid(c));
        Act(c, () => host.ClickTreeNode("FTreeViewIndex", "1-5"));
        // 长度单位 takes Unit of length from table 2's translation of the identical text, even though
        // that row belongs to another table.
        Act(c, () => host.ClickBarItem("tbSyncFromTrans"));
        Assert.Equal("重量单位=:A;长度单位=Unit of length:B;计数单位=:A", Grid(c));
        // Row 0 is 重量单位 at this point.
        Act(c, () => host.SetValue("FDestValue", "Unit of weight", 0));
        Act(c, () => host.ClickBarItem("tbSave"));
        // Rows added after the seed (FID > 2) carry their table and field ids: Metre under 1-4,
        // and the synced and typed texts under 1-5.
        Assert.Equal("1|4,1|5,1|5", Scalar("LANG", "select group_concat(FTABLEID || '|' || FFIELDID) from t_bas_resinitdataitemtran where FDESTVALUE in ('Metre', 'Unit of length', 'Unit of weight') and FID > 2"));
    }

    [Fact]
    public void PresetDataExportsTheInsertScriptAndRunsItIntoTheLiveTableForTheTargetLocale()
    {
        HostView c = Open("DC1_INITSUB", "DF6");
        Act(c, () => host.ClickBarItem("tbExportMultiData"));
        // The script file is named after the table and the target locale 1033.
        string script = File.ReadAllText(Directory.GetFiles(Folder, "*T_BD_UNIT_L.1033.sql", SearchOption.AllDirectories).Single());
        // Each translated unit first drops its existing 1033 row, here the old 'kg' row of unit 1.
        Assert.Contains("delete from T_BD_UNIT_L where FUNITID = 1 and FLOCALEID = 1033;", script);
        // The new row takes the next FPKID and keeps the untranslated description 重量单位 as its
        // source text.
        Assert.Contains("select isnull(max(FPKID), 0) + 1, 1, 1033, 'Kilogram (mass)', '重量单位' from T_BD_UNIT_L;", script);
        // Untranslated names such as 米 produce no statements.
        Assert.DoesNotContain("'米'", script);
        Act(c, () => host.ClickBarItem("tbExecuteInsertSql"));
        // Running the script asks for confirmation first.
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("执行成功", host.Messages.Last().Text);
        // After the run, unit 1 has a single 1033 row holding the exported values.
        Assert.Equal("1 Kilogram (mass) 重量单位", Scalar("DC1",
            "select group_concat(FUNITID || ' ' || FNAME || ' ' || FDESCRIPTION, ',') from (select * from T_BD_UNIT_L where FLOCALEID = 1033 order by FUNITID)"));
    }

    [Fact]
    public void PresetDataFetchesTheNewWordsOfTheLiveTable()
    {
        HostView c = Open("DC1_INITSUB", "DF6");
        Act(c, () => host.ClickTreeNode("FTreeViewIndex", "1-4"));
        // Fetches through tbGetNewWords, given with tbBuildWords, then confirms the prompt.
        Act(c, () => host.ClickBarItem("tbGetNewWords", "tbBuildWords"));
        host.Answer(MessageBoxResult.Yes);
        // 个, present in the live table but not in the seed, joins the grid untranslated and is
        // stored as a preset item of field 1-4.
        Assert.Equal("米=:A;个=:A;千克=Kilogram (mass):B", Grid(c));
        Assert.Equal("1", Scalar("LANG", "select count(*) from t_bas_resinitdataitem where FVALUE = '个' and FTABLEID = 1 and FFIELDID = 4"));
    }

    [Fact]
    public void PresetDataFilterFlagsShowOtherDataCentresTablesAndOnlyUnfinishedOnes()
    {
        HostView c = Open("DC1_INITSUB", "DF6");
        TreeView tree = c.GetControl<TreeView>("FTreeViewIndex");
        Act(c, () => host.ClickTreeNode("FTreeViewIndex", "1-4"));
        Act(c, () => host.ClickBarItem("tbFilter"));
        // Turning FShowCurDbData off lists tables of other data centres too, so 2-5 appears, and
        // the grid now shows 吨, which DC1's table lacks.
        host.SetValue("FShowCurDbData", "false");
        host.ClickButton("FBtnOK");
        Assert.Equal(new[] { "2-5", "1-5", "1-4" }, tree.RootNode.children.Select(n => n.id));
        Assert.Equal("米=:A;吨=:A;千克=Kilogram (mass):B", Grid(c));
        Act(c, () => host.ClickBarItem("tbFilter"));
        // Showing only unfinished nodes drops 2-5, whose single word is translated with status B.
        host.SetValue("FShowNotFinishNode", "true");
        host.ClickButton("FBtnOK");
        Assert.Equal(new[] { "1-5", "1-4" }, tree.RootNode.children.Select(n => n.id));
        // Marks the untranslated 米 and 吨 with FINVALIDESTATUS B, so 千克 (status B) is 1-4's only
        // other word.
        Sql("LANG", "insert into t_bas_resinitdataitemtran(FID,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS) values(3,'2',2052,1033,'米','A','B'),(4,'6',2052,1033,'吨','A','B')");
        Act(c, () => host.ClickBarItem("tbFilter"));
        host.SetValue("FShowInvalidStatusData", "true");
        host.ClickButton("FBtnOK");
        // While invalid words are shown they still count as unfinished, so 1-4 stays.
        Assert.Equal(new[] { "1-5", "1-4" }, tree.RootNode.children.Select(n => n.id));
        Act(c, () => host.ClickBarItem("tbFilter"));
        host.SetValue("FShowInvalidStatusData", "false");
        host.ClickButton("FBtnOK");
        // Hiding invalid words leaves 1-4 with no unfinished word, so only 1-5 remains.
        Assert.Equal(new[] { "1-5" }, tree.RootNode.children.Select(n => n.id));
    }

    [Fact]
    public void RegisteringATableChecksItsTableAndColumnNamesAndAssignsTheirIds()
    {
        host = Start("Administrator");
        host.OpenForm("BOS_LangInitDataTable");
        // The save is refused step by step: first for an unknown table, then for an unknown column
        // named in the message, then for an empty column name. None of the failed saves registers
        // the table.
        host.SetValue("FTableName", "T_NO_SUCH_L");
        host.SetValue("FFIELDNAME", "FNAME", 0);
        host.ClickBarItem("tbSave");
        Assert.Equal("表名不存在，请确认!", host.Messages.Last().Text);
        host.SetValue("FTableName", "T_BD_COLOR_L");
        host.SetValue("FFIELDNAME", "FNOPE", 0);
        host.ClickBarItem("tbSave");
        Assert.Equal("字段名FNOPE不存在，请确认!", host.Messages.Last().Text);
        host.SetValue("FFIELDNAME", null, 0);
        host.ClickBarItem("tbSave");
        Assert.Equal("字段名不存在，请确认!", host.Messages.Last().Text);
        Assert.Equal("0", Scalar("LANG", "select count(*) from t_bas_restable where FTABLENAME = 'T_BD_COLOR_L'"));
        host.SetValue("FFIELDNAME", "FNAME", 0);
        host.ClickBarItem("tbSave");
        // The accepted save takes table id 3, after the seeded 1 and 2, and field id 3-4 because
        // FNAME is the fourth column of T_BD_COLOR_L.
        Assert.Equal("3:3-4", Scalar("LANG", "select t.FTABLEID || ':' || group_concat(f.FID) from t_bas_restable t join t_bas_resfield f on f.FTABLEID = t.FTABLEID where t.FTABLENAME = 'T_BD_COLOR_L'"));
    }

    [Fact]
    public void TableManagerListsDataCentresFindsTheirTablesAndRegistersTheTickedOnesWithTheirDomain()
    {
        host = Start("Administrator");
        HostView m = host.OpenForm("BOS_LangInitDataTableManager");
        Assert.Contains("DC1", m.GetFieldEditor<ComboFieldEditor>("FDataCenterIds").ComboItems.Select(i => i.Value));
        host.SetValue("FDataCenterIds", "DC1");
        host.SetValue("FLikeName", "T_BD");
        host.ClickButton("FBtnQuery");
        var rows = m.Model.GetEntityDataObject(m.BusinessInfo.GetEntity("FEntity"));
        // Each found table lists its NVARCHAR columns and, if already registered, its domain;
        // T_BD_UNIT_L shows PUR from the seed.
        Assert.Equal("T_BD_COLOR_L:FNAME:,T_BD_LANGUAGE_L:FNAME:,T_BD_UNIT_L:FNAME,FDESCRIPTION:PUR", string.Join(",", rows.Select(r => r["FTABLENAME"] + ":" + r["FColumns"] + ":" + r["FSubSys"])));
        host.SetValue("FIsQueryJustNotExist", "true");
        host.ClickButton("FBtnQuery");
        // Limiting the query to unregistered tables drops T_BD_UNIT_L.
        Assert.Equal("T_BD_COLOR_L,T_BD_LANGUAGE_L", string.Join(",", rows.Select(r => r["FTABLENAME"])));
        host.SetValue("FIsSelect", "true", 0);
        host.ClickButton("FBtnAdd");
        // Adding a ticked row without a domain is refused with the table's name in the message,
        // and nothing is written.
        Assert.Equal("T_BD_COLOR_L请选择所属领域!", host.Messages.Last().Text);
        Assert.Equal("0", Scalar("LANG", "select count(*) from t_bas_restable where FTABLENAME = 'T_BD_COLOR_L'"));
        host.SetValue("FSubSys", "BD", 0);
        host.ClickButton("FBtnAdd");
        Assert.StartsWith("成功注册1张表", host.Messages.Last().Text);
        // Registration stores the chosen domain BD and, as in the form test, ids 3 and 3-4.
        Assert.Equal("3|BD|3-4 FNAME", Scalar("LANG", "select t.FTABLEID || '|' || t.FSUBSYSID || '|' || f.FID || ' ' || f.FFIELDNAME from t_bas_restable t join t_bas_resfield f on f.FTABLEID = t.FTABLEID where t.FTABLENAME = 'T_BD_COLOR_L'"));
    }
}
