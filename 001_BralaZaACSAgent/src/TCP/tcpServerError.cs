/*
 * Declares a handler signature that takes a TcpServer and an Exception, returning nothing.
 */
using System;

namespace BralaZa.ACSAgent.TCP
{
    internal delegate void tcpServerError(TcpServer server, Exception e);
}
