using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using BrowserData.Wininet;
using BrowserData;

namespace BrowserData.IUrlHistory
{
	/// <summary>
	/// Provides methods for enumerating, adding, querying and deleting entries in the URL history list.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("AFA0DC11-C313-11d0-831A-00C04FD5AE38")]
	public interface IUrlHistoryStore
	{
		/// <summary>
		/// Adds an entry to the URL history list.
		/// </summary>
		/// <param name="lpszURL">A null-terminated buffer containing the URL to add.</param>
		/// <param name="lpszTitle">A null-terminated buffer containing the page title.</param>
		/// <param name="dwFlags">Flags that control how the entry is added.</param>
		void AddUrl([MarshalAs(UnmanagedType.LPWStr)] string lpszURL, [MarshalAs(UnmanagedType.LPWStr)] string lpszTitle, uint dwFlags);

		/// <summary>
		/// Deletes a URL from the URL history list.
		/// </summary>
		/// <param name="lpszURL">A null-terminated buffer containing the URL to be deleted.</param>
		/// <param name="dwFlags">Reserved. Set to 0.</param>
		void RemoveUrl([MarshalAs(UnmanagedType.LPWStr)] string lpszURL, uint dwFlags);

		/// <summary>
		/// Queries the URL history list.
		/// </summary>
		/// <param name="lpszUrl">A null-terminated buffer containing the URL to be queried.</param>
		/// <param name="dwFlags">Query flags.</param>
		/// <param name="lpStatUrl">Receives the information about the URL.</param>
		void GetUrlInfo([MarshalAs(UnmanagedType.LPWStr)] string lpszUrl, uint dwFlags, ref UrlStatInfo lpStatUrl);

		/// <summary>
		/// Binds to an object for the given URL.
		/// </summary>
		/// <param name="lpszUrl">A null-terminated buffer containing the URL.</param>
		/// <param name="riid">Reference for object interface.</param>
		/// <param name="ppvObj">When this method returns, contains the requested interface.</param>
		void BindUrl([MarshalAs(UnmanagedType.LPWStr)] string lpszUrl, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObj);

		/// <summary>
		/// Gets a pointer to the IEnumSTATURL enumerator object through a pointer.
		/// </summary>
		IUrlEnumerator EnumerateUrls();

		/// <summary>
		/// Adds an entry to the URL history list with additional data.
		/// </summary>
		/// <param name="lpszUrl">A null-terminated buffer containing the URL to add.</param>
		/// <param name="lpszTitle">A null-terminated buffer containing the page title.</param>
		/// <param name="dwFlags">Flags that control how the entry is added.</param>
		/// <param name="writeHistory">Whether the entry is written to the history.</param>
		/// <param name="notifyTarget">Unknown.</param>
		/// <param name="folder">Unknown.</param>
		void AddUrlWithData([MarshalAs(UnmanagedType.LPWStr)] string lpszUrl, [MarshalAs(UnmanagedType.LPWStr)] string lpszTitle, uint dwFlags, [MarshalAs(UnmanagedType.Bool)] bool writeHistory, [MarshalAs(UnmanagedType.IUnknown)] object notifyTarget, [MarshalAs(UnmanagedType.IUnknown)] object folder);

		/// <summary>
		/// Clears the URL history list.
		/// </summary>
		void ClearHistory();
	}

	/// <summary>
	/// Used to enumerate the URLs and related properties in the URL history list
	/// </summary>
	[Guid("3C374A42-BAE4-11CF-BF7D-00AA006946EE")]
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IUrlEnumerator
	{
		/// <summary>
		/// Retrieves the specified number of elements from the enumeration sequence.
		/// </summary>
		/// <param name="celt">The number of elements to retrieve.</param>
		/// <param name="rgelt">When this method returns, contains a structure with URL information.</param>
		/// <param name="pceltFetched">When this method returns, contains the number of elements retrieved.</param>
		[PreserveSig]
		uint Next(uint celt, out UrlStatInfo rgelt, out uint pceltFetched);

		/// <summary>
		/// Skips the specified number of elements in the enumeration sequence.
		/// </summary>
		/// <param name="pCelt">The number of elements to skip.</param>
		void Skip(uint pCelt);

		/// <summary>
		/// Resets the enumeration sequence to the beginning.
		/// </summary>
		void Reset();

		/// <summary>
		/// Creates a new enumeration object.
		/// </summary>
		/// <param name="ppEnum">When this method returns, contains the newly created enumeration object.</param>
		void Clone(out IUrlEnumerator ppEnum);

		/// <summary>
		/// Sets the URL and flags to use when enumerating the URL history.
		/// </summary>
		/// <param name="pwcsUrl">A null-terminated buffer containing the URL to match.</param>
		/// <param name="dwFlags">Enumeration flags.</param>
		void SetLocation([MarshalAs(UnmanagedType.LPWStr)] string pwcsUrl, uint dwFlags);
	}
}
