using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EVVELOR;
using Xunit;

/// <summary>
/// The options editor of the control panel against the running service. Each job runs in its own
/// application domain set up as the control panel, with a message loop on its main thread and the
/// job driving the windows from another thread.
/// </summary>
[Collection("Service")]
public class OptionsEditorTests : IClassFixture<ServiceProcess>
{
    private static Control s_ui;
    private static string s_result = "";

    private static string Run(string job)
    {
        AppDomain domain = AppDomain.CreateDomain(job, null, AppDomain.CurrentDomain.SetupInformation);
        domain.SetData("job", job);
        domain.SetData("days", AppDomain.CurrentDomain.GetData("days"));
        Thread run = new Thread(() => domain.DoCallBack(RunJob));
        run.Start();
        bool done = run.Join(TimeSpan.FromMinutes(2));
        string result = (string)domain.GetData("result");
        if (!done)
        {
            return "exception: timed out after " + result;
        }
        AppDomain.Unload(domain);
        return result;
    }

    private static void RunJob()
    {
        AppEnvironment.Initialize(WDApps.ControlPanel, false, true);
        System.Threading.Timer progress = new System.Threading.Timer(x => AppDomain.CurrentDomain.SetData("result", s_result), null, 0, 500);
        s_ui = new Control();
        s_ui.CreateControl();
        MethodInfo job = typeof(OptionsEditorTests).GetMethod((string)AppDomain.CurrentDomain.GetData("job"), BindingFlags.Static | BindingFlags.NonPublic);
        Thread driver = new Thread(() =>
        {
            try
            {
                job.Invoke(null, null);
            }
            catch (Exception e)
            {
                s_result += "exception " + e;
            }
            foreach (Form f in Forms())
            {
                Ui(() => f.Dispose());
            }
            Ui(Application.ExitThread);
        });
        driver.IsBackground = true;
        driver.Start();
        Application.Run();
        AppDomain.CurrentDomain.SetData("result", s_result);
    }

    private static void Ui(MethodInvoker action)
    {
        s_ui.Invoke(action);
    }

    /// <summary>Starts what opens a modal window, without waiting for it.</summary>
    private static void Later(MethodInvoker action)
    {
        s_ui.BeginInvoke(action);
    }

    private static List<Form> Forms()
    {
        List<Form> forms = new List<Form>();
        s_ui.Invoke((MethodInvoker)delegate { foreach (Form f in Application.OpenForms) forms.Add(f); });
        return forms;
    }

    private static Form WaitForForm(string name, int seconds)
    {
        for (int n = 0; n < seconds * 5; n++)
        {
            foreach (Form f in Forms())
            {
                if (f.Name == name && f.Visible)
                {
                    return f;
                }
            }
            Thread.Sleep(200);
        }
        return null;
    }

    /// <summary>Answers the next message box; its text.</summary>
    private static string Answer(DialogResult answer)
    {
        Form box = WaitForForm("frmWDMsgBox", 20);
        string text = "";
        Ui(() =>
        {
            foreach (Control c in box.Controls)
            {
                text += c.Text + "\n";
            }
            box.DialogResult = answer;
            box.Close();
        });
        return text;
    }

    private static T Find<T>(Form f, string name) where T : Control
    {
        T found = null;
        Ui(() => found = (T)f.Controls.Find(name, true)[0]);
        return found;
    }

    private static void Click(Control c)
    {
        Ui(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty }));
    }

    private static CClientExport Status()
    {
        CCommand command = new CCommand(CCommand.CommandType.Command_TestConnection);
        CVisualCommandMgr mgr = new CVisualCommandMgr(1, false, null);
        mgr.Command(command, new CClientExport());
        return mgr.result_eargs.command.commandCPL.cx;
    }

    /// <summary>Opens the editor as the control panel's Options button does; its window.</summary>
    private static Form Open()
    {
        COptionsWrapper.StartArgs startArgs = new COptionsWrapper.StartArgs();
        startArgs.autoRetriesAllowed = 10;
        startArgs.cdata = Status();
        startArgs.sessionTakeover = CCommand.SessionTakeover.None;
        startArgs.formTitle = "Local Machine";
        // The window is worked once it has loaded and drawn its first page.
        bool opened = false;
        Later(() => { new COptionsWrapper().LoadAndShowDialog(startArgs); opened = true; });
        for (int n = 0; n < 150 && !opened; n++)
        {
            Thread.Sleep(200);
        }
        return WaitForForm("frmOptions", 30);
    }

    private static void Select(Form f, string parent, string node)
    {
        TreeView tv = Find<TreeView>(f, "tvOptions");
        Ui(() =>
        {
            foreach (TreeNode p in tv.Nodes[0].Nodes)
            {
                foreach (TreeNode n in p.Nodes)
                {
                    if (p.Text == parent && n.Text == node)
                    {
                        tv.SelectedNode = n;
                    }
                }
            }
        });
    }

    private static void Page(Form f, string item)
    {
        ToolStrip pages = Find<ToolStrip>(f, "tsUserPages");
        Ui(() =>
        {
            foreach (ToolStripItem i in pages.Items)
            {
                if (i.Name == item)
                {
                    // What a mouse click on the page bar raises.
                    typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pages, new object[] { new ToolStripItemClickedEventArgs(i) });
                }
                ToolStripDropDownButton dd = i as ToolStripDropDownButton;
                if (dd != null)
                {
                    foreach (ToolStripItem m in dd.DropDownItems)
                    {
                        if (m.Name == item)
                        {
                            m.PerformClick();
                        }
                    }
                }
            }
        });
    }

    /// <summary>The captions of the option groups of the shown page.</summary>
    private static string Groups(Form f)
    {
        Panel panel = Find<Panel>(f, "pnlMain");
        string groups = "";
        Ui(() =>
        {
            foreach (Control c in panel.Controls)
            {
                if (c is GroupBox)
                {
                    groups += c.Text + "|";
                }
            }
        });
        return groups;
    }

    /// <summary>Presses Save; the message boxes it shows are noted and answered.</summary>
    private static void Save(Form f)
    {
        Later(() => Find<ToolStrip>(f, "tsMain").Items["tsbSave"].PerformClick());
        while (WaitForForm("frmWDMsgBox", 3) != null)
        {
            s_result += "box: " + Answer(DialogResult.OK);
        }
    }

    private static string Status(Form f)
    {
        string text = null;
        Ui(() => text = Find<StatusStrip>(f, "ssMain").Items[0].Text);
        return text;
    }

    private static void CloseDiscarding(Form f)
    {
        Later(f.Close);
        if (WaitForForm("frmWDMsgBox", 3) != null)
        {
            Answer(DialogResult.OK);
        }
        WaitClosed(f);
    }

    /// <summary>
    /// Waits until the window has closed. The question that its closing asks runs a message loop
    /// of its own, which would otherwise take the next step's calls, or the exit of the main loop.
    /// </summary>
    private static void WaitClosed(Form f)
    {
        for (int n = 0; n < 100 && Forms().Contains(f); n++)
        {
            Thread.Sleep(100);
        }
    }

    [Fact]
    public void OpensFromThePanelOnTheServiceOptionsWithEveryPageBuilt()
    {
        string result = PanelDriver.Run(FromPanel);
        Assert.Contains("This product is unlicensed. Only limited Options will be displayed", result);
        Assert.True(!result.Contains("exception"), result);
        Assert.Contains("Local Preferences:Logs|Syslog|Entire drives|Invalid user profiles|", result);
        Assert.Contains("tsbWindows:Clean at logoff|Temporary files|", result);
        foreach (string browser in new string[] { "Internet Explorer", "Firefox", "Chrome", "Opera", "Safari" })
        {
            Assert.Contains(":" + browser + "|", result);
        }
        Assert.Contains("tsbCustom:Files|File contents|Folders|Folder contents|Folder masks|Registry edits|", result);
        Assert.Contains("tsbPlugins:Application traces|", result);
        Assert.Contains("advanced shown=" + !Environment.Is64BitOperatingSystem, result);
    }

    /// <summary>In the panel's domain: its Options button, then every page of the editor.</summary>
    private static void FromPanel()
    {
        PanelDriver.Start(() =>
        {
            Form panel = PanelDriver.Panel();
            s_ui = panel;
            // The window is worked once the button's handler has loaded it.
            bool opened = false;
            Later(() => { PanelDriver.Item(panel, "tsbOptions").PerformClick(); opened = true; });
            // Unlicensed, an administrator is told that only some options show.
            s_result += Answer(DialogResult.OK);
            try
            {
                PanelDriver.Until(() => opened, 30);
                Browse(WaitForForm("frmOptions", 30));
            }
            catch (Exception e)
            {
                s_result += "exception " + e;
            }
            PanelDriver.Note(s_result);
        });
    }

    private static void Browse(Form f)
    {
        Select(f, "System", "Local Preferences");
        // Unlicensed: the secure deletion options are hidden.
        s_result += "Local Preferences:" + Groups(f) + "\n";
        Select(f, "Users", "[All Users]");
        foreach (string page in new string[] { "tsbWindows", "tsmiBrowsersIE", "tsmiBrowsersFirefox", "tsmiBrowsersChrome", "tsmiBrowsersOpera", "tsmiBrowsersSafari", "tsbCustom", "tsbPlugins" })
        {
            Page(f, page);
            s_result += page + ":" + Groups(f) + "\n";
        }
        ToolStrip pages = Find<ToolStrip>(f, "tsUserPages");
        Ui(() => s_result += "advanced shown=" + pages.Items["tsbAdvanced"].Available + "\n");
        CloseDiscarding(f);
    }

    [Fact]
    public void ThePluginsPageListsLoadPairsAndATickedOneIsSaved()
    {
        string result = Run("Plugins");
        Assert.True(!result.Contains("exception"), result);
        Assert.Contains("listed=92 UPLUGIN_ADOBE_READER_5 Adobe Reader 5.0", result);
        Assert.Contains("saved=Options saved", result);
        Assert.Contains("reopened=" + Regex.Match(result, "ticked=(\\w+)").Groups[1].Value, result);
    }

    /// <summary>The WinRAR 3 row of the Plugins page's list, set to the value given, or read.</summary>
    private static string WinRar(Form f, bool? tick)
    {
        string v = null;
        // The list reaches the option once the button's handler is past its dialog.
        bool listed = false;
        Later(() => { Click(Find<Button>(f, "BTNSETTINGS_PLUGINS")); listed = true; });
        Form settings = WaitForForm("frmSettings", 20);
        Ui(() =>
        {
            DataGridView grid = (DataGridView)settings.Controls.Find("dgvSettings", true)[0];
            s_result += "listed=" + grid.Rows.Count + " " + grid.Rows[0].Cells["k"].Value + " " + grid.Rows[0].Cells["info"].Value + "\n";
            foreach (DataGridViewRow row in grid.Rows)
            {
                if ((string)row.Cells["k"].Value == "UPLUGIN_WINRAR3")
                {
                    if (tick != null)
                    {
                        row.Cells["v"].Value = tick.Value;
                    }
                    v = row.Cells["v"].Value.ToString();
                }
            }
            ((Button)settings.Controls.Find(tick == null ? "btnCancel" : "btnOK", true)[0]).PerformClick();
        });
        while (!listed)
        {
            Thread.Sleep(100);
        }
        return v;
    }

    private static void Plugins()
    {
        Form f = Open();
        Select(f, "Users", "[All Users]");
        Page(f, "tsbPlugins");
        Control plugins = Find<Control>(f, "PLUGINS");
        if (!((CheckBox)plugins).Checked)
        {
            Click(plugins);
        }
        // Turned the other way from what the option held.
        string ticked = WinRar(f, WinRar(f, null) != "True");
        s_result += "ticked=" + ticked + "\n";
        Save(f);
        s_result += "saved=" + Status(f) + "\n";
        CloseDiscarding(f);

        f = Open();
        Select(f, "Users", "[All Users]");
        Page(f, "tsbPlugins");
        string reopened = WinRar(f, null);
        s_result += "reopened=" + reopened + "\n";
        CloseDiscarding(f);
    }

    [Fact]
    public void ChangedValuesAreSavedHeldByTheServiceAndThereOnReopen()
    {
        AppDomain.CurrentDomain.SetData("days", 2 + DateTime.Now.Second % 50);
        string result = Run("ChangeAndSave");
        Assert.True(!result.Contains("exception"), result);
        Assert.Contains("saved=Options saved", result);
        Assert.Contains("service drives=True", result);
        Assert.Contains("reopened=True|" + Stamp.Days + "|" + Stamp.Time + "|127.0.0." + Stamp.Days + "|", result);
        // Rows that earlier runs saved stay in the list beside this one.
        Assert.Contains(";/tmp/" + Stamp.Days + ";", result);
    }

    /// <summary>Values that differ from run to run, chosen by the test and handed to the job.</summary>
    private static class Stamp
    {
        public static int Days { get { return (int)AppDomain.CurrentDomain.GetData("days"); } }
        public static string Time { get { return "7:" + Days; } }
    }

    private static string Values(Form f)
    {
        string values = "";
        Select(f, "System", "Local Preferences");
        Ui(() => values += ((CheckBox)Find<Control>(f, "ALLOW_ENTIRE_DRIVES")).Checked + "|" + Find<NumericUpDown>(f, "LOG_DAYSTOKEEPFOR").Value + "|");
        Select(f, "System", "Scheduling");
        Ui(() => { DateTime t = Find<DateTimePicker>(f, "SCHEDULING_ALLUSERS_TIME").Value; values += t.Hour + ":" + t.Minute + "|"; });
        Select(f, "System", "Local Preferences");
        Ui(() => values += Find<TextBox>(f, "SYSLOG_IP_OR_DOMAIN").Text + "|");
        return values;
    }

    private static void ChangeAndSave()
    {
        Form f = Open();
        Select(f, "System", "Local Preferences");
        Control drives = Find<Control>(f, "ALLOW_ENTIRE_DRIVES");
        if (((CheckBox)drives).Checked)
        {
            Click(drives);
            Save(f);
        }
        Click(drives);
        Ui(() => Find<NumericUpDown>(f, "LOG_DAYSTOKEEPFOR").Value = Stamp.Days);
        Control syslog = Find<Control>(f, "SYSLOG");
        if (!((CheckBox)syslog).Checked)
        {
            Click(syslog);
        }
        Ui(() => Find<TextBox>(f, "SYSLOG_IP_OR_DOMAIN").Text = "127.0.0." + Stamp.Days);
        Select(f, "System", "Scheduling");
        Control schedule = Find<Control>(f, "SCHEDULING_ALLUSERS");
        if (!((CheckBox)schedule).Checked)
        {
            Click(schedule);
        }
        Ui(() => Find<DateTimePicker>(f, "SCHEDULING_ALLUSERS_TIME").Value = new DateTime(2001, 1, 1, 7, Stamp.Days, 0));
        Select(f, "Users", "[All Users]");
        Page(f, "tsbCustom");
        Control file = Find<Control>(f, "FILE");
        if (!((CheckBox)file).Checked)
        {
            Click(file);
        }
        // The list reaches the option once the button's handler is past its dialog.
        bool listed = false;
        Later(() => { Click(Find<Button>(f, "BTNSETTINGS_FILE")); listed = true; });
        Form settings = WaitForForm("frmSettings", 20);
        Ui(() =>
        {
            DataGridView grid = (DataGridView)settings.Controls.Find("dgvSettings", true)[0];
            grid.Rows.Add("/tmp/" + Stamp.Days);
            ((Button)settings.Controls.Find("btnOK", true)[0]).PerformClick();
        });
        while (!listed)
        {
            Thread.Sleep(100);
        }
        Save(f);
        s_result += "saved=" + Status(f) + "\n";

        CCommand command = new CCommand(CCommand.CommandType.Command_GetClientStatus);
        CVisualCommandMgr mgr = new CVisualCommandMgr(1, false, null);
        mgr.Command(command, new CClientExport());
        s_result += "service drives=" + mgr.result_eargs.command.optionsMiniSet.ALLOW_ENTIRE_DRIVES + "\n";
        CloseDiscarding(f);

        f = Open();
        string files = ";";
        Select(f, "Users", "[All Users]");
        Page(f, "tsbCustom");
        Later(() => Click(Find<Button>(f, "BTNSETTINGS_FILE")));
        settings = WaitForForm("frmSettings", 20);
        Ui(() =>
        {
            DataGridView grid = (DataGridView)settings.Controls.Find("dgvSettings", true)[0];
            foreach (DataGridViewRow row in grid.Rows)
            {
                files += row.Cells[0].Value + ";";
            }
            settings.Close();
        });
        s_result += "reopened=" + Values(f) + files + "\n";
        CloseDiscarding(f);
    }

    [Fact]
    public void RefusedValuesAreReportedAndNotSavedAndClosingAsksFirst()
    {
        string result = Run("RefuseAndAsk");
        Assert.True(!result.Contains("exception"), result);
        Assert.Contains("ip=You must enter a valid IP Address", result);
        Assert.Contains("proxy=This field requires data", result);
        Assert.Contains("saved=not 300.1.1.1", result);
        Assert.Contains("Are you sure you want to discard changes?", result);
        Assert.Contains("after cancel open=True", result);
        Assert.Contains("radio asked=True", result);
    }

    private static void RefuseAndAsk()
    {
        Form f = Open();
        Select(f, "System", "Local Preferences");
        Control syslog = Find<Control>(f, "SYSLOG");
        if (!((CheckBox)syslog).Checked)
        {
            Click(syslog);
        }
        Ui(() => Find<TextBox>(f, "SYSLOG_IP_OR_DOMAIN").Text = "300.1.1.1");
        Save(f);
        s_result += "ip=" + Status(f) + "\n";
        Ui(() => Find<TextBox>(f, "SYSLOG_IP_OR_DOMAIN").Text = "127.0.0.1");
        Select(f, "System", "Management");
        Control proxy = Find<Control>(f, "HTTP_PROXY");
        if (!((CheckBox)proxy).Checked)
        {
            Click(proxy);
        }
        Ui(() => Find<TextBox>(f, "HTTP_PROXY_NAME").Text = "");
        Save(f);
        s_result += "proxy=" + Status(f) + "\n";

        Later(f.Close);
        s_result += "asked=" + Answer(DialogResult.Cancel);
        Thread.Sleep(500);
        Ui(() => s_result += "after cancel open=" + f.Visible + "\n");
        CloseDiscarding(f);

        f = Open();
        Select(f, "System", "Local Preferences");
        Ui(() => s_result += "saved=" + (Find<TextBox>(f, "SYSLOG_IP_OR_DOMAIN").Text == "300.1.1.1" ? "" : "not 300.1.1.1") + "\n");
        // A change of a radio choice alone asks too (the page is saved first, so that the radio's
        // change is the only one pending).
        Select(f, "System", "Scheduling");
        Control schedule = Find<Control>(f, "SCHEDULING_ALLUSERS");
        if (!((CheckBox)schedule).Checked)
        {
            Click(schedule);
        }
        Save(f);
        RadioButton weekly = Find<RadioButton>(f, "SCHEDULING_ALLUSERS_WEEKLY");
        Click(weekly.Checked ? Find<RadioButton>(f, "SCHEDULING_ALLUSERS_MONTHLY") : weekly);
        Later(f.Close);
        bool asked = WaitForForm("frmWDMsgBox", 5) != null;
        s_result += "radio asked=" + asked + "\n";
        if (asked)
        {
            Answer(DialogResult.OK);
        }
        WaitClosed(f);
    }

    [Fact]
    public void ASecondSessionIsRefusedOrTakesOverAsTheServiceAnswers()
    {
        string result = Run("SecondSession");
        Assert.True(!result.Contains("exception"), result);
        Assert.Contains("first open=True", result);
        Assert.Contains("The options are being edited by", result);
        Assert.Contains("refused second=False", result);
        Assert.Contains("taken over=True", result);
        Assert.Contains("first save=Options not saved", result);
    }

    private static void SecondSession()
    {
        Form first = Open();
        s_result += "first open=" + (first != null) + "\n";
        COptionsWrapper.StartArgs startArgs = new COptionsWrapper.StartArgs();
        startArgs.autoRetriesAllowed = 10;
        startArgs.cdata = Status();
        startArgs.formTitle = "Second";
        Later(() => new COptionsWrapper().LoadAndShowDialog(startArgs));
        s_result += "asked=" + Answer(DialogResult.No);
        while (WaitForForm("frmWDMsgBox", 2) != null)
        {
            Answer(DialogResult.OK);
        }
        Thread.Sleep(1000);
        s_result += "refused second=" + (Forms().FindAll(x => x.Name == "frmOptions" && x.Visible).Count == 2) + "\n";

        Later(() => new COptionsWrapper().LoadAndShowDialog(startArgs));
        Answer(DialogResult.Yes);
        Thread.Sleep(1000);
        s_result += "taken over=" + (Forms().FindAll(x => x.Name == "frmOptions" && x.Visible).Count == 2) + "\n";

        Save(first);
        s_result += "first save=" + Status(first) + "\n";
        foreach (Form f in Forms())
        {
            if (f.Name == "frmOptions")
            {
                CloseDiscarding(f);
            }
        }
    }

    [Fact]
    public void BulkSetsAreLoadedSavedSavedAsAndDeletedOnDisk()
    {
        string result = Run("BulkSets");
        Assert.True(!result.Contains("exception"), result);
        Assert.Contains("loaded=[Default Bulk Options Set]", result);
        Assert.Contains("saved as=Set A|", result);
        Assert.Contains("reloaded=Set A", result);
        Assert.Contains("after delete=|", result);
    }

    /// <summary>Presses a button of the window and gives the set name it asks for.</summary>
    private static void Name(Form f, string button, string setName)
    {
        Later(() => Find<ToolStrip>(f, "tsMain").Items[button].PerformClick());
        Form name = WaitForForm("frmGetTextWithDropdown", 20);
        Ui(() =>
        {
            name.Controls.Find("cbText", true)[0].Text = setName;
            ((Button)name.Controls.Find("btnOK", true)[0]).PerformClick();
        });
        Thread.Sleep(1000);
    }

    private static void BulkSets()
    {
        AppEnvironment.WmcBulkOptionsFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(AppEnvironment.WmcBulkOptionsFolder);
        Later(() => new CBulkOptionsWrapper().LoadAndShowDialog("[Default Bulk Options Set]"));
        Form f = WaitForForm("frmOptions", 30);
        TreeView tv = Find<TreeView>(f, "tvOptions");
        Ui(() => s_result += "loaded=" + tv.Nodes[0].Text + "\n");

        Name(f, "tsbSaveAs", "Set A");
        s_result += "saved as=" + string.Join("|", Directory.GetDirectories(AppEnvironment.WmcBulkOptionsFolder)).Replace(AppEnvironment.WmcBulkOptionsFolder + Path.DirectorySeparatorChar, "") + "|\n";
        Save(f);

        Name(f, "tsbLoad", "Set A");
        Ui(() => s_result += "reloaded=" + tv.Nodes[0].Text + "\n");

        Later(() => Find<ToolStrip>(f, "tsMain").Items["tsbDelete"].PerformClick());
        Form list = WaitForForm("frmSettings", 20);
        Ui(() =>
        {
            DataGridView grid = (DataGridView)list.Controls.Find("dgvSettings", true)[0];
            grid.Rows[0].Cells["v"].Value = true;
            ((Button)list.Controls.Find("btnOK", true)[0]).PerformClick();
        });
        Answer(DialogResult.OK);
        Thread.Sleep(1000);
        s_result += "after delete=" + string.Join("|", Directory.GetDirectories(AppEnvironment.WmcBulkOptionsFolder)) + "|\n";
        CloseDiscarding(f);
    }
}
