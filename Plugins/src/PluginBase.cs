#region

using System;
using System.Collections.Generic;
using Microsoft.Win32;

#endregion

/**
 * Provides the generic plugin functionality.
 */
public abstract class PluginBase
{
    #region GLOBAL VARIABLE DECLARATION
    
    /** Provides registry context as CRegM object. */
    private CRegM registryContext;

    /** Provides file context as CFilesM object.*/
    private CFilesM filesContext;

    /** Provides application version as System.Version object. */
    protected readonly Version pluginVersion;

    /** Provides the boolean flag for context setting. */
    protected readonly bool isFullyInitialised;

    #endregion

    #region GENERIC FUNCTIONALITIES
    
    /**
     * Checks whether the given plugin is supported for cleaning.
     * @param plugin : Plugin to be checked.
     * @return WelbeTix : Method execution status as WelbeTix.
     */
    public abstract WelbeTix Validate(String plugin);

    /**
     * Validates the plugin enum object.
     * @param value : Method parameter for validation.
     * @return WelbeTix : validation execution status as WelbeTix.
     */
    protected abstract WelbeTix CheckVersion(Object value);

    /**
     * Performs cleaning of the given plugin.
     * @param plugin : Plugin to be cleaned.
     * @return WelbeTix : Cleaning execution status as WelbeTix.
     */
    public abstract WelbeTix Clean(String plugin);

    
    /// <summary>
    /// Plugins must be built with a version; this constructor always throws, so a subclass that
    /// chains to it cannot be instantiated.
    /// </summary>
    public PluginBase()
    {
        throw new WDException("Invalid constructor is used for Plugins.");
    }
    /**
     * Non-registry constructor for Plugins
     * @param version : Provides plugin version as System.Version
     */
    public PluginBase(Version version)
    {
        // No registry or file context is stored here, so any helper that touches the registry or
        // file context would fail on a null field; isFullyInitialised records that state.
        this.pluginVersion = version;
        // Clean checks this flag and does nothing for an object built this way, returning its
        // failure status.
        this.isFullyInitialised = false;
    }
    
    /**
     * Parameterised constructor for Plugins
     * @param version : Provides plugin version as System.Version
     * @param registry : Provides registry object context as CRegM
     * @param files : Provides file object context as CFilesM
     */
    public PluginBase(Version version, CRegM registry, CFilesM files)
    {
        // Both contexts are required together; a half-initialised object would fail later inside a
        // helper, so construction is refused instead.
        if(null == registry || null == files)
        {
            throw new WDException("Failed to initialise constructor for Plugins");
        }
        this.registryContext = registry;
        this.filesContext = files;
        this.pluginVersion = version;
        // Set last so the flag is true only when both contexts and the version have been assigned.
        this.isFullyInitialised = true;
    }
    
    
    #endregion
    
    #region GENERIC METHODS
    
    /**
     * Forms plugin paths for the given set of locations and returns them.
     * @param pathType : Set of locations as PluginPaths
     * @param subPath : Path to be appended to each location as string
     * @return List : Final paths, or null on failure
     */
    private List<String> GetPluginPaths(PluginPaths pathType, String subPath)
    {
        // Callers get an empty list when no location could be formed, and null only for an unknown
        // pathType or an exception; DeleteFilesInPaths, ProcessFilesExcept and ApplyFileOption all
        // skip null.
        List<String> paths = new List<String>();
        try
        {
            String path = "";
            switch(pathType)
            {
                case PluginPaths.ALL_USERS:
                    // ALLUSERSPROFILE may be unset, in which case no path is added rather than a
                    // path relative to the current directory.
                    String allUsers = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                    if(!String.IsNullOrEmpty(allUsers))
                    {
                        path = EventLogger.CombinePath(allUsers, subPath);
                        if(!String.IsNullOrEmpty(path))
                        {
                            paths.Add(path);
                        }
                    }
                    break;
                case PluginPaths.APP_DATA:
                    // These cases read the folders from the registry context's user profile, so
                    // they depend on the parameterised constructor.
                    path = EventLogger.CombinePath(this.registryContext.userProfile.specialFolders.AppData, subPath);
                    if(!String.IsNullOrEmpty(path))
                    {
                        paths.Add(path);
                    }
                    break;
                case PluginPaths.COMMON_APPDATA:
                    String commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    if(!String.IsNullOrEmpty(commonAppData))
                    {
                        path = EventLogger.CombinePath(commonAppData, subPath);
                        if(!String.IsNullOrEmpty(path))
                        {
                            paths.Add(path);
                        }
                    }
                    break;
                case PluginPaths.DOCUMENTS:
                    path = EventLogger.CombinePath(this.registryContext.userProfile.specialFolders.Personal, subPath);
                    if(!String.IsNullOrEmpty(path))
                    {
                        paths.Add(path);
                    }
                    break;
                case PluginPaths.LOCAL_APP_DATA:
                    path = EventLogger.CombinePath(this.registryContext.userProfile.specialFolders.Local_AppData, subPath);
                    if(!String.IsNullOrEmpty(path))
                    {
                        paths.Add(path);
                    }
                    break;
                case PluginPaths.LOCAL_LOW:
                    path = EventLogger.CombinePath(this.registryContext.userProfile.specialFolders.Local_Low, subPath);
                    if(!String.IsNullOrEmpty(path))
                    {
                        paths.Add(path);
                    }
                    break;
                case PluginPaths.NETHOOD:
                    path = EventLogger.CombinePath(this.registryContext.userProfile.specialFolders.Nethood, subPath);
                    if(!String.IsNullOrEmpty(path))
                    {
                        paths.Add(path);
                    }
                    break;
                case PluginPaths.PROFILE:
                    path = EventLogger.CombinePath(this.registryContext.userProfile.profileImagePath, subPath);
                    if(!String.IsNullOrEmpty(path))
                    {
                        paths.Add(path);
                    }
                    break;
                case PluginPaths.PROGRAM_FILES:
                    // Both program folders are added when set, so on a 64-bit system the sub path
                    // is processed under the 32-bit and the native folder.
                    path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    if(!String.IsNullOrEmpty(path))
                    {
                        path = EventLogger.CombinePath(path, subPath);
                        paths.Add(path);
                    }
                    path = Environment.GetEnvironmentVariable("ProgramFiles");
                    if(!String.IsNullOrEmpty(path))
                    {
                        path = EventLogger.CombinePath(path, subPath);
                        paths.Add(path);
                    }
                    break;
                case PluginPaths.SYSTEM_DRIVE:
                    // The first three characters of the system folder give the drive root, for
                    // example "C:\" from "C:\Windows\system32"; a path shorter than three
                    // characters throws and is caught below.
                    String systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0,3);
                    // The drive root is used only when the path helper reports it as valid.
                    if(WelbeTix.TYPE_VALID == EventLogger.DirectoryExists(systemDrive))
                    {
                        path = EventLogger.CombinePath(systemDrive, subPath);
                        if(!String.IsNullOrEmpty(path))
                        {
                            paths.Add(path);
                        }
                    }
                    break;
                case PluginPaths.WINDOWS_ROOT:
                    // SystemRoot is preferred and WinDir is consulted only when SystemRoot is
                    // empty, so at most one Windows root is added.
                    path = Environment.GetEnvironmentVariable("SystemRoot");
                    if(!String.IsNullOrEmpty(path))
                    {
                        path = EventLogger.CombinePath(path, subPath);
                        paths.Add(path);
                    }
                    else
                    {
                        path = Environment.GetEnvironmentVariable("WinDir");
                        if(!String.IsNullOrEmpty(path))
                        {
                            path = EventLogger.CombinePath(path, subPath);
                            paths.Add(path);
                        }
                    }
                    break;
                case PluginPaths.WINDOWS_SYSTEM:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    if(!String.IsNullOrEmpty(path))
                    {
                        String wowPath = "";
                        // A copy of the system folder is kept before the sub path is appended, so
                        // the SysWOW64 sibling can be derived from the bare folder.
                        wowPath = (String) path.Clone();
                        path = EventLogger.CombinePath(path, subPath);
                        paths.Add(path);
                        // The last path segment is swapped for SysWOW64, for example
                        // "C:\Windows\system32" becomes "C:\Windows\SysWOW64". Replace substitutes
                        // every occurrence of that segment text, not only the last one.
                        wowPath = wowPath.Replace(wowPath.Substring(wowPath.LastIndexOf("\\") + 1), "SysWOW64");
                        // The SysWOW64 folder is added only when the path helper reports it as
                        // valid, so 32-bit systems get just the system folder.
                        if(!String.IsNullOrEmpty(wowPath) && WelbeTix.TYPE_VALID == EventLogger.DirectoryExists(wowPath))
                        {
                            wowPath = EventLogger.CombinePath(wowPath, subPath);
                            paths.Add(wowPath);
                        }
                    }
                    break;
                default:
                    // An unhandled pathType yields null, the same as a failure, so callers treat
                    // it as nothing to process.
                    paths = null;
                    break;
            }
        }
        catch(Exception e)
        {
            // Any failure discards paths already collected, so callers never act on a partial
            // list.
            paths = null;
            FileLogger.LogException(e);
        }
        return paths;
    }
    
    /**
     * Forms paths for each sub key of a registry key and returns them
     * @param keyPath : Registry key
     * @param subPath : path to be formed over each sub key
     * @return : final paths, or null on failure
     */
    private List<String> GetRegistrySubKeyPaths(String keyPath, String subPath)
    {
        // Returns one path per sub key of keyPath under HKCU, each being keyPath\subKey\subPath;
        // an empty list means no sub keys were found.
        List<String> paths = new List<String>();
        try
        {
            List<String> subKeys = new List<String>();
        	// Sub keys are always read from HKCU, so these helpers cannot address other hives.
        	this.registryContext.EnumerateSubKeys(ref subKeys, Registry.CurrentUser, keyPath);
        	if(subKeys.Count > 0)
        	{
        	    foreach(String subKey in subKeys)
        	    {
        	        String subKeyPath = EventLogger.CombinePath(keyPath, subKey);
        	        String fullPath = EventLogger.CombinePath(subKeyPath, subPath);
        	        paths.Add(fullPath);
        	    }
        	}
        }
        catch(Exception e)
        {
            paths = null;
            FileLogger.LogException(e);
        }
        return paths;
    }

    #endregion

    #region REGISTRY RELATED
    
    /**
     * Deletes registry key from HKLM
     * @param keyPath : registry key to be deleted
     * @return WelbeTix : method execution status as WelbeTix
     */
    protected WelbeTix DeleteLocalMachineKey(String keyPath)
    {
        // Success is the default; only an exception from the registry context turns the result
        // into failure.
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
	        this.registryContext.DeleteKeyTree(Registry.LocalMachine, keyPath);
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result; 
    }
    
    /**
     * Deletes registry key from current HKCU
     * @param keyPath : Registry key to be deleted
     * @return WelbeTix : Method Execution status as WelbeTix
     */
    protected WelbeTix DeleteCurrentUserKey(String keyPath)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
	        this.registryContext.DeleteKeyTree(Registry.CurrentUser, keyPath);
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result; 
    }
    
    /**
     * Deletes registry keys from current HKCU after forming paths over each sub key of the given key.
     * @param keyPath : Registry key whose sub keys are iterated
     * @param subPath : Path to be formed over each sub key
     * @return WelbeTix : Method Execution status as WelbeTix
     */
    protected WelbeTix DeleteMatchingKeys(String keyPath, String subPath)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
            // A null list from the sub key lookup makes Count throw; that is caught below and
            // reported as failure.
            List<String> paths = GetRegistrySubKeyPaths(keyPath, subPath);
            if(paths.Count > 0)
            {
                // Deletion stops at the first path that throws, so later sub keys are left
                // untouched.
                foreach(String path in paths)
                {
                    this.registryContext.DeleteKeyTree(Registry.CurrentUser, path);
                }
            }
        }
        catch(Exception e)
        {
        	FileLogger.LogException(e);
        	result = WelbeTix.aV_i;
        }
        return result; 
    }

    /**
     * Modifies registry key from HKLM
     * @param keyPath : Path of the registry key
     * @param value : Value to be modified
     * @return WelbeTix : Method execution status as WelbeTix
     */
    protected WelbeTix SetLocalMachineValue(String keyPath, String value)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
	        this.registryContext.DeleteRegistryValue(Registry.LocalMachine, keyPath, value);
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result; 
    }

    /**
     * Modifies registry key from HKCU
     * @param keyPath : Path of the registry key
     * @param value : Value to be modified
     * @return WelbeTix : Method execution status as WelbeTix
     */
    protected WelbeTix SetCurrentUserValue(String keyPath, String value)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
	        this.registryContext.DeleteRegistryValue(Registry.CurrentUser, keyPath, value);
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result; 
    }
    
    /**
     * Modifies registry keys in HKCU after forming paths over each sub key of the given key.
     * @param keyPath : Registry key whose sub keys are iterated
     * @param subPath : Path to be formed over each sub key
     * @param value : Value to be modified
     * @return WelbeTix : Method execution status as WelbeTix
     */
    protected WelbeTix SetValueForPaths(String keyPath, String subPath, String value)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
            // As in DeleteMatchingKeys, a null list is reported as failure through the catch block
            // and a throwing path stops the remaining ones.
            List<String> paths = GetRegistrySubKeyPaths(keyPath, subPath);
            if(paths.Count > 0)
            {
                foreach(String path in paths)
                {
                    this.registryContext.DeleteRegistryValue(Registry.CurrentUser, path, value);
                }
            }
        }
        catch(Exception e)
        {
        	FileLogger.LogException(e);
        	result = WelbeTix.aV_i;
        }
        return result; 
    }
    
    #endregion
    
    #region REGISTRY KEY ITERATION METHODS
    
    /**
     * Modifies registry key with count iterations. Each iteration modifies the value named by
     * prefix with the iterated number appended.
     * @param keyPath: Path for registry modification
     * @param prefix: Value to be added before iterated number
     * @param count: Total number of iterations
     * @param start: Number from where to start iterations
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix SetNumberedValues(String keyPath, String prefix, int count, int start)
    {
        return SetNumberedValuesWithSuffix(keyPath, prefix, count, start, null);
    }
    
    /**
     * Modifies registry key with count iterations. Creates the value name from prefix followed by
     * the iterated number, appended with the suffix when given.
     * @param keyPath: Path for registry modification
     * @param prefix: Value to be added before iterated number
     * @param count: Total number of iterations
     * @param start: Number from where to start iterations
     * @param suffix: Extra string to be appended along with numbers (optional)
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix SetNumberedValuesWithSuffix(String keyPath, String prefix, int count, int start, String suffix)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
            // Value names run from start to start + count - 1; a count of zero or less does
            // nothing and returns success.
            for(int i = 0; i < count; i++)
            {
                // With prefix "Active_File", start 1 and count 5 this yields Active_File1 through
                // Active_File5.
                String valueName = String.Format("{0}{1}", prefix, i + start);
                // A null or empty suffix leaves the name as prefix plus number.
                if(!String.IsNullOrEmpty(suffix))
                {
                    valueName = valueName + suffix;
                }
                this.registryContext.DeleteRegistryValue(Registry.CurrentUser, keyPath, valueName);
            }
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result;    	
    }

    #endregion
    
    #region FILE/DIR RELATED
    
    /**
     * Deletes file(s) from the source location specified by path
     * @param path: File path of the file (s)
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix DeleteFile(String path)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
    	    this.filesContext.RemoveFile(path);
        }
        catch(Exception e)
        {
        	FileLogger.LogException(e);
        	result = WelbeTix.aV_i;
        }
        return result;
    }
    
    /**
     * Fetches set of paths depending upon the value determined by pathType, forms the sub path
     * across located paths, and deletes each from there.
     * @param pathType: Determines the set of paths to be iterated
     * @param subPath: Path to be located from the set of paths
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix DeleteFilesInPaths(PluginPaths pathType, String subPath)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
	        // Each formed path goes to DeleteFile, whose own failures are logged there and do not
	        // change this result.
	        List<String> paths = GetPluginPaths(pathType, subPath);
	        if(null != paths)
	        {
	            foreach(String s in paths)
	            {
                    this.DeleteFile(s);	            
	            }
	        }
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result;
    }

    /**
     * Applies the file context operation to the files with the given name in the given path.
     * @param path: File path
     * @param fileName: File name
     * @param recursive: Whether to work recursively or not as true(yes) or false(no)
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix MoveFile(String path, String fileName, bool recursive)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
    	    this.filesContext.RemoveFiles(path, fileName, recursive);
        }
        catch(Exception e)
        {
        	FileLogger.LogException(e);
        	result = WelbeTix.aV_i;
        }
        return result;
    }
    
    /**
     * Searches the set of paths specified by pathType, then processes in all located paths
     * the files with the file name given.
     * @param pathType: Set of files and directories to be iterated
     * @param subPath: Path to be formed over each location
     * @param fileName: File name
     * @param recursive: Recursion status whether to search file recursively or not as true(yes) or false(no)
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix ProcessFilesInPaths(PluginPaths pathType, String subPath, String fileName, bool recursive)
    {
        // An empty string is passed as the excluded name, so the exceptions list always holds one
        // entry and ProcessFilesExcept takes the search-and-delete route, not the MoveFile route.
        return ProcessFilesInPathsWithName(pathType, subPath, fileName, "", recursive);
    }
    
    /**
     * Searches the set of paths specified by pathType, then deletes in all located paths
     * the files with the file name given, except the excluded one.
     * @param pathType: Set of files and directories to be iterated
     * @param subPath: Path to be formed over each location
     * @param fileName: File name
     * @param excluded: File name that will not be deleted
     * @param recursive: Recursion status whether to search file rescursively or not as true(yes) or false(no)
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix ProcessFilesInPathsWithName(PluginPaths pathType, String subPath, String fileName, String excluded, bool recursive)
    {
        List<String> exceptions = new List<String>();
    	// The excluded name is added even when it is null or empty, so the list is never empty
    	// here.
    	exceptions.Add(excluded);
    	return ProcessFilesExcept(pathType, subPath, fileName, exceptions, recursive);
    }

    /**
     * Searches the set of paths specified by pathType, then deletes in all located paths
     * the files with the file name given.
     * @param pathType: Set of files and directories to be iterated
     * @param subPath: Path to be formed over each location
     * @param fileName: File name
     * @param exceptions: List of file names, if found those will not be deleted (exceptions list)
     * @param recursive: Recursion status whether to search file rescursively or not as true(yes) or false(no)
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix ProcessFilesExcept(PluginPaths pathType, String subPath, String fileName, List<String> exceptions, bool recursive)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
            List<String> paths = GetPluginPaths(pathType, subPath);
            if(null != paths)
            {
                foreach(String s in paths)
                {
                    // A null or empty exceptions list takes the MoveFile route for the whole
                    // location; otherwise files are listed and deleted one by one.
                    if(null != exceptions && exceptions.Count > 0)
                    {
                        List<String> files = new List<String>();
                        // The file list is used only when the search reports success and returns
                        // at least one entry.
                        if(WelbeTix.wd_OK == EventLogger.GetMatchingFiles(out files, s, fileName, recursive) && null != files && files.Count > 0)
                        {
                            foreach(String file in files)
                            {
                                // The match against exceptions is exact and case-sensitive on
                                // both the form the search returns and its bare file name.
                                if(!exceptions.Contains(file) && !exceptions.Contains(System.IO.Path.GetFileName(file)))
                                {
                                    this.DeleteFile(file);
                                }
                            }
                        }
                    }
                    else
                    {
                        this.MoveFile(s, fileName, recursive);
                    }	            
	            }
	        }
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result;
    }
    
    /**
     * Fetches the set of paths specified by pathType and applies the file context
     * operation to each of them.
     * @param pathType: Set of paths as an enum
     * @param subPath: Path to be formed over each location
     * @param recursive: Recursion status whether to work recursively or not as true(yes) or false(no)
     * @return WelbeTix: Execution status as WelbeTix
     */
    protected WelbeTix ApplyFileOption(PluginPaths pathType, String subPath, bool recursive)
    {
        WelbeTix result = WelbeTix.wd_OK;
    	try
    	{
	        List<String> paths = GetPluginPaths(pathType, subPath);
	        if(null != paths)
	        {
	            foreach(String s in paths)
	            {
                    // Per-path failures surface as exceptions that abandon the remaining paths.
                    this.filesContext.RemoveFolder(s, recursive);	            
	            }
	        }
    	}
    	catch(Exception e)
    	{
    		FileLogger.LogException(e);
    		result = WelbeTix.aV_i;
    	}
        return result;
    }
    
    #endregion
    
    #region GENERIC
    
    /**
     * Parses the name into the specified enumeration, or its INVALID member if not defined
     * @param name: Enumeration member name
     * @return Object: Enumeration value
     */
    protected Object ParseEnum<TEnum>(String name)
    {
        // Unknown names map to the enum's INVALID member, so TEnum must define INVALID or
        // Enum.Parse throws.
        Object value = null;
    	// Enum.IsDefined is case-sensitive and throws on a null name, so a differently cased or
    	// null name never reaches the second parse.
    	if(!Enum.IsDefined(typeof(TEnum), name))
    	{
    		value = Enum.Parse(typeof(TEnum), "INVALID");
    		return value;
    	}
    	else
    	{
    		value = Enum.Parse(typeof(TEnum), name);
    	}
    	return value;
    }
    
    /**
     * Enumerated Data Type for plugin paths.
     */
    [Serializable]
    protected enum PluginPaths
{
    ALL_USERS,
    APP_DATA,
    COMMON_APPDATA,
    DOCUMENTS,
    LOCAL_APP_DATA,
    LOCAL_LOW,
    NETHOOD,
    PROFILE,
    PROGRAM_FILES,
    SYSTEM_DRIVE,
    WINDOWS_ROOT,
    WINDOWS_SYSTEM
}
    
    #endregion
}
