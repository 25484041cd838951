/* Stand-in for coredll's PlaySound: no sound comes out, but every file played is added as a line
 * to state file `played` (the path with '/' for '\'), and a synchronous play takes as long as the
 * WAV file lasts. PlaySound(NULL) stops what is playing. The name arrives as UTF-8. */
#include <stdint.h>
#include <string.h>
#include <time.h>
#include "state.h"

#define SND_ASYNC 0x1
#define SND_FILENAME 0x20000

static volatile int generation;

/* Length of a RIFF/WAVE file in milliseconds (0 when it is no WAV file, -1 when it is missing). */
static long wav_ms(const char *path)
{
    unsigned char h[12], c[8], fmt[16];
    uint32_t size, rate = 0;
    long ms = 0;
    FILE *f = fopen(path, "rb");
    if (!f)
        return -1;
    if (fread(h, 1, 12, f) == 12 && !memcmp(h, "RIFF", 4) && !memcmp(h + 8, "WAVE", 4)) {
        while (fread(c, 1, 8, f) == 8) {
            memcpy(&size, c + 4, 4);
            if (!memcmp(c, "fmt ", 4) && size >= 16 && fread(fmt, 1, 16, f) == 16) {
                memcpy(&rate, fmt + 8, 4);   /* bytes per second */
                fseek(f, size - 16 + (size & 1), SEEK_CUR);
            } else if (!memcmp(c, "data", 4)) {
                ms = rate ? (long)((uint64_t)size * 1000 / rate) : 0;
                break;
            } else
                fseek(f, size + (size & 1), SEEK_CUR);
        }
    }
    fclose(f);
    return ms;
}

int PlaySound(const char *sound, void *module, unsigned flags)
{
    char path[4096];
    char *p;
    long ms;
    int mine;
    FILE *log;
    struct timespec step = { 0, 10000000 };
    mine = ++generation;
    if (!sound)
        return 1;
    if (!(flags & SND_FILENAME))
        return 0;
    snprintf(path, sizeof path, "%s", sound);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    ms = wav_ms(path);
    if (ms < 0)
        return 0;
    log = state_open("played", "a");
    if (log) {
        fprintf(log, "%s\n", path);
        fclose(log);
    }
    if (!(flags & SND_ASYNC))
        for (; ms > 0 && mine == generation; ms -= 10)
            nanosleep(&step, NULL);
    return 1;
}
