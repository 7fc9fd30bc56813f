using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The modal "Communicating ..." dialog of CVisualCommandMgr. It has no close box: the
    /// manager hides it when the command ends.
    /// </summary>
    public class frmVisualCommandMgr : Form
    {
        /// <summary>
        /// Shows the target of the command (machine [ip], or "Local system").
        /// </summary>
        public Label lblMessage;
        private ProgressBar progBar;

        public frmVisualCommandMgr()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.progBar = new ProgressBar();
            this.SuspendLayout();
            //
            // lblMessage
            //
            this.lblMessage.AutoEllipsis = true;
            this.lblMessage.Location = new Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(296, 20);
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            //
            // progBar
            //
            this.progBar.Location = new Point(12, 40);
            this.progBar.MarqueeAnimationSpeed = 30;
            this.progBar.Name = "progBar";
            this.progBar.Size = new Size(296, 15);
            this.progBar.Style = ProgressBarStyle.Marquee;
            //
            // frmVisualCommandMgr
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.progBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmVisualCommandMgr";
            this.ShowInTaskbar = false;
            this.Text = "Communicating ...";
            // Set after ControlBox and FormBorderStyle: Mono recomputes the client area when they
            // change.
            this.ClientSize = new Size(320, 67);
            this.ResumeLayout(false);
        }
    }
}
