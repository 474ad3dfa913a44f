/*
 * RunInstaller(true) lets installation tools find this class and apply the designer-set service
 * installers.
 */
using System.Configuration.Install;
using System.ComponentModel;


namespace tablestarter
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
