/*
 * Stand-in for the kernel32 functions the service calls (libkernel32.so; Mono maps
 * DllImport("kernel32") to it):
 * - CreateEventA, SetEvent, ResetEvent: a named event whose state ("set" or "reset") is kept in a
 *   file named after the event, in the folder that PXI_STATE_DIR names, so that other processes
 *   can read it.
 * - LoadLibraryA, GetProcAddress, FreeLibrary: dlopen and dlsym. The service carries handles and
 *   procedure addresses in 32-bit ints, so LoadLibraryA returns a small handle number, and
 *   GetProcAddress returns the address of a small jump to the real function, placed in memory
 *   below 2 GiB; one jump a function, kept and reused.
 */
#define _GNU_SOURCE
#include "hwfile.h"
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

#define MAX_HANDLES 64
#define JUMP_SIZE 16

static char event_files[MAX_HANDLES][512];
static int event_count;
static void *libraries[MAX_HANDLES];
static unsigned char *jumps;
static void *jump_targets[4096 / JUMP_SIZE];
static int jump_count;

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

int LoadLibraryA(const char *path)
{
    int i;
    void *library = dlopen(path, RTLD_NOW);
    if (library == NULL)
        return 0;
    for (i = 0; i < MAX_HANDLES; i++)
        if (libraries[i] == NULL) {
            libraries[i] = library;
            return i + 1;
        }
    dlclose(library);
    return 0;
}

int FreeLibrary(int handle)
{
    if (handle < 1 || handle > MAX_HANDLES || libraries[handle - 1] == NULL)
        return 0;
    dlclose(libraries[handle - 1]);
    libraries[handle - 1] = NULL;
    return 1;
}

/* One page for the jumps, at the first free address from 256 MiB on, below 2 GiB. */
static unsigned char *low_page(void)
{
    uintptr_t hint;
    for (hint = 0x10000000; hint < 0x80000000u; hint += 0x100000) {
        void *p = mmap((void *)hint, 4096, PROT_READ | PROT_WRITE | PROT_EXEC,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (p != MAP_FAILED)
            return p;
    }
    return NULL;
}

int GetProcAddress(int handle, const char *name)
{
    unsigned char *jump;
    uint64_t target;
    int i;
    if (handle < 1 || handle > MAX_HANDLES || libraries[handle - 1] == NULL)
        return 0;
    target = (uint64_t)(uintptr_t)dlsym(libraries[handle - 1], name);
    if (target == 0)
        return 0;
    for (i = 0; i < jump_count; i++)
        if (jump_targets[i] == (void *)(uintptr_t)target)
            return (int)(intptr_t)(jumps + i * JUMP_SIZE);
    if (jumps == NULL && (jumps = low_page()) == NULL)
        return 0;
    if (jump_count >= (int)(sizeof jump_targets / sizeof jump_targets[0]))
        return 0;
    jump = jumps + jump_count * JUMP_SIZE;
#if defined(__x86_64__)
    jump[0] = 0x48; /* movabs rax, target */
    jump[1] = 0xB8;
    memcpy(jump + 2, &target, 8);
    jump[10] = 0xFF; /* jmp rax */
    jump[11] = 0xE0;
#elif defined(__aarch64__)
    {
        uint32_t code[2] = { 0x58000050, 0xD61F0200 }; /* ldr x16, #8; br x16 */
        memcpy(jump, code, 8);
        memcpy(jump + 8, &target, 8);
    }
#else
#error "the jump is written for x86_64 and aarch64"
#endif
    __builtin___clear_cache((char *)jump, (char *)jump + JUMP_SIZE);
    jump_targets[jump_count++] = (void *)(uintptr_t)target;
    return (int)(intptr_t)jump;
}
