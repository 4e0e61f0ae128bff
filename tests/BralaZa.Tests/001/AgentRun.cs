/*
 * Runs the agent for one test from start to stop. The constructor deletes the database file,
 * writes the default settings and then the test's own, stores one controller record, starts the
 * agent, and adds a recording socket to the provider's private connection table, which it reaches
 * through reflection. Tests then send controller JSON through reflection into OnControllerEvent
 * and read what the agent sent back from Socket.Sent. They can also write keys to the TCP command
 * port and poll the database until the key is stored. Dispose stops the agent and deletes the
 * database file again, so no test sees rows left by another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BralaZa.ACSAgent;
using BralaZa.ACSAgent.ACSProviders;
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using Newtonsoft.Json.Linq;

namespace BralaZa.Tests.ACSAgent
{
    /// <summary>
    /// Starts part 001's agent behind the licence (AgentEngine.Start) over a fresh local database,
    /// with one Perco-C01 controller connected. Mono cannot accept the controller's WebSocket, so
    /// the connection is a recording socket placed where the provider keeps its connections, and
    /// controller messages go to the provider's own OnControllerEvent.
    /// </summary>
    sealed class AgentRun : IDisposable
    {
        public readonly int TcpPort = TestPorts.Free();
        public readonly ControllerSocket Socket = new ControllerSocket();
        public readonly PercoC01ControllerData Controller = new PercoC01ControllerData
        {
            Name = "Турникет 1", IPAdress = "127.0.0.1", Password = "secret", PlaceId = 1
        };
        public ACSProviderBase Provider;

        public AgentRun(CheckAccessMode mode, params string[] settings)
        {
            Reset();
            // Defaults for every run: the check mode as its int value, the TCP command port picked
            // above, an SKD server on another free port, KeyValidPeriod 10 and PassQty 1.
            Set("HowToCheckAccess", ((int)mode).ToString(), "PortForExternalTCPCommands", TcpPort.ToString(),
                "SKDServerIPAdress", "http://127.0.0.1", "SKDServerPort", TestPorts.Free().ToString(),
                "KeyValidPeriod", "10", "PassQty", "1");
            // The test's own pairs are written after the defaults, so a repeated key such as
            // PassQty "2" in the ByCheck test is written last.
            Set(settings);
            SQLiteProvider.UpdatePercoC01DataList(new List<PercoC01ControllerData> { Controller });
            Provider = AgentEngine.Start();
            // The cast and the field lookup only work if AgentEngine.Start returned a
            // PercoC01Provider.
            var connections = (IDictionary<WebSocket, PercoC01ControllerData>)typeof(PercoC01Provider)
                .GetField("controlersDictonary", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Provider);
            // The socket is paired with the record read back from the database after the update,
            // not with the Controller object built above.
            connections.Add(Socket, SQLiteProvider.GetListPercoC01Data()[0]);
        }

        public static void Reset()
        {
            File.Delete(SQLiteProvider.DbPath);
        }

        public static void Set(params string[] keyValuePairs)
        {
            // Settings come as key, value pairs; an odd count throws IndexOutOfRangeException when
            // the last key has no value.
            for (int i = 0; i < keyValuePairs.Length; i += 2)
                SQLiteProvider.SetSetting(keyValuePairs[i], keyValuePairs[i + 1]);
        }

        /// <summary>A message from the controller, as the provider's receive loop hands it on.</summary>
        public void FromController(string json)
        {
            // The third argument is passed as null. An exception thrown inside OnControllerEvent
            // reaches the test wrapped in a TargetInvocationException.
            typeof(PercoC01Provider).GetMethod("OnControllerEvent", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Provider, new object[] { Socket, JObject.Parse(json), null });
        }

        /// <summary>Card presented; returns the open commands the agent sent back.</summary>
        public List<string> Card(string id, int direction = 0)
        {
            // The list is cleared first, so the result holds only the replies to this card.
            Socket.Sent.Clear();
            // The id is pasted into the JSON unescaped, so it must not contain a quote or a
            // backslash.
            FromController("{\"event\":\"card\",\"card\":{\"id\":\"" + id + "\",\"direction\":" + direction + ",\"number\":0}}");
            // Only replies that carry an "exdev" key count as open commands. An empty list means
            // the agent refused.
            return Socket.Sent.Where(s => s.Contains("\"exdev\"")).ToList();
        }

        public void Pass(string id, int direction = 0)
        {
            FromController("{\"event\":\"pass_personal\",\"pass_personal\":{\"id\":\"" + id + "\",\"direction\":" + direction + ",\"number\":0}}");
        }

        /// <summary>Sends text to the TCP command server the way the cash side does, and waits for key to be stored.</summary>
        public void SendKey(string text, string storedAs)
        {
            // The client stays connected while the loop waits and is closed only after it ends.
            using (var client = new TcpClient("127.0.0.1", TcpPort))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                client.GetStream().Write(bytes, 0, bytes.Length);
                // The loop polls up to 100 times, 50 ms apart, so it waits about 5 seconds. It
                // returns without failing if the key never appears, and the next Card assertion
                // fails instead. storedAs can differ from the text sent, for example "0800001" is
                // stored as "800001".
                for (int i = 0; i < 100 && !SQLiteProvider.IsBacodeAlreadyPresentInDB(new BarcodeData { Number = storedAs }); i++)
                    Thread.Sleep(50);
            }
        }

        public ACSEvent LastEvent()
        {
            // The first row listed for an empty filter is taken as the last event. FirstOrDefault
            // gives null when no event exists, and the caller's property access then throws.
            return SQLiteProvider.GetListACSEventsData("").FirstOrDefault();
        }

        public void Dispose()
        {
            AgentEngine.Stop(Provider);
            Reset();
        }
    }

    /// <summary>A connected controller: records what the agent sends it.</summary>
    sealed class ControllerSocket : WebSocket
    {
        public readonly List<string> Sent = new List<string>();
        /// <summary>
        /// While this is set, every send returns a faulted task and nothing is recorded.
        /// </summary>
        public Exception SendError;
        public override WebSocketCloseStatus? CloseStatus => null;
        public override string CloseStatusDescription => null;
        /// <summary>
        /// The socket always reports itself as open, even after Abort or CloseAsync.
        /// </summary>
        public override WebSocketState State => WebSocketState.Open;
        public override string SubProtocol => null;
        public override void Abort() { }
        public override Task CloseAsync(WebSocketCloseStatus s, string d, CancellationToken c) => Task.FromResult(0);
        public override Task CloseOutputAsync(WebSocketCloseStatus s, string d, CancellationToken c) => Task.FromResult(0);
        public override void Dispose() { }
        /// <summary>
        /// The returned task never completes, so any receive on this socket waits forever.
        /// </summary>
        public override Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> b, CancellationToken c) =>
            new TaskCompletionSource<WebSocketReceiveResult>().Task;

        public override Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType type, bool end, CancellationToken c)
        {
            if (SendError != null)
                return Task.FromException(SendError);
            // Only the segment given by Offset and Count is decoded. The message type and
            // end-of-message flag are ignored, so each call becomes a separate entry.
            Sent.Add(Encoding.UTF8.GetString(buffer.Array, buffer.Offset, buffer.Count));
            return Task.FromResult(0);
        }
    }
}
