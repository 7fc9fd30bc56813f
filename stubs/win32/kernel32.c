/*
 * Stand-in for kernel32.dll: the functions that WDBase calls.
 *   GetPrivateProfileString / WritePrivateProfileString  real INI file read and write
 *   GetVersionEx                                          reports Windows 7 SP1 workstation (6.1.7601)
 *   SetThreadExecutionState                               keeps the thread's state, returns the previous one
 *   SetProcessShutdownParameters / GetProcessShutdownParameters  keep the level and flags
 *   CreateFile / GetFileSize / CreateFileMapping / MapViewOfFileEx / FlushViewOfFile /
 *   UnmapViewOfFile                                       real files mapped into memory (mmap)
 *   CloseHandle                                           closes the file and mapping handles above
 * None of these changes anything on the machine except the INI or mapped file it is asked to write.
 * Strings are UTF-8 here: the DllImports use CharSet.Ansi or CharSet.Auto, which Mono marshals as
 * UTF-8 on Linux; buffer sizes in "characters" are bytes of that buffer.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <ctype.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <fcntl.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

/* ---------------------------------------------------------------- INI files */

static pthread_mutex_t ini_lock = PTHREAD_MUTEX_INITIALIZER;

typedef struct {
    char **lines; /* without line terminators */
    size_t count, cap;
    int crlf;     /* write lines back with CR LF (new files and files that had CR LF) */
} ini_file;

static void ini_free(ini_file *f)
{
    for (size_t i = 0; i < f->count; i++)
        free(f->lines[i]);
    free(f->lines);
    f->lines = NULL;
    f->count = f->cap = 0;
}

static int ini_insert(ini_file *f, size_t at, const char *text, size_t len)
{
    if (f->count == f->cap) {
        size_t cap = f->cap ? f->cap * 2 : 32;
        char **n = realloc(f->lines, cap * sizeof *n);
        if (!n)
            return FALSE;
        f->lines = n;
        f->cap = cap;
    }
    char *line = strndup(text, len);
    if (!line)
        return FALSE;
    memmove(f->lines + at + 1, f->lines + at, (f->count - at) * sizeof *f->lines);
    f->lines[at] = line;
    f->count++;
    return TRUE;
}

static void ini_remove(ini_file *f, size_t at)
{
    free(f->lines[at]);
    memmove(f->lines + at, f->lines + at + 1, (f->count - at - 1) * sizeof *f->lines);
    f->count--;
}

/* Reads path into f. Returns 0, or the Win32 error (ERROR_FILE_NOT_FOUND when it is missing). */
static int ini_load(const char *path, ini_file *f)
{
    memset(f, 0, sizeof *f);
    f->crlf = 1;
    FILE *fp = fopen(path, "rb");
    if (!fp)
        return errno == ENOENT ? ERROR_FILE_NOT_FOUND : errno == ENOTDIR ? ERROR_PATH_NOT_FOUND : ERROR_ACCESS_DENIED;
    char *data = NULL;
    size_t len = 0, cap = 0;
    char buf[8192];
    size_t n;
    while ((n = fread(buf, 1, sizeof buf, fp)) > 0) {
        if (len + n + 1 > cap) {
            cap = (len + n + 1) * 2;
            char *d = realloc(data, cap);
            if (!d) {
                free(data);
                fclose(fp);
                return ERROR_NOT_ENOUGH_MEMORY;
            }
            data = d;
        }
        memcpy(data + len, buf, n);
        len += n;
    }
    fclose(fp);
    const char *s = data ? data : "";
    const char *end = s + len;
    if (len >= 3 && (unsigned char)s[0] == 0xEF && (unsigned char)s[1] == 0xBB && (unsigned char)s[2] == 0xBF)
        s += 3;
    int saw_crlf = 0, saw_lf = 0;
    while (s < end) {
        const char *nl = memchr(s, '\n', end - s);
        const char *e = nl ? nl : end;
        size_t l = e - s;
        if (nl) {
            if (l > 0 && s[l - 1] == '\r') {
                l--;
                saw_crlf = 1;
            } else {
                saw_lf = 1;
            }
        }
        if (!ini_insert(f, f->count, s, l)) {
            free(data);
            ini_free(f);
            return ERROR_NOT_ENOUGH_MEMORY;
        }
        s = nl ? nl + 1 : end;
    }
    free(data);
    f->crlf = saw_crlf || !saw_lf;
    return 0;
}

static int ini_save(const char *path, const ini_file *f)
{
    FILE *fp = fopen(path, "wb");
    if (!fp)
        return errno == ENOENT || errno == ENOTDIR ? ERROR_PATH_NOT_FOUND : ERROR_ACCESS_DENIED;
    const char *eol = f->crlf ? "\r\n" : "\n";
    int ok = 1;
    for (size_t i = 0; i < f->count; i++)
        if (fputs(f->lines[i], fp) < 0 || fputs(eol, fp) < 0)
            ok = 0;
    if (fclose(fp) != 0)
        ok = 0;
    return ok ? 0 : ERROR_ACCESS_DENIED;
}

/* Trimmed span [*b, *e) of s. */
static void trim_span(const char *s, const char **b, const char **e)
{
    const char *p = s, *q = s + strlen(s);
    while (p < q && isspace((unsigned char)*p))
        p++;
    while (q > p && isspace((unsigned char)q[-1]))
        q--;
    *b = p;
    *e = q;
}

static int span_equals(const char *b, const char *e, const char *name)
{
    return strlen(name) == (size_t)(e - b) && strncasecmp(b, name, e - b) == 0;
}

/* If line is a section header "[name]", sets its trimmed name span and returns TRUE. */
static int ini_section_name(const char *line, const char **b, const char **e)
{
    const char *p, *q;
    trim_span(line, &p, &q);
    if (p >= q || *p != '[')
        return FALSE;
    const char *close = memchr(p, ']', q - p);
    if (!close)
        close = q;
    p++;
    while (p < close && isspace((unsigned char)*p))
        p++;
    while (close > p && isspace((unsigned char)close[-1]))
        close--;
    *b = p;
    *e = close;
    return TRUE;
}

static int ini_is_comment(const char *line)
{
    const char *p, *q;
    trim_span(line, &p, &q);
    return p < q && *p == ';';
}

/* Key span of a "key=value" line (whole trimmed line when there is no '='); FALSE for blanks. */
static int ini_key_name(const char *line, const char **b, const char **e, const char **value)
{
    const char *eq = strchr(line, '=');
    const char *p = line, *q = eq ? eq : line + strlen(line);
    while (p < q && isspace((unsigned char)*p))
        p++;
    while (q > p && isspace((unsigned char)q[-1]))
        q--;
    if (p >= q && !eq)
        return FALSE;
    *b = p;
    *e = q;
    *value = eq ? eq + 1 : line + strlen(line);
    return TRUE;
}

/* Index of the header line of section, or -1. */
static long ini_find_section(const ini_file *f, const char *section)
{
    for (size_t i = 0; i < f->count; i++) {
        const char *b, *e;
        if (ini_section_name(f->lines[i], &b, &e) && span_equals(b, e, section))
            return (long)i;
    }
    return -1;
}

/* End (exclusive) of the section whose header is at line hdr. */
static size_t ini_section_end(const ini_file *f, size_t hdr)
{
    size_t i = hdr + 1;
    const char *b, *e;
    while (i < f->count && !ini_section_name(f->lines[i], &b, &e))
        i++;
    return i;
}

/* Index of key's line in section hdr, or -1. */
static long ini_find_key(const ini_file *f, size_t hdr, const char *key)
{
    size_t end = ini_section_end(f, hdr);
    for (size_t i = hdr + 1; i < end; i++) {
        const char *b, *e, *v;
        if (ini_is_comment(f->lines[i]))
            continue;
        if (ini_key_name(f->lines[i], &b, &e, &v) && span_equals(b, e, key))
            return (long)i;
    }
    return -1;
}

/*
 * Copies a list of NUL-terminated names into buf, ending with a second NUL, as Windows does when
 * the section or key is NULL. Returns the count copied without the final NUL; when the list does
 * not fit it is cut and nSize - 2 is returned.
 */
typedef struct {
    char *buf;
    size_t size, used;
    int truncated;
} name_list;

static void list_add(name_list *l, const char *b, const char *e)
{
    if (l->truncated || l->size < 2)
        return;
    size_t len = e - b;
    if (l->used + len + 1 > l->size - 1) {
        size_t room = l->size - 1 - l->used;
        if (room > 0) {
            memcpy(l->buf + l->used, b, room - 1);
            l->buf[l->used + room - 1] = 0;
            l->used += room;
        }
        l->truncated = 1;
        return;
    }
    memcpy(l->buf + l->used, b, len);
    l->buf[l->used + len] = 0;
    l->used += len + 1;
}

static DWORD list_end(name_list *l)
{
    if (l->size == 0)
        return 0;
    if (l->size == 1) {
        l->buf[0] = 0;
        return 0;
    }
    if (l->used == 0) {
        l->buf[0] = 0;
        l->buf[1] = 0;
        return 0;
    }
    l->buf[l->used] = 0;
    return l->truncated ? (DWORD)(l->size - 2) : (DWORD)l->used;
}

/* Copies [b, e) into buf of size bytes, cutting on a UTF-8 character boundary; returns bytes copied. */
static DWORD copy_value(char *buf, DWORD size, const char *b, const char *e)
{
    if (size == 0 || !buf)
        return 0;
    size_t len = e - b;
    if (len > size - 1) {
        len = size - 1;
        while (len > 0 && ((unsigned char)b[len] & 0xC0) == 0x80)
            len--;
    }
    memcpy(buf, b, len);
    buf[len] = 0;
    return (DWORD)len;
}

WIN32_EXPORT DWORD GetPrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpDefault,
                                           char *lpReturnedString, DWORD nSize, const char *lpFileName)
{
    if (!lpReturnedString || !lpFileName) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    char *path = win32_path(lpFileName);
    ini_file f;
    pthread_mutex_lock(&ini_lock);
    int err = path ? ini_load(path, &f) : ERROR_NOT_ENOUGH_MEMORY;
    pthread_mutex_unlock(&ini_lock);
    free(path);
    if (err)
        memset(&f, 0, sizeof f); /* a missing file reads as an empty one */

    DWORD result;
    if (!lpAppName || !lpKeyName) {
        /* Section names, or the key names of one section. */
        name_list l = {lpReturnedString, nSize, 0, 0};
        if (!lpAppName) {
            for (size_t i = 0; i < f.count; i++) {
                const char *b, *e;
                if (ini_section_name(f.lines[i], &b, &e))
                    list_add(&l, b, e);
            }
        } else {
            long hdr = ini_find_section(&f, lpAppName);
            if (hdr >= 0) {
                size_t end = ini_section_end(&f, hdr);
                for (size_t i = hdr + 1; i < end; i++) {
                    const char *b, *e, *v;
                    if (!ini_is_comment(f.lines[i]) && ini_key_name(f.lines[i], &b, &e, &v))
                        list_add(&l, b, e);
                }
            }
        }
        result = list_end(&l);
        err = (l.truncated) ? ERROR_INSUFFICIENT_BUFFER : 0;
    } else {
        const char *b = NULL, *e = NULL;
        long hdr = ini_find_section(&f, lpAppName);
        long line = hdr >= 0 ? ini_find_key(&f, hdr, lpKeyName) : -1;
        if (line >= 0) {
            const char *kb, *ke, *v;
            ini_key_name(f.lines[line], &kb, &ke, &v);
            b = v;
            e = v + strlen(v);
            while (b < e && isspace((unsigned char)*b))
                b++;
            while (e > b && isspace((unsigned char)e[-1]))
                e--;
            /* A value in matching quotes is returned without them. */
            if (e - b >= 2 && (*b == '"' || *b == '\'') && e[-1] == *b) {
                b++;
                e--;
            }
            err = 0;
        } else {
            /* The default, without its trailing blanks. */
            const char *d = lpDefault ? lpDefault : "";
            b = d;
            e = d + strlen(d);
            while (e > b && e[-1] == ' ')
                e--;
            err = ERROR_FILE_NOT_FOUND;
        }
        result = copy_value(lpReturnedString, nSize, b, e);
        if ((size_t)(e - b) > result)
            err = ERROR_INSUFFICIENT_BUFFER;
    }
    ini_free(&f);
    win32_set_last_error(err);
    return result;
}

WIN32_EXPORT BOOL WritePrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpString,
                                            const char *lpFileName)
{
    if (!lpAppName) {
        /* All NULL flushes the cache; there is none here. */
        win32_set_last_error(lpKeyName || lpString ? ERROR_INVALID_PARAMETER : 0);
        return !(lpKeyName || lpString);
    }
    if (!lpFileName) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    char *path = win32_path(lpFileName);
    if (!path) {
        win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
        return FALSE;
    }
    pthread_mutex_lock(&ini_lock);
    ini_file f;
    int err = ini_load(path, &f);
    int dirty = 0;
    if (err == ERROR_FILE_NOT_FOUND) {
        memset(&f, 0, sizeof f);
        f.crlf = 1;
        err = 0; /* created below when a value is written */
    }
    if (!err) {
        long hdr = ini_find_section(&f, lpAppName);
        if (!lpKeyName) {
            /* Delete the whole section. */
            if (hdr >= 0) {
                size_t end = ini_section_end(&f, hdr);
                while (end > (size_t)hdr)
                    ini_remove(&f, --end);
                dirty = 1;
            }
        } else if (!lpString) {
            /* Delete the key. */
            long line = hdr >= 0 ? ini_find_key(&f, hdr, lpKeyName) : -1;
            if (line >= 0) {
                ini_remove(&f, line);
                dirty = 1;
            }
        } else {
            size_t klen = strlen(lpKeyName), vlen = strlen(lpString);
            char *text = malloc(klen + vlen + 2);
            if (!text) {
                err = ERROR_NOT_ENOUGH_MEMORY;
            } else {
                memcpy(text, lpKeyName, klen);
                text[klen] = '=';
                memcpy(text + klen + 1, lpString, vlen + 1);
                if (hdr < 0) {
                    size_t slen = strlen(lpAppName);
                    char *h = malloc(slen + 3);
                    if (!h) {
                        err = ERROR_NOT_ENOUGH_MEMORY;
                    } else {
                        h[0] = '[';
                        memcpy(h + 1, lpAppName, slen);
                        h[slen + 1] = ']';
                        h[slen + 2] = 0;
                        if (!ini_insert(&f, f.count, h, slen + 2) || !ini_insert(&f, f.count, text, klen + vlen + 1))
                            err = ERROR_NOT_ENOUGH_MEMORY;
                        free(h);
                    }
                } else {
                    long line = ini_find_key(&f, hdr, lpKeyName);
                    if (line >= 0) {
                        char *old = f.lines[line];
                        f.lines[line] = text;
                        text = old;
                    } else {
                        /* After the last non-blank line of the section. */
                        size_t at = ini_section_end(&f, hdr);
                        while (at > (size_t)hdr + 1) {
                            const char *b, *e;
                            trim_span(f.lines[at - 1], &b, &e);
                            if (b < e)
                                break;
                            at--;
                        }
                        if (!ini_insert(&f, at, text, klen + vlen + 1))
                            err = ERROR_NOT_ENOUGH_MEMORY;
                    }
                }
                free(text);
                dirty = 1;
            }
        }
        if (!err && dirty)
            err = ini_save(path, &f);
    }
    ini_free(&f);
    pthread_mutex_unlock(&ini_lock);
    free(path);
    win32_set_last_error(err);
    return err == 0;
}

/* ---------------------------------------------------------------- version */

#define VER_PLATFORM_WIN32_NT 2
#define VER_NT_WORKSTATION 1
#define VER_SUITE_SINGLEUSERTS 0x0100

/*
 * OSVERSIONINFO(EX) comes in two forms, told apart by dwOSVersionInfoSize: the A form, with
 * szCSDVersion as 128 bytes (148 / 156 bytes), which is what Mono marshals for CharSet.Auto on
 * Linux, and the W form with 128 UTF-16 characters (276 / 284 bytes), as on Windows.
 */
#define OSVI_A 148
#define OSVI_EX_A 156
#define OSVI_W 276
#define OSVI_EX_W 284

WIN32_EXPORT BOOL GetVersionEx(void *lpVersionInformation)
{
    if (!lpVersionInformation) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    unsigned char *p = lpVersionInformation;
    DWORD size;
    memcpy(&size, p, 4);
    if (size != OSVI_A && size != OSVI_EX_A && size != OSVI_W && size != OSVI_EX_W) {
        win32_set_last_error(ERROR_INSUFFICIENT_BUFFER);
        return FALSE;
    }
    DWORD v[4] = {6, 1, 7601, VER_PLATFORM_WIN32_NT};
    memcpy(p + 4, v, sizeof v);
    static const char csd[] = "Service Pack 1";
    size_t off = 20;
    if (size == OSVI_A || size == OSVI_EX_A) {
        memset(p + off, 0, 128);
        memcpy(p + off, csd, sizeof csd);
        off += 128;
    } else {
        memset(p + off, 0, 256);
        for (size_t i = 0; i < sizeof csd; i++) {
            WCHAR c = (unsigned char)csd[i];
            memcpy(p + off + 2 * i, &c, 2);
        }
        off += 256;
    }
    if (size == OSVI_EX_A || size == OSVI_EX_W) {
        WORD w[3] = {1, 0, VER_SUITE_SINGLEUSERTS}; /* wServicePackMajor, wServicePackMinor, wSuiteMask */
        memcpy(p + off, w, sizeof w);
        p[off + 6] = VER_NT_WORKSTATION;           /* wProductType */
        p[off + 7] = 0;                            /* wReserved */
    }
    win32_set_last_error(0);
    return TRUE;
}

/* ---------------------------------------------------------------- power and shutdown settings */

#define ES_SYSTEM_REQUIRED 0x00000001u
#define ES_DISPLAY_REQUIRED 0x00000002u
#define ES_AWAYMODE_REQUIRED 0x00000040u
#define ES_CONTINUOUS 0x80000000u

static __thread DWORD thread_execution_state = ES_CONTINUOUS;

/* Keeps the state asked for (ES_CONTINUOUS: until changed; otherwise a one-off idle reset). */
WIN32_EXPORT DWORD SetThreadExecutionState(DWORD esFlags)
{
    if (esFlags & ~(ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED | ES_AWAYMODE_REQUIRED | ES_CONTINUOUS)) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    DWORD previous = thread_execution_state;
    if (esFlags & ES_CONTINUOUS)
        thread_execution_state = esFlags;
    win32_set_last_error(0);
    return previous;
}

#define SHUTDOWN_NORETRY 0x00000001u

static pthread_mutex_t shutdown_lock = PTHREAD_MUTEX_INITIALIZER;
static DWORD shutdown_level = 0x280; /* the default level of an application */
static DWORD shutdown_flags = 0;

WIN32_EXPORT BOOL SetProcessShutdownParameters(DWORD dwLevel, DWORD dwFlags)
{
    if (dwLevel > 0x4FF || (dwFlags & ~SHUTDOWN_NORETRY)) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    pthread_mutex_lock(&shutdown_lock);
    shutdown_level = dwLevel;
    shutdown_flags = dwFlags;
    pthread_mutex_unlock(&shutdown_lock);
    win32_set_last_error(0);
    return TRUE;
}

WIN32_EXPORT BOOL GetProcessShutdownParameters(DWORD *lpdwLevel, DWORD *lpdwFlags)
{
    if (!lpdwLevel || !lpdwFlags) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    pthread_mutex_lock(&shutdown_lock);
    *lpdwLevel = shutdown_level;
    *lpdwFlags = shutdown_flags;
    pthread_mutex_unlock(&shutdown_lock);
    win32_set_last_error(0);
    return TRUE;
}

/* ---------------------------------------------------------------- memory-mapped files */

#define GENERIC_WRITE 0x40000000u
#define FILE_MAP_WRITE 0x02u
#define PAGE_READWRITE 0x04u

/* A file or mapping handle given out here: the file's descriptor (a mapping has its own copy). */
typedef struct handle_obj {
    struct handle_obj *next;
    int fd, writable, is_mapping;
    off_t size;
} handle_obj;

/* A mapped view, so that UnmapViewOfFile and FlushViewOfFile know its length. */
typedef struct view_obj {
    struct view_obj *next;
    void *addr;
    size_t len;
} view_obj;

static pthread_mutex_t map_lock = PTHREAD_MUTEX_INITIALIZER;
static handle_obj *handles;
static view_obj *views;

static int error_of_errno(int e)
{
    return e == ENOENT ? ERROR_FILE_NOT_FOUND : e == ENOTDIR ? ERROR_PATH_NOT_FOUND
        : (e == EACCES || e == EPERM || e == EROFS || e == EISDIR) ? ERROR_ACCESS_DENIED : ERROR_INVALID_PARAMETER;
}

static HANDLE add_handle(int fd, int writable, int is_mapping, off_t size)
{
    handle_obj *h = calloc(1, sizeof *h);
    if (h == NULL) {
        close(fd);
        win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
        return NULL;
    }
    h->fd = fd; h->writable = writable; h->is_mapping = is_mapping; h->size = size;
    pthread_mutex_lock(&map_lock);
    h->next = handles; handles = h;
    pthread_mutex_unlock(&map_lock);
    win32_set_last_error(0);
    return h;
}

static handle_obj *find_handle(HANDLE hObject, int unlink_it)
{
    handle_obj **p, *h = NULL;
    pthread_mutex_lock(&map_lock);
    for (p = &handles; *p != NULL; p = &(*p)->next) {
        if (*p == hObject) {
            h = *p;
            if (unlink_it) *p = h->next;
            break;
        }
    }
    pthread_mutex_unlock(&map_lock);
    return h;
}

/* Path with Windows separators as this host names it; the disposition as open() flags. */
WIN32_EXPORT HANDLE CreateFile(const char *lpFileName, DWORD dwDesiredAccess, DWORD dwShareMode, void *lpSecurityAttributes,
                               DWORD dwCreationDisposition, DWORD dwFlagsAndAttributes, HANDLE hTemplateFile)
{
    static const int dispositions[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    char *path, *c;
    int fd, writable = (dwDesiredAccess & GENERIC_WRITE) != 0;
    (void)dwShareMode; (void)lpSecurityAttributes; (void)dwFlagsAndAttributes; (void)hTemplateFile;
    if (lpFileName == NULL || dwCreationDisposition < 1 || dwCreationDisposition > 5 || (path = strdup(lpFileName)) == NULL) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return (HANDLE)(intptr_t)-1;
    }
    for (c = path; *c; c++) if (*c == '\\') *c = '/';
    fd = open(path, (writable ? O_RDWR : O_RDONLY) | dispositions[dwCreationDisposition], 0644);
    free(path);
    if (fd < 0) {
        win32_set_last_error(error_of_errno(errno));
        return (HANDLE)(intptr_t)-1;
    }
    return add_handle(fd, writable, 0, 0);
}

WIN32_EXPORT DWORD GetFileSize(HANDLE hFile, DWORD *lpFileSizeHigh)
{
    handle_obj *h = find_handle(hFile, 0);
    struct stat st;
    if (h == NULL || h->is_mapping || fstat(h->fd, &st) != 0) {
        win32_set_last_error(ERROR_INVALID_HANDLE);
        return 0xFFFFFFFFu;
    }
    if (lpFileSizeHigh != NULL) *lpFileSizeHigh = (DWORD)((uint64_t)st.st_size >> 32);
    win32_set_last_error(0);
    return (DWORD)st.st_size;
}

/* A mapping of the whole file when no size is given; an empty file cannot be mapped, as on Windows. */
WIN32_EXPORT HANDLE CreateFileMapping(HANDLE hFile, void *lpAttributes, DWORD flProtect, DWORD dwMaximumSizeHigh,
                                      DWORD dwMaximumSizeLow, const void *lpName)
{
    handle_obj *h = find_handle(hFile, 0);
    struct stat st;
    off_t size = (off_t)(((uint64_t)dwMaximumSizeHigh << 32) | dwMaximumSizeLow);
    int fd;
    (void)lpAttributes; (void)lpName;
    if (h == NULL || h->is_mapping || fstat(h->fd, &st) != 0) {
        win32_set_last_error(ERROR_INVALID_HANDLE);
        return NULL;
    }
    if (size == 0) size = st.st_size;
    if (size == 0) {
        win32_set_last_error(1006); /* ERROR_FILE_INVALID */
        return NULL;
    }
    if (size > st.st_size && (flProtect != PAGE_READWRITE || ftruncate(h->fd, size) != 0)) {
        win32_set_last_error(ERROR_ACCESS_DENIED);
        return NULL;
    }
    if ((fd = dup(h->fd)) < 0) {
        win32_set_last_error(error_of_errno(errno));
        return NULL;
    }
    return add_handle(fd, flProtect == PAGE_READWRITE, 1, size);
}

WIN32_EXPORT void *MapViewOfFileEx(HANDLE hFileMappingObject, DWORD dwDesiredAccess, DWORD dwFileOffsetHigh,
                                   DWORD dwFileOffsetLow, DWORD dwNumberOfBytesToMap, void *lpBaseAddress)
{
    handle_obj *h = find_handle(hFileMappingObject, 0);
    off_t offset = (off_t)(((uint64_t)dwFileOffsetHigh << 32) | dwFileOffsetLow);
    int write = (dwDesiredAccess & FILE_MAP_WRITE) != 0;
    view_obj *v;
    void *addr;
    size_t len;
    if (h == NULL || !h->is_mapping || offset > h->size || (write && !h->writable)) {
        win32_set_last_error(h == NULL ? ERROR_INVALID_HANDLE : ERROR_ACCESS_DENIED);
        return NULL;
    }
    len = dwNumberOfBytesToMap ? dwNumberOfBytesToMap : (size_t)(h->size - offset);
    addr = mmap(lpBaseAddress, len, PROT_READ | (write ? PROT_WRITE : 0), MAP_SHARED, h->fd, offset);
    if (addr == MAP_FAILED || (v = calloc(1, sizeof *v)) == NULL) {
        if (addr != MAP_FAILED) munmap(addr, len);
        win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
        return NULL;
    }
    v->addr = addr; v->len = len;
    pthread_mutex_lock(&map_lock);
    v->next = views; views = v;
    pthread_mutex_unlock(&map_lock);
    win32_set_last_error(0);
    return addr;
}

static view_obj *find_view(const void *addr, int unlink_it)
{
    view_obj **p, *v = NULL;
    pthread_mutex_lock(&map_lock);
    for (p = &views; *p != NULL; p = &(*p)->next) {
        if ((*p)->addr == addr) {
            v = *p;
            if (unlink_it) *p = v->next;
            break;
        }
    }
    pthread_mutex_unlock(&map_lock);
    return v;
}

WIN32_EXPORT BOOL FlushViewOfFile(const void *lpBaseAddress, DWORD dwNumberOfBytesToFlush)
{
    view_obj *v = find_view(lpBaseAddress, 0);
    if (v == NULL || msync(v->addr, dwNumberOfBytesToFlush ? dwNumberOfBytesToFlush : v->len, MS_SYNC) != 0) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    win32_set_last_error(0);
    return TRUE;
}

WIN32_EXPORT BOOL UnmapViewOfFile(const void *lpBaseAddress)
{
    view_obj *v = find_view(lpBaseAddress, 1);
    if (v == NULL) {
        win32_set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    munmap(v->addr, v->len);
    free(v);
    win32_set_last_error(0);
    return TRUE;
}

/*
 * Closes a file or mapping handle given out above. Any other handle (LogonUser never gives one) is
 * accepted and left alone: it is never passed to close(), so no other descriptor of the process is
 * touched. NULL and INVALID_HANDLE_VALUE fail as on Windows.
 */
WIN32_EXPORT BOOL CloseHandle(HANDLE hObject)
{
    handle_obj *h;
    if (hObject == NULL || hObject == (HANDLE)(intptr_t)-1) {
        win32_set_last_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    if ((h = find_handle(hObject, 1)) != NULL) {
        close(h->fd);
        free(h);
    }
    win32_set_last_error(0);
    return TRUE;
}
