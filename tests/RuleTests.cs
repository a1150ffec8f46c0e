/*
 * Tests the rules beneath the jobs one at a time: BAR decoding against allocated ranges, the
 * address parsers, chassis description and EEPROM decoding, duplicate merging, placement of
 * modules in a chassis by bus range and PXI-1 slot table, configuration writing, and logging when
 * discovery fails. Small builders make the inputs. ChassisWithSystemModule gives chassis 1, whose
 * system module sits at bus 5, with link 1 spanning buses 6 to 9, link 2 buses 10 to 12, and PXI-1
 * slot 5 at bus 8 device 13. Tests that need faked hardware, registry values or a Windows
 * directory set them through TestSystem.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Agilent.TMFramework.Connectivity.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Leaves bar_num at its default. The code under test assigns BAR numbers itself.
        /// </summary>
        static DeviceResource Range(int type, ulong min, ulong max)
        {
            DeviceResource resource = new DeviceResource();
            resource.type = type;
            resource.min = min;
            resource.max = max;
            return resource;
        }

        /// <summary>
        /// Formats each resource as bar:type:min-max:is64, for example "0:1:3C0000000-3C00FFFFF:1".
        /// </summary>
        static string Describe(ArrayList resources)
        {
            return string.Join(" ", resources.Cast<DeviceResource>().Select(r =>
                r.bar_num + ":" + r.type + ":" + r.min.ToString("X") + "-" + r.max.ToString("X") + ":" + r.is64BitBar));
        }

        [Fact]
        public void CreateAgtModuleListDecodesBarsAgainstTheAllocatedRanges()
        {
            TestSystem.Reset();
            // BAR0 and BAR1 hold a 64-bit BAR, BAR2 a 32-bit one, BAR3 an I/O one; BAR4 has no allocated range.
            TestSystem.UseHardware("pci bus=3|dev=0|fun=0|ven=15BC|id=9A01|res=mem:3C0000000-3C00FFFFF,mem:F0000000-F0000FFF,io:E000-E07F,mem:F1000000-F1000FFF");
            DeviceInfo device = new DeviceInfo();
            device.Bus_num = 3;
            device.Dev_num = device.Fun_num = 0;
            device.IsAgilentDev = true;
            // Only three ranges are allocated. The fourth BAR's address has no match, which
            // produces the logged message.
            device.ResourceList.Add(Range(1, 0x3C0000000, 0x3C00FFFFF));
            device.ResourceList.Add(Range(1, 0xF0000000, 0xF0000FFF));
            device.ResourceList.Add(Range(2, 0xE000, 0xE07F));
            // A default DeviceInfo is not an Agilent device, so it yields no module, and Single
            // holds.
            DeviceInfo other = new DeviceInfo();

            ArrayList modules = CreatePXISystem.CreateAgtModuleList(new ArrayList { device, other }, TestSystem.Log);

            PXIPeripheralModule module = (PXIPeripheralModule)Assert.Single(modules);
            // The 64-bit BAR takes slots 0 and 1 and is flagged 1, so the 32-bit memory BAR is
            // numbered 2 and the I/O BAR 3.
            Assert.Equal("0:1:3C0000000-3C00FFFFF:1 2:1:F0000000-F0000FFF:0 3:2:E000-E07F:0", Describe(module.ResourceList));
            Assert.True(TestSystem.Logged("No match is found for some BAR value"));
            // Without a PXIe slot number the module is not PXIe and its slot is left to the PXI-1 slot table.
            Assert.Equal(new[] { 1, -1, 0 }, new[] { module.Verified, module.Slot_num, module.IsPXIExpress });
        }

        [Fact]
        public void AddressParsersTakeBusDeviceAndFunction()
        {
            int bus, dev, fun;
            // The "AddressInfo =" form takes a pci prefix. A bus that is not a number, as in "p",
            // sets all three outputs to -1.
            Utility.ParseAddressInfo("AddressInfo = pci5::3::1", out bus, out dev, out fun);
            Assert.Equal(new[] { 5, 3, 1 }, new[] { bus, dev, fun });
            Utility.ParseAddressInfo("AddressInfo = p::3::1", out bus, out dev, out fun);
            Assert.Equal(new[] { -1, -1, -1 }, new[] { bus, dev, fun });
            Utility.ParseAddressInfo1("pci11::0::2", out bus, out dev, out fun);
            Assert.Equal(new[] { 11, 0, 2 }, new[] { bus, dev, fun });
            // The Agilent form needs all three parts. Without the function part every output is
            // -1.
            Utility.ParseAgtAddressInfo("PCI bus 7, device 13, function 1", out bus, out dev, out fun);
            Assert.Equal(new[] { 7, 13, 1 }, new[] { bus, dev, fun });
            Utility.ParseAgtAddressInfo("PCI bus 7, device 13", out bus, out dev, out fun);
            Assert.Equal(new[] { -1, -1, -1 }, new[] { bus, dev, fun });
            // In the PXI form the leading segment is skipped, and bus, device and function follow
            // it.
            Utility.ParseAddressInfoEx("AddressInfo = PXI0::5::2::0", out bus, out dev, out fun);
            Assert.Equal(new[] { 5, 2, 0 }, new[] { bus, dev, fun });
            Utility.ParseAddressInfoEx1("PXI0::6::1::3", out bus, out dev, out fun);
            Assert.Equal(new[] { 6, 1, 3 }, new[] { bus, dev, fun });
            // With 99999 as the device, bus 6 is kept while device and function both come back -1.
            Utility.ParseAddressInfoEx1("PXI0::6::99999::3", out bus, out dev, out fun);
            Assert.Equal(new[] { 6, -1, -1 }, new[] { bus, dev, fun });
        }

        [Fact]
        public void ChassisDescriptionFileGivesSlotsSegmentsAndTriggers()
        {
            string[] description = File.ReadAllLines(Path.Combine(TestSystem.Root, "stubs", "sample", "ChassisDesc", "zx1810.ini"));
            PXIChassis chassis = new PXIChassis();

            // Both passes read the same sample zx1810.ini. The tag pass runs first here, then the
            // description pass.
            Utility.ProcessChassisTag(chassis, description, null);
            Utility.ProcessChassisDesc(chassis, description, null);

            Assert.Equal(new object[] { "ZX1810", "Agilent Technologies", "1,2,3,4,5,6", "1", "1", "1" },
                new object[] { chassis.Model, chassis.Vendor, chassis.SlotList, chassis.PXI1BusSegmentList, chassis.TriggerBusList, chassis.StarTriggerList });
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, chassis.Slots.Select(s => s.Slot_num));
            Assert.Equal(new[] { 1 }, chassis.PXI1BusSegmentListArray);
            Assert.Equal(new[] { 5, 6 }, chassis.PXI1BusSegArray[0]);
            Assert.Equal(new[] { 5, 6 }, chassis.Pxi1Slots.Select(s => s.Slot_num));
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, chassis.Slots.Select(s => s.TrigBus));
            Assert.Equal(new[] { -1, -1, 0, 1, 2, 3 }, chassis.Slots.Select(s => s.StarTriggerLine));
            Assert.Equal(new[] { -1, -1, 1, 1, 1, 1 }, chassis.Slots.Select(s => s.StarTrigBus));
        }

        [Fact]
        public void ChassisEepromGivesSlotTypesAndLinkWidthsOfAgilentChassis()
        {
            // The EEPROM gets two single bytes and four three-byte slot records, one every four
            // bytes from offset 130.
            byte[] eeprom = new byte[256];
            eeprom[120] = 3;
            eeprom[124] = 1;
            byte[][] records = { new byte[] { 0x21, 1, 0x48 }, new byte[] { 0, 2, 0 }, new byte[] { 0x01, 3, 0x04 }, new byte[] { 0, 0, 0x88 } };
            for (int i = 0; i < records.Length; i++)
                Array.Copy(records[i], 0, eeprom, 130 + 4 * i, 3);
            PXIChassis agilent = new PXIChassis(), other = new PXIChassis();
            foreach (PXIChassis chassis in new[] { agilent, other })
            {
                // Both chassis get slots 1 to 5 and system modules sharing the same EEPROM array.
                // Only the flag set below differs between them.
                chassis.Slots = Enumerable.Range(1, 5).Select(n => new ChassisSlotInfo { Slot_num = n }).ToArray();
                chassis.SModule = new PXISystemModule { ChassisEEPROM = eeprom };
            }
            agilent.IsAgilentChassis = 1;

            Utility.ProcessChassisEEPROM(new ArrayList { agilent, other });

            // Only the chassis flagged as Agilent gets slot types and link data from the EEPROM.
            // The other keeps empty slot types.
            Assert.Equal(new[] { "PXIeSystemSlot4Link", "PXIeSystemTimingSlot", "PXI-1Slot", "PXIeHybridSlot", "PXIePeripheralSlot" },
                agilent.Slots.Select(s => s.Slot_type.ToString()));
            Assert.Equal(new[] { 1, 2 }, new[] { agilent.Slots[1].SystemSlotLinkOrigin1, agilent.Slots[1].SystemSlotLinkOrigin2 });
            Assert.Equal(new[] { 8, 4 }, new[] { agilent.Slots[1].PeripheralSlotLinkWidth1, agilent.Slots[1].PeripheralSlotLinkWidth2 });
            // A byte of 0x80 or more is read as it stands.
            Assert.Equal(new[] { 8, 8 }, new[] { agilent.Slots[4].PeripheralSlotLinkWidth1, agilent.Slots[4].PeripheralSlotLinkWidth2 });
            Assert.All(other.Slots, s => Assert.Equal("", s.Slot_type.ToString()));
        }

        static PXIPeripheralModule Module(int bus, int dev, int fun, int slot)
        {
            // Sets only the address and slot. Chassis_num and IsPXIExpress keep their defaults
            // until the code under test changes them.
            return new PXIPeripheralModule { Bus_num = bus, Dev_num = dev, Fun_num = fun, Slot_num = slot };
        }

        static PXIChassis ChassisWithSystemModule()
        {
            PXIChassis chassis = new PXIChassis { Chassis_num = 1 };
            chassis.SModule = new PXISystemModule { Bus_num = 5, Dev_num = 0, Fun_num = 0, PCIBusNumberOfLink1 = 6,
                SubPCIBusNumberForParentBridgeOfTheBusOfLink1 = 9, PCIBusNumberOfLink2 = 10, SubPCIBusNumberForParentBridgeOfTheBusOfLink2 = 12 };
            chassis.Pxi1Slots = new[] { new ChassisSlotInfo { Slot_num = 5, Bus_num = 8, Dev_num = 13 } };
            return chassis;
        }

        [Fact]
        public void DuplicatesAreMergedAndModulesPlacedByBusRangeAndSlotTable()
        {
            // An Agilent module at the system module's address only updates the system module.
            PXIPeripheralModule atSystemModule = Module(5, 0, 0, -1);
            atSystemModule.Model_ID = 0x2101;
            atSystemModule.ResourceList.Add(Range(1, 0xF7E00000, 0xF7E0FFFF));
            PXISystemModule systemModule = new PXISystemModule { Bus_num = 5, Dev_num = 0, Fun_num = 0 };
            ArrayList agilent = new ArrayList { atSystemModule, Module(7, 0, 0, 3), Module(8, 13, 0, -1), Module(30, 0, 0, -1) };
            // The module at bus 5, device 0, function 0 is removed from the list, and its model ID
            // and its very ResourceList instance move to the system module.
            CreatePXISystem.EliminateSystemModuleDuplicates(new ArrayList { systemModule }, agilent);
            Assert.Equal(3, agilent.Count);
            Assert.Equal(0x2101, systemModule.Model_ID);
            Assert.Same(atSystemModule.ResourceList, systemModule.ResourceList);

            // Another vendor's module at an Agilent module's address is dropped; one in a chassis already is updated.
            PXIChassis chassis = ChassisWithSystemModule();
            PXIPeripheralModule known = Module(11, 0, 0, 4);
            chassis.PeripheralModules.Add(known);
            PXIPeripheralModule update = Module(11, 0, 0, -1);
            update.IsPXIExpress = 1;
            ArrayList others = new ArrayList { Module(7, 0, 0, 9), update };
            // Bus 7 falls in link 1's range, and bus 8 device 13 matches PXI-1 slot 5, so both
            // join chassis 1. Another vendor's module at bus 7 is dropped, and the bus-11 update
            // is merged into the module already known.
            CreatePXISystem.UpdateChassisList(new ArrayList { chassis }, agilent, others, null);

            // The known module stays first, then the Agilent modules follow with their slots: 3
            // from the module, 5 from the slot table.
            Assert.Equal(new[] { "11 4 0", "7 3 1", "8 5 1" },
                chassis.PeripheralModules.Cast<PXIPeripheralModule>().Select(m => m.Bus_num + " " + m.Slot_num + " " + m.Chassis_num));
            Assert.Equal(1, known.IsPXIExpress);
            // A module outside the chassis's bus ranges stays for the caller, outside any chassis.
            Assert.Equal(30, ((PXIPeripheralModule)Assert.Single(agilent)).Bus_num);
            Assert.Empty(others);
        }

        static DeviceInfo Device(int bus, int dev, string vendor, bool agilent)
        {
            DeviceInfo device = new DeviceInfo();
            device.Bus_num = bus;
            device.Dev_num = dev;
            device.Fun_num = 0;
            device.Vendor = vendor;
            device.IsAgilentDev = agilent;
            // Every device gets vendor ID 0x1093. The assertion below uses this to show that the
            // system module took the matching device's ID.
            device.Vendor_ID = 0x1093;
            return device;
        }

        [Fact]
        public void MatchDevToChassisPlacesOtherDevicesByBusRangeAndSlotTable()
        {
            PXIChassis withSystemModule = ChassisWithSystemModule();
            PXIChassis withoutSystemModule = new PXIChassis { Chassis_num = 2 };
            withoutSystemModule.Slots = new[] { new ChassisSlotInfo { Slot_num = 3, Bus_num = 40, Dev_num = 2 } };
            DeviceInfo systemModuleDevice = Device(5, 0, "National Instruments", false);
            ArrayList devices = new ArrayList {
                Device(8, 13, "National Instruments", false),  // PXI-1 slot 5
                Device(7, 1, "National Instruments", false),   // link 1's bus range
                Device(11, 2, "Other (Bridge)", false),        // a vendor in parentheses is not placed by range
                Device(7, 2, "Agilent Technologies", true),    // Agilent devices were placed before
                Device(2, 0, "National Instruments", false),   // outside every chassis
                Device(40, 2, "National Instruments", false),  // slot 3 of the chassis without a system module
                systemModuleDevice };

            // Agilent devices are skipped here. A device at the system module's address only
            // updates the system module, and one outside every range or slot table is not placed.
            CreatePXISystem.MatchDevToChassis(new ArrayList { withSystemModule, withoutSystemModule }, devices);

            // Bus 8 device 13 gets slot 5 from the PXI-1 table. Bus 7 is placed by link range but
            // has no slot, so it gets -1.
            Assert.Equal(new[] { "8 5 1", "7 -1 1" }, withSystemModule.PeripheralModules.Cast<PXIPeripheralModule>()
                .Select(m => m.Bus_num + " " + m.Slot_num + " " + m.Chassis_num));
            // A chassis without a system module can still place devices through its slot table:
            // bus 40 device 2 is slot 3.
            Assert.Equal(new[] { "40 3 2" }, withoutSystemModule.PeripheralModules.Cast<PXIPeripheralModule>()
                .Select(m => m.Bus_num + " " + m.Slot_num + " " + m.Chassis_num));
            Assert.Equal(0x1093, withSystemModule.SModule.Vendor_ID);
        }

        [Fact]
        public void WritePXIConfigWritesChassisThenDevicesInOrderWithInclusiveBarSizes()
        {
            string windir = TestSystem.UseWindir();
            PXIChassis chassis = ChassisWithSystemModule();
            chassis.IsPXIeChassis = 1;
            chassis.Slots = new[] { new ChassisSlotInfo { Slot_num = 1, TrigBus = 2 }, new ChassisSlotInfo { Slot_num = 3, TrigBus = 1, StarTrigBus = 1, StarTriggerLine = 4 } };
            chassis.SModule.ResourceList.Add(Range(1, 0xF7E00000, 0xF7E0FFFF));
            PXIPeripheralModule inChassis = Module(7, 0, 0, 3);
            inChassis.Chassis_num = 1;
            inChassis.ResourceList.Add(Range(2, 0xD000, 0xD07F));
            chassis.PeripheralModules.Add(inChassis);
            // AddedToChassis is 1 on this system module, so it is not written again as its own
            // device. Only bus 32 appears among the free system modules.
            PXISystemModule attached = new PXISystemModule { Bus_num = 5, AddedToChassis = 1 };
            ArrayList agilent = new ArrayList { Module(30, 0, 0, -1), inChassis };
            ArrayList others = new ArrayList { Module(31, 0, 0, -1) };
            ArrayList systemModules = new ArrayList { new PXISystemModule { Bus_num = 32 }, attached };

            // A null entry in the chassis list is passed over.
            WriteFile.WritePXIConfig(new ArrayList { chassis, null }, agilent, others, systemModules, null);

            string[] lines = File.ReadAllLines(Path.Combine(windir, "agPXICfg.ini"));
            Assert.Equal(new[] { "[Version]", "[Chassis1]", "[PxiDevice0]", "[PxiDevice1]", "[PxiDevice2]", "[PxiDevice3]", "[PxiDevice4]" },
                lines.Where(l => l.StartsWith("[")));
            // Written in order: the chassis's system module and modules, then Agilent modules
            // outside any chassis, then other vendors' modules, then free system modules. The
            // module already in the chassis is not written twice.
            Assert.Equal(new[] { "busNumber=5", "busNumber=7", "busNumber=30", "busNumber=31", "busNumber=32" }, lines.Where(l => l.StartsWith("busNumber=")));
            // trigBus comes from the chassis slot, and devices outside a chassis get -1.
            Assert.Equal(new[] { "trigBus=2", "trigBus=1", "trigBus=-1", "trigBus=-1", "trigBus=-1" }, lines.Where(l => l.StartsWith("trigBus=")));
            // Sizes are inclusive: F7E0FFFF minus F7E00000 plus 1 is 0x10000, and D07F minus D000
            // plus 1 is 0x80.
            Assert.Contains("memSizeBar0=0x10000", lines);
            Assert.Contains("memSizeBar0=0x80", lines);
            Assert.Contains("starTrigLine=4", lines);
        }

        [Fact]
        public void EnumerationLogsAndSurvivesMissingDriversAndUnreadableDevices()
        {
            TestSystem.Reset();
            TestSystem.UseHardware("chassis vendor=Agilent Technologies|model=ZX1810|seg1=8");
            // zx1820.ini is a copy of the same description, so both models have a description
            // file.
            string descriptions = TestSystem.WriteFolder("zx1810.ini", File.ReadAllLines(Path.Combine(TestSystem.Root, "stubs", "sample", "ChassisDesc", "zx1810.ini")));
            File.Copy(Path.Combine(descriptions, "zx1810.ini"), Path.Combine(descriptions, "zx1820.ini"));
            TestSystem.SetValue(@"SOFTWARE\PXISA\CurrentVersion\Agilent Technologies", "ChassisDescriptionFilePath", descriptions);
            // A model key without a Library value, and a library without the PXISA exports.
            TestSystem.SetValue(@"SOFTWARE\PXISA\Services\Chassis\Agilent Technologies\ZX1810", "Other", "x");
            TestSystem.SetValue(@"SOFTWARE\PXISA\Services\Chassis\Agilent Technologies\ZX1820", "Library", "libagModInst.so");
            ArrayList chassisList = new ArrayList();

            AgPXIServiceTree.Chassis(chassisList, TestSystem.Log);

            // Neither model yields a chassis. The list stays empty, and each failure is logged
            // with the model name instead of stopping the enumeration.
            Assert.Empty(chassisList);
            Assert.True(TestSystem.Logged("Chassis driver is not found for chassis: zx1810"));
            Assert.True(TestSystem.Logged("Chassis API (GetCount) call failed for chassis: zx1820"));

            // A device whose configuration space cannot be read is kept, unverified.
            DeviceInfo device = new DeviceInfo();
            device.Bus_num = 99;
            device.Dev_num = device.Fun_num = 0;
            device.IsAgilentDev = true;
            // Bus 99 is a device whose configuration space can't be read. It still produces a
            // module, with Verified left at 0.
            ArrayList modules = CreatePXISystem.CreateAgtModuleList(new ArrayList { device }, TestSystem.Log);
            Assert.Equal(0, ((PXIPeripheralModule)Assert.Single(modules)).Verified);
            Assert.True(TestSystem.Logged("Failed to read PCI configuration space"));
        }
    }
}
