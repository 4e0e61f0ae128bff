/*
 * Replaces a local fiscal device with calls to the AMAN online cash-register HTTP service, and
 * prints what that service returns. Each operation gets a token from GetValidToken. It then sends
 * a form-encoded POST or a query-string GET through the static PostResponse or GetResponse
 * helpers, which share one HttpClient. EnsureOperationSuccess then requires "operation": true in
 * the JSON reply. A sale also prints the base64 receipt image on the default Windows printer and
 * one label per item, as ZPL or TSPL depending on IsNeedToUseTsc. Many device-specific base
 * operations throw NotSupportedException or do nothing.
 */
using BralaZa.LandeNor.Hardware.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{

    /// <summary>
    /// Client for the AMAN online cash-register service. Every operation fetches a token through
    /// GetValidToken, so a lost or expired token, or one of another cashier than CashierName, is
    /// replaced by a fresh login before the request goes out.
    /// </summary>
    public class AMANFiscalPrinterManager : FiscalPrinterManagerBase, IDisposable
    {

        /// <summary>
        /// Raised by PrintFiscalDocument only after the sale has been registered and printing the
        /// receipt or a label then fails. The same message is also written to the log; a null
        /// handler is skipped.
        /// </summary>
        public Action<string, Exception> OnPrintWarning { get; set; }

        /// <summary>
        /// One client is shared by every instance and by the static request helpers. A request
        /// running longer than 30 seconds is cancelled, and PostResponse reports that as a timeout.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// Paths appended to AMAN_URL. Each starts with a slash, which is why the constructor
        /// strips slashes from both ends of the base address.
        /// </summary>
        private const string AUTH_BY_LOGIN_AND_PASS_URI = "/authenticate";
        private const string GET_CURRENT_SESSION_DATA_URI = "/test_auth";
        private const string LOGOUT_URI = "/logout";
        private const string OPEN_SESSION_URI = "/open_smena";
        private const string CLOSE_SESSION_URI = "/close_smena";
        private const string AUTH_BY_TOKEN_URI = "/activate_token";
        private const string GET_X_REPORT_URI = "/report_x";
        private const string REGISTER_SALE_URI = "/sell";
        private const string BUY_RETURN_URI = "/sell_return";
        private const string INSERT_CASH_URI = "/deposit";
        private const string REMOVE_CASH_URI = "/withdrawal";

        /// <summary>
        /// Static so that the static PostResponse and GetResponse can read it. Each constructor
        /// overwrites it, so every instance sends to the address given to the most recently
        /// constructed one.
        /// </summary>
        public static string AMAN_URL;
        public NLog.Logger Logger;
        private readonly object _tokenSync = new object();

        /// <summary>
        /// Cached api_token and the CashierName it was issued for, both written only under
        /// _tokenSync. A null token forces a login on the next GetValidToken.
        /// </summary>
        private string _token;
        private string _tokenCashier;

        /// <summary>
        /// Logs in straight away through ConnectToDevice, so construction fails when the service is
        /// unreachable or rejects the credentials. A null amauUrl throws before the try and is
        /// therefore not rewrapped.
        /// </summary>
        public AMANFiscalPrinterManager(string amauUrl, NLog.Logger logger)
        {
            Logger = logger;
            if (Logger == null)
            {
                Logger = BralaZa.LandeNor.Hardware.HardwareLog.Logger;
            }
            // A base ending in a slash, such as ".../api/", loses it. Appending "/sell" then gives
            // ".../api/sell" with a single slash.
            AMAN_URL = amauUrl.Trim('/');
            Logger.Info("Касса AMAN. Адрес апи: " + AMAN_URL);

            Logger.Info("Касса AMAN. Создаем драйвер фискальника.");
            try
            {
                ConnectToDevice(CashierName, CashierPassword, "", 0);
            }
            catch (Exception e)
            {
                // Any failure becomes an ArgumentException whose message carries the original
                // message, stack trace and inner exception as text. The original exception is not
                // attached as InnerException.
                throw new ArgumentException($"{e.Message} Трасса: {e.StackTrace} Внутреннее исключение: {e.InnerException}");
            }
        }

        /// <summary>
        /// Returns the cached token of the current CashierName after checking it with a /test_auth
        /// call. If that check fails for any reason, including a network error, or the token belongs
        /// to another cashier, a login with the cashier credentials follows. The lock stops two
        /// threads from logging in at the same time.
        /// </summary>
        private string GetValidToken()
        {
            lock (_tokenSync)
            {
                if (!string.IsNullOrWhiteSpace(_token) && _tokenCashier == CashierName)
                {
                    try
                    {
                        // Reusing a token costs one /test_auth GET. So every operation with a
                        // cached token makes two requests, and three when the check fails and a
                        // login follows.
                        GetCurrentSessionStatus(_token);
                        return _token;
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "AMAN token invalid. Reauth required.");
                        // Cleared before the login so that no rejected token stays cached if
                        // AuthByLoginAndPass throws; that exception then reaches the caller of the
                        // operation.
                        _token = null;
                    }
                }

                // Login always uses CashierName and CashierPassword; the cashier arguments of the
                // public operations are never consulted.
                _token = AuthByLoginAndPass(CashierName, CashierPassword);
                _tokenCashier = CashierName;
                Logger.Info("AMAN token received");
                return _token;
            }
        }

        private void InvalidateToken()
        {
            lock (_tokenSync)
            {
                _token = null;
            }
        }

        /// <summary>
        /// All four arguments are ignored: being connected just means holding a valid token for
        /// CashierName, obtained or checked through GetValidToken.
        /// </summary>
        public override void ConnectToDevice(string cashier, string password, string portName, int index)
        {
            GetValidToken();
        }

        /// <summary>
        /// Reports a connection without contacting the service; an unreachable service only shows
        /// up when an operation fails.
        /// </summary>
        public override bool CheckConnectionToFP()
        {
            return true;
        }

        /// <summary>
        /// Posts the credentials as the form fields email and password and expects a reply shaped
        /// like {"body":{"user":{"api_token":"..."}}}. A non-2xx status already throws inside
        /// PostResponse, and a reply that is not a JSON object throws in JObject.Parse.
        /// </summary>
        private string AuthByLoginAndPass(string login, string pass)
        {
            var response = PostResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("email", login),
                new KeyValuePair<string, string>("password", pass)
            }, AUTH_BY_LOGIN_AND_PASS_URI);

            var jsonObject = JObject.Parse(response);
            //Если нет body, то ошибка!

            if (jsonObject["body"] == null)
            {
                var mess = $"Некорректный ответ сервера! Отсутствует элемент body! Ответ: {response}";
                Logger.Error(mess);
                throw new ArgumentException(mess);
            }

            var body = jsonObject["body"];
            var token = body?["user"]?["api_token"]?.ToString();

            // A body without a token counts as a refused login. The error quotes the server's
            // body.message when present, otherwise the whole raw reply.
            if (!string.IsNullOrWhiteSpace(token))
            {
                Logger.Info($"Касса AMAN. Запрос токена успешен.");
                return token;
            }
            else
            {
                string message;
                if (body?["message"] != null)
                {
                    message = string.Format("Касса AMAN. Ошибка при запросе токена! Ошибка: {0}.", body["message"]);
                }
                else
                {
                    message = $"Касса AMAN. Ошибка при запросе токена! Ответ: {response}";
                }
                Logger.Error(message);
                throw new Exception($"AMAN authentication failed: {message}");
            }
        }

        private JObject AuthByToken(string token)
        {
            var response = GetResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
            }, AUTH_BY_TOKEN_URI);

            var jsonObject = JObject.Parse(response);
            if (jsonObject["body"] != null)
            {
                var body = jsonObject["body"];
                if (body["status"] != null && body["status"].ToString() == "success")
                {
                    return jsonObject;
                }
                var message = GetErrorMessage(body);
                Logger.Error(message);
                throw new ArgumentException(message);
            }
            else
            {
                var mess = $"Некорректный ответ сервера! Отсутствует элемент body! Ответ: {response}";
                Logger.Error(mess);
                throw new ArgumentException(mess);
            }
        }

        private void OpenSession(string login, string pass)
        {
            var token = GetValidToken();
            var response = PostResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
            }, OPEN_SESSION_URI);

            EnsureOperationSuccess(response);
            var json = JObject.Parse(response);

            GetCurrentSessionStatus(token);

            GetCurrentSessionStatus(token);
        }

        /// <summary>
        /// Closes the shift for CashierName; the login and pass arguments are ignored. Any failure,
        /// from getting the token, /test_auth or /close_smena, is logged and rethrown unchanged.
        /// </summary>
        private void CloseSession(string login, string pass)
        {
            try
            {
                var token = GetValidToken();

                GetCurrentSessionStatus(token);

                var response = PostResponse(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("api_token", token),
                }, CLOSE_SESSION_URI);

                EnsureOperationSuccess(response);
                var json = JObject.Parse(response);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Ошибка закрытия смены AMAN");
                throw;
            }
        }

        private JObject GetCurrentSessionStatus(string login, string pass)
        {
            var token = GetValidToken();
            return GetCurrentSessionStatus(token);
        }

        /// <summary>
        /// Calls /test_auth with the token in the query string. It doubles as the token check in
        /// GetValidToken, because EnsureOperationSuccess throws unless the reply has "operation":
        /// true.
        /// </summary>
        private JObject GetCurrentSessionStatus(string token)
        {
            var response = GetResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
            }, GET_CURRENT_SESSION_DATA_URI);
            EnsureOperationSuccess(response);
            return JObject.Parse(response);
        }

        private string GetErrorMessage(JToken body)
        {
            var message = string.Empty;
            if (body["message"] != null)
            {
                message = string.Format("Касса AMAN. Ошибка при запросе токена! Ошибка: {0}.", body["message"]);
            }
            else
            {
                message = $"Касса AMAN. Ошибка при запросе токена!";
            }
            return message;
        }

        /// <summary>
        /// Posts /logout, logs the raw reply and clears the cached token once the service confirms
        /// with "operation": true. Dispose calls it and catches its exceptions.
        /// </summary>
        private void Logout(string token)
        {
            var response = PostResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
            }, LOGOUT_URI);

            EnsureOperationSuccess(response);
            Logger.Info("AMAN logout response: " + response);
            var json = JObject.Parse(response);
            var op = json["operation"];
            if (op != null && op.Value<bool>())
            {
                InvalidateToken();
                return;
            }
            throw new Exception("Logout failed. Response: " + response);
        }

        /// <summary>
        /// Sends the pairs as an application/x-www-form-urlencoded body and blocks on the async
        /// calls until the reply arrives. A non-2xx reply throws with the server's body.message
        /// when there is one; otherwise the reply text is returned trimmed.
        /// </summary>
        public static string PostResponse(List<KeyValuePair<string, string>> parameters, string url)
        {
            try
            {
                using (FormUrlEncodedContent content = new FormUrlEncodedContent(parameters))
                {
                    var task = Http.PostAsync(AMAN_URL + url, content);
                    var response = task.GetAwaiter().GetResult();

                    var result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The login reply holds the api_token, so it is logged as *** instead of its
                    // text.
                    var loggedResult = url == AUTH_BY_LOGIN_AND_PASS_URI ? "***" : result;
                    HardwareLog.Logger.Info($"AMAN response ({response.StatusCode}): {loggedResult}");
                    if (!response.IsSuccessStatusCode)
                    {
                        // Thrown inside the try and caught by the general catch below. The caller
                        // therefore sees "POST <url> failed. AMAN: <message>", with this exception
                        // as InnerException.
                        throw new Exception("AMAN: " + ExtractAmanError(result));
                    }
                    return result.Trim();
                }
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient signals its Timeout as a TaskCanceledException. This catch must come
                // before the general one so the error reads as a timeout, e.g. "... timeout after
                // 30 sec".
                throw new Exception(
                    $"POST {AMAN_URL}{url} timeout after {Http.Timeout.TotalSeconds} sec", ex);
            }
            catch (Exception ex)
            {
                throw new Exception($"POST {AMAN_URL}{url} failed. {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Builds url?key=value&amp;... with each key and value escaped by Uri.EscapeDataString, so
        /// the api_token travels in the query string; an empty list adds no "?". Unlike
        /// PostResponse, this helper does not log replies and reports timeouts as ordinary GET
        /// failures.
        /// </summary>
        public static string GetResponse(List<KeyValuePair<string, string>> query, string url)
        {
            try
            {
                var sb = new StringBuilder();
                sb.Append(AMAN_URL);
                sb.Append(url);

                if (query.Any())
                {
                    sb.Append("?");
                    sb.Append(string.Join("&", query.Select(x =>
                        Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value))));
                }

                var finalUrl = sb.ToString();

                var resp = Http.GetAsync(finalUrl).GetAwaiter().GetResult();
                var body = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                if (!resp.IsSuccessStatusCode)
                {
                    // Caught by the catch below and rewrapped as "GET failed. Url=<base+path>.
                    // AMAN: <message>". That message leaves the query string out.
                    throw new Exception("AMAN: " + ExtractAmanError(body));
                }

                return body.Trim();
            }
            catch (Exception ex)
            {
                throw new Exception("GET failed. Url=" + AMAN_URL + url + ". " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Deposits cash for the token's cashier; cashierName and cashierPwd are ignored. Only
        /// success is checked; the content of the reply is not used.
        /// </summary>
        public override void InsertCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            var token = GetValidToken();

            // InvariantCulture keeps a point as the decimal separator and keeps the decimal's
            // scale. For example, 1500.50m is sent as "1500.50" even where the culture writes
            // 1500,50.
            var response = PostResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
                new KeyValuePair<string, string>("summ", summ.ToString(CultureInfo.InvariantCulture)),
            }, INSERT_CASH_URI);

            EnsureOperationSuccess(response);
            var json = JObject.Parse(response);
        }

        /// <summary>
        /// Registers the sale first and only then prints: the receipt image, then a label for each
        /// row with an ItemId. Errors up to registration propagate to the caller. Errors while
        /// printing are logged and passed to OnPrintWarning instead, so a registered sale is not
        /// reported to the caller as failed.
        /// </summary>
        public override void PrintFiscalDocument(FiscalCheck check)
        {
            // Serialized before the token is fetched, so a check with null CheckRows throws in
            // CheckData before any request is made.
            string checksJson = JsonConvert.SerializeObject(new CheckData(check), Formatting.Indented);

            var token = GetValidToken();

            var response = PostResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
                new KeyValuePair<string, string>("data", checksJson),
            }, REGISTER_SALE_URI);

            EnsureOperationSuccess(response);

            Logger.Info("Ответ от сервера AMAN: " + response);

            var json = JObject.Parse(response);
            // On top of EnsureOperationSuccess, this also requires a body element and throws when
            // it is missing.
            if (!CheckOperationSucc(json)) return;
            Logger.Info("Касса AMAN. Продажа успешно зарегистрирована.");
            // The receipt comes back as a base64-encoded image in body.check. Without it, the sale
            // stays registered and nothing is printed, not even the labels.
            string checkBase64 = json["body"]?["check"]?.ToString();
            if (string.IsNullOrWhiteSpace(checkBase64))
            {
                Logger.Warn("AMAN не вернул изображение чека.");
                return;
            }
            try
            {
                Logger.Info("BEGIN PRINT");
                Print(checkBase64);
                Logger.Info("END PRINT");

                // A failing label stops the remaining rows, because the loop runs inside the same
                // try.
                foreach (var checkRow in check.CheckRows)
                {

                    if (!string.IsNullOrEmpty(checkRow.ItemId))
                    {
                        var abbrev = MakeAbbreviation(checkRow.GoodsName);
                        // Read for every row. bool.TryParse accepts "true" in any letter case; a
                        // missing or any other value selects the ZPL label.
                        var tscSetting = System.Configuration.ConfigurationManager.AppSettings["IsNeedToUseTsc"];
                        var useTsc = false;
                        if (bool.TryParse(tscSetting, out useTsc) && useTsc)
                        {
                            PrintItemBarcodeTsc(checkRow.ItemId, abbrev);
                        }
                        else
                        {
                            PrintItemBarcode(checkRow.ItemId, abbrev);                            
                        }
                    }
                }

                Logger.Info("Касса AMAN. Печать завершена.");
            }
            catch (Exception ex)
            {
                var msg = "Касса AMAN. Продажа зарегистрирована, но произошла ошибка печати: " + ex.Message;
                Logger.Error(ex, msg);
                OnPrintWarning?.Invoke(msg, ex);
            }
        }

        /// <summary>
        /// Takes the first character of each word, splitting on space, tab, hyphen and underscore.
        /// It keeps that character only if it is a letter or digit, upper-cased with the invariant
        /// culture. For "milk choco-bar 2_pack" the words are milk, choco, bar, 2 and pack, giving
        /// "MCB2P"; a word starting with "(" contributes nothing.
        /// </summary>
        public static string MakeAbbreviation(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            var words = text.Split(
                new[] { ' ', '\t', '-', '_' },
                StringSplitOptions.RemoveEmptyEntries);

            var sb = new StringBuilder();

            foreach (var word in words)
            {
                char c = word[0];
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(char.ToUpperInvariant(c));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// No PrinterName is set, so the machine's default printer is used. Print is synchronous
        /// and raises PrintPage, where the image is decoded, so bad base64 or image data throws out
        /// of pd.Print().
        /// </summary>
        public void Print(string checkBase64)
        {
            if (string.IsNullOrWhiteSpace(checkBase64))
                return;

            using (var pd = new PrintDocument())
            {
                // PaperSize is given in hundredths of an inch, so the page is 3.15 by 12 inches.
                pd.DefaultPageSettings.PaperSize = new PaperSize("Custom", 315, 1200);

                pd.PrintPage += (s, e) =>
                {
                    Document_PrintPage(s, e, checkBase64);
                };

                pd.Print();
            }
        }

        /// <summary>
        /// Scales the image to the page width times AmanCheckScale and draws it from the top-left
        /// corner. For a 576 px wide, 1500 px tall image on the 315-unit page with scale 0.7: 315 /
        /// 576 × 0.7 ≈ 0.383, giving 220 × 574 units. Nearest-neighbour interpolation keeps the
        /// scaled receipt's pixels hard-edged rather than blurred.
        /// </summary>
        private void Document_PrintPage(object sender, PrintPageEventArgs e, string checkBase64)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(checkBase64)))
            using (Image img = Image.FromStream(ms))
            {
                double baseCoef = GetAmanCheckScale();

                double scale =
                    ((double)e.PageBounds.Width / img.Width) * baseCoef;

                int drawWidth = (int)(img.Width * scale);
                int drawHeight = (int)(img.Height * scale);
                e.Graphics.InterpolationMode =
                    System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

                e.Graphics.PixelOffsetMode =
                    System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                e.Graphics.DrawImage(img, 0, 0, drawWidth, drawHeight);
            }

            // Exactly one page is printed; nothing below the page height carries over to a second
            // page.
            e.HasMorePages = false;
        }

        private void DrawBarcode(Graphics g, string text, int x, int y)
        {
            var writer = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    Width = 160,
                    Height = 60,
                    Margin = 2,
                    PureBarcode = true
                }
            };

            var pixelData = writer.Write(text);

            using (Bitmap bmp = new Bitmap(
                pixelData.Width,
                pixelData.Height,
                PixelFormat.Format32bppRgb))
            {
                var bmpData = bmp.LockBits(
                    new Rectangle(0, 0, bmp.Width, bmp.Height),
                    ImageLockMode.WriteOnly,
                    bmp.PixelFormat);

                try
                {
                    Marshal.Copy(
                        pixelData.Pixels,
                        0,
                        bmpData.Scan0,
                        pixelData.Pixels.Length);
                }
                finally
                {
                    bmp.UnlockBits(bmpData);
                }

                g.DrawImageUnscaled(bmp, x, y);
            }
        }

        /// <summary>
        /// Reads the top-level operation flag and body.message. A false or missing operation throws
        /// with body.message or a generic text, and a missing body throws too. Otherwise the
        /// message is logged and true is returned.
        /// </summary>
        private bool CheckOperationSucc(JObject json)
        {
            var message = string.Empty;
            var success = false;
            if (json["body"] != null)
            {
                var body = json["body"];
                var operation = json["operation"];
                if (operation == null || !operation.Value<bool>())
                {
                    var detail = body["message"]?.ToString();
                    message = string.IsNullOrWhiteSpace(detail)
                        ? "Неизвестная ошибка AMAN"
                        : detail;
                    Logger.Error(message);
                    throw new ArgumentException(message);
                }
                else
                {
                    message = string.Format("Операция проведена успешно! {0}.", body["message"]);
                    Logger.Info(message);
                    success = true;
                }
            }
            else
            {
                message = $"Некорректный ответ сервера! Отсутствует элемент body!";
                Logger.Error(message);
                throw new ArgumentException(message);
            }
            return success;
        }

        /// <summary>
        /// Read on every label print. A blank or missing BarcodePrinterName throws
        /// ConfigurationErrorsException, which inside PrintFiscalDocument becomes a print warning.
        /// </summary>
        private static string GetBarcodePrinterName()
        {
            var name = ConfigurationManager.AppSettings["BarcodePrinterName"];
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ConfigurationErrorsException(
                    "Не задано имя принтера штрих-кодов (BarcodePrinterName)");
            }
            return name;
        }

        /// <summary>
        /// The value is read with a point as the decimal separator, such as "0.5", whatever the
        /// machine's culture; a missing or unreadable value falls back to 0.7.
        /// </summary>
        private double GetAmanCheckScale()
        {
            var setting = ConfigurationManager.AppSettings["AmanCheckScale"];
            if (string.IsNullOrWhiteSpace(setting) ||
                !double.TryParse(setting, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                value = 0.7; // дефолт
            }
            Logger.Info($"Коэф. масштаба {value}");
            return value;
        }

        public override void PrintFiscalDocument(FiscalCheck check, int password)
        {
        }

        /// <summary>
        /// Requests the X report over GET and only checks that it succeeded; nothing is printed
        /// locally.
        /// </summary>
        public override void PrintXReport(string cashierName = null, string cashierPwd = null)
        {
            var token = GetValidToken();

            var response = GetResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
            }, GET_X_REPORT_URI);

            EnsureOperationSuccess(response);
            var json = JObject.Parse(response);
        }

        /// <summary>
        /// The Z report is the closing of the shift on the service. The cashier arguments are
        /// ignored in favour of CashierName and CashierPassword.
        /// </summary>
        public override void PrintZReport(string cashierName = null, string cashierPwd = null)
        {
            CloseSession(CashierName, CashierPassword);
        }

        /// <summary>
        /// Mirrors InsertCash against /withdrawal, with the amount in invariant format and the
        /// cashier arguments ignored.
        /// </summary>
        public override void RemoveCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            var token = GetValidToken();

            var response = PostResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
                new KeyValuePair<string, string>("summ", summ.ToString(CultureInfo.InvariantCulture)),
            }, REMOVE_CASH_URI);

            EnsureOperationSuccess(response);
            var json = JObject.Parse(response);
        }

        /// <summary>
        /// Builds a one-row FiscalCheck from the return and posts it to /sell_return in the same
        /// CheckData form as a sale. No receipt or label is printed.
        /// </summary>
        public override void Return(BuyReturn buyReturn)
        {
            var check = new FiscalCheck();
            // Amount for the payment field, e.g. price 120.50 and quantity 2 give 241.00.
            var summ = buyReturn.Price * (decimal)buyReturn.Qty;
            // PayType 0 fills the cash payment and 1 the card payment; any other value sets
            // neither.
            if (buyReturn.PayType == 0)
            {
                check.CashPayment = summ;
            }
            else if (buyReturn.PayType == 1)
            {
                check.CardPayment = summ;
            }
            // Only the name, quantity and price of this row reach the request, because CheckItem
            // copies no department.
            var checkRow = new CheckRow
            {
                Departament = buyReturn.Departament,
                GoodsName = buyReturn.ProductName,
                Qty = buyReturn.Qty,
                PriceWithDiscount = buyReturn.Price
            };
            check.CheckRows = new List<CheckRow>();
            check.CheckRows.Add(checkRow);
            check.CashierPwd = buyReturn.CashierPwd;
            string checksJson = JsonConvert.SerializeObject(new CheckData(check), Formatting.Indented);

            var token = GetValidToken();

            var response = PostResponse(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("api_token", token),
                new KeyValuePair<string, string>("data", checksJson),
            }, BUY_RETURN_URI);

            EnsureOperationSuccess(response);
            var json = JObject.Parse(response);
        }

        /// <summary>
        /// Builds a ZPL label with a QR code of itemId (^BQN) and the caption centred beneath it in
        /// a one-line field block. ^CI28 makes the printer read field data as UTF-8, matching the
        /// Encoding.UTF8 bytes handed to RawPrinterHelper.Send with the configured printer name.
        /// </summary>
        public void PrintItemBarcode(string itemId, string caption)
        {
            FilePrintLogger logger = new FilePrintLogger();
            var zpl =
              $"^XA\r\n" +
              $"^CI28\r\n" +
              $"^PW240\r\n" +
              $"^LL160\r\n\r\n" +

              $"^LH0,0\r\n\r\n" +

              $"^FO75,10\r\n" +
              $"^BQN,2,4\r\n" +
              $"^FDLA,{itemId}^FS\r\n\r\n" +

              $"^FO0,120\r\n" +
              $"^A0N,35,35\r\n" +
              $"^FB240,1,0,C\r\n" +
              $"^FD{caption}^FS\r\n\r\n" +

              $"^XZ";

            byte[] zplBytes = Encoding.UTF8.GetBytes(zpl);
            RawPrinterHelper.Send(GetBarcodePrinterName(), zplBytes, logger);
        }

        private string ConvertBitmapToZpl(Bitmap bmp)
        {
            int widthBytes = (bmp.Width + 7) / 8;
            int totalBytes = widthBytes * bmp.Height;

            var sb = new StringBuilder();
            sb.Append($"^GFA,{totalBytes},{totalBytes},{widthBytes},");

            for (int y = 0; y < bmp.Height; y++)
            {
                int bitCount = 0;
                int currentByte = 0;

                for (int x = 0; x < bmp.Width; x++)
                {
                    Color px = bmp.GetPixel(x, y);

                    currentByte <<= 1;

                    if (px.R < 128)
                        currentByte |= 1;

                    bitCount++;

                    if (bitCount == 8)
                    {
                        sb.Append(currentByte.ToString("X2"));
                        bitCount = 0;
                        currentByte = 0;
                    }
                }

                if (bitCount > 0)
                {
                    currentByte <<= (8 - bitCount);
                    sb.Append(currentByte.ToString("X2"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a TSPL label with a Code 128 barcode of itemId and the caption as text beneath
        /// it, then hands the bytes to RawPrinterHelper.Send with the configured printer name.
        /// </summary>
        public void PrintItemBarcodeTsc(string itemId, string caption)
        {
            FilePrintLogger logger = new FilePrintLogger();

            // Encoded with code page 866 to match the CODEPAGE 866 command, so Cyrillic letters
            // print.
            byte[] cyrillic = Encoding.GetEncoding(866).GetBytes(caption);

            string tsplStart =
                "SIZE 30 mm,20 mm\r\n" +
                "GAP 2 mm,0\r\n" +
                "DENSITY 8\r\n" +
                "SPEED 4\r\n" +
                "DIRECTION 1\r\n" +
                "CODEPAGE 866\r\n" +
                "CLS\r\n" +
                $"BARCODE 30,25,\"128\",90,0,0,2,4,\"{itemId}\"\r\n" +
                "TEXT 20,120,\"0\",0,16,16,\"";

            string tsplEnd =
                "\"\r\n" +
                "PRINT 1,1\r\n";

            // The command text is ASCII, but the caption is copied in as its 866 bytes. Passing
            // the caption through Encoding.ASCII would turn every Cyrillic letter into '?'.
            byte[] ascii1 = Encoding.ASCII.GetBytes(tsplStart);
            byte[] ascii2 = Encoding.ASCII.GetBytes(tsplEnd);

            // Layout: command start, caption bytes, then the closing quote and PRINT 1,1.
            byte[] data =
                new byte[ascii1.Length + cyrillic.Length + ascii2.Length];

            Buffer.BlockCopy(ascii1, 0, data, 0, ascii1.Length);
            Buffer.BlockCopy(cyrillic, 0, data, ascii1.Length, cyrillic.Length);
            Buffer.BlockCopy(ascii2, 0, data,
                ascii1.Length + cyrillic.Length,
                ascii2.Length);

            RawPrinterHelper.Send(GetBarcodePrinterName(), data, logger);
        }

        /// <summary>
        /// Used for non-2xx replies. It returns body.message when the reply is JSON carrying one,
        /// and otherwise the raw reply, including when the reply is not JSON at all.
        /// </summary>
        private static string ExtractAmanError(string response)
        {
            try
            {
                var json = JObject.Parse(response);
                var msg = json["body"]?["message"]?.ToString();
                if (!string.IsNullOrWhiteSpace(msg))
                    return msg;
                return response;
            }
            catch
            {
                return response;
            }
        }

        /// <summary>
        /// Success means a top-level "operation" that is true. Anything else throws with
        /// body.message, or with "AMAN error. Status=" plus the top-level status, which is empty
        /// when absent. Replies arrive here only with a 2xx status, since the request helpers throw
        /// on other statuses.
        /// </summary>
        private void EnsureOperationSuccess(string response)
        {
            var json = JObject.Parse(response);

            var op = json["operation"];
            if (op != null && op.Value<bool>())
                return;

            var status = json["status"]?.ToString();
            var detail = json["body"]?["message"]?.ToString();

            throw new Exception(!string.IsNullOrWhiteSpace(detail) ? detail : "AMAN error. Status=" + status);
        }

        /// <summary>
        /// Logs out only when a token is cached; logout errors are logged and swallowed. The shared
        /// HttpClient stays open, and a later operation simply logs in again.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_token))
                {
                    Logout(_token);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "AMAN logout error");
            }
        }

        /// <summary>
        /// The service gives no shift state; the caller (ServerForm.CheckSessionState) catches this.
        /// </summary>
        public override bool DayOpened()
        {
            throw new NotImplementedException();
        }

        public override void ReleaseDevice()
        {
            Dispose();
        }

        /// <summary>
        /// The next operation logs in again as the new cashier.
        /// </summary>
        public override void SetCashierName(string cashierName)
        {
            CashierName = cashierName;
            InvalidateToken();
        }

        public override void PrintNonFiscalDocumentBankCheck(string check)
        {
        }

        public override void PrintArbitraryNonFiscalDocument(List<string> rows)
        {
        }

        public override void CancelDocument(int errorCode = 0)
        {
            throw new NotSupportedException();
        }

        public override void PrintNonFiscalDocument(FiscalCheck check)
        {
            throw new NotSupportedException();
        }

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
        /// Paper is not monitored; paper is always reported as present.
        /// </summary>
        public override bool IsPaperPresent()
        {
            return true;
        }


    }
}
