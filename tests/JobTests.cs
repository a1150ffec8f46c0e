using System;
using System.Collections;
using System.IO;
using Xunit;

namespace Agilent.TMFramework.Connectivity.Tests
{
    /// <summary>One test a job (J1 to J7 of the design), through the service's own code.</summary>
    public class JobTests
    {
        [Fact]
        public void J7_WritePCITreeListsTheDevicesThatSetupApiReports()
        {
            TestSystem.UseHardware(
                "pci bus=3|dev=0|fun=0|ven=15BC|id=9A01|mfg=Agilent Technologies|desc=ZX9001|path=PCIROOT(0)#PCI(0300)|driver=x\\0001|res=mem:F0000000-F0000FFF,io:E000-E03F",
                "pci bus=4|dev=2|fun=1|ven=1093|id=9A02|mfg=National Instruments|desc=ZN9002|path=PCIROOT(0)#PCI(0400)|res=mem:F1000000-F10000FF");
            string windir = TestSystem.UseWindir();

            IntPtr set = SetupAPIWrapper.CreatePCIClassDeviceInfoSet();
            ArrayList devices = SetupAPIWrapper.GetAllPCIDevices(set);
            SetupAPIWrapper.DestroyPCIClassDeviceInfoSet(set);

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
            Assert.Equal(new[] { true, false }, new[] { ((DeviceInfo)devices[0]).IsAgilentDev, ((DeviceInfo)devices[1]).IsAgilentDev });
        }
    }
}
