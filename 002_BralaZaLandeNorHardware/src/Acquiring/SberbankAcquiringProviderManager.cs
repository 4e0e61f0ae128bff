/*
 * Runs card payments, refunds and the bank's day closing through a new SBRFSRV.Server object on
 * each call. The amount is set as a parameter, a numbered function is run with NFun, and on result
 * code 0 the bank receipt is read back from the "Cheque" parameter. Any other code ends in an
 * ArgumentException that carries that code, so callers get either true or an exception. Clear is
 * called on the server on both paths before leaving.
 */
using System;

namespace BralaZa.LandeNor.Hardware.Acquiring
{
    public class SberbankAcquiringProviderManager: AcquiringProviderManagerBase
    {
        /// <summary>
        /// Function numbers passed to NFun; each public method runs exactly one of them.
        /// </summary>
        private const int NumberOfSaleFunction = 4000;
        private const int NumberOfCloseDayFunction = 6000;
        private const int NumberOfCardRefund = 4002;

        public override bool PayWithChipCard(decimal summ, out string check)
        {
            var server = new SBRFSRV.Server();
            
            check = string.Empty;
            // The amount is passed in hundredths of the currency unit, so 12.34 is sent as
            // 1234.00.
            server.SParam("Amount", summ*100);
            HardwareLog.Logger.Info($"Пинпад Сбербанк {nameof(PayWithChipCard)}({summ}). Вызываем функцию оплаты");
            // Zero means success; any other code skips the receipt and leads to the throw below.
            var result = server.NFun (NumberOfSaleFunction);
            if (result== 0)
            {
                HardwareLog.Logger.Info($"Пинпад Сбербанк {nameof(PayWithChipCard)}({summ}). Продажа прошла успешно, получаем чек от банка");
                check = server.GParamString("Cheque");
                server.Clear();
                return true;
            }
            server.Clear();
            server = null;
            HardwareLog.Logger.Error($"Пинпад Сбербанк {nameof(PayWithChipCard)}({summ}). Продажа не удалась, функция оплаты вернула код {result}");
            throw new ArgumentException($"Пинпад Сбербанк {nameof(PayWithChipCard)}({summ}). Продажа не удалась, функция оплаты вернула код {result}");
        }

        public override bool BuyReturn(decimal summ, out string check)
        {

            var server = new SBRFSRV.Server();

            check = string.Empty;
            server.SParam("Amount", summ * 100);
            HardwareLog.Logger.Info($"Пинпад Сбербанк {nameof(BuyReturn)}({summ}). Вызываем функцию возврата");
            var result = server.NFun(NumberOfCardRefund);
            if (result == 0)
            {
                HardwareLog.Logger.Info($"Пинпад Сбербанк {nameof(BuyReturn)}({summ}). Возврат прошел успешно, получаем чек от банка");
                check = server.GParamString("Cheque");
                server.Clear();
                return true;
            }
            server.Clear();
            server = null;
            throw new ArgumentException(
                $"Пинпад Сбербанк {nameof(BuyReturn)}({summ}). Возврат не удался, функция оплаты вернула код {result}");
        }

        public override bool CloseDay(out string check)
        {
            // Closing the day takes no amount, so no Amount parameter is set before NFun.
            check = string.Empty;
            var server = new SBRFSRV.Server();
            HardwareLog.Logger.Info($"Пинпад Сбербанк {nameof(CloseDay)}(). Вызываем закрытие банковской смены");
            var result =server.NFun(NumberOfCloseDayFunction );
            if (result == 0)
            {
                HardwareLog.Logger.Info($"Пинпад Сбербанк {nameof(CloseDay)}(). Закрытие прошло успешно, получаем чек от банка");
                check = server.GParamString("Cheque");
                // Unlike the sale and refund paths, the closing receipt is also written to the log
                // in full.
                HardwareLog.Logger.Info($"Пинпад Сбербанк {nameof(CloseDay)}(). Чек получен. {check}");
                server.Clear();
                return true;
            }
            server.Clear();
            throw new ArgumentException($"Пинпад Сбербанк {nameof(CloseDay)}(). Закрытие не удалось, функция оплаты вернула код {result} ");
        }

        public override void Dispose()
        {
            
        }
    }
}
