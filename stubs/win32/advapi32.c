/*
 * Stand-in for advapi32.dll: the functions that WDBase calls.
 *   LookupAccountName / LookupAccountSid  account lookup from this system's users (getpwnam /
 *       getpwuid). The machine has the SID S-1-5-21-a-b-c, with a, b and c the first three 32-bit
 *       words of /etc/machine-id (so it is stable); a user's SID is the machine SID followed by the
 *       RID uid + 1000, so uid 0 (root) is RID 1000 and uid 1000 is RID 2000. The computer name (the
 *       host name) resolves to the machine SID as a domain, and every local account's domain is the
 *       host name. A few well-known accounts (SYSTEM, LOCAL SERVICE, NETWORK SERVICE, Everyone,
 *       BUILTIN\Administrators, BUILTIN\Users) resolve as on Windows. Errors are set as Windows sets
 *       them: ERROR_INSUFFICIENT_BUFFER (122) with the needed sizes, ERROR_NONE_MAPPED (1332).
 *   LogonUser  cannot authenticate a Windows account here: fails with ERROR_LOGON_FAILURE (1326).
 *   InitiateSystemShutdownEx  NEVER acts on the machine: one line naming the call and its arguments
 *       goes to stderr, and the call reports success.
 *   OpenSCManager / OpenService / ControlService / DeleteService / CloseServiceHandle  the service
 *       manager is part of Windows and this machine has none: they NEVER act on the machine; each
 *       call on a service (open, stop, delete) writes one line naming it to stderr and succeeds.
 * Strings are UTF-8 (CharSet.Auto and CharSet.Ansi under Mono on Linux); counts of characters are
 * bytes of those buffers.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <ctype.h>
#include <pthread.h>
#include <pwd.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* SID_NAME_USE */
#define SidTypeUser 1
#define SidTypeGroup 2
#define SidTypeDomain 3
#define SidTypeAlias 4
#define SidTypeWellKnownGroup 5

#define RID_BASE 1000u

typedef struct {
    BYTE authority;   /* the last byte of the 6-byte identifier authority */
    BYTE count;
    DWORD sub[8];
} sid_t;

static pthread_mutex_t account_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---------------------------------------------------------------- machine SID */

static int parse_machine_id(const char *file, DWORD out[3])
{
    FILE *fp = fopen(file, "r");
    if (!fp)
        return FALSE;
    char buf[64] = {0};
    size_t n = fread(buf, 1, sizeof buf - 1, fp);
    fclose(fp);
    buf[n] = 0;
    int hex = 0;
    while (hex < 24 && isxdigit((unsigned char)buf[hex]))
        hex++;
    if (hex < 24)
        return FALSE;
    for (int i = 0; i < 3; i++) {
        char w[9];
        memcpy(w, buf + 8 * i, 8);
        w[8] = 0;
        out[i] = (DWORD)strtoul(w, NULL, 16);
    }
    return TRUE;
}

static void machine_sid(sid_t *sid)
{
    static DWORD words[3];
    static int ready;
    if (!ready) {
        if (!parse_machine_id("/etc/machine-id", words) && !parse_machine_id("/var/lib/dbus/machine-id", words)) {
            /* No machine id: derive the words from the host name (FNV-1a), still stable. */
            const char *h = win32_host_name();
            for (int i = 0; i < 3; i++) {
                uint32_t x = 2166136261u ^ (uint32_t)i;
                for (const char *c = h; *c; c++)
                    x = (x ^ (unsigned char)tolower((unsigned char)*c)) * 16777619u;
                words[i] = x;
            }
        }
        ready = 1;
    }
    sid->authority = 5;
    sid->count = 4;
    sid->sub[0] = 21;
    sid->sub[1] = words[0];
    sid->sub[2] = words[1];
    sid->sub[3] = words[2];
}

static size_t sid_length(const sid_t *sid) { return 8 + 4 * (size_t)sid->count; }

static void sid_write(const sid_t *sid, BYTE *out)
{
    out[0] = 1; /* revision */
    out[1] = sid->count;
    memset(out + 2, 0, 5);
    out[7] = sid->authority;
    for (int i = 0; i < sid->count; i++) {
        DWORD v = sid->sub[i];
        out[8 + 4 * i] = (BYTE)v;
        out[9 + 4 * i] = (BYTE)(v >> 8);
        out[10 + 4 * i] = (BYTE)(v >> 16);
        out[11 + 4 * i] = (BYTE)(v >> 24);
    }
}

static int sid_read(const BYTE *in, sid_t *sid)
{
    if (!in || in[0] != 1 || in[1] > 8 || in[2] || in[3] || in[4] || in[5] || in[6])
        return FALSE;
    sid->authority = in[7];
    sid->count = in[1];
    for (int i = 0; i < sid->count; i++)
        sid->sub[i] = in[8 + 4 * i] | (DWORD)in[9 + 4 * i] << 8 | (DWORD)in[10 + 4 * i] << 16 | (DWORD)in[11 + 4 * i] << 24;
    return TRUE;
}

static int sid_equal(const sid_t *a, const sid_t *b)
{
    return a->authority == b->authority && a->count == b->count && memcmp(a->sub, b->sub, 4 * (size_t)a->count) == 0;
}

/* ---------------------------------------------------------------- well-known accounts */

typedef struct {
    const char *domain, *name;
    BYTE authority, count;
    DWORD sub[2];
    int use;
} well_known;

static const well_known well_known_accounts[] = {
    {"NT AUTHORITY", "SYSTEM", 5, 1, {18, 0}, SidTypeWellKnownGroup},
    {"NT AUTHORITY", "LOCAL SERVICE", 5, 1, {19, 0}, SidTypeWellKnownGroup},
    {"NT AUTHORITY", "NETWORK SERVICE", 5, 1, {20, 0}, SidTypeWellKnownGroup},
    {"", "Everyone", 1, 1, {0, 0}, SidTypeWellKnownGroup},
    {"BUILTIN", "Administrators", 5, 2, {32, 544}, SidTypeAlias},
    {"BUILTIN", "Users", 5, 2, {32, 545}, SidTypeAlias},
};

static void well_known_sid(const well_known *w, sid_t *sid)
{
    sid->authority = w->authority;
    sid->count = w->count;
    memcpy(sid->sub, w->sub, sizeof w->sub);
}

/* ---------------------------------------------------------------- account resolution */

typedef struct {
    sid_t sid;
    char name[256];
    char domain[256];
    int use;
} account;

static void set_text(char *dst, const char *src)
{
    snprintf(dst, 256, "%s", src);
}

/* getpwnam, and failing that the same name in another case (Windows names ignore case). */
static int find_user(const char *name, char *found, uid_t *uid)
{
    struct passwd pw, *res = NULL;
    char buf[4096];
    if (getpwnam_r(name, &pw, buf, sizeof buf, &res) == 0 && res) {
        set_text(found, res->pw_name);
        *uid = res->pw_uid;
        return TRUE;
    }
    int ok = FALSE;
    setpwent();
    struct passwd *p;
    while ((p = getpwent()) != NULL) {
        if (strcasecmp(p->pw_name, name) == 0) {
            set_text(found, p->pw_name);
            *uid = p->pw_uid;
            ok = TRUE;
            break;
        }
    }
    endpwent();
    return ok;
}

static int account_by_name(const char *full, account *a)
{
    const char *slash = strchr(full, '\\');
    const char *name = slash ? slash + 1 : full;
    char domain[256] = "";
    if (slash) {
        size_t n = (size_t)(slash - full) < sizeof domain - 1 ? (size_t)(slash - full) : sizeof domain - 1;
        memcpy(domain, full, n);
        domain[n] = 0;
    }
    int local_domain = !slash || win32_is_local_machine(domain);
    if (!*name)
        return FALSE;

    for (size_t i = 0; i < sizeof well_known_accounts / sizeof *well_known_accounts; i++) {
        const well_known *w = &well_known_accounts[i];
        if (strcasecmp(name, w->name) == 0 && (!slash || strcasecmp(domain, w->domain) == 0)) {
            well_known_sid(w, &a->sid);
            set_text(a->name, w->name);
            set_text(a->domain, w->domain);
            a->use = w->use;
            return TRUE;
        }
    }
    if (!local_domain)
        return FALSE;
    if (win32_is_local_machine(name) && strcmp(name, ".") != 0) {
        machine_sid(&a->sid);
        set_text(a->name, win32_host_name());
        set_text(a->domain, win32_host_name());
        a->use = SidTypeDomain;
        return TRUE;
    }
    uid_t uid;
    if (find_user(name, a->name, &uid) && (uint64_t)uid + RID_BASE <= 0xFFFFFFFFu) {
        machine_sid(&a->sid);
        a->sid.sub[a->sid.count++] = (DWORD)uid + RID_BASE;
        set_text(a->domain, win32_host_name());
        a->use = SidTypeUser;
        return TRUE;
    }
    return FALSE;
}

static int account_by_sid(const sid_t *sid, account *a)
{
    for (size_t i = 0; i < sizeof well_known_accounts / sizeof *well_known_accounts; i++) {
        sid_t w;
        well_known_sid(&well_known_accounts[i], &w);
        if (sid_equal(sid, &w)) {
            a->sid = w;
            set_text(a->name, well_known_accounts[i].name);
            set_text(a->domain, well_known_accounts[i].domain);
            a->use = well_known_accounts[i].use;
            return TRUE;
        }
    }
    sid_t m;
    machine_sid(&m);
    if (sid_equal(sid, &m)) {
        a->sid = m;
        set_text(a->name, win32_host_name());
        set_text(a->domain, win32_host_name());
        a->use = SidTypeDomain;
        return TRUE;
    }
    if (sid->count == m.count + 1 && sid->authority == m.authority &&
        memcmp(sid->sub, m.sub, 4 * (size_t)m.count) == 0 && sid->sub[m.count] >= RID_BASE) {
        struct passwd pw, *res = NULL;
        char buf[4096];
        uid_t uid = (uid_t)(sid->sub[m.count] - RID_BASE);
        if (getpwuid_r(uid, &pw, buf, sizeof buf, &res) == 0 && res) {
            a->sid = *sid;
            set_text(a->name, res->pw_name);
            set_text(a->domain, win32_host_name());
            a->use = SidTypeUser;
            return TRUE;
        }
    }
    return FALSE;
}

WIN32_EXPORT BOOL LookupAccountName(const char *lpSystemName, const char *lpAccountName, void *Sid, DWORD *cbSid,
                                    char *ReferencedDomainName, DWORD *cchReferencedDomainName, int *peUse)
{
    if (!lpAccountName || !cbSid || !cchReferencedDomainName || !peUse) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    if (lpSystemName && !win32_is_local_machine(lpSystemName)) {
        win32_set_last_error(RPC_S_SERVER_UNAVAILABLE);
        return FALSE;
    }
    account a;
    pthread_mutex_lock(&account_lock);
    int found = account_by_name(lpAccountName, &a);
    pthread_mutex_unlock(&account_lock);
    if (!found) {
        win32_set_last_error(ERROR_NONE_MAPPED);
        return FALSE;
    }
    size_t need_sid = sid_length(&a.sid), need_dom = strlen(a.domain);
    if (!Sid || *cbSid < need_sid || !ReferencedDomainName || *cchReferencedDomainName <= need_dom) {
        *cbSid = (DWORD)need_sid;
        *cchReferencedDomainName = (DWORD)need_dom + 1;
        win32_set_last_error(ERROR_INSUFFICIENT_BUFFER);
        return FALSE;
    }
    sid_write(&a.sid, Sid);
    memcpy(ReferencedDomainName, a.domain, need_dom + 1);
    *cbSid = (DWORD)need_sid;
    *cchReferencedDomainName = (DWORD)need_dom;
    *peUse = a.use;
    win32_set_last_error(0);
    return TRUE;
}

WIN32_EXPORT BOOL LookupAccountSid(const char *lpSystemName, const void *Sid, char *Name, DWORD *cchName,
                                   char *ReferencedDomainName, DWORD *cchReferencedDomainName, int *peUse)
{
    if (!Sid || !cchName || !cchReferencedDomainName || !peUse) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    if (lpSystemName && !win32_is_local_machine(lpSystemName)) {
        win32_set_last_error(RPC_S_SERVER_UNAVAILABLE);
        return FALSE;
    }
    sid_t sid;
    if (!sid_read(Sid, &sid)) {
        win32_set_last_error(ERROR_INVALID_SID);
        return FALSE;
    }
    account a;
    pthread_mutex_lock(&account_lock);
    int found = account_by_sid(&sid, &a);
    pthread_mutex_unlock(&account_lock);
    if (!found) {
        win32_set_last_error(ERROR_NONE_MAPPED);
        return FALSE;
    }
    size_t need_name = strlen(a.name), need_dom = strlen(a.domain);
    if (!Name || *cchName <= need_name || !ReferencedDomainName || *cchReferencedDomainName <= need_dom) {
        *cchName = (DWORD)need_name + 1;
        *cchReferencedDomainName = (DWORD)need_dom + 1;
        win32_set_last_error(ERROR_INSUFFICIENT_BUFFER);
        return FALSE;
    }
    memcpy(Name, a.name, need_name + 1);
    memcpy(ReferencedDomainName, a.domain, need_dom + 1);
    *cchName = (DWORD)need_name;
    *cchReferencedDomainName = (DWORD)need_dom;
    *peUse = a.use;
    win32_set_last_error(0);
    return TRUE;
}

/* ---------------------------------------------------------------- logon */

WIN32_EXPORT BOOL LogonUser(const char *lpszUsername, const char *lpszDomain, const char *lpszPassword,
                            DWORD dwLogonType, DWORD dwLogonProvider, HANDLE *phToken)
{
    (void)lpszUsername;
    (void)lpszDomain;
    (void)lpszPassword;
    (void)dwLogonType;
    (void)dwLogonProvider;
    if (phToken)
        *phToken = NULL;
    win32_set_last_error(ERROR_LOGON_FAILURE);
    return FALSE;
}

/* ---------------------------------------------------------------- power action: report only */

WIN32_EXPORT BOOL InitiateSystemShutdownEx(const char *lpMachineName, const char *lpMessage, DWORD dwTimeout,
                                           BOOL bForceAppsClosed, BOOL bRebootAfterShutdown, DWORD dwReason)
{
    char machine[300], message[600];
    if (lpMachineName)
        snprintf(machine, sizeof machine, "\"%s\"", lpMachineName);
    else
        strcpy(machine, "NULL");
    if (lpMessage)
        snprintf(message, sizeof message, "\"%s\"", lpMessage);
    else
        strcpy(message, "NULL");
    win32_report("InitiateSystemShutdownEx(lpMachineName=%s, lpMessage=%s, dwTimeout=%u, bForceAppsClosed=%d, "
                 "bRebootAfterShutdown=%d, dwReason=0x%08X)",
                 machine, message, dwTimeout, bForceAppsClosed, bRebootAfterShutdown, dwReason);
    win32_set_last_error(0);
    return TRUE;
}

/* ---------------------------------------------------------------- service manager: report only */

typedef struct {
    char name[256];
} service_handle;

static service_handle scm_handle = {"(service manager)"};

WIN32_EXPORT HANDLE OpenSCManager(const char *lpMachineName, const char *lpDatabaseName, DWORD dwDesiredAccess)
{
    win32_report("OpenSCManager(lpMachineName=%s, dwDesiredAccess=0x%08X)", lpMachineName ? lpMachineName : "NULL",
                 dwDesiredAccess);
    (void)lpDatabaseName;
    win32_set_last_error(0);
    return &scm_handle;
}

WIN32_EXPORT HANDLE OpenService(HANDLE hSCManager, const char *lpServiceName, DWORD dwDesiredAccess)
{
    if (hSCManager != &scm_handle || !lpServiceName) {
        win32_set_last_error(6); /* ERROR_INVALID_HANDLE */
        return NULL;
    }
    service_handle *h = calloc(1, sizeof *h);
    if (!h) {
        win32_set_last_error(8); /* ERROR_NOT_ENOUGH_MEMORY */
        return NULL;
    }
    snprintf(h->name, sizeof h->name, "%s", lpServiceName);
    win32_report("OpenService(\"%s\", dwDesiredAccess=0x%08X)", h->name, dwDesiredAccess);
    win32_set_last_error(0);
    return h;
}

/* SERVICE_STATUS: seven DWORDs; a stopped service is reported as SERVICE_STOPPED (1). */
WIN32_EXPORT BOOL ControlService(HANDLE hService, DWORD dwControl, DWORD *lpServiceStatus)
{
    if (!hService || hService == &scm_handle) {
        win32_set_last_error(6);
        return FALSE;
    }
    win32_report("ControlService(\"%s\", dwControl=%u)", ((service_handle *)hService)->name, dwControl);
    if (lpServiceStatus) {
        memset(lpServiceStatus, 0, 7 * sizeof(DWORD));
        lpServiceStatus[0] = 0x10; /* SERVICE_WIN32_OWN_PROCESS */
        lpServiceStatus[1] = 1;
    }
    win32_set_last_error(0);
    return TRUE;
}

WIN32_EXPORT BOOL DeleteService(HANDLE hService)
{
    if (!hService || hService == &scm_handle) {
        win32_set_last_error(6);
        return FALSE;
    }
    win32_report("DeleteService(\"%s\")", ((service_handle *)hService)->name);
    win32_set_last_error(0);
    return TRUE;
}

WIN32_EXPORT BOOL CloseServiceHandle(HANDLE hSCObject)
{
    if (hSCObject && hSCObject != &scm_handle)
        free(hSCObject);
    win32_set_last_error(0);
    return hSCObject != NULL;
}
