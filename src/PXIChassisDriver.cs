using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Agilent.TMFramework.Connectivity
{
	/// <summary>
	/// Each wrapper looks up its export by name on every call, so a call works only after
	/// LoadPXIChassisDriver has succeeded.
	/// </summary>
	public class PXIChassisDriver
	{
		
		public PXIChassisDriver () 
		{
			driverHandle = IntPtr.Zero;
		}
		
		/// <summary>
		/// These strings must match the library's export names exactly. The first two have no "Ag"
		/// prefix and the rest do.
		/// </summary>
		const string GetCount = "PXISA_Chassis_GetCount";
		const string GetPCIRootBusNumber = "PXISA_Chassis_GetPCIRootBusNumber";
		const string GetDevFunNumbers = "AgPXISA_Chassis_GetDevFunNumbers";
		const string GetSlotInfo = "AgPXISA_Chassis_GetSlotInfo";
		const string GetEEPROM = "AgPXISA_Chassis_GetEEPROM";
		const string WaitOnEvent = "AgPXISA_Chassis_WaitOnEvent";
		
		/// <summary>
		/// This is the module handle returned by LoadLibrary. It stays 0 until a load succeeds.
		/// </summary>
		IntPtr driverHandle; //if the PXI driver is loaded, driverHandle!=0, else driverHandle=0.

		public IntPtr DriverHandle
		{
			get{return driverHandle;}
		}

		public void LoadPXIChassisDriver(string driverName)
		{
			//load driver
			//if PXI driver is loaded, return driver's hInst, otherwise return NULL
			driverHandle = WinApi.LoadLibrary(driverName);
		}
		public void FreePXIChassisDriver()
		{
			// FreeLibrary is called only when a load has succeeded, and driverHandle is 0
			// afterward.
			if(driverHandle!=IntPtr.Zero)
			{
				//free driver
				WinApi.FreeLibrary(driverHandle);
				driverHandle = IntPtr.Zero;
			}
		}

		public int PXISA_Chassis_GetCount(string vendor, string model, out int count)
		{
			// find absolute address for function to call
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetCount); 
			// A nonzero address means the export exists. Otherwise every wrapper returns -1
			// without calling into the library.
			if (proAddress != IntPtr.Zero)
			{
				Chassis_GetCount fn_ptr = 
					(Chassis_GetCount) Marshal.GetDelegateForFunctionPointer(
					proAddress, typeof(Chassis_GetCount));
				return fn_ptr(vendor, model, out count); 
			}
			else
			{
				// count is set to 0 so the out parameter is assigned and the caller reads no
				// chassis.
				count = 0;
				return -1; // couldn't find function in library
			}
 
		}
		public int PXISA_Chassis_GetPCIRootBusNumber(string vendor, string model, int rootIndex, int chassisIndex, out int busNumber)
		{
			// find absolute address for function to call
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetPCIRootBusNumber); 
			if (proAddress != IntPtr.Zero)
			{
				Chassis_GetPCIRootBusNumber fn_ptr = 
					(Chassis_GetPCIRootBusNumber) Marshal.GetDelegateForFunctionPointer(
					proAddress, typeof(Chassis_GetPCIRootBusNumber));
				return fn_ptr(vendor, model, rootIndex, chassisIndex, out busNumber); 
			}
			else
			{
				// -1 marks the bus number as not found, matching the -1 defaults in DeviceInfo.
				busNumber = -1;
				return -1; // couldn't find function in library
			}
		}
		public int PXISA_Chassis_GetDevFunNumbers(string vendor, string model, int chassisIndex, int slotNum, out short devNum, out short funNum)
		{
			// find absolute address for function to call
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetDevFunNumbers); 
			if (proAddress != IntPtr.Zero)
			{
				Chassis_GetDevFunNumbers fn_ptr = 
					(Chassis_GetDevFunNumbers) Marshal.GetDelegateForFunctionPointer(
					proAddress, typeof(Chassis_GetDevFunNumbers));
				return fn_ptr(vendor, model, chassisIndex, slotNum, out devNum, out funNum); 
			}
			else
			{
				devNum = -1;
				funNum = -1;
				return -1; // couldn't find function in library
			}
		}

		/// <summary>
		/// slotPath and slotType are caller-allocated buffers that the native function writes into.
		/// Their capacity must be set before the call.
		/// </summary>
		public int PXISA_Chassis_GetSlotInfo(string vendor, string model, int chassisIndex, int slotNum, out short busNum, out short devNum, out short funNum, StringBuilder slotPath, StringBuilder slotType)
		{
			// find absolute address for function to call
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetSlotInfo); 
			if (proAddress != IntPtr.Zero)
			{
				Chassis_GetSlotInfo fn_ptr = 
					(Chassis_GetSlotInfo) Marshal.GetDelegateForFunctionPointer(
					proAddress, typeof(Chassis_GetSlotInfo));
				return fn_ptr(vendor, model, chassisIndex, slotNum, out busNum, out devNum, out funNum, slotPath, slotType); 
			}
			else
			{
				busNum = -1;
				devNum = -1;
				funNum = -1;
				slotPath = null;
				slotType = null;
				return -1; // couldn't find function in library
			}
		}
		/// <summary>
		/// chassisEEPROM must be allocated by the caller at the size the driver writes. The native
		/// function fills it in place.
		/// </summary>
		public int PXISA_Chassis_GetEEPROM(string vendor, string model, int chassisIndex, byte[] chassisEEPROM)
		{
			// find absolute address for function to call
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, GetEEPROM); 
			if (proAddress != IntPtr.Zero)
			{
				Chassis_GetEEPROM fn_ptr = 
					(Chassis_GetEEPROM) Marshal.GetDelegateForFunctionPointer(
					proAddress, typeof(Chassis_GetEEPROM));
				return fn_ptr(vendor, model, chassisIndex, chassisEEPROM); 
			}
			else
			{
				chassisEEPROM = null;
				return -1; // couldn't find function in library
			}
		}
		/// <summary>
		/// Unlike the other wrappers, this one has no out parameters, so the return code is the
		/// only result.
		/// </summary>
		public int PXISA_Chassis_WaitOnEvent(string vendor, string model, int chassisIndex, int eventType)
		{
			// find absolute address for function to call
			IntPtr proAddress = WinApi.GetProcAddress(driverHandle, WaitOnEvent); 
			if (proAddress != IntPtr.Zero)
			{
				Chassis_WaitOnEvent fn_ptr = 
					(Chassis_WaitOnEvent) Marshal.GetDelegateForFunctionPointer(
					proAddress, typeof(Chassis_WaitOnEvent));
				return fn_ptr(vendor, model, chassisIndex, eventType); 
			}
			else
			{
				return -1; // couldn't find function in library
			}
		}
		/// <summary>
		/// These delegate signatures must match the native functions' parameter types and order. A
		/// mismatch corrupts the call at run time.
		/// </summary>
		private delegate int Chassis_GetCount(string vendor, string model, out int count); 
		private delegate int Chassis_GetPCIRootBusNumber(string vendor, string model, int rootIndex, int chassisIndex, out int busNumber);
		private delegate int Chassis_GetDevFunNumbers(string vendor, string model, int chassisIndex, int slotNum, out short devNum, out short funNum);
		/// <summary>
		/// The StringBuilder arguments are marshalled as writable character buffers.
		/// </summary>
		private delegate int Chassis_GetSlotInfo(string vendor, string model, int chassisIndex, int slotNum, out short busNum, out short devNum, out short funNum, StringBuilder slotPath, StringBuilder slotType);
		private delegate int Chassis_GetEEPROM(string vendor, string model, int chassisIndex, byte[] chassisEEPROM);
		private delegate int Chassis_WaitOnEvent(string vendor, string model, int chassisIndex, int eventType);
	}
}
