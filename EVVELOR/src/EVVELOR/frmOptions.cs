using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The options window: a tree of the option sections (system sections, and the options of
    /// each account or of the bulk set) beside the options panel, which builds the page of the
    /// chosen section. Loading, saving and deleting are left to the wrapper through the events.
    /// </summary>
    public class frmOptions : Form
    {
        public delegate WelbeTix dLoadOBFE(ref COptionsBucket_ForEditing ob_fe);

        public event EventArgsOptionsClosing.dPassMe Event_FormReallyClosing;
        public event CCommand.dPassMeRef Event_Command;
        public event dLoadOBFE Event_LoadBulk_OBFE;
        public event SaveOptionsArgs.dPassMeRef Event_SaveBulk;
        public event ResultCallback Event_DeleteBulk;

        private class CNode
        {
            public TreeNodeType type;
            public List<COptionDataItem> odi;
            public List<COptionDataItem_Live> odil;
            public ucPanelOD.ToolstripType toolstrip;
            public string accountName;
        }

        private StartArgs_FrmOptions _startArgs;
        private COptionsBucket_ForEditing _obfe;
        private List<CDrive> _drives;
        private bool _reallyClosing = false;

        private ToolStrip tsMain;
        private ToolStripButton tsbSave;
        private ToolStripButton tsbLoad;
        private ToolStripButton tsbSaveAs;
        private ToolStripButton tsbDelete;
        private ToolStripButton tsbClose;
        private TreeView tvOptions;
        private ucPanelOD ucPanel;
        private StatusStrip ssMain;
        private ToolStripStatusLabel tsslStatus;

        public frmOptions(StartArgs_FrmOptions startArgs)
        {
            _startArgs = startArgs;
            InitializeComponent();

            ucPanelOD.StartArgs sa = new ucPanelOD.StartArgs();
            sa.optionsMode = startArgs.optionsMode;
            sa.licenseInfo = startArgs.licenseInfo;
            sa.cx = startArgs.cx;
            sa.toolStripStatusLabel = tsslStatus;
            sa.parent = this;
            ucPanel = new ucPanelOD(sa);
            ucPanel.Dock = DockStyle.Fill;
            ucPanel.machineName = Environment.MachineName;
            ucPanel.Event_SetStatusBarError += delegate(string error) { tsslStatus.Text = error; };
            ucPanel.Event_ClearStatusBarError += delegate() { tsslStatus.Text = string.Empty; };
            Controls.Add(ucPanel);
            ucPanel.BringToFront();

            bool bulk = startArgs.optionsMode == OptionsMode.BULK;
            tsbLoad.Visible = bulk;
            tsbSaveAs.Visible = bulk;
            tsbDelete.Visible = bulk;
            Text = "Options - " + startArgs.formTitle;
            COptionsLock.Initialize(this);
        }

        private void InitializeComponent()
        {
            this.tsMain = new ToolStrip();
            this.tsbSave = new ToolStripButton();
            this.tsbLoad = new ToolStripButton();
            this.tsbSaveAs = new ToolStripButton();
            this.tsbDelete = new ToolStripButton();
            this.tsbClose = new ToolStripButton();
            this.tvOptions = new TreeView();
            this.ssMain = new StatusStrip();
            this.tsslStatus = new ToolStripStatusLabel();
            this.SuspendLayout();
            //
            // tsMain
            //
            this.tsMain.GripStyle = ToolStripGripStyle.Hidden;
            this.tsMain.Items.AddRange(new ToolStripItem[] { this.tsbSave, this.tsbLoad, this.tsbSaveAs, this.tsbDelete, this.tsbClose });
            this.tsMain.Name = "tsMain";
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Text = "Save";
            this.tsbSave.Click += new EventHandler(this.tsbSave_Click);
            this.tsbLoad.Name = "tsbLoad";
            this.tsbLoad.Text = "Load";
            this.tsbLoad.Click += new EventHandler(this.tsbLoad_Click);
            this.tsbSaveAs.Name = "tsbSaveAs";
            this.tsbSaveAs.Text = "Save As";
            this.tsbSaveAs.Click += new EventHandler(this.tsbSaveAs_Click);
            this.tsbDelete.Name = "tsbDelete";
            this.tsbDelete.Text = "Delete";
            this.tsbDelete.Click += new EventHandler(this.tsbDelete_Click);
            this.tsbClose.Name = "tsbClose";
            this.tsbClose.Text = "Close";
            this.tsbClose.Click += new EventHandler(this.tsbClose_Click);
            //
            // tvOptions
            //
            this.tvOptions.Dock = DockStyle.Left;
            this.tvOptions.HideSelection = false;
            this.tvOptions.Name = "tvOptions";
            this.tvOptions.Width = 180;
            this.tvOptions.BeforeSelect += new TreeViewCancelEventHandler(this.tvOptions_BeforeSelect);
            this.tvOptions.AfterSelect += new TreeViewEventHandler(this.tvOptions_AfterSelect);
            //
            // ssMain
            //
            this.ssMain.Items.Add(this.tsslStatus);
            this.ssMain.Name = "ssMain";
            this.tsslStatus.Name = "tsslStatus";
            //
            // frmOptions
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(700, 560);
            this.Controls.Add(this.tvOptions);
            this.Controls.Add(this.tsMain);
            this.Controls.Add(this.ssMain);
            this.Name = "frmOptions";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.frmOptions_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shows the window and loads the options into it; when nothing can be loaded the window
        /// closes again.
        /// </summary>
        public void LoadAndShowDialog()
        {
            Show();
            if (LoadOptions() != WelbeTix.WD_OK && _obfe == null)
            {
                _reallyClosing = true;
                Close();
            }
        }

        /// <summary>
        /// Validates the fields of the shown page; an invalid one keeps its error and the focus.
        /// </summary>
        public bool CustomValidateChildren()
        {
            return ValidateChildren(ValidationConstraints.Enabled | ValidationConstraints.Visible);
        }

        private WelbeTix LoadOptions()
        {
            COptionsBucket_ForEditing obfe = null;
            WelbeTix res = Event_LoadBulk_OBFE(ref obfe);
            if (res == WelbeTix.WD_OK)
            {
                _obfe = obfe;
                EventLogger.GetDrives(out _drives, false);
                ucPanel.dataChanged = false;
                FillTree();
            }
            return res;
        }

        private void FillTree()
        {
            tvOptions.BeginUpdate();
            tvOptions.Nodes.Clear();
            TreeNode root = tvOptions.Nodes.Add(string.IsNullOrEmpty(_obfe.bulkSetName) ? _startArgs.formTitle : _obfe.bulkSetName);
            AddSections(root.Nodes.Add("System"), _obfe.sys, _obfe.sysl, TreeNodeType.SystemOD, null);
            if (_startArgs.optionsMode == OptionsMode.BULK)
            {
                AddSections(root.Nodes.Add("Bulk"), _obfe.bo, _obfe.bol, TreeNodeType.BulkUsersOD, null);
            }
            else
            {
                TreeNode users = root.Nodes.Add("Users");
                foreach (KeyValuePair<string, WD_A_OPTIONDATA_LIVE> account in _obfe.usersl)
                {
                    WD_A_OPTIONDATA statics = _obfe.users.ContainsKey(account.Key) ? _obfe.users[account.Key] : _obfe.users["[All Users]"];
                    foreach (KeyValuePair<string, COptionData_Live> section in account.Value)
                    {
                        AddNode(users, account.Key, TreeNodeType.UserConfigOD, statics[section.Key].options, section.Value.options, ucPanelOD.ToolstripType.User, account.Key);
                    }
                }
            }
            root.ExpandAll();
            tvOptions.EndUpdate();
            tvOptions.SelectedNode = root.Nodes[0].Nodes[0];
        }

        private void AddSections(TreeNode parent, WD_A_OPTIONDATA statics, WD_A_OPTIONDATA_LIVE live, TreeNodeType type, string accountName)
        {
            foreach (KeyValuePair<string, COptionData_Live> section in live)
            {
                // Sections whose items choose their pages (the users' options) get the page bar.
                List<COptionDataItem> items = statics[section.Key].options;
                ucPanelOD.ToolstripType toolstrip = items.Count > 0 && items[0].tsb != null ? ucPanelOD.ToolstripType.User : ucPanelOD.ToolstripType.NONE;
                AddNode(parent, section.Key, type, items, section.Value.options, toolstrip, accountName);
            }
        }

        private void AddNode(TreeNode parent, string text, TreeNodeType type, List<COptionDataItem> odi, List<COptionDataItem_Live> odil, ucPanelOD.ToolstripType toolstrip, string accountName)
        {
            CNode n = new CNode();
            n.type = type;
            n.odi = odi;
            n.odil = odil;
            n.toolstrip = toolstrip;
            n.accountName = accountName;
            parent.Nodes.Add(text).Tag = n;
        }

        void tvOptions_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // A section without a node of its own, or an invalid field on the shown page, keeps
            // the current page.
            if (e.Node.Tag == null || !CustomValidateChildren())
            {
                e.Cancel = true;
            }
        }

        void tvOptions_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CNode n = (CNode)e.Node.Tag;
            ucPanel.SetDataPointers(n.type, n.odi, n.odil, _drives);
            ucPanel.SetAccountName(n.accountName);
            ucPanel.RedrawPanel(n.toolstrip);
        }

        private void Save(BulkSaveType bst)
        {
            if (!CustomValidateChildren())
            {
                return;
            }
            SaveOptionsArgs sao = new SaveOptionsArgs();
            sao.bst = bst;
            sao.ob_do = new COptionsBucket_DataOnly();
            sao.ob_do.sysl = _obfe.sysl;
            sao.ob_do.usersl = _obfe.usersl;
            sao.ob_do.bol = _obfe.bol;
            sao.ob_do.serverl = _obfe.serverl;
            sao.ob_do.scheduledConfigs = _obfe.scheduledConfigs;
            sao.ob_do.bulkSetName = _obfe.bulkSetName;
            if (Event_SaveBulk(ref sao) == WelbeTix.WD_OK)
            {
                ucPanel.dataChanged = false;
                _obfe.bulkSetName = sao.ob_do.bulkSetName;
                tvOptions.Nodes[0].Text = string.IsNullOrEmpty(_obfe.bulkSetName) ? _startArgs.formTitle : _obfe.bulkSetName;
                tsslStatus.Text = "Options saved";
            }
            else
            {
                tsslStatus.Text = "Options not saved";
            }
        }

        void tsbSave_Click(object sender, EventArgs e)
        {
            Save(BulkSaveType.SaveThisBulkToCurrentFolder);
        }

        void tsbSaveAs_Click(object sender, EventArgs e)
        {
            Save(BulkSaveType.SaveBulkAs);
        }

        void tsbLoad_Click(object sender, EventArgs e)
        {
            if (ucPanel.CloseWithConfirmations() != WelbeTix.WD_FAILCANCEL)
            {
                LoadOptions();
            }
        }

        void tsbDelete_Click(object sender, EventArgs e)
        {
            Event_DeleteBulk();
        }

        void tsbClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closes the window without asking, as when the options session is taken over.
        /// </summary>
        public void CloseWithoutConfirmations()
        {
            ucPanel.skipExitChecks = true;
            Close();
        }

        void frmOptions_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsaved changes are kept, with the window open, unless the user discards them.
            if (!_reallyClosing && ucPanel.CloseWithConfirmations() == WelbeTix.WD_FAILCANCEL)
            {
                e.Cancel = true;
                return;
            }
            // The changes are discarded, so an invalid field no longer keeps the window open.
            e.Cancel = false;
            _reallyClosing = true;
            if (Event_FormReallyClosing != null)
            {
                Event_FormReallyClosing(new EventArgsOptionsClosing());
            }
        }
    }
}
