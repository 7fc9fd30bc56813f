using System;

/// <summary>
/// The archive cleaner of PluginCleanupService's chain. As for OfficeCleaner, the plugin list names no
/// ID for it, so every ID is handed on to the next cleaner.
/// </summary>
public class ArchiveCleaner : OfficeCleaner
{
    public ArchiveCleaner(Version version)
        : base(version)
    {
    }

    public ArchiveCleaner(Version version, CRegM registry, CFilesM files)
        : base(version, registry, files)
    {
    }
}
