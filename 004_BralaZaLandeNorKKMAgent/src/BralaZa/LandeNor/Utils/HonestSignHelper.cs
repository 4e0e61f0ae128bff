/*
 * Checks product marking codes against a remote marking service, either directly over HTTP or
 * through a local module reached with basic authentication, and turns each reply into a
 * CheckMarkingCodeResult. GetCDNList asks the production server for its hosts, health-checks each
 * one and returns the hosts that answer, with their response times. A caller passes one of those
 * hosts to CheckMarkingCode, which corrects the code, posts it and hands the body to
 * ParseCheckResponse. The local-module path reads the module's status and initialises the module
 * with the token when it is not configured. It then sends the code's first 31 characters and
 * parses the reply the same way, with a shorter rule set. The two check methods report request and
 * reply failures through Status, IsServerError and ErrorDescription, while GetCDNList and the two
 * request helpers throw.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace BralaZa.LandeNor.Utils
{
    public static class HonestSignHelper
    {
        // test server url
        public const string TEST_SERVER_URL = "https://markirovka.sandbox.crptech.ru/api/v4/true-api";
        // production server url
        public const string PRODUCTION_SERVER_URL = "https://cdn.crpt.ru/api/v4/true-api";
        //  command for check marking code
        public const string CHECK_CODE_COMMAND = "/codes/check";
        // command for get cdn information
        public const string GET_CDN_INFO = "/cdn/info";
        // command for check cdn
        public const string CHECK_CDN_HEALTH = "/cdn/health/check";
        /// <summary>
        /// Used as the local module's base address when the caller passes a null or empty one; the
        /// three paths below are appended to it.
        /// </summary>
        public const string LOCAL_MODULE_DEFAULT_ADDRESS = "http://127.0.0.1:5995";
        public const string GET_LOCAL_MODULE_STATUS = "/api/v1/status";
        public const string INIT_LOCAL_MODULE = "/api/v1/init";
        public const string CHECK_CODE_VIA_LOCAL_MODULE = "/api/v1/cis/outCheck";
        /// <summary>
        /// User-facing messages that the rule methods place in ErrorDescription; the rule that
        /// fails first decides which one the caller sees.
        /// </summary>
        public const string CHECKING_CODE_ERROR = "Марка не прошла проверку в сервисе ЧЗ. Продажа запрещена. Заберите товар у покупателя.";
        public const string DENY_BY_GOVERMENT_AGENCY = "Продажа запрещена по решению гос. органов. Заберите товар у покупателя.";
        public const string NOT_PUT_INTO_CIRCULATION = "Марка не введена в оборот.Продажа запрещена. Заберите товар у покупателя.";
        public const string EXPIRATION_DATE_HAS_EXPIRED = "Истек срок годности.Продажа запрещена. Уберите товар из продажи.";
        public const string ANOTHER_ERRORS = "Ошибка при проверке кода маркировки. Заберите товар у покупателя.";
        public const string CODE_NOT_FOUND = "Код маркировки не найден";
        public const string ALREADY_SOLD = "Товар уже был продан";

        /// <summary>
        /// Returns the CDN hosts that pass a health check, keyed by host, with their average time
        /// in ms, inserted in ascending-time order. Any failure outside a single host's health
        /// request ends in an ArgumentException carrying the original message. That includes a host
        /// listed twice, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        public static Dictionary<string, long> GetCDNList(string token)
        {
            try
            {
                Dictionary<string, long> cdnList = new Dictionary<string, long>();
                // GetResponse waits at most 1.5 s and returns the body whatever the HTTP status; a
                // body that is not JSON makes Parse throw, and the outer catch turns that into
                // ArgumentException.
                JObject cdnInfoResponse = JObject.Parse(GetResponse(token, PRODUCTION_SERVER_URL + GET_CDN_INFO));
                // The host list is read only when the service reports description "ok"; otherwise
                // an empty dictionary is returned.
                if (cdnInfoResponse != null && cdnInfoResponse["description"] != null && cdnInfoResponse["description"].ToString() == "ok" && cdnInfoResponse["hosts"] != null)
                {
                    JArray cdnHostsList = cdnInfoResponse["hosts"] as JArray;
                    if (cdnHostsList != null)
                    {
                        foreach (JToken item in cdnHostsList)
                        {
                            // A host whose request fails or whose reply is not JSON is skipped.
                            JObject healthCheckResponse;
                            try
                            {
                                // The health URL is the host's "host" value plus the API prefix; a
                                // missing "host" field throws inside this try, so the host is
                                // skipped.
                                healthCheckResponse = JObject.Parse(GetResponse(token, item["host"].ToString() + "/api/v4/true-api" + CHECK_CDN_HEALTH));
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            // A reply without "ok" or without avgTimeMs drops the host silently.
                            if (healthCheckResponse["description"] != null && healthCheckResponse["description"].ToString() == "ok" && healthCheckResponse["avgTimeMs"] != null)
                            {
                                // A time that is not an integer counts as MaxValue, so such a
                                // host is left out.
                                long time = long.MaxValue;
                                if (!long.TryParse(healthCheckResponse["avgTimeMs"].ToString(), out time))
                                    time = long.MaxValue;
                                if (time != long.MaxValue)
                                {
                                    cdnList.Add(item["host"].ToString(), time);
                                }
                            }
                        }
                    }
                }
                // Example: times of 40 for host A, 12 for B and "n/a" for C give B=12, then A=40;
                // C was never added.
                return cdnList.OrderBy(x => x.Value).ToDictionary(x => x.Key, y => y.Value);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Ошибка получения площадки CDN! " + ex.Message);
            }
        }

        /// <summary>
        /// Checks one code through a chosen CDN host for the given INN. The raw body is also
        /// returned in response, which is left empty when the request threw.
        /// </summary>
        public static CheckMarkingCodeResult CheckMarkingCode(string token, string cdnAddress, string inn, string codeToCheck, out string response)
        {

            // check marking code and correct
            codeToCheck = CheckAndCorrectMarkingCode(codeToCheck);

            // set input value to result
            CheckMarkingCodeResult result = new CheckMarkingCodeResult { MarkingCode = codeToCheck };

            string requestJson = "{\"codes\":[\"" + codeToCheck + "\"], \"inn\":\"" + inn + "\"}";
            response = String.Empty;

            try
            {
                // A body that comes with a non-200 status is still returned and parsed, and its
                // description then becomes the error text.
                response = GetResponse(token, cdnAddress + "/api/v4/true-api" + CHECK_CODE_COMMAND, null, requestJson, true);
            }
            catch (Exception ex)
            {
                result.IsServerError = true;
                result.Status = false;
                result.ErrorDescription = "Ошибка при выполении запроса на проверку кода маркировки! " + ex.Message;
            }
            if (!String.IsNullOrEmpty(response))
            {
                try
                {
                    // The parsed result replaces the one built above, including MarkingCode, which
                    // stays null if the reply carries no cis.
                    result = ParseCheckResponse(response, false);
                }
                catch (Exception)
                {
                    result.IsServerError = true;
                    result.Status = false;
                    result.ErrorDescription = "Ошибка проверки кода маркировки! Некорректный ответ от сервера!";
                }
            }
            // A request that threw keeps the error text of its catch.
            else if (!result.IsServerError)
            {
                result.IsServerError = true;
                result.Status = false;
                result.ErrorDescription = "Ошибка проверки кода маркировки! Некорректный ответ от сервера!";
            }
            return result;
        }

        /// <summary>
        /// Checks a code through the local module and requires both a login and a password. The
        /// module is initialised and waited for when it reports not configured. The code's first 31
        /// characters are then sent as cis in a GET query, and the reply is parsed with checkViaLM
        /// true, so the blocked flag is the only sale rule applied.
        /// </summary>
        public static CheckMarkingCodeResult CheckMarkingCodeByAllowModeViaLocalModule(string token, string localModuleLogin, string localModulePassword, string localModuleAddress, string markingCode)
        {
            CheckMarkingCodeResult result = new CheckMarkingCodeResult();

            if (String.IsNullOrEmpty(localModuleAddress))
            {
                localModuleAddress = HonestSignHelper.LOCAL_MODULE_DEFAULT_ADDRESS;
            }
            // The password is tested before the login, so when both are empty the password message
            // is returned.
            if ((String.IsNullOrEmpty(localModulePassword)))
            {
                result.Status = false;
                result.ErrorDescription = "Не указан пароль для работы с ЛМ ЧЗ!";
                return result;
            }
            if (String.IsNullOrEmpty(localModuleLogin))
            {
                result.Status = false;
                result.ErrorDescription = "Не указан логин для работы с ЛМ ЧЗ!";
                return result;
            }
            LocalModuleStatus status = GetLocalModuleStatus(localModuleLogin, localModulePassword, localModuleAddress);
            switch (status)
            {
                case LocalModuleStatus.NotConfigured:
                    // Init sets Status true only when the request succeeds; otherwise its error
                    // text is returned at once.
                    InitLocalModule(localModuleLogin, localModulePassword, localModuleAddress, token, ref result);
                    if (!result.Status) return result;
                    // Polls every 5 s while the module reports initialization: after ten sleeps,
                    // about 50 s, the eleventh still-initializing reply gives up. Any other
                    // status, including Unknown from a failed request, ends the wait and the check
                    // goes ahead.
                    int countOfRetries = 10;
                    while (GetLocalModuleStatus(localModuleLogin, localModulePassword, localModuleAddress) == LocalModuleStatus.Initialization)
                    {
                        if (countOfRetries == 0)
                        {
                            result.Status = false;
                            result.ErrorDescription = "Идет инициализация локального модуля. Повторите попытку позже";
                            return result;
                        }
                        countOfRetries--;
                        System.Threading.Thread.Sleep(5000);
                    }
                    break;
                case LocalModuleStatus.Initialization:
                    result.Status = false;
                    result.ErrorDescription += "Ошибка проверки кода через Локальный модуль ЧЗ! Идет инициализация";
                    break;
                case LocalModuleStatus.Unknown:
                    result.Status = false;
                    result.ErrorDescription += "Ошибка проверки кода через Локальный модуль ЧЗ!";
                    break;
                case LocalModuleStatus.SyncError:
                    result.Status = false;
                    result.ErrorDescription += "Локальный модуль ЧЗ не синхронизирован с сервером ЧЗ более 72 часов!";
                    break;
            }
            string cis = String.Empty;
            try
            {
                // A code shorter than 31 characters, or null, makes the extraction throw, and that
                // is reported as an unreadable code.
                cis = GetCisFromMarkingCode(markingCode);
            }
            catch (Exception)
            {
                result.Status = false;
                result.ErrorDescription = "Ошибка проверки кода маркировки в ЛМ ЧЗ! Ошибка: не удалось получить cis из КМ! Проверьте корректность КМ";
                return result;
            }

            List<KeyValuePair<string, string>> query = new List<KeyValuePair<string, string>>();
            query.Add(new KeyValuePair<string, string>("cis", cis));
            try
            {
                // GetResponseFromLocalModule throws on any non-200 status, so only 200 bodies
                // reach the parser.
                result = ParseCheckResponse(GetResponseFromLocalModule(localModuleLogin, localModulePassword, localModuleAddress + CHECK_CODE_VIA_LOCAL_MODULE, query, "", false), true);
            }
            catch (Exception ex)
            {
                result.Status = false;
                result.ErrorDescription = "Ошибка прокверки кода маркировки в ЛМ ЧЗ! Ошибка: " + ex.Message;
                return result;
            }
            return result;
        }
        /// <summary>
        /// Takes the first 31 characters without looking at their content; shorter input throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetCisFromMarkingCode(string markingCode)
        {
            return markingCode.Substring(0, 31);
        }

        /// <summary>
        /// Posts the token to the module's init path. Status becomes true only when that request
        /// returns 200; on failure only ErrorDescription is set, so Status keeps the caller's
        /// value.
        /// </summary>
        private static void InitLocalModule(string login, string password, string localMooduleAddress, string token, ref CheckMarkingCodeResult result)
        {
            try
            {
                // The token is placed into the JSON as it is.
                string requestJson = "{\"token\": \"" + token + "\"} ";
                GetResponseFromLocalModule(login, password, localMooduleAddress + INIT_LOCAL_MODULE, null, requestJson, true);
                result.Status = true;
            }
            catch (Exception ex)
            {
                result.ErrorDescription = "Ошибка инициализации ЛМ ЧЗ. " + ex.Message;
            }
            return;
        }

        /// <summary>
        /// Any failure, whether from the network, a non-200 status or unparsable JSON, is mapped to
        /// Unknown rather than thrown.
        /// </summary>
        private static LocalModuleStatus GetLocalModuleStatus(string login, string password, string localMooduleAddress)
        {
            LocalModuleStatus status = LocalModuleStatus.Unknown;
            try
            {
                status = ParseLocalModuleStatusResponse(GetResponseFromLocalModule(login, password, localMooduleAddress + GET_LOCAL_MODULE_STATUS, null, "", false));
            }
            catch
            {
                status = LocalModuleStatus.Unknown;
            }
            return status;
        }

        /// <summary>
        /// Maps the module's "status" string to LocalModuleStatus. A missing field or an unlisted
        /// value yields Unknown, and input that is not JSON throws from JObject.Parse.
        /// </summary>
        public static LocalModuleStatus ParseLocalModuleStatusResponse(string response)
        {
            LocalModuleStatus result = LocalModuleStatus.Unknown;
            JObject responseObject = JObject.Parse(response);
            if (responseObject != null && responseObject.ContainsKey("status"))
            {
                switch (responseObject["status"].ToString())
                {
                    case "not_configured":
                        result = LocalModuleStatus.NotConfigured;
                        break;
                    case "initialization":
                        result = LocalModuleStatus.Initialization;
                        break;
                    case "ready":
                        result = LocalModuleStatus.Ready;
                        break;
                    case "sync_error":
                        result = LocalModuleStatus.SyncError;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a check reply into a result that starts with Status true. The reply must have
        /// description "ok", then reqId, reqTimestamp and a codes array, checked in that order; the
        /// first one missing sets Status false with IsServerError and returns. checkViaLM picks the
        /// rule set applied to each code.
        /// </summary>
        public static CheckMarkingCodeResult ParseCheckResponse(string jsonString, bool checkViaLM)
        {
            CheckMarkingCodeResult result = new CheckMarkingCodeResult();
            result.Status = true;
            try
            {
                JObject responseObject = JObject.Parse(jsonString);
                if (responseObject != null)
                {
                    // When description is anything other than "ok", its own text becomes
                    // ErrorDescription.
                    if (responseObject.ContainsKey("description") && responseObject["description"].ToString() == "ok")
                    {
                        // get reqId
                        if (responseObject.ContainsKey("reqId"))
                        {
                            result.ReqId = responseObject["reqId"].ToString();
                        }
                        else
                        {
                            result.Status = false;
                            result.IsServerError = true;
                            result.ErrorDescription = "Ошибка проверки КМ! Сервис не вернул идентификатор запроса";
                            return result;
                        }
                        // get reqTimestamp
                        if (responseObject.ContainsKey("reqTimestamp"))
                        {
                            result.ReqTimestamp = responseObject["reqTimestamp"].ToString();
                        }
                        else
                        {
                            result.Status = false;
                            result.IsServerError = true;
                            result.ErrorDescription = "Ошибка проверки КМ! Сервис не вернул таймстемп запроса";
                            return result;
                        }
                        // get general result of check
                        if (responseObject.ContainsKey("codes"))
                        {
                            JArray codes = responseObject["codes"] as JArray;
                            if (codes != null)
                            {
                                // Each item overwrites the same fields, so with several codes the
                                // fields describe the last one. Status stays false once any item
                                // fails, because the rule methods only ever clear it.
                                foreach (JToken item in codes)
                                {
                                    if (item["cis"] != null)
                                    {
                                        result.MarkingCode = item["cis"].ToString();
                                    }
                                    if (item["valid"] != null)
                                    {
                                        // bool.Parse accepts only true/false text in any letter
                                        // case; any other value throws and lands in the outer
                                        // catch as a server error.
                                        result.Valid = bool.Parse(item["valid"].ToString());
                                    }
                                    if (item["verified"] != null)
                                    {
                                        result.Verified = bool.Parse(item["verified"].ToString());
                                    }
                                    if (item["realizable"] != null)
                                    {
                                        result.Realizable = bool.Parse(item["realizable"].ToString());
                                    }
                                    if (item["utilised"] != null)
                                    {
                                        result.Utilised = bool.Parse(item["utilised"].ToString());
                                    }
                                    if (item["sold"] != null)
                                    {
                                        result.Sold = bool.Parse(item["sold"].ToString());
                                    }
                                    if (item["found"] != null)
                                    {
                                        result.Found = bool.Parse(item["found"].ToString());
                                    }

                                    if (item["expireDate"] != null)
                                    {
                                        // DateTime.Parse reads the text with the current culture,
                                        // and SpecifyKind only labels the value as UTC without
                                        // shifting it. An absent expireDate becomes MaxValue, so
                                        // the expiry rule cannot fire.
                                        result.ExpireDate = DateTime.SpecifyKind(DateTime.Parse(item["expireDate"].ToString()), DateTimeKind.Utc);
                                    }
                                    else
                                    {
                                        result.ExpireDate = DateTime.MaxValue;
                                    }
                                    if (item["isBlocked"] != null)
                                    {
                                        result.IsBlocked = bool.Parse(item["isBlocked"].ToString());
                                    }
                                    if (item["isGreyGtin"] != null)
                                    {
                                        result.IsGreyGtin = bool.Parse(item["isGreyGtin"].ToString());
                                    }
                                    // The field reads come before the rules, so the rules judge
                                    // this item's own values.
                                    if (!checkViaLM)
                                    {
                                        CheckStatusCodeCheckingInRespone(ref result);
                                    }
                                    else
                                    {
                                        CheckStatusCodeCheckingInResponseFromLM(ref result);
                                    }

                                }
                            }
                            else
                            {
                                result.Status = false;
                                result.IsServerError = true;
                                result.ErrorDescription = "Ошибка проверки КМ! Сервис не вернул результаты проверки";
                                return result;
                            }
                        }
                        else
                        {
                            result.Status = false;
                            result.IsServerError = true;
                            result.ErrorDescription = "Ошибка проверки КМ! Сервис не вернул описание результата проверки";
                            return result;
                        }
                    }
                    else
                    {
                        result.Status = false;
                        result.IsServerError = true;
                        result.ErrorDescription = "Ошибка проверки КМ! Некорректный ответ от сервиса";
                        if (responseObject.ContainsKey("description"))
                        {
                            result.ErrorDescription = responseObject["description"].ToString();
                        }
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unparsable JSON, bad booleans and bad dates all end here, with the exception's
                // message appended to the error text.
                result.Status = false;
                result.ErrorDescription = "Ошибка проверки КМ! " + ex.Message;
                result.IsServerError = true;
                return result;
            }

            return result;
        }


        /// <summary>
        /// Local-module replies are judged on the blocked flag alone; every other flag is stored
        /// but not tested.
        /// </summary>
        private static void CheckStatusCodeCheckingInResponseFromLM(ref CheckMarkingCodeResult resp)
        {
            if (resp.IsBlocked)
            {
                resp.Status = false;
                resp.ErrorDescription = DENY_BY_GOVERMENT_AGENCY;
                return;
            }
        }

        /// <summary>
        /// Applies the sale rules in a fixed order and stops at the first one that fails, so the
        /// order decides the message. For example, a code with Realizable false and Sold true skips
        /// the not-in-circulation rule, which needs !Sold, and stops at the sold rule with
        /// ALREADY_SOLD. A code that passes every rule keeps its Status unchanged.
        /// </summary>
        private static void CheckStatusCodeCheckingInRespone(ref CheckMarkingCodeResult resp)
        {
            // Compared with local DateTime.Now, and DateTime comparison ignores Kind, so the UTC
            // label plays no part. A date equal to now already counts as expired.
            if (resp.ExpireDate <= DateTime.Now)
            {
                resp.Status = false;
                resp.ErrorDescription = EXPIRATION_DATE_HAS_EXPIRED;
                return;
            }

            if (!resp.Valid)
            {
                resp.Status = false;
                resp.ErrorDescription = "Отсканирован некорректный КМ!";
                return;
            }

            if (!resp.Found)
            {
                resp.Status = false;
                resp.ErrorDescription = CHECKING_CODE_ERROR;
                return;
            }

            if (resp.IsBlocked)
            {
                resp.Status = false;
                resp.ErrorDescription = DENY_BY_GOVERMENT_AGENCY;
                return;
            }

            if (resp.IsGreyGtin)
            {
                resp.Status = false;
                resp.ErrorDescription = CHECKING_CODE_ERROR;
                return;
            }
            if (!resp.Realizable && !resp.Sold)
            {
                resp.Status = false;
                resp.ErrorDescription = NOT_PUT_INTO_CIRCULATION;
                return;
            }

            if (resp.Sold)
            {
                resp.Status = false;
                resp.ErrorDescription = ALREADY_SOLD;
                return;
            }

            if (!resp.Utilised)
            {
                resp.Status = false;
                resp.ErrorDescription = CHECKING_CODE_ERROR;
                return;
            }

            if (!resp.Verified)
            {
                resp.Status = false;
                resp.ErrorDescription = CHECKING_CODE_ERROR;
                return;
            }
        }

        /// <summary>
        /// Sends a GET, or a POST when isPost is true, to the local module with a basic-auth header
        /// built from login:password as ASCII in Base64, and returns the body. No timeout is set,
        /// so HttpClient's default applies.
        /// </summary>
        public static string GetResponseFromLocalModule(
            string login,
            string password,
            string url,
            List<KeyValuePair<string, string>> query = null,
            string json = "",
            bool isPost = false)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(url);

            // Query values are URL-encoded, so a code's '+', '&' or '%' reaches the module as it is.
            if (query != null)
            {
                // Keys are appended as given and only values are escaped; for example, cis
                // "01ab+c" becomes ?cis=01ab%2Bc.
                sb.Append("?");

                bool first = true;

                foreach (var item in query)
                {
                    if (first)
                    {
                        sb.Append(
                            $"{item.Key}={Uri.EscapeDataString(item.Value)}"
                        );
                        first = false;
                    }
                    else
                    {
                        sb.Append(
                            $"&{item.Key}={Uri.EscapeDataString(item.Value)}"
                        );
                    }
                }
            }


            StringContent httpContent =
    null;

            if (
                !string.IsNullOrEmpty(json)
                &&
                isPost)
            {
                httpContent =
                    new StringContent(
                        json,
                        Encoding.UTF8,
                        "application/json"
                    );
            }
            else
            {
                httpContent =
                    new StringContent(
                        json,
                        Encoding.UTF8,
                        "application/x-www-form-urlencoded"
                    );
            }
            url = sb.ToString();

            // Используем HttpClient
            HttpClient httpClient = new HttpClient();

            // формируем авторизацию
            byte[] byteArray =
                Encoding.ASCII.GetBytes(
                    login + ":" + password
                );

            httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue(
                    "Basic",
                    Convert.ToBase64String(byteArray)
                );


            // The JSON content type is used only for a POST with non-empty json; otherwise the
            // body is form-urlencoded text, and a GET sends no body at all.
            if (!string.IsNullOrEmpty(json)
                &&
                isPost)
            {
                httpContent =
                    new StringContent(
                        json,
                        Encoding.UTF8,
                        "application/json"
                    );
            }
            else
            {
                httpContent =
                    new StringContent(
                        json,
                        Encoding.UTF8,
                        "application/x-www-form-urlencoded"
                    );
            }


            Task<HttpResponseMessage> result = null;


            if (!isPost)
            {
                result =
                    httpClient.GetAsync(url);
            }
            else
            {
                result =
                    httpClient.PostAsync(
                        url,
                        httpContent
                    );
            }
            // The client and its content are released with the response.
            using (httpClient)
            using (httpContent)
            using (
                HttpResponseMessage response =
                    result.GetAwaiter()
                        .GetResult()
            )
            {
                // Any status other than 200, other 2xx codes included, throws with the status
                // named in the message.
                if (
                    response.StatusCode !=
                    HttpStatusCode.OK
                )
                {
                    throw new Exception(
                        $"Ошибка выполнения запроса! Статус запроса: {response.StatusCode}"
                    );
                }

                return response
                    .Content
                    .ReadAsStringAsync()
                    .GetAwaiter()
                    .GetResult();
            }
        }

        /// <summary>
        /// Sends a request to the remote service with the token in the X-API-KEY header and returns
        /// the body for any HTTP status. Query keys and values are appended without escaping.
        /// Requests are limited to 1.5 s, and a timeout surfaces as an exception from GetResult.
        /// </summary>
        public static string GetResponse(string token, string url, List<KeyValuePair<string, string>> query = null, string json = "", bool isPost = false)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(url);
            if (query != null)
            {
                bool isFirst = true;
                foreach (var item in query)
                {
                    if (isFirst)
                    {
                        sb.Append("?" + item.Key + "=" + item.Value);
                        isFirst = false;
                    }
                    else
                    {
                        sb.Append($"&{item.Key}={item.Value}");
                    }
                }
            }
            url = sb.ToString();


            // Используем HttpClient
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.Timeout = new TimeSpan(0, 0, 0, 0, 1500);
                StringContent httpContent = null;

                // формируем токен
                httpClient.DefaultRequestHeaders.Add("X-API-KEY", token);

                // если json передан и запрос post
                if (!string.IsNullOrEmpty(json) & isPost)
                {
                    // формируем json контент
                    httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                }
                else
                {
                    // формируем пустой контент
                    httpContent = new StringContent(json, Encoding.UTF8, "application/x-www-form-urlencoded");
                }

                Task<HttpResponseMessage> result = null;

                // если запрос get
                if (!isPost)
                {
                    result = httpClient.GetAsync(url);
                }
                else
                {
                    result = httpClient.PostAsync(url, httpContent);
                }

                // Blocks on the async call; the body is read before the client is disposed.
                using (HttpResponseMessage response = result.GetAwaiter().GetResult())
                {
                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
        }

        /* Проверка кода маркировки
         * param code - код маркировки, введенный пользователем 
         *  */
        public static string CheckAndCorrectMarkingCode(string code)
        {
            string resultCode = code;

            if (code.Length <= 31)
            {
                // ищем разделители в коде маркировки
                int separatorStartPosition = code.LastIndexOf("93");

                // если разделитель существует и перед разделителем в коде маркировки отсутсвует символ-разделитель групп (29) то добавляем этот спецсимвол
                if (separatorStartPosition > 0 && resultCode[separatorStartPosition - 1] != (char)29)
                {
                    string leftPart = resultCode.Substring(0, separatorStartPosition);
                    string rightPart = resultCode.Substring(separatorStartPosition);
                    resultCode = leftPart + @"\u001d" + rightPart;
                }
                resultCode = resultCode.Replace("\"", @"\u0022");
            }
            else
            {
                // Quotes are escaped in both parts; a separator is added only when the code has
                // none, as text or as the control character.
                string leftPart = resultCode.Substring(0, 31);
                // The split is always at 31, whatever the content: a 44-character code gives parts
                // of 31 and 13 characters.
                string rightPart = resultCode.Substring(31);
                leftPart = leftPart.Replace("\"", @"\u0022");
                rightPart = rightPart.Replace("\"", @"\u0022");
                if (!code.Contains(@"\u001d") && code.IndexOf((char)29) < 0)
                {
                    resultCode = leftPart + @"\u001d" + rightPart;
                }
                else
                {
                    resultCode = leftPart + rightPart;
                }
            }
            return resultCode;
        }

        /// <summary>
        /// A value type, so copies are independent; the rule methods therefore take it by ref, and
        /// each assignment of a returned result replaces the caller's instance wholesale. Status
        /// defaults to false.
        /// </summary>
        public struct CheckMarkingCodeResult
        {
            public string MarkingCode { get; set; }
            public bool Found { get; set; }
            public bool Utilised { get; set; }
            public bool Verified { get; set; }
            public bool Sold { get; set; }
            public bool IsBlocked { get; set; }
            public bool IsGreyGtin { get; set; }
            public bool Realizable { get; set; }
            public DateTime ExpireDate { get; set; }
            public bool Valid { get; set; }
            public string ReqTimestamp { get; set; }
            public string ErrorDescription { get; set; }
            public string ReqId { get; set; }
            public bool Status { get; set; }
            public bool IsServerError { get; set; }
            /// <summary>
            /// Combines the request id and timestamp; for example, ReqId "a1" and ReqTimestamp "77"
            /// give UUID=a1&amp;Time=77, and unset values become empty text.
            /// </summary>
            public string IndustryInfo
            {
                get
                {
                    return "UUID=" + this.ReqId + "&Time=" + this.ReqTimestamp;
                }
            }
        }

        /// <summary>
        /// Unknown is returned whenever the status cannot be read or is not recognised.
        /// </summary>
        public enum LocalModuleStatus
        {
            NotConfigured,
            Initialization,
            Ready,
            SyncError,
            Unknown
        }

    }
}
