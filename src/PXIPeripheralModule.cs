/*
 * Holds the data known about one PXI peripheral module: vendor and model names and IDs, bus,
 * device and function numbers, slot, chassis, link widths, and flags stored as integers. A module
 * is filled either from a DeviceInfo, which supplies its identity and PCI location, or with
 * defaults. The defaults are -1 for unknown numbers, empty strings and lists, and Verified and
 * DriverInstalled set to 1. All values can be changed afterwards through the properties.
 */
using System.Collections;

namespace Agilent.TMFramework.Connectivity
{
	/// <summary>
	/// Class containing all information about PXI peripheral device.
	/// </summary>
	public class PXIPeripheralModule
		{
			#region Variables
			private string m_vendor;
			private string m_model;
			private int m_modelInstance;
			private string m_instanceName;
			private string m_addressInfo;
			private int m_PeripheralModuleLinkWidthMax;
			private int m_bus_num;
			private int m_dev_num;
			private int m_fun_num;
			private int m_PeripheralModuleLinkWidthNegotiated;
			private int m_slot_num;
			private string m_slot_path;
			private int m_verified;
			private ArrayList m_moduleDesc;
			private int m_vendor_ID;
			private int m_model_ID;
			private int m_isPXIExpress;
			private int m_chassis_num;
			private ArrayList m_resourceList;
			private int m_isAgilentDev;
			private int m_driverInstalled;
			#endregion Variables
			
			#region Properties
			public int DriverInstalled
			{
				get{return m_driverInstalled;} 
				set{m_driverInstalled = value;} 
			}
			public int IsAgilentDev
			{
				get{return m_isAgilentDev;} 
				set{m_isAgilentDev = value;} 
			}
			public ArrayList ResourceList
			{
				get{return m_resourceList;} 
				set{m_resourceList = value;} 
			}
			public int Bus_num
			{
				get{return m_bus_num;} 
				set{m_bus_num = value;} 
			}
			public int Dev_num
			{
				get{return m_dev_num;} 
				set{m_dev_num = value;} 
			}
			public int Fun_num
			{
				get{return m_fun_num;} 
				set{m_fun_num = value;} 
			}
			public string Slot_path
			{
				get{return m_slot_path;} 
				set{m_slot_path = value;} 
			}
			public int Chassis_num
			{
				get{return m_chassis_num;} 
				set{m_chassis_num = value;} 
			}
			public int IsPXIExpress
			{
				get{return m_isPXIExpress;} 
				set{m_isPXIExpress = value;} 
			}
			public int Vendor_ID
			{
				get{return m_vendor_ID;} 
				set{m_vendor_ID = value;} 
			}
			public int Model_ID
			{
				get{return m_model_ID;} 
				set{m_model_ID = value;} 
			}
			public string Vendor
			{
				get{return m_vendor;} 
				set{m_vendor = value;} 
			}
			public string Model
			{
				get{return m_model;} 
				set{m_model = value;} 
			}
			public int ModelInstance
			{
				get{return m_modelInstance;} 
				set{m_modelInstance = value;} 
			}
			public string InstanceName
			{
				get{return m_instanceName;} 
				set{m_instanceName = value;} 
			}
			public string AddressInfo
			{
				get{return m_addressInfo;} 
				set{m_addressInfo = value;} 
			}
			public int PeripheralModuleLinkWidthMax
			{
				get{return m_PeripheralModuleLinkWidthMax;} 
				set{m_PeripheralModuleLinkWidthMax = value;} 
			}
			public int PeripheralModuleLinkWidthNegotiated
			{
				get{return m_PeripheralModuleLinkWidthNegotiated;} 
				set{m_PeripheralModuleLinkWidthNegotiated = value;} 
			}
			public int Slot_num
			{
				get{return m_slot_num;} 
				set{m_slot_num = value;} 
			}
			public int Verified
			{
				get{return m_verified;} 
				set{m_verified = value;} 
			}
			public ArrayList ModuleDesc
			{
				get{return m_moduleDesc;} 
				set{m_moduleDesc = value;} 
			}
			#endregion Properties
			
			#region Methods
			/// <summary>
			/// Always reports 0, an integer flag in the same style as IsPXIExpress and
			/// IsAgilentDev.
			/// </summary>
			public int IsAxie()
			{
				return 0;
			}
			#endregion Methods
			
			/// <summary>
			/// Constructor with device
			/// </summary>
			public PXIPeripheralModule(DeviceInfo device)
			{
				// With a device, identity and location come from it. With null, every field gets
				// the same value as in the parameterless constructor.
				if (device != null)
				{
					m_vendor = device.Vendor;
					m_model = device.Model;
					// A module built from a device starts as instance 1, with its model name as
					// instance name. A default module has instance 0 and an empty name.
					m_modelInstance = 1;
					m_instanceName = device.Model;
					m_addressInfo = string.Empty;
					m_PeripheralModuleLinkWidthMax = 0;
					m_bus_num = device.Bus_num;
					m_dev_num = device.Dev_num;
					m_fun_num = device.Fun_num;
					m_PeripheralModuleLinkWidthNegotiated = 0;
					// Slot number, chassis number, link widths and the PXI Express flag are not
					// taken from the device and keep their unset values.
					m_slot_num = -1;
					// ToString is called on the device's slot path, so a non-null device with a
					// null Slot_path throws NullReferenceException.
					m_slot_path = device.Slot_path.ToString();
					m_verified = 1;
					m_moduleDesc = new ArrayList();
					m_vendor_ID = device.Vendor_ID;
					m_model_ID = device.Model_ID;
					// Shared reference, not a copy: adding to this module's ResourceList also
					// changes the device's list.
					m_resourceList = device.ResourceList;
					m_isPXIExpress = 0;
					m_chassis_num = 0;
					m_driverInstalled = device.DriverInstalled;
				}
				else
				{
					m_vendor = string.Empty;
					m_model = string.Empty;
					m_modelInstance = 0;
					m_instanceName = string.Empty;
					m_addressInfo = string.Empty;
					m_PeripheralModuleLinkWidthMax = 0;
					m_bus_num = -1;
					m_dev_num = -1;
					m_fun_num = -1;
					m_PeripheralModuleLinkWidthNegotiated = 0;
					m_slot_num = -1;
					m_slot_path = string.Empty;
					m_verified = 1;
					m_moduleDesc = new ArrayList();
				m_vendor_ID = 0;
				m_model_ID = 0;
				m_isPXIExpress = 0;
				m_chassis_num = 0;
				m_resourceList = new ArrayList();
				m_driverInstalled = 1;
				}
				// Set after both branches, so neither constructor takes this flag from the device.
				m_isAgilentDev = 0;
			}
			
			
			
			
			/// <summary>
			/// Constructor
			/// </summary>
			public PXIPeripheralModule()
			{
				m_vendor = string.Empty;
				m_model = string.Empty;
				m_modelInstance = 0;
				m_instanceName = string.Empty;
				m_addressInfo = string.Empty;
				m_PeripheralModuleLinkWidthMax = 0;
				// -1 marks bus, device, function and slot as unassigned, distinct from a valid
				// number 0.
				m_bus_num = -1;
				m_dev_num = -1;
				m_fun_num = -1;
				m_PeripheralModuleLinkWidthNegotiated = 0;
				m_slot_num = -1;
				m_slot_path = string.Empty;
				m_verified = 1;
				m_moduleDesc = new ArrayList();
				m_vendor_ID = 0;
				m_model_ID = 0;
				m_isPXIExpress = 0;
				m_chassis_num = 0;
				m_resourceList = new ArrayList();
				m_isAgilentDev = 0;
				// Verified and DriverInstalled default to 1, while the other integer flags default
				// to 0.
				m_driverInstalled = 1;
			}
		}
}
