/* Stand-in for aygshell's sound calls (SndOpen, SndPlaySync, SndStop, SndClose). No sound is output:
 * a sound plays for as long as its WAV header says, any other file until SndStop. What plays is kept
 * in the state folder: sound_playing holds the file playing now (empty when none), sound_log gets a
 * line for every sound played. Paths may use backslashes. */
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "state.h"

#define E_FAIL ((int)0x80004005)

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t stopped = PTHREAD_COND_INITIALIZER;
static long stops;

static FILE *open_sound(const unsigned short *file, char *path, size_t n)
{
    char *c;
    utf16_to_utf8(file, path, n);
    for (c = path; *c; c++)
        if (*c == '\\') *c = '/';
    return fopen(path, "rb");
}

/* Seconds from a RIFF/WAVE header (data bytes / bytes per second), -1 when the file does not tell. */
static double wav_seconds(FILE *f)
{
    unsigned char h[12], chunk[8], fmt[12];
    unsigned rate = 0, size;
    if (fread(h, 1, 12, f) != 12 || memcmp(h, "RIFF", 4) || memcmp(h + 8, "WAVE", 4))
        return -1;
    while (fread(chunk, 1, 8, f) == 8) {
        size = chunk[4] | chunk[5] << 8 | chunk[6] << 16 | (unsigned)chunk[7] << 24;
        if (!memcmp(chunk, "data", 4))
            return rate ? (double)size / rate : -1;
        if (!memcmp(chunk, "fmt ", 4) && size >= 12) {
            if (fread(fmt, 1, 12, f) != 12)
                return -1;
            rate = fmt[8] | fmt[9] << 8 | fmt[10] << 16 | (unsigned)fmt[11] << 24;
            size -= 12;
        }
        if (fseek(f, size + (size & 1), SEEK_CUR))
            return -1;
    }
    return -1;
}

static void set_playing(const char *path)
{
    FILE *f = state_open("sound_playing", "w");
    if (f) {
        fprintf(f, "%s\n", path);
        fclose(f);
    }
}

int SndOpen(const unsigned short *file, void **sound)
{
    char path[4096];
    FILE *f = open_sound(file, path, sizeof path);
    if (!f)
        return E_FAIL;
    fclose(f);
    *sound = strdup(path);
    return 0;
}

int SndClose(void *sound)
{
    free(sound);
    return 0;
}

/* Plays until the sound ends or SndStop is called. */
int SndPlaySync(const unsigned short *file, unsigned flags)
{
    char path[4096];
    double secs;
    long mine;
    struct timespec end;
    FILE *f = open_sound(file, path, sizeof path);
    if (!f)
        return E_FAIL;
    secs = wav_seconds(f);
    fclose(f);
    set_playing(path);
    if ((f = state_open("sound_log", "a"))) {
        fprintf(f, "%s\n", path);
        fclose(f);
    }
    clock_gettime(CLOCK_REALTIME, &end);
    end.tv_sec += (time_t)secs;
    end.tv_nsec += (long)((secs - (time_t)secs) * 1e9);
    if (end.tv_nsec >= 1000000000) {
        end.tv_sec++;
        end.tv_nsec -= 1000000000;
    }
    pthread_mutex_lock(&lock);
    mine = stops;
    while (stops == mine)
        if (secs < 0)
            pthread_cond_wait(&stopped, &lock);
        else if (pthread_cond_timedwait(&stopped, &lock, &end) == ETIMEDOUT)
            break;
    pthread_mutex_unlock(&lock);
    set_playing("");
    return 0;
}

/* Stops every sound this process plays. */
int SndStop(int scope, void *sound)
{
    pthread_mutex_lock(&lock);
    stops++;
    pthread_cond_broadcast(&stopped);
    pthread_mutex_unlock(&lock);
    return 0;
}
