using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using BralaZa.LandeNor.Hardware;
using BralaZa.LandeNor.Hardware.Common;
using Xunit;

namespace BralaZa.Tests.Hardware
{
    /// <summary>
    /// A serial cable with a device at its far end: a socat pty pair. Port is the name the manager
    /// opens; Device is the device's end, opened here as a serial port too. Both need the modem-line
    /// library (stubs/ModemLines) in the process, see <see cref="InChild"/>.
    /// </summary>
    sealed class SerialPty : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "bralaza-pty-" + Guid.NewGuid().ToString("N"));
        readonly Process socat;
        public readonly string Port;
        public readonly SerialPort Device;

        public SerialPty()
        {
            Directory.CreateDirectory(folder);
            Port = Path.Combine(folder, "port");
            string device = Path.Combine(folder, "device");
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={device}")
            { UseShellExecute = false, RedirectStandardError = true });
            if (!SpinWait.SpinUntil(() => File.Exists(Port) && File.Exists(device), 5000))
            {
                Dispose();
                throw new InvalidOperationException("socat made no pty pair");
            }
            Device = new SerialPort(device) { ReadTimeout = 3000 };
            Device.Open();
        }

        /// <summary>Reads what the device receives until count bytes are in.</summary>
        public byte[] DeviceReads(int count)
        {
            var got = new byte[count];
            for (int at = 0; at < count;)
                at += Device.Read(got, at, count - at);
            return got;
        }

        /// <summary>
        /// The device sends bytes; once they are in the manager's port, the port's DataReceived is raised
        /// as Windows would (Mono never raises it). Returns the data the manager reported, or null.
        /// </summary>
        public string DeviceSends(DeviceManagerBase manager, string text)
        {
            Device.Write(text);
            var port = (SerialPort)typeof(DeviceManagerBase).GetField("_ComPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            Assert.True(SpinWait.SpinUntil(() => port.BytesToRead >= text.Length, 3000), "the bytes did not reach the port");
            string data = null;
            DataReciveEventHandler seen = (s, e) => data = e.Data;
            manager.DataRecived += seen;
            typeof(DeviceManagerBase).GetMethod("_ComPort_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(manager, new object[] { port, null });
            manager.DataRecived -= seen;
            return data;
        }

        /// <summary>Pulls the cable: the manager's port stays open, but nothing can be written through it.</summary>
        public void Unplug()
        {
            socat.Kill();
            socat.WaitForExit();
        }

        public void Dispose()
        {
            Device?.Close();
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit();
            socat.Dispose();
            Directory.Delete(folder, true);
        }

        static readonly string Library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libmodemlines.so");
        static readonly Dictionary<Type, Dictionary<string, XElement>> childResults = new Dictionary<Type, Dictionary<string, XElement>>();

        /// <summary>
        /// The modem-line library must be preloaded when Mono starts. Without it, this runs the test
        /// class once in a child Mono that has it (the same xunit console on the same tests), asserts that
        /// the calling test passed there and returns false; with it, returns true and the test runs here.
        /// </summary>
        public static bool InChild(Type tests, [CallerMemberName] string test = null)
        {
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains(Library)) return true;
            if (!childResults.TryGetValue(tests, out var results))
                childResults[tests] = results = RunChild(tests);
            Assert.True(results.TryGetValue(test, out var result), test + " did not run in the child");
            string failure = (string)result.Element("failure")?.Element("message");
            Assert.True((string)result.Attribute("result") == "Pass", failure);
            return false;
        }

        static Dictionary<string, XElement> RunChild(Type tests)
        {
            string console = File.ReadAllText("/proc/self/cmdline").Split('\0').First(a => a.EndsWith("xunit.console.exe"));
            string xml = Path.GetTempFileName();
            try
            {
                var start = new ProcessStartInfo("mono", $"\"{console}\" \"{tests.Assembly.Location}\" -class {tests.FullName} -parallel none -nologo -xml \"{xml}\"")
                { UseShellExecute = false, RedirectStandardOutput = true };
                start.EnvironmentVariables["LD_PRELOAD"] = Library;
                using (var child = Process.Start(start))
                {
                    child.StandardOutput.ReadToEndAsync();
                    if (!child.WaitForExit(120000)) child.Kill();
                    child.WaitForExit();
                }
                return XDocument.Load(xml).Descendants("test").ToDictionary(t => (string)t.Attribute("method"));
            }
            finally
            {
                File.Delete(xml);
            }
        }
    }
}
