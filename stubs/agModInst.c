/*
 * Stand-in for agModInst.dll (libagModInst.so), the PXI driver's module instrument library:
 * the I/O-ready wait, the hold and release of the PXI driver, and per-device access to the PCI
 * configuration header and the PXIe slot number, served from the "pci" records of the simulated
 * hardware file (hwfile.h). The driver's state ("held", "released", "uninitialized") is written
 * to the file "PxiDriver" in the folder that PXI_STATE_DIR names.
 */
#include "hwfile.h"
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERR_NO_DEVICE 1
#define ERR_NO_SLOT 2

/* Ready when the hardware file can be read. */
int WaitForIOReady(void)
{
    return hw_nth("pci", 0) != NULL ? 1 : 0;
}

void PxiRMDone(int state)
{
    hw_write_state("PxiDriver", state ? "released\n" : "held\n");
}

int PxiUninitialize(void)
{
    return hw_write_state("PxiDriver", "uninitialized\n") ? 0 : 1;
}

/* A handle is the device's record number from 1. */
int agPcieX_Open(int interface_number, int bus, int device, int function, intptr_t *handle)
{
    struct hw_record *r;
    long long b, d, f;
    int i;
    (void)interface_number;
    *handle = 0;
    for (i = 0; (r = hw_nth("pci", i)) != NULL; i++)
        if (hw_int(r, "bus", 10, &b) && hw_int(r, "dev", 10, &d) && hw_int(r, "fun", 10, &f) &&
            b == bus && d == device && f == function) {
            *handle = i + 1;
            return 0;
        }
    return ERR_NO_DEVICE;
}

int agPcieX_Close(intptr_t handle)
{
    return hw_nth("pci", (int)handle - 1) != NULL ? 0 : ERR_NO_DEVICE;
}

/* The type-0 header: vendor and device ID at 0 and 2, BAR0 to BAR5 from 0x10, built from the
 * device's ranges in order; a memory range above 4 GiB takes two BARs. */
int agPcieX_ReadCfgSpace(intptr_t handle, int offset, int length, unsigned char *buffer)
{
    struct hw_record *r = hw_nth("pci", (int)handle - 1);
    unsigned char header[64];
    unsigned long long base, end;
    long long vendor = 0, id = 0;
    int bar = 0, n, io;
    if (r == NULL)
        return ERR_NO_DEVICE;
    memset(header, 0, sizeof header);
    hw_int(r, "ven", 16, &vendor);
    hw_int(r, "id", 16, &id);
    header[0] = (unsigned char)vendor;
    header[1] = (unsigned char)(vendor >> 8);
    header[2] = (unsigned char)id;
    header[3] = (unsigned char)(id >> 8);
    for (n = 1; bar < 6 && hw_range(r, n, &io, &base, &end); n++) {
        uint32_t low, high;
        if (io)
            low = (uint32_t)base | 1;
        else if (base > 0xFFFFFFFFull && bar < 5)
            low = ((uint32_t)base & 0xFFFFFFF0u) | 4;
        else
            low = (uint32_t)base & 0xFFFFFFF0u;
        memcpy(header + 0x10 + 4 * bar++, &low, 4);
        if ((low & 7) == 4) {
            high = (uint32_t)(base >> 32);
            memcpy(header + 0x10 + 4 * bar++, &high, 4);
        }
    }
    if (offset < 0 || length < 0 || offset + length > (int)sizeof header)
        return ERR_NO_DEVICE;
    memcpy(buffer, header + offset, length);
    return 0;
}

int agPcieX_GetDeviceSlotNumber(intptr_t handle, int *slot)
{
    long long value;
    *slot = -1;
    if (!hw_int(hw_nth("pci", (int)handle - 1), "slot", 10, &value))
        return ERR_NO_SLOT;
    *slot = (int)value;
    return 0;
}
