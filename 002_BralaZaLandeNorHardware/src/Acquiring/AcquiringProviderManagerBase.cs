using System;

namespace BralaZa.LandeNor.Hardware.Acquiring
{
    /// <summary>
    /// Contract for bank card acquiring: each call either returns true with the receipt text or
    /// throws.
    /// </summary>
    public abstract class AcquiringProviderManagerBase: IDisposable
    {
        /// <summary>
        /// Вызов покупки по кредитной карте с п;пощью Server устройства.
        /// </summary>
        /// <param name="summ">Сумма</param>
        /// <param name="check">Чек, фискализбрана  в память кассового аппарата, ошибка фискализации, банковский терминал передал данные по кредитной карте.</param>
        /// <returns>TRUE - успешно</returns>
        public abstract bool PayWithChipCard(decimal summ, out string check);

        /// <summary>
        /// Вызов возвpата по банковскои карте с помощью Server устройства.
        /// </summary>
        /// <param name="summ">Сумма</param>
        /// <param name="check">Чек, фискализбрана  в память кассового аппарата, ошибка фискализации, банковский терминал передал данные по кредитной карте.</param>
        /// <returns>TRUE - успешно</returns>
        public abstract bool BuyReturn(decimal summ, out string check);

        /// <summary>
        ///     Закрытие дня в терминалах
        /// </summary>
        /// <param name="check">Чек</param>
        public abstract bool CloseDay(out string check);

        public abstract void Dispose();
    }
}
