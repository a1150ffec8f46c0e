/*
 * Holds the identity, PCI location, PCIe link layout and chassis details of one PXI system module
 * as plain mutable state. Every value is reached through a get/set property that stores what it is
 * given without checking it. Two constructors set the starting values: unknown bus, device,
 * function, slot and per-link bus numbers start at -1, link widths and the link count at 0,
 * strings empty, and the chassis EEPROM buffer as an empty array. The second constructor also
 * copies identity, PCI address, resource list and driver flag from a DeviceInfo when one is given.
 * Int32 fields act as 0/1 flags, and nothing here enforces that range or keeps the four numbered
 * link fields consistent with NumberOfValidLinks.
 */
using System;

namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// This class holds attributes associated with PXI system module (which is 
    /// usually a PCI device).
    /// </summary>
    public class PXISystemModule
    {

        // vendor of the specific controller module card
        private String m_vendor;
        // model of the specific controller module card
        private String m_model;      
        // model instance of the specific controller module card
        private Int32 m_modelInstance;
        // instance name of the specific controller module card
        private String m_instanceName;
        // a string containing relevant addressing information for this specific card
        private String m_addressInfo;

        //----------------For assignment to m_InterconnectInfoIfPcieLink---------------------------
        // Link widths of the 4 possible PCIe links in the system module
        private Int32 m_ControllerModuleLinkWidth1;        
        /// <summary>
        /// Each numbered field belongs to one of links 1 to 4. Both constructors set all four to 0,
        /// and no code here ties them to NumberOfValidLinks, so callers decide which of the four
        /// hold real widths.
        /// </summary>
        private Int32 m_ControllerModuleLinkWidth2;        
        private Int32 m_ControllerModuleLinkWidth3;
        private Int32 m_ControllerModuleLinkWidth4;
        // Number of valid links in the system module
        private Int32 m_NumberOfValidLinks;
        // PCI bus number as assigned by the BIOS / OS of the PCIe links in the system module
        private Int32 m_PCIBusNumberOfLink1;
        /// <summary>
        /// Per-link bus numbers start at -1 rather than 0, because 0 is itself a valid PCI bus
        /// number and could not mark a link whose bus is still unassigned.
        /// </summary>
        private Int32 m_PCIBusNumberOfLink2;
        private Int32 m_PCIBusNumberOfLink3;
        private Int32 m_PCIBusNumberOfLink4;
        // Lowest PCI bus number behind each of the PCIe links in the system module
        private Int32 m_SubPCIBusNumberForParentBridgeOfTheBusOfLink1;        
        /// <summary>
        /// One value per link, 1 to 4, each starting at -1 like the per-link bus numbers, so an
        /// unfilled link cannot be mistaken for bus 0.
        /// </summary>
        private Int32 m_SubPCIBusNumberForParentBridgeOfTheBusOfLink2;        
        private Int32 m_SubPCIBusNumberForParentBridgeOfTheBusOfLink3;        
        private Int32 m_SubPCIBusNumberForParentBridgeOfTheBusOfLink4;

        //----------------For assignment to m_InterconnectInfoIfChassisLink---------------------------
        // 256 bytes of contents at E000 offset in the ROM BAR of the system module
        private Byte[] m_chassisEEPROM;
        // slot type of the system module device (either "system" or "peripheral")
        private String m_slot_type;
        // Link widths of the 4 possible PCIe links in the system slot in the chassis
        private Int32 m_systemSlotLinkWidth1;
        /// <summary>
        /// The chassis system-slot widths mirror the controller module widths: both constructors
        /// set them to 0, and each of links 1 to 4 is filled in separately by callers.
        /// </summary>
        private Int32 m_systemSlotLinkWidth2;
        private Int32 m_systemSlotLinkWidth3;
        private Int32 m_systemSlotLinkWidth4;
        //----------------For assignment to m_infoToPopulatePXISystemModel---------------------------
        // vendor of the chassis
        private String m_chassisVendor;
        // model of the chassis
        private String m_chassisModel;
        // serial number of the chassis
        private String m_chassisSerialNumber;

        // Bus number the system module was found at
        private Int32 m_bus_num;
        // Device number the system module was found at
        private Int32 m_dev_num;
        // Function number the system module was found at
        private Int32 m_fun_num;
        // Slot number the system module was found at
        private Int32 m_slot_num;
        // Slot path the device was found at
        private String m_slot_path;
        // Vendor ID of the system module
        private Int32 m_vendor_ID;
        // Device ID of the system module
        private Int32 m_model_ID;
        // Chassis number the system module was found at
        private Int32 m_chassis_num;
        /// <summary>
        /// Resource Descriptors for the specific controller module card
        /// </summary>
        private System.Collections.ArrayList m_resourceList;
        // Set to true if this system module's vendor ID is that of an Agilent device
        private Int32 m_isAgilentDev;
        // Set to true once our driver API has located the driver .inf file for this PXI System Module
        private Int32 m_driverInstalled;
        /// <summary>
        /// It indicates that a LogicalDevice has been found actually existing in the 
        /// bus represented by the PXIBusControllerModule. 
        /// This property is set to true if a LogicalDevice under 
        /// the bus controller module actually appears in the bus. 
        /// </summary>
        private Int32 m_verified;   // indicates this system module has been found in the operating system device tree
        /// <summary>
        /// It indicates whether the corresponding PCI device is determined to be present in the virtual chassis or in the real chassis. 
        /// This property is set to true (default value false) if the device is present in the chassis.
        /// </summary>
        private Int32 m_addedToChassis;

        /// <summary>
        /// Int flag that both constructors set to 0. The setter stores any integer, so callers must
        /// keep it to 0 and 1 themselves.
        /// </summary>
        public int AddedToChassis
        {
            get
            {
                // Returns the raw integer; any test against a nonzero value treats every nonzero
                // number as set.
                return m_addedToChassis;
            }
            set
            { m_addedToChassis = value; }
        }

        /// <summary>
        /// Int flag that both constructors start at 1, not 0, so a newly built module counts as
        /// already found in the device tree until a caller clears it.
        /// </summary>
        public int Verified
        {
            get
            {
                return m_verified;
            }
            set
            { m_verified = value; }
        }
        

        /// <summary>
        /// Starts at 1 in the parameterless constructor and when the device argument is null;
        /// otherwise it takes the device's DriverInstalled value unchanged.
        /// </summary>
        public int DriverInstalled
        {
            get
            {
                return m_driverInstalled;
            }
            set
            { m_driverInstalled = value; }
        }

        /// <summary>
        /// Starts at 0 in both constructors and is never derived from Vendor_ID here, so a caller
        /// that wants this flag must compare the vendor ID and set it.
        /// </summary>
        public int IsAgilentDev
        {
            get
            {
                return m_isAgilentDev;
            }
            set
            { m_isAgilentDev = value; }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so items added through this getter change
        /// the module's own list. The setter accepts null, after which the getter returns null.
        /// </summary>
        public System.Collections.ArrayList ResourceList
        {
            get
            {
                return m_resourceList;
            }
            set
            { m_resourceList = value; }
        }

        /// <summary>
        /// Serial number of the chassis of the PCI Device
        /// </summary>
        public String ChassisSerialNumber
        {
            // Chassis vendor, model and serial number start as empty strings rather than null in
            // both constructors, so callers can compare or concatenate them without a null check.
            get
            {
                return m_chassisSerialNumber;
            }
            set
            { m_chassisSerialNumber = value; }
        }

        /// <summary>
        /// Model number of the chassis of the PCI Device
        /// </summary>
        public String ChassisModel
        {
            get
            {
                return m_chassisModel;
            }
            set
            { m_chassisModel = value; }
        }

        /// <summary>
        /// Vendor of the chassis of the PCI Device
        /// </summary>
        public String ChassisVendor
        {
            get
            {
                return m_chassisVendor;
            }
            set
            { m_chassisVendor = value; }
        }

        /// <summary>
        /// Bus Number the PCI device was found at
        /// </summary>
        public Int32 Bus_num
        {
            // Starts at -1 in the parameterless constructor and with a null device; otherwise it
            // takes the device's Bus_num.
            get
            {
                return m_bus_num;
            }
            set
            { m_bus_num = value; }
        }

        /// <summary>
        /// Device Number the PCI device was found at
        /// </summary>
        public Int32 Dev_num
        {
            // Same rule as Bus_num: -1 until set, or copied from the device when one is given.
            get
            {
                return m_dev_num;
            }
            set
            { m_dev_num = value; }
        }
        /// <summary>
        /// Function Number the PCI device was found at
        /// </summary>
        public Int32 Fun_num
        {
            // Same rule as Bus_num and Dev_num; together the three form the PCI address that is
            // copied from a DeviceInfo.
            get
            {
                return m_fun_num;
            }
            set
            { m_fun_num = value; }
        }
        /// <summary>
        /// Slot Number the PCI device was found at
        /// </summary>
        public Int32 Slot_num
        {
            // The device constructor sets this to 1 instead of reading a slot from the device, so
            // a caller must overwrite it with the real slot; without a device it starts at -1.
            get
            {
                return m_slot_num;
            }
            set
            { m_slot_num = value; }
        }
        /// <summary>
        /// Slot Path the PCI device was found at
        /// </summary>
        public String Slot_path
        {
            // With a device this holds device.Slot_path converted by ToString; otherwise it is an
            // empty string.
            get
            {
                return m_slot_path;
            }
            set
            { m_slot_path = value; }
        }
        /// <summary>
        /// Vendor ID of the PCI Device
        /// </summary>
        public Int32 Vendor_ID
        {
            // Starts at 0 in both constructors unless a device supplies its own ID; 0 marks an ID
            // that has not been filled in.
            get
            {
                return m_vendor_ID;
            }
            set
            { m_vendor_ID = value; }
        }
        /// <summary>
        /// Device ID of the PCI Device
        /// </summary>
        public Int32 Model_ID
        {
            // Same default and copy rule as Vendor_ID.
            get
            {
                return m_model_ID;
            }
            set
            { m_model_ID = value; }
        }
        /// <summary>
        /// Chassis Number  the PCI Device was found at
        /// </summary>
        public Int32 Chassis_num
        {
            // Every constructor path sets this to 0, including the one given a device, so the
            // chassis number always comes from a later caller.
            get
            {
                return m_chassis_num;
            }
            set
            { m_chassis_num = value; }
        }


        /// <summary>
        /// vendor of the specific card
        /// </summary>
        public String Vendor
        {
            get
            {
                // Copied from device.Vendor when a device is given, otherwise an empty string.
                return m_vendor;
            }
            set
            { m_vendor = value;  }
        }

        /// <summary>
        /// model of the specific card
        /// </summary>
        public String Model
        {
            get
            {
                // Copied from device.Model when a device is given; the same value also seeds
                // InstanceName.
                return m_model;
            }
            set
            {
                m_model = value;
            }
        }

        /// <summary>
        /// model instance of the specific card
        /// </summary>
        public Int32 ModelInstance
        {
            get
            {
                // The device constructor sets this to 1 and the other paths set it to 0, so 0 can
                // mark a module built without a device.
                return m_modelInstance;
            }
            set
            {
                m_modelInstance = value;
            }
        }

        /// <summary>
        /// instance name of the specific card
        /// </summary>
        public String InstanceName
        {
            get
            {
                // Starts equal to Model when built from a device, so the two read the same until a
                // caller renames the instance.
                return m_instanceName;
            }
            set
            {
                m_instanceName = value;
            }
        }

        /// <summary>
        /// string containing addressing information for the specific card
        /// </summary>
        public String AddressInfo
        {
            get
            {
                // Empty in every constructor path, even when a device is given, so addressing text
                // is always filled in later by a caller.
                return m_addressInfo;
            }
            set
            {
                m_addressInfo = value;
            }
        }

        /// <summary>
        /// This is the link width of the PCIe link connecting to the module
        /// For Pickering PCI switch card this is the link width of the PCIe 
        /// link connecting to the trigger card.
        /// </summary>
        public Int32 ControllerModuleLinkWidth1
        {
            get
            {
                // Like the other three width properties, this stores any integer without checking
                // it against PCIe lane counts.
                return m_ControllerModuleLinkWidth1;
            }
            set
            {
                m_ControllerModuleLinkWidth1 = value;
            }
        }
        /// <summary>
        /// This is the link width of the PCIe link connecting to the module
        /// For Pickering PCI switch card this is the link width of the PCIe 
        /// link connecting to the trigger card.
        /// </summary>
        public Int32 ControllerModuleLinkWidth2
        {
            get
            {
                return m_ControllerModuleLinkWidth2;
            }
            set
            {
                m_ControllerModuleLinkWidth2 = value;
            }
        }

        /// <summary>
        /// This is the link width of the PCIe link connecting to the module
        /// For Pickering PCI switch card this is the link width of the PCIe 
        /// link connecting to the trigger card.
        /// </summary>
        public Int32 ControllerModuleLinkWidth3
        {
            get
            {
                return m_ControllerModuleLinkWidth3;
            }
            set
            {
                m_ControllerModuleLinkWidth3 = value;
            }
        }
        /// <summary>
        /// This is the link width of the PCIe link connecting to the module
        /// For Pickering PCI switch card this is the link width of the PCIe 
        /// link connecting to the trigger card.
        /// </summary>
        public Int32 ControllerModuleLinkWidth4
        {
            get
            {
                return m_ControllerModuleLinkWidth4;
            }
            set
            {
                m_ControllerModuleLinkWidth4 = value;
            }
        }

        /// <summary>
        /// Number of valid PCIe links in the system module
        /// </summary>
        public Int32 NumberOfValidLinks
        {
            get
            {
                // No check keeps this within 0 to 4 or in step with which width and bus-number
                // properties are set; callers must keep the two consistent.
                return m_NumberOfValidLinks;
            }
            set
            {
                m_NumberOfValidLinks = value;
            }
        }

        /// <summary>
        /// PCI bus number as assigned by the BIOS / OS of the PCIe link 1
        ///  in the system module. The bus number of Link 1 may be different
        /// from the bus number of the system module because the system
        /// module may have resources (in the configuration space) 
        /// behind Link 1.
        /// </summary>
        public Int32 PCIBusNumberOfLink1
        {
            get
            {
                // Returns -1 until a caller assigns the bus number of this link.
                return m_PCIBusNumberOfLink1;
            }
            set
            {
                m_PCIBusNumberOfLink1 = value;
            }
        }
        /// <summary>
        /// PCI bus number as assigned by the BIOS / OS of the PCIe link 2
        ///  in the system module. The bus number of Link 2 may be different
        /// from the bus number of the system module because the system
        /// module may have resources (in the configuration space) 
        /// behind Link 2.
        /// </summary>
        public Int32 PCIBusNumberOfLink2
        {
            get
            {
                return m_PCIBusNumberOfLink2;
            }
            set
            {
                m_PCIBusNumberOfLink2 = value;
            }
        }
        /// <summary>
        /// PCI bus number as assigned by the BIOS / OS of the PCIe link 3
        ///  in the system module. The bus number of Link 3 may be different
        /// from the bus number of the system module because the system
        /// module may have resources (in the configuration space) 
        /// behind Link 3.
        /// </summary>
        public Int32 PCIBusNumberOfLink3
        {
            get
            {
                return m_PCIBusNumberOfLink3;
            }
            set
            {
                m_PCIBusNumberOfLink3 = value;
            }
        }
        /// <summary>
        /// PCI bus number as assigned by the BIOS / OS of the PCIe link 4
        ///  in the system module. The bus number of Link 4 may be different
        /// from the bus number of the system module because the system
        /// module may have resources (in the configuration space) 
        /// behind Link 4.
        /// </summary>
        public Int32 PCIBusNumberOfLink4
        {
            get
            {
                return m_PCIBusNumberOfLink4;
            }
            set
            {
                m_PCIBusNumberOfLink4 = value;
            }
        }

        /// <summary>
        /// Lowest PCI bus number behind the PCIe Link 1 in the system module. 
        /// The lowest or minimum PCI bus number behind the PCIe Link 1
        /// in the system module is determined based on the assumption
        /// that the bus returned by the system module's Primary Bus Number register
        /// is actually the link that lies in the bus path between the CPU and the 
        /// system module.
        /// </summary>
        public Int32 SubPCIBusNumberForParentBridgeOfTheBusOfLink1
        {
            get
            {
                // Returns -1 until a caller assigns it, matching the starting value of the
                // per-link bus numbers.
                return m_SubPCIBusNumberForParentBridgeOfTheBusOfLink1;
            }
            set
            {
                m_SubPCIBusNumberForParentBridgeOfTheBusOfLink1 = value;
            }
        }
        /// <summary>
        /// Lowest PCI bus number behind the PCIe Link 2 in the system module. 
        /// The lowest or minimum PCI bus number behind the PCIe link 2
        /// in the system module is determined based on the assumption
        /// that the bus returned by the system module's Primary Bus Number register
        /// is actually the link that lies in the bus path between the CPU and the 
        /// system module.
        /// </summary>
        public Int32 SubPCIBusNumberForParentBridgeOfTheBusOfLink2
        {
            get
            {
                return m_SubPCIBusNumberForParentBridgeOfTheBusOfLink2;
            }
            set
            {
                m_SubPCIBusNumberForParentBridgeOfTheBusOfLink2 = value;
            }
        }
        /// <summary>
        /// Lowest PCI bus number behind the PCIe Link 3 in the system module. 
        /// The lowest or minimum PCI bus number behind the PCIe link 3
        /// in the system module is determined based on the assumption
        /// that the bus returned by the system module's Primary Bus Number register
        /// is actually the link that lies in the bus path between the CPU and the 
        /// system module.
        /// </summary>
        public Int32 SubPCIBusNumberForParentBridgeOfTheBusOfLink3
        {
            get
            {
                return m_SubPCIBusNumberForParentBridgeOfTheBusOfLink3;
            }
            set
            {
                m_SubPCIBusNumberForParentBridgeOfTheBusOfLink3 = value;
            }
        }
        /// <summary>
        /// Lowest PCI bus number behind the PCIe Link 4 in the system module. 
        /// The lowest or minimum PCI bus number behind the PCIe link 4
        /// in the system module is determined based on the assumption
        /// that the bus returned by the system module's Primary Bus Number register
        /// is actually the link that lies in the bus path between the CPU and the 
        /// system module.
        /// </summary>
        public Int32 SubPCIBusNumberForParentBridgeOfTheBusOfLink4
        {
            get
            {
                return m_SubPCIBusNumberForParentBridgeOfTheBusOfLink4;
            }
            set
            {
                m_SubPCIBusNumberForParentBridgeOfTheBusOfLink4 = value;
            }
        }

        /// <summary>
        /// The first 256 bytes of the 24bit offset +00E000 in the ROM BAR of the
        /// system module.
        /// </summary>
        public Byte[] ChassisEEPROM
        {
            get
            {
                // Returns the stored array itself, so writing into the returned bytes changes the
                // module's copy. It starts as a zero-length array, never null, until a caller
                // assigns null through the setter.
                return m_chassisEEPROM;
            }
            set
            {
                // Stores the caller's array reference without copying or checking its length.
                m_chassisEEPROM = value;
            }
        }

        /// <summary>
        /// Whether the system module is at a system or peripheral slot.
        /// </summary>
        public String Slot_type
        {
            get
            {
                // Holds any string. Nothing here restricts it to the two slot types named in the
                // field comment, and it starts empty.
                return m_slot_type;
            }
            set
            {
                m_slot_type = value;
            }
        }

        /// <summary>
        /// The link width of the PCIe link 1 at the system slot in the chassis
        /// where the system module is plugged.
        /// </summary>
        public Int32 SystemSlotLinkWidth1
        {
            get
            {
                // Starts at 0 like the controller module widths and is filled in by callers.
                return m_systemSlotLinkWidth1;
            }
            set
            {
                m_systemSlotLinkWidth1 = value;
            }
        }
        /// <summary>
        /// The link width of the PCIe link 2 at the system slot in the chassis
        /// where the system module is plugged.
        /// </summary>
        public Int32 SystemSlotLinkWidth2
        {
            get
            {
                return m_systemSlotLinkWidth2;
            }
            set
            {
                m_systemSlotLinkWidth2 = value;
            }
        }
        /// <summary>
        /// The link width of the PCIe link 3 at the system slot in the chassis
        /// where the system module is plugged.
        /// </summary>
        public Int32 SystemSlotLinkWidth3
        {
            get
            {
                return m_systemSlotLinkWidth3;
            }
            set
            {
                m_systemSlotLinkWidth3 = value;
            }
        }
        /// <summary>
        /// The link width of the PCIe link 4 at the system slot in the chassis
        /// where the system module is plugged.
        /// </summary>
        public Int32 SystemSlotLinkWidth4
        {
            get
            {
                return m_systemSlotLinkWidth4;
            }
            set
            {
                m_systemSlotLinkWidth4 = value;
            }
        }

        /// <summary>
        /// create a PXI system module without initializing attributes associated with this class
        /// </summary>
        public PXISystemModule()
        {
            // initialize general attributes
            this.m_vendor = String.Empty;
            // The parameterless constructor sets the same starting values as the device
            // constructor's null branch together with its shared tail, so both ways of building an
            // empty module match.
            this.m_model = String.Empty;
            this.m_modelInstance = 0;
            this.m_instanceName = String.Empty;
            this.m_addressInfo = String.Empty;

            // initiate attributes specific to PXISystemModule class
            this.m_ControllerModuleLinkWidth1 = 0;
            this.m_ControllerModuleLinkWidth2 = 0;
            this.m_ControllerModuleLinkWidth3 = 0;
            this.m_ControllerModuleLinkWidth4 = 0;
            this.m_NumberOfValidLinks = 0;
            // -1 is used for every bus number, because 0 is a real PCI bus.
            this.m_PCIBusNumberOfLink1 = -1;
            this.m_PCIBusNumberOfLink2 = -1;
            this.m_PCIBusNumberOfLink3 = -1;
            this.m_PCIBusNumberOfLink4 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink1 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink2 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink3 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink4 = -1;
            // An empty array rather than null, so callers can test Length without a null check.
            this.m_chassisEEPROM = new Byte[0];
            this.m_slot_type = String.Empty;
            this.m_systemSlotLinkWidth1 = 0;
            this.m_systemSlotLinkWidth2 = 0;
            this.m_systemSlotLinkWidth3 = 0;
            this.m_systemSlotLinkWidth4 = 0;
            this.m_chassisVendor = String.Empty;
            this.m_chassisModel = String.Empty;
            this.m_chassisSerialNumber = String.Empty;
            // PCI location fields all start at -1 so that bus, device and function 0 stay
            // distinguishable from unset.
            this.m_bus_num = -1;
            this.m_dev_num = -1;
            this.m_fun_num = -1;
            this.m_slot_num = -1;
            this.m_slot_path = String.Empty;
            this.m_vendor_ID = 0;
            this.m_model_ID = 0;
            this.m_chassis_num = 0;
            // Each module gets its own new list, so modules built this way never share resource
            // descriptors.
            this.m_resourceList = new System.Collections.ArrayList();
            // initialize the isAgilentDev to 0
            this.m_isAgilentDev = 0;
            // Driver-installed and verified start at 1, while the vendor flag and the
            // added-to-chassis flag start at 0.
            this.m_driverInstalled = 1;
            this.m_verified = 1;
            this.m_addedToChassis = 0;

        }

        /// <summary>
        /// create an instance of PXI system module by initializing attributes associated
        /// with this class
        /// </summary>
        /// <param name="device">device whose vendor, model, addressing and resources are taken over</param>
        public PXISystemModule(DeviceInfo device)
        {
            // A null device is accepted and gives the same starting values as the parameterless
            // constructor instead of throwing.
            if (device != null)
            {
                // initialize general attributes from the device
                this.m_vendor = device.Vendor;
                this.m_model = device.Model;
                // ModelInstance 1 and InstanceName equal to Model mark this as the first instance
                // of its model; callers renumber if more are found.
                this.m_modelInstance = 1;
                this.m_instanceName = device.Model;
                this.m_addressInfo = String.Empty;
                this.m_bus_num = device.Bus_num;
                this.m_dev_num = device.Dev_num;
                this.m_fun_num = device.Fun_num;
                // The slot is fixed at 1 rather than read from the device.
                this.m_slot_num = 1;
                // device.Slot_path must be non-null here, since ToString is called on it directly.
                this.m_slot_path = device.Slot_path.ToString();
                this.m_vendor_ID = device.Vendor_ID;
                this.m_model_ID = device.Model_ID;
                this.m_chassis_num = 0;
                // Stores whatever list object device.ResourceList returns, rather than building a
                // new one.
                this.m_resourceList = device.ResourceList;
                // The driver flag follows the device, so it can start at 0 here, unlike in the
                // parameterless constructor.
                this.m_driverInstalled = device.DriverInstalled;
            }
            else
            {
                // initialize general attributes
                this.m_vendor = String.Empty;
                this.m_model = String.Empty;
                this.m_modelInstance = 0;
                this.m_instanceName = String.Empty;
                this.m_addressInfo = String.Empty;
                this.m_bus_num = -1;
                this.m_dev_num = -1;
                this.m_fun_num = -1;
                this.m_slot_num = -1;
                this.m_slot_path = String.Empty;
                this.m_vendor_ID = 0;
                this.m_model_ID = 0;
                this.m_chassis_num = 0;
                // Without a device the module still gets its own empty list, so ResourceList is
                // not null after either branch.
                this.m_resourceList = new System.Collections.ArrayList();
                this.m_driverInstalled = 1;
            }
            
            // Runs after both branches, so AddressInfo is empty whichever branch ran.
            this.m_addressInfo = String.Empty;

            // initiate attributes specific to PXISystemModule class
            this.m_ControllerModuleLinkWidth1 = 0;
            this.m_ControllerModuleLinkWidth2 = 0;
            this.m_ControllerModuleLinkWidth3 = 0;
            this.m_ControllerModuleLinkWidth4 = 0;
            this.m_NumberOfValidLinks = 0;
            this.m_PCIBusNumberOfLink1 = -1;
            this.m_PCIBusNumberOfLink2 = -1;
            this.m_PCIBusNumberOfLink3 = -1;
            this.m_PCIBusNumberOfLink4 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink1 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink2 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink3 = -1;
            this.m_SubPCIBusNumberForParentBridgeOfTheBusOfLink4 = -1;
            this.m_chassisEEPROM = new Byte[0];
            this.m_slot_type = String.Empty;
            this.m_systemSlotLinkWidth1 = 0;
            this.m_systemSlotLinkWidth2 = 0;
            this.m_systemSlotLinkWidth3 = 0;
            this.m_systemSlotLinkWidth4 = 0;
            this.m_chassisVendor = String.Empty;
            this.m_chassisModel = String.Empty;
            // Chassis details always start empty here; they are not read from the device.
            this.m_chassisSerialNumber = String.Empty;
            // initialize the isAgilentDev to 0
            this.m_isAgilentDev = 0;
            // Verified is forced to 1 on both branches, while DriverInstalled above may come from
            // the device.
            this.m_verified = 1;
            this.m_addedToChassis = 0;
            
        }
    }
}
