/*
 * Stand-in for wdsqlite3odbc.dll and wdsqlite3odbc_64.dll, the installer of the bundled SQLite3 ODBC
 * driver: the rundll32-style entry points install and uninstall (hwnd, hinst, command line,
 * nCmdShow) that OdbcInstaller calls with "[quiet]". On Windows they register the driver and the
 * "WD_SQL3 Datasource" data source that SqliteDatabase opens ("DSN=WD_SQL3 Datasource;Database=...").
 * Here the driver is Debian's libsqliteodbc (libsqlite3odbc.so) under unixODBC, and both are
 * registered through the unixODBC installer library, libodbcinst.so.2, opened with dlopen so that
 * this library builds without its headers and loads without it:
 *   install    registers the driver "WD_SQL3 ODBC Driver" in odbcinst.ini, Driver and Setup being the
 *              full path of libsqlite3odbc.so found at run time (in <dir>/odbc/ or <dir>/, <dir> being
 *              the folder of libodbcinst.so.2, else wherever the dynamic linker finds it), with
 *              UsageCount 1; then the data source "WD_SQL3 Datasource" using that driver in the
 *              system odbc.ini, or in the user's ~/.odbc.ini when the system file cannot be written
 *              (and, when odbcinst.ini cannot be written either, naming the library itself as Driver).
 *              Repeating it leaves the same single registration.
 *   uninstall  removes the data source (system and user) and the driver.
 * unixODBC's ODBCSYSINI, ODBCINSTINI and ODBCINI choose other files, as for every unixODBC program.
 * Other processes see a change at once; a process that had already looked the data source up sees
 * it only once unixODBC's in-process lookup cache expires (20 s or more).
 * Both always return to the caller: a missing unixODBC or driver, or a file that cannot be written,
 * is reported as one line on stderr. The functions are exported as wdsqlite3odbc_install and
 * wdsqlite3odbc_uninstall (the dllmap names their targets) so that no generic symbol is exported.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <dlfcn.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define DRIVER_NAME "WD_SQL3 ODBC Driver"
#define DSN_NAME "WD_SQL3 Datasource"
#define DRIVER_LIBRARY "libsqlite3odbc.so"

/* odbcinst.h */
#define ODBC_INSTALL_COMPLETE 2
#define ODBC_BOTH_DSN 0
#define ODBC_USER_DSN 1
#define ODBC_SYSTEM_DSN 2

static struct {
    int loaded;
    void *lib;
    BOOL (*InstallDriverEx)(const char *, const char *, char *, WORD, WORD *, WORD, DWORD *);
    BOOL (*RemoveDriver)(const char *, BOOL, DWORD *);
    BOOL (*WriteDSNToIni)(const char *, const char *);
    BOOL (*RemoveDSNFromIni)(const char *);
    BOOL (*WritePrivateProfileString)(const char *, const char *, const char *, const char *);
    BOOL (*SetConfigMode)(UINT);
} inst;

static pthread_mutex_t odbc_lock = PTHREAD_MUTEX_INITIALIZER;

static int load_odbcinst(void)
{
    if (inst.loaded)
        return inst.lib != NULL;
    inst.loaded = 1;
    inst.lib = dlopen("libodbcinst.so.2", RTLD_NOW);
    if (!inst.lib)
        inst.lib = dlopen("libodbcinst.so", RTLD_NOW);
    if (inst.lib) {
        *(void **)&inst.InstallDriverEx = dlsym(inst.lib, "SQLInstallDriverEx");
        *(void **)&inst.RemoveDriver = dlsym(inst.lib, "SQLRemoveDriver");
        *(void **)&inst.WriteDSNToIni = dlsym(inst.lib, "SQLWriteDSNToIni");
        *(void **)&inst.RemoveDSNFromIni = dlsym(inst.lib, "SQLRemoveDSNFromIni");
        *(void **)&inst.WritePrivateProfileString = dlsym(inst.lib, "SQLWritePrivateProfileString");
        *(void **)&inst.SetConfigMode = dlsym(inst.lib, "SQLSetConfigMode");
        if (inst.InstallDriverEx && inst.RemoveDriver && inst.WriteDSNToIni && inst.RemoveDSNFromIni &&
            inst.WritePrivateProfileString && inst.SetConfigMode)
            return TRUE;
        dlclose(inst.lib);
        inst.lib = NULL;
    }
    win32_report("wdsqlite3odbc: unixODBC's installer library libodbcinst.so.2 is missing (Debian package unixodbc); nothing registered");
    return FALSE;
}

/* The full path of libsqlite3odbc.so, or FALSE. */
static int find_driver(char *out, size_t size)
{
    Dl_info info;
    char dir[PATH_MAX], real[PATH_MAX];
    if (dladdr(*(void **)&inst.InstallDriverEx, &info) && info.dli_fname && strchr(info.dli_fname, '/') &&
        strlen(info.dli_fname) < sizeof dir) {
        strcpy(dir, info.dli_fname);
        *strrchr(dir, '/') = 0;
        /* The folder as the system spells it (/usr/lib/..., not /lib/... of a merged /usr). */
        const char *d = realpath(dir, real) ? real : dir;
        if (strlen(d) + sizeof "/odbc/" DRIVER_LIBRARY <= size) {
            sprintf(out, "%s/odbc/%s", d, DRIVER_LIBRARY);
            if (access(out, R_OK) == 0)
                return TRUE;
            sprintf(out, "%s/%s", d, DRIVER_LIBRARY);
            if (access(out, R_OK) == 0)
                return TRUE;
        }
    }
    /* Elsewhere on the library path: where the dynamic linker finds it. */
    void *h = dlopen(DRIVER_LIBRARY, RTLD_LAZY);
    if (h) {
        int found = dladdr(dlsym(h, "SQLConnect"), &info) && info.dli_fname && info.dli_fname[0] == '/';
        if (found && strlen(info.dli_fname) < size)
            strcpy(out, info.dli_fname);
        else
            found = FALSE;
        dlclose(h);
        if (found)
            return TRUE;
    }
    return FALSE;
}

/* Removes the driver's registration whatever its UsageCount (FALSE when odbcinst.ini cannot be written). */
static int remove_driver(void)
{
    DWORD count = 1;
    for (int i = 0; i < 100 && count > 0; i++)
        if (!inst.RemoveDriver(DRIVER_NAME, FALSE, &count))
            return FALSE;
    return TRUE;
}

/* Removes the data source from the system and the user odbc.ini. */
static void remove_dsn(void)
{
    inst.SetConfigMode(ODBC_SYSTEM_DSN);
    inst.RemoveDSNFromIni(DSN_NAME);
    inst.SetConfigMode(ODBC_USER_DSN);
    inst.RemoveDSNFromIni(DSN_NAME);
    inst.SetConfigMode(ODBC_BOTH_DSN);
}

static int write_dsn(UINT mode, const char *driver)
{
    inst.SetConfigMode(mode);
    int ok = inst.WriteDSNToIni(DSN_NAME, driver) &&
             inst.WritePrivateProfileString(DSN_NAME, "Description", "WD SQLite3 data source", "odbc.ini");
    inst.SetConfigMode(ODBC_BOTH_DSN);
    return ok;
}

WIN32_EXPORT void wdsqlite3odbc_install(HWND hwnd, HANDLE hinst, const char *cmdline, int show)
{
    (void)hwnd, (void)hinst, (void)cmdline, (void)show;
    pthread_mutex_lock(&odbc_lock);
    char library[PATH_MAX];
    if (!load_odbcinst()) {
    } else if (!find_driver(library, sizeof library)) {
        win32_report("wdsqlite3odbc: the SQLite3 ODBC driver " DRIVER_LIBRARY " is missing (Debian package libsqliteodbc); nothing registered");
    } else {
        /* The attributes are NUL-separated and end with an empty string. */
        char attrs[PATH_MAX * 2 + 128], path[PATH_MAX];
        int n = snprintf(attrs, sizeof attrs, "%s%cDescription=WD SQLite3 ODBC Driver%cDriver=%s%cSetup=%s%c",
                         DRIVER_NAME, 0, 0, library, 0, library, 0);
        attrs[n] = 0;
        WORD len = 0;
        DWORD count = 0;
        const char *driver = DRIVER_NAME;
        remove_dsn();
        if (!remove_driver() ||
            !inst.InstallDriverEx(attrs, NULL, path, sizeof path - 1, &len, ODBC_INSTALL_COMPLETE, &count)) {
            win32_report("wdsqlite3odbc: cannot register the driver \"" DRIVER_NAME "\" in odbcinst.ini; the data source names %s", library);
            driver = library;
        }
        if (!write_dsn(ODBC_SYSTEM_DSN, driver) && !write_dsn(ODBC_USER_DSN, driver))
            win32_report("wdsqlite3odbc: cannot write the data source \"" DSN_NAME "\" to odbc.ini");
    }
    pthread_mutex_unlock(&odbc_lock);
}

WIN32_EXPORT void wdsqlite3odbc_uninstall(HWND hwnd, HANDLE hinst, const char *cmdline, int show)
{
    (void)hwnd, (void)hinst, (void)cmdline, (void)show;
    pthread_mutex_lock(&odbc_lock);
    if (load_odbcinst()) {
        remove_dsn();
        if (!remove_driver())
            win32_report("wdsqlite3odbc: cannot remove the driver \"" DRIVER_NAME "\" from odbcinst.ini");
    }
    pthread_mutex_unlock(&odbc_lock);
}
