/*
 * Wraps one TcpServer in a lazily created shared instance whose handlers log connections and
 * errors. On each data event, the handler reads the pending bytes, strips NUL characters and logs
 * the text with the sender's IP. It then hands that text to CommandManager.Current.ExecuteCommand.
 * Start must set the port before opening; Stop closes only an open server; Dispose stops, disposes
 * and clears the server. ReadLine and ReadStream are separate helpers for reading from a
 * NetworkStream or TcpClient.
 */
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.TCP.Commads;
using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BralaZa.ACSAgent.TCP
{
    public class TCPServiceManager : IDisposable
    {
        private static TCPServiceManager _current;
        private TcpServer _server = null;

        public static TCPServiceManager Current
        {
            get
            {
                // Created on first access; IsInitilized reports whether that has happened.
                if (_current == null)
                {
                    _current = new TCPServiceManager();
                }
                return _current;
            }
        }

        /// <summary>
        /// Handlers are subscribed once here, since the constructor is private and reached only
        /// through Current.
        /// </summary>
        private TCPServiceManager()
        {
            _server = new TcpServer();
            _server.OnError += new tcpServerError(_server_OnError);
            _server.OnConnect += new tcpServerConnectionChanged(_server_OnConnect);
            _server.OnDataAvailable += new tcpServerConnectionChanged(_server_OnDataAvailable);
        }

        public void Start(int port)
        {
            _server.Port = port;
            _server.Open();
            Log.ACSAgentLog.Logger.Info("TCP сервер готов принимать соединения. Порт: {0}", _server.Port);
        }

        public void Stop()
        {
            if (_server.IsOpen)
            {
                _server.Close();
            }
            Log.ACSAgentLog.Logger.Info("TCP сервер остановлен");
        }

        private void _server_OnDataAvailable(TcpServerConnection connection)
        {
            var stream = connection.Socket.GetStream();
            int count = 0;
            var bytes = new byte[1];
            StringBuilder sb = new StringBuilder();
            // The do-while blocks until at least one byte arrives, then keeps reading while the
            // socket reports buffered bytes. The command is whatever arrived up to the moment
            // Available drops to 0.
            do
            {
                count = stream.Read(bytes, 0, 1);

                sb.Append(connection.Encoding.GetString(bytes, 0, count));
            }
            while (connection.Socket.Available > 0);

            string command = sb.ToString();

            // Removes every char 0 anywhere in the text before it is logged and dispatched.
            command = command.Replace(Convert.ToChar(0).ToString(), "");

            Log.ACSAgentLog.Logger.Info("Получены данные по TCP: {1} от внешней системы с IP {0} ", GetIP(connection.Socket.Client.RemoteEndPoint), command);

            CommandManager.Current.ExecuteCommand(command);
        }

        /// <summary>
        /// Reads two bytes per Read call and casts each byte straight to a char. For "abc\n", the
        /// pair 'a','b' sets index to 2. Then in 'c','\n' the second byte is a terminator, so 'c'
        /// is stored and "abc" is returned.
        /// </summary>
        public static string ReadLine(NetworkStream stream)
        {
            int index = 0;
            byte[] bytes = new byte[2];//we read two bytes at a time
            char[] lineBuffer = new char[1024];
            StringBuilder sb = null;//only create string builder if we exceed the limit...
            bool foundCr = false;
            // The loop ends only on a terminator or when Read returns 0 at end of stream.
            while (stream.Read(bytes, 0, 2) > 0)
            {
                //try to fill without doing bounds check...
                if (bytes[1] == '\r' || bytes[1] == '\n')
                {
                    lineBuffer[index++] = (char)bytes[0];
                    foundCr = true;
                }
                else
                {
                    if (bytes[0] == '\r' || bytes[0] == '\n')
                    {
                        foundCr = true;
                    }
                    else
                    {
                        lineBuffer[index] = (char)bytes[0];
                        lineBuffer[index + 1] = (char)bytes[1];
                        index += 2; //update the index ready for the next set of bytes!!!
                        // Once 1024 chars fill lineBuffer, they are moved into the StringBuilder
                        // and index restarts at 0. This lets lines grow past the buffer size.
                        if (index >= 1024)
                        {
                            if (sb == null)
                            {
                                sb = new StringBuilder(1024 + 80); //always make it big enough to populate without resizing
                            }
                            sb.Append(lineBuffer, 0, 1024);
                            index = 0;
                        }
                    }
                }
                //check if we found our line yet!
                if (foundCr)
                {
                    //check to see if we made a string builder yet...if we didn't then we can just return our buffer
                    if (sb == null)
                    {
                        //return the buffer as is...don't make the new string twice
                        return index > 0 ? new String(lineBuffer, 0, index) : String.Empty;
                    }

                    //append out buffer to the string...
                    if (index > 0)
                    {
                        sb.Append(lineBuffer, 0, index);
                    }

                    return sb.ToString();
                }
            }
            // The stream ended without a terminator, so the text read so far is returned. If
            // nothing was read at all, the result is null, unlike an empty line, which yields
            // String.Empty.
            if (sb != null)
            {
                if (index > 0)
                {
                    sb.Append(lineBuffer, 0, index);
                }
                return sb.ToString();
            }
            else
            {
                return index > 0 ? new String(lineBuffer, 0, index) : null;
            }
        }

        private IPAddress GetIP(EndPoint remoteEndPoint)
        {
            // The remote endpoint is cast to IPEndPoint only to get its address for log messages.
            return ((IPEndPoint)remoteEndPoint).Address;
        }

        private void _server_OnConnect(TcpServerConnection connection)
        {
            Log.ACSAgentLog.Logger.Info("Новое TCP соединение с внешней системой. IP: {0}. Всего соединений: {1}", GetIP(connection.Socket.Client.RemoteEndPoint), _server.Connections.Count);
        }

        private void _server_OnError(TcpServer server, Exception e)
        {
            Log.ACSAgentLog.Logger.Error(e, "TCP Сервер");
        }


        /// <summary>
        /// Returns null when nothing is buffered; otherwise it sizes the array to client.Available
        /// and reads once. On IOException the error is logged and bytesLength stays 0, so an empty
        /// array is returned. A short read is trimmed to its actual length.
        /// </summary>
        private byte[] ReadStream(TcpClient client)
        {
            NetworkStream stream = client.GetStream();

            if (stream.DataAvailable)
            {
                byte[] bytes = new byte[client.Available];//use size of received bytes for byte array

                int bytesLength = 0;
                try
                {
                    bytesLength = stream.Read(bytes, 0, bytes.Length);
                }
                catch (System.IO.IOException ex)
                {
                    Log.ACSAgentLog.Logger.Error(ex, "TCP Чтентие потока с клиента");
                }

                //in case received bytes are smaller than purposed bytes length
                if (bytesLength < bytes.Length)
                {
                    byte[] fullBuffer = bytes;
                    bytes = new byte[bytesLength];
                    Array.ConstrainedCopy(fullBuffer, 0, bytes, 0, bytesLength);
                }
                return bytes;
            }
            else
                return null;
        }

        /// <summary>
        /// Becomes true after the first access to Current.
        /// </summary>
        public static bool IsInitilized { get { return _current != null; } }

        public void Dispose()
        {
            // Nulling _server afterwards makes a second Dispose do nothing.
            if (_server != null)
            {
                Stop();
                _server.Dispose();
                _server = null;
            }
        }
    }
}
