/*
 * Shared string values: EmptyText is "" and NullText is null, and LockGuard.CurrentStatus uses
 * both.
 */
namespace msclr
{
    internal struct Defaults
    {
        public static string EmptyText = Defaults.EmptyStrings.Empty;
        public static string NullText = null;

        public struct EmptyStrings
        {
            public static readonly string Empty = "";
        }
    }
}
