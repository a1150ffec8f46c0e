/*
 * Finds PXI hardware listed in the PXISA services tree under HKEY_LOCAL_MACHINE and appends what
 * it finds to lists the caller supplies. Chassis and system modules come from the single vendor
 * subkey fixed in the key path constants, and peripheral modules come from every vendor subkey
 * that passes a name filter. Each model is handled the same way: read its "Library" registry
 * value, load that driver into a wrapper object, ask for an instance count, query each instance
 * numbered from 1, then free the driver so the wrapper can load the next model. Chassis also need
 * a description file, found in a folder named in the registry and parsed once per model into a
 * template that each instance copies. Problems are written to the EventLog and the affected model
 * or instance is skipped, so a partial list is a normal result.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Text;

using System.ServiceProcess;
using Microsoft.Win32;

namespace Agilent.TMFramework.Connectivity
{
    #region OtherPXIServiceTree class

    /// <summary>
    /// Every member is static and the only class-level data are constants, so the public methods
    /// share no state and can be called in any order; each one opens the registry keys it needs
    /// itself.
    /// </summary>
    public class OtherPXIServiceTree
    {
        #region Instance variables and constants

        // registry key strings

        private const string pxiVendor = "National Instruments";

        /// <summary>
        /// Holds the "ChassisDescriptionFilePath" value that Chassis needs before it does anything,
        /// and the "ModuleDescriptionFilePath" value read by PeripheralModules.
        /// </summary>
        private const string pxiDescFileKeyPath = @"SOFTWARE\PXISA\CurrentVersion";

        /// <summary>
        /// Each subkey under this key is a chassis model, and each model key carries a "Library"
        /// value naming its driver.
        /// </summary>
        private const string pxiChassisKeyPath = @"SOFTWARE\PXISA\Services\Chassis\National Instruments";

        /// <summary>
        /// Each subkey is a system module model whose "Library" value names its driver; the
        /// per-model SystemModules overload appends the model name to this path.
        /// </summary>
        private const string pxiSystemModulesKeyPath = @"SOFTWARE\PXISA\Services\System Modules\National Instruments";

        /// <summary>
        /// First of two roots scanned by PeripheralModules; each subkey is a vendor, and each
        /// vendor subkey holds one subkey per module model.
        /// </summary>
        private const string pxiPeripheralModulesRootKeyPath_1 = @"SOFTWARE\PXISA\Services\Peripheral Modules";

        /// <summary>
        /// Second root, laid out like the first and scanned after it; results from both roots are
        /// appended to the same list without any merging.
        /// </summary>
        private const string pxiPeripheralModulesRootKeyPath_2 = @"SOFTWARE\PXISA\CurrentVersion\Services\Peripheral Modules";

        #endregion Instance variables and constants

        /// <summary>
        /// Adds one PXIChassis for each installed instance of every chassis model under the chassis
        /// key. Chassis_num continues from the list's current size: with two chassis already in
        /// chassisList, a model with three instances gets numbers 3, 4 and 5. A null list does
        /// nothing and logs nothing, and a missing description folder setting returns before any
        /// model is looked at. Any exception ends the scan, and chassis already added stay in the
        /// list.
        /// </summary>
        public static void Chassis(ArrayList chassisList, EventLog event_log)
        {
            if (chassisList != null)
            {
                // Filled from the registry below; the description file of every model is searched
                // for in this folder.
                string descFilePath = string.Empty;
                int result, busNumber, instanceCount, slotNum;
                string driverName, regKeypath, descFileFormattedName, chassisModel, descFileFullPath;

                // A single wrapper serves every model: each model's library is loaded into it and
                // freed before the next model starts. The catch also frees it, in case an
                // exception leaves a library loaded.
                PXIChassisDriver pxiChassisDriver = new PXIChassisDriver();
                string[] csvFileLines;
                PXIChassis pxiChassis, pxiChassisTemplate;
                // Starts at the number of entries already present, so the new chassis numbers
                // follow them.
                int controllerCount = chassisList.Count;

                try
                {
                    // This lookup has to succeed first, because no description file can be found
                    // without the folder it names.
                    using (RegistryKey regKeyDescFilePath = Registry.LocalMachine.OpenSubKey(pxiDescFileKeyPath))
                    {
                        if (regKeyDescFilePath != null)
                        {
                            Object descFilePathObject = regKeyDescFilePath.GetValue("ChassisDescriptionFilePath");

                            // A missing value is logged at Information level and the method
                            // returns with chassisList unchanged.
                            if (descFilePathObject != null)
                                descFilePath = (string)descFilePathObject;
                            else
                            {
                                Utility.EventViewerWriteEntry("Non-Agilent chassis is not enumerated/installed.", EventLogEntryType.Information, event_log);
                                Utility.EventViewerWriteEntry("Non-Agilent chassis description file path is not set in the registry.", EventLogEntryType.Information, event_log);
                                return;
                            }
                        }
                        else
                        {
                            // A missing key is logged as a warning and the method returns with
                            // chassisList unchanged.
                            Utility.EventViewerWriteEntry("Registry is not set for retrieving chassis/module description files.", EventLogEntryType.Warning, event_log);
                            Utility.EventViewerWriteEntry("PXI(e) system is not (properly) installed.", EventLogEntryType.Information, event_log);
                            return;
                        }
                    }

                    using (RegistryKey regKeyChassis = Registry.LocalMachine.OpenSubKey(pxiChassisKeyPath))                     
                    {                     
                        if(regKeyChassis != null)
						{
							// Each subkey name is used three ways: as the model argument to driver
							// calls, as the key that "Library" is read from, and, without its
							// first three characters, as the description file name.
							string [] chassisModelList = regKeyChassis.GetSubKeyNames();

							foreach (string chassisModelInList in chassisModelList)
							{
								// Example: a subkey named "XYZ123" searches for a file named
								// "123". Substring(3) throws for names shorter than three
								// characters, and the outer catch then ends the whole scan,
								// including all later models.
								descFileFormattedName = chassisModelInList.Substring(3);
								chassisModel = chassisModelInList;

								// The result is compared with string.Empty below; only a non-empty
								// path lets the model continue.
								descFileFullPath = Utility.FindFile(descFilePath, descFileFormattedName);

								if (descFileFullPath != string.Empty)
								{
									// Read the chassis description file, in .csv format
									csvFileLines = File.ReadAllLines(descFileFullPath);

									// Cleared for each model so a failed lookup cannot pick up the
									// previous model's driver name.
									driverName = string.Empty;
									regKeypath = pxiChassisKeyPath + "\\" + chassisModelInList;
									// If this key cannot be opened, driverName stays empty and the
									// "driver DLL not found" branch logs the model. If the key
									// opens but has no "Library" value, the model is skipped right
									// away.
									using (RegistryKey regKeyChassis1 = Registry.LocalMachine.OpenSubKey(regKeypath))
									{
										if (regKeyChassis1 != null)
										{
											Object temp_obj = regKeyChassis1.GetValue("Library");
											if (temp_obj != null)
												driverName = (string)temp_obj;
											else
											{
												Utility.EventViewerWriteEntry("Chassis driver is not found for chassis: " + chassisModelInList + ". Skip processing...", EventLogEntryType.Warning, event_log);
												// The using block still disposes the key when
												// continue leaves it.
												continue;
											}
										}
									}
									if (driverName != string.Empty)
									{
										// A nonzero DriverHandle is the only success test applied
										// after loading. Zero means the library could not be
										// loaded.
										pxiChassisDriver.LoadPXIChassisDriver(driverName);
										if (pxiChassisDriver.DriverHandle != IntPtr.Zero)
										{
											int retval;
											instanceCount = 0;
											busNumber = 0;
											// A return of 0 means success. A negative return is
											// logged and the model is skipped. A positive return
											// adds nothing and logs nothing, and falls through to
											// the free below. A count of 0 also adds nothing.
											if ((retval = pxiChassisDriver.PXISA_Chassis_GetCount(pxiVendor, chassisModel, out instanceCount)) == 0)
											{
												if (instanceCount > 0)
												{
													// Logged once per model, before the description file
													// is parsed.
													Utility.EventViewerWriteEntry("The number of instances for chassis model: " + chassisModel + ", is: " + instanceCount, EventLogEntryType.Information, event_log);

													// ProcessChassisTag and then ProcessChassisDesc
													// parse the description lines into this template
													// once per model; each instance below is a new
													// PXIChassis built from it.
													pxiChassisTemplate = new PXIChassis();

													Utility.ProcessChassisTag(pxiChassisTemplate, csvFileLines, event_log);
													Utility.ProcessChassisDesc(pxiChassisTemplate, csvFileLines, event_log);
													// Driver instances are numbered from 1 to
													// instanceCount, and instanceCntr is passed as that
													// index to GetPCIRootBusNumber.
													for (int instanceCntr = 1; instanceCntr <= instanceCount; instanceCntr++)
													{
														// Incremented before it is assigned, so the first
														// new chassis gets the old list count plus one.
														controllerCount++;
														pxiChassis = new PXIChassis(pxiChassisTemplate);
														pxiChassis.Chassis_num = controllerCount;
														// These flags and the driver path are set after the
														// copy, so they replace whatever the template holds.
														pxiChassis.IsAgilentChassis = 0;
														pxiChassis.IsPXIeChassis = 1;

														pxiChassis.ChassisDriverPath = driverName;

														// An empty Slots array means the description file
														// gave no slots. Every instance copies the same
														// template, so break also abandons the model's
														// remaining instances. controllerCount was already
														// advanced for this instance, so the next model's
														// numbers start one higher than chassisList's count
														// suggests.
														if (pxiChassis.Slots.Length > 0)
														{
															// Reset for each instance before the segment loop.
															busNumber = 0;

															// Three arrays are walked together by index j.
															// PXI1BusSegmentListArray[j] is the segment number
															// sent to the driver, PXI1BusNumbers[j] receives
															// that segment's bus number, and PXI1BusSegArray[j]
															// lists the slot numbers in the segment. The other
															// two arrays must be at least as long as
															// PXI1BusSegmentListArray; otherwise an
															// IndexOutOfRangeException reaches the outer catch.
															for (int j = 0; j < pxiChassis.PXI1BusSegmentListArray.Length; j++)
															{
																// The root bus number is requested by vendor, model,
																// segment number and 1-based instance index; a
																// return of 0 is success.
																if ((result = pxiChassisDriver.PXISA_Chassis_GetPCIRootBusNumber(pxiVendor, chassisModel, pxiChassis.PXI1BusSegmentListArray[j], instanceCntr, out busNumber)) == 0)
																{
																	Utility.EventViewerWriteEntry("PCI bus number for PXI1 bus segment number " + pxiChassis.PXI1BusSegmentListArray[j] + " is: " + busNumber + " for chassis: " + pxiChassis.Model, EventLogEntryType.Information, event_log);
																	pxiChassis.PXI1BusNumbers[j] = busNumber;
																	// For every bus segment, update Pxi1Slots for its Bus_num information based on the correpsonding bus_segs_list for the bus segment 
																	for (int bseg_Idx = 0; bseg_Idx < pxiChassis.PXI1BusSegArray[j].Length; bseg_Idx++)
																	{
																		// Example: if segment j lists slots {2, 3, 4} and
																		// the driver returns bus 5, the Pxi1Slots entries
																		// with Slot_num 2, 3 and 4 get Bus_num 5. A slot
																		// number with no Pxi1Slots entry is skipped, and
																		// break stops at the first entry with a matching
																		// number.
																		slotNum = pxiChassis.PXI1BusSegArray[j][bseg_Idx];
																		for (int k = 0; k < pxiChassis.Pxi1Slots.Length; k++)
																		{
																			if (pxiChassis.Pxi1Slots[k].Slot_num == slotNum)
																			{
																				pxiChassis.Pxi1Slots[k].Bus_num = busNumber;
																				break;
																			}
																		}
																	}
																}
																else
																{
																	Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for PXI1 bus segment number " + pxiChassis.PXI1BusSegmentListArray[j] + " for chassis: " + pxiChassis.Model, EventLogEntryType.Warning, event_log);
																	// -100 marks a failed lookup in PXI1BusNumbers; the
																	// slots in this segment keep the Bus_num they were
																	// copied with.
																	pxiChassis.PXI1BusNumbers[j] = -100;
																}
															}
															// The chassis is added once all segments have been
															// tried, even if some lookups failed.
															chassisList.Add(pxiChassis);
														}
														else
														{
															Utility.EventViewerWriteEntry("Bad chassis description file format (slots cannot be parsed) for chassis: " + chassisModelInList + ". Skip processing...", EventLogEntryType.Warning, event_log);
															break;
														}
													}
												}
											}
											else if (retval < 0)
											{
												Utility.EventViewerWriteEntry("Chassis API (GetCount) call failed for chassis: " + chassisModelInList + ". Skip processing...", EventLogEntryType.Warning, event_log);
												// Freed here because continue skips the free that
												// follows this if/else.
												pxiChassisDriver.FreePXIChassisDriver();
												continue;
											}
											// Reached after GetCount succeeds or returns a
											// positive value; afterwards the wrapper is empty and
											// ready for the next model.
											pxiChassisDriver.FreePXIChassisDriver();
										}
										else
										{
											// Loading failed, so there is nothing to free.
											Utility.EventViewerWriteEntry("Failed to load chassis driver for chassis: " + chassisModelInList + ". Skip processing...", EventLogEntryType.Warning, event_log);
										}
									}
									else
									{
										Utility.EventViewerWriteEntry("Chassis driver DLL not found for chassis: " + chassisModelInList + ". Skip processing", EventLogEntryType.Warning, event_log);
									}
								}
								else
								{
									Utility.EventViewerWriteEntry("Chassis description file not found for chassis: " + chassisModelInList + ". Skip processing...", EventLogEntryType.Warning, event_log);
								}
							}
						}
						else
						{
							// The chassis key is missing: logged at Information level, and
							// chassisList is unchanged.
							Utility.EventViewerWriteEntry("Chassis from other vendors (non-Agilent) is NOT found in the PXI Services Tree.", EventLogEntryType.Information, event_log);
						}
                    }
                }
                catch (Exception ex)
                {
                    // Chassis added before the exception stay in chassisList; models after the
                    // failing one are not processed.
                    Utility.EventViewerWriteEntry("Unknown failure in process non-Agilent chassis. Message: " + ex.Message, EventLogEntryType.Warning, event_log);
                    // Called whether or not a library is loaded when the exception occurs.
                    pxiChassisDriver.FreePXIChassisDriver();
                }
            }
        }

        /// <summary>
        /// Walks every model subkey under the system modules key and appends what the per-model
        /// overload returns. A null list does nothing. A missing key is logged at Information level
        /// and leaves the list unchanged. The overload opens its own keys and catches exceptions
        /// from its driver and registry work, so a failing model's error stays inside that call.
        /// </summary>
        public static void SystemModules(ArrayList systemModuleList, EventLog event_log)
        {
            if (systemModuleList != null)
            {
                try
                {
                    ArrayList temp_systemModules;

                    using (RegistryKey regKeySystemModules = Registry.LocalMachine.OpenSubKey(pxiSystemModulesKeyPath))
                    {
                        if (regKeySystemModules != null)
                        {
                            string[] systemModuleModelList = regKeySystemModules.GetSubKeyNames();
                            foreach (string systemModuleModelInList in systemModuleModelList)
                            {
                                // The overload always returns a list, empty when nothing was
                                // found, so Count can be read without a null check.
                                temp_systemModules = SystemModules(systemModuleModelInList, event_log);
                                if (temp_systemModules.Count > 0)
                                    systemModuleList.AddRange(temp_systemModules);
                            }
                        }
                        else
                        {
                            Utility.EventViewerWriteEntry("System module from non-Agilent vendors is not found in the PXI Services Tree.", EventLogEntryType.Information, event_log);
                            return;
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    Utility.EventViewerWriteEntry("Exception raised in processing system modules. Message = " + ex.Message, EventLogEntryType.Error, event_log);
                }
            }
        }

        /// <summary>
        /// Returns one PXISystemModule for each instance of sModuleModel whose GetName call
        /// succeeds; instances that fail GetName are left out without a log entry. The list is
        /// created before the try block, so the caller always receives a list, which may be empty
        /// or partly filled after an exception. The model's driver is loaded into a wrapper owned
        /// by this call and freed before it returns.
        /// </summary>
        public static ArrayList SystemModules(string sModuleModel, EventLog event_log)
        {
            ArrayList systemModuleList = new ArrayList();
            // Created on each call, so separate models never share a loaded library.
            PXISystemModuleDriver pxiSystemModDriver = new PXISystemModuleDriver();

            try
            {
                int instanceCount, retVal, busNumber, linkWidth;

                // The parent key is opened only to check that it exists; if it does not, the empty
                // list is returned without a log entry.
                using (RegistryKey regKeySystemModules = Registry.LocalMachine.OpenSubKey(pxiSystemModulesKeyPath))
                {
                    if (regKeySystemModules != null)
                    {
                        string driverName = string.Empty;
                        string regKeypath = pxiSystemModulesKeyPath + "\\" + sModuleModel;
                        using (RegistryKey regKeySystemModule = Registry.LocalMachine.OpenSubKey(regKeypath))
                        {
                            if (regKeySystemModule != null)
                            {
                                Object temp_obj = regKeySystemModule.GetValue("Library");
                                if (temp_obj != null)
                                    driverName = (string)temp_obj;
                            }
                        }
                        // An unreadable model key and a missing "Library" value both end up here
                        // with driverName empty.
                        if (driverName != string.Empty)
                        {
                            pxiSystemModDriver.LoadPXISystemModuleDriver(driverName);
                            if (pxiSystemModDriver.DriverHandle != IntPtr.Zero)
                            {
                                instanceCount = 0;
                                // The same result rules as for chassis apply: 0 is success, a
                                // negative value is logged, and a positive value adds nothing and
                                // logs nothing. In all three cases the driver is freed below.
                                if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetCount(pxiVendor, sModuleModel, out instanceCount)) == 0)
                                {
                                    if (instanceCount > 0)
                                    {
                                        Utility.EventViewerWriteEntry(instanceCount + " instances of system module: " + sModuleModel + " found.", EventLogEntryType.Information, event_log);

                                        StringBuilder instanceName, address_info;
                                        PXISystemModule pxiSystemModule;

                                        // Instances are numbered from 1; i is the index GetName
                                        // expects.
                                        for (int i = 1; i <= instanceCount; i++)
                                        {
                                            // 500-character buffers for the driver to fill with
                                            // the instance name and address text; every later
                                            // query passes these two strings back to identify the
                                            // instance.
                                            instanceName = new StringBuilder(500);
                                            address_info = new StringBuilder(500);
                                            pxiSystemModule = new PXISystemModule();
                                            // Exactly 256 bytes, the length the EEPROM decoding
                                            // below reads.
                                            pxiSystemModule.ChassisEEPROM = new byte[256];

                                            if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetName(pxiVendor, sModuleModel, i, instanceName, address_info)) == 0)
                                            {
                                                pxiSystemModule.Vendor = pxiVendor;
                                                pxiSystemModule.Model = sModuleModel;
                                                pxiSystemModule.InstanceName = instanceName.ToString();
                                                pxiSystemModule.AddressInfo = address_info.ToString();
                                                pxiSystemModule.ModelInstance = i;
                                                int Bus_num = 0, Dev_num = 0, Fun_num = 0;
                                                // Bus, device and function numbers are parsed from
                                                // the address text; peripheral modules use
                                                // ParseAddressInfo1 for this instead.
                                                Utility.ParseAddressInfoEx1(pxiSystemModule.AddressInfo, out Bus_num, out Dev_num, out Fun_num);
                                                pxiSystemModule.Bus_num = Bus_num;
                                                pxiSystemModule.Dev_num = Dev_num;
                                                pxiSystemModule.Fun_num = Fun_num;

                                                int linkCount = 0;
                                                // The bus number and link width queries below run
                                                // only when the link count can be read. If it
                                                // cannot, nothing is logged, and the module goes on
                                                // to the EEPROM read with those fields at their
                                                // defaults.
                                                if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_COUNT, out linkCount)) == 0)
                                                {
                                                    Utility.EventViewerWriteEntry("Number of links for non-Agilent system module model: "+sModuleModel+" is: " + linkCount, EventLogEntryType.Information, event_log);
                                                    
                                                    // Reset before each query and copied into the module
                                                    // only on success, so a failed query leaves that
                                                    // field at its default.
                                                    busNumber = 0;
                                                    if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER, out busNumber)) == 0)
                                                    {
                                                        Utility.EventViewerWriteEntry("PCI bus number of link 1 is: " + busNumber + " for non Agilent system module model: "+sModuleModel, EventLogEntryType.Information, event_log);
                                                        pxiSystemModule.PCIBusNumberOfLink1 = busNumber;
                                                    }
                                                    else
                                                    {
                                                        Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 1 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                    }

                                                    busNumber = 0;
                                                    if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER_LNK2, out busNumber)) == 0)
                                                    {
                                                        Utility.EventViewerWriteEntry("PCI bus number of link 2 is: " + busNumber + " for non-Agilent system module model: "+sModuleModel, EventLogEntryType.Information, event_log);
                                                        pxiSystemModule.PCIBusNumberOfLink2 = busNumber;
                                                    }
                                                    else
                                                    {
                                                        Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 2 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                    }



                                                    busNumber = 0;
                                                    // Subordinate bus numbers for links 1 and 2 are read
                                                    // the same way, each with its own success or failure
                                                    // log entry.
                                                    if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER, out busNumber)) == 0)
                                                    {
                                                        Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 1 is: " + busNumber + " for non-Agilent system module model: "+sModuleModel, EventLogEntryType.Information, event_log);
                                                        pxiSystemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink1 = busNumber;
                                                    }
                                                    else
                                                    {
                                                        Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 1 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                    }

                                                    busNumber = 0;
                                                    if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK2, out busNumber)) == 0)
                                                    {
                                                        Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 2 is: " + busNumber + " for non-Agilent system module model: "+sModuleModel, EventLogEntryType.Information, event_log);
                                                        pxiSystemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink2 = busNumber;
                                                    }
                                                    else
                                                    {
                                                        Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 2 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                    }

                                                    // Link widths are read only when there are 2 or 4
                                                    // links. For any other count the module gets no
                                                    // widths, only the bus and subordinate bus numbers
                                                    // of links 1 and 2. Width query failures are not
                                                    // logged.
                                                    if (linkCount == 2)
                                                    {
                                                        // With two links, the first two width attributes
                                                        // fill ControllerModuleLinkWidth1 and
                                                        // ControllerModuleLinkWidth2.
                                                        linkWidth = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX, out linkWidth)) == 0)
                                                        {
                                                            pxiSystemModule.ControllerModuleLinkWidth1 = linkWidth;
                                                        }
                                                        linkWidth = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK2, out linkWidth)) == 0)
                                                        {
                                                            pxiSystemModule.ControllerModuleLinkWidth2 = linkWidth;
                                                        }
                                                    }
                                                    else if (linkCount == 4)
                                                    {
                                                        // With four links, the LNK3 to LNK6 width attributes
                                                        // fill ControllerModuleLinkWidth1 to 4 in that
                                                        // order. So in this case ControllerModuleLinkWidth1
                                                        // comes from the LNK3 attribute, not from the
                                                        // attribute used in the two-link case.
                                                        linkWidth = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK3, out linkWidth)) == 0)
                                                        {
                                                            pxiSystemModule.ControllerModuleLinkWidth1 = linkWidth;
                                                        }
                                                        linkWidth = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK4, out linkWidth)) == 0)
                                                        {
                                                            pxiSystemModule.ControllerModuleLinkWidth2 = linkWidth;
                                                        }
                                                        linkWidth = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK5, out linkWidth)) == 0)
                                                        {
                                                            pxiSystemModule.ControllerModuleLinkWidth3 = linkWidth;
                                                        }
                                                        linkWidth = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_LINK_WIDTH_MAX_LNK6, out linkWidth)) == 0)
                                                        {
                                                            pxiSystemModule.ControllerModuleLinkWidth4 = linkWidth;
                                                        }


                                                        // Bus and subordinate bus numbers for links 3 and 4
                                                        // are read only in the four-link case.
                                                        busNumber = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER_LNK3, out busNumber)) == 0)
                                                        {
                                                            Utility.EventViewerWriteEntry("PCI bus number of link 3 is: " + busNumber + " for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                            pxiSystemModule.PCIBusNumberOfLink3 = busNumber;
                                                        }
                                                        else
                                                        {
                                                            Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 3 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                        }

                                                        busNumber = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_PCI_BUS_NUMBER_LNK4, out busNumber)) == 0)
                                                        {
                                                            Utility.EventViewerWriteEntry("PCI bus number of link 4 is: " + busNumber + " for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                            pxiSystemModule.PCIBusNumberOfLink4 = busNumber;
                                                        }
                                                        else
                                                        {
                                                            Utility.EventViewerWriteEntry("Failed to retrieve PCI bus number for link 4 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                        }


                                                        busNumber = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK3, out busNumber)) == 0)
                                                        {
                                                            Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 3 is: " + busNumber + " for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                            pxiSystemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink3 = busNumber;
                                                        }
                                                        else
                                                        {
                                                            Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 3 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                        }

                                                        busNumber = 0;
                                                        if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetInformation(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, (int)PXISystemModuleInformation.PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK4, out busNumber)) == 0)
                                                        {
                                                            Utility.EventViewerWriteEntry("Subordinate PCI bus number of link 4 is: " + busNumber + " for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Information, event_log);
                                                            pxiSystemModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink4 = busNumber;
                                                        }
                                                        else
                                                        {
                                                            Utility.EventViewerWriteEntry("Failed to retrieve subordinate PCI bus number for link 4 for non-Agilent system module model: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                                        }
                                                    }

                                                }
                                                // Read for every named instance, whether or not the
                                                // link queries worked; the driver fills the 256-byte
                                                // ChassisEEPROM array passed to it.
                                                if ((retVal = pxiSystemModDriver.PXISA_SystemModule_GetChassisEeprom(pxiSystemModule.InstanceName, pxiSystemModule.AddressInfo, pxiSystemModule.ChassisEEPROM)) == 0)
                                                {
                                                    // Latin-1 decoder to convert bytes to characters
                                                    Decoder decoder = Encoding.GetEncoding(28591).GetDecoder();
                                                    // The 256 bytes are decoded as Latin-1 into 256
                                                    // characters, one a byte, so every field stays at
                                                    // its offset.
                                                    Char[] unicodeCArray = new char[256];
                                                    decoder.GetChars(pxiSystemModule.ChassisEEPROM, 0, 256, unicodeCArray, 0);

                                                    // Fixed windows into the decoded buffer: the vendor
                                                    // is characters 5 to 64, the model 65 to 104, and
                                                    // the serial number 106 to 118. Characters 0 to 4,
                                                    // 105, and 119 onward are not used.
                                                    char[] cArray_vendor = new char[60];
                                                    char[] cArray_model = new char[40];
                                                    char[] cArray_serial = new char[13];
                                                    Array.Copy(unicodeCArray, 5, cArray_vendor, 0, 60);
                                                    Array.Copy(unicodeCArray, 65, cArray_model, 0, 40);
                                                    Array.Copy(unicodeCArray, 106, cArray_serial, 0, 13);



                                                    // Each field is cut at its first NUL, or fills its
                                                    // whole window.
                                                    pxiSystemModule.ChassisVendor = new string(cArray_vendor).Split('\0')[0];
                                                    pxiSystemModule.ChassisModel = new string(cArray_model).Split('\0')[0];
                                                    pxiSystemModule.ChassisSerialNumber = new string(cArray_serial).Split('\0')[0];

                                                    Utility.EventViewerWriteEntry("Chassis EEPROM reports chassis vendor: "+pxiSystemModule.ChassisVendor+", chassis model: "+pxiSystemModule.ChassisModel+", and chassis SN: "+pxiSystemModule.ChassisSerialNumber, EventLogEntryType.Information, event_log);
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Failed to retrieve chassis EEPROM for system module: " + pxiSystemModule.InstanceName, EventLogEntryType.Warning, event_log);
                                                }

                                                // The module is added even when the link, bus or
                                                // EEPROM queries failed; the fields from failed
                                                // queries keep their defaults.
                                                systemModuleList.Add(pxiSystemModule);
                                            }
                                        }
                                    }
                                }
                                else if (retVal < 0)
                                {
                                    // A negative GetCount return is logged and nothing is added
                                    // for the model.
                                    Utility.EventViewerWriteEntry("System module driver API (GetCount) call failed for: " + sModuleModel, EventLogEntryType.Warning, event_log);
                                }

                                // Freed whenever the library loaded, whether GetCount succeeded or
                                // failed.
                                pxiSystemModDriver.FreePXISystemModuleDriver();
                            }
                            else
                            {
                                Utility.EventViewerWriteEntry("Failed to load system module driver for system module: " + sModuleModel, EventLogEntryType.Warning, event_log);
                            }
                        }
                        else
                        {
                            // Reached when the model key is missing or has no "Library" value.
                            Utility.EventViewerWriteEntry("System module drive is not found for: " + sModuleModel, EventLogEntryType.Warning, event_log);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Modules already added stay in the returned list; the remaining instances are not
                // processed.
                Utility.EventViewerWriteEntry("Exception raised in processing sysem module: " + sModuleModel + ". Message = " + ex.Message, EventLogEntryType.Warning, event_log);
                // Called whether or not a library is loaded when the exception occurs.
                pxiSystemModDriver.FreePXISystemModuleDriver();
            }
            return systemModuleList;
        }

        /// <summary>
        /// Collects peripheral modules from each vendor subkey under both roots, first root first.
        /// A vendor whose lowercased name contains the first substring tested is always skipped;
        /// one containing the second substring is skipped only when includeNI is false. A null list
        /// does nothing. Any exception ends the scan of both roots, and modules added before it
        /// stay in the list.
        /// </summary>
        public static void PeripheralModules(ArrayList peripheralModuleList, bool includeNI, EventLog event_log)
        {
            if (peripheralModuleList != null)
            {
                string descFilePath = string.Empty;
                string PXIperipheralModulesVendorKeyPath = string.Empty;

                try
                {
                    using (RegistryKey regKeyDescFilePath = Registry.LocalMachine.OpenSubKey(pxiDescFileKeyPath))
                    {
                        if (regKeyDescFilePath != null)
                        {
                            Object descFilePathObject = regKeyDescFilePath.GetValue("ModuleDescriptionFilePath");

                            if (descFilePathObject != null)
                                descFilePath = (string)descFilePathObject;
                        }
                    }

                    using (RegistryKey regKeyPeripheralModules_1 = Registry.LocalMachine.OpenSubKey(pxiPeripheralModulesRootKeyPath_1))
                    {
                        if (regKeyPeripheralModules_1 != null)
                        {
                            ArrayList pxiPeripheralModules_1;

                            string[] vendorNamesUnderPeripheralModules = regKeyPeripheralModules_1.GetSubKeyNames();
                            foreach (string vendorName in vendorNamesUnderPeripheralModules)
                            {

                                // The full vendor key path is passed to the per-vendor overload,
                                // which reads the model subkeys under it.
                                PXIperipheralModulesVendorKeyPath = pxiPeripheralModulesRootKeyPath_1 + "\\" + vendorName;

                                // Example: with includeNI false, a vendor name containing either
                                // substring is skipped and every other name is processed; with
                                // includeNI true, only the first substring causes a skip. Matching
                                // uses the lowercased name, so letter case in the registry has no
                                // effect.
                                if (!includeNI)
                                {
                                    if (vendorName.ToLower().IndexOf("agilent")>=0)
                                        continue;
                                    else if (vendorName.ToLower().IndexOf("national") >= 0)
                                        continue;
                                }
                                else
                                {
                                    if (vendorName.ToLower().IndexOf("agilent") >= 0)
                                        continue;
                                }

                                // The overload loads each model's driver itself and always returns
                                // a list, so Count is read without a null check.
                                pxiPeripheralModules_1 = PeripheralModules(vendorName, PXIperipheralModulesVendorKeyPath, event_log);

                                Utility.EventViewerWriteEntry("Total number of PXIe peripheral modules retrieved for vendor: " + vendorName + ", is " + pxiPeripheralModules_1.Count, EventLogEntryType.Information, event_log);

                                // Only non-empty results are appended; the count is logged in
                                // every case, including 0.
                                if (pxiPeripheralModules_1.Count > 0)
                                    peripheralModuleList.AddRange(pxiPeripheralModules_1);
                            }
                        }
                    }

                    // A vendor present under both roots is processed once under each, so its
                    // modules can appear twice in the list.
                    using (RegistryKey regKeyPeripheralModules_2 = Registry.LocalMachine.OpenSubKey(pxiPeripheralModulesRootKeyPath_2))
                    {
                        if (regKeyPeripheralModules_2 != null)
                        {
                            ArrayList pxiPeripheralModules_2;

                            string[] vendorNamesUnderPeripheralModules = regKeyPeripheralModules_2.GetSubKeyNames();
                            foreach (string vendorName in vendorNamesUnderPeripheralModules)
                            {

                                // The same vendor filter as for the first root.
                                PXIperipheralModulesVendorKeyPath = pxiPeripheralModulesRootKeyPath_2 + "\\" + vendorName;

                                if (!includeNI)
                                {
                                    if (vendorName.ToLower().IndexOf("agilent") >= 0)
                                        continue;
                                    else if (vendorName.ToLower().IndexOf("national") >= 0)
                                        continue;
                                }
                                else
                                {
                                    if (vendorName.ToLower().IndexOf("agilent") >= 0)
                                        continue;
                                }

                                pxiPeripheralModules_2 = PeripheralModules(vendorName, PXIperipheralModulesVendorKeyPath, event_log);
                          
                                Utility.EventViewerWriteEntry("Total number of PXIe peripheral modules retrieved for vendor: " + vendorName + ", is " + pxiPeripheralModules_2.Count, EventLogEntryType.Information, event_log);

                                if (pxiPeripheralModules_2.Count > 0)
                                    peripheralModuleList.AddRange(pxiPeripheralModules_2);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Modules appended before the exception stay in peripheralModuleList; the rest
                    // of both roots is not scanned.
                    Utility.EventViewerWriteEntry("Retrieving peripheral modules raised exception. Message = " + ex.Message, EventLogEntryType.Warning, event_log);
                }
            }
        }

        /// <summary>
        /// For each model subkey of one vendor key, loads the model's "Library" driver, asks for
        /// the instance count, builds one PXIPeripheralModule for each instance whose GetName
        /// succeeds, and frees the driver. pModuleVendor, the vendor subkey name, is the vendor
        /// argument to GetCount and GetName. The method always returns a list; after an exception
        /// it keeps what was already built and skips the vendor's remaining models.
        /// </summary>
        private static ArrayList PeripheralModules(string pModuleVendor, string pxiPeripheralModulesVendorKeyPath, EventLog event_log)
        {
            ArrayList temp_pxiPeripheralModules = new ArrayList();
            string driverName = string.Empty;
            // One wrapper for all models of this vendor; each model's library is loaded, used and
            // freed in turn.
            PXIPeripheralModuleDriver pxiPeripheralModDriver = new PXIPeripheralModuleDriver();

            try
            {
                PXIPeripheralModule pxiPeripheralModule;
                string PXIperipheralModulesModuleKeyPath;
                int instanceCount, retVal, busNum, devNum, funNum, attribute;
                StringBuilder instanceName, address_info;

                using (RegistryKey regKeyPeripheralModules = Registry.LocalMachine.OpenSubKey(pxiPeripheralModulesVendorKeyPath))
                {
                    if (regKeyPeripheralModules != null)
                    {
                        string[] modelNamesUnderPeripheralModules = regKeyPeripheralModules.GetSubKeyNames();
                        foreach (string modelName in modelNamesUnderPeripheralModules)
                        {
                            PXIperipheralModulesModuleKeyPath = pxiPeripheralModulesVendorKeyPath + "\\" + modelName;
                            // Cleared for each model so an earlier model's driver name is never
                            // reused.
                            driverName = string.Empty;

                            using (RegistryKey regKeyPeripheralModule = Registry.LocalMachine.OpenSubKey(PXIperipheralModulesModuleKeyPath))
                            {
                                if (regKeyPeripheralModule != null)
                                {
                                    Object temp_obj = regKeyPeripheralModule.GetValue("Library");
                                    if (temp_obj != null)
                                        driverName = (string)temp_obj;
                                }
                                else
                                {
                                    // A model key that cannot be opened is logged and the next
                                    // model is tried; a key without "Library" goes to the "driver
                                    // not found" branch instead.
                                    Utility.EventViewerWriteEntry("Failed to open registry key for vendor: " + pModuleVendor + " and peripheral module: " + modelName, EventLogEntryType.Warning, event_log);
                                    continue;
                                }
                            }
                            if (driverName != string.Empty)
                            {
                                pxiPeripheralModDriver.LoadPXIPeripheralModuleDriver(driverName);
                                if (pxiPeripheralModDriver.DriverHandle != IntPtr.Zero)
                                {
                                    instanceCount = 0;
                                    // A return of 0 is success; a negative value is logged; a
                                    // positive value adds nothing and logs nothing. The driver is
                                    // freed in each case.
                                    if ((retVal = pxiPeripheralModDriver.PXISA_PeripheralModule_GetCount(pModuleVendor, modelName, out instanceCount)) == 0)
                                    {
                                        if (instanceCount > 0)
                                        {
                                            Utility.EventViewerWriteEntry("Peripheral module: " + modelName + " has " + instanceCount + " instance(s).", EventLogEntryType.Information, event_log);

                                            for (int i = 1; i <= instanceCount; i++)
                                            {
                                                // A new module for each instance; it is marked
                                                // IsPXIExpress = 1 once its name has been read.
                                                pxiPeripheralModule = new PXIPeripheralModule();
                                                instanceName = new StringBuilder(500);
                                                address_info = new StringBuilder(500);

                                                if ((retVal = pxiPeripheralModDriver.PXISA_PeripheralModule_GetName(pModuleVendor, modelName, i, instanceName, address_info)) == 0)
                                                {
                                                    pxiPeripheralModule.Vendor = pModuleVendor;
                                                    pxiPeripheralModule.Model = modelName;
                                                    pxiPeripheralModule.InstanceName = instanceName.ToString();
                                                    pxiPeripheralModule.AddressInfo = address_info.ToString();
                                                    pxiPeripheralModule.ModelInstance = i;
                                                    pxiPeripheralModule.IsPXIExpress = 1;
                                                    busNum = -1;
                                                    devNum = -1;
                                                    funNum = -1;
                                                    // Bus, device and function numbers are taken from
                                                    // the address text the driver returned.
                                                    Utility.ParseAddressInfo1(address_info.ToString(), out busNum, out devNum, out funNum);
                                                    pxiPeripheralModule.Bus_num = busNum;
                                                    pxiPeripheralModule.Dev_num = devNum;
                                                    pxiPeripheralModule.Fun_num = funNum;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Failed to retrieve addressinfo for module: " + modelName, EventLogEntryType.Warning, event_log);
                                                    // Without a name and address the later queries have
                                                    // nothing to identify the instance, so it is
                                                    // skipped.
                                                    continue;
                                                }

                                                // Each attribute is copied into the module only when
                                                // its query returns 0, so a failed query leaves that
                                                // field at its default.
                                                attribute = 0;
                                                if ((retVal = pxiPeripheralModDriver.PXISA_PeripheralModule_GetInformation(pxiPeripheralModule.InstanceName, pxiPeripheralModule.AddressInfo, (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_LINK_WIDTH_MAX, out attribute)) == 0)
                                                {
                                                    pxiPeripheralModule.PeripheralModuleLinkWidthMax = attribute;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for module: " + modelName, EventLogEntryType.Warning, event_log);
                                                }

                                                attribute = 0;
                                                if ((retVal = pxiPeripheralModDriver.PXISA_PeripheralModule_GetInformation(pxiPeripheralModule.InstanceName, pxiPeripheralModule.AddressInfo, (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_LINK_WIDTH_NEGOTIATED, out attribute)) == 0)
                                                {
                                                    pxiPeripheralModule.PeripheralModuleLinkWidthNegotiated = attribute;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for module: " + modelName, EventLogEntryType.Warning, event_log);
                                                }

                                                attribute = -1;
                                                // The slot query starts from -1; the result becomes
                                                // Slot_num only on success.
                                                if ((retVal = pxiPeripheralModDriver.PXISA_PeripheralModule_GetInformation(pxiPeripheralModule.InstanceName, pxiPeripheralModule.AddressInfo, (int)PXIPeripheralModuleInformation.PXISA_PM_INFO_PXI_SLOT, out attribute)) == 0)
                                                {
                                                    pxiPeripheralModule.Slot_num = attribute;
                                                }
                                                else
                                                {
                                                    Utility.EventViewerWriteEntry("Driver AP call (PXISA_PeripheralModule_GetInformation) failed for peripheral module: " + modelName, EventLogEntryType.Warning, event_log);
                                                }

                                                // Added even if any of the three attribute queries
                                                // failed.
                                                temp_pxiPeripheralModules.Add(pxiPeripheralModule);
                                            }
                                        }
                                    }
                                    else if (retVal < 0)
                                    {
                                        Utility.EventViewerWriteEntry("Module driver API call (GetCount) failed for peripheral module: " + modelName, EventLogEntryType.Warning, event_log);
                                    }
                                    // Freed after each loaded model so the next model's library
                                    // can be loaded into the same wrapper.
                                    pxiPeripheralModDriver.FreePXIPeripheralModuleDriver();
                                }
                                else
                                {
                                    // Loading failed, so the failure is logged and there is
                                    // nothing to free.
                                    Utility.EventViewerWriteEntry("Failed to load module driver for peripheral module: " + modelName, EventLogEntryType.Warning, event_log);
                                }
                            }
                            else
                            {
                                Utility.EventViewerWriteEntry("Module driver not found for peripheral module: " + modelName, EventLogEntryType.Warning, event_log);
                            }
                        }
                    }
                    else
                    {
                        Utility.EventViewerWriteEntry("Failed to open peripheral module vendor key: " + pxiPeripheralModulesVendorKeyPath, EventLogEntryType.Warning, event_log);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.EventViewerWriteEntry("Retrieving peripheral modules raised exception. Message = " + ex.Message, EventLogEntryType.Warning, event_log);
                // Called whether or not a library is loaded when the exception occurs.
                pxiPeripheralModDriver.FreePXIPeripheralModuleDriver();
            }

            // Never null; it is empty when the vendor key is missing or no instances were found.
            return temp_pxiPeripheralModules;
        }
    }
    #endregion OtherPXIServiceTree class
}
