/* Stand-in for coredll's power, window, key, wave volume, LED (vibrator) and device-caps calls
 * that the alarm screen makes. Each call keeps what it sets in a state file (see state.h), so the
 * getters read back what was set and a person can watch it:
 *   power_requirements  one "handle device state" line per held requirement
 *   power_notify_<msg>, system_power, idle_reset   the last PowerPolicyNotify / SetSystemPowerState
 *                       / SystemIdleTimerReset (time)
 *   taskbar             1 shown, 0 hidden;  window_<hwnd>  the last ShowWindow command of a window
 *   foreground          the window brought to the front;  exstyle_<hwnd>  its extended style
 *   keys                one "vk down|up" line per keybd_event
 *   wave_volume         the waveOut volume (low word left, high word right)
 *   led_<n>             0 off, 1 on, 2 blink; the last LED is the vibrator
 *   dpi                 the screen's dots per inch that GetDeviceCaps gives (96 unless set) */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "state.h"

#define TASKBAR ((intptr_t)0x7a5b)
#define LEDS 2

int PowerPolicyNotify(int msg, int data)
{
    char name[64];
    snprintf(name, sizeof name, "power_notify_%d", msg);
    state_set(name, data);
    return 1;
}

intptr_t SetPowerRequirement(const unsigned short *device, int state, int flags, void *sys, int sflags)
{
    char dev[64];
    long h = state_get("power_handle", 0) + 1;
    FILE *f = state_open("power_requirements", "a");
    utf16_to_utf8(device, dev, sizeof dev);
    state_set("power_handle", h);
    if (f) {
        fprintf(f, "%ld %s %d\n", h, dev, state);
        fclose(f);
    }
    return h;
}

int ReleasePowerRequirement(intptr_t h)
{
    char lines[64][96], line[96];
    int n = 0, i, found = 0;
    long lh;
    FILE *f = state_open("power_requirements", "r");
    while (f && n < 64 && fgets(line, sizeof line, f)) {
        if (sscanf(line, "%ld", &lh) == 1 && lh == (long)h)
            found = 1;
        else
            strcpy(lines[n++], line);
    }
    if (f)
        fclose(f);
    f = state_open("power_requirements", "w");
    for (i = 0; f && i < n; i++)
        fputs(lines[i], f);
    if (f)
        fclose(f);
    return found ? 0 : 87; /* ERROR_INVALID_PARAMETER */
}

int SetSystemPowerState(const unsigned short *name, int state, int options)
{
    state_set("system_power", state);
    return 0;
}

void SystemIdleTimerReset(void)
{
    state_set("idle_reset", (long)time(NULL));
}

intptr_t FindWindowW(const unsigned short *cls, const unsigned short *title)
{
    char c[64];
    utf16_to_utf8(cls, c, sizeof c);
    return strcmp(c, "HHTaskBar") == 0 ? TASKBAR : 0;
}

intptr_t FindWindow(const unsigned short *cls, const unsigned short *title) { return FindWindowW(cls, title); }

int ShowWindow(intptr_t hwnd, int cmd)
{
    char name[64];
    if (hwnd == 0)
        return 0;
    if (hwnd == TASKBAR) {
        state_set("taskbar", cmd != 0);
        return 1;
    }
    snprintf(name, sizeof name, "window_%lx", (long)hwnd);
    state_set(name, cmd);
    return 1;
}

int SetForegroundWindow(intptr_t hwnd)
{
    state_set("foreground", (long)hwnd);
    return hwnd != 0;
}

int GetWindowLong(intptr_t hwnd, int index)
{
    char name[64];
    snprintf(name, sizeof name, "exstyle_%lx", (long)hwnd);
    return index == -20 ? (int)state_get(name, 0) : 0;
}

int SetWindowLong(intptr_t hwnd, int index, int value)
{
    char name[64];
    int old = GetWindowLong(hwnd, index);
    snprintf(name, sizeof name, "exstyle_%lx", (long)hwnd);
    if (index == -20)
        state_set(name, (unsigned)value);
    return old;
}

void keybd_event(unsigned char vk, unsigned char scan, int flags, int extra)
{
    FILE *f = state_open("keys", "a");
    if (f) {
        fprintf(f, "%d %s\n", vk, (flags & 2) ? "up" : "down");
        fclose(f);
    }
}

int waveOutGetVolume(void *hwo, unsigned *volume)
{
    *volume = (unsigned)state_get("wave_volume", 0xFFFFFFFFL);
    return 0;
}

int waveOutSetVolume(void *hwo, unsigned volume)
{
    state_set("wave_volume", volume);
    return 0;
}

/* NLED_COUNT_INFO (id 0) gives the number of LEDs; the other ids give the LED's number. */
int NLedGetDeviceInfo(int id, void *out)
{
    if (id == 0)
        *(unsigned *)out = LEDS;
    return 1;
}

/* NLED_SETTINGS_INFO: LedNum, OffOnBlink, then the timings. */
int NLedSetDevice(int id, int *settings)
{
    char name[32];
    if (id != 2 || settings[0] < 0 || settings[0] >= LEDS)
        return 0;
    snprintf(name, sizeof name, "led_%d", settings[0]);
    state_set(name, settings[1]);
    return 1;
}

int GetDeviceCaps(void *hdc, int index)
{
    return index == 88 || index == 90 ? (int)state_get("dpi", 96) : 0; /* LOGPIXELSX, LOGPIXELSY */
}
