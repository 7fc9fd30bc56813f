using System;

namespace WNotify
{
    public class ProgressForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar pbStatus;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Label lblStatus;
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.pbStatus = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnStop = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.lblStatus, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.pbStatus, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnStop, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(5);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(476, 73);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblStatus, 3);
            this.lblStatus.Location = new System.Drawing.Point(77, 49);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(8, 5, 8, 8);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(28, 13);
            this.lblStatus.TabIndex = 7;
            this.lblStatus.Text = "Test";
            // 
            // pbStatus
            // 
            this.pbStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pbStatus.Location = new System.Drawing.Point(77, 14);
            this.pbStatus.Margin = new System.Windows.Forms.Padding(8, 9, 8, 8);
            this.pbStatus.Name = "pbStatus";
            this.pbStatus.Size = new System.Drawing.Size(157, 21);
            this.pbStatus.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pbStatus.TabIndex = 3;
            this.pbStatus.Value = 100;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox1.Location = new System.Drawing.Point(13, 13);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(8);
            this.pictureBox1.Name = "pictureBox1";
            this.tableLayoutPanel1.SetRowSpan(this.pictureBox1, 2);
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // btnStop
            // 
            this.btnStop.AutoSize = true;
            this.btnStop.Enabled = false;
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStop.Location = new System.Drawing.Point(250, 13);
            this.btnStop.Margin = new System.Windows.Forms.Padding(8);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 5;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(btnStop_Click);
            // 
            // frmProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(476, 73);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmProgress";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Windisk";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmProgress_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmProgress_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public ProgressForm()
        {
            this.InitializeComponent();
            FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "frmProgress CTOR", new object[0]);
            this.clientStatusDelegate_Handler();
        }

        public void HideControlBox()
        {
            this.ControlBox = false;
        }

        public void RefreshUi()
        {
            try
            {
                if (InvokeRequired)
                {
                    System.Windows.Forms.MethodInvoker mInvoker = new System.Windows.Forms.MethodInvoker(this.clientStatusDelegate_Handler);
                    BeginInvoke(mInvoker);
                }
                else if (IsHandleCreated)
                { //Catch because BeginInvoke has a race condition with handleCreated
                    this.clientStatusDelegate_Handler();
                }
                else
                {
                    FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "InvokeRequired false, UIRefresh", new object[0]);
                }
            }
            catch (Exception x)
            { FileLogger.LogFormatted(WDLogLevel.WD_LL_DEBUG_1, "BeginInvoke failed, UIRefresh: " + x.Message, new object[0]); }
            
        }

        private void clientStatusDelegate_Handler()
        {
            this.lblStatus.Text = NotifyCore.statusText;

            using (LockScope.Acquire(NotifyCore.lockObject))
            {
                if (NotifyCore.pendingNotify != null)
                {
                    switch (NotifyCore.pendingNotify.cx.StatusInfo.clientStatus)
                    {
                        case ClientStatus.ECS_IDLE:
                            if (NotifyCore.autoCleanMode == AutoCleanMode.EACS_OFF)
                            {
                                this.Hide(); 
                            }

                            break;
                            
                        case ClientStatus.ECS_OPERATION_IN_PROGRESS:
                            this.btnStop.Enabled = true;
                            this.pbStatus.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                            this.Text = "Windisk - Cleaning";
                            break;

                        default:
                            this.btnStop.Enabled = false;
                            this.pbStatus.Style = System.Windows.Forms.ProgressBarStyle.Continuous;

                            this.pbStatus.Value = 100;
                            this.Text = "Windisk";
                            break;
                    }
                }
            }

        }

        private void frmProgress_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                CCommand c = new CCommand(CCommand.CommandType.ECMD_CLIENT_CANCEL_CURRENT_OPERATION);
                NotifyCore.SendCommand(ref c);
            }
            catch (Exception x)
            { FileLogger.LogException(x); }
        }

        private void frmProgress_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing && !NotifyCore.shutdownRequested)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        public void ShowToForeground()
        {
            try
            {
                this.Show();
                WindowState = System.Windows.Forms.FormWindowState.Normal;
                EVVELOR.CUIUtils.MoveToForeground(this);
            }
            catch (Exception x)
            { FileLogger.LogException(x); }
        }

        public void ShowCleaningInProgress()
        {
            this.Text = "Cleaning already in progress ...";
            this.btnStop.Enabled = false;
        }

        public void ShowForScriptedRun(System.Windows.Forms.Form parentForm)
        {
            try
            {
                switch (NotifyCore.scriptMode)
                {
                    case NotifyScriptOperationMode.ECMD_CLNSCR_FORM_LOAD:
                    case NotifyScriptOperationMode.ECMD_CLNSCR_SERVICE_BASED:
                        this.Show();
                        if (parentForm != null)
                        { this.TopMost = true; }
                        this.HideControlBox();
                        this.Text = "Windisk starting";
                        System.Windows.Forms.Application.DoEvents();
                        break;

                    default:
                        throw new WDException("Unable to show form due to unexpected scripting method");
                }
            }
            catch (Exception x)
            { FileLogger.LogException(x); }
        }
    }
}
