/*
 * Registers a Windows service named IxvaRa, which the install tools find through
 * RunInstaller(true), and runs it under LocalSystem, so no user name or password is set.
 */
namespace Agilent.TMFramework.Connectivity
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;
    
    [System.ComponentModel.RunInstallerAttribute(true)]
    public class IxvaRaServiceInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller AgilentPXIRMServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller AgilentPXIRMServiceInstaller;
        
        public IxvaRaServiceInstaller() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// components is never assigned here, so normally only the base installer is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if ((disposing && (null != this.components))) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Both installers go into Installers, so installing or uninstalling the assembly runs them
        /// together.
        /// </summary>
        private void InitializeComponent() {
            this.AgilentPXIRMServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.AgilentPXIRMServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // AgilentPXIRMServiceProcessInstaller
            // 
            this.AgilentPXIRMServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.AgilentPXIRMServiceProcessInstaller.Password = null;
            this.AgilentPXIRMServiceProcessInstaller.Username = null;
            // 
            // AgilentPXIRMServiceInstaller
            // 
            this.AgilentPXIRMServiceInstaller.Description = "Provides services to manage PXI resources on system";
            this.AgilentPXIRMServiceInstaller.DisplayName = "Agilent PXI Resource Manager";
            this.AgilentPXIRMServiceInstaller.ServiceName = "IxvaRa";
            // 
            // IxvaRaServiceInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                        this.AgilentPXIRMServiceInstaller,
                        this.AgilentPXIRMServiceProcessInstaller});
        }
    }
}
