/* Stand-in for coredll's notification calls (CeSetUserNotificationEx, CeGetUserNotificationHandles,
 * CeGetUserNotification, CeClearUserNotification, CeRunAppAtEvent). The notifications are kept in
 * the state file "notifications", one a line:
 *     handle <TAB> type <TAB> application <TAB> arguments <TAB> start time (local, yyyy-mm-dd hh:mm:ss)
 * so that the next process sees them and a person can read what is scheduled; the registrations of
 * CeRunAppAtEvent are kept in "run_at_event" (event <TAB> application). They are only recorded:
 * nothing starts the applications. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "state.h"

#define TABLE "notifications"
#define LINE 2048

typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;
typedef struct {
    uint32_t dwSize, dwType, dwEvent;
    uint16_t *lpszApplication, *lpszArguments;
    SYSTEMTIME stStartTime, stEndTime;
} CE_NOTIFICATION_TRIGGER;
typedef struct {
    uint32_t ActionFlags;
    uint16_t *pwszDialogTitle, *pwszDialogText, *pwszSound;
    uint32_t nMaxSound, dwReserved;
} CE_USER_NOTIFICATION;
typedef struct {
    intptr_t hNotification;
    uint32_t dwStatus;
    CE_NOTIFICATION_TRIGGER *pcent;
    CE_USER_NOTIFICATION *pceun;
} CE_NOTIFICATION_INFO_HEADER;

typedef struct { long handle; int type; char app[LINE], args[LINE]; SYSTEMTIME start; } entry;

/* Splits a table line into its fields; 0 when it is not a notification. */
static int parse(char *line, entry *e)
{
    char *f[5];
    int i, y, mo, d, h, mi, s;
    line[strcspn(line, "\r\n")] = 0;
    f[0] = line;
    for (i = 1; i < 5; i++) {
        f[i] = strchr(f[i - 1], '\t');
        if (!f[i])
            return 0;
        *f[i]++ = 0;
    }
    if (sscanf(f[4], "%d-%d-%d %d:%d:%d", &y, &mo, &d, &h, &mi, &s) != 6)
        return 0;
    memset(e, 0, sizeof *e);
    e->handle = atol(f[0]);
    e->type = atoi(f[1]);
    snprintf(e->app, LINE, "%s", f[2]);
    snprintf(e->args, LINE, "%s", f[3]);
    e->start.wYear = y; e->start.wMonth = mo; e->start.wDay = d;
    e->start.wHour = h; e->start.wMinute = mi; e->start.wSecond = s;
    return 1;
}

/* Reads the table: every entry into list (at most max), returns the count. */
static int load(entry *list, int max)
{
    char line[3 * LINE];
    int n = 0;
    FILE *f = state_open(TABLE, "r");
    if (!f)
        return 0;
    while (n < max && fgets(line, sizeof line, f))
        if (parse(line, &list[n]))
            n++;
    fclose(f);
    return n;
}

/* Writes the table back, leaving out the entry with handle skip. */
static void save(entry *list, int n, long skip)
{
    int i;
    FILE *f = state_open(TABLE, "w");
    if (!f)
        return;
    for (i = 0; i < n; i++)
        if (list[i].handle != skip)
            fprintf(f, "%ld\t%d\t%s\t%s\t%04d-%02d-%02d %02d:%02d:%02d\n", list[i].handle, list[i].type,
                    list[i].app, list[i].args, list[i].start.wYear, list[i].start.wMonth, list[i].start.wDay,
                    list[i].start.wHour, list[i].start.wMinute, list[i].start.wSecond);
    fclose(f);
}

#define MAXN 1024
static entry table[MAXN];

static size_t utf16_len(const char *s)
{
    size_t n = 0;
    for (; *s; s++)
        if ((*s & 0xC0) != 0x80)
            n++;
    return n;
}

static void utf8_to_utf16(const char *s, uint16_t *out)
{
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        if (*p < 0x80) *out++ = *p++;
        else if (*p < 0xE0 && p[1]) { *out++ = ((p[0] & 0x1F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (p[1] && p[2]) { *out++ = ((p[0] & 0x0F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else break;
    }
    *out = 0;
}

int CeGetUserNotificationHandles(intptr_t *handles, uint32_t count, uint32_t *needed)
{
    int i, n = load(table, MAXN);
    if (needed)
        *needed = n;
    if (!handles || count < (uint32_t)n)
        return 0;
    for (i = 0; i < n; i++)
        handles[i] = table[i].handle;
    return 1;
}

int CeGetUserNotification(intptr_t handle, uint32_t size, uint32_t *needed, unsigned char *buf)
{
    int i, n = load(table, MAXN);
    size_t app, args, total;
    CE_NOTIFICATION_INFO_HEADER *h;
    CE_NOTIFICATION_TRIGGER *t;
    if (needed)
        *needed = 0;
    for (i = 0; i < n && table[i].handle != handle; i++)
        ;
    if (i == n)
        return 0;
    app = (utf16_len(table[i].app) + 1) * 2;
    args = (utf16_len(table[i].args) + 1) * 2;
    total = sizeof *h + sizeof *t + app + args;
    if (needed)
        *needed = total;
    if (!buf || size < total)
        return 0;
    memset(buf, 0, total);
    h = (CE_NOTIFICATION_INFO_HEADER *)buf;
    t = (CE_NOTIFICATION_TRIGGER *)(buf + sizeof *h);
    h->hNotification = handle;
    h->pcent = t;
    t->dwSize = sizeof *t;
    t->dwType = table[i].type;
    t->lpszApplication = (uint16_t *)(buf + sizeof *h + sizeof *t);
    t->lpszArguments = (uint16_t *)(buf + sizeof *h + sizeof *t + app);
    utf8_to_utf16(table[i].app, t->lpszApplication);
    utf8_to_utf16(table[i].args, t->lpszArguments);
    t->stStartTime = t->stEndTime = table[i].start;
    return 1;
}

int CeClearUserNotification(intptr_t handle)
{
    int i, n = load(table, MAXN);
    for (i = 0; i < n && table[i].handle != handle; i++)
        ;
    if (i == n)
        return 0;
    save(table, n, handle);
    return 1;
}

/* A new notification (or the one hOld names, replaced); returns its handle, 0 on failure. */
intptr_t CeSetUserNotificationEx(intptr_t hOld, const CE_NOTIFICATION_TRIGGER *t, const CE_USER_NOTIFICATION *un)
{
    int i, n = load(table, MAXN);
    long handle = 0;
    (void)un;
    if (!t || n >= MAXN)
        return 0;
    for (i = 0; i < n && (!hOld || table[i].handle != hOld); i++)
        ;
    if (i < n) {
        handle = hOld;
    } else {
        handle = state_get("notification_handle", 0) + 1;
        state_set("notification_handle", handle);
        n++;
    }
    memset(&table[i], 0, sizeof table[i]);
    table[i].handle = handle;
    table[i].type = t->dwType;
    utf16_to_utf8(t->lpszApplication, table[i].app, LINE);
    utf16_to_utf8(t->lpszArguments, table[i].args, LINE);
    table[i].start = t->stStartTime;
    save(table, n, 0);
    return handle;
}

/* Registers app to run on the event (one registration per application and event); event 0
 * removes every registration of app. The application name arrives as UTF-8. */
int CeRunAppAtEvent(const char *app, int event)
{
    char line[LINE], keep[64][LINE], other[LINE + 16];
    int n = 0, i;
    FILE *f = state_open("run_at_event", "r");
    snprintf(other, sizeof other, "%d\t%s\n", event, app ? app : "");
    if (f) {
        while (n < 64 && fgets(line, sizeof line, f)) {
            char *tab = strchr(line, '\t');
            if (tab && strcmp(tab + 1, strchr(other, '\t') + 1) == 0 && (event == 0 || strcmp(line, other) == 0))
                continue;
            snprintf(keep[n++], LINE, "%s", line);
        }
        fclose(f);
    }
    f = state_open("run_at_event", "w");
    if (!f)
        return 0;
    for (i = 0; i < n; i++)
        fputs(keep[i], f);
    if (event != 0)
        fputs(other, f);
    fclose(f);
    return 1;
}
