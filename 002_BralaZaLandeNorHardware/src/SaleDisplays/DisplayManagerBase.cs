using System;
using System.IO.Ports;
using System.Threading;

/// <summary>  
/// Базовый класс дисплея покупателя, 
/// реализует базовый функционал для управления  
/// дисплеем покупателя
/// </summary>  
namespace BralaZa.LandeNor.Hardware.SaleDisplays
{
    /// <summary>
    /// Keeps track of when a message was last shown so a background thread can blank the display
    /// and restore the greeting after the idle time.
    /// </summary>
    public class DisplayManagerBase : DeviceManagerBase, IDisposable
    {
        public static string Error { get; set; }

        public enum CursorPosition
        {
            TopLeftCorner,
            TopRightCorner,
            LowerLeftCorner,
            LowerRightCorner,
            TopMiddle,
            LowerMiddle
        };

        int _FreqCLS;
        DateTime _LastCLSTime;
        Thread _CLSThread;
        /// <summary>
        /// Set by callers to hold the automatic clear, for example while a message must stay
        /// visible.
        /// </summary>
        public bool IsNeedPauseCLS;
        bool _IsNeedCLS;
        bool _IsCLSThreadStop;

        public DisplayManagerBase(string portName)
        {
            HardwareLog.Logger.Info("Дисплей покупателя База. Конструктор.");
            HardwareLog.Logger.Info("Дисплей покупателя База. Конструктор. COM-порт: " + portName);
            ComPortName = portName;
            ConnectToDevice(ComPortName);
        }

        public DisplayManagerBase()
        {
        }

        /// <summary>  
        /// Функция для запуска потока циклической очистки дисплея
        /// Если частота очистки больше 0
        /// </summary>  
        public void StartCLS(int freqCLS)
        {
            _FreqCLS = freqCLS;
            if (_CLSThread == null || !_CLSThread.IsAlive)
            {
                _CLSThread = new Thread(new ThreadStart(StartCLSThread));
                _IsCLSThreadStop = false;
                // Calling Start on a thread that has already run throws, so the thread is only
                // recreated and started once the previous one has finished; a running one keeps
                // going with the new frequency.
                _CLSThread.IsBackground = true;
                _CLSThread.Start();
            }
        }

        public void StopCLS()
        {
            if (_CLSThread != null && _CLSThread.IsAlive)
            {
                _IsCLSThreadStop = true;
                _CLSThread.Abort();
            }
        }

        void StartCLSThread()
        {
            while (!_IsCLSThreadStop)
            {
                if (!IsNeedPauseCLS && _IsNeedCLS)
                {
                    // Checked every 5 seconds, so a clear can come up to 5 seconds after the idle
                    // time; with freqCLS 30 it comes between 30 and 35 seconds.
                    if ((DateTime.Now - _LastCLSTime).TotalSeconds >= _FreqCLS)
                    {
                        DateTime clearedMessageTime = _LastCLSTime;
                        try
                        {
                            CLS();
                            ShowGreeting();
                            // Reset only after a clear, so a single message causes a single clear
                            // and greeting; a failed clear is tried again on the next check, and a
                            // message shown meanwhile keeps its own clear.
                            if (_LastCLSTime == clearedMessageTime)
                                _IsNeedCLS = false;
                        }
                        catch (Exception ex)
                        {
                            HardwareLog.Logger.Error("Дисплей покупателя База. Ошибка очистки дисплея! " + ex.Message);
                            Error = ex.Message;
                        }
                    }
                }
                Thread.Sleep(5000);
            }
        }

        /// <summary>  
        /// Методы для работы с дисплеем
        /// </summary>  
        /// 
        public virtual void CLS()
        {
        }

        public virtual void ShowGreeting()
        {

        }

        public virtual void DisplayMessage(CursorPosition position, string message)
        {
            // Subclasses must call this base method so that each new message restarts the idle
            // timer.
            _IsNeedCLS = true;
            _LastCLSTime = DateTime.Now;
        }

        public virtual void ShowReport(string reportName, int sourceObjectId)
        {

        }

        public virtual void ShowPayOverdueWarning(int visitId)
        {

        }

        public virtual void ShowAccessDenyMessage(int clientId)
        {

        }

        public virtual void SaveMessage()
        {

        }

        public virtual void ShowStoredMessage()
        {

        }

        void IDisposable.Dispose()
        {
            StopCLS();
        }
    }
}
