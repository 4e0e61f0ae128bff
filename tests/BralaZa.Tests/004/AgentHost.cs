using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BralaZa.LandeNor.KKMAgent;
using BralaZa.LandeNor.KKMAgent.Data;
using BralaZa.Tests.Hardware;

namespace BralaZa.Tests.KKMAgent
{
    /// <summary>
    /// Runs the cash-register agent's main window (ServerForm, created directly, behind the licence) on an
    /// STA thread with a temp working folder as the current folder (config.ini, users.txt, products.json),
    /// fresh device stand-ins with their journals (Journals, issue 2's DeviceJournals), a fresh agent
    /// database (agent.db beside the test assembly) and the HTTP server on a free loopback port. Tests
    /// talk to it as the CRM does (Post/Get), run code on its UI thread (Invoke) and handle the dialogs
    /// it opens (OnDialog, AnswerMessageBox). Dispose closes the window as a user does (answering its
    /// "are you sure" question) and removes the folder, the journals and the database.
    /// </summary>
    public sealed class AgentHost : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bralaza-004-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = TestPorts.Free();
        public readonly DeviceJournals Journals;
        public IniFile Ini { get; private set; }
        public ServerForm Form { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        readonly string previousDirectory = Environment.CurrentDirectory;
        readonly List<KeyValuePair<Type, Action<Form>>> dialogHandlers = new List<KeyValuePair<Type, Action<Form>>>();
        readonly List<Exception> dialogErrors = new List<Exception>();
        readonly ManualResetEventSlim created = new ManualResetEventSlim();
        Thread uiThread;
        Exception startError;

        /// <summary>
        /// Starts the agent. The ini gets KKMType, a serial port Mono lists as KKMPort (not for AMAN),
        /// ServerPort and HTTP=127.0.0.1; <paramref name="configure"/> may write more keys (or files such
        /// as users.txt/products.json into the current folder) before the window is created.
        /// </summary>
        public static AgentHost Start(string kkmType = "АТОЛ 10", Action<IniFile> configure = null)
        {
            var host = new AgentHost(kkmType, configure);
            try
            {
                host.WaitUntilServing();
                return host;
            }
            catch
            {
                host.Dispose();
                throw;
            }
        }

        AgentHost(string kkmType, Action<IniFile> configure)
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Journals = new DeviceJournals();
            DeleteDatabase();
            ServerForm.Cashiers.Clear();

            Ini = new IniFile("config.ini");
            Ini.Write("Default", "KKMType", kkmType);
            if (kkmType != "AMAN")
                Ini.Write("Default", "KKMPort", SerialPort.GetPortNames().FirstOrDefault() ?? "");
            Ini.Write("Default", "ServerPort", Port.ToString());
            Ini.Write("Default", "HTTP", "127.0.0.1");
            configure?.Invoke(Ini);

            uiThread = new Thread(() =>
            {
                try
                {
                    Form = new ServerForm();
                    var timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (s, e) => HandleDialogs();
                    timer.Start();
                    created.Set();
                    Application.Run(Form);
                    timer.Dispose();
                }
                catch (Exception ex)
                {
                    startError = ex;
                    created.Set();
                }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
        }

        /// <summary>Waits until the agent answers its echo request.</summary>
        public void WaitUntilServing()
        {
            if (!created.Wait(TimeSpan.FromSeconds(30)) || startError != null)
                throw new InvalidOperationException("ServerForm was not created", startError);
            var deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    // The agent's echo request: any query string comes back as the answer.
                    if (Get("/hardware/fp/printXReport?ping=ready") == "ready")
                        return;
                }
                catch (Exception) when (DateTime.Now < deadline)
                {
                }
                if (DateTime.Now >= deadline)
                    throw new TimeoutException("The agent's HTTP server did not answer");
                Thread.Sleep(100);
            }
        }

        /// <summary>POSTs a body to the agent (path such as "/hardware/fp/printCheck") and returns the answer text.</summary>
        public string Post(string path, string body)
        {
            using (var content = new StringContent(body ?? "", Encoding.UTF8, "application/json"))
                return http.PostAsync(BaseUrl + path, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Sends a request the test has made (path in BaseUrl, its own headers) to the agent.</summary>
        public HttpResponseMessage Send(HttpRequestMessage request) => http.SendAsync(request).Result;

        /// <summary>GETs a path (with its query string) from the agent and returns the answer text.</summary>
        public string Get(string pathAndQuery)
        {
            return http.GetStringAsync(BaseUrl + pathAndQuery).Result;
        }

        /// <summary>Runs code on the window's UI thread and waits for it.</summary>
        public T Invoke<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        public void Invoke(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// Handles the next modal window of type T (a dialog form, or a message box: see AnswerMessageBox)
        /// shown on the UI thread: the handler runs on that thread while the window is open and should
        /// close it (set DialogResult or click a button). Register before the action that opens it.
        /// </summary>
        public void OnDialog<T>(Action<T> handler) where T : Form
        {
            lock (dialogHandlers)
                dialogHandlers.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), f =>
                {
                    try
                    {
                        handler((T)f);
                    }
                    catch (Exception ex)
                    {
                        // Kept for the test thread (ThrowDialogErrors); the dialog is closed so the agent goes on.
                        lock (dialogErrors)
                            dialogErrors.Add(ex);
                        f.DialogResult = DialogResult.Cancel;
                    }
                }));
        }

        /// <summary>Answers the next message box shown on the UI thread; its text goes to <paramref name="seen"/>.</summary>
        public void AnswerMessageBox(DialogResult answer, Action<string> seen = null)
        {
            OnDialog<Form>(f =>
            {
                seen?.Invoke(string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)) + " " + f.Text);
                f.DialogResult = answer;
            });
        }

        /// <summary>Clicks one of the window's menu items (its field name, e.g. "settingsToolStripMenuItem") on the UI thread.</summary>
        public void ClickMenu(string menuItemField)
        {
            Invoke(() => Field<ToolStripMenuItem>(Form, menuItemField).PerformClick());
            ThrowDialogErrors();
        }

        /// <summary>Rethrows on the test thread what a dialog handler threw (ClickMenu and Dispose call it).</summary>
        public void ThrowDialogErrors()
        {
            lock (dialogErrors)
            {
                if (dialogErrors.Count > 0)
                {
                    var error = new AggregateException(dialogErrors);
                    dialogErrors.Clear();
                    throw error;
                }
            }
        }

        /// <summary>A (private) field of a form or other object, e.g. a control of a dialog.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Members);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Calls a (private) method of a form or other object, e.g. a button's click handler.</summary>
        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, Members).Invoke(owner, args);
        }

        /// <summary>The agent's log window text.</summary>
        public string LogText => Invoke(() => Field<RichTextBox>(Form, "logTextBox").Text);

        void HandleDialogs()
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
            {
                if (open == Form || !open.Visible || !open.Modal)
                    continue;
                Action<Form> handler = null;
                lock (dialogHandlers)
                {
                    int index = dialogHandlers.FindIndex(h => h.Key.IsInstanceOfType(open) &&
                        (h.Key != typeof(Form) || open.GetType().Name == "MessageBoxForm"));
                    if (index >= 0)
                    {
                        handler = dialogHandlers[index].Value;
                        dialogHandlers.RemoveAt(index);
                    }
                }
                // A dialog shown by the HTTP server's thread belongs to that thread.
                if (handler != null && open.InvokeRequired)
                    open.BeginInvoke(new Action(() => handler(open)));
                else
                    handler?.Invoke(open);
            }
        }

        static void DeleteDatabase()
        {
            for (int i = 0; i < 20 && File.Exists(AgentDatabase.DbPath); i++)
            {
                try
                {
                    System.Data.SQLite.SQLiteConnection.ClearAllPools();
                    File.Delete(AgentDatabase.DbPath);
                }
                catch (IOException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            if (Form != null && uiThread.IsAlive)
            {
                lock (dialogHandlers)
                    dialogHandlers.Clear();
                AnswerMessageBox(DialogResult.Yes);
                try
                {
                    // The tray icon is taken down while the X connection is still open (Mono's
                    // NotifyIcon otherwise does it from its finalizer, after the connection is gone).
                    Form.BeginInvoke(new Action(() =>
                    {
                        Field<NotifyIcon>(Form, "notifyIcon1").Visible = false;
                        Form.Close();
                    }));
                }
                catch (InvalidOperationException)
                {
                }
                if (!uiThread.Join(TimeSpan.FromSeconds(20)))
                    throw new TimeoutException("ServerForm did not close");
            }
            // Mono's GDI+ is not safe against fonts finalized while other threads draw: the window's
            // leftovers are finalized now, while nothing else runs.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Environment.CurrentDirectory = previousDirectory;
            ServerForm.Cashiers.Clear();
            Journals.Dispose();
            DeleteDatabase();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
