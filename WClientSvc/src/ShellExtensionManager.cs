/*
 * Manages registration of the shell extension DLL with regsvr32 under the current user's
 * application data folder. The constructor resolves a store folder holding the master DLL and a
 * sibling registration folder. It sets dllStorePath only when the store folder exists, and Start
 * and Stop do nothing while that path is empty. StartShellExtension copies the master DLL to a new
 * numbered file and registers it. StopShellExtension unregisters and deletes every file in the
 * registration folder.
 */
using System;
using System.IO;

	/// <summary>
	/// The command is: regsvr32 /s foo.dll (for register)
	/// and: 			regsvr32 /s /u foo.dll (for unregister)
	/// </summary>
	public class ShellExtensionManager
	{
		private string storeFolder;
		private string shellExtensionDllForShellReg;
		private string dllStorePath;
		private readonly string jalmerixShellExtensionDll = "WShellExt.dll";
		private readonly string jalmerixShellExtensionStoreFolder="Jalmerix Shell Extension DLL Store";
		private readonly string WShellExtDllStoreFolder = "Jalmerix Shell Extension DLL";
		
		public ShellExtensionManager()
		{
			try
			{
				string rootDir = EventLogger.GetWShieldFolderInCurrentUserAppData();
				
				storeFolder = EventLogger.CombinePath(rootDir.ToString(),this.jalmerixShellExtensionStoreFolder);
				if (Directory.Exists(storeFolder))
				{
					this.shellExtensionDllForShellReg = EventLogger.CombinePath(rootDir.ToString(),WShellExtDllStoreFolder);
					
					if (!Directory.Exists(this.shellExtensionDllForShellReg))
						Directory.CreateDirectory(this.shellExtensionDllForShellReg);

					dllStorePath = EventLogger.CombinePath(storeFolder,this.jalmerixShellExtensionDll);
				}
				else
				{
					FileLogger.LogFormatted(WDLogLevel.WARNING, "Shell Extension storeFolder missing. Re-run the installer for this software");
				}
			}
			catch (Exception e)
			{
				FileLogger.LogFormatted(WDLogLevel.WARNING, "Failed CShellExtMgr CTOR: " + e.Message);
			}
		}

		public void StopShellExtension()
		{
			try
			{
				// Unregisters before deleting each file. RegisterDll waits for regsvr32 to exit,
				// so the delete runs after unregistration finishes, and a file that cannot be
				// deleted stays and is only logged at DEBUG_DETAIL.
				if (!String.IsNullOrEmpty(this.dllStorePath))
				{
					string[] fileArray = Directory.GetFiles(shellExtensionDllForShellReg);
					foreach (string filePath in fileArray)
					{
						this.RegisterDll(filePath,false);

						//now delete
						try
						{
							System.IO.File.Delete(filePath);
						}
						catch(Exception e)
						{
							FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL,"Failed to delete file: " + filePath + " - " + e.Message);
						}
					}
				}
			}
			catch(Exception e)
			{
				FileLogger.LogFormatted(WDLogLevel.WARNING, "Failed StopShellExtension: " + e.Message);
			}
		}
		
		public void StartShellExtension()
		{
			try
			{
				if (!String.IsNullOrEmpty(this.dllStorePath))
				{
					string targetPath = null;
					
					int i=0;
					// Picks the first unused numbered name: with 0_WShellExt.dll and
					// 1_WShellExt.dll present, the copy becomes 2_WShellExt.dll. If all 10000
					// names exist, targetPath stays at the last one and File.Copy throws because
					// it does not overwrite, which is logged as a warning.
					for (i=0; i < 10000; ++i)
					{
						targetPath = this.shellExtensionDllForShellReg + "\\" + i.ToString() + "_" + this.jalmerixShellExtensionDll;

						if (!File.Exists(targetPath))
							break;
					}
					
					File.Copy(this.dllStorePath, targetPath);
					this.RegisterDll(targetPath,true);
				}
			}
			catch(Exception e)
			{
				FileLogger.LogFormatted(WDLogLevel.WARNING,"Failed StartShellExtension: " + e.Message);
			}
		}
		
		//Registers or unregisters
		public void RegisterDll(string filePath, bool register)
		{
			try
			{
				// The path is quoted so folders with spaces reach regsvr32 as one argument; /s
				// suppresses its dialogs and /u selects unregistering.
				string registrationStr = register ? "/s" : "/s /u";
				string arguments = registrationStr + " \"" + filePath + "\"";

				System.Diagnostics.Process pCmd = new System.Diagnostics.Process();
				pCmd.StartInfo.FileName = "regsvr32.exe";
				pCmd.StartInfo.Arguments = arguments;
				pCmd.StartInfo.UseShellExecute = false;
				pCmd.StartInfo.CreateNoWindow = true;
				pCmd.StartInfo.RedirectStandardOutput = true;
				pCmd.Start();
				// regsvr32's exit code is not read, so only a failure to start or wait is logged.
				pCmd.WaitForExit();
				pCmd.Close();
			}
			catch(Exception e)
			{
				FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL,"Failed to register dll: {0} {1} - {2}", filePath, register.ToString(), e.Message);
			}
		}
	}
