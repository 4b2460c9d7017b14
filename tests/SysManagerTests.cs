/*
 * Drives the translation tool's system-management forms through a HostSession signed in as
 * Administrator, and checks their effects on the DC1, DC2, LANG and mc databases with the Sql and
 * Scalar helpers inherited from ConsoleTest. Most job tests follow one pattern: OpenJob reaches
 * the progress form, FStart launches the job, and host.Wait blocks until it ends, because a job
 * keeps running after FStart returns. Lock holds a database file exclusively, which stalls a job
 * long enough to try Close and Cancel while it runs. BusinessObjects and Run give the metadata
 * tests a shared fixture and a shared end-state check.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Host;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

/// <summary>System management: translation permissions, the batch jobs on the progress form, the language-package build.</summary>
public class SysManagerTests : ConsoleTest
{
    /// <summary>
    /// Seeds DC2 with the SCM top class, the PUR and STK subsystems with their 2052 names, and one
    /// object type in each subsystem. The permission grid and the subsystem sync read these rows.
    /// </summary>
    public SysManagerTests()
    {
        Sql("DC2", @"insert into T_META_TOPCLASS(FID,FNUMBER,FSEQ) values('SCM','SCM',1); insert into T_META_TOPCLASS_L(FID,FLOCALEID,FNAME) values('SCM',2052,'供应链');
insert into T_META_SUBSYSTEM(FID,FNUMBER,FTOPCLASSID,FSEQ) values('PUR','PUR','SCM',1),('STK','STK','SCM',2);
insert into T_META_SUBSYSTEM_L(FID,FLOCALEID,FNAME) values('PUR',2052,'采购管理'),('STK',2052,'库存管理');
insert into T_META_OBJECTTYPE(FID,FMODELTYPEID,FSUBSYSID) values('PUR_PurchaseOrder',100,'PUR'),('STK_InStock',100,'STK');");
    }

    static DynamicObjectCollection Rows(HostView view)
    {
        // FEntity is the permission form's grid.
        return Rows(view, "FEntity");
    }

    static int RowOf(HostView view, string dc, string key)
    {
        // The static object.Equals compares the boxed cells, so a null cell gives false rather
        // than throwing. FindIndex returns -1 when no row matches both the data centre and the
        // key.
        return Rows(view).ToList().FindIndex(r => Equals(r["fdatacenterid"], dc) && Equals(r["fkeyid"], key));
    }

    static string Last(HostSession host)
    {
        // Enumerable.Last throws when no message has been raised, so callers use this only after
        // an action that reports something.
        return host.Messages.Last().Text;
    }

    /// <summary>Opens a job's progress form from the permission form's button.</summary>
    static HostView OpenJob(HostSession host, string button, string scheme, string dataCenters)
    {
        // The scheme and data centres are set on the progress form that ClickButton makes current,
        // so both SetValue calls must follow the click. dataCenters is a comma-separated id list;
        // an empty string leaves no data centre chosen.
        host.OpenForm("Lang_FormPermission");
        host.ClickButton(button);
        host.SetValue("FSolution", scheme);
        host.SetValue("FDataCenterIds", dataCenters);
        return host.Current;
    }

    /// <summary>Holds an exclusive lock on a data centre's file: its readers wait, as on a busy database.</summary>
    static IDisposable Lock(string db)
    {
        // DBUtils.Open(string) is reached by reflection. In SQLite, "begin exclusive" blocks reads
        // from every other connection until the transaction ends. The open connection is returned
        // as the IDisposable, so disposing it at the end of the caller's using block closes it and
        // releases the lock.
        var con = (IDbConnection)typeof(DBUtils).GetMethod("Open", new[] { typeof(string) }).Invoke(null, new object[] { db });
        IDbCommand cmd = con.CreateCommand();
        cmd.CommandText = "begin exclusive";
        cmd.ExecuteNonQuery();
        return con;
    }

    [Fact]
    public void PermissionTreeGrantsTheLeavesOfTheTickedNodesPerDataCentreAndClearsAfterConfirm()
    {
        HostSession host = Start("Administrator");
        HostView form = host.OpenForm("Lang_FormPermission");
        host.SetValue("FUserId", "2");
        // The combo offers the data centres in the order DC1, DC2, LANG.
        Assert.Equal(new[] { "DC1", "DC2", "LANG" }, form.GetFieldEditor<ComboFieldEditor>("FDataCenterIds").ComboItems.Select(i => i.Value));
        // Expand level 1 would grant a whole database. The form refuses it with a message and
        // resets the field to null.
        host.SetValue("FExpandTo", "1");
        Assert.Equal("不允许对整个库进行授权!", Last(host));
        Assert.Null(form.Model.GetValue("FExpandTo"));
        host.SetValue("FExpandTo", "3");
        host.SetValue("FDataCenterIds", "DC1,DC2");
        // The eight rows come from expand level 3 applied across both chosen data centres.
        Assert.Equal(8, Rows(form).Count);
        // The SCM top-class row cannot be ticked. The host reports a Locked message instead of
        // setting the box.
        host.SetValue("FIsSelect", "true", RowOf(form, "DC1", "SCM"));
        Assert.Equal("Locked", host.Messages.Last().Kind);
        host.SetValue("FIsSelect", "true", RowOf(form, "DC1", "PUR"));
        host.SetValue("FIsSelect", "true", RowOf(form, "DC2", "STK"));
        // Authorising turns each ticked node into its leaf objects. PUR on DC1 yields three
        // objects and STK on DC2 yields one, as the sorted group_concat shows.
        host.ClickBarItem("tbAuthorize");
        Assert.Equal("授权成功!", Last(host));
        Assert.Equal("DC1 PUR_PurchaseOrder PUR,DC1 PUR_Requisition PUR,DC1 PUR_Secret PUR,DC2 STK_InStock STK",
            Scalar("LANG", "select group_concat(FDATACENTERID || ' ' || FOBJECTID || ' ' || FSUBSYSID) from (select * from T_LANG_FUNCPERMISSION where FUSERID = 2 order by FDATACENTERID, FOBJECTID)"));
        // A fresh translator session sees the granted DC1 PUR subsystem as a node of its menu
        // tree.
        Assert.Contains("subsysDC1_PUR", Json(OpenMenu(Start("translator")).GetControl<TreeView>("FSYSTEMTREEVIEW").RootNode));
        host.SetValue("FUserId", "3");
        // Changing the user reloads the ticks. For user 3 every box is false, and authorising then
        // raises a Warning that is answered No.
        Assert.All(Rows(form), r => Assert.Equal("False", Convert.ToString(r["fisselect"])));
        host.ClickBarItem("tbAuthorize");
        Assert.Equal("Warning", host.Messages.Last().Kind);
        host.Answer(MessageBoxResult.No);
        host.SetValue("FUserId", "2");

        // After both leaves are unticked and the Warning is confirmed with Yes, none of user 2's
        // grants remain, including the PUR objects that came from the one PUR tick.
        host.SetValue("FIsSelect", "false", RowOf(form, "DC1", "PUR"));
        host.SetValue("FIsSelect", "false", RowOf(form, "DC2", "STK"));
        host.ClickBarItem("tbAuthorize");
        Assert.Equal("Warning", host.Messages.Last().Kind);
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("执行成功!", Last(host));
        Assert.Equal("0", Scalar("LANG", "select count(*) from T_LANG_FUNCPERMISSION where FUSERID = 2"));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void SyncAddsTheChosenDataCentresMissingTopClassesAndSubsystemsWithTheirCount()
    {
        HostSession host = Start("Administrator");
        host.OpenForm("Lang_FormPermission");
        host.SetValue("FUserId", "2");
        host.SetValue("FDataCenterIds", "DC1,DC2");
        // Sync copies the top classes and subsystems of the chosen data centres into LANG after a
        // Yes confirmation. The first run reports 4 appended rows.
        host.ClickButton("FBtnSyncSystem");
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("同步完成, 共追加4条数据!", Last(host));
        // STK arrives in LANG under SCM with its 2052 name.
        Assert.Equal("库存管理", Scalar("LANG", "select l.FNAME from T_META_SUBSYSTEM s join T_META_SUBSYSTEM_L l on l.FID = s.FID where s.FID = 'STK' and s.FTOPCLASSID = 'SCM'"));
        // The repeat run reports 0 appended rows, so rows already in LANG are not added twice.
        host.ClickButton("FBtnSyncSystem");
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("同步完成, 共追加0条数据!", Last(host));
    }

    [Fact]
    public void PackageBuildRunsUntilEveryDataCentresBuildEndsAndCancelReachesTheBuilds()
    {
        // K1 is approved (C) with a translation, K2 is untranslated (A), and the metadata word is
        // at status B. The expected files contain K1 and the word but not K2.
        Sql("LANG", @"insert into t_bas_restexttran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FSUBSYSID,FRESFILEID) values
 (2052,1033,'保存成功','Saved','C','BOS','K1'),(2052,1033,'未译','','A','BOS','K2');
insert into t_bas_resmetadatawordstran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID) values (2052,1033,'FDate','日期','Date','B','STK_InStock');");
        HostSession host = Start("Administrator");
        HostView job = OpenJob(host, "FBtnUpdateViewIndexStatus", "1002", "DC2,LANG");
        string package = Path.Combine(Folder, "LangPackage");
        // While LANG is locked the build cannot finish. Close is refused with the wait message and
        // the form stays open, and Cancel is confirmed while the build is still running.
        using (Lock("LANG"))
        {
            host.ClickButton("FStart");
            host.Close();
            Assert.Equal("请等待线程结束!", Last(host));
            Assert.False(job.IsClosed);
            host.ClickButton("FCancel");
            host.Answer(MessageBoxResult.Yes);
        }
        // Once the lock is released the builds observe the cancel. The caption contains the
        // cancelled text and no .txt file remains under LangPackage.
        host.Wait();
        Assert.Contains("已取消", host.QueryProgress("FProgressBar").Caption);
        Assert.False(Directory.Exists(package) && Directory.GetFiles(package, "*.txt", SearchOption.AllDirectories).Any());

        host.ClickButton("FStart");
        host.Wait();
        var progress = host.QueryProgress("FProgressBar");
        Assert.Equal(100, progress.Value);
        // The caption joins each data centre's result with a semicolon. DC2 wrote two files,
        // ResourceFile/BOS.txt and MetaData/STK_InStock.txt, and LANG wrote one, its BOS.txt.
        Assert.Equal("业务中心二: 构建完成, 共2个文件; 翻译平台: 构建完成, 共1个文件", progress.Caption);
        Assert.False(job.GetControl("FProgressBar").Visible);
        Assert.False(job.GetControl("FCancel").Enabled);
        // Each package line holds the key, source and destination separated by tabs.
        Assert.Equal("K1\t保存成功\tSaved", File.ReadAllText(Path.Combine(package, "DC2", "1033", "ResourceFile", "BOS.txt")).Trim());
        Assert.True(File.Exists(Path.Combine(package, "LANG", "1033", "ResourceFile", "BOS.txt")));
        Assert.Equal("FDate\t日期\tDate", File.ReadAllText(Path.Combine(package, "DC2", "1033", "MetaData", "STK_InStock.txt")).Trim());
        // With the data-centre table renamed in mc, the next run fails. The test requires only
        // that the run ends without host errors and that Close then closes the form, so a failed
        // run must still release the form.
        Sql("mc", "alter table T_MC_DATACENTER rename to T_MC_GONE");
        host.ClickButton("FStart");
        host.Wait();
        Sql("mc", "alter table T_MC_GONE rename to T_MC_DATACENTER");
        host.Close();
        Assert.True(job.IsClosed);
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void BatchBuildFromTheSchemeBillRunsTheTickedStepsInOrderEachWithItsOwnBar()
    {
        Sql("LANG", @"insert into t_bas_restexttran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FSUBSYSID,FRESFILEID) values (2052,1033,'保存成功','Saved','C','BOS','K1');
insert into t_bas_resinitdataitemtran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FTABLEID,FFIELDID) values (2052,1033,'7','人民币','RMB','C',11,21);
insert into t_bas_resmetadatawordstran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID) values (2052,1033,'FDate','日期','Date','B','PUR_PurchaseOrder');
insert into t_bas_resxmldatawordstran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID,FMODELTYPEID) values (2052,1033,'Name','申请转订单','To order','C','CR_1',790);");
        HostSession host = Start("Administrator");
        // Opens scheme bill 1001, selects the first FDbEntity row and builds from it. The batch
        // form opens with that row's data centre, DC1, already chosen.
        host.OpenForm("BOS_LangTranSolution", null, 1001);
        host.ClickRow("FDbEntity", 0);
        host.ClickBarItem("tbCreateLangPkg", "FDbEntity");
        HostView batch = host.Current;
        Assert.Equal("DC1", batch.Model.GetValue("FDataCenterIds"));
        // Three of the four step boxes are ticked. The bar values line up with the boxes, so the
        // unticked FCheckBox2 leaves FProgressBar2 at 0.
        host.SetValue("FCheckBox", "true");
        host.SetValue("FCheckBox1", "true");
        host.SetValue("FCheckBox3", "true");
        host.ClickButton("FStart");
        host.Wait();
        string[] bars = { "FProgressBar", "FProgressBar1", "FProgressBar2", "FProgressBar3" };
        Assert.Equal(new[] { 100, 100, 0, 100 }, bars.Select(k => host.QueryProgress(k).Value));
        Assert.Equal("正在处理界面元数据100%....", host.QueryProgress("FProgressBar3").Caption);
        // The third space-separated token of each log line names the builder proxy, and the lines
        // follow the run order: init data, code resources, metadata.
        Assert.Equal(new[] { "PreInitDataBuilderProxy", "CodeResBuilderProxy", "MetaDataBuilderProxy" },
            File.ReadAllLines(Path.Combine(Folder, "Log", "LangPackage.log")).Select(l => l.Split(' ')[2]));
        string package = Path.Combine(Folder, "LangPackage", "DC1", "1033");
        // An init-data file is named by its table id and keys each line as field:entry. Table 11,
        // field 21 and entry 7 give 11.txt with the key 21:7.
        Assert.Equal("21:7\t人民币\tRMB", File.ReadAllText(Path.Combine(package, "InitData", "11.txt")).Trim());
        Assert.True(File.Exists(Path.Combine(package, "ResourceFile", "BOS.txt")));
        Assert.True(File.Exists(Path.Combine(package, "MetaData", "PUR_PurchaseOrder.txt")));
        // No InitData/XML folder is created, even though LANG holds an XML word for CR_1.
        Assert.False(Directory.Exists(Path.Combine(package, "InitData", "XML")));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void PresetDataSyncStopsOnCancelAndResetsTheBarAndButtonWhenDone()
    {
        // Two rows in 2052 carry FNAME and FDESC; the 1033 row has FNAME only, with a null FDESC.
        Sql("DC1", @"create table T_BD_CURRENCY_L (FPKID INTEGER PRIMARY KEY, FID INTEGER, FLOCALEID INTEGER, FNAME TEXT, FDESC TEXT);
insert into T_BD_CURRENCY_L(FID,FLOCALEID,FNAME,FDESC) values(1,2052,'人民币','本位币'),(2,2052,'美元','外币'),(1,1033,'RMB',null);");
        // Registers the table as id 11, with field 21 for FDESC and field 22 for FNAME.
        Sql("LANG", @"insert into t_bas_restable(FTABLEID,FTABLENAME,FSUBSYSID) values(11,'T_BD_CURRENCY_L','BD');
insert into t_bas_resfield(FID,FTABLEID,FFIELDNAME) values('11-21',11,'FDESC'),('11-22',11,'FNAME');");
        HostSession host = Start("Administrator");
        HostView job = OpenJob(host, "FBtnSysncPreInitDatas", "1001", "DC1");
        // The sync is cancelled while DC1 is locked. No FNAME value (field 22) reaches LANG, and
        // the bar is hidden again.
        using (Lock("DC1"))
        {
            host.ClickButton("FStart");
            host.ClickButton("FCancel");
            host.Answer(MessageBoxResult.Yes);
        }
        host.Wait();
        Assert.Equal("0", Scalar("LANG", "select count(*) from t_bas_resinitdataitem where FFIELDID = 22"));
        Assert.False(job.GetControl("FProgressBar").Visible);

        host.ClickButton("FStart");
        host.Wait();
        // The rows are sorted by field, then locale descending, then id. FDESC yields the two 2052
        // values and FNAME yields the two 2052 names and then RMB, giving five values from six
        // cells because the null FDESC is not stored.
        Assert.Equal("本位币,外币,人民币,美元,RMB", Scalar("LANG", "select group_concat(FVALUE) from (select FVALUE from t_bas_resinitdataitem order by FFIELDID, FLOCALEID desc, FID)"));
        Assert.Equal(100, host.QueryProgress("FProgressBar").Value);
        Assert.False(job.GetControl("FProgressBar").Visible);
        Assert.False(job.GetControl("FCancel").Enabled);
        host.Close();
        Assert.True(job.IsClosed);
        Assert.Empty(host.Errors);
    }

    /// <summary>Business objects of DC1 with their definitions, a second granted form and a zh-CN → zh-TW scheme with its character library.</summary>
    static void BusinessObjects()
    {
        // The convert-rule update builds each rule's JSON from its own FID and, through the
        // correlated subquery, its 2052 name, and gives every rule one element, P2. View V2
        // carries its form name only under 1033.
        Sql("DC1", @"update T_META_OBJECTTYPE set FKERNELXML = '{""Id"":""PUR_PurchaseOrder"",""Name"":{""2052"":""采购订单""},""Entities"":[{""Key"":""FBillHead"",""Kind"":""Header"",""Fields"":[{""Key"":""FBillNo"",""Name"":{""2052"":""单据编号""}},{""Key"":""FDate"",""Name"":{""2052"":""日期""}}]}]}' where FID = 'PUR_PurchaseOrder';
update T_META_OBJECTTYPE set FKERNELXML = '{""Id"":""SAL_Order"",""Name"":{""2052"":""销售订单""}}' where FID = 'SAL_Order';
update T_META_CONVERTRULE set FKERNELXML = '{""Id"":""'||FID||'"",""Name"":{""2052"":""'||(select FNAME from T_META_CONVERTRULE_L l where l.FID = T_META_CONVERTRULE.FID)||'""},""Controls"":[{""Key"":""P2"",""Kind"":""Element"",""Name"":{""2052"":""日期""}}]}';
update T_META_OBJECTTYPEVIEW set FKERNELXML = '{""Id"":""PUR_PurchaseOrder_V1"",""Name"":{""2052"":""采购订单视图""},""Entities"":[{""Key"":""FBillHead"",""Kind"":""Header"",""Fields"":[{""Key"":""FBillNo"",""Name"":{""2052"":""订单号""}}]}]}';
insert into T_META_OBJECTTYPEVIEW(FID,FDEPENDENCYOBJECTID,FKERNELXML) values('PUR_PurchaseOrder_V2','PUR_PurchaseOrder','{""Id"":""PUR_PurchaseOrder_V2"",""Name"":{""1033"":""PO view""},""Entities"":[{""Key"":""FBillHead"",""Kind"":""Header"",""Fields"":[{""Key"":""FBillNo"",""Name"":{""2052"":""单号""}}]}]}');");
        // Grants user 2 SAL_Order on DC1 and adds scheme 1004, 2052 to 3076, bound to DC1. The
        // character library covers exactly the seven characters found in the 2052 view texts.
        Sql("LANG", @"insert into T_LANG_FUNCPERMISSION(FUSERID,FDATACENTERID,FOBJECTID,FSUBSYSID) values(2,'DC1','SAL_Order','SAL');
insert into T_BAS_RESTEXTTRANFILTER(FID,FMASTERID,FNUMBER,FSOURCELOCALEID,FDESTLOCALEID,FDOCUMENTSTATUS) values(1004,1004,'S4',2052,3076,'C');
insert into t_bas_solutiondbid(FID,FDATACENTERID) values(1004,'DC1');
insert into T_BAS_CHARLIB(FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE) values(3076,'采','採'),(3076,'购','購'),(3076,'订','訂'),(3076,'单','單'),(3076,'视','視'),(3076,'图','圖'),(3076,'号','號');");
    }

    /// <summary>Runs a job on DC1 to its end: the bar reaches 100 and is hidden, Cancel is disabled again.</summary>
    static HostView Run(HostSession host, string button, string scheme = "1001")
    {
        HostView job = OpenJob(host, button, scheme, "DC1");
        host.ClickButton("FStart");
        // The bar, the Cancel button and the error list are read only after Wait, once the job has
        // ended.
        host.Wait();
        Assert.Equal(100, host.QueryProgress("FProgressBar").Value);
        Assert.False(job.GetControl("FProgressBar").Visible);
        Assert.False(job.GetControl("FCancel").Enabled);
        Assert.Empty(host.Errors);
        return job;
    }

    static string Words(string table, string objects)
    {
        // Each item is object:source:invalid-status, sorted by object and then FID. In LIKE an
        // underscore matches any single character, so a pattern such as "%_V_" matches any id
        // whose second-to-last character is V.
        return Scalar("LANG", "select group_concat(FOBJECTID || ':' || FSOURCEVALUE || ':' || FINVALIDESTATUS) from (select * from " + table + " where FOBJECTID like '" + objects + "' order by FOBJECTID, FID)");
    }

    [Fact]
    public void MetadataWordSyncAddsThePermittedFormsWordsAndCancelStopsItPartWay()
    {
        BusinessObjects();
        HostSession host = Start("Administrator");
        HostView job = OpenJob(host, "FBtnSysncWords", "1001", "DC1");
        // With DC1 locked, Close is refused while the sync runs, and Cancel is confirmed before
        // the lock is released.
        using (Lock("DC1"))
        {
            host.ClickButton("FStart");
            host.Close();
            Assert.Equal("请等待线程结束!", Last(host));
            host.ClickButton("FCancel");
            host.Answer(MessageBoxResult.Yes);
        }
        host.Wait();
        // The cancelled sync stops part way: the bar ends at 34 or below and no SAL_Order word has
        // been added.
        Assert.InRange(host.QueryProgress("FProgressBar").Value, 0, 34);
        Assert.Equal("", Words("t_bas_resmetadatawordstran", "SAL%"));
        // Closes the cancelled form so that Run can open a fresh one.
        host.Close();
        Run(host, "FBtnSysncWords");
        // The full run adds the purchase order's name and both of its field names, plus
        // SAL_Order's name, which user 2 was granted. Every new word starts at invalid status A.
        Assert.Equal("PUR_PurchaseOrder:采购订单:A,PUR_PurchaseOrder:单据编号:A,PUR_PurchaseOrder:日期:A,SAL_Order:销售订单:A", Words("t_bas_resmetadatawordstran", "%"));
    }

    [Fact]
    public void StatusJobRevalidatesPermittedFormsInvalidatesOthersAndRecomputesTheIndex()
    {
        BusinessObjects();
        // Seeds the form name as invalid (B), a field word as valid (A), and a word for OLD_Form,
        // which has no definition in DC1.
        Sql("LANG", @"insert into t_bas_resmetadatawordstran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FINVALIDESTATUS,FOBJECTID,FTYPENAME,FELEMENTKEY,FPROPERTYNAME) values
 (2052,1033,'1','采购订单','Purchase Order','B','PUR_PurchaseOrder','Form','PUR_PurchaseOrder','Name'),(2052,1033,'2','单据编号','','A','PUR_PurchaseOrder','Field','FBillNo','Name'),
 (2052,1033,'3','旧单','Old','A','OLD_Form','Form','OLD_Form','Name');");
        HostSession host = Start("Administrator");
        HostView failed = OpenJob(host, "FBtnUpdateIndexStatus", "1001", "DC1");
        // Renaming the mc table makes the first run fail. Cancel must still end up disabled.
        Sql("mc", "alter table T_MC_DATACENTER rename to T_MC_GONE");
        host.ClickButton("FStart");
        host.Wait();
        Sql("mc", "alter table T_MC_GONE rename to T_MC_DATACENTER");
        Assert.False(failed.GetControl("FCancel").Enabled);
        host.Close();
        Run(host, "FBtnUpdateIndexStatus");
        // On a successful run the purchase-order name becomes A again, OLD_Form's word becomes B,
        // and the index row for the purchase order gets FSTATUS 1.
        Assert.Equal("OLD_Form:旧单:B,PUR_PurchaseOrder:采购订单:A,PUR_PurchaseOrder:单据编号:A", Words("t_bas_resmetadatawordstran", "%"));
        Assert.Equal("1", Scalar("LANG", "select FSTATUS from t_bas_resmetadataindex where FOBJECTID = 'PUR_PurchaseOrder'"));
    }

    [Fact]
    public void TargetMetadataJobWritesTheStoredTranslationsIntoThePermittedForms()
    {
        BusinessObjects();
        // One translation is at status B and one at C; both are expected to reach DC1's metadata.
        Sql("LANG", @"insert into t_bas_resmetadatawordstran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID,FTYPENAME,FELEMENTKEY,FPROPERTYNAME) values
 (2052,1033,'1','单据编号','Bill No.','B','PUR_PurchaseOrder','Field','FBillNo','Name'),(2052,1033,'2','销售订单','Sales Order','C','SAL_Order','Form','SAL_Order','Name');");
        Run(Start("Administrator"), "FBtnUpdateTranMeta");
        Context dc = new Context { DBId = "DC1" };
        // The metadata is loaded back from DC1 through MetaDataServiceHelper, and the 1033 names
        // are read from the field and from the form.
        Assert.Equal("Bill No.", Kingdee.BOS.ServiceHelper.MetaDataServiceHelper.Load(dc, "PUR_PurchaseOrder").BusinessInfo.GetField("FBillNo").Name[1033]);
        Assert.Equal("Sales Order", Kingdee.BOS.ServiceHelper.MetaDataServiceHelper.Load(dc, "SAL_Order").Name[1033]);
    }

    [Fact]
    public void XmlWordSyncAddsTheWordsOfTheDataCentresXmlObjects()
    {
        BusinessObjects();
        Run(Start("Administrator"), "FBtnSysncXmlWords");
        // Both rules contribute their rule name and the name of element P2, taken from the JSON
        // that BusinessObjects built.
        Assert.Equal("CR_1:申请转订单:A,CR_1:日期:A,CR_2:订单转入库:A,CR_2:日期:A", Words("t_bas_resxmldatawordstran", "%"));
    }

    [Fact]
    public void TargetXmlJobWritesTheStoredTranslationsIntoTheXmlObjects()
    {
        BusinessObjects();
        Sql("LANG", @"insert into t_bas_resxmldatawordstran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID,FMODELTYPEID,FTYPENAME,FELEMENTKEY,FPROPERTYNAME) values
 (2052,1033,'1','日期','Date','B','CR_2',790,'Control','P2','Caption');");
        Run(Start("Administrator"), "FBtnUpdateTranXml");
        Assert.Contains("\"Name\":{\"2052\":\"日期\",\"1033\":\"Date\"}", Scalar("DC1", "select FKERNELXML from T_META_CONVERTRULE where FID = 'CR_2'"));
        // CR_1 has no stored translation, so its JSON gains no 1033 entry.
        Assert.DoesNotContain("1033", Scalar("DC1", "select FKERNELXML from T_META_CONVERTRULE where FID = 'CR_1'"));
    }

    [Fact]
    public void XmlStatusJobInvalidatesWordsOfGoneObjectsAndRecomputesTheIndex()
    {
        BusinessObjects();
        // The CR_1 word starts invalid (B), and CR_9 has no rule in DC1.
        Sql("LANG", @"insert into t_bas_resxmldatawordstran(FSOURCELOCALEID,FDESTLOCALEID,FSOURCEENTRYID,FSOURCEVALUE,FDESTVALUE,FINVALIDESTATUS,FOBJECTID,FMODELTYPEID,FTYPENAME,FELEMENTKEY,FPROPERTYNAME) values
 (2052,1033,'1','申请转订单','','B','CR_1',790,'Form','CR_1','Name'),(2052,1033,'2','已删规则','Gone','A','CR_9',790,'Form','CR_9','Name');");
        Run(Start("Administrator"), "FBtnUpdateXmlIndexStatus");
        // The job makes CR_1's word A and CR_9's word B, and the index row for CR_1 gets FSTATUS
        // 1.
        Assert.Equal("CR_1:申请转订单:A,CR_9:已删规则:B", Words("t_bas_resxmldatawordstran", "%"));
        Assert.Equal("1", Scalar("LANG", "select FSTATUS from t_bas_resxmldataindex where FOBJECTID = 'CR_1'"));
    }

    [Fact]
    public void ViewWordSyncAddsTheWordsOfTheDataCentresViews()
    {
        BusinessObjects();
        Run(Start("Administrator"), "FBtnSysncViewWords");
        // V2's form name exists only under 1033, so only its field name becomes a 2052 source
        // word.
        Assert.Equal("PUR_PurchaseOrder_V1:采购订单视图:A,PUR_PurchaseOrder_V1:订单号:A,PUR_PurchaseOrder_V2:单号:A", Words("t_bas_resmetadatawordstran", "%_V_"));
    }

    [Fact]
    public void ViewUpdateConvertsSimplifiedToTraditionalAndSavesAViewWithoutASourceName()
    {
        BusinessObjects();
        // Scheme 1004 converts each 2052 text one character at a time through T_BAS_CHARLIB and
        // stores the result under 3076, next to the 2052 text.
        Run(Start("Administrator"), "FBtnUpdateTranView", "1004");
        Assert.Equal("{\"Id\":\"PUR_PurchaseOrder_V1\",\"Name\":{\"2052\":\"采购订单视图\",\"3076\":\"採購訂單視圖\"},\"Entities\":[{\"Key\":\"FBillHead\",\"Kind\":\"Header\",\"Fields\":[{\"Key\":\"FBillNo\",\"Name\":{\"2052\":\"订单号\",\"3076\":\"訂單號\"}}]}]}",
            Scalar("DC1", "select FKERNELXML from T_META_OBJECTTYPEVIEW where FID = 'PUR_PurchaseOrder_V1'"));
        // V2 is saved with its field's 3076 text even though its form name has no 2052 source.
        Assert.Contains("\"3076\":\"單號\"", Scalar("DC1", "select FKERNELXML from T_META_OBJECTTYPEVIEW where FID = 'PUR_PurchaseOrder_V2'"));
    }

    [Fact]
    public void ChineseToEnglishOnlyJobsRefuseOtherSchemesAndEveryJobNeedsASchemeAndDataCentres()
    {
        Sql("LANG", @"insert into T_BAS_RESTEXTTRANFILTER(FID,FMASTERID,FNUMBER,FSOURCELOCALEID,FDESTLOCALEID,FDOCUMENTSTATUS) values(1004,1004,'S4',2052,3076,'C');
insert into t_bas_solutiondbid(FID,FDATACENTERID) values(1004,'DC1');");
        HostSession host = Start("Administrator");
        // The four sync jobs accept only a 2052 to 1033 scheme. On FStart each refuses scheme 1004
        // with its message, leaves the bar hidden, and still lets the form close.
        foreach (var job in new[] { new[] { "FBtnSysncWords", "同步新增词条功能仅对中译英方案有效!" }, new[] { "FBtnSysncPreInitDatas", "同步预插数据功能仅对中译英方案有效!" },
            new[] { "FBtnSysncXmlWords", "同步新增词条功能仅对中译英方案有效!" }, new[] { "FBtnSysncViewWords", "同步新增词条功能仅对中译英方案有效!" } })
        {
            HostView view = OpenJob(host, job[0], "1004", "DC1");
            host.ClickButton("FStart");
            Assert.Equal(job[1], Last(host));
            Assert.False(view.GetControl("FProgressBar").Visible);
            host.Close();
            Assert.True(view.IsClosed);
        }
        // With no data centre chosen, FStart asks for the data-centre list first.
        HostView update = OpenJob(host, "FBtnUpdateTranMeta", "1004", "");
        host.ClickButton("FStart");
        Assert.Equal("请选择数据库列表选项!", Last(host));
        // Scheme 0 triggers the scheme message while the data-centre list is still empty, so the
        // scheme check runs before the data-centre check.
        host.SetValue("FSolution", "0");
        host.ClickButton("FStart");
        Assert.Equal("请选择翻译方案选项!", Last(host));
        Assert.Empty(host.Errors);
    }
}
