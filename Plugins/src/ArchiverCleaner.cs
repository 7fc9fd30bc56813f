#region

using System;
using System.Collections.Generic;

#endregion

/**
 * Provides the functionality for cleaning known plugins.
 */
public class ArchiverCleaner : PluginBase
{
    /**
     * Enum defined for UserPlugins list cleaning.
     */
    [Serializable]
    private enum UPluginsCmprsn
     {
        /// <summary>
        /// INVALID marks a name that is not a member; Validate and Clean treat it separately from
        /// UNSUPPORTED.
        /// </summary>
        INVALID = -1,
        /// <summary>
        /// UNSUPPORTED marks a known name whose version check failed.
        /// </summary>
        UNSUPPORTED,                //value = 0
        UPLUGIN_MASTER_SPLITTER2_1, //value = 1
        UPLUGIN_WINRAR2_6,          //value = 2
        UPLUGIN_WINRAR2_7,          //value = 3
        UPLUGIN_WINRAR3,            //value = 4
        UPLUGIN_WINZIP,             //value = 5
        UPLUGIN_ZIPMAGIC_2K,        //value = 6
        UPLUGIN_WINACE_2,           //value = 7
        UPLUGIN_7ZIP,               //value = 8
        UPLUGIN_POWERARCHIVER,      //value = 9
        UPLUGIN_PICOZIP,            //value = 10
        UPLUGIN_TUGZIP,             //value = 11
        UPLUGIN_IZARC               //value = 12
     }

    /**
     * Default constructor for Plugins class
     */
    public ArchiverCleaner()
        : base()
    {
    }

    /**
     * Non-registry constructor for Plugins class
     * @param version : Plugin version to be supplied as System.Version
     */
    public ArchiverCleaner(Version version)
        : base(version)
    { }

    /**
     * Parameterised constructor for Plugins class
     * @param version : Plugin version to be supplied as System.Version
     * @param registry : Registry object context as CRegM
     * @param files : File object context as CFilesM
     */
    public ArchiverCleaner(Version version, CRegM registry, CFilesM files)
        : base(version, registry, files)
    { }
    
    
    /**
     * Check whether the given Plugin name is part UserPlugin list  
     * @param : plugin : plugin name to be checked 
     * @return WelbeTix : method execution result
     */
    public override WelbeTix Validate (String plugin)
    {
        // Failure is the default, so only a supported plugin returns success.
        WelbeTix result = WelbeTix.aV_i;
        try
        {
            UPluginsCmprsn pluginType = GetPluginType(plugin);
        	// Only names that parse to a real plugin and pass CheckVersion count as supported.
        	if(UPluginsCmprsn.INVALID != pluginType && UPluginsCmprsn.UNSUPPORTED != pluginType)
        	{
        	    result = WelbeTix.wd_OK;
        	}
        }
        catch(Exception e)
        {
            result = WelbeTix.aV_i ;
            FileLogger.LogException(e);
        }
        return result;
    }
    
    
    /**
     * Resolves the plugin name into a UPluginsCmprsn enum object.
     * @param plugin : Plugin name to be resolved.
     * @return UPluginsCmprsn : resolved plugin, UNSUPPORTED or INVALID.
     */
    private UPluginsCmprsn GetPluginType(String plugin)
    {
        UPluginsCmprsn pluginType = UPluginsCmprsn.INVALID;
        try
        {
            // ParseEnum maps unknown names to INVALID; a null name throws inside it and ends up
            // INVALID through the catch block.
            pluginType = (UPluginsCmprsn) this.ParseEnum<UPluginsCmprsn>(plugin);
            // A known plugin that fails CheckVersion becomes UNSUPPORTED, so it is reported and
            // skipped rather than cleaned.
            if(UPluginsCmprsn.INVALID != pluginType && WelbeTix.wd_OK != this.CheckVersion(pluginType))
            {
                pluginType = UPluginsCmprsn.UNSUPPORTED;
            }
        }
        catch(Exception e)
        {
            pluginType = UPluginsCmprsn.INVALID;
            FileLogger.LogException(e);
        }
        return pluginType;
    }
    
    protected override WelbeTix CheckVersion(Object value)
    {
        WelbeTix result = WelbeTix.aV_i;
    	try
    	{
    	    // Success requires a value of this enum type and a plugin version. The version is
    	    // checked only for null, so any non-null version passes.
    	    if(null != value && value.GetType().Equals(typeof(UPluginsCmprsn)) && null != this.pluginVersion)
    	    {
    	        result = WelbeTix.wd_OK;
    	    }
        }
        catch(Exception e)
        {
            result = WelbeTix.aV_i ;
            FileLogger.LogException(e);
        }
        return result;
    }
    public override WelbeTix Clean(String plugin)
    {
        // The result starts as failure; a supported plugin takes the helper's own status and the
        // INVALID case sets its own status.
        WelbeTix result = WelbeTix.aV_i;
		try
		{
		    // An object built without registry and file contexts does no cleaning and returns
		    // failure.
		    if (this.isFullyInitialised)
		    {
		        UPluginsCmprsn pluginType = GetPluginType(plugin);
		        switch (pluginType)
		        {
		            case UPluginsCmprsn.UPLUGIN_MASTER_SPLITTER2_1:
		            	result = CleanMasterSplitter();
		                break;
		            case UPluginsCmprsn.UPLUGIN_WINRAR2_6:
		            	result = CleanWinRar26();
		                break;
		            case UPluginsCmprsn.UPLUGIN_WINRAR2_7:
		            	result = CleanWinRar27();
		                break;
		            case UPluginsCmprsn.UPLUGIN_WINRAR3:
		            	result = CleanWinRar3();
		                break;
		            case UPluginsCmprsn.UPLUGIN_WINZIP:
		            	result = CleanWinZip();
		                break;
		            case UPluginsCmprsn.UPLUGIN_ZIPMAGIC_2K:
		            	result = CleanZipMagic();
		                break;
		            case UPluginsCmprsn.UPLUGIN_WINACE_2:
		            	result = CleanWinAce();
		                break;
		            case UPluginsCmprsn.UPLUGIN_7ZIP:
		            	result = Clean7Zip();
		                break;
		            case UPluginsCmprsn.UPLUGIN_POWERARCHIVER:
		            	result = CleanPowerArchiver();
		                break;
		            case UPluginsCmprsn.UPLUGIN_PICOZIP:
		            	result = CleanPicoZip();
		                break;
		            case UPluginsCmprsn.UPLUGIN_TUGZIP:
		            	result = CleanTugZip();
		                break;
		            case UPluginsCmprsn.UPLUGIN_IZARC:
		            	result = CleanIzArc();
		                break;
		            case UPluginsCmprsn.UNSUPPORTED:
		            	// Unsupported plugins are logged and skipped, and the result stays at its
		            	// failure default.
		            	FileLogger.LogFormatted(WDLogLevel.e6_d, "Unsupported plugin '{0}' for version {1} found and skipped from cleaning.", pluginType, this.pluginVersion);
		                break;
		            case UPluginsCmprsn.INVALID:
		                // An unknown plugin name returns a status distinct from the general
		                // failure.
		                result = WelbeTix.cs_s;
		                break;
		        }
		        
		    }
		}
		catch(Exception e)
		{
    	    result = WelbeTix.aV_i;
    	    FileLogger.LogException(e);
		}
        return result;
    }
    
    /**
     * Description: Method for cleaning MasterSplitter 2.1 
     * @param NA
     * @return returns method execution status as WelbeTix
     */
    private WelbeTix CleanMasterSplitter()
    {
        // Each DeleteCurrentUserKey or SetCurrentUserValue below catches and logs its own
        // failures, so one failed step does not stop the next and this method still reports
        // success.
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
    	    FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "MasterSplitter 2.1");    	
	        this.DeleteCurrentUserKey("Software\\Tomasoft\\MasterSplitter\\Recent Dir List");
        }
        catch(Exception e)
        {
            result = WelbeTix.aV_i ;
            FileLogger.LogException(e);	        
        }
        return result;
    }
    
     /**
     * Description: Method for cleaning WinRar 2.6 
     * @param NA
     * @return returns method execution status as WelbeTix
     */
    private WelbeTix CleanWinRar26()
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
		{
			FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "WinRar 2.6");	
            this.DeleteCurrentUserKey("Software\\WinRAR\\ArcHistory");
            // The two-argument setter gets a key path and a value name, and acts on the named
            // value inside that key rather than on the whole key.
            this.SetCurrentUserValue("Software\\WinRAR\\General", "LastFolder");
        }
        catch(Exception e)
        {
    	    result = WelbeTix.aV_i ;
    	    FileLogger.LogException(e);		
        }
        return result;
    }
    
    /**
     * Description: Method for cleaning WinRar 2.7 
     * @param NA
     * @return returns method execution status as WelbeTix
     */
    private WelbeTix CleanWinRar27()
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
			FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "WinRar 2.7");	
	        this.DeleteCurrentUserKey("Software\\WinRAR\\DialogEditHistory\\ExtrPath");
            this.DeleteCurrentUserKey("Software\\WinRAR\\DialogEditHistory\\ArcName");
		}
		catch(Exception e)
		{
    	    result = WelbeTix.aV_i;
    	    FileLogger.LogException(e);			
		}
        return result;
    }
    
    /**
     * Description: Method for cleaning WinRar 3.0
     * @param NA
     * @return returns method execution status as WelbeTix
    */
    private WelbeTix CleanWinRar3()
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
			FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "WinRar 3.0");	
            this.DeleteCurrentUserKey("Software\\WinRAR\\ArcHistory");
            // Deleting the whole DialogEditHistory key also removes the ExtrPath and ArcName sub
            // keys that the 2.7 cleaning handles one by one.
            this.DeleteCurrentUserKey("Software\\WinRAR\\DialogEditHistory");
            this.SetCurrentUserValue("Software\\WinRAR\\General", "LastFolder");
		}
		catch(Exception e)
		{
    	    result = WelbeTix.aV_i;
    	    FileLogger.LogException(e);			
		}
        return result;
    }
    
        /**
         * Description: Method for cleaning WinZip
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix CleanWinZip()
        {
        	WelbeTix result = WelbeTix.wd_OK;
        	try
        	{
        	    FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "WinZip");		
                // The extract and filemenu keys are removed whole; the directories key is kept and
                // only its named values are passed to the setter.
                this.DeleteCurrentUserKey("Software\\Nico Mak Computing\\WinZip\\extract");
                this.DeleteCurrentUserKey("Software\\Nico Mak Computing\\WinZip\\filemenu");
                this.SetCurrentUserValue("Software\\Nico Mak Computing\\WinZip\\directories", "DefDir");
                this.SetCurrentUserValue("Software\\Nico Mak Computing\\WinZip\\directories", "ExtractTo");
                this.SetCurrentUserValue("Software\\Nico Mak Computing\\WinZip\\directories", "AddDir");
                this.SetCurrentUserValue("Software\\Nico Mak Computing\\WinZip\\directories", "zDefDir");
                this.SetCurrentUserValue("Software\\Nico Mak Computing\\WinZip\\directories", "gzAddDir");
                this.SetCurrentUserValue("Software\\Nico Mak Computing\\WinZip\\directories", "gzExtractTo");
                this.DeleteCurrentUserKey("Software\\Nico Mak Computing\\WinZip\\rrs\\Opened");
            }
        	catch(Exception e)
        	{
        	    result = WelbeTix.aV_i ;
        	    FileLogger.LogException(e);
        	}
            return result;
        }
        
        /**
         * Description: Method for cleaning ZipMangic 2000 
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix CleanZipMagic()
        {
        	WelbeTix result = WelbeTix.wd_OK;
        	try
        	{
			    FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "ZipMagic 2000");	
                this.DeleteCurrentUserKey("Software\\Mijenix\\ZipMagic\\CurrentVersion\\Recent");
                this.DeleteCurrentUserKey("Software\\Mijenix\\ZipMagic\\CurrentVersion\\Archive Manager\\UnZip To");
                this.DeleteCurrentUserKey("Software\\Mijenix\\ZipMagic\\CurrentVersion\\UnZip To");
                this.DeleteCurrentUserKey("Software\\Mijenix\\ZipMagic\\CurrentVersion\\Zip To");
            }
        	catch(Exception e)
        	{
        	    result = WelbeTix.aV_i;
        	    FileLogger.LogException(e);
        	}
            return result;
        }
        
        /**
         * Description: Method for cleaning WinAce 2.0
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix CleanWinAce()
        {
            WelbeTix result = WelbeTix.wd_OK;
            try
            {
                FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "WinAce 2.0");                
                this.DeleteCurrentUserKey("Software\\e-merge\\WinAce\\2.0\\Favorites");
                this.DeleteCurrentUserKey("Software\\e-merge\\WinAce\\2.0\\MRU Items");
            }
            catch(Exception e)
            {
        	    result = WelbeTix.aV_i;
        	    FileLogger.LogException(e);
            }
            return result;
        }
        
        /**
         * Description: Method for cleaning 7-Zip
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix Clean7Zip()
        {
            WelbeTix result = WelbeTix.wd_OK;
            try
            {
                FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "7-Zip");                
                this.DeleteCurrentUserKey("Software\\7-Zip\\Compression\\ArcHistory");
                this.DeleteCurrentUserKey("Software\\7-Zip\\Extraction\\PathHistory");
                this.SetCurrentUserValue("Software\\7-Zip\\FM", "CopyHistory");
                this.SetCurrentUserValue("Software\\7-Zip\\FM", "FolderHistory");
                this.SetCurrentUserValue("Software\\7-Zip\\FM", "PanelPath0");
                // ArcHistory is named both as a sub key and as a value under Compression, so both
                // forms are cleaned.
                this.SetCurrentUserValue("Software\\7-Zip\\Compression", "ArcHistory");
            }
            catch(Exception e)
            {
        	    result = WelbeTix.aV_i;
        	    FileLogger.LogException(e);            
            }
            return result;
        }
        
        /**
         * Description: Method for cleaning PowerArchiver
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix CleanPowerArchiver()
        {
            WelbeTix result = WelbeTix.wd_OK;
            try
            {
                FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "PowerArchiver");                
                // Affects the values Active_File1 through Active_File5, and likewise Extract1
                // through Extract5 below.
                this.SetNumberedValues("Software\\PowerArchiver\\Files", "Active_File", 5, 1);
                this.SetNumberedValues("Software\\PowerArchiver\\Files", "Extract", 5, 1);
                this.SetCurrentUserValue("Software\\PowerArchiver\\Files", "Last open dir");
                this.SetCurrentUserValue("Software\\PowerArchiver\\Files", "Last backup dir");
                this.SetCurrentUserValue("Software\\PowerArchiver\\Files", "Last add dir");
            }
            catch(Exception e)
            {
        	    result = WelbeTix.aV_i;
        	    FileLogger.LogException(e);                
            }
            return result;
        }
        
        /**
         * Description: Method for cleaning PicoZip
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix CleanPicoZip()
        {
            WelbeTix result = WelbeTix.wd_OK;
            try
            {
                FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "PicoZip");                
                this.DeleteCurrentUserKey("Software\\PicoZip\\MRU Items");
                this.DeleteCurrentUserKey("Software\\PicoZip\\MRUExtract");
            }
            catch(Exception e)
            {
        	    result = WelbeTix.aV_i;
        	    FileLogger.LogException(e);                
            }
            return result;
        }
        
        /**
         * Description: Method for cleaning TUGZip
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix CleanTugZip()
        {
            WelbeTix result = WelbeTix.wd_OK;
            try
            {
                FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "TUGZip");                
                this.SetCurrentUserValue("Software\\TUGZip", "mainRecent");
                this.SetCurrentUserValue("Software\\TUGZip", "extrRecent");
                this.SetCurrentUserValue("Software\\TUGZip", "cmpWorkingDir");
            }
            catch(Exception e)
            {
        	    result = WelbeTix.aV_i;
        	    FileLogger.LogException(e);                
            }
            return result;
        }
        
        /**
         * Description: Method for cleaning IZArc
         * @param NA
         * @return returns method execution status as WelbeTix
         */
        private WelbeTix CleanIzArc()
        {
            WelbeTix result = WelbeTix.wd_OK;
            try
            {
                FileLogger.LogFormatted(WDLogLevel.e6_d, "Cleaning {0}", "IZArc");                
                // The current directory value is passed to the setter first; the History and
                // Recent sub keys are deleted whole.
                this.SetCurrentUserValue("Software\\IZSoftware\\IZArc", "AppCurrentDir");
                this.DeleteCurrentUserKey("Software\\IZSoftware\\IZArc\\History");
                this.DeleteCurrentUserKey("Software\\IZSoftware\\IZArc\\Recent");
            }
            catch(Exception e)
            {
        	    result = WelbeTix.aV_i;
        	    FileLogger.LogException(e);                
            }
            return result;
        }
}
