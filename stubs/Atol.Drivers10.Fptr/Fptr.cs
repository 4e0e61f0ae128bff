// Stand-in for the ATOL Driver 10 .NET wrapper (Atol.Drivers10.Fptr: IFptr, Fptr, Constants), not the
// real driver. It keeps one cash register in memory (shift, open receipt with its items and payments,
// cash in the drawer, cashier, checked marking codes) and writes every printed document as a plain-text
// block to a journal file.
// Journal: Fptr.JournalPath; by default the environment variable ATOL10_JOURNAL, else
// atol10-journal.txt beside this assembly. Fptr.Device is the register (tests may set PaperPresent or
// ShiftOpenedAt, or replace it with a new KktState to start afresh). A marking code passes the register's
// check when it has the form 01<14 digits>21<serial> and has not been sold already; a closed shift is
// opened by the first fiscal document, as the register does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Atol.Drivers10.Fptr
{
    /// <summary>
    /// An in-memory driver: setParam fills an input table, and each operation reads it. Operations
    /// that end through Done or Fail clear that table, so parameters must be set again before every
    /// call. Results go to a separate output table read through the getParam methods, which give 0,
    /// false, an empty string or an empty array for an absent id. Each operation returns 0 or -1
    /// and keeps the error code and description. Every Fptr instance shares the static Device.
    /// </summary>
    public static class Constants
    {
        public const int LIBFPTR_OK = 0;

        public const int LIBFPTR_PARAM_TEXT = 70001;
        public const int LIBFPTR_PARAM_TEXT_WRAP = 70002;
        public const int LIBFPTR_PARAM_BARCODE = 70003;
        public const int LIBFPTR_PARAM_BARCODE_TYPE = 70004;
        public const int LIBFPTR_PARAM_DATA_TYPE = 70005;
        public const int LIBFPTR_PARAM_SHIFT_STATE = 70006;
        public const int LIBFPTR_PARAM_RECEIPT_TYPE = 70007;
        public const int LIBFPTR_PARAM_RECEIPT_ELECTRONICALLY = 70008;
        public const int LIBFPTR_PARAM_COMMODITY_NAME = 70009;
        public const int LIBFPTR_PARAM_PRICE = 70010;
        public const int LIBFPTR_PARAM_QUANTITY = 70011;
        public const int LIBFPTR_PARAM_MEASUREMENT_UNIT = 70012;
        public const int LIBFPTR_PARAM_TAX_TYPE = 70013;
        public const int LIBFPTR_PARAM_DEPARTMENT = 70014;
        public const int LIBFPTR_PARAM_PAYMENT_TYPE = 70015;
        public const int LIBFPTR_PARAM_PAYMENT_SUM = 70016;
        public const int LIBFPTR_PARAM_SUM = 70017;
        public const int LIBFPTR_PARAM_REPORT_TYPE = 70018;
        public const int LIBFPTR_PARAM_MARKING_CODE_VALIDATION_READY = 70019;

        public const int LIBFPTR_DT_SHIFT_STATE = 1;
        public const int LIBFPTR_DT_RECEIPT_STATE = 2;

        public const int LIBFPTR_RT_CLOSED = 0;
        public const int LIBFPTR_RT_SELL = 1;
        public const int LIBFPTR_RT_SELL_RETURN = 2;

        public const int LIBFPTR_PT_CASH = 0;
        public const int LIBFPTR_PT_ELECTRONICALLY = 1;
        public const int LIBFPTR_PT_PREPAID = 2;
        public const int LIBFPTR_PT_CREDIT = 3;

        public const int LIBFPTR_RT_X = 1;
        public const int LIBFPTR_RT_CLOSE_SHIFT = 2;

        public const int LIBFPTR_IU_PIECE = 0;
        public const int LIBFPTR_IU_KILOGRAM = 11;
        public const int LIBFPTR_IU_MILLILITER = 41;
        public const int LIBFPTR_IU_MINUTE = 70;
        public const int LIBFPTR_IU_HOUR = 71;
        public const int LIBFPTR_IU_DAY = 72;

        public const int LIBFPTR_TW_WORDS = 1;
        public const int LIBFPTR_BT_CODE128 = 1;
        public const int LIBFPTR_BT_QR = 2;
    }

    public interface IFptr
    {
        bool isOpened();
        int open();
        int close();
        void destroy();
        int errorCode();
        string errorDescription();
        void setParam(int paramId, int value);
        void setParam(int paramId, uint value);
        void setParam(int paramId, double value);
        void setParam(int paramId, bool value);
        void setParam(int paramId, string value);
        void setParam(int paramId, byte[] value);
        uint getParamInt(int paramId);
        bool getParamBool(int paramId);
        string getParamString(int paramId);
        byte[] getParamByteArray(int paramId);
        int queryData();
        int cancelReceipt();
        int openShift();
        int cashIncome();
        int cashOutcome();
        int operatorLogin();
        int openReceipt();
        int registration();
        int payment();
        int closeReceipt();
        int report();
        int beginNonfiscalDocument();
        int endNonfiscalDocument();
        int printText();
        int printBarcode();
        int utilFormTlv();
        int beginMarkingCodeValidation();
        int getMarkingCodeValidationStatus();
        int acceptMarkingCode();
        int declineMarkingCode();
    }

    /// <summary>The register the stand-in drives; one per process.</summary>
    public class KktState
    {
        public bool PaperPresent = true;
        public bool ShiftOpen;
        public DateTime ShiftOpenedAt;
        public int ShiftNumber;
        public int DocumentNumber;
        public string Cashier = "";
        public decimal Cash;
        public decimal ShiftSales, ShiftReturns, ShiftIncome, ShiftOutcome;
        public Receipt Receipt;
        public List<string> Document;
        public readonly HashSet<string> SoldMarkingCodes = new HashSet<string>();
    }

    public class Receipt
    {
        public int Type;
        public bool Electronically;
        public readonly List<string> Lines = new List<string>();
        public decimal Total;
        public readonly Dictionary<int, decimal> Payments = new Dictionary<int, decimal>();
        public readonly List<string> MarkingCodes = new List<string>();
    }

    public class Fptr : IFptr
    {
        public static KktState Device = new KktState();
        public static string JournalPath = Environment.GetEnvironmentVariable("ATOL10_JOURNAL")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "atol10-journal.txt");

        // Numbered parameters the manager uses: marking code, its check and its result, the paper flag,
        // the discount, the TLV, the cashier and the buyer's contact.
        const int MarkingCode = 65760, MarkingStatus = 65846, ValidationResult = 65886, ValidationError = 65849,
            ValidationDescription = 65887, RequestSent = 65878, PaperPresentParam = 65594, Tlv = 65624,
            Discount = 65562, CashierName = 1021, TaxSystem = 1055, BuyerContact = 1008, PaperStatusData = 41;

        static readonly string[] PaymentNames = { "НАЛИЧНЫМИ", "ЭЛЕКТРОННЫМИ", "ПРЕДОПЛАТА", "ПОСТОПЛАТА" };

        readonly Dictionary<int, object> input = new Dictionary<int, object>();
        readonly Dictionary<int, object> output = new Dictionary<int, object>();
        bool opened;
        int lastError;
        string lastDescription = "Ошибок нет";
        string checkedCode;
        bool codeAccepted;

        KktState D => Device;

        public bool isOpened() => opened;
        /// <summary>
        /// Opening always succeeds without contacting any device, whereas the real driver tries to
        /// connect and can return an error.
        /// </summary>
        public int open() { opened = true; return Ok(); }
        public int close() { opened = false; return Ok(); }
        public void destroy() { opened = false; }
        public int errorCode() => lastError;
        public string errorDescription() => lastDescription;

        public void setParam(int paramId, int value) => input[paramId] = (double)value;
        public void setParam(int paramId, uint value) => input[paramId] = (double)value;
        public void setParam(int paramId, double value) => input[paramId] = value;
        public void setParam(int paramId, bool value) => input[paramId] = value;
        public void setParam(int paramId, string value) => input[paramId] = value;
        public void setParam(int paramId, byte[] value) => input[paramId] = value;

        public uint getParamInt(int paramId) => output.TryGetValue(paramId, out var v) ? Convert.ToUInt32(v) : 0;
        public bool getParamBool(int paramId) => output.TryGetValue(paramId, out var v) && (bool)v;
        public string getParamString(int paramId) => output.TryGetValue(paramId, out var v) ? (string)v : "";
        public byte[] getParamByteArray(int paramId) => output.TryGetValue(paramId, out var v) ? (byte[])v : new byte[0];

        public int queryData()
        {
            if (!opened) return Fail(2, "Соединение с ККТ не установлено");
            int type = (int)Num(Constants.LIBFPTR_PARAM_DATA_TYPE);
            output.Clear();
            // Only these three data types are answered here, and any other fails with code 3,
            // whereas the real driver supports many more query types.
            if (type == Constants.LIBFPTR_DT_SHIFT_STATE)
                output[Constants.LIBFPTR_PARAM_SHIFT_STATE] = !D.ShiftOpen ? 0 : Expired ? 2 : 1;
            else if (type == Constants.LIBFPTR_DT_RECEIPT_STATE)
                output[Constants.LIBFPTR_PARAM_RECEIPT_TYPE] = D.Receipt == null ? Constants.LIBFPTR_RT_CLOSED : D.Receipt.Type;
            else if (type == PaperStatusData)
                output[PaperPresentParam] = D.PaperPresent;
            else
                return Fail(3, "Неподдерживаемый тип запроса");
            return Done();
        }

        public int operatorLogin()
        {
            D.Cashier = Text(CashierName);
            return Done();
        }

        public int openShift()
        {
            if (D.ShiftOpen) return Fail(68, "Смена открыта - операция невозможна");
            if (!D.PaperPresent) return Fail(44, "Нет бумаги");
            StartShift();
            return Done();
        }

        public int cashIncome() => CashOperation(+1, "ВНЕСЕНИЕ");

        public int cashOutcome() => CashOperation(-1, "ВЫПЛАТА");

        int CashOperation(int sign, string title)
        {
            decimal sum = (decimal)Num(Constants.LIBFPTR_PARAM_SUM);
            if (sum <= 0) return Fail(80, "Некорректная сумма");
            int error = ReadyForDocument();
            if (error != 0) return error;
            if (sign < 0 && sum > D.Cash) return Fail(81, "Недостаточно наличности в денежном ящике");
            D.Cash += sign * sum;
            if (sign > 0) D.ShiftIncome += sum; else D.ShiftOutcome += sum;
            Write(title, "СУММА: " + Money(sum), "НАЛИЧНЫХ В КАССЕ: " + Money(D.Cash));
            return Done();
        }

        public int openReceipt()
        {
            if (D.Receipt != null) return Fail(82, "Чек уже открыт");
            int error = ReadyForDocument();
            if (error != 0) return error;
            var receipt = new Receipt
            {
                Type = (int)Num(Constants.LIBFPTR_PARAM_RECEIPT_TYPE),
                Electronically = Flag(Constants.LIBFPTR_PARAM_RECEIPT_ELECTRONICALLY)
            };
            if (receipt.Type != Constants.LIBFPTR_RT_SELL && receipt.Type != Constants.LIBFPTR_RT_SELL_RETURN)
                return Fail(83, "Неверный тип чека");
            receipt.Lines.Add(receipt.Type == Constants.LIBFPTR_RT_SELL ? "ПРИХОД" : "ВОЗВРАТ ПРИХОДА");
            if (input.ContainsKey(TaxSystem)) receipt.Lines.Add("СНО: " + Num(TaxSystem));
            if (input.ContainsKey(BuyerContact)) receipt.Lines.Add("ПОКУПАТЕЛЬ: " + Text(BuyerContact));
            if (receipt.Electronically) receipt.Lines.Add("ЭЛЕКТРОННЫЙ ЧЕК (без печати)");
            D.Receipt = receipt;
            return Done();
        }

        public int registration()
        {
            var receipt = D.Receipt;
            if (receipt == null) return Fail(84, "Чек не открыт");
            string name = Text(Constants.LIBFPTR_PARAM_COMMODITY_NAME);
            decimal price = Math.Round((decimal)Num(Constants.LIBFPTR_PARAM_PRICE), 2);
            double qty = Num(Constants.LIBFPTR_PARAM_QUANTITY);
            if (string.IsNullOrEmpty(name) || qty <= 0 || price < 0) return Fail(85, "Неверные параметры позиции");
            string code = Text(MarkingCode);
            if (code.Length > 0 && receipt.Type == Constants.LIBFPTR_RT_SELL && !(codeAccepted && checkedCode == code))
                return Fail(86, "Код маркировки не проверен");
            decimal sum = input.ContainsKey(65634) ? Math.Round((decimal)Num(65634), 2) : Math.Round(price * (decimal)qty, 2);
            receipt.Total += sum;
            receipt.Lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}  {1} x {2} = {3}  НДС: {4}  ОТДЕЛ: {5}",
                name, Money(price), qty, Money(sum), Num(Constants.LIBFPTR_PARAM_TAX_TYPE), Num(Constants.LIBFPTR_PARAM_DEPARTMENT)));
            if (input.ContainsKey(Discount)) receipt.Lines.Add("  СКИДКА: " + Money((decimal)Num(Discount)));
            if (code.Length > 0)
            {
                receipt.Lines.Add("  КМ: " + code.Replace('\u001D', ' ') + (receipt.Type == Constants.LIBFPTR_RT_SELL ? " [M+]" : " [M-]"));
                receipt.MarkingCodes.Add(code);
            }
            checkedCode = null;
            codeAccepted = false;
            return Done();
        }

        public int payment()
        {
            if (D.Receipt == null) return Fail(84, "Чек не открыт");
            int type = (int)Num(Constants.LIBFPTR_PARAM_PAYMENT_TYPE);
            decimal sum = (decimal)Num(Constants.LIBFPTR_PARAM_PAYMENT_SUM);
            if (type < 0 || type >= PaymentNames.Length || sum <= 0) return Fail(87, "Неверный тип или сумма оплаты");
            D.Receipt.Payments[type] = (D.Receipt.Payments.TryGetValue(type, out var paid) ? paid : 0) + sum;
            return Done();
        }

        public int closeReceipt()
        {
            var receipt = D.Receipt;
            if (receipt == null) return Fail(84, "Чек не открыт");
            if (receipt.Total == 0) return Fail(88, "В чеке нет позиций");
            if (receipt.Payments.Count == 0)
                receipt.Payments[input.ContainsKey(Constants.LIBFPTR_PARAM_PAYMENT_TYPE) ? (int)Num(Constants.LIBFPTR_PARAM_PAYMENT_TYPE) : 0] = receipt.Total;
            decimal paid = receipt.Payments.Values.Sum();
            if (paid < receipt.Total) return Fail(89, "Сумма оплаты меньше суммы чека");
            decimal cash = receipt.Payments.TryGetValue(Constants.LIBFPTR_PT_CASH, out var c) ? c : 0;
            decimal change = paid - receipt.Total;
            if (change > cash) return Fail(90, "Сдача больше суммы наличных");
            bool sale = receipt.Type == Constants.LIBFPTR_RT_SELL;
            if (!sale && cash > D.Cash) return Fail(81, "Недостаточно наличности в денежном ящике");
            D.Cash += sale ? cash - change : -cash;
            if (sale) D.ShiftSales += receipt.Total; else D.ShiftReturns += receipt.Total;
            foreach (var code in receipt.MarkingCodes)
                if (sale) D.SoldMarkingCodes.Add(code); else D.SoldMarkingCodes.Remove(code);
            var lines = new List<string>(receipt.Lines) { "ИТОГ: " + Money(receipt.Total) };
            lines.AddRange(receipt.Payments.Select(p => PaymentNames[p.Key] + ": " + Money(p.Value)));
            lines.Add("СДАЧА: " + Money(change));
            D.Receipt = null;
            Write("КАССОВЫЙ ЧЕК", lines.ToArray());
            return Done();
        }

        public int cancelReceipt()
        {
            if (D.Receipt == null) return Fail(84, "Чек не открыт");
            var lines = new List<string>(D.Receipt.Lines) { "ЧЕК АННУЛИРОВАН" };
            D.Receipt = null;
            Write("АННУЛИРОВАНИЕ", lines.ToArray());
            return Done();
        }

        public int report()
        {
            if (D.Receipt != null) return Fail(82, "Чек уже открыт");
            if (!D.PaperPresent) return Fail(44, "Нет бумаги");
            int type = (int)Num(Constants.LIBFPTR_PARAM_REPORT_TYPE);
            if (type != Constants.LIBFPTR_RT_X && type != Constants.LIBFPTR_RT_CLOSE_SHIFT) return Fail(3, "Неподдерживаемый тип отчета");
            if (!D.ShiftOpen) return Fail(69, "Смена закрыта - операция невозможна");
            bool z = type == Constants.LIBFPTR_RT_CLOSE_SHIFT;
            Write(z ? "ОТЧЕТ О ЗАКРЫТИИ СМЕНЫ" : "X-ОТЧЕТ", "ПРИХОД: " + Money(D.ShiftSales), "ВОЗВРАТ ПРИХОДА: " + Money(D.ShiftReturns),
                "ВНЕСЕНИЙ: " + Money(D.ShiftIncome), "ВЫПЛАТ: " + Money(D.ShiftOutcome), "НАЛИЧНЫХ В КАССЕ: " + Money(D.Cash));
            if (z)
            {
                D.ShiftOpen = false;
                D.ShiftSales = D.ShiftReturns = D.ShiftIncome = D.ShiftOutcome = 0;
            }
            return Done();
        }

        public int beginNonfiscalDocument()
        {
            if (D.Receipt != null) return Fail(82, "Чек уже открыт");
            if (!D.PaperPresent) return Fail(44, "Нет бумаги");
            D.Document = new List<string>();
            return Done();
        }

        public int endNonfiscalDocument()
        {
            if (D.Document == null) return Fail(91, "Нефискальный документ не открыт");
            var lines = D.Document;
            D.Document = null;
            Write("НЕФИСКАЛЬНЫЙ ДОКУМЕНТ", lines.ToArray());
            return Done();
        }

        public int printText() => Print(Text(Constants.LIBFPTR_PARAM_TEXT));

        public int printBarcode()
        {
            string code = Text(Constants.LIBFPTR_PARAM_BARCODE);
            if (code.Length == 0) return Fail(92, "Пустой штрих-код");
            return Print((Num(Constants.LIBFPTR_PARAM_BARCODE_TYPE) == Constants.LIBFPTR_BT_QR ? "QR: " : "ШК CODE128: ") + code);
        }

        int Print(string text)
        {
            if (!D.PaperPresent) return Fail(44, "Нет бумаги");
            var lines = D.Receipt?.Lines ?? D.Document;
            if (lines == null) Write("ТЕКСТ", text);
            else lines.Add(text);
            return Done();
        }

        /// <summary>Joins the tags 1262-1265 that are set into one TLV (tag, length: two bytes each, little-endian; UTF-8 value).</summary>
        public int utilFormTlv()
        {
            var bytes = new List<byte>();
            foreach (int tag in new[] { 1262, 1263, 1264, 1265 })
            {
                if (!input.ContainsKey(tag)) continue;
                var value = Encoding.UTF8.GetBytes(Text(tag));
                bytes.AddRange(BitConverter.GetBytes((ushort)tag));
                bytes.AddRange(BitConverter.GetBytes((ushort)value.Length));
                bytes.AddRange(value);
            }
            output[Tlv] = bytes.ToArray();
            return Ok();
        }

        /// <summary>
        /// Checks the code as the register can offline: the GS1 form (01 + 14-digit GTIN + 21 + serial) and,
        /// for a sale, that the code has not been sold already. Like the other operations, it uses up the
        /// parameters set for it, the code among them.
        /// </summary>
        public int beginMarkingCodeValidation()
        {
            string code = Text(MarkingCode);
            if (code.Length == 0) return Fail(93, "Не задан код маркировки");
            bool sale = Num(MarkingStatus) == 1;
            output.Clear();
            output[Constants.LIBFPTR_PARAM_MARKING_CODE_VALIDATION_READY] = true;
            output[RequestSent] = false;
            string description = !Regex.IsMatch(code, @"^01\d{14}21") ? "Код маркировки имеет неверный формат"
                : sale && D.SoldMarkingCodes.Contains(code) ? "Товар с этим кодом маркировки уже выведен из оборота" : "";
            output[ValidationError] = description.Length == 0 ? 0 : 1;
            output[ValidationDescription] = description;
            output[ValidationResult] = description.Length == 0 ? 15 : 0;
            checkedCode = code;
            codeAccepted = false;
            return Done();
        }

        public int getMarkingCodeValidationStatus() => checkedCode == null ? Fail(94, "Проверка КМ не начата") : Ok();

        public int acceptMarkingCode()
        {
            if (checkedCode == null) return Fail(94, "Проверка КМ не начата");
            codeAccepted = true;
            return Ok();
        }

        public int declineMarkingCode()
        {
            checkedCode = null;
            codeAccepted = false;
            return Ok();
        }

        bool Expired => D.ShiftOpen && DateTime.Now - D.ShiftOpenedAt > TimeSpan.FromHours(24);

        /// <summary>Shift and paper checks of a fiscal document; a closed shift is opened, as the register does.</summary>
        int ReadyForDocument()
        {
            if (!opened) return Fail(2, "Соединение с ККТ не установлено");
            if (Expired) return Fail(70, "Смена превысила 24 часа");
            if (!D.PaperPresent) return Fail(44, "Нет бумаги");
            if (!D.ShiftOpen) StartShift();
            return 0;
        }

        void StartShift()
        {
            D.ShiftOpen = true;
            D.ShiftOpenedAt = DateTime.Now;
            D.ShiftNumber++;
            Write("ОТЧЕТ ОБ ОТКРЫТИИ СМЕНЫ", "НАЛИЧНЫХ В КАССЕ: " + Money(D.Cash));
        }

        void Write(string title, params string[] lines)
        {
            D.DocumentNumber++;
            var sb = new StringBuilder();
            sb.AppendLine("==== " + title + " ====");
            sb.AppendLine(string.Format("ДОК: {0}  СМЕНА: {1}  КАССИР: {2}  {3:dd.MM.yyyy HH:mm:ss}", D.DocumentNumber, D.ShiftNumber, D.Cashier, DateTime.Now));
            foreach (var line in lines) sb.AppendLine(line);
            sb.AppendLine();
            File.AppendAllText(JournalPath, sb.ToString(), new UTF8Encoding(false));
        }

        static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        double Num(int id) => input.TryGetValue(id, out var v) && !(v is string) && !(v is byte[]) ? Convert.ToDouble(v) : 0;
        string Text(int id) => input.TryGetValue(id, out var v) ? v as string ?? "" : "";
        bool Flag(int id) => input.TryGetValue(id, out var v) && v is bool b && b;

        int Ok()
        {
            lastError = 0;
            lastDescription = "Ошибок нет";
            return 0;
        }

        /// <summary>Ends an operation: the parameters set for it are used up.</summary>
        int Done()
        {
            input.Clear();
            return Ok();
        }

        int Fail(int code, string description)
        {
            input.Clear();
            lastError = code;
            lastDescription = description;
            return -1;
        }
    }
}
