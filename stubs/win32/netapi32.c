/*
 * Stand-in for netapi32.dll: the functions that WDBase calls.
 *   NetGetJoinInformation  from the system: joined to a domain (NetSetupDomainName) when the machine
 *                          has a real NIS/domain name (getdomainname, not "(none)"), otherwise a
 *                          member of the workgroup "WORKGROUP" (NetSetupWorkgroupName)
 *   NetApiBufferFree       frees the buffer that NetGetJoinInformation gave out
 * The server name is UTF-16 (CharSet.Unicode). The name buffer is returned as UTF-8, because the
 * caller (NetworkChecker) reads it with Marshal.PtrToStringAuto, which is UTF-8 under Mono on Linux.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define NERR_Success 0

/* NETSETUP_JOIN_STATUS */
#define NetSetupUnknownStatus 0
#define NetSetupUnjoined 1
#define NetSetupWorkgroupName 2
#define NetSetupDomainName 3

WIN32_EXPORT DWORD NetGetJoinInformation(const WCHAR *lpServer, char **lpNameBuffer, int *BufferType)
{
    if (!lpNameBuffer || !BufferType) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return ERROR_INVALID_PARAMETER;
    }
    *lpNameBuffer = NULL;
    if (lpServer && *lpServer) {
        char *server = win32_utf16_to_utf8(lpServer);
        int local = server && win32_is_local_machine(server);
        free(server);
        if (!local) {
            win32_set_last_error(ERROR_BAD_NETPATH);
            return ERROR_BAD_NETPATH;
        }
    }
    char domain[256] = "";
    int joined = getdomainname(domain, sizeof domain - 1) == 0 && domain[0] && strcmp(domain, "(none)") != 0;
    char *name = strdup(joined ? domain : "WORKGROUP");
    if (!name) {
        win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    *lpNameBuffer = name;
    *BufferType = joined ? NetSetupDomainName : NetSetupWorkgroupName;
    win32_set_last_error(0);
    return NERR_Success;
}

WIN32_EXPORT DWORD NetApiBufferFree(void *Buffer)
{
    free(Buffer);
    return NERR_Success;
}
