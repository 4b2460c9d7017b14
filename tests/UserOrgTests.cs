/*
 * Checks the host's SEC_User and ORG_Organizations forms, with the tool's plug-ins attached, while
 * signed in as translator, against the scheme and user data of SchemeDataTest. Roles gives a user
 * form's role numbers in grid order, and values from DbScalar pass through Convert before they are
 * compared.
 */
using System.Linq;
using Kingdee.BOS.Host;
using Xunit;

/// <summary>The host's user and organisation forms with the tool's plug-ins, used by an organisation-type user.</summary>
public class UserOrgTests : SchemeDataTest
{
    public UserOrgTests()
    {
        // Three roles, numbered Translator, Reviewer and Tester, that organisation functions map
        // to.
        Sql("LANG", "insert into T_SEC_ROLE(FROLEID,FNUMBER,FNAME) values(10,'Translator','译者'),(11,'Reviewer','审核者'),(12,'Tester','测试员');");
    }

    static string Roles(HostView user)
    {
        // Each FRoleInfo row's RoleId is a referenced DynamicObject, and its Number is read from
        // it.
        return string.Join(",", user.Model.GetEntityDataObject(user.BusinessInfo.GetEntity("FRoleInfo")).Select(r => ((Kingdee.BOS.Orm.DataEntity.DynamicObject)r["RoleId"])["Number"]));
    }

    [Fact]
    public void ChoosingAnOrganisationAddsTheRolesOfItsFunctionsOnce()
    {
        HostSession host = Start("translator");
        HostView user = host.OpenForm("SEC_User", null, 3);
        Assert.Equal("Translator", Roles(user));
        // Picking an organisation adds the roles of its functions, keeps the roles already
        // present, and never lists a role twice. Organisation 100 brings Tester again, yet Tester
        // appears once.
        host.SetValue("FOrgOrgId", "200");
        Assert.Equal("Tester,Translator", Roles(user));
        host.SetValue("FOrgOrgId", "100");
        Assert.Equal("Reviewer,Tester,Translator", Roles(user));
        host.ClickBarItem("tbSave");
        // Saving stores organisation 100 and role ids 10, 11 and 12 for user 3.
        Assert.Equal("100:10,11,12", Convert(DbScalar("select u.FORGID || ':' || group_concat(r.FROLEID) from T_SEC_USER u join (select * from T_SEC_USERROLE order by FROLEID) r on r.FUSERID = u.FUSERID where u.FUSERID = 3")));
    }

    [Fact]
    public void OrganisationShowsItsFunctionsSchemesAndUsersAndSavesTheKeptPicks()
    {
        HostSession host = Start("translator");
        HostView org = host.OpenForm("ORG_Organizations", null, 100);
        Assert.All(new[] { "FGropTitle", "FGropTitle1", "FRect", "FRect1" }, key => Assert.False(org.GetControl(key).Visible));
        Assert.Equal(new object[] { true, true, false }, new[] { "FIsTranslateBox", "FIsAuditBox", "FIsTestBox" }.Select(k => org.Model.GetValue(k)));
        Assert.Equal("中英方案;中英方案二;未审核方案", org.Model.GetValue("FMulSolution"));
        Assert.Equal("Administrator;translator;Developer", org.Model.GetValue("FMulUser"));
        host.SetValue("FIsTestBox", "true");
        host.SetValue("FIsAuditBox", "false");
        // FOrgFunctions follows the three boxes as they stand after the change, giving 201,203.
        Assert.Equal("201,203", org.Model.GetValue("FOrgFunctions"));

        host.F7("FMulSolution");
        Assert.Equal("BOS_LangTranSolution", host.Current.Metadata.Id);
        host.ClickRow("FList", 0);
        host.ClickRow("FList", 3);
        host.ClickBarItem("tbReturnData");
        // The scheme picker returns the two clicked rows, replacing the earlier list.
        Assert.Equal("中英方案;简繁方案", org.Model.GetValue("FMulSolution"));
        host.SetValue("FMulSolution", "简繁方案");
        host.F7("FMulUser");
        Assert.Equal("SEC_User", host.Current.Metadata.Id);
        host.ClickRow("FList", 0);
        host.ClickRow("FList", 2);
        host.ClickBarItem("tbReturnData");
        Assert.Equal("Administrator;Developer", org.Model.GetValue("FMulUser"));
        host.ClickBarItem("tbSave");
        Assert.Equal("201,203", Convert(DbScalar("select FORGFUNCTIONS from T_ORG_ORGANIZATIONS where FORGID = 100")));
        // Saving makes scheme 1004 admit both named organisations and leaves 1001 with none. Users
        // 1 and 3 are assigned to organisation 100, and user 2 has no organisation.
        Assert.Equal("1001= 1004=测试公司;翻译公司", Convert(DbScalar("select group_concat(FID || '=' || FADMITORGS, ' ') from T_BAS_RESTEXTTRANFILTER where FID in (1001, 1004)")));
        Assert.Equal("1=100 2= 3=100", Convert(DbScalar("select group_concat(FUSERID || '=' || ifnull(FORGID, ''), ' ') from T_SEC_USER")));
        host.Close();
        org = host.OpenForm("ORG_Organizations", null, 100);
        Assert.Equal("简繁方案", org.Model.GetValue("FMulSolution"));
        Assert.Equal("Administrator;Developer", org.Model.GetValue("FMulUser"));
        Assert.Equal(new object[] { true, false, true }, new[] { "FIsTranslateBox", "FIsAuditBox", "FIsTestBox" }.Select(k => org.Model.GetValue(k)));
    }
}
