using System;

namespace BralaZa.LandeNor.Hardware.CardReaders
{
    /// <summary>
    /// Класс для работы с ридером (PROX MF_RW_USB)
    /// </summary>
    public class PROX_MF_RW__USB_ReaderManager : CardReaderManagerBase
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public PROX_MF_RW__USB_ReaderManager(string comPortName) : base(comPortName)
        {
        }

        /// <summary>
        /// Обработка полученных данных с порта
        /// </summary>
        /// <returns>Номер карты</returns>
        public override string ProcessData()
        {
            try
            {
                var buff = _ComPort.ReadLine();
                HardwareLog.Logger.Info(string.Format("Считыватель карт PROX MF_RW_USB. Данные с порта: {0}", buff));
                // Drops the first character and, after trimming, two characters that sit before
                // the last character, then reverses the hex byte pairs.
                var tempRes = buff.Remove(0, 1);
                tempRes = tempRes.Remove(tempRes.Length - 3, 2).TrimEnd();
                var resNumber = "";
                for (int i = tempRes.Length - 2; i >= 0; i -= 2)
                {
                    // Each byte is appended in decimal as three digits. Example: "0A01" gives "001"
                    // then "010", producing "001010", so different byte values never produce the
                    // same string.
                    resNumber += Convert.ToInt32(tempRes.Substring(i, 2), 16).ToString("D3");
                }
                HardwareLog.Logger.Info(string.Format("Считыватель карт PROX MF_RW_USB. Данные с порта: {0}. После преобразования: {1}", buff, resNumber));
                return resNumber;
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Error(ex, "Считыватель карт PROX MF_RW_USB. Ошибка обработки данных!");
                CardReaderManagerBase.Error = string.Format("Считыватель карт PROX MF_RW_USB. Ошибка обработки данных! {0}", ex.Message);
                // On failure returns an empty string and sets Error instead of throwing.
                return string.Empty;
            }
        }

        private int ConvertCardNumber(string firstPart, string secondPart)
        {
            var part1 = int.Parse(firstPart);
            var part2 = int.Parse(secondPart);

            return (65536 * part1) + part2;
        }
    }
}
