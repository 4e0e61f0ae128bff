/*
 * Base class for access-control providers. Subclasses open turnstiles, report connection state and
 * send check results back, while this class decides access and records events. ProcessEvent fills
 * in a missing date, then handles a check request or a pass. A check request goes by the
 * configured mode (local database, cheque, external HTTP API, or mixed) and may open the
 * turnstile. A pass marks the visit locally or through the API. Events that are not cut short are
 * stored in SQLite with a person name. HTTP calls share one static HttpClient with Basic
 * authorization, a per-request timeout from settings and a warning when a call takes longer than
 * two seconds.
 */
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.Log;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace BralaZa.ACSAgent.ACSProviders
{
    /// <summary>
    /// Settings are read from SettingsData.Instant at each decision, so a changed setting takes
    /// effect on the next event. Derived classes only supply the device-specific operations.
    /// </summary>
    public abstract class ACSProviderBase : IDisposable
    {
        /// <summary>
        /// Only used to decide when to log a slow response; it never cancels a request.
        /// </summary>
        private static readonly TimeSpan SlowResponseThreshold = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Built once during type initialization and shared by every provider instance, so the
        /// connection settings and default headers below apply to all requests from this class.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = CreateSharedHttpClient();

        private static HttpClient CreateSharedHttpClient()
        {
            // Raises the per-host connection limit to at least 20 and never lowers it; for example
            // a default of 2 becomes 20, while 50 stays 50. This is a process-wide setting.
            ServicePointManager.DefaultConnectionLimit =
                Math.Max(ServicePointManager.DefaultConnectionLimit, 20);
            // Turns off the Expect: 100-continue handshake for the whole process, so requests are
            // sent without waiting for an interim server reply.
            ServicePointManager.Expect100Continue = false;

            var client = new HttpClient();
            // User name and key are joined with a colon and base64-encoded as the HTTP Basic
            // scheme requires. The header is set once and sent with every request through this
            // client.
            var authenticationString = $"ExternalApiService:API_KEY_PLACEHOLDER";
            var base64EncodedAuthenticationString = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(authenticationString));
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
            // Outer limit on every request. The per-request cancellation from
            // GetExternalApiTimeout usually fires first, unless the configured value is above 30
            // seconds.
            client.Timeout = TimeSpan.FromSeconds(30);
            return client;
        }

        /// <summary>
        /// The local database and cheque routes pass a null listener context, so implementations
        /// must cope with having no HTTP request to answer.
        /// </summary>
        public abstract void OpenTurnstile(ACSControllerData controller, Direction direction, int passDuration, HttpListenerContext listenerContext = null, int actuatorNumber = 0);
        public abstract bool GetConnectionState(ACSControllerData controller);
        /// <summary>
        /// Called with a deny reason or error text so the implementation can report the outcome to
        /// the requester when a context is given.
        /// </summary>
        public abstract void ReturnCheckResult(string resultDescription, HttpListenerContext listenerContext = null);

        /// <summary>
        /// Entry point for every controller event. Check requests and passes are handled in
        /// separate branches; after either branch the event is looked up for a name and stored,
        /// unless a pass is cut short by an early return.
        /// </summary>
        public void ProcessEvent(ACSEvent evnt, HttpListenerContext listenerContext = null)
        {
            // MinValue means the source left the date unset; local time of processing is used
            // instead.
            if (evnt.Date == DateTime.MinValue)
            {
                evnt.Date = DateTime.Now;
            }

            if (evnt.Type == EventType.RequestToCheck)
            {
                var markVisit = false;
                // When exits are open to all, any exit request opens the turnstile without a check
                // and still counts as a visit.
                if (evnt.Direction == Direction.Exit && SettingsData.Instant.IsAllowExitToAll)
                {
                    ACSAgentLog.Logger.Info("Разрешаем доступ на выход без проверки, т.к. это указано в настройках");
                    OpenTurnstile(evnt.Controller, evnt.Direction, SettingsData.Instant.PassDuration, listenerContext, evnt.ActuatorNumber);
                    markVisit = true;
                }
                else
                {
                    // There is no default case: an unknown mode leaves markVisit false and nothing
                    // opens.
                    switch (SettingsData.Instant.HowToCheckAccess)
                    {
                        case CheckAccessMode.LocalDB:
                            // The event is passed by ref; the callee writes PersonName and
                            // Description onto it.
                            markVisit = ProcessRequestAccessByLocalDB(ref evnt);
                            break;

                        case CheckAccessMode.ByCheck:
                            markVisit = ProcessRequestAccessByCheque(evnt);
                            break;

                        case CheckAccessMode.ExternalApi:
                            markVisit = ProcessRequestAccessByExternalApi(evnt, listenerContext);
                            break;

                        case CheckAccessMode.MixMode:
                            markVisit = ProcessRequestAccessByMixMode(evnt, listenerContext);
                            break;
                    }
                }

                // markVisit is true only when a route reports success. For an allowed repeat entry
                // the external route returns false, so the visit is not marked twice.
                if (markVisit)
                {
                    TryMarkVisit(evnt);
                }
            }

            // Pass events arrive after someone has physically gone through; the visit is charged
            // here unless it was already charged when the gate opened.
            if (evnt.Type == EventType.Pass)
            {
                // This return also skips the database logging at the end of the method.
                if (evnt.Controller.IsNotNeedToProcessPass)
                {
                    ACSAgentLog.Logger.Info("Для контроллера в настройках отключена обработка проходов");
                    return;
                }

                // Without a pass sensor, visits are marked in TryMarkVisit when the gate opens.
                // Pass events are therefore dropped to avoid charging twice, and they are not
                // stored.
                if (SettingsData.Instant.MarkPassWhenOpen)
                {
                    ACSAgentLog.Logger.Info("Событие прохода не обрабатываем т.к. в настройках указанно, что отсутствует датчик прохода!");
                    return;
                }

                // LocalDB and ByCheck share the local decrement; ExternalApi and MixMode both mark
                // the visit through the API.
                switch (SettingsData.Instant.HowToCheckAccess)
                {
                    case CheckAccessMode.LocalDB:
                        MarkVisitByChequeOrLocal(evnt);
                        break;

                    case CheckAccessMode.ByCheck:
                        MarkVisitByChequeOrLocal(evnt);
                        break;

                    case CheckAccessMode.ExternalApi:
                        ProcessRequestMarkVisitByExternalApi(evnt);
                        break;

                    case CheckAccessMode.MixMode:
                        ProcessRequestMarkVisitByExternalApi(evnt);
                        break;
                }
            }

            // Runs for every event type that reaches here. The name looked up by barcode replaces
            // any name the local database check set earlier.
            evnt.PersonName = SQLiteProvider.GetPersonName(evnt.Barcode);
            SQLiteProvider.AddACSEventToDB(evnt);
        }

        /// <summary>
        /// Sends the pass to the external system's visit-marking method and logs the outcome. The
        /// callers in this class ignore the return value.
        /// </summary>
        private bool ProcessRequestMarkVisitByExternalApi(ACSEvent evnt)
        {
            ACSAgentLog.Logger.Info("Обработка запроса на отметку посещения внешней системой");
            var result = false;
            // When a visit must be opened at reception first, the visit already exists, so no
            // request is sent.
            if (SettingsData.Instant.IsNeedOpenedVisitToAccess)
            {
                ACSAgentLog.Logger.Info("Посещение должно быть предварительно отмечено на ресепшн! Повторно отмечать посещение не требуется. Запрос не отправляем.");
                return true;
            }

            var query = new List<KeyValuePair<string, string>>();
            query.Add(new KeyValuePair<string, string>("keyNumber", evnt.Barcode));
            // The date is written with the current culture's default DateTime format, which the
            // server must be able to parse.
            query.Add(new KeyValuePair<string, string>("date", DateTime.Now.ToString()));
            // Booleans are sent as "True" or "False".
            query.Add(new KeyValuePair<string, string>("isEnter", (evnt.Direction == Direction.Enter).ToString()));
            query.Add(new KeyValuePair<string, string>("placeId", evnt.Controller.PlaceId.ToString()));
            query.Add(new KeyValuePair<string, string>("isTransactionIdUse", SettingsData.Instant.IsTransactionIdUse.ToString()));
            query.Add(new KeyValuePair<string, string>("isSaleItemIdUse", SettingsData.Instant.IsSaleItemIdUse.ToString()));
            query.Add(new KeyValuePair<string, string>("isSaleItemBarcodeUse", SettingsData.Instant.IsSaleItemBarcodeUse.ToString()));

            // Base address of the external API; SendRequestToMarkVisit appends the method name and
            // query string.
            var requestUrl = SettingsData.Instant.CheckAccessExternalMethod;
            var errorMessage = "";

            try
            {
                // On success the server's description, if any, is logged as extra information.
                if (SendRequestToMarkVisit(query, requestUrl, out errorMessage))
                {
                    ACSAgentLog.Logger.Info("Посещение по ключу {0} отмечено внешней системой!", evnt.Barcode);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        ACSAgentLog.Logger.Info(errorMessage);
                    }
                }
                else
                {
                    ACSAgentLog.Logger.Info("Посещение по ключу {0} не отмечено внешней системой! Причина: {1}", evnt.Barcode, errorMessage);
                }
            }
            catch (Exception ex)
            {
                // Network, timeout-free transport and JSON errors end here and are only logged;
                // the event still continues through ProcessEvent.
                ACSAgentLog.Logger.Error("Ошибка при проверке возможности доступа внешней системой! Ошибка: {0}", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Asks the external API whether the key may pass and opens the turnstile when it may.
        /// Returns true only when access was granted and a controller was present to open.
        /// </summary>
        private bool ProcessRequestAccessByExternalApi(ACSEvent evnt, HttpListenerContext listenerContext = null)
        {
            ACSAgentLog.Logger.Info("Обработка запроса на доступ внешней системой");
            var result = false;
            var query = new List<KeyValuePair<string, string>>();
            query.Add(new KeyValuePair<string, string>("keyNumber", evnt.Barcode));
            query.Add(new KeyValuePair<string, string>("dateTime", DateTime.Now.ToString()));
            query.Add(new KeyValuePair<string, string>("isOnlyByReserve", SettingsData.Instant.IsOnlyByReserve.ToString()));
            query.Add(new KeyValuePair<string, string>("isEnter", (evnt.Direction == Direction.Enter).ToString()));
            query.Add(new KeyValuePair<string, string>("isTransactionIdUse", SettingsData.Instant.IsTransactionIdUse.ToString()));
            query.Add(new KeyValuePair<string, string>("isSaleItemIdUse", SettingsData.Instant.IsSaleItemIdUse.ToString()));
            query.Add(new KeyValuePair<string, string>("isSaleItemBarcodeUse", SettingsData.Instant.IsSaleItemBarcodeUse.ToString()));
            query.Add(new KeyValuePair<string, string>("isNeedToCheckScheduleOnExit", SettingsData.Instant.IsNeedNotToCheckScheduleOnExit.ToString()));
            // placeId is added only when the event has a controller, so a controller-less request
            // is checked without a place.
            if (evnt.Controller != null)
            {
                query.Add(new KeyValuePair<string, string>("placeId", evnt.Controller.PlaceId.ToString()));
            }

            // The flag is added only when it is true; otherwise the parameter is absent from the
            // query.
            if (SettingsData.Instant.IsNeedOpenedVisitToAccess)
            {
                query.Add(new KeyValuePair<string, string>("isNeedOpenedVisit", SettingsData.Instant.IsNeedOpenedVisitToAccess.ToString()));
            }
            var requestUrl = SettingsData.Instant.CheckAccessExternalMethod;
            CheckAssessResponseFromExternalApiData responseData;
            try
            {
                // The returned value is the server's checkResult; responseData also carries the
                // deny reason.
                if (SendRequestToCheckAccess(query, requestUrl, out responseData))
                {
                    ACSAgentLog.Logger.Info("Доступ по ключу {0} разрешен внешней системой!", evnt.Barcode);
                    // Access granted without a controller cannot open anything, so the requester
                    // is told instead and the result stays false.
                    if (evnt.Controller != null)
                    {
                        ACSAgentLog.Logger.Info("Команда на открытие контроллера {0}", evnt.Controller.Name);
                        OpenTurnstile(evnt.Controller, evnt.Direction, SettingsData.Instant.PassDuration, listenerContext, evnt.ActuatorNumber);
                        result = true;
                    }
                    else
                    {
                        ACSAgentLog.Logger.Info("Контроллер для прохода не указан!");
                        ReturnCheckResult("Контроллер для прохода не указан!", listenerContext);
                    }
                }
                else
                {
                    // Repeat entry is let through only when all three hold: an entry, repass
                    // allowed in settings, and a deny reason stating that this card already has an
                    // open visit at this place.
                    if (evnt.Direction == Direction.Enter && 
                        SettingsData.Instant.IsAllowRepass && 
                        responseData.DenyReason.Contains("Существует открытое посещение по данной карте в данном месте проведения!"))
                    {
                        ACSAgentLog.Logger.Info("Повторный вход! Разрешено в настройках! Команда на открытие контроллера {0}", evnt.Controller.Name);
                        OpenTurnstile(evnt.Controller, evnt.Direction, SettingsData.Instant.PassDuration, listenerContext, evnt.ActuatorNumber);
                        // IsRepass stops MixMode from falling back to the local database. result
                        // stays false so ProcessEvent does not mark the visit again.
                        evnt.IsRepass = true;
                        result = false;
                    }
                    else
                    {
                        ACSAgentLog.Logger.Info("Доступ по ключу {0} запрещен внешней системой! Причина: {1}", evnt.Barcode, responseData.DenyReason);
                        ReturnCheckResult(string.Format("{0}", responseData.DenyReason), listenerContext);
                    }
                }

                // Runs after either branch. It attaches the controller to the response object.
                responseData.Controller = evnt.Controller;
            }
            catch (Exception ex)
            {
                // Flattens the exception chain into one message; for example an outer "A" with
                // inner "B" becomes "A", a new line, then " - B".
                var exceptionHierarhyList = new List<string>();
                var currentException = ex;
                do
                {
                    exceptionHierarhyList.Add(currentException.Message);
                    currentException = currentException.InnerException;
                } while (currentException != null);

                var error = string.Join(Environment.NewLine + " - ", exceptionHierarhyList);
                ACSAgentLog.Logger.Error("Ошибка при проверке возможности доступа внешней системой! Ошибка: {0}", error);
                // The requester gets a fixed server-error text rather than the exception details,
                // and the result stays false.
                ReturnCheckResult("Ошибка проверки на стороне сервера Северум!", listenerContext);
            }

            return result;
        }

        /// <summary>
        /// Fetches the clients changed since the given date. Returns the parsed JSON, or null after
        /// a timeout or any other error.
        /// </summary>
        protected JObject SendRequestToGetListOfClients(DateTime lastRequestDate)
        {
            var url = new StringBuilder();
            url.Append(SettingsData.Instant.CheckAccessExternalMethod + "/GetClientsForUpdate");

            url.Append("?");
            // The date is written with DateTime.ToString() under the current culture.
            url.Append(string.Format("lastChangedDate={0}", lastRequestDate));

            var urlString = url.ToString();
            JObject responseJson = null;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // Cancels the request after the configured timeout; the token source is disposed
                // when the call ends.
                using (var timeoutCts = new System.Threading.CancellationTokenSource(GetExternalApiTimeout()))
                {
                    // Blocks the calling thread until the response arrives.
                    // GetAwaiter().GetResult() rethrows the original exception instead of wrapping
                    // it in an AggregateException.
                    var response = SharedHttpClient.GetAsync(urlString, timeoutCts.Token).GetAwaiter().GetResult();
                    // The body is read whatever the status code; a non-JSON error body fails in
                    // Parse below and goes to the general catch.
                    var responseStr = response.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim();
                    sw.Stop();
                    LogSlowResponseIfNeeded("GetClientsForUpdate", sw.Elapsed, urlString);
                    responseJson = JObject.Parse(responseStr);
                }
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation from either this token or the client's own timeout lands here and
                // is logged with the measured time and the limit.
                sw.Stop();
                ACSAgentLog.Logger.Error("ACS_TIMEOUT: GetClientsForUpdate не ответил за {0} мс (лимит {1} с). url={2}",
                    sw.ElapsedMilliseconds, GetExternalApiTimeout().TotalSeconds, urlString);
            }
            catch (Exception ex)
            {
                // Any other failure, including invalid JSON, is logged and null is returned.
                ACSAgentLog.Logger.Error(ex, "Ошибка отправки запроса для получения списка клиентов на сервер Северум!");
            }

            return responseJson;
        }

        /// <summary>
        /// Downloads a client's JPEG photo. Returns its bytes, or null after a timeout or error.
        /// </summary>
        protected byte[] SendRequestToGetClientPhoto(int clientId)
        {
            byte[] photoFile = null;
            var url = new StringBuilder();
            url.Append(SettingsData.Instant.CheckAccessExternalMethod + "/GetClientJpegPhoto");

            url.Append("?");
            url.Append(string.Format("clientId={0}", clientId));

            var urlString = url.ToString();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                using (var timeoutCts = new System.Threading.CancellationTokenSource(GetExternalApiTimeout()))
                {
                    var response = SharedHttpClient.GetAsync(urlString, timeoutCts.Token).GetAwaiter().GetResult();
                    using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                    using (var binaryReader = new BinaryReader(stream))
                    {
                        // Reads the whole body in one call, sized by the stream length.
                        photoFile = binaryReader.ReadBytes((int)stream.Length);
                    }
                }

                // Timing stops after the download, so the slow-response check includes transfer
                // time.
                sw.Stop();
                LogSlowResponseIfNeeded("GetClientJpegPhoto", sw.Elapsed, urlString);
            }
            catch (System.OperationCanceledException)
            {
                sw.Stop();
                ACSAgentLog.Logger.Error("ACS_TIMEOUT: GetClientJpegPhoto не ответил за {0} мс (лимит {1} с). clientId={2}",
                    sw.ElapsedMilliseconds, GetExternalApiTimeout().TotalSeconds, clientId);
            }
            catch (Exception ex)
            {
                ACSAgentLog.Logger.Error(ex, string.Format("Ошибка отправки запроса для получения фото клиента на сервер Северум! Идентификатор клиента {0}",
                    clientId));
            }

            return photoFile;
        }

        /// <summary>
        /// Builds the query for CheckAccessViaACS and returns the server's checkResult. Only
        /// timeouts are handled here; other exceptions reach the caller's catch.
        /// </summary>
        private bool SendRequestToCheckAccess(List<KeyValuePair<string, string>> query, string url, out CheckAssessResponseFromExternalApiData responseData)
        {
            var sbUrl = new StringBuilder();
            sbUrl.Append(url + "/CheckAccessViaACS");

            sbUrl.Append("?");
            // Puts the first pair right after "?" and prefixes later pairs with "&"; for example
            // keyNumber "A 1" then isEnter "True" gives "?keyNumber=A%201&isEnter=True".
            bool first = true;
            foreach (var parameter in query)
            {
                if (first)
                {
                    // A null value is sent as an empty string so Uri.EscapeDataString never
                    // receives null.
                    sbUrl.Append(string.Format("{0}={1}", Uri.EscapeDataString(parameter.Key), Uri.EscapeDataString(parameter.Value ?? string.Empty)));
                    first = false;
                }
                else
                {
                    sbUrl.Append(string.Format("&{0}={1}", Uri.EscapeDataString(parameter.Key), Uri.EscapeDataString(parameter.Value ?? string.Empty)));
                }
            }

            url = sbUrl.ToString();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                using (var timeoutCts = new System.Threading.CancellationTokenSource(GetExternalApiTimeout()))
                {
                    var response = SharedHttpClient.GetAsync(url, timeoutCts.Token).GetAwaiter().GetResult();
                    var responseStr = response.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim();
                    sw.Stop();
                    LogSlowResponseIfNeeded("CheckAccessViaACS", sw.Elapsed, url);
                    // Parsing happens inside the try, so a malformed response throws out of this
                    // method to the caller.
                    return ProcessCheckResponseFromExternalApi(responseStr, out responseData);
                }
            }
            catch (System.OperationCanceledException)
            {
                sw.Stop();
                ACSAgentLog.Logger.Error("ACS_TIMEOUT: CheckAccessViaACS не ответил за {0} мс (лимит {1} с). url={2}",
                    sw.ElapsedMilliseconds, GetExternalApiTimeout().TotalSeconds, url);
                // On timeout a deny response is created so the caller can log and report a reason
                // like any other refusal.
                responseData = new CheckAssessResponseFromExternalApiData()
                {
                    DenyReason = "Таймаут запроса к серверу проверки доступа"
                };
                return false;
            }
        }

        /// <summary>
        /// Builds the MarkVisit request and returns isVisitMarked. The server's description comes
        /// back through errorMessage; only timeouts are handled here.
        /// </summary>
        private bool SendRequestToMarkVisit(List<KeyValuePair<string, string>> query, string url, out string errorMessage)
        {
            var sbUrl = new StringBuilder();
            sbUrl.Append(url + "\\MarkVisit");

            sbUrl.Append("?");

            foreach (var parameter in query)
            {
                sbUrl.Append(string.Format("&{0}={1}", Uri.EscapeDataString(parameter.Key), Uri.EscapeDataString(parameter.Value ?? string.Empty)));
            }

            url = sbUrl.ToString();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                using (var timeoutCts = new System.Threading.CancellationTokenSource(GetExternalApiTimeout()))
                {
                    var response = SharedHttpClient.GetAsync(url, timeoutCts.Token).GetAwaiter().GetResult();
                    var responseStr = response.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim();
                    sw.Stop();
                    LogSlowResponseIfNeeded("MarkVisit", sw.Elapsed, url);
                    // errorMessage is filled from the response even on success, where the caller
                    // logs it as information.
                    return ProcessMarkVisitResponseFromExternalApi(responseStr, out errorMessage);
                }
            }
            catch (System.OperationCanceledException)
            {
                sw.Stop();
                ACSAgentLog.Logger.Error("ACS_TIMEOUT: MarkVisit не ответил за {0} мс (лимит {1} с). url={2}",
                    sw.ElapsedMilliseconds, GetExternalApiTimeout().TotalSeconds, url);
                // A timeout is reported as not marked, with a fixed reason for the log.
                errorMessage = "Таймаут запроса к серверу проверки доступа";
                return false;
            }
        }

        /// <summary>
        /// Per-request limit in seconds: the configured value when positive, else 5. For example 0
        /// or -3 gives 5 seconds and 12 gives 12 seconds; the client's 30-second timeout still
        /// applies above that.
        /// </summary>
        private static TimeSpan GetExternalApiTimeout()
        {
            var configured = SettingsData.Instant.ExternalApiTimeoutSec;
            return TimeSpan.FromSeconds(configured > 0 ? configured : 5);
        }

        /// <summary>
        /// Warns only when strictly over two seconds: 2500 ms is logged, exactly 2000 ms is not.
        /// </summary>
        private static void LogSlowResponseIfNeeded(string operationName, TimeSpan elapsed, string url)
        {
            if (elapsed > SlowResponseThreshold)
            {
                ACSAgentLog.Logger.Warn("ACS_SLOW: {0} выполнился за {1} мс. url={2}",
                    operationName, (long)elapsed.TotalMilliseconds, url);
            }
        }

        /// <summary>
        /// Expects the result in data.items[0]. A response without data or with an empty items
        /// array throws, and the caller's catch handles it.
        /// </summary>
        private bool ProcessCheckResponseFromExternalApi(string response, out CheckAssessResponseFromExternalApiData responseData)
        {
            var responseJson = JObject.Parse(response);

            responseData = new CheckAssessResponseFromExternalApiData();

            var result = false;
            // checkResult is both the return value and the stored CheckResult.
            result = responseJson["data"]["items"][0].Value<bool>("checkResult");
            responseData.CheckResult = result;

            responseData.DenyReason = responseJson["data"]["items"][0].Value<string>("denyReason");

            // saledService and place are copied into the response object for later use by callers.
            responseData.SaledServiceId = responseJson["data"]["items"][0].Value<int>("saledService");

            responseData.PlaceId = responseJson["data"]["items"][0].Value<int>("place");

            return result;
        }

        /// <summary>
        /// Reads data.items[0]; a response of any other shape throws to the caller's catch.
        /// </summary>
        private bool ProcessMarkVisitResponseFromExternalApi(string response, out string errorMessage)
        {
            var responseJson = JObject.Parse(response);

            errorMessage = "";

            var result = responseJson["data"]["items"][0].Value<bool>("isVisitMarked");

            errorMessage = responseJson["data"]["items"][0].Value<string>("resultDescription");

            return result;
        }

        /// <summary>
        /// Tries the external API first and falls back to the local database only after a plain
        /// refusal.
        /// </summary>
        private bool ProcessRequestAccessByMixMode(ACSEvent evnt, HttpListenerContext listenerContext = null)
        {
            ACSAgentLog.Logger.Info("Смешанная проверка возможности доступа");
            var result = false;

            // On a refusal or an error, the external route has already sent a deny message through
            // ReturnCheckResult before the local database is consulted.
            result = ProcessRequestAccessByExternalApi(evnt, listenerContext);

            //если доступ разрешен , или если был запрет доступа , однако есть разрешение на повторный вход
            if (result || evnt.IsRepass)
            {
                return result;
            }

            // A key known locally still opens the turnstile even after the external API refused
            // it.
            return ProcessRequestAccessByLocalDB(ref evnt);
        }

        /// <summary>
        /// The local database check, which opens the gate when the key is known. An event without a
        /// controller is logged with an empty controller name.
        /// </summary>
        private bool ProcessRequestAccessByLocalDB(ref ACSEvent evnt)
        {
            ACSAgentLog.Logger.Info("Проверка ключа по локальной базе");
            string personName;
            // The lookup returns the person's name, which is stored on the event when access is
            // granted.
            if (SQLiteProvider.CheckExternalBarcode(evnt.Barcode, out personName))
            {
                ACSAgentLog.Logger.Info($"Доступ по ключу {evnt.Barcode} для контроллера {evnt.Controller?.Name} разрешен! Данный ключ существует в локальной базе данных!");
                evnt.PersonName = personName;
                evnt.Description = evnt.Direction == Direction.Enter ? "Вход разрешен" : "Выход разрешен";
                // A null context is passed, so the turnstile implementation gets no HTTP request
                // to answer on this route.
                OpenTurnstile(evnt.Controller, evnt.Direction, SettingsData.Instant.PassDuration, null, evnt.ActuatorNumber);
                return true;
            }
            else
            {
                // A refusal here only logs and sets the description; nothing is sent through
                // ReturnCheckResult.
                ACSAgentLog.Logger.Warn($"Запрет доступа по ключу {evnt.Barcode} для контроллера {evnt.Controller?.Name}! Данный ключ отсутствует в локальной базе данных, был использован или срок его действия истек!");
                evnt.Description = evnt.Direction == Direction.Enter ? "Вход запрещен" : "Выход запрещен";
                return false;
            }
        }

        /// <summary>
        /// Charges a visit at the moment the gate opens, but only when there is no pass sensor and
        /// passes are limited. It expects the event to have a controller.
        /// </summary>
        private void TryMarkVisit(ACSEvent evnt)
        {
            if (evnt.Controller.IsNotNeedToProcessPass)
            {
                ACSAgentLog.Logger.Info("Для контроллера в настройках отключена обработка проходов");
                return;
            }

            // Both conditions must hold. With multiple passes allowed or a pass sensor present,
            // nothing is charged here.
            if (SettingsData.Instant.MarkPassWhenOpen && !SettingsData.Instant.IsMultiplyPass)
            {
                ACSAgentLog.Logger.Info($"Датчик прохода отсутствует и в настройках включено ограничение по проходам. Списываем посещение", evnt.Barcode, evnt.Controller.Name);
                // Local modes decrement the pass count in SQLite; the API modes ask the external
                // system to mark the visit.
                if (SettingsData.Instant.HowToCheckAccess != CheckAccessMode.ExternalApi &&
                    SettingsData.Instant.HowToCheckAccess != CheckAccessMode.MixMode)
                {
                    SQLiteProvider.DecrimentPassQtyByBarcode(evnt.Barcode.ToString());
                }
                else if (SettingsData.Instant.HowToCheckAccess == CheckAccessMode.ExternalApi ||
                    SettingsData.Instant.HowToCheckAccess == CheckAccessMode.MixMode)
                {
                    ProcessRequestMarkVisitByExternalApi(evnt);
                }
            }
        }

        /// <summary>
        /// Checks a cheque barcode against the local store and opens the turnstile when it is
        /// valid. Events of other types return true without a check.
        /// </summary>
        private bool ProcessRequestAccessByCheque(ACSEvent evnt)
        {
            try
            {
                ACSAgentLog.Logger.Info("Проверка доступа по чеку");
                if (evnt.Type == EventType.RequestToCheck)
                {
                    if (SQLiteProvider.CheckAccessByCheque(evnt.Barcode))
                    {
                        ACSAgentLog.Logger.Info($"Доступ по чеку {evnt.Barcode} на контроллере {evnt.Controller.Name} через точку доступа {evnt.ActuatorNumber} разрешен!");
                        OpenTurnstile(evnt.Controller, evnt.Direction, SettingsData.Instant.PassDuration, null, evnt.ActuatorNumber);
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex) when (!(ex is FormatException || ex is OverflowException))
            {
                ACSAgentLog.Logger.Error(ex, "Ошибка проверки доступа по чеку {0}!", evnt.Barcode);
                return false;
            }
            catch
            {
                ACSAgentLog.Logger.Info("Переданный штрих не соответствует формату, указываему на чеках");
                return false;
            }
        }

        /// <summary>
        /// Charges a local visit for a recorded pass when passes are limited.
        /// </summary>
        private void MarkVisitByChequeOrLocal(ACSEvent evnt)
        {
            ACSAgentLog.Logger.Info($"Зафиксирован проход по чеку {evnt.Barcode} на контроллере {evnt.Controller.Name}!");

            // With multiple passes allowed the counter is left unchanged and the pass is only
            // logged.
            if (!SettingsData.Instant.IsMultiplyPass)
            {
                ACSAgentLog.Logger.Info($"В настройках включено ограничение по проходам. Списываем посещение", evnt.Barcode, evnt.Controller.Name);
                SQLiteProvider.DecrimentPassQtyByBarcode(evnt.Barcode.ToString());
            }

            // ProcessEvent returns before calling this method when this flag is set.
            if (evnt.Controller.IsNotNeedToProcessPass)
            {
                ACSAgentLog.Logger.Info("Для контроллера в настройках отключена обработка проходов");
                return;
            }
        }

        private void MarkVisitViaExternalApi(ACSEvent evnt)
        {

        }

        /// <summary>
        /// The base version does nothing; the shared HttpClient is static and is not disposed with
        /// a provider.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
