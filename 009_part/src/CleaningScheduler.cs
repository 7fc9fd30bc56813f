using System;

/// <summary>
/// Polls the two configured cleaning schedules every 45 seconds and sends one session command per
/// tick when either or both are due.
/// </summary>
public class CleaningScheduler
{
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

    private SeekPinger _pinger;

    public CleaningScheduler()
    {
        #region Method body
        _pinger = new SeekPinger();
        _pinger.AddTickHandler(new SeekTickHandler(this.OnTick));
        // A schedule is due for the whole matching minute. A 45 s period can tick twice in one
        // minute, for example at :10 and :55, so the same command can be sent twice.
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
                STokens.SCHEDULE1_ENABLED,
                STokens.SCHEDULE1_TIME,
                STokens.SCHEDULE1_WEEKLY,
                STokens.SCHEDULE1_MONTHLY,
                new STokens[]
                {
                    STokens.SCHEDULE1_MONDAY,
                    STokens.SCHEDULE1_TUESDAY,
                    STokens.SCHEDULE1_WEDNESDAY,
                    STokens.SCHEDULE1_THURSDAY,
                    STokens.SCHEDULE1_FRIDAY,
                    STokens.SCHEDULE1_SATURDAY,
                    STokens.SCHEDULE1_SUNDAY
                },
                STokens.SCHEDULE1_DAY_OF_MONTH);

            bool secondScheduleDue = IsScheduleDue(options,
                STokens.SCHEDULE2_ENABLED,
                STokens.SCHEDULE2_TIME,
                STokens.SCHEDULE2_WEEKLY,
                STokens.SCHEDULE2_MONTHLY,
                new STokens[]
                {
                    STokens.SCHEDULE2_MONDAY,
                    STokens.SCHEDULE2_TUESDAY,
                    STokens.SCHEDULE2_WEDNESDAY,
                    STokens.SCHEDULE2_THURSDAY,
                    STokens.SCHEDULE2_FRIDAY,
                    STokens.SCHEDULE2_SATURDAY,
                    STokens.SCHEDULE2_SUNDAY
                },
                STokens.SCHEDULE2_DAY_OF_MONTH);

            // The backup starts only for schedule 2, independently of the cleaning command.
            if (secondScheduleDue)
            {
                bool startBackup;
                options.GetValue(STokens.SCHEDULE2_START_BACKUP, out startBackup);
                if (startBackup)
                {
                    ClientCore.StartDelayedBackup();
                }
            }

            CCommand command;
            // Both schedules due at once send one combined command instead of two.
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
            Log.WriteException(exc);
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// Due means enabled and that the current hour and minute equal the configured time. Weekly
    /// takes precedence over monthly. With neither set, it never fires. DateTime.Now is read
    /// several times, so a minute rollover between the reads can miss a match.
    /// </summary>
    private static bool IsScheduleDue(COptions_Base options, STokens enabledToken, STokens timeToken, STokens weeklyToken, STokens monthlyToken, STokens[] dayTokens, STokens dayOfMonthToken)
    {
        #region Method body
        bool due = false;
        bool enabled;
        options.GetValue(enabledToken, out enabled);
        if (enabled)
        {
            string time;
            int hour, minute;
            options.GetValue(timeToken, out time);
            Cloner.ParseTime(time, out hour, out minute);
            if (hour == DateTime.Now.Hour && minute == DateTime.Now.Minute)
            {
                bool weekly, monthly;
                options.GetValue(weeklyToken, out weekly);
                options.GetValue(monthlyToken, out monthly);
                if (weekly)
                {
                    DayOfWeek today = DateTime.Now.DayOfWeek;
                    bool[] dayEnabled = new bool[dayTokens.Length];
                    // dayTokens must be in Monday-to-Sunday order with seven entries, to line up
                    // with WeekDays by index.
                    for (int index = 0; index < dayTokens.Length; index++)
                    {
                        options.GetValue(dayTokens[index], out dayEnabled[index]);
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
                    options.GetValue(dayOfMonthToken, out dayOfMonth);
                    // A day of 31 never matches in shorter months.
                    if (dayOfMonth == DateTime.Now.Day)
                        due = true;
                }
            }
        }
        return due;
        #endregion Method body
    }

    /// <summary>
    /// Attaches a forced shutdown or restart request, issued as SCHEDULER, only when scheduled
    /// shutdown is enabled. Otherwise the command is left unchanged.
    /// </summary>
    private void AppendShutdownInfo(ref CCommand command)
    {
        #region Method body
        COptions_Base options = (COptions_Base)ClientCore.AccountSidResolver;
        bool shutdownEnabled;
        options.GetValue(STokens.SCHEDULE_SHUTDOWN_ENABLED, out shutdownEnabled);
        if (shutdownEnabled)
        {
            bool shutdown;
            options.GetValue(STokens.SCHEDULE_SHUTDOWN_NOT_RESTART, out shutdown);
            CShutdownInfo info = new CShutdownInfo();
            // -1 is the session ID used for scheduler-issued requests.
            info.sessionID = -1;
            info.issuer = WDApps.SCHEDULER;
            info.shutdownSetting = shutdown ? ShutdownSetting.SHUTDOWN_INTERACTIVELY_AND_FORCE_CLOSE : ShutdownSetting.RUN_INTERACTIVELY_AND_FORCE_CLOSE;
            Log.Write(WDLogLevel.VERBOSE6, "Appended shutdownInfo from CScheduler_Cleaning: " + info.shutdownSetting.ToString());
            command.shutdownInfo = info;
        }
        #endregion Method body
    }
}
