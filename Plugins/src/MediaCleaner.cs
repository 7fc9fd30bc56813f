using System;

/// <summary>
/// The media-player cleaner of PluginCleanupService's chain. As for OfficeCleaner, the plugin list names no
/// ID for it, so every ID is handed on to the next cleaner.
/// </summary>
public class MediaCleaner : OfficeCleaner
{
    public MediaCleaner(Version version)
        : base(version)
    {
    }

    public MediaCleaner(Version version, CRegM registry, CFilesM files)
        : base(version, registry, files)
    {
    }
}
