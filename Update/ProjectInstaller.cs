/*
 * Installer class found through RunInstaller(true); its constructor sets up the designer-built
 * process and service installers.
 */
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

using Microsoft.Win32;

namespace Update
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
