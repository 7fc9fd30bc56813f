/*
 * Builds the per-run cleaning context: an options snapshot plus a registry handler and a file
 * handler configured from the secure-deletion options. Create takes the snapshot first. It reads
 * the secure mode, the repetition count and three per-area secure flags only when SECURE_DELETE is
 * set, so otherwise they stay at zero and false. It then builds the registry handler and finally
 * initializes the file handler. Disposal releases only the registry handler.
 */
using System;
using System.Security.Principal;

	[Serializable()]
	public class CCleanWorker:IDisposable
	{
		public COptions_Client options;
		public CRegM regm;
		public CFilesM filesm;

		//secure deletion
		public bool SECURE_DELETE;
		public int SECURE_MODE;
		public int SECURE_REPETITIONS;
		private bool _disposed;

		public CCleanWorker()
		{

		}

		void IDisposable.Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Marks itself disposed before releasing anything, so a repeat call returns at once; the
		/// finalizer path passes false and skips regm, which may already have been finalized.
		/// </summary>
		protected void Dispose(bool _disposing)
		{
			if (_disposed)
				return;

			_disposed = true;
			if (!_disposing)
				return;

			regm.Dispose();
			GC.SuppressFinalize(this);
		}

		
		~CCleanWorker()
		{
			Dispose(false);
		}
		
		
		/// <summary>
		/// Returns what filesm.Initialize returns. Any exception is logged and becomes
		/// WD_CLEAN_COMPLETED_WITH_WARNINGS, with cleanWorker already assigned and possibly only
		/// partly set up.
		/// </summary>
		public static WelbeTix Create(out CCleanWorker cleanWorker,
										ref CStop cleanStop,
										ref CStop reportStop,
										SecurityIdentifier _identity)
		{
			WelbeTix retVal = WelbeTix.WD_SUCCESS;
			cleanWorker = null;
			try
			{
				cleanWorker = new CCleanWorker();

				ClientCore.CreateOptionsSnapshot(out cleanWorker.options);

				//SECURE DELETION
				bool secureADS = false; bool secureFILE = false; bool secureEO = false;
				cleanWorker.options.Get((STokens)STokens.SECURE_DELETE, out cleanWorker.SECURE_DELETE);
				if (cleanWorker.SECURE_DELETE)
				{
					cleanWorker.options.Get((STokens)STokens.SECURE_MODE, out cleanWorker.SECURE_MODE);
					cleanWorker.options.Get((STokens)STokens.SECURE_REPETITIONS, out cleanWorker.SECURE_REPETITIONS);

					cleanWorker.options.Get((STokens)STokens.SECURE_REG_DELETE, out secureADS);
					cleanWorker.options.Get((STokens)STokens.SECURE_FILE_DELETE, out secureFILE);
					cleanWorker.options.Get((STokens) STokens.SECURE_FILE_DELETE_SIZES, out secureEO);
				}

				//registry
				cleanWorker.regm = new CRegM(secureADS,cleanWorker.SECURE_MODE,cleanWorker.SECURE_REPETITIONS,true,ref cleanStop);

				//initiate file manager
				bool overWriteFileWithX;
				// This ALLOW_ENTIRE_DRIVES value is passed as the first argument to
				// filesm.Initialize.
				cleanWorker.options.Get((STokens)STokens.ALLOW_ENTIRE_DRIVES, out overWriteFileWithX);

				cleanWorker.filesm = new CFilesM();
				// A file that cannot be moved is recorded for the clean-up after the next run.
				cleanWorker.filesm.Event_FileLocked += new FileLockedHandler(ClientCore.StoreLockedFile);
				retVal = cleanWorker.filesm.Initialize(	overWriteFileWithX,
														secureFILE,
														secureEO,
														cleanWorker.SECURE_MODE,
														cleanWorker.SECURE_REPETITIONS,
														ref cleanStop,
														ref reportStop,
														_identity);

			}
			catch (Exception e)
			{
				retVal = WelbeTix.WD_CLEAN_COMPLETED_WITH_WARNINGS;
				FileLogger.LogException(e);
			}
			return retVal;
		}
	}
