/*
 * Drives an ATOL v10 fiscal register through the driver's IFptr object. It sells and returns
 * goods, including marked goods, opens and closes shifts, moves cash, prints X and Z reports and
 * non-fiscal slips, and reports connection and paper state. One IFptr instance held in fptr is
 * shared by every method. Public operations call OpenConnection, which creates or reopens it, then
 * run a private *Internal method, and end in CloseConnection, which leaves the connection open
 * until Dispose destroys it. Driver work is a series of setParam calls followed by one command,
 * and a failed command is handed to LogError, which throws SystemException. Receipts first check
 * the shift and cancel any receipt left open, and the sale and return entry points cancel the
 * receipt again when anything inside them throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Configuration;
using Atol.Drivers10.Fptr;
using BralaZa.LandeNor.Hardware.Common;
namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    /// <summary>
    /// Keeps the driver connection for the manager's whole lifetime. Dispose, reached directly or
    /// through ReleaseDevice, is the only place the connection is closed, and the next operation
    /// after it reopens the connection through OpenConnection.
    /// </summary>
    public class Atol10FiscalPrinterManager : FiscalPrinterManagerBase
    {
        /// <summary>
        /// Driver handle shared by all methods. It is null until ConnectToDevice or OpenConnection
        /// creates it, and null again after Dispose. Public operations reach it through
        /// OpenConnection, which recreates it when it is null.
        /// </summary>
        private IFptr fptr;

        /// <summary>
        /// Operation names passed to LogError as its operation argument.
        /// </summary>
        public const string CONNECT_TO_DEVICE_OPERATION = "Подключение к фискальному регистратору";
        public const string REGISTER_SALE_ITEM_OPERATION = "Регистрация позиции чека";
        public const string REGISTER_RTURN_ITEM_OPERATION = "Регистрация позиции возврата";
        public const string CANCEL_CHEQUE_OPERATION = "Отмена открытого чека";
        public const string DAY_OPENED_STATUS_OPERATION = "Проверка состояния смены";
        public const string SET_CASHIER_NAME_AND_PASSWORD_OPERATION = "Установка имени и пароля кассира";
        public const string CLOSE_DOCUMENT_OPERATION = "Закрытие документа";
        public const string CLOSE_SHIFT_OPERATION = "Закрытие кассовой смены";
        public const string X_REPORT_OPERATION = "Снятие Х-отчета";
        public const string INSERT_OPERATION = "Внесение наличных";
        public const string REMOVE_OPERATION = "Изъятие наличных";
        public const string NON_FISCAL_DOCUMENT_OPEN_OPERATION = "Открытие нефискального документа";
        public const string NON_FISCAL_DOCUMENT_CLOSE_OPERATION = "Закрытие нефискального документа";
        public const string PRINT_TEXT_OPERATION = "Печать строки текста";
        public const string PRINT_BARCODE_OPERATION = "Печать штрих-кода";

        public const string SELL_DOCUMENT_DOCUMENT_TYPE = "Чек продажи";
        public const string SELL_RETURN_DOCUMENT_TYPE = "Чек возврата продажи";
        public const string SELL_CORRECTION_DOCUMENT_TYPE = "Чек коррекции продажи";
        public const string BUY_DOCUMENT_TYPE = "Чек покупки";
        public const string BUY_RETURN_DOCUMENT_TYPE = "Чек возврата покупки";
        public const string BUY_CORRECTION_DOCUMENT_TYPE = "Чек коррекции покупки";

        /// <summary>
        /// Internal unit ids that callers pass in CheckRow.CountUnitId; GetCountUnitId translates
        /// them to driver constants.
        /// </summary>
        public const int SHT_ID = 0x01;
        public const int KG_ID = 0x02;
        public const int ML_ID = 0x03;
        public const int HR_ID = 0x04;
        public const int MIN_ID = 0x05;
        public const int TWENTY_FOUR_HOURS_ID = 0x06;
        public const int PORTION = 0x6B;
        public const int RUB_ID = 0x08;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="portName">Используется только для физических ФР подключеных к компьютеру, для
        /// сетевых ФР можно передавать пустую строку</param>
        /// <param name="cashierName"></param>
        public Atol10FiscalPrinterManager(string portName, string cashierName)
        {
            // Connecting at construction means a missing driver or a failed open surfaces from the
            // constructor, as the exception ConnectToDevice throws.
            HardwareLog.Logger.Info("Драйвер Атол v10. Создаем драйвер фискальника.");
            HardwareLog.Logger.Info("Драйвер Атол v10. Выполняем подключение к ФР. Порт: {0}", portName);
            // CashierName and CashierPassword come from the base class. The portName argument
            // reaches ConnectToDevice, which uses it only in its log line.
            ConnectToDevice(CashierName, CashierPassword, portName, 0) ;
        }

        public static string NormalizeMarkingCode(string markingCode)
        {
            if (string.IsNullOrEmpty(markingCode))
            {
                return markingCode;
            }

            return markingCode
                .Replace("\\u001d", '\u001D'.ToString())
                .Replace("\\u001D", '\u001D'.ToString());
        }

        /// <summary>
        /// Loads the marking code parameters, runs the validation cycle with the register, loads
        /// the code parameters again (the validation uses them up), then writes back the
        /// validation result that the register itself reports, followed by the processing mode.
        /// </summary>
        private void ApplyMarkingCode(CheckRow item, uint status)
        {
            // Normalizing writes the result back into item, so the later steps and the caller see
            // the code with real separators.
            item.MarkingCode = NormalizeMarkingCode(item.MarkingCode);
            fptr.setParam(65826, 256);
            fptr.setParam(65760, item.MarkingCode);
            fptr.setParam(65846, status);
            // Точно запустили проверку
            HardwareLog.Logger.Info("Запуск проверки КМ через ККТ");
            // ValidateMarkingCode runs the full begin, poll and accept cycle, and throws when the
            // register reports a validation error, so registration is never reached for a declined
            // code.
            ValidateMarkingCode(item);
            fptr.setParam(65826, 256);
            fptr.setParam(65760, item.MarkingCode);
            fptr.setParam(65846, status);
            // Берём результат ККТ
            var kktResult = fptr.getParamInt(65886);
            HardwareLog.Logger.Info($"ONLINE_VALIDATION_RESULT (ККТ) = {kktResult}");
            // Жёстко подставляем его
            fptr.setParam(65886, kktResult);
            fptr.setParam(65852, item.MarkingProcessingMode);
        }

        /// <summary>
        /// Creates the driver object when it is absent and opens it when it is closed; an already
        /// open connection is left as it is, so repeated calls reuse it. The cashier, password and
        /// index arguments are not used.
        /// </summary>
        public override void ConnectToDevice(string cashier, string password, string portName, int index)
        {
            try
            {
                HardwareLog.Logger.Info("Драйвер Атол v10. Подключение к ФР. Порт: " + portName);

                if (fptr == null)
                {
                    HardwareLog.Logger.Info("Драйвер Атол v10. Создаем экземпляр Fptr.");
                    fptr = new Fptr();
                }

                if (!fptr.isOpened())
                {
                    HardwareLog.Logger.Info("Драйвер Атол v10. Открываем постоянное соединение с ККТ.");
                    int openResult = fptr.open();
                    HardwareLog.Logger.Info($"fptr.open(): result={openResult}; " +
                                    $"error={fptr.errorCode()}; " +
                                    $"description={fptr.errorDescription()}");
                    // LogError throws, so a failed open lands in the catch below, which logs the
                    // error and rethrows it or translates it.
                    if (openResult != Constants.LIBFPTR_OK)
                    {
                        LogError(CONNECT_TO_DEVICE_OPERATION);
                    }
                }

                HardwareLog.Logger.Info("Драйвер Атол v10. Постоянное соединение с ККТ установлено.");
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Error($"Ошибка подключения к ККТ: {ex}");

                // A FileNotFoundException is reported as the ATOL 10 driver not being installed,
                // raised as ArgumentException.
                if (ex is FileNotFoundException)
                    throw new ArgumentException("Не установлен драйвер Атол 10!");

                // This matches on message text, so it fires only when the exception text, which
                // for LogError is the driver's error description, contains that phrase.
                if (ex.Message.Contains("Порт недоступен"))
                    throw new SystemException("Недоступен порт, указанный для связи с фискальным регистратором!");

                throw;
            }
        }

        /// <summary>
        /// Restores what each public operation needs: it recreates fptr after Dispose has set it to
        /// null, and reopens a connection that is closed. Unlike ConnectToDevice, it lets
        /// exceptions pass through without translating them.
        /// </summary>
        private void OpenConnection()
        {
            if (fptr == null)
            {
                HardwareLog.Logger.Info("Fptr отсутствует. Создаем новый экземпляр.");
                fptr = new Fptr();
            }

            if (!fptr.isOpened())
            {
                HardwareLog.Logger.Info("Соединение с ККТ закрыто. Восстанавливаем.");

                int openResult = fptr.open();
                HardwareLog.Logger.Info($"fptr.open(): result={openResult}; " +
                                $"error={fptr.errorCode()}; " +
                                $"description={fptr.errorDescription()}");
                if (openResult != Constants.LIBFPTR_OK)
                {
                    LogError(CONNECT_TO_DEVICE_OPERATION);
                }
            }
        }

        /// <summary>
        /// Every public operation calls this in its finally block; it returns at once, so the
        /// connection stays open between operations.
        /// </summary>
        private void CloseConnection()
        {
            // Не закрываем, драйвер работает в постоянном режиме
            return;
        }

        /// <summary>
        /// Always throws. It builds the message from the driver's last error code and description,
        /// logs it, and raises SystemException, so no call site continues past a LogError call. The
        /// operationName argument is not part of the message.
        /// </summary>
        private void LogError(string operationName)
        {
            HardwareLog.Logger.Info("Драйвер Атол v10. Логгируем ошибку операции");
            var sbErroInfo = new System.Text.StringBuilder();
            sbErroInfo.AppendLine(String.Format("Код ошибки: {0}. Описание: {1}", fptr.errorCode(), fptr.errorDescription()));

            HardwareLog.Logger.Error(sbErroInfo.ToString());
            throw new SystemException(sbErroInfo.ToString());
        }

        /// <summary>
        /// Wraps CancelDocumentInternal and discards every exception from it, including the
        /// SystemException thrown by LogError.
        /// </summary>
        private void SafeCancelDocument()
        {
            try
            {
                CancelDocumentInternal();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Base cleanup runs first. Close and destroy each have their own try, so a failing close
        /// still lets destroy run. fptr is set to null last, so the next OpenConnection builds a
        /// fresh driver object.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (fptr != null)
            {
                try
                {
                    if (fptr.isOpened())
                    {
                        HardwareLog.Logger.Info("Закрываем постоянное соединение с ККТ.");
                        fptr.close();
                    }
                }
                catch (Exception ex)
                {
                    HardwareLog.Logger.Error($"Ошибка при закрытии Fptr: {ex}");
                }

                try
                {
                    fptr.destroy();
                }
                catch (Exception ex)
                {
                    HardwareLog.Logger.Error($"Ошибка destroy Fptr: {ex}");
                }

                fptr = null;
            }
        }

        /// <summary>
        /// Opens the connection and cancels a receipt only if one is open; the errorCode argument
        /// is not used.
        /// </summary>
        public override void CancelDocument(int errorCode = 0)
        {
            try
            {
                OpenConnection();
                CancelDocumentInternal();
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Asks the register for its receipt state and cancels only when the receipt type is
        /// anything other than closed, so calling it with no open receipt does nothing. A failed
        /// cancel throws through LogError.
        /// </summary>
        private void CancelDocumentInternal()
        {
            fptr.setParam(Constants.LIBFPTR_PARAM_DATA_TYPE, Constants.LIBFPTR_DT_RECEIPT_STATE);
            fptr.queryData();

            bool isDocumentOpened = fptr.getParamInt(Constants.LIBFPTR_PARAM_RECEIPT_TYPE) != Constants.LIBFPTR_RT_CLOSED;
            if (!isDocumentOpened)
                return;

            var result = fptr.cancelReceipt();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(CANCEL_CHEQUE_OPERATION);
            }
        }

        /// <summary>
        /// Returns a status text instead of throwing: every exception, including the one for a
        /// shift open over 24 hours, comes back as its message. The cashier is logged in first with
        /// an empty password, and the shift is opened only if it is not already open.
        /// </summary>
        public override string OpenShift(string cashierName)
        {
            try
            {
                OpenConnection();
                SetCashierNameAndPassword(cashierName, "");

                if (DayOpenedInternal())
                    return "Смена уже открыта!";

                var result = fptr.openShift();
                if (result != Constants.LIBFPTR_OK)
                {
                    LogError(CONNECT_TO_DEVICE_OPERATION);
                }
                return "Смена открыта!";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Queries the shift state and maps it. State 1 returns true, state 2 throws because the
        /// shift has run past 24 hours, and any other value, such as 0, returns false. A failed
        /// query throws through LogError before the state is read.
        /// </summary>
        private bool DayOpenedInternal()
        {
            fptr.setParam(Constants.LIBFPTR_PARAM_DATA_TYPE, Constants.LIBFPTR_DT_SHIFT_STATE);

            var result = fptr.queryData();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(DAY_OPENED_STATUS_OPERATION);
            }

            uint dayStatus = fptr.getParamInt(Constants.LIBFPTR_PARAM_SHIFT_STATE);
            if (dayStatus == 1)
                return true; //Смена открыта

            if (dayStatus == 2)
                throw new SystemException("Смена открыта более 24 часов! Необходимо ее закрыть");

            return false;
        }

        /// <summary>
        /// Runs the same check as DayOpenedInternal after making sure the connection is open; state
        /// 2 still throws to the caller.
        /// </summary>
        public override bool DayOpened()
        {
            try
            {
                OpenConnection();
                return DayOpenedInternal();
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Внесение наличных
        /// </summary>
        /// <param name="summ"> Сумма </param>
        public override void InsertCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            // Deposits cash into the drawer.
            try
            {
                OpenConnection();

                // The cashier is logged in only when both the name and the password are non-empty.
                if (!string.IsNullOrEmpty(cashierPwd)
                    && !string.IsNullOrEmpty(cashierName))
                {
                    SetCashierNameAndPassword(cashierName, cashierPwd);
                }

                // The decimal amount is converted to double for the driver; for example, 1500.50m
                // becomes 1500.5.
                fptr.setParam(Constants.LIBFPTR_PARAM_SUM, (double)summ);

                var result = fptr.cashIncome();
                if (result != Constants.LIBFPTR_OK)
                {
                    LogError(INSERT_OPERATION);
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        public override void PrintArbitraryNonFiscalDocument(List<string> rows)
        {
        }

        /// <summary>
        /// The name goes to tag 1021 before operatorLogin; pwd takes no part. This method does not
        /// call OpenConnection, so fptr must already exist when it runs.
        /// </summary>
        public void SetCashierNameAndPassword(string cashierName, string pwd)
        {
            HardwareLog.Logger.Info("Драйвер Атол v10. Указываем имя кассира и пароль");
            HardwareLog.Logger.Info("Кассир:{0}", cashierName);
            fptr.setParam(1021, cashierName);
            var result = fptr.operatorLogin();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(SET_CASHIER_NAME_AND_PASSWORD_OPERATION);
            }
            HardwareLog.Logger.Info("Драйвер Атол v10. Имя кассира и пароль установленны");
        }

        /// <summary>
        /// Connects once and prints the sale receipt. If anything inside throws, it cancels the
        /// open receipt and rethrows the original exception; an error during that cancel is
        /// swallowed so it cannot replace the first one.
        /// </summary>
        public override void PrintFiscalDocument(FiscalCheck check)
        {
            try
            {
                OpenConnection();  // один раз

                try
                {
                    PrintFiscalDocumentInternal(check);
                }
                catch
                {
                    // ВАЖНО: только отмена, БЕЗ повторного открытия
                    try { CancelDocumentInternal(); } catch { }
                    throw;
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        public override void SetCashierName(string cashierName)
        {
            SetCashierNameAndPassword(cashierName, "");
        }

        /// <summary>
        /// The password argument is ignored; the login uses the receipt's own CashierName.
        /// </summary>
        public override void PrintFiscalDocument(FiscalCheck check, int password)
        {
            PrintFiscalDocument(check);
        }

        /// <summary>
        /// Closes and destroys the driver through Dispose; a later operation recreates it via
        /// OpenConnection.
        /// </summary>
        public override void ReleaseDevice()
        {
            Dispose();
        }

        /// <summary>
        /// Device listing, header and footer text, departments and arts cannot be set through this
        /// manager; each of these overrides throws NotSupportedException.
        /// </summary>
        public override List<string> GetDeviceList()
        {
            throw new NotSupportedException();
        }

        public override void SetCheckHeader(List<string> headerLines, bool printBorder)
        {
            throw new NotSupportedException();
        }

        public override void SetCheckFooter(List<string> footerLines)
        {
            throw new NotSupportedException();
        }

        public override void SetDepartaments(List<Departament> deps)
        {
            throw new NotSupportedException();
        }

        public override void SetArts(List<Art> arts, int DepNum)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Проверяет закрытие документа
        /// </summary>
        private void CheckDocumentClosed()
        {
            // Reads the flag from the driver's last answer; a false value throws through LogError.
            var isDocumentClosed = fptr.getParamBool(65644);
            if (!isDocumentClosed)
            {
                LogError(CLOSE_DOCUMENT_OPERATION);
                return;
            }
        }

        /// <summary>
        /// Registers a marked item that carries industry details. It builds tag 1260 from tags 1262
        /// to 1265, runs the register's marking check, then sets the item fields and sends the
        /// registration with the tag attached. An empty marking code throws through LogError before
        /// any tag is set.
        /// </summary>
        private void RegisterSaleItemWithAllowMode(CheckRow item)
        {
            HardwareLog.Logger.Info("Драйвер Атол v10. Регистрация позиции продажи с поддержкой разрешительного режима");
            if (string.IsNullOrEmpty(item.MarkingCode))
            {
                LogError("Не указан код маркировки! Регистрация позиции в разрешительном режиме невозможна!");
            }

            HardwareLog.Logger.Info("Драйвер Атол v10. Формирование составного тега 1260");
            // Tags 1262 to 1264 are fixed values; only 1265 comes from the item's IndustryInfo.
            // utilFormTlv packs the four tags, and the bytes read back from 65624 are held in tag
            // until just before registration.
            fptr.setParam(1262, "030");
            fptr.setParam(1263, "21.11.2023");
            fptr.setParam(1264, "1944");
            fptr.setParam(1265, item.IndustryInfo);
            //формируем составной тег 
            fptr.utilFormTlv();
            //Получаем составной тег
            byte[] tag = fptr.getParamByteArray(65624);

            //Параметры регистрации 
            uint status = 1; // 1 для продажи, 3 для возврата продажи
            // The normalized code is stored back on the item before it is logged and sent, with
            // status 1 as parameter 65846.
            item.MarkingCode = NormalizeMarkingCode(item.MarkingCode);
            HardwareLog.Logger.Info("Драйвер Атол v10. Работа с кодом маркировки: " + item.MarkingCode);
            fptr.setParam(65826, 256);//тип кода 
            fptr.setParam(65760, item.MarkingCode);//код номенклатуры 
            fptr.setParam(65846, status);//режим проверки

            // Both branches run the register's own validation. They differ only in what goes into
            // 65886. This branch sends the caller's OnlineValidationResult with its
            // MarkingProcessingMode. The else branch sends the register's own reading, and there
            // 65852 keeps the 0 that ValidateMarkingCode set.
            if (item.IsMarkingCheckedByPmsr)
            {
                HardwareLog.Logger.Info("Проверка КМ через ККТ включена.");
                HardwareLog.Logger.Info("КМ проверен ПМСР. Дополнительно выполняем проверку через ККТ.");
                ValidateMarkingCode(item);
                fptr.setParam(65886, item.OnlineValidationResult);
                fptr.setParam(65852, item.MarkingProcessingMode);
            }
            else
            {
                HardwareLog.Logger.Info("Fallback: проверка КМ через ККТ.");
                ValidateMarkingCode(item);

                uint kktResult = fptr.getParamInt(65886);
                fptr.setParam(65886, kktResult);
            }
            // The validation uses up the code parameters, so they are set again for the registration.
            fptr.setParam(65826, 256);
            fptr.setParam(65760, item.MarkingCode);
            fptr.setParam(65846, status);

            HardwareLog.Logger.Info("Драйвер Атол v10. Регистрация позиции");
            fptr.setParam(Constants.LIBFPTR_PARAM_COMMODITY_NAME, item.GoodsName);
            // PriceWithDiscount is sent first and is replaced further down when DiscountValue is
            // non-zero.
            fptr.setParam(Constants.LIBFPTR_PARAM_PRICE, (double)item.PriceWithDiscount);
            fptr.setParam(Constants.LIBFPTR_PARAM_QUANTITY, item.Qty);
            fptr.setParam(Constants.LIBFPTR_PARAM_MEASUREMENT_UNIT, GetCountUnitId(item.CountUnitId));
            fptr.setParam(Constants.LIBFPTR_PARAM_TAX_TYPE, item.TaxNumber);

            // A PaymentItemSign of 0 leaves tag 1212 unset.
            if (item.PaymentItemSign != 0)
            {
                fptr.setParam(1212, item.PaymentItemSign);
            }
            // Tag 1214 is set in the order prepay, credit, partial payment, credit payment, so
            // when several flags are true, the value from the later call is the one set last. For
            // example, IsPrepay together with IsPartialPayment ends at 5.
            if (item.IsPrepay)
            {
                fptr.setParam(1214, 3);
            }
            if (item.IsCredit)
            {
                fptr.setParam(1214, 6);
            }
            if (item.IsPartialPayment)
            {
                fptr.setParam(1214, 5);
            }

            // A credit payment also sets the tax type to 6, replacing item.TaxNumber.
            if (item.IsCreditPayment)
            {
                fptr.setParam(1214, 7);
                fptr.setParam(Constants.LIBFPTR_PARAM_TAX_TYPE, 6); //БС
            }

            // With a discount, the price becomes the discounted line sum divided by the quantity.
            // For example, Price 100, Qty 2 and DiscountValue 20 give a sum of 180 for 65634 and a
            // price of 90. A quantity of 0 makes this double division yield infinity or NaN rather
            // than throw.
            if (item.DiscountValue != 0)
            {
                fptr.setParam(65562, (double)item.DiscountValue);
                double sum = (double)item.Price * item.Qty - (double)item.DiscountValue;
                fptr.setParam(65634, sum);
                fptr.setParam(Constants.LIBFPTR_PARAM_PRICE, sum / item.Qty);
            }
            HardwareLog.Logger.Info("Драйвер Атол v10. Передача тега 1260");
            // The TLV bytes captured earlier are attached only now, after all item fields are in
            // place, and registration sends everything together.
            fptr.setParam(1260, tag);
            var result = fptr.registration();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(REGISTER_SALE_ITEM_OPERATION);
            }
        }

        /// <summary>
        /// Runs one validation cycle for the code parameters the caller has already set. It adds
        /// the quantity and unit, starts validation, and polls every 50 ms until the ready flag is
        /// set. It then accepts the code or, on a non-zero validation error, declines it and throws
        /// an Exception carrying the register's description. 65871 is set to true at the start and
        /// back to false before the decline throw and after acceptance.
        /// </summary>
        private void ValidateMarkingCode(CheckRow item)
        {
            fptr.setParam(65852, 0);
            fptr.setParam(65871, true); // ПРИНУДИТЕЛЬНО
            fptr.setParam(65845, true); // КОНТРОЛЬ ПРОВЕРКИ КМ ОТ 42.6.2 до 42.6.4 
            HardwareLog.Logger.Info("Эксперимент: MARKING_NOT_SEND_TO_SERVER=true");
            fptr.setParam(Constants.LIBFPTR_PARAM_QUANTITY, item.Qty);
            fptr.setParam(Constants.LIBFPTR_PARAM_MEASUREMENT_UNIT, GetCountUnitId(item.CountUnitId));

            var result = fptr.beginMarkingCodeValidation();
            if (result != Constants.LIBFPTR_OK)
                LogError("Проверка КМ");

            // The loop ends only when the ready flag turns true or a status request fails, which
            // throws through LogError.
            while (true)
            {
                result = fptr.getMarkingCodeValidationStatus();
                if (result != Constants.LIBFPTR_OK)
                    LogError("Получение результата проверки КМ");

                bool ready = fptr.getParamBool(
                    Constants.LIBFPTR_PARAM_MARKING_CODE_VALIDATION_READY);

                if (ready)
                    break;

                Thread.Sleep(50);
            }

            // These values are read for the log. Only validationError and description decide the
            // outcome here, and callers read 65886 again afterwards.
            bool requestSent = fptr.getParamBool(65878); // ОТПРАВКА ЗАПРОСА ПМСР
            uint kktResult = fptr.getParamInt(65886); // ККТ
            uint validationError = fptr.getParamInt(65849); // Код ошибки
            string description = fptr.getParamString(65887); // Описание ошибки
            HardwareLog.Logger.Info($"ККТ: RequestSent={requestSent}, ValidationResult={kktResult}, " + $"ValidationError={validationError}, Description={description}");

            if (validationError != 0)
            {
                // ПМСР дал ошибку, нужно отменить проверку
                fptr.declineMarkingCode();
                fptr.setParam(65871, false);
                throw new Exception(description);
            }

            // The acceptMarkingCode result is compared with 0; any other result throws through
            // LogError.
            if (fptr.acceptMarkingCode() != 0)
                LogError("Подтверждение проверки КМ");

            fptr.setParam(65871, false);
            HardwareLog.Logger.Info($"ККТ вернула ONLINE_VALIDATION_RESULT={kktResult}");
        }

        /// <summary>
        /// Chooses the path for each item. A non-empty IndustryInfo goes to the permissive-mode
        /// registration, which also requires a marking code. Otherwise, a marking code that is
        /// present is validated through ApplyMarkingCode with status 1, and an unmarked item is
        /// registered without marking parameters.
        /// </summary>
        private void RegisterSaleItem(CheckRow item)
        {
            HardwareLog.Logger.Info("Драйвер Атол v10. Регистрация позиции продажи");
            if (!string.IsNullOrEmpty(item.IndustryInfo))
            {
                RegisterSaleItemWithAllowMode(item);
                return;
            }

            if (!string.IsNullOrEmpty(item.MarkingCode))
            {
                ApplyMarkingCode(item, 1);
            }

            // The item fields, the 1212 and 1214 payment tags and the discount recalculation below
            // follow the same rules as RegisterSaleItemWithAllowMode, without tag 1260.
            fptr.setParam(Constants.LIBFPTR_PARAM_COMMODITY_NAME, item.GoodsName);
            fptr.setParam(Constants.LIBFPTR_PARAM_PRICE, (double)item.PriceWithDiscount);
            fptr.setParam(Constants.LIBFPTR_PARAM_QUANTITY, item.Qty);
            fptr.setParam(Constants.LIBFPTR_PARAM_MEASUREMENT_UNIT, GetCountUnitId(item.CountUnitId));
            fptr.setParam(Constants.LIBFPTR_PARAM_TAX_TYPE, item.TaxNumber);

            if (item.PaymentItemSign != 0)
            {
                fptr.setParam(1212, item.PaymentItemSign);
            }
            if (item.IsPrepay)
            {
                fptr.setParam(1214, 3);
            }
            if (item.IsCredit)
            {
                fptr.setParam(1214, 6);
            }
            if (item.IsPartialPayment)
            {
                fptr.setParam(1214, 5);
            }

            if (item.IsCreditPayment)
            {
                fptr.setParam(1214, 7);
                fptr.setParam(Constants.LIBFPTR_PARAM_TAX_TYPE, 6); //БС
            }

            if (item.DiscountValue != 0)
            {
                fptr.setParam(65562, (double)item.DiscountValue);
                double sum = (double)item.Price * item.Qty - (double)item.DiscountValue;
                fptr.setParam(65634, sum);
                fptr.setParam(Constants.LIBFPTR_PARAM_PRICE, sum / item.Qty);
            }

            var result = fptr.registration();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(REGISTER_SALE_ITEM_OPERATION);
            }
        }

        /// <summary>
        /// Maps the internal unit ids 1 to 6 to the driver's unit constants. Any other value, such
        /// as PORTION (0x6B) or RUB_ID (8), returns 255.
        /// </summary>
        private int GetCountUnitId(int internalId)
        {
            switch (internalId)
            {
                case SHT_ID:
                    return Constants.LIBFPTR_IU_PIECE;
                case KG_ID:
                    return Constants.LIBFPTR_IU_KILOGRAM;
                case ML_ID:
                    return Constants.LIBFPTR_IU_MILLILITER;
                case HR_ID:
                    return Constants.LIBFPTR_IU_HOUR;
                case MIN_ID:
                    return Constants.LIBFPTR_IU_MINUTE;
                case TWENTY_FOUR_HOURS_ID:
                    return Constants.LIBFPTR_IU_DAY;
                default:
                    return 255;
            }
        }

        /// <summary>
        /// Prints a FiscalCheck as a slip with no fiscal data: each row's GoodsName, then its
        /// FreeField when present, then the barcode when BarCode is non-zero. Word wrapping is set
        /// after the document opens and before the text lines are printed.
        /// </summary>
        private void PrintNonFiscalDocumentInternal(FiscalCheck check)
        {
            var result = fptr.beginNonfiscalDocument();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(NON_FISCAL_DOCUMENT_OPEN_OPERATION);
            }

            fptr.setParam(Constants.LIBFPTR_PARAM_TEXT_WRAP, Constants.LIBFPTR_TW_WORDS);

            foreach (var row in check.CheckRows)
            {
                PrintText(row.GoodsName);

                if (!string.IsNullOrEmpty(row.FreeField))
                    PrintText(row.FreeField);
            }

            // A BarCode of 0 prints no barcode; any other number is printed as its decimal text.
            if (check.BarCode != 0)
            {
                PrintBarcode(check.BarCode.ToString());
            }
            // 65721 is set to true right before closing, just as in the bank slip path.
            fptr.setParam(65721, true);
            var closeResult = fptr.endNonfiscalDocument();
            if (closeResult != Constants.LIBFPTR_OK)
            {
                LogError(NON_FISCAL_DOCUMENT_CLOSE_OPERATION);
            }
        }

        public override void PrintNonFiscalDocument(FiscalCheck check)
        {
            try
            {
                OpenConnection();
                PrintNonFiscalDocumentInternal(check);
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// isQR is true when the IsQRBarcodeType setting parses as true and selects QR; a missing
        /// or unparsable setting leaves it false and prints Code128.
        /// </summary>
        private void PrintBarcode(string barCode)
        {
            // The barcode text is set before the type is chosen, and the QR branch adds parameter
            // 65574 that Code128 does not use.
            HardwareLog.Logger.Info($"Драйвер Атол v10. Печать штрих-кода {barCode}");
            bool isQR = false;
            bool.TryParse(ConfigurationManager.AppSettings["IsQRBarcodeType"], out isQR);

            
            fptr.setParam(Constants.LIBFPTR_PARAM_BARCODE, barCode);
            fptr.setParam(65538, 1);
             
            if(!isQR)
            {
                HardwareLog.Logger.Info("Драйвер Атол v10. Тип штрих-кода - Code128");
                fptr.setParam(Constants.LIBFPTR_PARAM_BARCODE_TYPE, Constants.LIBFPTR_BT_CODE128);
            }
            else
            {
                HardwareLog.Logger.Info("Драйвер Атол v10. Тип штрих-кода - QR");
                fptr.setParam(65574, 300);
                fptr.setParam(Constants.LIBFPTR_PARAM_BARCODE_TYPE, Constants.LIBFPTR_BT_QR);
            }
            
            HardwareLog.Logger.Info("Драйвер Атол v10. Печатаем код");
            var result = fptr.printBarcode();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(PRINT_BARCODE_OPERATION);
            }
        }

        /// <summary>
        /// Public, and also used inside documents that are already open. It does not open the
        /// connection itself, so fptr must already exist. A print failure throws through LogError
        /// and ends the calling method.
        /// </summary>
        public void PrintText(string text)
        {
            HardwareLog.Logger.Info($"Драйвер Атол v10. Печать текста {text}");
            fptr.setParam(Constants.LIBFPTR_PARAM_TEXT, text);
            var result = fptr.printText();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(PRINT_TEXT_OPERATION);
            }
        }

        /// <summary>
        /// Prints a whole bank slip as one text block in a single PrintText call, with word
        /// wrapping set first.
        /// </summary>
        private void PrintNonFiscalDocumentBankCheckInternal(string check)
        {
            var result = fptr.beginNonfiscalDocument();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(NON_FISCAL_DOCUMENT_OPEN_OPERATION);
            }
            fptr.setParam(Constants.LIBFPTR_PARAM_TEXT_WRAP, Constants.LIBFPTR_TW_WORDS);

            PrintText(check);

            fptr.setParam(65721, true);

            var closeResult = fptr.endNonfiscalDocument();
            if (closeResult != Constants.LIBFPTR_OK)
            {
                LogError(NON_FISCAL_DOCUMENT_CLOSE_OPERATION);
            }
        }

        public override void PrintNonFiscalDocumentBankCheck(string check)
        {
            try
            {
                OpenConnection();
                PrintNonFiscalDocumentBankCheckInternal(check);
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Prints an X report, logging in a cashier first only when both name and password are
        /// given.
        /// </summary>
        public override void PrintXReport(string cashierName = null, string cashierPwd = null)
        {
            try
            {
                OpenConnection();

                if (!string.IsNullOrEmpty(cashierPwd)
                    && !string.IsNullOrEmpty(cashierName))
                {
                    SetCashierNameAndPassword(cashierName, cashierPwd);
                }

                fptr.setParam(Constants.LIBFPTR_PARAM_REPORT_TYPE, Constants.LIBFPTR_RT_X);

                var result = fptr.report();
                if (result != Constants.LIBFPTR_OK)
                {
                    LogError(X_REPORT_OPERATION);
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Uses the close-shift report type, so the register closes the shift as it prints the Z
        /// report.
        /// </summary>
        public override void PrintZReport(string cashierName = null, string cashierPwd = null)
        {
            try
            {
                OpenConnection();

                if (!string.IsNullOrEmpty(cashierPwd)
                    && !string.IsNullOrEmpty(cashierName))
                {
                    SetCashierNameAndPassword(cashierName, cashierPwd);
                }

                fptr.setParam(Constants.LIBFPTR_PARAM_REPORT_TYPE, Constants.LIBFPTR_RT_CLOSE_SHIFT);

                var result = fptr.report();
                if (result != Constants.LIBFPTR_OK)
                {
                    LogError(CLOSE_SHIFT_OPERATION);
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Изъятие наличных
        /// </summary>
        /// <param name="summ">Сумма </param>
        public override void RemoveCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            // Takes cash out of the drawer. It mirrors InsertCash with cashOutcome: the same
            // optional login, and the sum sent as double.
            try
            {
                OpenConnection();

                if (!string.IsNullOrEmpty(cashierPwd)
                    && !string.IsNullOrEmpty(cashierName))
                {
                    SetCashierNameAndPassword(cashierName, cashierPwd);
                }

                fptr.setParam(Constants.LIBFPTR_PARAM_SUM, (double)summ);

                var result = fptr.cashOutcome();
                if (result != Constants.LIBFPTR_OK)
                {
                    LogError(REMOVE_OPERATION);
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Builds one sale receipt in this order: shift check, cancel of a leftover receipt,
        /// receipt-level parameters, openReceipt, item registrations, extra text and barcode,
        /// payments, then closeReceipt.
        /// </summary>
        private void PrintFiscalDocumentInternal(FiscalCheck check)
        {
            // Only the throw from this call matters here. State 2 or a failed query stops the
            // sale, while a false result for a closed shift is not acted on.
            DayOpenedInternal();

            // Cancels any receipt still open, so openReceipt does not meet an open receipt.
            CancelDocumentInternal();

            // An electronic-only receipt skips the cashier login; a printed receipt always logs in
            // check.CashierName.
            if (!check.IsNeedToPrint)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_RECEIPT_ELECTRONICALLY, true);
            }
            else
            {
                // CashierPwd is passed as it is (it may be empty); SetCashierNameAndPassword sends
                // only the name.
                SetCashierNameAndPassword(check.CashierName, check.CashierPwd);
            }

            fptr.setParam(
                Constants.LIBFPTR_PARAM_RECEIPT_TYPE,
                Constants.LIBFPTR_RT_SELL);

            // Система налогообложения
            if (check.TaxType != 0)
            {
                // A TaxType of 0 leaves tag 1055 unset.
                fptr.setParam(1055, check.TaxType);
            }

            // Контакт покупателя для электронного чека
            if (!string.IsNullOrEmpty(check.CustomerEmailOrPhone))
            {
                // The contact is sent whenever it is present, for printed receipts too.
                fptr.setParam(1008, check.CustomerEmailOrPhone);
            }

            var result = fptr.openReceipt();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(CONNECT_TO_DEVICE_OPERATION);
            }

            // A failed registration throws, leaving the receipt open for the cancel in
            // PrintFiscalDocument.
            foreach (CheckRow item in check.CheckRows)
            {
                RegisterSaleItem(item);
            }

            if (!string.IsNullOrEmpty(check.AdditionalInfo))
            {
                PrintText(check.AdditionalInfo);
            }

            // The barcode is printed inside the open receipt, before the payments.
            if (check.BarCode != 0)
            {
                PrintBarcode(check.BarCode.ToString());
            }

            // Each payment type is sent only for a positive amount. Card and non-cash amounts are
            // added into one electronic payment; for example, 300 on card and 200 non-cash give
            // 500.
            if (check.CashPayment > 0)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_TYPE, Constants.LIBFPTR_PT_CASH);
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_SUM, (double)check.CashPayment);
                fptr.payment();
            }

            if ((check.CardPayment > 0) || (check.BeznalPayment > 0))
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_TYPE, Constants.LIBFPTR_PT_ELECTRONICALLY);
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_SUM, (double)(check.CardPayment + check.BeznalPayment));
                fptr.payment();
            }

            // DepozitPayment goes out as the prepaid payment type, and CreditPayment as the credit
            // type.
            if (check.DepozitPayment > 0)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_TYPE, Constants.LIBFPTR_PT_PREPAID);
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_SUM, (double)check.DepozitPayment);
                fptr.payment();
            }

            if (check.CreditPayment > 0)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_TYPE, Constants.LIBFPTR_PT_CREDIT);
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_SUM, (double)check.CreditPayment);
                fptr.payment();
            }

            //Пытаемся закрыть чек
            result = fptr.closeReceipt();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(CONNECT_TO_DEVICE_OPERATION);
            }
        }

        /// <summary>
        /// Registers a single-line sale return. Unlike the sale path, it throws on a closed shift.
        /// It logs in a cashier only for a printed receipt, and only when both the name and the
        /// password are present.
        /// </summary>
        private void ReturnInternal(BuyReturn buyReturn)
        {
            if (!DayOpenedInternal())
                throw new Exception("Смена закрыта!");

            CancelDocumentInternal();

            if (!buyReturn.IsNeedToPrint)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_RECEIPT_ELECTRONICALLY, true); //Не печатать чек на бумаге
            }
            else if (!string.IsNullOrEmpty(buyReturn.CashierPwd)
                && !string.IsNullOrEmpty(buyReturn.CashierName))
            {
                SetCashierNameAndPassword(buyReturn.CashierName, buyReturn.CashierPwd);
            }

            if (!string.IsNullOrEmpty(buyReturn.ClientName))
            {
                //фио покупателя
                fptr.setParam(1227, buyReturn.ClientName);
            }

            // A phone number takes priority; the email goes to tag 1008 only when no phone is
            // given.
            if (!string.IsNullOrEmpty(buyReturn.CustomerPhone))
            {
                fptr.setParam(1008, buyReturn.CustomerPhone);
            }
            else if (!string.IsNullOrEmpty(buyReturn.CustomerEmail))
            {
                fptr.setParam(1008, buyReturn.CustomerEmail);
            }

            // status 3 is written to 65846 with the marking code. The receipt type is sell return,
            // and tag 1055 is set to 2 whatever the buyReturn data holds.
            uint status = 3; //1-продажа, 3-возврат продажи
            fptr.setParam(Constants.LIBFPTR_PARAM_RECEIPT_TYPE, Constants.LIBFPTR_RT_SELL_RETURN);
            fptr.setParam(1055, 2);

            var result = fptr.openReceipt();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(CONNECT_TO_DEVICE_OPERATION);
            }

            // No validation cycle runs for returns. 65886 and 65852 get either the caller's PMSR
            // values or zeros.
            if (!string.IsNullOrEmpty(buyReturn.MarkingCode))
            {
                buyReturn.MarkingCode = NormalizeMarkingCode(buyReturn.MarkingCode);
                fptr.setParam(65826, 256);
                fptr.setParam(65760, buyReturn.MarkingCode);
                fptr.setParam(65846, status);

                if (buyReturn.IsMarkingCheckedByPmsr)
                {
                    // проверку выполнял ПМСР заранее
                    fptr.setParam(65886, buyReturn.OnlineValidationResult);
                    fptr.setParam(65852, buyReturn.MarkingProcessingMode);
                }
                else
                {
                    // даём ККТ закрыть контрольную проверку
                    fptr.setParam(65886, 0);
                    fptr.setParam(65852, 0);
                }
            }

            // An empty ProductName falls back to the generic return name, and the unit is always
            // pieces.
            fptr.setParam(Constants.LIBFPTR_PARAM_COMMODITY_NAME, string.IsNullOrEmpty(buyReturn.ProductName) ? "Возврат продажи" : buyReturn.ProductName);
            fptr.setParam(Constants.LIBFPTR_PARAM_PRICE, (double)buyReturn.Price);
            fptr.setParam(Constants.LIBFPTR_PARAM_QUANTITY, buyReturn.Qty);
            //Заглушка 
            fptr.setParam(Constants.LIBFPTR_PARAM_MEASUREMENT_UNIT, GetCountUnitId(SHT_ID));
            fptr.setParam(Constants.LIBFPTR_PARAM_TAX_TYPE, buyReturn.TaxNumber);
            fptr.setParam(Constants.LIBFPTR_PARAM_DEPARTMENT, buyReturn.Departament);

            result = fptr.registration();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(REGISTER_RTURN_ITEM_OPERATION);
            }

            // Only the payment type is chosen here, with no sum and no payment() call before
            // closeReceipt. Credit maps to the prepaid type, and any other PayType sets no type.
            if (buyReturn.PayType == BuyReturnPayType.Cash)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_TYPE, Constants.LIBFPTR_PT_CASH);
            }
            else if (buyReturn.PayType == BuyReturnPayType.CardOrBeznal)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_TYPE, Constants.LIBFPTR_PT_ELECTRONICALLY);
            }
            else if (buyReturn.PayType == BuyReturnPayType.Credit)
            {
                fptr.setParam(Constants.LIBFPTR_PARAM_PAYMENT_TYPE, Constants.LIBFPTR_PT_PREPAID);
            }

            result = fptr.closeReceipt();
            if (result != Constants.LIBFPTR_OK)
            {
                LogError(CLOSE_DOCUMENT_OPERATION);
            }
        }

        /// <summary>
        /// Uses the same guard as the sale entry point: on any failure, the open receipt is
        /// cancelled, errors from the cancel are dropped, and the original exception is rethrown.
        /// </summary>
        public override void Return(BuyReturn buyReturn)
        {
            try
            {
                OpenConnection();
                try
                {
                    ReturnInternal(buyReturn);
                }
                catch
                {
                    try { CancelDocumentInternal(); } catch { }
                    throw;
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Decides from the driver's last error code after a status query whose results are not
        /// checked. Codes 2 and 4 mean not connected; any other code, including 0, means connected.
        /// An exception from OpenConnection is not caught, so a failed open reaches the caller
        /// instead of returning false.
        /// </summary>
        public override bool CheckConnectionToFP()
        {
            bool isConnected = false;
            try
            {
                OpenConnection();
                fptr.setParam(Constants.LIBFPTR_PARAM_DATA_TYPE, 41);
                fptr.queryData();

                // The flag's value is discarded; only errorCode below decides the result.
                fptr.getParamBool(65594);

                switch (fptr.errorCode())
                {
                    case 2:
                    case 4:
                        isConnected = false;
                        break;
                    default:
                        isConnected = true;
                        break;
                }
            }
            finally
            {
                this.CloseConnection();
            }
            return (isConnected);
        }

        /// <summary>
        /// Reads the paper flag 65594 from the same query. Errors from queryData are not checked,
        /// so a failed query returns whatever the flag read gives.
        /// </summary>
        public override bool IsPaperPresent()
        {
            bool isPaperPresent = false;


            try
            {
                OpenConnection();

                fptr.setParam(Constants.LIBFPTR_PARAM_DATA_TYPE, 41);
                fptr.queryData();
                isPaperPresent = fptr.getParamBool(65594);
            }
            finally
            {
                this.CloseConnection();
            }
            return (isPaperPresent);
        }
    }
}
