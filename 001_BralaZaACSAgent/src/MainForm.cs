/*
 * Runs the agent inside a window instead of as a service. Loading the form starts the engine and
 * closing it stops the engine, and the provider returned by Start is kept for both and for status
 * polling. Saving the settings restarts the engine. A timer refreshes each controller's connection
 * state every five seconds.
 */
using BralaZa.ACSAgent.ACSProviders;
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.Forms;
using BralaZa.ACSAgent.Helpers;
using BralaZa.ACSAgent.Log;
using System;
using System.Windows.Forms;

namespace BralaZa.ACSAgent
{
    /// <summary>
    /// Главное окно: журнал, настройки, состояние контроллеров и список событий
    /// </summary>
    public partial class MainForm : Form
    {
        private ACSProviderBase provider;

        public MainForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ACSAgentLog.EnableLog(true);
            StartAgent();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is stopped first, so no later tick queries a provider that Stop has
            // already disposed.
            stateTimer.Stop();
            AgentEngine.Stop(provider);
            provider = null;
            base.OnFormClosed(e);
        }

        private void StartAgent()
        {
            provider = AgentEngine.Start();
            settingsGrid.SelectedObject = SettingsData.Instant;
            UpdateControllersState();
        }

        private void UpdateControllersState()
        {
            controllersState.Items.Clear();
            foreach (var controller in SettingsData.Instant.PercoControllersData)
            {
                // Without a provider, for example under an unsupported controller type, every
                // controller shows as not connected.
                var isConnected = provider != null && provider.GetConnectionState(controller);
                controllersState.Items.Add(new ListViewItem(new[] {
                    controller.Name,
                    controller.IPAdress,
                    isConnected ? "Подключен" : "Нет соединения"
                }));
            }
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            // Новые настройки применяются перезапуском агента.
            SettingsHelper.SaveSettings();
            // Stopping first releases the TCP server and the old provider before StartAgent
            // creates new ones. StartAgent also rebinds the grid and refreshes the controller
            // list.
            AgentEngine.Stop(provider);
            StartAgent();
            ACSAgentLog.Logger.Info("Настройки сохранены");
        }

        private void eventsBtn_Click(object sender, EventArgs e)
        {
            using (var form = new ACSEventsListForm())
            {
                form.ShowDialog(this);
            }
        }

        private void stateTimer_Tick(object sender, EventArgs e)
        {
            UpdateControllersState();
        }
    }
}
