/*
 * Fetches, verifies and launches the client's MSI update, moving
 * ClientCore.ClientStatusInfo.clientInstallerStatus from IDLE or TOO_SOON_TO_RETRY to
 * EXE_DOWNLOADED and then EXE_EXECUTED. StartDownload does nothing while a management server
 * connection is active and asks the update server for the current version. It then either reuses a
 * signed installer already on disk or starts a background thread that downloads the file and
 * passes its bytes to SaveInstaller. SaveInstaller writes the file, discards it if its version or
 * signature check fails, and otherwise calls LaunchInstallerIfReady. That method runs the
 * installer only when the client is idle and the options session can be closed.
 * clientDownloadManagerLock guards the installer file, and ClientCore.StatusLock guards the shared
 * status.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;

	public class ClientUpdater
	{
		/// <summary>
		/// Guards the installer file and installer-status transitions; SaveInstaller and
		/// LaunchInstallerIfReady call DeleteInstaller while already holding it, so the same thread
		/// takes it again.
		/// </summary>
		private WDLockObject clientDownloadManagerLock = new WDLockObject();

		private Thread updaterThread;
		
		/// <summary>
		/// Set by StartDownload just before the downloader thread starts and cleared when that
		/// thread ends; while it is true, StartDownload returns WD_ERROR_BUSY without taking any
		/// lock.
		/// </summary>
		private bool managerBusy = false;
		private string updateExe;
		
		/// <summary>
		/// These fields are filled by StartDownload and read later by the downloader thread,
		/// carrying one update check's results across threads.
		/// </summary>
		private bool useProxy;
		private string proxyAddress;
		private int proxyPort;
		private int remoteVersion;
		private string manualUpdateURL;
		private string updateDetails;
		private string updateURL;
		private string update;
		
		//constructor
		public ClientUpdater()
		{
			// The installer always lives at this one fixed path, so saving a new download first
			// deletes any earlier file.
			updateExe = EventLogger.CombinePath(AppEnvironment.ClientInstallersFolder,"JalmerixInstaller_PlatformSpecific.msi");
		}
		
		/// <summary>
		/// Acts only while the status is IDLE or TOO_SOON_TO_RETRY. In any other state, such as
		/// EXE_DOWNLOADED or EXE_EXECUTED, the bytes are dropped without touching the existing
		/// file.
		/// </summary>
		public void SaveInstaller(byte[] updaterData)
		{
			// If we are here, we asked WWW server for update file content 
			// and it gave us the file successfully 
			 using (LockScope installerScope = LockScope.Acquire(this.clientDownloadManagerLock))
            {
                switch (ClientCore.ClientStatusInfo.clientInstallerStatus)
                {
                    case ClientInstallerStatus.IDLE:
                    case ClientInstallerStatus.TOO_SOON_TO_RETRY:
                        FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, "Saving client installer update file: " + this.updateExe);
                        this.DeleteInstaller();
                        IniFileHelper.WriteAllBytes(this.updateExe, updaterData);
                        CVersionData savedVersion;
                        MsiVersionReader.GetMsiVersion(this.updateExe, out savedVersion);
                        // The saved MSI's version is compared with
                        // CVersionData.GetMinimumServerVersion(); on success the file is removed,
                        // as the log line states, and the status is left unchanged.
                        if (WelbeTix.WD_SUCCESS == savedVersion.IsArgumentVersionUpToDateWithThisOne(CVersionData.GetMinimumServerVersion()) )
                        {
                            FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, "Deleting update file because the running version is up-to-date with it");
                            try { System.IO.File.Delete(this.updateExe); } catch {}
                        }
                        else
                        {
                            
                            // Only a file that passes signature validation advances the status and
                            // may be launched at once. A failed one is deleted and the status
                            // stays as it was, so another download can be saved later.
                            if (WelbeTix.WD_SUCCESS == SignatureValidator.ValidateSignedFile(this.updateExe))
                            {
                                FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, "Saved MSI platform-specific update file. Status is Downloaded" );
                                ClientCore.ClientStatusInfo.clientInstallerStatus = ClientInstallerStatus.EXE_DOWNLOADED;
                                this.LaunchInstallerIfReady();
                            }
                            else
                            {
                                FileLogger.LogFormatted(WDLogLevel.DEBUG, "Deleting invalid authenticoded Client installer file after saving: " + this.updateExe);
                                try { System.IO.File.Delete(this.updateExe); } catch { }
                            }
                        }
                        break;
                }
            }
		}
		
		/// <summary>
		/// Returns WD_ERROR_BUSY, WD_ERROR_UPDATER_MANAGED, WD_ERROR_UPDATER_VERSION_CHECK_FAILED
		/// or WD_ERROR_UPDATER_NOT_NEEDED for the cases that stop early, and WD_SUCCESS only when a
		/// downloader thread was started. Exceptions are logged and give
		/// WD_CLEAN_COMPLETED_WITH_WARNINGS.
		/// </summary>
		public WelbeTix StartDownload()
		{
			WelbeTix retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
			
			try
			{
				if (this.managerBusy) 
				{
					//Just let this downloader finish before starting a new one
					retVal = WelbeTix.WD_ERROR_BUSY;
				}
				else
				{
					using (LockScope installerScope = LockScope.Acquire(this.clientDownloadManagerLock))
					{
						//Check management server is not active
						bool managementServerConnectionActive;
						ClientCore.AccountSidResolver.Get((STokens)STokens.WMS_CONNECT, out managementServerConnectionActive);
						if (managementServerConnectionActive)
						{
							FileLogger.LogFormatted(WDLogLevel.INFORM,"Skipping download of update file due to active Management Server connection.  When connected to Management Server, you should only get updates automatically from the management server to ensure version compatibility");
							retVal = WelbeTix.WD_ERROR_UPDATER_MANAGED;
						}
						else
						{
							ClientCore.AccountSidResolver.GetProxyAndLoginDetails(	out this.useProxy,
																		out this.proxyAddress,
																		out this.proxyPort);
							
							string mgmtServer = null;
							// The management server name is copied under StatusLock, so the update
							// check itself runs without holding that lock.
							using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
							{
								mgmtServer = ClientCore.ClientStatusInfo.ClientIdentity.managementServer;
							}
							
							CVersionData remoteVersionData;
							CVersionData remoteMinVersionData;
							WelbeTix result1 = UpdateServer.CheckForUpdate(
								mgmtServer,
								this.useProxy,
								this.proxyAddress,
								this.proxyPort,
								out remoteVersionData,
								out remoteMinVersionData,
								out this.manualUpdateURL,
								out this.updateDetails,
								out this.updateURL,
								out this.update,
								out this.remoteVersion);
							
							//-------------
							// Fatal error
							//-------------
							if (result1 != WelbeTix.WD_SUCCESS)
							{
								retVal = WelbeTix.WD_ERROR_UPDATER_VERSION_CHECK_FAILED;
							}
							else
							{
								//----------------------------------------
								// Our version is up to date, no need to download code
								//----------------------------------------
								if (remoteVersionData.IsArgumentVersionUpToDateWithThisOne(ClientCore.ClientStatusInfo.versionData) == WelbeTix.WD_SUCCESS)
								{
									FileLogger.LogFormatted(WDLogLevel.DEBUG, "Client version is up-to-date: " + remoteVersionData.ToFormattedString());
									retVal = WelbeTix.WD_ERROR_UPDATER_NOT_NEEDED;
								}
								else
								{
									//----------------------------------------
									// Determine whether the file already exists, and is valid
									//----------------------------------------
									bool download = true;
									// A file already on disk has three outcomes. If it is signed
									// and matches the remote version, it is reused without
									// downloading. If it is signed but older, it stays until
									// SaveInstaller deletes it before writing the new download. If
									// it is unsigned, it is deleted now.
									if (WelbeTix.WD_SUCCESS == EventLogger.FileExists(this.updateExe))
									{
										if (WelbeTix.WD_SUCCESS == SignatureValidator.ValidateSignedFile(this.updateExe))
										{
											//----------------------------------------
											// We know we are still out of date because of the test above, but we determine that we have the correct
											// file already, so do not download it again
											//----------------------------------------
											CVersionData saveVersion;
											MsiVersionReader.GetMsiVersion(this.updateExe, out saveVersion);
											if (remoteVersionData.IsArgumentVersionUpToDateWithThisOne(saveVersion) == WelbeTix.WD_SUCCESS)
											{
												FileLogger.LogFormatted(WDLogLevel.DEBUG, "Valid installer file already exists for version: " + remoteVersionData.ToFormattedString());
												download = false;
											}
										}
										else
										{
											FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, "Authenticode failed on file. Deleting: " + this.updateExe);
											this.DeleteInstaller();
										}
									}

									//----------------------------------------
									// Valid updater file already exists
									//----------------------------------------
									if (!download)
									{
										// The reuse path marks the file as downloaded and tries to
										// launch it straight away, exactly as a finished download
										// would.
										using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
											ClientCore.ClientStatusInfo.clientInstallerStatus = ClientInstallerStatus.EXE_DOWNLOADED;
										
										LaunchInstallerIfReady();
									}

									//----------------------------------------
									//start the updater thread
									//----------------------------------------
									else
									{
										FileLogger.LogFormatted(WDLogLevel.INFORM, "Starting Client Update Download");
										this.updaterThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.runUpdaterThreadFunc));
										this.updaterThread.Name = "CLIENT_UPDATE_DOWNLOADER";
										this.updaterThread.IsBackground = true;
										// Set before Start, so the thread's finally clears it even
										// when it ends at once. If Start throws, the catch clears
										// the flag again.
										this.managerBusy = true;
										this.updaterThread.Start();
										retVal = WelbeTix.WD_SUCCESS;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e) 
			{
				retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
				FileLogger.LogException(e);
				this.managerBusy = false;
			}

			return retVal;
		}
		
		//thread function
		private void runUpdaterThreadFunc()
		{
			// Runs on the background downloader thread; every exception is logged here, and the
			// finally clears managerBusy so the next StartDownload can proceed.
			try
			{
				//Only download new exe if this is a fully licensed software
				OperationCode remoteLifeTime;
				using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
				{
					remoteLifeTime = ClientCore.ClientStatusInfo.ClientIdentity.activationState;
				}
					
				// Relies on the enum's numeric order. Any activation state above ExpiringSoon
				// counts as fully licensed and downloads, ExpiringSoon only shows the manual
				// update link, and anything lower just logs.
				if (remoteLifeTime > OperationCode.ExpiringSoon)
				{
					byte[] exeData = null;
					
					int clientType = ArchitectureHelper.GetPlatform();
					
					string downloadFileName = this.updateURL;
					
					// When ArchitectureHelper.GetPlatform returns 1, the file named by update is
					// downloaded instead of updateURL.
					if (clientType == 1)
						downloadFileName = this.update;
					
					ClientCore.ClientService.ShowBalloonTip("Downloading updates", null);


					// On success the bytes go through SaveInstaller on this thread, so its status
					// check, signature check and possible launch all happen before managerBusy is
					// cleared.
					if (WelbeTix.WD_SUCCESS == UpdateServer.Download(downloadFileName, this.useProxy, this.proxyAddress, this.proxyPort, out exeData))
					{
						//Download successful
						this.SaveInstaller(exeData);
					}
					else
					{
						//Download failed, instruct software and user where to go and get file manually
						ClientCore.ClientService.ShowBalloonTip("Failed to download installer. Click here to attempt manual download", downloadFileName);
						FileLogger.LogFormatted(WDLogLevel.WARNING, "Failed to download client installer file from WWW server. To manually download this file, see documentation, and use this link: {0}", downloadFileName);
					}
				}
				else if (ClientCore.ClientStatusInfo.ClientIdentity.activationState == OperationCode.ExpiringSoon)
				{
					string statusMessage = "An update is available for your software. Please click here to install it";
					string downloadLink = manualUpdateURL;
					ClientCore.ClientService.ShowBalloonTip(statusMessage, downloadLink);
				}
				else
				{
					FileLogger.LogFormatted(WDLogLevel.INFORM, "Failed to update inactive software. Please Activate software");
				}
			}
			catch (Exception e)
			{
				FileLogger.LogException(e);
			}
			finally
			{
				this.managerBusy = false;
			}
		}
		
		/// <summary>
		/// Moves only IDLE to TOO_SOON_TO_RETRY; SaveInstaller accepts both states, so this mark
		/// does not block saving a later download.
		/// </summary>
		public void MarkInstallerPending()
		{
			 using (LockScope installerScope = LockScope.Acquire(this.clientDownloadManagerLock))
            {
                if (ClientCore.ClientStatusInfo.clientInstallerStatus == ClientInstallerStatus.IDLE)
                    ClientCore.ClientStatusInfo.clientInstallerStatus = ClientInstallerStatus.TOO_SOON_TO_RETRY;
            }
		}
		
		//helper functions
		public void DeleteInstaller()
		{
			 // Deletion is best-effort: a missing file is skipped and a failed delete is only
			 // logged, so callers continue either way.
			 using (LockScope installerScope = LockScope.Acquire(this.clientDownloadManagerLock))
            {
                if (WelbeTix.WD_SUCCESS  == EventLogger.FileExists(this.updateExe))
                {
                    FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, "Deleting installer file: " + this.updateExe);
                    try { System.IO.File.Delete(this.updateExe); }
                    catch (Exception e) { FileLogger.LogException(e); }
                }   
            }
		}

        public void LaunchInstallerIfReady()
        {
			// The status is deep-copied under StatusLock, so the readiness checks below work on
			// one consistent snapshot without holding the lock.
			CClientStatus clientStatus;
			using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
				EventLogger.DeepCopy<CClientStatus>(ClientCore.ClientStatusInfo, out clientStatus);
			
			// Launching needs both the client status INITIALISED and the installer status
			// EXE_DOWNLOADED. Any other client status shows the postponed balloon, even when no
			// installer is waiting.
			bool isOkToExecute = false;
			
			//Quickest way to get out, just by checking client is initialised and idle
            if (clientStatus.clientStatus == ClientStatus.INITIALISED)
			{
				if (clientStatus.clientInstallerStatus == ClientInstallerStatus.EXE_DOWNLOADED)
					isOkToExecute = true;
			}
			else
			{
				ClientCore.ClientService.ShowBalloonTip("Installation of an update was postponed due to cleaning in progress", null);
			}
				
			if (isOkToExecute == true)
			{
				// Closing the options session is a further precondition; if it fails, the
				// installer is left in place and stays EXE_DOWNLOADED for a later attempt.
				WelbeTix result = ClientCore.CloseOptionsSession();
				if (result != WelbeTix.WD_SUCCESS)
				{
					FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, "Failed to get session, skipping execution of update file");
					isOkToExecute = false;
				}
			}

            if (isOkToExecute)
            {
				using (LockScope installerScope = LockScope.Acquire(this.clientDownloadManagerLock))
				{
					FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, "ExecuteAnyDownloadedUpdateFile_IfClientIsReady_");

					//Check for authenticode
					WelbeTix result2 = SignatureValidator.ValidateSignedFile(this.updateExe);
					
					// The signature is checked again right before launch, because the file on disk
					// may have changed since it was saved.
					if (result2 == WelbeTix.WD_SUCCESS)
					{
						//Kill all client user tasks
						FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL,"Killing all client user tasks prior to launching update installer");
						EventLogger.KillClientUserTasks(false);


						FileLogger.LogFormatted(WDLogLevel.INFORM, "Updater executable launching: " + updateExe);

						//OK to spawn
						using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
							ClientCore.ClientStatusInfo.clientInstallerStatus = ClientInstallerStatus.EXE_EXECUTED;
						
						// EXE_EXECUTED is set before the process starts, so SaveInstaller ignores
						// any later download. The MSI is started through the shell with /quiet
						// INTERNAL_UPDATE=1, and the method does not wait for it.
						Process p = new System.Diagnostics.Process();
						p.StartInfo.CreateNoWindow = true;
						p.StartInfo.UseShellExecute = true;
						p.StartInfo.WorkingDirectory = AppEnvironment.AppFolder;
						p.StartInfo.FileName = this.updateExe;
						p.StartInfo.Arguments = "/quiet INTERNAL_UPDATE=1";
						p.Start();
					}
					else
					{
						// On a failed signature the file is deleted and the status reset to IDLE,
						// so a later StartDownload and SaveInstaller can fetch a fresh copy.
						using (LockScope retryScope = LockScope.Acquire(this.clientDownloadManagerLock))
						{
							FileLogger.LogFormatted(WDLogLevel.DEBUG, "Deleting invalid authenticoded Client file before executing " + this.updateExe);
							this.DeleteInstaller();

							using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
								ClientCore.ClientStatusInfo.clientInstallerStatus = ClientInstallerStatus.IDLE;
						}
					}
				}
            }
        }
	} //end class
