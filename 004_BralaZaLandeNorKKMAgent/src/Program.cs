/*
 * Starts the KKM agent's window after a license check, showing an error and exiting when that
 * check throws, and refuses to start when a named system mutex shows another copy is already
 * running. Startup errors are shown to the user and logged.
 */
using BralaZa.ACSAgent.EncryptionManager;
using BralaZa.LandeNor.KKMAgent;
using System;
using System.Threading;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    static class Program
    {
        /// <summary>
        /// Held in a static field so the named mutex stays referenced for the whole run of the
        /// process.
        /// </summary>
        private static Mutex mutex;

        private static bool IsOnlyInstance() 
        {
            // createdNew is false when a mutex with this name already exists, such as one made by
            // another running copy.
            mutex = new Mutex(false, "BralazaККМAgent", out var createdNew);
            return createdNew;
        }

        [STAThread]
        static void Main()
        {
            try
            {
                CheckLicense();
            }
            catch
            {
                MessageBox.Show("Не найден файл лицензии! Приложение будет закрыто!", "Ошибка проверки лицензии", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            try
            {
                if (!IsOnlyInstance())
                {
                    MessageBox.Show("Запущена другая копия программы!");
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new ServerForm());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка запуска Агента ККМ! " + ex.Message, "Ошибка!", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                KKMAgentLog.Logger.Error("Ошибка запуска Агента ККМ!", ex);
            }
        }

        static bool CheckLicense()
        {
            return EncryptionManager.ValidationLicenseCode();
        }
    }
}
