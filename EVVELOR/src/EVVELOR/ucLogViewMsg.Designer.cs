namespace EVVELOR
{
    partial class ucLogViewMsg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucLogViewMsg));
            this.tlpContainer = new System.Windows.Forms.TableLayoutPanel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.imgViewLog = new System.Windows.Forms.PictureBox();
            this.ilShowHideMsgIcons = new System.Windows.Forms.ImageList(this.components);
            this.toolTipMsg = new System.Windows.Forms.ToolTip(this.components);
            this.tlpContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgViewLog)).BeginInit();
            this.SuspendLayout();
            // 
            // tlpContainer
            // 
            this.tlpContainer.ColumnCount = 2;
            this.tlpContainer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpContainer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpContainer.Controls.Add(this.lblMessage, 0, 0);
            this.tlpContainer.Controls.Add(this.imgViewLog, 1, 0);
            this.tlpContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpContainer.Location = new System.Drawing.Point(0, 0);
            this.tlpContainer.Margin = new System.Windows.Forms.Padding(0);
            this.tlpContainer.Name = "tlpContainer";
            this.tlpContainer.RowCount = 1;
            this.tlpContainer.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContainer.Size = new System.Drawing.Size(98, 24);
            this.tlpContainer.TabIndex = 0;
            this.tlpContainer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tlpContainer_MouseDown);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.Location = new System.Drawing.Point(0, 0);
            this.lblMessage.Margin = new System.Windows.Forms.Padding(0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(74, 24);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Log Message";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblMessage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblMessage_MouseDown);
            // 
            // imgViewLog
            // 
            this.imgViewLog.Location = new System.Drawing.Point(77, 3);
            this.imgViewLog.Name = "pbMsgViewImg";
            this.imgViewLog.Size = new System.Drawing.Size(18, 18);
            this.imgViewLog.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.imgViewLog.TabIndex = 1;
            this.imgViewLog.TabStop = false;
            this.imgViewLog.Click += new System.EventHandler(this.imgViewLog_Click);
            this.imgViewLog.MouseDown += new System.Windows.Forms.MouseEventHandler(this.imgViewLog_MouseDown);
            // 
            // ilShowHideMsgIcons
            // 
            // Mono can neither read nor write an ImageListStreamer, so the images come as one strip.
            this.ilShowHideMsgIcons.Images.AddStrip((System.Drawing.Image)(resources.GetObject("ilShowHideMsgIcons.ImageStream")));
            this.ilShowHideMsgIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ilShowHideMsgIcons.Images.SetKeyName(0, "Expand");
            this.ilShowHideMsgIcons.Images.SetKeyName(1, "Collapse");
            // 
            // ucLogViewMsg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.tlpContainer);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ucLogViewMsg";
            this.Size = new System.Drawing.Size(98, 24);
            this.tlpContainer.ResumeLayout(false);
            this.tlpContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgViewLog)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tlpContainer;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.PictureBox imgViewLog;
        private System.Windows.Forms.ImageList ilShowHideMsgIcons;
        private System.Windows.Forms.ToolTip toolTipMsg;
    }
}
