using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The product's name and the version of the client the service reports.
    /// </summary>
    public class frmAbout : Form
    {
        private Label lblAbout;
        private Button btnOK;

        public frmAbout(CClientExport cx)
        {
            lblAbout = new Label();
            lblAbout.Name = "lblAbout";
            lblAbout.Location = new Point(12, 12);
            lblAbout.Size = new Size(300, 40);
            lblAbout.Text = "Jalmerix Client\r\nVersion " + cx.StatusInfo.versionData.ToFormattedString();
            btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(237, 60);
            Controls.Add(lblAbout);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            ClientSize = new Size(324, 95);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About Jalmerix";
        }
    }
}
