/*
 * Runs sales, returns, reports and cash operations on a fiscal register through the DrvFR driver
 * object. The driver works by setting properties such as Password, Price, Quantity and Summ1 and
 * then calling a method that returns 0 on success. The constructor connects and opens a shift, and
 * the sale, return and cash methods call OpenSession again first. A fiscal receipt goes through
 * optional barcode printing, one FNOperation per row, and FNCloseCheckEx with the payment sums; a
 * failed row or close step cancels the receipt through CancelDocument and throws
 * ArgumentException. The cashierPassword field supplies the password for the driver calls here.
 */
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.Common.Enums;
using DrvFRLib;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    /// <summary>
    /// Менеджер фискального регистратора Штрих-М
    /// </summary>
    public class ShtrihFiscalPrinterManager : FiscalPrinterManagerBase, IDisposable
    {
        /// <summary>
        /// Общий драйвер
        /// </summary>
        private DrvFRClass _FDrv;

        /// <summary>
        /// Описание ошибки
        /// </summary>
        private String _ErrorString = string.Empty;

        /// <summary>
        /// Пароль кассира
        /// </summary>
        private int cashierPassword = 30;

        public ShtrihFiscalPrinterManager(string portName, string cashierName)
        {
            try
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Создаем драйвер фискальника.");
                _FDrv = new DrvFRClass();
                _FDrv.PortNumber = 3;
                _FDrv.FindDevice();
                // A nonzero Connect result is thrown here and caught below. Like any OpenSession
                // failure, it leaves the constructor as a SystemException carrying the
                // driver-installation message, with the original text kept only in Error.
                var res = _FDrv.Connect();
                if (res != 0)
                {
                    throw new ArgumentException("Не удалось установить соединение с ФР. Код ошибки:" + res);
                }
                HardwareLog.Logger.Info("Фискальник Штрих. Драйвер создан.");
                OpenSession();
            }
            catch (Exception ex)
            {
                Error = "Фискальник Штрих. Не удалось создать объект общего драйвера ККМ! " + ex.Message;
                _ErrorString = "Не установлен драйвер Штрих-М! Вам необходимо скачать данный драйвер с официального сайта Штрих-М и установить его.";
                HardwareLog.Logger.Error(_ErrorString);
                throw new SystemException(_ErrorString);
            }
        }

        //Проверка открытия дня
        public override bool DayOpened()
        {
            // Refreshes ECRMode from the device. Only mode 4 counts as closed, so every other
            // mode, including mode 3 that PrintFiscalDocument rejects, reports the day as open.
            _FDrv.GetECRStatus();

            // смена закрыта
            if (_FDrv.ECRMode == 4)
            {
                return false;
            }
            return true;
        }

        public override bool CheckConnectionToFP()
        {
            // Returns true without querying the register; IsPaperPresent below does the same.
            return true;
        }

        public override bool IsPaperPresent()
        {
            return true;
        }

        /// <summary>
        /// Открытие смены, если она не открыта
        /// </summary>
        public void OpenSession()
        {
            // Does nothing unless the refreshed mode is 4, so it is harmless to call on an already
            // open shift.
            _FDrv.GetECRStatus();
            if (_FDrv.ECRMode == 4)
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Смена закрыта, открываем");
                _FDrv.Password = cashierPassword;
                // An open failure is only logged; the caller is not told.
                if (_FDrv.OpenSession() != 0)
                {
                    HardwareLog.Logger.Info("Фискальник Штрих. Ошибка открытия смены!");
                    HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                }

                // Spins on the clock for a little over five seconds after the open attempt,
                // whether or not it succeeded, keeping the calling thread busy for that time.
                DateTime startTimer = DateTime.Now;
                TimeSpan delta;

                do
                {
                    delta = DateTime.Now - startTimer;
                } while (delta.TotalSeconds <= 5);
            }
        }

        /// <summary>
        /// Установка кассира
        /// </summary>
        /// <param name="cashierName"></param>
        public override void SetCashierName(string cashierName)
        {
        }

        /// <summary>
        /// Высвобождение ресурсов
        /// </summary>
        public override void Dispose()
        {
            // After this _FDrv is null, so any later call on this instance that touches the driver
            // throws NullReferenceException.
            base.Dispose();
            _FDrv.Disconnect();
            _FDrv = null;
        }

        public override void PrintArbitraryNonFiscalDocument(List<string> rows)
        {
        }

        /// <summary>
        /// Возврат продажи
        /// </summary>
        public override void Return(BuyReturn buyReturn)
        {
            HardwareLog.Logger.Info("Фискальник Штрих. Возврат продажи.");
            OpenSession();

            _FDrv.Password = cashierPassword;
            _FDrv.Quantity = buyReturn.Qty;
            _FDrv.Price = buyReturn.Price;
            _FDrv.StringForPrinting = buyReturn.ProductName;
            // TaxType is assigned only for a tax system other than None; otherwise this call does
            // not assign it.
            if (buyReturn.TaxType != ETaxType.None)
            {
                _FDrv.TaxType = (int)buyReturn.TaxType;
            }
            HardwareLog.Logger.Info($"Фискальник Штрих. СНО: {buyReturn.TaxType}");
            _FDrv.CheckType = 2; //чек продажи (возврата)

            // A failed OpenCheck is logged and cancelled but does not stop the method; only
            // FNOperation and FNCloseCheckEx failures throw.
            if (_FDrv.OpenCheck() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                CancelDocument();
            }

            _FDrv.Password = cashierPassword;
            // The whole amount goes to Summ1 for cash and to Summ2 for any other pay type, and the
            // other sum is zeroed. Price 100.50 and Qty 2 paid in cash give Summ1 = 201.00 and
            // Summ2 = 0.
            if (buyReturn.PayType == EPayTypeValue.CASH)
            {
                _FDrv.Summ1 = buyReturn.Price * (decimal)buyReturn.Qty;
                _FDrv.Summ2 = 0;
            }
            else
            {
                _FDrv.Summ2 = buyReturn.Price * (decimal)buyReturn.Qty;
                _FDrv.Summ1 = 0;
            }

            if (_FDrv.FNOperation() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                CancelDocument();
                throw new ArgumentException("Ошибка печати чека возврата! Чек отменен!");
            }

            // The closing text replaces the product name in StringForPrinting just before
            // FNCloseCheckEx.
            _FDrv.StringForPrinting = "Итого:";
            if (_FDrv.FNCloseCheckEx() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                CancelDocument();
                throw new ArgumentException("Ошибка печати чека! Чек отменен!");
            }

            HardwareLog.Logger.Info("Фискальник Штрих. Возврат продажи завершен.");
        }

        /// <summary>
        /// Гашение суммы, снятой x-отчетом
        /// </summary>
        public override void PrintZReport(string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Фискальник Штрих. Печать Z-отчета.");
            _FDrv.Password = cashierPassword;
            // The Z report throws on failure and, unlike the sale and cash methods, does not call
            // OpenSession first.
            if (_FDrv.PrintReportWithCleaning() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                throw new ArgumentException("Ошибка печати Z-отчета!");
            }

            HardwareLog.Logger.Info("Фискальник Штрих. Печать Z-отчета завершена.");
        }

        /// <summary>
        /// Снятие суммы без гашения
        /// </summary>
        public override void PrintXReport(string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Фискальник Штрих. Печать X-отчета.");
            if (_FDrv == null)
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Не создан экземпляр драйвера ШТРИХ");
            }
            _FDrv.Password = cashierPassword;
            if (_FDrv.PrintReportWithoutCleaning() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
            }
            HardwareLog.Logger.Info("Фискальник Штрих. Печать X-отчета завершена.");
        }

        /// <summary>
        /// Печать фискального чека
        /// </summary>
        /// <param name="check"></param>
        public override void PrintFiscalDocument(FiscalCheck check)
        {
            HardwareLog.Logger.Info("Фискальник Штрих. Печать чека.");
            // cashierPassword starts at 30. TryParse writes its out value even on failure, so a
            // null or non-numeric CashierPassword sets cashierPassword to 0, and "30" gives 30.
            // The field keeps that value, and later returns, reports and cash operations use it.
            int.TryParse(CashierPassword, out cashierPassword);
            _FDrv.Password = cashierPassword;
            HardwareLog.Logger.Info("Фискальник Штрих. Пароль кассира {0}", cashierPassword);

            OpenSession();

            // Status is read again after OpenSession. Mode 3 stops the receipt here before
            // anything prints, and a shift still in mode 4 gets a second open attempt with the
            // same five-second wait.
            _FDrv.GetECRStatus();

            //ФН 24 часа прошло
            if (_FDrv.ECRMode == 3)
            {
                HardwareLog.Logger.Error("Фискальник Штрих. Смена открыта более 24 часов!");
                throw new ArgumentException("Ошибка печати чека! Смена в фискальном регистраторе открыта более 24 часов!");
            }

            if (_FDrv.ECRMode == 4)
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Смена закрыта, открываем");
                _FDrv.Password = cashierPassword;
                if (_FDrv.OpenSession() != 0)
                {
                    HardwareLog.Logger.Info("Фискальник Штрих. Ошибка открытия смены!");
                    HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                }

                DateTime startTimer = DateTime.Now;
                TimeSpan delta;

                do
                {
                    delta = DateTime.Now - startTimer;
                } while (delta.TotalSeconds <= 5);
            }

            // A zero BarCode means no barcode; otherwise the barcode is printed before any row is
            // sent to the register.
            if(check.BarCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Печать штрих-кода");
                PrintBarcode(check.BarCode.ToString());
            }

            _FDrv.CheckType = 1;

            foreach (var row in check.CheckRows)
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Печать строки чека.");
                _FDrv.Password = cashierPassword;
                _FDrv.StringForPrinting = row.GoodsName;
                // Each row is sent at its discounted unit price; Price 150 with DiscountValue 20
                // sends 130.
                _FDrv.Price = row.Price - row.DiscountValue;
                _FDrv.Quantity = row.Qty;
                HardwareLog.Logger.Info("Фискальник Штрих. Указываем НДС.");
                _FDrv.Tax1 = row.TaxNumber;
                _FDrv.PaymentItemSign = row.PaymentItemSign;
                _FDrv.Department = row.Departament;

                if (_FDrv.FNOperation() != 0)
                {
                    HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                    CancelDocument();
                    throw new ArgumentException("Ошибка печати чека! Чек отменен!");
                }

                // The discount is not sent as a fiscal operation. Summ1 is set, but the call is
                // PrintWideString, which prints only the "Скидка" text line; a failure there is
                // logged without cancelling the receipt.
                if (row.DiscountValue > 0)
                {
                    HardwareLog.Logger.Info("Фискальник Штрих. Печать скидки. ({0:C})", row.DiscountValue);
                    _FDrv.Password = this.cashierPassword;
                    _FDrv.Summ1 = row.DiscountValue;
                    _FDrv.StringForPrinting = string.Format("Скидка {0}", row.DiscountName);
                    if (_FDrv.PrintWideString() < 0)
                    {
                        HardwareLog.Logger.Info("Фискальник Штрих. Ошибка при печати названия скидки. {0}", _FDrv.ResultCodeDescription);
                    }
                }
            }

            HardwareLog.Logger.Info("Фискальник Штрих. Итого.");
            _FDrv.Password = cashierPassword;
            HardwareLog.Logger.Info("Фискальник Штрих. Оплата налом {0:C}.", check.CashPayment);
            // Summ1 is overwritten here, so a discount amount left by the row loop does not carry
            // into the payment. CashPayment 100, CardPayment 50 and BeznalPayment 25 give Summ1 =
            // 100 and Summ2 = 75.
            _FDrv.Summ1 = check.CashPayment;
            _FDrv.Summ2 = check.CardPayment + check.BeznalPayment;
            HardwareLog.Logger.Info(string.Format("Фискальник Штрих. СНО {0}", check.TaxType));
            if (check.TaxType != ETaxType.None)
            {
                _FDrv.TaxType = (int)check.TaxType;
            }

            _FDrv.StringForPrinting = "Итого:";
            if (_FDrv.FNCloseCheckEx() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                CancelDocument();
                throw new ArgumentException("Ошибка печати чека! Чек отменен!");
            }

            HardwareLog.Logger.Info("Фискальник Штрих. Печать чека завершена.");
        }

        /// <summary>
        /// Печать без фискализации суммы
        /// </summary>
        /// <param name="check"></param>
        public override void PrintNonFiscalDocument(FiscalCheck check)
        {
            HardwareLog.Logger.Info("Фискальник Штрих. Печать нефискального чека");
            _FDrv.Password = cashierPassword;
            HardwareLog.Logger.Info("Фискальник Штрих. Пароль указали");

            if (check.BarCode != 0)
            {
                PrintBarcode(check.BarCode.ToString());
            }

            foreach (var row in check.CheckRows)
            {
                // Rows print as plain text from CreateSaleItemString with no fiscal operation
                // sent, and each line is retried for as long as PrintString returns 0x50.
                _FDrv.StringForPrinting = CreateSaleItemString(row);
                while (_FDrv.PrintString() == 0x50)
                {
                    HardwareLog.Logger.Info("Фискальник Штрих. Ошибка при печати строки. {0}", _FDrv.ResultCodeDescription);
                }
            }

            // The total adds the cash, card and non-cash amounts.
            _FDrv.StringForPrinting = string.Format("ИТОГ: {0:f2} ", check.CashPayment + check.CardPayment + check.BeznalPayment);
            if (_FDrv.PrintWideString() < 0)
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Ошибка при печати строки итога. {0}", _FDrv.ResultCodeDescription);
            }

            // The document is fed and then finished with CutType true; a failed finish is only
            // logged.
            _FDrv.FeedDocument();
            _FDrv.Password = cashierPassword;
            HardwareLog.Logger.Info("Фискальник Штрих. Пароль указали");
            _FDrv.CutType = true;
            if (_FDrv.FinishDocument() < 0)
            {
                HardwareLog.Logger.Info("Фискальник Штрих. Ошибка при закрытия . {0}", _FDrv.ResultCodeDescription);
            }
        }

        public void PrintBarcode(string barCode)
        {
            _FDrv.Password = cashierPassword;
            HardwareLog.Logger.Info("Фискальник Штрих. Печать штрих-кода {0}", barCode);

            // QR printing is used only when the IsQRBarcodeType app setting parses as true; a
            // missing or unparsable value falls back to the linear barcode branch.
            bool allowBarCodeQuery = false;
            if (bool.TryParse(ConfigurationManager.AppSettings["IsQRBarcodeType"], out allowBarCodeQuery) && allowBarCodeQuery)
            {
                _FDrv.BlockType = 0;
                // The text is sent as hex of its bytes in the system default encoding: "123"
                // becomes "31-32-33", then "313233", and BarcodeDataLength is its byte count, 3.
                string hex = BitConverter.ToString(Encoding.Default.GetBytes(barCode));
                hex = hex.Replace("-", "");
                _FDrv.BlockDataHex = hex;
                _FDrv.BarcodeDataLength = hex.Length / 2;
                // LoadBlockData has to run before Print2DBarcode, which is pointed at block 0 by
                // BarcodeStartBlockNumber below.
                _FDrv.LoadBlockData();
                _FDrv.BarcodeType = 3; // 2D-штрихкод;
                _FDrv.BarcodeStartBlockNumber = 0;
                _FDrv.BarcodeAlignment = TBarcodeAlignment.baCenter;
                _FDrv.BarcodeParameter1 = 0;
                _FDrv.BarcodeParameter2 = 0;
                _FDrv.BarcodeParameter3 = 6;
                _FDrv.BarcodeParameter4 = 0;
                _FDrv.BarcodeParameter5 = 2;

                _FDrv.BarcodeAlignment = TBarcodeAlignment.baCenter;
                int err = 0x50;
                // Print2DBarcode is called again while it returns 0x50, and each pass logs the
                // driver's result text, whatever that result was.
                while (err == 0x50)
                {
                    err = _FDrv.Print2DBarcode();
                    HardwareLog.Logger.Info("Фискальник Штрих. Ошибка при печати QR штрих-кода {0}", _FDrv.ResultCodeDescription);
                }
            }
            else
            {
                _FDrv.BarCode = barCode;
                _FDrv.PrintBarcodeText = 1;
                _FDrv.BarcodeType = 0;
                // A negative PrintBarcodeGraph result is only logged, and the method still logs
                // the barcode as printed.
                if (_FDrv.PrintBarcodeGraph() < 0)
                {
                    HardwareLog.Logger.Info("Фискальник Штрих. Ошибка при печати штрих-кода {0}", _FDrv.ResultCodeDescription);
                }
            }
            HardwareLog.Logger.Info("Фискальник Штрих. Штрих-код напечатан");
        }

        /// <summary>
        /// Внесение денег
        /// </summary>
        /// <param name="summ"></param>
        public override void InsertCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Фискальник Штрих. Внесение денег.");
            // OpenSession runs first, so the cash income goes into an open shift.
            OpenSession();
            _FDrv.Password = cashierPassword;
            _FDrv.Summ1 = summ;
            // Cash operations throw on failure, as the Z report does; the X report only logs.
            if (_FDrv.CashIncome() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                throw new ArgumentException("Ошибка внесения!");
            }

            HardwareLog.Logger.Info("Фискальник Штрих. Внесение денег завершено.");
        }

        /// <summary>
        /// Изъятие денег
        /// </summary>
        /// <param name="summ"></param>
        public override void RemoveCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Фискальник Штрих. Изъятие денег.");
            OpenSession();
            _FDrv.Password = cashierPassword;
            _FDrv.Summ1 = summ;
            if (_FDrv.CashOutcome() != 0)
            {
                HardwareLog.Logger.Error(_FDrv.ResultCodeDescription);
                throw new ArgumentException("Ошибка изъятия!");
            }
            HardwareLog.Logger.Info("Фискальник Штрих. Изъятие денег завершено.");
        }

        public override void SetCheckHeader(List<string> headerLines, bool printBorder)
        {
            // Headers, footers, device lists, departments and arts are not available for this
            // register; these calls throw NotSupportedException.
            throw new NotSupportedException();
        }

        public override void SetCheckFooter(List<string> footerLines)
        {
            throw new NotSupportedException();
        }

        public override List<string> GetDeviceList()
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

        public override void PrintNonFiscalDocumentBankCheck(string check)
        {

        }

        public override void CancelDocument(int errorCode = 0)
        {
            _FDrv.Password = cashierPassword;
            // Sends the cashier password stored in cashierPassword and cancels the open receipt;
            // it runs on the failure paths of Return and PrintFiscalDocument.
            _FDrv.CancelCheck();
        }

        public override void ReleaseDevice()
        {
        }

        public override void PrintFiscalDocument(FiscalCheck check, int password)
        {
            // PrintFiscalDocument reads the password from CashierPassword, so the given one stands
            // there for this receipt and the stored one is put back afterwards.
            string storedPassword = CashierPassword;
            CashierPassword = password.ToString();
            try
            {
                PrintFiscalDocument(check);
            }
            finally
            {
                // Restoring in finally keeps the stored text even when the receipt throws.
                // cashierPassword itself keeps the parsed given password: a password of 5 leaves
                // the field at 5.
                CashierPassword = storedPassword;
            }
        }
    }
}
