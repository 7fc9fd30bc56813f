/// <summary>
/// Program entry point that hands the command-line arguments directly to CCleanCore.Run.
/// </summary>
class EntryLauncher
{
    static void Main(string[] args)
    {
        CCleanCore.Run(args);
    }
}
