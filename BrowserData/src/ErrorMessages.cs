namespace BrowserData
{
    /// <summary>
    /// The messages of the browser data classes, named by key: a message is its key followed by its
    /// arguments.
    /// </summary>
    public static class ErrorMessages
    {
        public static string Get(string key, params object[] args)
        {
            return args.Length == 0 ? key : key + ": " + string.Join(", ", args);
        }

        public static string Format(string key, params object[] args)
        {
            return Get(key, args);
        }

        public static void Write(string key, params object[] args)
        {
            FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, Get(key, args), new object[0]);
        }
    }
}
