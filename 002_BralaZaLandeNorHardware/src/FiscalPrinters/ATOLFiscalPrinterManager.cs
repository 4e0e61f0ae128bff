/*
 * Runs a fiscal register through its COM driver, which it finds by ProgID and calls entirely
 * late-bound: every property set, property read and method call goes through Type.InvokeMember on
 * one driver instance. Most operations follow one pattern. They set the driver's Password, switch
 * the register mode with SetKKMMode, fill input properties and invoke a driver method. Then
 * CheckError reads ResultCode and, on a non-zero code, tries to cancel any open check and throws
 * SystemException with the driver's description. Inputs are properties of the shared driver
 * object, so they keep their values between calls and must be set before the method that reads
 * them.
 */
using System;
using System.Collections.Generic;
using BralaZa.LandeNor.Hardware.Common;
using System.Configuration;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    public class ATOLFiscalPrinterManager : FiscalPrinterManagerBase, IDisposable
    {
		#region Start

		/// <summary>
		/// The COM driver instance; every InvokeMember call below passes it as the target, so
		/// nothing works until the constructor has created it.
		/// </summary>
		private object _printer;
        /// <summary>
        /// The driver's COM type, resolved from the ProgID; each property and method access is an
        /// InvokeMember call on this Type with _printer as the target.
        /// </summary>
        private Type _fprnClass;
        private string fErrorString;
        
        private bool fIsDevideZRreportBySection;
        /// <summary>
        /// Creates the driver and connects in one step, so a successfully constructed instance is
        /// already enabled on the port. Any exception inside is logged and replaced by one
        /// SystemException asking to install the driver. That covers a failed type lookup, a failed
        /// activation or a ConnectToDevice error, and the original message survives only in the
        /// log.
        /// </summary>
        public ATOLFiscalPrinterManager(string portName, string cashierName)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Создаем драйвер фискальника.");
            if (_printer == null)
            {
                try
                {
                    HardwareLog.Logger.Info("Получаем описание типа и создаем экземпляр класса по ProgID");
                    // GetTypeFromProgID returns null rather than throwing when the ProgID is not
                    // registered, hence the explicit null check below.
                    _fprnClass = Type.GetTypeFromProgID("AddIn.FprnM45");
                    if (_fprnClass == null)
                    {
                        HardwareLog.Logger.Info("Не удалось получить описание типа по progID");
                        throw new SystemException("Не удалось получить описание типа по progID");
                    }
                    _printer = Activator.CreateInstance(_fprnClass);

                    if (_printer == null)
                    {
                        HardwareLog.Logger.Info("Не удалось создать экземпляр класса драйвера");
                        throw new SystemException("Не удалось создать экземпляр класса драйвера");
                    }
                    HardwareLog.Logger.Info("Выполняем подключение к ФР. Порт: {0}", portName);
                    // Device index 0 is passed; ConnectToDevice writes it to the driver before
                    // anything else.
                    ConnectToDevice(cashierName, CashierPassword, portName, 0);
                }
                catch (Exception ex)
                {
                    HardwareLog.Logger.Error(ex, "Ошибка");
                    // A connection error such as a wrong port number also ends up here and is
                    // reported with this same driver-installation message.
                    throw new SystemException("Не установлен драйвер Атол! Вам необходимо скачать данный драйвер с официального сайта Атол и установить его. Кроме того рекомендуем рассмотеть использование драйвера Атол 10, т.к. предыдущие версии устарели.");
                }
            }
        }

        /// <summary>
        /// Configures the driver in order: device index, password, operator name, port number, then
        /// enables the device and checks the result. The password stays on the driver, so later
        /// calls that do not set Password themselves run with whatever value was set last. The
        /// method ends by cancelling any check still open on the register.
        /// </summary>
        public override void ConnectToDevice(string cashier, string password, string portName, int index)
        {
            HardwareLog.Logger.Info(string.Format("Фискальник Атол. Подключение устройства. Кассир: {0}.", cashier));
            
            // Goes through the CurrentDeviceIndex property, whose setter runs CheckError, so a
            // rejected index throws before any other property is set.
            CurrentDeviceIndex = index;
            HardwareLog.Logger.Info("Фискальник Атол. Указываем пароль кассира");
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { password });
            HardwareLog.Logger.Info("Фискальник Атол. Указываем имя кассира");
            _fprnClass.InvokeMember("OperatorName", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { cashier });
            // The first three characters are dropped and the rest parsed as the port number:
            // "COM3" gives "3" and port 3. A name shorter than three characters throws from
            // Remove, and a non-numeric remainder makes TryParse store 0.
            string COMPort = portName.Remove(0, 3);
            int COMportNum = 1;
            Int32.TryParse(COMPort, out COMportNum);
            HardwareLog.Logger.Info("Фискальник Атол. Номер порта: {0}", COMportNum);
            _fprnClass.InvokeMember("PortNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { COMportNum });
            HardwareLog.Logger.Info("Фискальник Атол. Включаем устройство.");
            // This is the step whose CheckError reports a failed enable; the assignment below
            // writes the same driver property again through the DeviceEnabled setter, which checks
            // once more.
            _fprnClass.InvokeMember("DeviceEnabled", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { true });
            CheckError("Ошибка при подключении устройства");
            DeviceEnabled = true;
            // Clears a check left open by an earlier interrupted operation; if one was open, this
            // also puts the register in mode 0.
            CancelDocument();
            HardwareLog.Logger.Info("Фискальник Атол. Подключение устройства завершено.");
        }

        /// <summary>
        /// Reports a connection without asking the driver; trouble with the register only surfaces
        /// when a later driver call fails CheckError.
        /// </summary>
        public override bool CheckConnectionToFP()
        {
            return true;
        }

        /// <summary>
        /// Returns without printing when the driver is missing or DayOpened reports the shift
        /// closed. Otherwise it switches to mode 3 under password "30" and prints report type 1.
        /// </summary>
        public override void PrintZReport(string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Печать Z-отчета");
            if (_printer == null) return;
            // DayOpened runs GetStatus with its own CheckError, so a status failure throws here
            // rather than quietly skipping the report.
            if (!DayOpened())
            {
                HardwareLog.Logger.Info("Смена в ФР закрыта. Отчет не печатаем");
                return;
            }
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим отчета с гашением");
            // The "30" password replaces the cashier password on the driver and stays there until
            // an operation sets Password again; receipts and cash movements write CashierPassword
            // back first.
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { "30" });
            // SetKKMMode throws if the register refuses the switch, so the report is never
            // attempted in the wrong mode.
            SetKKMMode(3);
            HardwareLog.Logger.Info("Фискальник Атол. Печатаем Z-отчет");
            PrintReport(1);
            HardwareLog.Logger.Info("Печать Z-отчета завершена");
        }

        /// <summary>
        /// Follows the same sequence as PrintZReport but does not consult DayOpened, and uses mode
        /// 2 and report type 2.
        /// </summary>
        public override void PrintXReport(string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Печать Х-отчета");
            if (_printer == null) return;
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим отчета с гашением");
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { "30" });
            // Mode 2 is also the mode both non-fiscal printing methods switch to.
            SetKKMMode(2);
            HardwareLog.Logger.Info("Фискальник Атол. Печатаем X-отчет");
            PrintReport(2);
            HardwareLog.Logger.Info("Печать Х-отчета завершена");
        }

        /// <summary>
        /// Prints one line through the driver's PrintString, passing the text in the Caption
        /// property. It sets no mode itself, so callers switch modes first. Caption is the same
        /// property the caption-programming methods fill, so it holds this text afterwards.
        /// </summary>
        public void PrintText(string text)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Печать текста");
            HardwareLog.Logger.Info("Фискальник Атол. Текст: {0}", text);
            // TextWrap is reset to 1 on every call because SaleItemRegistration and the non-fiscal
            // methods also write this shared property.
            _fprnClass.InvokeMember("TextWrap", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1 });
            _fprnClass.InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { text });
            _fprnClass.InvokeMember("PrintString", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при печати текста.");
            HardwareLog.Logger.Info("Фискальник Атол. Печать текста завершена");
        }

        /// <summary>
        /// Registers a sum discount on the open check, setting Summ and Destination first because
        /// SummDiscount takes its inputs from them. forAllCheck true gives Destination 0 and false
        /// gives 1; for example, (150.0, true) sends Summ 150.0 and Destination 0.
        /// </summary>
        public void SummDiscountRegistration(double summ, bool forAllCheck)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация скидки (сумма)");
            int destination = forAllCheck ? 0 : 1;
            _fprnClass.InvokeMember("Summ", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { summ });
            _fprnClass.InvokeMember("Destination", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { destination });
            _fprnClass.InvokeMember("SummDiscount", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации скидки (сумма).");
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация скидки (сумма) завершена");
        }

        /// <summary>
        /// Mirrors SummDiscountRegistration but invokes SummCharge, with the same mapping:
        /// forAllCheck true gives Destination 0, false gives 1.
        /// </summary>
        public void SummChargeRegistration(double summ, bool forAllCheck)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация надбавки (сумма)");
            int destination = forAllCheck ? 0 : 1;
            _fprnClass.InvokeMember("Summ", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { summ });
            _fprnClass.InvokeMember("Destination", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { destination });
            _fprnClass.InvokeMember("SummCharge", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации надбавки (сумма).");
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация надбавки (сумма) завершена");
        }

        /// <summary>
        /// The value is sent through Percents, as in PercentageDiscountRegistration, and the
        /// driver method called is PercentsCharge.
        /// </summary>
        public void PercentsChargeRegistration(double summ, bool forAllCheck)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация надбавки (сумма)");
            int destination = forAllCheck ? 0 : 1;
            _fprnClass.InvokeMember("Percents", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { summ });
            _fprnClass.InvokeMember("Destination", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { destination });
            _fprnClass.InvokeMember("PercentsCharge", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации надбавки (сумма).");
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация скидки (сумма) завершена");
        }

        /// <summary>
        /// Percent counterpart of SummDiscountRegistration: the value goes into Percents instead of
        /// Summ, so (10, false) sends Percents 10 and Destination 1, then PercentsDiscount.
        /// </summary>
        public void PercentageDiscountRegistration(double percent, bool forAllCheck)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация скидки (процент)");
            int destination = forAllCheck ? 0 : 1;
            _fprnClass.InvokeMember("Percents", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { percent });
            _fprnClass.InvokeMember("Destination", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { destination });
            _fprnClass.InvokeMember("PercentsDiscount", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации скидки (процент)");
            HardwareLog.Logger.Info("Фискальник Атол. Регистрация скидки (процент) завершена");
        }

        /// <summary>
        /// Builds a sale receipt in a fixed order. It cancels any open check and sets check type 1,
        /// enters mode 1 with CashierPassword and opens the check. Then come the optional customer
        /// and tax attributes, each row, the extra text, the payments and the barcode, and finally
        /// the close. A failure at any checked step throws partway, after CheckError has tried to
        /// cancel the open check unless the code was -3807.
        /// </summary>
        public override void PrintFiscalDocument(FiscalCheck check)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Печать чека");
            if (_printer == null) return;
            HardwareLog.Logger.Info("Фискальник Атол. Закрываем незакрытый чек если такой есть");
            // Clears a check left open by an earlier failed operation before a new one is opened;
            // any switch to mode 0 it makes is replaced by the mode 1 switch below.
            CancelDocument();
            HardwareLog.Logger.Info("Фискальник Атол. Проставляем тип чека");
            // Return writes 2 into this same property, so check type 1 is set again on every
            // receipt, before OpenCheck, instead of being relied on.
            _fprnClass.InvokeMember("CheckType", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1 });
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим регистрации");
            // Restores the cashier password, since the report, caption and non-fiscal methods
            // leave "30" on the driver.
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { CashierPassword });
            SetKKMMode(1);
            HardwareLog.Logger.Info("Фискальник Атол. Открываем чек");
            _fprnClass.InvokeMember("OpenCheck", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при открытии чека");
            // Written after OpenCheck so it belongs to this check; a null or empty contact writes
            // no attribute 1008 at all.
            if (!string.IsNullOrEmpty(check.CustomerEmailOrPhone))
            {
                HardwareLog.Logger.Info("Фискальник Атол. Указан e-mail/телефон клиента для отсылки копии чека ({0}). Проставляем аттрибут", check.CustomerEmailOrPhone);
                _fprnClass.InvokeMember("AttrNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1008 });
                _fprnClass.InvokeMember("AttrValue", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { check.CustomerEmailOrPhone });
                _fprnClass.InvokeMember("WriteAttribute", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
                CheckError("Ошибка при установке e-mail клиента");
            }
            else
            {
                HardwareLog.Logger.Info("Фискальник Атол. E-mail/телефон клиента не указан");
            }
            // The TaxType enum value itself is passed as the value of attribute 1055; NoSet skips
            // the attribute entirely.
            if (check.TaxType != Common.TaxType.NoSet)
            {
                _fprnClass.InvokeMember("AttrNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1055 });
                _fprnClass.InvokeMember("AttrValue", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { check.TaxType });
                _fprnClass.InvokeMember("WriteAttribute", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
                CheckError("Ошибка при установке системы налогообложения");
            }
            HardwareLog.Logger.Info("Фискальник Атол. Печать строк продажи.");
            // Rows are registered in list order. A failing row throws through CheckError, so later
            // rows, payments and the close never run. An empty row list still goes on to payments
            // and CloseCheck.
            foreach (CheckRow item in check.CheckRows)
            {
                AddPosition(item);
            }

			// Printed after all rows and before the payments, while the check is still open.
			if (!string.IsNullOrEmpty(check.AdditionalInfo))
			{
				PrintText(check.AdditionalInfo);
			}

			HardwareLog.Logger.Info("Фискальник Атол. Закрытие чека.");
            // Each payment type is sent only when positive, with TypeClose 0 for cash and 1 for
            // card. A mixed payment of 100 cash and 50 card makes two Payment calls, with Summ 100
            // and then 50. Summ and TypeClose are written before each Payment because it reads
            // them from the driver.
            if (check.CashPayment > 0)
            {
                _fprnClass.InvokeMember("Summ", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { (double)check.CashPayment });
                _fprnClass.InvokeMember("TypeClose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 0 });
                _fprnClass.InvokeMember("Payment", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            }
            if (check.CardPayment > 0)
            {
                _fprnClass.InvokeMember("Summ", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { (double)check.CardPayment });
                _fprnClass.InvokeMember("TypeClose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1 });
                _fprnClass.InvokeMember("Payment", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            }

			// A BarCode of 0 means no barcode; otherwise its number is printed as a string after
			// the payments and before CloseCheck, while the check is still open.
			if (check.BarCode != 0)
			{
				HardwareLog.Logger.Info("Фискальник Атол. Печать штрих-кода");
				PrintBarcode(check.BarCode.ToString());
			}

			// The final checked step; no mode switch follows, so the register is left in mode 1
			// after a successful receipt.
			_fprnClass.InvokeMember("CloseCheck", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при закрытии чека.");
            HardwareLog.Logger.Info("Фискальник Атол. Печать чека завершена.");
        }

        /// <summary>
        /// Registers one receipt row. It writes the row's discount and tax number to the shared
        /// driver properties, calls SaleItemRegistration, then prints the row's free text. Both
        /// properties are written for every row, even rows without them, so values from the
        /// previous row are not left on the driver.
        /// </summary>
        private void AddPosition(CheckRow item)
        {
            // A zero discount skips DiscountType entirely and takes the else branch.
            if (item.DiscountValue != 0)
            {
                HardwareLog.Logger.Info("Фискальник Атол. Регистрация скидки на позицию");
                // SumValue maps to 0 and PercentValue to 1; any other DiscountType leaves the
                // driver's previous DiscountType in place while still sending DiscountValue.
                if (item.DiscountType == DiscountType.SumValue)
                {
                    _fprnClass.InvokeMember("DiscountType", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 0 });
                }
                if (item.DiscountType == DiscountType.PercentValue)
                {
                    _fprnClass.InvokeMember("DiscountType", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1 });
                }
                _fprnClass.InvokeMember("DiscountValue", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { item.DiscountValue });
            }
            else
            {
                // Resets DiscountValue so this row does not inherit the previous row's discount.
                _fprnClass.InvokeMember("DiscountValue", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 0 });
            }

            // A positive TaxNumber is sent as it is, and anything else as type 6, which the log
            // line below names as no VAT. TaxNumber 2 goes out as 2, and TaxNumber 0 as 6.
            if (item.TaxNumber > 0)
            {
                HardwareLog.Logger.Info("Регистрация НДС");
                _fprnClass.InvokeMember("TaxTypeNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { item.TaxNumber });
            }
            else
            {
                HardwareLog.Logger.Info("Регистрация БЕЗ НДС");
                _fprnClass.InvokeMember("TaxTypeNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 6 });
            }
            // Passes text wrap 1 and the row's decimal price cast to double; the discount and tax
            // properties set above are already on the driver when this call reaches EndItem.
            SaleItemRegistration(item.GoodsName, 1, (double)item.Price, item.Qty, item.Departament, item.PaymentItemSign);
            // Free text is printed only after the row is registered, so it follows that row on the
            // check.
            if (!string.IsNullOrEmpty(item.FreeField))
            {
                PrintText(item.FreeField);
            }
        }

        /// <summary>
        /// Prints a barcode and then its digits as a text line. Alignment 1, AutoSize true and
        /// PrintBarcodeText 0 are written on every call, so earlier values on the driver do not
        /// carry over.
        /// </summary>
        private void PrintBarcode(string barCode)
		{
            HardwareLog.Logger.Info("Фискальник Атол. Печать штрих-кода {0}.", barCode);
            HardwareLog.Logger.Info("Фискальник Атол. Проставляем свойства ФР");
            HardwareLog.Logger.Info("Фискальник Атол. Проставляем штрих {0}", barCode);
            _fprnClass.InvokeMember("Barcode", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { barCode });
            bool isQR = false;
            int barCodeType = 1;
            // Only a setting that bool.TryParse reads as true switches to type 84 with Scale 300;
            // a missing, empty, unparseable or "false" value keeps type 1.
            if (bool.TryParse(ConfigurationManager.AppSettings["IsQRBarcodeType"], out isQR) && isQR)
            {
                _fprnClass.InvokeMember("Scale", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 300 });

                barCodeType = 84;
            }
            HardwareLog.Logger.Info("Фискальник Атол. Проставляем тип штриха {0}", barCodeType);
            _fprnClass.InvokeMember("BarcodeType", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { barCodeType });
            HardwareLog.Logger.Info("Фискальник Атол. Проставляем выравнивание {0}", 1);
            _fprnClass.InvokeMember("Alignment", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1 });
            HardwareLog.Logger.Info("Фискальник Атол. Проставляем авторазмер {0}", true);
            _fprnClass.InvokeMember("AutoSize", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { true });
            HardwareLog.Logger.Info("Фискальник Атол. Проставляем местоположение текста {0}", 0);
			_fprnClass.InvokeMember("PrintBarcodeText", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 0 });
			HardwareLog.Logger.Info("Фискальник Атол. Печатаем штрих");
            _fprnClass.InvokeMember("PrintBarcode", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            // Checked before PrintText, whose own driver call replaces the result code.
            CheckError("Ошибка при печати штрих-кода.");
            // The digits are printed again as a plain wrapped line through PrintText, which also
            // replaces the driver's Caption.
            PrintText(barCode);
            HardwareLog.Logger.Info("Фискальник Атол. Печать штрих-кода завершена.");
        }

        /// <summary>
        /// Records a cash deposit: mode 1 with CashierPassword, NewDocument, then CashIncome with
        /// the amount in Summ. The decimal amount is cast to double, so 1000.50m reaches the driver
        /// as 1000.5.
        /// </summary>
        public override void InsertCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Внесение наличных. Сумма: {0}.", summ);
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим регистрации");
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { CashierPassword });
            SetKKMMode(1);
            HardwareLog.Logger.Info("Фискальник Атол. Создаем новый документ");
            // NewDocument is checked on its own, so a refusal stops the deposit before any amount
            // is registered.
            _fprnClass.InvokeMember("NewDocument", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при вызове метода Новый документ.");
            // Summ is written after NewDocument and before CashIncome, which takes the amount from
            // this property.
            _fprnClass.InvokeMember("Summ", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { (double)summ });
            HardwareLog.Logger.Info("Фискальник Атол. Регистрируем внесение");
            _fprnClass.InvokeMember("CashIncome", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации внесения.");
            HardwareLog.Logger.Info("Фискальник Атол. Внесение наличных завершено");
        }

        /// <summary>
        /// Follows the same sequence as InsertCash with CashOutcome in place of CashIncome; a
        /// failure at either checked step throws after CheckError has tried to cancel the open
        /// document.
        /// </summary>
        public override void RemoveCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Изъятие наличных. Сумма: {0}.", summ);
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим регистрации");
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { CashierPassword });
            SetKKMMode(1);
            HardwareLog.Logger.Info("Фискальник Атол. Создаем новый документ");
            _fprnClass.InvokeMember("NewDocument", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при вызове метода Новый документ."); ;

            _fprnClass.InvokeMember("Summ", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { (double)summ });
            HardwareLog.Logger.Info("Фискальник Атол. Регистрируем изъятие");
            _fprnClass.InvokeMember("CashOutcome", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации изъятия.");
            HardwareLog.Logger.Info("Фискальник Атол. Изъятие наличных завершено");
        }

        /// <summary>
        /// Registers a single-item return as its own document: mode 1, the return properties, the
        /// driver's Return method, then CloseCheck. Password is not set here. The mode switch runs
        /// with the last value written: CashierPassword after ConnectToDevice, receipts and cash
        /// movements, or "30" after reports, caption programming and non-fiscal printing.
        /// </summary>
        public override void Return(BuyReturn buyReturn)
        {
			HardwareLog.Logger.Info("Фискальник Атол. Return. Операция возврата. Товар: {0}. Цена: {1:C}. Количество: {2} Тип {3}",
                new object[] { buyReturn.ProductName, buyReturn.Price, buyReturn.Qty, buyReturn.PayType });
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим регистрации");
            SetKKMMode(1);
            CheckError("Ошибка открытия документа регистрации возврата.");
            HardwareLog.Logger.Info("Фискальник Атол. Указываем параметры возврата");
            
            // DiscountValue is zeroed so a discount left by the last receipt row does not apply to
            // the returned item.
            _fprnClass.InvokeMember("DiscountValue", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 0 });
            _fprnClass.InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { buyReturn.ProductName });
            _fprnClass.InvokeMember("Price", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { (double)buyReturn.Price });
            _fprnClass.InvokeMember("Quantity", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { buyReturn.Qty });
			// PayType goes straight into TypeClose, the same property receipts fill with 0 for
			// cash and 1 for card.
			_fprnClass.InvokeMember("TypeClose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { buyReturn.PayType });
            // CheckType 2 here against 1 for sales; PrintFiscalDocument writes 1 again before its
            // next OpenCheck.
            _fprnClass.InvokeMember("CheckType", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 2 });
            _fprnClass.InvokeMember("Department", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { buyReturn.Departament });
            // Same tax rule as AddPosition: a positive TaxNumber is sent as is, anything else as
            // type 6.
            if (buyReturn.TaxNumber > 0)
            {
                HardwareLog.Logger.Info("Регистрация НДС");
                _fprnClass.InvokeMember("TaxTypeNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { buyReturn.TaxNumber });
            }
            else
            {
                HardwareLog.Logger.Info("Регистрация БЕЗ НДС");
                _fprnClass.InvokeMember("TaxTypeNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 6 });
            }
            HardwareLog.Logger.Info("Фискальник Атол. Регистрируем возврат");
            // All properties above must be in place before this call; its CheckError tries to
            // cancel the open document on failure.
            _fprnClass.InvokeMember("Return", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка регистрации возврата.");
            HardwareLog.Logger.Info("Фискальник Атол. Закрываем документ возврата");
            _fprnClass.InvokeMember("CloseCheck", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка регистрации возврата.");
            HardwareLog.Logger.Info("Фискальник Атол. Return. Операция возврата завершена.");
        }

        /// <summary>
        /// Programs six header lines in mode 4 with password "30", writing entry i to caption
        /// purpose i, so purposes 0 to 5 get headerLines[0] to headerLines[5]. A list shorter than
        /// six throws ArgumentOutOfRangeException partway. By then the earlier lines are written,
        /// and the register is left in mode 4. Entries after the sixth are never read.
        /// </summary>
        public override void  SetCheckHeader(List<string> headerLines, bool printBorder)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Установка заголовка чека");
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим программирования");
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { "30" });
            SetKKMMode(4);
            for (int i = 0; i < 6; i++)
            {
                // SetCaption uses both CaptionPurpose and Caption, so both are written before
                // every call.
                _fprnClass.InvokeMember("CaptionPurpose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { i });
                _fprnClass.InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { headerLines[i] });
                HardwareLog.Logger.Info("Фискальник Атол. Отправляем заголовок в ФР");
                _fprnClass.InvokeMember("SetCaption", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
                CheckError("Ошибка установки заголовка чека.");
            }
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим выбора");
            // Returns to mode 0 only after all six lines were accepted.
            SetChooseMode();
            HardwareLog.Logger.Info("Фискальник Атол. Установка заголовка чека завершена");
        }

        /// <summary>
        /// Programs footer lines into caption purposes starting at 69, one per list entry, so three
        /// lines go to 69, 70 and 71. Purposes past the list's end are not touched. An empty list
        /// writes nothing but still switches to mode 4 and back to 0.
        /// </summary>
        public override void SetCheckFooter(List<string> footerLines)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Установка футера чека");
            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим программирования");
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { "30" });
            SetKKMMode(4);
            for (int i = 0; i < footerLines.Count; i++)
            {
                // Purpose is set before Caption here, the reverse of SetDepartaments; both must be
                // in place before SetCaption.
                _fprnClass.InvokeMember("CaptionPurpose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 69 + i });
                if (i > footerLines.Count - 1)
                {
                    _fprnClass.InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { string.Empty });
                }
                else
                {
                    _fprnClass.InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { footerLines[i] });
                }
                HardwareLog.Logger.Info("Фискальник Атол. Отправляем футер в ФР");
                _fprnClass.InvokeMember("SetCaption", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
                CheckError("Ошибка при установке футера чека.");
            }
            // Back to mode 0, reached only if every footer line was accepted.
            SetChooseMode();
            HardwareLog.Logger.Info("Фискальник Атол. Установка футера чека завершена");
        }

        /// <summary>
        /// Wraps the driver's CurrentDeviceIndex; both accessors run CheckError, so reading or
        /// writing it can throw SystemException.
        /// </summary>
        public int CurrentDeviceIndex
        {
            get
            {
                var result = 0;
                object index = _fprnClass.InvokeMember("CurrentDeviceIndex", System.Reflection.BindingFlags.GetProperty, null, _printer, null);
                CheckError("Ошибка получения индекса устройства.");
                // The driver value is converted through its string form, and an unparseable value
                // gives 0.
                Int32.TryParse(index.ToString(), out result);
                return result;
            }
            set
            {
                _fprnClass.InvokeMember("CurrentDeviceIndex", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { value });
                CheckError("Ошибка установки индекса устройства.");
            }
        }

        /// <summary>
        /// Wraps the driver's DeviceEnabled flag. The getter does not call CheckError, but the
        /// setter does, so disabling through Dispose or ReleaseDevice can throw.
        /// </summary>
        public bool DeviceEnabled
        {
            get
            {
                bool res;
                // The returned value is converted through ToString and parsed back, so true
                // becomes "True" and then true; a value that does not parse gives false.
                Boolean.TryParse(_fprnClass.InvokeMember("DeviceEnabled", System.Reflection.BindingFlags.GetProperty, null, _printer, null).ToString(), out res);
                return res;
            }
            set
            {
                _fprnClass.InvokeMember("DeviceEnabled", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { value });
                CheckError("Ошибка установки признака Включено для устройства.");
            }
        }

        /// <summary>
        /// Turns DeviceEnabled off through the checked setter, so a driver error while disabling
        /// throws out of Dispose.
        /// </summary>
        public override void Dispose()
        {
            DeviceEnabled = false;
        }

        public string ErrorString
        {
            get { return fErrorString; }
            set { fErrorString = value; }
        }

        public bool IsDevideZRreportBySection
        {
            get { return fIsDevideZRreportBySection; }
            set { fIsDevideZRreportBySection = value; }
        }

        /// <summary>
        /// Has the same effect as Dispose: clears DeviceEnabled on the driver through the checked
        /// setter, with log lines around it.
        /// </summary>
        public override void ReleaseDevice()
        {
            HardwareLog.Logger.Info("Фискальник Атол. Освобождение ФР");
            DeviceEnabled = false;
            HardwareLog.Logger.Info("Фискальник Атол. Освобождение ФР завершено");
        }

        /// <summary>
        /// Writes the names of the first three departments of the list to caption purposes 36, 37
        /// and 38; a purpose the list does not reach gets its placeholder name, such as "3 отдел".
        /// The device stays in mode 4 afterwards.
        /// </summary>
        public override void SetDepartaments(List<Departament> dep)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Запись отделов");

            HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим программирования");
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { "30" });
            SetKKMMode(4);
            HardwareLog.Logger.Info("Фискальник Атол. Запись 1 отдела");
            // Caption is written before CaptionPurpose for each department; only a missing list
            // entry gets the placeholder, and a present entry's Name is sent as it is.
            _fprnClass.InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { dep.Count > 0 ? dep[0].Name : "1 отдел" });
            _fprnClass.InvokeMember("CaptionPurpose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 36 });
            _fprnClass.InvokeMember("SetCaption", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при установке названия отдела.");
            HardwareLog.Logger.Info("Фискальник Атол. Запись 2 отдела");
            _fprnClass.InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { dep.Count > 1 ? dep[1].Name : "2 отдел" });
            _fprnClass.InvokeMember("CaptionPurpose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 37 });
            _fprnClass.InvokeMember("SetCaption", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при установке названия отдела.");
            HardwareLog.Logger.Info("Фискальник Атол. Запись 3 отдела");
            _fprnClass.InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { dep.Count > 2 ? dep[2].Name : "3 отдел" });
            _fprnClass.InvokeMember("CaptionPurpose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 38 });
            _fprnClass.InvokeMember("SetCaption", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при установке названия отдела.");
        }

        /// <summary>
        /// Mode 0, used after caption programming and after a cancelled check.
        /// </summary>
        private void SetChooseMode()
        {
            SetKKMMode(0);
        }

        /// <summary>
        /// Prints in mode 2 with the "30" password. Each row becomes a text line from
        /// CreateSaleItemString, followed by its FreeField. The total printed is the cash, card and
        /// non-cash payments together, with two decimals; for example, 150.5 prints as
        /// "ИТОГО: 150.50". The method ends with the programmed footer.
        /// </summary>
        public override void PrintNonFiscalDocument(FiscalCheck check)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Печать нефискального чека");
            if (_printer == null) return;
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { "30" });
            SetKKMMode(2);
            // Set once here; PrintText sets TextWrap 1 again for every line it prints.
            _fprnClass.InvokeMember("TextWrap", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1 });
            
            foreach (CheckRow item in check.CheckRows)
            {
                HardwareLog.Logger.Info("Фискальник Атол. Печать строки чека");
                // Rows are printed as text only; nothing here registers a sale with the driver.
                PrintText(CreateSaleItemString(item));
                if (!string.IsNullOrEmpty(item.FreeField))
                {
                    PrintText(item.FreeField);
                }
            }
            PrintText(string.Format("ИТОГО: {0:f2}", check.CashPayment + check.CardPayment + check.BeznalPayment));
			if (check.BarCode != 0)
			{
				// Printed after the total line and before the footer.
				PrintBarcode(check.BarCode.ToString());
			}
			// No mode switch follows, so the register stays in mode 2 afterwards.
			_fprnClass.InvokeMember("PrintFooter", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при печати футера.");
        }

        /// <summary>
        /// The password argument is not passed on; the receipt runs with CashierPassword, like the
        /// one-argument overload.
        /// </summary>
        public override void PrintFiscalDocument(FiscalCheck check, int password)
        {
            PrintFiscalDocument(check);
        }

        /// <summary>
        /// Prints the given text between the register's header and footer in mode 2 with password
        /// "30", as one PrintText call with wrapping on; no check is opened.
        /// </summary>
        public override void PrintNonFiscalDocumentBankCheck(string check)
        {
            HardwareLog.Logger.Info("Фискальник Атол. Печать нефискального чека");
            if (_printer == null) return;
            _fprnClass.InvokeMember("Password", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { "30" });
            SetKKMMode(2);
            _fprnClass.InvokeMember("TextWrap", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1 });
            _fprnClass.InvokeMember("PrintHeader", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при печати заголовка.");
            PrintText(check);

            _fprnClass.InvokeMember("PrintFooter", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при печати футера.");
        }

        /// <summary>
        /// Reads the driver's ResultDescription as text; CheckError and CancelDocument put it into
        /// their exception messages.
        /// </summary>
        private string GetResultDescription()
        {
            HardwareLog.Logger.Info("Получаем описание ошибки");
            return _fprnClass.InvokeMember("ResultDescription", System.Reflection.BindingFlags.GetProperty, null, _printer, null).ToString();
        }

        /// <summary>
        /// Reads ResultCode through its string form; CheckError treats 0 as success of the most
        /// recent driver call.
        /// </summary>
        private int GetResultCode()
        {
            HardwareLog.Logger.Info("Получаем код результата выполнения операции");
            int res = -1;
            Int32.TryParse(_fprnClass.InvokeMember("ResultCode", System.Reflection.BindingFlags.GetProperty, null, _printer, null).ToString(), out res);
            return res;
        }

        /// <summary>
        /// Runs after each driver call. A zero ResultCode only logs success; any other code builds
        /// the exception from errorText, a newline and the driver's description. A failed
        /// OpenCheck, for example, throws "Ошибка при открытии чека" followed by the driver text.
        /// Only the latest call's code is seen, so this must run right after the call it guards.
        /// </summary>
        private void CheckError(string errorText)
        {
            HardwareLog.Logger.Info("Проверяем успешность выполнения");
            int resultCode = GetResultCode();
            if (resultCode != 0)
            {
                // Read before CancelDocument, whose own driver calls would change the result the
                // description belongs to.
                string resultDescription = GetResultDescription();
                
                // Code -3807 is excluded from the cancel attempt. CancelDocument checks its own
                // cancel without coming back here, so a cancel that fails will throw from inside
                // this method before the outer exception is built.
                if (resultCode != -3807)
				{
					CancelDocument(resultCode);
				}
                throw new SystemException(errorText + Environment.NewLine + resultDescription);
            }
            HardwareLog.Logger.Info("Выполнено успешно");
        }

        /// <summary>
        /// Writes Mode and invokes SetMode, then checks the result, so Mode must be written right
        /// before SetMode. The modes used here are 0 after programming and cancels, 1 for
        /// registration, 2 for X reports and non-fiscal printing, 3 for Z reports and 4 for
        /// programming.
        /// </summary>
        private void SetKKMMode(int mode)
        {
            HardwareLog.Logger.Info("Перевод ФР в режим {0}", mode);
            _fprnClass.InvokeMember("Mode", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { mode });
            _fprnClass.InvokeMember("SetMode", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при установке режима.");
        }

        /// <summary>
        /// Cancels the register's open check, if there is one. GetStatus refreshes the driver
        /// state, then CheckState is compared with "0" as a string, and any other value counts as
        /// an open check. After a successful cancel the register goes to mode 0; with no open check
        /// nothing changes. Called from ConnectToDevice, PrintFiscalDocument and CheckError.
        /// </summary>
        public override void CancelDocument(int errorCode=0)
        {
            HardwareLog.Logger.Info("Проверяем состояние чека");
            _fprnClass.InvokeMember("GetStatus", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            string checkState = _fprnClass.InvokeMember("CheckState", System.Reflection.BindingFlags.GetProperty, null, _printer, null).ToString();
            if (checkState != "0")
            {
                HardwareLog.Logger.Info("Есть незакрытый чек, закрываем его");
                _fprnClass.InvokeMember("CancelCheck", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
                // When this throws, the message names only the failed cancel; a calling
                // CheckError's errorText never appears.
                if (GetResultCode() != 0)
                {
                    throw new SystemException("Ошибка при отмене чека." + Environment.NewLine + GetResultDescription());
                }
				HardwareLog.Logger.Info("Фискальник Атол. Переходим в режим выбора");
				// Leaves the register in mode 0, so callers that go on must switch to their own
				// mode afterwards, as PrintFiscalDocument does.
				SetKKMMode(0);
			}
        }

        /// <summary>
        /// Calls the driver's Registration method and checks the result; it sets no properties of
        /// its own.
        /// </summary>
        private void Registration()
        {
            _fprnClass.InvokeMember("Registration", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации.");
        }

        /// <summary>
        /// Sets TypeClose and closes the check, with a single CheckError after CloseCheck.
        /// </summary>
        private void CloseCheck(int typeClose)
        {
            HardwareLog.Logger.Info("Указываем тип закрытия {0}", typeClose);
            _fprnClass.InvokeMember("TypeClose", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { typeClose });
            HardwareLog.Logger.Info("Закрываем чек");
            _fprnClass.InvokeMember("CloseCheck", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при закрытии чека.");
        }

        /// <summary>
        /// Writes attribute 1021 with CashierName, then sets ReportType and runs Report;
        /// PrintZReport passes 1 and PrintXReport passes 2.
        /// </summary>
        private void PrintReport(int reportType)
        {
            _fprnClass.InvokeMember("AttrNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { 1021 });
            _fprnClass.InvokeMember("AttrValue", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { CashierName });
            _fprnClass.InvokeMember("WriteAttribute", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            HardwareLog.Logger.Info("Указываем тип отчета {0}", reportType);
            _fprnClass.InvokeMember("ReportType", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { reportType });
            HardwareLog.Logger.Info("Печатаем отчет");
            _fprnClass.InvokeMember("Report", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при печати отчета.");
        }

        /// <summary>
        /// Sets name, wrap, price, quantity and department between BeginItem and EndItem, and
        /// checks only after EndItem.
        /// </summary>
        private void SaleItemRegistration(string name, int textWrap, double price, double qty, int departament, int paymentItemSign)
        {
            HardwareLog.Logger.Info("Регистрация строки продажи");
            HardwareLog.Logger.Info("Name: {0}; TextWrap: {1}; Price: {2}; Qty: {3}; Departament: {4}", name, textWrap, price, qty, departament);
            _fprnClass.InvokeMember("BeginItem", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            _fprnClass.InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { name });
            _fprnClass.InvokeMember("TextWrap", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { textWrap });
            _fprnClass.InvokeMember("Price", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { price });
            _fprnClass.InvokeMember("Quantity", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { qty });
            _fprnClass.InvokeMember("Department", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { departament });
            // A paymentItemSign of 0 skips ItemType, leaving that driver property at whatever
            // value it last held.
            if (paymentItemSign != 0)
            {
                _fprnClass.InvokeMember("ItemType", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { paymentItemSign });
            }
            _fprnClass.InvokeMember("EndItem", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при регистрации.");
            HardwareLog.Logger.Info("Регистрация строки продажи завершена");
        }

        /// <summary>
        /// Sets TaxTypeNumber and checks the result; only taxNumber reaches the driver.
        /// </summary>
        private void TaxRegistration(int taxNumber, double summ, int destination = 1)
        {
            HardwareLog.Logger.Info("Регистрация НДС");
            _fprnClass.InvokeMember("TaxTypeNumber", System.Reflection.BindingFlags.SetProperty, null, _printer, new object[] { taxNumber });
            CheckError("Ошибка при регистрации НДС.");
            HardwareLog.Logger.Info("Регистрация НДС завершена");
        }

        /// <summary>
        /// Refreshes status with GetStatus, then reads SessionOpened. That value is cast straight
        /// to bool, so a non-bool result throws InvalidCastException instead of being parsed as in
        /// DeviceEnabled.
        /// </summary>
        public override bool  DayOpened()
        {
            HardwareLog.Logger.Info("Проверка открыта ли смена в ФР");
            bool Res = false;
            _fprnClass.InvokeMember("GetStatus", System.Reflection.BindingFlags.InvokeMethod, null, _printer, null);
            CheckError("Ошибка при получении статуса ККМ");
            Res = (bool)_fprnClass.InvokeMember("SessionOpened", System.Reflection.BindingFlags.GetProperty, null, _printer, null);
            HardwareLog.Logger.Info(Res ? "Смена открыта" : "Смена закрыта");
            return Res;
		}

        /// <summary>
        /// Returns true without asking the driver.
        /// </summary>
        public override bool IsPaperPresent()
        {
            return true;
        }

        public override void SetArts(List<Art> arts, int DepNum)
        {
        }

        public override void SetCashierName(string cashierName)
        {
        }

        #endregion

        /// <summary>
        /// Returns a new empty list on every call, without asking the driver for devices.
        /// </summary>
        public override List<string> GetDeviceList()
        {
            return new List<string>();
        }

        public override void PrintArbitraryNonFiscalDocument(List<string> rows)
        {
        }
    }
}
