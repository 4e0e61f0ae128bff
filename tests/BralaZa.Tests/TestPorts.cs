/*
 * Finds a loopback port by binding a listener to port 0, so the system picks the port, then
 * reading that port and releasing it.
 */
using System.Net;
using System.Net.Sockets;

namespace BralaZa.Tests
{
    static class TestPorts
    {
        /// <summary>A loopback port that nothing listens on now.</summary>
        public static int Free()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
