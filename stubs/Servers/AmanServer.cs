// Stand-in for the AMAN cloud cash register API that part 002's AMANFiscalPrinterManager calls; not
// the real service: no fiscal data operator, no receipt images.
// Run: mono Servers.exe AmanServer http://127.0.0.1:<port>/ <aman.json>; point the appSetting AMAN_URL
// at it (any path prefix works: the last path segment names the endpoint).
//
// Data file (read on every login): { "cashiers": [ { "email": "kassir@example.com", "password": "1234" } ] }
// Endpoints (form-encoded POST bodies, GET queries): /authenticate (email, password -> body.user.api_token),
// /test_auth, /sell and /sell_return (data: the manager's CheckData JSON), /deposit and /withdrawal (summ),
// /report_x, /close_smena, /logout; each with api_token. Success is "operation": true; a refusal is
// "operation": false with body.message (HTTP 401 for a bad login or token).
// Tokens, the shift, the cash balance and the registered documents live in memory (a restart drops the
// tokens); every document is appended as a text block to the journal: AmanServer.JournalPath, by default
// the environment variable AMAN_JOURNAL, else <data file>.journal.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class AmanServer : StubServer
    {
        public string JournalPath;

        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        bool shiftOpen;
        int shiftNumber, documentNumber;
        decimal cash, shiftSales, shiftReturns, shiftDeposits, shiftWithdrawals;

        public AmanServer(string prefix, string dataFile) : base(prefix, dataFile)
        {
            JournalPath = Environment.GetEnvironmentVariable("AMAN_JOURNAL") ?? dataFile + ".journal.txt";
        }

        protected override string Handle(HttpListenerRequest request, string body, ref int status)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string endpoint = path.Substring(path.LastIndexOf('/') + 1);
            var form = Form(body);
            foreach (string key in request.QueryString) form[key] = request.QueryString[key];

            if (endpoint == "authenticate")
            {
                string email = Field(form, "email");
                var cashier = (ReadData()["cashiers"] as JArray ?? new JArray())
                    .FirstOrDefault(c => (string)c["email"] == email && (string)c["password"] == Field(form, "password"));
                if (cashier == null) return Refuse(ref status, 401, "Неверный email или пароль");
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = email;
                return Answer(new JObject { ["user"] = new JObject { ["email"] = email, ["api_token"] = token } });
            }

            if (!tokens.TryGetValue(Field(form, "api_token"), out var user))
                return Refuse(ref status, 401, "Unauthenticated.");

            switch (endpoint)
            {
                case "test_auth":
                    return Answer(new JObject { ["user"] = new JObject { ["email"] = user }, ["smena"] = shiftOpen ? shiftNumber : 0 });
                case "logout":
                    tokens.Remove(Field(form, "api_token"));
                    return Answer(new JObject { ["message"] = "Выход выполнен" });
                case "sell":
                case "sell_return":
                    return Check(endpoint == "sell", Field(form, "data"), user, ref status);
                case "deposit":
                case "withdrawal":
                    decimal summ = Amount(Field(form, "summ"));
                    if (summ <= 0) return Refuse(ref status, 200, "Некорректная сумма");
                    bool deposit = endpoint == "deposit";
                    if (!deposit && summ > cash) return Refuse(ref status, 200, "Недостаточно наличных в кассе");
                    OpenShift(user);
                    cash += deposit ? summ : -summ;
                    if (deposit) shiftDeposits += summ; else shiftWithdrawals += summ;
                    Write(deposit ? "ВНЕСЕНИЕ" : "ИЗЪЯТИЕ", user, "СУММА: " + Money(summ), "НАЛИЧНЫХ В КАССЕ: " + Money(cash));
                    return Answer(new JObject { ["message"] = "Операция выполнена", ["balance"] = cash });
                case "report_x":
                case "close_smena":
                    if (!shiftOpen) return Refuse(ref status, 200, "Смена не открыта");
                    bool z = endpoint == "close_smena";
                    Write(z ? "Z-ОТЧЕТ (ЗАКРЫТИЕ СМЕНЫ)" : "X-ОТЧЕТ", user, "ПРОДАЖИ: " + Money(shiftSales), "ВОЗВРАТЫ: " + Money(shiftReturns),
                        "ВНЕСЕНИЯ: " + Money(shiftDeposits), "ИЗЪЯТИЯ: " + Money(shiftWithdrawals), "НАЛИЧНЫХ В КАССЕ: " + Money(cash));
                    if (z)
                    {
                        shiftOpen = false;
                        shiftSales = shiftReturns = shiftDeposits = shiftWithdrawals = 0;
                    }
                    return Answer(new JObject { ["message"] = z ? "Смена закрыта" : "X-отчет сформирован", ["smena"] = shiftNumber });
                default:
                    status = 404;
                    return Json(new { operation = false, body = new { message = "Неизвестный метод " + endpoint } });
            }
        }

        /// <summary>Registers a sale or a return: items (name, cnt, price) paid by nal, card and mobile; change comes from cash.</summary>
        string Check(bool sale, string data, string user, ref int status)
        {
            JObject check;
            try { check = JObject.Parse(data); }
            catch (Exception) { return Refuse(ref status, 200, "Некорректные данные чека"); }
            var items = check["items"] as JArray;
            if (items == null || items.Count == 0) return Refuse(ref status, 200, "В чеке нет товаров");
            var lines = new List<string> { sale ? "ПРОДАЖА" : "ВОЗВРАТ ПРОДАЖИ" };
            decimal total = 0;
            foreach (var item in items)
            {
                decimal cnt = Math.Round((decimal)item.Value<double>("cnt"), 3), price = Math.Round((decimal)item.Value<double>("price"), 2);
                string name = item.Value<string>("name");
                if (cnt <= 0 || price < 0 || string.IsNullOrEmpty(name)) return Refuse(ref status, 200, "Некорректная позиция чека");
                decimal sum = Math.Round(cnt * price, 2);
                total += sum;
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}  {1} x {2} = {3}", name, Money(price), cnt, Money(sum)));
            }
            decimal nal = Math.Round((decimal)check.Value<double>("nal"), 2), card = Math.Round((decimal)check.Value<double>("card"), 2),
                mobile = Math.Round((decimal)check.Value<double>("mobile"), 2);
            decimal change = nal + card + mobile - total;
            if (change < 0) return Refuse(ref status, 200, "Сумма оплаты меньше суммы чека");
            if (change > nal) return Refuse(ref status, 200, "Сдача больше суммы наличных");
            if (!sale && nal - change > cash) return Refuse(ref status, 200, "Недостаточно наличных в кассе");
            OpenShift(user);
            cash += sale ? nal - change : -(nal - change);
            if (sale) shiftSales += total; else shiftReturns += total;
            lines.Add("ИТОГО: " + Money(total));
            lines.Add("НАЛИЧНЫЕ: " + Money(nal));
            lines.Add("КАРТА: " + Money(card));
            lines.Add("МОБИЛЬНЫЙ: " + Money(mobile));
            lines.Add("СДАЧА: " + Money(change));
            if (!string.IsNullOrEmpty((string)check["comment"])) lines.Add("КОММЕНТАРИЙ: " + check["comment"]);
            int number = Write("ЧЕК", user, lines.ToArray());
            return Answer(new JObject { ["message"] = sale ? "Продажа зарегистрирована" : "Возврат зарегистрирован", ["check_id"] = number, ["total"] = total, ["sdacha"] = change });
        }

        /// <summary>The cloud register opens the shift with the first document.</summary>
        void OpenShift(string user)
        {
            if (shiftOpen) return;
            shiftOpen = true;
            shiftNumber++;
            Write("ОТКРЫТИЕ СМЕНЫ", user, "НАЛИЧНЫХ В КАССЕ: " + Money(cash));
        }

        int Write(string title, string user, params string[] lines)
        {
            documentNumber++;
            var sb = new StringBuilder();
            sb.AppendLine("==== " + title + " ====");
            sb.AppendLine(string.Format("ДОК: {0}  СМЕНА: {1}  КАССИР: {2}  {3:dd.MM.yyyy HH:mm:ss}", documentNumber, shiftNumber, user, DateTime.Now));
            foreach (var line in lines) sb.AppendLine(line);
            sb.AppendLine();
            File.AppendAllText(JournalPath, sb.ToString(), new UTF8Encoding(false));
            return documentNumber;
        }

        static string Answer(JObject body) => new JObject { ["operation"] = true, ["body"] = body }.ToString();

        static string Refuse(ref int status, int code, string message)
        {
            status = code;
            return new JObject { ["operation"] = false, ["status"] = "error", ["body"] = new JObject { ["message"] = message } }.ToString();
        }

        static Dictionary<string, string> Form(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in (body ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                form[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
            }
            return form;
        }

        static string Unescape(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

        static string Field(Dictionary<string, string> form, string name) => form.TryGetValue(name, out var value) ? value : "";

        /// <summary>An amount is read as the service reads it, with a decimal point; anything else counts as 0.</summary>
        static decimal Amount(string text) =>
            decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value) ? value : 0;

        static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
