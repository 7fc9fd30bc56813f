/*
 * Wraps three groups of Win32 calls. NativeFileWriter moves a whole file into or out of a byte
 * array through a memory-mapped view: it opens the file, creates a mapping, maps a view and then
 * releases them in reverse order, logging failures through FileHelper.Exception instead of
 * throwing. UrlCacheManager walks the WinInet URL cache with FindFirstUrlCacheEntry and
 * FindNextUrlCacheEntry, growing a native buffer whenever a call reports that it is too small, and
 * ClearCache deletes what that walk returns. ShellNotifier tells the shell that a folder's
 * contents changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;


// ReSharper disable once CheckNamespace
namespace BrowserData.Kernel32
{
    /// <summary>
    /// メモリマップトファイル
    /// </summary>
    public class NativeFileWriter
    {

        /// <summary>
        /// These share flags are passed to CreateFile so that other handles can keep the file open
        /// for reading and writing while it is mapped here.
        /// </summary>
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint FILE_SHARE_DELETE = 0x00000004;

        private const uint FILE_FLAG_RANDOM_ACCESS = 0x10000000;

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// OPEN_ALWAYS opens an existing file or creates an empty one, so a missing path does not
        /// make CreateFile fail.
        /// </summary>
        private const uint OPEN_ALWAYS = 0x00000004;

        /// <summary>
        /// CreateFile signals failure with a handle whose value is -1, not zero. The callers
        /// compare through ToInt64, so the test holds in both 32-bit and 64-bit processes.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Builds the name for the mapping object. Backslashes are not allowed in such names beyond
        /// a namespace prefix, so each one becomes an underscore. A random suffix from 0 to 999 is
        /// appended so that overlapping calls on the same path usually get different names; for
        /// example, C:\data\x.bin may become C:_data_x.bin_417.
        /// </summary>
        private static string CreateMappedName(string fileName)
        {
            var r = new Random();
            return fileName.Replace('\\', '_') + "_" + r.Next(0, 1000);
        }
        /// <summary>
        /// 指定したバイナリを指定したパスのファイルにメモリマップトファイルとして書き込む
        /// </summary>
        /// <param name="fileName">ファイルパス</param>
        /// <param name="bytes">バイナリ</param>
        /// <returns>成否</returns>
        public static bool WriteMapped(string fileName, byte[] bytes)
        {
            // Overwrites the start of an existing file in place and never changes its length,
            // because a mapping of zero maximum size spans exactly the current file. The method
            // returns true only when all the bytes were copied; every failure is logged and gives
            // false.
            var result = false;
            var rHnd =
                CreateFile(fileName, GENERIC_WRITE|GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE,
                    IntPtr.Zero, OPEN_ALWAYS, FILE_FLAG_RANDOM_ACCESS, IntPtr.Zero);
            if (rHnd.ToInt64() == INVALID_HANDLE_VALUE)
            {
                FileHelper.Exception("CreateFile error",new Win32Exception());
                return false;
                
            }
            // A zero result means no mapping was made; the file handle is still closed below.
            var mappedHandle = CreateFileMapping(rHnd, IntPtr.Zero, 0x04, 0, 0, CreateMappedName(fileName));
            if (mappedHandle == IntPtr.Zero)
            {
                FileHelper.Exception("CreateFileMapping error",new Win32Exception());
            }
            else
            {
                var entryPoint = MapViewOfFileEx(mappedHandle, 0x02, 0, 0, 0, IntPtr.Zero);
                if (entryPoint == IntPtr.Zero)
                {
                    FileHelper.Exception("MapViewOfFileEx error",new Win32Exception());
                }
                else
                {
                    try
                    {
                        // GetFileSize is called without a high-part pointer, so only the low 32
                        // bits of the size are compared. For example, a 120-byte array and a
                        // 100-byte file fail here, the failure is logged, and the file is left
                        // untouched. An 80-byte array overwrites bytes 0 to 79 and leaves bytes 80
                        // to 99 as they were.
                        if (bytes.Length > (uint)GetFileSize(rHnd, IntPtr.Zero))
                            throw new ArgumentException("bytes is larger than the file", "bytes");
                        Marshal.Copy(bytes, 0, entryPoint, bytes.Length);
                        result = true;
                    }
                    catch (Exception e)
                    {
                        FileHelper.Exception(e);
                    }

                    // A flush length of zero writes back the whole view before it is unmapped. The
                    // flush runs whether or not the copy succeeded.
                    FlushViewOfFile(entryPoint, 0);
                    UnmapViewOfFile(entryPoint);
                }
                CloseHandle(mappedHandle);
            }
            CloseHandle(rHnd);
            return result;
        }


        /// <summary>
        /// 指定したパスからメモリマップトファイルとして読みだす
        /// </summary>
        /// <param name="fileName">ファイルパス</param>
        /// <returns>バイナリ</returns>
        public static byte[] ReadMapped(string fileName)
        {
            // Returns the file's whole content as a new array, or null when opening, mapping or
            // copying fails; each failure is logged through FileHelper.Exception.
            byte[] result = null;
            var rHnd =
                CreateFile(fileName, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE,
                    IntPtr.Zero, OPEN_ALWAYS, FILE_FLAG_RANDOM_ACCESS, IntPtr.Zero);
            if (rHnd.ToInt64() == INVALID_HANDLE_VALUE)
            {
                FileHelper.Exception("CreateFile error", new Win32Exception());
                return null;

            }
            // The size is read before mapping and fixes the array length; only its low 32 bits are
            // used, as an int.
            var fileSize = GetFileSize(rHnd, IntPtr.Zero);
            // A mapping of zero maximum size takes the file's current size, and the system refuses
            // to map an empty file. A zero-length file, including one that OPEN_ALWAYS has just
            // created, therefore fails here and the method returns null.
            var mappedHandle = CreateFileMapping(rHnd, IntPtr.Zero, 0x02, 0, 0, CreateMappedName(fileName));
            if (mappedHandle == IntPtr.Zero)
            {
                FileHelper.Exception("CreateFileMapping error", new Win32Exception());
            }
            else
            {
                var entryPoint = MapViewOfFileEx(mappedHandle, 0x04, 0, 0, 0, IntPtr.Zero);
                if (entryPoint == IntPtr.Zero)
                {
                    FileHelper.Exception("MapViewOfFileEx error", new Win32Exception());
                }
                else
                {
                    try
                    {
                        result = new byte[fileSize];
                        Marshal.Copy(entryPoint, result, 0, fileSize);
                    }
                    catch (Exception e)
                    {
                        FileHelper.Exception(e);
                    }
                    UnmapViewOfFile(entryPoint);
                }
                CloseHandle(mappedHandle);
            }
            CloseHandle(rHnd);
            return result;
        }


        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(
            string filename,
            uint fileaccess,
            uint fileshare,
            IntPtr securityattributes_DoNotUseNULL,
            uint creationdisposition,
            uint flags,
            IntPtr templatefile_DoNotUseNULL
            );

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern int GetFileSize(
            IntPtr fileHandle,
            IntPtr size
            );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(
            IntPtr m_hFile,
            IntPtr lpAttributes,
            uint flProtect,
            uint dwMaximumSizeHigh,
            uint dwMaximumSizeLow,
            [MarshalAs(UnmanagedType.LPTStr)] string lpName
            );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFileEx(
            IntPtr hFileMappingObject,
            uint dwDesiredAccess,
            uint dwFileOffsetHigh,
            uint dwFileOffsetLow,
            uint dwNumberOfBytesToMap,
            IntPtr lpBaseAddress
            );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(
             IntPtr hHandle
            );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushViewOfFile(
            IntPtr lpBaseAddress,
            uint dwNumberOfBytesToFlush
            );
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UnmapViewOfFile(
            IntPtr lpBaseAddress
            );
    }
}

namespace BrowserData.Wininet
{
    /// <summary>
    /// WinInetAPIを扱うクラス
    /// </summary>
    public class UrlCacheManager
    {
        #region DefinePInvokeMethod

        /// <summary>
        /// Both enumeration functions follow a two-call pattern. When given a buffer that is too
        /// small, they fail with ERROR_INSUFFICIENT_BUFFER and write the needed byte count into the
        /// ref size argument.
        /// </summary>
        [DllImport("Wininet.dll", SetLastError = true)]
        private static extern IntPtr FindFirstUrlCacheEntry(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int dwFirstCacheEntryInfoBufferSize);

        [DllImport("Wininet.dll", SetLastError = true)]
        private static extern bool FindNextUrlCacheEntry(IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo, ref int dwNextCacheEntryInfoBufferSize);

        [DllImport("Wininet.dll", SetLastError = true)]
        private static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

        [DllImport("Wininet.dll", SetLastError = true)]
        private static extern bool DeleteUrlCacheEntry(string lpszUrlName);
        #endregion
        #region WinInetConstValue

        /// <summary>
        /// These are the error codes EnumerateUrls checks: 122 asks for a larger buffer, while 18
        /// and 259 both mean the enumeration has run out.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_NO_MORE_FILES = 18;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int NORMAL_CACHE_ENTRY = 1;
        private const int STICKY_CACHE_ENTRY = 4;
        private const int EDITED_CACHE_ENTRY = 8;
        private const int TRACK_OFFLINE_CACHE_ENTRY = 0x10;
        private const int TRACK_ONLINE_CACHE_ENTRY = 0x20;
        private const int SPARSE_CACHE_ENTRY = 0x10000;
        private const int COOKIE_CACHE_ENTRY = 0x100000;
        private const int URLHISTORY_CACHE_ENTRY = 0x200000;

        #endregion

        /// <summary>
        /// キャッシュの削除
        /// </summary>
        public static bool ClearCache()
        {
            // Deletes every URL that EnumerateUrls returns with isHistory false, so cookie entries
            // are left alone. A failed delete is logged with its Win32 error and the loop goes on,
            // so the result stays true; only an exception, such as one thrown by EnumerateUrls,
            // gives false.
            try
            {
                var cacheList = EnumerateUrls(null, false);

                foreach (var url in cacheList)
                {
                    if (!DeleteUrlCacheEntry(url))
                    {
                        ErrorMessages.Write("Wininet_Delete_Cached_URL_Failed",Marshal.GetLastWin32Error(), url);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorMessages.Write("Wininet_Get_Cached_URL_Failed",err.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// キャッシュ済ファイルのリストを取得
        /// </summary>
        /// <param name="urlPattern">フィルター</param>
        /// <param name="isHistory">履歴のみを探すなら真</param>
        /// <returns></returns>
        public static string[] EnumerateUrls(string urlPattern,bool isHistory)
        {
            /* 戻り値 */
            var cacheList = new List<string>();


            /* 情報格納用構造体のサイズ定義 */
            var structSize = 0;

            // Starts as a null buffer with size zero, so the first call only reports how many
            // bytes the first entry needs.
            var filter = IntPtr.Zero;


            /* 検索 */
            var hCache = FindFirstUrlCacheEntry(urlPattern, filter, ref structSize);

            // A zero handle is the usual outcome of that probing call. The error code then decides
            // whether to retry with a buffer, return an empty result or throw.
            if (hCache == IntPtr.Zero)
            {
                var error = new Win32Exception();

                switch (error.NativeErrorCode)
                {
                    // For example, if the probe sets structSize to 600, a 600-byte buffer is
                    // allocated and the call is repeated. If that second call fails, the buffer is
                    // freed here before throwing, because otherwise AddList would be the one to
                    // free it.
                    case ERROR_INSUFFICIENT_BUFFER:
                        /* 必要なサイズで再度情報格納用構造体作成 */
                        filter = FileHelper.Alloc(structSize);
                        hCache = FindFirstUrlCacheEntry(urlPattern, filter, ref structSize);
                        if (hCache == IntPtr.Zero)
                        {
                            FileHelper.Free(filter);
                            throw new Win32Exception();
                        }
                        break;
                    case ERROR_NO_MORE_FILES:
                    case ERROR_NO_MORE_ITEMS:
                        // An empty cache, or no match for urlPattern, gives an empty array; no
                        // enumeration handle was opened, so there is nothing to close.
                        return new string[0];
                    default:
                        throw error;
                }
            }

            // AddList marshals the entry and frees the buffer, so filter must not be used after
            // this call.
            AddList(filter, cacheList, isHistory);


            // Each later entry is fetched in the same two steps: a probe without a buffer to learn
            // the size, then a call with a buffer of that size. structSize is reset each time
            // because the previous call left the last entry's size in it.
            var endEnum = false;
            while (!endEnum)
            {
                /* 次の検索 */
                structSize = 0;
                var nextFilter = IntPtr.Zero;
                var re = FindNextUrlCacheEntry(hCache, nextFilter, ref structSize);
                if (re)
                {
                    AddList(nextFilter, cacheList, isHistory);
                    continue;
                }

                var error = new Win32Exception();

                switch (error.NativeErrorCode)
                {
                    case ERROR_INSUFFICIENT_BUFFER:
                        try
                        {
                            /* 必要なサイズで再度情報格納用構造体作成 */
                            nextFilter = FileHelper.Alloc(structSize);
                        }
                        catch
                        {
                            endEnum = true;
                        }
                        // On success the entry is added, and the switch ends with the loop still
                        // running. On failure the error is logged, and enumeration stops with what
                        // has been collected so far.
                        if (FindNextUrlCacheEntry(hCache, nextFilter, ref structSize))
                        {
                            AddList(nextFilter, cacheList,isHistory);
                            break;
                        }
                        FileHelper.Exception(new Win32Exception());
                        endEnum = true;
                        break;
                    case ERROR_NO_MORE_FILES:
                    case ERROR_NO_MORE_ITEMS:
                        endEnum = true;
                        break;
                    default:
                        FileHelper.Exception(error);
                        endEnum = true;
                        break;
                }
            }
            // The enumeration handle is closed once the loop ends, whether it ran out of entries
            // or stopped on an error.
            FindCloseUrlCache(hCache);

            return cacheList.ToArray();
        }


        /// <summary>
        /// Copies the native entry into a CacheEntry and frees the native buffer at once, taking
        /// ownership of it from the caller. With isHistory true, every entry's SourceUrl is added;
        /// otherwise, entries for which FileHelper.Test matches the type against COOKIE_CACHE_ENTRY
        /// are skipped.
        /// </summary>
        private static void AddList(IntPtr entrySource, List<string> listDest, bool isHistory)
        {
            var entry = (CacheEntry)Marshal.PtrToStructure(entrySource, typeof(CacheEntry));
            FileHelper.Free(entrySource);

            if (isHistory)
            {
                listDest.Add(entry.SourceUrl);
            }
            else
            {
                if (!FileHelper.Test((int)entry.CacheEntryType, COOKIE_CACHE_ENTRY))
                    listDest.Add(entry.SourceUrl);
            }
        }

    }
}

namespace BrowserData.Shell32
{
    /// <summary>
    /// Tells the shell that a folder's contents changed, so that open views of it refresh.
    /// </summary>
    public class ShellNotifier
    {
        private const uint SHCNE_UPDATEDIR = 0x00001000;
        private const uint SHCNE_ASSOCCHANGED = 0x8000000;
        private const uint SHCNF_IDLIST = 0x0000;
        private const uint SHCNF_FLUSH = 0x1000;

        /// <summary>
        /// パスの変更を通知
        /// </summary>
        /// <param name="targetPath">ファイルパス</param>
        public static void NotifyPathChanged(string targetPath)
        {
            // The path is turned into a simple item ID list, which SHChangeNotify expects when
            // SHCNF_IDLIST is set. A zero result means no list was made, and the path is logged
            // instead.
            var pidlPtr = SHSimpleIDListFromPath(targetPath);
            if (pidlPtr != IntPtr.Zero)
            {
                // The first call reports the change for the folder. The second call, with
                // SHCNF_FLUSH and no items, does not return until pending notifications are
                // delivered. The ID list is freed only after both calls.
                SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_IDLIST, pidlPtr, IntPtr.Zero);
                SHChangeNotify(0, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
                FileHelper.Free(pidlPtr);
            }
            else
            {
                FileHelper.Exception("SHSimpleIDListFromPath error: " + targetPath);
            }
        }


        [DllImport("shell32.dll", SetLastError = true)]
        private static extern void SHChangeNotify(
            UInt32 wEventId,
            UInt32 uFlags,
            IntPtr dwItem1,
            IntPtr dwItem2
            );

        [DllImport("shell32.dll", SetLastError = true)]
        private static extern IntPtr SHSimpleIDListFromPath(
           [MarshalAs(UnmanagedType.LPWStr)] string pszPath
           );
    }
}
