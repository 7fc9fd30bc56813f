using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// Edits the list of one setting in a grid: ticks of a check list (pairs), the entries of a
    /// file, folder or text list (strings), folder and mask pairs, or registry edits. The grid is
    /// written back into _startArgs.settings when the dialog closes with OK.
    /// </summary>
    public class frmSettings : Form
    {
        public class StartArgs
        {
            public ValidationTypeSettings validationType;
            public string accountName;
            public string title;
            public string machineName;
            public string about;
            public WDDataGridType dgType;
            public CSettings settings = new CSettings();
            public CClientExport cx;
        }

        public StartArgs _startArgs;

        private Label lblAbout;
        private DataGridView dgvSettings;
        private Button btnOK;
        private Button btnCancel;

        public frmSettings(StartArgs startArgs, bool isBulk)
        {
            _startArgs = startArgs;
            InitializeComponent();

            Text = string.IsNullOrEmpty(startArgs.machineName) ? startArgs.title : startArgs.title + " - " + startArgs.machineName;
            if (!string.IsNullOrEmpty(startArgs.accountName))
            {
                Text += " [" + startArgs.accountName + "]";
            }
            lblAbout.Text = startArgs.about;
            FillGrid();
        }

        private void InitializeComponent()
        {
            this.lblAbout = new Label();
            this.dgvSettings = new DataGridView();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).BeginInit();
            this.SuspendLayout();
            //
            // lblAbout
            //
            this.lblAbout.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblAbout.Location = new Point(12, 9);
            this.lblAbout.Name = "lblAbout";
            this.lblAbout.Size = new Size(456, 32);
            //
            // dgvSettings
            //
            this.dgvSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvSettings.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSettings.Location = new Point(12, 44);
            this.dgvSettings.Name = "dgvSettings";
            this.dgvSettings.RowHeadersVisible = false;
            this.dgvSettings.Size = new Size(456, 250);
            this.dgvSettings.TabIndex = 0;
            //
            // btnOK
            //
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(312, 304);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(393, 304);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            //
            // frmSettings
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(480, 339);
            this.Controls.Add(this.lblAbout);
            this.Controls.Add(this.dgvSettings);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MinimizeBox = false;
            this.Name = "frmSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).EndInit();
            this.ResumeLayout(false);
        }

        private void AddTextColumn(string name, string header, bool readOnly)
        {
            DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
            c.Name = name;
            c.HeaderText = header;
            c.ReadOnly = readOnly;
            dgvSettings.Columns.Add(c);
        }

        private void FillGrid()
        {
            CSettings s = _startArgs.settings;
            switch (_startArgs.dgType)
            {
                case WDDataGridType.CHECKLIST:
                case WDDataGridType.CHECKLISTINFO:
                case WDDataGridType.LIST:
                    // The keys are given: only the ticks are edited, a LIST is shown only.
                    DataGridViewCheckBoxColumn check = new DataGridViewCheckBoxColumn();
                    check.Name = "v";
                    check.HeaderText = "";
                    check.FillWeight = 10;
                    check.ReadOnly = _startArgs.dgType == WDDataGridType.LIST;
                    dgvSettings.Columns.Add(check);
                    AddTextColumn("k", "Name", true);
                    AddTextColumn("info", "Details", true);
                    dgvSettings.AllowUserToAddRows = false;
                    dgvSettings.AllowUserToDeleteRows = false;
                    foreach (CPair p in s.pairs)
                    {
                        bool ticked;
                        bool.TryParse(p.v, out ticked);
                        dgvSettings.Rows.Add(ticked, p.k, p.info);
                    }
                    break;
                case WDDataGridType.EPATHMASK:
                    AddTextColumn("k", "Folder", false);
                    AddTextColumn("v", "Mask", false);
                    foreach (CPair p in s.pairs)
                    {
                        dgvSettings.Rows.Add(p.k, p.v);
                    }
                    break;
                case WDDataGridType.EREGISTRY:
                    AddTextColumn("k", "Registry key", false);
                    AddTextColumn("v", "Value", false);
                    DataGridViewComboBoxColumn action = new DataGridViewComboBoxColumn();
                    action.Name = "action";
                    action.HeaderText = "Action";
                    action.Items.AddRange(Enum.GetNames(typeof(CRegEdit.Action)));
                    dgvSettings.Columns.Add(action);
                    foreach (CRegEdit r in s.regedits)
                    {
                        dgvSettings.Rows.Add(r.k, r.v, r.action.ToString());
                    }
                    break;
                default:
                    AddTextColumn("k", "Entry", false);
                    foreach (string entry in s.strings)
                    {
                        dgvSettings.Rows.Add(entry);
                    }
                    break;
            }
        }

        private static string Cell(DataGridViewRow row, string column)
        {
            object value = row.Cells[column].Value;
            return value == null ? string.Empty : value.ToString().Trim();
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            dgvSettings.EndEdit();
            CSettings s = _startArgs.settings;
            switch (_startArgs.dgType)
            {
                case WDDataGridType.CHECKLIST:
                case WDDataGridType.CHECKLISTINFO:
                case WDDataGridType.LIST:
                    for (int i = 0; i < s.pairs.Count; i++)
                    {
                        s.pairs[i].v = (dgvSettings.Rows[i].Cells["v"].Value is bool && (bool)dgvSettings.Rows[i].Cells["v"].Value).ToString();
                    }
                    break;
                case WDDataGridType.EPATHMASK:
                    s.pairs.Clear();
                    foreach (DataGridViewRow row in dgvSettings.Rows)
                    {
                        if (!row.IsNewRow && Cell(row, "k").Length > 0)
                        {
                            CPair p = new CPair();
                            p.k = Cell(row, "k");
                            p.v = Cell(row, "v");
                            s.pairs.Add(p);
                        }
                    }
                    break;
                case WDDataGridType.EREGISTRY:
                    s.regedits.Clear();
                    foreach (DataGridViewRow row in dgvSettings.Rows)
                    {
                        if (!row.IsNewRow && Cell(row, "k").Length > 0)
                        {
                            CRegEdit r = new CRegEdit();
                            r.k = Cell(row, "k");
                            r.v = Cell(row, "v");
                            if (Cell(row, "action").Length > 0)
                            {
                                r.action = (CRegEdit.Action)Enum.Parse(typeof(CRegEdit.Action), Cell(row, "action"));
                            }
                            s.regedits.Add(r);
                        }
                    }
                    break;
                default:
                    s.strings.Clear();
                    foreach (DataGridViewRow row in dgvSettings.Rows)
                    {
                        if (!row.IsNewRow && Cell(row, "k").Length > 0)
                        {
                            s.strings.Add(Cell(row, "k"));
                        }
                    }
                    break;
            }
        }
    }
}
