// Stand-in for the host program: logs in, opens the translation tool's home page and replays a user's actions read from stdin.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Host;

public static class Program
{
    /// <summary>
    /// Help text printed by the help command; each usage line matches a case of the command switch
    /// in Main.
    /// </summary>
    const string Help = @"commands (one a line):
  open <formId> [pk]                 open a form from the current one (with a key: that record's bill)
  set <fieldKey> <value> [row]       set a field (in a grid row); a value with spaces in double quotes: set FDestValue ""Sales Order""
  click <buttonKey> [menuKey]        click a button or one of its menu items
  f7 <fieldKey> [row]                the look-up button of a field
  bar <barItemKey> [parentKey]       click a bar item
  event <controlKey> <event> [args]  a client event, e.g. event FMAINTAB LoadAllFeature FMainTab, event FSearch setSearchMenuData
  menu <itemKey> [json]              click a context-menu item, e.g. menu SaveLayout [{""k"":""FBillNo"",""x"":""20""}]
  node <treeKey> <nodeId>            click a tree node
  item <listKey> <itemId>            click a list item (also a search hit: item FSEARCH <key>)
  row <entityKey> <row> [double]     click (or double-click) a grid row (a list: FList; bar tbNew adds, a look-up returns with bar tbReturnData)
  select <entityKey> <row,row,...>   tick grid rows
  answer yes|no|ok|cancel            answer the open question
  progress <barKey>                  poll a progress bar;  wait  wait for the background work to end
  show                               show the current form
  forms                              list the open forms;  go <pageId|formId>  switch to one
  close                              close the current form
  quit";

    /// <summary>
    /// Logs in and opens the home form, then reads one command per line until quit or the end of
    /// input. Returns 1 when login fails and 0 otherwise.
    /// </summary>
    public static int Main(string[] args)
    {
        // The data folder defaults to the LANG_DATA_DIR environment variable and the user to
        // Administrator; the data centre stays null unless given. All three go to
        // HostSession.Login.
        string data = Environment.GetEnvironmentVariable("LANG_DATA_DIR"), user = "Administrator", dc = null;
        bool full = false;
        for (int i = 0; i < args.Length; i++)
        {
            // Value options take the next argument by advancing i. Unrecognised arguments are
            // ignored.
            if (args[i] == "--data") data = args[++i];
            else if (args[i] == "--user") user = args[++i];
            else if (args[i] == "--dc") dc = args[++i];
            else if (args[i] == "--full") full = true;
        }
        HostSession host;
        try
        {
            host = HostSession.Login(data, user, dc);
        }
        catch (Exception ex)
        {
            Console.WriteLine("login failed: " + ex.Message);
            return 1;
        }
        if (full)
        {
            // The full console is switched on only after a successful login.
            host.UseFullConsole();
        }
        Console.WriteLine("logged in: " + host.Context.UserName + " @ " + host.Context.DBId + " (" + string.Join(",", host.UserTypes) + "), org " + host.Context.CurrentOrganizationInfo.ID + ", locale " + host.Context.UserLocale.LCID);
        // Counts of the messages, actions and opened views already printed, so each report prints
        // only what is new.
        int seenMessages = 0, seenActions = 0, seenViews = 0;
        // Prints the entries past the seen counts, then stores the new counts. Messages are copied
        // to a list first, so the stored count matches exactly what was printed.
        Action report = () =>
        {
            var ms = host.Messages.ToList();
            foreach (var m in ms.Skip(seenMessages)) Console.WriteLine((m.IsQuestion ? "? " : "! ") + m);
            foreach (var a in host.Actions.Skip(seenActions)) Console.WriteLine("action " + a.Name + " " + Kingdee.BOS.Util.KDObjectConverter.SerializeObject(a.Param));
            foreach (var v in host.Opened.Skip(seenViews)) Console.WriteLine("opened " + v.Metadata.Id + " page " + v.PageId + Custom(v));
            seenMessages = ms.Count; seenActions = host.Actions.Count; seenViews = host.Opened.Count;
            if (host.Current != null) Console.WriteLine("current: " + host.Current.Metadata.Id + " page " + host.Current.PageId);
        };
        // The home form is opened and rendered once before the command loop starts.
        host.OpenForm("BOS_MainConsoleSutra");
        report();
        if (host.Current != null) Console.Write(HostRender.Render(host.Current));
        Console.WriteLine("type help for the commands");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Splits into at most four words, so the last word keeps the rest of the line. For
            // example, "event FSearch setSearchMenuData a b" gives a3 = "a b".
            string[] w = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            string a1 = w.Length > 1 ? w[1] : null, a2 = w.Length > 2 ? w[2] : null, a3 = w.Length > 3 ? w[3] : null;
            // Handles a set command whose value is in quotes. For example, set FDestValue "Sales
            // Order" 2 gives a2 = "Sales Order" and a3 = "2"; with no row after the quotes, a3 is
            // null.
            var quoted = Regex.Match(line, "^\\s*set\\s+\\S+\\s+\"([^\"]*)\"\\s*(\\S*)");
            if (quoted.Success) { a2 = quoted.Groups[1].Value; a3 = quoted.Groups[2].Value == "" ? null : quoted.Groups[2].Value; }
            try
            {
                switch (w[0])
                {
                    case "help": Console.WriteLine(Help); break;
                    case "quit": return 0;
                    case "open": host.OpenForm(a1, null, a2); break;
                    // A missing row becomes -1.
                    case "set": host.SetValue(a1, a2, a3 == null ? -1 : int.Parse(a3)); break;
                    case "click": host.ClickButton(a1, a2); break;
                    case "f7": host.F7(a1, a2 == null ? -1 : int.Parse(a2)); break;
                    case "bar": host.ClickBarItem(a1, a2); break;
                    case "event": host.CustomEvent(a1, a2, a3); break;
                    // The line is split again into three parts, so the JSON after the item key
                    // keeps its spaces.
                    case "menu": host.ClickContextMenu(a1, w.Length > 2 ? line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries)[2] : null); break;
                    case "node": host.ClickTreeNode(a1, a2); break;
                    case "item": host.ClickListItem(a1, a2); break;
                    // "0,2" becomes rows [0, 2]. A piece that is not a number throws a
                    // FormatException, which is caught below.
                    case "select": host.SelectRows(a1, a2.Split(',').Select(int.Parse).ToArray()); break;
                    case "row": host.ClickRow(a1, int.Parse(a2), a3 == "double"); break;
                    case "answer":
                        MessageBoxResult result;
                        // Parsing ignores case, so "Yes" and "yes" both match.
                        if (Enum.TryParse(a1, true, out result)) host.Answer(result); else Console.WriteLine("answer yes|no|ok|cancel");
                        break;
                    case "progress": var e = host.QueryProgress(a1); Console.WriteLine("progress " + a1 + " " + e.Value + "% " + e.Caption); break;
                    case "wait": host.Wait(); break;
                    case "show": if (host.Current != null) Console.Write(HostRender.Render(host.Current)); break;
                    case "forms": foreach (var v in host.Views) Console.WriteLine((v == host.Current ? "* " : "  ") + v.Metadata.Id + " page " + v.PageId); break;
                    case "go": host.Activate(a1); break;
                    case "close": host.Close(); break;
                    default: Console.WriteLine("unknown command; type help"); break;
                }
            }
            catch (FormatException)
            {
                // Only FormatException is caught here; it comes from int.Parse on the row
                // arguments.
                Console.WriteLine("a row must be a number; type help");
            }
            // Runs after every command, including unknown ones and failed parses.
            report();
        }
        return 0;
    }

    /// <summary>
    /// Returns the form's custom show parameters as " key=value key=value", or an empty string when
    /// there are none.
    /// </summary>
    static string Custom(HostView v)
    {
        var ps = v.ShowParameter.CustomParams;
        return ps.Count == 0 ? "" : " " + string.Join(" ", ps.Select(kv => kv.Key + "=" + kv.Value));
    }
}
