/*
 * Sorts log summaries into nine hidden date buckets and stacks the non-empty ones as rows of a
 * single-column table. The buckets are the current week, up to four earlier weeks in the same
 * month, each of the three previous calendar months, and older. SetLogHistory first empties every
 * bucket. It then derives bucket boundaries from the request's date and the culture's first day of
 * week, and routes each entry to the first bucket whose boundary it passes. Finally it shows the
 * non-empty buckets and asks them in turn to point to today's log. Clicking the sorting label
 * flips isNewestOnTop and restacks the same buckets in reverse order. Item select and display
 * events from every bucket are forwarded through this control's own two events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace EVVELOR
{
    public partial class ucLogListContainer : UserControl
    {
        /// <summary>
        /// Signature of Event_DisplayLog, carrying the title and file name a bucket list reports
        /// for the item to display.
        /// </summary>
        public delegate void DisplayLogHandler(string LogTitle, string LogFileName);
        public delegate void SelectLogHandler(string LogFileName);

        [Category("Configuration"), Browsable(true), Description("Event raised when a Log file is selected.")]
        public event SelectLogHandler Event_SelectLog;
        [Category("Configuration"), Browsable(true), Description("Event raised when a Log file is to be displayed.")]
        public event DisplayLogHandler Event_DisplayLog;

        /// <summary>
        /// True while buckets are stacked from the current week down to Older. The sorting label
        /// flips it, and addTableComponents reads it.
        /// </summary>
        private Boolean isNewestOnTop;

        /// <summary>
        /// InitializeComponent must run first, because Params uses tlpLogListings, which the
        /// designer code creates.
        /// </summary>
        public ucLogListContainer()
        {
            this.InitializeComponent();
            this.Params();
        }

        private void Params()
        {
            try
            {
                // Lets the listing table size itself to the rows that addTableComponents adds.
                this.tlpLogListings.AutoSize = true;
                this.tlpLogListings.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                this.InitialControlsSetup();
                // Matches the designer's initial label text "Newest on top" and image index 0.
                this.isNewestOnTop = true;

            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Builds the nine bucket lists in code instead of the designer. Each list starts hidden,
        /// sends both item events to the same two forwarding handlers, and is anchored left and
        /// right so it stretches across the single column. These fields must exist before any other
        /// method here runs.
        /// </summary>
        private void InitialControlsSetup()
        {
            try
            {
                // This list is titled for the whole current week, which matches how SetLogHistory
                // fills it from startOfWeek onward.
                this.tlpListToday = new tlpLogList("This Week");
                this.tlpListToday.Name = "grpThisWeek";
                this.tlpListToday.Visible = false;
                this.tlpListToday.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListToday.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListToday.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListLastWeek = new tlpLogList("Last Week");
                this.tlpListLastWeek.Name = "grpLastWeek";
                this.tlpListLastWeek.Visible = false;
                this.tlpListLastWeek.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListLastWeek.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListLastWeek.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListTwoWeeks = new tlpLogList("Two Weeks Ago");
                this.tlpListTwoWeeks.Name = "grpTwoWeeks";
                this.tlpListTwoWeeks.Visible = false;
                this.tlpListTwoWeeks.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListTwoWeeks.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListTwoWeeks.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListThreeWeeks = new tlpLogList("Three Weeks Ago");
                this.tlpListThreeWeeks.Name = "grpThreeWeeks";
                this.tlpListThreeWeeks.Visible = false;
                this.tlpListThreeWeeks.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListThreeWeeks.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListThreeWeeks.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListFourWeeks = new tlpLogList("Four Weeks Ago");
                this.tlpListFourWeeks.Name = "grpFourWeeks";
                this.tlpListFourWeeks.Visible = false;
                this.tlpListFourWeeks.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListFourWeeks.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListFourWeeks.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListLastMonth = new tlpLogList("Last Month");
                this.tlpListLastMonth.Name = "grpLastMonth";
                this.tlpListLastMonth.Visible = false;
                this.tlpListLastMonth.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListLastMonth.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListLastMonth.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListTwoMonths = new tlpLogList("Two Months Ago");
                this.tlpListTwoMonths.Name = "grpTwoMonths";
                this.tlpListTwoMonths.Visible = false;
                this.tlpListTwoMonths.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListTwoMonths.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListTwoMonths.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListThreeMonths = new tlpLogList("Three Months Ago");
                this.tlpListThreeMonths.Name = "grpThreeMonths";
                this.tlpListThreeMonths.Visible = false;
                this.tlpListThreeMonths.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListThreeMonths.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListThreeMonths.Anchor = (AnchorStyles.Left | AnchorStyles.Right);

                this.tlpListOlder = new tlpLogList("Older");
                this.tlpListOlder.Name = "grpOlder";
                this.tlpListOlder.Visible = false;
                this.tlpListOlder.Event_DGVItemDisplay += new tlpLogList.ItemDisplayLLVIHandler(tlpListLog_Event_DGVItemDisplay);
                this.tlpListOlder.Event_DGVItemSelect += new tlpLogList.ItemSelectLLVIHandler(tlpListLog_Event_DGVItemSelect);
                this.tlpListOlder.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the table from scratch. Controls.Clear detaches the lists, which remain held by
        /// their fields, and each visible list is added to the next free row of column 0, so hidden
        /// buckets leave no gap. Example: with only This Week and Older visible, isNewestOnTop true
        /// puts This Week in row 0 and Older in row 1; false swaps them.
        /// </summary>
        private void addTableComponents()
        {
            try
            {
                this.tlpLogListings.Controls.Clear();

                int rowIndex = 0;
                if (isNewestOnTop)
                {
                    if (tlpListToday.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListToday, 0, rowIndex++);
                    }
                    if (tlpListLastWeek.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListLastWeek, 0, rowIndex++);
                    }
                    if (tlpListTwoWeeks.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListTwoWeeks, 0, rowIndex++);
                    }
                    if (tlpListThreeWeeks.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListThreeWeeks, 0, rowIndex++);
                    }
                    if (tlpListFourWeeks.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListFourWeeks, 0, rowIndex++);
                    }
                    if (tlpListLastMonth.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListLastMonth, 0, rowIndex++);
                    }
                    if (tlpListTwoMonths.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListTwoMonths, 0, rowIndex++);
                    }
                    if (tlpListThreeMonths.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListThreeMonths, 0, rowIndex++);
                    }
                    if (tlpListOlder.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListOlder, 0, rowIndex++);
                    }
                }
                else
                {
                    // The exact reverse of the order above, starting from Older.
                    if (tlpListOlder.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListOlder, 0, rowIndex++);
                    }
                    if (tlpListThreeMonths.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListThreeMonths, 0, rowIndex++);
                    }
                    if (tlpListTwoMonths.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListTwoMonths, 0, rowIndex++);
                    }
                    if (tlpListLastMonth.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListLastMonth, 0, rowIndex++);
                    }
                    if (tlpListFourWeeks.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListFourWeeks, 0, rowIndex++);
                    }
                    if (tlpListThreeWeeks.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListThreeWeeks, 0, rowIndex++);
                    }
                    if (tlpListTwoWeeks.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListTwoWeeks, 0, rowIndex++);
                    }
                    if (tlpListLastWeek.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListLastWeek, 0, rowIndex++);
                    }
                    if (tlpListToday.Visible)
                    {
                        this.tlpLogListings.Controls.Add(this.tlpListToday, 0, rowIndex++);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Only tlpListToday's MinimumSize is consulted. It is added to this control's left and
        /// right margins.
        /// </summary>
        public int GetMinimumWidth()
        {
            int width = 0;

            width = this.tlpListToday.MinimumSize.Width + this.Margin.Left + this.Margin.Right;
            
            return width;
        }

        /// <summary>
        /// Raises Event_SelectLog directly. A handler must be attached before any item is selected,
        /// or the call throws NullReferenceException.
        /// </summary>
        private void tlpListLog_Event_DGVItemSelect(string LogFileName)
        {
            this.Event_SelectLog(LogFileName);
        }

        /// <summary>
        /// Raises Event_DisplayLog directly, with the same need for an attached handler.
        /// </summary>
        private void tlpListLog_Event_DGVItemDisplay(string LogTitle, string LogFileName)
        {
            this.Event_DisplayLog(LogTitle, LogFileName);
        }

        /// <summary>
        /// Only the left button toggles the order. Text, image index (0 is the down arrow, 1 the up
        /// arrow in ilBtnArrows) and isNewestOnTop change together. The table is then restacked
        /// without reloading any logs.
        /// </summary>
        private void lblSorting_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (this.isNewestOnTop)
                    {
                        this.lblSorting.Text = "Oldest on top";
                        this.lblSorting.ImageIndex = 1;
                        this.isNewestOnTop = false;
                    }
                    else
                    {
                        this.lblSorting.Text = "Newest on top";
                        this.lblSorting.ImageIndex = 0;
                        this.isNewestOnTop = true;
                    }

                    this.addTableComponents();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Empties every bucket list while the table's layout is suspended and scrolling is off.
        /// The finally block restores both even if a ClearLogs call throws. Visibility is left as
        /// it was.
        /// </summary>
        private void clearAllControls()
        {
            try
            {
                this.tlpLogListings.SuspendLayout();
                this.tlpLogListings.AutoScroll = false;

                this.tlpListToday.ClearLogs();
                this.tlpListLastWeek.ClearLogs();
                this.tlpListTwoWeeks.ClearLogs();
                this.tlpListThreeWeeks.ClearLogs();
                this.tlpListFourWeeks.ClearLogs();
                this.tlpListLastMonth.ClearLogs();
                this.tlpListTwoMonths.ClearLogs();
                this.tlpListThreeMonths.ClearLogs();
                this.tlpListOlder.ClearLogs();
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
            finally
            {
                this.tlpLogListings.ResumeLayout();
                this.tlpLogListings.AutoScroll = true;
            }
        }

        /// <summary>
        /// Shows each bucket holding at least one log, then restacks the table so that only visible
        /// buckets get rows.
        /// </summary>
        private void displayControls()
        {
            if (this.tlpListToday.LogsCount > 0)
            {
                this.tlpListToday.Visible = true;
            }

            if (this.tlpListLastWeek.LogsCount > 0)
            {
                this.tlpListLastWeek.Visible = true;
            }

            if (this.tlpListTwoWeeks.LogsCount > 0)
            {
                this.tlpListTwoWeeks.Visible = true;
            }

            if (this.tlpListThreeWeeks.LogsCount > 0)
            {
                this.tlpListThreeWeeks.Visible = true;
            }

            if (this.tlpListFourWeeks.LogsCount > 0)
            {
                this.tlpListFourWeeks.Visible = true;
            }

            if (this.tlpListLastMonth.LogsCount > 0)
            {
                this.tlpListLastMonth.Visible = true;
            }

            if (this.tlpListTwoMonths.LogsCount > 0)
            {
                this.tlpListTwoMonths.Visible = true;
            }

            if (this.tlpListThreeMonths.LogsCount > 0)
            {
                this.tlpListThreeMonths.Visible = true;
            }

            if (this.tlpListOlder.LogsCount > 0)
            {
                this.tlpListOlder.Visible = true;
            }

            addTableComponents();
        }

        /// <summary>
        /// Returns the date seven days before sourceDate, or the default DateTime when that whole
        /// week lies before applicableMonth. Callers test for that default to mean "no such week".
        /// </summary>
        private DateTime getStartDateOfPreviousWeek(DateTime sourceDate, Int32 applicableMonth)
        {
            DateTime startDate = new DateTime();

            try
            {
                startDate = sourceDate.AddDays(-7);

                // A week that starts in a smaller-numbered month is kept as long as its sixth
                // following day is still in applicableMonth. Example: from a week start on day 10,
                // the first call gives day 3. The next gives a start in the previous month whose
                // sixth day is day 2, so it is kept. The call after that lies wholly in the
                // previous month and returns the default.
                if (startDate.Month < applicableMonth)
                {
                    if (startDate.AddDays(6).Month < applicableMonth)
                    {
                        startDate = new DateTime();
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }

            return startDate;
        }

        /// <summary>
        /// public method to indicate to this user control
        /// how many log history items are there.
        /// </summary>
        /// <param name="logRequest"></param>
        public WelbeTix SetLogHistory(CLogRequest logRequest, CultureInfo cltrInfo)
        {
            // Replaced only in the catch block below, so every path that finishes without an
            // exception returns this initial value.
            WelbeTix welbeTix = WelbeTix.WD_UNEXPECTED_ERROR;

            try
            {
                // Buckets are emptied first, so a null request or culture leaves the control with
                // no logs added.
                this.clearAllControls();

                if (logRequest != null && cltrInfo != null)
                {
                    List<CLogSum> logEntries = logRequest.logHistory;
                    // Time of day is dropped, so every boundary computed below falls on midnight.
                    DateTime sourceDate = new DateTime(logRequest.logDateTime.Year, logRequest.logDateTime.Month, logRequest.logDateTime.Day);
                    DateTime startOfWeek = new DateTime();
                    DateTime endOfLastWeek = new DateTime();
                    DateTime endOfTwoWeeksAgo = new DateTime();
                    DateTime endOfThreeWeeksAgo = new DateTime();
                    DateTime endOfFourWeeksAgo = new DateTime();
                    DateTime startOfLastMonth = new DateTime();
                    DateTime startOfTwoMonthsAgo = new DateTime();
                    DateTime startOfThreeMonthsAgo = new DateTime();
                    DateTime startOfOlder = new DateTime();
                    Int32 daysToSubtract = 0;

                    // Counts days back to the culture's first day of week, wrapping across the
                    // DayOfWeek numbering where Sunday is 0. Example: with Monday first, a Sunday
                    // gives 7 - (1 - 0) = 6 and a Wednesday gives 3 - 1 = 2.
                    if (sourceDate.DayOfWeek < cltrInfo.DateTimeFormat.FirstDayOfWeek)
                    {
                        daysToSubtract = 7 - ((Int32)cltrInfo.DateTimeFormat.FirstDayOfWeek - (Int32)sourceDate.DayOfWeek);
                    }
                    else if (sourceDate.DayOfWeek > cltrInfo.DateTimeFormat.FirstDayOfWeek)
                    {
                        daysToSubtract = (Int32)sourceDate.DayOfWeek - (Int32)cltrInfo.DateTimeFormat.FirstDayOfWeek;
                    }
                    else
                    {
                        daysToSubtract = 0;
                    }

                    // The start of the current week under the culture's FirstDayOfWeek, with time
                    // of day dropped.
                    startOfWeek = sourceDate.AddDays(-daysToSubtract);

                    // Earlier week boundaries are computed only when the current week starts in
                    // sourceDate's month. Otherwise all four stay at the default DateTime, every
                    // log of this month passes the startOfWeek test, and the weekly buckets
                    // receive nothing.
                    if (startOfWeek.Month == sourceDate.Month)
                    {
                        // Each step walks seven days back from the boundary before it. Each later
                        // call is guarded on the previous result, so the first default value stops
                        // the chain.
                        endOfLastWeek = this.getStartDateOfPreviousWeek(startOfWeek, sourceDate.Month);
                        if (!endOfLastWeek.Equals(new DateTime()))
                        {
                            endOfTwoWeeksAgo = this.getStartDateOfPreviousWeek(endOfLastWeek, sourceDate.Month);
                        }

                        if (!endOfTwoWeeksAgo.Equals(new DateTime()))
                        {
                            endOfThreeWeeksAgo = this.getStartDateOfPreviousWeek(endOfTwoWeeksAgo, sourceDate.Month);
                        }

                        if (!endOfThreeWeeksAgo.Equals(new DateTime()))
                        {
                            endOfFourWeeksAgo = this.getStartDateOfPreviousWeek(endOfThreeWeeksAgo, sourceDate.Month);
                        }
                    }

                    // First day of the previous calendar month. AddMonths crosses a year boundary
                    // by itself.
                    startOfLastMonth = new DateTime(sourceDate.Year, sourceDate.Month, 1);
                    startOfLastMonth = startOfLastMonth.AddMonths(-1);

                    startOfTwoMonthsAgo = startOfLastMonth.AddMonths(-1);

                    startOfThreeMonthsAgo = startOfTwoMonthsAgo.AddMonths(-1);

                    // One day before the first day of three months ago. The Older test adds that
                    // day back, so Older takes logs dated before startOfThreeMonthsAgo.
                    startOfOlder = startOfThreeMonthsAgo.AddDays(-1);

                    // The request's own today log goes into the current-week bucket ahead of, and
                    // apart from, the history entries.
                    CLogSum todaysLog = logRequest.logToday;

                    //add today's log
                    this.tlpListToday.AddLogItem(todaysLog);

                    foreach (CLogSum log in logEntries)
                    {
                        // The stored value is a Windows file time, and FromFileTime converts it to
                        // local time.
                        DateTime logDate = DateTime.FromFileTime(log.logDate);

                        // Tests run from newest to oldest, and each log goes to the first bucket
                        // it passes, so the lower bounds act as ranges.
                        if (!startOfWeek.Equals(new DateTime()) && logDate >= startOfWeek)
                        {
                            this.tlpListToday.AddLogItem(log);
                        }
                        else if (!startOfWeek.Equals(new DateTime()) && sourceDate.Year == logDate.Year && sourceDate.Month == logDate.Month)
                        {
                            // Reached only for logs in sourceDate's year and month but earlier
                            // than startOfWeek. The weekly boundaries are checked from the most
                            // recent back, skipping any left at the default value.
                            if (!endOfLastWeek.Equals(new DateTime()) && logDate >= endOfLastWeek)
                            {
                                this.tlpListLastWeek.AddLogItem(log);
                            }
                            else if (!endOfTwoWeeksAgo.Equals(new DateTime()) && logDate >= endOfTwoWeeksAgo)
                            {
                                this.tlpListTwoWeeks.AddLogItem(log);
                            }
                            else if (!endOfThreeWeeksAgo.Equals(new DateTime()) && logDate >= endOfThreeWeeksAgo)
                            {
                                this.tlpListThreeWeeks.AddLogItem(log);
                            }
                            else if (!endOfFourWeeksAgo.Equals(new DateTime()) && logDate >= endOfFourWeeksAgo)
                            {
                                this.tlpListFourWeeks.AddLogItem(log);
                            }
                        }
                        else if (!startOfLastMonth.Equals(new DateTime()) && logDate >= startOfLastMonth)
                        {
                            // Logs from before the current month fall through to the
                            // calendar-month buckets, newest month first.
                            this.tlpListLastMonth.AddLogItem(log);
                        }
                        else if (!startOfTwoMonthsAgo.Equals(new DateTime()) && logDate >= startOfTwoMonthsAgo)
                        {
                            this.tlpListTwoMonths.AddLogItem(log);
                        }
                        else if (!startOfThreeMonthsAgo.Equals(new DateTime()) && logDate >= startOfThreeMonthsAgo)
                        {
                            this.tlpListThreeMonths.AddLogItem(log);
                        }
                        else if (!startOfOlder.Equals(new DateTime()) && logDate < startOfOlder.AddDays(1))
                        {
                            this.tlpListOlder.AddLogItem(log);
                        }
                    }

                    // Visibility and table rows are settled before the pointing step below.
                    this.displayControls();

                    //point to today's log
                    bool isPointed = this.tlpListToday.PointToLog(todaysLog);
                    // Each bucket in turn is asked to point to today's log, and the chain stops at
                    // the first PointToLog that returns true.
                    if (!isPointed)
                        isPointed = this.tlpListLastWeek.PointToLog(todaysLog);
                    if (!isPointed)
                        isPointed = this.tlpListTwoWeeks.PointToLog(todaysLog);
                    if (!isPointed)
                        isPointed = this.tlpListThreeWeeks.PointToLog(todaysLog);
                    if (!isPointed)
                        isPointed = this.tlpListFourWeeks.PointToLog(todaysLog);
                    if (!isPointed)
                        isPointed = this.tlpListLastMonth.PointToLog(todaysLog);
                    if (!isPointed)
                        isPointed = this.tlpListTwoMonths.PointToLog(todaysLog);
                    if (!isPointed)
                        isPointed = this.tlpListThreeMonths.PointToLog(todaysLog);
                    if (!isPointed)
                        isPointed = this.tlpListOlder.PointToLog(todaysLog);
                }
            }
            catch (Exception ex)
            {
                // On failure, buckets already filled keep their logs. They stay hidden if the
                // exception came before displayControls ran.
                FileLogger.LogException(ex);
                welbeTix = WelbeTix.WD_GUI_LOG_HISTORY_ERROR;
            }

            return welbeTix;
        }

        private void ucLogListContainer_Resize(Object sender, EventArgs e)
        {
        }
    }
}
