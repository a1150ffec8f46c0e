/*
 * Stand-in for the vendors' PXISA driver libraries (libpxisadriver.so), loaded through
 * LoadLibrary from the registry's Library values: the chassis, system module and peripheral
 * module exports, served from the "chassis", "sysmod" and "pmod" records of the simulated
 * hardware file (hwfile.h). Instances of a vendor's model are its records in file order, from 1;
 * a module instance is found again by its address.
 */
#include "hwfile.h"
#include <stdio.h>
#include <string.h>

#define ERR_NOT_FOUND -1

static int get_count(const char *kind, const char *vendor, const char *model, int *count)
{
    *count = 0;
    while (hw_instance(kind, vendor, model, *count + 1) != NULL)
        (*count)++;
    return 0;
}

int PXISA_Chassis_GetCount(const char *vendor, const char *model, int *count)
{
    return get_count("chassis", vendor, model, count);
}

int PXISA_Chassis_GetPCIRootBusNumber(const char *vendor, const char *model, int segment, int chassis, int *bus)
{
    char key[32];
    long long value;
    *bus = -1;
    snprintf(key, sizeof key, "seg%d", segment);
    if (!hw_int(hw_instance("chassis", vendor, model, chassis), key, 10, &value))
        return ERR_NOT_FOUND;
    *bus = (int)value;
    return 0;
}

/* A PXI-1 slot's field reads "device.function". */
int AgPXISA_Chassis_GetDevFunNumbers(const char *vendor, const char *model, int chassis, int slot, short *device, short *function)
{
    char key[32];
    const char *text;
    int d, f;
    *device = *function = -1;
    snprintf(key, sizeof key, "slot%d", slot);
    text = hw_get(hw_instance("chassis", vendor, model, chassis), key);
    if (text == NULL || sscanf(text, "%d.%d", &d, &f) != 2)
        return ERR_NOT_FOUND;
    *device = (short)d;
    *function = (short)f;
    return 0;
}

static int get_name(const char *kind, const char *vendor, const char *model, int index, char *name, char *address)
{
    struct hw_record *r = hw_instance(kind, vendor, model, index);
    if (r == NULL)
        return ERR_NOT_FOUND;
    /* The caller's buffers hold 500 characters. */
    hw_copy(name, hw_get(r, "name"), 500);
    hw_copy(address, hw_get(r, "addr"), 500);
    return 0;
}

static int get_field(const char *kind, const char *address, const char *key, int *value)
{
    long long number;
    if (key == NULL || !hw_int(hw_by_addr(kind, address), key, 10, &number))
        return ERR_NOT_FOUND;
    *value = (int)number;
    return 0;
}

int PXISA_SystemModule_GetCount(const char *vendor, const char *model, int *count)
{
    return get_count("sysmod", vendor, model, count);
}

int PXISA_SystemModule_GetName(const char *vendor, const char *model, int index, char *name, char *address)
{
    return get_name("sysmod", vendor, model, index, name, address);
}

/* Codes 0 to 5: maximum width of links 1 to 6; 100: link count; 101 to 104: PCI bus number of
 * links 1 to 4; 105 to 108: their subordinate bus numbers. */
int PXISA_SystemModule_GetInformation(const char *name, const char *address, int code, int *value)
{
    char key[32];
    (void)name;
    if (code >= 0 && code <= 5)
        snprintf(key, sizeof key, "width%d", code + 1);
    else if (code == 100)
        snprintf(key, sizeof key, "links");
    else if (code >= 101 && code <= 104)
        snprintf(key, sizeof key, "bus%d", code - 100);
    else if (code >= 105 && code <= 108)
        snprintf(key, sizeof key, "sub%d", code - 104);
    else
        return ERR_NOT_FOUND;
    return get_field("sysmod", address, key, value);
}

/* A field that fills its whole window has no NUL. */
static void put_text(unsigned char *eeprom, int offset, const char *text, int size)
{
    strncpy((char *)eeprom + offset, text ? text : "", size);
}

/* 256 bytes: chassis vendor at 5, model at 65, serial number at 106, occupied peripheral slot
 * count at 120, system slot link type at 124, and from 130 a four-byte record a peripheral slot
 * (slot 2 first): link origins, slot type, link widths. */
int PXISA_SystemModule_GetChassisEEPROM(const char *name, const char *address, unsigned char *eeprom)
{
    struct hw_record *module = hw_by_addr("sysmod", address), *chassis;
    long long number, value;
    int i;
    (void)name;
    if (!hw_int(module, "chassis", 10, &number) || (chassis = hw_nth("chassis", (int)number - 1)) == NULL)
        return ERR_NOT_FOUND;
    memset(eeprom, 0, 256);
    put_text(eeprom, 5, hw_get(chassis, "vendor"), 60);
    put_text(eeprom, 65, hw_get(chassis, "model"), 40);
    put_text(eeprom, 106, hw_get(chassis, "serial"), 13);
    if (hw_int(chassis, "occupied", 10, &value))
        eeprom[120] = (unsigned char)value;
    if (hw_int(chassis, "syslink", 10, &value))
        eeprom[124] = (unsigned char)value;
    for (i = 0; i < chassis->count; i++) {
        int slot, origin, type, width, at;
        if (sscanf(chassis->key[i], "pslot%d", &slot) != 1 ||
            sscanf(chassis->value[i], "%d,%d,%d", &origin, &type, &width) != 3)
            continue;
        at = 130 + 4 * (slot - 2);
        if (slot < 2 || at + 2 >= 256)
            continue;
        eeprom[at] = (unsigned char)origin;
        eeprom[at + 1] = (unsigned char)type;
        eeprom[at + 2] = (unsigned char)width;
    }
    return 0;
}

int PXISA_PeripheralModule_GetCount(const char *vendor, const char *model, int *count)
{
    return get_count("pmod", vendor, model, count);
}

int PXISA_PeripheralModule_GetName(const char *vendor, const char *model, int index, char *name, char *address)
{
    return get_name("pmod", vendor, model, index, name, address);
}

/* Codes 0: maximum link width; 101: negotiated link width; 102: PXI slot. */
int PXISA_PeripheralModule_GetInformation(const char *name, const char *address, int code, int *value)
{
    (void)name;
    return get_field("pmod", address, code == 0 ? "widthmax" : code == 101 ? "widthneg" : code == 102 ? "slot" : NULL, value);
}

/* The slot-detect sequence from the module's description file is not needed to find the answer here. */
int PXISA_PeripheralModule_GetInformationEx(const char *name, const char *address, const char *sequence, int code, int *value)
{
    (void)sequence;
    return PXISA_PeripheralModule_GetInformation(name, address, code, value);
}
