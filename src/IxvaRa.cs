using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Agilent.TMFramework.Connectivity.NamedPipes;

namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// Service that builds the PXI configuration at startup and tells other processes it is ready
    /// through a named global event.
    /// </summary>
    public class IxvaRa : System.ServiceProcess.ServiceBase
    {
        private const string eventLogSource = "AgPxiService";
        private const string eventLogName = "AgilentIOLibraries";

        /// <summary>
        /// The Global\ prefix puts the event in the global namespace, so processes in other
        /// sessions can open it by this name.
        /// </summary>
        const string pxiRMDoneEventName = "Global\\Agilent_Shared_PXIRM_Event_{5DEC34FB-7521-4301-A969-AE95AB90EC56}";

        /// <summary>
        /// -1 means no event yet, so HandleValid stays false until CreateEvent succeeds.
        /// </summary>
        int pxiDoneEventHandle = -1;

        private System.ComponentModel.IContainer components;
        private EventLog AgilentPXIRMServiceEventLog;

        public IxvaRa()
        {
            InitializeComponent();

            // ----------------------------------------------------------------
            // Agilent Service Event Log
            // ----------------------------------------------------------------
            if (!System.Diagnostics.EventLog.SourceExists(eventLogSource))
            {
                // Create EventLog source.
                System.Diagnostics.EventLog.CreateEventSource(eventLogSource, eventLogName);
            }

            // These only take effect once the source has been registered above.
            AgilentPXIRMServiceEventLog.Source = eventLogSource;
            AgilentPXIRMServiceEventLog.Log = eventLogName;

            // Set overflow policy;
            try
            {
                AgilentPXIRMServiceEventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
            }
            catch
            {
            }

            // create globally shared event
            IntPtr p = FullAccessSecurityDescriptor.SecAttr;
            // Manual reset and created unsignaled: once set, it stays set for every waiter until
            // OnStop resets it.
            pxiDoneEventHandle = GlobalObjectsNative.CreateEvent(p, 1/*manual reset*/, 0, pxiRMDoneEventName);

            // A failure here is only logged. The service still runs, and OnStartThread and OnStop
            // skip all event calls.
            if (!HandleValid(pxiDoneEventHandle))
            {
                EventViewerWriteEntry("Agilent PXI Resource Manager Service cannot initialize globally shared event.", EventLogEntryType.Error);
            }
        }

        // This method is called when the service gets a request to start.
        protected override void OnStart(string[] args)
        {
            EventViewerWriteEntry("Agilent PXI Resource Manager Service is starting.", System.Diagnostics.EventLogEntryType.Information);

            try
            {
                // Start the service in separate thread.
                System.Threading.Thread t = new System.Threading.Thread(OnStartThread);
                // A background thread lets OnStart return at once, and it does not keep the
                // process alive after the service stops.
                t.IsBackground = true;
                t.Start();
            }
            catch (Exception e)
            {
                EventViewerWriteEntry("Agilent PXI Resource Manager starts with exception:" + e.Message,
                                      EventLogEntryType.Warning);
            }
        }

        // This method is called when the service gets a request to stop.
        protected override void OnStop()
        {
            // Resetting the event makes later waiters see the hardware as not ready again.
            if (HandleValid(pxiDoneEventHandle))
            {
                bool bRet = false;
                bRet = GlobalObjectsNative.ResetEvent(pxiDoneEventHandle);
                if (!bRet)
                {
                    EventViewerWriteEntry("Agilent PXI Resource Manager Service is being stopped. But failed to reset globally shared event.",
                                          EventLogEntryType.Error);
                }
                else
                {
                    EventViewerWriteEntry("Agilent PXI Resource Manager Service is stopped successfully.",
                                      EventLogEntryType.Information);
                }
            }
        }

        // Runs the service start-up work on a separate thread.
        private void OnStartThread()
        {
            //----------------------------------------------------------
            // Build PCI device tree.
            //----------------------------------------------------------
            ArrayList AllPCIDevices;

            IntPtr DeviceInfoSet = SetupAPIWrapper.CreatePCIClassDeviceInfoSet();
            AllPCIDevices = SetupAPIWrapper.GetAllPCIDevices(DeviceInfoSet);
            if (null != AllPCIDevices)
            {
                EventViewerWriteEntry("PCI tree is built with count = " +
                                      AllPCIDevices.Count.ToString(), EventLogEntryType.Information);
            }
            else
            {
                EventViewerWriteEntry("Agilent PXI Resource Manager failed to build PCI tree. Exit......",
                                      EventLogEntryType.Error);
                SetupAPIWrapper.DestroyPCIClassDeviceInfoSet(DeviceInfoSet);
                // Returning here leaves the shared event unset, so waiters never see a ready
                // signal.
                return;
            }

            // Destroyed only after GetAllPCIDevices has read from it.
            SetupAPIWrapper.DestroyPCIClassDeviceInfoSet(DeviceInfoSet);

            //----------------------------------------------------------
            // Build PXIService Chassis tree
            //----------------------------------------------------------
            ArrayList OtherChassisModules = new ArrayList();
            ArrayList PXIServiceSystemModules = new ArrayList();
            ArrayList TriggerModules = new ArrayList();

            // chassis and system modules from other vendor PXI module or chassis driver
            Utility.ProcessOtherChassisModules(OtherChassisModules, TriggerModules, AgilentPXIRMServiceEventLog);

            // some modules are still marked as system module maybe because the Other vendor PXI module driver doesn`t support register mechanism.
            OtherPXIServiceTree.SystemModules(PXIServiceSystemModules, AgilentPXIRMServiceEventLog);

            // local chassis and system modules which have associated configuration file
            AgPXIServiceTree.Chassis(OtherChassisModules, AgilentPXIRMServiceEventLog);
            AgPXIServiceTree.SystemModules(PXIServiceSystemModules, AgilentPXIRMServiceEventLog);

            //----------------------------------------------------------
            // Wait for background IO ready.
            //----------------------------------------------------------
            bool bResult = AgModInst.waitForIOReady();
            // A false result is only logged, and processing goes on.
            if (!bResult)
            {
                EventViewerWriteEntry("Waiting for IO ready before processing Agilent modules returns: false", EventLogEntryType.Warning);
            }

            //----------------------------------------------------------
            // Hold other applications from accessing the PXI driver.
            //----------------------------------------------------------
            AgModInst.pxiRMDone(false);

            //----------------------------------------------------------
            // Map Agilent PXISystem tree to PXIService Chassis tree
            //----------------------------------------------------------
            ArrayList AgtModuleList = CreatePXISystem.CreateAgtModuleList(AllPCIDevices, AgilentPXIRMServiceEventLog);

            //--------------------------------------------------------------
            // Eliminate Duplicated TriggerModules
            //--------------------------------------------------------------
            CreatePXISystem.EliminateSystemModuleDuplicates(PXIServiceSystemModules, AgtModuleList);
            // Runs after duplicates are removed, so chassis info is built from the deduplicated
            // system-module list.
            Utility.UpdateChassisInfo(OtherChassisModules, PXIServiceSystemModules, AgilentPXIRMServiceEventLog);

            // Update other vendor PXI module information
            CreatePXISystem.UpdateChassisList(OtherChassisModules, AgtModuleList, TriggerModules, AgilentPXIRMServiceEventLog);

            // Match Devices to Chassis
            CreatePXISystem.MatchDevToChassis(OtherChassisModules, AllPCIDevices);

            //--------------------------------------------------------------
            // Write PXI Config File
            //--------------------------------------------------------------
            WriteFile.WritePXIConfig(OtherChassisModules, AgtModuleList, TriggerModules, PXIServiceSystemModules,
                                     AgilentPXIRMServiceEventLog);

            // The event is set only after WritePXIConfig, so a process woken by it finds the
            // config file already written.
            if (HandleValid(pxiDoneEventHandle))
            {
                // from now on, Agilent service has been built and config files written
                bool bRet = false;
                bRet = GlobalObjectsNative.SetEvent(pxiDoneEventHandle);
                if (!bRet)
                {
                    EventViewerWriteEntry("Agilent PXI Resource Manager Service failed to set globally shared event.",
                                           EventLogEntryType.Error);
                }
                else
                {
                    EventViewerWriteEntry("Agilent PXI Resource Manager Service set globally shared event successfully.",
                                          EventLogEntryType.Information);
                }
            }

            //--------------------------------------------------------------
            // Release PXI Driver.
            //
            // PXI driver should be released immediately in case chassis
            // driver is also active.
            //--------------------------------------------------------------
            AgModInst.PxiUninitialize();

            //----------------------------------------------------------
            // To release other applications' request for
            // accessing the PXI driver.
            //----------------------------------------------------------
            AgModInst.pxiRMDone(true);
        }

        // Helper method to write entry to EventLog
        private void EventViewerWriteEntry(string message, System.Diagnostics.EventLogEntryType eventType)
        {
            // Logging must never throw, because it is called from error paths and from the
            // constructor.
            try
            {
                DateTime now = DateTime.Now;
                // Gives the date, a dot, the 24-hour time with milliseconds, then the UTC offset.
                string tsNow = now.ToString("yyyyMMdd.HH:mm:ss.fffzzz");
                string msg = String.Format("{0}:\n{1}", tsNow, message);
                AgilentPXIRMServiceEventLog.WriteEntry(msg, eventType);
            }
            catch
            {
            }
        }
        
        // Helper function to check Win32 handle created by Microsoft C API functions.
        private bool HandleValid(int handle)
        {
            bool b = false;
            // Win32 CreateEvent returns 0 on failure. -1 is INVALID_HANDLE_VALUE and also the
            // field's initial value.
            if (0 != handle && -1 != handle)
            {
                b = true;
            }
            return b;
        }
 
        #region Windows Service Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AgilentPXIRMServiceEventLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.AgilentPXIRMServiceEventLog)).BeginInit();
            // 
            // IxvaRa
            // 
            this.ServiceName = "IxvaRa";
            ((System.ComponentModel.ISupportInitialize)(this.AgilentPXIRMServiceEventLog)).EndInit();

        }
        #endregion

        // disposing: Release unmanaged resources used by this instance of the 
        //            Agilent PXI Resource Manager, and optionally releases the managed resources.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

} // end of namespace Agilent.TMFramework.Connectivity.
