/*
 * Installer found through RunInstaller(true); its designer part registers BookingService to start
 * automatically under LocalSystem.
 */
using System.Configuration.Install;

namespace LanbeLia
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
