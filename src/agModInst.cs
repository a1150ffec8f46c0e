/*
 * Wraps a native PXI library through P/Invoke, turning its int status codes and handles into
 * static C# calls. The private agmi helpers and the three public lifecycle calls catch managed
 * exceptions from the native layer, write them to a lazily created Windows event log, and return a
 * fallback status instead of throwing. ReadPxiCfgSpace and GetDeviceSlotNumber each open a handle
 * for one interface/bus/device/function address, make one query, close the handle, and report
 * problems through Utility.EventViewerWriteEntry into a log the caller passes. Native entry points
 * whose offsets are pointer-sized have separate 32- and 64-bit bindings, chosen by process
 * bitness.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.TMFramework.Connectivity
{
  /// <summary>
  /// A static-only class; its only state is the lazily created event log shared by every wrapper.
  /// </summary>
  public class AgModInst
  {
    /// <summary>
    /// I_ERR_OS is the status the wrappers return when the native call throws before producing its
    /// own code.
    /// </summary>
    private const int I_ERR_NOERROR = 0;
    private const int I_ERR_OS      = 18;
    /// <summary>
    /// Passed as the address space in agmiMapCfgMemory to select the configuration memory that is
    /// mapped.
    /// </summary>
    private const int I_MAP_PXI_CFG_MEM = 12;

    /// <summary>
    /// Cdecl with ExactSpelling, so the runtime binds the export name exactly as given, without
    /// trying A or W suffixed variants.
    /// </summary>
    [DllImport("agModInst.dll", EntryPoint="WaitForIOReady", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int waitForIOReady_raw();
    [DllImport("agModInst.dll", EntryPoint="PxiRMDone", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern void pxiRMDone_raw(int intState);
    [DllImport("agModInst.dll", EntryPoint="PxiUninitialize", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int pxiUninitialize_raw();
    [DllImport("agModInst.dll", EntryPoint="agmiOpen", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int agmiOpen_raw(int interfaceNumber, int bus, int device, int function, out IntPtr agmiHandle);
    [DllImport("agModInst.dll", EntryPoint="agmiClose", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int agmiClose_raw(IntPtr agmiHandle);
    /// <summary>
    /// The two agmiMapMemory declarations bind one native entry point and differ only in the width
    /// of offset and length (uint or ulong); callers choose between them with Is64bit.
    /// </summary>
    [DllImport("agModInst.dll", EntryPoint="agmiMapMemory", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int agmiMapMemory_raw32(IntPtr agmiHandle, int addrSpace, uint offset, uint length, out IntPtr mapHandle, out IntPtr memPtr, out int dereferencable);
    [DllImport("agModInst.dll", EntryPoint="agmiMapMemory", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int agmiMapMemory_raw64(IntPtr agmiHandle, int addrSpace, ulong offset, ulong length, out IntPtr mapHandle, out IntPtr memPtr, out int dereferencable);
    [DllImport("agModInst.dll", EntryPoint="agmiUnmapMemory", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int agmiUnmapMemory_raw(IntPtr agmiHandle, IntPtr mapHandle);
    /// <summary>
    /// As with mapping, two bindings differ only in offset width. The buffer is passed by ref as
    /// PciCfgSpace, so it is marshaled in and back out using the struct layout below.
    /// </summary>
    [DllImport("agModInst.dll", EntryPoint="agmiBlockRead", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int agmiBlockRead_raw32(IntPtr agmiHandle, int timeoutMs, int useDma, IntPtr mapHandle, uint offset, int width, int increment, ref PciCfgSpace bufPtr, int count, bool swap);
    [DllImport("agModInst.dll", EntryPoint="agmiBlockRead", ExactSpelling=true, CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    static extern int agmiBlockRead_raw64(IntPtr agmiHandle, int timeoutMs, int useDma, IntPtr mapHandle, ulong offset, int width, int increment, ref PciCfgSpace bufPtr, int count, bool swap);
    /// <summary>
    /// A handle returned by agPcieX_Open is used by the query calls and must be released with
    /// agPcieX_Close.
    /// </summary>
    [DllImport("agModInst.dll", EntryPoint = "agPcieX_Open", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    static extern int agPcieX_Open(int intfc, int bus, int device, int function, out IntPtr handle); 
    [DllImport("agModInst.dll", EntryPoint = "agPcieX_Close", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    static extern int agPcieX_Close(IntPtr handle);
    [DllImport("agModInst.dll", EntryPoint = "agPcieX_GetDeviceSlotNumber", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    static extern int agPcieX_GetDeviceSlotNumber(IntPtr handle, out int slot_num);
    [DllImport("agModInst.dll", EntryPoint = "agPcieX_ReadCfgSpace", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    static extern int agPcieX_ReadCfgSpace(IntPtr handle, int offset, int length, out PciCfgSpace buffer);

    /// <summary>
    /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so this picks the matching
    /// native binding.
    /// </summary>
    private static bool Is64bit { get { return (System.IntPtr.Size == 8); } }

    private static bool m_eventLogInitialized = false;
    private static System.Diagnostics.EventLog AgModInstEventLog;
    const string eventLogSource = "AgPxiService";
    const string eventLogName   = "AgilentIOLibraries";

    /// <summary>
    /// Builds the log on first use. Failures while registering the source, setting the overflow
    /// policy or writing the entry are all swallowed, so logging never throws into the wrapper that
    /// called it.
    /// </summary>
    private static void WriteEventLog(string message, System.Diagnostics.EventLogEntryType eventType)
    {
      if (!m_eventLogInitialized)
      {
        AgModInstEventLog               = new System.Diagnostics.EventLog();
        try
        {
          // Checking for or registering a source can throw when the process lacks the needed
          // rights; the empty catch leaves the WriteEntry attempt below to fail quietly as well.
          if (System.Diagnostics.EventLog.SourceExists(eventLogSource) == false)
          {
            System.Diagnostics.EventLog.CreateEventSource(eventLogSource, eventLogName);
          }
        }
        catch { }
        AgModInstEventLog.Source        = eventLogSource;
        AgModInstEventLog.Log           = eventLogName;
        try
        {
          // OverwriteAsNeeded lets a full log drop its oldest entries instead of rejecting new
          // ones.
          AgModInstEventLog.ModifyOverflowPolicy(System.Diagnostics.OverflowAction.OverwriteAsNeeded, 0);
        }
        catch { }

        // Set even when source setup failed, so setup is attempted only once per process.
        m_eventLogInitialized = true;
      }

      try
      {
        System.DateTime tm = System.DateTime.Now;
        // The prefix is the local time as year, month and day, then 24-hour time with
        // milliseconds, then the UTC offset.
        String tmStr = tm.ToString("yyyyMMdd.HH:mm:ss.fffzzz");
        string message_full = string.Format("{0}:\n{1}", tmStr, message);
        AgModInstEventLog.WriteEntry(message_full, eventType);
      }
      catch { }
    }

    /// <summary>
    /// ret starts at 0, so an exception returns false, the same as a native result of 0 or below;
    /// for example 1 gives true while 0 or -3 give false.
    /// </summary>
    public static bool waitForIOReady()
    {
      int ret = 0;

      try
      {
        ret = waitForIOReady_raw();
      }
      catch (System.Exception ex)
      {
        WriteEventLog("waitForIOReady exception: " + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
      }

      if (ret <= 0)
        return false;

      return true;
    }

    public static void pxiRMDone(bool state)
    {
      // The native side takes an int, so true is sent as 1 and false as 0.
      int intState = (state == true) ? 1 : 0;
      
      try
      {
        pxiRMDone_raw(intState);
      }
      catch (System.Exception ex)
      {
        WriteEventLog("pxiRMDone exception: " + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
      }
      return;
    }

    public static void PxiUninitialize()
    {
      try
      {
        // The native status is discarded; only a managed exception is reported.
        pxiUninitialize_raw();
      }
      catch (System.Exception ex)
      {
        WriteEventLog("PxiUninitialize exception: " + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
      }
      return;
    }

    private static int agmiOpen(int interfaceNumber, int bus, int device, int function, out IntPtr agmiHandle)
    {

      // Set before the call so the out parameter is defined even when the native call throws; ret
      // then stays I_ERR_OS.
      agmiHandle      = new IntPtr(0); /* Initialize in case we error */
      
      int ret         = I_ERR_OS;
      try
      {
        ret = agmiOpen_raw(interfaceNumber, bus, device, function, out agmiHandle);
      }
      catch (System.Exception ex)
      {
        WriteEventLog(string.Format("agmiOpen exception: " + ex.ToString()), System.Diagnostics.EventLogEntryType.Error);
      }
      return ret;
    }

    private static int agmiClose(IntPtr agmiHandle)
    {
      int ret         = I_ERR_OS;
      try
      {
        ret = agmiClose_raw(agmiHandle);
      }
      catch (System.Exception ex)
      {
        WriteEventLog(string.Format("agmiClose exception: " + ex.ToString()), System.Diagnostics.EventLogEntryType.Error);
      }
      return ret;
    }

    private static int agmiMapCfgMemory(IntPtr agmiHandle, out IntPtr mapHandle)
    {

      // Maps a 256-byte window from offset 0 of the configuration address space. memPtr and
      // dereferencable are dropped; only mapHandle, which agmiBlockRead and agmiUnmapMemory take,
      // is returned.
      mapHandle       = new IntPtr(0); /* Initialize in case we error */

      int iaddrSpace  = I_MAP_PXI_CFG_MEM;
      int ret         = I_ERR_OS;
      try
      {
        int dereferencable;
        IntPtr memPtr;
        if (Is64bit)
        {
          ulong offset          = 0;
          // The ushort 256 widens to ulong at the call, so both branches ask for the same 256
          // bytes.
          ushort length         = 256;
          ret = agmiMapMemory_raw64(agmiHandle, iaddrSpace, offset, length, out mapHandle, out memPtr, out dereferencable);
        }
        else
        {
          uint offset           = 0;
          uint length           = 256;
          ret = agmiMapMemory_raw32(agmiHandle, iaddrSpace, offset, length, out mapHandle, out memPtr, out dereferencable);
        }
      }
      catch (System.Exception ex)
      {
        WriteEventLog(string.Format("agmiMapCfgMemory exception: " + ex.ToString()), System.Diagnostics.EventLogEntryType.Error);
      }
      return ret;

    }

    private static int agmiUnmapMemory(IntPtr agmiHandle, IntPtr mapHandle)
    {
      int ret         = I_ERR_OS;
      try
      {
        ret = agmiUnmapMemory_raw(agmiHandle, mapHandle);
      }
      catch (System.Exception ex)
      {
        WriteEventLog(string.Format("agmiUnmapMemory exception: " + ex.ToString()), System.Diagnostics.EventLogEntryType.Error);
      }
      return ret;
    }

    private static int agmiBlockRead(IntPtr agmiHandle, IntPtr mapHandle, out PciCfgSpace cfgSpace)
    {
      cfgSpace        = new PciCfgSpace();
      // Marshal.SizeOf gives the unmanaged size: four ushorts (8) + two uints (8) + the six-entry
      // Bar (24) + one uint (4) + two ushorts (4) = 48 bytes.
      int numbytes    = Marshal.SizeOf(cfgSpace);

      int ret         = I_ERR_OS;
      int timeout     = 1000;
      int useDma      = 0;                                                              // no DMA
      // With 8-bit words and an increment of 1, count equals numbytes, so 48 one-byte transfers
      // fill the struct from offset 0.
      int word_width  = 8;                                                              // 8-bit words
      int increment   = 1;                                                              // address increment of 1 per word
      bool swap       = false;                                                          // keep the endianness as is


      try
      {
        if (Is64bit)
        {
          ulong rwoffset        = 0;                                                  // read / write address offset is at the begining, i.e. 0
          ret = agmiBlockRead_raw64(agmiHandle, timeout, useDma, mapHandle, rwoffset, word_width, increment, ref cfgSpace, numbytes, swap);
        }
        else
        {
          uint rwoffset         = 0;                                                  // read / write address offset is at the begining, i.e. 0
          ret = agmiBlockRead_raw32(agmiHandle, timeout, useDma, mapHandle, rwoffset, word_width, increment, ref cfgSpace, numbytes, swap);
        }
      }
      catch (System.Exception ex)
      {
        WriteEventLog(string.Format("agmiBlockRead exception: " + ex.ToString()), System.Diagnostics.EventLogEntryType.Error);
      }
      return ret;
    }

    /// <summary>
    /// Open, read and close run in that order on one handle. The result is the first nonzero
    /// status: an open failure, else a read failure, else the close result.
    /// </summary>
    public static int ReadPxiCfgSpace(int interfaceNum, int bus, int device, int function, out PciCfgSpace cfgSpace, System.Diagnostics.EventLog event_log)
    {
      int ret = 0;

      cfgSpace = new PciCfgSpace();

      IntPtr handle = new IntPtr(0);
      // 48 equals the PciCfgSpace size worked out above, so the read fills every field and nothing
      // past the struct.
      const int header_length = 48; 

      //agPcieX_Open
      ret = agPcieX_Open(interfaceNum, bus, device, function, out handle);
      // When open fails there is no handle, so the read and the close are both skipped and
      // cfgSpace keeps its default value, with Bar left null.
      if (ret != 0)
      {
        Utility.EventViewerWriteEntry("ReadPxiCfgSpace for bus " + bus.ToString() 
                                                   + ", device " + device.ToString() 
                                                   + ", and function " + function.ToString()
                                                   + ". agPcieX_Open() API call failed with error code: " + ret.ToString(),
                                      System.Diagnostics.EventLogEntryType.Warning,
                                      event_log);
      }
      else
      {
        //agPcieX_ReadCfgSpace with device handle
        ret = agPcieX_ReadCfgSpace(handle, 0, header_length, out cfgSpace);
        if (ret != 0)
        {
            Utility.EventViewerWriteEntry("ReadPxiCfgSpace for bus " + bus.ToString() 
                                                       + ", device " + device.ToString() 
                                                       + ", and function " + function.ToString()
                                                       + ". agPcieX_ReadCfgSpace API call failed with error code: " + ret.ToString(),
                                          System.Diagnostics.EventLogEntryType.Warning,
                                          event_log);
        }

        //close device handle; a read error is kept over the close result
        int closeRet = agPcieX_Close(handle);
        // For example, read 5 and close 0 return 5; read 0 and close 7 return 7.
        if (ret == 0)
          ret = closeRet;
      }

      return ret;
    }

    public static int GetDeviceSlotNumber(int interfaceNum, int bus, int device, int function, out int slot_num, System.Diagnostics.EventLog event_log)
    {
      int ret = 0;

      IntPtr handle = new IntPtr(0);
      // Stays -1 when the open fails, because the query is then never made.
      slot_num = -1;

      //agPcieX_Open
      ret = agPcieX_Open(interfaceNum, bus, device, function, out handle);
      if (ret != 0)
      {
        Utility.EventViewerWriteEntry("GetDeviceSlotNumber for bus " + bus.ToString() 
                                                       + ", device " + device.ToString() 
                                                       + ", and function " + function.ToString()
                                                       + ". agPcieX_Open() API call failed with error code: " + ret.ToString(),
                                          System.Diagnostics.EventLogEntryType.Warning,
                                          event_log);
      }
      else
      {
        //agPcieX_GetDeviceSlotNumber with device handle
        ret = agPcieX_GetDeviceSlotNumber(handle, out slot_num);
        if (ret != 0)
        {
            Utility.EventViewerWriteEntry("GetDeviceSlotNumber for bus " + bus.ToString() 
                                                           + ", device " + device.ToString() 
                                                           + ", and function " + function.ToString()
                                                           + ". agPcieX_GetDeviceSlotNumber() API call failed with error code: " + ret.ToString(),
                                          System.Diagnostics.EventLogEntryType.Warning,
                                          event_log);
        }
        //close device handle; a slot number error is kept over the close result
        int closeRet = agPcieX_Close(handle);
        // Same precedence as in ReadPxiCfgSpace: a query error wins over the close result.
        if (ret == 0)
          ret = closeRet;
      }
      return ret;
    }

    /// <summary>
    /// Sequential layout with ByValArray inlines Bar as six uints rather than a pointer, so field
    /// order here sets the byte offsets the native read fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PciCfgSpace
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort DeviceID;
      [MarshalAs(UnmanagedType.U2)]
      public ushort VendorID;
      [MarshalAs(UnmanagedType.U2)]
      public ushort Status;
      [MarshalAs(UnmanagedType.U2)]
      public ushort Command;
      [MarshalAs(UnmanagedType.U4)]
      public uint Reserved1;
      [MarshalAs(UnmanagedType.U4)]
      public uint Reserved2;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      public UInt32[] Bar;
      [MarshalAs(UnmanagedType.U4)]
      public uint CardBusCISPointer;
      [MarshalAs(UnmanagedType.U2)]
      public ushort SubsystemID;
      [MarshalAs(UnmanagedType.U2)]
      public ushort SubsystemVendorID;
    }
  }
}
