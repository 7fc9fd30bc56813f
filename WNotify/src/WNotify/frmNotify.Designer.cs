using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace WNotify
{
    public class BackgroundForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;

        public BackgroundForm()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
            { this.components.Dispose(); }

            base.Dispose(disposing);
        }
        
        #region Windows Form Designer generated code
        ///
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        ///
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackgroundForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(39, 35);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(93, 35);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(180, 48);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Visible = false;
            // 
            // frmWallpaper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(461, 193);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWallpaper";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Desktop";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

    public class MainForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip tsmiShowProgress;
        private System.Windows.Forms.ToolStripMenuItem miShowProgress;
        private System.Windows.Forms.ToolStripMenuItem miControlPanel;
        private System.Windows.Forms.ToolStripMenuItem miExit;
        private System.Windows.Forms.ToolStripMenuItem miShutdownWindowsAndClean;
        private PowerMessageHandler m_clientSink;
        private string m_texttobrowse;
        public Boolean ClipboardClearPending;
        private bool m_bServiceUp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            { components.Dispose(); }

            base.Dispose(disposing);
        }

        #region private
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.tsmiShowProgress = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miShowProgress = new System.Windows.Forms.ToolStripMenuItem();
            this.miControlPanel = new System.Windows.Forms.ToolStripMenuItem();
            this.miShutdownWindowsAndClean = new System.Windows.Forms.ToolStripMenuItem();
            this.miExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiShowProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.ContextMenuStrip = this.tsmiShowProgress;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // tsmiShowProgress
            // 
            this.tsmiShowProgress.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miShowProgress,
            this.miControlPanel,
            this.miShutdownWindowsAndClean,
            this.miExit});
            this.tsmiShowProgress.Name = "tsmiShowProgress";
            this.tsmiShowProgress.Size = new System.Drawing.Size(249, 92);
            this.tsmiShowProgress.Text = "Show Progress";
            // 
            // miShowProgress
            // 
            this.miShowProgress.Enabled = false;
            this.miShowProgress.Image = ((System.Drawing.Image)(resources.GetObject("miShowProgress.Image")));
            this.miShowProgress.Name = "miShowProgress";
            this.miShowProgress.Size = new System.Drawing.Size(248, 22);
            this.miShowProgress.Text = "Show Progress";
            this.miShowProgress.Click += new System.EventHandler(this.miShowProgress_Click);
            // 
            // miControlPanel
            // 
            this.miControlPanel.Image = ((System.Drawing.Image)(resources.GetObject("miControlPanel.Image")));
            this.miControlPanel.Name = "miControlPanel";
            this.miControlPanel.Size = new System.Drawing.Size(248, 22);
            this.miControlPanel.Text = "Windisk Control Panel";
            this.miControlPanel.Click += new System.EventHandler(this.miControlPanel_Click);
            // 
            // miShutdownWindowsAndClean
            // 
            this.miShutdownWindowsAndClean.Image = ((System.Drawing.Image)(resources.GetObject("miShutdownWindowsAndClean.Image")));
            this.miShutdownWindowsAndClean.Name = "miShutdownWindowsAndClean";
            this.miShutdownWindowsAndClean.Size = new System.Drawing.Size(248, 22);
            this.miShutdownWindowsAndClean.Text = "Shutdown Windows and Clean ...";
            this.miShutdownWindowsAndClean.Click += new System.EventHandler(miShutdownWindowsAndClean_Click);
            // 
            // miExit
            // 
            this.miExit.Name = "miExit";
            this.miExit.Size = new System.Drawing.Size(248, 22);
            this.miExit.Text = "Exit";
            this.miExit.Visible = false;
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // frmNotify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(303, 0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNotify";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FRM";
            this.Load += new System.EventHandler(this.frmNotify_Load);
            this.Shown += new System.EventHandler(this.frmNotify_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmNotify_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmNotify_FormClosing);
            this.tsmiShowProgress.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public MainForm()
        {
            InitializeComponent();

            System.Threading.Thread.CurrentThread.Name = "MAIN_UI";
            
            this.Text = "Windisk";

            //Need this constructed before we get the shutdown request
            m_clientSink = new PowerMessageHandler();
            m_clientSink.SessionEnding += new ShutdownSettingHandler(this.setPendingShutdown);
            m_clientSink.AddSuspendHandler(new System.Windows.Forms.MethodInvoker(this.showWaitingInformation));
            m_clientSink.AddResumeHandler(new System.Windows.Forms.MethodInvoker(this.showPatienceStatus));

            this.notifyIcon1.BalloonTipClicked += new EventHandler(this.notifyIcon1_BalloonTipClicked);
        }

        private void frmNotify_Load(object sender, EventArgs e)
        {
        }

        private void frmNotify_Shown(object sender, EventArgs e)
        {
            FileLogger.SecondaryListener += new StringResultCallback(this.ShowErrorDialogAsync);
            try
            {
                this.Hide();
                EVVELOR.CUIUtils.RefreshNotifyIcon();
                Application.DoEvents();
                while (this.Visible)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                    FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "FormNotVisible", new object[0]);
                }

                Boolean shouldQuit = false;
                if (NotifyCore.scriptMode == NotifyScriptOperationMode.ECMD_CLNSCR_SERVICE_BASED)
                {
    
                    WelbeTix res = EventLogger.IsServiceRunning("WindiskClient");
                    if (res != WelbeTix.WD_SUCCESS)
                    { shouldQuit = true; }
                }

                if (shouldQuit)
                {
                    FileLogger.LogFormatted(WDLogLevel.WD_DLL_INFO_1, "User mode Notify exiting as service is not running", new object[0]);
                    NotifyCore.shutdownRequested = true;
                    this.Close();
                }
                else
                {
                    this.initServiceConnection();
                    Application.DoEvents();
                    if (NotifyCore.scriptMode == NotifyScriptOperationMode.ECMD_NOT_SCRIPTED)
                    { return; }

                    Boolean clientIdle = false;

                    using (LockScope.Acquire(NotifyCore.lockObject))
                    {
                        try
                        {
                            if (NotifyCore.pendingNotify != null && NotifyCore.pendingNotify.cx.StatusInfo.clientStatus == ClientStatus.ECS_IDLE)
                            { clientIdle = true; }
                        }
                        catch (Exception)
                        { FileLogger.LogFormatted(WDLogLevel.WD_DLL_INFO_1, "Failed to read client status before beginning scripted clean", new object[0]); }
                    }

                    if (clientIdle)
                    {
                        if(!NotifyCore.isInitialized)
                        {
                            NotifyCore.isInitialized = true;
                            this.doAutomaticClean();
                        }
                    }
                    else
                    {
                        NotifyCore.progressForm.ShowCleaningInProgress();
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(2000);
                        FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_2, "Automatic cleaning skipped because service was busy", new object[0]);

                        NotifyCore.shutdownRequested = true;
                        this.Close();
                    }
                }
            }
            catch (Exception x)
            { EVVELOR.CMbx.MbxErr("Failed to load Notify application for the following reason: \r\n\r\n" + x.Message); this.Close(); }
        }

        private void doAutomaticClean()
        {
            switch (NotifyCore.autoCleanMode)
            {
                case AutoCleanMode.EACS_SHUTDOWN:
                    this.sendShutAndCleanCommand(CCommand.CommandType.ECMD_CLIENT_SHUTDOWN_AND_CLEAN, true /*getPrompt*/);
                    break;
                case AutoCleanMode.EACS_START_WITHOUT_CLEAN:
                    this.sendShutAndCleanCommand(CCommand.CommandType.ECMD_CLIENT_SHUTDOWN, false/*getPrompt*/);
                    break;
                case AutoCleanMode.EACS_RESTART:
                    this.sendShutAndCleanCommand(CCommand.CommandType.ECMD_CLIENT_RESTART_AND_CLEAN, true /*getPrompt*/);
                    break;
                default:
                    throw new WDException("Unknown AutoCleanSetting: " + NotifyCore.autoCleanMode.ToString());
            }
        }

        private void sendShutAndCleanCommand(CCommand.CommandType type, Boolean getPrompt)
        {
            CCommand c = new CCommand(type);
            c.shutdownInfo = new CShutdownInfo();
            c.shutdownInfo.issuer = WDApps.Notify;

            int sessionID = EventLogger.GetCurrentSessionId();
            c.shutdownInfo.sessionID = sessionID;

            ShutdownSetting setting;
            if (getPrompt) { setting = ShutdownSetting.ESS_SHUTDOWN_WITHOUT_PROMPT; }
            else { setting = ShutdownSetting.ESS_REBOOT_WITHOUT_PROMPT; }

            c.shutdownInfo.shutdownSetting = setting;
            FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "Assigning to command, shutdownSetting: " + c.shutdownInfo.shutdownSetting.ToString(), new object[0]);
            WelbeTix r = NotifyCore.SendCommand(ref c);

            if (r != WelbeTix.WD_SUCCESS)
            {
                FileLogger.LogFormatted(WDLogLevel.WD_DLL_INFO_1, "Notify, terminating in scripting, failed to send its script cleaning command because: " + r.ToString(), new object[0]);
                NotifyCore.shutdownRequested = true;
                this.Close();
            }
        }


        private WelbeTix initServiceConnection()
        {
            WelbeTix stRes = WelbeTix.WD_E_FAILED;
            try
            {
                Int32 sleepTime = 100;
                while (stRes != WelbeTix.WD_SUCCESS && !NotifyCore.shutdownRequested)
                {
                    stRes = EventLogger.IsServiceRunning("WindiskClient");
                    this.updateMenuItems();
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(sleepTime);
                }

                
                //Ensure we don't doUIRefresh from the service until after the initial refresh has been done.
                stRes = WelbeTix.WD_E_FAILED;
                while (stRes != WelbeTix.WD_SUCCESS  && !NotifyCore.shutdownRequested)
                {
                    CCommand c = new CCommand(CCommand.CommandType.ECMD_UI_REFRESH_INITIATE);
                    c.hideAutomaticMbxFailureDescription = true;
                    stRes = NotifyCore.SendCommand(ref c);

                    if (stRes == WelbeTix.WD_SUCCESS)
                    {
                        m_bServiceUp = true;
                    }

                    this.updateMenuItems();
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(sleepTime);
                }

                if (NotifyCore.autoCleanMode == AutoCleanMode.EACS_OFF)
                {
                    //Really important to get the Service to cache our thread's security info ASAP before we do anything nasty.
                    CCommand c2 = new CCommand(CCommand.CommandType.ECMD_CLIENT_SECURITY_UPDATE);
                    stRes = NotifyCore.SendCommand(ref c2);

                    if (stRes != WelbeTix.WD_SUCCESS)
                    { throw new WDException("Command to service failed to cache thread security. Cleaning may be restricted in this logon"); }
                }
            }
            catch (Exception x)
            { FileLogger.LogException(x); }

            return stRes;
        }

        public void RefreshUi()
        {
            try
            {
                if (InvokeRequired)
                {
                    System.Windows.Forms.MethodInvoker mInvoker = new System.Windows.Forms.MethodInvoker(this.updateMenuItems);
                    BeginInvoke(mInvoker);
                }
                else if (IsHandleCreated)
                { this.updateMenuItems(); }
                else
                { FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "InvokeRequired false, UIRefresh", new object[0]); }
            }
            catch (Exception)
            { FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "BeginInvoke failed, UIRefresh", new object[0]); }
        }
        private void updateMenuItems()
        {
            if (!m_bServiceUp)
            {
                this.notifyIcon1.Text = "Windisk starting";
                this.miShowProgress.Enabled = false;
                this.miControlPanel.Enabled = false;
                this.miShutdownWindowsAndClean.Enabled = false;
                return;
            }

            string titleBar = "Windisk";
            if (!String.IsNullOrEmpty(NotifyCore.lastStatusText)) { titleBar += (" " + NotifyCore.lastStatusText);}
            this.notifyIcon1.Text = titleBar;
            
            this.miShutdownWindowsAndClean.Enabled = true;
            this.miControlPanel.Enabled = true;

            using (LockScope.Acquire(NotifyCore.lockObject))
            {
                if (NotifyCore.pendingNotify != null)
                {
                    ClientStatus s = NotifyCore.pendingNotify.cx.StatusInfo.clientStatus;
                    if(s == ClientStatus.ECS_IDLE)
                    { this.miShowProgress.Enabled = false; }
                    else
                    { this.miShowProgress.Enabled = true; }
                }
            }

            

            if (ClipboardClearPending)
            {
                ClipboardClearPending = false;
                try { System.Windows.Forms.Clipboard.Clear(); }
                catch (Exception)
                { }
            }
        }

        private void frmNotify_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            try
            {
                if (NotifyCore.shutdownRequested) //We've already said we're closing and we're just closing all forms
                {
                    EventLogger.WriteEventLogEntry("frmNotify_FormClosing (pre-ordered)", EventLogEntryType.Information);
                    try { NotifyCore.progressForm.Close(); }
                    catch { }

                    return;
                }

                //Check with the service to find out if we're allowed to close down
                WelbeTix res = EventLogger.IsServiceRunning("WindiskClient");
                this.m_bServiceUp = res == WelbeTix.WD_SUCCESS;
                if (m_bServiceUp)
                {
                    ShutdownSetting ss = NotifyCore.shutdownMode;
                    NotifyCore.shutdownMode = ShutdownSetting.ESS_NONE;
                    FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "frmNotify_FormClosing. shutdownSetting last detected from WM is: {0}", new object[] { ss.ToString() });

                    switch (ss)
                    {
                        case ShutdownSetting.ESS_LOGOFF_WITH_PROMPT:
                        case ShutdownSetting.ESS_SHUTDOWN_WITH_PROMPT:
                            if (!this.showOrLogoffOrShutdown(ss))
                            { break; }
                            
                            EventLogger.WriteEventLogEntry("FrmNotify setting e.cancel", EventLogEntryType.Information);
                            e.Cancel = true;
                            break;

                        case ShutdownSetting.ESS_RESTART_MANAGER:
                            FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "Restart manager command. App terminating", new object[0]);
                            break;

                        case ShutdownSetting.ESS_SHUTDOWN_PROMPT_BY_USER:
                            FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "Critical shutdown order received, presumed to be VISTA+ USER shutdown order. App terminating", new object[0]);
                            break;

                        case ShutdownSetting.ESS_REBOOT_WITHOUT_PROMPT:
                        case ShutdownSetting.ESS_SHUTDOWN_WITHOUT_PROMPT:
                            FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "Auto shutdown order received. App terminating", new object[0]);
                            break;
                        case ShutdownSetting.ESS_NONE:
                            break;
                        default:
                            EventLogger.WriteEventLogEntry("Notify App closing for an unexpected or undefined reason: " + ss.ToString(), EventLogEntryType.Error);
                            break;
                    }

                    if (!e.Cancel)
                    {
                        NotifyCore.shutdownRequested = true;
                        FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "Ordering frmProgress to close", new object[0]);
                        try { NotifyCore.progressForm.Close(); }
                        catch {/*Swallow*/}
                    }
                }
                else
                {
                    String s = "frmNotify_FormClosing skipped because service not up";
                    EventLogger.WriteEventLogEntry(s, EventLogEntryType.Information);
                    NotifyCore.shutdownRequested = true; //if it's not running, Close and don't bother to check. Must be user trying to close open dialog.
                }
            }
            catch (Exception x)
            { FileLogger.LogException(x); }
        }

        private Boolean showOrLogoffOrShutdown(ShutdownSetting eShutdown)
        {
            Boolean blocked = false; //Method is not blocked, or cannot be confirmed to be blocked - default false

            String s = "Notify: Informing service of shutdown request";
            FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, s, new object[0]);
            CNotifyFormCloseInfo c = new CNotifyFormCloseInfo();
            c.shutdownSetting = eShutdown;

            int sessionID = EventLogger.GetCurrentSessionId();
            c.sessionID = sessionID;
            CCommand com = new CCommand(CCommand.CommandType.ECMD_NOTIFY_FORM_CLOSING);
            com.notifyFormCloseInfo = c;

            WelbeTix wr = NotifyCore.SendCommand(ref com);
            if (wr == WelbeTix.WD_SUCCESS)
            {
                if (com.commandNotify != null && com.commandNotify.commandType == CCommandNotify.CommandType.ECNT_BLOCK_SHUTDOWN)
                {
                    s = "Notify: Cancelling/blocking shutdown";
                    FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, s, new object[0]);
                    blocked = true;

                    if (AppEnvironment.OsInfo.Family < OsVersionInfo.WDOSFamily.Vista)
                    { throw new WDException("No cancel available on this OS"); }

                    this.ShowCleaningNotice();
                }
            }
            else
            { FileLogger.LogFormatted(WDLogLevel.WD_DLL_INFO_1, "frmNotify _Logoff_Or_Shutdown_ failed to send initial command to service: " + wr.ToString(), new object[0]); }

            return blocked;
        }

        private void frmNotify_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            String s = "frmNotify closed";
            EventLogger.WriteEventLogEntry(s, EventLogEntryType.Information);
        }

        public WelbeTix ShowBalloonTip(string balloonText, string textToOpenInBrowser)
        {
            WelbeTix res = WelbeTix.WD_SUCCESS;
            try
            {
                if (textToOpenInBrowser != null)
                {
                    m_texttobrowse = textToOpenInBrowser;
                }
                else
                {
                    m_texttobrowse = null;
                }

                notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                notifyIcon1.BalloonTipTitle = "Windisk";
                notifyIcon1.BalloonTipText = balloonText;
                notifyIcon1.ShowBalloonTip(30000);
            }
            catch (Exception x)
            { res = WelbeTix.WD_E_FAILED; FileLogger.LogException(x); }

            return res;
        }

        private void startControlPanel()
        {
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                // Joined with the host's separator: under Mono "bin\WControlPanel.exe" would run with the folder above bin as its base.
                p.StartInfo.FileName = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "WControlPanel.exe");
                p.StartInfo.CreateNoWindow = true;
                p.Start();
            }
            catch (Exception x)
            { EVVELOR.CMbx.MbxErr("Failed to start control panel: " + x.Message); }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m_clientSink != null)
            { m_clientSink.ProcessWindowMessage(m); }

            base.WndProc(ref m);
        }

        private void setPendingShutdown(ShutdownSetting ePending)
        {
            NotifyCore.shutdownMode = ePending;
        }

        private void showWaitingInformation()
        {
        }

        private void showPatienceStatus()
        {
        }

        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            try
            {
                if (m_texttobrowse != null)
                {
                    if (m_texttobrowse == "PROGRESS")
                    { NotifyCore.ShowCompletedProgress(); }
                    else
                    {
                        EVVELOR.CUIUtils.LaunchURLInDefaultBrowser(m_texttobrowse);
                        m_texttobrowse = null;
                    }
                }
            }
            catch (Exception x)
            { FileLogger.LogException(x); }
        }

        public WelbeTix ShowErrorDialogAsync(string errorText)
        {
            WelbeTix res = WelbeTix.WD_SUCCESS;
            try
            {
                StringResultCallback mi = new StringResultCallback(this.ShowErrorDialog);
                object[] args = { errorText };
                this.BeginInvoke((System.Delegate)mi, args);
            }
            catch (Exception)
            { res = WelbeTix.WD_E_FAILED; }

            return res;
        }

        public WelbeTix ShowErrorDialog(string errorText)
        {
            WelbeTix res = WelbeTix.WD_SUCCESS;
            try
            {
                errorText = errorText.Trim();
                
                EVVELOR.frmErrorDisplay fErr = new EVVELOR.frmErrorDisplay(errorText, NotifyCore.currentOptions.proxy, NotifyCore.currentOptions.proxyOrNull, NotifyCore.currentOptions.proxyPort);
                fErr.ShowDialog(this);
            }
            catch (Exception)
            { res = WelbeTix.WD_E_FAILED; }

            return res;
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            if (m_bServiceUp)
            { this.startControlPanel(); }
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {
            try
            {
                // .NET raises the icon's Click with MouseEventArgs, Mono with plain EventArgs.
                MouseEventArgs m = e as MouseEventArgs;
                if (m != null)
                { MouseButtons j = m.Button; }
            }
            catch (Exception x)
            { FileLogger.LogException(x); }
        }

        private void miShowProgress_Click(object sender, EventArgs e)
        {
            try
            { NotifyCore.ShowCompletedProgress(); }
            catch (Exception x)
            { FileLogger.LogException(x); }
        }


        private void miControlPanel_Click(object sender, EventArgs e)
        {
            this.startControlPanel();
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            NotifyCore.shutdownRequested = true;
            this.Close();
        }

        private void miShutdownWindowsAndClean_Click(object sender, EventArgs e)
        {
            EVVELOR.CUIUtils.LaunchShutdownDialog();
        }

        #endregion

        #region public
        public void ShowCleaningNotice()
        {
            string s = "Automated Cleaning is in progress. This may take a long time";

            SystemPower.CreateShutdownBlock(this.Handle, s);
        }

        public void CloseCleaningNotice()
        {
            SystemPower.DestroyShutdownBlock(this.Handle);
        } 
        #endregion
    }
}
