using System;

public class AdobePluginCleaner:PluginBase
{
	//Constructors
	public AdobePluginCleaner()
	{

	}

	public AdobePluginCleaner(System.Version _aVersion)
		: base(_aVersion)
	{

	}

	public AdobePluginCleaner(System.Version _aVersion, CRegM _aRegM, CFilesM _aFilesM)
		: base(_aVersion, _aRegM, _aFilesM)
	{

	}

	#region Inherited Methods
	//Inherited Methods
	/// <summary>
	/// Tests whether a provided plugin ID is supported by and found within this instance.
	/// </summary>
	/// <param name="_aPluginID">The ID of the plugin to test for support.</param>
	/// <returns><see cref="WelbeTix.SUCCEEDED"/> if the provided plugin is supported by
	/// this version.  <see cref="WelbeTix.FAILED"/> if the plugin is not
	/// supported, otherwise a failure result if the method does not
	/// execute.</returns>
	public override WelbeTix Validate(String _aPluginID)
	{
		// Starts as FAILED, so the only way to SUCCEEDED is a resolved plugin that is neither
		// INVALID nor UNSUPPORTED.
		WelbeTix _result = WelbeTix.FAILED;
		try
		{
			AdobePluginCleaner.UPluginsAdobe _uPlugin = this.GetPlugin(_aPluginID);
			if (_uPlugin != UPluginsAdobe.INVALID && _uPlugin != UPluginsAdobe.UNSUPPORTED)
			{
				_result = WelbeTix.SUCCEEDED;
			}
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Internal method used to resolve the <see cref="AdobePluginCleaner.UPluginsAdobe"/>
	/// value for the provided plugin ID.
	/// </summary>
	/// <param name="_aPluginID">Plugin id string to
	/// search for.</param>
	/// <returns>Returns the matching plugin value.  Returns UNSUPPORTED if
	/// the plugin is not supported by this version and INVALID if the item
	/// is not located or there is an error while executing the method.</returns>
	private AdobePluginCleaner.UPluginsAdobe GetPlugin(String _aPluginID)
	{
		AdobePluginCleaner.UPluginsAdobe _upResult = AdobePluginCleaner.UPluginsAdobe.INVALID;
		try
		{
			// Any string that does not parse leaves the result at INVALID, through the exception
			// path. A name that parses but fails the version check becomes UNSUPPORTED, so callers
			// can tell "unknown ID" apart from "known but not for this instance".
			_upResult = (AdobePluginCleaner.UPluginsAdobe)this.ParseEnum<AdobePluginCleaner.UPluginsAdobe>(_aPluginID);
			// The INVALID test comes first, so the sentinel is never version-checked and cannot
			// turn into UNSUPPORTED.
			if (_upResult != UPluginsAdobe.INVALID && CheckVersion(_upResult) != WelbeTix.SUCCEEDED)
			{
				_upResult = UPluginsAdobe.UNSUPPORTED;
			}
		}
		catch (Exception e)
		{
			_upResult = UPluginsAdobe.INVALID;
			FileLogger.LogException(e);
		}
		return _upResult;
	}

	/// <summary>
	/// Tests whether the provided object is a <see cref="AdobePluginCleaner.UPluginsAdobe"/>
	/// value and a plugin version is set for this instance.
	/// </summary>
	/// <returns>Returns <see cref="WelbeTix.SUCCEEDED"/> if the test passes,
	/// otherwise a failure result.</returns>
	protected override WelbeTix CheckVersion(Object _anObject)
	{
		WelbeTix _result = WelbeTix.FAILED;
		try
		{
			// The exact type comparison means boxed integers or any other enum type fail, even
			// when the numeric value matches. Only an UPluginsAdobe value, together with a
			// non-null pluginVersion, passes.
			if (_anObject != null
				 && _anObject.GetType().Equals(typeof(AdobePluginCleaner.UPluginsAdobe))
				 && pluginVersion != null)
			{
				_result = WelbeTix.SUCCEEDED;
			}
		}
		catch (Exception _ex)
		{

			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(_ex);
		}
		return _result;
	}

	/// <summary>
	/// Cleans up the supported plugin
	/// </summary>
	/// <param name="_aPluginID">Plugin ID to cleanup.</param>
	/// <returns>Returns <see cref="WelbeTix.SUCCEEDED"/> if successful or if an
	/// unsupported plugin is skipped.  Returns <see cref="WelbeTix.DATA_NOT_FOUND"/>
	/// if the plugin is invalid, otherwise a failure result if the
	/// method encounters an error while executing.</returns>
	public override WelbeTix Clean(string _aPluginID)
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			// When the instance is not fully initialised, nothing is cleaned and the method still
			// returns SUCCEEDED. Callers cannot tell a skipped run from a completed one by the
			// result alone.
			if (isFullyInitialised)
			{
				AdobePluginCleaner.UPluginsAdobe _uPlugin = this.GetPlugin(_aPluginID);
				switch (_uPlugin)
				{
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_READER_5:
						{
							// The WelbeTix returned by each routine is discarded. Routines catch
							// their own exceptions, so a failure inside one is only logged and
							// Clean still returns SUCCEEDED.
							this.Adobe_AcrobatReader_5();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_READER_6:
						{
							this.Adobe_AcrobatReader_6();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_READER_7:
						{
							this.Adobe_AcrobatReader_7();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_READER_8:
						{
							this.Adobe_AcrobatReader_8();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_READER_9:
						{
							this.Adobe_AcrobatReader_9();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_READER_10:
						{

							this.Adobe_AcrobatReader_10();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_IMAGEREADY_7:
						{
							this.Adobe_ImageReady_7();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_IMAGEREADY_CS:
						{
							this.Adobe_ImageReady_CS();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_PHOTOSHOP_6:
						{
							this.Adobe_Photoshop_6();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_PHOTOSHOP_7:
						{
							this.Adobe_Photoshop_7();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_PHOTOSHOP_CS:
						{
							this.Adobe_Photoshop_CS();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_PHOTOSHOP_CS2:
						{
							this.Adobe_Photoshop_CS2();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_PHOTOSHOP_CS3:
						{
							this.Adobe_Photoshop_CS3();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_PHOTOSHOP_CS4:
						{
							this.Adobe_Photoshop_CS4();
							break;
						}
					case AdobePluginCleaner.UPluginsAdobe.UPLUGIN_ADOBE_ILLUSTRATOR:
						{
							this.Adobe_Illustrator();
							break;
						}
					// An unsupported ID is logged and counted as success, so one version mismatch
					// in a batch does not surface as a failure.
					case AdobePluginCleaner.UPluginsAdobe.UNSUPPORTED:
						{
							FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Unsupported plugin '{0}' for version {1} found and skipped from cleaning."
								, new object[] { _uPlugin, pluginVersion });
							break;
						}
					// INVALID and any unlisted value both fall through to DATA_NOT_FOUND. An enum
					// member added without a case here will report DATA_NOT_FOUND rather than
					// being cleaned.
					case AdobePluginCleaner.UPluginsAdobe.INVALID:
					default:
						{
							_result = WelbeTix.DATA_NOT_FOUND;
							break;
						}
				}
			}
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Reader 5.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_READER_5</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_AcrobatReader_5()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Reader 5.0");

			// Each routine cleans independently. An exception stops the remaining steps of that
			// routine only, and returns FAILED_TRY_EXCEPTION to the caller.
			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat Reader\5.0\AVGeneral\cRecentFiles");
			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat\5.0\Weblink\5.0\OpenURL");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Reader 6.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_READER_6</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_AcrobatReader_6()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Reader 6.0");

			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat Reader\6.0\AVGeneral\cRecentFiles");
			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat\6.0\Weblink\6.0\OpenURL");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Reader 7.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_READER_7</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_AcrobatReader_7()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Reader 7.0");

			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat Reader\7.0\AVGeneral\cRecentFiles");
			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat\7.0\Weblink\7.0\OpenURL");

			// The backup-file sweeps go through ProcessFilesInPaths with the "*.bak" pattern,
			// unlike the organizer files below, which are deleted by exact name. The trailing
			// false is passed the same way to every file call in this class.
			this.ProcessFilesInPaths(PluginPaths.PROGRAM_FILES, @"Adobe\Acrobat 7.0\Reader", "*.bak", false);
			this.ProcessFilesInPaths(PluginPaths.PROGRAM_FILES, @"Adobe\Acrobat 7.0\ActiveX", "*.bak", false);
			this.ProcessFilesInPaths(PluginPaths.PROGRAM_FILES, @"Adobe\Acrobat 7.0\Reader\plug_ins", "*.bak", false);
			this.ProcessFilesInPaths(PluginPaths.PROGRAM_FILES, @"Adobe\Acrobat 7.0\Reader\Updater", "*.bak", false);
			// The search cache folder name carries the version digits ("Search70"). Readers 9 and
			// 10 use a plain "Search" folder and also a LOCAL_LOW copy.
			this.ApplyFileOption(PluginPaths.LOCAL_APP_DATA, @"Adobe\Acrobat\7.0\Cache\Search70", false);
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Reader 8.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_READER_8</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_AcrobatReader_8()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Reader 8.0");

			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat Reader\8.0\AVGeneral\cRecentFiles");
			// Versions 8 and later keep a second recent-files list under "Adobe Acrobat", beside
			// the "Acrobat Reader" one. Both are deleted so that neither list survives.
			this.DeleteCurrentUserKey(@"Software\Adobe\Adobe Acrobat\8.0\AVGeneral\cRecentFiles");

			// The three files.* names are deleted together as the organizer's table set. Removing
			// only some of them is avoided here.
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Acrobat\8.0\organizer70\files.MYD");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Acrobat\8.0\organizer70\files.MYI");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Acrobat\8.0\organizer70\files.frm");
			this.ApplyFileOption(PluginPaths.LOCAL_APP_DATA, @"Adobe\Acrobat\8.0\Cache\Search80", false);
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Reader 9.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_READER_9</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_AcrobatReader_9()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Reader 9.0");

			this.DeleteCurrentUserKey(@"Software\Adobe\Acrobat Reader\9.0\AVGeneral\cRecentFiles");
			this.DeleteCurrentUserKey(@"Software\Adobe\Adobe Acrobat\9.0\AVGeneral\cRecentFiles");

			//delete the new organizer files
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Acrobat\9.0\organizer70\files.MYD");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Acrobat\9.0\organizer70\files.MYI");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Acrobat\9.0\organizer70\files.frm");
			// Reader 9 writes search data in two roots, LOCAL_APP_DATA and LOCAL_LOW, so both are
			// cleared.
			this.ApplyFileOption(PluginPaths.LOCAL_APP_DATA, @"Adobe\Acrobat\9.0\Cache\Search", false);
			this.ApplyFileOption(PluginPaths.LOCAL_LOW, @"Adobe\Acrobat\9.0\Search", false);

		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Reader 10.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_READER_10</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_AcrobatReader_10()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Reader 10.0");

			//hand for registry mru list 
			DeleteCurrentUserKey(@"Software\Adobe\Acrobat Reader\10.0\AVGeneral\cRecentFiles");
			DeleteCurrentUserKey(@"Software\Adobe\Adobe Acrobat\10.0\AVGeneral\cRecentFiles");
			//cache files 
			ApplyFileOption(PluginPaths.LOCAL_APP_DATA, @"Adobe\Acrobat\10.0\Cache\Search", false);
			ApplyFileOption(PluginPaths.LOCAL_LOW, @"Adobe\Acrobat\10.0\Search", false);

		}
		catch (Exception _ex)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(_ex);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Image Ready 7.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_IMAGEREADY_7</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_ImageReady_7()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Image Ready 7.0");

			this.DeleteCurrentUserKey(@"Software\Adobe\ImageReady 7.0\Preferences\URLHistory");
			// SaveDir is a single value inside the Preferences key. It is reset through
			// SetCurrentUserValue rather than deleting the whole key, which would also remove the
			// other preferences.
			this.SetCurrentUserValue(@"Software\Adobe\ImageReady 7.0\Preferences", "SaveDir");
			this.DeleteCurrentUserKey(@"Software\Adobe\ImageReady 7.0\Preferences\RecentFiles");

		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Image Ready CS.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_IMAGEREADY_CS</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_ImageReady_CS()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Image Ready CS");

			// Like every other registry path in this class, this one is relative to the
			// current-user root that DeleteCurrentUserKey uses throughout.
			this.DeleteCurrentUserKey(@"Software\Adobe\ImageReady 8.0\Preferences\URLHistory");
			this.SetCurrentUserValue(@"Software\Adobe\ImageReady 8.0\Preferences", "SaveDir");
			this.DeleteCurrentUserKey(@"Software\Adobe\ImageReady 8.0\Preferences\RecentFiles");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Photoshop 6.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_PHOTOSHOP_6</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Photoshop_6()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Photoshop 6.0");

			this.DeleteCurrentUserKey(@"Software\Adobe\Photoshop\6.0\VisitedDirs");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Photoshop\6.0\Adobe Photoshop 6 Settings\Adobe Photoshop 6 Prefs.psp");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Photoshop 7.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_PHOTOSHOP_7</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Photoshop_7()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Photoshop 7.0");

			this.DeleteCurrentUserKey(@"Software\Adobe\Photoshop\7.0\VisitedDirs");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Photoshop\7.0\Adobe Photoshop 7.0 Settings\Adobe Photoshop 7.0 Prefs.psp");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Photoshop CS.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_PHOTOSHOP_CS</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Photoshop_CS()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Photoshop CS");

			this.DeleteCurrentUserKey(@"Software\Adobe\Photoshop\8.0\VisitedDirs");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Photoshop\8.0\Adobe Photoshop CS Settings\Adobe Photoshop CS Prefs.psp");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Photoshop CS2.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_PHOTOSHOP_CS2</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Photoshop_CS2()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Photoshop CS2");

			this.DeleteCurrentUserKey(@"Software\Adobe\Photoshop\9.0\VisitedDirs");
			// The MediaBrowser file list is shared across Photoshop versions. CS2, CS3 and CS4 all
			// delete this same key, so cleaning any one of them clears the list for all.
			this.DeleteCurrentUserKey(@"Software\Adobe\MediaBrowser\MRU\Photoshop\FileList");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Photoshop\9.0\Adobe Photoshop CS2 Settings\Adobe Photoshop CS2 Prefs.psp");
			// The Camera Raw cache sits outside the versioned Photoshop folder, so it is cleared
			// even when only CS2 is selected.
			this.ApplyFileOption(PluginPaths.APP_DATA, @"Adobe\CameraRaw\Cache", false);
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any of the supported versions of Adobe Photoshop CS3.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_PHOTOSHOP_CS3</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Photoshop_CS3()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Photoshop CS3");

			this.DeleteCurrentUserKey(@"Software\Adobe\Photoshop\10.0\VisitedDirs");
			this.DeleteCurrentUserKey(@"Software\Adobe\MediaBrowser\MRU\Photoshop\FileList");
			// From CS3 on, the preferences file lives under "Adobe Photoshop CSn" instead of
			// "Photoshop\<n>.0". The registry keys keep the numeric form, for example 10.0 for CS3
			// and 11.0 for CS4.
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Adobe Photoshop CS3\Adobe Photoshop CS3 Settings\Adobe Photoshop CS3 Prefs.psp");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any supported versions of Adobe Photoshop CS4.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_PHOTOSHOP_CS4</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Photoshop_CS4()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Photoshop CS4");
			this.DeleteCurrentUserKey(@"Software\Adobe\Photoshop\11.0\VisitedDirs");
			this.DeleteCurrentUserKey(@"Software\Adobe\MediaBrowser\MRU\Photoshop\FileList");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Adobe Photoshop CS4\Adobe Photoshop CS4 Settings\Adobe Photoshop CS4 Prefs.psp");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any supported versions of Adobe Photoshop CS5.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_PHOTOSHOP_CS5</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Photoshop_CS5()
	{
		// No enum member maps to this routine and Clean has no case for it, so it is never reached
		// through Clean.
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Photoshop CS5");
			this.DeleteCurrentUserKey(@"Software\Adobe\Photoshop\12.0\VisitedDirs");
			this.DeleteCurrentUserKey(@"Software\Adobe\MediaBrowser\MRU\Photoshop\FileList");
			this.DeleteFilesInPaths(PluginPaths.APP_DATA, @"Adobe\Adobe Photoshop CS4\Adobe Photoshop CS4 Settings\Adobe Photoshop CS4 Prefs.psp");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	/// <summary>
	/// Cleans the registry and file history for any supported versions of Adobe Illustrator.
	/// Supported versions include:
	/// <list type="bullet">
	/// <item>UPLUGIN_ADOBE_ILLUSTRATOR</item>
	/// </list>
	/// </summary>
	private WelbeTix Adobe_Illustrator()
	{
		WelbeTix _result = WelbeTix.SUCCEEDED;
		try
		{
			FileLogger.LogFormatted(WDLogLevel.LL_LOW, "Cleaning Adobe Illustrator");
			// Only the MediaBrowser recent-file list is cleared for this product; no files on disk
			// are touched.
			this.DeleteCurrentUserKey(@"Software\Adobe\MediaBrowser\MRU\illustrator\FileList");
		}
		catch (Exception e)
		{
			_result = WelbeTix.FAILED_TRY_EXCEPTION;
			FileLogger.LogException(e);
		}
		return _result;
	}

	#endregion

	/// <summary>
	/// Plugin IDs parse into these names. INVALID (-1) and UNSUPPORTED (0) are sentinels that Clean
	/// never dispatches to a cleaning routine, and every real product has a positive value, so new
	/// members must start above 15.
	/// </summary>
	[Serializable]
	private enum UPluginsAdobe : int
	{
		INVALID = -1,
		UNSUPPORTED = 0,
		UPLUGIN_ADOBE_READER_5 = 1,
		UPLUGIN_ADOBE_READER_6 = 2,
		UPLUGIN_ADOBE_READER_7 = 3,
		UPLUGIN_ADOBE_READER_8 = 4,
		UPLUGIN_ADOBE_READER_9 = 5,
		UPLUGIN_ADOBE_READER_10 = 6,
		UPLUGIN_ADOBE_IMAGEREADY_7 = 7,
		UPLUGIN_ADOBE_IMAGEREADY_CS = 8,
		UPLUGIN_ADOBE_PHOTOSHOP_6 = 9,
		UPLUGIN_ADOBE_PHOTOSHOP_7 = 10,
		UPLUGIN_ADOBE_PHOTOSHOP_CS = 11,
		UPLUGIN_ADOBE_PHOTOSHOP_CS2 = 12,
		UPLUGIN_ADOBE_PHOTOSHOP_CS3 = 13,
		UPLUGIN_ADOBE_PHOTOSHOP_CS4 = 14,
		UPLUGIN_ADOBE_ILLUSTRATOR = 15,
	}
}
