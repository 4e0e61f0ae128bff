/*
 * Drives the access-control agent's Windows Forms windows and its service start and stop
 * in-process, and checks what they show or open. Controls are reached by their designer names
 * through Find and pressed with PerformClick. SettingsData.Instant is one shared settings object,
 * so tests that write settings call AgentRun.Reset before they start and again in a finally block.
 * This keeps saved values from reaching other tests.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BralaZa.ACSAgent;
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.Forms;
using BralaZa.ACSAgent.Helpers;
using BralaZa.ACSAgent.Log;
using Xunit;

namespace BralaZa.Tests.ACSAgent
{
    /// <summary>The main window, the event list and the service run (under Xvfb).</summary>
    public class WindowsAndServiceTests
    {
        /// <summary>
        /// Controls.Find with true searches every nested child, and Single throws when the name
        /// matches no control or several, so a renamed or duplicated control fails at the lookup.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void EventsReachTheJournalAndTheListFiltersThem()
        {
            using (var agent = new AgentRun(CheckAccessMode.LocalDB))
            {
                agent.SendKey("111", "111");
                agent.Card("111");
                agent.Card("222");
                agent.Pass("111");

                using (var form = new ACSEventsListForm())
                {
                    form.Show();
                    var list = Find<ListView>(form, "acsEventsListView");
                    Assert.Equal(3, list.Items.Count);

                    Find<TextBox>(form, "keyTb").Text = "111";
                    Find<Button>(form, "findBtn").PerformClick();
                    // Filtering by key 111 keeps two of the three entries, the ones made with 111,
                    // and drops the card read with 222.
                    Assert.Equal(2, list.Items.Count);
                    Assert.Equal("Турникет 1", list.Items[0].SubItems[3].Text);

                    var types = Find<CheckedListBox>(form, "eventsTypes");
                    types.SetItemChecked(types.Items.IndexOf("Проход"), true);
                    Find<Button>(form, "findBtn").PerformClick();
                    Assert.Equal("Вход", list.Items.Cast<ListViewItem>().Single().SubItems[4].Text);
                }
            }
        }

        [Fact]
        public void SettingsSavedFromMainFormComeBackAfterInitSettings()
        {
            AgentRun.Reset();
            // Set takes name and value pairs. Free ports keep this run off other listeners, and
            // the Info window level lets the Fatal message below reach logBox.
            AgentRun.Set("PortForExternalTCPCommands", TestPorts.Free().ToString(), "SKDServerIPAdress", "http://127.0.0.1",
                "SKDServerPort", TestPorts.Free().ToString(), "LogToWindowLevel", ((int)MinLogLevel.Info).ToString());
            try
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    // DoEvents handles the pending window messages, so the form has filled the
                    // settings grid before the grid is read.
                    Application.DoEvents();
                    GridItem root = Find<PropertyGrid>(form, "settingsGrid").SelectedGridItem;
                    while (root.Parent != null)
                        root = root.Parent;
                    // Properties sit one level below the grid's categories, hence the two-level
                    // SelectMany from the root.
                    Assert.Contains(root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()),
                        item => item.PropertyDescriptor.Name == nameof(SettingsData.PercoControllersData));
                    SettingsData.Instant.PassDuration = 4321;
                    SettingsData.Instant.PercoControllersData.Add(new PercoC01ControllerData { Name = "Турникет 2", IPAdress = "127.0.0.1" });
                    Find<TabControl>(form, "tabs").SelectedIndex = 1;
                    Find<Button>(form, "saveBtn").PerformClick();
                    ACSAgentLog.Logger.Fatal("Сбой агента");
                    Application.DoEvents();

                    Assert.Contains("Настройки сохранены", Find<RichTextBox>(form, "logBox").Text);
                    Assert.Contains("Сбой агента", Find<RichTextBox>(form, "logBox").Text);
                    Assert.Equal("Нет соединения", Find<ListView>(form, "controllersState").Items[0].SubItems[2].Text);
                    form.Close();
                }

                // The in-memory values are wiped, so the checks after InitSettings pass only if
                // the saved 4321 and the single Турникет 2 controller are read back.
                SettingsData.Instant.PassDuration = 0;
                SettingsData.Instant.PercoControllersData.Clear();
                SettingsHelper.InitSettings();

                Assert.Equal(4321, SettingsData.Instant.PassDuration);
                Assert.Equal("Турникет 2", SettingsData.Instant.PercoControllersData.Single().Name);
            }
            finally
            {
                AgentRun.Reset();
            }
        }

        [Fact]
        public void ServiceRunStartsStopsAndStartsAgain()
        {
            var port = TestPorts.Free();
            var controllersPort = TestPorts.Free();
            AgentRun.Reset();
            AgentRun.Set("PortForExternalTCPCommands", port.ToString(), "SKDServerIPAdress", "http://127.0.0.1", "SKDServerPort", controllersPort.ToString());
            try
            {
                using (var service = new ACSAgentService())
                {
                    // Two rounds check that a stopped service can start again on the same ports,
                    // which fails if OnStop leaves either listener bound.
                    for (int i = 0; i < 2; i++)
                    {
                        Run(service, "OnStart", new object[] { new string[0] });
                        using (new TcpClient("127.0.0.1", port)) { }
                        using (new TcpClient("127.0.0.1", controllersPort)) { }

                        Run(service, "OnStop", new object[0]);
                        // Once stopped, nothing listens on either port, so each connect is refused
                        // with SocketException.
                        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
                        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", controllersPort));
                    }
                }
            }
            finally
            {
                AgentRun.Reset();
            }
        }

        static void Run(ACSAgentService service, string method, object[] args)
        {
            // OnStart and OnStop are non-public instance methods, so they are reached by
            // reflection, and an exception they throw arrives wrapped in
            // TargetInvocationException.
            typeof(ACSAgentService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }
    }
}
