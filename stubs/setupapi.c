/*
 * Stand-in for setupapi.dll (libsetupapi.so): the device information set of the present PCI
 * devices and their registry properties, and the configuration manager's allocated logical
 * configuration with its memory and I/O range descriptors, served from the "pci" records of the
 * simulated hardware file (hwfile.h).
 */
#include "hwfile.h"
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SPDRP_DEVICEDESC 0x00
#define SPDRP_HARDWAREID 0x01
#define SPDRP_DRIVER 0x09
#define SPDRP_MFG 0x0B
#define SPDRP_BUSNUMBER 0x15
#define SPDRP_ADDRESS 0x1C
#define SPDRP_LOCATION_PATHS 0x23
#define REG_SZ 1
#define REG_DWORD 4
#define REG_MULTI_SZ 7
#define CR_SUCCESS 0x00
#define CR_INVALID_RES_DES 0x06
#define CR_NO_MORE_LOG_CONF 0x0E
#define CR_NO_MORE_RES_DES 0x0F
#define CR_BUFFER_SMALL 0x1A
#define ResType_Mem 1
#define ResType_IO 2

typedef struct {
    uint32_t cbSize;
    unsigned char ClassGuid[16];
    uint32_t DevInst;
    uintptr_t Reserved;
} SP_DEVINFO_DATA;

/* A device instance is its record's number from 1; a logical configuration or a resource
 * descriptor is the instance shifted left by 8, plus the range's number from 1. */

void *SetupDiGetClassDevsA(const void *class_guid, const char *enumerator, void *parent, uint32_t flags)
{
    (void)class_guid;
    (void)parent;
    (void)flags;
    if (enumerator == NULL || strcmp(enumerator, "PCI") != 0 || hw_nth("pci", 0) == NULL)
        return (void *)(intptr_t)-1;
    return calloc(1, 1);
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    if (set == NULL || set == (void *)(intptr_t)-1)
        return 0;
    free(set);
    return 1;
}

int SetupDiEnumDeviceInfo(void *set, uint32_t index, SP_DEVINFO_DATA *data)
{
    if (set == NULL || set == (void *)(intptr_t)-1 || hw_nth("pci", (int)index) == NULL)
        return 0;
    data->DevInst = index + 1;
    return 1;
}

/* Text for a REG_SZ, or a REG_MULTI_SZ of one string; a missing text is a missing property. */
static int put_text(const char *text, int multi, uint32_t *type, unsigned char *buffer, uint32_t size, uint32_t *required)
{
    uint32_t length;
    if (text == NULL)
        return 0;
    length = (uint32_t)strlen(text) + 1 + (multi ? 1 : 0);
    if (type)
        *type = multi ? REG_MULTI_SZ : REG_SZ;
    if (required)
        *required = length;
    if (buffer == NULL || size < length)
        return 0;
    memset(buffer, 0, length);
    memcpy(buffer, text, strlen(text));
    return 1;
}

static int put_dword(uint32_t value, uint32_t *type, unsigned char *buffer, uint32_t size, uint32_t *required)
{
    if (type)
        *type = REG_DWORD;
    if (required)
        *required = 4;
    if (buffer == NULL || size < 4)
        return 0;
    memcpy(buffer, &value, 4);
    return 1;
}

int SetupDiGetDeviceRegistryPropertyA(void *set, SP_DEVINFO_DATA *data, uint32_t property, uint32_t *type,
                                      unsigned char *buffer, uint32_t size, uint32_t *required)
{
    struct hw_record *r = hw_nth("pci", (int)data->DevInst - 1);
    long long bus, dev, fun;
    char id[256];
    if (set == NULL || r == NULL)
        return 0;
    switch (property) {
    case SPDRP_DEVICEDESC:
        return put_text(hw_get(r, "desc"), 0, type, buffer, size, required);
    case SPDRP_MFG:
        return put_text(hw_get(r, "mfg"), 0, type, buffer, size, required);
    case SPDRP_DRIVER:
        return put_text(hw_get(r, "driver"), 0, type, buffer, size, required);
    case SPDRP_LOCATION_PATHS:
        return put_text(hw_get(r, "path"), 1, type, buffer, size, required);
    case SPDRP_HARDWAREID:
        if (!hw_get(r, "ven") || !hw_get(r, "id"))
            return 0;
        snprintf(id, sizeof id, "PCI\\VEN_%s&DEV_%s", hw_get(r, "ven"), hw_get(r, "id"));
        return put_text(id, 1, type, buffer, size, required);
    case SPDRP_BUSNUMBER:
        return hw_int(r, "bus", 10, &bus) ? put_dword((uint32_t)bus, type, buffer, size, required) : 0;
    case SPDRP_ADDRESS:
        if (!hw_int(r, "dev", 10, &dev) || !hw_int(r, "fun", 10, &fun))
            return 0;
        return put_dword((uint32_t)((dev << 16) | fun), type, buffer, size, required);
    }
    return 0;
}

static int get_range(int device, int n, int *type, unsigned long long *base, unsigned long long *end)
{
    int io;
    if (!hw_range(hw_nth("pci", device - 1), n, &io, base, end))
        return 0;
    *type = io ? ResType_IO : ResType_Mem;
    return 1;
}

uint32_t CM_Get_First_Log_Conf(uintptr_t *log_conf, uint32_t device, uint32_t flags)
{
    (void)flags;
    if (hw_nth("pci", (int)device - 1) == NULL)
        return CR_NO_MORE_LOG_CONF;
    *log_conf = (uintptr_t)device << 8;
    return CR_SUCCESS;
}

uint32_t CM_Get_Next_Res_Des(uintptr_t *res_des, uintptr_t current, uint32_t for_resource, uint32_t *resource_id, uint32_t flags)
{
    int device = (int)(current >> 8), n = (int)(current & 0xFF), type;
    unsigned long long base, end;
    (void)flags;
    while (get_range(device, ++n, &type, &base, &end))
        if (for_resource == 0 || (uint32_t)type == for_resource) {
            *res_des = ((uintptr_t)device << 8) | (uintptr_t)n;
            *resource_id = (uint32_t)type;
            return CR_SUCCESS;
        }
    return CR_NO_MORE_RES_DES;
}

/* MEM_DES and IO_DES: count, type, allocated base and end (64-bit, at 8 and 16), flags. */
uint32_t CM_Get_Res_Des_Data(uintptr_t res_des, void *buffer, uint32_t length, uint32_t flags)
{
    unsigned char *out = buffer;
    unsigned long long base, end;
    uint32_t one = 1;
    int type;
    (void)flags;
    if (!get_range((int)(res_des >> 8), (int)(res_des & 0xFF), &type, &base, &end))
        return CR_INVALID_RES_DES;
    if (length < 32)
        return CR_BUFFER_SMALL;
    memset(out, 0, 32);
    memcpy(out, &one, 4);
    memcpy(out + 8, &base, 8);
    memcpy(out + 16, &end, 8);
    return CR_SUCCESS;
}
