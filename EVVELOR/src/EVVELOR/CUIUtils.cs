/*
 * Static helpers for a Windows Forms client. They cover Win32 interop for idle time and
 * notification-area sweeping, turning WelbeTix result codes into user messages, saving and
 * restoring form bounds in the settings store, and launching help, browser, shutdown and elevated
 * processes. They also prompt for a KeyCode and submit error reports over HTTP. Some helpers chain
 * into others: ShowResultsMBXIfFailed builds its text through GetCommandFailDescription_,
 * SendErrorReportToServer opens its result through LaunchURLInDefaultBrowser,
 * ObtainKeyCodeAndSecurityTokenUI_ continues into ObtainSecurityToken_, and RefreshTraySystray
 * sweeps through RefreshTrayArea. Most methods catch their own exceptions, log them through
 * FileLogger and report failure as a WelbeTix code instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;

namespace EVVELOR
{
	/// <summary>
	/// Holds no fields; every member except RefreshTraySystray is static, so callers need no
	/// instance for the rest.
	/// </summary>
	public class CUIUtils
	{
		//Win32 API for finding last user input (for idle tracking)
		[StructLayout(LayoutKind.Sequential)]
		internal struct LASTINPUTINFO 
		{
			/// <summary>
			/// Must hold the byte size of the struct before GetLastInputInfo is called;
			/// UserIdleTime fills it from Marshal.SizeOf.
			/// </summary>
			public uint cbSize;

			/// <summary>
			/// Tick count, in milliseconds since boot, of the last input event; compared against
			/// Environment.TickCount to get idle time.
			/// </summary>
			public uint dwTime;
		}

		/// <summary>
		/// Client-area rectangle filled by GetClientRect; for a client rect left and top are zero,
		/// so right and bottom are the width and height.
		/// </summary>
		public struct RECT 
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

		/// <summary>
		/// Win32 message id sent to every grid point of a toolbar by RefreshTrayArea.
		/// </summary>
		private const int WM_MOUSEMOVE = 0x0200;

		[DllImport("User32", SetLastError=true)]
		public static extern int GetClientRect(
			IntPtr hWnd, // handle to window
			out RECT lpRect // client coordinates
			);

		[DllImport("user32.dll", SetLastError=true)]
		public static extern IntPtr FindWindowEx(IntPtr parentHandle,
			IntPtr childAfter,string className,string windowTitle);

		[DllImport("user32.dll")]
		public static extern IntPtr  FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd,uint Msg, IntPtr wParam, int lParam);

		public static void RefreshNotifyIcon()
		{
		}

		/// <summary>
		/// Walks the taskbar window tree Shell_TrayWnd, TrayNotifyWnd, SysPager and ToolbarWindow32
		/// to find the notification-area toolbar, then hands it to RefreshTrayArea. Nothing is
		/// thrown to the caller; a missing window or an exception is logged as a warning or
		/// exception instead.
		/// </summary>
		private void RefreshTraySystray()
		{
			// Records the deepest step reached so the log shows where the walk stopped; for
			// example, if SysPager is not found the warning reads "ErrorStep: 3".
			int ErrorStep = 0;
			
			try
			{
				ErrorStep = 1;

				IntPtr systemTrayContainerHandle = FindWindowEx(IntPtr.Zero , IntPtr.Zero , "Shell_TrayWnd", "");
				if (systemTrayContainerHandle != IntPtr.Zero)
				{
					ErrorStep = 2;

					IntPtr systemTrayHandle = FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "TrayNotifyWnd", "");
					if (systemTrayHandle != IntPtr.Zero)
					{
						ErrorStep = 3;

						IntPtr sysPagerHandle = FindWindowEx(systemTrayHandle, IntPtr.Zero, "SysPager", "");
						if (sysPagerHandle != IntPtr.Zero)
						{
							ErrorStep = 4;

							IntPtr notificationAreaHandle = FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow32", "Notification Area");

							// A toolbar titled "Notification Area" is swept directly (step 9);
							// when it is missing, the alternative toolbar titles are tried.
							if (notificationAreaHandle == IntPtr.Zero)
							{
								ErrorStep = 5;

								// Windows 7 and later handling 
								notificationAreaHandle = FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow32", "User Promoted Notification Area");
								// In this branch the promoted toolbar only has to exist; the sweep
								// itself runs on the toolbar inside the top-level
								// NotifyIconOverflowWindow.
								if (notificationAreaHandle != IntPtr.Zero)
								{
									ErrorStep = 6;

									IntPtr noticationOverflowWindowHandle = FindWindow("NotifyIconOverflowWindow", null);
									if (noticationOverflowWindowHandle != IntPtr.Zero)
									{
										ErrorStep = 7;

										IntPtr overflowNotificationAreaHandle = FindWindowEx(noticationOverflowWindowHandle, IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area");
										if (overflowNotificationAreaHandle != IntPtr.Zero)
										{
											ErrorStep = 8;

											RefreshTrayArea(overflowNotificationAreaHandle);
										}
										else
											FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to refresh Notify tray icon area, ErrorStep: " + ErrorStep );
									}
									else
										FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to refresh Notify tray icon area, ErrorStep: " + ErrorStep );
								}
								else
									FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to refresh Notify tray icon area, ErrorStep: " + ErrorStep );
							}
							else
							{
								ErrorStep = 9;

								//Windows XP handling
								RefreshTrayArea( notificationAreaHandle );
							}
						}
						else
							FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to refresh Notify tray icon area, ErrorStep: " + ErrorStep );
					}
					else
						FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to refresh Notify tray icon area, ErrorStep: " + ErrorStep );
				}
				else
					FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to refresh Notify tray icon area, ErrorStep: " + ErrorStep );
					
			}
			catch (Exception ex)
			{
                FileLogger.LogException(new WDException("Exception refreshing Notify tray icon area, ErrorStep: " + ErrorStep , ex));
			}
		}

		/// <summary>
		/// Sends a mouse-move to every point of a 5-pixel grid over the window's client area, so
		/// each icon on the toolbar receives hover messages.
		/// </summary>
		private static void RefreshTrayArea(IntPtr windowHandle)
		{
			try
			{
				RECT rect = new RECT();
				// If the call fails, rect stays all zero and both loops run zero times, so nothing
				// is sent.
				CUIUtils.GetClientRect(windowHandle, out rect);

				// lParam packs y into the high word and x into the low word; for x = 10 and y = 20
				// it is (20 << 16) + 10 = 1310730.
				for (int x = 0; x < rect.right; x += 5)
					for (int y = 0; y < rect.bottom; y += 5)
                        SendMessage(windowHandle, WM_MOUSEMOVE, System.IntPtr.Zero, (y << 16) + x);
			}
			catch(Exception ex)
			{
				// Unlike the other helpers, an exception here is shown to the user rather than
				// logged.
				MessageBox.Show(ex.Message);
			}

		}

		/*
		 * Determine how long it is since the user last pressed a key
		 */
		public static int UserIdleTime()
		{
			// Returns 0 when GetLastInputInfo reports failure or an exception is caught, so zero
			// can mean "just active" or "unknown".
			int idleTimeMs = 0;
			try
			{
				//Win32 API: get last input with function GetLastInputInfo
				LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
				lastInputInfo.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lastInputInfo);
				uint lastInputTick;
				// Read before the API call so the difference is taken against the time of the
				// query; for example, tickCount 100000 and dwTime 95000 give 5000 ms idle.
				int tickCount = System.Environment.TickCount;
				if (GetLastInputInfo(ref lastInputInfo))
				{
					lastInputTick = lastInputInfo.dwTime;
					idleTimeMs = tickCount - (int)lastInputTick;
				}
			}
			catch(Exception ex)
			{
				FileLogger.LogException(ex);
			}

			return idleTimeMs;
		}

		/// <summary>
		/// Shows the message as an error box first and then logs the same text at Error level. The
		/// result code appears by its enum name.
		/// </summary>
		public static void ShowMBXAndLogStartupFail(WDApps thisApp, WelbeTix wd_retval)
		{
			string desc = "The Windisk System Service is not responding to its component application: " + thisApp.ToString() + " when it started up. Check that the Windisk System Service is running. (Administrator Rights Required, under Start Menu -> Control Panel -> Services). It may be that the Service is already starting-up or needs some time to initialize. Windows controls this service and it may be unable to start now due to the computer being busy or slow to respond. Please try again in a minute or two. Technical Result Code was: " + wd_retval.ToString();
			CMbx.MbxErr(desc);
			FileLogger.LogFormatted(WDLogLevel.Error , desc);
		}

		/// <summary>
		/// Shows a message box only when command_wd_retval is not WD_OK. The return value says
		/// whether showing it worked, not whether the command did: it is WD_OK unless an exception
		/// occurred while building or showing the message.
		/// </summary>
		public static WelbeTix ShowResultsMBXIfFailed(ref CCommand command, WelbeTix command_wd_retval, string targetMachineAndIP)
		{
			WelbeTix wd_retval = WelbeTix.WD_OK;

			try
			{
				if (command_wd_retval != WelbeTix.WD_OK)
				{
					string failDescription = "";
					// Its text already ends with the command's verbose error text when there is
					// any.
					GetCommandFailDescription_(command_wd_retval, command, out failDescription);

                    // Result codes whose enum name contains "NOERROR" count as informational. They
                    // get a plain message box with no technical detail. A code has several names
                    // (aliases), and ToString gives any one of them, so all of them are looked at.
                    string description = string.Join(",", Array.FindAll(Enum.GetNames(typeof(WelbeTix)), n => Enum.Parse(typeof(WelbeTix), n).Equals(command_wd_retval)));
                    if (description.Contains("NOERROR"))
                    {
                        CMbx.Mbx(failDescription);
                    }
                    else
                    {
                        // Only non-informational codes get the second, technical part naming the
                        // command type, the target machine and the verbose error.
                        string technicalDescription = General.BuildCommandFailDescription_(command.commandType.ToString(), targetMachineAndIP, command.errorVerbose_TerminatedWithCRLF);
                        CMbx.MbxErr(failDescription, technicalDescription);
                    }
				}
			}
			catch(Exception ex)
			{
				// Any failure while building or showing the message is logged and reported as
				// WD_ERROR_UNSPECIFIED.
				wd_retval = WelbeTix.WD_ERROR_UNSPECIFIED;
				FileLogger.LogException(ex);
			}

			return wd_retval;
		}

		#region Save and Restore Window Sizes (not DataGrid sizes) in CSettings
		/// <summary>
		/// Stores the form's bounds as four string values whose keys are settingsKey plus a suffix;
		/// for settingsKey "Main" the keys are "MainLeft", "MainTop", "MainWidth" and "MainHeight".
		/// LoadFormPosition reads the same keys back.
		/// </summary>
		public static void SaveFormPosition(String settingsKey, Form f)
		{
			try
			{
                AppEnvironment.SettingsStore.SetRegistryValue(settingsKey + "Left", f.Left.ToString());
                AppEnvironment.SettingsStore.SetRegistryValue(settingsKey + "Top", f.Top.ToString());
                AppEnvironment.SettingsStore.SetRegistryValue(settingsKey + "Width", f.Width.ToString());
                AppEnvironment.SettingsStore.SetRegistryValue(settingsKey + "Height", f.Height.ToString());
			}
			catch(Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Restores bounds saved by SaveFormPosition. All four values must be read with WD_OK and
		/// parse as int; if any one fails, the form is left as it is. The stored values are applied
		/// without any adjustment.
		/// </summary>
		public static void LoadFormPosition(String settingsKey, Form f)
		{
			try
			{
				string resultStringLeft = null;
				string resultStringTop = null;
				string resultStringWidth = null;
				string resultStringHeight = null;

                // The && chain stops at the first value that is not WD_OK, so later reads are
                // skipped.
                if (AppEnvironment.SettingsStore.GetRegistryValue(settingsKey + "Left", out resultStringLeft) == WelbeTix.WD_OK &&
                    AppEnvironment.SettingsStore.GetRegistryValue(settingsKey + "Top", out resultStringTop) == WelbeTix.WD_OK &&
                    AppEnvironment.SettingsStore.GetRegistryValue(settingsKey + "Width", out resultStringWidth) == WelbeTix.WD_OK &&
                    AppEnvironment.SettingsStore.GetRegistryValue(settingsKey + "Height", out resultStringHeight) == WelbeTix.WD_OK)
				{

					int resultInt;

					if (int.TryParse(resultStringLeft, out resultInt))
					{
						int left = resultInt;
						if (int.TryParse(resultStringTop, out resultInt))
						{
							int top = resultInt;
							if (int.TryParse(resultStringWidth, out resultInt))
							{
								int width = resultInt;
								if (int.TryParse(resultStringHeight, out resultInt))
								{
									int height = resultInt;
									// Size is set before Location; both come from the same stored
									// snapshot.
									f.Size = new Size(width, height);
									f.Location = new Point(left, top);
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}
		#endregion

		/// <summary>
		/// Opens the PDF manual from the Documentation folder under the startup path through its
		/// shell file association.
		/// </summary>
		public static void LaunchHelpFile()
		{
			string prospectiveHelpfile = Application.StartupPath + @"\Documentation\WindiskDocumentation.pdf";
			try
			{
				System.Diagnostics.Process.Start(prospectiveHelpfile);
			}
			catch(Exception ex)
			{
				// A failure is shown as a plain message box and logged as a warning, together with
				// the path tried and the exception message.
				string desc = "Failed to open Help File in PDF format. Please install Adobe Reader or view Documentation online at http://www.docs-site.example : " + prospectiveHelpfile + " - " + ex.Message;
				CMbx.Mbx(desc);
				FileLogger.LogFormatted(WDLogLevel.Warning , desc);
			}
		}

		/// <summary>
		/// Posts an error report as form fields to the configured error URL, optionally through a
		/// proxy. A RESULTURL token in the reply is opened in the browser. Exceptions are only
		/// logged, so the user sees nothing if the report fails before a reply arrives.
		/// </summary>
		public static void SendErrorReportToServer(string errors, bool proxy, string proxyOrNull, int proxyPort)
		{
			try
			{
				// A SortedList keeps the fields ordered by key; Add throws on a duplicate key, so
				// each field name may appear once.
				SortedList<string,string> list = new SortedList<string,string>();
				list.Add("errors", errors);
				list.Add("osVer", AppEnvironment.OsInfo.Description);
                list.Add("wdAssemblyVersion", Application.ProductVersion);
				list.Add("wdApp", WDApps.Client.ToString());

                // Sent as the integer text of whatever GetPlatform returns.
                int is64 = ArchitectureHelper.GetPlatform();
                list.Add("is64Bit", is64.ToString());

                StringBuilder runningExecs = new StringBuilder();
                // Collects the executable path of each running process that can be inspected.
                // Reading MainModule throws for processes this one cannot open, and those are
                // skipped.
                Process[] processlist = Process.GetProcesses();
                foreach (Process p in processlist)
                {
                    string moduleFilename = "";
                    bool bHaveModuleFilename = false;
                    try
                    {
                        string moduleName = p.MainModule.ModuleName;
                        moduleFilename = p.MainModule.FileName;
                        bHaveModuleFilename = true;
                    }
                    catch (Exception e)
                    {
                        bHaveModuleFilename = false;
                        string err = e.Message;
                    }

                    if (bHaveModuleFilename == true)
                        runningExecs.Append(moduleFilename + "|");
                }

                // Paths are joined with a trailing "|" after each one, so two processes give
                // "a.exe|b.exe|", and none gives an empty string.
                list.Add( "processes" , runningExecs.ToString() );

				string responseString = null;

				// An AutoSubmitErrorUrl entry in the application config takes precedence over the
				// built-in constant.
				string url = System.Configuration.ConfigurationManager.AppSettings["AutoSubmitErrorUrl"] ?? Constants.ServiceStrings.AutoSubmitErrorUrl;
				WelbeTix wd_retval = CHttp.Send_HTTP_POST(url, list, proxy , proxyOrNull ,proxyPort , out responseString);

				if (wd_retval == WelbeTix.WD_OK)
				{
                    string resultURLString = "";
                    General.GetTokenValue_(responseString, "RESULTURL", ref resultURLString);
                    Uri resultUri;
					// Only a non-empty, absolute http or https address is opened; any other value,
					// including a missing token, produces the error box.
					if (resultURLString.Length > 0 &&
						Uri.TryCreate(resultURLString, UriKind.Absolute, out resultUri) &&
						(resultUri.Scheme == Uri.UriSchemeHttp || resultUri.Scheme == Uri.UriSchemeHttps))
					{
						CUIUtils.LaunchURLInDefaultBrowser(resultUri.AbsoluteUri);
					}
					else
					{
						CMbx.MbxErr("Error: Invalid URL result (RESULTURL) received from Internet server. Please try again.");
					}
				}
				else
				{
					// On a failed POST, whatever text the HTTP helper put in responseString is
					// shown to the user.
					CMbx.MbxErr("Error contacting server: " + responseString);
				}
			}
			catch(Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Setting TopMost raises the form above other windows, and clearing it at once keeps the
		/// new z-order without leaving the form pinned on top.
		/// </summary>
		public static void MoveToForeground(Form f)
		{
			f.TopMost = true;
			f.TopMost = false;
		}

		/// <summary>
		/// Reads a public property by name through reflection. There is no catch here, so a bad
		/// name or a failing getter throws to the caller.
		/// </summary>
		public static object GetPropertyValue_(string pName, Control control)
		{
			Type Ctype = control.GetType();
			return Ctype.InvokeMember(
				pName, //property name
				System.Reflection.BindingFlags.GetProperty, 
				null, 
				control, 
				null);
		}

		/// <summary>
		/// Writes a public property by name through reflection; exceptions from a wrong name, a
		/// wrong value type or the setter reach the caller.
		/// </summary>
		public static void SetPropertyValue_(string pName, Control control, object property)
		{
			Type Ctype = control.GetType();
			Ctype.InvokeMember(pName,
				System.Reflection.BindingFlags.SetProperty,
				null,
				control,
				new object[] {property});
		}

		/// <summary>
		/// Asks for a KeyCode and then, through ObtainSecurityToken_, for its security token when
		/// one is needed. If the first dialog is not OK, it returns WD_ERROR_UNSPECIFIED with
		/// keyCode and passPhrase both null. The dialogs are modal to ownerOrNull when it is given.
		/// </summary>
		public static WelbeTix ObtainKeyCodeAndSecurityTokenUI_(Form ownerOrNull, string keyCodePromptOrNull, out string keyCode, out string passPhrase)
		{
			WelbeTix wd_retval = WelbeTix.WD_ERROR_UNSPECIFIED;

			keyCode = null;
			passPhrase = null;
			
			frmGetText gettext = new frmGetText("KeyCode request" , "Enter your KeyCode, if possible using Copy and Paste" ,50);
			gettext.promptTextOrNull = keyCodePromptOrNull;
			DialogResult dr;
			if (ownerOrNull != null)
				dr = gettext.ShowDialog(ownerOrNull);
			else
				dr = gettext.ShowDialog();

			if ( dr == DialogResult.OK)
			{
				// Surrounding whitespace is trimmed so pasted KeyCodes compare cleanly.
				keyCode = gettext.outText.Trim();
				wd_retval = CUIUtils.ObtainSecurityToken_(ownerOrNull, keyCode, ref passPhrase);
			}

			return wd_retval;

		}
		
		/// <summary>
		/// When KeyCodeCodec accepts the KeyCode's switch prefix, no token is needed: it returns
		/// WD_OK and leaves passPhrase unchanged. Otherwise it prompts for the token and returns
		/// WD_OK only if that dialog ends with OK. Cancelling gives WD_ERROR_UNSPECIFIED.
		/// </summary>
		public static WelbeTix ObtainSecurityToken_(Form ownerOrNull, string keyCode , ref string passPhrase)
		{
			WelbeTix wd_retval = WelbeTix.WD_ERROR_UNSPECIFIED;

			if (KeyCodeCodec.GetResultFromSwitchPrefix(keyCode) == WelbeTix.WD_OK)
			{
				wd_retval = WelbeTix.WD_OK;
			}
			else
			{
				frmGetText gettext = new frmGetText("KeyCode Security Token" , "Enter your KeyCode Security Token" ,50);
				DialogResult dr;
				if (ownerOrNull != null)
					dr = gettext.ShowDialog(ownerOrNull);
				else
					dr = gettext.ShowDialog();

				if ( dr == DialogResult.OK)
				{
					passPhrase = gettext.outText.Trim();
					wd_retval = WelbeTix.WD_OK;
				}
			}

			return wd_retval;
		}

		/// <summary>
		/// Starts WCleanStart.exe from the application folder. On failure a plain message box is
		/// shown and nothing is logged.
		/// </summary>
		public static void LaunchShutdownDialog()
		{
			try
			{
                Process p = new Process();
				p.StartInfo.FileName = Path.Combine(Application.StartupPath, "WCleanStart.exe");
				p.Start();
			}
			catch(Exception ex)
			{
				CMbx.Mbx("Failed to launch shutdown dialog: " + ex.Message);
			}
		}

		/// <summary>
		/// Tries the shell association for the URL first and falls back to Internet Explorer,
		/// maximized. The first exception is discarded; only the second one is logged, and the user
		/// sees an error box.
		/// </summary>
		public static void LaunchURLInDefaultBrowser(string url)
		{
			try
			{
                Process.Start(url);
			}
			catch(Exception )
			{
				try
				{
                    ProcessStartInfo startInfo = new ProcessStartInfo("IExplore.exe", url);
					startInfo.WindowStyle = ProcessWindowStyle.Maximized;
					Process p = Process.Start(startInfo);
				}
				catch(Exception ex2)
				{
					string failMsg = "Failed to launch an Internet URL in your Default Web Browser or Internet Explorer. Please ensure you have a Default Web Browser configured. The URL was: " + url;
					FileLogger.LogFormatted(WDLogLevel.Warning , failMsg + " - " + ex2);
					CMbx.MbxErr(failMsg);
				}
			}
		}

		/// <summary>
		/// With a single screen it returns the primary one; otherwise it returns the first
		/// non-primary screen in AllScreens order. The result is WD_OK on every path, and s stays
		/// null only if AllScreens is empty.
		/// </summary>
		public static WelbeTix AlternateMonitor(out Screen s)
		{
			s = null;
			
			Screen[] screens = Screen.AllScreens;
			if (screens.Length == 1)
			{
				s = Screen.PrimaryScreen;
			}
			else
			{
				foreach (Screen screen in screens)
				{
					if (screen.Primary == true)
						continue;

					s = screen;
					break;
				}
			}

			return WelbeTix.WD_OK;
		}

		/// <summary>
		/// Maps a failed result code to a user-facing sentence and appends the command's verbose
		/// error after a blank line. WD_OK is not a failure: the exception thrown for it is caught
		/// and logged, leaving fail null.
		/// </summary>
		public static void GetCommandFailDescription_(WelbeTix command_wd_retval, CCommand command, out string fail)
		{
			fail = null;

			try
			{
				switch(command_wd_retval)
				{
					case WelbeTix.WD_OK:
						throw new NotImplementedException("Cannot get fail description: command is OK");
					//dont break

					case WelbeTix.WD_FINELOGMSG: 
						fail = "Failed to retrieve log";
						break;

					case WelbeTix.WD_INSUFFICIENT_USER_RIGHTS:
						fail = "The specified User does not have access rights to the resources you wish to clean. This is a security restriction. Check file permissions or contact your System Administrator";
						break;
			
					case WelbeTix.WD_INSUFFICIENT_DISK_SPACE:
						fail = "There is insufficient disk space available for this action, possibly due to cleaning in progress. Please try again shortly.";
						break;
					
					case WelbeTix.WD_VERSION_MISMATCH:
						fail = "Software Version mismatch. Please update your software to the latest version.";
						break;
			
					case WelbeTix.WD_KEYCODE_VERSION_MISMATCH:
						fail = "The server version is incompatible with this client. Please upgrade the server software";
						break;
					
					case WelbeTix.WDS_FAILED_INSUFFICIENT_ADMIN_RIGHTS:
						fail = "Administrator Rights are required for this action";
						break;
			
					case WelbeTix.WD_REMOTE_FAIL_NOT_RESPONDING:
						fail = "The remote application failed to respond to a Network Ping. Ensure the system services are running and the network is up. Ensure PING is possible to the target";
						break;
			
					// Authentication failures get a text based on command.authStatus; only Invalid
					// gets the text that suggests reconnecting the client.
					case WelbeTix.WDS_FAILED_AUTH:

                        if (command.authStatus == AuthStatus.Invalid)
                            fail = "Client failed to authenticate the machine or user sending the command. If this command was sent from the management server, try disconnecting the client manually and re-aquiring it on the server: " + command.authStatus.ToString();
                        else
                            fail = string.Format("{0} failed authentication because: {1}" , command.commandType.ToString() , command_wd_retval.ToString());

						break;
			
					case WelbeTix.WD_SERVER_FAIL_NOT_RESPONDING:
						fail = "The management server is not available. Please check the server is online.";
						break;

					case WelbeTix.WD_INSUFFICIENT_SETTINGS_RIGHTS:
						fail = "Your System Administrator has set permissions denying this action.";
						break;

					case WelbeTix.WDS_FAILED_REFUSED_MANAGEMENT_SERVICE_DISCOVERY:
						fail = "The client's Options have been set so that it is disconnected from the Management Server";
						break;

					case WelbeTix.WD_FAIL_DOMAIN_CONTROLLER_NOT_AVILABLE:
						fail = "The Client failed to contact its Domain Controller or LDAP Server.";
						break;

					case WelbeTix.WD_FAIL_USER_ACCOUNT_NOT_FOUND:
						fail = "The requested Windows User account was not found (Either on the local machine if a Local account, or on the Domain Controller/LDAP). Please add the User to the machine or Domain Controller.";
						break;

					case WelbeTix.WD_FAIL_COMMUNICATION:
						fail = "Network Communication failed. More information may be available in the Log.";
						break;

					case WelbeTix.WD_ALREADY_UPDATING:
						fail = "Update is already in progress";
						break;
		
					case WelbeTix.WD_ALREADY_UPTODATE:
						fail = "This version is already up-to-date";
						break;
		
					case WelbeTix.WDS_OPTIONS_SET_CONNECTED_TO_MGMT:
						fail = "Options are set for connection to Management Server. This client can only obtain updates automatically from Management Server";
						break;

					case WelbeTix.WD_FAIL_VERSIONCHECK_DOWNLOAD:
						fail = "Failed to download version check file from server. Check Internet connection";
						break;

					case WelbeTix.WD_UNLICENSED_INSTALLTYPE:
						fail = "The License on this software does not permit this action. Please upgrade the License.";
						break;

					case WelbeTix.WD_LICENSE_CUSTOMERIDFAIL:
						fail = "The License was created on a different computer and cannot be restored to this installation.";
						break;

					case WelbeTix.WD_LICENSE_INSTALLIDFAIL:
						fail = "The License was created on a different Windows installation and cannot be restored to this installation. Please re-activate this license";
						break;

					case WelbeTix.WD_LICENSE_FAIL_CONTACT_SERVER:
						fail = "Failed to contact the central licensing server. This may be a network or firewall issue";
						break;

					case WelbeTix.WD_LICENSE_FAIL_DECODING:
						fail = "Failed to decode licensing data packet. This may be network corruption. Please try again.";
						break;

					case WelbeTix.WD_LICENSE_VERIFICATION_FAIL:
						fail = "Failed to verify license packet.";
						break;

					case WelbeTix.WD_LICENSE_DEACTIVATED_ALREADY:
						fail = "The License you are using has already been De-Activated on this machine. Please use a different license or contact Support or your System Administrator";
						break;

					case WelbeTix.WD_LICENSE_ACTIVATEDONOTHERKEYCODE:
						fail = "This machine has already been activated on a different license. Please de-activate this machine's existing license first, using the previous KeyCode, then Activate using the new keycode";			
						break;

					case WelbeTix.WD_LICENSE_NOT_ACTIVATED:
						fail = "Your Software License is not yet activated or has expired. Please install a new license";
						break;

					case WelbeTix.WD_TRIAL_EXPIRED:
						fail = "Your evaluation period has expired. Please contact Support or your System Administrator";
						break;

					case WelbeTix.WD_LICENSE_EXPIRED:
						fail = "Your Software License has expired and is not valid for this build of the Software. Please install a new license";
						break;			

					case WelbeTix.WD_LICENSE_KEYCODE_MISMATCH_DEACTIVATE:
						fail = "You cannot deactivate with this KeyCode as it is different from the KeyCode already active upon the client";
						break;			

					case WelbeTix.WD_ERROR_UNSPECIFIED:
						fail = "The command did not succeed. Please check the logs on the Client machine for a full description of why.";
						break;

					// The text depends on which application holds the lock, read from
					// command.blockingCommandIssuer.
					case WelbeTix.WD_SESSION_LOCKED:
						switch (command.blockingCommandIssuer)
						{
							case WDApps.ControlPanel:
								fail = "The session is locked by the local user. Please try again shortly.";
								break;

							case WDApps.WMC:
								fail = "The session is locked by the Server Administrator. Please try again shortly.";
								break;

							case WDApps.WMS:
								fail = "The session is locked by the Server Service. Please try again shortly.";
								break;

							default:
								fail = "The session is locked, but the issuer is unknown. Please try again in 60 seconds: " + command.blockingCommandIssuer.ToString();
								break;
						}
						break;

					case WelbeTix.WD_SESSION_NOT_RECOGNIZED:
						fail = "The session you supplied was not recognized. The Client may have been restarted.";
						break;

					case WelbeTix.WD_USER_BUSY_EDITING_OPTIONS:
						fail = "The user is busy editing options and has Cancelled the request";
						break;

					case WelbeTix.WD_NO_SOCKET_AVAILABLE:
						fail = "No network socket was available for this connection. Please ensure the client is correctly configured to accept connections.";
						break;

					case WelbeTix.WD_NETWORK_CONNECTION_FAILED:
						fail = "The network connection did not succeed. Please check the network and that the client service is running.";
						break;

					case WelbeTix.WD_REMOTE_CONNECTION_FAILED:
						fail = "The remote connection did not succeed. Please check the network and that the client service is running.";
						break;

					case WelbeTix.WD_SERVER_NOT_ACCEPTING_UPDATES:
						fail = "The management server is not responding to updates from this client. Please check the server is online and the Network is functioning.";
						break;

					case WelbeTix.WD_CONNECTION_SECURITY_FAILED:
						fail = "Connection security was not successful. Your encryption keys may be mismatched. Your System Administrator can disconnect this client manually to renew the encryption keys.";
						break;

					// Codes without a case are reported by the names of the command type and the
					// result code.
					default:
						fail = string.Format("Command: {0} did not succeed for an unexpected reason: {1}" , command.commandType.ToString() , command_wd_retval.ToString());
						break;


				}

				// Runs after the switch, so the verbose text is added to every message. If an
				// exception occurs here, the message already chosen is kept.
				if (string.IsNullOrEmpty(command.errorVerbose_TerminatedWithCRLF) == false)
					fail = fail + "\r\n\r\n" + command.errorVerbose_TerminatedWithCRLF;

			}
			catch(Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Turns a command status into text for a status display; the last command type is included
		/// only for the four send and result states. For example, Sending with type X gives
		/// "Sending: X". An unknown status is logged and gives WD_ERROR_UNSPECIFIED with
		/// description null.
		/// </summary>
		public static WelbeTix GetCommandStatusDescriptionForWMC(CCommand.CommandStatus commandStatus, CCommand.CommandType lastCommandType, out string description)
		{
			WelbeTix wd_retval = WelbeTix.WD_OK;
			description = null;

			try
			{
				string lastCommandTypeString = lastCommandType.ToString();

				switch(commandStatus)
				{
					case CCommand.CommandStatus.AwaitingCommand:
						description = "Awaiting command";
						break;

					case CCommand.CommandStatus.WaitingToSend:
						description = "Waiting to send: " + lastCommandTypeString;
						break;

					case CCommand.CommandStatus.Sending:
						description = "Sending: " + lastCommandTypeString;
						break;

					case CCommand.CommandStatus.Completed:
						description = "Completed: " + lastCommandTypeString;
						break;

					case CCommand.CommandStatus.Failed:
						description = "Failed: " + lastCommandTypeString;
						break;

					case CCommand.CommandStatus.UIOpen:
						description = "Options Open";
						break;

					default:
						throw new WDException("Incorrect command status: " + commandStatus.ToString());
				}
			}
			catch(Exception ex)
			{
				wd_retval = WelbeTix.WD_ERROR_UNSPECIFIED;
				FileLogger.LogException(ex);
			}

			return wd_retval;
		}

		/// <summary>
		/// Maps each license type to its display name. Any other value is logged as an exception
		/// and returns WD_ERROR_UNSPECIFIED with description null.
		/// </summary>
		public static WelbeTix GetLicenseDescription(OperationCode licenseType, out string description)
		{
			WelbeTix wd_retval = WelbeTix.WD_OK;
			description = null;

			try
			{
				switch (licenseType)
				{
					case OperationCode.Unlicensed:
						description = "Unlicensed";
						break;

					case OperationCode.Home:
						description = "Home";
						break;

					case OperationCode.HomeSecure:
						description = "Home Secure";
						break;

					case OperationCode.Corporate:
						description = "Corporate";
						break;

					case OperationCode.CorporateSecure:
						description = "Corporate Secure";
						break;

					default:
						throw new WDException("Incorrect LT2498TSDOIBVLLSD2134CD : " + licenseType.ToString());
				}
			}
			catch(Exception ex)
			{
				wd_retval = WelbeTix.WD_ERROR_UNSPECIFIED;
				FileLogger.LogException(ex);
			}

			return wd_retval;
		}

		#region Software Upgrade

		/// <summary>
		/// Restarts this executable with the "runas" verb through the shell, which asks Windows for
		/// elevation, and passes args when not null. WD_OK means only that the process was started;
		/// it does not wait for it. A refused elevation prompt surfaces as an exception and is
		/// logged at Verbose level only.
		/// </summary>
		public static WelbeTix LaunchThisExeAsAdmin(string args)
		{
			WelbeTix wd_retval = WelbeTix.WD_OK;

			try
			{
                Process p = new Process();
				p.StartInfo.FileName = Application.ExecutablePath;
				p.StartInfo.UseShellExecute = true;
				p.StartInfo.Verb = "runas";
				if (args != null)
					p.StartInfo.Arguments = args;
				p.StartInfo.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
				p.Start();
			}
			catch(Exception ex)
			{
                FileLogger.LogFormatted(WDLogLevel.Verbose, "Failed to launch process: " + ex.Message);
				wd_retval =  WelbeTix.WD_ERROR_UNSPECIFIED;
			}

			return wd_retval;
		}

		#endregion

		/// <summary>
		/// Gives WD_OK when ReplaceInvalidFileNameCharacters reports WD_OK for the text. Any change
		/// that call makes stays in this local copy, since only the returned code is used. A null
		/// text throws inside the try and yields WD_ERROR_UNSPECIFIED.
		/// </summary>
		public static WelbeTix ValidateInputForFilenameChars(string text)
		{
			WelbeTix wd_retval = WelbeTix.WD_ERROR_UNSPECIFIED;

			try
			{
				if (text.Length >= 0)
				{
					if (EventLogger.ReplaceInvalidFileNameCharacters(ref text, false) == WelbeTix.WD_OK)
						wd_retval = WelbeTix.WD_OK;
				}
			}
			catch(Exception ex)
			{
				wd_retval = WelbeTix.WD_ERROR_UNSPECIFIED;
				FileLogger.LogException(ex);
			}

			return wd_retval;
		}
	}
}
