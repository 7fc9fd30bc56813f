using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// One period of the log history ("This Week", "Last Month", ...): a title and a list with a
    /// row per log, showing its date and how many errors and exceptions it holds. A click
    /// selects a log, a double click displays it.
    /// </summary>
    public class tlpLogList : TableLayoutPanel
    {
        public delegate void ItemDisplayLLVIHandler(string LogTitle, string LogFileName);
        public delegate void ItemSelectLLVIHandler(string LogFileName);

        public event ItemDisplayLLVIHandler Event_DGVItemDisplay;
        public event ItemSelectLLVIHandler Event_DGVItemSelect;

        private Label lblTitle;
        private DataGridView dgvLogs;
        private List<CLogSum> logs = new List<CLogSum>();

        public tlpLogList(string title)
        {
            this.lblTitle = new Label();
            this.dgvLogs = new DataGridView();

            this.lblTitle.Text = title;
            this.lblTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.AutoSize = true;

            this.dgvLogs.Dock = DockStyle.Fill;
            this.dgvLogs.ReadOnly = true;
            this.dgvLogs.AllowUserToAddRows = false;
            this.dgvLogs.AllowUserToDeleteRows = false;
            this.dgvLogs.AllowUserToResizeRows = false;
            this.dgvLogs.RowHeadersVisible = false;
            this.dgvLogs.ColumnHeadersVisible = false;
            this.dgvLogs.MultiSelect = false;
            this.dgvLogs.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvLogs.BackgroundColor = Color.White;
            this.dgvLogs.BorderStyle = BorderStyle.None;
            this.dgvLogs.ScrollBars = ScrollBars.None;
            this.dgvLogs.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvLogs.Columns.Add("clmDate", "Date");
            this.dgvLogs.Columns.Add("clmSummary", "Summary");
            this.dgvLogs.CellClick += new DataGridViewCellEventHandler(dgvLogs_CellClick);
            this.dgvLogs.CellDoubleClick += new DataGridViewCellEventHandler(dgvLogs_CellDoubleClick);

            this.ColumnCount = 1;
            this.RowCount = 2;
            this.Controls.Add(this.lblTitle, 0, 0);
            this.Controls.Add(this.dgvLogs, 0, 1);
            this.MinimumSize = new Size(220, 0);
            this.Height = 24;
        }

        public int LogsCount
        {
            get { return logs.Count; }
        }

        public void AddLogItem(CLogSum log)
        {
            if (log == null)
            {
                return;
            }
            DateTime logDate = DateTime.FromFileTime(log.logDate);
            int errors = 0;
            foreach (CPairII pair in log.logErrorSum)
            {
                errors += pair.v;
            }
            logs.Add(log);
            dgvLogs.Rows.Add(logDate.ToString("ddd d MMM yyyy HH:mm"), errors + " errors");
            FitHeight();
        }

        /// <summary>
        /// Empties the list and hides the period until logs are added again.
        /// </summary>
        public void ClearLogs()
        {
            logs.Clear();
            dgvLogs.Rows.Clear();
            this.Visible = false;
            FitHeight();
        }

        /// <summary>
        /// Selects the row of this log; false when the log is not in this period.
        /// </summary>
        public bool PointToLog(CLogSum log)
        {
            int index = (log == null) ? -1 : logs.FindIndex(l => l.logFilename == log.logFilename);
            if (index >= 0)
            {
                dgvLogs.Rows[index].Selected = true;
            }
            return index >= 0;
        }

        private void FitHeight()
        {
            this.Height = lblTitle.PreferredHeight + 6 + dgvLogs.RowTemplate.Height * logs.Count;
        }

        private void dgvLogs_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && Event_DGVItemSelect != null)
            {
                Event_DGVItemSelect(logs[e.RowIndex].logFilename);
            }
        }

        private void dgvLogs_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && Event_DGVItemDisplay != null)
            {
                Event_DGVItemDisplay((string)dgvLogs.Rows[e.RowIndex].Cells[0].Value, logs[e.RowIndex].logFilename);
            }
        }
    }
}
