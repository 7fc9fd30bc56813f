/*
 * Command-line entry point that runs one action chosen from its arguments: uninstall the drivers
 * and client service, stop client user tasks, or configure the firewall. Any exception is written
 * to the event log.
 */
using System;
namespace WUDrv
{
	class Uninstaller
	{
		static void Main(string[] args)
		{
			string uninstallArg;
			string tasksArg;
			string rulesClientArg;
			bool uninstall;
            bool tasks;
			bool rulesClient;
			string message;
			try
			{
				uninstallArg = "uninstall";
				tasksArg = "tasks";
				rulesClientArg = "rulesClient";
				uninstall = false;
				tasks = false;
				rulesClient = false;
				if ((args.Length > 0))
				{
					foreach (string arg in args)
					{
						// Matching is by substring, so an argument such as "--uninstall" also sets
						// the flag, and one argument can set several flags.
						if (arg.Contains(uninstallArg))
						{
							uninstall = true;
						}
						if (arg.Contains(tasksArg))
						{
							tasks = true;
						}
						if (arg.Contains(rulesClientArg))
						{
							rulesClient = true;
						}
					}
				}
				// Only one action runs even when several flags are set: uninstall wins over tasks,
				// which wins over rulesClient.
				if (uninstall)
				{
					UninstallDrivers();
				}
				else if (tasks)
				{
					EventLogger.KillClientUserTasks(false);
				}
				else if (rulesClient)
				{
					RunRulesClient();
				}
				else
				{
					EventLogger.WriteEventLogEntry("WUDrv: Invalid environment", System.Diagnostics.EventLogEntryType.Error);
				}
			}
			catch (System.Exception ex)
			{
				message = "Uninstalling WUDrv Driver Failed: " + ex.Message;
				// A failure while logging is ignored so Main still returns normally.
				try
				{
					EventLogger.WriteEventLogEntry(message, System.Diagnostics.EventLogEntryType.Error);
				}
				catch
				{
				}
			}
		}
		static void UninstallDrivers()
		{
			try
			{
				// Console output is wrapped so a failing console write does not stop the uninstall
				// steps below.
				System.Console.WriteLine("Uninstalling drivers, please wait for a few moments ...");
			}
			catch
			{
			}
			OdbcInstaller.UninstallDrivers();
			ServiceRemover.RemoveClientService();
		}
		static void RunRulesClient()
		{
			FirewallConfigurator.ConfigureFirewall(false, false);
		}
	}
}
