using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// Shows an error that was logged while a program ran, and can send it to the vendor's error
    /// lookup page, which answers with a page about the error.
    /// </summary>
    public class frmErrorDisplay : Form
    {
        private string errorText;
        private bool proxy;
        private string proxyOrNull;
        private int proxyPort;

        private TextBox txtError;
        private Button btnLookup;
        private Button btnClose;

        public frmErrorDisplay(string errorText, bool proxy, string proxyOrNull, int proxyPort)
        {
            this.errorText = errorText;
            this.proxy = proxy;
            this.proxyOrNull = proxyOrNull;
            this.proxyPort = proxyPort;

            InitializeComponent();

            this.txtError.Text = errorText;
        }

        private void InitializeComponent()
        {
            this.txtError = new TextBox();
            this.btnLookup = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();
            //
            // txtError
            //
            this.txtError.Location = new Point(12, 12);
            this.txtError.Multiline = true;
            this.txtError.Name = "txtError";
            this.txtError.ReadOnly = true;
            this.txtError.ScrollBars = ScrollBars.Vertical;
            this.txtError.Size = new Size(456, 160);
            //
            // btnLookup
            //
            this.btnLookup.Location = new Point(256, 182);
            this.btnLookup.Name = "btnLookup";
            this.btnLookup.Size = new Size(120, 23);
            this.btnLookup.Text = "Look up online";
            this.btnLookup.Click += new EventHandler(btnLookup_Click);
            //
            // btnClose
            //
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(388, 182);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(80, 23);
            this.btnClose.Text = "Close";
            //
            // frmErrorDisplay
            //
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(480, 217);
            this.Controls.Add(this.txtError);
            this.Controls.Add(this.btnLookup);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmErrorDisplay";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Windisk - Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnLookup_Click(object sender, EventArgs e)
        {
            CUIUtils.SendErrorReportToServer(errorText, proxy, proxyOrNull, proxyPort);
        }
    }
}
