/*
 * Stand-in for wtsapi32.dll: the function that WDBase calls.
 *   WTSLogoffSession  NEVER acts on the machine: one line naming the call and its arguments goes to
 *                     stderr, and the call reports success.
 */
#include "win32.h"

#include <stdint.h>

WIN32_EXPORT BOOL WTSLogoffSession(HANDLE hServer, DWORD SessionId, BOOL bWait)
{
    win32_report("WTSLogoffSession(hServer=0x%jx, SessionId=%d, bWait=%d)", (uintmax_t)(uintptr_t)hServer, (int)SessionId, bWait);
    win32_set_last_error(0);
    return TRUE;
}
