using System;

/// <summary>
/// The office-suite cleaner of PluginCleanupService's chain. The plugin list names no ID for it, so it
/// validates none and answers every ID as unknown, which hands it on to the next cleaner.
/// </summary>
public class OfficeCleaner : PluginBase
{
    public OfficeCleaner(Version version)
        : base(version)
    {
    }

    public OfficeCleaner(Version version, CRegM registry, CFilesM files)
        : base(version, registry, files)
    {
    }

    public override WelbeTix Validate(String plugin)
    {
        return WelbeTix.WD_E_PLUGK_CALL_FAILED;
    }

    protected override WelbeTix CheckVersion(Object value)
    {
        return null != this.pluginVersion ? WelbeTix.WD_S_PLUGK_CALL_SUCCESS : WelbeTix.WD_E_PLUGK_CALL_FAILED;
    }

    public override WelbeTix Clean(String plugin)
    {
        return WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID;
    }
}
