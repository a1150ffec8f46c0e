/*
 * Holds the description of a PXI chassis and of each of its slots as plain mutable data.
 * PXIChassis keeps vendor and model strings, list strings, bus-number arrays, a system module and
 * a list of peripheral modules. Each ChassisSlotInfo records one slot's bus, device and function
 * numbers, path, type, and trigger and link settings. Both classes have a default constructor that
 * fills every field with a marker value: -1 for numbers not yet known, 0 for link values and most
 * flags, and empty strings and zero-length arrays. The PXIChassis copy constructor copies per-slot
 * data through the ChassisSlotInfo copy constructor. It resets chassis number, system module,
 * peripheral modules, parent and flags to their defaults.
 */
using System;
using System.Collections;
using System.Text;

namespace Agilent.TMFramework.Connectivity
{
	/// <summary>
	/// Class containing all information about each PXI chassis slot.
	/// </summary>
	public class ChassisSlotInfo
	{
		/// <summary>
		/// Bus, device and function numbers stay -1 until set. The copy constructor copies device
		/// and function but always resets the bus number to -1.
		/// </summary>
		private int m_bus_num;
		private int m_dev_num;
		private int m_fun_num;                  
		/// <summary>
		/// Slot path and type are StringBuilders, so they can be edited in place. If a setter
		/// stores null here, copying this slot throws NullReferenceException when ToString is
		/// called.
		/// </summary>
		private StringBuilder m_slot_path; 
		private StringBuilder m_slot_type; 
		private int m_slot_num;   
		private int m_localBusLeft;
		private int m_localBusRight;
		private int m_trigBus;
		private int m_starTrigBus;
		private int m_starTriggerLine;
		/// <summary>
		/// Link origin and width values default to 0, unlike the other numeric slot fields, which
		/// default to -1.
		/// </summary>
		private int m_systemSlotLinkOrigin1;
		private int m_systemSlotLinkOrigin2;
		private int m_peripheralSlotLinkWidth1;
		private int m_peripheralSlotLinkWidth2;
		/// <summary>
		/// Integer flag rather than bool. A new slot starts with 1, and the copy constructor
		/// carries the source value over.
		/// </summary>
		private int m_isPxieSlot;
		
		public int IsPxieSlot
		{
			get { return m_isPxieSlot; }
			set { m_isPxieSlot = value; }
		}
		public int Slot_num
		{
			get { return m_slot_num; }
			set { m_slot_num = value; }
		}
		public int Bus_num
		{
			get { return m_bus_num; }
			set {m_bus_num = value; }
		}
		public int Dev_num
		{
			get { return m_dev_num; }
			set {m_dev_num = value; }
		}
		public int Fun_num
		{
			get { return m_fun_num; }
			set {m_fun_num = value; }
		}
		public StringBuilder Slot_path
		{
			get { return m_slot_path; }
			set { m_slot_path = value; }
		}
		public StringBuilder Slot_type
		{
			get { return m_slot_type; }
			set { m_slot_type = value; }
		}
		public int LocalBusLeft{
			get { return m_localBusLeft; }
			set { m_localBusLeft = value; }
		}
		public int LocalBusRight{
			get { return m_localBusRight; }
			set { m_localBusRight = value; }
		}
		public int TrigBus{
			get { return m_trigBus; }
			set { m_trigBus = value; }
		}
		public int StarTrigBus
		{
			get { return m_starTrigBus; }
			set {m_starTrigBus = value; }
		}
		public int StarTriggerLine{
			get { return m_starTriggerLine; }
			set { m_starTriggerLine = value; }
		}
		public int SystemSlotLinkOrigin1
		{
			get { return m_systemSlotLinkOrigin1; }
			set { m_systemSlotLinkOrigin1 = value; }
		}
		public int SystemSlotLinkOrigin2
		{
			get { return m_systemSlotLinkOrigin2; }
			set { m_systemSlotLinkOrigin2 = value; }
		}
		public int PeripheralSlotLinkWidth1{
			get { return m_peripheralSlotLinkWidth1; }
			set { m_peripheralSlotLinkWidth1 = value; }
		}
		public int PeripheralSlotLinkWidth2
		{
			get { return m_peripheralSlotLinkWidth2; }
			set { m_peripheralSlotLinkWidth2 = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ChassisSlotInfo()
		{
			// Unknown numbers start at -1, which differs from any zero-based bus, device, function
			// or trigger line number.
			m_bus_num = -1;
			m_dev_num = -1;
			m_fun_num = -1; 
			m_slot_path = new StringBuilder("");
			m_slot_type = new StringBuilder("");
			m_slot_num = -1;
			m_localBusLeft = -1;
			m_localBusRight = -1;
			m_trigBus = -1;
			m_starTrigBus = -1;
			m_starTriggerLine = -1;
			m_systemSlotLinkOrigin1 = 0;
			m_systemSlotLinkOrigin2 = 0;
			m_peripheralSlotLinkWidth1 = 0;
			m_peripheralSlotLinkWidth2 = 0;
			m_isPxieSlot = 1;
		}

		/// <summary>
		/// Constructor with input baseSlotInfo
		/// </summary>
		public ChassisSlotInfo(ChassisSlotInfo baseSlotInfo)
		{
			// The bus number is not copied: a copy keeps the source's device, function and slot
			// data but starts with bus -1, so the bus has to be assigned again. A null
			// baseSlotInfo throws NullReferenceException on the next line.
			m_bus_num = -1;
			m_dev_num = baseSlotInfo.Dev_num;
			m_fun_num = baseSlotInfo.Fun_num; 
			// New builders are made from the source text, so editing the copy's path or type
			// leaves the source slot untouched.
			m_slot_path = new StringBuilder(baseSlotInfo.Slot_path.ToString());
			m_slot_type = new StringBuilder(baseSlotInfo.Slot_type.ToString());
			m_slot_num = baseSlotInfo.Slot_num;
			m_localBusLeft = baseSlotInfo.LocalBusLeft;
			m_localBusRight = baseSlotInfo.LocalBusRight;
			m_trigBus = baseSlotInfo.TrigBus;
			m_starTrigBus = baseSlotInfo.StarTrigBus;
			m_starTriggerLine = baseSlotInfo.StarTriggerLine;
			m_systemSlotLinkOrigin1 = baseSlotInfo.SystemSlotLinkOrigin1;
			m_systemSlotLinkOrigin2 = baseSlotInfo.SystemSlotLinkOrigin2;
			m_peripheralSlotLinkWidth1 = baseSlotInfo.PeripheralSlotLinkWidth1;
			m_peripheralSlotLinkWidth2 = baseSlotInfo.PeripheralSlotLinkWidth2;
			m_isPxieSlot = baseSlotInfo.IsPxieSlot;

		}
	}

	/// <summary>
	/// PXI chassis.
	/// </summary>
	public class PXIChassis
		{
			#region Variables
			private string m_vendor;
			private string m_model;
			private string m_serial_num;
			private string[] m_chassisDesc;
			private ArrayList m_peripheralModules;
			private PXISystemModule m_sModule;
			private ChassisSlotInfo[] m_slots;
			private ChassisSlotInfo[] m_pxi1Slots;
			private int m_chassis_num;
			private int m_isPXIeChassis;
			private int m_SMBus_num;
			private int m_SMDev_num;
			private int m_SMFun_num;
			private string m_slotList;
			private string m_triggerBusList;
			private string m_starTriggerList;
			private string m_starSystemTimingSetList;
			private string m_pXI1BusSegmentList;
			private int[] m_pXI1BusSegmentListArray;
			private int[] m_pXI1BusNumbers;
			private string m_chassisDriverPath;
			private string m_parent;
			private int m_supportIdentify;
			private int m_isAgilentChassis;
			/// <summary>
			/// Jagged array of bus segments. The copy constructor hands over the same outer array,
			/// so both chassis see any change to its rows.
			/// </summary>
			private int[][] m_pXI1BusSegArray;
			/// <summary>
			/// Integer flag. Both constructors set it to 1, and the copy constructor does not take
			/// the source's value.
			/// </summary>
			private int m_isVerified;
			#endregion Variables

			#region Properties
			public int Verified
			{
				get{return m_isVerified;} 
				set{m_isVerified = value;} 
			}
			public int[][] PXI1BusSegArray
			{
				get{return m_pXI1BusSegArray;} 
				set{m_pXI1BusSegArray = value;} 
			}
			public int IsAgilentChassis
			{
				get{return m_isAgilentChassis;} 
				set{m_isAgilentChassis = value;} 
			}
			public int SupportIdentify
			{
				get{return m_supportIdentify;} 
				set{m_supportIdentify = value;} 
			}
			public int[] PXI1BusSegmentListArray
			{
				get{return m_pXI1BusSegmentListArray;} 
				set{m_pXI1BusSegmentListArray = value;} 
			}
			public int[] PXI1BusNumbers
			{
				get{return m_pXI1BusNumbers;} 
				set{m_pXI1BusNumbers = value;} 
			}
			public string Parent
			{
				get{return m_parent;} 
				set{m_parent = value;} 
			}
			public string ChassisDriverPath
			{
				get{return m_chassisDriverPath;} 
				set{m_chassisDriverPath = value;} 
			}
			public string PXI1BusSegmentList
			{
				get{return m_pXI1BusSegmentList;} 
				set{m_pXI1BusSegmentList = value;} 
			}
			public string StarSystemTimingSetList
			{
				get{return m_starSystemTimingSetList;} 
				set{m_starSystemTimingSetList = value;} 
			}
			public string StarTriggerList
			{
				get{return m_starTriggerList;} 
				set{m_starTriggerList = value;} 
			}
			public string TriggerBusList
			{
				get{return m_triggerBusList;} 
				set{m_triggerBusList = value;} 
			}
			public string SlotList
			{
				get{return m_slotList;} 
				set{m_slotList = value;} 
			}
			public int SMDev_num
			{
				get{return m_SMDev_num;} 
				set{m_SMDev_num = value;} 
			}
			public int SMFun_num
			{
				get{return m_SMFun_num;} 
				set{m_SMFun_num = value;} 
			}
			public int SMBus_num
			{
				get{return m_SMBus_num;} 
				set{m_SMBus_num = value;} 
			}
			public int IsPXIeChassis
			{
				get{return m_isPXIeChassis;} 
				set{m_isPXIeChassis = value;} 
			}
			public ChassisSlotInfo[] Pxi1Slots
			{
				get{return m_pxi1Slots;} 
				set{m_pxi1Slots = value;} 
			}
			public int Chassis_num
			{
				get{return m_chassis_num;} 
				set{m_chassis_num = value;} 
			}
			public ChassisSlotInfo[] Slots
			{
				get{return m_slots;} 
				set{m_slots = value;} 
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
			public string Serial_num
			{
				get{return m_serial_num;} 
				set{m_serial_num = value;} 
			}
			public string[] ChassisDesc
			{
				get{return m_chassisDesc;} 
				set{m_chassisDesc = value;} 
			}
			public ArrayList PeripheralModules
			{
				get{return m_peripheralModules;} 
				set{m_peripheralModules = value;} 
			}
			public PXISystemModule SModule
			{
				get{return m_sModule;} 
				set{m_sModule = value;} 
			}
			#endregion Properties

			/// <summary>
			/// Constructor
			/// </summary>
			public PXIChassis()
			{
				// Collections start empty rather than null, so Length and Count can be read on a
				// new chassis. Only SModule starts as null.
				m_vendor = string.Empty;
				m_model = string.Empty;
				m_serial_num = string.Empty;
				m_chassisDesc = new string[0];
				m_slots = new ChassisSlotInfo[0];
				m_pxi1Slots = new ChassisSlotInfo[0];
				m_sModule = null;
				m_peripheralModules = new ArrayList();
				m_chassis_num = 0;
				m_isPXIeChassis = 0;
				// System module bus, device and function start at -1, the same unset marker the
				// slots use. Assigning SModule does not change them.
				m_SMBus_num = -1;
				m_SMDev_num = -1;
				m_SMFun_num = -1;
				m_slotList = string.Empty;
				m_triggerBusList = string.Empty;
				m_starTriggerList = string.Empty;
				m_starSystemTimingSetList = string.Empty;
				m_pXI1BusSegmentList = string.Empty;
				m_pXI1BusSegmentListArray = new int[0];
				m_pXI1BusNumbers = new int[0];
				m_pXI1BusSegArray = new int[0][];
				m_chassisDriverPath = string.Empty;
				m_parent = string.Empty;
				m_supportIdentify = 0;
				m_isAgilentChassis = 0;
				m_isVerified = 1;
			}

			/// <summary>
			/// Constructor with chassisBaseInstance
			/// </summary>
			public PXIChassis(PXIChassis chassisBaseInstance)
			{
				// Strings are immutable, so sharing them is harmless. ChassisDesc, however,
				// becomes the very same array as the source's.
				m_vendor = chassisBaseInstance.Vendor;
				m_model = chassisBaseInstance.Model;
				m_serial_num = chassisBaseInstance.Serial_num;
				m_chassisDesc = chassisBaseInstance.ChassisDesc;
				// Each slot is copied through the ChassisSlotInfo copy constructor, so the new
				// chassis owns its own slot objects and every slot's bus number becomes -1. A null
				// Slots array or null element throws NullReferenceException.
				m_slots = new ChassisSlotInfo[chassisBaseInstance.Slots.Length];
				for (int i = 0; i < chassisBaseInstance.Slots.Length; i++)
				{
					m_slots[i] = new ChassisSlotInfo(chassisBaseInstance.Slots[i]);
				}
				m_pxi1Slots = new ChassisSlotInfo[chassisBaseInstance.Pxi1Slots.Length];
				for (int i = 0; i < chassisBaseInstance.Pxi1Slots.Length; i++)
				{
					m_pxi1Slots[i] = new ChassisSlotInfo(chassisBaseInstance.Pxi1Slots[i]);
				}
				// These are reset rather than copied: no system module, an empty peripheral module
				// list, chassis number 0, IsPXIeChassis 0 and system module numbers -1.
				m_sModule = null;
				m_peripheralModules = new ArrayList();
				m_chassis_num = 0;
				m_isPXIeChassis = 0;
				m_SMBus_num = -1;
				m_SMDev_num = -1;
				m_SMFun_num = -1;
				m_slotList = chassisBaseInstance.SlotList;
				m_triggerBusList = chassisBaseInstance.TriggerBusList;
				m_starTriggerList = chassisBaseInstance.StarTriggerList;
				m_starSystemTimingSetList = chassisBaseInstance.StarSystemTimingSetList;
				m_pXI1BusSegmentList = chassisBaseInstance.PXI1BusSegmentList;
				// Both segment arrays are shared with the source, not copied, so changing an
				// element in one chassis changes it in the other.
				m_pXI1BusSegmentListArray = chassisBaseInstance.PXI1BusSegmentListArray;
				m_pXI1BusSegArray = chassisBaseInstance.m_pXI1BusSegArray;
				// Bus numbers get a new array of their own. If the source array is null, reading
				// Length throws, the empty catch swallows it, and m_pXI1BusNumbers stays null
				// rather than empty.
				try
				{
					m_pXI1BusNumbers = new int[chassisBaseInstance.PXI1BusNumbers.Length];
					Array.Copy(chassisBaseInstance.PXI1BusNumbers, m_pXI1BusNumbers, chassisBaseInstance.PXI1BusNumbers.Length);
				}
				catch
				{
				}
				m_chassisDriverPath = chassisBaseInstance.ChassisDriverPath;
				// Parent, SupportIdentify and IsAgilentChassis go back to defaults, while
				// ChassisDriverPath is kept. Verified is set to 1 whatever the source held.
				m_parent = string.Empty;
				m_supportIdentify = 0;
				m_isAgilentChassis = 0;
				m_isVerified = 1;
			}
	}
}
