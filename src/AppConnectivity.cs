 /*
  * Builds the in-memory PXI system picture: it scans discovered PCI devices, reads each Agilent
  * device's configuration space to rebuild its resource list in BAR order, and enriches each
  * device from peripheral module driver DLLs. It then places modules into chassis, either by the
  * bus ranges of a chassis's system module links or by EEPROM slot tables. The two driver classes
  * load a DLL with LoadLibrary and bind each exported function by name through GetProcAddress on
  * every call. The chassis, device and module ArrayLists are shared and changed in place: modules
  * move out of the input lists into the chassis objects. UpdateChassisList removes duplicates
  * before placing modules and runs the EEPROM step last, after every module has been placed.
  */
 using System;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Runtime.InteropServices;

namespace Agilent.TMFramework.Connectivity
{
	#region AppConnectivity
	/// <summary>
	/// Static helpers that turn device lists into chassis contents; they hold no state of their
	/// own, so every result goes back through the ArrayLists the caller passes in.
	/// </summary>
	public class CreatePXISystem
	{
		#region public method
		/// <summary>
		/// Entry point for filling chassis with peripheral modules. Modules that get placed are
		/// removed from agtModuleList and otherModuleList, so after the call those lists hold only
		/// the modules no chassis took.
		/// </summary>
		public static void UpdateChassisList(ArrayList chassisList, ArrayList agtModuleList, ArrayList otherModuleList, EventLog event_log)		
		{
			Utility.EventViewerWriteEntry("Updating chassis list with peripheral modules.", EventLogEntryType.Information, event_log);
			
			// Duplicates are dropped from the other list first, so a device found in both lists
			// enters a chassis only once, as its Agilent entry.
			EliminateDuplicates(agtModuleList, otherModuleList);			
			AddPeripheralModulesToChassis(chassisList, agtModuleList);
			AddPeripheralModulesToChassis(chassisList, otherModuleList);
			// Runs after both lists are placed, so the EEPROM step sees each chassis's full set of
			// peripheral modules.
			Utility.ProcessChassisEEPROM(chassisList);
			
			Utility.EventViewerWriteEntry("Finished updating chassis list.", EventLogEntryType.Information, event_log);
		}
		
		/// <summary>
		/// Returns one PXIPeripheralModule for each Agilent entry in devList whose processing
		/// throws no exception. Non-Agilent and null entries are skipped. The return value is a new
		/// list, never null; it is empty when devList is null.
		/// </summary>
		public static ArrayList CreateAgtModuleList(ArrayList devList, EventLog event_log)
		{
			//Objects.
			ArrayList agt_module_list = new ArrayList();
			AgModInst.PciCfgSpace config_space;
			ArrayList actual_resource_list;
			DeviceResource resource;
			DeviceResource actual_resource;
			DeviceInfo device;
			PXIPeripheralModule agt_module;
			// The generic control lives for the whole scan; the specific control is reused for
			// each device and its library is freed again right after that device.
			PXIPeripheralModuleDriver ppmd_control_generic = new PXIPeripheralModuleDriver();
			PXIPeripheralModuleDriver ppmd_control_specific = new PXIPeripheralModuleDriver();
			//Variables
			int controller = 0;
			int result, i;
			int slot_num = 0;
			bool is_BAR_checked = false;
			// When this path is empty, the generic library is never loaded, its handle stays zero,
			// and devices without a specific driver get no driver information.
			String generic_PMDriver_path = AgPXIServiceTree.GetGenericPeripheralModuleDriverPath();
			String specific_PMDriver_path = String.Empty;
			ulong base_address, upper_address;

			if(generic_PMDriver_path != String.Empty)
			{
				ppmd_control_generic.LoadPXIPeripheralModuleDriver(generic_PMDriver_path);
				if(ppmd_control_generic.DriverHandle != IntPtr.Zero)
					Utility.EventViewerWriteEntry("Agilent PXIe generic peripheral module driver is loaded successfully.", EventLogEntryType.Information, event_log);
				else
					Utility.EventViewerWriteEntry("Failed to load Agilent PXIe generic peripheral module driver.", EventLogEntryType.Warning, event_log);
			}				

			Utility.EventViewerWriteEntry("Agilent PXI RM starts to create Agilent module list...", EventLogEntryType.Information, event_log);

			if(devList != null)
			{
				foreach(object dev_obj in devList)
				{
					if(dev_obj != null)
					{	
						device = (DeviceInfo)dev_obj;
						if(device.IsAgilentDev)
						{
							//Check the BARs order.													
							try
							{
								Utility.EventViewerWriteEntry("Reading PCI configuration space for Agilent PXI device with PCI bus number " + 
									device.Bus_num + ", device number " + device.Dev_num + ", and function number " + device.Fun_num, EventLogEntryType.Information, event_log);
								// A result of 0 is the only case in which the BARs are decoded;
								// any other code leaves the device's ResourceList as it was and
								// marks the module as unverified below.
								result = AgModInst.ReadPxiCfgSpace(controller, device.Bus_num, device.Dev_num, device.Fun_num, out config_space, event_log);

								if(result == 0)
								{
									// This flag is cleared again at the end of each device and in
									// the catch, so one device's state can't leak into the next.
									is_BAR_checked = true;									
									actual_resource_list = new ArrayList();
																			
									// Walks the BARs in order and builds a DeviceResource for each
									// nonzero one. type 1 means memory and type 2 means I/O,
									// following PCI bit 0; type 0 means the slot is unused or was
									// consumed as an upper half.
									for(i = 0; i < config_space.Bar.Length; i++)
									{
										resource = new DeviceResource();
										resource.type = 0;
										resource.is64BitBar = 0;

										// Only an even index can start a 64-bit BAR, so only here
										// are bits 2:1 examined.
										if(i % 2 == 0)
										{
											if(config_space.Bar[i] != 0)
											{
												resource.bar_num = i;
												if((config_space.Bar[i] & 1) == 0)
												{
													resource.type = 1;
													// Per PCI, bits 2:1 give the memory BAR's width: 00
													// is 32-bit and 10 is 64-bit. Any other value falls
													// through the switch with type 1 and min left as it
													// was set when the resource was created.
													switch(config_space.Bar[i] & 6)
													{
														case 0:
															resource.min = (config_space.Bar[i] & 4294967280);	//set reserved bit b4--b0 to 0.
															break;
														case 4:
															resource.is64BitBar = 1;
															base_address = (config_space.Bar[i] & 4294967280);
															// Pre-incrementing consumes the next BAR as the
															// upper dword, and the loop's own i++ then skips
															// past it. Example: Bar[0]=0xF7E0000C, Bar[1]=0x1
															// gives base 0xF7E00000 and min 0x1F7E00000, with
															// bar_num 0. If the 64-bit BAR is the last one, the
															// read goes out of range and the catch drops the
															// device.
															upper_address = config_space.Bar[++i];
															resource.min = ((upper_address << 32) | base_address);
															break;
													}
												}
												else
												{
													// I/O BAR: masking with 0xFFFFFFFC clears the two
													// low flag bits. For example, 0xE001 becomes 0xE000.
													resource.type = 2;
													resource.min = (config_space.Bar[i] & 4294967292);
												}
											}
										}
										else
										{
											// An odd-index BAR that wasn't consumed as an upper
											// half is always decoded as 32 bits.
											if(config_space.Bar[i] != 0)
											{
												resource.bar_num = i;
												if((config_space.Bar[i] & 1) == 0)
												{
													resource.type = 1;
													resource.min = (config_space.Bar[i] & 4294967280);	//set reserved bit b4--b0 to 0.
												}
												else
												{
													resource.type = 2;
													resource.min = (config_space.Bar[i] & 4294967292);
												}
											}																					
										}
										
										// The decoded base address is matched against the
										// resources the OS reported for the device. The first
										// entry with an equal min supplies max, and a resource
										// with no match, or with max 0, is dropped.
										if(resource.type != 0)
										{
											resource.max = 0;
											foreach(object obj in device.ResourceList)
											{
												if(obj != null)
												{
													actual_resource = (DeviceResource)obj;
													if(resource.min == actual_resource.min)
													{
														resource.max = actual_resource.max;
														break;
													}
												}
											}
											if(resource.max != 0)
												actual_resource_list.Add(resource);
											else
												Utility.EventViewerWriteEntry("No match is found for some BAR value from the PCI configuration space. Possibly BAR is unused.", EventLogEntryType.Warning, event_log);
										}
									}
									
									// The OS-reported list is replaced only if at least one BAR
									// matched. Otherwise the device keeps its original resources
									// in their original order.
									if(actual_resource_list.Count > 0)
										device.ResourceList = actual_resource_list;
								}
								//Create a new agilent module and add it into the agilent module list.
								agt_module = new PXIPeripheralModule(device);
								agt_module.IsAgilentDev = 1;
								agt_module.AddressInfo = "PCI bus " + agt_module.Bus_num + 
										", device " + agt_module.Dev_num + ", function " + agt_module.Fun_num;
								// Here result holds the nonzero code from ReadPxiCfgSpace.
								if(!is_BAR_checked)
								{
									agt_module.Verified = 0;
									Utility.EventViewerWriteEntry("Failed to read PCI configuration space for Agilent PXI device: " + agt_module.AddressInfo +
										". Error code = " + result, EventLogEntryType.Warning, event_log);
								}
								else
									Utility.EventViewerWriteEntry("PCI configuration space successfully read for Agilent PXI device:" + agt_module.AddressInfo, EventLogEntryType.Information, event_log);

								// The specific driver is used only when its path is nonempty and
								// differs from the generic path. If it fails to load, the generic
								// driver is not tried for this device.
								specific_PMDriver_path = AgPXIServiceTree.GetSpecificPeripheralModuleDriverPath(agt_module.Model);
								if(String.Equals(generic_PMDriver_path, specific_PMDriver_path) != true && specific_PMDriver_path != String.Empty)
								{
									ppmd_control_specific.LoadPXIPeripheralModuleDriver(specific_PMDriver_path);
									if(ppmd_control_specific.DriverHandle != IntPtr.Zero)
									{
										Utility.EventViewerWriteEntry("Specific peripheral module driver is successfully loaded for Agilent PXI device: " + 
											agt_module.AddressInfo, EventLogEntryType.Information, event_log);
										AgPXIServiceTree.GetPeripheralModuleInformation(agt_module, ppmd_control_specific, event_log);
										// Freed at once, so the next device can load a different
										// specific library into the same control.
										ppmd_control_specific.FreePXIPeripheralModuleDriver();
									}
									else
										Utility.EventViewerWriteEntry("Failed to load specific peripheral module driver for Agilent PXI device: " + 
											agt_module.AddressInfo, EventLogEntryType.Warning, event_log);
								}
								else if (ppmd_control_generic.DriverHandle != IntPtr.Zero)
								{
									// Reached when there is no distinct specific driver and the
									// generic library loaded.
									AgPXIServiceTree.GetPeripheralModuleInformation(agt_module, ppmd_control_generic, event_log);
								}

								Utility.EventViewerWriteEntry("Retrieving slot number for Agilent PXI device: " + agt_module.AddressInfo, EventLogEntryType.Information, event_log);
								// A slot number above 0 marks the module as PXI Express. Anything
								// else stores -1, and AddPeripheralModulesToChassis later treats
								// -1 as "look up the slot from the chassis slot table".
								AgModInst.GetDeviceSlotNumber(controller, agt_module.Bus_num, agt_module.Dev_num, agt_module.Fun_num, out slot_num, event_log);
								if (slot_num > 0)
								{
									agt_module.Slot_num = slot_num;
									agt_module.IsPXIExpress = 1;
									Utility.EventViewerWriteEntry("Slot number is retrieved successfully for Agilent PXI device: " + agt_module.AddressInfo + ". Slot number = " + slot_num, EventLogEntryType.Information, event_log);
								}
								else
								{
									agt_module.Slot_num = -1;
									agt_module.IsPXIExpress = 0;
									Utility.EventViewerWriteEntry("Unable to retrieve GA/slot information for Agilent PXI device: " + agt_module.AddressInfo, EventLogEntryType.Information, event_log);
								}
								
								// Per-device state is reset before the module is added, ready for
								// the next iteration.
								is_BAR_checked = false;
								specific_PMDriver_path = String.Empty;
								agt_module_list.Add(agt_module);
							}
							catch(Exception e)
							{
								// Any exception above skips this device entirely: it isn't added
								// to the returned list.
								is_BAR_checked = false;
								Utility.EventViewerWriteEntry("Failed to check BAR order for Agilent PXI device " + device.Model + ". Exception message: " + e.Message, EventLogEntryType.Warning, event_log);
							}							
						}
					}
				}
			}
			else
				Utility.EventViewerWriteEntry("PCI tree is NULL.", EventLogEntryType.Warning, event_log);
			
			// Freed only once the whole scan is done, because every device may use the generic
			// library.
			if(ppmd_control_generic.DriverHandle != IntPtr.Zero)
				ppmd_control_generic.FreePXIPeripheralModuleDriver();

			return agt_module_list;
		}

		/// <summary>
		/// Merges non-Agilent devices from devList into the chassis: it refreshes the system module
		/// or an existing peripheral module, or adds a new one. Agilent devices are ignored here.
		/// For each device, the first chassis that matches ends the search.
		/// </summary>
		public static void MatchDevToChassis(ArrayList chassisList, ArrayList devList)
		{						
			// If either list is null, nothing changes.
			if(chassisList != null && devList != null)
			{
				// One try covers the whole loop, so an exception on any device silently stops
				// processing of every device after it.
				try
				{
					DeviceInfo device;
					PXIChassis chassisInstance;
					bool match_slot;
					bool match_other;

					foreach(object dev_obj in devList)
					{
						if(dev_obj != null)
						{
							match_slot = false;
							match_other = false;
							device = (DeviceInfo)dev_obj;
							foreach(object chassis_obj in chassisList)
							{
								if(chassis_obj != null)
								{
									chassisInstance = (PXIChassis)chassis_obj;
									//In UpdateChassisList, we have replaced all the devices in chassis with devices in dev list.
									if(!device.IsAgilentDev)
									{
										// An exact bus/device/function match with the chassis's
										// system module means the device is the system module
										// itself, so it isn't added as a peripheral.
										if(chassisInstance.SModule != null && chassisInstance.SModule.Bus_num == device.Bus_num && chassisInstance.SModule.Dev_num == device.Dev_num &&
											chassisInstance.SModule.Fun_num == device.Fun_num)
										{
											// A system module that came from the Agilent list
											// keeps its data. The search for this device ends in
											// either case.
											if(chassisInstance.SModule.IsAgilentDev == 0)
											{
												chassisInstance.SModule.Vendor_ID = device.Vendor_ID;	//Only copy information for non Agilent device.
												chassisInstance.SModule.Model_ID = device.Model_ID;
												chassisInstance.SModule.Slot_path = device.Slot_path.ToString(); //Store device hardware paths.
												chassisInstance.SModule.ResourceList = device.ResourceList;
											}
											break;
										}

										// EEPROM slot entries are matched on bus and device number
										// only, so every function of a multi-function device lands
										// in the same slot.
										if(chassisInstance.Pxi1Slots.Length > 0)
										{
											for(int i = 0; i < chassisInstance.Pxi1Slots.Length; i++)
											{
												if(device.Bus_num == chassisInstance.Pxi1Slots[i].Bus_num && 
													device.Dev_num == chassisInstance.Pxi1Slots[i].Dev_num)
												{
													match_slot = true;
													MatchOneDeviceToChassis(device, chassisInstance, chassisInstance.Pxi1Slots[i].Slot_num);
													break;
												}
											}
											if(match_slot)
												break;
										}
										//For standard chassis. The bus number in chassin instance is a range.
										if(chassisInstance.SModule != null)
										{
											// The device belongs to this chassis if its bus falls
											// within any of the four link ranges, from link bus to
											// subordinate bus. For example, link 1 covering buses
											// 5..9 takes bus 7. Devices whose Vendor contains a
											// parenthesis are excluded and get no slot (-1).
											if(((device.Bus_num >= chassisInstance.SModule.PCIBusNumberOfLink1 && device.Bus_num <= chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink1) 
												|| (device.Bus_num >= chassisInstance.SModule.PCIBusNumberOfLink2 && device.Bus_num <= chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink2)
												|| (device.Bus_num >= chassisInstance.SModule.PCIBusNumberOfLink3 && device.Bus_num <= chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink3)
												|| (device.Bus_num >= chassisInstance.SModule.PCIBusNumberOfLink4 && device.Bus_num <= chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink4))
												&& device.Vendor.ToLower().IndexOfAny(new char[] {'(', ')'}) < 0)
											{
												MatchOneDeviceToChassis(device, chassisInstance, -1);
												match_other = true;
											}
										}
										else if (chassisInstance.Slots.Length > 0)
										{
											// The plain Slots table is consulted only when the
											// chassis has no system module.
											foreach(ChassisSlotInfo slotInfo in chassisInstance.Slots)
											{
												if(device.Bus_num == slotInfo.Bus_num && device.Dev_num == slotInfo.Dev_num)
												{														
													MatchOneDeviceToChassis(device, chassisInstance, slotInfo.Slot_num);
													match_other = true;
													break;
												}
											}
										}
										// A range or slot match ends the chassis search for this
										// device. Without a match, the next chassis is tried.
										if(match_other)
											break;
									}
								}
							}
						}
					}
				}
				catch(Exception)
				{
				}
			}			
		}
		#endregion		

		#region private method
		/// <summary>
		/// Identity is bus/device/function. A null argument does nothing, and exceptions are
		/// swallowed, which leaves the chassis's module list partly updated.
		/// </summary>
		private static void MatchOneDeviceToChassis(DeviceInfo device, PXIChassis chassisInstance, int slot_num)
		{
			//This method will help common PXI chassis match peripheral modules. If there is a match with peripheral module in the chassis, 
			//which is already the result of matching between device list and chassis eeprom list, the module in chassis instance
			//will be updated with the device information. If no match, a new peripheral module will be created with the device information 
			//directly.
			if(device != null && chassisInstance!= null)
			{
				try
				{
					PXIPeripheralModule module;
					bool match = false;
					foreach(object module_obj in chassisInstance.PeripheralModules)
					{
						if(module_obj != null)
						{
							module = (PXIPeripheralModule)module_obj;
							if(device.Bus_num == module.Bus_num && device.Dev_num == module.Dev_num && device.Fun_num == module.Fun_num)
							{
								match = true;
								// Modules marked as Agilent keep their own IDs and resources; only
								// non-Agilent ones take the device's values.
								if(module.IsAgilentDev == 0)
								{
									module.Model_ID = device.Model_ID;
									module.Vendor_ID = device.Vendor_ID;
									module.ResourceList = device.ResourceList;
								}
								break;
							}
						}
					}

					if(!match) //Discovered device is not in device tree from EEPROM. For example, Memory controller.
					{
						module = new PXIPeripheralModule(device);
						module.Chassis_num = chassisInstance.Chassis_num;
						// The slot is -1 when the caller matched by link bus range rather than by
						// a slot entry.
						module.Slot_num = slot_num;											
						chassisInstance.PeripheralModules.Add(module);
					}
				}
				catch(Exception)
				{
				}
			}
		}
		/// <summary>
		/// For each Agilent module whose bus/device/function equals a system module's, the module's
		/// IDs, path, resources and Verified flag are copied onto the system module, and the module
		/// is removed from agtModuleList. This keeps system modules from also appearing as
		/// peripherals.
		/// </summary>
		public static void EliminateSystemModuleDuplicates(ArrayList sModuleList, ArrayList agtModuleList)
		{
			if(agtModuleList != null && sModuleList != null)
			{
				try
				{
					PXIPeripheralModule agt_module;
					PXISystemModule s_module;
					bool find;

					// Uses an index loop rather than foreach because entries are removed while
					// iterating.
					for(int i = 0; i < agtModuleList.Count; i++)
					{
						find = false;
						if(agtModuleList[i] != null)
						{
							agt_module = (PXIPeripheralModule)agtModuleList[i];
							foreach(object s_module_obj in sModuleList)
							{
								if(s_module_obj != null)
								{
									s_module = (PXISystemModule)s_module_obj;

									if(agt_module.Bus_num == s_module.Bus_num && agt_module.Dev_num == s_module.Dev_num &&
										agt_module.Fun_num == s_module.Fun_num)
									{
										find = true;
										s_module.Model_ID = agt_module.Model_ID;
										s_module.Vendor_ID = agt_module.Vendor_ID;
										s_module.Slot_path = agt_module.Slot_path;
										s_module.ResourceList = agt_module.ResourceList;
										s_module.Verified = agt_module.Verified;
										break;
									}
								}
							}
							if(find)
							{
								// Stepping i back after RemoveAt makes the element that shifted
								// into position i get examined next.
								agtModuleList.RemoveAt(i);
								i--;
							}
						}
					}
				}
				catch(Exception)
				{
				}
			}
		}

		/// <summary>
		/// Removes from otherModuleList every module whose bus/device/function also occurs in
		/// agtModuleList, so the Agilent entry wins. agtModuleList itself is not changed.
		/// </summary>
		private static void EliminateDuplicates(ArrayList agtModuleList, ArrayList otherModuleList)
		{
			if(agtModuleList != null && otherModuleList != null)
			{
				try
				{
					PXIPeripheralModule other_module;
					PXIPeripheralModule agt_module;
					bool find;

					for(int i = 0; i < otherModuleList.Count; i++)
					{
						find = false;
						if(otherModuleList[i] != null)
						{
							other_module = (PXIPeripheralModule)otherModuleList[i];
							foreach(object agt_module_obj in agtModuleList)
							{
								if(agt_module_obj != null)
								{
									agt_module = (PXIPeripheralModule)agt_module_obj;

									if(other_module.Bus_num == agt_module.Bus_num && other_module.Dev_num == agt_module.Dev_num &&
										other_module.Fun_num == agt_module.Fun_num)
									{
										find = true;
										break;
									}
								}
							}
							if(find)
							{
								// Same index step-back as above, so no entry is skipped after a
								// removal.
								otherModuleList.RemoveAt(i);
								i--;
							}
						}
					}
				}
				catch(Exception)
				{
				}
			}			
		}
					
		/// <summary>
		/// Moves each module into the first chassis that claims it and then removes it from
		/// pModuleList. A chassis that already holds a module with the same bus/device/function
		/// gets that module refreshed instead of a second copy. Modules no chassis claims stay in
		/// the list.
		/// </summary>
		private static void AddPeripheralModulesToChassis(ArrayList chassisList, ArrayList pModuleList)
		{
			if(chassisList != null && pModuleList != null)
			{
				try
				{
					PXIChassis chassis;
					PXIPeripheralModule pos_module;
					PXIPeripheralModule pos_module_chassis;
					bool match_slot;
					bool exist;

					for(int i = 0; i < pModuleList.Count; i++)
					{						
						if(pModuleList[i] != null)
						{
							pos_module = (PXIPeripheralModule)pModuleList[i];
							match_slot = false;
							exist = false;
							foreach(object chassis_obj in chassisList)
							{
								if(chassis_obj != null)
								{
									chassis = (PXIChassis)chassis_obj;
									//For standard chassis.
									if(chassis.SModule != null)
									{
										// A chassis with a system module claims a module by link
										// bus range, just as MatchDevToChassis does, but with no
										// vendor filter.
										if((pos_module.Bus_num >= chassis.SModule.PCIBusNumberOfLink1 && pos_module.Bus_num <= chassis.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink1) 
											|| (pos_module.Bus_num >= chassis.SModule.PCIBusNumberOfLink2 && pos_module.Bus_num <= chassis.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink2)
											|| (pos_module.Bus_num >= chassis.SModule.PCIBusNumberOfLink3 && pos_module.Bus_num <= chassis.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink3)
											|| (pos_module.Bus_num >= chassis.SModule.PCIBusNumberOfLink4 && pos_module.Bus_num <= chassis.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink4))
										{
											match_slot = true;
											foreach(object pos_module_chassis_obj in chassis.PeripheralModules)
											{
												if(pos_module_chassis_obj != null)
												{
													pos_module_chassis = (PXIPeripheralModule)pos_module_chassis_obj;
													// An existing module in the chassis, such as one
													// built from EEPROM data, is refreshed in place, and
													// pos_module is then dropped from the input list
													// without being added.
													if(pos_module.Bus_num == pos_module_chassis.Bus_num && pos_module.Dev_num == pos_module_chassis.Dev_num && pos_module.Fun_num == pos_module_chassis.Fun_num)
													{
														exist = true;
														pos_module_chassis.IsAgilentDev = pos_module.IsAgilentDev;
														pos_module_chassis.IsPXIExpress = pos_module.IsPXIExpress;
														pos_module_chassis.ResourceList = pos_module.ResourceList;
														// The chassis's slot is overwritten only by a real
														// slot number, never by the -1 placeholder.
														if(pos_module.Slot_num > 0)
															pos_module_chassis.Slot_num = pos_module.Slot_num;
														break;
													}
												}
											}
											if(exist)
												break;
											pos_module.Chassis_num = chassis.Chassis_num;
											// -1 means the slot is unknown: the chassis's EEPROM
											// slot table is searched by bus and device. If nothing
											// matches, the module is added with -1.
											if(pos_module.Slot_num == -1)
											{
												foreach(ChassisSlotInfo slotInfo in chassis.Pxi1Slots)
												{
													if(pos_module.Bus_num == slotInfo.Bus_num && pos_module.Dev_num == slotInfo.Dev_num)
													{														
														pos_module.Slot_num = slotInfo.Slot_num;
														break;
													}
												}
											}
											chassis.PeripheralModules.Add(pos_module);
											// The first chassis whose range matches wins. Later
											// chassis aren't checked, even if their ranges
											// overlap.
											break;
										}
									}
									else
									{
										// Without a system module, only an exact bus/device match
										// in the EEPROM slot table claims the module.
										foreach(ChassisSlotInfo slotInfo in chassis.Pxi1Slots)
										{
											//Match EEPROM slots first. Match all the discoved devices. 
											if(pos_module.Bus_num == slotInfo.Bus_num && pos_module.Dev_num == slotInfo.Dev_num)
											{
												match_slot = true;
												foreach(object pos_module_chassis_obj in chassis.PeripheralModules)
												{
													if(pos_module_chassis_obj != null)
													{
														pos_module_chassis = (PXIPeripheralModule)pos_module_chassis_obj;
														if(pos_module.Bus_num == pos_module_chassis.Bus_num && pos_module.Dev_num == pos_module_chassis.Dev_num && pos_module.Fun_num == pos_module_chassis.Fun_num)
														{
															exist = true;
															pos_module_chassis.IsAgilentDev = pos_module.IsAgilentDev;
															// Unlike the range path, this refresh doesn't copy
															// IsPXIExpress or the slot number.
															pos_module_chassis.ResourceList = pos_module.ResourceList;
															break;
														}
													}
												}
												if(exist)
													break;
												pos_module.Chassis_num = chassis.Chassis_num;
												// The slot always comes from the matched EEPROM
												// entry, replacing any number the module already
												// had.
												pos_module.Slot_num = slotInfo.Slot_num;
												chassis.PeripheralModules.Add(pos_module);
												break;
											}
										}
										if(match_slot)
											break;											
									}
								}
							}
							// Removal depends on match_slot, which is set whenever a chassis
							// claimed the module, whether it was added or merged into an existing
							// entry.
							if(match_slot)
							{
								pModuleList.RemoveAt(i);
								i--;
							}							
						}
					}
				}
				catch(Exception)
				{
				}
			}
		}
		#endregion
	}
	#endregion

	#region PXISystemModuleDriverControl
	/// <summary>
	/// Wrapper around a system module driver DLL. Load sets the handle, each call resolves its
	/// export by name at call time, and Free releases the library.
	/// </summary>
	public class PXISystemModuleDriver
	{
		/// <summary>
		/// These delegate signatures must match the DLL exports exactly, because each function
		/// pointer is marshaled through them.
		/// </summary>
		private delegate int SystemModule_GetChassisEeprom(String name, String addressInfo, byte[] chassisEeprom);
		private delegate int SystemModule_GetCount(String vendor, String model, out int count);
		private delegate int SystemModule_GetInformation(String name, String addressInfo, int field, out int value);
		private delegate int SystemModule_GetName(String vendor, String model, int index, StringBuilder name, StringBuilder addressInfo);
		private delegate int SystemModule_SMBusOperation(String name, String addressInfo, int protocol, int address, int command, int packetErrorCode, int writeBufferCount, char[] writeBuffer, out int readBufferCount, char[] readBuffer);
		/// <summary>
		/// Export names looked up with GetProcAddress; a change here must match the DLL's exported
		/// symbols.
		/// </summary>
		private const String GetCount = "PXISA_SystemModule_GetCount";
		private const String GetName = "PXISA_SystemModule_GetName";
		private const String GetInformation = "PXISA_SystemModule_GetInformation";
		private const String GetChassisEEPROM = "PXISA_SystemModule_GetChassisEEPROM";
		private const String SMBusOperation = "PXISA_SystemModule_SMBusOperation";

		/// <summary>
		/// Zero means no library is loaded. It is set only by Load and cleared only by Free.
		/// </summary>
		private IntPtr driverHandle;

		public PXISystemModuleDriver()
		{
			driverHandle = IntPtr.Zero;
		}

		public IntPtr DriverHandle
		{
			get { return driverHandle; }
		}

		/// <summary>
		/// No empty-name check here, unlike the peripheral driver. The handle is whatever
		/// LoadLibrary returns, so callers check DriverHandle afterwards.
		/// </summary>
		public void LoadPXISystemModuleDriver(String driverName)
		{
			driverHandle = WinApi.LoadLibrary(driverName);			
		}

		/// <summary>
		/// Calling this again after the handle has been cleared does nothing.
		/// </summary>
		public void FreePXISystemModuleDriver()
		{
			if(driverHandle != IntPtr.Zero)
			{
				WinApi.FreeLibrary(driverHandle);
				driverHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Every wrapper below returns -1 when the export can't be resolved; otherwise it returns
		/// whatever the DLL function returns.
		/// </summary>
		public int PXISA_SystemModule_GetCount(String vendor, String model, out int count)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetCount);
			if(proAddress != IntPtr.Zero)
			{
				// The delegate is rebuilt on every call and no function pointer is cached, so
				// these calls stay valid only while the library is loaded.
				SystemModule_GetCount dynamicCall = (SystemModule_GetCount) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(SystemModule_GetCount));
				return dynamicCall(vendor, model, out count);
			}
			count = 0;
			return -1;
		}

		/// <summary>
		/// The StringBuilders act as output buffers that the DLL writes into, so the caller must
		/// give them enough capacity beforehand.
		/// </summary>
		public int PXISA_SystemModule_GetName(String vendor, String model, int index, StringBuilder name, StringBuilder addressInfo)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetName);
			if(proAddress != IntPtr.Zero)
			{
				SystemModule_GetName dynamicCall = (SystemModule_GetName) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(SystemModule_GetName));
				return dynamicCall(vendor, model, index, name, addressInfo);
			}
			name = null;
			addressInfo = null;
			return -1;
		}

		public int PXISA_SystemModule_GetInformation(String name, String addressInfo, int field, out int value)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetInformation);
			if(proAddress != IntPtr.Zero)
			{
				SystemModule_GetInformation dynamicCall = (SystemModule_GetInformation) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(SystemModule_GetInformation));
				return dynamicCall(name, addressInfo, field, out value);
			}
			value = -1;
			return -1;
		}

		/// <summary>
		/// The caller allocates the EEPROM buffer and the DLL fills it in place. On failure the
		/// caller's array is left untouched and -1 is returned.
		/// </summary>
		public int PXISA_SystemModule_GetChassisEeprom(String name, String addressInfo, byte[] chassisEeprom)
		{			
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetChassisEEPROM);
			if(proAddress != IntPtr.Zero)
			{
				SystemModule_GetChassisEeprom dynamicCall = (SystemModule_GetChassisEeprom) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(SystemModule_GetChassisEeprom));
				return dynamicCall(name, addressInfo, chassisEeprom);
			}
			chassisEeprom = null;
			return -1;
		}

		/// <summary>
		/// writeBuffer supplies writeBufferCount chars to send. The reply goes into the caller's
		/// readBuffer, with its length returned in readBufferCount, or -1 if the export is missing.
		/// </summary>
		public int PXISA_SystemModule_SMBusOperation(String name, String addressInfo, int protocol, int address, int command, int packetErrorCode, int writeBufferCount, char[] writeBuffer, out int readBufferCount, char[] readBuffer)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, SMBusOperation);
			if(proAddress != IntPtr.Zero)
			{
				SystemModule_SMBusOperation dynamicCall = (SystemModule_SMBusOperation) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(SystemModule_SMBusOperation));
				return dynamicCall(name, addressInfo, protocol, address, command, packetErrorCode, writeBufferCount, writeBuffer, out readBufferCount, readBuffer);
			}
			readBufferCount = -1;
			readBuffer = null;
			return -1;
		}
	}
	#endregion
	#region PXIPeripheralModuleDriverControl
	/// <summary>
	/// Same pattern for peripheral module drivers. A nonzero DriverHandle is the only sign that
	/// the library loaded.
	/// </summary>
	public class PXIPeripheralModuleDriver
	{
		/// <summary>
		/// Delegate shapes for the peripheral driver exports. GetInformationEx adds a geographic
		/// address sequence string to the GetInformation parameters.
		/// </summary>
		private delegate int PeripheralModule_GetCount(String vendor, String model, out int count);
		private delegate int PeripheralModule_GetInformation(String name, String addressInfo, int field, out int value);
		private delegate int PeripheralModule_GetInformationEx(String name, String addressInfo, String geoAddressSequence, int field, out int value);
		private delegate int PeripheralModule_GetName(String vendor, String model, int index, StringBuilder name, StringBuilder addressInfo);
		private const String GetCount = "PXISA_PeripheralModule_GetCount";
		private const String GetName = "PXISA_PeripheralModule_GetName";
		private const String GetInformation = "PXISA_PeripheralModule_GetInformation";
		private const String GetInformationEx = "PXISA_PeripheralModule_GetInformationEx";

		private IntPtr driverHandle;

		public PXIPeripheralModuleDriver()
		{
			driverHandle = IntPtr.Zero;
		}

		public IntPtr DriverHandle
		{
			get { return driverHandle; }
		}

		/// <summary>
		/// An empty name leaves the current handle unchanged, so DriverHandle stays zero if nothing
		/// was loaded before.
		/// </summary>
		public void LoadPXIPeripheralModuleDriver(String driverName)
		{
			if(driverName != String.Empty)
				driverHandle = WinApi.LoadLibrary(driverName);			
		}

		public void FreePXIPeripheralModuleDriver()
		{
			if(driverHandle != IntPtr.Zero)
			{
				WinApi.FreeLibrary(driverHandle);
				driverHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// A missing export gives count 0 and a return of -1.
		/// </summary>
		public int PXISA_PeripheralModule_GetCount(String vendor, String model, out int count)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetCount);
			if(proAddress != IntPtr.Zero)
			{
				PeripheralModule_GetCount dynamicCall = (PeripheralModule_GetCount) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(PeripheralModule_GetCount));
				return dynamicCall(vendor, model, out count);
			}
			count = 0;
			return -1;
		}

		/// <summary>
		/// As for the system module version, the StringBuilders must have capacity before the call.
		/// </summary>
		public int PXISA_PeripheralModule_GetName(String vendor, String model, int index, StringBuilder name, StringBuilder addressInfo)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetName);
			if(proAddress != IntPtr.Zero)
			{
				PeripheralModule_GetName dynamicCall = (PeripheralModule_GetName) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(PeripheralModule_GetName));
				return dynamicCall(vendor, model, index, name, addressInfo);
			}
			name = null;
			addressInfo = null;
			return -1;
		}

		public int PXISA_PeripheralModule_GetInformation(String name, String addressInfo, int field, out int value)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetInformation);
			if(proAddress != IntPtr.Zero)
			{
				PeripheralModule_GetInformation dynamicCall = (PeripheralModule_GetInformation) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(PeripheralModule_GetInformation));
				return dynamicCall(name, addressInfo, field, out value);
			}
			value = -1;
			return -1;
		}

		/// <summary>
		/// Same as GetInformation, but geoAddrSequence is passed through to the export unchanged.
		/// If the export is missing, value is -1 and the method returns -1.
		/// </summary>
		public int PXISA_PeripheralModule_GetInformationEx(String name, String addressInfo, String geoAddrSequence, int field, out int value)
		{
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetInformationEx);
			if(proAddress != IntPtr.Zero)
			{
				PeripheralModule_GetInformationEx dynamicCall = (PeripheralModule_GetInformationEx) Marshal.GetDelegateForFunctionPointer(proAddress, typeof(PeripheralModule_GetInformationEx));
				return dynamicCall(name, addressInfo, geoAddrSequence, field, out value);
			}
			value = -1;
			return -1;
		}
	}
	#endregion
}
