using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Collections;
using System.ComponentModel;

namespace Intel.SmartPin
{
    /// <summary>
    /// This class attaches the Service Update's installer and includes
    /// logic to start the service after installation.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;
        private System.ServiceProcess.ServiceController serviceController;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Override the commit to start the service once it has
        /// been installed.
        /// </summary>
        /// <param name="savedState"></param>
        public override void Commit(IDictionary savedState)
        {
            // The base commit runs first so the service is registered before the controller tries
            // to start it.
            base.Commit(savedState);

            try
            {
                // The controller names the same service, ITMService, that the service installer
                // registers. A start failure is swallowed so it does not reach the installer, and
                // the service is left to start automatically at the next boot.
                serviceController.Start();
            }
            catch (Exception)
            {
                // There's nothing we can do about this exception. We can only
                // hope that the update process will eventually start. We don't
                // want this error to get back to the installer.
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The service runs as LocalSystem with no credentials, and the service itself writes its
        /// timestamp under HKEY_LOCAL_MACHINE.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            this.serviceController = new System.ServiceProcess.ServiceController();

            //
            // serviceProcessInstaller
            //
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;

            // 
            // serviceInstaller
            // 
            this.serviceInstaller.DisplayName = "Intel(R) Turbo Memory Dashboard Service";
            this.serviceInstaller.ServiceName = "ITMService";
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;

            //
            // serviceController
            //
            this.serviceController.ServiceName = "ITMService";

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                                                                                      this.serviceProcessInstaller,
                                                                                      this.serviceInstaller});
        }
        #endregion
    }
}
