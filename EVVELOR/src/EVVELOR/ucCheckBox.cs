using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// A toggle drawn as a button. The art of each type is missing, so a caption stands in for it.
    /// </summary>
    public class ucCheckBox : CheckBox
    {
        public enum CheckBoxType
        {
            keepWindowOpen,
            powerOff,
            logOff,
            USER_REGULAR1
        }

        private readonly CheckBoxType _type;

        public ucCheckBox(CheckBoxType type)
        {
            _type = type;

            this.Appearance = Appearance.Button;
            this.AutoSize = false;
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.UseVisualStyleBackColor = true;

            switch (type)
            {
                case CheckBoxType.logOff:
                    this.Text = "Log Off";
                    break;
                case CheckBoxType.powerOff:
                    this.Text = "Power Off";
                    break;
                case CheckBoxType.keepWindowOpen:
                    // The shutdown dialog gives this type to its Restart box.
                    this.Text = "Restart";
                    break;
                default:
                    this.Text = "Off";
                    break;
            }

            // The power boxes sit above 42 to 60 pixel wide labels; the option toggle is small.
            this.Size = (type == CheckBoxType.USER_REGULAR1) ? new Size(36, 22) : new Size(48, 36);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (_type == CheckBoxType.USER_REGULAR1)
            {
                this.Text = this.Checked ? "On" : "Off";
            }
            base.OnCheckedChanged(e);
        }
    }
}
