/*
 * Declares a handler signature that takes one TcpServerConnection and returns nothing.
 */
namespace BralaZa.ACSAgent.TCP
{
    internal delegate void tcpServerConnectionChanged(TcpServerConnection connection);
}
