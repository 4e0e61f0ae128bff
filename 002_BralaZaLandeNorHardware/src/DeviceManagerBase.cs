/*
 * Reads newline-terminated text from a serial device and passes each line on as a DataRecived
 * event, reporting port and read failures through ErrorOccured. ConnectToDevice opens the port
 * with infinite timeouts and hooks the port's DataReceived. That handler calls ProcessData to read
 * one line, and OnDataEvent forwards any non-empty result to subscribers. Subclasses may override
 * the ConnectToDevice overloads, ProcessData and Dispose; the network and cashier overloads do
 * nothing here. Connecting and reading both reset the static CardReaderManagerBase.Error, which
 * other managers share.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Media;
using System.Windows.Forms;
using BralaZa.LandeNor.Hardware.CardReaders;
using BralaZa.LandeNor.Hardware.Common;

namespace BralaZa.LandeNor.Hardware
{
    public class DeviceManagerBase : IDisposable
    {
         

        /// <summary>
        /// Created by ConnectToDevice and set to null by a successful Dispose. ReopenPort and
        /// ProcessData dereference it, so a connect must come first.
        /// </summary>
        protected SerialPort _ComPort;

        private string _ComPortName;
        public string ComPortName { get { return _ComPortName; } set { _ComPortName = value; } }

        /// <summary>
        /// Holds the last line as ReadLine returned it, before ProcessData trims trailing CR/LF
        /// from its own copy.
        /// </summary>
        public string DataString { get; set; }

        // событие считывания данных с физического устройства
        public event DataReciveEventHandler DataRecived;
        // Событие ошибки. Нет соединения, таймаут и т д
        public event ErrorHandler ErrorOccured;

        // количество обработчиков в коллекции делегатов
        public int Count
        {
            // Zero when nothing is subscribed, otherwise the number of attached handlers.
            get { return DataRecived?.GetInvocationList().Length ?? 0; }
        }

        /// <summary>
        /// Raises DataRecived as if a line had been read, without touching the port. Unlike
        /// OnDataEvent, it does not skip empty or null strings.
        /// </summary>
        public void EmulateDataRecived(string reciveData)
        {
            if (DataRecived != null)
            {
                var data = new DataRecivedEventArgs {Data = reciveData};
                this.DataRecived(this, data);    // call event
            }
        }

        public virtual void ConnectToDevice(string ComPortName)
        {
            HardwareLog.Logger.Info("Device manadger. Connect to port. Port name: " + ComPortName);
            CardReaderManagerBase.Error = string.Empty;
            _ComPortName = ComPortName;
            _ComPort = new SerialPort(ComPortName);
            
            if (_ComPort != null)
            {
                HardwareLog.Logger.Info("Device manager. Opening the port");
                try
                {
                    // With SerialPort.InfiniteTimeout, ReadLine in ProcessData blocks until a
                    // newline arrives.
                    _ComPort.ReadTimeout = SerialPort.InfiniteTimeout;
                    _ComPort.WriteTimeout = SerialPort.InfiniteTimeout;
                    _ComPort.Open();

                    HardwareLog.Logger.Info("Device manager. Port open");
                    HardwareLog.Logger.Info("Device manager. Subscribe to the events of the port");
                    // The handler is attached only after Open succeeds, so a failed open leaves no
                    // handler from this method.
                    _ComPort.DataReceived += _ComPort_DataReceived;

                    HardwareLog.Logger.Info("Device manager. Have subscribed to the events of the port");
                }
                catch (Exception ex)
                {
                    HardwareLog.Logger.Info("Device manager. Could not connect to device.! Error: {0}. Trace:{1}", ex.Message, ex.StackTrace);
                    HardwareLog.Logger.Info("Device manager. Try re-opening the port");
                    // The first failure is not rethrown here. ReopenPort tries once more, and if
                    // that fails it raises ErrorOccured and throws.
                    ReopenPort();
                }
            }
        }

        //Метод подключения к прибору через сетевой сокет
        public virtual void ConnectToDevice(string ipAddress, int port)
        {
        }

        protected void ReopenPort()
        {
            try
            {
                HardwareLog.Logger.Info("Device manager. Reopen port. Try to close the port");
                // The port is closed first so that Open can run again on the same SerialPort
                // object.
                _ComPort.Close();

                HardwareLog.Logger.Info("Device manager. Reopen port. Try to re-open the port");
                _ComPort.Open();
                
                HardwareLog.Logger.Info("Device manager. Reopen port. Port open");
                HardwareLog.Logger.Info("Device manager. Reopen port. Subscribe to the events of the port.");
                
                _ComPort.DataReceived += _ComPort_DataReceived;
                
                HardwareLog.Logger.Info("Device manager. Reopen port. Have subscribed to the events of the port");
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Info("Device manager. Reopen port. Could not connect to device.! Error: {0}. Trace:{1}", ex.Message, ex.StackTrace);

                // Subscribers are told of the error before the exception reaches the caller of
                // ConnectToDevice.
                OnErrorOccured();

                throw ex;
            }
        }

        public virtual void ConnectToDevice(string cashier, string password, string portName, int index)
        {
        }

        /// <summary>
        /// Runs on the thread SerialPort uses for its events, so DataRecived and ErrorOccured
        /// handlers are invoked there as well.
        /// </summary>
        protected void _ComPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            HardwareLog.Logger.Info("Device manager. Received data");

            try
            {
                var data = ProcessData();
                HardwareLog.Logger.Info("Device manager. Data processed");
                HardwareLog.Logger.Info("Device manager. Send event about data received");

                // ProcessData returns an empty string after a read error, so a failure produces no
                // data event.
                if (!string.IsNullOrEmpty(data))
                {
                    OnDataEvent(data);
                }

                HardwareLog.Logger.Info("Device manager. The event was sent out");
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Error("Device manager. Error data received!" + ex.Message);
                OnErrorOccured();
            }
        }

        public void OnDataEvent(string data, int NumberLock = 0, bool? IsClose = null, bool? BatteryLevel = null)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Taken once, so a handler removed on another thread meanwhile cannot leave it null.
                var dataRecived = DataRecived;
                if (dataRecived != null)
                {
                    // The lock fields are passed on only when all three are given. For example,
                    // NumberLock 3, IsClose true and BatteryLevel false yield the full arguments,
                    // while NumberLock 0 or any null sends Data alone.
                    if (NumberLock != 0 && IsClose != null && BatteryLevel != null)
                    {
                        dataRecived(this, new DataRecivedEventArgs { Data = data, NumberLock = NumberLock, IsClose = IsClose, BatteryLevel = BatteryLevel });
                    }
                    else
                    {
                        dataRecived(this, new DataRecivedEventArgs { Data = data });
                    }
                }
            }
        }

        public void OnErrorOccured()
        {
            if (ErrorOccured != null)
            {
                // The arguments carry no details, so handlers learn only that something failed;
                // the cause is in the log.
                ErrorOccured(this, new ErrorDataEventArgs());
            }
        }

        public virtual string ProcessData()
        {
            HardwareLog.Logger.Info("Device manager. Data process");
            CardReaderManagerBase.Error = string.Empty;
            string retVal;
            try
            {
                HardwareLog.Logger.Info("Device manager. Read data from port");
                // ReadLine blocks until the port's NewLine arrives. With the default "\n", a line
                // "12345\r\n" comes back as "12345\r", and the trim below leaves "12345".
                retVal = DataString = _ComPort.ReadLine();
                retVal = retVal.TrimEnd('\r', '\n');
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Info("Device manager. Error process data! " + ex.Message);
                OnErrorOccured();
                // The error is not thrown after subscribers are notified; the empty result is what
                // tells the caller that nothing was read.
                return string.Empty;
            }
            return retVal;
        }

        #region Члены IDisposable

        public virtual void Dispose()
        {
            HardwareLog.Logger.Info("Device manager. Release the port");
            if (_ComPort != null)
            {
                try
                {
                    _ComPort.Close();
                    // Cleared only after Close succeeds. If Close throws, the field keeps the port
                    // and the error is only logged.
                    _ComPort = null;
                }
                catch (Exception ex)
                {
                    HardwareLog.Logger.Info("Device manager. Error close the port " + ex.Message);
                    return;
                }
            }
        }

        #endregion
    }
}
