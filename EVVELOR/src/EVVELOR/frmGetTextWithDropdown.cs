using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// Asks for one name from a list, or a new one when allowed. On OK the name is in outText.
    /// </summary>
    public class frmGetTextWithDropdown : Form
    {
        /// <summary>
        /// The chosen or entered text; set when the dialog closes with OK.
        /// </summary>
        public string outText = string.Empty;

        private Label lblPrompt;
        private ComboBox cbText;
        private Button btnOK;
        private Button btnCancel;

        public frmGetTextWithDropdown(string title, string prompt, List<string> items, bool allowNewText, int maxLength)
        {
            InitializeComponent();

            this.Text = title;
            this.lblPrompt.Text = prompt;
            this.cbText.DropDownStyle = allowNewText ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            this.cbText.MaxLength = maxLength;
            this.cbText.Items.AddRange(items.ToArray());
            if (!allowNewText && items.Count > 0)
            {
                this.cbText.SelectedIndex = 0;
            }
        }

        private void InitializeComponent()
        {
            this.lblPrompt = new Label();
            this.cbText = new ComboBox();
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
            // cbText
            //
            this.cbText.Location = new Point(12, 46);
            this.cbText.Name = "cbText";
            this.cbText.Size = new Size(336, 21);
            this.cbText.TabIndex = 0;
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
            // frmGetTextWithDropdown
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(360, 113);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.cbText);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmGetTextWithDropdown";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            outText = cbText.Text;
        }
    }
}
