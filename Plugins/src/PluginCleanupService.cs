/*
 * Coordinates seven cleaner objects for plugin IDs listed in an XML resource embedded in the
 * executing assembly. LoadPairs and RefreshPairInfo read that list and rebuild the cleaners with
 * version-only constructors, and LoadPairs keeps only IDs that some cleaner validates.
 * CleanSelected rebuilds the cleaners with the registry and file objects it receives. It offers
 * each selected ID to the six specialised cleaners in turn and passes it to the general one only
 * if all six report it unknown. The cleaner fields are shared state replaced on every public call,
 * so each public method builds its own set before using them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


public class PluginCleanupService
{
    /// <summary>
    /// Passed to every cleaner that Paranoid constructs.
    /// </summary>
    private readonly Version pluginVersion;

    /// <summary>
    /// These fields stay null until one of the Paranoid overloads runs, which every public method
    /// that uses them does first.
    /// </summary>
    private AdobePluginCleaner adobeCleaner = null;
    private ArchiverCleaner archiverCleaner = null;
    private OfficeCleaner officeCleaner = null;
    private ArchiveCleaner archiveCleaner = null;
    private PluginCleaner2 otherCleaner = null;
    private MediaCleaner mediaCleaner = null;
    private PluginCleaner generalCleaner = null;

    private readonly Version CURRENT_PLUGIN_VERSION = new Version(1, 0, 0, 0);

    public PluginCleanupService(Version aVersion)
    {
        if (aVersion < CURRENT_PLUGIN_VERSION)
        {
            throw new Exception("Unsupported Plugins Version.");
        }

        // Set the plugin version
        pluginVersion = aVersion;
    }

    /// <summary>
    /// Returns success unless something throws; the return codes of the individual cleaners are not
    /// gathered. A null list throws inside the try and yields the failure code, while an empty list
    /// skips the loop and returns success.
    /// </summary>
    public WelbeTix CleanSelected(System.Collections.Generic.List<CPair> aIDList, CRegM aRegMachine, CFilesM aFilesMachine, ref CStop aStopCleaning)
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;
        try
        {
            // Replaces any cleaners built by LoadPairs, so cleaning always uses fresh cleaners
            // that hold the supplied registry and file objects.
            Paranoid(aRegMachine, aFilesMachine);

            // Proceed to cleaning only if IDs were supplied
            if (aIDList.Count > 0)
            {
                foreach (CPair lPair in aIDList)
                {
                    // Selection uses an exact, case-sensitive string match against "True". A value
                    // of "true" or "1" leaves the ID unprocessed and also skips the stop check
                    // below.
                    if (lPair.v == Boolean.TrueString)
                    {
                        // Fall back to the general cleaner when no specialised cleaner knows the ID
                        if (adobeCleaner.Clean(lPair.k) == WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID &&
                            archiverCleaner.Clean(lPair.k) == WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID &&
                            officeCleaner.Clean(lPair.k) == WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID &&
                            archiveCleaner.Clean(lPair.k) == WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID &&
                            otherCleaner.Clean(lPair.k) == WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID &&
                            mediaCleaner.Clean(lPair.k) == WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID)
                        {
                            // Runs only when every specialised cleaner returned the unknown-ID
                            // code. Because && short-circuits, the first cleaner returning
                            // anything else, success or a generic failure, ends the chain and
                            // later cleaners never see the ID.
                            generalCleaner.Clean(lPair.k);
                        }
                        // The flag is checked after each selected ID, so the current ID finishes
                        // before the loop ends. A stopped run still returns success.
                        if (aStopCleaning.Flag)
                        {
                            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Plugin stopped by user request.");
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    public WelbeTix LoadPairs(out System.Collections.Generic.List<CPair> aIDList)
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;
        // Stays null if the resource cannot be read. If ReadPluginsXML returns null, the foreach
        // below throws, leaving an empty list and the failure code.
        aIDList = null;

        try
        {
            List<CPair> lXML = ReadPluginsXML();

            // Version-only cleaners are enough here because only Validate is called on them.
            Paranoid();

            // Scan things now :)
            aIDList = new List<CPair>();
            foreach (CPair lPairInfo in lXML)
            {
                if (Enabled(lPairInfo.k) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS)
                {
                    // Builds a new CPair from four fields, so the returned list holds no objects
                    // from the deserialized list.
                    CPair lPair = new CPair();
                    lPair.k = lPairInfo.k;
                    lPair.info = lPairInfo.info;
                    lPair.v = lPairInfo.v;

                    lPair.valueIsBoolString = lPairInfo.valueIsBoolString;

                    // Add the scanned pair to the list
                    aIDList.Add(lPair);
                }
            }
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Updates only info, and only for pairs whose key appears in the resource and still validates;
    /// other pairs keep their old info. With duplicate keys in the resource, the last match wins,
    /// and every comparison walks the whole resource list.
    /// </summary>
    public WelbeTix RefreshPairInfo(ref List<CPair> aIDList)
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            List<CPair> lXML = ReadPluginsXML();

            Paranoid();

            foreach (CPair lPair in aIDList)
            {
                foreach (CPair lXML_Pair in lXML)
                {
                    if (lXML_Pair.k == lPair.k && Enabled(lPair.k) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS)
                    {
                        // Pair found, add the Pair Info
                        lPair.info = lXML_Pair.info;
                    }
                }
            }
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    //// Internal Methods
    private static List<CPair> ReadPluginsXML()
    {
        List<CPair> lResult = null;

        try
        {
            // Get the embedded plugin XML file
            string lXMLFilePath = "Plugins.StaticXML.Default.xml";
            Assembly lAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Returns null when no embedded resource has this exact name.
            Stream lXMLStream = lAssembly.GetManifestResourceStream(lXMLFilePath);

            // Read the embedded XML file and parse it
            XmlTextReader lTextReader = new XmlTextReader(lXMLStream);
            // Setting the resolver to null stops the reader from fetching external DTDs or
            // entities.
            lTextReader.XmlResolver = null;
            XmlSerializer lXMLSerializer = new XmlSerializer(typeof(List<CPair>));
            // The serializer expects the default root element for List<CPair>, which is
            // ArrayOfCPair.
            lResult = (List<CPair>)lXMLSerializer.Deserialize(lTextReader);
        }
        catch (Exception lEx)
        {
            // Callers do not check for null; their foreach throws into their own catch.
            lResult = null;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    private void Paranoid()
    {
        adobeCleaner = new AdobePluginCleaner(pluginVersion);
        archiverCleaner = new ArchiverCleaner(pluginVersion);
        officeCleaner = new OfficeCleaner(pluginVersion);
        archiveCleaner = new ArchiveCleaner(pluginVersion);
        otherCleaner = new PluginCleaner2(pluginVersion);
        mediaCleaner = new MediaCleaner(pluginVersion);
        generalCleaner = new PluginCleaner(pluginVersion);
    }

    private void Paranoid(CRegM aRegMachine, CFilesM aFilesMachine)
    {
        adobeCleaner = new AdobePluginCleaner(pluginVersion, aRegMachine, aFilesMachine);
        archiverCleaner = new ArchiverCleaner(pluginVersion, aRegMachine, aFilesMachine);
        officeCleaner = new OfficeCleaner(pluginVersion, aRegMachine, aFilesMachine);
        archiveCleaner = new ArchiveCleaner(pluginVersion, aRegMachine, aFilesMachine);
        otherCleaner = new PluginCleaner2(pluginVersion, aRegMachine, aFilesMachine);
        mediaCleaner = new MediaCleaner(pluginVersion, aRegMachine, aFilesMachine);
        generalCleaner = new PluginCleaner(pluginVersion, aRegMachine, aFilesMachine);
    }

    /// <summary>
    /// Succeeds as soon as any cleaner validates the ID, and || skips the rest. Unlike
    /// CleanSelected's chain, the general cleaner is tried here on equal terms, so an ID only it
    /// accepts is still listed.
    /// </summary>
    private WelbeTix Enabled(string aClientPluginId)
    {
        WelbeTix lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;

        try
        {
            if (adobeCleaner.Validate(aClientPluginId) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS ||
                archiverCleaner.Validate(aClientPluginId) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS ||
                officeCleaner.Validate(aClientPluginId) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS ||
                archiveCleaner.Validate(aClientPluginId) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS ||
                otherCleaner.Validate(aClientPluginId) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS ||
                mediaCleaner.Validate(aClientPluginId) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS ||
                generalCleaner.Validate(aClientPluginId) == WelbeTix.WD_S_PLUGK_CALL_SUCCESS)
            {
                // One module returned as enabled
                lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;
            }
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }
}
