/*
 * Opens or closes Windows Firewall for the service's own programs and for inbound ping by running
 * netsh. It uses the legacy "netsh firewall" syntax before Vista and "advfirewall" from Vista on.
 * ConfigureFirewall stores the role and the enable flag in static fields that ConfigureIcmpRule
 * and ConfigureProgramRules then read, so those helpers act on whatever it last set. A DWORD flag
 * per role under HKLM records whether rules were added, so repeating the same request does
 * nothing. Errors are written to the event log and do not leave the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

public class FirewallConfigurator
{
    
    /// <summary>
    /// Registry value names for the per-role flags; 1 means the rules were added, and any other
    /// value or an absent value means they were not.
    /// </summary>
    public const string ClientRulesValueName = "rulesClient";
    public const string ServerRulesValueName = "rulesServer";
    
    static bool isServer = false;
    static bool enableRules = false;
    /// <summary>
    /// Filled once by the static constructor; its Family decides which netsh syntax every command
    /// uses.
    /// </summary>
    static OsVersionInfo osVersion;
    
    static FirewallConfigurator()
    {
        ConfigLoader loader = new ConfigLoader();
        loader.GetOsVersion(out FirewallConfigurator.osVersion);
    }

    /// <summary>
    /// Acts only when the request differs from the stored flag. Example: serverMode=true and
    /// enable=true with rulesServer absent adds the ping and program rules and writes 1, and the
    /// same call again does nothing. enable=false with rulesServer=1 writes 0 and deletes the
    /// rules; with the flag already 0, nothing runs.
    /// </summary>
    static public void ConfigureFirewall(bool serverMode, bool enable)
    {
        try
        {
            // These static fields are the only input the helper methods get, so they must be set
            // before either helper runs.
            FirewallConfigurator.isServer = serverMode;
            FirewallConfigurator.enableRules = enable;
            if (FirewallConfigurator.enableRules)
            {
                if (FirewallConfigurator.isServer)
                {
                    if (!FirewallConfigurator.AreServerRulesSet())
                    {
                        FirewallConfigurator.ConfigureIcmpRule();
                        FirewallConfigurator.ConfigureProgramRules();
                        // The flag is written after the netsh processes are started. The helpers
                        // neither wait for netsh to finish nor check its result, so the flag
                        // records that the commands were issued.
                        FirewallConfigurator.SetServerRulesValue(1);
                    }
                }
                else
                {
                    if (!FirewallConfigurator.AreClientRulesSet())
                    {
                        FirewallConfigurator.ConfigureIcmpRule();
                        FirewallConfigurator.ConfigureProgramRules();
                        FirewallConfigurator.SetClientRulesValue(1);
                    }
                }
            }
            else
            {
                if (FirewallConfigurator.isServer)
                {
                    if (FirewallConfigurator.AreServerRulesSet())
                    {
                        // On disable, the flag is cleared first; the helpers then run with
                        // enableRules false and issue delete commands.
                        FirewallConfigurator.SetServerRulesValue(0);
                        FirewallConfigurator.ConfigureIcmpRule();
                        FirewallConfigurator.ConfigureProgramRules();
                    }
                }
                else
                {
                    if (FirewallConfigurator.AreClientRulesSet())
                    {
                        FirewallConfigurator.SetClientRulesValue(0);
                        FirewallConfigurator.ConfigureIcmpRule();
                        FirewallConfigurator.ConfigureProgramRules();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            EventLogger.WriteEventLogEntry("ConfigureWindowsFirewall failed: " + ex.Message, EventLogEntryType.Error);
        }
    }
    
    /// <summary>
    /// Issues one netsh command for inbound ICMPv4 echo requests (type 8). From Vista on, the
    /// delete command matches by rule name, so the role-specific name built here must stay
    /// identical for add and remove. Process.Start returns without waiting for netsh to exit.
    /// </summary>
    static private void ConfigureIcmpRule()
    {
        try
        {
            Process p = new Process();
            p.StartInfo.FileName = "netsh";
            p.StartInfo.CreateNoWindow = true;
            
            if (FirewallConfigurator.osVersion.Family < OsVersionInfo.WDOSFamily.Vista)
            {
                p.StartInfo.Arguments = "firewall set icmpsetting 8 ENABLE ALL";
            }
            else //Windows Vista and Later
            {
                // A separate name per role lets server and client rules on one machine be added
                // and deleted independently.
                string ruleName = (FirewallConfigurator.isServer ? "Jalmerix Server" : "Jalmerix Client") + " – Answer Echo [ping] [ICMPv4-In]";
                if (FirewallConfigurator.enableRules)
                {
                    p.StartInfo.Arguments = "advfirewall firewall add rule protocol=icmpv4:8,any dir=in action=allow name=\"" + ruleName + "\" description=\"Allows this computer to answer inbound IPv4 ICMP echo requests (ping). This rule was added by Jalmerix and is necessary for the application functionality.\" profile=any interfacetype=any";
                }
                else
                {
                    p.StartInfo.Arguments = "advfirewall firewall delete rule name=\"" + ruleName + "\"";
                }
            }
            p.Start();
        }
        catch (System.Exception ex)
        {
            EventLogger.WriteEventLogEntry("ConfigureWindowsFirewall failed (Enable_Firwewall_ICMP: " + ex.Message, EventLogEntryType.Error);
        }
    }
    
    /// <summary>
    /// Issues one netsh command per program: the role's two executables under the install folder,
    /// keyed by full path. Adding creates an inbound allow rule named by the friendly name; removal
    /// from Vista on matches both that name and the program path. Each command line is logged to
    /// the event log before netsh starts.
    /// </summary>
    static private void ConfigureProgramRules()
    {
        try
        {
            SortedList<string, string> programs = new SortedList<string, string>();

            if (FirewallConfigurator.isServer)
            {
                programs.Add(EventLogger.CombinePath(EventLogger.GetInstallFolder(), "wmssvc.exe"), "Jalmerix Management Service");
                programs.Add(EventLogger.CombinePath(EventLogger.GetInstallFolder(), "wmc.exe"), "Jalmerix Management Console");
            }
            else
            {
                programs.Add(EventLogger.CombinePath(EventLogger.GetInstallFolder(), "wclientsvc.exe"), "Jalmerix Client Service");
                programs.Add(EventLogger.CombinePath(EventLogger.GetInstallFolder(), "wcontrolpanel.exe"), "Jalmerix Control Panel");
            }

            foreach (KeyValuePair<string, string> kv in programs)
            {
                string exePath = kv.Key;
                string exeFriendlyName = kv.Value;

                Process p = new Process();
                p.StartInfo.FileName = "netsh";
                p.StartInfo.CreateNoWindow = true;


                if (FirewallConfigurator.osVersion.Family < OsVersionInfo.WDOSFamily.Vista)
                {
                    if (FirewallConfigurator.enableRules)
                    {
                        p.StartInfo.Arguments = "firewall add allowedprogram \"" + exePath + "\" \"" + exeFriendlyName + "\" ENABLE";
                    }
                    else
                    {
                        p.StartInfo.Arguments = "firewall delete allowedprogram \"" + exePath + "\"";
                    }
                }
                else //Windows Vista and Later
                {
                    if (FirewallConfigurator.enableRules)
                    {
                        p.StartInfo.Arguments = "advfirewall firewall add rule name=\"" + exeFriendlyName + "\" dir=in action=allow program=\"" + exePath + "\" enable=yes";
                    }
                    else
                    {
                        p.StartInfo.Arguments = "advfirewall firewall delete rule name=\"" + exeFriendlyName + "\" program=\"" + exePath + "\"";
                    }
                }

                EventLogger.WriteEventLogEntry("Setting firewall rule: " + p.StartInfo.Arguments, EventLogEntryType.Information);
                p.Start();
            }
        }
        catch (System.Exception ex)
        {
            EventLogger.WriteEventLogEntry("ConfigureWindowsFirewall failed (Enable_Firwewall_Procs: " + ex.Message, EventLogEntryType.Error);
        }
    }
    
    /// <summary>
    /// Writes the client flag as a DWORD under the client's key in HKLM. The key is opened writable
    /// but not created, so if it is missing nothing is written and nothing is logged; other
    /// failures, such as missing rights to HKLM, are logged.
    /// </summary>
    static private void SetClientRulesValue(uint value)
    {
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Jalmerix\\" + WDApps.Client.ToString(), true);
            if (rk != null)
            {
                rk.SetValue(FirewallConfigurator.ClientRulesValueName, value, RegistryValueKind.DWord);
                rk.Close();
            }
        }
        catch (System.Exception ex)
        {
            EventLogger.WriteEventLogEntry("Failed to set valueClient for ClientRules: " + ex.Message, EventLogEntryType.Error);
        }
    }
    
    static private void SetServerRulesValue(uint value)
    {
        try
        {

            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Jalmerix\\" + WDApps.WMS.ToString(), true);
            if (rk != null)
            {
                rk.SetValue(FirewallConfigurator.ServerRulesValueName, value, RegistryValueKind.DWord);
                rk.Close();
            }
        }
        catch (System.Exception ex)
        {
            EventLogger.WriteEventLogEntry("Failed to set valueServer for ServerRules: " + ex.Message, EventLogEntryType.Error);
        }
    }
    
    /// <summary>
    /// Returns true only when the client flag exists and equals 1. A missing key or value, any
    /// other number, or a read error gives false, which makes ConfigureFirewall treat the rules as
    /// absent.
    /// </summary>
    static private bool AreClientRulesSet()
    {
        bool serverSet = false;
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Jalmerix\\" + WDApps.Client.ToString());

            if (rk != null)
            {
                object value = rk.GetValue(FirewallConfigurator.ClientRulesValueName);
                if (value != null)
                {
                    uint intValue = Convert.ToUInt32(value);
                    if (intValue == 1) serverSet = true;
                }
                rk.Close();
            }
        }
        catch (System.Exception ex)
        {
            EventLogger.WriteEventLogEntry("Failed to read clientValue for ClientRules: " + ex.Message, EventLogEntryType.Error);
        }
        return serverSet;
    }
    
    /// <summary>
    /// Same check for the server flag under the server key.
    /// </summary>
    static private bool AreServerRulesSet()
    {
        bool serverSet = false;
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Jalmerix\\" + WDApps.WMS.ToString());

            if (rk != null)
            {
                object value = rk.GetValue(FirewallConfigurator.ServerRulesValueName);
                if (value != null)
                {
                    uint intValue = Convert.ToUInt32(value);
                    if (intValue == 1) serverSet = true;
                }
                rk.Close();
            }
        }
        catch (System.Exception ex)
        {
            EventLogger.WriteEventLogEntry("Failed to read serverValue for ServerRules: " + ex.Message, EventLogEntryType.Error);
        }
        return serverSet;
    }
}
