/*
 * Stand-in for user32.dll: the functions that WDBase calls.
 *   GetSystemMetrics                 answers as a plain workstation: 0 (no R2 server, no Media
 *                                    Center, no Tablet PC, not remote, not shutting down)
 *   ShutdownBlockReasonCreate/Destroy keep the reason per window and write one line naming the
 *                                    call to stderr; they block nothing
 *   ExitWindowsEx, LockWorkStation   NEVER act on the machine: one line naming the call and its
 *                                    arguments goes to stderr, and the call reports success
 */
#define _GNU_SOURCE
#include "win32.h"

#include <pthread.h>
#include <stdlib.h>
#include <string.h>

WIN32_EXPORT int GetSystemMetrics(int nIndex)
{
    (void)nIndex;
    return 0;
}

/* ---------------------------------------------------------------- shutdown block reasons */

typedef struct block_reason {
    HWND hwnd;
    char *reason; /* UTF-8 */
    struct block_reason *next;
} block_reason;

static pthread_mutex_t block_lock = PTHREAD_MUTEX_INITIALIZER;
static block_reason *block_reasons;

WIN32_EXPORT BOOL ShutdownBlockReasonCreate(HWND hWnd, const WCHAR *pwszReason)
{
    if (!hWnd) {
        win32_set_last_error(ERROR_INVALID_WINDOW_HANDLE);
        return FALSE;
    }
    if (!pwszReason) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    char *reason = win32_utf16_to_utf8(pwszReason);
    if (!reason) {
        win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
        return FALSE;
    }
    pthread_mutex_lock(&block_lock);
    block_reason *r = block_reasons;
    while (r && r->hwnd != hWnd)
        r = r->next;
    if (r) {
        free(r->reason);
        r->reason = reason;
    } else if ((r = malloc(sizeof *r)) != NULL) {
        r->hwnd = hWnd;
        r->reason = reason;
        r->next = block_reasons;
        block_reasons = r;
    } else {
        free(reason);
    }
    pthread_mutex_unlock(&block_lock);
    if (r)
        win32_report("ShutdownBlockReasonCreate(hWnd=%p, pwszReason=%s)", hWnd, r->reason);
    win32_set_last_error(r ? 0 : ERROR_NOT_ENOUGH_MEMORY);
    return r != NULL;
}

WIN32_EXPORT BOOL ShutdownBlockReasonDestroy(HWND hWnd)
{
    if (!hWnd) {
        win32_set_last_error(ERROR_INVALID_WINDOW_HANDLE);
        return FALSE;
    }
    pthread_mutex_lock(&block_lock);
    block_reason **pp = &block_reasons;
    while (*pp && (*pp)->hwnd != hWnd)
        pp = &(*pp)->next;
    if (*pp) {
        block_reason *r = *pp;
        *pp = r->next;
        free(r->reason);
        free(r);
    }
    pthread_mutex_unlock(&block_lock);
    win32_report("ShutdownBlockReasonDestroy(hWnd=%p)", hWnd);
    win32_set_last_error(0);
    return TRUE;
}

/* ---------------------------------------------------------------- power actions: report only */

WIN32_EXPORT BOOL ExitWindowsEx(UINT uFlags, DWORD dwReason)
{
    win32_report("ExitWindowsEx(uFlags=%u, dwReason=%u)", uFlags, dwReason);
    win32_set_last_error(0);
    return TRUE;
}

WIN32_EXPORT BOOL LockWorkStation(void)
{
    win32_report("LockWorkStation()");
    win32_set_last_error(0);
    return TRUE;
}
