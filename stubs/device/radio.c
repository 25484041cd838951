/* Stand-in for the phone's radio as TAPI shows it (coredll lineInitializeEx, lineOpen, lineClose,
 * lineShutdown; cellcore lineGetEquipmentState, lineSetEquipmentState): one line, the cellular one,
 * whose radio is on or off as state file `radio` says (1 on, the default; 0 off, flight mode). */
#include <stdint.h>
#include "state.h"

#define LINEERR_BADDEVICEID 0x80000008
#define LINEERR_INVALLINEHANDLE 0x8000002B
#define LINEERR_INVALPARAM 0x80000032
#define LINEEQUIPSTATE_MINIMUM 1
#define LINEEQUIPSTATE_FULL 5
#define LINERADIOSUPPORT_OFF 1
#define LINERADIOSUPPORT_ON 2
#define LINEAPP ((void *)(intptr_t)0x7A1)
#define CELLULAR_LINE ((void *)(intptr_t)0x7A2)

long lineInitializeEx(void **app, void *instance, void *callback, const char *name, int *devices,
                      int *api_version, void *params)
{
    if (!app || !devices)
        return LINEERR_INVALPARAM;
    *app = LINEAPP;
    *devices = 1;
    return 0;
}

long lineOpen(void *app, int device, void **line, int api_version, int ext_version, void *instance,
              int privileges, int media_modes, void *call_params)
{
    if (app != LINEAPP || device != 0 || !line)
        return LINEERR_BADDEVICEID;
    *line = CELLULAR_LINE;
    return 0;
}

long lineGetEquipmentState(void *line, int *level, int *radio_support)
{
    int on = state_get("radio", 1) != 0;
    if (line != CELLULAR_LINE)
        return LINEERR_INVALLINEHANDLE;
    if (level)
        *level = on ? LINEEQUIPSTATE_FULL : LINEEQUIPSTATE_MINIMUM;
    if (radio_support)
        *radio_support = on ? LINERADIOSUPPORT_ON : LINERADIOSUPPORT_OFF;
    return 0;
}

/* Full turns the radio on; every lower level leaves it off. */
long lineSetEquipmentState(void *line, int level)
{
    if (line != CELLULAR_LINE)
        return LINEERR_INVALLINEHANDLE;
    if (level < LINEEQUIPSTATE_MINIMUM || level > LINEEQUIPSTATE_FULL)
        return LINEERR_INVALPARAM;
    state_set("radio", level == LINEEQUIPSTATE_FULL);
    return 0;
}

long lineClose(void *line)
{
    return line == CELLULAR_LINE ? 0 : LINEERR_INVALLINEHANDLE;
}

long lineShutdown(void *app)
{
    return 0;
}
