using System.Net.Sockets;
using System.Text;

namespace BralaZa.ACSAgent.TCP
{
    /// <summary>
    /// Входящее TCP соединение внешней системы
    /// </summary>
    public class TcpServerConnection
    {
        public TcpServerConnection(TcpClient socket, Encoding encoding)
        {
            Socket = socket;
            Encoding = encoding;
        }

        public TcpClient Socket { get; private set; }

        public Encoding Encoding { get; private set; }

        /// <summary>
        /// Соединение закрыто другой стороной: сокет готов к чтению, но данных нет.
        /// </summary>
        internal bool IsClosed
        {
            get
            {
                var client = Socket.Client;
                return client == null || !client.Connected || (client.Poll(0, SelectMode.SelectRead) && client.Available == 0);
            }
        }
    }
}
