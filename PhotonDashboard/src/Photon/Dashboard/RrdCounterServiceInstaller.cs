/*
 * Registers the service with Windows at install time, running under LocalSystem, starting
 * automatically and shown as "Photon dashboard service". The constructor adds both installers, and
 * the RunInstaller attribute lets the installation tool find this class.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace Photon.Dashboard
{
    [RunInstaller(true)]
    public class RrdCounterServiceInstaller : Installer
    {
        private IContainer components = null;

        public RrdCounterServiceInstaller()
            : base()
        {
            InitializeComponent();

            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            //set the privileges
            processInstaller.Account = ServiceAccount.LocalSystem;
            // LocalSystem uses no credentials, so both stay null.
            processInstaller.Username = null;
            processInstaller.Password = null;

            serviceInstaller.DisplayName = "Photon dashboard service";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            //must be the same as the service's ServiceName
            serviceInstaller.ServiceName = "PhontonDashboardService";
            this.Installers.Add(processInstaller);
            this.Installers.Add(serviceInstaller);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

    }
}
