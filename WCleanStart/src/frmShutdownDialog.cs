/*
 * Dialog that lets the user choose what to clean and then log off, shut down or restart. The
 * constructor creates three custom power checkboxes and places them above their labels. Clicking
 * one calls CCleanCore.StartCleaning with the type read from the two clean checkboxes, then closes
 * the form. Permissions come from CCleanCore.optionsMiniSet, so the dialog must only be built
 * after that field is set. A shared close flag makes the closing handler relaunch the program as
 * administrator, and file-logger messages are posted to the form's thread to show an error dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


using EVVELOR;

public class frmShutdownDialog : Form
{
    // Required designer variable
    // from UI painter
    private IContainer components = null;

    private TableLayoutPanel tlpMain;

    private Label lblShutdown;
    private TableLayoutPanel tlpShutdowns;
    private PictureBox pictureBox1;
    private ToolTip toolTip1;
    private Label lblRestart;
    private FlowLayoutPanel flpCheckboxes;
    private CheckBox cbCleanAllUsers;
    private CheckBox cbCleanSystem;
    private Label label1;
    private Button btnAdmin;

    /// <summary>
    /// Power-action checkboxes, created in the constructor rather than by the designer.
    /// </summary>
    private ucCheckBox checkBox_Logoff;
    private ucCheckBox checkBox_Restart;
    private ucCheckBox checkBox_Shutdown;

    /// <summary>
    /// When true, FormClosed relaunches the program as administrator. The Admin button sets it, and
    /// so does OnShownStuff when no cleaning is allowed.
    /// </summary>
    private bool itshouldcloseTHEdialog;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(frmShutdownDialog));
        tlpMain = new TableLayoutPanel();
        pictureBox1 = new PictureBox();
        tlpShutdowns = new TableLayoutPanel();
        lblShutdown = new Label();
        lblRestart = new Label();
        label1 = new Label();
        btnAdmin = new Button();
        flpCheckboxes = new FlowLayoutPanel();
        cbCleanAllUsers = new CheckBox();
        cbCleanSystem = new CheckBox();
        toolTip1 = new ToolTip(components);
        tlpMain.SuspendLayout();
        ((ISupportInitialize)(pictureBox1)).BeginInit();
        tlpShutdowns.SuspendLayout();
        flpCheckboxes.SuspendLayout();
        SuspendLayout();
        //
        // tlpMain
        //
        tlpMain.AutoSize = true;
        tlpMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tlpMain.ColumnCount = 2;
        tlpMain.ColumnStyles.Add(new ColumnStyle());
        tlpMain.ColumnStyles.Add(new ColumnStyle());
        tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
        tlpMain.Controls.Add(pictureBox1, 0, 0);
        tlpMain.Controls.Add(tlpShutdowns, 1, 0);
        tlpMain.Dock = DockStyle.Fill;
        tlpMain.Location = new Point(0, 0);
        tlpMain.Name = "tlpMain";
        tlpMain.Padding = new Padding(8);
        tlpMain.RowCount = 1;
        tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlpMain.Size = new Size(751, 229);
        tlpMain.TabIndex = 5;
        //
        // pictureBox1
        //
        pictureBox1.Anchor = AnchorStyles.None;
        pictureBox1.BackgroundImage = (Image)resources.GetObject("pictureBox1.BackgroundImage");
        pictureBox1.BackgroundImageLayout = ImageLayout.None;
        pictureBox1.Location = new Point(16, 90);
        pictureBox1.Margin = new Padding(8);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new Size(48, 48);
        pictureBox1.TabIndex = 16;
        pictureBox1.TabStop = false;
        //
        // tlpShutdowns
        //
        tlpShutdowns.Anchor = AnchorStyles.None;
        tlpShutdowns.AutoSize = true;
        tlpShutdowns.BackColor = SystemColors.Control;
        tlpShutdowns.ColumnCount = 6;
        tlpShutdowns.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlpShutdowns.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlpShutdowns.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlpShutdowns.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlpShutdowns.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlpShutdowns.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlpShutdowns.Controls.Add(lblShutdown, 2, 1);
        tlpShutdowns.Controls.Add(lblRestart, 3, 1);
        tlpShutdowns.Controls.Add(label1, 0, 1);
        tlpShutdowns.Controls.Add(btnAdmin, 5, 0);
        tlpShutdowns.Controls.Add(flpCheckboxes, 4, 0);
        tlpShutdowns.Location = new Point(234, 79);
        tlpShutdowns.Margin = new Padding(0);
        tlpShutdowns.Name = "tlpShutdowns";
        tlpShutdowns.Padding = new Padding(4);
        tlpShutdowns.RowCount = 2;
        tlpShutdowns.RowStyles.Add(new RowStyle());
        tlpShutdowns.RowStyles.Add(new RowStyle());
        tlpShutdowns.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        tlpShutdowns.Size = new Size(346, 70);
        tlpShutdowns.TabIndex = 15;
        //
        // lblShutdown
        //
        lblShutdown.Anchor = AnchorStyles.None;
        lblShutdown.AutoSize = true;
        lblShutdown.Location = new Point(58, 49);
        lblShutdown.Margin = new Padding(4);
        lblShutdown.Name = "lblShutdown";
        lblShutdown.Size = new Size(60, 13);
        lblShutdown.TabIndex = 10;
        lblShutdown.Text = "Shut Down";
        //
        // lblRestart
        //
        lblRestart.Anchor = AnchorStyles.None;
        lblRestart.AutoSize = true;
        lblRestart.Location = new Point(126, 49);
        lblRestart.Margin = new Padding(4);
        lblRestart.Name = "lblRestart";
        lblRestart.Size = new Size(41, 13);
        lblRestart.TabIndex = 10;
        lblRestart.Text = "Restart";
        //
        // label1
        //
        label1.Anchor = AnchorStyles.None;
        label1.AutoSize = true;
        label1.Location = new Point(8, 49);
        label1.Margin = new Padding(4);
        label1.Name = "label1";
        label1.Size = new Size(42, 13);
        label1.TabIndex = 12;
        label1.Text = "Log Off";
        //
        // btnAdmin
        //
        btnAdmin.Anchor = AnchorStyles.None;
        btnAdmin.AutoSize = true;
        btnAdmin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        btnAdmin.Image = (Image)resources.GetObject("btnAdmin.Image");
        btnAdmin.Location = new Point(293, 11);
        btnAdmin.Name = "btnAdmin";
        tlpShutdowns.SetRowSpan(btnAdmin, 2);
        btnAdmin.Size = new Size(46, 47);
        btnAdmin.TabIndex = 18;
        btnAdmin.Text = "Admin";
        btnAdmin.TextImageRelation = TextImageRelation.ImageAboveText;
        toolTip1.SetToolTip(btnAdmin, "Elevate to Administrator");
        btnAdmin.UseVisualStyleBackColor = true;
        btnAdmin.Click += new EventHandler(btnAdmin_Click);
        //
        // flpCheckboxes
        //
        flpCheckboxes.Anchor = AnchorStyles.None;
        flpCheckboxes.AutoSize = true;
        flpCheckboxes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        flpCheckboxes.Controls.Add(cbCleanAllUsers);
        flpCheckboxes.Controls.Add(cbCleanSystem);
        flpCheckboxes.FlowDirection = FlowDirection.TopDown;
        flpCheckboxes.Location = new Point(179, 12);
        flpCheckboxes.Margin = new Padding(8);
        flpCheckboxes.Name = "flpCheckboxes";
        tlpShutdowns.SetRowSpan(flpCheckboxes, 2);
        flpCheckboxes.Size = new Size(103, 46);
        flpCheckboxes.TabIndex = 11;
        //
        // cbCleanAllUsers
        //
        cbCleanAllUsers.AutoSize = true;
        cbCleanAllUsers.Location = new Point(3, 3);
        cbCleanAllUsers.Name = "cbCleanAllUsers";
        cbCleanAllUsers.Size = new Size(97, 17);
        cbCleanAllUsers.TabIndex = 5;
        cbCleanAllUsers.Text = "Clean All Users";
        toolTip1.SetToolTip(cbCleanAllUsers, "Clean All Users Scheduled Configurations");
        cbCleanAllUsers.UseVisualStyleBackColor = true;
        cbCleanAllUsers.CheckedChanged += new EventHandler(UpdateShutdownObjectsVisibility);
        //
        // cbCleanSystem
        //
        cbCleanSystem.AutoSize = true;
        cbCleanSystem.Location = new Point(3, 26);
        cbCleanSystem.Name = "cbCleanSystem";
        cbCleanSystem.Size = new Size(90, 17);
        cbCleanSystem.TabIndex = 6;
        cbCleanSystem.Text = "Clean System";
        toolTip1.SetToolTip(cbCleanSystem, "Clean System");
        cbCleanSystem.UseVisualStyleBackColor = true;
        cbCleanSystem.CheckedChanged += new EventHandler(this.cbCleanSystem_CheckedChanged);
        //
        // frmShutdownDialog
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BackgroundImageLayout = ImageLayout.None;
        ClientSize = new Size(751, 229);
        Controls.Add(tlpMain);
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "frmShutdownDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Shown += new EventHandler(frmShutdownDialog_Shown);
        FormClosed += new FormClosedEventHandler(frmShutdownDialog_FormClosed);
        tlpMain.ResumeLayout(false);
        tlpMain.PerformLayout();
        ((ISupportInitialize)(pictureBox1)).EndInit();
        tlpShutdowns.ResumeLayout(false);
        tlpShutdowns.PerformLayout();
        flpCheckboxes.ResumeLayout(false);
        flpCheckboxes.PerformLayout();
        ResumeLayout(false);
        PerformLayout();

    }

    #endregion


    public frmShutdownDialog()
    {
        InitializeComponent();

        Text = "Windisk - Shutdown Windows and Clean";

        checkBox_Restart = new ucCheckBox(ucCheckBox.CheckBoxType.keepWindowOpen);
        checkBox_Shutdown = new ucCheckBox(ucCheckBox.CheckBoxType.powerOff);
        checkBox_Logoff = new ucCheckBox(ucCheckBox.CheckBoxType.logOff);

        checkBox_Logoff.Click += new EventHandler(checkBox_Logoff_Click);
        checkBox_Restart.Click += new EventHandler(checkBox_Restart_Click);
        checkBox_Shutdown.Click += new EventHandler(checkBox_Shutdown_Click);

        checkBox_Logoff.Anchor = AnchorStyles.None;
        checkBox_Restart.Anchor = AnchorStyles.None;
        checkBox_Shutdown.Anchor = AnchorStyles.None;

        // Row 0, columns 0, 2 and 3, sit above the Log Off, Shut Down and Restart labels that the
        // designer placed in row 1.
        this.tlpShutdowns.Controls.Add(checkBox_Logoff, 0, 0);
        this.tlpShutdowns.Controls.Add(checkBox_Shutdown, 2, 0);
        this.tlpShutdowns.Controls.Add(checkBox_Restart, 3, 0);


        WelbeTix ret = ElevationChecker.GetElevation();
        // The process is already elevated, so the Admin button is disabled.
        if (ret == WelbeTix.WD_SUCCESS)
        {
            this.btnAdmin.Enabled = false;
        }

        // No clean box is checked yet, so only the Shut Down checkbox starts enabled.
        this.UpdateShutdownObjectsVisibility();
    }

    void frmShutdownDialog_Shown(object sender, EventArgs e)
    {
        // Subscribing here means the form's window handle already exists when
        // LogMbxCallback_Invoker calls BeginInvoke.
        FileLogger.SecondaryListener += new StringResultCallback(LogMbxCallback_Invoker);

        OnShownStuff();
    }

    /// <summary>
    /// Enables the cleaning options the current user is allowed to start.
    /// 
    /// If none of them is allowed, the dialog closes
    /// </summary>
    private void OnShownStuff()
    {
        // Setting the flag means FormClosed also relaunches as administrator in this case, not
        // only after the Admin button.
        if (CCleanCore.optionsMiniSet.ALLOW_USER_STARTCLEANING == false
            && !CCleanCore.optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS
            && !CCleanCore.optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM)
        {
            // Can't start cleaning
            itshouldcloseTHEdialog = true;
            Application.DoEvents();
            Close();
            return;
        }

        SetChkClean_EnabledHelper_((cbCleanAllUsers), CCleanCore.optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS);
        SetChkClean_EnabledHelper_((cbCleanSystem), CCleanCore.optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM);
    }

    private void SetChkClean_EnabledHelper_(CheckBox chk__, bool enable__)
    {
        chk__.Enabled = enable__;
    }

    /// <summary>
    /// When the dialog closes as a result of the user asking for administrator privilege, 
    /// the application is launched again as administrator
    /// </summary>
    void frmShutdownDialog_FormClosed(object sender, FormClosedEventArgs e)
    {
        if (itshouldcloseTHEdialog)
            CUIUtils.LaunchThisExeAsAdmin(null);
    }

    void checkBox_Logoff_Click(object sender, EventArgs e)
    {
        try
        {
            CCleanCore.StartCleaning(CleanStart_ShutdownType.Logoff, _getCheckedCleaningType());
            // Disabling the form and pumping messages before Close keeps further clicks out; the
            // close flag stays false, so no relaunch follows.
            this.Enabled = false;
            Application.DoEvents();
            this.Close();
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
    }

    void checkBox_Shutdown_Click(object sender, EventArgs e)
    {
        try
        {
            CCleanCore.StartCleaning(CleanStart_ShutdownType.Shutdown, _getCheckedCleaningType());
            this.Enabled = false;
            Application.DoEvents();
            this.Close();
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
    }

    void checkBox_Restart_Click(object sender, EventArgs e)
    {
        try
        {
            CCleanCore.StartCleaning(CleanStart_ShutdownType.Restart, _getCheckedCleaningType());
            this.Enabled = false;
            Application.DoEvents();
            this.Close();
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
    }

    /// <summary>
    /// All Users alone gives CleanerAllUsersClean, and All Users with System gives the combined
    /// type. Anything without All Users, including System alone or nothing checked, falls back to
    /// CleanerSystemClean.
    /// </summary>
    private CleaningType _getCheckedCleaningType()
    {
        CleaningType ctype = CleaningType.none;
        if (cbCleanAllUsers.Checked)
        {
            if (!cbCleanSystem.Checked)
                ctype = CleaningType.CleanerAllUsersClean;
            else
                ctype = CleaningType.CleanerAllUsersClean_SystemClean;
        }
        if (ctype == CleaningType.none)
            ctype = CleaningType.CleanerSystemClean;
        return ctype;
    }


    private void btnAdmin_Click(object sender, EventArgs e)
    {
        // Closing with the flag set makes FormClosed relaunch the program as administrator.
        itshouldcloseTHEdialog = true;

        Application.DoEvents();

        Close();
    }

    /// <summary>
    /// Called by the file logger, possibly off the UI thread. It posts the text to
    /// LogErrorsCallback_Invoked and returns success at once, without waiting for the dialog; if
    /// posting throws, it returns ERROR_UNKNOWN.
    /// </summary>
    public WelbeTix LogMbxCallback_Invoker(string s)
    {
        WelbeTix ret = WelbeTix.WD_SUCCESS;
        try
        {
            StringResultCallback h = new StringResultCallback(LogErrorsCallback_Invoked);

            object[] o = { (object)s };

            this.BeginInvoke(h, o);
        }
        catch (Exception e)
        {
            return WelbeTix.ERROR_UNKNOWN;
        }
        return ret;
    }

    public WelbeTix LogErrorsCallback_Invoked(string s)
    {
        WelbeTix ret = WelbeTix.WD_SUCCESS;
        try
        {
            s = s.Trim();
            // Shows the trimmed text modally, with the proxy settings from optionsMiniSet; any
            // exception becomes ERROR_UNKNOWN.
            frmErrorDisplay errdlg = new frmErrorDisplay(s, CCleanCore.optionsMiniSet.proxy, CCleanCore.optionsMiniSet.proxyOrNull, CCleanCore.optionsMiniSet.proxyPort);
            errdlg.ShowDialog(this);
        }
        catch (Exception)
        {
            return WelbeTix.ERROR_UNKNOWN;
        }
        return ret;
    }

    private void cbCleanSystem_CheckedChanged(object sender, EventArgs e)
    {
        UpdateShutdownObjectsVisibility();
    }

    void UpdateShutdownObjectsVisibility(object sender, EventArgs e)
    {
        UpdateShutdownObjectsVisibility();
    }

    private void UpdateShutdownObjectsVisibility()
    {
        // Log Off and Restart are enabled only while a clean box is checked, and Shut Down only
        // while none is. For example, checking Clean System disables Shut Down and enables the
        // other two.
        bool oneChecked = (cbCleanAllUsers.Checked || cbCleanSystem.Checked);
        this.checkBox_Logoff.Enabled = oneChecked;
        this.checkBox_Restart.Enabled = oneChecked;
        this.checkBox_Shutdown.Enabled = !oneChecked;
    }
}
