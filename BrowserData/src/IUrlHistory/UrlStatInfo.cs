using System.Runtime.InteropServices;

namespace BrowserData.IUrlHistory
{
    /// <summary>
    /// STATURLのマーシャリング
    /// </summary>
    public struct UrlStatInfo
    {
        /// <summary>構造体サイズを保持</summary>
        public static uint StructSize = (uint)Marshal.SizeOf(typeof(UrlStatInfo));
        /// <summary>Specifies the size, in bytes, of this structure. The caller must set this member.</summary>
        public uint Size;
        /// <summary>Specifies a null-terminated string that contains the URL of the STATURL.</summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Url;
        /// <summary>Specifies a null-terminated string that contains the name of the STATURL.</summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Title;
        /// <summary>Specifies a FILETIME structure that contains the time the STATURL was last visited.</summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME LastVisited;
        /// <summary>
        /// Fields follow STATURL's order, and a struct defaults to sequential layout, so moving or
        /// inserting a field breaks marshalling. Size should be set to StructSize, which is
        /// computed once from that layout.
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME LastUpdated;
        public System.Runtime.InteropServices.ComTypes.FILETIME Expires;
        /// <summary>Specifies a value that indicates whether the URL has been visited.</summary>
        public uint Flags;
    }
}
