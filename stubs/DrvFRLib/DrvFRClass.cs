// Stand-in for the SHTRIH-M fiscal register driver (DrvFRLib: DrvFRClass, TBarcodeAlignment), not the
// real driver. It keeps one register in memory (shift, open receipt with items and payments, cash in the
// drawer) and writes every printed document as a plain-text block to a journal file.
// Journal: DrvFRClass.JournalPath; by default the environment variable SHTRIH_JOURNAL, else
// shtrih-journal.txt beside this assembly. DrvFRClass.Device is the register (tests may set
// ShiftOpenedAt, or replace it with a new ShtrihState to start afresh).
// Operator passwords 1-30 are accepted (30 is the administrator).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DrvFRLib
{
    public enum TBarcodeAlignment { baCenter = 0, baLeft = 1, baRight = 2 }

    public class ShtrihState
    {
        public bool ShiftOpen;
        public DateTime ShiftOpenedAt;
        public int ShiftNumber;
        public int DocumentNumber;
        public decimal Cash;
        public decimal ShiftSales, ShiftReturns, ShiftIncome, ShiftOutcome;
        /// <summary>Open receipt type (1 sale, 2 sale return), 0 when none.</summary>
        public int ReceiptType;
        public decimal ReceiptTotal;
        public readonly List<string> Lines = new List<string>();
    }

    public class DrvFRClass
    {
        public static ShtrihState Device = new ShtrihState();
        public static string JournalPath = Environment.GetEnvironmentVariable("SHTRIH_JOURNAL")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shtrih-journal.txt");

        bool connected;

        public int PortNumber { get; set; }
        public int Password { get; set; }
        public int ECRMode { get; private set; }
        public int ResultCode { get; private set; }
        public string ResultCodeDescription { get; private set; } = "Ошибок нет";
        public double Quantity { get; set; }
        public decimal Price { get; set; }
        public string StringForPrinting { get; set; } = "";
        public int TaxType { get; set; }
        public int CheckType { get; set; }
        public decimal Summ1 { get; set; }
        public decimal Summ2 { get; set; }
        public int Tax1 { get; set; }
        public int PaymentItemSign { get; set; }
        public int Department { get; set; }
        public bool CutType { get; set; }
        public string BarCode { get; set; } = "";
        public int PrintBarcodeText { get; set; }
        public int BarcodeType { get; set; }
        public int BlockType { get; set; }
        public string BlockDataHex { get; set; } = "";
        public int BarcodeDataLength { get; set; }
        public int BarcodeStartBlockNumber { get; set; }
        public TBarcodeAlignment BarcodeAlignment { get; set; }
        public int BarcodeParameter1 { get; set; }
        public int BarcodeParameter2 { get; set; }
        public int BarcodeParameter3 { get; set; }
        public int BarcodeParameter4 { get; set; }
        public int BarcodeParameter5 { get; set; }

        string loadedBlock = "";

        ShtrihState D => Device;

        /// <summary>
        /// FindDevice reports success without searching any port, unlike the real driver, which
        /// looks for a connected register.
        /// </summary>
        public int FindDevice() => Ok();
        /// <summary>
        /// Connect always succeeds and ignores PortNumber, while the real driver opens the
        /// configured port and reports an error when no register answers there.
        /// </summary>
        public int Connect() { connected = true; return Ok(); }
        public int Disconnect() { connected = false; return Ok(); }

        /// <summary>ECRMode: 2 shift open, 3 open for more than 24 hours, 4 closed, 8 a receipt is open.</summary>
        public int GetECRStatus()
        {
            if (!connected) return Fail(1, "Нет связи");
            ECRMode = !D.ShiftOpen ? 4 : Expired ? 3 : D.ReceiptType != 0 ? 8 : 2;
            return Ok();
        }

        public int OpenSession()
        {
            int error = Check(false);
            if (error != 0) return error;
            if (D.ShiftOpen) return Fail(0x4E, "Смена открыта – операция невозможна");
            D.ShiftOpen = true;
            D.ShiftOpenedAt = DateTime.Now;
            D.ShiftNumber++;
            Write("ОТКРЫТИЕ СМЕНЫ", "НАЛИЧНЫХ В КАССЕ: " + Money(D.Cash));
            return Ok();
        }

        public int OpenCheck()
        {
            int error = Check(true);
            if (error != 0) return error;
            if (D.ReceiptType != 0) return Fail(0x4A, "Открыт чек – операция невозможна");
            if (CheckType != 1 && CheckType != 2) return Fail(0x33, "Некорректный тип чека");
            D.ReceiptType = CheckType;
            D.ReceiptTotal = 0;
            D.Lines.Add(CheckType == 1 ? "ПРИХОД" : "ВОЗВРАТ ПРИХОДА");
            return Ok();
        }

        /// <summary>Registers one item (StringForPrinting, Price, Quantity); opens a receipt of CheckType when none is open.</summary>
        public int FNOperation()
        {
            if (D.ReceiptType == 0)
            {
                int error = OpenCheck();
                if (error != 0) return error;
            }
            else
            {
                int error = Check(true);
                if (error != 0) return error;
            }
            if (Quantity <= 0 || Price < 0 || string.IsNullOrEmpty(StringForPrinting)) return Fail(0x33, "Некорректные параметры в команде");
            decimal sum = Math.Round(Price * (decimal)Quantity, 2);
            D.ReceiptTotal += sum;
            D.Lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}  {1} x {2} = {3}  НДС: {4}  ОТДЕЛ: {5}  ПРИЗНАК: {6}",
                StringForPrinting, Money(Price), Quantity, Money(sum), Tax1, Department, PaymentItemSign));
            return Ok();
        }

        /// <summary>Closes the receipt: Summ1 cash, Summ2 electronic; the change comes from the cash.</summary>
        public int FNCloseCheckEx()
        {
            int error = Check(true);
            if (error != 0) return error;
            if (D.ReceiptType == 0) return Fail(0x4B, "Чек не открыт – операция невозможна");
            if (Summ1 < 0 || Summ2 < 0) return Fail(0x33, "Некорректные параметры в команде");
            decimal paid = Summ1 + Summ2;
            if (paid < D.ReceiptTotal) return Fail(0x45, "Cумма всех типов оплаты меньше итога чека");
            decimal change = paid - D.ReceiptTotal;
            if (change > Summ1) return Fail(0x46, "Не хватает наличности в кассе");
            bool sale = D.ReceiptType == 1;
            if (!sale && Summ1 > D.Cash) return Fail(0x46, "Не хватает наличности в кассе");
            D.Cash += sale ? Summ1 - change : -Summ1;
            if (sale) D.ShiftSales += D.ReceiptTotal; else D.ShiftReturns += D.ReceiptTotal;
            var lines = new List<string>(D.Lines);
            if (TaxType != 0) lines.Add("СНО: " + TaxType);
            lines.Add("ИТОГ: " + Money(D.ReceiptTotal));
            lines.Add("НАЛИЧНЫМИ: " + Money(Summ1));
            lines.Add("ЭЛЕКТРОННЫМИ: " + Money(Summ2));
            lines.Add("СДАЧА: " + Money(change));
            D.ReceiptType = 0;
            D.Lines.Clear();
            Write("КАССОВЫЙ ЧЕК", lines.ToArray());
            return Ok();
        }

        public int CancelCheck()
        {
            int error = Check(false);
            if (error != 0) return error;
            if (D.ReceiptType == 0) return Fail(0x4B, "Чек не открыт – операция невозможна");
            var lines = new List<string>(D.Lines) { "ЧЕК АННУЛИРОВАН" };
            D.ReceiptType = 0;
            D.Lines.Clear();
            Write("АННУЛИРОВАНИЕ", lines.ToArray());
            return Ok();
        }

        public int PrintReportWithoutCleaning() => Report(false);

        public int PrintReportWithCleaning() => Report(true);

        int Report(bool z)
        {
            int error = Check(false);
            if (error != 0) return error;
            if (D.ReceiptType != 0) return Fail(0x4A, "Открыт чек – операция невозможна");
            if (!D.ShiftOpen) return Fail(0x61, "Смена закрыта – операция невозможна");
            Write(z ? "СУТОЧНЫЙ ОТЧЕТ С ГАШЕНИЕМ (Z)" : "СУТОЧНЫЙ ОТЧЕТ БЕЗ ГАШЕНИЯ (X)", "ПРИХОД: " + Money(D.ShiftSales),
                "ВОЗВРАТ ПРИХОДА: " + Money(D.ShiftReturns), "ВНЕСЕНИЙ: " + Money(D.ShiftIncome), "ВЫПЛАТ: " + Money(D.ShiftOutcome),
                "НАЛИЧНЫХ В КАССЕ: " + Money(D.Cash));
            if (z)
            {
                D.ShiftOpen = false;
                D.ShiftSales = D.ShiftReturns = D.ShiftIncome = D.ShiftOutcome = 0;
            }
            return Ok();
        }

        public int CashIncome() => CashOperation(+1, "ВНЕСЕНИЕ");

        public int CashOutcome() => CashOperation(-1, "ВЫПЛАТА");

        int CashOperation(int sign, string title)
        {
            int error = Check(true);
            if (error != 0) return error;
            if (D.ReceiptType != 0) return Fail(0x4A, "Открыт чек – операция невозможна");
            if (Summ1 <= 0) return Fail(0x33, "Некорректные параметры в команде");
            if (sign < 0 && Summ1 > D.Cash) return Fail(0x46, "Не хватает наличности в кассе");
            D.Cash += sign * Summ1;
            if (sign > 0) D.ShiftIncome += Summ1; else D.ShiftOutcome += Summ1;
            Write(title, "СУММА: " + Money(Summ1), "НАЛИЧНЫХ В КАССЕ: " + Money(D.Cash));
            return Ok();
        }

        public int PrintString() => Print(StringForPrinting);

        public int PrintWideString() => Print(StringForPrinting);

        /// <summary>
        /// The barcode is not drawn. Only its text goes into the document lines, prefixed with "ШК:
        /// ", where the real driver prints a graphic barcode on the paper.
        /// </summary>
        public int PrintBarcodeGraph() => string.IsNullOrEmpty(BarCode) ? Fail(0x33, "Некорректные параметры в команде") : Print("ШК: " + BarCode);

        public int LoadBlockData()
        {
            try
            {
                var bytes = new byte[BlockDataHex.Length / 2];
                for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(BlockDataHex.Substring(i * 2, 2), 16);
                loadedBlock = Encoding.Default.GetString(bytes, 0, Math.Min(BarcodeDataLength, bytes.Length));
                return Ok();
            }
            catch (FormatException)
            {
                return Fail(0x33, "Некорректные параметры в команде");
            }
        }

        /// <summary>
        /// The QR code is not drawn either. The loaded block text goes into the document lines,
        /// where the real driver prints the two-dimensional barcode.
        /// </summary>
        public int Print2DBarcode() => loadedBlock.Length == 0 ? Fail(0x33, "Некорректные параметры в команде") : Print("QR: " + loadedBlock);

        /// <summary>
        /// FeedDocument only runs the connection and password checks and moves no paper, while the
        /// real driver advances the receipt tape.
        /// </summary>
        public int FeedDocument() => Check(false);

        /// <summary>Ends a text document: the lines printed outside a receipt go to the journal as one block.</summary>
        public int FinishDocument()
        {
            int error = Check(false);
            if (error != 0) return error;
            if (D.ReceiptType == 0 && D.Lines.Count > 0)
            {
                var lines = D.Lines.ToArray();
                D.Lines.Clear();
                Write("НЕФИСКАЛЬНЫЙ ДОКУМЕНТ", lines);
            }
            return Ok();
        }

        int Print(string text)
        {
            int error = Check(false);
            if (error != 0) return error;
            D.Lines.Add(text ?? "");
            return Ok();
        }

        bool Expired => D.ShiftOpen && DateTime.Now - D.ShiftOpenedAt > TimeSpan.FromHours(24);

        /// <summary>Connection and operator password; for a fiscal operation also an open, unexpired shift.</summary>
        int Check(bool fiscal)
        {
            if (!connected) return Fail(1, "Нет связи");
            if (Password < 1 || Password > 30) return Fail(0x4F, "Неверный пароль");
            if (fiscal && !D.ShiftOpen) return Fail(0x61, "Смена закрыта – операция невозможна");
            if (fiscal && Expired) return Fail(0x4E, "Смена превысила 24 часа");
            return Ok();
        }

        void Write(string title, params string[] lines)
        {
            D.DocumentNumber++;
            var sb = new StringBuilder();
            sb.AppendLine("==== " + title + " ====");
            sb.AppendLine(string.Format("ДОК: {0}  СМЕНА: {1}  ОПЕРАТОР: {2}  {3:dd.MM.yyyy HH:mm:ss}", D.DocumentNumber, D.ShiftNumber, Password, DateTime.Now));
            foreach (var line in lines) sb.AppendLine(line);
            sb.AppendLine();
            File.AppendAllText(JournalPath, sb.ToString(), new UTF8Encoding(false));
        }

        static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        int Ok()
        {
            ResultCode = 0;
            ResultCodeDescription = "Ошибок нет";
            return 0;
        }

        int Fail(int code, string description)
        {
            ResultCode = code;
            ResultCodeDescription = description;
            return code;
        }
    }
}
