/* Stand-in for the Windows API functions the code imports (user32 keyboard layouts and desktop
 * window, advapi32 LogonUser, kernel32 CloseHandle, Beep, GlobalLock, GlobalUnlock), built as
 * libwinapi.so and mapped by Mono's dllmap. Keyboard layouts come from "keyboard.txt" in the
 * stand-in state folder ($PREBOOT_STUB_STATE, default $TMPDIR/preboot-stubs): "current=<KLID>"
 * (default 00000409) and "installed=<KLID>,<KLID>..." (default 00000409). LogonUser checks a
 * local account against the shadow database. Errors are Windows codes in errno, which Mono's
 * Marshal.GetLastWin32Error returns. */
#define _GNU_SOURCE
#include <crypt.h>
#include <errno.h>
#include <shadow.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static void state_path(char *path, size_t size, int make_dir)
{
    const char *dir = getenv("PREBOOT_STUB_STATE");
    char tmp[4096];
    if (dir == NULL || *dir == '\0') {
        const char *t = getenv("TMPDIR");
        snprintf(tmp, sizeof tmp, "%s/preboot-stubs", t && *t ? t : "/tmp");
        dir = tmp;
    }
    if (make_dir)
        mkdir(dir, 0777);
    snprintf(path, size, "%s/keyboard.txt", dir);
}

/* Reads "key=" from keyboard.txt into value; falls back when the file or line is missing. */
static void read_key(const char *key, char *value, size_t size, const char *fallback)
{
    char path[4200], line[1024];
    size_t n = strlen(key);
    FILE *f;
    snprintf(value, size, "%s", fallback);
    state_path(path, sizeof path, 0);
    if ((f = fopen(path, "r")) == NULL)
        return;
    while (fgets(line, sizeof line, f))
        if (strncmp(line, key, n) == 0 && line[n] == '=') {
            line[strcspn(line, "\r\n")] = '\0';
            snprintf(value, size, "%s", line + n + 1);
            break;
        }
    fclose(f);
}

/* Rewrites keyboard.txt with "current=<klid>", keeping every other line. */
static void write_current(const char *klid)
{
    char path[4200], line[1024], text[16384] = "";
    size_t len = 0;
    FILE *f;
    state_path(path, sizeof path, 1);
    if ((f = fopen(path, "r")) != NULL) {
        while (fgets(line, sizeof line, f))
            if (strncmp(line, "current=", 8) != 0 && len + strlen(line) + 1 < sizeof text)
                len += snprintf(text + len, sizeof text - len, "%s%s", line, strchr(line, '\n') ? "" : "\n");
        fclose(f);
    }
    if ((f = fopen(path, "w")) != NULL) {
        fprintf(f, "%scurrent=%s\n", text, klid);
        fclose(f);
    }
}

/* HKL of a layout: language id in the low word; the high word is the language again, or
 * 0xF000 | variant for a variant layout. */
static int64_t hkl_of(unsigned long klid)
{
    unsigned long lang = klid & 0xffff, variant = klid >> 16;
    return (int64_t)(((variant ? 0xf000 | variant : lang) << 16) | lang);
}

int GetKeyboardLayoutName(char *klid)
{
    char current[64];
    read_key("current", current, sizeof current, "00000409");
    snprintf(klid, 9, "%08lX", strtoul(current, NULL, 16));
    return 1;
}

intptr_t GetKeyboardLayout(unsigned int thread)
{
    char current[64];
    read_key("current", current, sizeof current, "00000409");
    return hkl_of(strtoul(current, NULL, 16));
}

intptr_t LoadKeyboardLayout(const char *klid, unsigned int flags)
{
    char installed[1024], name[9], *item, *rest;
    unsigned long wanted;
    if (klid == NULL || strlen(klid) != 8)
        return 0;
    wanted = strtoul(klid, NULL, 16);
    read_key("installed", installed, sizeof installed, "00000409");
    for (item = strtok_r(installed, ", ", &rest); item; item = strtok_r(NULL, ", ", &rest))
        if (strtoul(item, NULL, 16) == wanted) {
            if (flags & 1) { /* KLF_ACTIVATE */
                snprintf(name, sizeof name, "%08lX", wanted);
                write_current(name);
            }
            return hkl_of(wanted);
        }
    return 0;
}

void *GetDesktopWindow(void)
{
    return (void *)(intptr_t)1; /* a handle no window of the program has */
}

/* A local account: an empty domain, ".", or this machine's name (full or short). */
static int is_this_machine(const char *domain)
{
    char host[256];
    size_t n;
    if (domain == NULL || *domain == '\0' || strcmp(domain, ".") == 0)
        return 1;
    gethostname(host, sizeof host);
    host[sizeof host - 1] = '\0';
    n = strcspn(host, ".");
    return strcasecmp(domain, host) == 0 || (strlen(domain) == n && strncasecmp(domain, host, n) == 0);
}

int LogonUser(const char *user, const char *domain, const char *password, int type, int provider, void **token)
{
    struct spwd *sp;
    const char *hash;
    long today = (long)(time(NULL) / 86400);
    int err = 0;
    *token = NULL;
    if (!is_this_machine(domain))
        err = 1355; /* ERROR_NO_SUCH_DOMAIN: only local accounts are known here */
    else if (user == NULL || (sp = getspnam(user)) == NULL)
        err = 1326; /* ERROR_LOGON_FAILURE */
    else if ((hash = crypt(password ? password : "", sp->sp_pwdp)) == NULL || strcmp(hash, sp->sp_pwdp) != 0)
        err = 1326;
    else if (sp->sp_expire >= 0 && today >= sp->sp_expire)
        err = 1793; /* ERROR_ACCOUNT_EXPIRED */
    else if (sp->sp_lstchg == 0)
        err = 1907; /* ERROR_PASSWORD_MUST_CHANGE */
    else if (sp->sp_max >= 0 && sp->sp_lstchg > 0 && today > sp->sp_lstchg + sp->sp_max)
        err = 1330; /* ERROR_PASSWORD_EXPIRED */
    if (err) {
        errno = err;
        return 0;
    }
    *token = (void *)(intptr_t)0x10000; /* a token handle for CloseHandle */
    return 1;
}

int CloseHandle(void *handle)
{
    if (handle == NULL) {
        errno = 6; /* ERROR_INVALID_HANDLE */
        return 0;
    }
    return 1;
}

int Beep(int freq, int duration)
{
    fputc('\a', stderr);
    usleep((useconds_t)duration * 1000);
    return 1;
}

void *GlobalLock(void *mem)
{
    return mem; /* HGLOBALs here are plain pointers from Marshal.AllocHGlobal */
}

int GlobalUnlock(void *mem)
{
    return 1;
}
