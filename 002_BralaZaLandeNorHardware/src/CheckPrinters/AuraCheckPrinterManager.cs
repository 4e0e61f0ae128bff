/*
 * Drives a receipt printer through the OPOS POS printer control, opened under the logical name "PP
 * Demo". Construction passes an empty port to the base, whose constructor calls ConnectToDevice;
 * because field initializers run before base constructors, _Printer already exists at that point.
 * ConnectToDevice opens, claims and enables the device. PrintCheck writes a receipt from the
 * header, rows, total and barcode and then cuts it, and Dispose releases and closes the device.
 * PrintCheck prints only when DeviceEnabled is true, which ConnectToDevice sets.
 */
using System;
using System.Collections.Generic;
using BralaZa.LandeNor.Hardware.Common;

namespace BralaZa.LandeNor.Hardware.CheckPrinters
{
    public class AuraCheckPrinterManager : CheckPrinterManagerBase
    {
        /// <summary>
        /// Принтер
        /// </summary>
        private OposPOSPrinter_1_8_Lib.OPOSPOSPrinter _Printer = new OposPOSPrinter_1_8_Lib.OPOSPOSPrinter();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="comPortName"></param>
        public AuraCheckPrinterManager(string comPortName) : base("")
        {
        }

        /// <summary>
        /// Подключение к принтеру
        /// </summary>
        public override void ConnectToDevice(string ComPortName)
        {
            HardwareLog.Logger.Info("Принтер чеков Aura. ConnectToDevice. Подключение к устройству.");
            HardwareLog.Logger.Info("Принтер чеков Aura. ConnectToDevice. Открываем соединения.");
            // Open, ClaimDevice and enabling run in the order OPOS requires. Nonzero result codes
            // are only logged and the method carries on, so a failed open still reaches
            // ClaimDevice.
            int ResOpen = _Printer.Open("PP Demo");
            if (ResOpen != 0)
                HardwareLog.Logger.Info(ResOpen.ToString());


            //--- Интересно захватываем ресурс в другом случае вылетает ошибка
            HardwareLog.Logger.Info("Принтер чеков Aura. ConnectToDevice. Захватываем устройство.");
            // Waits up to 5000 ms for exclusive access to the device.
            ResOpen = _Printer.ClaimDevice(5000);
            if (ResOpen != 0)
                HardwareLog.Logger.Info(ResOpen.ToString());

            //--- Включаем устройство
            HardwareLog.Logger.Info("Принтер чеков Aura. ConnectToDevice. Включаем устройство.");
            _Printer.DeviceEnabled = true;
            HardwareLog.Logger.Info("Принтер чеков Aura. ConnectToDevice. Подключение к устройству завершено.");
        }

        /// <summary>
        /// Печать чека
        /// </summary>
        /// <param name="header"></param>
        /// <param name="saleItems"></param>
        /// <param name="summ"></param>
        /// <param name="barCode"></param>
        public override void PrintCheck(string header, List<CheckRow> saleItems, decimal summ, string barCode)
        {
            HardwareLog.Logger.Info("Принтер чеков Aura. PrintCheck. Печать чека.");

            // A disabled printer turns the call into a logged no-op rather than an error, so the
            // caller cannot tell from the return that nothing printed.
            if (!_Printer.DeviceEnabled)
            {
                HardwareLog.Logger.Info("Принтер чеков Aura. PrintCheck. Принтер не включен.");
                return;
            }

            try
            {
                _Printer.PrintNormal(2, header + Environment.NewLine);
                _Printer.PrintNormal(2, "______________________________" + Environment.NewLine);
                // Each row prints its name on its own line, then quantity with two decimals, unit
                // and price in the current culture's currency format on the next line. For Qty 1.5
                // and unit "kg", that line starts "1.50kg    " (decimal separator per culture),
                // with no space between number and unit.
                foreach (CheckRow item in saleItems)
                {
                    string strTemp = string.Format("{0}   " + Environment.NewLine, item.GoodsName);
                    _Printer.PrintNormal(2, strTemp);
                    strTemp = string.Format("{0:f}", item.Qty);
                    _Printer.PrintNormal(2, strTemp);
                    strTemp = string.Format("{0}    ", item.CountUnit);
                    _Printer.PrintNormal(2, strTemp);
                    strTemp = string.Format("{0:C}   " + Environment.NewLine, item.Price);
                    _Printer.PrintNormal(2, strTemp);
                }
                _Printer.PrintNormal(2, "______________________________" + Environment.NewLine);
                _Printer.PrintNormal(2, string.Format("ИТОГО:   {0:C}" + Environment.NewLine, summ));

                // The barcode is printed with the fixed OPOS symbology, size and alignment values
                // given here, its text below it (PTR_BC_TEXT_BELOW).
                _Printer.PrintBarCode(2, barCode, 110, 600, 400, -2, -13);

                // The cut is the last step, so an exception from any print call above leaves the
                // receipt uncut.
                _Printer.CutPaper(95);
            }
            catch (Exception ex)
            {
                // Failures are rethrown, so the completion log line below is written only after a
                // fully printed receipt.
                throw ex;
            }

            HardwareLog.Logger.Info("Принтер чеков Aura. PrintCheck. Печать чека завершена.");
        }

        public override void Dispose()
        {
            // The device is released before it is closed, the reverse of the open-then-claim order
            // in ConnectToDevice.
            base.Dispose();
            _Printer.ReleaseDevice();
            _Printer.Close();
        }
    }
}
