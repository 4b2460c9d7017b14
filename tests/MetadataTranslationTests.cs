/*
 * Exercises the form, XML and view translation containers end to end. Each test opens an object
 * through the translation menu and acts on the word grid, the toolbar, the floating rendering, the
 * preview or the row editor. It then checks grid rows, messages, the metadata saved in DC1 and
 * index status rows in LANG. xUnit builds a new instance per test, so the constructor's seeding of
 * both databases runs before every test. Open, Rows and Words drive and read the container, while
 * Meta and Status read back what a save wrote.
 */
using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Host;
using Kingdee.BOS.Lang.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Xunit;

/// <summary>Form, XML and view translation containers opened from the translation menu, on business objects of data centre DC1.</summary>
public class MetadataTranslationTests : ConsoleTest
{
    /// <summary>
    /// Metadata id shared by form, XML and view containers, so tests find any container by it.
    /// </summary>
    const string Container = "BOS_LangFormTransContainer";

    public MetadataTranslationTests()
    {
        // FMASTERID = FID makes each scheme its own master. Word rows 2–4 are open (A) and 1 and 5
        // translated (B); row 5 targets 3076 and row 6 belongs to SAL_Order. The common bank holds
        // two entries for 日期 (Date and Day), and the domain bank holds 单据编号 for PUR and SCM.
        Sql("LANG", @"update T_BAS_RESTEXTTRANFILTER set FMASTERID = FID;
insert into T_BAS_SolutionSelect(FID,FBILLNO,FTRANSOLUTION,FTRANSLATOR,FENABLE) values(1,'SS1',1001,2,'1');
insert into T_SEC_PERMISSIONITEM(FITEMID,FNUMBER) values('LangTranSave','LangTranSave');
insert into T_SEC_FUNCPERMISSION(FROLEID,FOBJECTTYPEID,FPERMISSIONITEMID) values(10,'BOS_LangFormTransContainer','LangTranSave');
insert into T_LANG_FUNCPERMISSION(FUSERID,FDATACENTERID,FOBJECTID,FSUBSYSID,FENABLE) values(2,'DC1','PUR_OrderExt','PUR','1');
insert into t_bas_resmetadatawordstran(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID,FTYPENAME,FELEMENTKEY,FPROPERTYNAME) values
 (1,'1','1',2052,1033,'采购订单','Purchase Order','B','PUR_PurchaseOrder','Form','PUR_PurchaseOrder','Name'),
 (2,'2','2',2052,1033,'单据编号','','A','PUR_PurchaseOrder','Field','FBillNo','Name'),
 (3,'3','3',2052,1033,'日期','','A','PUR_PurchaseOrder','Field','FDate','Name'),
 (4,'4','4',2052,1033,'日期','','A','PUR_PurchaseOrder','Field','FEntryDate','Name'),
 (5,'5','5',2052,3076,'供应商','供應商','B','PUR_PurchaseOrder','Field','FSupplierId','Name'),
 (6,'6','6',2052,1033,'供应商','Supplier','B','SAL_Order','Field','FSupplierId','Name');
insert into t_bas_resxmldatawordstran(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FOBJECTID,FMODELTYPEID,FTYPENAME,FELEMENTKEY,FPROPERTYNAME) values
 (1,'1','1',2052,1033,'订单转入库','','A','CR_2',790,'Form','CR_2','Name'), (2,'2','2',2052,1033,'日期','','A','CR_2',790,'Control','P2','Caption');
insert into t_bas_rescommonwords(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS) values
 (1,'CW1','S1',2052,1033,'日期','Date','C','A'), (2,'CW2','S2',2052,1033,'日期','Day','C','A');
insert into t_bas_resdomainwords(FID,FBILLNO,FSOURCEENTRYID,FSOURCELOCALEID,FDESTLOCALEID,FSOURCEVALUE,FDESTVALUE,FDOCUMENTSTATUS,FINVALIDESTATUS,FSUBSYSID,FTOPCLASSID) values
 (1,'DW1','D1',2052,1033,'单据编号','Order No','C','A','PUR','SCM');");
        // Doubled quotes are the verbatim-string escape, so the stored JSON has plain quotes.
        // FBillNo has only a 2052 name and a 2052 Left of 10, and FEntryDate repeats the source
        // text 日期. tbNew already has the 1033 name New and tbAudit is hidden. PUR_OrderExt's base
        // is PUR_PurchaseOrder and CR_2's base is CR_1.
        Sql("DC1", @"update T_META_OBJECTTYPE set FKERNELXML = '{""Id"":""PUR_PurchaseOrder"",""Name"":{""2052"":""采购订单"",""1033"":""Purchase Order""},""PlugIns"":[""Biz.PurchaseOrderEdit,Biz""],
 ""Entities"":[{""Key"":""FBillHead"",""Kind"":""Header"",""Fields"":[{""Key"":""FBillNo"",""Name"":{""2052"":""单据编号""},""MustInput"":1,""Left"":{""2052"":""10""}},{""Key"":""FDate"",""Name"":{""2052"":""日期""}},{""Key"":""FSupplierId"",""Name"":{""2052"":""供应商""}}]},
  {""Key"":""FEntry"",""Kind"":""Entry"",""Name"":{""2052"":""明细""},""Fields"":[{""Key"":""FEntryDate"",""Name"":{""2052"":""日期""}}]}],
 ""Controls"":[{""Key"":""tbNew"",""Kind"":""BarItem"",""Name"":{""2052"":""新增"",""1033"":""New""}},{""Key"":""tbAudit"",""Kind"":""BarItem"",""Name"":{""2052"":""审核""},""Visible"":0}]}' where FID = 'PUR_PurchaseOrder';
insert into T_META_OBJECTTYPE(FID,FMODELTYPEID,FSUBSYSID,FBASEOBJECTID,FKERNELXML) values('PUR_OrderExt',100,'PUR','PUR_PurchaseOrder','{""Id"":""PUR_OrderExt"",""Name"":{""2052"":""采购订单扩展""}}');
insert into T_META_OBJECTTYPE_L(FID,FLOCALEID,FNAME) values('PUR_OrderExt',2052,'采购订单扩展');
update T_META_CONVERTRULE set FKERNELXML = '{""Id"":""CR_1"",""Name"":{""2052"":""申请转订单""}}' where FID = 'CR_1';
update T_META_CONVERTRULE set FBASEOBJECTID = 'CR_1', FKERNELXML = '{""Id"":""CR_2"",""Name"":{""2052"":""订单转入库""},""Controls"":[{""Key"":""P2"",""Kind"":""Element"",""Name"":{""2052"":""日期""}}]}' where FID = 'CR_2';
update T_META_OBJECTTYPEVIEW set FKERNELXML = '{""Id"":""PUR_PurchaseOrder_V1"",""Name"":{""2052"":""采购订单视图""},""Entities"":[{""Key"":""FBillHead"",""Kind"":""Header"",""Fields"":[{""Key"":""FBillNo"",""Name"":{""2052"":""订单号""}}]}]}';");
    }

    /// <summary>Opens an object listed under a node of the translation menu; returns its container.</summary>
    static HostView Open(HostSession host, string node, string id)
    {
        // Opens the menu, clicks the node and the list item, then activates the newest container
        // and returns it, so later SetValue and ClickBarItem calls act on it.
        OpenMenu(host);
        host.ClickTreeNode("FSYSTEMTREEVIEW", node);
        host.ClickListItem("FListView", id);
        return host.Activate(host.Views.Last(v => v.Metadata.Id == Container).PageId);
    }

    static DynamicObjectCollection Rows(HostView container)
    {
        // The container's word grid; each row exposes SourceValue, DestValue and Id.
        return (DynamicObjectCollection)container.Model.DataObject["FWordList"];
    }

    static string Words(HostView container)
    {
        // Joins rows as source=dest in grid order, so an untranslated row reads 日期= and row order
        // is part of every comparison.
        return string.Join(",", Rows(container).Select(r => r["SourceValue"] + "=" + r["DestValue"]));
    }

    static FormMetadata Meta(string id)
    {
        // Reads metadata back from DC1 through a new context, which is how tests see what a save
        // wrote.
        return MetaDataServiceHelper.Load(new Context { DBId = "DC1" }, id);
    }

    static object Status(string table, string id)
    {
        // FSTATUS of the object's row in an index table in LANG; tests compare it with longs 1 and
        // 2.
        return DBUtils.ExecuteScalar(new Context { DBId = "LANG" }, "select FSTATUS from " + table + " where FOBJECTID = '" + id + "'");
    }

    static bool Said(HostSession host, string text)
    {
        // Matches by substring over every message so far, so one posted by an earlier step also
        // counts.
        return host.Messages.Any(m => m.Text.Contains(text));
    }

    [Fact]
    public void FormContainerOpensOnTheFormsWordsWithNewOnesOnTopAndAFloatingSourceRendering()
    {
        HostSession host = Start("translator");
        HostView container = Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // FSupplierId has no 1033 word row, so it comes first with an empty translation and Id 0.
        // Rows 1–4 follow; row 5 (3076) and row 6 (SAL_Order) are left out.
        Assert.Equal("供应商=,采购订单=Purchase Order,单据编号=,日期=,日期=", Words(container));
        // A new row's Id may be null or 0; the ?? lets either pass.
        Assert.Equal(0, Convert.ToInt32(Rows(container)[0]["Id"] ?? 0));
        Assert.Equal("采购订单-翻译", container.GetFormTitle().ToString());
        // Opening reports words not yet synced, and tbBuildWords is visible to fetch them.
        Assert.True(Said(host, "库版本发生变化存在新增未同步的词条"));
        Assert.True(container.GetBarItem("", "tbBuildWords").Visible);
        // The floating rendering is the purchase order itself, parented to the container, with
        // TranslatableFormEditPlugIn as its only plug-in in place of the kernel's
        // Biz.PurchaseOrderEdit.
        HostView floating = host.Views.Single(v => v.Metadata.Id == "PUR_PurchaseOrder");
        Assert.Same(container, floating.Parent);
        Assert.Equal("采购订单", floating.GetFormTitle().ToString());
        Assert.IsType<TranslatableFormEditPlugIn>(floating.PlugIns.Single());
        // Refresh must reuse the floating view rather than open a second PUR_PurchaseOrder view.
        host.ClickBarItem("tbRefresh");
        Assert.Single(host.Views, v => v.Metadata.Id == "PUR_PurchaseOrder");
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void EditingATranslationFollowsSameTextRowsAndSavingWritesTheFormsMetadataAndStatus()
    {
        // Row 1 gets a new text Receipt but FINVALIDESTATUS 'B'; the form's 1033 name stays
        // Purchase Order after saving.
        Sql("LANG", "update t_bas_resmetadatawordstran set FDESTVALUE = 'Receipt', FINVALIDESTATUS = 'B' where FID = 1");
        HostSession host = Start("translator");
        HostView container = Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // Row 3 is the head's 日期. Setting it also fills row 4, the entry's 日期, and the save writes
        // both fields' 1033 names.
        host.SetValue("FDestValue", "Date", 3);
        Assert.Equal("Date", Rows(container)[4]["DestValue"]);
        host.ClickBarItem("tbSave");
        FormMetadata meta = Meta("PUR_PurchaseOrder");
        Assert.Equal("Date", meta.BusinessInfo.GetField("FDate").Name[1033]);
        Assert.Equal("Date", meta.BusinessInfo.GetField("FEntryDate").Name[1033]);
        // Row 5's 3076 translation reaches the metadata although the grid shows only 1033 rows,
        // while untranslated FBillNo keeps a null 1033 name.
        Assert.Equal("供應商", meta.BusinessInfo.GetField("FSupplierId").Name[3076]);
        Assert.Null(meta.BusinessInfo.GetField("FBillNo").Name[1033]);
        Assert.Equal("Purchase Order", meta.Name[1033]);
        // The first save leaves index status 1 with rows still open. After filling 单据编号 and 供应商
        // the second save reads 2.
        Assert.Equal(1L, Status("t_bas_resmetadataindex", "PUR_PurchaseOrder"));
        host.SetValue("FDestValue", "Bill No", 2);
        host.SetValue("FDestValue", "Supplier", 0);
        host.ClickBarItem("tbSave");
        Assert.Equal(2L, Status("t_bas_resmetadataindex", "PUR_PurchaseOrder"));
        Assert.Equal("Supplier", Meta("PUR_PurchaseOrder").BusinessInfo.GetField("FSupplierId").Name[1033]);

        // Standard error is captured while a DC1 trigger fails every update of T_META_OBJECTTYPE.
        // The failed save must log AfterBarItemClick, and stderr is then restored to an
        // auto-flushing writer on the real stream.
        var log = new StringWriter();
        Console.SetError(log);
        host.SetValue("FDestValue", "Order No", 2);
        Sql("DC1", "create trigger t_lock before update on T_META_OBJECTTYPE begin select raise(fail, 'locked'); end");
        host.ClickBarItem("tbSave");
        Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
        Assert.Contains("AfterBarItemClick", log.ToString());
    }

    [Fact]
    public void FetchingNewWordsStoresTheFormsUnsyncedTexts()
    {
        HostSession host = Start("translator");
        HostView container = Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // Fetching asks for confirmation; Yes adds the entry name 明细 and the toolbar items 新增=New
        // and 审核 to the grid. tbNew is stored as a B row whose FID equals FSOURCEENTRYID.
        host.ClickBarItem("tbBuildWords");
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("供应商=,采购订单=Purchase Order,明细=,单据编号=,日期=,日期=,新增=New,审核=", Words(container));
        Assert.Equal(1L, DBUtils.ExecuteScalar(new Context { DBId = "LANG" }, "select count(*) from t_bas_resmetadatawordstran where FELEMENTKEY = 'tbNew' and FDESTVALUE = 'New' and FDOCUMENTSTATUS = 'B' and FID = FSOURCEENTRYID"));
    }

    [Fact]
    public void BankAndIdenticalTextFillsTranslateOpenRowsAndRerunsKeepThem()
    {
        HostSession host = Start("translator");
        HostView container = Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // The common-bank fill runs twice and the second run reports no matching word, so
        // rerunning keeps what the first filled. The domain bank then gives Order No, and syncing
        // from identical texts gives 供应商 the Supplier of the SAL_Order row.
        host.ClickBarItem("tbFromCWB");
        host.ClickBarItem("tbFromCWB");
        Assert.True(Said(host, "公共词库中无匹配词条"));
        host.ClickBarItem("tbFromDWB");
        host.ClickBarItem("tbSyncFromTrans");
        Assert.Equal("采购订单=Purchase Order,单据编号=Order No,日期=Date,供应商=Supplier,日期=Date", Words(container));
        // No tbSave was clicked, yet the fills already wrote these names to the metadata.
        FormMetadata meta = Meta("PUR_PurchaseOrder");
        Assert.Equal("Order No", meta.BusinessInfo.GetField("FBillNo").Name[1033]);
        Assert.Equal("Date", meta.BusinessInfo.GetField("FEntryDate").Name[1033]);
        Assert.Equal("Supplier", meta.BusinessInfo.GetField("FSupplierId").Name[1033]);
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void SelectedRowsGoToTheBanksAndExportWritesTheTargetLocalesMetadataFiles()
    {
        HostSession host = Start("translator");
        Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // Row 1 is 采购订单=Purchase Order. Both bank buttons copy it: once to the common bank, once
        // to the domain bank with PUR and SCM.
        host.SelectRows("FWordList", 1);
        host.ClickBarItem("tbCWB");
        host.ClickBarItem("tbDWB");
        var lang = new Context { DBId = "LANG" };
        Assert.Equal(1L, DBUtils.ExecuteScalar(lang, "select count(*) from t_bas_rescommonwords where FSOURCEVALUE = '采购订单' and FDESTVALUE = 'Purchase Order'"));
        Assert.Equal(1L, DBUtils.ExecuteScalar(lang, "select count(*) from t_bas_resdomainwords where FSOURCEVALUE = '采购订单' and FSUBSYSID = 'PUR' and FTOPCLASSID = 'SCM'"));
        // Export writes one .dymx file per target locale, 1033 and 3076, the latter from row 5.
        // The last 27 characters are the file name (17 + 5 + 5), and after sorting the 1033 file
        // comes first.
        host.ClickBarItem("tbExportMultiData");
        Assert.True(Said(host, "资源已经成功生成"));
        // The path is written with a backslash, which Mono maps to a folder under MONO_IOMAP.
        string[] files = Directory.GetFiles(Folder, "*.dymx", SearchOption.AllDirectories).OrderBy(f => f).ToArray();
        Assert.Equal(new[] { "PUR_PurchaseOrder.1033.dymx", "PUR_PurchaseOrder.3076.dymx" }, files.Select(f => f.Substring(f.Length - 27)));
        Assert.Contains("<Text Type=\"Form\" Key=\"PUR_PurchaseOrder\" Property=\"Name\">Purchase Order</Text>", File.ReadAllText(files[0]));
    }

    [Fact]
    public void PreviewShowsTheTargetLocaleWithItsFunctionsDisabledAndSavesItsLayout()
    {
        HostSession host = Start("translator");
        HostView container = Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // The preview opens in 1033 as a child of the container, with FBillNo's mustinput forced
        // false and hidden tbAudit shown. Its tbSave raises no error, and a typed FDate is not
        // kept.
        host.ClickBarItem("tbPreview");
        HostView preview = host.Current;
        Assert.Equal("Purchase Order", preview.GetFormTitle().ToString());
        Assert.Same(container, preview.Parent);
        Assert.Equal(false, preview.GetControl("FBillNo").CustomProperties["mustinput"]);
        Assert.True(preview.GetBarItem("", "tbAudit").Visible);
        host.ClickBarItem("tbSave");
        host.SetValue("FDate", "x");
        Assert.Null(preview.Model.GetValue("FDate"));
        // SaveLayout stores x and w as FBillNo's 1033 Left and Width, keeps the 2052 Left of 10,
        // and leaves the metadata with a version.
        host.ClickContextMenu("SaveLayout", "[{\"k\":\"FBillNo\",\"x\":\"30\",\"w\":\"120\"}]");
        Assert.True(Said(host, "保存布局成功"));
        FormMetadata meta = Meta("PUR_PurchaseOrder");
        var layout = meta.GetLayoutInfo().GetControlAppearance("FBillNo");
        Assert.Equal("30", layout.Left[1033]);
        Assert.Equal("10", layout.Left[2052]);
        Assert.Equal("120", layout.Width[1033]);
        Assert.False(string.IsNullOrEmpty(meta.Version));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void LayoutOfAChineseTargetIsRefused()
    {
        // Adds scheme 1009 with target 2052 and points the translator's selection at it. Saving
        // the preview layout is then refused and the 2052 Left stays 10.
        Sql("LANG", @"insert into T_BAS_RESTEXTTRANFILTER(FID,FMASTERID,FNUMBER,FSOURCELOCALEID,FDESTLOCALEID,FDOCUMENTSTATUS) values(1009,1009,'S9',1033,2052,'C');
update T_BAS_SolutionSelect set FTRANSOLUTION = 1009;");
        HostSession host = Start("translator");
        Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        host.ClickBarItem("tbPreview");
        host.ClickContextMenu("SaveLayout", "[{\"k\":\"FBillNo\",\"x\":\"30\"}]");
        Assert.True(Said(host, "不允许更新源语言为简体中文的布局"));
        Assert.Equal("10", Meta("PUR_PurchaseOrder").GetLayoutInfo().GetControlAppearance("FBillNo").Left[2052]);
    }

    [Fact]
    public void BaseObjectButtonOpensTheBaseObjectsContainerOfTheSameKind()
    {
        HostSession host = Start("translator");
        HostView ext = Open(host, "subsysDC1_PUR", "PUR_OrderExt");
        // On PUR_OrderExt the button opens a second form container for PUR_PurchaseOrder; on that
        // container, which has no base, it only reports so. For rule CR_2 it opens CR_1 in an XML
        // container titled with the data centre name.
        host.ClickBarItem("tbTransBaseObj");
        HostView baseForm = host.Views.Last(v => v.Metadata.Id == Container);
        Assert.NotSame(ext, baseForm);
        Assert.Equal("PUR_PurchaseOrder", baseForm.OpenParameter.GetCustomParameter("TransTargetFormID"));
        host.Activate(baseForm.PageId);
        host.ClickBarItem("tbTransBaseObj");
        Assert.True(Said(host, "没有基对象"));

        HostView rule = Open(host, "DC1_790", "CR_2");
        host.ClickBarItem("tbTransBaseObj");
        HostView baseRule = host.Current;
        Assert.NotSame(rule, baseRule);
        Assert.Equal("CR_1", baseRule.OpenParameter.GetCustomParameter("TransTargetFormID"));
        Assert.IsType<XmlTransContainer>(baseRule.PlugIns.Single());
        Assert.Equal("申请转订单-业务中心一", baseRule.GetFormTitle().ToString());
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void RowEditorOpensEditableAndItsSaveReachesTheFormsMetadata()
    {
        HostSession host = Start("translator");
        Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // Clicking row 2 (单据编号) with the flag set opens the row editor BOS_LangFormTransBill. Its
        // save writes FBillNo's 1033 name and must post no Locked message.
        host.ClickRow("FWordList", 2, true);
        HostView editor = host.Current;
        Assert.Equal("BOS_LangFormTransBill", editor.Metadata.Id);
        host.SetValue("FDestValue", "BillNo");
        host.ClickBarItem("tbSave");
        Assert.Equal("BillNo", Meta("PUR_PurchaseOrder").BusinessInfo.GetField("FBillNo").Name[1033]);
        Assert.DoesNotContain(host.Messages, m => m.Kind == "Locked");
    }

    [Fact]
    public void XmlContainerTranslatesAnXmlObjectFromTheGridBankAndRowEditor()
    {
        HostSession host = Start("translator");
        // The XML container's title adds the data centre name, and its grid shows CR_2's two
        // seeded rows. The common-bank fill writes Date to control P2's 1033 caption at once; the
        // row editor's save sets the 1033 name and brings the index status to 2.
        HostView container = Open(host, "DC1_790", "CR_2");
        Assert.Equal("订单转入库-业务中心一", container.GetFormTitle().ToString());
        Assert.Equal("订单转入库=,日期=", Words(container));
        host.ClickBarItem("tbFromCWB");
        Assert.Equal("Date", Meta("CR_2").GetLayoutInfo().GetControlAppearance("P2").Caption[1033]);
        host.ClickRow("FWordList", 0, true);
        host.SetValue("FDestValue", "OrderToStock");
        host.ClickBarItem("tbSave");
        Assert.Equal("OrderToStock", Meta("CR_2").Name[1033]);
        Assert.Equal(2L, Status("t_bas_resxmldataindex", "CR_2"));
    }

    [Fact]
    public void ViewContainerTranslatesTheViewAfterFetchingItsWords()
    {
        HostSession host = Start("translator");
        // A view starts with no rows, and fetching builds them from the view's kernel JSON. The
        // save writes only the view's metadata, so the base form's FBillNo keeps a null 1033 name,
        // and the preview shows OrderNo.
        HostView container = Open(host, "DC1_viewtransaltenode", "PUR_PurchaseOrder_V1");
        Assert.Empty(Rows(container));
        host.ClickBarItem("tbBuildWords");
        host.Answer(MessageBoxResult.Yes);
        Assert.Equal("采购订单视图=,订单号=", Words(container));
        host.SetValue("FDestValue", "OrderNo", 1);
        host.ClickBarItem("tbSave");
        Assert.Equal("OrderNo", Meta("PUR_PurchaseOrder_V1").BusinessInfo.GetField("FBillNo").Name[1033]);
        Assert.Null(Meta("PUR_PurchaseOrder").BusinessInfo.GetField("FBillNo").Name[1033]);
        host.ClickBarItem("tbPreview");
        Assert.Equal("OrderNo", host.Current.GetControl("FBillNo").Text);
    }

    [Fact]
    public void ContentsTreeListsASubsystemsCustomerFormsAndOpensTheirContainer()
    {
        // Registers function DF9 for the contents form and two customer forms. CUS_Visit has
        // kernel JSON in UISUB and CUS_Other has none in INITSUB; only CUS_Visit is expected in
        // UISUB's list, shown as name-[id].
        Sql("LANG", @"insert into T_META_CONSOLEDETAIL(FDETAILFUNCID,FNUMBER,FOBJECTID,FSUBFUNCID,FSTATUS) values('DF9','UI','BOS_LangFormTransContents','SF2','1');
insert into T_META_OBJECTTYPE(FID,FMODELTYPEID,FSUBSYSID,FKERNELXML) values('BOS_LangFormTransContents',400,'BF8EBD40-91BE-455B-B881-1A5C51EA84D6',null),
 ('CUS_Visit',100,'UISUB','{""Id"":""CUS_Visit"",""Name"":{""2052"":""客户拜访""}}'), ('CUS_Other',100,'INITSUB',null);
insert into T_META_OBJECTTYPE_L(FID,FLOCALEID,FNAME) values('CUS_Visit',2052,'客户拜访');");
        HostSession host = Start("translator");
        OpenMenu(host);
        host.ClickTreeNode("FSYSTEMTREEVIEW", "BF8EBD40-91BE-455B-B881-1A5C51EA84D6");
        host.ClickListItem("FListView", "DF9");
        HostView contents = host.Current;
        Assert.Equal("BOS_LangFormTransContents", contents.Metadata.Id);
        var tree = contents.GetControl<Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel.TreeView>("FTreeView");
        // Subsystems sit under top nodes whose id is "_top" followed by a class id.
        Assert.Contains(tree.RootNode.children, n => n.id == "_top2a27bf412be6447780e77392bdd27b05" && n.children.Any(c => c.id == "UISUB"));
        host.ClickTreeNode("FTreeView", "UISUB");
        string list = Json(contents.GetControl("FListView").Value);
        Assert.Contains("客户拜访-[CUS_Visit]", list);
        Assert.DoesNotContain("CUS_Other", list);
        host.ClickListItem("FListView", "CUS_Visit");
        HostView container = host.Views.Last(v => v.Metadata.Id == Container);
        Assert.Equal("客户拜访-翻译", container.GetFormTitle().ToString());
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void TypingOverACaptionOfTheFloatingFormTranslatesItsRowsAndMenuClicksOpenTheCaptionForm()
    {
        HostSession host = Start("translator");
        HostView container = Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        host.ClickBarItem("tbBuildWords");
        host.Answer(MessageBoxResult.Yes);
        // Typing Date over FDate on the floating form sets both 日期 grid rows and leaves the form's
        // own value null. Clicking its tbNew opens BOS_LangFormMenuTran prefilled with New, and OK
        // writes Add back to the 新增 row.
        HostView floating = host.Activate(host.Views.Single(v => v.Metadata.Id == "PUR_PurchaseOrder").PageId);
        host.SetValue("FDate", "Date");
        Assert.Equal("Date,Date", string.Join(",", Rows(container).Where(r => "日期".Equals(r["SourceValue"])).Select(r => r["DestValue"])));
        Assert.Null(floating.Model.GetValue("FDate"));
        host.ClickBarItem("tbNew");
        HostView menuForm = host.Current;
        Assert.Equal("BOS_LangFormMenuTran", menuForm.Metadata.Id);
        Assert.Equal("New", menuForm.Model.GetValue("FDestValue"));
        host.SetValue("FDestValue", "Add");
        host.ClickButton("FBtnOK");
        Assert.Equal("Add", Rows(container).Single(r => "新增".Equals(r["SourceValue"]))["DestValue"]);
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void AFilteredGridOfTranslatedRowsLeavesAPartlyTranslatedFormTranslating()
    {
        HostSession host = Start("translator");
        Open(host, "subsysDC1_PUR", "PUR_PurchaseOrder");
        // Filtering on the source text 采购 leaves only the translated row. The index status must
        // still read 1 for a form that has open rows outside the filter.
        host.ClickBarItem("tbFilter");
        host.SetValue("FFilterField", "FSourceValue");
        host.SetValue("FFilterValue", "采购");
        host.ClickButton("FBtnOK");
        Assert.Equal("采购订单=Purchase Order", Words(host.Current));
        Assert.Equal(1L, Status("t_bas_resmetadataindex", "PUR_PurchaseOrder"));
    }
}
