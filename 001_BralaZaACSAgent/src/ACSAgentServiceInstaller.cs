/*
 * Registers the service with Windows at install time, running under LocalSystem with automatic
 * start. Its ServiceName must equal the one set in ACSAgentService, or the installed entry would
 * not match the running service.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BralaZa.ACSAgent
{
    /// <summary>
    /// Установщик службы ACSAgentService
    /// </summary>
    [RunInstaller(true)]
    public class ACSAgentServiceInstaller : Installer
    {
        public ACSAgentServiceInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = "ACSAgentService",
                DisplayName = "BralaZa ACS Agent (Агент СКУД)",
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}
