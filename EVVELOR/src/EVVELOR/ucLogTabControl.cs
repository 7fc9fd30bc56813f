using System;
using System.Collections.Generic;
using System.Windows.Forms;
using t = FileLogger;
using System.Drawing;

namespace EVVELOR
{
    /// <summary>
    /// Win.disk Usr Ctrl for Today's Log
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(EVVELOR.ucLogTabControl), "EVVELOR.WDTabControl.bmp")]
	public class ucLogTabControl :
		UserControl
    {
        #region event handler
        /// <summary>
        /// logOffset is passed through unchanged from the page to subscribers of
        /// Event_TC_RefreshTodaysLog.
        /// </summary>
        public delegate void TC_RefreshTodaysLogHandler(ucLogTabPage sender, long logOffset);
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Event raised when Tab Page index changed")]
        [System.ComponentModel.Category("Configuration")]
        public event TC_RefreshTodaysLogHandler Event_TC_RefreshTodaysLog;
        public event MethodInvoker Event_ClearAllLogs;

        #endregion
        #region Variables
        private System.ComponentModel.IContainer components;

        public TabControl tcMain;

        private StartArgs_LogWrapper m_startArgs;

        /// <summary>
        /// This is cleared while pages are added or selected programmatically and set again
        /// afterwards. It is not reset if an exception occurs first.
        /// </summary>
        public bool SendTabPageChangedEvent;
        #endregion

        #region Constructor&Destructor
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
        #region init Var
        /// <summary>
        /// Initialize Var.
        /// </summary>
        private void InitializeComponent()
        {
            this.tcMain = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // tcMain
            // 
            this.tcMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.Location = new System.Drawing.Point(0, 0);
            this.tcMain.Margin = new System.Windows.Forms.Padding(0);
            this.tcMain.Name = "tcMain";
            this.tcMain.SelectedIndex = 0;


            this.tcMain.Size = new System.Drawing.Size(271, 178);
            this.tcMain.TabIndex = 0;
            // 
            // ucLogTabControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.tcMain);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(200, 150);
            this.Name = "ucLogTabControl";
            this.Size = new System.Drawing.Size(271, 178);
            this.Paint += new PaintEventHandler(EventHandler_UC_LogOnPaint);

            this.ResumeLayout(false);
        }
        #endregion
 
        /// <summary>
        /// This constructor skips InitializeComponent, so tcMain stays null and any tab method will
        /// throw. It is only suitable for the designer.
        /// </summary>
        public ucLogTabControl()
		{
			
		}


        /// <summary>
        /// Constructor
        /// </summary>
		public ucLogTabControl(StartArgs_LogWrapper  lwStartArgs)
		{
            InitializeComponent();

            m_startArgs = lwStartArgs;
		}


        #region Tab Page Functions

        /// <summary>
        /// Reports S_OK only when a page with this key (the page Name) exists. Page titles are not
        /// checked.
        /// </summary>
        public WelbeTix TapPageDisplayed(string tabPageKey)
        {
            WelbeTix retval = WelbeTix.E_FAILED;

            try
            {
                if (tcMain.TabPages.ContainsKey(tabPageKey))
                {
                    retval = WelbeTix.S_OK;
                }
            }
            catch (Exception excp)
            {
                t.LogException(excp);
                retval = WelbeTix.E_FAILED;
            }

            return retval;
        }


		/// <summary>
		/// Add a custom control to the Tab Pages and return that control to caller.
		/// Please note that Tab Page titles need no be unique as we use the keys to access the control.
		/// </summary>
		/// <param name="tabPageTitle"></param>
		/// <param name="tabPageKey"></param>
		/// <param name="tabPageData"></param>
		/// <param name="isTodaysLog"></param>
		/// <returns></returns>
		public WelbeTix AddTabPage(string tabPageTitle, string tabPageKey, string tabPageData, bool isTodaysLog)
		{
			WelbeTix retval = WelbeTix.S_OK;

			try
			{
                SendTabPageChangedEvent = false;

                // A key that already exists only selects that page, so keys stay unique while
                // titles may repeat.
                if (WelbeTix.S_OK == TapPageDisplayed(tabPageKey))
                {
                    SetTabPage(tabPageKey);
                }
                else
                {

                    //
                    // Create a custom UC and display the Today's Log to user
                    //
                    ucLogTabPage ucPage = new ucLogTabPage(m_startArgs);
                    TabPage tabPage = new TabPage(tabPageTitle);
                    tabPage.Name = tabPageKey;

                    tabPage.Controls.Add(ucPage);
                    ucPage.Dock = DockStyle.Fill;


                    ucPage.Event_WDTabPageClose += new ucLogTabPage.CloseWDTabPageHandler(EventHandler_CloseTabPage);

                    // The page is added to the control only if its data loads. On failure,
                    // E_FAILED is returned and the page is not shown.
                    if (ucPage.SetData(tabPageData) == WelbeTix.S_OK)
                    {
                        if (isTodaysLog)
                        {
                            ucPage.ShowRefreshBtn();
                            ucPage.Event_TP_RefreshTodaysLog += new ucLogTabPage.TP_RefreshTodaysLogHandler(EventHandler_FireRefreshTodaysLog);
                            // The page's clear request is forwarded to whatever handlers
                            // Event_ClearAllLogs had at this moment. Later subscribers are not
                            // included.
                            if (Event_ClearAllLogs != null)
                            {
                                ucPage.Event_ClearAllLogs += new MethodInvoker(Event_ClearAllLogs);
                            }
                        }

                        // The page must be in tcMain before SetCloseTabState, which counts the
                        // pages.
                        tcMain.TabPages.Add(tabPage);
                        //
                        // Enable or disable the close button based on the number of tabpages
                        //
                        SetCloseTabState();


                        tcMain.SelectedIndex = tcMain.TabPages.IndexOf(tabPage);
                    }
                    else
                    {
                        retval = WelbeTix.E_FAILED;
                    }
                }

                SendTabPageChangedEvent = true;

			}
			catch (Exception excp)
			{				
                t.LogException(excp);
                retval = WelbeTix.E_FAILED;
			}

			return retval;
		}


		/// <summary>
		/// Select the Tab Page with the given key.
		/// </summary>
		/// <param name="tabPageText"></param>
		public void SetTabPage(string tabPageText)
		{
			try
			{
                SendTabPageChangedEvent = false;

				// Matches on Name, which is the key given to AddTabPage, not the visible title. An
				// unknown key leaves the selection unchanged.
				foreach(TabPage tb in tcMain.TabPages)
				{
					if (tb.Name.Equals(tabPageText))
					{
						tcMain.SelectedIndex = tcMain.TabPages.IndexOf(tb);
					}
				}

                SendTabPageChangedEvent = true;

			}
			catch (Exception excp)
			{				
                t.LogException(excp);

			}
		}


		/// <summary>
		/// Return the title of the Tab Page that is currently being displayed.
		/// </summary>
		public string GetTabPage()
		{
			// Returns the visible title, not the key, or an empty string when no page is selected.
			string strRetval = "";

			try
			{
				if (tcMain.SelectedTab != null)
				{
					strRetval = tcMain.SelectedTab.Text;
				}
			}
			catch (Exception excp)
			{				
                t.LogException(excp);

				strRetval = "";
			}

			return strRetval;
		}


        public void EventHandler_CloseTabPage(object sender, EventArgs e)
        {
            try
            {

                // If no page holds the sender, this placeholder is what gets removed, which has no
                // effect.
                TabPage currentTabPage = new TabPage();

                foreach (TabPage CurrentTabs in tcMain.TabPages)
                {
                    //
                    // If is the same tabpage as the sender, then set current tabpage
                    //
                    if (CurrentTabs.Controls.Contains((ucLogTabPage)sender))
                    {
                       // The sender is the ucLogTabPage that AddTabPage placed in each TabPage, so
                       // this identifies its host page.
                       currentTabPage = CurrentTabs;

                    }
                }

                //
                // Remove the page
                //
                tcMain.TabPages.Remove(currentTabPage);

                // 
                // Refresh the page 
                // 
                this.Refresh();

                //
                // Enable or disable the close button based on the number of tabpages
                //
                SetCloseTabState();
            }
            catch (Exception excp)
            {
                t.LogException(excp);

            }
        }


        public void CloseAllTabPages_()
        {

            // Pages are copied first because removing them while enumerating TabPages would modify
            // the collection being iterated.
            List<TabPage> tabpageList = new List<TabPage>();

            // 
            // Add All the tabpages to an internal list
            // 
            foreach (TabPage tb in tcMain.TabPages)
            {
                tabpageList.Add(tb);
            }

            //
            // Suspend the TabControl
            //
            tcMain.SuspendLayout();

            //
            // Remove the pages that we want to close
            //
            foreach (TabPage tb in tabpageList)
            {
                tcMain.TabPages.Remove(tb);
            }


            //
            // Resume the TabControl
            //
            tcMain.ResumeLayout();
        }
        #endregion
        #region Log Refresh Code
        /// <summary>
        /// EventHandler_FireRefreshTodaysLog: Fire the event to reload this tag page data
        /// </summary>
        public void EventHandler_FireRefreshTodaysLog(ucLogTabPage sender, long TodaysLogOffset)
        {
            // This throws if no one subscribed to Event_TC_RefreshTodaysLog. The exception is not
            // caught here.
            this.Event_TC_RefreshTodaysLog(sender, TodaysLogOffset);
        }

            

        /// <summary>
        /// Callback function when load the WDTodayLog completed
        /// </summary>
        public void RefreshTodaysLog(ucLogTabPage sender, string dataTodaysLog)
        {
         
            try
            {
                // Null senders and empty data are ignored, so an empty reload leaves the current
                // text in place.
                if (sender != null && !string.IsNullOrEmpty(dataTodaysLog))
                {
                    // The page may have been closed while its data was loading. Contains searches
                    // all descendants, so this checks that the page is still hosted.
                    if (tcMain.Contains(sender))
                    {
                        sender.SetData(dataTodaysLog);
                    }
                }
            }
            catch (Exception excp)
            {
                t.LogException(excp);
            }
        }
        #endregion
        #region Support Functions
        /// <summary>
        /// A function to manage if a control should be able to close a tab when there are two or more.
        /// </summary>
        private void SetCloseTabState()
        {
            try
            {
                //
                // Show the close button if there are more then one tabpage
                //
                bool bCanCloseTab = false;
                
                // Closing is allowed only with two or more pages, so the last page can never be
                // closed.
                if (tcMain.TabCount >1)
                {
                    bCanCloseTab = true;
                }

                foreach (TabPage tb in tcMain.TabPages)
                {
                    // Each page holds only ucLogTabPage controls. Any other control type would
                    // make this cast throw.
                    foreach (ucLogTabPage ucTabPage in tb.Controls)
                    {
                        ucTabPage.SetCloseTab(bCanCloseTab);
                    }

                }

            }
            catch (Exception excp)
            {
                t.LogException(excp);
            }

        }

        #endregion
 
        #region OnPaint
        /// <summary>
        /// Draw a placeholder box with the control icon and name in design mode
        /// </summary>
        private void EventHandler_UC_LogOnPaint(object sender, PaintEventArgs e)
        {

            try
            {
                if (this.DesignMode)
                {
                    //draw a box to display the dev ctrl better
                    Pen p = new Pen(Color.Black);
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

                    // In design mode the tab control is hidden so the placeholder box can be drawn
                    // instead.
                    tcMain.Visible = false;
                    e.Graphics.DrawRectangle(p,
                        0,
                        0,
                        this.Width - 2,
                        this.Height - 2);

                    //draw the ctrl icon.
                    System.Resources.ResourceManager resources =
                        new System.Resources.ResourceManager(typeof(ucLogTabControl));

                    System.Drawing.Image ctrlIcon = (Bitmap)resources.GetObject("WDTabControl");

                    PointF iconXY = new PointF(0, 0);
                    string ctrlName = this.Name;
                    Font ctrlNameFont = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
                    PointF strXY = new PointF(0, 0);

                    SizeF strSize = e.Graphics.MeasureString(ctrlName, ctrlNameFont);
                    RectangleF clientRect = this.ClientRectangle;


                    // Centres the icon, a 5-pixel gap and the name as one group. For example, a
                    // 200-wide client area, 16-wide icon and 79-wide text gives X = 100 - 50 = 50.
                    iconXY.X = (clientRect.Width / 2) - ((ctrlIcon.Width + 5 + strSize.Width) / 2);
                    iconXY.Y = (clientRect.Height / 2) - (ctrlIcon.Height / 2);

                    // The text starts 5 pixels after the icon's right edge.
                    strXY.X = iconXY.X + 5 + ctrlIcon.Width;
                    strXY.Y = (clientRect.Height / 2) - (strSize.Height / 2);

                    e.Graphics.DrawImage(ctrlIcon, iconXY);

                    System.Drawing.Brush ctrlNameBrush
                        = new SolidBrush(Color.Black);

                    e.Graphics.DrawString(ctrlName,
                        ctrlNameFont,
                        ctrlNameBrush,
                        strXY);
                }
            }
            catch (Exception)
            {
            }
           
        }

        #endregion


    }
}
