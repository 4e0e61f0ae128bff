// Stand-in host for the outside HTTP services the parts call (not the real services).
// Run: mono Servers.exe <ClassName> http://127.0.0.1:<port>/ <data.json>
// Each stand-in is a class of this program; tests create the classes in-process.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public abstract class StubServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        protected readonly string DataFile;
        protected readonly object Sync = new object();

        protected StubServer(string prefix, string dataFile)
        {
            DataFile = dataFile;
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                int status = 200;
                string answer;
                lock (Sync) answer = Handle(context.Request, body, ref status);
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                try { context.Response.StatusCode = 500; } catch { }
                Console.Error.WriteLine(ex);
            }
            finally { try { context.Response.Close(); } catch { } }
        }

        /// <summary>Answers one request (called under Sync); sets status when it is not 200.</summary>
        protected abstract string Handle(HttpListenerRequest request, string body, ref int status);

        protected JObject ReadData() => File.Exists(DataFile) ? JObject.Parse(File.ReadAllText(DataFile)) : new JObject();

        protected static string Json(object value) => JsonConvert.SerializeObject(value);

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Servers.exe <ClassName> http://127.0.0.1:<port>/ <data.json>");
                return;
            }
            var type = Type.GetType("Servers." + args[0], true);
            using (var server = (StubServer)Activator.CreateInstance(type, args[1], args[2]))
            {
                server.Start();
                Console.WriteLine(args[0] + " listening on " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
