/*
 * Describes one memory region of a device, numbered by bar_num: its type, inclusive min-to-max
 * address range and 64-bit flag.
 */
using System;

namespace Agilent.TMFramework.Connectivity
{
    public struct DeviceResource
    {
        public int bar_num;
        public int type;
        public UInt64 min;                                     // base address
        public UInt64 max;                                     // end address
        public int is64BitBar;
    }
}
