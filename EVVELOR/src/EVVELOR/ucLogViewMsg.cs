/*
 * Shows one log message in a label next to an expand/collapse icon. SetMessage splits the message
 * into non-empty lines: more than two lines gives a two-line collapsed form and a visible icon,
 * while shorter messages show in full with the icon hidden. Clicking the icon toggles
 * MessageExpanded, swaps the icon and tooltip, and relabels through HandleExpandCollapse. Mouse
 * downs on the inner controls are raised again as this control's MouseDown, so a host handles a
 * single control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    public partial class ucLogViewMsg : UserControl
    {
        #region Variables

        private Boolean MessageExpanded;
        private String ExpandedLogMsg;
        private String CollapsedLogMsg;

        /// <summary>
        /// A "\r\n" pair gives an empty piece between the two separators, and RemoveEmptyEntries
        /// drops it, so blank lines vanish and Windows line ends count as one break.
        /// </summary>
        readonly String[] _msgInLineSep = new String[] { "\n", "\r" };

        #endregion

        #region Constructor

        public ucLogViewMsg()
        {
            InitializeComponent();

            MessageExpanded = false;
            // Let's ensure that we change the iamge at the begenning
            imgViewLog.Image = ilShowHideMsgIcons.Images[0];
            toolTipMsg.SetToolTip(imgViewLog, "View more...");
        }

        #endregion

        #region Help Methods

        /// <summary>
        /// This method takes log message string as input and formats it depending on the Image and type of
        /// control it is associated with.
        /// </summary>
        /// 
        /// <param name="Msg">Complete Log Message.</param>
        public void SetMessage(String Msg)
        {
            // A null or empty message leaves the previous text, icon and state unchanged.
            if (!String.IsNullOrEmpty(Msg))
            {
                ExpandedLogMsg = "";
                CollapsedLogMsg = "";

                var lines = Msg.Split(_msgInLineSep, StringSplitOptions.RemoveEmptyEntries);

                if( lines.Length > 2)
                {
                    // For example, "a\r\nb\r\nc" gives three lines, so the collapsed text is
                    // "a\nb" and the expanded text is "a\nb\nc".
                    CollapsedLogMsg = lines[0]+"\n"+lines[1];
                    imgViewLog.Visible = true;
                }
                else
                {
                    CollapsedLogMsg = null;
                    imgViewLog.Visible = false;
                }

                for(var lineCntr=0; lineCntr<lines.Length; lineCntr++)
                {
                    if (lineCntr > 0)
                        ExpandedLogMsg += "\n";

                    ExpandedLogMsg += lines[lineCntr];
                }
                // MessageExpanded is not reset here, so a new long message set on an expanded
                // control shows in full.
                HandleExpandCollapse();
            }
        }

        public String GetMessage()
        {
            // Before any SetMessage call ExpandedLogMsg is null, so the label's current text is
            // returned.
            return ExpandedLogMsg ?? lblMessage.Text;
        }

        private void HandleExpandCollapse()
        {
            // The collapsed text is shown only when one exists and the control is not expanded;
            // short messages always show in full.
            if (!String.IsNullOrEmpty(CollapsedLogMsg) && !MessageExpanded)
            {
                lblMessage.Text = CollapsedLogMsg;
            }
            else
            {
                lblMessage.Text = ExpandedLogMsg;
            }
            
        }

        #endregion

        #region Event Handler

        private void imgViewLog_Click(object sender, EventArgs e)
        {
            if (!MessageExpanded)
            {
                imgViewLog.Image = ilShowHideMsgIcons.Images[1];
                toolTipMsg.SetToolTip(imgViewLog, "Hide");
                MessageExpanded = true;
            }
            else
            {
                imgViewLog.Image = ilShowHideMsgIcons.Images[0];
                toolTipMsg.SetToolTip(imgViewLog, "View more...");
                MessageExpanded = false;
            }
            HandleExpandCollapse();

            // The host has already received the real MouseDown from the icon, so a click gives it
            // a second, synthetic one with no button pressed after the relabeling.
            MouseEventArgs mda = new MouseEventArgs(MouseButtons.None, 1, 0, 0, 0);
            this.OnMouseDown(mda);
        }

        private void imgViewLog_MouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        private void lblMessage_MouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        private void tlpContainer_MouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        #endregion
    }
}
