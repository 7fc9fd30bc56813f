/*
 * Stand-in for shell32.dll: the functions that WDBase calls.
 *   SHQueryRecycleBin       the real query: the number and total size of the items in the recycle-bin
 *                           folders under the root, laid out as RecycleBinCleaner (006 cba.cs)
 *                           expects them: <root>/recycler/<SID>/, <root>/$recycle.bin/<SID>/ and
 *                           <root>/recycled/ (names matched in any case). An item is an entry of a
 *                           bin (a deleted file or folder); its size is the size of its files. The
 *                           bookkeeping entries desktop.ini, INFO2 and the $I... metadata files are
 *                           not items. A NULL or empty root queries every mounted file system.
 *   SHChangeNotify          there is no shell to notify: one line naming the call goes to stderr
 *   SHSimpleIDListFromPath  a one-item ID list holding the path, freed by the caller with
 *                           Marshal.FreeCoTaskMem (free() under Mono)
 * The root path is UTF-8 (no CharSet: Ansi, UTF-8 under Mono); SHSimpleIDListFromPath's is UTF-16
 * (LPWStr).
 */
#define _GNU_SOURCE
#include "win32.h"

#include <dirent.h>
#include <mntent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

/* SHQUERYRBINFO as Mono lays out the C# RecycleBinInfo on x86-64: int, then two 8-aligned ulongs. */
typedef struct {
    DWORD cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;

typedef struct {
    dev_t dev;
    ino_t ino;
} file_id;

typedef struct {
    int64_t size, items;
    file_id *seen; /* bin folders already counted (bind mounts show one folder more than once) */
    size_t nseen, capseen;
} rb_total;

static char *join(const char *a, const char *b)
{
    size_t la = strlen(a), lb = strlen(b);
    char *s = malloc(la + lb + 2);
    if (!s)
        return NULL;
    memcpy(s, a, la);
    size_t o = la;
    if (o == 0 || s[o - 1] != '/')
        s[o++] = '/';
    memcpy(s + o, b, lb + 1);
    return s;
}

/* Size of the files at and below path; symbolic links are not followed. */
static int64_t tree_size(const char *path)
{
    struct stat st;
    if (lstat(path, &st) != 0)
        return 0;
    if (!S_ISDIR(st.st_mode))
        return S_ISREG(st.st_mode) ? (int64_t)st.st_size : 0;
    int64_t total = 0;
    DIR *d = opendir(path);
    if (!d)
        return 0;
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0)
            continue;
        char *child = join(path, e->d_name);
        if (child) {
            total += tree_size(child);
            free(child);
        }
    }
    closedir(d);
    return total;
}

static int is_bookkeeping(const char *name)
{
    return strcasecmp(name, "desktop.ini") == 0 || strcasecmp(name, "INFO2") == 0 || strcasecmp(name, "INFO") == 0 ||
           strncasecmp(name, "$I", 2) == 0;
}

/* Counts the items of one bin folder; with per_user, its sub-folders are the bins of the users. */
static void count_bin(const char *bin, int per_user, rb_total *t)
{
    DIR *d = opendir(bin);
    if (!d)
        return;
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0 || is_bookkeeping(e->d_name))
            continue;
        char *child = join(bin, e->d_name);
        if (!child)
            continue;
        struct stat st;
        if (per_user && lstat(child, &st) == 0 && S_ISDIR(st.st_mode)) {
            count_bin(child, 0, t);
        } else {
            t->items++;
            t->size += tree_size(child);
        }
        free(child);
    }
    closedir(d);
}

static int already_seen(rb_total *t, const struct stat *st)
{
    for (size_t i = 0; i < t->nseen; i++)
        if (t->seen[i].dev == st->st_dev && t->seen[i].ino == st->st_ino)
            return TRUE;
    if (t->nseen == t->capseen) {
        size_t cap = t->capseen ? t->capseen * 2 : 16;
        file_id *n = realloc(t->seen, cap * sizeof *n);
        if (!n)
            return FALSE;
        t->seen = n;
        t->capseen = cap;
    }
    t->seen[t->nseen].dev = st->st_dev;
    t->seen[t->nseen].ino = st->st_ino;
    t->nseen++;
    return FALSE;
}

/* The bins directly under root: recycler and $recycle.bin hold a folder per user, recycled does not. */
static void query_root(const char *root, rb_total *t)
{
    DIR *d = opendir(root);
    if (!d)
        return;
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        int per_user;
        if (strcasecmp(e->d_name, "recycler") == 0 || strcasecmp(e->d_name, "$recycle.bin") == 0)
            per_user = 1;
        else if (strcasecmp(e->d_name, "recycled") == 0)
            per_user = 0;
        else
            continue;
        char *bin = join(root, e->d_name);
        if (!bin)
            continue;
        struct stat st;
        if (stat(bin, &st) == 0 && S_ISDIR(st.st_mode) && !already_seen(t, &st))
            count_bin(bin, per_user, t);
        free(bin);
    }
    closedir(d);
}

static int pseudo_fs(const char *type)
{
    static const char *const types[] = {"proc", "sysfs", "devpts", "devtmpfs", "cgroup", "cgroup2", "mqueue",
                                        "debugfs", "tracefs", "securityfs", "pstore", "bpf", "configfs",
                                        "fusectl", "binfmt_misc", "hugetlbfs", "autofs", "nsfs", "rpc_pipefs",
                                        "efivarfs", "selinuxfs", NULL};
    for (int i = 0; types[i]; i++)
        if (strcmp(type, types[i]) == 0)
            return TRUE;
    return FALSE;
}

WIN32_EXPORT HRESULT SHQueryRecycleBin(const char *pszRootPath, SHQUERYRBINFO *pSHQueryRBInfo)
{
    if (!pSHQueryRBInfo || pSHQueryRBInfo->cbSize != sizeof(SHQUERYRBINFO))
        return E_INVALIDARG;
    rb_total t = {0, 0, NULL, 0, 0};
    if (pszRootPath && *pszRootPath) {
        char *root = win32_path(pszRootPath);
        if (!root)
            return E_FAIL;
        struct stat st;
        if (stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) {
            free(root);
            return HRESULT_FROM_WIN32(ERROR_PATH_NOT_FOUND);
        }
        query_root(root, &t);
        free(root);
    } else {
        /* Every drive: every mounted file system that holds files. */
        FILE *m = setmntent("/proc/self/mounts", "r");
        if (!m) {
            query_root("/", &t);
        } else {
            struct mntent ent;
            char buf[4096];
            while (getmntent_r(m, &ent, buf, sizeof buf))
                if (!pseudo_fs(ent.mnt_type))
                    query_root(ent.mnt_dir, &t);
            endmntent(m);
        }
    }
    free(t.seen);
    pSHQueryRBInfo->i64Size = t.size;
    pSHQueryRBInfo->i64NumItems = t.items;
    return S_OK;
}

WIN32_EXPORT void SHChangeNotify(LONG wEventId, UINT uFlags, const void *dwItem1, const void *dwItem2)
{
    (void)dwItem2;
    /* An SHCNF_IDLIST item is an ID list from SHSimpleIDListFromPath: its path follows the cb. */
    char *path = (dwItem1 && (uFlags & 0xFF) == 0) ? win32_utf16_to_utf8((const WCHAR *)((const BYTE *)dwItem1 + 2)) : NULL;
    win32_report("SHChangeNotify(wEventId=0x%x, uFlags=0x%x, dwItem1=%s)", (unsigned)wEventId, uFlags, path ? path : "NULL");
    free(path);
}

/* A one-item ID list: SHITEMID { USHORT cb; BYTE abID[cb - 2]; } holding the UTF-16 path, then cb = 0. */
WIN32_EXPORT void *SHSimpleIDListFromPath(const WCHAR *pszPath)
{
    if (!pszPath || !*pszPath) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return NULL;
    }
    size_t n = 0;
    while (pszPath[n])
        n++;
    size_t bytes = (n + 1) * sizeof(WCHAR);
    if (bytes + 2 > 0xFFFF) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return NULL;
    }
    BYTE *pidl = malloc(2 + bytes + 2);
    if (!pidl) {
        win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
        return NULL;
    }
    WORD cb = (WORD)(2 + bytes);
    memcpy(pidl, &cb, 2);
    memcpy(pidl + 2, pszPath, bytes);
    memset(pidl + 2 + bytes, 0, 2);
    win32_set_last_error(0);
    return pidl;
}
