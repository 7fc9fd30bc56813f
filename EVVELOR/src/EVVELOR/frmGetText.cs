using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// Asks for one line of text. On OK the text is in outText.
    /// </summary>
    public class frmGetText : Form
    {
        /// <summary>
        /// When set before ShowDialog, shown instead of the prompt given to the constructor.
        /// </summary>
        public string promptTextOrNull = null;
        /// <summary>
        /// The entered text; set when the dialog closes with OK.
        /// </summary>
        public string outText = string.Empty;

        private Label lblPrompt;
        private TextBox txtText;
        private Button btnOK;
        private Button btnCancel;

        public frmGetText(string title, string prompt, int maxLength)
        {
            InitializeComponent();

            this.Text = title;
            this.lblPrompt.Text = prompt;
            this.txtText.MaxLength = maxLength;
        }

        private void InitializeComponent()
        {
            this.lblPrompt = new Label();
            this.txtText = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            //
            // lblPrompt
            //
            this.lblPrompt.Location = new Point(12, 12);
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.Size = new Size(336, 30);
            //
            // txtText
            //
            this.txtText.Location = new Point(12, 46);
            this.txtText.Name = "txtText";
            this.txtText.Size = new Size(336, 20);
            this.txtText.TabIndex = 0;
            //
            // btnOK
            //
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(192, 78);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(273, 78);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            //
            // frmGetText
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(360, 113);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.txtText);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmGetText";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.frmGetText_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        void frmGetText_Load(object sender, EventArgs e)
        {
            if (promptTextOrNull != null)
            {
                lblPrompt.Text = promptTextOrNull;
            }
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            outText = txtText.Text;
        }
    }
}
