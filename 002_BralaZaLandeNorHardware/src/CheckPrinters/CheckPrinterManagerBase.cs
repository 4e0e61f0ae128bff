using System.Collections.Generic;
using BralaZa.LandeNor.Hardware.Common;

namespace BralaZa.LandeNor.Hardware.CheckPrinters
{
    /// <summary>
    /// Описание общего устройства - для печати чека
    /// </summary>
    public class CheckPrinterManagerBase : DeviceManagerBase
    {

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="comPortName"></param>
        protected CheckPrinterManagerBase(string comPortName)
        {
            HardwareLog.Logger.Info("Принтер чеков База. Конструктор.");
            HardwareLog.Logger.Info("Принтер чеков База. Конструктор. COM-порт: " + comPortName);
            // ComPortName must be set before ConnectToDevice, which is called virtually from this
            // constructor, so derived fields and constructors have not run yet.
            ComPortName = comPortName;
            ConnectToDevice(ComPortName);
        }

        /// <summary>
        /// Печать чека
        /// </summary>
        public virtual void PrintCheck(string header, List<CheckRow> saleItems, decimal summ, string barCode)
        {
        }
    }
}
