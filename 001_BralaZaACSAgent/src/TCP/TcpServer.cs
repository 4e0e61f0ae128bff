/*
 * Accepts TCP clients and polls them on one background thread. Open starts the listener and that
 * thread; Run then loops every 10 ms, accepting new clients and scanning Connections. Close stops
 * both and closes every socket. This class locks Connections whenever it changes the list, because
 * the worker and callers share it. Event handlers run on the worker thread, so a slow handler
 * delays every other connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BralaZa.ACSAgent.TCP
{
    /// <summary>
    /// TCP сервер команд внешних систем. Один поток принимает соединения и следит за данными:
    /// когда в соединении есть непрочитанные байты, вызывается OnDataAvailable, и обработчик
    /// читает их сам.
    /// </summary>
    public class TcpServer : IDisposable
    {
        private TcpListener listener;
        private Thread worker;
        /// <summary>
        /// Volatile, so the worker sees the false that Close writes and leaves its loop.
        /// </summary>
        private volatile bool isOpen;

        internal event tcpServerError OnError;
        internal event tcpServerConnectionChanged OnConnect;
        internal event tcpServerConnectionChanged OnDataAvailable;

        public int Port { get; set; }

        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public List<TcpServerConnection> Connections { get; } = new List<TcpServerConnection>();

        public bool IsOpen
        {
            get { return isOpen; }
        }

        public void Open()
        {
            // A second Open while the server is running does nothing, so only one listener and one
            // worker exist.
            if (isOpen)
            {
                return;
            }
            // Listens on every local interface. If the port cannot be bound, Start throws before
            // isOpen is set, so the server stays closed.
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            // Set before the thread starts; otherwise Run would see false and exit at once.
            isOpen = true;
            worker = new Thread(Run) { IsBackground = true, Name = "TcpServer" };
            worker.Start();
        }

        public void Close()
        {
            if (!isOpen)
            {
                return;
            }
            isOpen = false;
            listener.Stop();
            // Close can be reached from a handler running on the worker itself, and waiting on its
            // own thread would only stall it, so the wait is skipped. Otherwise Close waits up to
            // 2000 ms and goes on even if the worker is still running.
            if (worker != Thread.CurrentThread)
            {
                worker.Join(2000);
            }
            lock (Connections)
            {
                Connections.ForEach(c => c.Socket.Close());
                Connections.Clear();
            }
        }

        private void Run()
        {
            while (isOpen)
            {
                try
                {
                    // Pending keeps AcceptTcpClient from blocking, so the same pass can go on to
                    // serve existing connections.
                    if (listener.Pending())
                    {
                        var connection = new TcpServerConnection(listener.AcceptTcpClient(), Encoding);
                        lock (Connections)
                        {
                            Connections.Add(connection);
                        }
                        OnConnect?.Invoke(connection);
                    }

                    TcpServerConnection[] connections;
                    lock (Connections)
                    {
                        // Handlers run over a copy taken under the lock. The lock is therefore not
                        // held during callbacks, and a handler that changes Connections cannot
                        // break the loop.
                        connections = Connections.ToArray();
                    }
                    foreach (var connection in connections)
                    {
                        // Unread bytes fire OnDataAvailable again on every pass until the handler
                        // reads them. A connection is removed only when it has no bytes left and
                        // reports IsClosed.
                        if (connection.Socket.Available > 0)
                        {
                            OnDataAvailable?.Invoke(connection);
                        }
                        else if (connection.IsClosed)
                        {
                            connection.Socket.Close();
                            lock (Connections)
                            {
                                Connections.Remove(connection);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // After Close stops the listener the loop may throw, and with isOpen already
                    // false such errors are not reported. Any exception ends the current pass, and
                    // the loop tries again after the sleep.
                    if (isOpen)
                    {
                        OnError?.Invoke(this, e);
                    }
                }
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
