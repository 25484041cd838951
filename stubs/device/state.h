/* Stand-in for the phone's native DLLs (coredll, toolhelp, cellcore, the sensor SDKs): the state
 * that the code sets and reads back is kept in files under one folder, so that separate processes
 * and a person can see it. The folder is $DEVICE_STATE_DIR, else $HOME/.device. */
#ifndef DEVICE_STATE_H
#define DEVICE_STATE_H
#include <stdio.h>

/* Full path of a state file (the folder is created on first use). */
const char *state_path(const char *name);
/* A whole-number value kept in its own file; the default when the file is missing. */
long state_get(const char *name, long def);
void state_set(const char *name, long value);
/* Opens a state file (fopen modes), or NULL. */
FILE *state_open(const char *name, const char *mode);
/* UTF-16 (Windows wchar_t) string from the managed side into UTF-8, at most n bytes. */
void utf16_to_utf8(const unsigned short *s, char *out, size_t n);

#endif
