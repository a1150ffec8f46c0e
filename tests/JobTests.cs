/*
 * Runs one end-to-end test per service job against doubles: SampleService runs the whole service,
 * and TestSystem fakes hardware, registry values, description folders and the Windows directory.
 * J1 and J2 start and stop the service, then check the written configuration, the log and the
 * shared ready event. J3 runs installutil under mono and inspects the installer types in the
 * assembly. J4 to J7 each call a single stage on fixed input: description-file import, chassis and
 * module discovery through driver libraries, and the PCI listing built from SetupAPI. Section is
 * the shared helper that pulls one bracketed block out of a written ini file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Xunit;

namespace Agilent.TMFramework.Connectivity.Tests
{
    /// <summary>One test a job (J1 to J7 of the design), through the service's own code.</summary>
    public class JobTests
    {
        /// <summary>
        /// Returns the first bracketed section, from its header up to the line before the next
        /// header, that contains the exact line key=value. It returns an empty array when none
        /// does. For example, with lines "[A]","k=1","[B]","k=2" and key k, value 2: start is 2,
        /// end is -1, so 4-2 lines are taken, giving "[B]","k=2".
        /// </summary>
        static string[] Section(string[] lines, string key, string value)
        {
            // The PxiDevice section whose key has this value.
            for (int start = 0; start < lines.Length; start++)
            {
                if (!lines[start].StartsWith("["))
                    continue;
                // Searching from start+1 skips the section's own header. A result of -1 means the
                // section runs to the end of the file.
                int end = Array.FindIndex(lines, start + 1, l => l.StartsWith("["));
                string[] section = lines.Skip(start).Take((end < 0 ? lines.Length : end) - start).ToArray();
                // The match is on the whole line, so "busNumber=1" never matches a line
                // "busNumber=11".
                if (section.Contains(key + "=" + value))
                    return section;
            }
            return new string[0];
        }

        [Fact]
        public void J1_ServiceStartWritesTheConfigurationAndSetsTheReadyEvent()
        {
            using (SampleService service = new SampleService("serial=ZS0042117", "serial=ZS77700012345", "addr=PXI0::20::0::0|", "addr=PXI0::20::0::0|chassis=1|"))
            {
                // The files are read only after the ready event is reported set, so the assertions
                // see the configuration that startup wrote.
                Assert.Equal("set", service.WaitForEvent("set"));
                string[] config = File.ReadAllLines(Path.Combine(service.Windir, "agPXICfg.ini"));
                string resources = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "IxvaRa", "IxvaRa", "PXI", "PxiResources.ini");
                // The copy under common application data must equal agPXICfg.ini line for line.
                Assert.Equal(config, File.ReadAllLines(resources));

                // Chassis sections are written before device sections, so the first section
                // holding chassisNumber=1 is [Chassis1] itself. Subset allows further lines in the
                // section.
                Assert.Subset(new HashSet<string>(Section(config, "chassisNumber", "1")),
                    new HashSet<string> { "[Chassis1]", "modelString=ZX1810", "vendorString=Agilent Technologies", "serialNumber=ZS77700012345" });
                // The system module with its PCI device's IDs and range, in chassis 1.
                Assert.Subset(new HashSet<string>(Section(config, "busNumber", "5")),
                    new HashSet<string> { "chassisNumber=1", "manufId=5564", "modelCode=8449", "memBaseBar0=0xF7E00000", "memSizeBar0=0x10000" });
                // Agilent modules: the PXIe slot number, and the slot from the PXI-1 slot table.
                Assert.Subset(new HashSet<string>(Section(config, "busNumber", "7")),
                    new HashSet<string> { "chassisNumber=1", "slotNumber=3", "memBaseBar0=0x380000000", "memSizeBar0=0x100000", "is64BitBar=1",
                                          "memBaseBar2=0xF7C00000", "memSizeBar2=0x4000" });
                // memTypeBar1=2 is an I/O range, the ResType_IO value. As BAR 1 it follows a range
                // numbered 0 for the same device.
                Assert.Subset(new HashSet<string>(Section(config, "busNumber", "8")),
                    new HashSet<string> { "chassisNumber=1", "slotNumber=5", "memTypeBar1=2", "memBaseBar1=0xD000", "memSizeBar1=0x80" });
                // Another vendor's device on the chassis's bus, its peripheral module and its system module.
                Assert.Subset(new HashSet<string>(Section(config, "busNumber", "9")), new HashSet<string> { "chassisNumber=1", "modelName=ZN5501 Bridge" });
                // manufId 4243 is 0x1093, a vendor ID other than 0x15BC, yet the device is still
                // placed in chassis 1 with a slot.
                Assert.Subset(new HashSet<string>(Section(config, "busNumber", "11")), new HashSet<string> { "chassisNumber=1", "slotNumber=4", "manufId=4243" });
                // The device at bus 20 is written with chassisNumber=0, so it is listed outside
                // chassis 1.
                Assert.Subset(new HashSet<string>(Section(config, "busNumber", "20")), new HashSet<string> { "modelName=zn8301", "chassisNumber=0" });
                // No section may carry busNumber=2.
                Assert.Empty(Section(config, "busNumber", "2"));

                Assert.True(service.Logged("PCI tree is built with count = 6"));
                Assert.True(service.Logged("generic peripheral module driver is loaded successfully"));
                Assert.True(service.Logged("Specific peripheral module driver is successfully loaded"));
                Assert.True(service.Logged("set globally shared event successfully"));
                // By the end of startup the driver file reads "released".
                Assert.Equal("released", File.ReadAllText(service.DriverFile).Trim());
            }
        }

        [Fact]
        public void J2_ServiceStopResetsTheReadyEvent()
        {
            using (SampleService service = new SampleService())
            {
                Assert.Equal("set", service.WaitForEvent("set"));
                // Stopping must move the shared event from set to reset and log a successful stop.
                service.Stop();
                Assert.Equal("reset", service.WaitForEvent("reset"));
                Assert.True(service.Logged("stopped successfully"));
            }
        }

        [Fact]
        public void J3_InstallerRegistersIxvaRaAsLocalSystemService()
        {
            // installutil takes an argument that begins with '/' for an option, so it is given the name alone.
            string exe = typeof(IxvaRa).Assembly.Location;
            // Runs installutil under mono from the assembly's folder and passes only the file
            // name, as the comment above explains. An exit code of 0 means installation finished.
            Process installutil = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + Path.GetFileName(exe))
                { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
            installutil.WaitForExit();
            Assert.Equal(0, installutil.ExitCode);

            // The installers that installutil runs: those marked RunInstaller(true).
            Installer installer = (Installer)Activator.CreateInstance(typeof(IxvaRa).Assembly.GetTypes()
                .Single(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)));
            // Exactly one service installer and one process installer must be present, or Single
            // throws and the test fails.
            ServiceInstaller service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("IxvaRa", service.ServiceName);
            Assert.Equal("Agilent PXI Resource Manager", service.DisplayName);
            Assert.Equal("Provides services to manage PXI resources on system", service.Description);
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
        }

        [Fact]
        public void J4_ProcessSystemDescFileImportsChassisSlotsAndModules()
        {
            // pxisys.ini describes two chassis. Chassis 2 appears only here, and chassis 1 also
            // brings a PXI-1 slot 2 with its PCI address and slot path.
            string[] pxisys = {
                "[System]", "ChassisList = 1,2", "",
                "[Chassis1]", "Model = ZN1085", "Vendor = National Instruments", "SerialNumber = ZS7001", "Slots = 1,2,3", "TriggerBusList = 1", "",
                "[Chassis1Slot2]", "PCIBusNumber = 4", "PCIDeviceNumber = 15", "PCISlotPath = PCIROOT(0)#PCI(1C00)",
                "Vendor = National Instruments", "Model = ZN4070", "ModelInstance = 1", "AddressInfo = pci4::15::0", "SlotType = PXI-1Slot", "",
                "[Chassis1TriggerBus1]", "SlotList = 1,2,3", "",
                "[Chassis2]", "Model = ZN1036", "Vendor = Agilent Technologies", "SerialNumber = ZS7002", "Slots = 1,2", "",
                "[Chassis2StarTrigger1]", "PXI_STAR0 = 2", "; end" };
            string[] pxiesys = {
                "[Chassis1]", "Slots = 1,2,3", "",
                "[Chassis1Slot1]", "SlotType = PXIeSystemSlot2Link", "AddressInfo = PXI0::3::0::0", "Vendor = National Instruments",
                "Model = ZN8135", "SystemSlotLinkWidth1 = 4", "",
                "[Chassis1Slot3]", "SlotType = PXIePeripheralSlot", "PeripheralSlotLinkWidth1 = 8", "AddressInfo = pci5::0::0", "Model = ZN6570", "",
                "[Chassis1StarTrigger1]", "PXI_STAR1 = 3", ".PXI_STAR2 = 2", "",
                "[Chassis1TriggerBus1]", "SlotList = 1,2,3", "; end" };
            ArrayList chassisList = new ArrayList();

            // Runs with a null last argument, unlike the discovery calls below that pass
            // TestSystem.Log.
            Utility.ProcessSystemDescFile(chassisList, pxisys, pxiesys, null);

            Assert.Equal(2, chassisList.Count);
            PXIChassis first = (PXIChassis)chassisList[0], second = (PXIChassis)chassisList[1];
            // Chassis 1 is PXIe because pxiesys.ini describes it, and chassis 2 is not. Only
            // chassis 2's vendor makes IsAgilentChassis 1.
            Assert.Equal(new object[] { 1, "ZN1085", "National Instruments", "ZS7001", 0, 1 },
                new object[] { first.Chassis_num, first.Model, first.Vendor, first.Serial_num, first.IsAgilentChassis, first.IsPXIeChassis });
            Assert.Equal(new[] { 1, 2, 3 }, first.Slots.Select(s => s.Slot_num));
            // Slot 2 has no PXIe section in pxiesys.ini, so its type is empty text.
            Assert.Equal(new[] { "PXIeSystemSlot2Link", "", "PXIePeripheralSlot" }, first.Slots.Select(s => s.Slot_type.ToString()));
            Assert.Equal(8, first.Slots[2].PeripheralSlotLinkWidth1);
            // [Chassis1TriggerBus1] lists slots 1,2,3, so every slot gets trigger bus 1.
            Assert.Equal(new[] { 1, 1, 1 }, first.Slots.Select(s => s.TrigBus));
            Assert.Equal(new[] { 1, 1, 1, 2 }, new[] { first.Slots[2].StarTrigBus, first.Slots[2].StarTriggerLine, first.Slots[1].StarTrigBus, first.Slots[1].StarTriggerLine });
            // The PXI-1 slots from pxisys.ini.
            Assert.Equal(new[] { 4, 15 }, new[] { first.Pxi1Slots[1].Bus_num, first.Pxi1Slots[1].Dev_num });
            Assert.Equal(new[] { "PCIROOT(0)#PCI(1C00)", "PXI-1Slot" }, new[] { first.Pxi1Slots[1].Slot_path.ToString(), first.Pxi1Slots[1].Slot_type.ToString() });
            Assert.Equal(new[] { 1, 1, 1 }, first.Pxi1Slots.Select(s => s.TrigBus));
            // The system slot's module and the peripheral modules.
            Assert.Equal(new object[] { 3, 0, 0, 1, "ZN8135", "PXIeSystemSlot2Link", 4, "ZN1085", "ZS7001" },
                new object[] { first.SModule.Bus_num, first.SModule.Dev_num, first.SModule.Fun_num, first.SModule.Slot_num, first.SModule.Model,
                               first.SModule.Slot_type, first.SModule.SystemSlotLinkWidth1, first.SModule.ChassisModel, first.SModule.ChassisSerialNumber });
            // Modules come from both files in order: ZN4070 from pxisys.ini at pci4::15::0 in slot
            // 2, then ZN6570 from pxiesys.ini at pci5::0::0 in slot 3.
            Assert.Equal(new[] { "ZN4070 4 15 0 2 1", "ZN6570 5 0 0 3 1" }, first.PeripheralModules.Cast<PXIPeripheralModule>()
                .Select(m => m.Model + " " + m.Bus_num + " " + m.Dev_num + " " + m.Fun_num + " " + m.Slot_num + " " + m.Chassis_num));
            Assert.Equal(new object[] { 2, "ZN1036", 1, 0 }, new object[] { second.Chassis_num, second.Model, second.IsAgilentChassis, second.IsPXIeChassis });
            Assert.Equal(new[] { 1, 0 }, new[] { second.Pxi1Slots[1].StarTrigBus, second.Pxi1Slots[1].StarTriggerLine });
        }

        [Fact]
        public void J5_OtherVendorsChassisComeFromTheirChassisDrivers()
        {
            // Resets TestSystem before faking two chassis with the same model, whose seg1 and seg2
            // values give their segment bus numbers.
            TestSystem.Reset();
            TestSystem.UseHardware(
                "chassis vendor=National Instruments|model=NI-ZN1085|seg1=12|seg2=13",
                "chassis vendor=National Instruments|model=NI-ZN1085|seg1=22|seg2=23");
            // Segment 1 covers slots 2 and 3, and segment 2 covers slot 4. With seg1=12 and
            // seg2=13 the PXI-1 slots get buses 12, 12 and 13.
            string descriptions = TestSystem.WriteFolder("zn1085.ini", "[Chassis]", "Model = ZN1085", "Vendor = National Instruments",
                "Slots = 1,2,3,4", "PXI1BusSegmentList = 1,2", "", "[PXI1BusSegment1]", "SlotList = 2,3", "", "[PXI1BusSegment2]", "SlotList = 4", "; end");
            // The description folder and the driver library are found through these registry
            // values, the library under the chassis vendor and model.
            TestSystem.SetValue(@"SOFTWARE\PXISA\CurrentVersion", "ChassisDescriptionFilePath", descriptions);
            TestSystem.SetValue(@"SOFTWARE\PXISA\Services\Chassis\National Instruments\NI-ZN1085", "Library", "libpxisadriver.so");
            // The list starts with one chassis, so the two found are numbered 2 and 3, continuing
            // after the existing entries.
            ArrayList chassisList = new ArrayList { new PXIChassis() };

            OtherPXIServiceTree.Chassis(chassisList, TestSystem.Log);

            Assert.Equal(3, chassisList.Count);
            PXIChassis first = (PXIChassis)chassisList[1], second = (PXIChassis)chassisList[2];
            // The model comes out as "ZN1085", the value in the description file, not the
            // hardware's "NI-ZN1085", and the library path is recorded on the chassis.
            Assert.Equal(new object[] { 2, "ZN1085", 0, 1, "libpxisadriver.so" },
                new object[] { first.Chassis_num, first.Model, first.IsAgilentChassis, first.IsPXIeChassis, first.ChassisDriverPath });
            Assert.Equal(new[] { 12, 13 }, first.PXI1BusNumbers);
            Assert.Equal(new[] { 12, 12, 13 }, first.Pxi1Slots.Select(s => s.Bus_num));
            Assert.Equal(3, second.Chassis_num);
            Assert.Equal(new[] { 22, 22, 23 }, second.Pxi1Slots.Select(s => s.Bus_num));
        }

        [Fact]
        public void J6_AgilentPeripheralModulesComeFromTheirModuleDrivers()
        {
            TestSystem.Reset();
            // The two ZX3301 instances share one PCI address. Each string also gives the module's
            // maximum and negotiated link widths and its slot.
            TestSystem.UseHardware(
                "pmod vendor=Agilent Technologies|model=ZX3402|name=ZX3402 #1|addr=PCI bus 7, device 0, function 0|widthmax=8|widthneg=4|slot=3",
                "pmod vendor=Agilent Technologies|model=ZX3301|name=ZX3301 #1|addr=PCI bus 8, device 13, function 0|widthmax=1|widthneg=1|slot=5",
                "pmod vendor=Agilent Technologies|model=ZX3301|name=ZX3301 #2|addr=PCI bus 8, device 13, function 0|widthmax=1|widthneg=1|slot=5");
            // ZX3402's description file has a slot-detect line, so its slot comes through GetInformationEx.
            string descriptions = TestSystem.WriteFolder("zx3402.ini", "[Module]", "Model = ZX3402", "SlotDetect = GA", "; end");
            // Module descriptions use a key per vendor under CurrentVersion, and each model has
            // its own Library value.
            TestSystem.SetValue(@"SOFTWARE\PXISA\CurrentVersion\Agilent Technologies", "ModuleDescriptionFilePath", descriptions);
            TestSystem.SetValue(@"SOFTWARE\PXISA\Services\Peripheral Modules\Agilent Technologies\ZX3402", "Library", "libpxisadriver.so");
            TestSystem.SetValue(@"SOFTWARE\PXISA\Services\Peripheral Modules\Agilent Technologies\ZX3301", "Library", "libpxisadriver.so");
            ArrayList modules = new ArrayList();

            // Models come back lower-cased. The assertion sorts the described modules, so the
            // check does not depend on discovery order.
            AgPXIServiceTree.PeripheralModules(modules, TestSystem.Log);

            // The second ZX3301 instance, at the same address as the first, is dropped.
            Assert.Equal(new[] { "zx3301 ZX3301 #1 8 13 0 1 1 5", "zx3402 ZX3402 #1 7 0 0 8 4 3" }, modules.Cast<PXIPeripheralModule>()
                .Select(m => m.Model + " " + m.InstanceName + " " + m.Bus_num + " " + m.Dev_num + " " + m.Fun_num + " " +
                             m.PeripheralModuleLinkWidthMax + " " + m.PeripheralModuleLinkWidthNegotiated + " " + m.Slot_num).OrderBy(s => s));
        }

        [Fact]
        public void J7_WritePCITreeListsTheDevicesThatSetupApiReports()
        {
            // The first device has a driver and a memory range followed by an I/O range. The
            // second has no driver and one memory range.
            TestSystem.UseHardware(
                "pci bus=3|dev=0|fun=0|ven=15BC|id=9A01|mfg=Agilent Technologies|desc=ZX9001|path=PCIROOT(0)#PCI(0300)|driver=x\\0001|res=mem:F0000000-F0000FFF,io:E000-E03F",
                "pci bus=4|dev=2|fun=1|ven=1093|id=9A02|mfg=National Instruments|desc=ZN9002|path=PCIROOT(0)#PCI(0400)|res=mem:F1000000-F10000FF");
            string windir = TestSystem.UseWindir();

            // The set stays open while GetAllPCIDevices reads it. Destroying it before writing is
            // allowed because the devices list holds plain values.
            IntPtr set = SetupAPIWrapper.CreatePCIClassDeviceInfoSet();
            ArrayList devices = SetupAPIWrapper.GetAllPCIDevices(set);
            SetupAPIWrapper.DestroyPCIClassDeviceInfoSet(set);

            // Sizes are inclusive: F0000000-F0000FFF gives 0x1000 and E000-E03F gives 0x40. IDs
            // are written in decimal, for example 0x9A01 is 39425. Each device block ends with a
            // blank line.
            Assert.Equal(FileIOErrorCode.FileIOSuccess, WriteFile.WritePCITree(devices));
            Assert.Equal(new[] {
                ";Below is a list of all the PCI devices found on the system",
                "[PCIDevice0]", "busNumber=3", "devNumber=0", "funcNumber=0", "manufId=5564", "modelCode=39425",
                "manufName=Agilent Technologies", "modelName=ZX9001", "slotPath=PCIROOT(0)#PCI(0300)",
                "memTypeBar0=1", "memBaseBar0=0xF0000000", "memSizeBar0=0x1000",
                "memTypeBar1=2", "memBaseBar1=0xE000", "memSizeBar1=0x40", "",
                "[PCIDevice1]", "busNumber=4", "devNumber=2", "funcNumber=1", "manufId=4243", "modelCode=39426",
                "manufName=National Instruments", "modelName=ZN9002", "slotPath=PCIROOT(0)#PCI(0400)",
                "memTypeBar0=1", "memBaseBar0=0xF1000000", "memSizeBar0=0x100", "" },
                File.ReadAllLines(Path.Combine(windir, "PCITree.txt")));
            // The driver and the vendor, which the listing leaves out, come from the same properties.
            Assert.Equal(new[] { 1, 0 }, new[] { ((DeviceInfo)devices[0]).DriverInstalled, ((DeviceInfo)devices[1]).DriverInstalled });
            // IsAgilentDev follows the vendor ID, which is 15BC for the first device and 1093 for
            // the second.
            Assert.Equal(new[] { true, false }, new[] { ((DeviceInfo)devices[0]).IsAgilentDev, ((DeviceInfo)devices[1]).IsAgilentDev });
        }
    }
}
