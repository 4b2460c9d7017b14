/*
 * Drives the translation console through a hosted session and checks what it shows or opens for
 * different users. The areas covered are the home page, the system menu tree and its object list,
 * the search box, the designer login dialog and the info panel. Each test that changes data runs
 * Sql before Start, then reads controls back as JSON text or tree node ids and compares them with
 * fixed expectations. NodeIds and List turn the tree and the list control into comparable values.
 * OpenLoginDialog is the shared way into the dialog for the two login tests.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Host;
using Kingdee.BOS.Lang.PlugIn.MainConsole;
using Xunit;

public class MainConsoleTests : ConsoleTest
{
    /// <summary>
    /// Key of the menu's tree control; every menu test reads its nodes and clicks them through this
    /// key, both on the menu page and on the info panel's copy.
    /// </summary>
    const string Tree = "FSYSTEMTREEVIEW";
    /// <summary>
    /// Node id that, prefixed with a data centre id and an underscore, is expected as the default
    /// selected node of a translator's menu.
    /// </summary>
    const string UiNode = "2a27bf412be6447780e77392bdd27b05";

    /// <summary>
    /// Flattens a tree in pre-order: the node's own id first, then each child's subtree in child
    /// order. A root with children A(A1) and B yields [root, A, A1, B], so Contains checks cover
    /// every depth.
    /// </summary>
    static List<string> NodeIds(TreeNode node)
    {
        return new[] { node.id }.Concat(node.children.SelectMany(NodeIds)).ToList();
    }

    /// <summary>
    /// Serializes FListView's value with the base Json helper so tests can search for fragments of
    /// listed items as text; an empty list compares as "[]".
    /// </summary>
    static string List(HostView menu)
    {
        return Json(menu.GetControl("FListView").Value);
    }

    [Fact]
    public void HomePageLoadsTheOrganisationsAuditedSchemesAndSelectsTheFirst()
    {
        HostSession host = Start("translator");
        HostView home = host.GetView("MainPage");
        Control button = home.GetControl("FBtnOrg");
        Assert.Equal("中英方案", button.Text);
        // The button menu holds one key and text pair per scheme, here 1001 and 1002. The first
        // scheme also becomes the caption and the page's TranSolutionID.
        Assert.Equal("[{\"key\":\"1001\",\"text\":\"中英方案\"},{\"key\":\"1002\",\"text\":\"中英方案二\"}]", Json(button.CustomProperties["menu"]));
        Assert.Equal("1001", home.OpenParameter.GetCustomParameter("TranSolutionID"));
        // DestLocaleId is an int on the home page, while the container later receives it as the
        // string "1033". The session context's UseLanguageIds must include it too.
        Assert.Equal(1033, home.OpenParameter.GetCustomParameter("DestLocaleId"));
        Assert.Contains(1033, host.Context.UseLanguageIds);
    }

    [Fact]
    public void HomePageWithoutSchemeSaysSo()
    {
        // Setting FFORBIDSTATUS to 'B' on every scheme row leaves no usable scheme. The caption
        // must then say so, TranSolutionID stays null, and clicking the button must raise no
        // error.
        Sql("LANG", "update T_BAS_RESTEXTTRANFILTER set FFORBIDSTATUS = 'B'");
        HostSession host = Start("translator");
        Assert.Equal("无翻译方案", host.GetView("MainPage").GetControl("FBtnOrg").Text);
        Assert.Null(host.GetView("MainPage").OpenParameter.GetCustomParameter("TranSolutionID"));
        host.ClickButton("FBtnOrg");
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void SwitchingSchemeRebuildsTheMenuTreeAndRoutesTheNewDataCentresNodes()
    {
        // CR_9 exists only in DC2, so it can appear in the list only after the menu has been
        // rebuilt for the second scheme.
        Sql("DC2", "insert into T_META_CONVERTRULE(FID) values('CR_9'); insert into T_META_CONVERTRULE_L(FID,FLOCALEID,FNAME) values('CR_9',2052,'二号规则');");
        HostSession host = Start("translator");
        HostView menu = OpenMenu(host);
        // The scheme button lives on MainPage, so that page is activated first; the "1002"
        // argument picks the second entry of the button's menu.
        host.Activate("MainPage");
        host.ClickButton("FBtnOrg", "1002");
        Assert.Equal("中英方案二", host.GetView("MainPage").GetControl("FBtnOrg").Text);
        List<string> ids = NodeIds(menu.GetControl<TreeView>(Tree).RootNode);
        Assert.Contains("DC2_790", ids);
        // DC1 must be gone, so switching replaces the tree rather than adding a branch to it.
        Assert.DoesNotContain("DC1", ids);
        // The info panel holds its own menu view, which must be rebuilt for the new scheme as
        // well.
        HostView panelMenu = host.GetView("InfoPanel_INFOITEM1");
        Assert.Equal("InfoPanel", panelMenu.Parent.PageId);
        Assert.Contains("DC2_790", NodeIds(panelMenu.GetControl<TreeView>(Tree).RootNode));
        // The scheme click left MainPage active, so the menu is re-activated before clicking its
        // tree.
        host.Activate(menu.PageId);
        host.ClickTreeNode(Tree, "DC2_790");
        Assert.Contains("CR_9", List(menu));
    }

    [Fact]
    public void MenuTreeOfATranslatorHasReportsWordBanksBuildOnlineAndThePermittedDataCentreBranches()
    {
        HostSession host = Start("translator");
        TreeView tree = OpenMenu(host).GetControl<TreeView>(Tree);
        // The whole root sequence is compared, so order matters: BuildOnLine, two fixed nodes,
        // then the permitted data centre.
        Assert.Equal(new[] { "BuildOnLine", "f46cb8de277648579f17157b141a9311", "d20c7c94c8a4bce166f7aef2bff61c91", "DC1" }, tree.RootNode.children.Select(n => n.id));
        List<string> ids = NodeIds(tree.RootNode);
        // Subsystems are filtered per user: PUR is permitted in DC1 and SAL is not.
        Assert.Contains("subsysDC1_PUR", ids);
        Assert.DoesNotContain("subsysDC1_SAL", ids);
        Assert.Contains("DC1_viewtransaltenode", ids);
        Assert.Equal("DC1_" + UiNode, tree.SelectedNodeId);
    }

    [Fact]
    public void MenuOfAnAdminHoldsOnlyTheTranslationCentreAndListsItsFunctions()
    {
        // Adds subsystem SysSetting under the admin's only top node, with function SF9 and detail
        // DF9. Clicking that subsystem must still list nothing.
        Sql("LANG", @"insert into T_META_SUBSYSTEM(FID,FTOPCLASSID,FSEQ) values('SysSetting','197ed8d5267447d18a378155baea9dd0',3);
insert into T_META_CONSOLESUBFUNC(FSUBFUNCID,FSUBSYSTEMID) values('SF9','SysSetting');
insert into T_META_CONSOLEDETAIL(FDETAILFUNCID,FOBJECTID,FSUBFUNCID) values('DF9','BOS_SysParam','SF9');");
        HostSession host = Start("Administrator");
        HostView menu = OpenMenu(host);
        TreeView tree = menu.GetControl<TreeView>(Tree);
        Assert.Equal(new[] { "197ed8d5267447d18a378155baea9dd0" }, tree.RootNode.children.Select(n => n.id));
        Assert.Equal(Kingdee.BOS.Util.FormConst.MC_MultilanguageCenter, tree.SelectedNodeId);
        // Items listed at open time come from the node selected on open, which here includes DF1.
        Assert.Contains("\"id\":\"DF1\"", List(menu));
        host.ClickTreeNode(Tree, "SysSetting");
        Assert.Equal("[]", List(menu));
    }

    [Fact]
    public void ClickingASubsystemListsThePermittedObjectsAndFlagsTheUntranslated()
    {
        HostSession host = Start("translator");
        HostView menu = OpenMenu(host);
        host.ClickTreeNode(Tree, "subsysDC1_PUR");
        string list = List(menu);
        // A tipicon of new.png marks an untranslated item (PUR_Requisition, CR_2). Translated
        // items go straight from icon to text.
        Assert.Contains("{\"id\":\"PUR_Requisition\",\"icon\":\"ListItem.png\",\"tipicon\":\"new.png\"", list);
        Assert.Contains("{\"id\":\"PUR_PurchaseOrder\",\"icon\":\"ListItem.png\",\"text\"", list);
        // PUR_Secret belongs to the subsystem but is not permitted for the translator; the
        // full-function test below expects it listed.
        Assert.DoesNotContain("PUR_Secret", list);
        host.ClickTreeNode(Tree, "DC1_790");
        list = List(menu);
        Assert.Contains("{\"id\":\"CR_1\",\"icon\":\"ListItem.png\",\"text\"", list);
        Assert.Contains("{\"id\":\"CR_2\",\"icon\":\"ListItem.png\",\"tipicon\":\"new.png\"", list);
    }

    [Fact]
    public void FullFunctionMenuListsEveryObjectOfTheSubsystemWithoutPermissionFilter()
    {
        // full: true gives a menu whose single plug-in is MainSystemMenuForML and whose list skips
        // the permission filter.
        HostSession host = Start("translator", full: true);
        HostView menu = OpenMenu(host);
        Assert.IsType<MainSystemMenuForML>(menu.PlugIns.Single());
        host.ClickTreeNode(Tree, "subsysDC1_PUR");
        string list = List(menu);
        Assert.Contains("{\"id\":\"PUR_Secret\",\"icon\":\"ListItem.png\",\"tipicon\":\"new.png\"", list);
        Assert.Contains("{\"id\":\"PUR_PurchaseOrder\",\"icon\":\"ListItem.png\",\"text\"", list);
    }

    [Fact]
    public void ClickingAListedObjectOpensTheTranslationContainerOnItsDataCentre()
    {
        HostSession host = Start("translator");
        OpenMenu(host);
        host.ClickTreeNode(Tree, "subsysDC1_PUR");
        host.ClickListItem("FListView", "PUR_PurchaseOrder");
        HostView container = host.Opened.Last();
        // The container opens as a new main tab under MainPage. Its form id and target locale
        // arrive as string custom params, and the session's MetaContext points at DC1.
        Assert.Equal("BOS_LangFormTransContainer", container.Metadata.Id);
        Assert.Equal("MainPage", container.Parent.PageId);
        Assert.Equal(ShowType.MainNewTabPage, container.ShowParameter.OpenStyle.ShowType);
        Assert.Equal("PUR_PurchaseOrder", container.ShowParameter.CustomParams["TransTargetFormID"]);
        Assert.Equal("1033", container.ShowParameter.CustomParams["DestLocaleId"]);
        Assert.Equal("DC1", ((Context)host.Session["MetaContext"]).DBId);

        // The container tab is active now, so the latest menu view is re-activated before the next
        // tree click.
        host.Activate(host.Views.Last(v => v.Metadata.Id == "BOS_MainSystemMenu_MultiLang").PageId);
        host.ClickTreeNode(Tree, "DC1_790");
        host.ClickListItem("FListView", "CR_1");
        container = host.Opened.Last();
        Assert.Equal("790", container.ShowParameter.CustomParams["ModelTypeId"]);
        // The XML object uses the same container metadata with only XmlTransContainer enabled, and
        // ModelTypeId 790 comes from its node.
        Assert.Equal(new[] { "Kingdee.BOS.Lang.PlugIn.XmlTransContainer,Kingdee.BOS.Lang.PlugIn" },
            container.Metadata.BusinessInfo.GetForm().FormPlugins.Where(p => p.IsEnabled).Select(p => p.ClassName));

        host.Activate(host.Views.Last(v => v.Metadata.Id == "BOS_MainSystemMenu_MultiLang").PageId);
        host.ClickTreeNode(Tree, "DC1_viewtransaltenode");
        // A view node passes both the view id and its base form id, and the one enabled plug-in's
        // class ends in ViewTransContainer.
        host.ClickListItem("FListView", "PUR_PurchaseOrder_V1");
        container = host.Opened.Last();
        Assert.Equal("PUR_PurchaseOrder_V1", container.ShowParameter.CustomParams["TransTargetViewID"]);
        Assert.Equal("PUR_PurchaseOrder", container.ShowParameter.CustomParams["TransTargetFormID"]);
        Assert.EndsWith("ViewTransContainer,Kingdee.BOS.Lang.PlugIn", container.Metadata.BusinessInfo.GetForm().FormPlugins.Single(p => p.IsEnabled).ClassName);
    }

    [Fact]
    public void HomePageOpensAnObjectOfTheLoginDataCentreWithItsSession()
    {
        HostSession host = Start("translator");
        // The home page's own list opens objects without the menu, so MetaContext is expected to
        // hold the login data centre LANG.
        host.ClickListItem("FListView", "BOS_LangTranReport");
        HostView container = host.Opened.Last();
        Assert.Equal("BOS_LangFormTransContainer", container.Metadata.Id);
        Assert.Equal("BOS_LangTranReport", container.ShowParameter.CustomParams["TransTargetFormID"]);
        Assert.Equal("LANG", ((Context)host.Session["MetaContext"]).DBId);
    }

    [Fact]
    public void SearchBoxListsTheObjectsTheUserMayTranslateInTheSchemesLanguagesAndOpensAHit()
    {
        // Scheme 1001 is switched to source 1033 and target 3076, and DC1 gets a 3076 name for
        // PUR_PurchaseOrder, which the search row must show.
        Sql("LANG", "update T_BAS_RESTEXTTRANFILTER set FSOURCELOCALEID = 1033, FDESTLOCALEID = 3076 where FID = 1001");
        Sql("DC1", "insert into T_META_OBJECTTYPE_L(FID,FLOCALEID,FNAME) values('PUR_PurchaseOrder',3076,'採購訂單');");
        HostSession host = Start("translator", full: true);
        host.CustomEvent("FSearch", "setSearchMenuData");
        string data = Json(host.GetView("MainPage").GetControl("FSearch").CustomProperties["Data"]);
        // Each search row is an array: key as objectId.dataCentre, object id, the 1033 name, an
        // icon, the 3076 name joined to the data centre name, and false.
        Assert.Contains("[\"PUR_PurchaseOrder.DC1\",\"PUR_PurchaseOrder\",\"Purchase Order\",\"arrowy.gif\",\"採購訂單-业务中心一\",false]", data);
        Assert.Contains("\"PUR_Requisition.DC1\"", data);
        // XML objects add a .XML790 suffix to the key. Clicking that key below yields form id CR_1
        // with ModelTypeId 790 on DC1.
        Assert.Contains("\"CR_1.DC1.XML790\"", data);
        Assert.DoesNotContain("PUR_Secret", data);
        Assert.DoesNotContain("DC2", data);

        host.ClickListItem("FSEARCH", "CR_1.DC1.XML790");
        HostView container = host.Opened.Last();
        Assert.Equal("CR_1", container.ShowParameter.CustomParams["TransTargetFormID"]);
        Assert.Equal("790", container.ShowParameter.CustomParams["ModelTypeId"]);
        Assert.Equal("DC1", ((Context)host.Session["MetaContext"]).DBId);
    }

    /// <summary>
    /// Opens the designer login dialog through the tbButton_BosDesigner entry of the user button
    /// and returns the view that became current.
    /// </summary>
    HostView OpenLoginDialog(HostSession host)
    {
        host.ClickButton("FBTNUSER", "tbButton_BosDesigner");
        return host.Current;
    }

    [Fact]
    public void LoginDialogOffersTheDataCentresOfTheSchemesTargetLanguageAndOpensTheDesigner()
    {
        // Adds scheme 1004 with target 3076 and data centre DC9; DC9 is expected to stay out of
        // the dialog's combo.
        Sql("LANG", "insert into T_BAS_RESTEXTTRANFILTER(FID,FSOURCELOCALEID,FDESTLOCALEID,FDOCUMENTSTATUS,FFORBIDSTATUS) values(1004,2052,3076,'C','A'); insert into t_bas_solutiondbid(FID,FDATACENTERID) values(1004,'DC9');");
        Sql("mc", "insert into T_MC_DATACENTER(FID,FNUMBER,FNAME) values('DC9','DC9','九号');");
        HostSession host = Start("translator", full: true);
        HostView dialog = OpenLoginDialog(host);
        Assert.Equal("Lang_SelectLoginDataCenter", dialog.Metadata.Id);
        // Both sides are sorted, so only the set of values counts, including one null item.
        Assert.Equal(new[] { null, "DC2", "LANG", "DC1" }.OrderBy(x => x),
            dialog.GetFieldEditor<ComboFieldEditor>("FDataCenterId").ComboItems.Select(i => i.Value).OrderBy(x => x));
        host.SetValue("FDataCenterId", "LANG");
        host.SetValue("FUserName", "anyone");
        host.SetValue("FPassword", "anything");
        host.ClickButton("FOK");
        Assert.True(dialog.IsClosed);
        // A successful login closes the dialog and queues exactly one openUrlWindow action. Its
        // URL carries the session id, AcctID for the chosen data centre and ExeType=BOSIDE.
        HostAction action = host.Actions.Single();
        Assert.Equal("openUrlWindow", action.Name);
        string url = Json(action.Param);
        Assert.Contains("SessionId=" + host.Context.SessionId, url);
        Assert.Contains("AcctID=LANG&ExeType=BOSIDE", url);

        // A second login on DC1 shows AcctID following the chosen data centre.
        dialog = OpenLoginDialog(host);
        host.SetValue("FDataCenterId", "DC1");
        host.SetValue("FUserName", "dcuser");
        host.SetValue("FPassword", "pw");
        host.ClickButton("FOK");
        Assert.Contains("AcctID=DC1&", Json(host.Actions.Last().Param));
    }

    [Fact]
    public void LoginDialogRefusesTheDeveloperAndReportsAFailedLogin()
    {
        // Three failures on one dialog: the Developer user on LANG, an unknown user on DC1, then
        // an empty password. Each only posts a message, so the dialog stays open and no action is
        // queued.
        HostSession host = Start("Developer", full: true);
        HostView dialog = OpenLoginDialog(host);
        host.SetValue("FDataCenterId", "LANG");
        host.SetValue("FUserName", "Developer");
        host.SetValue("FPassword", "x");
        host.ClickButton("FOK");
        Assert.Equal("Developer用户不允许登陆到翻译平台库！", host.Messages.Last().Text);
        host.SetValue("FDataCenterId", "DC1");
        host.SetValue("FUserName", "nobody");
        host.ClickButton("FOK");
        Assert.Equal("Wrong user name or password.", host.Messages.Last().Text);
        host.SetValue("FPassword", "");
        host.ClickButton("FOK");
        Assert.Equal("用户名和密码不允许为空！", host.Messages.Last().Text);
        Assert.False(dialog.IsClosed);
        Assert.Empty(host.Actions);
    }

    [Fact]
    public void InfoPanelIsBuiltWithTheTranslationPlatformLayoutAndTheSiteIdIsRead()
    {
        HostSession host = Start("translator", full: true);
        HostView panel = host.GetView(Kingdee.BOS.Util.FormConst.INFOPANEL_ID);
        // The ML layout name must reach both the show parameter and the container control's layout
        // property.
        Assert.Equal("ConsoleLayoutDefault.ForML", panel.ShowParameter.CustomParams["Layout"]);
        Assert.Equal("ConsoleLayoutDefault.ForML", panel.GetControl("FInfoPanelContainer").CustomProperties["layout"]);
        // CurrentSiteId is a non-public static property, so it is read by reflection from the
        // assembly that holds MLSystemProxy; GetValue(null) needs no instance.
        object siteId = typeof(MLSystemProxy).Assembly.GetType("Kingdee.BOS.Lang.PlugIn.MainConsole.WebConfigHelper")
            .GetProperty("CurrentSiteId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.Equal("LangTool", siteId);
    }
}
