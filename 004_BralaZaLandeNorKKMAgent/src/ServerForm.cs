/*
 * Runs a desktop agent that takes HTTP commands on a local prefix and turns them into fiscal
 * printer, card terminal and marking-code operations. StartServer loops on its own thread and
 * hands each request to ProcessRequest. ProcessRequest deserializes the JSON body, puts the chosen
 * cashier into static FiscalPrinterManagerBase fields and calls a Print* method; menu items and
 * buttons call the same methods on the UI thread. A marking code enters _checkedCache through the
 * TS PIoT check, and PrepareCheckedMarkings demands that entry at sale time. A printed sale then
 * moves the code to _soldMarkings, and a refund removes it again.
 */
using BralaZa.LandeNor.Hardware.Acquiring;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.FiscalPrinters;
using BralaZa.LandeNor.KKMAgent.Data;
using BralaZa.LandeNor.KKMAgent.Properties;
using BralaZa.LandeNor.Piot;
using BralaZa.LandeNor.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Fields here are shared by the listener thread and the UI thread. The listener thread writes
    /// context, lastSaleId and the static cashier fields, while UI handlers call the same Print*
    /// methods. Dialogs needed while serving a request go through Invoke so they run on the UI
    /// thread while the listener waits.
    /// </summary>
    public class ServerForm : System.Windows.Forms.Form
    {
        public const String PRINT_FCHECK = "/hardware/fp/printCheck";                                   //Печать фискального документа Чек
        public const String PRINT_ZREPORT = "/hardware/fp/printZReport";                                //Печать Z-отчета
        public const String PRINT_XREPORT = "/hardware/fp/printXReport";                                //Печать X-отчета
        public const String BUY_RETURN = "/hardware/fp/buyReturn";                                      //Печать фискального документа Возврат
        public const String INSERT_CASH = "/hardware/fp/insertCash";                                    //Печать документа внесения
        public const String REMOVE_CASH = "/hardware/fp/removeCash";                                    //Печать документа Инкассации (Изъятия)
        public const String CHECK_MARKING_CODE_VIA_LOCAL_MODULE = "/hardware/checkMarkingCodeViaLM";    //Проверка кода маркировки через Локальный Модуль
        public const String CHECK_MARKING_CODE_VIA_TS_PIOT = "/hardware/checkMarkingCodeViaTspiot";     //Проверка кода маркировки через ТС ПИоТ/ЕСП
        public const String RESET_TS_PIOT_EMERGENCY = "/hardware/piot/resetEmergency";                  //Сброс аварийкина
        public const string PMSR_ID = "00000000-0000-0000-0000-000000000000";
        public const string PMSR_NAME = "KKM Agent";
        /// <summary>
        /// Filled by LoadCashiersFromFile when the URL-based printer type connects and written back
        /// by SaveCashiersToFile. GetCashierByFitnessPass searches it to turn the password sent by
        /// a client into the login and password used on the printer.
        /// </summary>
        public static List<CashierData> Cashiers = new List<CashierData>();

        /// <summary>
        /// Set by every AddLogMessage call, informational ones included, so it holds the last
        /// logged line rather than strictly the last error. Failure responses send it as
        /// errorMessage, so any message logged after the real error replaces what the client sees.
        /// </summary>
        public string LastErrorDescription { get; set; }

        /// <summary>
        /// Starts true and is cleared by StartServer just before the request loop. The stop menu
        /// and form closing set it again before stopping the listener, and the loop's catch block
        /// reads it to tell a requested stop from a failure.
        /// </summary>
        bool isNeedStopServer = true;

        HttpListener server;
        FiscalPrinterManagerBase fPrinter;
        SberbankAcquiringProviderManager fAcquiringManager;
        /// <summary>
        /// Default prefix only; StartServer replaces it with one built from the HTTP and ServerPort
        /// settings before adding it to the listener.
        /// </summary>
        string uri = @"http://127.0.0.1:8080/hardware/";
        Thread serverThread;
        /// <summary>
        /// Every setting is read from and written to the Default section of this file.
        /// CheckOrCreateIniFile fills in missing keys before the constructor reads any of them.
        /// </summary>
        IniFile IniFile = new IniFile("config.ini");

        String HSToken = String.Empty;
        String LMLogin = String.Empty;
        String LMPassword = String.Empty;
        String LMHost = String.Empty;

        /// <summary>
        /// Context of the request being handled, set by the server loop before ProcessRequest runs.
        /// ProcessRequest and its helpers answer through this field, so requests are served
        /// strictly one at a time on the listener thread.
        /// </summary>
        HttpListenerContext context;

        bool isKKMConnected;
        bool isAcquiringConnected;
        bool isNeedAlwaysUseDefaultCashier;
        bool forceOffline;
        bool restoreMissingGSBeforeAI93;
        /// <summary>
        /// Together with lastSaleTime, remembers the last successfully printed transaction so a
        /// repeated print request for it can be refused. The value -1 means nothing has been
        /// printed since start.
        /// </summary>
        int lastSaleId = -1;
        /// <summary>
        /// Shared by every TS PIoT check and caps each HTTP call made through it at 5 seconds. The
        /// listener thread waits for the whole check synchronously, so these calls hold up all
        /// other requests while they run.
        /// </summary>
        private static readonly HttpClient _piotHttpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(5)
        };
        DateTime lastSaleTime = DateTime.MinValue;
        String TspiotBaseUrl = String.Empty;
        String TspiotPmsrName = String.Empty;
        String TspiotPmsrVersion = String.Empty;
        String TspiotPmsrId = String.Empty;
        String TspiotToken = String.Empty;
        String AllowedOrigins = String.Empty;

        /// <summary>
        /// Normalized marking codes already sold. The TS PIoT handler refuses any code found here,
        /// PrintFiscalDocument adds codes after printing, and PrintBuyReturnDocument removes them
        /// after a refund.
        /// </summary>
        private readonly SoldMarkingRepository _soldMarkings =
            new SoldMarkingRepository();

        /// <summary>
        /// Receives one record per printed check flagged IsOfflineSale, written by SaveOfflineSale.
        /// </summary>
        private readonly OfflineSaleRepository _offlineSales =
            new OfflineSaleRepository();

        /// <summary>
        /// Results of approved marking checks, keyed by normalized code. PrepareCheckedMarkings
        /// requires an entry for every marked row, and a printed sale removes the entry so the code
        /// has to be checked again before any further sale.
        /// </summary>
        private readonly CheckedMarkingCache _checkedCache =
            new CheckedMarkingCache();

        public ServerForm()
        {
            // CheckOrCreateIniFile must run before the reads below so that every key from the
            // application settings exists in the file when it is read.
            InitializeComponent();
            CheckOrCreateIniFile();

            // The marking token and the local module credentials are read only here, so changing
            // them takes a restart before the local-module check uses them.
            HSToken = IniFile.ReadINI("Default", "HSToken");
            LMLogin = IniFile.ReadINI("Default", "LMLogin");
            LMPassword = IniFile.ReadINI("Default", "LMPassword");
            LMHost = IniFile.ReadINI("Default", "LMHost");

            TspiotBaseUrl = IniFile.ReadINI("Default", "TspiotBaseUrl");
            // Comma-separated list that ProcessRequest compares with the Origin header of every
            // incoming request.
            AllowedOrigins = IniFile.ReadINI("Default", "AllowedOrigins");
            TspiotPmsrName = PMSR_NAME;
            TspiotPmsrVersion = Application.ProductVersion;
            TspiotPmsrId = PMSR_ID;

            // The token sent to the marking service is the CRC32 checksum of the running
            // executable's file, so it changes whenever that file changes.
            TspiotToken = Crc32.GetFileChecksum(Assembly.GetExecutingAssembly().Location);

            // Boolean.Parse accepts only true or false (in any letter case) and throws on anything
            // else, which aborts form construction. RestoreMissingGSBeforeAI93 uses TryParse
            // instead and falls back to false when the value is missing or malformed.
            forceOffline = Boolean.Parse(IniFile.ReadINI("Default", "ForceOfflineMode"));
            isNeedAlwaysUseDefaultCashier = Boolean.Parse(IniFile.ReadINI("Default", "IsNeedAlwaysUseDefaultCashier"));
            Boolean.TryParse(IniFile.ReadINI("Default", "RestoreMissingGSBeforeAI93"), out restoreMissingGSBeforeAI93);
            // Copied into a static on Helper so Helper code reads the setting without it being
            // passed in on each call.
            Helper.RestoreMissingGSBeforeAI93 = restoreMissingGSBeforeAI93;
        }

        /// <summary>
        /// Adds only the keys that are absent, so values already edited in the file are never
        /// overwritten by the defaults. Each default is written as its ToString form.
        /// </summary>
        public void CheckOrCreateIniFile()
        {
            //Создаем ини файл с заполненными настройками по умолчанию путем записи всех параметров из Properties.Settings
            foreach (System.Configuration.SettingsProperty setting in Properties.Settings.Default.Properties)
            {
                if (!IniFile.KeyExists(setting.Name, "Default"))
                {
                    //Если этого параметра в ини файле нет, то записываем его
                    var value = Properties.Settings.Default[setting.Name];
                    IniFile.Write("Default", setting.Name, value.ToString());
                }
            }
        }

        //Подключение эквайрингового терминала Сбербанка
        bool ConnectToPinpad()
        {
            // When IsNeedToConnectPinpad is false, no manager is created and the method still
            // returns true. In that case isAcquiringConnected ends up true with fAcquiringManager
            // null, and the print methods test both together with the setting. False comes only
            // from an exception, such as an unparsable setting or a failing manager constructor.
            try
            {
                if (Boolean.Parse(this.IniFile.ReadINI("Default", "IsNeedToConnectPinpad")))
                {
                    AddLogMessage("Используется не автономный банковский терминал! Подключаемся");
                    fAcquiringManager = new SberbankAcquiringProviderManager();
                }
                return true;
            }
            catch (Exception ex)
            {
                AddLogMessage("Ошибка подключения пинпада для работы с банковскими картами!", true);
                AddLogMessage(ex.Message, true, ex);
                return false;
            }
        }

        //Подключение фискального регистратора (ККМ)
        bool ConnectToKKM()
        {
            AddLogMessage("Устанавливаем связь с фискальным регистратором!");

            // The port is read once here and handed to every COM-based manager. The URL-based type
            // passes the checks below with an empty value.
            var port = IniFile.ReadINI("Default", "KKMPort");

            try
            {
                // KKMType is required for every printer. The COM port is required for every type
                // except the URL-based one, which skips the port checks entirely.
                if (string.IsNullOrEmpty(this.IniFile.ReadINI("Default", "KKMType")))
                {
                    AddLogMessage("В разделе \"Настройки -> ККМ\" не указан протокол ККМ! Подключение невозможно!", true);
                    return false;
                }
                if (string.IsNullOrEmpty(port) && this.IniFile.ReadINI("Default", "KKMType") != "AMAN")
                {
                    AddLogMessage("В разделе \"Настройки -> ККМ\" не указан COM-порт для связи с фискальным регистратором! Подключение невозможно!", true);
                    return false;
                }
                if (this.IniFile.ReadINI("Default", "KKMType") != "AMAN")
                {
                    AddLogMessage(String.Format("Подключение фискального регистратора через порт {0}", port));
                    // The configured name must equal one of the system's port names exactly,
                    // including spelling and case.
                    if (!SerialPort.GetPortNames().Contains(port))
                    {
                        AddLogMessage("Указанный в настройках COM-порт \"" + port + "\" отсутствует в системе! Проверьте правильно ли указан порт фискального регистратора в разделе \"Настройки -> ККМ\", подключен ли фискальный регистратор к компьютеру и включен ли он!", true);
                        return false;
                    }
                    SerialPort serialPort = new SerialPort(port);
                    // Opening the port is only a probe: a port held by another program throws
                    // UnauthorizedAccessException, which is swallowed so that IsOpen reads false.
                    // Other exceptions fall to the outer catch and also return false. The port is
                    // disposed right away so the manager created below can open it itself.
                    try
                    {
                        serialPort.Open(); //Порт, занятый другой программой, не открывается
                    }
                    catch (UnauthorizedAccessException) { }
                    bool isPortFree = serialPort.IsOpen;
                    serialPort.Dispose();
                    if (!isPortFree)
                    {
                        AddLogMessage("COM-порт " + port + " недоступен! Проверьте правильно ли указан порт фискального регистратора в разделе \"Настройки -> ККМ\"! Если открыто ПО для работы с фискальным регистратором (Драйвер ККМ), то необходимо закрыть его и перезапустить ККМ Агент", true);
                        return false;
                    }
                }

                // The default cashier from settings goes into static fields shared by all
                // managers. Per-request handlers overwrite these fields later.
                FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                AddLogMessage(String.Format("Протокол для подключения фискального регистратора: " + this.IniFile.ReadINI("Default", "KKMType")));
                var KKMType = this.IniFile.ReadINI("Default", "KKMType");
                // The manager is chosen by the exact KKMType text, including the Cyrillic
                // spellings and the space in the driver-10 variant.
                switch (KKMType)
                {
                    case "АТОЛ":
                        fPrinter = new ATOLFiscalPrinterManager(port, FiscalPrinterManagerBase.CashierName);
                        break;
                    case "Азимут":
                        fPrinter = new AzimuthFiscalPrinterManager(port, FiscalPrinterManagerBase.CashierName);
                        break;
                    case "ШТРИХ-М":
                        fPrinter = new ShtrihFiscalPrinterManager(port, FiscalPrinterManagerBase.CashierName);
                        break;
                    case "АТОЛ 10": //Для всех ФР АТОЛ с версией драйвера 10. В настройках ККМ протокол "АТОЛ 10"
                        fPrinter = new Atol10FiscalPrinterManager(port, FiscalPrinterManagerBase.CashierName);
                        break;
                    case "AMAN":
                        AddLogMessage("Касса AMAN. Попытка авторизации с логином и паролем по умолчанию");
                        // The API address comes from the application config file. A built-in test
                        // address is used when that key is missing or empty.
                        string url = ConfigurationManager.AppSettings["AMAN_URL"];
                        if (string.IsNullOrEmpty(url))
                        {
                            url = "https://kassa-test.aman.com.kz/ru/api/v2";
                        }

                        AddLogMessage($"Касса AMAN. Адрес апи: {url}");
                        // OnPrintWarning lets the manager report print problems after the fact.
                        // Each report is logged as an error and shown as a tray balloon.
                        fPrinter = new AMANFiscalPrinterManager(url, KKMAgentLog.Logger)
                        {
                            OnPrintWarning = (message, ex) =>
                            {
                                AddLogMessage(message, true, ex);
                                ShowNotification("Ошибка печати чека AMAN!", true);
                            }
                        };
                        AddLogMessage("Авторизация на кассе AMAN успешно пройдена!");
                        AddLogMessage("Получаем список кассиров");
                        // Any read failure surfaces as ArgumentException and lands in the catch
                        // below, so a broken cashier file makes the whole connection step return
                        // false.
                        LoadCashiersFromFile();
                        AddLogMessage($"Список кассиров загружен. В списке {Cashiers.Count} кассир(ов)");
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                AddLogMessage("Ошибка подключения ККМ!", true);
                AddLogMessage(ex.Message, true, ex);
                return false;
            }
        }

        //Загрузка списка кассиров из файла
        public static void LoadCashiersFromFile()
        {
            var filePath = "users.txt";
            try
            {
                // A missing file is created empty so the reader below always has something to
                // open; a fresh install therefore loads zero cashiers.
                if (!File.Exists(filePath))
                {
                    File.CreateText(filePath).Close();
                }
                String readText;
                using (StreamReader reader = new StreamReader("users.txt", System.Text.Encoding.UTF8))
                {
                    while ((readText = reader.ReadLine()) != null)
                    {
                        // Each line holds full name, login, password and external password,
                        // separated by tabs. For example, "N\tL\tP\tE" yields four fields. Fields
                        // after the fourth are ignored, and lines with fewer fields are skipped.
                        var fields = readText.Split('\t');
                        if (fields.Length < 4)
                            continue; //Пустая или неполная строка
                        CashierData cashierData = new CashierData()
                        {
                            FullName = fields[0],
                            Login = fields[1],
                            Password = fields[2],
                            PasswordInFitness = fields[3]
                        };
                        // Entries are appended to whatever the list already holds; nothing clears
                        // it before reading.
                        Cashiers.Add(cashierData);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Ошибка чтения списка кассиров из файла! " + ex.Message + ". Трассировка: " + ex.StackTrace);
            }
        }

        //Сохранение списка кассиров в файл
        public static void SaveCashiersToFile()
        {
            // Overwrites the file in the same tab-separated layout that LoadCashiersFromFile
            // reads, so values must not contain tabs or line breaks. Null list entries are
            // skipped.
            using (StreamWriter sw = new StreamWriter("users.txt", false, System.Text.Encoding.UTF8))
            {
                foreach (CashierData cashier in ServerForm.Cashiers)
                {
                    if (cashier != null)
                    {
                        sw.WriteLine(cashier.FullName + "\t" + cashier.Login + "\t" + cashier.Password + "\t" + cashier.PasswordInFitness);
                    }
                }
            }
        }

        public static CashierData GetCashierByFitnessPass(string extPass)
        {
            // Returns the first cashier whose PasswordInFitness equals extPass exactly, or null
            // when none matches. The callers then fall back to the default cashier from settings.
            return Cashiers.FirstOrDefault(x => x.PasswordInFitness == extPass);
        }

        private void StartButton_Click(object sender, EventArgs e)
        {
            StartServerThread();
        }

        private void StartServerThread()
        {
            // Each call starts a new foreground thread running StartServer. The menu items are
            // toggled right away, without waiting for the listener to start.
            this.serverThread = new Thread(new ThreadStart(this.StartServer));
            this.serverThread.Start();
            // Items are found by their designer Name strings, so a renamed item makes these
            // lookups return null.
            Object item = this.menuStrip1.Items["serverToolStripMenuItem"];
            (item as ToolStripMenuItem).DropDownItems["serverStartToolStripMenuItem"].Enabled = false;
            (item as ToolStripMenuItem).DropDownItems["serverStopToolStripMenuItem"].Enabled = true;
        }

        //Запуск HTTP-сервера
        void StartServer()
        {
            int port = int.Parse(IniFile.ReadINI("Default", "ServerPort"));

            // The listener and its prefix are built only on the first start. A start after a stop
            // reuses the same HttpListener with the prefix it already has.
            if (server == null)
            {
                server = new HttpListener();

                if (!HttpListener.IsSupported)
                    return;

                if (String.IsNullOrEmpty(this.uri))
                    throw new ArgumentException("prefix");

                // For example, a ServerPort of 8080 with the HTTP host setting gives a prefix
                // ending in :8080/hardware/. Every path handled in ProcessRequest lies under that
                // prefix.
                this.uri = String.Format(@"http://{1}:{0}/hardware/", port, IniFile.ReadINI("Default", "HTTP"));

                RegisterUrlHelper.RegisterUrlIfNeeded(this.uri);

                server.Prefixes.Add(uri);
            }

            isNeedStopServer = false;

            try
            {
                // Checks the active TCP listeners first, so a port held by another program
                // produces a readable log line instead of an HttpListener exception.
                IPEndPoint[] endPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                bool isPortAvailable = true;
                foreach (IPEndPoint endPoint in endPoints)
                {
                    if (endPoint.Port == port)
                    {
                        isPortAvailable = false;
                        break;
                    }
                }

                if (isPortAvailable)
                {
                    server.Start();
                    AddLogMessage("Сервер для приема команд на печать фискальных документов запущен!");
                    ShowNotification("Сервер для приема команд на печать фискальных документов запущен!");
                }
                else
                {
                    AddLogMessage(String.Format("Ошибка запуска сервера! Указанный в настройках порт {0} занят! Для решения проблемы смените номер порта в разделе \"Настройки\"", port), true);
                    return;
                }
            }
            catch (Exception ex)
            {
                // The message is compared with localized system text, so this branch matches only
                // where the system produces that exact wording. It then suggests the computer's
                // first IPv4 address as the setting to use.
                if (ex.Message == "Неверный формат сетевого имени")
                {
                    String address = Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
                    AddLogMessage("Ошибка запуска сервера! В настройках некорретно указан IP-адрес данного компьютера в локальной сети. Локальный адрес данного компьютера " + address + ". Укажите его в разделе \"Настройки\". Если данное решение не поможет, пожалуйста обратитесь к Вашему системному администратору.", true);
                }
                else
                {
                    AddLogMessage("Ошибка запуска сервера! Проверьте настройки", true, ex);
                }
                return;
            }

            // Each iteration blocks in GetContext and handles one request fully before taking the
            // next. A waiting dialog or a slow printer therefore holds up every other client.
            while (server.IsListening && !isNeedStopServer)
            {
                try
                {
                    context = server.GetContext();
                    var request = context.Request;
                    ProcessRequest(request);
                }
                catch (Exception ex)
                {
                    // Tries to answer 500 on whatever context is current. The inner catch swallows
                    // failures, such as that response already being closed.
                    try
                    {
                        context.Response.StatusCode = 500; //Клиент не ждёт ответа на запрос, оборванный ошибкой
                        context.Response.Close();
                    }
                    catch (Exception) { }
                    // The flag set by the stop handlers decides whether this is logged as a normal
                    // stop or as an error. The loop condition is then re-checked, so the thread
                    // ends once the listener has stopped listening.
                    if (this.isNeedStopServer)
                    {
                        AddLogMessage("Сервер для приема команд на печать фискальных документов остановлен!");
                        ShowNotification("Сервер для приема команд на печать фискальных документов остановлен!");
                    }
                    else
                    {
                        AddLogMessage("Ошибка работы сервера для приема команд на печать фискальных документов! Сервер остановлен!", true, ex);
                        ShowNotification("Сервер для приема команд на печать фискальных документов остановлен!", true);
                    }
                }
            }
        }

        void ProcessRequest(HttpListenerRequest request)
        {
            //Страницам браузера отвечаем только с адресов из настройки AllowedOrigins (через запятую)
            string origin = request.Headers["Origin"];
            // Requests without an Origin header pass this check. When an Origin is present, it
            // must equal an AllowedOrigins entry after trimming. An empty setting splits into a
            // single empty entry, so every request that carries an Origin is then refused with
            // 403.
            if (origin != null && !AllowedOrigins.Split(',').Select(o => o.Trim()).Contains(origin))
            {
                AddLogMessage("Отклонён запрос со страницы " + origin + ": адреса нет в настройке AllowedOrigins", true);
                context.Response.StatusCode = 403;
                context.Response.Close();
                return;
            }

            // Browser preflight requests get an empty answer, and SendRespone adds the CORS
            // headers they look for.
            if (request.HttpMethod == "OPTIONS")
            {
                SendRespone(context, string.Empty);
                return;
            }

            // Any query string marks a request as a test. The first value of the first key is
            // echoed back and no printer command runs; for example, a query with key x and value
            // ok returns ok. Only the check, Z report and X report paths use this.
            Func<bool> checkTest = () =>
            {
                if (request.QueryString.Keys.Count > 0)
                {
                    AddLogMessage("Тестовый запрос. Требуется вернуть: " + request.QueryString.GetValues(0)[0]);
                    ShowNotification("Получен тестовый запрос");
                    SendRespone(this.context, request.QueryString.GetValues(0)[0]);
                    return true;
                }
                return false;
            };

            string localpath = request.Url.AbsolutePath;
            string requestText;
            switch (localpath)
            {
                //Печать фискального документа Чек
                case PRINT_FCHECK:
                    {
                        this.AddLogMessage("Получен запрос на печать чека!");
                        this.ShowNotification("Получен запрос на печать чека!");
                        //читаем запрос
                        var requestContents = this.GetRequest(request);
                        this.AddLogMessage($"Запрос: {requestContents}");
                        //Десериализуем в объект
                        FiscalCheck checkObj = (ConvertJsonToObject(requestContents, typeof(FiscalCheck))) as FiscalCheck;
                        // A null result means deserialization failed; ConvertJsonToObject has
                        // already logged the reason.
                        if (checkObj != null)
                        {
                            // A repeat of the last successful transaction within 30 seconds is
                            // refused. Example: if Transaction_ID 42 was printed at time t, a
                            // request for 42 at t+20 s is blocked and one at t+31 s goes through.
                            // Only the most recent transaction is remembered.
                            if (checkObj.Transaction_ID == lastSaleId)
                            {
                                if ((DateTime.Now - lastSaleTime).TotalSeconds < 30)
                                {
                                    AddLogMessage("Запрет печати повторного чека по продаже в течении одной минуты!", true);
                                    ShowNotification("Запрет печати повторного чека по продаже в течении одной минуты!");
                                    // The refusal answers with LastErrorDescription, which at this
                                    // point is the message just logged.
                                    SendRespone(context, new KKMOperationResult() { success = false, errorMessage = LastErrorDescription }.ToJSON());
                                    return;
                                }
                            }
                            // These flags are re-read from the ini file for every request, so
                            // edits to them apply without a restart.
                            if (!Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToPrintClientName")))
                                checkObj.ClientName = String.Empty;
                            if (!Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToPrintAddInfo")))
                                checkObj.AdditionalInfo = String.Empty;

                            checkObj.IsNeedToPrint = true;
                            // Email is the default recipient. The phone replaces it when SMS
                            // sending is on and a phone number is given.
                            checkObj.CustomerEmailOrPhone = checkObj.CustomerEmail;
                            if (Boolean.Parse(IniFile.ReadINI("Default", "IsSendCheckViaSMS")) &&!String.IsNullOrEmpty(checkObj.CustomerPhone))
                            {
                                checkObj.CustomerEmailOrPhone = checkObj.CustomerPhone;
                            }

                            // The contact is appended with no separator, so name and phone run
                            // together into one string. This happens only when the cheque is not
                            // sent to the customer.
                            if (Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToPrintClientPhone")) && !Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToSendChequeToCustomer")))
                            {
                                checkObj.ClientName += checkObj.CustomerEmailOrPhone;
                            }

                            // Applies only to the driver-10 manager, with cheque sending on and a
                            // contact given. The question is shown on the UI thread through
                            // Invoke, and the listener thread waits for the operator's answer
                            // before continuing.
                            if (!String.IsNullOrEmpty(checkObj.CustomerEmailOrPhone) && 
                                fPrinter is Atol10FiscalPrinterManager && Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToSendChequeToCustomer")) &&
                                (DialogResult)this.Invoke(new Func<DialogResult>(() => MessageBox.Show(@"В продаже указан телефон/email клиента. Ему будет отправлен электронный чек. Требуется ли печать чека?", "Печать чека", MessageBoxButtons.YesNo))) == DialogResult.No)
                            {
                                checkObj.IsNeedToPrint = false;
                            }

                            // The test check runs after the duplicate guard, the field adjustments
                            // and any print question above. A test request can therefore still be
                            // refused or stop at that question.
                            if (!checkTest()) //если тестовый запрос, то не вызываем команду
                            {
                                //Приводим скидку к нужному виду (относительный/абсолютный)
                                foreach (CheckRow row in checkObj.CheckRows)
                                {
                                    // A row that carries a discounted price but no discount value
                                    // is treated as already priced. Example: Price 100 with
                                    // PriceWithDiscount 90 and DiscountValue 0 becomes Price 90
                                    // before printing.
                                    if (row.DiscountValue == 0 && row.PriceWithDiscount != row.Price)
                                    {
                                        row.Price = row.PriceWithDiscount;
                                    }
                                }

                                // For the URL-based printer, the client's cashier password is a
                                // key into Cashiers, and the matched login and password go to the
                                // printer. When nothing matches, the defaults from settings are
                                // used.
                                if (fPrinter is AMANFiscalPrinterManager)
                                {
                                    var checkCashier = GetCashierByFitnessPass(checkObj.CashierPwd);
                                    if (checkCashier != null)
                                    {
                                        FiscalPrinterManagerBase.CashierName = checkCashier.Login;
                                        FiscalPrinterManagerBase.CashierPassword = checkCashier.Password;
                                    }
                                    else
                                    {
                                        AddLogMessage("Не найден кассир в списке кассиров! Операция будет проведена под кассиром по умолчанию!");
                                        FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                                        FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                                    }
                                }
                                else
                                {
                                    // The check's own cashier name is used unless it is empty or
                                    // IsNeedAlwaysUseDefaultCashier is set. If the default setting
                                    // is also empty, the static name keeps whatever the previous
                                    // operation left there. Name and password are chosen
                                    // independently of each other.
                                    if (string.IsNullOrEmpty(checkObj.CashierName) || isNeedAlwaysUseDefaultCashier)
                                    {
                                        if (!string.IsNullOrEmpty(IniFile.ReadINI("Default", "CashierName")))
                                        {
                                            FiscalPrinterManagerBase.CashierName = checkObj.CashierName = IniFile.ReadINI("Default", "CashierName");
                                        }
                                    }
                                    else
                                    {
                                        FiscalPrinterManagerBase.CashierName = checkObj.CashierName;
                                    }
                                    if (string.IsNullOrEmpty(checkObj.CashierPwd) || isNeedAlwaysUseDefaultCashier)
                                    {
                                        if (!string.IsNullOrEmpty(IniFile.ReadINI("Default", "CashierPwd")))
                                        {
                                            FiscalPrinterManagerBase.CashierPassword = IniFile.ReadINI("Default", "CashierPwd");
                                        }
                                    }
                                    else
                                    {
                                        FiscalPrinterManagerBase.CashierPassword = checkObj.CashierPwd;
                                    }
                                }
                                // Only a successful print updates the duplicate guard, so a failed
                                // attempt can be retried at once.
                                if (PrintFiscalDocument(checkObj))
                                {
                                    lastSaleId = checkObj.Transaction_ID;
                                    lastSaleTime = DateTime.Now;
                                    KKMOperationResult result = new KKMOperationResult() { success = true };
                                    SendRespone(context, result.ToJSON());
                                }
                                else
                                {
                                    KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                                    SendRespone(context, result.ToJSON());
                                }
                            }
                        }
                        else
                        {
                            // Logging here overwrites LastErrorDescription, so the client receives
                            // this line rather than the serializer's exception text.
                            AddLogMessage("Ошибка при десериализации чека!", true);
                            KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                            SendRespone(context, result.ToJSON());
                        }
                    }
                    break;
                //Печать фискального документа Возврат
                case BUY_RETURN:
                    {
                        AddLogMessage("Получен запрос на печать документа возврата!");
                        ShowNotification("Получен запрос на печать документа возврата!");
                        //читаем запрос
                        var requestContents = this.GetRequest(request);
                        this.AddLogMessage($"Запрос: {requestContents}");
                        BuyReturn buyReturnObj = (ConvertJsonToObject(requestContents, typeof(BuyReturn))) as BuyReturn;
                        if (buyReturnObj != null)
                        {
                            if (!Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToPrintClientName")))
                                buyReturnObj.ClientName = String.Empty;
                            // Same cashier rules as the check path, except that outside the
                            // URL-based printer the name and password are taken together, either
                            // from the request or from settings.
                            if (fPrinter is AMANFiscalPrinterManager)
                            {
                                var checkCashier = GetCashierByFitnessPass(buyReturnObj.CashierPwd);

                                if (checkCashier != null)
                                {
                                    FiscalPrinterManagerBase.CashierName = checkCashier.Login;
                                    FiscalPrinterManagerBase.CashierPassword = checkCashier.Password;
                                }
                                else
                                {
                                    AddLogMessage("Не найден кассир в списке кассиров! Операция будет проведена под кассиром по умолчанию!");
                                    FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                                    FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(buyReturnObj.CashierName) || isNeedAlwaysUseDefaultCashier)
                                {
                                    FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                                    FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                                }
                                else
                                {
                                    FiscalPrinterManagerBase.CashierName = buyReturnObj.CashierName;
                                    FiscalPrinterManagerBase.CashierPassword = buyReturnObj.CashierPwd;
                                }
                            }
                            //PrintBuyReturnDocument и драйвер берут кассира из документа
                            buyReturnObj.CashierName = FiscalPrinterManagerBase.CashierName;
                            buyReturnObj.CashierPwd = FiscalPrinterManagerBase.CashierPassword;

                            buyReturnObj.IsNeedToPrint = true;
                            if (PrintBuyReturnDocument(buyReturnObj))
                            {
                                KKMOperationResult result = new KKMOperationResult() { success = true };
                                SendRespone(context, result.ToJSON());
                            }
                            else
                            {
                                KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                                SendRespone(context, result.ToJSON());
                            }
                        }
                        else
                        {
                            AddLogMessage("Ошибка при десериализации документа возврата!", true);
                            KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                            SendRespone(context, result.ToJSON());
                        }
                    }
                    break;
                //Печать документа чека внесения
                case INSERT_CASH:
                    {
                        AddLogMessage("Получен запрос на печать документа внесения!");
                        ShowNotification("Получен запрос на печать документа внесения!");
                        //читаем запрос
                        var requestContents = this.GetRequest(request);
                        this.AddLogMessage($"Запрос: {requestContents}");
                        Insert insertObj = (ConvertJsonToObject(requestContents, typeof(Insert))) as Insert;
                        if (insertObj != null)
                        {
                            // The cashier is chosen as for refunds. PrintInsertCashDocument reads
                            // it back from the static fields, not from insertObj.
                            if (fPrinter is AMANFiscalPrinterManager)
                            {
                                var checkCashier = GetCashierByFitnessPass(insertObj.CashierPwd);

                                if (checkCashier != null)
                                {
                                    FiscalPrinterManagerBase.CashierName = checkCashier.Login;
                                    FiscalPrinterManagerBase.CashierPassword = checkCashier.Password;
                                }
                                else
                                {
                                    AddLogMessage("Не найден кассир в списке кассиров! Операция будет проведена под кассиром по умолчанию!");
                                    FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                                    FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(insertObj.CashierName) || isNeedAlwaysUseDefaultCashier)
                                {
                                    FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                                    FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                                }
                                else
                                {
                                    FiscalPrinterManagerBase.CashierName = insertObj.CashierName;
                                    FiscalPrinterManagerBase.CashierPassword = insertObj.CashierPwd;
                                }
                            }

                            if (PrintInsertCashDocument(insertObj))
                            {
                                KKMOperationResult result = new KKMOperationResult() { success = true };
                                SendRespone(context, result.ToJSON());
                            }
                            else
                            {
                                KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                                SendRespone(context, result.ToJSON());
                            }
                        }
                        else
                        {
                            // No log line precedes this answer, so errorMessage carries the
                            // message logged inside ConvertJsonToObject, normally the serializer's
                            // exception text.
                            KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                            SendRespone(context, result.ToJSON());
                        }
                    }
                    break;
                //Печать документа Инкассации (Изъятия)
                case REMOVE_CASH:
                    {
                        AddLogMessage("Получен запрос на печать документа изъятия!");
                        ShowNotification("Получен запрос на печать документа изъятия!");
                        //читаем запрос
                        var requestContents = this.GetRequest(request);
                        this.AddLogMessage($"Запрос: {requestContents}");
                        Remove removeObj = (ConvertJsonToObject(requestContents, typeof(Remove))) as Remove;
                        if (removeObj != null)
                        {
                            if (fPrinter is AMANFiscalPrinterManager)
                            {
                                var checkCashier = GetCashierByFitnessPass(removeObj.CashierPwd);

                                if (checkCashier != null)
                                {
                                    FiscalPrinterManagerBase.CashierName = checkCashier.Login;
                                    FiscalPrinterManagerBase.CashierPassword = checkCashier.Password;
                                }
                                else
                                {
                                    AddLogMessage("Не найден кассир в списке кассиров! Операция будет проведена под кассиром по умолчанию!");
                                    FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                                    FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(removeObj.CashierName) || isNeedAlwaysUseDefaultCashier)
                                {
                                    FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                                    FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                                }
                                else
                                {
                                    FiscalPrinterManagerBase.CashierName = removeObj.CashierName;
                                    FiscalPrinterManagerBase.CashierPassword = removeObj.CashierPwd;
                                }
                            }

                            if (PrintRemoveCashDocument(removeObj))
                            {
                                KKMOperationResult result = new KKMOperationResult() { success = true };
                                SendRespone(context, result.ToJSON());
                            }
                            else
                            {
                                KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                                SendRespone(context, result.ToJSON());
                            }
                        }
                        else
                        {
                            // As for cash insertion, errorMessage here is the last message
                            // ConvertJsonToObject logged.
                            KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                            SendRespone(context, result.ToJSON());
                        }
                    }
                    break;
                //Печать Z-отчета
                case PRINT_ZREPORT:
                    AddLogMessage("Получен запрос на печать Z-отчета!");
                    ShowNotification("Получен запрос на печать Z-отчета!");
                    if (!checkTest()) //если тестовый запрос, то не вызываем команду
                    {
                        if (PrintZReport())
                        {
                            // Success is answered with the plain text SUCC, while failures get the
                            // JSON result object, so clients must handle both shapes.
                            SendRespone(context, "SUCC");
                        }
                        else
                        {
                            KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                            SendRespone(context, result.ToJSON());
                        }
                    }
                    break;
                //Печать X-отчета
                case PRINT_XREPORT:
                    AddLogMessage("Получен запрос на печать X-отчета!");
                    ShowNotification("Получен запрос на печать X-отчета!");
                    if (!checkTest()) //если тестовый запрос, то не вызываем команду
                    {
                        if (PrintXReport())
                        {
                            // Also sent when the URL-based printer skips the X report, because
                            // PrintXReport returns true in that case.
                            SendRespone(context, "SUCC");
                        }
                        else
                        {
                            KKMOperationResult result = new KKMOperationResult() { success = false, errorMessage = LastErrorDescription };
                            SendRespone(context, result.ToJSON());
                        }
                    }
                    break;
                //Проверка кода маркировки
                case CHECK_MARKING_CODE_VIA_LOCAL_MODULE:
                    this.AddLogMessage("Получен запрос на проверку кода маркировки через ЛМ!");
                    this.ShowNotification("Получен запрос на проверку кода маркировки через ЛМ!");
                    //читаем запрос
                    requestText = this.GetRequest(request);
                    this.AddLogMessage($"Запрос: {requestText}");
                    CheckMarkingCodeViaLocalModuleObject checkMarkingCodeObj = (this.ConvertJsonToObject(requestText, typeof(CheckMarkingCodeViaLocalModuleObject))) as CheckMarkingCodeViaLocalModuleObject;
                    KKMOperationResult operationResult = null;
                    if (checkMarkingCodeObj != null)
                    {
                        // The token and local module credentials come from constructor-time
                        // fields. The helper's status, industry info and error text map directly
                        // onto the result fields.
                        var checkCodeResult = HonestSignHelper.CheckMarkingCodeByAllowModeViaLocalModule(
                            HSToken, LMLogin, LMPassword, LMHost, checkMarkingCodeObj.MarkingCode);

                        operationResult = new KKMOperationResult()
                        {
                            success = checkCodeResult.Status,
                            operationInfo = checkCodeResult.IndustryInfo,
                            errorMessage = checkCodeResult.ErrorDescription
                        };
                    }
                    else
                    {
                        operationResult = new KKMOperationResult() 
                        { 
                            success = false, 
                            errorMessage = "Некорректные данные для проверки!" 
                        };
                    }
                    // The answer is sent before the result is logged.
                    string checkResult = operationResult.ToJSON();
                    SendRespone(context, checkResult);
                    this.AddLogMessage("Результат проверки: " + checkResult);
                    break;
                //Проверка кода маркировки через ТС ПИоТ
                case CHECK_MARKING_CODE_VIA_TS_PIOT:
                {
                    AddLogMessage("Получен запрос на проверку КМ через ТС ПИоТ/ЕСП");
                    ShowNotification("Проверка КМ");

                    var rawRequest = GetRequest(request);
                    AddLogMessage("Запрос: " + rawRequest);

                    var checkRequest =
                        ConvertJsonToObject(
                            rawRequest,
                            typeof(CheckMarkingCodeViaTspiotObject))
                        as CheckMarkingCodeViaTspiotObject;

                    // A body that fails to deserialize, is blank, or carries a code shorter than
                    // 20 characters gets an ERROR answer without any call to the service.
                    if (checkRequest == null ||
                        string.IsNullOrWhiteSpace(checkRequest.MarkingCode) ||
                        checkRequest.MarkingCode.Length < 20)
                    {
                        var errorDto =
                            new PiotCheckResponseDto
                            {
                                success = false,
                                mode = "ERROR",
                                userMessage = "Ошибка проверки кода маркировки.",
                                message = "Некорректные данные запроса."
                            };

                        var errorJson =
                            JsonConvert.SerializeObject(errorDto);

                        SendRespone(context, errorJson);

                        AddLogMessage(errorJson);

                        break;
                    }

                    // Normalized before every lookup so the keys match those written by
                    // PrintFiscalDocument and removed by PrintBuyReturnDocument, which normalize
                    // the same way.
                    checkRequest.MarkingCode =
                        Helper.NormalizeMarkingCode(
                            checkRequest.MarkingCode);

                    // A code already in the local sold history is refused without contacting the
                    // service. Only a refund through PrintBuyReturnDocument clears it from there.
                    if (_soldMarkings.Exists(
                            checkRequest.MarkingCode))
                    {
                        var blockedDto =
                            new PiotCheckResponseDto
                            {
                                success = false,
                                mode = "LOCAL_REPEAT_BLOCK",
                                userMessage =
                                    "Код маркировки уже был реализован ранее.",
                                message =
                                    "Повторная продажа запрещена (локальная история).",
                                markingCode =
                                    checkRequest.MarkingCode
                            };

                        var blockedJson =
                            JsonConvert.SerializeObject(blockedDto);

                        SendRespone(context, blockedJson);

                        AddLogMessage(
                            "Попытка повторной продажи КМ (локальная база).");

                        break;
                    }

                    try
                    {
                        // An empty TspiotBaseUrl falls back to a built-in sandbox address.
                        // PmsrName is taken from the form's ProductName, not from TspiotPmsrName.
                        var options = new TspiotEspOptions
                        {
                            BaseUrl = string.IsNullOrWhiteSpace(TspiotBaseUrl)
                                ? "https://tspiot.sandbox.crptech.ru"
                                : TspiotBaseUrl,
                        
                            PmsrName = ProductName,
                            PmsrVersion = Application.ProductVersion,
                        
                            PmsrId = TspiotPmsrId,

                            Token = TspiotToken
                        };
                        
                        // On the thread pool: under Mono a window this thread has created (a confirmation form) gives it the
                        // window's synchronization context, and the window may be waiting for this very answer.
                        var result =
                            System.Threading.Tasks.Task.Run(() => Helper.CheckMarkingCodeAsync(
                                options,
                                checkRequest.MarkingCode,
                                checkRequest.SalePrice,
                                httpClient: _piotHttpClient,
                                forceOffline: forceOffline
                            )).GetAwaiter().GetResult();

                            // Emergency takes precedence over offline. IsEmergency true gives 2
                            // whatever IsOffline is; offline alone gives 1; a normal online check
                            // gives 0. The same number is cached for the sale and returned to the
                            // client.
                            int processingMode =
                                result.IsEmergency
                                    ? 2
                                    : result.IsOffline == true
                                        ? 1
                                        : 0;

                            // The status labels are refreshed through BeginInvoke, so the update
                            // is queued for the UI thread and this thread does not wait.
                            UpdatePiotMode(
                                result.IsOffline,
                                result.IsEmergency);

                        // Only allowed codes are cached, with quantity 1 and the suggested price
                        // when the service offers one, otherwise the client's sale price. Example:
                        // no suggestion and SalePrice 120 caches 120. A refusal deletes any
                        // earlier entry, so an older approval cannot be used for this sale.
                        if (result.AllowSale)
                        {
                            _checkedCache.Add(new CheckedMarkingInfo
                            {
                                MarkingCode =
                                    checkRequest.MarkingCode,

                                AllowSale = true,

                                ProcessingMode =
                                    (uint)processingMode,

                                OnlineValidationResult = 0,

                                IndustryInfo =
                                    result.IndustryInfo,

                                CheckedAmount =
                                    result.SuggestedPrice ??
                                    checkRequest.SalePrice,

                                CheckedQuantity = 1,

                                CheckedAt = DateTime.UtcNow
                            });

                            AddLogMessage(
                                "КМ сохранён в кэше проверок: "
                                + checkRequest.MarkingCode);
                        }
                        else
                        {
                            _checkedCache.Remove(
                                checkRequest.MarkingCode);
                        }

                        // The full service result is logged indented for diagnosis, while the
                        // client receives only the reduced DTO built below.
                        AddLogMessage(
                            "Результат проверки ПМСР:\r\n" +
                            JsonConvert.SerializeObject(result, Formatting.Indented));

                        AddLogMessage(
                            $"ProcessingMode: {processingMode}");

                        AddLogMessage(
                            $"EmergencyState: {result.IsEmergency}");

                        AddLogMessage(
                            $"OfflineMode: {result.IsOffline}");

                        if (!string.IsNullOrWhiteSpace(result.IndustryInfo))
                        {
                            AddLogMessage(
                                "IndustryInfo: " + result.IndustryInfo);
                        }

                        string userMessage;

                        // The user text varies by mode only for allowed sales; refusals reuse the
                        // service's own message.
                        if (result.AllowSale)
                        {
                            if (result.IsEmergency)
                            {
                                userMessage =
                                    "Система маркировки временно недоступна. Продажа разрешена в аварийном режиме.";
                            }
                            else if (result.IsOffline)
                            {
                                userMessage =
                                    "Продажа разрешена. Проверка выполнена в автономном режиме.";
                            }
                            else
                            {
                                userMessage =
                                    "Продажа разрешена.";
                            }
                        }
                        else
                        {
                            userMessage =
                                result.Message;

                            // The suggested price is formatted with two decimals in the current
                            // culture. For example, 149.5 shows as 149,50 under a Russian culture
                            // and 149.50 under the invariant one.
                            if (result.SuggestedPrice.HasValue)
                            {
                                userMessage +=
                                    Environment.NewLine +
                                    Environment.NewLine +
                                    $"Рекомендуемая цена — {result.SuggestedPrice.Value:0.00} ₽.";

                                userMessage +=
                                    Environment.NewLine +
                                    "Измените цену товара и повторите проверку.";
                            }
                        }

                        // The mode text follows the same precedence as processingMode, so
                        // EMERGENCY, OFFLINE and ONLINE correspond to 2, 1 and 0.
                        string mode;

                        if (result.IsEmergency)
                        {
                            mode = "EMERGENCY";
                        }
                        else if (result.IsOffline == true)
                        {
                            mode = "OFFLINE";
                        }
                        else
                        {
                            mode = "ONLINE";
                        }

                        // RawResult may be null. In that case mrp, smp and packageQuantity stay
                        // null and grayZone becomes false.
                        var responseDto =
                            new PiotCheckResponseDto
                            {
                                success = result.AllowSale,
                                message = result.Message,
                                userMessage = userMessage,

                                mode = mode,

                                isOffline = result.IsOffline,
                                isEmergency = result.IsEmergency,

                                markingCode =
                                    checkRequest.MarkingCode,

                                processingMode =
                                    processingMode,

                                industryInfo =
                                    result.IndustryInfo,

                                mrp =
                                    result.RawResult?.Mrp,

                                smp =
                                    result.RawResult?.Smp,

                                suggestedPrice =
                                    result.SuggestedPrice,

                                grayZone =
                                    result.RawResult?.GrayZone ?? false,

                                packageQuantity =
                                    result.RawResult?.PackageQuantity
                            };

                        var responseJson =
                            JsonConvert.SerializeObject(responseDto);

                        AddLogMessage(
                            "DTO ответа клиенту:\r\n" +
                            responseJson);

                        SendRespone(context, responseJson);

                        AddLogMessage(
                            "Результат проверки: " +
                            responseJson);
                    }
                    catch (Exception ex)
                    {
                        // A failing check leaves the cache and the status labels untouched, and
                        // the exception message goes back to the client as message.
                        AddLogMessage(
                            "Ошибка проверки КМ!",
                            true,
                            ex);

                        var errorDto =
                            new PiotCheckResponseDto
                            {
                                success = false,
                                mode = "ERROR",
                                userMessage = "Ошибка проверки кода маркировки.",
                                message = ex.Message
                            };

                        var errorJson =
                            JsonConvert.SerializeObject(errorDto);

                        SendRespone(context, errorJson);

                        AddLogMessage(errorJson);
                    }
                }

                    break;
                //Сброс аварийного режима ТС ПИоТ
                case RESET_TS_PIOT_EMERGENCY:
                    {
                        // Unlike the menu handler, this path does not reset the status labels;
                        // they change on the next marking check.
                        EmergencyState.Disable();
                        AddLogMessage("Аварийный режим ТС ПИоТ/ЕСП снят вручную.");
                        ShowNotification("Аварийный режим снят.");
                        KKMOperationResult result = new KKMOperationResult()
                        {
                            success = true,
                            operationInfo = "EmergencyMode disabled",
                            errorMessage = null
                        };
                        SendRespone(context, result.ToJSON());
                    }
                    break;
                default:
                    // Paths other than the handled constants get 404 with no body.
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    break;
            }
        }

        private string GetRequest(HttpListenerRequest request)
        {
            //Извлекаем данные из запроса
            MemoryStream buffer = new MemoryStream();
            // Reads the whole body and decodes it as UTF-8, whatever charset the request declares.
            // An empty body gives an empty string, which then fails deserialization.
            request.InputStream.CopyTo(buffer);
            return System.Text.Encoding.UTF8.GetString(buffer.ToArray());
        }

        bool ConfirmSale()
        {
            return false;
        }

        //Ответ на запрос в формате JSON
        void SendRespone(HttpListenerContext context, string text)
        {
            HttpListenerResponse response = context.Response;
            // The body is labelled text/plain even when it holds JSON.
            response.ContentType = "text/plain; charset=UTF-8";
            // The Origin is echoed back only after ProcessRequest has matched it against
            // AllowedOrigins. Requests without an Origin get no allow-origin header.
            if (context.Request.Headers["Origin"] != null)
                response.AddHeader("Access-Control-Allow-Origin", context.Request.Headers["Origin"]);
            response.AddHeader("Access-Control-Allow-Headers", "Content-Type");
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            response.ContentLength64 = buffer.Length;
            Stream output = response.OutputStream;
            output.Write(buffer, 0, buffer.Length);
            // Closing the output stream ends the response; nothing more can be written to this
            // context afterwards.
            output.Close();
        }

        //Конвертим поступивший JSON в объект для работы
        object ConvertJsonToObject(string json, Type type)
        {
            try
            {
                System.Activator.CreateInstance(type);
                object ret;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                {
                    // DataContractJsonSerializer maps JSON members onto the type's data contract.
                    // Malformed JSON or a type mismatch lands in the catch, which logs, shows a
                    // balloon and returns null, so every caller answers with a failure result.
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(type);
                    ret = deserializer.ReadObject(ms);
                    ms.Close();
                }
                return ret;
            }
            catch (Exception ex)
            {
                AddLogMessage(ex.Message, true, ex);
                ShowNotification("Ошибка при создании чека!", true);
                return null;
            }
        }

        //Печать фискального документа
        bool PrintFiscalDocument(FiscalCheck check)
        {
            try
            {
                // Checks run in this order: card terminal reachable when a card amount is due,
                // printer connected and answering, every marking code pre-checked, then operator
                // confirmation. No money is taken and nothing is printed until all of them pass.
                // Reprints skip the terminal requirement.
                bool isNeedToConnectPinpad = Boolean.Parse(this.IniFile.ReadINI("Default", "IsNeedToConnectPinpad"));

                //Проверки
                if ((fAcquiringManager == null || !isAcquiringConnected) && isNeedToConnectPinpad && (check.CardPayment > 0) && !check.IsReprint)
                {
                    AddLogMessage("Нет связи с банковским терминалом! Продажу провести невозможно!", true);
                    ShowNotification("Нет связи с банковским терминалом! Продажу провести невозможно!");
                    return false;
                }

                // isKKMConnected is tested first, so CheckConnectionToFP is not called when the
                // connection step at startup failed.
                if (!(isKKMConnected && fPrinter.CheckConnectionToFP()))
                {
                    AddLogMessage("Нет связи с ККМ! Чек распечатать невозможно!", true);
                    ShowNotification("Нет связи с ККМ! Чек распечатать невозможно!");
                    return false;
                }

                // Runs before the confirmation dialog and before the card is charged, so a sale
                // with an unchecked code never reaches the terminal.
                if (!PrepareCheckedMarkings(check))
                {
                    return false;
                }

                if (Boolean.Parse(IniFile.ReadINI("Default", "IsNeedConfirmOperation")))
                {
                    // ShowDialog runs on the UI thread through Invoke while the calling thread
                    // waits. When called from a menu handler, which is already on the UI thread,
                    // Invoke runs it directly.
                    ConfirmSale confirmSale = new ConfirmSale(check);
                    if ((DialogResult)this.Invoke(new Func<DialogResult>(confirmSale.ShowDialog)) == DialogResult.Cancel)
                    {
                        AddLogMessage("Отменено оператором!", true);
                        ShowNotification("Отменено оператором!");
                        return false;
                    }
                }

                // With sending off, the contact is cleared just before printing. The name
                // concatenation done earlier in ProcessRequest stays as it is.
                if (!Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToSendChequeToCustomer")))
                {
                    check.CustomerEmailOrPhone = String.Empty;
                }

                // The card is charged before the fiscal receipt, and the terminal's slip text is
                // printed as a non-fiscal document first.
                if (isNeedToConnectPinpad && (check.CardPayment > 0) && !check.IsReprint)
                {
                    String transInfo = null;
                    // A refusal from the terminal stops the sale before any fiscal document is
                    // printed.
                    if (!fAcquiringManager.PayWithChipCard(check.CardPayment, out transInfo))
                    {
                        AddLogMessage("Ошибка проведения оплат на банковском терминале!", true);
                        ShowNotification("Ошибка проведения оплат на банковском терминале!");
                        return false;
                    }
                    fPrinter.PrintNonFiscalDocumentBankCheck(transInfo);
                }

                fPrinter.PrintFiscalDocument(check);
                
                // An offline sale is stored only after the printer call returned without throwing.
                if (check.IsOfflineSale)
                {
                    SaveOfflineSale(check);
                }

                // Every printed marked row goes into the sold history, tagged AGENT for offline
                // sales and CRM otherwise. The row also leaves the check cache, so the same code
                // cannot pass PrepareCheckedMarkings again.
                foreach (CheckRow row in check.CheckRows)
                {
                    if (!string.IsNullOrWhiteSpace(row.MarkingCode))
                    {
                        string normalized = Helper.NormalizeMarkingCode(row.MarkingCode);

                        _soldMarkings.Add(
                            normalized,
                            check.IsOfflineSale ? "AGENT" : "CRM");

                        _checkedCache.Remove(normalized);
                        AddLogMessage("КМ сохранён в локальной истории: " + normalized);
                        AddLogMessage("КМ удалён из кэша проверок: " + normalized);
                    }
                }

                AddLogMessage("Чек распечатан!");
                ShowNotification("Чек распечатан!");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the printer or the repositories ends here. The logged text
                // becomes LastErrorDescription and so the client's errorMessage.
                AddLogMessage("Ошибка печати чека! " + ex.Message, true, ex);
                return false;
            }
        }

        private bool PrepareCheckedMarkings(FiscalCheck check)
        {
            // Reprints skip all marking checks and leave the rows exactly as they arrived.
            if (check.IsReprint)
            {
                AddLogMessage("Повтор чека. Не выполняем предварительную проверку КМ!");
                return true;
            }
        
            foreach (CheckRow row in check.CheckRows)
            {
                if (string.IsNullOrWhiteSpace(row.MarkingCode))
                    continue;
        
                string normalized =
                    Helper.NormalizeMarkingCode(row.MarkingCode);
        
                CheckedMarkingInfo cached =
                    _checkedCache.Get(normalized);
        
                // A code that was never checked, or whose entry was removed by an earlier sale or
                // refusal, stops the whole check here.
                if (cached == null)
                {
                    // LastErrorDescription is set here and then set again by AddLogMessage with
                    // the same text; the client receives it as errorMessage.
                    LastErrorDescription =
                        "Код маркировки не был предварительно проверен ККМ Агентом: "
                        + row.MarkingCode;
        
                    AddLogMessage(
                        LastErrorDescription,
                        true);
        
                    return false;
                }
        
                // The TS PIoT handler caches CheckedQuantity 1, so a marked row with Qty 2 or 0.5
                // is refused here; each marked unit must be its own row of quantity 1.
                if (cached.CheckedQuantity != (decimal)row.Qty)
                {
                    LastErrorDescription =
                        "Количество товара было изменено после проверки КМ: "
                        + row.MarkingCode;
        
                    AddLogMessage(
                        LastErrorDescription,
                        true);
        
                    return false;
                }
        
                // Rows are updated in place as they pass, so on an early return the earlier rows
                // already carry these values. The cached processing mode, validation result and
                // industry info are carried into the printed row.
                row.IsMarkingCheckedByPmsr = true;
                row.MarkingProcessingMode = cached.ProcessingMode;
                row.OnlineValidationResult = cached.OnlineValidationResult;
                row.IndustryInfo = cached.IndustryInfo;
        
            }
        
            return true;
        }

        private void SaveOfflineSale(FiscalCheck check)
        {
            // TotalAmount sums PriceWithDiscount times Qty over all rows, e.g. 90 × 1 plus 50 × 2
            // gives 190. It is not derived from the cash and card amounts. SaleDate is local time,
            // and Id is a new GUID for each sale.
            var sale = new OfflineSale
            {
                Id = Guid.NewGuid().ToString(),

                SaleDate = DateTime.Now,

                ClientName =
                    check.ClientName,

                ClientPhone =
                    check.CustomerPhone,

                CashPayment =
                    check.CashPayment,

                CardPayment =
                    check.CardPayment,

                TotalAmount =
                    check.CheckRows.Sum(x =>
                        x.PriceWithDiscount *
                        (decimal)x.Qty),

                ExportedToCrm = false
            };

            foreach (var row in check.CheckRows)
            {
                // Each row is copied with its discounted price and with the marking fields filled
                // by PrepareCheckedMarkings. The unsigned processing mode is cast to int.
                sale.Items.Add(new OfflineSaleItem
                {
                    ProductName = row.GoodsName,

                    Qty = (decimal)row.Qty,

                    Price = row.PriceWithDiscount,

                    MarkingCode = row.MarkingCode,

                    IndustryInfo =
                        row.IndustryInfo,

                    ProcessingMode =
                        (int)row.MarkingProcessingMode
                });
            }

            // Saved through the repository only after all rows have been added.
            _offlineSales.Save(sale);

            AddLogMessage(
                "Автономная продажа сохранена: " + sale.Id);
        }

        //Печать фискального документа Возврат
        bool PrintBuyReturnDocument(BuyReturn buyReturn)
        {
            try
            {
                // Unlike sales, only the isKKMConnected flag is tested here, with no live call to
                // the printer. The terminal is required when PayType is 1 and the terminal setting
                // is on.
                bool isNeedToConnectPinpad = Boolean.Parse(this.IniFile.ReadINI("Default", "IsNeedToConnectPinpad"));

                //Проверки
                if ((fAcquiringManager == null || !isAcquiringConnected) && isNeedToConnectPinpad && (buyReturn.PayType == 1))
                {
                    AddLogMessage("Нет связи с банковским терминалом! Возврат провести невозможно!", true);
                    ShowNotification("Нет связи с банковским терминалом! Возврат провести невозможно!");
                    return false;
                }
                if (!(isKKMConnected))
                {
                    AddLogMessage("Нет связи с ККМ! Чек распечатать невозможно!", true);
                    ShowNotification("Нет связи с ККМ! Чек распечатать невозможно!");
                    return false;
                }
                if (Boolean.Parse(IniFile.ReadINI("Default", "IsNeedConfirmOperation")))
                {
                    // Confirmation runs on the UI thread through Invoke, the same way as for
                    // sales.
                    ConfirmBuyReturn confirmBuyReturn = new ConfirmBuyReturn(buyReturn);
                    if ((DialogResult)this.Invoke(new Func<DialogResult>(confirmBuyReturn.ShowDialog)) == DialogResult.Cancel)
                    {
                        AddLogMessage("Отменено оператором!", true);
                        ShowNotification("Отменено оператором!");
                        return false;
                    }
                }

                if (buyReturn.PayType == 1 & isNeedToConnectPinpad)
                {
                    String transInfo = null;
                    // The refund amount is Price times Qty, e.g. 250 × 2 = 500. The terminal slip
                    // is printed before the fiscal refund.
                    if (!fAcquiringManager.BuyReturn(buyReturn.Price * (decimal)buyReturn.Qty, out transInfo))
                    {
                        AddLogMessage("Ошибка при проведении возврата на банковском терминале!", true);
                        ShowNotification("Ошибка при проведении возврата на банковском терминале!");
                        return false;
                    }
                    fPrinter.PrintNonFiscalDocumentBankCheck(transInfo);
                }
                
                // The remap happens after the terminal step, so that step sees the incoming value.
                // After the remap, 1 stays 1, 2 becomes 1 and 3 becomes 2.
                if (buyReturn.PayType == 2) //При оплате смешанным типом необходимо перезапутать, т.к. в приходящем запросе 2 - безнал
                    buyReturn.PayType = 1;
                else if (buyReturn.PayType == 3)
                    buyReturn.PayType = 2;
                // When called from ProcessRequest, the document already holds the chosen cashier,
                // so this reassigns the same values. From the menu, the form's values or the
                // defaults apply.
                if (String.IsNullOrEmpty(buyReturn.CashierName))
                {
                    FiscalPrinterManagerBase.CashierName = this.IniFile.ReadINI("Default", "CashierName");
                    FiscalPrinterManagerBase.CashierPassword = this.IniFile.ReadINI("Default", "CashierPwd");
                }
                else
                {
                    FiscalPrinterManagerBase.CashierName = buyReturn.CashierName;
                    FiscalPrinterManagerBase.CashierPassword = buyReturn.CashierPwd;
                }

                // With sending off, both contacts are cleared before the printer sees the
                // document.
                if (!Boolean.Parse(IniFile.ReadINI("Default", "IsNeedToSendChequeToCustomer")))
                {
                    buyReturn.CustomerPhone = String.Empty;
                    buyReturn.CustomerEmail = String.Empty;
                }

                // Returns are always sent as checked, with processing mode 0 and validation result
                // 0; no marking check runs for them.
                buyReturn.IsMarkingCheckedByPmsr = true;
                buyReturn.MarkingProcessingMode = 0;
                buyReturn.OnlineValidationResult = 0;

                fPrinter.Return(buyReturn);

                // Once the printer accepts the refund, the code leaves the sold history, so the TS
                // PIoT handler will allow it again. A code that was never in the history is only
                // logged.
                if (!string.IsNullOrWhiteSpace(buyReturn.MarkingCode))
                {
                    bool removed = _soldMarkings.Remove(
                        Helper.NormalizeMarkingCode(buyReturn.MarkingCode));

                    AddLogMessage(
                        removed
                        ? "КМ удалён из локальной истории после возврата: " + buyReturn.MarkingCode
                        : "КМ отсутствовал в локальной истории: " + buyReturn.MarkingCode);
                }

                AddLogMessage("Документ возврата распечатан!");
                ShowNotification("Документ возврата распечатан!");
                return true;
            }
            catch (Exception ex)
            {
                AddLogMessage("Ошибка печати документа возврата! " + ex.Message, true, ex);
                return false;
            }
        }

        //Печать фискального документа Внесения
        bool PrintInsertCashDocument(Insert insert)
        {
            try
            {
                //Проверки
                if (!(isKKMConnected))
                {
                    AddLogMessage("Нет связи с ККМ! Чек внесения распечатать невозможно!", true);
                    ShowNotification("Нет связи с ККМ! Чек внесения распечатать невозможно!");
                    return false;
                }

                if (Boolean.Parse(IniFile.ReadINI("Default", "IsNeedConfirmOperation")))
                {
                    // {0:C} formats the sum as currency in the current culture.
                    DialogResult answer = (DialogResult)this.Invoke(new Func<DialogResult>(() => MessageBox.Show(String.Format("Поступила команда на печать чека внесения на сумму: {0:C}. Продолжить?", insert.Sum), String.Empty, MessageBoxButtons.OKCancel)));
                    if (answer == DialogResult.Cancel)
                    {
                        AddLogMessage("Отменено оператором!", true);
                        ShowNotification("Отменено оператором!");
                        return false;
                    }
                }

                // This method does not choose a cashier itself. It passes the static fields as
                // last set by a request handler or ConnectToKKM.
                fPrinter.InsertCash(insert.Sum, FiscalPrinterManagerBase.CashierName, FiscalPrinterManagerBase.CashierPassword);
                AddLogMessage("Документ внесения распечатан!");
                ShowNotification("Документ внесения распечатан!");
                return true;
            }
            catch (Exception ex)
            {
                AddLogMessage("Ошибка печати чека внесения! " + ex.Message, true, ex);
                return false;
            }
        }

        //Печать фискального документа Изъятия
        bool PrintRemoveCashDocument(Remove remove)
        {
            try
            {
                //Проверки
                if (!(isKKMConnected))
                {
                    AddLogMessage("Нет связи с ККМ! Чек изъятия распечатать невозможно!", true);
                    ShowNotification("Нет связи с ККМ! Чек изъятия распечатать невозможно!");
                    return false;
                }

                if (Boolean.Parse(IniFile.ReadINI("Default", "IsNeedConfirmOperation")))
                {
                    DialogResult answer = (DialogResult)this.Invoke(new Func<DialogResult>(() => MessageBox.Show(String.Format("Поступила команда на печать чека изъятия на сумму: {0:C}. Продолжить?", remove.Sum), String.Empty, MessageBoxButtons.OKCancel)));
                    if (answer == DialogResult.Cancel)
                    {
                        AddLogMessage("Отменено оператором!", true);
                        ShowNotification("Отменено оператором!");
                        return false;
                    }
                }

                // The cashier comes from the same source as for insertion: the static fields as
                // last set.
                fPrinter.RemoveCash(remove.Sum, FiscalPrinterManagerBase.CashierName, FiscalPrinterManagerBase.CashierPassword);
                AddLogMessage("Документ изъятия распечатан!");
                ShowNotification("Документ изъятия распечатан!");
                return true;
            }
            catch (Exception ex)
            {
                AddLogMessage("Ошибка печати чека изъятия! " + ex.Message, true, ex);
                return false;
            }
        }

        //Печать Z-отчета
        bool PrintZReport(string cashierName = null, string cashierPwd = null)
        {
            try
            {
                // Unlike sales, the terminal must be reachable whenever the terminal setting is
                // on, because the bank day is closed along with the Z report.
                bool isNeedToConnectPinpad = Boolean.Parse(this.IniFile.ReadINI("Default", "IsNeedToConnectPinpad"));

                //Проверки
                if ((fAcquiringManager == null || !isAcquiringConnected) && isNeedToConnectPinpad)
                {
                    AddLogMessage("Нет связи с банковским терминалом! Закрыть банковскую смену невозможно!", true);
                    ShowNotification("Нет связи с банковским терминалом! Закрыть банковскую смену  невозможно!");
                    return false;
                }
                if (!(isKKMConnected))
                {
                    AddLogMessage("Нет связи с ККМ! Отчет распечатать невозможно!", true);
                    ShowNotification("Нет связи с ККМ! Отчет распечатать невозможно!");
                    return false;
                }

                // Closing the bank day is best effort: a terminal failure is logged but the Z
                // report still prints. The bank slip prints only when CloseDay returns true.
                if (isNeedToConnectPinpad)
                {
                    try
                    {
                        String operationInfo = null;
                        if (fAcquiringManager.CloseDay(out operationInfo))
                        {
                            fPrinter.PrintNonFiscalDocumentBankCheck(operationInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        AddLogMessage("Ошибка закрытия банковской смены! " + ex.Message, true, ex);
                    }
                }
                // HTTP requests pass a null name and password, while the menu passes the defaults
                // from settings; the manager decides what null means.
                fPrinter.PrintZReport(cashierName, cashierPwd);
                AddLogMessage("Z-отчет распечатан!");
                ShowNotification("Z-отчет распечатан!");
                return true;
            }
            catch (Exception ex)
            {
                AddLogMessage("Ошибка печати Z-отчета! " + ex.Message, true, ex);
                return false;
            }
        }

        //Печать X-отчета
        bool PrintXReport()
        {
            try
            {
                //Проверки
                if (!(this.isKKMConnected))
                {
                    AddLogMessage("Нет связи с ККМ! Отчет распечатать невозможно!", true);
                    ShowNotification("Нет связи с ККМ! Отчет распечатать невозможно!");
                    return false;
                }
                // For the URL-based printer nothing is printed and true is returned, so the caller
                // reports success.
                if (this.fPrinter is AMANFiscalPrinterManager)
                {
                    AddLogMessage("Текущий ФР - AMAN. Для просмотра X-отчета воспользуйтесь личным кабинетов на сайте AMAN");
                    return true;
                }

                // Reached only after isKKMConnected is true and the URL-based branch has not
                // returned.
                if (this.fPrinter == null)
                {
                    AddLogMessage("Нет экземпляра провайдера ККМ! Отчет распечатать невозможно!", true);
                    ShowNotification("Нет экземпляра провайдера ККМ! Отчет распечатать невозможно!");
                    return false;
                }

                // Cancelling the paper warning aborts the report. OK continues even if paper is
                // still missing.
                if (!this.ShowPaperWarn())
                    return false;
                
                this.fPrinter.PrintXReport(null, null);
                this.AddLogMessage("X-отчет распечатан!");
                this.ShowNotification("X-отчет распечатан!");
                return true;
            }
            catch (Exception ex)
            {
                AddLogMessage("Ошибка печати X-отчета! " + ex.Message, true, ex);
                return false;
            }
        }

        //Предпечатное предупреждение
        bool ShowPaperWarn()
        {
            // Returns false only when paper is missing and the operator picks Cancel. OK returns
            // true even when a second check still finds no paper; that case is logged as an error.
            if (!fPrinter.IsPaperPresent())
            {
                AddLogMessage("Необходимо заменить бумагу в фискальном регистраторе!");
                // Shown on the UI thread and waited for. From the listener thread, this blocks
                // request handling until the operator answers.
                DialogResult answer = (DialogResult)this.Invoke(new Func<DialogResult>(() => MessageBox.Show("ВНИМАНИЕ! ЗАКОНЧИЛАСЬ БУМАГА В ФИСКАЛЬНОМ РЕГИСТРАТОРЕ! ВСТАВЬТЕ БУМАГУ И НАЖНИТЕ ОК ДЛЯ ПРОДОЛЖЕНИЯ", "ПРЕДУПРЕЖДЕНИЕ", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation)));
                if (answer == DialogResult.OK)
                {
                    if (!fPrinter.IsPaperPresent())
                    {
                        AddLogMessage("Бумагу не заменили после предупреждения об ее окончании! Печать фискальных документов невозможна", true);
                    }
                    return true;
                }
                else
                {
                    if (!fPrinter.IsPaperPresent())
                    {
                        AddLogMessage("Бумагу не заменили после предупреждения об ее окончании! Печать фискальных документов невозможна", true);
                    }
                    return false;
                }
            }
            return true;
        }

        private void AddLogMessage(string message, bool error = false, Exception ex = null)
        {
            // Overwritten by every message, informational ones included, because failure responses
            // read this property as errorMessage.
            LastErrorDescription = message;
            try
            {
                // The text box and the file logger are both updated inside the queued UI callback.
                // If BeginInvoke throws, for example before the window handle exists, the message
                // is neither shown nor written to the log file.
                this.BeginInvoke(new ThreadStart(() =>
                {
                    // Each line starts with the local time formatted as HH:mm:ss.
                    String logLine = String.Format("{0:HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine);
                    // The selection is moved to the end before the color is set, so only the
                    // appended line is colored; the color is reset to black afterwards.
                    logTextBox.SelectionStart = this.logTextBox.TextLength;
                    logTextBox.SelectionLength = 0;
                    if (error)
                    {
                        logTextBox.SelectionColor = Color.Red;
                    }
                    else
                    {
                        logTextBox.SelectionColor = Color.Black;
                    }
                    logTextBox.AppendText(logLine);
                    logTextBox.SelectionColor = Color.Black;
                    logTextBox.SelectionStart = this.logTextBox.TextLength;
                    logTextBox.ScrollToCaret();

                    // An error reveals the support text, and the next informational message hides
                    // it again. ex may be null for errors logged without an exception.
                    if (error)
                    {
                        supportDescription.Visible = true;
                        KKMAgentLog.Logger.Error(ex, message);
                    }
                    else
                    {
                        supportDescription.Visible = false;
                        KKMAgentLog.Logger.Info(message);
                    }
                }));
            }
            catch (Exception){}
        }

        private void ShowNotification(String message, Boolean isError = false)
        {
            // Calls from other threads are re-queued on the UI thread and return at once; a
            // failure to queue is ignored.
            if (this.InvokeRequired)
            {
                try
                {
                    this.BeginInvoke(new Action(() => ShowNotification(message, isError)));
                }
                catch (Exception) { }
                return;
            }
            notifyIcon1.BalloonTipText = message;
            if (!isError)
            {
                notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
            }
            else
            {
                notifyIcon1.BalloonTipIcon = ToolTipIcon.Error;
            }
            // 2000 ms is the requested display time of the balloon.
            notifyIcon1.ShowBalloonTip(2000);
        }

        private void ServerForm_Deactivate(object sender, EventArgs e)
        {
            // Minimizing hides the window from the taskbar, leaving the tray icon as the way back;
            // notifyIcon1_Click restores the window.
            if (this.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                this.ShowInTaskbar = false;
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                this.WindowState = System.Windows.Forms.FormWindowState.Normal;
                this.ShowInTaskbar = true;
            }
        }

        private void settingsBtn_Click(object sender, EventArgs e)
        {
        }

        private void serverStartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.StartServerThread();
        }

        private void serverStopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult answer = MessageBox.Show("ВНИМАНИЕ! ПОСЛЕ ОСТАНОВКИ СЕРВЕРА ПЕЧАТЬ ФИСКАЛЬНЫХ ДОКУМЕНТОВ БУДЕТ ВОЗМОЖНА ТОЛЬКО ИЗ МЕНЮ ККМ АГЕНТА! ВЫ УВЕРЕНЫ?", "ПРЕДУПРЕЖДЕНИЕ", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (answer == DialogResult.Yes)
            {
                Object item = this.menuStrip1.Items["serverToolStripMenuItem"];
                (item as ToolStripMenuItem).DropDownItems["serverStartToolStripMenuItem"].Enabled = true;
                (item as ToolStripMenuItem).DropDownItems["serverStopToolStripMenuItem"].Enabled = false;
                // The flag must be set before Stop, so the GetContext exception that Stop causes
                // is logged as a normal stop rather than an error.
                isNeedStopServer = true;
                this.server.Stop();
            }
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Settings settingsForm = new Settings(IniFile);
            if (settingsForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MessageBox.Show("Для вступления в силу настроек необходимо перезапустить программу!", "Применение настроек", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void ServerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult answer = MessageBox.Show("ВНИМАНИЕ! ПОСЛЕ ЗАКРЫТИЯ ПРОГРАММЫ ПЕЧАТЬ ФИСКАЛЬНЫХ ДОКУМЕНТОВ БУДЕТ НЕВОЗМОЖНА! ВЫ УВЕРЕНЫ?", "ПРЕДУПРЕЖДЕНИЕ", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (answer == DialogResult.Yes)
            {
                // Same order as the stop menu: flag first, then Stop, so the server thread logs a
                // normal stop. Answering No cancels closing.
                isNeedStopServer = true;
                if (server != null)
                    if (server.IsListening)
                        server.Stop();
            }
            else
            {
                e.Cancel = true;
                return;
            }
        }

        private void printXReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddLogMessage("Печать X-отчета из меню агента");
            PrintXReport();
        }

        private void printZReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddLogMessage("Печать Z-отчета из меню агента");
            // Menu Z reports pass the default cashier from settings, while HTTP Z reports pass
            // none.
            PrintZReport(this.IniFile.ReadINI("Default", "CashierName"), this.IniFile.ReadINI("Default", "CashierPwd"));
        }

        private void createSaleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the startup connection flag is tested here; PrintFiscalDocument tests the live
            // connection again.
            if (!this.isKKMConnected)
            {
                MessageBox.Show("Нет связи с ККТ! Продажа невозможна! Проверьте подключение ККТ, перезапустите программу и повторите операцию", "Нет связи с ККТ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            SimpleSale simpleSale = new SimpleSale(IniFile);
            if (simpleSale.ShowDialog() == DialogResult.OK)
            {
                // The form's check goes through the same path as HTTP sales, including the
                // marking-code cache requirement. The result is only logged.
                this.PrintFiscalDocument(simpleSale.Check);
            }
        }

        private void buyReturnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BuyReturnForm buyReturnForm = new BuyReturnForm(IniFile);
            if (buyReturnForm.ShowDialog() == DialogResult.OK)
            {
                this.PrintBuyReturnDocument(buyReturnForm.BuyReturn);
            }
        }

        private void ServerForm_Load(object sender, EventArgs e)
        {
            this.Text = this.Text + " v" + Application.ProductVersion;
            // Runs before the server thread is started at the end of this handler, so no request
            // can reach the repositories first.
            AgentDatabase.Initialize();
            // The pinpad connects first, then the printer. The server starts whatever the printer
            // result, so requests still arrive and are answered with connection errors.
            isAcquiringConnected = ConnectToPinpad();
            // isKKMConnected is assigned only here, so a printer connected later is seen only
            // after a restart.
            isKKMConnected = ConnectToKKM();
            UpdateKktStatus(isKKMConnected);
            if (isKKMConnected)
            {
                AddLogMessage("Фискальный регистратор подключен!");
            }
            else if (!isKKMConnected)
            {
                AddLogMessage("Нет связи с фискальным регистратором! Печать фискальных документов невозможна!", true);
            }
            this.StartServerThread();
        }

        private void clearLogBtn_Click(object sender, EventArgs e)
        {
            this.logTextBox.Text = "";
        }

        private void insertToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InsertCashForm insertForm = new InsertCashForm(IniFile);
            if (insertForm.ShowDialog() == DialogResult.OK)
            {
                this.PrintInsertCashDocument(insertForm.Insert);
            }
        }

        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveCashForm removeForm = new RemoveCashForm(IniFile);
            if (removeForm.ShowDialog() == DialogResult.OK)
            {
                this.PrintRemoveCashDocument(removeForm.Remove);
            }
        }

        private void saveLogBtn_Click(object sender, EventArgs e)
        {
            //Папка для хранения логов
            var logsDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "BralaZa",
                "KKMAgent",
                "logs");
            // Creates the folder when missing so the shell always has something to open; with
            // UseShellExecute, the folder opens in the system file browser.
            if (!Directory.Exists(logsDir))
            {
                Directory.CreateDirectory(logsDir);
            }

            //Переходим в папку с логами
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo { FileName = logsDir, UseShellExecute = true });
        }

        private void supportDescription_TextChanged(object sender, EventArgs e)
        {

        }

        private void ServerForm_Shown(object sender, EventArgs e)
        {
            // Both checks need a printer manager, so they are skipped when ConnectToKKM created
            // none.
            if (fPrinter != null)
            {
                ShowPaperWarn();
                CheckSessionState();
            }
        }

        private void CheckSessionState()
        {
            try
            {
                // Managers that do not support the session query throw NotImplementedException,
                // which is ignored silently. Any other error is shown in a message box and logged.
                if (fPrinter.DayOpened())
                    AddLogMessage("Кассовая смена открыта");
                else
                    AddLogMessage("Кассовая смена закрыта");
            }
            catch (NotImplementedException) { }
            catch (Exception ex)
            {
                MessageBox.Show("ВНИМАНИЕ! " + ex.Message, "ПРЕДУПРЕЖДЕНИЕ", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                AddLogMessage("Ошибка проверки кассовой смены! " + ex.Message, true, ex);
            }
        }

        private void checkMarkingCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                CheckMarkingCodeForm checkMarkingCodeForm = new CheckMarkingCodeForm(IniFile);
                checkMarkingCodeForm.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors from creating or showing the form are logged instead of escaping the
                // click handler.
                AddLogMessage("Ошибка открытия формы проверки КМ! " + ex.Message, true, ex);
            }
        }

        private void productCatalogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProductCatalogForm form = new ProductCatalogForm();
            form.ShowDialog();
        }

        private void offlineSalesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new OfflineSalesForm())
            {
                form.ShowDialog();
            }
        }

        private void resetEmergencyModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Unlike the HTTP reset, this also sets the status labels back to ONLINE.
            EmergencyState.Disable();
            AddLogMessage("Аварийный режим ТС ПИоТ/ЕСП снят вручную.");
            AddLogMessage("Следующие проверки КМ будут выполняться в обычном режиме.");
            ShowNotification("Аварийный режим снят.");
            UpdatePiotMode(false, false);
        }

        private void UpdateKktStatus(bool connected)
        {
            // Re-posts itself to the UI thread when called from elsewhere. The label then shows
            // ONLINE in green or OFFLINE in red.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() =>
                {
                    UpdateKktStatus(connected);
                }));
                return;
            }
        
            kktStatusStripLabel.Text =
                connected
                    ? "ККТ: ONLINE"
                    : "ККТ: OFFLINE";
        
            kktStatusStripLabel.ForeColor =
                connected
                    ? Color.Green
                    : Color.Red;
        }

        private void UpdatePiotMode(bool isOffline, bool isEmergency)
        {
            // Emergency is tested first, so emergency and offline together show EMERGENCY in red.
            // Offline alone is orange, and neither shows green.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() =>
                {
                    UpdatePiotMode(isOffline, isEmergency);
                }));
                return;
            }
        
            if (isEmergency)
            {
                piotStatusStripLabel.Text =
                    "ПИоТ: EMERGENCY";
        
                piotStatusStripLabel.ForeColor =
                    Color.Red;
        
                modeStatusStripLabel.Text =
                    "Режим: EMERGENCY";
        
                modeStatusStripLabel.ForeColor =
                    Color.Red;
            }
            else if (isOffline)
            {
                piotStatusStripLabel.Text =
                    "ПИоТ: OFFLINE";
        
                piotStatusStripLabel.ForeColor =
                    Color.DarkOrange;
        
                modeStatusStripLabel.Text =
                    "Режим: OFFLINE";
        
                modeStatusStripLabel.ForeColor =
                    Color.DarkOrange;
            }
            else
            {
                piotStatusStripLabel.Text =
                    "ПИоТ: ONLINE";
        
                piotStatusStripLabel.ForeColor =
                    Color.Green;
        
                modeStatusStripLabel.Text =
                    "Режим: ONLINE";
        
                modeStatusStripLabel.ForeColor =
                    Color.Green;
            }
        }

        /// <summary>
        /// Disposes the designer's components container, which owns notifyIcon1, before the base
        /// form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code


        /// <summary>
        /// Designer-built layout. The five side buttons reuse the menu click handlers, and the
        /// emergency reset item, the marking check item and the mode label start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerForm));
            this.logTextBox = new System.Windows.Forms.RichTextBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.serverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serverStartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serverStopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetEmergencyModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.operationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printXReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printZReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createSaleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buyReturnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkMarkingCodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dictonariesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.productCatalogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.offlineSalesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearLogBtn = new System.Windows.Forms.Button();
            this.saveLogBtn = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.supportDescription = new System.Windows.Forms.TextBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.kktStatusStripLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.piotStatusStripLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.modeStatusStripLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.saleBtn = new System.Windows.Forms.Button();
            this.returnBtn = new System.Windows.Forms.Button();
            this.offlineSalesBtn = new System.Windows.Forms.Button();
            this.xReportBtn = new System.Windows.Forms.Button();
            this.zReportBtn = new System.Windows.Forms.Button();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logTextBox
            // 
            this.logTextBox.BackColor = System.Drawing.Color.White;
            this.logTextBox.DetectUrls = false;
            this.logTextBox.Font = new System.Drawing.Font("Consolas", 10F);
            this.logTextBox.Location = new System.Drawing.Point(24, 68);
            this.logTextBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.logTextBox.Size = new System.Drawing.Size(752, 520);
            this.logTextBox.TabIndex = 1;
            this.logTextBox.Text = "";
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipTitle = "Lanratec \"ККМ Агент\"";
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Lanratec \"ККМ Агент\"";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.serverToolStripMenuItem,
            this.operationsToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.dictonariesToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1080, 38);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // serverToolStripMenuItem
            // 
            this.serverToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.serverStartToolStripMenuItem,
            this.serverStopToolStripMenuItem,
            this.resetEmergencyModeToolStripMenuItem});
            this.serverToolStripMenuItem.Name = "serverToolStripMenuItem";
            this.serverToolStripMenuItem.Size = new System.Drawing.Size(101, 34);
            this.serverToolStripMenuItem.Text = "Сервер";
            // 
            // serverStartToolStripMenuItem
            // 
            this.serverStartToolStripMenuItem.Name = "serverStartToolStripMenuItem";
            this.serverStartToolStripMenuItem.Size = new System.Drawing.Size(373, 40);
            this.serverStartToolStripMenuItem.Text = "Старт";
            this.serverStartToolStripMenuItem.Click += new System.EventHandler(this.serverStartToolStripMenuItem_Click);
            // 
            // serverStopToolStripMenuItem
            // 
            this.serverStopToolStripMenuItem.Name = "serverStopToolStripMenuItem";
            this.serverStopToolStripMenuItem.Size = new System.Drawing.Size(373, 40);
            this.serverStopToolStripMenuItem.Text = "Остановить";
            this.serverStopToolStripMenuItem.Click += new System.EventHandler(this.serverStopToolStripMenuItem_Click);
            // 
            // resetEmergencyModeToolStripMenuItem
            // 
            this.resetEmergencyModeToolStripMenuItem.Name = "resetEmergencyModeToolStripMenuItem";
            this.resetEmergencyModeToolStripMenuItem.Size = new System.Drawing.Size(373, 40);
            this.resetEmergencyModeToolStripMenuItem.Text = "Снять аварийный режим";
            this.resetEmergencyModeToolStripMenuItem.Visible = false;
            this.resetEmergencyModeToolStripMenuItem.Click += new System.EventHandler(this.resetEmergencyModeToolStripMenuItem_Click);
            // 
            // operationsToolStripMenuItem
            // 
            this.operationsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printXReportToolStripMenuItem,
            this.printZReportToolStripMenuItem,
            this.createSaleToolStripMenuItem,
            this.buyReturnToolStripMenuItem,
            this.insertToolStripMenuItem,
            this.removeToolStripMenuItem,
            this.checkMarkingCodeToolStripMenuItem});
            this.operationsToolStripMenuItem.Name = "operationsToolStripMenuItem";
            this.operationsToolStripMenuItem.Size = new System.Drawing.Size(130, 34);
            this.operationsToolStripMenuItem.Text = "Операции";
            // 
            // printXReportToolStripMenuItem
            // 
            this.printXReportToolStripMenuItem.Name = "printXReportToolStripMenuItem";
            this.printXReportToolStripMenuItem.Size = new System.Drawing.Size(315, 40);
            this.printXReportToolStripMenuItem.Text = "Печать X-отчета";
            this.printXReportToolStripMenuItem.Click += new System.EventHandler(this.printXReportToolStripMenuItem_Click);
            // 
            // printZReportToolStripMenuItem
            // 
            this.printZReportToolStripMenuItem.Name = "printZReportToolStripMenuItem";
            this.printZReportToolStripMenuItem.Size = new System.Drawing.Size(315, 40);
            this.printZReportToolStripMenuItem.Text = "Печать Z-отчета";
            this.printZReportToolStripMenuItem.Click += new System.EventHandler(this.printZReportToolStripMenuItem_Click);
            // 
            // createSaleToolStripMenuItem
            // 
            this.createSaleToolStripMenuItem.Name = "createSaleToolStripMenuItem";
            this.createSaleToolStripMenuItem.Size = new System.Drawing.Size(315, 40);
            this.createSaleToolStripMenuItem.Text = "Продажа";
            this.createSaleToolStripMenuItem.Click += new System.EventHandler(this.createSaleToolStripMenuItem_Click);
            // 
            // buyReturnToolStripMenuItem
            // 
            this.buyReturnToolStripMenuItem.Name = "buyReturnToolStripMenuItem";
            this.buyReturnToolStripMenuItem.Size = new System.Drawing.Size(315, 40);
            this.buyReturnToolStripMenuItem.Text = "Возврат";
            this.buyReturnToolStripMenuItem.Click += new System.EventHandler(this.buyReturnToolStripMenuItem_Click);
            // 
            // insertToolStripMenuItem
            // 
            this.insertToolStripMenuItem.Name = "insertToolStripMenuItem";
            this.insertToolStripMenuItem.Size = new System.Drawing.Size(315, 40);
            this.insertToolStripMenuItem.Text = "Внесение";
            this.insertToolStripMenuItem.Click += new System.EventHandler(this.insertToolStripMenuItem_Click);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new System.Drawing.Size(315, 40);
            this.removeToolStripMenuItem.Text = "Изъятие";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // checkMarkingCodeToolStripMenuItem
            // 
            this.checkMarkingCodeToolStripMenuItem.Name = "checkMarkingCodeToolStripMenuItem";
            this.checkMarkingCodeToolStripMenuItem.Size = new System.Drawing.Size(315, 40);
            this.checkMarkingCodeToolStripMenuItem.Text = "Проверка КМ";
            this.checkMarkingCodeToolStripMenuItem.Visible = false;
            this.checkMarkingCodeToolStripMenuItem.Click += new System.EventHandler(this.checkMarkingCodeToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(134, 34);
            this.settingsToolStripMenuItem.Text = "Настройки";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // dictonariesToolStripMenuItem
            // 
            this.dictonariesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.productCatalogToolStripMenuItem,
            this.offlineSalesToolStripMenuItem});
            this.dictonariesToolStripMenuItem.Name = "dictonariesToolStripMenuItem";
            this.dictonariesToolStripMenuItem.Size = new System.Drawing.Size(160, 34);
            this.dictonariesToolStripMenuItem.Text = "Справочники";
            // 
            // productCatalogToolStripMenuItem
            // 
            this.productCatalogToolStripMenuItem.Name = "productCatalogToolStripMenuItem";
            this.productCatalogToolStripMenuItem.Size = new System.Drawing.Size(346, 40);
            this.productCatalogToolStripMenuItem.Text = "Товары";
            this.productCatalogToolStripMenuItem.Click += new System.EventHandler(this.productCatalogToolStripMenuItem_Click);
            // 
            // offlineSalesToolStripMenuItem
            // 
            this.offlineSalesToolStripMenuItem.Name = "offlineSalesToolStripMenuItem";
            this.offlineSalesToolStripMenuItem.Size = new System.Drawing.Size(346, 40);
            this.offlineSalesToolStripMenuItem.Text = "Автономные продажи";
            this.offlineSalesToolStripMenuItem.Click += new System.EventHandler(this.offlineSalesToolStripMenuItem_Click);
            // 
            // clearLogBtn
            // 
            this.clearLogBtn.Location = new System.Drawing.Point(807, 604);
            this.clearLogBtn.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.clearLogBtn.Name = "clearLogBtn";
            this.clearLogBtn.Size = new System.Drawing.Size(264, 68);
            this.clearLogBtn.TabIndex = 4;
            this.clearLogBtn.Text = "Очистить журнал";
            this.clearLogBtn.UseVisualStyleBackColor = true;
            this.clearLogBtn.Click += new System.EventHandler(this.clearLogBtn_Click);
            // 
            // saveLogBtn
            // 
            this.saveLogBtn.Location = new System.Drawing.Point(807, 684);
            this.saveLogBtn.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.saveLogBtn.Name = "saveLogBtn";
            this.saveLogBtn.Size = new System.Drawing.Size(264, 72);
            this.saveLogBtn.TabIndex = 5;
            this.saveLogBtn.Text = "Сохраненные журналы";
            this.saveLogBtn.UseVisualStyleBackColor = true;
            this.saveLogBtn.Click += new System.EventHandler(this.saveLogBtn_Click);
            // 
            // supportDescription
            // 
            this.supportDescription.Location = new System.Drawing.Point(24, 604);
            this.supportDescription.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.supportDescription.Multiline = true;
            this.supportDescription.Name = "supportDescription";
            this.supportDescription.ReadOnly = true;
            this.supportDescription.Size = new System.Drawing.Size(752, 148);
            this.supportDescription.TabIndex = 6;
            this.supportDescription.Text = resources.GetString("supportDescription.Text");
            this.supportDescription.TextChanged += new System.EventHandler(this.supportDescription_TextChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.kktStatusStripLabel,
            this.piotStatusStripLabel,
            this.modeStatusStripLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 767);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(2, 0, 26, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1080, 39);
            this.statusStrip1.TabIndex = 7;
            // 
            // kktStatusStripLabel
            // 
            this.kktStatusStripLabel.Name = "kktStatusStripLabel";
            this.kktStatusStripLabel.Size = new System.Drawing.Size(83, 30);
            this.kktStatusStripLabel.Text = "ККТ: ---";
            // 
            // piotStatusStripLabel
            // 
            this.piotStatusStripLabel.Name = "piotStatusStripLabel";
            this.piotStatusStripLabel.Size = new System.Drawing.Size(102, 30);
            this.piotStatusStripLabel.Text = "ПИоТ: ---";
            // 
            // modeStatusStripLabel
            // 
            this.modeStatusStripLabel.Name = "modeStatusStripLabel";
            this.modeStatusStripLabel.Size = new System.Drawing.Size(114, 30);
            this.modeStatusStripLabel.Text = "Режим: ---";
            this.modeStatusStripLabel.Visible = false;
            // 
            // saleBtn
            // 
            this.saleBtn.Location = new System.Drawing.Point(807, 68);
            this.saleBtn.Name = "saleBtn";
            this.saleBtn.Size = new System.Drawing.Size(251, 48);
            this.saleBtn.TabIndex = 0;
            this.saleBtn.Text = "Продажа";
            this.saleBtn.Click += new System.EventHandler(this.createSaleToolStripMenuItem_Click);
            // 
            // returnBtn
            // 
            this.returnBtn.Location = new System.Drawing.Point(807, 126);
            this.returnBtn.Name = "returnBtn";
            this.returnBtn.Size = new System.Drawing.Size(251, 48);
            this.returnBtn.TabIndex = 1;
            this.returnBtn.Text = "Возврат";
            this.returnBtn.Click += new System.EventHandler(this.buyReturnToolStripMenuItem_Click);
            // 
            // offlineSalesBtn
            // 
            this.offlineSalesBtn.Location = new System.Drawing.Point(807, 183);
            this.offlineSalesBtn.Name = "offlineSalesBtn";
            this.offlineSalesBtn.Size = new System.Drawing.Size(251, 48);
            this.offlineSalesBtn.TabIndex = 2;
            this.offlineSalesBtn.Text = "Автономные продажи";
            this.offlineSalesBtn.Click += new System.EventHandler(this.offlineSalesToolStripMenuItem_Click);
            // 
            // xReportBtn
            // 
            this.xReportBtn.Location = new System.Drawing.Point(807, 241);
            this.xReportBtn.Name = "xReportBtn";
            this.xReportBtn.Size = new System.Drawing.Size(251, 48);
            this.xReportBtn.TabIndex = 3;
            this.xReportBtn.Text = "Печатать X-отчет";
            this.xReportBtn.Click += new System.EventHandler(this.printXReportToolStripMenuItem_Click);
            // 
            // zReportBtn
            // 
            this.zReportBtn.Location = new System.Drawing.Point(807, 299);
            this.zReportBtn.Name = "zReportBtn";
            this.zReportBtn.Size = new System.Drawing.Size(251, 48);
            this.zReportBtn.TabIndex = 4;
            this.zReportBtn.Text = "Печатать Z-отчет";
            this.zReportBtn.Click += new System.EventHandler(this.printZReportToolStripMenuItem_Click);
            // 
            // ServerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1080, 806);
            this.Controls.Add(this.saleBtn);
            this.Controls.Add(this.returnBtn);
            this.Controls.Add(this.offlineSalesBtn);
            this.Controls.Add(this.xReportBtn);
            this.Controls.Add(this.zReportBtn);
            this.Controls.Add(this.supportDescription);
            this.Controls.Add(this.saveLogBtn);
            this.Controls.Add(this.clearLogBtn);
            this.Controls.Add(this.logTextBox);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.MaximizeBox = false;
            this.Name = "ServerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Lanratec \"ККМ Агент\"";
            this.Deactivate += new System.EventHandler(this.ServerForm_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServerForm_FormClosing);
            this.Load += new System.EventHandler(this.ServerForm_Load);
            this.Shown += new System.EventHandler(this.ServerForm_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Container passed to notifyIcon1, so Dispose releases the tray icon together with the
        /// form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private RichTextBox logTextBox;
        private NotifyIcon notifyIcon1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem operationsToolStripMenuItem;
        private ToolStripMenuItem printXReportToolStripMenuItem;
        private ToolStripMenuItem printZReportToolStripMenuItem;
        private ToolStripMenuItem createSaleToolStripMenuItem;
        private ToolStripMenuItem buyReturnToolStripMenuItem;
        private ToolStripMenuItem serverToolStripMenuItem;
        private ToolStripMenuItem serverStartToolStripMenuItem;
        private ToolStripMenuItem serverStopToolStripMenuItem;
        private Button clearLogBtn;
        private ToolStripMenuItem insertToolStripMenuItem;
        private ToolStripMenuItem removeToolStripMenuItem;
        private Button saveLogBtn;
        private SaveFileDialog saveFileDialog1;
        private TextBox supportDescription;
        private ToolStripMenuItem checkMarkingCodeToolStripMenuItem;
        private ToolStripMenuItem dictonariesToolStripMenuItem;
        private ToolStripMenuItem productCatalogToolStripMenuItem;
        private ToolStripMenuItem resetEmergencyModeToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel kktStatusStripLabel;
        private ToolStripStatusLabel piotStatusStripLabel;
        private ToolStripStatusLabel modeStatusStripLabel;
        private ToolStripMenuItem offlineSalesToolStripMenuItem;
        private Button saleBtn;
        private Button returnBtn;
        private Button offlineSalesBtn;
        private Button xReportBtn;
        private Button zReportBtn;
    }
}
