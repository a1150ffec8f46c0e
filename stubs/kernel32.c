/*
 * Stand-in for the kernel32 functions the service calls (libkernel32.so; Mono maps
 * DllImport("kernel32") to it):
 * - CreateEventA, SetEvent, ResetEvent: a named event whose state ("set" or "reset") is kept in a
 *   file named after the event, in the folder that PXI_STATE_DIR names, so that other processes
 *   can read it.
 * - LoadLibraryA, GetProcAddress, FreeLibrary: dlopen, dlsym and dlclose.
 */
#include "hwfile.h"
#include <dlfcn.h>
#include <stdio.h>
#include <unistd.h>

#define MAX_HANDLES 64

static char event_files[MAX_HANDLES][512];
static int event_count;

int CreateEventA(void *attributes, int manual_reset, int initial_state, const char *name)
{
    char path[4096], *c;
    (void)attributes;
    (void)manual_reset;
    if (name == NULL || event_count >= MAX_HANDLES)
        return 0;
    snprintf(event_files[event_count], sizeof event_files[0], "%s", name);
    for (c = event_files[event_count]; *c; c++)
        if (*c == '\\' || *c == '/')
            *c = '_';
    if (!hw_state_path(event_files[event_count], path, sizeof path))
        return 0;
    /* An event that exists already keeps its state, as an opened event does. */
    if (access(path, F_OK) != 0 && !hw_write_state(event_files[event_count], initial_state ? "set\n" : "reset\n"))
        return 0;
    return ++event_count;
}

static int set_state(int handle, const char *state)
{
    if (handle < 1 || handle > event_count)
        return 0;
    return hw_write_state(event_files[handle - 1], state);
}

int SetEvent(int handle)
{
    return set_state(handle, "set\n");
}

int ResetEvent(int handle)
{
    return set_state(handle, "reset\n");
}

void *LoadLibraryA(const char *path)
{
    return dlopen(path, RTLD_NOW);
}

int FreeLibrary(void *handle)
{
    return handle != NULL && dlclose(handle) == 0;
}

void *GetProcAddress(void *handle, const char *name)
{
    return handle != NULL ? dlsym(handle, name) : NULL;
}
