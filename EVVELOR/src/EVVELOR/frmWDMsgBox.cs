using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The product's message box (see CMbx): Mbx sets it up, ShowDialog shows it and returns the
    /// DialogResult of the button pressed. The buttons and the icon are laid out on Load, so
    /// SetErrorDetails and SetStackTrace may follow Mbx.
    /// </summary>
    public class frmWDMsgBox : Form
    {
        const int cMargin = 12;
        const int cMessageWidth = 400;
        const int cDetailsHeight = 140;

        private IContainer components = null;
        private PictureBox picIcon;
        private Label lblMessage;
        private TextBox txtDetails;
        private Button btnDetails;
        private Timer tmrCountdown;

        /// <summary>
        /// Left to right; the first is the default (AcceptButton).
        /// </summary>
        private List<Button> _buttons = new List<Button>();
        private string _errorDetails = null;
        private string _stackTrace = null;
        private bool _hasDetails = false;
        private bool _detailsShown = false;
        private TimeSpan _countdown = TimeSpan.Zero;
        private DateTime _closeAt;

        public frmWDMsgBox()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.picIcon = new PictureBox();
            this.lblMessage = new Label();
            this.txtDetails = new TextBox();
            this.btnDetails = new Button();
            this.tmrCountdown = new Timer(this.components);
            this.SuspendLayout();
            //
            // picIcon
            //
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new Size(32, 32);
            this.picIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            //
            // lblMessage
            //
            this.lblMessage.Name = "lblMessage";
            //
            // txtDetails
            //
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = ScrollBars.Both;
            this.txtDetails.Visible = false;
            this.txtDetails.WordWrap = false;
            //
            // btnDetails
            //
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new Size(75, 23);
            this.btnDetails.Text = "Details >>";
            this.btnDetails.Visible = false;
            this.btnDetails.Click += new EventHandler(this.btnDetails_Click);
            //
            // tmrCountdown
            //
            this.tmrCountdown.Interval = 250;
            this.tmrCountdown.Tick += new EventHandler(this.tmrCountdown_Tick);
            //
            // frmWDMsgBox
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.txtDetails);
            this.Controls.Add(this.btnDetails);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWDMsgBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.frmWDMsgBox_Load);
            this.ResumeLayout(false);
        }

        public void Mbx(string title, string msg, MessageBoxButtons buttons, MbxIcons icon)
        {
            Mbx(title, msg, buttons, icon, TimeSpan.Zero, SpecialButtonsType.NONE);
        }

        public void Mbx(string title, string msg, MessageBoxButtons buttons, MbxIcons icon, SpecialButtonsType special)
        {
            Mbx(title, msg, buttons, icon, TimeSpan.Zero, special);
        }

        /// <summary>
        /// A countdown above zero closes the box with the first button's result when it runs out.
        /// Details shows a Details button; Elevate turns Yes/No/Cancel into Clean (as
        /// administrator, Yes) / Ignore (No) / Abort (Cancel).
        /// </summary>
        public void Mbx(string title, string msg, MessageBoxButtons buttons, MbxIcons icon, TimeSpan countdown, SpecialButtonsType special)
        {
            try
            {
                this.Text = title;
                lblMessage.Text = msg;
                picIcon.Image = _IconFor(icon).ToBitmap();
                _AddButtons(buttons, special == SpecialButtonsType.Elevate);
                _hasDetails |= (special == SpecialButtonsType.Details);
                _countdown = countdown;
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        public void SetErrorDetails(string details)
        {
            _errorDetails = details;
            _SetDetailsText();
        }

        public void SetStackTrace(string stackTrace)
        {
            _stackTrace = stackTrace;
            _SetDetailsText();
        }

        private void _SetDetailsText()
        {
            string text = _errorDetails ?? string.Empty;
            if (!string.IsNullOrEmpty(_stackTrace))
            {
                text += (text.Length > 0 ? "\n\n" : string.Empty) + _stackTrace;
            }
            txtDetails.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            _hasDetails |= (text.Length > 0);
        }

        private static Icon _IconFor(MbxIcons icon)
        {
            switch (icon)
            {
                case MbxIcons.Info:
                    return SystemIcons.Information;
                case MbxIcons.Warning:
                    return SystemIcons.Warning;
                case MbxIcons.Error:
                    return SystemIcons.Error;
                default:
                    return SystemIcons.Question;
            }
        }

        private void _AddButtons(MessageBoxButtons buttons, bool elevate)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    _AddButton("OK", DialogResult.OK);
                    _AddButton("Cancel", DialogResult.Cancel);
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    _AddButton("Abort", DialogResult.Abort);
                    _AddButton("Retry", DialogResult.Retry);
                    _AddButton("Ignore", DialogResult.Ignore);
                    break;
                case MessageBoxButtons.YesNoCancel:
                    _AddButton(elevate ? "Clean" : "Yes", DialogResult.Yes);
                    _AddButton(elevate ? "Ignore" : "No", DialogResult.No);
                    _AddButton(elevate ? "Abort" : "Cancel", DialogResult.Cancel);
                    break;
                case MessageBoxButtons.YesNo:
                    _AddButton("Yes", DialogResult.Yes);
                    _AddButton("No", DialogResult.No);
                    break;
                case MessageBoxButtons.RetryCancel:
                    _AddButton("Retry", DialogResult.Retry);
                    _AddButton("Cancel", DialogResult.Cancel);
                    break;
                default:
                    _AddButton("OK", DialogResult.OK);
                    break;
            }

            if (elevate)
            {
                Button b = _buttons[0];
                b.Image = new Bitmap(SystemIcons.Shield.ToBitmap(), 16, 16);
                b.TextImageRelation = TextImageRelation.ImageBeforeText;
            }

            AcceptButton = _buttons[0];
            // Escape and the close box give Cancel, or OK when OK is the only button; boxes
            // without either (Yes/No, Abort/Retry/Ignore) must be answered with a button.
            foreach (Button b in _buttons)
            {
                if (b.DialogResult == DialogResult.Cancel || _buttons.Count == 1)
                {
                    CancelButton = b;
                }
            }
            ControlBox = (CancelButton != null);
        }

        private void _AddButton(string text, DialogResult result)
        {
            Button b = new Button();
            b.DialogResult = result;
            b.Size = new Size(75, 23);
            b.Tag = text;
            b.Text = text;
            b.TabIndex = _buttons.Count;
            _buttons.Add(b);
            Controls.Add(b);
        }

        /// <summary>
        /// Places the icon and message, the details box when it is open, and the buttons below:
        /// Details on the left, the others on the right.
        /// </summary>
        private void _Arrange()
        {
            Size msgSize = TextRenderer.MeasureText(lblMessage.Text, lblMessage.Font,
                new Size(cMessageWidth, int.MaxValue), TextFormatFlags.WordBreak);
            lblMessage.Size = new Size(msgSize.Width + 4, msgSize.Height + 2);

            picIcon.Location = new Point(cMargin, cMargin);
            int textTop = cMargin + Math.Max(0, (picIcon.Height - lblMessage.Height) / 2);
            lblMessage.Location = new Point(picIcon.Right + cMargin, textTop);
            int y = Math.Max(picIcon.Bottom, lblMessage.Bottom) + cMargin;

            int buttonsWidth = _buttons.Count * 81 + (_hasDetails ? btnDetails.Width + cMargin : 0);
            int width = Math.Max(Math.Max(lblMessage.Right, buttonsWidth) + cMargin, 240);
            if (_hasDetails)
            {
                width = Math.Max(width, 480);
            }

            txtDetails.Visible = _detailsShown;
            if (_detailsShown)
            {
                txtDetails.Bounds = new Rectangle(cMargin, y, width - 2 * cMargin, cDetailsHeight);
                y = txtDetails.Bottom + cMargin;
            }

            btnDetails.Visible = _hasDetails;
            btnDetails.Location = new Point(cMargin, y);
            int x = width - cMargin;
            for (int i = _buttons.Count - 1; i >= 0; i--)
            {
                x -= _buttons[i].Width;
                _buttons[i].Location = new Point(x, y);
                x -= 6;
            }

            ClientSize = new Size(width, y + 23 + cMargin);
        }

        void frmWDMsgBox_Load(object sender, EventArgs e)
        {
            try
            {
                if (_buttons.Count == 0)
                {
                    _AddButtons(MessageBoxButtons.OK, false);
                }
                _Arrange();

                if (_countdown > TimeSpan.Zero)
                {
                    _closeAt = DateTime.Now + _countdown;
                    tmrCountdown_Tick(this, EventArgs.Empty);
                    tmrCountdown.Start();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        void btnDetails_Click(object sender, EventArgs e)
        {
            _detailsShown = !_detailsShown;
            btnDetails.Text = _detailsShown ? "Details <<" : "Details >>";
            _Arrange();
        }

        /// <summary>
        /// Shows the seconds left on the default button and answers with it when none are left.
        /// </summary>
        void tmrCountdown_Tick(object sender, EventArgs e)
        {
            Button b = _buttons[0];
            int left = (int)Math.Ceiling((_closeAt - DateTime.Now).TotalSeconds);
            if (left <= 0)
            {
                tmrCountdown.Stop();
                DialogResult = b.DialogResult;
                return;
            }
            b.Text = string.Format("{0} ({1})", b.Tag, left);
        }
    }
}
