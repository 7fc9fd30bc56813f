using System;
using System.Runtime.InteropServices;
using BrowserData;

namespace BrowserData.Wininet
{
	/// <summary>
	/// 结构体，缓存条目信息。
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/en-us/windows/win32/api/wininet/ns-wininet-internet_cache_entry_infoa
	/// </remarks>
	public struct CacheEntry // INTERNET_CACHE_ENTRY_INFO
	{
		/// <summary>
		/// 指定该结构的大小
		/// </summary>
		public uint Size; // dwStructSize
		/// <summary>
		/// 指向源 URL。
		/// </summary>
		public string SourceUrl;
		/// <summary>
		/// 指向本地文件系统提供的文件名（如果存在）。
		/// </summary>
		public string LocalFileName;
		/// <summary>
		/// 缓存条目类型。
		/// </summary>
		public uint CacheEntryType;
		/// <summary>
		/// 使用次数。
		/// </summary>
		public uint UseCount;
		/// <summary>
		/// 命中次数。
		/// </summary>
		public uint HitCount;
		/// <summary>
		/// 文件大小的低32位。
		/// </summary>
		public uint SizeLow;
		/// <summary>
		/// 文件大小的高32位。
		/// </summary>
		public uint SizeHigh;
		/// <summary>
		/// 用于下载的最后修改时间的FILETIME结构。
		/// </summary>
		public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
		/// <summary>
		/// 过期时间的FILETIME结构。
		/// </summary>
		public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
		/// <summary>
		/// 上次被访问的FILETIME结构。
		/// </summary>
		public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
		/// <summary>
		/// 上次同步的FILETIME结构。
		/// </summary>
		public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
		/// <summary>
		/// 指向HTTP标头信息的指针。
		/// </summary>
		public IntPtr HeaderInfo;
		/// <summary>
		/// 标头信息的大小。
		/// </summary>
		public uint HeaderSize;
		/// <summary>
		/// 文件扩展名。
		/// </summary>
		public string FileExtension;
		/// <summary>
		/// 豁免时间差。
		/// </summary>
		public uint ExemptDelta; // EXEMPT_DELTA
	}
}
