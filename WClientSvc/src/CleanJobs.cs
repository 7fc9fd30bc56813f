/*
 * Runs the individual cleaning jobs of one run against a CCleanWorker's option snapshot. Each job
 * reads the settings list stored under the given token, expands path macros in file entries and
 * passes each entry through the registered filter delegate. If the filter returns WD_SUCCESS, the
 * possibly rewritten entry goes to the worker's file manager or registry handler. File jobs use
 * the file filter and registry edits use the registry filter. The shared stop object is polled
 * before each entry, and every job logs any exception and returns
 * WD_CLEAN_COMPLETED_WITH_WARNINGS.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

    public class CleanJobs
    {
        public CleaningManager Expander;
        private RefStringResultCallback m_OnCleanFile;
		private RefStringResultCallback m_OnCleanRegistry ;
		private CCleanWorker m_cleanWorker;
        private CStop m_stop;

        /// <summary>
        /// Synchronized makes the add and remove methods lock on this instance, so concurrent
        /// registrations cannot lose a handler; the job methods invoke the delegates without taking
        /// that lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddFileFilter(RefStringResultCallback handler)
        {
            // With several handlers combined here, a job sees only the return value of the last
            // one invoked, while every handler may still rewrite the path passed by ref.
            m_OnCleanFile += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveFileFilter(RefStringResultCallback handler)
        {
            m_OnCleanFile -= handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddRegistryFilter(RefStringResultCallback handler)
        {
            m_OnCleanRegistry += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveRegistryFilter(RefStringResultCallback handler)
        {
            m_OnCleanRegistry -= handler;
        }

		/// <summary>
		/// Leaves worker and stop unset, so every job method on such an instance ends in its catch
		/// and returns WD_CLEAN_COMPLETED_WITH_WARNINGS.
		/// </summary>
		public CleanJobs()
        {
        }
        
		public CleanJobs(CCleanWorker worker, ref CStop stop)
        {
            m_cleanWorker  = worker;
            m_stop = stop;
        }


        /// <summary>
		/// Handle file cleaning. Each entry of the token is a single file name.
        /// </summary>
		public WelbeTix CleanFiles(Enum fileToken)
        {
            WelbeTix retVal = WelbeTix.WD_SUCCESS;
            
            try
            {
                LogProgress("FILE");

                bool tokenFound;
                // The token is queried twice, first for presence as a bool and then for its
                // settings, so a missing token ends the job with WD_SUCCESS before any settings
                // are read.
                m_cleanWorker.options.Get(fileToken, out tokenFound);
                if (tokenFound)
                {
					CSettings settings;
                    m_cleanWorker.options.Get(fileToken, out settings);
                    foreach(string s in settings.strings)
                    {
                        // Stopping breaks out between entries; entries already removed stay
                        // removed and the method still returns WD_SUCCESS.
                        if (m_stop.Flag)
                            break;
                       
						string fileName = s;
                        
						// Macros are expanded before the filter runs, so handlers see and may
						// replace the expanded path; an exception on one entry ends the whole
						// loop, skipping the rest.
						CleaningManager.ExpandPathMacros(ref fileName);
						// A file filter must be registered before any job runs, because the
						// delegate is invoked without a null check and a missing one throws into
						// the catch.
						if (m_OnCleanFile(ref fileName) == WelbeTix.WD_SUCCESS)
							m_cleanWorker.filesm.RemoveFile(fileName);
                    }
                }
            }

            catch(Exception e)
            {
                retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
                FileLogger.LogException(e);
            }
            return retVal;
        }


		/// <summary>
		/// Same flow as CleanFiles, but the accepted name goes to RemoveFile with true as its
		/// second argument.
		/// </summary>
		public WelbeTix CleanFileContents(Enum fileToken)
        {
            WelbeTix retVal = WelbeTix.WD_SUCCESS;
            
            try
            {
                LogProgress("FILECONTENTS");

                bool tokenFound;
				m_cleanWorker.options.Get(fileToken,out tokenFound);
                if (tokenFound)
                {
					CSettings settings;
					m_cleanWorker.options.Get(fileToken,out settings);
                    foreach(string s in settings.strings)
                    {
                        if (m_stop.Flag)
                            break;
                       
						string fileName = s;
						
						CleaningManager.ExpandPathMacros(ref fileName);
						
						if (m_OnCleanFile(ref fileName) == WelbeTix.WD_SUCCESS)
							m_cleanWorker.filesm.RemoveFile(fileName,true);
                    }
                }
            }

            catch(Exception e)
            {
                retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
				FileLogger.LogException(e);
            }

            return retVal;
        }


		/// <summary>
		/// Entries are folder paths; accepted ones go to RemoveFolder with true, whereas
		/// CleanPathContents passes false for the same call.
		/// </summary>
		public WelbeTix CleanPaths(Enum pathToken)
        {
            WelbeTix retVal = WelbeTix.WD_SUCCESS;
            
            try
            {
                LogProgress("PATH");
                bool tokenFound;
				m_cleanWorker.options.Get(pathToken,out tokenFound);
                if (tokenFound)
                {
					CSettings settings;
                    m_cleanWorker.options.Get(pathToken,out settings);
                    foreach(string s in settings.strings)
                    {
                        if (m_stop.Flag)
                            break;
                       
						string path = s;
						
						CleaningManager.ExpandPathMacros(ref path);
						
						if (m_OnCleanFile(ref path) == WelbeTix.WD_SUCCESS)
							m_cleanWorker.filesm.RemoveFolder(path,true);
                    }
                }
            }

            catch(Exception e)
            {
                retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
				FileLogger.LogException(e);
            }

            return retVal;
        }

		public WelbeTix CleanPathContents(Enum pathToken)
        {
            WelbeTix retVal = WelbeTix.WD_SUCCESS;
            
            try
            {
                LogProgress("PATHCONTENTS");
                bool tokenFound;
				m_cleanWorker.options.Get(pathToken,out tokenFound);
                if (tokenFound)
                {
					CSettings settings;
					m_cleanWorker.options.Get(pathToken,out settings);
                    foreach(string s in settings.strings)
                    {
                        if (m_stop.Flag)
                            break;
                       
						string path = s;
						
						CleaningManager.ExpandPathMacros(ref path);
						
						if (m_OnCleanFile(ref path) == WelbeTix.WD_SUCCESS)
							m_cleanWorker.filesm.RemoveFolder(path,false);
                    }
                }
            }

            catch(Exception e)
            {
                retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
				FileLogger.LogException(e);
            }

            return retVal;
        }


		/// <summary>
		/// Reads the pairs list instead of strings. Only each key is macro-expanded and passed to
		/// the file filter, and the value goes to RemoveFiles unchanged as its mask.
		/// </summary>
		public WelbeTix CleanPathMasks(Enum pathToken)
        {
            WelbeTix retVal = WelbeTix.WD_SUCCESS;
            
            try
            {
                LogProgress("PATHMASK");
                bool tokenFound;
				m_cleanWorker.options.Get(pathToken,out tokenFound);
                if (tokenFound)
                {
					CSettings settings;
					m_cleanWorker.options.Get(pathToken,out settings);
					foreach(CPair pair in settings.pairs)
                    {
                        if (m_stop.Flag)
                            break;
                       
						string path = pair.k;
						string mask = pair.v;
						
						CleaningManager.ExpandPathMacros(ref path);
						
						if (m_OnCleanFile(ref path) == WelbeTix.WD_SUCCESS)
							m_cleanWorker.filesm.RemoveFiles(path,mask,true);
                    }
                }
            }

            catch(Exception ex)
            {
                retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
                FileLogger.LogException(ex);
            }

            return retVal;
        }

		/// <summary>
		/// Filters each key path through the registry filter rather than the file filter, and
		/// applies no macro expansion to registry paths.
		/// </summary>
		public WelbeTix ApplyRegEdits(Enum regToken)
        {
            WelbeTix retVal = WelbeTix.WD_SUCCESS;
            
            try
            {
                LogProgress("REGEDITS");

                bool tokenFound;
				m_cleanWorker.options.Get(regToken,out tokenFound);
                if (tokenFound)
                {
					CSettings settings;
					m_cleanWorker.options.Get(regToken,out settings);
					foreach(CRegEdit set in settings.regedits)
                    {
                        if (m_stop.Flag)
                            break;

						string regString = set.k;		
						string value = set.v;
						CRegEdit.Action action = set.action;

						if (m_OnCleanRegistry(ref regString) == WelbeTix.WD_SUCCESS)
						{
							RegistryKey baseKey;
							string pathToKey;
							// The path must start with a root key that SeparateRootKeyAndPath
							// recognises; a failure throws, which aborts every remaining edit in
							// the list.
							if (EventLogger.SeparateRootKeyAndPath(regString,out baseKey, out pathToKey) != WelbeTix.WD_SUCCESS)
								throw new WDException("CCommonJobs REGEDITS: Failed to parse registry path: " + regString);
							
							switch(action)  
							{
								case CRegEdit.Action.DELETE_KEY:
									m_cleanWorker.regm.DeleteKeyTree(baseKey, pathToKey);
									break;
									
								case CRegEdit.Action.DELETE_VALUE:
									// DELETE_VALUE passes only the key path, so the key's
									// default value is the one removed.
									m_cleanWorker.regm.DeleteRegistryValue(baseKey, pathToKey, "");
									break;
									
								case CRegEdit.Action.SET_VALUE:
									// SET_VALUE writes the entry's value into the key's default
									// (unnamed) value, the same empty name DELETE_VALUE uses.
									m_cleanWorker.regm.WriteRegistryKeyValueRegSZ(baseKey, pathToKey, "", value);
									break;
									
								default:
									 throw new WDException("Invalid regedit action");
							}
						}
                    }
                }
            }

            catch(Exception ex)
            {
                retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
                FileLogger.LogException(ex);
            }

            return retVal;
        }
        

        /// <summary>
        /// Writes the job's token name at DEBUG_DETAIL level, so the log shows which job was
        /// running when a later exception is logged.
        /// </summary>
        private void LogProgress(string _token)
        {
			FileLogger.LogFormatted(WDLogLevel.DEBUG_DETAIL, _token);
        }
    }
