/*
 * Stand-in for the parts of the Windows runtime that the other stand-in files share: string
 * conversion between UTF-16 and UTF-8, Windows path spelling (as MONO_IOMAP=all reads it), the
 * computer name, and the stderr report that the power actions write instead of acting.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <dirent.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

char *win32_utf16_to_utf8(const WCHAR *s)
{
    if (!s)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    if (!out)
        return NULL;
    size_t o = 0;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD;
        }
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

/* Appends component comp (len bytes) to the path in out, matching its case to an existing name. */
static void append_component(char *out, size_t *olen, const char *comp, size_t len, int *matching)
{
    size_t base = *olen;
    if (base > 0 && out[base - 1] != '/')
        out[base++] = '/';
    memcpy(out + base, comp, len);
    out[base + len] = 0;
    *olen = base + len;
    if (!*matching)
        return;
    struct stat st;
    if (lstat(out, &st) == 0)
        return;
    /* Not there as written: look for the same name in another case. */
    char *dir = strndup(out, base);
    if (!dir)
        return;
    DIR *d = opendir(base == 0 ? "." : dir);
    free(dir);
    if (!d) {
        *matching = 0;
        return;
    }
    struct dirent *e;
    int found = 0;
    while ((e = readdir(d)) != NULL) {
        if (strlen(e->d_name) == len && strncasecmp(e->d_name, comp, len) == 0) {
            memcpy(out + base, e->d_name, len);
            found = 1;
            break;
        }
    }
    closedir(d);
    if (!found)
        *matching = 0; /* the rest is new: keep it as written */
}

char *win32_path(const char *path)
{
    if (!path)
        return NULL;
    char *p = strdup(path);
    if (!p)
        return NULL;
    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    const char *s = p;
    if (((s[0] >= 'A' && s[0] <= 'Z') || (s[0] >= 'a' && s[0] <= 'z')) && s[1] == ':')
        s += 2;
    size_t cap = strlen(s) + 2;
    char *out = malloc(cap);
    if (!out) {
        free(p);
        return NULL;
    }
    size_t olen = 0;
    if (*s == '/')
        out[olen++] = '/';
    out[olen] = 0;
    int matching = 1;
    while (*s) {
        while (*s == '/')
            s++;
        if (!*s)
            break;
        const char *end = strchr(s, '/');
        size_t len = end ? (size_t)(end - s) : strlen(s);
        append_component(out, &olen, s, len, &matching);
        s += len;
    }
    if (olen == 0) {
        out[olen++] = '.';
        out[olen] = 0;
    }
    free(p);
    return out;
}

const char *win32_host_name(void)
{
    static char name[256];
    if (!name[0]) {
        char buf[256];
        if (gethostname(buf, sizeof buf) != 0 || !buf[0])
            strcpy(buf, "localhost");
        buf[sizeof buf - 1] = 0;
        memcpy(name, buf, sizeof name);
    }
    return name;
}

int win32_is_local_machine(const char *name)
{
    if (!name)
        return FALSE;
    while (*name == '\\')
        name++;
    if (!*name || strcmp(name, ".") == 0)
        return TRUE;
    const char *host = win32_host_name();
    if (strcasecmp(name, host) == 0)
        return TRUE;
    const char *dot = strchr(host, '.');
    if (dot && strlen(name) == (size_t)(dot - host) && strncasecmp(name, host, dot - host) == 0)
        return TRUE;
    return FALSE;
}

void win32_report(const char *fmt, ...)
{
    char line[2048];
    int n = snprintf(line, sizeof line, "win32 stand-in: ");
    va_list ap;
    va_start(ap, fmt);
    n += vsnprintf(line + n, sizeof line - n - 1, fmt, ap);
    va_end(ap);
    if (n > (int)sizeof line - 2)
        n = (int)sizeof line - 2;
    line[n++] = '\n';
    ssize_t w = write(2, line, n);
    (void)w;
}
