/*
 * Stand-in for the Windows SDK headers (windows.h) as far as the win32 stand-in library needs them:
 * the Win32 types, error codes and a few helpers shared by kernel32.c, user32.c, advapi32.c,
 * shell32.c, netapi32.c, wtsapi32.c and odbc.c.
 *
 * How the calls arrive here: Mono maps each DllImport library name ("kernel32.dll", "user32", ...)
 * to libwin32stub.so through the <dllmap> entries in WDBase.dll.config. Mono on Linux marshals
 * CharSet.Ansi and CharSet.Auto strings as UTF-8 (char *), CharSet.Unicode and
 * [MarshalAs(UnmanagedType.LPWStr)] as UTF-16 (WCHAR *). For a DllImport with SetLastError = true
 * Mono stores errno after the call as the value Marshal.GetLastWin32Error() returns, so these
 * functions report their Win32 error code by setting errno as the last thing they do.
 */
#ifndef WIN32_STANDIN_H
#define WIN32_STANDIN_H

#include <errno.h>
#include <stddef.h>
#include <stdint.h>

typedef int32_t BOOL;
typedef uint8_t BYTE;
typedef uint16_t WORD;
typedef uint32_t DWORD;
typedef uint32_t UINT;
typedef int32_t LONG;
typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef void *HANDLE;
typedef void *HWND;

#define TRUE 1
#define FALSE 0

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_BAD_NETPATH 53
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_LOGON_FAILURE 1326
#define ERROR_NONE_MAPPED 1332
#define ERROR_INVALID_SID 1337
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define RPC_S_SERVER_UNAVAILABLE 1722

#define S_OK ((HRESULT)0)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define HRESULT_FROM_WIN32(e) ((HRESULT)((e) <= 0 ? (uint32_t)(e) : (((uint32_t)(e) & 0xFFFF) | 0x80070000u)))

#define WIN32_EXPORT __attribute__((visibility("default")))

/* Mono reads errno as the last Win32 error of a SetLastError = true call. */
static inline void win32_set_last_error(int code) { errno = code; }

/* UTF-16 (NUL-terminated) to a malloc'd UTF-8 string; NULL in, NULL out. */
char *win32_utf16_to_utf8(const WCHAR *s);

/*
 * A Windows path as this machine spells it, malloc'd: backslashes become slashes, a drive letter
 * ("C:") is dropped, and each component that does not exist as written is matched without regard
 * to case against the names in its folder (what MONO_IOMAP=all does for the managed code).
 */
char *win32_path(const char *path);

/* This machine's name (gethostname), the name the stand-in reports as computer and domain. */
const char *win32_host_name(void);

/* TRUE when name is this machine's name: the host name or its first label, any case; "." too. */
int win32_is_local_machine(const char *name);

/* Writes one line "win32 stand-in: <text>" to stderr, in one write. */
void win32_report(const char *fmt, ...) __attribute__((format(printf, 1, 2)));

#endif
