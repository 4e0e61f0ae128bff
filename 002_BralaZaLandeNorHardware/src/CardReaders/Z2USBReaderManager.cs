/*
 * Turns one line from the Z2 card reader's serial port into a decimal card number string.
 * ProcessData reads through the base class's _ComPort, logs the raw line and picks a parser.
 * Mifare lines carry hex bytes in brackets, and other lines carry two comma-separated decimal
 * parts that ConvertCardNumber combines. A "No Card" line or a zero result gives an empty string,
 * and any failure sets Error and rethrows.
 */
using BralaZa.LandeNor.Hardware;
using System;
using System.IO.Ports;

namespace BralaZa.LandeNor.Hardware.CardReaders
{
    public class Z2USBReaderManager : CardReaderManagerBase
    {
        public Z2USBReaderManager(string comPortName) : base(comPortName)
        {

        }
        public override string ProcessData()
        {
            try
            {
                // Error is cleared first so that a message from an earlier failed read does not
                // outlive a successful one.
                Error = string.Empty;
                var cardNumber = 0;
                var s = _ComPort.ReadLine();
                HardwareLog.Logger.Info($"Считыватель карт Z2. Данные с порта: {s}");

                if (!s.Contains("No Card"))
                {
                    HardwareLog.Logger.Info($"Обработка");
                    string str = string.Empty;
                    if (s.Contains("Mifare"))
                    {
                        int bracketIndex = s.IndexOf("[");
                        str = s.Substring(bracketIndex + 1);
                        str = str.Split(']')[0];

                        var byte1 = str.Substring(0, 2);
                        var byte2 = str.Substring(2, 2);
                        var byte3 = str.Substring(4, 2);

                        // Only the first three bytes are used, in reverse order; "[A1B2C3...]"
                        // builds "C3B2A1", which is 12825249.
                        str = $"{byte3}{byte2}{byte1}";
                        cardNumber = (int)Convert.ToUInt32(str, 16);
                    }
                    else
                    {
                        int bracketIndex = s.IndexOf("]");
                        // Skips the "]" and the one character after it before trimming.
                        str = s.Substring(bracketIndex + 2);
                        str = str.Trim();
                        var splittedCardNumber = str.Split(',');

                        var firstPart = splittedCardNumber[0];
                        var secondPart = splittedCardNumber[1];

                        cardNumber = ConvertCardNumber(firstPart, secondPart);
                    }
                }
                else
                {
                    HardwareLog.Logger.Info($"No Card - не обрабатываем");
                }

                HardwareLog.Logger.Info($"Считыватель карт Z2. Данные с порта: {s}. После преобразования: {cardNumber}");
                // Zero stands for no card read, so it maps to an empty string.
                return cardNumber == 0 ? "" : cardNumber.ToString();
            }
            catch(Exception ex)
            {
                Error = $"Ошибка обработки данных со считывателя! {ex.Message}";
                throw ex;
            }
        }

        private int ConvertCardNumber(string firstPart, string secondPart)
        {
            int firstPartAsInt = 0;
            int secondPartAsInt = 0;

            firstPartAsInt = int.Parse(firstPart);
            secondPartAsInt = int.Parse(secondPart);

            // The first part fills the high 16 bits; "12" and "345" give 12*65536+345 = 786777.
            return 65536 * firstPartAsInt + secondPartAsInt;
        }
    }
}
