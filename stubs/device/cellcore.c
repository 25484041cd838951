/* Stand-in for cellcore's SIM manager (SimInitialize, SimGetPhoneLockedState, SimUnlockPhone,
 * SimDeinitialize): the SIM waits for its PIN while state file `sim_locked` holds 1, and its PIN is
 * the text in `sim_pin` (default 1234). Entering that PIN unlocks it (sim_locked becomes 0). The
 * handles are 32-bit, as the managed side declares them; strings arrive as UTF-8. */
#include <string.h>
#include "state.h"

#define SIM_HANDLE 0x51
#define E_FAIL 0x80004005
#define SIM_LOCKEDSTATE_READY 1
#define SIM_LOCKEDSTATE_SIM_PIN 2

int SimInitialize(unsigned flags, int callback, unsigned param, int *sim)
{
    if (!sim)
        return E_FAIL;
    *sim = SIM_HANDLE;
    return 0;
}

int SimDeinitialize(int sim)
{
    return sim == SIM_HANDLE ? 0 : E_FAIL;
}

int SimGetPhoneLockedState(int sim, unsigned *locked)
{
    if (sim != SIM_HANDLE || !locked)
        return E_FAIL;
    *locked = state_get("sim_locked", 0) ? SIM_LOCKEDSTATE_SIM_PIN : SIM_LOCKEDSTATE_READY;
    return 0;
}

int SimUnlockPhone(int sim, const char *password, const char *new_pin)
{
    char pin[64] = "1234";
    FILE *f;
    if (sim != SIM_HANDLE || !password)
        return E_FAIL;
    if (!state_get("sim_locked", 0))
        return 0;
    f = state_open("sim_pin", "r");
    if (f) {
        if (fscanf(f, "%63s", pin) != 1)
            strcpy(pin, "1234");
        fclose(f);
    }
    if (strcmp(password, pin) != 0)
        return E_FAIL;
    state_set("sim_locked", 0);
    return 0;
}
