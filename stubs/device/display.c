/* Stand-in for the phone's display as coredll drives it: the power (GetDC, ExtEscape's
 * SETPOWERMANAGEMENT, ReleaseDC) is kept in state file `display` (1 on, 0 off), the rotation
 * (ChangeDisplaySettingsEx) in `orientation` (0, 90, 180 or 270 degrees; default 0). */
#include <stdint.h>
#include <string.h>
#include "state.h"

#define SCREEN_DC ((void *)(intptr_t)0xDC)
#define SETPOWERMANAGEMENT 6147
#define VIDEO_POWER_ON 1
#define CDS_TEST 2
#define DM_DISPLAYORIENTATION 0x00800000
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADPARAM -5
/* DEVMODE as Mono marshals it on Linux (strings as 32 bytes of UTF-8): 128 bytes. */
#define DM_FIELDS 40
#define DM_DISPLAYORIENTATION_AT 124

void *GetDC(void *window)
{
    return SCREEN_DC;
}

int ReleaseDC(void *window, void *dc)
{
    return dc == SCREEN_DC;
}

/* VIDEO_POWER_MANAGEMENT: Length, DPMSVersion, PowerState. */
int ExtEscape(void *dc, int escape, int in_size, const int *in, int out_size, void *out)
{
    if (dc != SCREEN_DC || escape != SETPOWERMANAGEMENT || in_size < 12 || !in)
        return 0;
    state_set("display", in[2] == VIDEO_POWER_ON);
    return 1;
}

/* The DMDO values: 0, 90 and 180 degrees are 0, 1 and 2; 270 degrees is 4. */
int ChangeDisplaySettingsEx(const char *device, unsigned char *dm, void *window, int flags,
                            void *param)
{
    int fields, dmdo;
    long degrees;
    if (!dm)
        return DISP_CHANGE_BADPARAM;
    memcpy(&fields, dm + DM_FIELDS, 4);
    if (!(fields & DM_DISPLAYORIENTATION))
        return DISP_CHANGE_SUCCESSFUL;
    if (flags & CDS_TEST) {
        degrees = state_get("orientation", 0);
        dmdo = degrees == 270 ? 4 : (int)(degrees / 90) & 3;
        memcpy(dm + DM_DISPLAYORIENTATION_AT, &dmdo, 4);
    } else {
        memcpy(&dmdo, dm + DM_DISPLAYORIENTATION_AT, 4);
        if (dmdo != 0 && dmdo != 1 && dmdo != 2 && dmdo != 4)
            return DISP_CHANGE_BADPARAM;
        state_set("orientation", dmdo == 4 ? 270 : dmdo * 90);
    }
    return DISP_CHANGE_SUCCESSFUL;
}
