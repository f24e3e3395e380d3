/*
 * Registers the service installer, which sets the service to start automatically under
 * LocalSystem.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace JaldeMex.SutService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
