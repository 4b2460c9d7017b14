using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets its own data folder with the data of Seed.sql, and logs in as the start does.</summary>
public abstract class ConsoleTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "langtest" + Guid.NewGuid().ToString("N"));

    protected ConsoleTest()
    {
        Directory.CreateDirectory(Folder);
        Environment.SetEnvironmentVariable(DBUtils.DataDirVariable, Folder);
        string seed = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seed.sql"));
        foreach (Match m in Regex.Matches(seed, @"-- db: (\w+)\n(.*?)(?=-- db:|$)", RegexOptions.Singleline))
        {
            Sql(m.Groups[1].Value, m.Groups[2].Value);
        }
    }

    protected static void Sql(string dbId, string sql)
    {
        DBUtils.Execute(new Context { DBId = dbId }, sql);
    }

    /// <summary>Logs in to the translation platform data centre and opens the home page, as the start does.</summary>
    protected HostSession Start(string user, bool full = false)
    {
        HostSession host = HostSession.Login(Folder, user, "LANG");
        if (full)
        {
            host.UseFullConsole();
        }
        host.OpenForm("BOS_MainConsoleSutra");
        return host;
    }

    /// <summary>Opens the translation menu page from the home page ("all features").</summary>
    protected static HostView OpenMenu(HostSession host)
    {
        host.Activate(Kingdee.BOS.Util.FormConst.MainPageId);
        host.CustomEvent("FMAINTAB", "LoadAllFeature", "{\"key\":\"FMainTab\"}");
        return host.Views.Last(v => v.Metadata.Id == "BOS_MainSystemMenu_MultiLang");
    }

    /// <summary>A value that a query reads from a data centre's database, as text.</summary>
    protected static string Scalar(string dbId, string sql)
    {
        return Convert.ToString(DBUtils.ExecuteScalar(new Context { DBId = dbId }, sql));
    }

    /// <summary>The rows of a grid (entity) of an open form.</summary>
    protected static Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection Rows(HostView view, string entityKey)
    {
        return view.Model.GetEntityDataObject(view.BusinessInfo.GetEntity(entityKey));
    }

    protected static string Json(object value)
    {
        return Kingdee.BOS.Util.KDObjectConverter.SerializeObject(value);
    }

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
