/* Stand-in for the phone's native DLLs: where the device state is kept (see state.h). */
#include "state.h"
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

const char *state_path(const char *name)
{
    static __thread char path[4096];
    const char *dir = getenv("DEVICE_STATE_DIR");
    char home[3500];
    if (!dir || !*dir) {
        snprintf(home, sizeof home, "%s/.device", getenv("HOME") ? getenv("HOME") : "/tmp");
        dir = home;
    }
    mkdir(dir, 0777);
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return path;
}

FILE *state_open(const char *name, const char *mode)
{
    return fopen(state_path(name), mode);
}

long state_get(const char *name, long def)
{
    FILE *f = state_open(name, "r");
    long v = def;
    if (f) {
        if (fscanf(f, "%ld", &v) != 1)
            v = def;
        fclose(f);
    }
    return v;
}

void state_set(const char *name, long value)
{
    FILE *f = state_open(name, "w");
    if (f) {
        fprintf(f, "%ld\n", value);
        fclose(f);
    }
}

void utf16_to_utf8(const unsigned short *s, char *out, size_t n)
{
    size_t o = 0;
    for (; s && *s && o + 4 < n; s++) {
        unsigned c = *s;
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
}
