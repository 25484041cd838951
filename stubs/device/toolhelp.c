/* Stand-in for toolhelp.dll and coredll's process calls: the process list is the real one from
 * /proc, a process that Mono runs listed under the name of the .exe it runs (GAlarmScreen.exe), and
 * TerminateProcess really ends the process. A process handle is its pid. */
#include <ctype.h>
#include <dirent.h>
#include <signal.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "state.h"

#define ENTRY_SIZE 564
#define EXE_OFFSET 36
#define MAX_PATH 260

typedef struct { int count, next; int *pids; char (*names)[MAX_PATH]; } snapshot;

static int ends_with_exe(const char *s)
{
    size_t n = strlen(s);
    return n > 4 && strcasecmp(s + n - 4, ".exe") == 0;
}

/* The bare name of what the process runs: the .exe argument for Mono, else argv[0]. */
static void process_name(int pid, char *name)
{
    char path[64], cmd[4096];
    size_t len, i;
    FILE *f;
    const char *pick = NULL;
    name[0] = 0;
    snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
    f = fopen(path, "r");
    if (!f)
        return;
    len = fread(cmd, 1, sizeof cmd - 1, f);
    fclose(f);
    cmd[len] = 0;
    for (i = 0; i < len; i += strlen(cmd + i) + 1)
        if (ends_with_exe(cmd + i)) { pick = cmd + i; break; }
    if (!pick)
        pick = cmd;
    if (strrchr(pick, '/'))
        pick = strrchr(pick, '/') + 1;
    if (strrchr(pick, '\\'))
        pick = strrchr(pick, '\\') + 1;
    snprintf(name, MAX_PATH, "%s", pick);
}

void *CreateToolhelp32Snapshot(unsigned flags, unsigned pid)
{
    snapshot *s = calloc(1, sizeof *s);
    DIR *d = opendir("/proc");
    struct dirent *e;
    int cap = 0;
    while (d && (e = readdir(d))) {
        if (!isdigit((unsigned char)e->d_name[0]))
            continue;
        if (s->count == cap) {
            cap = cap ? cap * 2 : 256;
            s->pids = realloc(s->pids, cap * sizeof *s->pids);
            s->names = realloc(s->names, cap * sizeof *s->names);
        }
        s->pids[s->count] = atoi(e->d_name);
        process_name(s->pids[s->count], s->names[s->count]);
        if (s->names[s->count][0])
            s->count++;
    }
    if (d)
        closedir(d);
    return s;
}

static int fill(snapshot *s, unsigned char *pe)
{
    int i;
    if (!s || s->next >= s->count)
        return 0;
    memset(pe + 4, 0, ENTRY_SIZE - 4);
    memcpy(pe + 8, &s->pids[s->next], 4);
    for (i = 0; s->names[s->next][i] && i < MAX_PATH - 1; i++)
        pe[EXE_OFFSET + 2 * i] = (unsigned char)s->names[s->next][i];
    s->next++;
    return 1;
}

int Process32First(snapshot *s, unsigned char *pe)
{
    if (s)
        s->next = 0;
    return fill(s, pe);
}

int Process32Next(snapshot *s, unsigned char *pe) { return fill(s, pe); }

int CloseToolhelp32Snapshot(snapshot *s)
{
    if (s) { free(s->pids); free(s->names); free(s); }
    return 1;
}

intptr_t OpenProcess(unsigned flags, int inherit, unsigned pid) { return pid; }

int GetExitCodeProcess(intptr_t h, intptr_t *code)
{
    char path[64];
    struct stat st;
    snprintf(path, sizeof path, "/proc/%d", (int)h);
    *code = stat(path, &st) == 0 ? 259 /* STILL_ACTIVE */ : 0;
    return 1;
}

int TerminateProcess(intptr_t h, intptr_t code) { return kill((int)h, SIGKILL) == 0; }

int CloseHandle(intptr_t h) { return 1; }
