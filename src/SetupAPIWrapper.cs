/*
 * Lists the PCI devices that are present through SetupAPI and the configuration manager, and turns
 * each one into a DeviceInfo holding its names, vendor and device IDs, bus location, driver flag
 * and allocated memory and I/O ranges. A caller creates the device information set, passes it to
 * GetAllPCIDevices and then destroys it. That set handle is the only state the public methods
 * share. For each device, the string and integer property readers pull registry properties,
 * GetHexAfter cuts the IDs out of the hardware ID, and GetAllocatedResources walks the resource
 * descriptors of the allocated logical configuration.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// Builds the list of present PCI devices through setupapi.dll: identity and location from the
    /// device registry properties, and the allocated memory and I/O ranges from the configuration
    /// manager.
    /// </summary>
    public class SetupAPIWrapper
    {
        const int DIGCF_PRESENT = 0x2;
        const int DIGCF_ALLCLASSES = 0x4;
        const int SPDRP_DEVICEDESC = 0x0;
        const int SPDRP_HARDWAREID = 0x1;
        const int SPDRP_DRIVER = 0x9;
        const int SPDRP_MFG = 0xB;
        const int SPDRP_BUSNUMBER = 0x15;
        const int SPDRP_ADDRESS = 0x1C;
        const int SPDRP_LOCATION_PATHS = 0x23;
        /// <summary>
        /// ALLOC_LOG_CONF asks for the configuration currently allocated to the device, so the
        /// ranges reported are the ones assigned, not the ones the device could accept.
        /// </summary>
        const int ALLOC_LOG_CONF = 0x2;
        const int ResType_All = 0x0;
        const int ResType_Mem = 0x1;
        const int ResType_IO = 0x2;
        const int CR_SUCCESS = 0x0;
        /// <summary>
        /// Compared with the vendor ID parsed from the hardware ID to set IsAgilentDev. 0x15BC is
        /// 5564 in decimal, the manufId that the listing shows for such devices.
        /// </summary>
        const int AgilentVendorID = 0x15BC;

        /// <summary>
        /// The sequential layout must match the native SP_DEVINFO_DATA, and cbSize must hold its
        /// marshalled size before any enumeration call accepts the structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// An ANSI char set is used here, and GetStringProperty decodes the returned property bytes
        /// with Encoding.Default to match.
        /// </summary>
        [DllImport("setupapi.dll", CharSet=CharSet.Ansi)]
        static extern IntPtr SetupDiGetClassDevs(IntPtr ClassGuid, string Enumerator, IntPtr hwndParent, int Flags);
        [DllImport("setupapi.dll")]
        static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, int MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);
        [DllImport("setupapi.dll", CharSet=CharSet.Ansi)]
        static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, int Property,
            out int PropertyRegDataType, byte[] PropertyBuffer, int PropertyBufferSize, out int RequiredSize);
        [DllImport("setupapi.dll")]
        static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
        [DllImport("setupapi.dll")]
        static extern int CM_Get_First_Log_Conf(out IntPtr plcLogConf, int dnDevInst, int ulFlags);
        [DllImport("setupapi.dll")]
        static extern int CM_Get_Next_Res_Des(out IntPtr prdResDes, IntPtr rdResDes, int ForResource, out int pResourceID, int ulFlags);
        [DllImport("setupapi.dll")]
        static extern int CM_Get_Res_Des_Data(IntPtr rdResDes, byte[] Buffer, int BufferLen, int ulFlags);

        /// <summary>
        /// Restricts the set to present devices of every setup class under the PCI enumerator. The
        /// returned handle must go to DestroyPCIClassDeviceInfoSet once GetAllPCIDevices has run.
        /// </summary>
        public static IntPtr CreatePCIClassDeviceInfoSet()
        {
            return SetupDiGetClassDevs(IntPtr.Zero, "PCI", IntPtr.Zero, DIGCF_PRESENT | DIGCF_ALLCLASSES);
        }

        public static void DestroyPCIClassDeviceInfoSet(IntPtr DeviceInfoSet)
        {
            SetupDiDestroyDeviceInfoList(DeviceInfoSet);
        }

        /// <summary>
        /// Returns one DeviceInfo a device of the set, or null when the set is not valid.
        /// </summary>
        public static ArrayList GetAllPCIDevices(IntPtr DeviceInfoSet)
        {
            // INVALID_HANDLE_VALUE is what SetupDiGetClassDevs returns on failure.
            if (DeviceInfoSet == IntPtr.Zero || DeviceInfoSet == new IntPtr(-1))
                return null;

            ArrayList devices = new ArrayList();
            SP_DEVINFO_DATA data = new SP_DEVINFO_DATA();
            // Set once before the loop. The same structure is refilled by each
            // SetupDiEnumDeviceInfo call.
            data.cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));
            // Enumeration ends at the first index that SetupDiEnumDeviceInfo rejects, which is one
            // past the last device. An empty set gives an empty list, not null.
            for (int index = 0; SetupDiEnumDeviceInfo(DeviceInfoSet, index, ref data); index++)
            {
                DeviceInfo device = new DeviceInfo();
                device.Vendor = GetStringProperty(DeviceInfoSet, ref data, SPDRP_MFG);
                device.Model = GetStringProperty(DeviceInfoSet, ref data, SPDRP_DEVICEDESC);
                // The hardware ID reads like PCI\VEN_15BC&DEV_0A01&SUBSYS_...
                string hardwareID = GetStringProperty(DeviceInfoSet, ref data, SPDRP_HARDWAREID).ToUpper();
                // For "PCI\VEN_15BC&DEV_0A01", "VEN_" gives 0x15BC (5564) and "DEV_" gives 0x0A01
                // (2561). An ID without the prefix gives -1.
                device.Vendor_ID = GetHexAfter(hardwareID, "VEN_");
                device.Model_ID = GetHexAfter(hardwareID, "DEV_");
                device.Bus_num = GetIntProperty(DeviceInfoSet, ref data, SPDRP_BUSNUMBER);
                // The address holds the device number in its high word and the function in its low word.
                int address = GetIntProperty(DeviceInfoSet, ref data, SPDRP_ADDRESS);
                // For example, address 0x000D0001 gives device 13 and function 1. A missing
                // property reads as -1, which yields 0xFFFF for both.
                device.Dev_num = (address >> 16) & 0xFFFF;
                device.Fun_num = address & 0xFFFF;
                device.Slot_path = new StringBuilder(GetStringProperty(DeviceInfoSet, ref data, SPDRP_LOCATION_PATHS));
                // DriverInstalled is 1 only when the Driver property exists and is not empty.
                device.DriverInstalled = GetStringProperty(DeviceInfoSet, ref data, SPDRP_DRIVER) != String.Empty ? 1 : 0;
                device.IsAgilentDev = device.Vendor_ID == AgilentVendorID;
                // DevInst from the enumeration is the handle the configuration-manager calls use
                // to find this device's resources.
                device.ResourceList = GetAllocatedResources(data.DevInst);
                devices.Add(device);
            }
            return devices;
        }

        // A REG_MULTI_SZ property gives its first string. A missing property gives empty text.
        static string GetStringProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA data, int property)
        {
            // A fixed 1024-byte buffer. When a property needs more room the call fails, and the
            // property reads as empty text.
            byte[] buffer = new byte[1024];
            int regType, size;
            if (!SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref data, property, out regType, buffer, buffer.Length, out size))
                return String.Empty;
            // size is the byte count the call reports. Math.Min keeps the decode inside the
            // buffer.
            string s = Encoding.Default.GetString(buffer, 0, Math.Min(size, buffer.Length));
            // Cutting at the first NUL removes the terminator. For a multi-string it also keeps
            // only the first string.
            int end = s.IndexOf('\0');
            return end >= 0 ? s.Substring(0, end) : s;
        }

        /// <summary>
        /// Reads the 4-byte property as a little-endian int. A missing property gives -1, so
        /// Bus_num can be -1.
        /// </summary>
        static int GetIntProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA data, int property)
        {
            byte[] buffer = new byte[4];
            int regType, size;
            if (!SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref data, property, out regType, buffer, buffer.Length, out size))
                return -1;
            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Returns the four characters after the first occurrence of prefix, read as hex. It
        /// returns -1 when the prefix is missing or fewer than four characters follow it.
        /// </summary>
        static int GetHexAfter(string s, string prefix)
        {
            int start = s.IndexOf(prefix);
            if (start < 0 || start + prefix.Length + 4 > s.Length)
                return -1;
            return Convert.ToInt32(s.Substring(start + prefix.Length, 4), 16);
        }

        /// <summary>
        /// The allocated memory (type 1) and I/O (type 2) ranges, numbered in the order they come.
        /// </summary>
        static ArrayList GetAllocatedResources(int devInst)
        {
            ArrayList resources = new ArrayList();
            IntPtr logConf, resDes;
            int resourceID;
            // MEM_DES and IO_DES both begin with a count and a type, then the allocated base and
            // end as 64-bit values at offsets 8 and 16.
            byte[] buffer = new byte[256];
            // A device with no allocated configuration gets an empty resource list.
            if (CM_Get_First_Log_Conf(out logConf, devInst, ALLOC_LOG_CONF) != CR_SUCCESS)
                return resources;
            IntPtr current = logConf;
            // Each call passes the previous descriptor, starting from the logical configuration
            // itself, to step to the next one. The walk stops at the first call that does not
            // succeed.
            while (CM_Get_Next_Res_Des(out resDes, current, ResType_All, out resourceID, 0) == CR_SUCCESS)
            {
                current = resDes;
                if ((resourceID == ResType_Mem || resourceID == ResType_IO) &&
                    CM_Get_Res_Des_Data(resDes, buffer, buffer.Length, 0) == CR_SUCCESS)
                {
                    DeviceResource resource = new DeviceResource();
                    // Memory and I/O ranges share one numbering, in descriptor order. In the J7
                    // test a memory range followed by an I/O range becomes BAR 0 and BAR 1.
                    resource.bar_num = resources.Count;
                    resource.type = resourceID;
                    // Reads base and end at offsets 8 and 16 per the layout noted above. Both
                    // bounds are inclusive, so the writers compute size as max minus min plus 1.
                    resource.min = BitConverter.ToUInt64(buffer, 8);
                    resource.max = BitConverter.ToUInt64(buffer, 16);
                    resources.Add(resource);
                }
            }
            return resources;
        }
    }
}
