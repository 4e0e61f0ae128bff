/*
 * Runs a WebSocket server that Perco-C01 controllers connect to, authenticates them, and turns
 * their JSON messages into access events. The constructor starts the HttpListener on the
 * configured address and port. Each accepted request gets its own ProcessRequest loop, which
 * matches the peer IP against the controller list from SQLite and records the socket in
 * controlersDictonary. Text frames are parsed as JSON and dispatched by OnControllerEvent to
 * authentication, access-check or pass handling, and the resulting events go to ProcessEvent.
 * OpenTurnstile and GetConnectionState find a live socket through the same dictionary by
 * controller IP, so a controller can be commanded only while its connection is open.
 */
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.Helpers;
using BralaZa.ACSAgent.Log;
using BralaZa.ACSAgent.TCP;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using static BralaZa.ACSAgent.Helpers.RegisterUrlHelper;

namespace BralaZa.ACSAgent.ACSProviders
{
    public class PercoC01Provider : ACSProviderBase
    {
        private HttpListener listener = new HttpListener();
        /// <summary>
        /// Counts accepted WebSocket connections for the debug log. It is incremented with
        /// Interlocked because several ProcessRequest calls run at the same time.
        /// </summary>
        private int count = 0;

        /// <summary>
        /// Maps each open controller WebSocket to the database record matched by its remote IP. An
        /// entry is added after the IP match and removed on a close frame or when that socket's
        /// receive loop ends.
        /// </summary>
        private ConcurrentDictionary<WebSocket, PercoC01ControllerData> controlersDictonary = new ConcurrentDictionary<WebSocket, PercoC01ControllerData>();
        /// <summary>
        /// Controller list from SQLite, loaded on the first accepted connection and kept for the
        /// provider's lifetime. The list is never reset, so a controller added to the database
        /// later is not matched by this provider.
        /// </summary>
        private List<PercoC01ControllerData> controllers = null;
        public PercoC01Provider()
        {
            var PrefixIP = $"{SettingsData.Instant.SKDServerIPAdress}:{SettingsData.Instant.SKDServerPort}/";
            // StartServer is async void, so URL registration, adding the prefix and starting the
            // listener all run synchronously inside this constructor. Control returns here at the
            // first await in the accept loop.
            StartServer(PrefixIP);
        }

        public override bool GetConnectionState(ACSControllerData controller)
        {
            var percoController = controller as PercoC01ControllerData;
            // Connected means an open socket is registered for a controller with the same IP. Any
            // ACSControllerData that is not a PercoC01ControllerData gives false.
            return percoController != null && controlersDictonary.Values.Any(x => x.IPAdress == percoController.IPAdress);
        }

        public override void Dispose()
        {
            // Closing the listener makes the pending GetContextAsync in StartServer fail, which
            // ends the accept loop there.
            listener.Close();
        }

        public async void StartServer(string listenerPrefix)
        {
            ACSAgentLog.Logger.Info("Запуск сервера для обработки событий контроллеров Perco-C01");
            ACSAgentLog.Logger.Info("Адрес сервера для обработки событий от контроллеров Perco-C01: {0}", listenerPrefix);

            // Reserves the URL for the prefix when needed before it is added; a missing
            // reservation is one of the start failures logged below.
            RegisterUrlIfNeeded(listenerPrefix);
            try
            {
                listener.Prefixes.Add(listenerPrefix);
            }
            catch (Exception ex)
            {
                ACSAgentLog.Logger.Error(ex, "Неверно указан сетевой адрес компьютера! Проверьте насстройки (Настройки -> Общие -> Сетевой адрес компьютера). Адрес должен быть указан в формате 'http://10.10.10.10' или 'https://10.10.10.10");
                return;
            }
            try
            {
                // If Start fails, the provider is left without a server; the constructor does not
                // retry, so no controller can connect to this provider.
                listener.Start();
            }
            catch (Exception e)
            {
                ACSAgentLog.Logger.Error(e, "Ошибка при запуске сервера для обработки событий от контроллеров Perco-C01! Возможные причины: сетевой интерфейс/IP-адрес ещё не поднят на момент старта службы, порт занят, отсутствует URL-резервирование.");
                return;
            }

            try
            {
                while (true)
                {
                    // Each context is handed to ProcessRequest without awaiting it. The loop goes
                    // straight back to accepting while each connection runs its own receive loop.
                    HttpListenerContext listenerContext = await listener.GetContextAsync();
                    // Both branches call ProcessRequest. A request that is not a WebSocket upgrade
                    // fails in AcceptWebSocketAsync there and is answered with status 500.
                    if (listenerContext.Request.IsWebSocketRequest)
                    {
                        ACSAgentLog.Logger.Info("Запрос сокета от контроллера с IP: {0}", listenerContext.Request.RemoteEndPoint.Address.ToString());
                        ProcessRequest(listenerContext);
                    }
                    else
                    {
                        ProcessRequest(listenerContext);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                ACSAgentLog.Logger.Info("Приём событий от контроллеров Perco-C01 остановлен (listener закрыт).");
            }
            catch (Exception e)
            {
                ACSAgentLog.Logger.Error(e, "Цикл приёма событий от контроллеров Perco-C01 аварийно завершён! Приём событий остановлен до перезапуска службы.");
            }
        }

        /// <summary>
        /// Отправка результата запрпоса на проход
        /// </summary>
        /// <param name="resultDescription"></param>
        public override void ReturnCheckResult(string resultDescription, HttpListenerContext listenerContext = null)
        {
            
        }

        /// <summary>
        /// Handles one controller connection from upgrade to close. It accepts the WebSocket, ties
        /// it to a known controller by remote IP, then reads frames until the socket is no longer
        /// open.
        /// </summary>
        private async void ProcessRequest(HttpListenerContext listenerContext)
        {
            ACSAgentLog.Logger.Debug("Обработка запроса от контроллера с IP {0}", listenerContext.Request.RemoteEndPoint.Address.ToString());

            WebSocketContext webSocketContext;

            try
            {
                // A null subprotocol accepts the upgrade without negotiating one. Any failure
                // here, including a plain HTTP request, closes the response with status 500.
                webSocketContext = await listenerContext.AcceptWebSocketAsync(subProtocol: null);
                Interlocked.Increment(ref count);
                ACSAgentLog.Logger.Debug("Processed: {0}", count);
            }
            catch (Exception e)
            {
                listenerContext.Response.StatusCode = 500;
                listenerContext.Response.Close();
                ACSAgentLog.Logger.Error(e, "Ошибка обработки запроса!");
                return;
            }

            WebSocket webSocket = webSocketContext.WebSocket;

            if(controlersDictonary.ContainsKey(webSocket))
            {
                ACSAgentLog.Logger.Warn("Контроллер уже добавлен в словарь!");
                return;
            }

            if (controllers == null)
            {
                ACSAgentLog.Logger.Info("Получаем список контроллеров");
                controllers = SQLiteProvider.GetListPercoC01Data();
                ACSAgentLog.Logger.Info("Количество контроллеров: {0}", controllers.Count);
            }

            // Matching is by exact string equality with IPAddress.ToString of the peer, so the
            // stored IPAdress must be in the same form, such as 10.10.10.10.
            var controller = controllers.FirstOrDefault(x => x.IPAdress == listenerContext.Request.RemoteEndPoint.Address.ToString());

            // Connections from IPs that are not in the list are not registered, and no frames are
            // read from them.
            if (controller == null)
            {
                ACSAgentLog.Logger.Warn("В списке контроллеров в базе отсутствует контроллер с указанным IP: {0}! Проверьте корректность заполнения таблицы контроллеров (Настройки -> Список контроллеров)", listenerContext.Request.RemoteEndPoint.Address);
                return;
            }

            controlersDictonary.TryAdd(webSocket, controller);
            ACSAgentLog.Logger.Info($"Соединение с контроллером с IP {listenerContext.Request.RemoteEndPoint.Address.ToString()} установленно!");

            try
            {
                byte[] receiveBuffer = new byte[1024 * 10];

                while (webSocket.State == WebSocketState.Open)
                {
                    // A fresh zeroed buffer for each receive keeps bytes of a longer earlier
                    // message from trailing a shorter one, since the whole buffer is decoded
                    // below.
                    receiveBuffer = new byte[1024 * 10];
                    // Receives up to 10240 bytes. With no cancellation token, the call waits until
                    // the controller sends something or the connection fails.
                    WebSocketReceiveResult receiveResult = await webSocket.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), System.Threading.CancellationToken.None);

                    if (receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        // After the close handshake is answered, the state is no longer Open, so
                        // the loop exits and the finally block disposes the socket.
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", System.Threading.CancellationToken.None);
                        if (controlersDictonary.ContainsKey(webSocket))
                        {
                            controlersDictonary.TryRemove(webSocket, out _);
                        }
                    }
                    else if (receiveResult.MessageType == WebSocketMessageType.Text)
                    {
                        // The whole buffer is decoded, not only receiveResult.Count bytes, so the
                        // zero tail must be trimmed before parsing. For example, a 40-byte message
                        // leaves 10200 zero bytes, which TrimEnd removes.
                        var message = Encoding.UTF8.GetString(receiveBuffer).TrimEnd('\0');

                        // Parse or handling errors are logged for that message only, and the
                        // connection keeps reading.
                        try
                        {
                            var jsonEvent = JObject.Parse(message);
                            OnControllerEvent(webSocket, jsonEvent, receiveResult);
                        }
                        catch (Exception e)
                        {
                            ACSAgentLog.Logger.Error(e, "Ошибка обработки события контроллера!");
                        }
                    }
                    else
                    {
                        // Frames of any other type, such as binary, are sent back on the same
                        // socket as a Text frame holding the received bytes.
                        await webSocket.SendAsync(new ArraySegment<byte>(receiveBuffer, 0, receiveResult.Count), WebSocketMessageType.Text, receiveResult.EndOfMessage, System.Threading.CancellationToken.None);
                    }
                }
            }
            catch (Exception e)
            {
                ACSAgentLog.Logger.Error(e, "Ошибка при обработке запроса сервером событий Perco-C01!");
            }
            finally
            {
                // The finally block runs on every exit from the try block, including receive or
                // send errors. The socket therefore leaves the dictionary, and GetConnectionState
                // turns false for that controller.
                if (webSocket != null)
                {
                    if (controlersDictonary.ContainsKey(webSocket))
                    {
                        controlersDictonary.TryRemove(webSocket, out _);
                    }
                    webSocket.Dispose();
                }
            }
        }

        private async void ProcessErrorRequest(HttpListenerContext listenerContext)
        {
            WebSocketContext webSocketContext;
            try
            {
                webSocketContext = await listenerContext.AcceptWebSocketAsync(subProtocol: null);
            }
            catch (Exception e)
            {
                listenerContext.Response.StatusCode = 500;
                listenerContext.Response.Close();
                ACSAgentLog.Logger.Error(e, "Ошибка при обработке ошибки запроса сервером событий Perco-C01!");
                return;
            }

            WebSocket webSocket = webSocketContext.WebSocket;

            try
            {
                byte[] receiveBuffer = new byte[1024 * 10];

                while (webSocket.State == WebSocketState.Open)
                {
                    receiveBuffer = new byte[1024 * 10];
                    WebSocketReceiveResult receiveResult = await webSocket.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), System.Threading.CancellationToken.None);


                    if (receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", System.Threading.CancellationToken.None);
                        if (controlersDictonary.ContainsKey(webSocket))
                        {
                            controlersDictonary.TryRemove(webSocket, out _);
                        }
                    }
                    else if (receiveResult.MessageType == WebSocketMessageType.Text)
                    {
                        var message = Encoding.UTF8.GetString(receiveBuffer).TrimEnd('\0');
                        ACSAgentLog.Logger.Error("Ошибка запроса к серверу обработки событий от контроллеров Perco-C01! {0}", message);
                    }
                    else
                    {
                        await webSocket.SendAsync(new ArraySegment<byte>(receiveBuffer, 0, receiveResult.Count), WebSocketMessageType.Text, receiveResult.EndOfMessage, System.Threading.CancellationToken.None);
                    }
                }
            }
            catch (Exception e)
            {
                ACSAgentLog.Logger.Error(e, "Ошибка при обработке ошибки запроса сервером событий Perco-C01!");
            }
            finally
            {
                if (webSocket != null)
                {
                    if (controlersDictonary.ContainsKey(webSocket))
                    {
                        controlersDictonary.TryRemove(webSocket, out _);
                    }
                    webSocket.Dispose();
                }
            }
        }

        /// <summary>
        /// Dispatches one parsed message from a registered socket. The 'answer' part is checked for
        /// an authentication result, then the 'event' value selects authentication, access-request
        /// or pass handling. Events built by the helpers are passed to ProcessEvent.
        /// </summary>
        protected void OnControllerEvent(WebSocket socket, JObject jsonEvent, WebSocketReceiveResult receiveResult)
        {
            ACSAgentLog.Logger.Debug("OnControllerEvent");
            ACSAgentLog.Logger.Debug("Поиск контроллера по данному сокету");
            if (controlersDictonary.TryGetValue(socket, out PercoC01ControllerData controller))
            {
                // The dictionary holds the database record, but from here on the SettingsData
                // controller with the same IP is used. Name, Password and the controller attached
                // to events therefore come from the settings list.
                controller = SettingsData.Instant.PercoControllersData.FirstOrDefault(x => x.IPAdress == controller.IPAdress);
                ACSAgentLog.Logger.Debug("Контроллер найден в словаре. Обработка события");
                ACSAgentLog.Logger.Debug("Событие от контроллера в формате JSON: {0}", jsonEvent.ToString());

                // Value<string> returns null when there is no 'event' field, and null matches no
                // case, so such a message has only its answer part checked.
                var eventResult = jsonEvent.Value<string>("event");

                //ответ от сервера об успешной или неудачной аутенфикации
                var answerToken = jsonEvent["answer"];
                if (answerToken != null)
                {
                    var authResult = answerToken.Value<string>("auth");

                    // The comparison ignores case, so 'OK' and 'ok' both count as success; any
                    // other value is logged as an authentication failure.
                    if (authResult.ToLower() != "ok")
                    {
                        ACSAgentLog.Logger.Error($"Ошибка аутентификации при подключении к контроллеру {controller.Name}. Проверьте параметры аутентификации (Настройки -> Пароль для СКУД).");
                    }
                    else
                    {
                        ACSAgentLog.Logger.Info($"Аутентификация пройдена (IP {controller.IPAdress})");
                    }
                }

                // hasToProcess starts true, but only the card and pass branches create an event.
                // ProcessEvent therefore runs only for those, and only when the helper confirms
                // it.
                var hasToProcess = true;
                ACSEvent SKDEvent = null;
                switch (eventResult)
                {
                    //запрос на аутентификацию
                    case "need_auth":
                        ACSAgentLog.Logger.Info($"Запрос аутентификации от контроллера с IP {controller.IPAdress}");
                        Auth(jsonEvent, socket, controller);
                        break;

                    //запрос на проход по ключу
                    case "card":
                        ACSAgentLog.Logger.Debug($"Запрос на возможность доступа от контроллера с IP {controller.IPAdress}. Создаем событие");
                        SKDEvent = CheckAccessEvent(jsonEvent, controller, out hasToProcess);
                        break;

                    //обработка события прохода
                    case "pass_personal":
                    case "pass_impersonal":
                        ACSAgentLog.Logger.Info($"Сообщение о состоявшемся проходе от контроллера с IP {controller.IPAdress}");
                        SKDEvent = CreatePassEvent(jsonEvent, controller, out hasToProcess);
                        break;


                    //обработка отказа от прохода
                    //пока возвращает без обработок событий
                    case "refusal_personal":
                        // Refusals are logged only; no event is created for them.
                        ACSAgentLog.Logger.Info($"Сообщение об отказе от прохода от контроллера с IP {controller.IPAdress}");
                        break;
                }

                if (SKDEvent != null && hasToProcess)
                {
                    ProcessEvent(SKDEvent);
                }
            }
            else
            {
                ACSAgentLog.Logger.Error("The controller associated with the socket was not found!");
            }
        }

        /// <summary>
        /// Builds a RequestToCheck event from the 'card' object. Its id becomes the barcode and its
        /// number the actuator, used as sent; direction 0 means Enter and any other value means
        /// Exit.
        /// </summary>
        private ACSEvent CheckAccessEvent(JObject jsonEvent, PercoC01ControllerData controller, out bool isNeedProcess)
        {
            isNeedProcess = false;
            string barcode = jsonEvent["card"].Value<string>("id");
            // This applies only with sale-item barcodes on and a check mode that is neither
            // ByCheck nor LocalDB. Ids longer than 9 characters then keep only their last 9, so
            // 0012345678901 becomes 345678901.
            if (SettingsData.Instant.IsSaleItemBarcodeUse && SettingsData.Instant.HowToCheckAccess != CheckAccessMode.ByCheck && SettingsData.Instant.HowToCheckAccess != CheckAccessMode.LocalDB && !string.IsNullOrEmpty(barcode) && barcode.Length > 9)
            {
                barcode = barcode.Substring(barcode.Length - 9);
            }
            var SKDEvent = new ACSEvent();
            var direction = jsonEvent["card"].Value<int>("direction");
            var actuatorNumber = jsonEvent["card"].Value<int>("number");

            SKDEvent.Controller = controller;
            SKDEvent.Barcode = barcode.ToString();
            SKDEvent.Type = EventType.RequestToCheck;
            SKDEvent.ActuatorNumber = actuatorNumber;


            if (direction == 0)
            {
                ACSAgentLog.Logger.Info($"Запрос разрешения на вход по ключу {barcode} от контроллера с IP {controller.IPAdress}. Точка доступа: {actuatorNumber}");
                SKDEvent.Direction = Common.Direction.Enter;
            }
            else
            {
                ACSAgentLog.Logger.Info($"Запрос разрешения на выход по ключу {barcode} от контроллера с IP {controller.IPAdress}. Точка доступа: {actuatorNumber}");
                SKDEvent.Direction = Common.Direction.Exit;
            }

            isNeedProcess = true;
            return SKDEvent;
        }

        /// <summary>
        /// Builds a Pass event from whichever of 'pass_personal' or 'pass_impersonal' is present,
        /// checked in that order. With neither present, it returns null and marks the event as not
        /// to be processed.
        /// </summary>
        private ACSEvent CreatePassEvent(JObject jsonEvent, PercoC01ControllerData controller, out bool isNeedProcess)
        {
            var SKDEvent = new ACSEvent();

            var passKey = "";
            if (jsonEvent["pass_personal"] != null)
            {
                passKey = "pass_personal";
            }
            else if (jsonEvent["pass_impersonal"] != null)
            {
                passKey = "pass_impersonal";
            }
            else
            {
                isNeedProcess = false;
                return null;
            }

            var direction = jsonEvent[passKey].Value<int>("direction");
            // The number in a pass report is shifted up by one, so 0 becomes actuator 1; card
            // requests keep the number as sent.
            var actuatorNumber = jsonEvent[passKey].Value<int>("number") + 1;
            string barcode = jsonEvent[passKey].Value<string>("id");

            // This trim to the last 9 characters excludes only LocalDB mode, so unlike card
            // requests it also applies in ByCheck mode.
            if (SettingsData.Instant.IsSaleItemBarcodeUse && SettingsData.Instant.HowToCheckAccess != CheckAccessMode.LocalDB && !string.IsNullOrEmpty(barcode) && barcode.Length > 9)
            {
                barcode = barcode.Substring(barcode.Length - 9);
            }

            SKDEvent.Type = EventType.Pass;
            SKDEvent.Barcode = barcode;
            SKDEvent.Controller = controller;
            SKDEvent.ActuatorNumber = actuatorNumber;

            if (direction == 0)
            {
                ACSAgentLog.Logger.Debug("Direction is ENTER");
                SKDEvent.Direction = Common.Direction.Enter;
            }
            else
            {
                ACSAgentLog.Logger.Debug("Direction is EXIT");
                SKDEvent.Direction = Common.Direction.Exit;
            }

            isNeedProcess = true;
            return SKDEvent;
        }

        /// <summary>
        /// Answers a need_auth request by putting the controller's salt in front of its password
        /// and MD5-hashing the result with SecurityHelper. The hash goes out in a set-auth command,
        /// and the controller's reply arrives later as the 'answer' object handled in
        /// OnControllerEvent.
        /// </summary>
        protected async void Auth(JObject jsonEvent, WebSocket socket, PercoC01ControllerData controller)
        {
            string salt = jsonEvent["need_auth"].Value<string>("salt");
            string command = string.Empty;
            string pass = salt + controller.Password;
            pass = SecurityHelper.GetMd5Hash(pass);
            command = "{\"set\":\"auth\",\"auth\":{\"hash\":\"" + pass + "\"}}";

            byte[] commandBytes = Encoding.UTF8.GetBytes(command);

            ArraySegment<byte> commandSegment = new ArraySegment<byte>(commandBytes, 0, commandBytes.Length);
            await Send(socket, commandSegment);
        }

        public override void OpenTurnstile(ACSControllerData controller, Common.Direction direction, int passDuration, HttpListenerContext listenerContext = null, int actuatorNumber = 0)
        {
            var percoController = controller as PercoC01ControllerData;
            ACSAgentLog.Logger.Debug("Open Turnstile");
            ACSAgentLog.Logger.Debug("{0}", percoController.IPAdress);
            // When no IP matches, FirstOrDefault on the dictionary yields a default pair whose Key
            // is null. If several sockets share an IP, the first entry found is used.
            var socket = controlersDictonary.FirstOrDefault(x => x.Value.IPAdress == percoController.IPAdress).Key;

            if (socket != null)
            {
                // AccessAllow is async void and not awaited, so this method returns before the
                // command is sent.
                AccessAllow(socket, direction, passDuration, actuatorNumber);
            }
            else
            {
                ACSAgentLog.Logger.Debug("Socket is null!");
            }
        }

        /// <summary>
        /// Sends an exdev open-once command with passDuration as open_time and direction 0 for
        /// Enter or 1 for Exit. For example, Exit with duration 5 on actuator 1 gives number 1,
        /// direction 1, open_time 5.
        /// </summary>
        protected async void AccessAllow(WebSocket socket, Common.Direction direction, int passDuration, int actuatorNumber)
        {
            string command = string.Empty;
            if (direction == Common.Direction.Enter)
            {
                command = "{\"control\":\"exdev\",\"exdev\":{\"number\":" + actuatorNumber + ",\"direction\":0,\"action\":\"open\",\"open_type\":\"open once\",\"open_time\":" + passDuration + "}}";
            }
            else
            {
                command = "{\"control\":\"exdev\",\"exdev\":{\"number\":" + actuatorNumber + ",\"direction\":1,\"action\":\"open\",\"open_type\":\"open once\",\"open_time\":" + passDuration + "}}";
            }

            byte[] commandBytes = Encoding.UTF8.GetBytes(command);

            ArraySegment<byte> commandSegment = new ArraySegment<byte>(commandBytes, 0, commandBytes.Length);
            await Send(socket, commandSegment);
        }

        /// <summary>
        /// Sends one command; a failed send (the socket closed, another send still running) is
        /// logged here, as no caller of the async void senders can catch it.
        /// </summary>
        private async Task Send(WebSocket socket, ArraySegment<byte> command)
        {
            try
            {
                await socket.SendAsync(command, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
            }
            catch (Exception e)
            {
                ACSAgentLog.Logger.Error(e, "Ошибка отправки команды контроллеру Perco-C01!");
            }
        }

        protected async void AccessDeny(WebSocket socket)
        {
            string command = string.Empty;
            // The access command has number 0 and direction 0 fixed, whichever controller the
            // socket belongs to.
            command = "{\"control\":\"access\",\"access\":{\"number\":0,\"direction\":0}}";

            byte[] commandBytes = Encoding.UTF8.GetBytes(command);

            ArraySegment<byte> commandSegment = new ArraySegment<byte>(commandBytes, 0, commandBytes.Length);
            await Send(socket, commandSegment);
        }

    }

    public static class HelperExtensions
    {
        /// <summary>
        /// Adapts HttpListener's BeginGetContext/EndGetContext pair into a Task so that the accept
        /// loop can await it.
        /// </summary>
        public static Task<HttpListenerContext> GetContextAsync(this HttpListener listener) =>
            Task.Factory.FromAsync(listener.BeginGetContext, listener.EndGetContext, TaskCreationOptions.None);
    }
}
