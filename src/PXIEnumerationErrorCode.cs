/*
 * Reports the outcome of PXI enumeration as bit flags. Several failures can be OR-ed into one
 * value, and zero means success.
 */
using System;

namespace Agilent.TMFramework.Connectivity
{
    [Flags]
    public enum PXIEnumerationErrorCode
    {
        EnumerationSuccess = 0x00,
        RegistryEntryNotFound = 0x01,
        IllegalDescFileFormat = 0x02,
        DriverAPICallFailed = 0x04,
        WrongDriverAPIParam = 0x08,
        ComponentDriverNotFound = 0x10,
        ComponentDriverLoadFailure = 0x20,
        ChassisDescFileNotFound = 0x40,
        UnknownFailure = 0x80,
        PeripheralModuleCountZero = 0x100
    };
}
