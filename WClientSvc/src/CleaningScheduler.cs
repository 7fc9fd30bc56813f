/*
 * Polls the saved options on a timer and, when a configured cleaning schedule falls on the current
 * minute, sends a session command saying which schedule is due. The all-users schedule and the
 * system schedule are checked by the same rule in IsScheduleDue, and the system schedule can also
 * start a delayed backup. When scheduled shutdown is enabled, AppendShutdownInfo attaches a
 * shutdown or reboot request to the command.
 */
using System;
using WDBase;

public class CleaningScheduler
{
    /// <summary>
    /// Ordered Monday to Sunday to line up index by index with the day token arrays in OnTick, not
    /// with the DayOfWeek enum values, where Sunday is 0.
    /// </summary>
    private static readonly DayOfWeek[] WeekDays = new DayOfWeek[]
    {
        DayOfWeek.Monday,
        DayOfWeek.Tuesday,
        DayOfWeek.Wednesday,
        DayOfWeek.Thursday,
        DayOfWeek.Friday,
        DayOfWeek.Saturday,
        DayOfWeek.Sunday
    };

    private TickTimer _pinger;

    public CleaningScheduler()
    {
        #region Method body
        _pinger = new TickTimer();
        _pinger.AddTickHandler(new ResultCallback(this.OnTick));
        // With ticks 45 seconds apart, every clock minute holds at least one tick and some hold
        // two, so a schedule that matches on hour and minute is seen during its minute.
        _pinger.Start(45000, true);
        #endregion Method body
    }

    private WelbeTix OnTick()
    {
        #region Method body
        WelbeTix result = WelbeTix.RESULT_SUCCESS;
        try
        {
            COptions_Base options = (COptions_Base)ClientCore.AccountSidResolver;

            bool firstScheduleDue = IsScheduleDue(options,
                STokens.SCHEDULING_ALLUSERS,
                STokens.SCHEDULING_ALLUSERS_TIME,
                STokens.SCHEDULING_ALLUSERS_WEEKLY,
                STokens.SCHEDULING_ALLUSERS_MONTHLY,
                new STokens[]
                {
                    STokens.SCHEDULING_ALLUSERS_MONDAY,
                    STokens.SCHEDULING_ALLUSERS_TUESDAY,
                    STokens.SCHEDULING_ALLUSERS_WEDNESDAY,
                    STokens.SCHEDULING_ALLUSERS_THURSDAY,
                    STokens.SCHEDULING_ALLUSERS_FRIDAY,
                    STokens.SCHEDULING_ALLUSERS_SATURDAY,
                    STokens.SCHEDULING_ALLUSERS_SUNDAY
                },
                STokens.SCHEDULING_ALLUSERS_DAYOFTHEMONTH);

            bool secondScheduleDue = IsScheduleDue(options,
                STokens.SCHEDULING_SYSTEM,
                STokens.SCHEDULING_SYSTEM_TIME,
                STokens.SCHEDULING_SYSTEM_WEEKLY,
                STokens.SCHEDULING_SYSTEM_MONTHLY,
                new STokens[]
                {
                    STokens.SCHEDULING_SYSTEM_MONDAY,
                    STokens.SCHEDULING_SYSTEM_TUESDAY,
                    STokens.SCHEDULING_SYSTEM_WEDNESDAY,
                    STokens.SCHEDULING_SYSTEM_THURSDAY,
                    STokens.SCHEDULING_SYSTEM_FRIDAY,
                    STokens.SCHEDULING_SYSTEM_SATURDAY,
                    STokens.SCHEDULING_SYSTEM_SUNDAY
                },
                STokens.SCHEDULING_SYSTEM_DAYOFTHEMONTH);

            // The backup starts whenever the second schedule is due, whether or not the first is.
            if (secondScheduleDue)
            {
                bool startBackup;
                options.Get(STokens.SCHEDULING_BACKUPS, out startBackup);
                if (startBackup)
                {
                    ClientCore.StartDelayedBackup();
                }
            }

            CCommand command;
            // Exactly one command is sent when any schedule is due: SCHEDULE_1_DUE, SCHEDULE_2_DUE
            // or, if both are due, SCHEDULES_1_AND_2_DUE. Nothing is sent when neither is due.
            if (firstScheduleDue && !secondScheduleDue)
            {
                command = new CCommand(CCommand.CommandType.SCHEDULE_1_DUE);
                this.AppendShutdownInfo(ref command);
                ClientCore.SendSessionCommand(ref command);
            }
            else if (secondScheduleDue && !firstScheduleDue)
            {
                command = new CCommand(CCommand.CommandType.SCHEDULE_2_DUE);
                this.AppendShutdownInfo(ref command);
                ClientCore.SendSessionCommand(ref command);
            }
            else if (firstScheduleDue && secondScheduleDue)
            {
                command = new CCommand(CCommand.CommandType.SCHEDULES_1_AND_2_DUE);
                this.AppendShutdownInfo(ref command);
                ClientCore.SendSessionCommand(ref command);
            }
        }
        catch (Exception exc)
        {
            result = WelbeTix.RESULT_EXCEPTION;
            FileLogger.LogException(exc);
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// True when the schedule is enabled, the parsed time equals the current hour and minute, and
    /// the day matches. Weekly takes precedence over monthly when both are set, and with neither
    /// set the result is false. For example, a time parsed as 2 and 30, with weekly on and only the
    /// Wednesday token true, is due at 02:30 on any Wednesday. dayTokens must have at most seven
    /// entries, because it is indexed into WeekDays.
    /// </summary>
    private static bool IsScheduleDue(COptions_Base options, STokens enabledToken, STokens timeToken, STokens weeklyToken, STokens monthlyToken, STokens[] dayTokens, STokens dayOfMonthToken)
    {
        #region Method body
        bool due = false;
        bool enabled;
        options.Get(enabledToken, out enabled);
        if (enabled)
        {
            string time;
            int hour, minute;
            options.Get(timeToken, out time);
            EventLogger.ParseTime(time, out hour, out minute);
            if (hour == DateTime.Now.Hour && minute == DateTime.Now.Minute)
            {
                bool weekly, monthly;
                options.Get(weeklyToken, out weekly);
                options.Get(monthlyToken, out monthly);
                if (weekly)
                {
                    DayOfWeek today = DateTime.Now.DayOfWeek;
                    bool[] dayEnabled = new bool[dayTokens.Length];
                    for (int index = 0; index < dayTokens.Length; index++)
                    {
                        options.Get(dayTokens[index], out dayEnabled[index]);
                    }
                    for (int index = 0; index < dayTokens.Length; index++)
                    {
                        if (dayEnabled[index] && today == WeekDays[index])
                            due = true;
                    }
                }
                else if (monthly)
                {
                    int dayOfMonth;
                    options.Get(dayOfMonthToken, out dayOfMonth);
                    // A configured day such as 31 matches only in months that have that day.
                    if (dayOfMonth == DateTime.Now.Day)
                        due = true;
                }
            }
        }
        return due;
        #endregion Method body
    }

    /// <summary>
    /// Sets the issuer to Client and sessionID to -1. HandleShutdownSetting acts on the Client
    /// issuer, turning SHUTDOWN_INTERACTIVELY_AND_FORCE_CLOSE into a shutdown and
    /// RUN_INTERACTIVELY_AND_FORCE_CLOSE into a reboot. With scheduled shutdown disabled, the
    /// command gets no shutdown info.
    /// </summary>
    private void AppendShutdownInfo(ref CCommand command)
    {
        #region Method body
        COptions_Base options = (COptions_Base)ClientCore.AccountSidResolver;
        bool shutdownEnabled;
        options.Get(STokens.SCHEDULING_SHUTDOWN, out shutdownEnabled);
        if (shutdownEnabled)
        {
            bool shutdown;
            options.Get(STokens.SCHEDULING_SHUTDOWN_SHUTDOWN, out shutdown);
            CShutdownInfo info = new CShutdownInfo();
            info.sessionID = -1;
            info.issuer = WDApps.Client;
            info.shutdownSetting = shutdown ? ShutdownSetting.SHUTDOWN_INTERACTIVELY_AND_FORCE_CLOSE : ShutdownSetting.RUN_INTERACTIVELY_AND_FORCE_CLOSE;
            FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Appended shutdownInfo from CScheduler_Cleaning: " + info.shutdownSetting.ToString());
            command.shutdownInfo = info;
        }
        #endregion Method body
    }
}
