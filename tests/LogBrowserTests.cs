using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using EVVELOR;
using Xunit;

/// <summary>
/// The log browser as the control panel's Logs button opens it (CLogWrapper.LoadAndShowDialog),
/// against the running service: today's log is the service's own, and a log dated nine days ago,
/// written here, is added to the history.
/// </summary>
[Collection("Service")]
public class LogBrowserTests : IClassFixture<ServiceProcess>
{
    private static readonly long Older = DateTime.Now.AddDays(-9).ToFileTime();
    private static readonly string[] OlderLog = {
        Entry(WDLogLevel.Info, "service started"), Entry(WDLogLevel.Error, "disk not ready"),
        Entry(WDLogLevel.ExKnown, "access denied\r\n  at first\r\n  at second"), Entry(WDLogLevel.Info, "cleaning"),
        Entry(WDLogLevel.Error, "file in use") };

    private static string Entry(WDLogLevel level, string message)
    {
        return string.Format("<L>{0}<D>{1}<T>{2}<M>{3}\n", (int)level, Older, 7, message);
    }

    [Fact]
    public void HistoryByPeriodBothWaysOpensALogAndRefreshesToday()
    {
        InControlPanel(HistoryByPeriodBothWaysOpensALogAndRefreshesToday_);
    }

    private static void HistoryByPeriodBothWaysOpensALogAndRefreshesToday_()
    {
        string older = WriteOlderLog();
        using (Browser b = new Browser(false))
        {
            Control listings = b.Field<Control>(b.Field<object>(b.Form, "ucLogList"), "tlpLogListings");
            List<string> groups = b.Do(() => Names(listings));
            Assert.Equal("grpThisWeek", groups[0]);
            Assert.True(groups.Count > 1);
            b.Do(() => Invoke(b.Field<Label>(b.Field<object>(b.Form, "ucLogList"), "lblSorting"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
            groups.Reverse();
            Assert.Equal(groups, b.Do(() => Names(listings)));

            ucLogTabPage today = b.Page(0);
            int rows = b.Do(() => b.Rows(today).Count);
            Assert.True(rows > 0);
            // A command the service does not know: its failure is written to today's log.
            CCommand command = new CCommand((CCommand.CommandType)999);
            ServiceProcess.Send(ref command);
            b.Do(() => b.Field<ToolStripButton>(today, "btnRefresh").PerformClick());
            Assert.True(b.Do(() => b.Rows(today).Count) > rows);

            ucLogTabPage page = b.OpenOlder(older);
            CLogBrowserDS row = b.Rows(page)[1];
            Assert.Equal(new[] { "2", "Error", DateTime.FromFileTime(Older).ToString(), "7", "disk not ready" },
                new[] { row.LogLineCntr, row.LogLevel, row.LogDateTime, row.LogTID, row.LogMsg });
            Assert.Equal("disk not ready", b.Do(() => b.Grid(page).Rows[1].Cells["LogMsg"].Value));
        }
    }

    [Fact]
    public void SearchMovesToThePreviousOrNextEntryOfALevelOrSaysThereIsNone()
    {
        InControlPanel(SearchMovesToThePreviousOrNextEntryOfALevelOrSaysThereIsNone_);
    }

    private static void SearchMovesToThePreviousOrNextEntryOfALevelOrSaysThereIsNone_()
    {
        string older = WriteOlderLog();
        using (Browser b = new Browser(false))
        {
            ucLogTabPage page = b.OpenOlder(older);
            DataGridView grid = b.Grid(page);
            b.Do(() => b.Field<ToolStripComboBox>(page, "cbSearchFilter").SelectedItem = "Error");
            b.Do(() => b.Field<ToolStripButton>(page, "btnSearchNext").PerformClick());
            Assert.Equal(1, b.Do(() => grid.CurrentCell.RowIndex));
            b.Do(() => b.Field<ToolStripButton>(page, "btnSearchNext").PerformClick());
            Assert.Equal(4, b.Do(() => grid.CurrentCell.RowIndex));
            b.Do(() => b.Field<ToolStripButton>(page, "btnSearchPrevious").PerformClick());
            Assert.Equal(1, b.Do(() => grid.CurrentCell.RowIndex));
            Assert.Equal("No more Previous occurences of Error found.", b.Answer(() => b.Field<ToolStripButton>(page, "btnSearchPrevious").PerformClick()));
            Assert.Equal(1, b.Do(() => grid.CurrentCell.RowIndex));
        }
    }

    [Fact]
    public void WrapExpandCopyAndColumnWidths()
    {
        InControlPanel(WrapExpandCopyAndColumnWidths_);
    }

    private static void WrapExpandCopyAndColumnWidths_()
    {
        string older = WriteOlderLog();
        using (Browser b = new Browser(false))
        {
            ucLogTabPage page = b.OpenOlder(older);
            DataGridView grid = b.Grid(page);
            b.Do(() => b.Field<ToolStripButton>(page, "btnTextWrap").PerformClick());
            Assert.Equal(DataGridViewTriState.True, b.Do(() => grid.Rows[0].Cells["LogMsg"].Style.WrapMode));
            Assert.True(b.Do(() => grid.Rows[2].Height > grid.Rows[0].Height));
            b.Do(() => b.Field<ToolStripButton>(page, "btnTextWrap").PerformClick());
            Assert.Equal(DataGridViewTriState.False, b.Do(() => grid.Rows[2].Cells["LogMsg"].Style.WrapMode));
            b.Do(() => Invoke(grid, "OnCellClick", new DataGridViewCellEventArgs(grid.Columns["clmButton"].Index, 2)));
            Assert.True(b.Rows(page)[2].Expanded);
            Assert.Equal(DataGridViewTriState.True, b.Do(() => grid.Rows[2].Cells["LogMsg"].Style.WrapMode));

            b.Do(() => b.Field<ToolStripMenuItem>(page, "miCopyLine").PerformClick());
            Assert.StartsWith("Level:\r\nExKnown\r\nDate Time:\r\n", b.Do(() => Clipboard.GetText()));
            b.Do(() => b.Field<ToolStripMenuItem>(page, "miCopyMsg").PerformClick());
            Assert.Equal("access denied\r\n  at first\r\n  at second", b.Do(() => Clipboard.GetText()));

            b.Do(() => grid.Columns["LogLevel"].Width = 91);
            b.Do(() => b.Field<ToolStripButton>(page, "btnSaveGridFormat").PerformClick());
            b.Do(() => grid.Columns["LogLevel"].Width = 40);
            b.Do(() => b.Field<ToolStripButton>(page, "btnRestoreGridFormat").PerformClick());
            Assert.Equal(91, b.Do(() => grid.Columns["LogLevel"].Width));
        }
    }

    [Fact]
    public void ClearAllLogsWhereAllowedAndNotOfferedElsewhere()
    {
        InControlPanel(ClearAllLogsWhereAllowedAndNotOfferedElsewhere_);
    }

    private static void ClearAllLogsWhereAllowedAndNotOfferedElsewhere_()
    {
        string older = WriteOlderLog();
        using (Browser b = new Browser(false))
        {
            Assert.False(b.MenuOffersClear(b.Page(0)));
        }
        using (Browser b = new Browser(true))
        {
            Assert.False(b.MenuOffersClear(b.OpenOlder(older)));
            ucLogTabPage today = b.Page(0);
            Assert.True(b.MenuOffersClear(today));
            b.Do(() => b.Field<ToolStripMenuItem>(today, "clearAllLogsToolStripMenuItem").PerformClick());
            Control listings = b.Field<Control>(b.Field<object>(b.Form, "ucLogList"), "tlpLogListings");
            b.Settle();
            Assert.Equal(new List<string> { "grpThisWeek" }, b.Do(() => Names(listings)));
            Assert.False(File.Exists(older));
            Assert.Equal(1, b.Do(() => b.Field<ucLogTabControl>(b.Form, "ucLogTabs").tcMain.TabCount));
        }
    }

    [Fact]
    public void LookupErrorOnlineSaysTheLookupFailed()
    {
        InControlPanel(LookupErrorOnlineSaysTheLookupFailed_);
    }

    private static void LookupErrorOnlineSaysTheLookupFailed_()
    {
        string older = WriteOlderLog();
        using (Browser b = new Browser(false))
        {
            ucLogTabPage page = b.OpenOlder(older);
            DataGridView grid = b.Grid(page);
            b.Do(() => { grid.Rows[2].Selected = true; grid.CurrentCell = grid.Rows[2].Cells["LogMsg"]; });
            Assert.StartsWith("Error contacting server: ", b.Answer(() => b.Field<ToolStripButton>(page, "btnLookupError").PerformClick()));
        }
    }

    /// <summary>
    /// Runs a scenario in an application domain of its own, set up as the control panel starts:
    /// with its settings file (whose lookup address is this machine, where nothing answers) and
    /// its program environment.
    /// </summary>
    private static void InControlPanel(CrossAppDomainDelegate scenario)
    {
        AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
        setup.ConfigurationFile = Path.Combine(ServiceProcess.BinFolder(), "..", "WControlPanel", "WControlPanel.exe.config");
        AppDomain domain = AppDomain.CreateDomain("WControlPanel", null, setup);
        try
        {
            domain.DoCallBack(delegate { AppEnvironment.Initialize(WDApps.ControlPanel, false, true); });
            domain.SetData("scenario", scenario);
            domain.DoCallBack(RunScenario);
            string failure = (string)domain.GetData("failure");
            if (failure != null)
            {
                throw new Xunit.Sdk.XunitException(failure);
            }
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// A failed assertion cannot cross the domain's border, so its text does.
    /// </summary>
    private static void RunScenario()
    {
        try
        {
            ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("scenario"))();
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e.ToString());
        }
    }

    /// <summary>
    /// Writes the older log beside the service's own and adds it to the history, as the service
    /// does for a log of an earlier day; returns its path.
    /// </summary>
    private static string WriteOlderLog()
    {
        CCommand command = new CCommand(CCommand.CommandType.Command_GetCleanLog);
        command.cLogRequest = new CLogRequest();
        command.cLogRequest.logRequestType = CLogRequest.LogRequestType.GET_START_LOGS;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
        string folder = Path.GetDirectoryName(command.cLogRequest.logToday.logFilename);
        string older = Path.Combine(folder, "WD_Client_" + Older + ".log");
        File.WriteAllText(older, string.Concat(OlderLog));
        CLogSum sum = new CLogSum();
        sum.logFilename = older;
        sum.logDate = Older;
        WD_LOG_SUMMARY history = new WD_LOG_SUMMARY();
        history.Add(sum);
        using (FileStream fs = new FileStream(Path.Combine(folder, "WD_Client_History.log"), FileMode.Create))
        {
            new XmlSerializer(typeof(WD_LOG_SUMMARY)).Serialize(fs, history);
        }
        return older;
    }

    private static List<string> Names(Control parent)
    {
        List<string> names = new List<string>();
        foreach (Control c in parent.Controls)
        {
            names.Add(c.Name);
        }
        return names;
    }

    private static void Invoke(object target, string method, object argument)
    {
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { argument });
    }

    /// <summary>
    /// The log browser opened through its wrapper on a thread of its own, as the control panel
    /// opens it.
    /// </summary>
    private class Browser : IDisposable
    {
        public frmLogBrowser Form;
        private Thread ui;

        public Browser(bool allowClear)
        {
            StartArgs_LogWrapper args = new StartArgs_LogWrapper();
            args.allowClear = allowClear;
            CLogWrapper wrapper = new CLogWrapper();
            wrapper.Event_WrapperClosing += delegate(string client) { Application.ExitThread(); return WelbeTix.OK; };
            ui = new Thread(() => { wrapper.LoadAndShowDialog(args); Application.Run(); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            for (int n = 0; n < 300 && (Form == null || !Form.Visible); n++)
            {
                Thread.Sleep(200);
                Form = Field<frmLogBrowser>(wrapper, "formLogBrowser");
            }
            Settle();
        }

        /// <summary>
        /// Waits until no request or parse is running and today's log is shown.
        /// </summary>
        public void Settle()
        {
            for (int n = 0; n < 300 && (WaitForForm("frmVisualCommandMgr", 0) != null || WaitForForm("frmWorkerThread", 0) != null
                || Do(() => Field<ucLogTabControl>(Form, "ucLogTabs").tcMain.TabCount) == 0); n++)
            {
                Thread.Sleep(200);
            }
        }

        public T Do<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Do(Action a)
        {
            Form.Invoke(a);
        }

        public T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public ucLogTabPage Page(int index)
        {
            return Do(() => (ucLogTabPage)Field<ucLogTabControl>(Form, "ucLogTabs").tcMain.TabPages[index].Controls[0]);
        }

        public List<CLogBrowserDS> Rows(ucLogTabPage page)
        {
            return Field<List<CLogBrowserDS>>(page, "m_listBrws");
        }

        public DataGridView Grid(ucLogTabPage page)
        {
            return (DataGridView)Field<Control>(page, "dgvLogControl").Controls[0];
        }

        /// <summary>
        /// Double-clicks the older log in the history and returns its tab.
        /// </summary>
        public ucLogTabPage OpenOlder(string older)
        {
            Control listings = Field<Control>(Field<object>(Form, "ucLogList"), "tlpLogListings");
            Do(() =>
            {
                foreach (Control period in listings.Controls)
                {
                    if (period.Name != "grpThisWeek")
                    {
                        Invoke(Field<DataGridView>(period, "dgvLogs"), "OnCellDoubleClick", new DataGridViewCellEventArgs(0, 0));
                    }
                }
            });
            Settle();
            return Do(() => (ucLogTabPage)Field<ucLogTabControl>(Form, "ucLogTabs").tcMain.SelectedTab.Controls[0]);
        }

        public bool MenuOffersClear(ucLogTabPage page)
        {
            ContextMenuStrip menu = Field<ContextMenuStrip>(page, "cmGridRowMenu");
            return Do(() =>
            {
                menu.Show(page, new Point(5, 5));
                bool offered = Field<ToolStripMenuItem>(page, "clearAllLogsToolStripMenuItem").Visible;
                menu.Close();
                return offered;
            });
        }

        /// <summary>
        /// Runs a click that ends in a message box, and returns the box's text after closing it.
        /// </summary>
        public string Answer(Action click)
        {
            Form.BeginInvoke(click);
            Form box = WaitForForm("frmWDMsgBox", 30);
            string text = null;
            box.Invoke((MethodInvoker)delegate
            {
                text = box.Controls.Find("lblMessage", true)[0].Text;
                box.Close();
            });
            Do(() => Application.DoEvents());
            return text;
        }

        public void Dispose()
        {
            Do(() => Form.Close());
            ui.Join(10000);
        }
    }

    private static Form WaitForForm(string name, int seconds)
    {
        for (int n = 0; n <= seconds * 5; n++)
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f.GetType().Name == name && f.Visible)
                {
                    return f;
                }
            }
            Thread.Sleep(200);
        }
        return null;
    }
}
