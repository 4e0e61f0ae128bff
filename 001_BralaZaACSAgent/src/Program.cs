/*
 * Starts the access-control agent: it sets the working directory to the executable's folder,
 * enables logging, checks the license, then acts on the first recognised command-line switch. The
 * switches install or remove the Windows service through ACSAgentServiceInstaller, run AgentEngine
 * in a console, stop or start the installed service by name, or print help. With no switch, the
 * program runs as a service when launched without a user session, or as a single-instance MainForm
 * window. Switches are tested in a fixed order, so if several are given, the earliest in that
 * chain wins.
 */
using BralaZa.ACSAgent.ACSProviders;
using BralaZa.ACSAgent.EncryptionManager;
using BralaZa.ACSAgent.Log;
using System;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BralaZa.ACSAgent
{
    static class Program
    {
        /// <summary>
        /// Each switch is matched case-insensitively as a prefix by GetCommandLineArgument, so "/d"
        /// or "/Debug" also selects console mode.
        /// </summary>
        internal const string installCommandLine    = "/I";
        internal const string unInstallCommandLine  = "/U";
        internal const string debugCommandLine      = "/D";
        internal const string stopCommandLine       = "/S";
        internal const string runCommandLine        = "/R";
        internal const string helpCommandLine       = "/?";

        /// <summary>
        /// Held in a static field so the named mutex stays referenced while the window runs, rather
        /// than being released when IsOnlyInstance returns.
        /// </summary>
        private static Mutex mutex;

        private static bool IsOnlyInstance()
        {
            bool result;

            // The mutex is created without initial ownership; only whether the name already
            // existed matters, reported through result as false when another process holds it.
            mutex = new Mutex(false, "BralazaASCAgent", out result);

            return result;
        }
        
        [STAThread]
        static void Main()
        {
            // Service processes do not start in the executable's folder, so relative file paths
            // would otherwise resolve elsewhere.
            System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            ACSAgentLog.EnableLog(false);
            ACSAgentLog.Logger.Info("=== Запуск BralaZa.ACSAgent. Режим: {0} ===",
                Environment.UserInteractive ? "интерактивный" : "служба");

            // Check license
            try
            {
                // The check runs before any switch is handled, so even /? and /U need a valid
                // license. A false result and a thrown exception both end in the catch below.
                if (!CheckLicense())
                    throw new InvalidOperationException("Лицензия не прошла проверку.");
            }
            catch (Exception ex)
            {
                ACSAgentLog.Logger.Error(ex, "Не найден или некорректен файл лицензии! Приложение будет закрыто.");
                // The message box is shown only when interactive, because a service has no desktop
                // to display it on.
                if (Environment.UserInteractive)
                    MessageBox.Show(@"Не найден файл лицензии! Приложение будет закрыто!", @"Ошибка проверки лицензии",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (GetCommandLineArgument(installCommandLine).Length != 0)
                InstallService();
            else if (GetCommandLineArgument(unInstallCommandLine).Length != 0)
                UninstallService();
            else if (GetCommandLineArgument(debugCommandLine).Length != 0)
                RunAsConsole();
            else if (GetCommandLineArgument(stopCommandLine).Length != 0)
            {
                // Останавливаем службу
                ServiceController sc = new ServiceController("ACSAgentService");
                // ServiceController.Stop returns without waiting for the service to reach Stopped.
                if (!sc.Status.Equals(ServiceControllerStatus.Stopped))
                    sc.Stop();
            }
            else if (GetCommandLineArgument(runCommandLine).Length != 0)
            {
                // Запускаем службу
                ServiceController sc = new ServiceController("ACSAgentService");
                if (!sc.Status.Equals(ServiceControllerStatus.Running))
                    sc.Start();
            }
            else if (GetCommandLineArgument(helpCommandLine).Length != 0)
                ShowUsage();
            else
            {
                // UserInteractive is false when the service control manager launches the process.
                // ServiceBase.Run blocks until the service stops.
                if (!Environment.UserInteractive)
                {
                    ServiceBase[] ServicesToRun = { new ACSAgentService() };
                    ServiceBase.Run(ServicesToRun);
                }
                else if (!IsOnlyInstance())
                    MessageBox.Show(@"Запущена другая копия программы!");
                else
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainForm());
                }
            }
        }

        private static void InstallService()
        {
            var installer = new ACSAgentServiceInstaller();

            // Passing the command-line arguments lets the installer read any extra parameters
            // given alongside /I.
            installer.Context = new InstallContext(Path.Combine(AppContext.BaseDirectory, "ACSAgentService.log"), 
                Environment.GetCommandLineArgs());
            
            var hashTables = new System.Collections.Hashtable();

            // assemblypath tells the installer which executable the service should launch.
            // Example: argv[0] "C:\App\BralaZa.ACSAgent.exe" gives the base directory joined with
            // "BralaZa.ACSAgent.exe".
            installer.Context.Parameters["assemblypath"] = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, 
                Path.GetFileName(Environment.GetCommandLineArgs()[0]));
            try
            {
                // Installation errors are printed to the console and not rethrown, so the process
                // still exits normally.
                installer.Install(hashTables);
                Console.WriteLine("Служба Агента СКУД успешно установлена.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static void UninstallService()
        {
            ACSAgentServiceInstaller installer = new ACSAgentServiceInstaller();

            installer.Context = new InstallContext(@"C:\ACSAgentService.log", Environment.GetCommandLineArgs());
            try
            {
                installer.Uninstall(null);
                Console.WriteLine("Служба Агента СКУД удалена.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static void RunAsConsole()
        {
            ACSAgentLog.EnableLog(false);
            // The same provider returned by Start must be handed to Stop after Enter is pressed.
            ACSProviderBase agent = AgentEngine.Start();
            
            Console.WriteLine(@"Агент СКУД запущен в консольном режиме. Нажмите ""Enter"" для выхода.");
            Console.ReadLine();
            Console.WriteLine(@"Остановка...");
            AgentEngine.Stop(agent);
        }

        private static void ShowUsage()
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine();
            msg.AppendLine("BralaZa ACS Agent (Агент СКУД)");
            msg.AppendLine();
            msg.AppendLine("Использование: BralaZa.ACSAgent.exe [/I] [/U] [/D] [/S] [/R] [/?]");
            msg.AppendLine("Где:");
            msg.AppendLine("\t/I\tУстановить службу");
            msg.AppendLine("\t/U\tУдалить службу");
            msg.AppendLine("\t/S\tОстановить службу");
            msg.AppendLine("\t/R\tЗапустить службу");
            msg.AppendLine("\t/D\tЗапустить в консольном режиме (без установки службы)");
            msg.AppendLine("\t/?\tСправка");
            msg.AppendLine();
            msg.AppendLine("Без ключей: обычный запуск с графическим интерфейсом.");

            Console.Write(msg.ToString());
        }

        private static bool CheckLicense()
        {
            return EncryptionManager.EncryptionManager.ValidationLicenseCode();
        }

        /// <summary>
        /// Every argument, including argv[0], is compared over the identifier's length, ignoring
        /// case. The first match is returned whole, for example "/Debug" for "/D"; an empty string
        /// means no match, which callers test through Length.
        /// </summary>
        public static string GetCommandLineArgument(string sArgumentIdentifier)
        {
            string[] commandLineArguments = Environment.GetCommandLineArgs();
            foreach (string sArgument in commandLineArguments)
                if (string.Compare(sArgument, 0, sArgumentIdentifier, 0, sArgumentIdentifier.Length, true) == 0)
                    return sArgument;
            return string.Empty;
        }
    }
}
