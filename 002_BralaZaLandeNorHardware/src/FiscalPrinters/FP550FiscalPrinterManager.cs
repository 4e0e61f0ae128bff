/*
 * Drives an FP550 fiscal printer through the Fp550Wrapper driver, implementing
 * FiscalPrinterManagerBase by turning each receipt, report or cash operation into a series of
 * numbered driver commands with text parameters. Every command goes through ExecuteCommand, which
 * logs it under a readable name from the commands table, sends it with dll.Cmdline and checks the
 * reply. An "ER" reply cancels the open document, collects the device's status flags from the
 * statuses table and throws, and a "NO" reply throws at once. A port must be opened with
 * ConnectToDevice, either directly or through the two-argument constructor, before any command is
 * sent, and ReleaseDevice closes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BralaZa.LandeNor.Hardware.Common;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    public class FP550FiscalPrinterManager : FiscalPrinterManagerBase, IDisposable
    {
        /// <summary>
        /// Command numbers passed to dll.Cmdline. CANCEL_COMMAND is also the one ExecuteCommand
        /// tests so that a failing cancel does not try to cancel itself.
        /// </summary>
        const int CANCEL_COMMAND = 0x39;
        const int DAY_REPORT_COMMAND = 0x45;
        const int CASH_IN_OR_OUT_COMMAND = 0x46;
        const int RETURN_COMMAND = 0x042E;
        const int ITEM_RETURN_COMMAND = 0x0419;
        const int OPEN_NON_FISCAL_RECEIPT_COMMAND = 0x26;
        const int CLOSE_NON_FISCAL_RECEIPT_COMMAND = 0x27;
        const int PRINT_NON_FISCAL_TEXT_COMAND = 0x2A;
        const int PRINT_BAR_CODE_COMMAND = 0x54;
        const int OPEN_FISCAL_RECEIPT_COMMAND = 0x30;
        const int CLOSE_FISCAL_RECEIPT_COMMAND = 0x38;
        const int REGISTER_ITEM_COMMAND = 0x31;
        const int PAY_COMMAND = 0x35;

        /// <summary>
        /// Driver instance created with the manager. It is shared by every command, by the status
        /// queries and by Open and Close.
        /// </summary>
        Fp550Wrapper dll = new Fp550Wrapper();

        /// <summary>
        /// Status code to label, filled once by InitStatusesDictionary. Its keys are the codes
        /// GetCurrentStatus asks the driver about when an error occurs.
        /// </summary>
        private Dictionary<int, string> statuses = new Dictionary<int, string>();
        /// <summary>
        /// Command number to a readable name, used only in log and error text. A number missing
        /// from it is shown as the bare number.
        /// </summary>
        private Dictionary<int, string> commands = new Dictionary<int, string>();

        /// <summary>
        /// Fills the lookup tables but opens no port, so ConnectToDevice must be called before any
        /// command. The Init methods use Dictionary.Add, which throws on a repeated key, so each
        /// table may be filled only once per instance.
        /// </summary>
        public FP550FiscalPrinterManager()
        {
            InitStatusesDictionary();
            InitCommandsDictionary();
        }

        public FP550FiscalPrinterManager(string portName, string cashierName) 
        {
            InitStatusesDictionary();
            InitCommandsDictionary();
            // Opens the port straight away, so a bad port name or an unreachable printer makes the
            // constructor throw.
            ConnectToDevice(portName);
        }


        public override bool DayOpened()
        {
            // Reports the day as open without asking the printer.
            return true;
          
        }

        /// <summary>
        /// Single path for all device commands. A reply containing "OK" is treated as success and
        /// checked first, so "OK" wins even if "ER" also appears. A reply with none of "OK", "ER"
        /// or "NO" is returned without being raised as an error.
        /// </summary>
        private string ExecuteCommand(int commandNumber, string parameters = "")
        {
            StringBuilder errorMessage = new StringBuilder();

            string commandDescription = commandNumber.ToString();
            if (this.commands.ContainsKey(commandNumber))
            {
                commandDescription = string.Format("{0} (код: {1})", this.commands[commandNumber], commandNumber);
            }
           

            HardwareLog.Logger.Info("FP550FiscalPrinterManager.ExecuteCommand: Выполнение: {0} с параметрами {1}", commandDescription, parameters);

            string retVal = dll.Cmdline(commandNumber, parameters);
            if (retVal.Contains("OK"))
            {
                HardwareLog.Logger.Info("FP550FiscalPrinterManager.ExecuteCommand: Успешно!");
            }
            else
            {
                if (retVal.Contains("ER"))
                {
                    // Cancelling from within CancelDocument's own failure would recurse without
                    // end, so a failed cancel only collects status and throws.
                    if (commandNumber != CANCEL_COMMAND)
                    {
                        // The cancel runs before the status query, so the flags in the message
                        // describe the printer after the cancel. If the cancel itself fails, its
                        // exception replaces the one for the original command.
                        this.CancelDocument();
                    }
                    string status = this.GetCurrentStatus();
                    // Empty for most commands, and an empty value is left out of the message.
                    string additionalInfo = this.GetAdditionalInfoByError(commandNumber, retVal);

                    errorMessage.AppendLine("FP550FiscalPrinterManager.ExecuteCommand: Ошибка выполнения команды!");
                    if (!string.IsNullOrEmpty(additionalInfo))
                    {
                        errorMessage.AppendLine(additionalInfo);
                    }
                    errorMessage.AppendLine(status);
                    // Every caller stops at the failing step. For example, a failed item line in
                    // PrintFiscalDocument means the payment and close commands are never sent.
                    throw new SystemException(errorMessage.ToString());
                }
                else if (retVal.Contains("NO"))
                {
                    errorMessage.AppendLine("FP550FiscalPrinterManager.ExecuteCommand: Ошибка выполнения команды!");
                    errorMessage.AppendLine("FP550FiscalPrinterManager.ExecuteCommand: ФР не включен или нет связи!");
                    throw new SystemException(errorMessage.ToString());
                }
            }

            return retVal;
           
        }

        public override bool CheckConnectionToFP()
        {
            // Returns true without querying the device.
            return true;
        }

        /// <summary>
        /// Only the open-non-fiscal-receipt command has extra decoding. Any other command yields an
        /// empty string.
        /// </summary>
        string GetAdditionalInfoByError(int commandNumber, string result)
        {
            string retVal = string.Empty;
            if (commandNumber == OPEN_NON_FISCAL_RECEIPT_COMMAND)
            {
                string error = this.GetOpenNonFiscalReceiptError(result);
                HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintNonFiscalDocument: Ошибка открытия нефискаьного документа");
                HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintNonFiscalDocument: {0}", error);
                retVal = error;
            }

            return retVal;
        }

        string GetCurrentStatus()
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.GetCurrentStatus: Получаем статусы ФР");

            StringBuilder status = new StringBuilder();
            status.AppendLine("Состояние ФР на момент ошибки:");
            foreach(int statusCode in this.statuses.Keys)
            {
                // Queries the driver once per table entry. A reply of exactly "1" prints Yes, and
                // anything else prints No.
                status.AppendLine(string.Format("{0}: {1}", statuses[statusCode], this.dll.Status(statusCode) == "1" ? "Yes" : "No"));
            }

            HardwareLog.Logger.Info("FP550FiscalPrinterManager.GetCurrentStatus: {0}", status.ToString());

            return status.ToString();
          

        }

        public override void ConnectToDevice(string ComPortName) 
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.ConnectToDevice: Подключаем ФР FP550 на порту {0}", ComPortName);

            int portIndex;
            // Drops the first three characters and parses the rest, so "COM3" gives port index 3.
            // A name shorter than three characters makes Remove throw ArgumentOutOfRangeException
            // before the ArgumentException below.
            if (!int.TryParse(ComPortName.Remove(0, 3), out portIndex))
            {
                throw new System.ArgumentException("FP550FiscalPrinterManager.ConnectToDevice: Неверно указан порт ФР!");
            }

            HardwareLog.Logger.Info("FP550FiscalPrinterManager.ConnectToDevice: Создаем экземпляр класса драйвера");
            
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.ConnectToDevice: Открываем порт {0} на скорости 115200", ComPortName);
            
            // Opens at a fixed 115200 baud, 8 data bits, no parity, 1 stop bit. A reply of
            // "000000" is treated as failure, and any other reply counts as an open port.
            string result = dll.Open(portIndex, "115200,n,8,1");
            if (result == "000000")
            {
                throw new System.ArgumentException("FP550FiscalPrinterManager.ConnectToDevice: ФР недоступен! Возможно он выключен, не подключен к компьютеру, неверные параметры порта или по другой причине");
            }

            HardwareLog.Logger.Info("FP550FiscalPrinterManager.ConnectToDevice: Порт открыт");
        }

        public override void CancelDocument(int errorCode = 0)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.CancelDocument: Отменяем документ");
            // Throws through ExecuteCommand if the printer answers "ER" or "NO".
            ExecuteCommand(CANCEL_COMMAND);
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.CancelDocument: Завершено");
        }

        public override List<string> GetDeviceList()
        {
            throw new System.NotSupportedException();
        }

        public override void InsertCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.InsertCash: Внесение наличных");

            // The plus sign selects cash in on the shared cash command, with two decimals and a
            // point: 100 becomes "+100.00".
            string parameters = string.Format(CultureInfo.InvariantCulture, "+{0:F2}", summ);

            ExecuteCommand(CASH_IN_OR_OUT_COMMAND, parameters);
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.InsertCash: Завершено");
        }

        public override void PrintArbitraryNonFiscalDocument(List<string> rows)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintArbitraryNonFiscalDocument: Печать произвольного нефискального документа");

            // Each call to ExecuteCommand can throw, so a failure partway leaves no later rows
            // printed. On an "ER" reply, ExecuteCommand has already cancelled the document.
            this.ExecuteCommand(OPEN_NON_FISCAL_RECEIPT_COMMAND);
            foreach (string row in rows)
            {
                ExecuteCommand(PRINT_NON_FISCAL_TEXT_COMAND, row);
            }

            this.ExecuteCommand(CLOSE_NON_FISCAL_RECEIPT_COMMAND);

            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintArbitraryNonFiscalDocument: Завершено");
        }

        public override void PrintFiscalDocument(FiscalCheck check)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintFiscalDocument: Печать чека");

            // Opens the fiscal receipt with fixed parameters. The check's own data does not affect
            // them.
            this.ExecuteCommand(OPEN_FISCAL_RECEIPT_COMMAND, string.Format("{0},{1},{2},{3}", 1, "0000", "0001", "I"));

            foreach (CheckRow row in check.CheckRows)
            {
                // Price and quantity are written with a point whatever the machine's culture, for
                // example "A12.5*2".
                string itemString = string.Format(CultureInfo.InvariantCulture, "{0}\tA{1}*{2}", row.GoodsName, row.Price, row.Qty);

                // A zero discount adds nothing. Otherwise the sign is flipped and appended.
                if (row.DiscountValue != 0)
                {
                    switch (row.DiscountType)
                    {
                        // An amount discount is appended after ';', so 5 gives
                        // "Bread\tA12.5*2;-5".
                        case 0:
                            {
                                HardwareLog.Logger.Info("Регистрация позиции продажи со скидкой в виде суммы");
                                itemString += string.Format(CultureInfo.InvariantCulture, ";{0}", -row.DiscountValue);

                                break;
                            }
                        // A percent discount is appended after ',', so 10 gives
                        // "Bread\tA12.5*2,-10". A DiscountType other than 0 or 1 appends nothing,
                        // and the item is sent without a discount.
                        case 1:
                            {
                                HardwareLog.Logger.Info("Регистрация позиции продажи со скидкой в виде процентов");
                                itemString += string.Format(CultureInfo.InvariantCulture, ",{0}", -row.DiscountValue);

                                break;
                            }
                    }
                }

                this.ExecuteCommand(REGISTER_ITEM_COMMAND, itemString);
            }

            // Payment text starts with a tab. A sale adds "P" and the amount, for example 25
            // becomes "\tP25.00", and a return adds "C". Any other check type sends only the tab.
            string payString = "\t";

            if (check.CheckType == Common.FiscalCheckType.Sale)
            {
                // Only CashPayment is sent, so the whole check is paid as one cash amount.
                payString += string.Format(CultureInfo.InvariantCulture, "P{0:F2}", check.CashPayment);
            }
            else if (check.CheckType == Common.FiscalCheckType.Return)
            {
                payString += string.Format(CultureInfo.InvariantCulture, "C{0:F2}", check.CashPayment);
            }

            HardwareLog.Logger.Info("Регистрация оплаты");
            this.ExecuteCommand(PAY_COMMAND, payString);
            HardwareLog.Logger.Info("Закрытие чека");
            this.ExecuteCommand(CLOSE_FISCAL_RECEIPT_COMMAND);

            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintFiscalDocument: Завершено");
        }

        public override void PrintFiscalDocument(FiscalCheck check, int password)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Private and called nowhere in this class. It sends a fixed first parameter before the
        /// barcode text.
        /// </summary>
        void PrintBarcode(string barCode)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintBarcode: Печать штрих-кода");

            this.ExecuteCommand(PRINT_BAR_CODE_COMMAND, string.Format("{0},{1}", 3, barCode));

            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintBarcode: Завершено");
        }

        public override void PrintNonFiscalDocument(FiscalCheck check)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintNonFiscalDocument: Печать нефискального документа");

            // This printout uses the current culture, unlike the fiscal commands. DateTime.Now and
            // the "C" currency total follow the machine's settings.
            this.ExecuteCommand(OPEN_NON_FISCAL_RECEIPT_COMMAND, "");
            this.ExecuteCommand(PRINT_NON_FISCAL_TEXT_COMAND, string.Format("Date: {0}", DateTime.Now));
            foreach (CheckRow row in check.CheckRows)
            {
                // CreateSaleItemString from the base class builds "name  price x qty unit  sum".
                // For example, price 12.5, Qty 2 and unit "pc" give "Bread  12.50x2pc  25.00",
                // with the decimal mark of the current culture.
                this.ExecuteCommand(PRINT_NON_FISCAL_TEXT_COMAND, this.CreateSaleItemString(row));
            }
            this.ExecuteCommand(PRINT_NON_FISCAL_TEXT_COMAND, string.Format("TOTAL: {0:C}", check.CashPayment));
            this.ExecuteCommand(CLOSE_NON_FISCAL_RECEIPT_COMMAND);
        }

        /// <summary>
        /// Decodes the reply to a failed open-non-fiscal-receipt command. A reply without "ER"
        /// returns a fixed no-error text.
        /// </summary>
        string GetOpenNonFiscalReceiptError(string result)
        {
            if (!result.Contains("ER"))
            {
                return "Нет ошибок";
            }

            string[] resultArray = result.Split(new char[] { ',' });
            string  retVal = string.Empty;
            // Only a reply with exactly three comma-separated fields is decoded, and its third
            // field picks the text. For example, "ER,0,3" gives "Non-fiscal receipt opened". Other
            // shapes or codes return an empty string, which ExecuteCommand then leaves out.
            if (resultArray.Length == 3)
            {
                switch (resultArray[2])
                {
                    case "1":
                        retVal = "Fiscal memory unformatted";
                        break;
                    case "2":
                        retVal = "Fiscal receipt opened";
                        break;
                    case "3":
                        retVal = "Non-fiscal receipt opened";
                        break;
                    case "4":
                        retVal = "Other problems";
                        break;
                }
            }

            return retVal;

        }

        public override void PrintNonFiscalDocumentBankCheck(string check)
        {
        }

        public override void PrintXReport(string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintXReport: Снятие X-отчета");
            // X and Z reports share one command and differ only in the parameter, "3" here and "1"
            // for Z.
            this.ExecuteCommand(DAY_REPORT_COMMAND, "3");
        }

        public override void PrintZReport(string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.PrintZReport: Снятие Z-отчета");
            this.ExecuteCommand(DAY_REPORT_COMMAND, "1");
        }

        public override void ReleaseDevice()
        {
            HardwareLog.Logger.Info("FP550FiscalPrinterManager.ReleaseDevice: Освобождаем устройство");
            // Closes the driver's port. ConnectToDevice opens a port again.
            dll.Close();
        }

        public override void RemoveCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Изъятие наличных");
            // The minus sign selects cash out on the same command used by InsertCash: 100 becomes
            // "-100.00".
            string parameters = string.Format(CultureInfo.InvariantCulture, "-{0:F2}", summ);

            ExecuteCommand(CASH_IN_OR_OUT_COMMAND, parameters);
        }

        public override void Return(BuyReturn buyReturn)
        {
            // With no product name, the item is registered under a fixed label. Price is formatted
            // with two decimals and a point in both branches.
            if (!string.IsNullOrEmpty(buyReturn.ProductName))
            {
                ExecuteCommand(ITEM_RETURN_COMMAND, string.Format(CultureInfo.InvariantCulture, "{0}\tA{1:F}*{2}", buyReturn.ProductName, buyReturn.Price, buyReturn.Qty));
            }
            else
            {
                ExecuteCommand(ITEM_RETURN_COMMAND, string.Format(CultureInfo.InvariantCulture, "{0}\tA{1:F}*{2}", "Возврат", buyReturn.Price, buyReturn.Qty));
            }

            // The second command carries the total as "G-" plus price times quantity. For example,
            // price 12.5 and Qty 2 give "G-25.00". Price is converted to double before
            // multiplying.
            ExecuteCommand(RETURN_COMMAND, string.Format(CultureInfo.InvariantCulture, "G-{0:F}", (double)buyReturn.Price * buyReturn.Qty));
        }

        public override void SetArts(List<Art> arts, int DepNum)
        {
            
        }

        public override void SetCashierName(string cashierName)
        {
        }

        public override void SetCheckFooter(List<string> footerLines)
        {
        }

        public override void SetCheckHeader(List<string> headerLines, bool printBorder)
        {
        }

        public override void SetDepartaments(List<Departament> deps)
        {
            
        }

        public override bool IsPaperPresent()
        {
            // Reports paper as present without querying the device.
            return true;
        }

        /// <summary>
        /// Only the names here appear in logs. Commands such as close-fiscal-receipt and pay are
        /// logged by their number.
        /// </summary>
        void InitCommandsDictionary()
        {
            commands.Add(CANCEL_COMMAND, "Отмена документа");
            commands.Add(DAY_REPORT_COMMAND, "Дневной отчет");
            commands.Add(CASH_IN_OR_OUT_COMMAND, "Внесение/изятие наличных");
            commands.Add(RETURN_COMMAND, "Возврат");
            commands.Add(ITEM_RETURN_COMMAND, "Возврат по позиции");
            commands.Add(OPEN_NON_FISCAL_RECEIPT_COMMAND, "Открытие нефискального документа");
            commands.Add(CLOSE_NON_FISCAL_RECEIPT_COMMAND, "Закрытие нефискального документа");
            commands.Add(PRINT_NON_FISCAL_TEXT_COMAND, "Печать строки нефискального документа");
            commands.Add(PRINT_BAR_CODE_COMMAND, "Печать штрих-кода");
            commands.Add(REGISTER_ITEM_COMMAND, "Добавление позиции чека");
            commands.Add(OPEN_FISCAL_RECEIPT_COMMAND, "Открытие фискального документа");
        }

        /// <summary>
        /// Keys are the status codes passed to dll.Status. Labels may repeat, but keys must not,
        /// because Add throws on a duplicate.
        /// </summary>
        void InitStatusesDictionary()
        {
            statuses.Add(10, "Syntax error");
            statuses.Add(11, "Wrong command");
            statuses.Add(12, "Date, time");
            statuses.Add(13, "No display");
            statuses.Add(14, "Printer mechanizm");
            statuses.Add(15, "Common error");
            statuses.Add(16, "Reserved");
            statuses.Add(17, "Reserved");
            statuses.Add(20, "Memory full");
            statuses.Add(21, "Kitaz rezimas");
            statuses.Add(22, "Memory zero");
            statuses.Add(23, "Reserved");
            statuses.Add(24, "RAM error");
            statuses.Add(25, "Cover not closed");
            statuses.Add(26, "Reserved");
            statuses.Add(27, "Reserved");
            statuses.Add(30, "No paper [P]");
            statuses.Add(31, "No paper [P] soon");
            statuses.Add(32, "No paper [K]");
            statuses.Add(33, "Fiscal receipt opened");
            statuses.Add(34, "No paper soon [K]");
            statuses.Add(35, "Non-fiscal receipt opened");
            statuses.Add(36, "EJ not enough space");
            statuses.Add(37, "Reserved");
            statuses.Add(40, "Auto cutter");
            statuses.Add(41, "Display");
            statuses.Add(42, "Reserved");
            statuses.Add(43, "Reserved");
            statuses.Add(44, "Reserved");
            statuses.Add(45, "Port speed");
            statuses.Add(46, "Port speed");
            statuses.Add(47, "Port speed");
            statuses.Add(50, "Reserved");
            statuses.Add(51, "FM Write error");
            statuses.Add(52, "Serial number");
            statuses.Add(53, "Less then 50 reports left");
            statuses.Add(54, "Filled FM");
            statuses.Add(55, "Common FM error");
            statuses.Add(56, "Reserved");
            statuses.Add(57, "Reserved");
            statuses.Add(60, "Read only FM");
            statuses.Add(61, "VAT number");
            statuses.Add(62, "cmd(89) correct");
            statuses.Add(63, "Fiscalized");
            statuses.Add(64, "VAT rates > 0");
            statuses.Add(65, "Serial number");
            statuses.Add(66, "No FM");
            statuses.Add(67, "Reserved");

        }
    }
}
