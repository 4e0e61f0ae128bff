/*
 * Reads CRLF-terminated codes from a serial scanner. ConnectToDevice builds a port with fixed
 * settings, opens it and subscribes to its DataReceived event, falling back to ReopenPort if
 * opening fails. A failure of that fallback is recorded in the static Error, which all scanner
 * instances share. ProcessData collects incoming text in a buffer kept across calls and returns
 * one complete line per call.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace BralaZa.LandeNor.Hardware.Scanners
{
    public class ScannerManagerBase : DeviceManagerBase, IDisposable
    {
        public static string Error { get; set; }
        /// <summary>
        /// Holds the characters received so far that have not yet formed a complete CRLF-terminated
        /// line.
        /// </summary>
        private StringBuilder _buffer = new StringBuilder();

        public ScannerManagerBase(string comPortName)
        {
            ComPortName = comPortName;

            ConnectToDevice(ComPortName);
        }

        public override string ProcessData()
        {
            try
            {
                // ReadExisting returns only what has already arrived, so a code split across reads
                // is put together over several calls.
                var s = _ComPort.ReadExisting();

                if (!string.IsNullOrEmpty(s))
                    _buffer.Append(s);

                var sData = _buffer.ToString();
                // For example, a buffer holding "ABC\r\nDE" yields "ABC" and keeps "DE". If two
                // full lines are buffered, only the first is returned and the second comes out on
                // the next call, even when no new data arrives.
                var index = sData.IndexOf("\r\n", StringComparison.Ordinal);
                if (index >= 0)
                {
                    var qrCode = sData.Substring(0, index);
                    // Adding 2 also removes the CRLF terminator itself.
                    _buffer.Remove(0, index + 2);
                    return qrCode;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // Any exception, such as reading from a closed port, returns null just as an
                // incomplete line does, so callers see no difference.
                return null;
            }
        }

        public override void ConnectToDevice(string ComPortName)
        {
            // A new connection attempt clears the scanner's earlier error.
            Error = string.Empty;
            HardwareLog.Logger.Info("Менеджер устройств. Соединение с устройством. Порт: " + ComPortName);

            this.ComPortName = ComPortName;
            // A new SerialPort is created on each call; BaudRate is not set, so the SerialPort
            // default applies.
            _ComPort = new SerialPort(ComPortName);
            _ComPort.ReadTimeout = 1000;
            _ComPort.WriteTimeout = 3000;
            _ComPort.DataBits = 8;
            _ComPort.Parity = Parity.None;
            _ComPort.StopBits = StopBits.One;
            _ComPort.Handshake = Handshake.None;
            _ComPort.DtrEnable = true;
            _ComPort.RtsEnable = true;

            if (_ComPort != null)
            {
                HardwareLog.Logger.Info("Менеджер сканера. Открытие порта.");

                try
                {

                    _ComPort.Open();
                    HardwareLog.Logger.Info("Менеджер сканера. Порт открыт.");

                    HardwareLog.Logger.Info("Менеджер сканера. Подписываемся на события с порта.");

                    // On this path the handler is attached only after Open has succeeded.
                    _ComPort.DataReceived += _ComPort_DataReceived;

                    HardwareLog.Logger.Info("Менеджер сканера. Успешно подписались на события с порта");
                }
                catch (Exception e)
                {
                    try
                    {
                        HardwareLog.Logger.Info("Не удалось подключится к устройству! Ошибка: {0}. Трасса:{1}", e.Message, e.StackTrace);
                        HardwareLog.Logger.Info("Попытка переоткрыть порт");
                        // Error is set only if ReopenPort also throws; the first failure is only
                        // logged.
                        ReopenPort();
                    }
                    catch (Exception ex)
                    {
                        Error = "Ошибка подключения сканера. Невозможно открыть порт!\n" + ex.Message;
                    }
                }
            }
        }
    }
}
