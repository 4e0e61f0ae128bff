// Stand-in for the Sberbank pinpad COM server (SBRFSRV.Server), not the real one. It runs the card
// operations against one terminal kept in memory: sale (function 4000), refund (4002) and close of the
// bank day (6000, totals since the last close). Each operation leaves its slip text in the "Cheque"
// parameter (operation, amount, authorisation code) and appends it to a journal file.
// Journal: Server.JournalPath; by default the environment variable SBRF_JOURNAL, else
// sbrf-journal.txt beside this assembly. Server.Terminal is the terminal (a new PinpadState starts afresh).
// Refusals (NFun result): 4353 bad amount, 4354 refund above the day's paid total, 1 unknown function.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SBRFSRV
{
    public class PinpadState
    {
        public int Operations;
        public int SaleCount, RefundCount;
        public decimal SaleTotal, RefundTotal;
    }

    public class Server
    {
        public static PinpadState Terminal = new PinpadState();
        public static string JournalPath = Environment.GetEnvironmentVariable("SBRF_JOURNAL")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sbrf-journal.txt");

        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SParam(string name, object value) => parameters[name] = value;

        public string GParamString(string name) => parameters.TryGetValue(name, out var value) ? Convert.ToString(value) : "";

        public void Clear() => parameters.Clear();

        public int NFun(int function)
        {
            var t = Terminal;
            string slip;
            if (function == 6000)
            {
                slip = Slip("СВЕРКА ИТОГОВ", "ОПЛАТА: " + t.SaleCount + " НА СУММУ " + Money(t.SaleTotal),
                    "ВОЗВРАТ: " + t.RefundCount + " НА СУММУ " + Money(t.RefundTotal), "ИТОГИ СОВПАЛИ");
                Terminal = new PinpadState { Operations = t.Operations };
            }
            else if (function == 4000 || function == 4002)
            {
                decimal kopecks = parameters.TryGetValue("Amount", out var value) ? Convert.ToDecimal(value) : 0;
                decimal amount = kopecks / 100;
                if (kopecks <= 0 || kopecks != Math.Floor(kopecks)) return 4353;
                bool sale = function == 4000;
                if (!sale && t.RefundTotal + amount > t.SaleTotal) return 4354;
                t.Operations++;
                if (sale) { t.SaleCount++; t.SaleTotal += amount; }
                else { t.RefundCount++; t.RefundTotal += amount; }
                slip = Slip(sale ? "ОПЛАТА" : "ВОЗВРАТ ПОКУПКИ", "СУММА: " + Money(amount) + " RUB",
                    "КОД АВТОРИЗАЦИИ: " + t.Operations.ToString("D6"), "ОДОБРЕНО");
            }
            else
            {
                return 1;
            }
            parameters["Cheque"] = slip;
            File.AppendAllText(JournalPath, "==== СЛИП ====" + Environment.NewLine + slip + Environment.NewLine + Environment.NewLine, new UTF8Encoding(false));
            return 0;
        }

        static string Slip(params string[] lines)
        {
            var sb = new StringBuilder("ПАО СБЕРБАНК" + Environment.NewLine + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            foreach (var line in lines) sb.Append(Environment.NewLine).Append(line);
            return sb.ToString();
        }

        static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
