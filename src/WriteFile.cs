/*
 * Turns enumerated PXI chassis, modules and PCI devices into INI-style text files. WritePXIConfig
 * first logs device counts to an event log. It then builds one list of lines: a header, a
 * [ChassisN] section per chassis, and a [PxiDeviceN] section per device in a fixed order (each
 * chassis's system module and peripherals, then chassis-less modules from both peripheral lists,
 * then unplaced system modules). The same lines go to PxiResources.ini in a PXI folder under the
 * common application data path and to agPXICfg.ini in the Windows directory. WritePCITree writes a
 * PCI device list to PCITree.txt and returns a FileIOErrorCode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Windows;
using System.Windows.Forms;


namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// Each member is a distinct bit, so codes can be combined with bitwise OR. WritePCITree
    /// returns FileIOSuccess or WriteFileError.
    /// </summary>
    [Flags]
    public enum FileIOErrorCode
    {
        FileIOSuccess            = 0x00,
        OpenFileError            = 0x01,
        WriteFileError           = 0x02,
        OtherError               = 0x04,
        NoDeviceFound            = 0x08,
        ChassisListIsNull        = 0x10,
        AgtModuleListIsNull      = 0x20,
        ChassisCountNonZero      = 0x40,
        ModuleCountNonZero       = 0x80
    };

    /// <summary>
    /// InvalidTag is pinned to 0, so the remaining tags take 1 through 7 in declaration order.
    /// Reordering or inserting members changes their numeric values.
    /// </summary>
    public enum DescriptionTags
    {
        InvalidTag = 0,
        System, 
        Chassis,
        PCIBusSegment,
        TriggerBus,
        StarTrigger,
        StarSystemTimingSet,
        Slot
    };

    public class WriteFile
    {
        //
        // Write PXI configuration
        // Only PXI devices are writen into this file
        //
        public static void WritePXIConfig( ArrayList chassisList,
                                           ArrayList agtPModules,
                                           ArrayList otherPModules,
                                           ArrayList systemModules,
                                           EventLog event_log )
        {
            // If any of the four lists is null, the method returns without logging anything,
            // writing any file or reporting an error.
            if ( chassisList != null &&
                 agtPModules != null &&
                 otherPModules != null &&
                 systemModules != null )
            {
                // Count includes null entries. The loop below skips nulls when logging per-chassis
                // counts, so it can log fewer lines than this total.
                Utility.EventViewerWriteEntry("The total number of chassis: " + chassisList.Count.ToString(),
                                                EventLogEntryType.Information, event_log);
                PXIChassis chassis;
                int chassisIndex;
                for(chassisIndex = 0; chassisIndex < chassisList.Count; chassisIndex++)
                {
                    // Chassis entries are cast directly. An entry of another type throws
                    // InvalidCastException here, before the try block, and that exception reaches
                    // the caller.
                    chassis = (PXIChassis)chassisList[chassisIndex];
                    if (chassis != null)
                        Utility.EventViewerWriteEntry("Total number of peripheral modules in chassis " + chassis.Chassis_num.ToString() + " is: " +
                            chassis.PeripheralModules.Count.ToString(), EventLogEntryType.Information, event_log);
                }

                // This logs the size of the whole agtPModules list. The writing loop further down
                // emits only the entries whose Chassis_num is 0, so the logged number can exceed
                // the sections written.
                Utility.EventViewerWriteEntry("Total number of modules not associated with any chassis is: " + agtPModules.Count.ToString(),
                                                EventLogEntryType.Information, event_log);

                Utility.EventViewerWriteEntry("Begin writing configuration files.", EventLogEntryType.Information, event_log);

                PXIChassis chassis_;
                PXIPeripheralModule peripheral_;
                PXISystemModule system_;
            
                // pos numbers every [PxiDeviceN] section from 0 across all four device groups. It
                // advances only when a section is written, so names run PxiDevice0, PxiDevice1, …
                // without gaps or repeats.
                int pos = 0;
                // chassisCount numbers [ChassisN] sections from 1, counting only non-null chassis.
                // It is unrelated to a chassis's own Chassis_num.
                int chassisCount = 0;
                string configFilePath;
                // The trigger values are reset before each in-chassis device. A device whose slot
                // is not found in the chassis slot list is therefore written with 0 for all three,
                // not with the previous device's values.
                int trigger_bus;
                int star_trigger_line;
                int star_trigger_bus;
                // One struct variable is reused for every resource of every device. Each loop
                // iteration overwrites it completely by unboxing.
                DeviceResource resource_item;

                String ImplicitConfigFilePath;
                String ExplicitConfigFilePath;

                // Any exception from here on is logged as an error and swallowed, and the caller
                // is not told. This covers path handling, directory creation, casts of list
                // entries and file writes.
                try
                {
                    // WinForms CommonAppDataPath ends in a version folder. Cutting at the last
                    // separator drops it, so for example C:\ProgramData\A\B\1.0 becomes
                    // C:\ProgramData\A\B.
                    int lastDirectorySeparatorIndex = Application.CommonAppDataPath.LastIndexOf(Path.DirectorySeparatorChar);
                    // The cut happens only when the last separator lies past index 10. A short
                    // path such as C:\X\1.0 (separator at index 4) is kept whole, which keeps the
                    // result from shrinking toward a drive root.
                    if (lastDirectorySeparatorIndex > 10)
                        configFilePath = Application.CommonAppDataPath.Substring(0, lastDirectorySeparatorIndex);
                    else
                        configFilePath = Application.CommonAppDataPath;
                    // CreateDirectory also creates any missing parent folders. The existence check
                    // only avoids a redundant call.
                    configFilePath = Path.Combine(configFilePath, "PXI");
                    if (Directory.Exists(configFilePath) == false)
                        Directory.CreateDirectory(configFilePath);

                    // If windir is not set, the null value concatenates as empty and the path
                    // becomes \agPXICfg.ini on the current drive.
                    ImplicitConfigFilePath = Environment.GetEnvironmentVariable("windir") + "\\" + "agPXICfg.ini";
                    ExplicitConfigFilePath = Path.Combine(configFilePath, "PxiResources.ini");

                    // Nothing is written only when the Windows-directory file is absent and all
                    // four lists are empty. If that file exists but nothing was found, both files
                    // are rewritten with just the header, so earlier device entries are replaced.
                    if (File.Exists(ImplicitConfigFilePath) || chassisList.Count > 0 ||
                        agtPModules.Count > 0 || otherPModules.Count > 0 || systemModules.Count > 0)
                    {
                        // Lines are gathered first and written in one call at the end. An
                        // exception while building them therefore leaves both existing files
                        // untouched.
                        ArrayList pciCfgStrArrayList = new ArrayList();

                        // Header lines are fixed text. The Version value is a literal, not derived
                        // from anything enumerated.
                        pciCfgStrArrayList.Add("[Version]");
                        pciCfgStrArrayList.Add("Version=20100430");
                        pciCfgStrArrayList.Add("UseSimulation=0");
                        pciCfgStrArrayList.Add(" ");
                        pciCfgStrArrayList.Add(";Below is a list of all the PXI devices found on the system");

                        // First pass: one [ChassisN] section per non-null chassis, before any
                        // device section. For example, chassisList {A, null, B} yields [Chassis1]
                        // for A and [Chassis2] for B.
                        foreach (object obj in chassisList)
                        {
                            if (obj != null)
                            {
                                chassisCount++;
                                chassis = (PXIChassis)obj;
                                pciCfgStrArrayList.Add("[Chassis" + chassisCount.ToString() + "]");
                                pciCfgStrArrayList.Add("chassisNumber=" + chassis.Chassis_num.ToString());
                                pciCfgStrArrayList.Add("chassisDriverPath=" + chassis.ChassisDriverPath);
                                pciCfgStrArrayList.Add("modelString=" + chassis.Model);
                                pciCfgStrArrayList.Add("vendorString=" + chassis.Vendor);
                                pciCfgStrArrayList.Add("serialNumber=" + chassis.Serial_num);
                                pciCfgStrArrayList.Add("slotList=" + chassis.SlotList);
                                pciCfgStrArrayList.Add("triggerBusList=" + chassis.TriggerBusList);
                                pciCfgStrArrayList.Add("starTriggerList=" + chassis.StarTriggerList);
                                pciCfgStrArrayList.Add("starSystemTimingSetList=" + chassis.StarSystemTimingSetList);
                                pciCfgStrArrayList.Add("pciBusSegmentList=" + chassis.PXI1BusSegmentList);
                                pciCfgStrArrayList.Add("isAgilentChassis=" + chassis.IsAgilentChassis.ToString());
                                pciCfgStrArrayList.Add("verified=" + chassis.Verified.ToString());
                                pciCfgStrArrayList.Add("parent=" + chassis.Parent);
                                pciCfgStrArrayList.Add("");
                            }
                        }
                        
                        // Second pass over the same list writes device sections. For each chassis,
                        // its system module comes first and then its peripherals, so device
                        // sections are grouped by chassis in list order.
                        foreach (object obj in chassisList)
                        {
                            if (obj != null)
                            {
                                chassis_ = (PXIChassis)obj;                         

                                // A chassis without a system module still has its peripherals
                                // written below. Only the system-module section is skipped.
                                if(chassis_.SModule != null)
                                {
                                    trigger_bus = 0;
                                    star_trigger_line = 0;
                                    star_trigger_bus = 0;

                                  
                                    // Only the value 1 selects Slots. Any other value, including 0
                                    // or an unexpected number, looks slots up in Pxi1Slots.
                                    if (chassis_.IsPXIeChassis == 1)
                                    {
                                        foreach (ChassisSlotInfo si in chassis_.Slots)
                                        {
                                            // The system module's trigger values always come from
                                            // slot 1, whatever its own Slot_num says. If the slot
                                            // list has no slot 1, they stay 0, and the first
                                            // matching entry wins.
                                            if (si.Slot_num == 1)
                                            {
                                                trigger_bus = si.TrigBus;
                                                star_trigger_line = si.StarTriggerLine;
                                                star_trigger_bus = si.StarTrigBus;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (ChassisSlotInfo psi in chassis_.Pxi1Slots)
                                        {
                                            if (psi.Slot_num == 1) //This is a system module, and it should be added to the first slot
                                            {
                                                trigger_bus = psi.TrigBus;
                                                star_trigger_line = psi.StarTriggerLine;
                                                star_trigger_bus = psi.StarTrigBus;
                                                break;
                                            }
                                        }
                                    }

                                     // Write system module first
                                    pciCfgStrArrayList.Add("[PxiDevice" + pos.ToString() + "]");
                                    // The system-module section fills its numeric keys from
                                    // SModule, while the local-bus and link-width keys below are
                                    // fixed constants.
                                    pciCfgStrArrayList.Add("intfNumber=0");
                                    pciCfgStrArrayList.Add("busNumber=" + chassis_.SModule.Bus_num.ToString());
                                    pciCfgStrArrayList.Add("devNumber=" + chassis_.SModule.Dev_num.ToString());
                                    pciCfgStrArrayList.Add("funcNumber=" + chassis_.SModule.Fun_num.ToString());
                                    // chassisNumber comes from the module's own Chassis_num, not
                                    // from the chassis being iterated.
                                    pciCfgStrArrayList.Add("chassisNumber=" + chassis_.SModule.Chassis_num);
                                    pciCfgStrArrayList.Add("slotNumber=" + chassis_.SModule.Slot_num.ToString());
                                    pciCfgStrArrayList.Add("manufId=" + chassis_.SModule.Vendor_ID.ToString());
                                    pciCfgStrArrayList.Add("modelCode=" + chassis_.SModule.Model_ID.ToString());
                                    pciCfgStrArrayList.Add("manufName=" + chassis_.SModule.Vendor);
                                    pciCfgStrArrayList.Add("modelName=" + chassis_.SModule.Model);
                                    pciCfgStrArrayList.Add("slotPath=" + chassis_.SModule.Slot_path);
                                    pciCfgStrArrayList.Add("slotLbusLeft=-1");
                                    pciCfgStrArrayList.Add("slotLbusRight=-1");
                                    pciCfgStrArrayList.Add("trigBus=" + trigger_bus.ToString());
                                    pciCfgStrArrayList.Add("starTrigBus=" + star_trigger_bus.ToString());
                                    pciCfgStrArrayList.Add("starTrigLine=" + star_trigger_line.ToString());

                                    // Each non-null resource adds four keys. Unboxing an entry
                                    // that is not a DeviceResource throws InvalidCastException,
                                    // which the outer catch turns into a logged failure with no
                                    // file written.
                                    foreach (object aObj in chassis_.SModule.ResourceList)
                                    {
                                        if (aObj != null)
                                        {
                                            resource_item = (DeviceResource)aObj;
                                            pciCfgStrArrayList.Add("memTypeBar" + resource_item.bar_num.ToString() + "=" + resource_item.type.ToString());
                                            // Addresses are written as uppercase hex without
                                            // leading zeros, e.g. min 0xF0000000 gives
                                            // memBaseBar0=0xF0000000.
                                            pciCfgStrArrayList.Add("memBaseBar" + resource_item.bar_num.ToString() + "=0x" + resource_item.min.ToString("X"));
                                            // Size treats max as the last address in the range:
                                            // min 0xF0000000 and max 0xF0000FFF give 0x1000. The
                                            // arithmetic is unsigned 64-bit, and max equal to min
                                            // gives size 1.
                                            pciCfgStrArrayList.Add("memSizeBar" + resource_item.bar_num.ToString() + "=0x" + (resource_item.max - resource_item.min + 1).ToString("X"));
                                            // This key carries no bar number. A device with
                                            // several resources repeats is64BitBar within one
                                            // section, one line after each bar's three keys.
                                            pciCfgStrArrayList.Add("is64BitBar=" + resource_item.is64BitBar.ToString());
                                        }
                                    }
                                    pciCfgStrArrayList.Add("memBaseCfg=0");
                                    pciCfgStrArrayList.Add("memSizeCfg=0");
                                    // The system-module section always says isPxiExpress=1,
                                    // whether the chassis is PXIe or not.
                                    pciCfgStrArrayList.Add("isPxiExpress=1");
                                    pciCfgStrArrayList.Add("isAxie=0");
                                    pciCfgStrArrayList.Add("isAgilentDev=" + chassis_.SModule.IsAgilentDev.ToString());
                                    pciCfgStrArrayList.Add("slotLwidth=1");
                                    pciCfgStrArrayList.Add("maxLwidth=1");
                                    pciCfgStrArrayList.Add("actualLwidth=1");
                                    pciCfgStrArrayList.Add("dStarBus=-1");
                                    pciCfgStrArrayList.Add("dStarSet=-1");
                                    pciCfgStrArrayList.Add("driverInstalled=" + chassis_.SModule.DriverInstalled.ToString());
                                    pciCfgStrArrayList.Add("verified=" + chassis_.SModule.Verified.ToString());
                                    pciCfgStrArrayList.Add("");

                                    // pos is bumped only after the section's last line, so the
                                    // next section gets the next number.
                                    pos++;
                                }
                                              
                                // Peripherals are written in list order. Null entries are skipped
                                // and do not consume a pos number.
                                foreach (object cObj in chassis_.PeripheralModules)
                                {
                                    if (cObj != null)
                                    {
                                        peripheral_ = (PXIPeripheralModule)cObj;

                                        trigger_bus = 0;
                                        star_trigger_line = 0;
                                        star_trigger_bus = 0;

                                        // The same slot-list choice as for the system module
                                        // applies, but the match is on the peripheral's own
                                        // Slot_num. For example, a module in slot 5 takes slot 5's
                                        // trigger bus and star trigger values.
                                        if (chassis_.IsPXIeChassis == 1)
                                        {
                                            foreach (ChassisSlotInfo si in chassis_.Slots)
                                            {
                                                if (si.Slot_num == peripheral_.Slot_num)
                                                {
                                                    trigger_bus = si.TrigBus;
                                                    star_trigger_line = si.StarTriggerLine;
                                                    star_trigger_bus = si.StarTrigBus;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            foreach (ChassisSlotInfo psi in chassis_.Pxi1Slots)
                                            {
                                                if (psi.Slot_num == peripheral_.Slot_num)
                                                {
                                                    trigger_bus = psi.TrigBus;
                                                    star_trigger_line = psi.StarTriggerLine;
                                                    star_trigger_bus = psi.StarTrigBus;
                                                    break;
                                                }
                                            }
                                        }

                                        pciCfgStrArrayList.Add("[PxiDevice" + pos.ToString() + "]");
                                        pciCfgStrArrayList.Add("intfNumber=0");
                                        pciCfgStrArrayList.Add("busNumber=" + peripheral_.Bus_num.ToString());
                                        pciCfgStrArrayList.Add("devNumber=" + peripheral_.Dev_num.ToString());
                                        pciCfgStrArrayList.Add("funcNumber=" + peripheral_.Fun_num.ToString());
                                        // As with the system module, this is the module's own
                                        // Chassis_num, so it can differ from the chassis whose
                                        // list holds the module.
                                        pciCfgStrArrayList.Add("chassisNumber=" + peripheral_.Chassis_num);
                                        pciCfgStrArrayList.Add("slotNumber=" + peripheral_.Slot_num.ToString());
                                        pciCfgStrArrayList.Add("manufId=" + peripheral_.Vendor_ID.ToString());
                                        pciCfgStrArrayList.Add("modelCode=" + peripheral_.Model_ID.ToString());
                                        pciCfgStrArrayList.Add("manufName=" + peripheral_.Vendor);
                                        pciCfgStrArrayList.Add("modelName=" + peripheral_.Model);
                                        pciCfgStrArrayList.Add("slotPath=" + peripheral_.Slot_path);
                                        pciCfgStrArrayList.Add("slotLbusLeft=-1");
                                        pciCfgStrArrayList.Add("slotLbusRight=-1");
                                        pciCfgStrArrayList.Add("trigBus=" + trigger_bus.ToString());
                                        pciCfgStrArrayList.Add("starTrigBus=" + star_trigger_bus.ToString());
                                        pciCfgStrArrayList.Add("starTrigLine=" + star_trigger_line.ToString());

                                        foreach (object aObj in peripheral_.ResourceList)
                                        {
                                            if (aObj != null)
                                            {
                                                resource_item = (DeviceResource)aObj;
                                                pciCfgStrArrayList.Add("memTypeBar" + resource_item.bar_num.ToString() + "=" + resource_item.type.ToString());
                                                pciCfgStrArrayList.Add("memBaseBar" + resource_item.bar_num.ToString() + "=0x" + resource_item.min.ToString("X"));
                                                pciCfgStrArrayList.Add("memSizeBar" + resource_item.bar_num.ToString() + "=0x" + (resource_item.max - resource_item.min + 1).ToString("X"));
                                                pciCfgStrArrayList.Add("is64BitBar=" + resource_item.is64BitBar.ToString());
                                            }
                                        }
                                        pciCfgStrArrayList.Add("memBaseCfg=0");
                                        pciCfgStrArrayList.Add("memSizeCfg=0");
                                        // Unlike the system module, the PXI Express flag comes
                                        // from the module itself.
                                        pciCfgStrArrayList.Add("isPxiExpress=" + peripheral_.IsPXIExpress.ToString());
                                        pciCfgStrArrayList.Add("isAxie=0");
                                        pciCfgStrArrayList.Add("isAgilentDev=" + peripheral_.IsAgilentDev.ToString());
                                        pciCfgStrArrayList.Add("slotLwidth=1");
                                        pciCfgStrArrayList.Add("maxLwidth=1");
                                        pciCfgStrArrayList.Add("actualLwidth=1");
                                        pciCfgStrArrayList.Add("dStarBus=-1");
                                        pciCfgStrArrayList.Add("dStarSet=-1");
                                        pciCfgStrArrayList.Add("driverInstalled=" + peripheral_.DriverInstalled.ToString());
                                        pciCfgStrArrayList.Add("verified=" + peripheral_.Verified.ToString());
                                        pciCfgStrArrayList.Add("");

                                        pos++;
                                    }   // end of if
                                }       // end of foreach peripheral

                            }           // end of if
                        }               // end of foreach chassis
            
                        // Only entries with Chassis_num 0 are written here. Entries with any other
                        // Chassis_num are skipped, and nulls are skipped too.
                        foreach(object obj in agtPModules)
                        {
                            if (obj != null)
                            {
                                peripheral_ = (PXIPeripheralModule)obj;
                                if(peripheral_.Chassis_num == 0)
                                {
                                    pciCfgStrArrayList.Add("[PxiDevice" + pos.ToString() + "]");
                                    pciCfgStrArrayList.Add("intfNumber=0");
                                    pciCfgStrArrayList.Add("busNumber=" + peripheral_.Bus_num.ToString());
                                    pciCfgStrArrayList.Add("devNumber=" + peripheral_.Dev_num.ToString());
                                    pciCfgStrArrayList.Add("funcNumber=" + peripheral_.Fun_num.ToString());
                                    // Chassis-less modules get chassisNumber 0 and slotNumber -1.
                                    // Their trigger keys are -1, whereas an in-chassis module with
                                    // no matching slot gets 0.
                                    pciCfgStrArrayList.Add("chassisNumber=0");
                                    pciCfgStrArrayList.Add("slotNumber=-1");
                                    pciCfgStrArrayList.Add("manufId=" + peripheral_.Vendor_ID.ToString());
                                    pciCfgStrArrayList.Add("modelCode=" + peripheral_.Model_ID.ToString());
                                    pciCfgStrArrayList.Add("manufName=" + peripheral_.Vendor);
                                    pciCfgStrArrayList.Add("modelName=" + peripheral_.Model);
                                    pciCfgStrArrayList.Add("slotPath=" + peripheral_.Slot_path);
                                    pciCfgStrArrayList.Add("slotLbusLeft=-1");
                                    pciCfgStrArrayList.Add("slotLbusRight=-1");
                                    pciCfgStrArrayList.Add("trigBus=-1");
                                    pciCfgStrArrayList.Add("starTrigBus=-1");
                                    pciCfgStrArrayList.Add("starTrigLine=-1");

                                    // Resources are emitted with the same four keys and size
                                    // formula as for in-chassis devices.
                                    foreach (object aObj in peripheral_.ResourceList)
                                    {
                                        if (aObj != null)
                                        {
                                            resource_item = (DeviceResource)aObj;
                                            pciCfgStrArrayList.Add("memTypeBar" + resource_item.bar_num.ToString() + "=" + resource_item.type.ToString());
                                            pciCfgStrArrayList.Add("memBaseBar" + resource_item.bar_num.ToString() + "=0x" + resource_item.min.ToString("X"));
                                            pciCfgStrArrayList.Add("memSizeBar" + resource_item.bar_num.ToString() + "=0x" + (resource_item.max - resource_item.min + 1).ToString("X"));
                                            pciCfgStrArrayList.Add("is64BitBar=" + resource_item.is64BitBar.ToString());
                                        }
                                    }
                                    pciCfgStrArrayList.Add("memBaseCfg=0");
                                    pciCfgStrArrayList.Add("memSizeCfg=0");
                                    pciCfgStrArrayList.Add("isPxiExpress=" + peripheral_.IsPXIExpress.ToString());
                                    pciCfgStrArrayList.Add("isAxie=0");
                                    pciCfgStrArrayList.Add("isAgilentDev=" + peripheral_.IsAgilentDev.ToString());
                                    pciCfgStrArrayList.Add("slotLwidth=1");
                                    pciCfgStrArrayList.Add("maxLwidth=1");
                                    pciCfgStrArrayList.Add("actualLwidth=1");
                                    pciCfgStrArrayList.Add("dStarBus=-1");
                                    pciCfgStrArrayList.Add("dStarSet=-1");
                                    pciCfgStrArrayList.Add("driverInstalled=" + peripheral_.DriverInstalled.ToString());
                                    pciCfgStrArrayList.Add("verified=" + peripheral_.Verified.ToString());
                                    pciCfgStrArrayList.Add("");
                                    
                                    pos++;
                                }
                            }
                        }

                        // Other-vendor modules follow the same Chassis_num 0 filter and layout.
                        // They come after agtPModules, and pos continues from there.
                        foreach (object obj in otherPModules)
                        {
                            if (obj != null)
                            {
                                peripheral_ = (PXIPeripheralModule)obj;
                                if(peripheral_.Chassis_num == 0)
                                {
                                    pciCfgStrArrayList.Add("[PxiDevice" + pos.ToString() + "]");
                                    pciCfgStrArrayList.Add("intfNumber=0");
                                    pciCfgStrArrayList.Add("busNumber=" + peripheral_.Bus_num.ToString());
                                    pciCfgStrArrayList.Add("devNumber=" + peripheral_.Dev_num.ToString());
                                    pciCfgStrArrayList.Add("funcNumber=" + peripheral_.Fun_num.ToString());
                                    pciCfgStrArrayList.Add("chassisNumber=0");
                                    pciCfgStrArrayList.Add("slotNumber=-1");
                                    pciCfgStrArrayList.Add("manufId=" + peripheral_.Vendor_ID.ToString());
                                    pciCfgStrArrayList.Add("modelCode=" + peripheral_.Model_ID.ToString());
                                    pciCfgStrArrayList.Add("manufName=" + peripheral_.Vendor);
                                    pciCfgStrArrayList.Add("modelName=" + peripheral_.Model);
                                    pciCfgStrArrayList.Add("slotPath=" + peripheral_.Slot_path);
                                    pciCfgStrArrayList.Add("slotLbusLeft=-1");
                                    pciCfgStrArrayList.Add("slotLbusRight=-1");
                                    pciCfgStrArrayList.Add("trigBus=-1");
                                    pciCfgStrArrayList.Add("starTrigBus=-1");
                                    pciCfgStrArrayList.Add("starTrigLine=-1");

                                    foreach (object aObj in peripheral_.ResourceList)
                                    {
                                        if (aObj != null)
                                        {
                                            resource_item = (DeviceResource)aObj;
                                            pciCfgStrArrayList.Add("memTypeBar" + resource_item.bar_num.ToString() + "=" + resource_item.type.ToString());
                                            pciCfgStrArrayList.Add("memBaseBar" + resource_item.bar_num.ToString() + "=0x" + resource_item.min.ToString("X"));
                                            pciCfgStrArrayList.Add("memSizeBar" + resource_item.bar_num.ToString() + "=0x" + (resource_item.max - resource_item.min + 1).ToString("X"));
                                            pciCfgStrArrayList.Add("is64BitBar=" + resource_item.is64BitBar.ToString());
                                        }
                                    }
                                    pciCfgStrArrayList.Add("memBaseCfg=0");
                                    pciCfgStrArrayList.Add("memSizeCfg=0");
                                    pciCfgStrArrayList.Add("isPxiExpress=" + peripheral_.IsPXIExpress.ToString());
                                    pciCfgStrArrayList.Add("isAxie=0");
                                    pciCfgStrArrayList.Add("isAgilentDev=" + peripheral_.IsAgilentDev.ToString());
                                    pciCfgStrArrayList.Add("slotLwidth=1");
                                    pciCfgStrArrayList.Add("maxLwidth=1");
                                    pciCfgStrArrayList.Add("actualLwidth=1");
                                    pciCfgStrArrayList.Add("dStarBus=-1");
                                    pciCfgStrArrayList.Add("dStarSet=-1");
                                    pciCfgStrArrayList.Add("driverInstalled=" + peripheral_.DriverInstalled.ToString());
                                    pciCfgStrArrayList.Add("verified=" + peripheral_.Verified.ToString());
                                    pciCfgStrArrayList.Add("");

                                    pos++;
                                }
                            }
                        }

                        //Adding all System modules which are not part of a chassis
                        foreach (object obj in systemModules)
                        {
                            if (obj != null)
                            {
                                // A system-module entry of any other type throws
                                // InvalidCastException here. That aborts the whole write through
                                // the outer catch.
                                system_ = (PXISystemModule)obj;
                                // Both conditions are required: Slot_num -1 and AddedToChassis 0.
                                // A module already written as a chassis's SModule is expected to
                                // fail one of them, or it would appear twice.
                                if (system_.Slot_num == -1) //Slot_num = -1 indicates it is associated with no chassis
                                {
                                    if (system_.AddedToChassis == 0) // this system module has not been added to a chassis yet
                                    {
                                        pciCfgStrArrayList.Add("[PxiDevice" + pos.ToString() + "]");
                                        pciCfgStrArrayList.Add("intfNumber=0");
                                        pciCfgStrArrayList.Add("busNumber=" + system_.Bus_num.ToString());
                                        pciCfgStrArrayList.Add("devNumber=" + system_.Dev_num.ToString());
                                        pciCfgStrArrayList.Add("funcNumber=" + system_.Fun_num.ToString());
                                        // Unlike chassis-less peripherals, chassisNumber here is
                                        // the module's own value rather than a forced 0.
                                        pciCfgStrArrayList.Add("chassisNumber=" + system_.Chassis_num.ToString());
                                        pciCfgStrArrayList.Add("slotNumber=-1");
                                        pciCfgStrArrayList.Add("manufId=" + system_.Vendor_ID.ToString());
                                        pciCfgStrArrayList.Add("modelCode=" + system_.Model_ID.ToString());
                                        pciCfgStrArrayList.Add("manufName=" + system_.Vendor);
                                        pciCfgStrArrayList.Add("modelName=" + system_.Model);
                                        pciCfgStrArrayList.Add("slotPath=" + system_.Slot_path);
                                        pciCfgStrArrayList.Add("slotLbusLeft=-1");
                                        pciCfgStrArrayList.Add("slotLbusRight=-1");
                                        pciCfgStrArrayList.Add("trigBus=-1");
                                        pciCfgStrArrayList.Add("starTrigBus=-1");
                                        pciCfgStrArrayList.Add("starTrigLine=-1");

                                        foreach (object aObj in system_.ResourceList)
                                        {
                                            if (aObj != null)
                                            {
                                                resource_item = (DeviceResource)aObj;
                                                pciCfgStrArrayList.Add("memTypeBar" + resource_item.bar_num.ToString() + "=" + resource_item.type.ToString());
                                                pciCfgStrArrayList.Add("memBaseBar" + resource_item.bar_num.ToString() + "=0x" + resource_item.min.ToString("X"));
                                                pciCfgStrArrayList.Add("memSizeBar" + resource_item.bar_num.ToString() + "=0x" + (resource_item.max - resource_item.min + 1).ToString("X"));
                                                pciCfgStrArrayList.Add("is64BitBar=" + resource_item.is64BitBar.ToString());
                                            }
                                        }
                                        pciCfgStrArrayList.Add("memBaseCfg=0");
                                        pciCfgStrArrayList.Add("memSizeCfg=0");
                                        // System-module sections always report isPxiExpress=1, as
                                        // in the in-chassis case.
                                        pciCfgStrArrayList.Add("isPxiExpress=1");
                                        pciCfgStrArrayList.Add("isAxie=0");
                                        pciCfgStrArrayList.Add("isAgilentDev=" + system_.IsAgilentDev.ToString());
                                        pciCfgStrArrayList.Add("slotLwidth=1");
                                        pciCfgStrArrayList.Add("maxLwidth=1");
                                        pciCfgStrArrayList.Add("actualLwidth=1");
                                        pciCfgStrArrayList.Add("dStarBus=-1");
                                        pciCfgStrArrayList.Add("dStarSet=-1");
                                        pciCfgStrArrayList.Add("driverInstalled=" + system_.DriverInstalled.ToString());
                                        pciCfgStrArrayList.Add("verified=" + system_.Verified.ToString());
                                        pciCfgStrArrayList.Add("");

                                        pos++;
                                    }
                                }
                            }
                        }

                        // Each collected entry is turned into a string line for WriteAllLines.
                        string[] _Content = new string[pciCfgStrArrayList.Count];
                        for (int i = 0; i < _Content.Length; i++)
                        {
                            _Content[i] = pciCfgStrArrayList[i].ToString();
                        }
                        // WriteAllLines creates or overwrites each file. The PXI-folder file is
                        // written first, so a failure on the Windows-directory file leaves the two
                        // files with different contents.
                        File.WriteAllLines(ExplicitConfigFilePath, _Content);
                        File.WriteAllLines(ImplicitConfigFilePath, _Content);
                        // The success entry is logged only after both files have been written.
                        Utility.EventViewerWriteEntry("PXI configuration files are successfully written.",
                                                    EventLogEntryType.Information, event_log);
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged. No stack trace is kept and nothing is
                    // rethrown.
                    Utility.EventViewerWriteEntry("Writing PXI configuration files failed with exception. Message = " + ex.Message,
                                                EventLogEntryType.Error, event_log);
                }
            }
        }

 
        //
        // Write PCI tree to windows directory
        // All PCI devices in the given list are writen into this file
        //
        public static FileIOErrorCode WritePCITree(ArrayList devList)
        {
            // The result stays FileIOSuccess unless an exception occurs anywhere below, in which
            // case WriteFileError is returned.
            FileIOErrorCode ret = FileIOErrorCode.FileIOSuccess;
            DeviceInfo dev;
            DeviceResource resource_item;
            // devIndex numbers [PCIDeviceN] sections from 0. Unlike the PXI writer, there is no
            // null check, so every entry advances it.
            int devIndex = 0;

			try
			{
				// The file goes straight into the Windows directory. If windir is unset, the path
				// becomes \PCITree.txt on the current drive.
				string fileName = Environment.GetEnvironmentVariable("windir") + "\\" + "PCITree.txt";                

                ArrayList pciCfgStrArrayList = new ArrayList();
                pciCfgStrArrayList.Add(";Below is a list of all the PCI devices found on the system");

                // A null devList, a null entry or an entry that is not a DeviceInfo throws here.
                // The method then returns WriteFileError without touching the file.
                foreach (object obj in devList)
                {
                    dev = (DeviceInfo)obj;
                    // PCI sections carry only bus, device, function, ID and name keys plus
                    // resources. There are no chassis, slot or trigger keys.
                    pciCfgStrArrayList.Add("[PCIDevice" + devIndex.ToString() + "]");
                    pciCfgStrArrayList.Add("busNumber=" + dev.Bus_num.ToString());
                    pciCfgStrArrayList.Add("devNumber=" + dev.Dev_num.ToString());
                    pciCfgStrArrayList.Add("funcNumber=" + dev.Fun_num.ToString());
                    pciCfgStrArrayList.Add("manufId=" + dev.Vendor_ID.ToString());
                    pciCfgStrArrayList.Add("modelCode=" + dev.Model_ID.ToString());
                    pciCfgStrArrayList.Add("manufName=" + dev.Vendor);
                    pciCfgStrArrayList.Add("modelName=" + dev.Model);
                    pciCfgStrArrayList.Add("slotPath=" + dev.Slot_path.ToString());
                    // Resources use the same inclusive size formula as the PXI sections but add no
                    // is64BitBar line. Null entries are skipped.
                    foreach (object aObj in dev.ResourceList)
                    {
                        if (aObj != null)
                        {
                            resource_item = (DeviceResource)aObj;
                            pciCfgStrArrayList.Add("memTypeBar" + resource_item.bar_num.ToString() + "=" + resource_item.type.ToString());
                            pciCfgStrArrayList.Add("memBaseBar" + resource_item.bar_num.ToString() + "=0x" + resource_item.min.ToString("X"));
                            pciCfgStrArrayList.Add("memSizeBar" + resource_item.bar_num.ToString() + "=0x" + (resource_item.max - resource_item.min + 1).ToString("X"));
                        }
                    }
                    // A blank line ends each section.
                    pciCfgStrArrayList.Add("");

                    devIndex++;
                }

                string[] _Content = new string[pciCfgStrArrayList.Count];
                for (int i = 0; i < _Content.Length; i++)
                {
                    _Content[i] = pciCfgStrArrayList[i].ToString();
                }
                // The file is replaced only after every line was built. An exception during
                // building leaves any earlier PCITree.txt as it was.
                File.WriteAllLines(fileName, _Content);
                  
			}
			catch(Exception)
			{
				// Exception details are discarded. Every failure, whether from building lines or
				// writing the file, maps to the same WriteFileError code.
				ret = FileIOErrorCode.WriteFileError;
			}

			return ret;
        }
    }

}
