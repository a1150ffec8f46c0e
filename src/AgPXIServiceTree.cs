/*
 * Finds PXI chassis, peripheral modules and system modules of one vendor in the PXISA services
 * tree under HKEY_LOCAL_MACHINE and appends them to ArrayLists the caller supplies. Each
 * enumeration method follows the same path: read registry keys to find model subkeys and each
 * model's driver library path, load that driver, ask it for an instance count, query each 1-based
 * instance, then free the driver before moving on to the next model. Description files, found
 * through a directory path stored in the registry, fill a chassis template and supply a
 * slot-detection section for peripheral modules. New entries are checked against what the list
 * already holds before being added. Progress and failures go to the supplied EventLog through
 * Utility.EventViewerWriteEntry, and exceptions are logged inside the enumeration methods, so
 * callers get a possibly partial list rather than an exception.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using System.Text;
using System.Diagnostics;

namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// Summary description for AgPXIServiceTree.
    /// </summary>

    public class AgPXIServiceTree
    {
        /// <summary>
        /// Vendor name used both as the last subkey of every registry path below and as the vendor
        /// argument of every driver call, so the registry layout and the drivers must agree on this
        /// exact text.
        /// </summary>
        private const string pxiVendor = "Agilent Technologies";
        /// <summary>
        /// Vendor key under CurrentVersion that holds the ChassisDescriptionFilePath,
        /// ModuleDescriptionFilePath and PeripheralModuleDriverPath values read by the methods
        /// below.
        /// </summary>
        private const string pxiDescFileKeyPath = @"SOFTWARE\PXISA\CurrentVersion\" + pxiVendor;
        /// <summary>
        /// Each subkey of this key is a chassis model name; that subkey's Library value is the path
        /// of the chassis driver DLL for the model.
        /// </summary>
        private const string pxiChassisKeyPath = @"SOFTWARE\PXISA\Services\Chassis\" + pxiVendor;
        /// <summary>
        /// Each subkey of this key is a system module model name, with the driver DLL path in its
        /// Library value.
        /// </summary>
        private const string pxiSystemModulesKeyPath = @"SOFTWARE\PXISA\Services\System Modules\" + pxiVendor;
        /// <summary>
        /// Each subkey of this key is a peripheral module model name, with the driver DLL path in
        /// its Library value.
        /// </summary>
        private const string pxiPeripheralModulesKeyPath = @"SOFTWARE\PXISA\Services\Peripheral Modules\" + pxiVendor;

        #region "chassis-related functions"

        /// <summary>
        /// Appends one PXIChassis for each chassis instance the drivers report, unless an entry
        /// with the same vendor and model already owns the instance's first PXI1 bus number; then
        /// that entry only gets its bus numbers refreshed. A null list makes the method do nothing.
        /// Chassis_num continues from the list's count on entry: with 2 entries present and a model
        /// reporting 3 instances, they get numbers 3, 4 and 5, and a merged instance still uses up
        /// its number.
        /// </summary>
        public static void Chassis(ArrayList chassisList, EventLog event_log)
        {
            // Declared outside the null check because the console listing at the end reuses it.
            PXIChassis pChassisToCheck;
            if (null != chassisList)
            {
                PXIChassis pChassis;
                int ret;
                // Instance count from the driver; reset to 0 before each model's GetCount call.
                int nCount = 0;
                // Driver-side index of the chassis instance, reset for each model and raised once
                // per instance that has slots.
                int nChassisIndex = 0;
                // Receives the PCI root bus number for one PXI1 bus segment from the driver.
                int nRootBusNumber = 0;
                string pDescFilePath = string.Empty;
                string pChassisKeyPath;
                string pChassisDrvLibPath = string.Empty;
                string descFilePath = string.Empty;
                string[] pDescription;
                // Taken once on entry, so numbering does not follow later Adds or merges; each
                // reported instance raises it by one whether or not it is added.
                int numChassis = chassisList.Count;
               
                // One driver wrapper serves every model: each model loads its DLL into it and
                // frees it before the next model is handled.
                PXIChassisDriver pChassisDriver = new PXIChassisDriver();
                try
                {
                    // The chassis description directory is required; if the key or its value is
                    // missing the method logs and returns before any chassis model is looked at,
                    // leaving chassisList unchanged.
                    using (RegistryKey myRegKey1 = Registry.LocalMachine.OpenSubKey(pxiDescFileKeyPath))
                    {
                        if (null != myRegKey1)
                        {
                            // Directory searched below for each model's description file; the cast
                            // assumes the value is stored as a string.
                            Object obj = myRegKey1.GetValue("ChassisDescriptionFilePath");
                            if (null != obj)
                            {
                                pDescFilePath = (string)obj;
                            }
                            else
                            {
                                Utility.EventViewerWriteEntry("Agilent chassis description file path is not set in the registry.",
                                    EventLogEntryType.Error, event_log);
                                Utility.EventViewerWriteEntry("Agilent chassis is not enumerated/installed.",
                                    EventLogEntryType.Warning, event_log);
                                // Returning from inside the using block still disposes the key.
                                return ;
                            }
                        }
                        else
                        {
                            Utility.EventViewerWriteEntry("Registry is not set for retrieving Agilent chassis/module description file.",
                                    EventLogEntryType.Error, event_log);
                            Utility.EventViewerWriteEntry("Agilent chassis (if any) is not enumerated/installed.",
                                    EventLogEntryType.Information, event_log);
                            // Same early exit when the vendor key itself is absent, logged as an
                            // error plus an information entry.
                            return ;
                        }
                    }
                    // The subkey names found here drive the whole loop: each name is used to find
                    // the description file, to build the model's registry path and to address the
                    // driver.
                    using (RegistryKey myRegKey1 = Registry.LocalMachine.OpenSubKey(pxiChassisKeyPath))
                    {
                        if (null != myRegKey1)
                        {
                            string[] sChassisNames = myRegKey1.GetSubKeyNames();
                            foreach (string sChassisName in sChassisNames)
                            {
                                // FindFile looks for this model's file in the description
                                // directory; an empty result skips the model with a warning at the
                                // end of the loop body.
                                descFilePath = Utility.FindFile(pDescFilePath, sChassisName);
                                if (descFilePath != string.Empty)
                                {
                                    // The file is read once per model and its lines serve both the
                                    // template and every instance of the model.
                                    pDescription = File.ReadAllLines(descFilePath);
                                    // Reset for every model so a Library value from the previous
                                    // model cannot carry over.
                                    pChassisDrvLibPath = string.Empty;
                                    // Same path as pxiChassisKeyPath with the model name appended.
                                    pChassisKeyPath = @"SOFTWARE\PXISA\Services\Chassis\" + pxiVendor + @"\" + sChassisName;
                                    using (RegistryKey myRegKey2 = Registry.LocalMachine.OpenSubKey(pChassisKeyPath))
                                    {
                                        // If the model subkey cannot be opened, the path stays
                                        // empty and the "DLL not found" branch reports it.
                                        if (null != myRegKey2)
                                        {
                                            Object obj = myRegKey2.GetValue("Library");
                                            if (null != obj)
                                            {
                                                pChassisDrvLibPath = (string)obj;
                                            }
                                            else
                                            {
                                                Utility.EventViewerWriteEntry("Chassis driver is not found for chassis: " + sChassisName + ". Skip processing",
                                                    EventLogEntryType.Warning, event_log);
                                                // Skips to the next model; the using block disposes
                                                // the key and no driver has been loaded yet, so
                                                // nothing needs freeing.
                                                continue;
                                            }
                                        }
                                    }
                                    // An empty path here means the model subkey could not be
                                    // opened or its Library value was an empty string.
                                    if (pChassisDrvLibPath != string.Empty)
                                    {
                                        // load DLL
                                        pChassisDriver.LoadPXIChassisDriver(pChassisDrvLibPath);

                                        // A nonzero handle is taken as a successful load. A
                                        // zero handle leads to the "failed to load"
                                        // warning.
                                        if (pChassisDriver.DriverHandle != IntPtr.Zero)
                                        {
                                            // process API calls
                                            nCount = 0;
                                            // Restarted per model so the first instance with slots
                                            // is index 1 for the driver.
                                            nChassisIndex = 0;
                                            // A zero return with a positive count enumerates the
                                            // instances; a negative return is logged as a failure;
                                            // a zero return with no instances, or a positive
                                            // return, falls through to the free below without
                                            // logging.
                                            ret = pChassisDriver.PXISA_Chassis_GetCount(pxiVendor, sChassisName, out nCount);
                                            if (0 == ret && nCount > 0)
                                            {
                                                Utility.EventViewerWriteEntry("The number of instances for chassis model: " + sChassisName + ", is: " +
                                                    nCount.ToString(), EventLogEntryType.Information, event_log);
                                                // One template per model, filled from the
                                                // description lines; every instance of the model is
                                                // built from it.
                                                pChassis = new PXIChassis();
                                                // Tag processing runs before description processing
                                                // on the same template and the same lines.
                                                Utility.ProcessChassisTag(pChassis, pDescription, event_log);
                                                Utility.ProcessChassisDesc(pChassis, pDescription, event_log);

                                                // Instance numbers run from 1 to nCount.
                                                for (int i = 1; i <= nCount; i++)
                                                {
                                                    // Console trace of the instance being processed,
                                                    // separate from the event log.
                                                    Console.WriteLine("For instance number: " + i.ToString() + "\t#######################################");
                                                    // Example: numChassis was 2 on entry, so the first
                                                    // instance of the first model becomes chassis 3.
                                                    numChassis++; // increment the chassis counter
                                                    // Each instance is built from the model template
                                                    // through the PXIChassis(PXIChassis) constructor and
                                                    // then given its own number, flags and driver path.
                                                    pChassisToCheck = new PXIChassis(pChassis);
                                                    pChassisToCheck.Chassis_num = numChassis;
                                                    // Both flags are set for every chassis found here,
                                                    // whatever the description file contains.
                                                    pChassisToCheck.IsAgilentChassis = 1;
                                                    pChassisToCheck.IsPXIeChassis = 1;
                                                    pChassisToCheck.ChassisDriverPath = pChassisDrvLibPath;
                                                    // Slots come from the template, so all instances of
                                                    // a model agree: either every instance is processed
                                                    // or the first one hits the break below and none of
                                                    // the model is added.
                                                    if (pChassisToCheck.Slots.Length > 0)
                                                    {
                                                        nRootBusNumber = 0;
                                                        // Raised only for instances with slots, so with the
                                                        // break above it tracks i: instance 1 gets index 1,
                                                        // instance 2 gets index 2.
                                                        nChassisIndex++;
                                                        // One driver query per PXI1 bus segment;
                                                        // PXI1BusNumbers is written with the same index as
                                                        // PXI1BusSegmentListArray, so it must be at least as
                                                        // long, or the exception ends enumeration through
                                                        // the outer catch.
                                                        for (int index = 0; index < pChassisToCheck.PXI1BusSegmentListArray.Length; index++)
                                                        {
                                                            // nRootBusNumber receives the PCI bus number for this
                                                            // segment. The number is stored per segment and
                                                            // copied into every slot that belongs to it.
                                                            ret = pChassisDriver.PXISA_Chassis_GetPCIRootBusNumber(
                                                                pxiVendor, sChassisName, pChassisToCheck.PXI1BusSegmentListArray[index],
                                                                nChassisIndex, out nRootBusNumber);
                                                            // On success the bus number is stored for the
                                                            // segment and copied into each of its slots; on
                                                            // failure the segment gets a marker value and its
                                                            // slots keep whatever Bus_num they already had.
                                                            if (0 == ret)
                                                            {
                                                                Utility.EventViewerWriteEntry("PCI bus number for PXI1 bus segment number " +
                                                                    pChassisToCheck.PXI1BusSegmentListArray[index].ToString() + " is: " + nRootBusNumber.ToString() +
                                                                    " for chassis: " + pChassisToCheck.Model, EventLogEntryType.Information, event_log);
                                                                pChassisToCheck.PXI1BusNumbers[index] = nRootBusNumber;
                                                                // PXI1BusSegArray[index] lists the slot numbers of
                                                                // this segment, each matched to a Pxi1Slots entry by
                                                                // Slot_num. Example: segment 0 holds slots {2, 3}
                                                                // and the driver returns bus 5, so the entries for
                                                                // slots 2 and 3 get Bus_num 5; a slot number with no
                                                                // matching entry is ignored.
                                                                for (int k = 0; k < pChassisToCheck.PXI1BusSegArray[index].Length; k++)
                                                                {
                                                                    int slot_num = pChassisToCheck.PXI1BusSegArray[index][k];
                                                                    for (int m = 0; m < pChassisToCheck.Pxi1Slots.Length; m++)
                                                                    {
                                                                        if (pChassisToCheck.Pxi1Slots[m].Slot_num == slot_num)
                                                                        {
                                                                            pChassisToCheck.Pxi1Slots[m].Bus_num = nRootBusNumber;
                                                                            // Only the first entry with that slot number is
                                                                            // updated.
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for PXI1 bus segment number " +
                                                                    pChassisToCheck.PXI1BusSegmentListArray[index].ToString() + " for chassis: " + pChassisToCheck.Model,
                                                                     EventLogEntryType.Warning, event_log);
                                                                pChassisToCheck.PXI1BusNumbers[index] = -100;//at present such a value should never occur as a BusNumber!
                                                                pChassisToCheck.Verified = 0; // set chassis description file as unverified
                                                            }
                                                        }
                                                        // Device and function numbers are fetched in a
                                                        // separate pass over every PXI1 slot, so a failed
                                                        // bus lookup above does not stop them.
                                                        for (int index = 0; index < pChassisToCheck.Pxi1Slots.Length; index++)
                                                        {
                                                            short nDevNum = 0;
                                                            short nFunNum = 0;
                                                            // The slot is addressed by model name, instance
                                                            // index and its Slot_num; the driver fills both out
                                                            // values.
                                                            ret = pChassisDriver.PXISA_Chassis_GetDevFunNumbers(pxiVendor, sChassisName, nChassisIndex, 
                                                                pChassisToCheck.Pxi1Slots[index].Slot_num, out nDevNum, out nFunNum);
                                                            if (0 == ret)
                                                            {
                                                                pChassisToCheck.Pxi1Slots[index].Dev_num = nDevNum;
                                                                pChassisToCheck.Pxi1Slots[index].Fun_num = nFunNum;
                                                                Utility.EventViewerWriteEntry("PXI1 device and function numbers for slot: " +
                                                                    pChassisToCheck.Pxi1Slots[index].Slot_num.ToString() + " of chassis: " + pChassisToCheck.Model + " are " +
                                                                    nDevNum.ToString() + " and " + nFunNum.ToString(), EventLogEntryType.Information, event_log);
                                                            }
                                                            else
                                                            {
                                                                Utility.EventViewerWriteEntry("Failed to retrieve PXI1 device and function numbers for slot: " + 
                                                                    pChassisToCheck.Pxi1Slots[index].Slot_num.ToString() + " of chassis: " + pChassisToCheck.Model, 
                                                                    EventLogEntryType.Warning, event_log);
                                                                // -1 in both numbers marks a slot whose lookup
                                                                // failed, and the chassis is marked unverified
                                                                // below.
                                                                pChassisToCheck.Pxi1Slots[index].Dev_num = -1;
                                                                pChassisToCheck.Pxi1Slots[index].Fun_num = -1;
                                                                pChassisToCheck.Verified = 0;
                                                            }
                                                        }

                                                        // Merge step. With an empty list the instance is
                                                        // added without any comparison.
                                                        if (chassisList.Count > 0)
                                                        {
                                                            bool bFound = false;
                                                            // With no bus numbers there is nothing to match on,
                                                            // so bFound stays false and the instance is added.
                                                            if (pChassisToCheck.PXI1BusNumbers.Length > 0)
                                                            {
                                                                // Scans every existing entry, including chassis
                                                                // added earlier in this same call for earlier
                                                                // instances or models; null entries are skipped.
                                                                foreach (Object obj in chassisList)
                                                                {
                                                                    if (obj != null)
                                                                    {
                                                                        PXIChassis pCh = (PXIChassis)obj;
                                                                        if (pCh.Pxi1Slots.Length > 0)
                                                                        {
                                                                            foreach (ChassisSlotInfo info in pCh.Pxi1Slots)
                                                                            {
                                                                                // Match rule: some slot of an existing entry has the
                                                                                // bus number of this instance's first segment.
                                                                                // Example: an entry has a slot on bus 5 and this
                                                                                // instance's PXI1BusNumbers[0] is 5; with equal
                                                                                // vendor and model this counts as the same chassis.
                                                                                if (info.Bus_num == pChassisToCheck.PXI1BusNumbers[0])
                                                                                {
                                                                                    // Vendor and model are compared ignoring case and
                                                                                    // leading or trailing spaces; both sides need
                                                                                    // non-null values or the exception ends enumeration.
                                                                                    if (string.Equals(pCh.Vendor.ToLower().Trim(' '), pChassisToCheck.Vendor.ToLower().Trim(' ')))
                                                                                    {
                                                                                        if (string.Equals(pCh.Model.ToLower().Trim(' '), pChassisToCheck.Model.ToLower().Trim(' ')))
                                                                                        {
                                                                                            bFound = true;
                                                                                            // The existing entry gets a new array holding this
                                                                                            // instance's bus numbers; its slots and other fields
                                                                                            // stay as they were, and the new instance is
                                                                                            // dropped.
                                                                                            pCh.PXI1BusNumbers = new int[pChassisToCheck.PXI1BusNumbers.Length];
                                                                                            pCh.ChassisDriverPath = pChassisToCheck.ChassisDriverPath; // This is not needed, but being assigned for imminent possibility of moving this variable to outer for loop.
                                                                                            Array.Copy(pChassisToCheck.PXI1BusNumbers, pCh.PXI1BusNumbers, pChassisToCheck.PXI1BusNumbers.Length);
                                                                                            // Leaves the slot loop; the bFound check below then
                                                                                            // leaves the scan of the list.
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        if (bFound)
                                                                        {
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // Added only if no existing entry matched.
                                                            if (!bFound) chassisList.Add(pChassisToCheck);
                                                        }
                                                        else
                                                        {
                                                            chassisList.Add(pChassisToCheck);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Utility.EventViewerWriteEntry("Bad chassis description file format (slots cannot be parsed) for chassis: " +
                                                            sChassisName + ". Skip processing...", EventLogEntryType.Error, event_log);
                                                        // Leaves the instance loop for this model; the
                                                        // driver is still freed after the loop.
                                                        break;
                                                    }
                                                }
                                            }
                                            else if (ret < 0)
                                            {
                                                // A negative GetCount return is treated as a call
                                                // failure for the whole model.
                                                Utility.EventViewerWriteEntry("Chassis API (GetCount) call failed for chassis: " + sChassisName + ". Skip processing...",
                                                    EventLogEntryType.Warning, event_log);
                                                // Freed here because the continue skips the shared
                                                // free below.
                                                pChassisDriver.FreePXIChassisDriver();
                                                continue;
                                            }
                                            // The warnings for a failed load and for a missing DLL
                                            // never load anything to free.
                                            pChassisDriver.FreePXIChassisDriver();
                                        }
                                        else
                                        {
                                            // A zero handle after loading means the DLL could not
                                            // be loaded, so there is nothing to free for this
                                            // model.
                                            Utility.EventViewerWriteEntry("Failed to load chassis driver for chassis: " + sChassisName + ". Skip processing...",
                                                EventLogEntryType.Warning, event_log);
                                        }
                                    }
                                    else
                                    {
                                        Utility.EventViewerWriteEntry("Chassis driver DLL not found for chassis: " + sChassisName + ". Skip processing...",
                                            EventLogEntryType.Warning, event_log);
                                    }
                                }
                                else
                                {
                                    Utility.EventViewerWriteEntry("Chassis description file is not found for chassis: " + sChassisName + ". Skip processing...", 
                                        EventLogEntryType.Warning, event_log);
                                }
                            }
                        }
                        else
                        {
                            // No chassis of this vendor registered; the method still reaches the
                            // console listing, which shows only entries already in the list.
                            Utility.EventViewerWriteEntry("Agilent Technologies is not found as chassis vendor in the registry.", 
                                EventLogEntryType.Information, event_log);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as an unreadable description file or a failed cast, ends
                    // enumeration of all remaining models; entries added before it stay in the
                    // list.
                    Utility.EventViewerWriteEntry("Unknown failure in process Agilent chassis. Message: " + ex.Message,
                        EventLogEntryType.Error, event_log);
                    // Frees the driver that may still be loaded for the model being processed when
                    // the exception occurred.
                    pChassisDriver.FreePXIChassisDriver();
                }
            }

            // Just for development time testing of the parsing logic
            if (null != chassisList && chassisList.Count > 0)
            {
                // Prints the bus numbers of every non-null entry to the console, including entries
                // the caller supplied, after the enumeration has finished or stopped.
                foreach (Object obj in chassisList)
                {
                    if (obj != null)
                    {
                        pChassisToCheck = (PXIChassis)obj;

                        foreach (int nBusNumber in pChassisToCheck.PXI1BusNumbers)
                            Console.WriteLine("PXI bus segment bus number: " + nBusNumber.ToString() + " for chassis number: " + pChassisToCheck.Chassis_num.ToString());
                    }
                }
            }
        }
        #endregion

        #region "peripheral module-related functions"
        /// <summary>
        /// This function enumerates peripheral modules installed in the PC using PXIServicesTree and appends a list of PXIPeripheralModule structures.
        /// </summary>
        public static void PeripheralModules(ArrayList peripheralModuleList, EventLog event_log)
        {
            // A null list makes the method do nothing, not even log the final count.
            if (null != peripheralModuleList)
            {
                // Unlike the chassis path, the module description directory is optional: if it is
                // not in the registry this stays empty and FindFile is still called with it.
                string pDescFilePath = string.Empty;
                // One driver wrapper is reused; each model loads its DLL into it and frees it
                // after processing.
                PXIPeripheralModuleDriver pModuleDriver = new PXIPeripheralModuleDriver();
                try
                {
                    using (RegistryKey myRegKey1 = Registry.LocalMachine.OpenSubKey(pxiDescFileKeyPath))
                    {
                        if (null != myRegKey1)
                        {
                            Object obj = myRegKey1.GetValue("ModuleDescriptionFilePath");
                            if (null != obj)
                            {
                                pDescFilePath = (string)obj;
                            }
                        }
                    }

                    // Each subkey name of the peripheral modules key is a model name used for the
                    // description file search, the registry path and the driver calls.
                    using (RegistryKey myRegKey1 = Registry.LocalMachine.OpenSubKey(pxiPeripheralModulesKeyPath))
                    {
                        if (null != myRegKey1)
                        {
                            string[] sModuleNames = myRegKey1.GetSubKeyNames();
                            foreach (string sModuleName in sModuleNames)
                            {
                                // Reset for each model so one model's slot-detection section
                                // cannot carry over to the next.
                                string sEntry = string.Empty;
                                string sect = string.Empty;
                                string descFilePath = Utility.FindFile(pDescFilePath, sModuleName);
                                if (descFilePath != string.Empty)
                                {
                                    string[] pDescription = File.ReadAllLines(descFilePath);
                                    // Takes the first non-empty line that contains "slotdetect" in
                                    // any letter case; later matches are ignored, and with no
                                    // match sEntry stays empty when passed to GetStringValue.
                                    foreach (string line in pDescription)
                                    {
                                        if (!line.Equals(string.Empty) && line.ToLower().IndexOf("slotdetect") >= 0)
                                        {
                                            sEntry = line;
                                            break;
                                        }
                                    }
                                    // The value extracted here decides below whether the slot
                                    // number is read with GetInformation or with GetInformationEx.
                                    sect = Utility.GetStringValue(sEntry);
                                }

                                // The Library value is required; a missing model subkey or value
                                // gives the "driver not found" warning and the model is skipped.
                                string sModuleDrvLibPath = string.Empty;
                                string sModuleKeyPath = @"SOFTWARE\PXISA\Services\Peripheral Modules\" + pxiVendor + @"\" + sModuleName;
                                using (RegistryKey myRegKey2 = Registry.LocalMachine.OpenSubKey(sModuleKeyPath))
                                {
                                    if (null != myRegKey2)
                                    {
                                        Object obj = myRegKey2.GetValue("Library");

                                        if (null != obj)
                                        {
                                            sModuleDrvLibPath = (string)obj;
                                        }
                                    }
                                }

                                if (sModuleDrvLibPath != string.Empty)
                                {
                                    // Loads this model's DLL into the shared wrapper; a zero
                                    // handle afterwards means the load failed.
                                    pModuleDriver.LoadPXIPeripheralModuleDriver(sModuleDrvLibPath);
                                    if (pModuleDriver.DriverHandle != IntPtr.Zero)
                                    {
                                        int iInstanceCount = 0;
                                        // Same return convention as the chassis path: zero with a
                                        // positive count enumerates, a negative return is logged,
                                        // other results enumerate nothing.
                                        int ret = pModuleDriver.PXISA_PeripheralModule_GetCount(pxiVendor, sModuleName, out iInstanceCount);

                                        if (0 == ret && iInstanceCount > 0)
                                        {
                                            Utility.EventViewerWriteEntry("Peripheral module: " + sModuleName + " has " + iInstanceCount.ToString() + " instance(s).", 
                                                EventLogEntryType.Information, event_log);
                                            // Three parallel arrays, indexed by instance number
                                            // minus one, record the bus, device and function of
                                            // each instance that was added; slots of skipped
                                            // instances keep -1.
                                            int[] busArray = new int[iInstanceCount];
                                            int[] devArray = new int[iInstanceCount];
                                            int[] funArray = new int[iInstanceCount];
                                            for (int i = 0; i < iInstanceCount; i++)
                                            {
                                                busArray[i] = -1;
                                                devArray[i] = -1;
                                                funArray[i] = -1;
                                            }
                                            // Instance numbers passed to the driver run from 1 to
                                            // the count.
                                            for (int i = 1; i <= iInstanceCount; i++)
                                            {
                                                bool bAlreadySeen = false;
                                                PXIPeripheralModule peripheralModule = new PXIPeripheralModule();
                                                // 500-character buffers handed to GetName to receive
                                                // the instance name and the address text.
                                                StringBuilder InstanceName = new StringBuilder(500);
                                                StringBuilder InstanceAddressInfo = new StringBuilder(500);

                                                // The returned name and address text identify the
                                                // instance in every later GetInformation call; a
                                                // nonzero return skips the instance without any log
                                                // entry.
                                                ret = pModuleDriver.PXISA_PeripheralModule_GetName(pxiVendor, sModuleName, i, InstanceName, InstanceAddressInfo);

                                                if (0 == ret)
                                                {
                                                    peripheralModule.Vendor = pxiVendor;
                                                    peripheralModule.Model = sModuleName;
                                                    peripheralModule.InstanceName = InstanceName.ToString();
                                                    peripheralModule.AddressInfo = InstanceAddressInfo.ToString();
                                                    peripheralModule.ModelInstance = i;
                                                    int nBus = -1;
                                                    int nDev = -1;
                                                    int nFun = -1;
                                                    // Bus, device and function numbers are parsed from
                                                    // the driver's address text and are what the
                                                    // duplicate check below compares.
                                                    Utility.ParseAgtAddressInfo(InstanceAddressInfo.ToString(), out nBus, out nDev, out nFun);
                                                    peripheralModule.Bus_num = nBus;
                                                    peripheralModule.Dev_num = nDev;
                                                    peripheralModule.Fun_num = nFun;

                                                    // Each attribute query is independent: a failure
                                                    // logs a warning and leaves that field at its
                                                    // default while the instance is still processed.
                                                    int Attribute = 0;
                                                    ret = pModuleDriver.PXISA_PeripheralModule_GetInformation(peripheralModule.InstanceName, peripheralModule.AddressInfo,
                                                        (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_LINK_WIDTH_MAX, out Attribute);
                                                    if (0 == ret)
                                                    {
                                                        peripheralModule.PeripheralModuleLinkWidthMax = Attribute;
                                                    }
                                                    else
                                                    {
                                                        Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for module: " + sModuleName,
                                                            EventLogEntryType.Warning, event_log);
                                                    }
                                                    Attribute = 0;
                                                    ret = pModuleDriver.PXISA_PeripheralModule_GetInformation(peripheralModule.InstanceName, peripheralModule.AddressInfo,
                                                        (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_LINK_WIDTH_NEGOTIATED, out Attribute);
                                                    if (0 == ret)
                                                    {
                                                        peripheralModule.PeripheralModuleLinkWidthNegotiated = Attribute;
                                                    }
                                                    else
                                                    {
                                                        Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for module: " + sModuleName,
                                                            EventLogEntryType.Warning, event_log);
                                                    }
                                                    // Without a slot-detection section the plain query
                                                    // reads the slot; with one, the Ex variant receives
                                                    // the section text as an extra argument.
                                                    if (sect == string.Empty)
                                                    {
                                                        Attribute = 0;
                                                        ret = pModuleDriver.PXISA_PeripheralModule_GetInformation(peripheralModule.InstanceName, peripheralModule.AddressInfo,
                                                            (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_PXI_SLOT, out Attribute);
                                                        if (0 == ret)
                                                        {
                                                            peripheralModule.Slot_num = Attribute;
                                                        }
                                                        else
                                                        {
                                                            Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for module: " + sModuleName,
                                                                EventLogEntryType.Warning, event_log);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Attribute = 0;
                                                        ret = pModuleDriver.PXISA_PeripheralModule_GetInformationEx(peripheralModule.InstanceName,
                                                            peripheralModule.AddressInfo, sect, (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_PXI_SLOT, out Attribute);
                                                        if (0 == ret)
                                                        {
                                                            peripheralModule.Slot_num = Attribute;
                                                        }
                                                        else
                                                        {
                                                            Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformationEx) failed for module: " + sModuleName,
                                                                EventLogEntryType.Warning, event_log);
                                                        }
                                                    }
                                                    // this extra found check is added for a weird behavior observed for Juno AXIe-DAC22G module which appears more
                                                    // than once in the XML file. Ideally, this code should not be needed, but may be needed to deal with some
                                                    // black-listed I/O adapters that appear more than once in the registry.
                                                    if (i > 1)
                                                    {
                                                        // Compares with the recorded slots 0 to i-2, which
                                                        // belong to earlier instances. Example: with 3
                                                        // instances, instance 3 checks slots 0 and 1; if
                                                        // instance 2 was recorded at bus 4, device 0,
                                                        // function 0 and instance 3 parses to the same,
                                                        // instance 3 is not added and slot 2 stays -1.
                                                        for (int ind = 0; ind <= i - 2; ind++)
                                                        {
                                                            if (peripheralModule.Bus_num == busArray[ind] && peripheralModule.Dev_num == devArray[ind] && 
                                                                peripheralModule.Fun_num == funArray[ind])
                                                            {
                                                                // found duplicate, so Add does not happen in that case.
                                                                bAlreadySeen = true;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    if (!bAlreadySeen)
                                                    {
                                                        // Only added instances are recorded, so later
                                                        // instances are compared against what actually went
                                                        // into the list.
                                                        busArray[i - 1] = peripheralModule.Bus_num;
                                                        devArray[i - 1] = peripheralModule.Dev_num;
                                                        funArray[i - 1] = peripheralModule.Fun_num;

                                                        peripheralModuleList.Add(peripheralModule);
                                                    }
                                                }
                                            }
                                        }
                                        else if (ret < 0)
                                        {
                                            Utility.EventViewerWriteEntry("Module driver API call failed for module: " + sModuleName, EventLogEntryType.Warning, event_log);
                                        }
                                        // Freed after every model whose driver loaded, whether or
                                        // not GetCount succeeded.
                                        pModuleDriver.FreePXIPeripheralModuleDriver();
                                    }
                                    else
                                    {
                                        // The load failed, so there is nothing to free for this
                                        // model.
                                        Utility.EventViewerWriteEntry("Failed to load module driver for module: " + sModuleName, EventLogEntryType.Warning, event_log);
                                    }
                                }
                                else
                                {
                                    Utility.EventViewerWriteEntry("Module driver not found for module: " + sModuleName, EventLogEntryType.Warning, event_log);
                                }
                            }
                        }
                        else
                        {
                            // Without the peripheral modules key no models are processed, but the
                            // final count is still logged.
                            Utility.EventViewerWriteEntry("Failed to open Agilent Technologies peripheral module registry key.", 
                                EventLogEntryType.Warning, event_log);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the remaining models; modules added before it stay in the
                    // list.
                    Utility.EventViewerWriteEntry("Retrieving Agilent peripheral module raised an exception. Message = " + ex.Message,
                        EventLogEntryType.Warning, event_log);
                    // Frees the driver that may still be loaded for the model being processed.
                    pModuleDriver.FreePXIPeripheralModuleDriver();
                }

                // The count is the size of the whole list, including entries the caller passed in.
                Utility.EventViewerWriteEntry("Total number of Agilent peripheral modules found is: " + peripheralModuleList.Count.ToString(),
                    EventLogEntryType.Information, event_log);
            }
        }

        /// <summary>
        /// Returns the PeripheralModuleDriverPath value of the vendor key under CurrentVersion, or
        /// an empty string when the key or the value is missing. There is no exception handling, so
        /// registry errors and a non-string value reach the caller.
        /// </summary>
        public static string GetGenericPeripheralModuleDriverPath()
        {
            string genericPeripheralModuleDriverPath = string.Empty;
            // Opened read-only and disposed on leaving the block.
            using (RegistryKey myRegKey1 = Registry.LocalMachine.OpenSubKey(pxiDescFileKeyPath))
            {
                if (null != myRegKey1)
                {
                    Object obj = myRegKey1.GetValue("PeripheralModuleDriverPath");

                    if (null != obj)
                    {
                        genericPeripheralModuleDriverPath = (string)obj;
                    }
                }
            }
            return genericPeripheralModuleDriverPath;
        }

        /// <summary>
        /// Returns the Library value of the given model's subkey under the peripheral modules key,
        /// or an empty string when the subkey or the value is missing; the model name is appended
        /// to the path as given, with no trimming or checks.
        /// </summary>
        public static string GetSpecificPeripheralModuleDriverPath(string model)
        {
            string specificPeripheralModuleDriverPath = string.Empty;
            string sModuleKeyPath = @"SOFTWARE\PXISA\Services\Peripheral Modules\" + pxiVendor + @"\" + model;
            using (RegistryKey myRegKey2 = Registry.LocalMachine.OpenSubKey(sModuleKeyPath))
            {
                if (null != myRegKey2)
                {
                    Object obj = myRegKey2.GetValue("Library");

                    if (null != obj)
                    {
                        specificPeripheralModuleDriverPath = (string)obj;
                    }
                }
            }
            return specificPeripheralModuleDriverPath;
        }

        /// <summary>
        /// Fills the maximum and negotiated link widths for one module using a driver the caller
        /// has already loaded. The instance is identified by its InstanceName value together with
        /// its AddressInfo. Failures are logged, and the fields are left as they were.
        /// </summary>
        public static void GetPeripheralModuleInformation(PXIPeripheralModule pModuleInstance, PXIPeripheralModuleDriver pModuleDriver, EventLog event_log)
        {
            // Exceptions from either call are logged as errors and not rethrown; loading and
            // freeing the driver is left to the caller.
            try
            {
                // Both queries use the same instance name and address text; a nonzero return
                // leaves the matching field unchanged.
                int ret;
                int Attribute = 0;
                ret = pModuleDriver.PXISA_PeripheralModule_GetInformation(pModuleInstance.InstanceName, pModuleInstance.AddressInfo,
                    (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_LINK_WIDTH_MAX, out Attribute);
                if (0 == ret)
                {
                    pModuleInstance.PeripheralModuleLinkWidthMax = Attribute;
                }
                else
                {
                    Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for module: " + pModuleInstance.Model,
                        EventLogEntryType.Warning, event_log);
                }
                // Reset so the second query does not start from the first result.
                Attribute = 0;
                ret = pModuleDriver.PXISA_PeripheralModule_GetInformation(pModuleInstance.InstanceName, pModuleInstance.AddressInfo,
                    (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_LINK_WIDTH_NEGOTIATED, out Attribute);
                if (0 == ret)
                {
                    pModuleInstance.PeripheralModuleLinkWidthNegotiated = Attribute;
                }
                else
                {
                    Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for module: " + pModuleInstance.Model,
                        EventLogEntryType.Warning, event_log);
                }
            }
            catch (Exception ex)
            {
                Utility.EventViewerWriteEntry("Exception raised in retrieving peripheral module information for: " + pModuleInstance.Model +
                    ". Exception message: " + ex.Message, EventLogEntryType.Error, event_log);
            }
        }
        #endregion

        #region "system module-related functions"
        /// <summary>
        /// Collects system module instances for every model subkey of the vendor through the
        /// per-model overload and merges them into systemModuleList. A null list makes the method
        /// do nothing; a missing vendor key is logged and ends the method.
        /// </summary>
        public static void SystemModules(ArrayList systemModuleList, EventLog event_log)
        {
            if (null != systemModuleList)
            {
                try
                {
                    // Receives one model's instances, always a list, possibly empty.
                    ArrayList myList ;
                    using (RegistryKey myRegKey1 = Registry.LocalMachine.OpenSubKey(pxiSystemModulesKeyPath))
                    {
                        if (null != myRegKey1)
                        {
                            // Each subkey name is a system module model name passed to the
                            // overload below.
                            string[] sSysModuleNames = myRegKey1.GetSubKeyNames();
                            foreach (string sSysModuleName in sSysModuleNames)
                            {
                                // The overload loads, queries and frees that model's driver
                                // itself, so no driver is held between iterations here.
                                myList = SystemModules(sSysModuleName, event_log);

                                if (myList.Count > 0)
                                {
                                    // When the list is still empty, the whole batch is added with
                                    // no duplicate check; after that each entry is compared
                                    // against every list entry, including entries just added from
                                    // the same batch.
                                    if (systemModuleList.Count > 0)
                                    {
                                        foreach (Object obj in myList)
                                        {
                                            bool bAlreadySeen = false;
                                            if (obj != null)
                                            {
                                                PXISystemModule module1 = (PXISystemModule)obj;
                                                foreach (Object obj1 in systemModuleList)
                                                {
                                                    if (obj1 != null)
                                                    {
                                                        PXISystemModule module2 = (PXISystemModule)obj1;
                                                        // An entry is a duplicate when chassis vendor,
                                                        // chassis model, chassis serial number, module
                                                        // vendor and module model all match ignoring case
                                                        // and outer spaces, and Bus_num is equal. Example:
                                                        // two instances reading the same chassis EEPROM text
                                                        // on the same bus collapse into one entry.
                                                        if (string.Equals(module1.ChassisVendor.ToLower().Trim(' '), module2.ChassisVendor.ToLower().Trim(' ')))
                                                        {
                                                            if (string.Equals(module1.ChassisModel.ToLower().Trim(' '), module2.ChassisModel.ToLower().Trim(' ')))
                                                            {
                                                                if (string.Equals(module1.ChassisSerialNumber.ToLower().Trim(' '), module2.ChassisSerialNumber.ToLower().Trim(' ')))
                                                                {
                                                                    if (string.Equals(module1.Vendor.ToLower().Trim(' '), module2.Vendor.ToLower().Trim(' ')))
                                                                    {
                                                                        // Module model and bus number are tested together as
                                                                        // the last step of the match.
                                                                        if (string.Equals(module1.Model.ToLower().Trim(' '), module2.Model.ToLower().Trim(' ')) && module1.Bus_num == module2.Bus_num)
                                                                        {
                                                                            bAlreadySeen = true; // found duplicate, so Add does not happen in that case.
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Null batch entries never reach this point, so they
                                                // are not added.
                                                if (!bAlreadySeen)
                                                {
                                                    systemModuleList.Add(obj);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // AddRange keeps the batch's order and adds its null
                                        // entries too.
                                        systemModuleList.AddRange(myList);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Utility.EventViewerWriteEntry("Agilent system module is not found in the PXI Services Tree.", EventLogEntryType.Information, event_log);
                            // Returning inside the using block still disposes the key.
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the model loop; batches merged before it stay in the list.
                    Utility.EventViewerWriteEntry("Exception raised in processing system modules. Message = " + ex.Message, EventLogEntryType.Error, event_log);
                }
            }
        }

        /// <summary>
        /// Returns a new list of the instances of one system module model; a missing key, missing
        /// Library value, failed driver load or failed GetCount gives an empty list, never null.
        /// </summary>
        public static ArrayList SystemModules(string sModuleModel, EventLog event_log)
        {
            ArrayList systemModuleList = new ArrayList();
            PXISystemModuleDriver pModuleDriver = new PXISystemModuleDriver();
            try
            {
                // The parent key is opened only to confirm it exists; the Library value is read
                // from the model's own subkey.
                using (RegistryKey myRegKey1 = Registry.LocalMachine.OpenSubKey(pxiSystemModulesKeyPath))
                {
                    int iModuleCount = 0;
                    int iBus, iDev, iFun;
                    if (null != myRegKey1)
                    {
                        int ret;
                        string sModuleDrvLibPath = string.Empty;
                        string sModuleKeyPath = @"SOFTWARE\PXISA\Services\System Modules\" + pxiVendor + @"\" + sModuleModel;

                        // A missing model subkey leaves the path empty, so the "not found" warning
                        // is logged.
                        using (RegistryKey myRegKey2 = Registry.LocalMachine.OpenSubKey(sModuleKeyPath))
                        {
                            if (null != myRegKey2)
                            {
                                Object obj = myRegKey2.GetValue("Library");

                                if (null != obj)
                                {
                                    sModuleDrvLibPath = (string)obj;
                                }
                            }
                        }

                        if (sModuleDrvLibPath != string.Empty)
                        {
                            // Loads this model's DLL; a zero handle afterwards means the load
                            // failed and nothing needs freeing.
                            pModuleDriver.LoadPXISystemModuleDriver(sModuleDrvLibPath);
                            if (pModuleDriver.DriverHandle != IntPtr.Zero)
                            {
                                iModuleCount = 0;
                                // A zero return with a positive count enumerates, a negative
                                // return is logged, and other results skip straight to the free.
                                ret = pModuleDriver.PXISA_SystemModule_GetCount(pxiVendor, sModuleModel, out iModuleCount);
                                if (0 == ret && iModuleCount > 0)
                                {
                                    Utility.EventViewerWriteEntry(iModuleCount.ToString() + " instances of Agilent system module: " + 
                                        sModuleModel + " found.", EventLogEntryType.Information, event_log);
                                    // Instance numbers passed to the driver run from 1 to the
                                    // count.
                                    for (int i = 1; i <= iModuleCount; i++)
                                    {
                                        StringBuilder sb_name = new StringBuilder(500);
                                        StringBuilder sb_addinfo = new StringBuilder(500);
                                        PXISystemModule systemModule = new PXISystemModule();
                                        // A new 256-byte buffer per instance receives the chassis
                                        // EEPROM contents further down.
                                        systemModule.ChassisEEPROM = new byte[256];

                                        // Name and address text identify the instance in every
                                        // later query; a nonzero return skips the instance and it
                                        // is not added.
                                        ret = pModuleDriver.PXISA_SystemModule_GetName(pxiVendor, sModuleModel, i, sb_name, sb_addinfo);
                                        if (0 == ret)
                                        {
                                            Utility.EventViewerWriteEntry("Agilent system module model: " + sModuleModel + ", instance name: " + sb_name.ToString() +
                                                ", address info: " + sb_addinfo.ToString(), EventLogEntryType.Information, event_log);
                                            systemModule.Vendor = pxiVendor;
                                            systemModule.Model = sModuleModel;
                                            systemModule.InstanceName = sb_name.ToString();
                                            systemModule.AddressInfo = sb_addinfo.ToString();
                                            systemModule.ModelInstance = i;
                                            systemModule.IsAgilentDev = 1; // simply because AgPXIServicesTree assumes that all chassis and devices are Agilent-only at present!
                                            iBus = 0;
                                            iDev = 0;
                                            iFun = 0;
                                            // A different address parser from the one used for
                                            // peripheral modules; it fills bus, device and
                                            // function from the address text.
                                            Utility.ParseAddressInfoEx1(systemModule.AddressInfo, out iBus, out iDev, out iFun);
                                            systemModule.Bus_num = iBus;
                                            systemModule.Dev_num = iDev;
                                            systemModule.Fun_num = iFun;
                                        }
                                        else
                                        {
                                            Utility.EventViewerWriteEntry("Failed to retrieve instance name and address info for Agilent system module model: " + sModuleModel,
                                                EventLogEntryType.Warning, event_log);
                                            continue;
                                        }

                                        // The link count decides which link-specific attributes
                                        // are read; if this query fails all of them are skipped,
                                        // but the EEPROM read still runs and the instance is still
                                        // added.
                                        int iCount = 0;
                                        ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                            (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_COUNT, out iCount);
                                        if (0 == ret)
                                        {
                                            Utility.EventViewerWriteEntry("Number of links for Agilent system module model: " + sModuleModel + " is: " +
                                                iCount.ToString(), EventLogEntryType.Information, event_log);
                                            int iAttribute = 0;
                                            // Bus and subordinate bus numbers for links 1 and 2
                                            // are read for any link count that was retrieved; each
                                            // failure only logs a warning.
                                            ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER, out iAttribute);
                                            if (0 == ret)
                                            {
                                                Utility.EventViewerWriteEntry("PCI bus number of link 1 is: " + iAttribute.ToString() +
                                                    " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                systemModule.PCIBusNumberOfLink1 = iAttribute;
                                            }
                                            else
                                            {
                                                Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 1 for Agilent system module model: " + sModuleModel,
                                                    EventLogEntryType.Warning, event_log);
                                            }
                                            iAttribute = 0;
                                            ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER_LNK2, out iAttribute);
                                            if (0 == ret)
                                            {
                                                Utility.EventViewerWriteEntry("PCI bus number of link 2 is: " + iAttribute.ToString() +
                                                    " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                systemModule.PCIBusNumberOfLink2 = iAttribute;
                                            }
                                            else
                                            {
                                                Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 2 for Agilent system module model: " + sModuleModel,
                                                    EventLogEntryType.Warning, event_log);
                                            }
                                            iAttribute = 0;
                                            ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER, out iAttribute);
                                            if (0 == ret)
                                            {
                                                Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 1 is: " + iAttribute.ToString() +
                                                    " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                systemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink1 = iAttribute;
                                            }
                                            else
                                            {
                                                Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 1 for Agilent system module model: " +
                                                    sModuleModel, EventLogEntryType.Warning, event_log);
                                            }
                                            iAttribute = 0;
                                            ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK2, out iAttribute);
                                            if (0 == ret)
                                            {
                                                Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 2 is: " + iAttribute.ToString() +
                                                    " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                systemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink2 = iAttribute;
                                            }
                                            else
                                            {
                                                Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 2 for Agilent system module model: " +
                                                    sModuleModel, EventLogEntryType.Warning, event_log);
                                            }
                                            // With two links the maximum widths of links 1 and 2
                                            // go into width fields 1 and 2; width failures are not
                                            // logged. Link counts other than 2 or 4 leave all
                                            // width fields unset.
                                            if (iCount == 2)
                                            {
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    systemModule.ControllerModuleLinkWidth1 = iAttribute;
                                                }
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK2, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    systemModule.ControllerModuleLinkWidth2 = iAttribute;
                                                }
                                            }
                                            else if (iCount == 4)
                                            {
                                                // With four links the widths come from the LNK3 to
                                                // LNK6 attributes and fill width fields 1 to 4 in
                                                // that order; the bus and subordinate bus numbers of
                                                // links 3 and 4 are also read below.
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK3, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    systemModule.ControllerModuleLinkWidth1 = iAttribute;
                                                }
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK4, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    systemModule.ControllerModuleLinkWidth2 = iAttribute;
                                                }
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK5, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    systemModule.ControllerModuleLinkWidth3 = iAttribute;
                                                }
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK6, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    systemModule.ControllerModuleLinkWidth4 = iAttribute;
                                                }
                                                iAttribute = 0;
                                                // Link 3 and 4 bus numbers are read only in the
                                                // four-link case; failures are logged as warnings.
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER_LNK3, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    Utility.EventViewerWriteEntry("PCI bus number of link 3 is: " + iAttribute.ToString() +
                                                        " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                    systemModule.PCIBusNumberOfLink3 = iAttribute;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 3 for Agilent system module model: " + sModuleModel,
                                                        EventLogEntryType.Warning, event_log);
                                                }
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER_LNK4, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    Utility.EventViewerWriteEntry("PCI bus number of link 4 is: " + iAttribute.ToString() +
                                                        " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                    systemModule.PCIBusNumberOfLink4 = iAttribute;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 4 for Agilent system module model: " + sModuleModel,
                                                        EventLogEntryType.Warning, event_log);
                                                }
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK3, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 3 is: " + iAttribute.ToString() +
                                                        " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                    systemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink3 = iAttribute;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 3 for Agilent system module model: " + sModuleModel, 
                                                        EventLogEntryType.Warning, event_log);
                                                }
                                                iAttribute = 0;
                                                ret = pModuleDriver.PXISA_SystemModule_GetInformation(systemModule.InstanceName, systemModule.AddressInfo,
                                                    (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK4, out iAttribute);
                                                if (0 == ret)
                                                {
                                                    Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 4 is: " + iAttribute.ToString() +
                                                        " for Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                    systemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink4 = iAttribute;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 4 for Agilent system module model: " +
                                                        sModuleModel, EventLogEntryType.Warning, event_log);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Utility.EventViewerWriteEntry("Failed to retrieve number of links for Agilent system module model: " + sModuleModel,
                                                EventLogEntryType.Warning, event_log);
                                        }
                                        // Fills the 256-byte buffer; on failure the chassis
                                        // vendor, model and serial fields are not set here and the
                                        // instance is still added.
                                        ret = pModuleDriver.PXISA_SystemModule_GetChassisEeprom(systemModule.InstanceName, systemModule.AddressInfo, systemModule.ChassisEEPROM);
                                        if (ret == 0)
                                        {
                                            Utility.EventViewerWriteEntry("Chassis EEPROM is successfully retrieved by system module API for Agilent system module: " + 
                                                systemModule.InstanceName, EventLogEntryType.Information, event_log);
                                            // The 256 bytes are decoded as Latin-1 into 256 chars,
                                            // one a byte, and the fields are then cut out by
                                            // character position.
                                            Decoder latin1Decoder = Encoding.GetEncoding(28591).GetDecoder();
                                            // Sized to the buffer so each byte has a character at
                                            // the same position.
                                            char[] chars = new char[256];
                                            latin1Decoder.GetChars(systemModule.ChassisEEPROM, 0, 256, chars, 0);

                                            char[] vendorChars = new char[60];
                                            char[] modelChars = new char[40];
                                            char[] serialChars = new char[13];
                                            // Fixed character windows: vendor from positions 5 to
                                            // 64, model from 65 to 104, serial number from 106 to
                                            // 118; position 105 and the rest of the buffer are not
                                            // read.
                                            Array.Copy(chars, 5, vendorChars, 0, 60);
                                            Array.Copy(chars, 65, modelChars, 0, 40);
                                            Array.Copy(chars, 106, serialChars, 0, 13);

                                            // Each field ends at its first NUL, or fills its whole
                                            // window.
                                            systemModule.ChassisVendor = new string(vendorChars).Split('\0')[0];
                                            // Example: a model window of "ABC" followed by NULs
                                            // gives "ABC"; a window with no NUL keeps all 40
                                            // characters, trailing spaces included.
                                            systemModule.ChassisModel = new string(modelChars).Split('\0')[0];
                                            systemModule.ChassisSerialNumber = new string(serialChars).Split('\0')[0];

                                            Utility.EventViewerWriteEntry("Chassis EEPROM reports chassis vendor: " + systemModule.ChassisVendor +
                                                ", chassis model: " + systemModule.ChassisModel + ", and chassis SN: " + systemModule.ChassisSerialNumber,
                                                EventLogEntryType.Information, event_log);
                                        }
                                        else
                                        {
                                            Utility.EventViewerWriteEntry("Failed to retrieve chassis EEPROM for system module: " + systemModule.InstanceName,
                                                EventLogEntryType.Warning, event_log);
                                        }
                                        // Added with whatever the link and EEPROM queries managed
                                        // to fill in.
                                        systemModuleList.Add(systemModule);
                                    }
                                }
                                else if (ret < 0)
                                {
                                    Utility.EventViewerWriteEntry("System module driver API (GetCount) call failed for: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                }
                                // Freed once per model, after all its instances have been
                                // processed.
                                pModuleDriver.FreePXISystemModuleDriver();
                            }
                            else
                            {
                                Utility.EventViewerWriteEntry("Failed to load system module driver for system module: " + sModuleModel, EventLogEntryType.Warning, event_log);
                            }
                        }
                        else
                        {
                            // No Library value for this model, so nothing is loaded and an empty
                            // list is returned.
                            Utility.EventViewerWriteEntry("System module drive is not found for: " + sModuleModel, EventLogEntryType.Warning, event_log);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.EventViewerWriteEntry("Exception raised in processing sysem module: " + sModuleModel + ". Message = " + ex.Message, EventLogEntryType.Warning, event_log);
                // Frees the model's driver if it was loaded when the exception occurred; instances
                // already added are still returned.
                pModuleDriver.FreePXISystemModuleDriver();
            }

            // Returned even after an exception, holding the instances gathered up to that point.
            return systemModuleList;
        }
        #endregion
    }
}
