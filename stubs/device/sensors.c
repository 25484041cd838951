/* Stand-in for the phone's sensors: the Samsung Mobile SDK's accelerometer and light sensor
 * (SamsungMobileSDK_1.dll) and HTC's sensor driver, opened as "SEN0:" with coredll's CreateFile and
 * read with DeviceIoControl. What they report is what is written into two state files:
 *   accel  "x y z", the acceleration the phone feels in m/s² (x right, y up the screen, z out of the
 *          screen): "0 0 9.8" lies face up on a table (the default), "0 0 -9.8" face down;
 *   light  the light falling on the phone in lux (default 0, dark). */
#include <stdint.h>
#include <string.h>
#include "state.h"

#define SMI_SUCCESS 0
#define SMI_INVALID_PARAMETER 5
#define SAMSUNG_UNIT 7.8         /* m/s² per SDK unit: the managed side scales by 7.8 */
#define SEN0 ((void *)(intptr_t)0x5E0)
#define INVALID_HANDLE ((void *)(intptr_t)-1)
#define IOCTL_SENSOR_GET_DATA 0x01010004
#define HTC_SENSOR_LIGHT 2

typedef struct { float x, y, z; } smi_vector;

int SmiAccelerometerGetVector(smi_vector *v)
{
    double x = 0, y = 0, z = 9.8;
    FILE *f = state_open("accel", "r");
    if (!v)
        return SMI_INVALID_PARAMETER;
    if (f) {
        if (fscanf(f, "%lf %lf %lf", &x, &y, &z) != 3) {
            x = y = 0;
            z = 9.8;
        }
        fclose(f);
    }
    v->x = (float)(x / SAMSUNG_UNIT);
    v->y = (float)(y / SAMSUNG_UNIT);
    v->z = (float)(z / SAMSUNG_UNIT);
    return SMI_SUCCESS;
}

int SmiLightSensorGetLux(unsigned *lux)
{
    long v = state_get("light", 0);
    if (!lux)
        return SMI_INVALID_PARAMETER;
    *lux = v < 0 ? 0 : (unsigned)v;
    return SMI_SUCCESS;
}

/* Only the sensor driver can be opened; the name arrives as UTF-8. */
void *CreateFile(const char *name, int access, int share, void *security, unsigned disposition,
                 int flags, void *tmpl)
{
    return name && strcmp(name, "SEN0:") == 0 ? SEN0 : INVALID_HANDLE;
}

/* Input: the sensor (HTCSensor); output for the light sensor: HTCLightSensorData, whose
 * Luminance byte (0-255) follows a reserved int. */
int DeviceIoControl(void *dev, int code, int *in, int in_size, int *out, int out_size,
                    int *returned, void *overlapped)
{
    long lux;
    if (dev != SEN0 || code != IOCTL_SENSOR_GET_DATA || !in || in_size < 4 ||
        in[0] != HTC_SENSOR_LIGHT || !out || out_size < 8)
        return 0;
    lux = state_get("light", 0);
    out[0] = 0;
    out[1] = lux < 0 ? 0 : lux > 255 ? 255 : (int)lux;
    if (returned)
        *returned = 8;
    return 1;
}
