/*
 * Serves as the shared base for card reader managers: the constructor stores the port and calls
 * the overridable ConnectToDevice, catching any failure so construction never throws and reporting
 * it through the static Error, which every reader instance shares.
 */
using System;

namespace BralaZa.LandeNor.Hardware.CardReaders
{
    /// <summary>
    /// Описание общего устройства - для считывания карт (скидочных или ID сотрудников)
    /// </summary>
    public class CardReaderManagerBase : DeviceManagerBase
    {
        public static string Error { get; set; }

        public CardReaderManagerBase(string comPortName)
        {
            Error = string.Empty;
            HardwareLog.Logger.Info("Card reader base constructor");
            HardwareLog.Logger.Info("Card reader base constructor. COM-port name: " + comPortName);
            ComPortName = comPortName;
            try
            {
                // ConnectToDevice is virtual, so a subclass override runs here, before that
                // subclass's own constructor body.
                ConnectToDevice(ComPortName);
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Error(ex, "Error of connect card reader");
                Error = "Error of connect card reader" + ex.Message;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
