/*
 * Drives a fiscal register through P/Invoke calls into Azimuth.dll, turning the base class's
 * receipt, report, cash and setup operations into sequences of native calls. Every native result
 * goes to CheckError, which stores it in ResultCode, sets ErrorString from a code table and raises
 * Error. Each public method reads ResultCode right after the call to decide whether to go on,
 * cancel the receipt and throw, or only log. The constructor connects on a separate STA thread and
 * waits for it, so a new instance is either connected or has thrown. Setup methods skip the device
 * while DayOpened reports an open shift. Sums go to the Plus functions as integers times 100 and
 * quantities times 1000.
 */
using BralaZa.LandeNor.Hardware.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    /// <summary>
    /// Драйвер ФР АЗИМУТ.
    /// </summary>
    public class AzimuthFiscalPrinterManager : FiscalPrinterManagerBase
    {
        /// <summary>
        /// Set to true by ConnectToDevice once OpenDLL returns 0; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool fDeviceEnabled;
        /// <summary>
        /// Text for the last code that CheckError handled, taken from its switch table or the
        /// default text for unlisted codes.
        /// </summary>
        private string fErrorString;
        /// <summary>
        /// Last native result code stored by CheckError; callers read it right after each
        /// CheckError call, so it only reflects the most recent call.
        /// </summary>
        private int fResultCode;
        /// <summary>
        /// Starts false, so GetDeviceList returns an empty list until PortAccess is set to true.
        /// </summary>
        private bool fPortAccess;

        /// <summary>
        /// Инициализация драйвера ФР Азимут
        /// </summary>
        /// <param name="OpName">Имя кассира</param>
        /// <param name="Psw">Пароль</param>
        /// <param name="DevName">Порт подключения</param>
        /// <param name="FlagOem">Флаг OEM-кодировки</param>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int OpenDLL([MarshalAs(UnmanagedType.LPStr)] string OpName, [MarshalAs(UnmanagedType.LPStr)] string Psw, [MarshalAs(UnmanagedType.LPStr)] string DevName, int FlagOem); 

        /// <summary>
        /// Выключение драйвера ФР Азимут
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int CloseDLL(); 

        /// <summary>
        /// Печать Z-отчета
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ShiftClose();  

        /// <summary>
        /// Печать X-отчета (Сменного отчета без гашения)
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int XReport();  

        /// <summary>
        /// AddDept and CloseDept are used by SetDepartaments, and SetDept applies the added
        /// sections. Each section is added with AddDept, SetDept applies them, and CloseDept is
        /// called when any of those steps returns a nonzero code.
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int AddDept(int DepNum, [MarshalAs(UnmanagedType.LPStr)] string OpName);  
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int SetDept();  
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int GetDept();  
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int CloseDept();  



        /// <summary>
        /// SetArts uses AddArt to add each entry, SetArt to apply them to a section number, and
        /// CloseArt after a nonzero result.
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int AddArt(int ArtNum, int ArtFlag, [MarshalAs(UnmanagedType.LPStr)] string OpName);
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int SetArt(int DepNum);
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int GetArt(int DepNum);
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int CloseArt();


        /// <summary>
        /// Four header lines; SetCheckHeader uses this form when printBorder is true.
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int SetHeader([MarshalAs(UnmanagedType.LPStr)]string H1, [MarshalAs(UnmanagedType.LPStr)]string H2, [MarshalAs(UnmanagedType.LPStr)]string H3, [MarshalAs(UnmanagedType.LPStr)]string H4);

        /// <summary>
        /// Six header lines; SetCheckHeader uses this form when printBorder is false.
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int SetHeaderNew
        ([MarshalAs(UnmanagedType.LPStr)] string H1, [MarshalAs(UnmanagedType.LPStr)] string H2, [MarshalAs(UnmanagedType.LPStr)] string H3, [MarshalAs(UnmanagedType.LPStr)] string H4,
        [MarshalAs(UnmanagedType.LPStr)] string H5, [MarshalAs(UnmanagedType.LPStr)] string H6);

        /// <summary>
        /// Установка строк подвала чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int SetTail([MarshalAs(UnmanagedType.LPStr)] string H1, [MarshalAs(UnmanagedType.LPStr)] string H2, [MarshalAs(UnmanagedType.LPStr)] string H3, [MarshalAs(UnmanagedType.LPStr)] string H4); 


        /// <summary>
        /// Внесение денег
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ToCashEx([MarshalAs(UnmanagedType.LPStr)] string Summ, [MarshalAs(UnmanagedType.LPStr)] string FreeField);

        /// <summary>
        /// Внесение денег
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ToCashPlus(int Summ, [MarshalAs(UnmanagedType.LPStr)] string FreeField);

        /// <summary>
        /// Выплата денег
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int FromCashEx([MarshalAs(UnmanagedType.LPStr)] string Summ, [MarshalAs(UnmanagedType.LPStr)] string FreeField);

        /// <summary>
        /// Выплата денег
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int FromCashPlus(int Summ, [MarshalAs(UnmanagedType.LPStr)] string FreeField);


        /// <summary>
        /// Открыть документ
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int StartReceipt(byte DocType, byte Copies, [MarshalAs(UnmanagedType.LPStr)] string TableNo, [MarshalAs(UnmanagedType.LPStr)] string PlaceNo, [MarshalAs(UnmanagedType.LPStr)] string AccountNo);

        /// <summary>
        /// Печать строки чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ItemReceiptExx([MarshalAs(UnmanagedType.LPStr)] string WareName, [MarshalAs(UnmanagedType.LPStr)] string WareCode,
            [MarshalAs(UnmanagedType.LPStr)] string Measure, [MarshalAs(UnmanagedType.LPStr)] string SecID, [MarshalAs(UnmanagedType.LPStr)] string FreeField, [MarshalAs(UnmanagedType.LPStr)] string Price, [MarshalAs(UnmanagedType.LPStr)] string Count, byte WareType);

        /// <summary>
        /// Печать строки чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ItemReceiptPlus([MarshalAs(UnmanagedType.LPStr)] string WareName, [MarshalAs(UnmanagedType.LPStr)] string WareCode,
            [MarshalAs(UnmanagedType.LPStr)] string Measure, [MarshalAs(UnmanagedType.LPStr)] string SecID, [MarshalAs(UnmanagedType.LPStr)] string FreeField, int Price, int Count, byte WareType);

        /// <summary>
        /// Печать строки чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ItemDepReceiptEx(byte SecID, byte WareName, 
            [MarshalAs(UnmanagedType.LPStr)] string Price, int Count, 
            [MarshalAs(UnmanagedType.LPStr)] string Measure, [MarshalAs(UnmanagedType.LPStr)] string WareCode, [MarshalAs(UnmanagedType.LPStr)] string FreeField);

        /// <summary>
        /// Печать строки чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ItemDepReceiptPlus(byte SecID, byte WareName,
            int Price, int Count,
            [MarshalAs(UnmanagedType.LPStr)] string Measure, [MarshalAs(UnmanagedType.LPStr)] string WareCode, [MarshalAs(UnmanagedType.LPStr)] string FreeField);

        /// <summary>
        /// Подытог чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int TotalReceipt();

        /// <summary>
        /// Печать оплаты чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int TenderReceiptEx(byte PayType, [MarshalAs(UnmanagedType.LPStr)] string TenderSumm,
            [MarshalAs(UnmanagedType.LPStr)] string CardName, [MarshalAs(UnmanagedType.LPStr)]string FreeField);


        /// <summary>
        /// Печать оплаты чека
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int TenderReceiptPlus(byte PayType, int TenderSumm, [MarshalAs(UnmanagedType.LPStr)] string CardName, [MarshalAs(UnmanagedType.LPStr)] string FreeField);


        /// <summary>
        /// Комиссия (Скидка/наценка в чеке)
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ComissionReceiptExx(byte OType, [MarshalAs(UnmanagedType.LPStr)]string Percent, [MarshalAs(UnmanagedType.LPStr)]string Summ, [MarshalAs(UnmanagedType.LPStr)]string FreeField);

        /// <summary>
        /// Комиссия (Скидка/наценка в чеке)
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ComissionReceiptPlus(byte OType, int Percent, int Summ, [MarshalAs(UnmanagedType.LPStr)] string FreeField);

        /// <summary>
        /// Закрыть чек
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int CloseReceipt();

        /// <summary>
        /// Отменить чек
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int CancelReceipt();

        /// <summary>
        /// Открытие нефискального документа
        /// </summary>
        [DllImport("Azimuth.dll")]
        private static extern int OpenFDoc();

        /// <summary>
        /// Печать строки нефискального документа
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int PrintOEMCRLFDoc([MarshalAs(UnmanagedType.LPStr)] string Information, int Len);

        /// <summary>
        /// Закрытие нефискального документа
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int CloseFDoc();

        /// <summary>
        /// Отрезать чек
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int FreeDocCutPlus(byte count);

        /// <summary>
        /// Напечатать штрих код в нефискальном документе
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int PrintBarcodeFDoc(byte type, byte width, byte height, byte fontSize, byte mode, byte len, [MarshalAs(UnmanagedType.LPStr)] string bareCode);

        /// <summary>
        /// Начать сессию (требуется для многих операций)
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int StartSeans();

        /// <summary>
        /// Получить значение поля по номеру
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int GetFldWord(byte Num);

        /// <summary>
        /// Запрос даты из ФР
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int GetDate();

        /// <summary>
        /// Установка имени кассира
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ChangeOpName([MarshalAs(UnmanagedType.LPStr)] string OpName);

        /// <summary>
        /// Отправка произвольной команды в фискальник
        /// </summary>
        [DllImport("Azimuth.dll", CharSet = CharSet.Auto)]
        public static extern int ReadComm([MarshalAs(UnmanagedType.LPStr)] string Req, int Count);

        /// <summary>
        /// CheckError raises this after every code it handles, including 0, so subscribers also get
        /// an event with the "no errors" text on success.
        /// </summary>
        public event ErrorHandler Error;

        /// <summary>
        /// Конструктор обработчика
        /// </summary>
        /// <param name="portName">Порт подключения </param>
        /// <param name="cashierName">Имя администратора устройства</param>
        public AzimuthFiscalPrinterManager(string portName, string cashierName)
        {
            // Captured by the worker lambda; a non-null value after WaitOne means the connection
            // failed.
            Exception _connectToDEviceEx = null;
            HardwareLog.Logger.Info("Фискальник Азимут. Конструктор");

            // Both the success path and the catch block set this event, so WaitOne below returns
            // whichever way ConnectToDevice ends.
            ManualResetEvent evt = new ManualResetEvent(false);
            Thread th = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // The password argument is empty here and index is 0; ConnectToDevice does
                        // not pass the empty password to OpenDLL, it sends its own fixed string
                        // instead.
                        ConnectToDevice(cashierName, "", portName, 0);
                        evt.Set();
                    }
                    catch (Exception ex)
                    {
                        HardwareLog.Logger.Error("Ошибка подключения к ФР Азимут! Ошибка: {0}", ex.Message);
                        // The caught exception is stored before the constructor is released, so
                        // it can rethrow it on the calling thread.
                        _connectToDEviceEx = ex;
                        evt.Set();
                    }
                }));

            // The worker is created as a single-threaded apartment thread before Start, since the
            // apartment state can only be set before the thread starts.
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
            // WaitOne has no timeout, so the constructor does not return until the worker signals.
            evt.WaitOne();

            // Failures are rethrown on the calling thread, so the caller sees the exception from
            // the constructor rather than from the worker.
            if (_connectToDEviceEx != null)
            {
                th.Abort();

                // A missing Azimuth.dll is reported as an ArgumentException telling the user to
                // install the driver; any other exception is rethrown as is.
                if (_connectToDEviceEx is System.DllNotFoundException)
                {
                    throw new ArgumentException("Не установлен драйвер Азимут! Вам необходимо скачать данный драйвер с официального сайта СКБ ВТ «Искра» и установить его.");
                }
                else
                {
                    throw _connectToDEviceEx;
                }
            }
        }


        /// <summary>
        /// Соединиться с устройством
        /// </summary>
        public override void ConnectToDevice(string cashier, string password, string portName, int index)
        {
            // The catch below rethrows whatever is thrown inside, including the ArgumentException
            // built for a nonzero OpenDLL code.
            try
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Соединение с устройством");
                HardwareLog.Logger.Info("Фискальник Азимут. Предварительно закрываем библиотеку");
                // CloseDLL runs before every open and its return code is not checked, so a failure
                // here does not stop the connection attempt.
                CloseDLL();
                HardwareLog.Logger.Info("Фискальник Азимут. Библиотека закрыта.");

                HardwareLog.Logger.Info("Фискальник Азимут. Подключаем библиотеку. Порт: " + portName);
                // Opens the library with the cashier name, a fixed password string, the port name
                // and 0 for the OEM flag; CheckError stores the result in ResultCode.
                CheckError(OpenDLL(cashier, "AERF", portName, 0));
                // A nonzero OpenDLL code is logged and thrown, so the constructor fails with it.
                if (ResultCode == 0)
                {
                    // Only a zero code marks the device as enabled.
                    DeviceEnabled = true;
                    HardwareLog.Logger.Info("Фискальник Азимут. Библиотека открыта.");
                }
                else
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Ошибка подключения библиотеки! Код ошибки: " + ResultCode.ToString());
                    throw new ArgumentException("Фискальник Азимут. Ошибка подключения библиотеки! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Проверка подключения к ФР
        /// </summary>
        public override bool CheckConnectionToFP()
        {
            // Returns true without asking the device.
            return true;
        }

        /// <summary>
        /// Закрытие смены
        /// </summary>
        /// <param name="cashierName">Имя кассира устройства</param>
        /// <param name="cashierPwd">Пароль кассира устройства</param>
        public override void PrintZReport(string cashierName = null, string cashierPwd = null)
        {
            // Errors in this method are only logged, never thrown, so callers must check
            // ResultCode or the Error event to learn that the shift was not closed.
            HardwareLog.Logger.Info("Фискальник Азимут. Печать Z-отчета.");
            // A code left by an earlier call must not stop the shift close.
            ResultCode = 0;

            //Если после открытия порта сессия закрыта, то запускаем ее
            if (!DayOpened())
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Сессия закрыта. Открываем.");
                // CheckError handles the StartSeans result, so its code is in ResultCode for the
                // check that follows.
                CheckError(StartSeans());
                HardwareLog.Logger.Info("Фискальник Азимут. Сессия открыта.");
            }

            // When the day is already open, StartSeans is skipped and the code is still 0 here.
            if (ResultCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Ошибка открытия сессии! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
            }
            else
            {

                HardwareLog.Logger.Info("Фискальник Азимут. Сессия открыта.");

                HardwareLog.Logger.Info("Фискальник Азимут. Закрываем смену");
                // ShiftClose runs only when ResultCode is 0 at this point, that is, when the day
                // was open or StartSeans succeeded.
                CheckError(ShiftClose());
                if (ResultCode != 0)
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Ошибка при закрытии смены! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                }
                else
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Смена закрыта.");
                }
            }
        }


        /// <summary>
        /// Распечатать X-отчет
        /// </summary>
        /// <param name="cashierName">Имя кассира устройства</param>
        /// <param name="cashierPwd">Пароль кассира устройства</param>
        public override void PrintXReport(string cashierName = null, string cashierPwd = null)
        {
            HardwareLog.Logger.Info("Фискальник Азимут. Печать Х-отчета");
            // As with the Z-report, a failure is only logged; ResultCode and ErrorString keep the
            // XReport code for the caller.
            CheckError(XReport());

            if (ResultCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Ошибка печати Х-отчета! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
            }
            else
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Х-отчет распечатан.");
            }
        }

        /// <summary>
        /// Описание последней ошибки
        /// </summary>
        private string GetErrorDesc()
        {
            // Formats the code in decimal, e.g. ResultCode 0x000D gives "КОД: 13 При данном
            // состоянии документа, эта команда не допустима!"; code 0 gives an empty string.
            if (ResultCode != 0)
                return string.Format("КОД: {0} {1}", ResultCode, ErrorString);
            return string.Empty;
        }

        /// <summary>
        /// Напечатать фискальный чек
        /// </summary>
        /// <param name="check">Объект чека - данные</param>
        public override void PrintFiscalDocument(FiscalCheck check)
        {
            // The order of calls is an optional barcode in a separate non-fiscal document, then
            // StartReceipt, one item call per row with an optional discount, TotalReceipt,
            // TenderReceiptPlus and CloseReceipt. Every error after StartReceipt cancels the
            // receipt and throws.
            HardwareLog.Logger.Info("Фискальник Азимут. Печать чека.");

            // A BarCode of 0 skips the barcode document entirely.
            if (check.BarCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Печать штрих-кода.");
                string barStr = string.Empty;
                if (check.IsLegosCodeFormat)
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Печать штрих-кода в формате Легос.");
                    // E.g. BarCode 123 gives "A00123000A", 10 characters long.
                    barStr = string.Format("A00{0}000A", check.BarCode);
                    HardwareLog.Logger.Info("Фискальник Азимут. Штрих-код: " + barStr);
                }
                else
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Печать штрих-кода в обычном формате.");
                    barStr = string.Format("{0}", check.BarCode);
                    // E.g. BarCode 123 gives "0000123", 7 characters long.
                    barStr = "0000" + barStr;
                }

                // In this barcode block each error is logged and followed by CancelDocument, but
                // nothing is thrown, so the method goes on to the next step and to the receipt.
                CheckError(OpenFDoc());
                if (ResultCode != 0)
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Ошибка при открытии документа! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                    // CancelDocument passes CancelReceipt's result through CheckError, so
                    // ResultCode afterwards holds the cancel result rather than the OpenFDoc code.
                    CancelDocument();

                }
                // The length argument is the length of barStr, so the whole code is printed.
                CheckError(PrintBarcodeFDoc(0x45, 2, 150, 1, 2, (byte)barStr.Length, barStr));
                if (ResultCode != 0)
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Ошибка при печати штрих-кода! Штрих-код: " + barStr + " Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                    CancelDocument();
                }
                // CloseFDoc runs even if printing the barcode failed; its own code replaces the
                // earlier one in ResultCode.
                CheckError(CloseFDoc());
                if (ResultCode != 0)
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Ошибка при закрытии документа! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                    CancelDocument();
                }
                HardwareLog.Logger.Info("Фискальник Азимут. Печать штрих-кода завершена");
            }

            HardwareLog.Logger.Info("Фискальник Азимут. Открываем фискальный документ.");

            // Opens the fiscal receipt with DocType 0, Copies 1 and empty table, place and account
            // strings.
            CheckError(StartReceipt(0x00, 0x01, "", "", ""));
            if (ResultCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Ошибка при открытии фискального документа! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                // CancelReceipt is called directly, not through CheckError, so ResultCode and
                // ErrorString still hold the StartReceipt code used in the exception text.
                CancelReceipt();
                throw new ArgumentException(string.Format("Фискальник Азимут. Ошибка при открытии фискального документа! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString));
            }

            HardwareLog.Logger.Info("Фискальник Азимут. Печать строк продажи.");
            // An empty CheckRows list goes straight to TotalReceipt with no item lines.
            foreach (CheckRow item in check.CheckRows)
            {
                // IsDevideBySections picks the call: ItemReceiptPlus without a section, or
                // ItemDepReceiptPlus with the row's section number.
                if (!check.IsDevideBySections)
                {
                    // Price goes in hundredths and quantity in thousandths, e.g. Price 12.34 and
                    // Qty 1.5 give 1234 and 1500. Convert.ToInt32 rounds half to even and throws
                    // OverflowException past the int range.
                    CheckError(ItemReceiptPlus(item.GoodsName, "", item.CountUnit, "", item.FreeField, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000), 1));
                    if (ResultCode != 0)
                    {
                        HardwareLog.Logger.Info("Фискальник Азимут. Ошибка печати строки продажи! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString + " Строка продажи: " + string.Format("item.GoodsName {0}, \"\", item.CountUnit {1}, \"\", \"\", item.Price{2}, {3}, 1",
                                                                                                item.GoodsName, item.CountUnit, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000)));
                        HardwareLog.Logger.Info("Фискальник Азимут. Отмена чека.");
                        CancelReceipt();
                        throw new ArgumentException("Фискальник Азимут. Ошибка печати строки продажи! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString + " Строка продажи: " + string.Format("item.GoodsName {0}, \"\", item.CountUnit {1}, \"\", \"\", item.Price{2}, {3}, 1",
                                                                                                item.GoodsName, item.CountUnit, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000)));

                    }
                }
                else
                {
                    // Convert.ToByte throws OverflowException for a Departament outside 0–255,
                    // before any device call is made for this row.
                    CheckError(ItemDepReceiptPlus(Convert.ToByte(item.Departament), 0, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000), item.CountUnit, item.GoodsName, item.FreeField));
                    if (ResultCode != 0)
                    {
                        HardwareLog.Logger.Info("Фискальник Азимут. Ошибка печати строки продажи! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString + " Строка продажи: " + string.Format("item.GoodsName {0}, \"\", item.CountUnit {1}, \"\", \"\", item.Price{2}, {3}, 1",
                                                                                               item.GoodsName, item.CountUnit, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000)));
                        HardwareLog.Logger.Info("Фискальник Азимут. Отмена чека.");
                        CancelReceipt();
                        throw new ArgumentException("Фискальник Азимут. Ошибка печати строки продажи! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString + " Строка продажи: " + string.Format("item.GoodsName {0}, \"\", item.CountUnit {1}, \"\", \"\", item.Price{2}, {3}, 1",
                                                                                               item.GoodsName, item.CountUnit, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000)));

                    }
                }

                // A discount line is printed right after its row, and only for a DiscountValue
                // above zero.
                if (item.DiscountValue > 0)
                {
                    HardwareLog.Logger.Info("Фискальник Азимут. Печать скидки");
                    // Type 0 sends DiscountValue as a sum in hundredths with percent 0, e.g. 15.5
                    // gives 1550.
                    if (item.DiscountType == 0)
                    {
                        CheckError(ComissionReceiptPlus(0x01, 0, Convert.ToInt32(item.DiscountValue * 100), item.DiscountName));
                    }
                    // If the type is not 0, no call was made here and ResultCode still holds the
                    // row's 0, so this check passes.
                    if (ResultCode != 0)
                    {
                        CancelReceipt();
                        throw new ArgumentException(string.Format("Чек отменен. Ошибка фискального регистратора ComissionReceiptPlus Сумма {0}", GetErrorDesc()), string.Format("1, 0, item.DiscountSumm {0}", Convert.ToInt32(item.DiscountValue * 100)));
                    }
                    // Type 1 sends DiscountValue as a whole percent with sum 0; Convert.ToInt32
                    // rounds half to even, so 15.5 gives 16 and 12.5 gives 12. A type other than 0
                    // or 1 prints no discount.
                    if (item.DiscountType == 1)
                    {
                        CheckError(ComissionReceiptPlus(0x01, Convert.ToInt32(item.DiscountValue), 0, item.DiscountName));
                    }
                    if (ResultCode != 0)
                    {
                        HardwareLog.Logger.Info("Фискальник Азимут. Ошибка печати скидки в строке продажи! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString + " Строка продажи: " + string.Format("item.GoodsName {0}, \"\", item.CountUnit {1}, \"\", \"\", item.Price{2}, {3}, 1",
                                                                                              item.GoodsName, item.CountUnit, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000)));
                        HardwareLog.Logger.Info("Фискальник Азимут. Отмена чека.");
                        CancelReceipt();
                        HardwareLog.Logger.Info(string.Format("Чек отменен. Ошибка фискального регистратора ComissionReceiptPlus Процент {0}", GetErrorDesc()), string.Format("0, item.DiscountSumm {0}, 0, \"\"", Convert.ToInt32(item.DiscountValue * 1000)));
                        throw new ArgumentException("Фискальник Азимут. Ошибка печати скидки в строке продажи! Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString + " Строка продажи: " + string.Format("item.GoodsName {0}, \"\", item.CountUnit {1}, \"\", \"\", item.Price{2}, {3}, 1",
                                                                                              item.GoodsName, item.CountUnit, Convert.ToInt32(item.Price * 100), Convert.ToInt32(item.Qty * 1000)));
                    }
                }
            }

            // TotalReceipt runs after every row has been printed without error.
            HardwareLog.Logger.Info("Фискальник Азимут. Печать итога по чеку");
            //Печать итога по чеку
            CheckError(TotalReceipt());
            if (ResultCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Ошибка печати чека. Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                HardwareLog.Logger.Info("Фискальник Азимут. Отмена чека.");
                CancelReceipt();
                throw new ArgumentException("Фискальник Азимут. Ошибка печати чека. Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
            }

            HardwareLog.Logger.Info("Фискальник Азимут. Расчет.");
            // Sends one tender of PayType cast to byte with CashPayment in hundredths, e.g. 250.00
            // gives 25000; no other payment amounts are sent.
            CheckError(TenderReceiptPlus((byte)check.PayType, Convert.ToInt32(check.CashPayment * 100), "", ""));
            if (ResultCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Ошибка при расчете!  Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                CancelReceipt();
                throw new ArgumentException("Фискальник Азимут. Ошибка при расчете!  Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
            }

            HardwareLog.Logger.Info("Фискальник Азимут. Закрытие фискального документа");
            //Закрытие фискального документа
            CheckError(CloseReceipt());
            if (ResultCode != 0)
            {
                HardwareLog.Logger.Info("Фискальник Азимут. Ошибка при закрытии фискального документа.  Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
                CancelReceipt();
                throw new ArgumentException("Фискальник Азимут. Ошибка при закрытии фискального документа.  Код ошибки: " + ResultCode + " Описание ошибки: " + ErrorString);
            }
        }

        /// <summary>
        /// Возвраты в этом драйвере не используются
        /// </summary>
        public override void Return(BuyReturn buyReturn)
        {

        }

        /// <summary>
        /// Напечатать не фискальный документ
        /// </summary>
        public override void PrintNonFiscalDocumentBankCheck(string check)
        {
            // Sends the given text as a single PrintOEMCRLFDoc call with its own length; on error
            // the receipt is cancelled and an ArgumentException carries GetErrorDesc.
            CheckError(OpenFDoc());
            if (ResultCode != 0)
            {
                CancelReceipt();
                throw new ArgumentException(string.Format("ПНД отменен. Ошибка фискального регистратора OpenFDoc {0}", GetErrorDesc()));
            }

            CheckError(PrintOEMCRLFDoc(check, check.Length));
            if (ResultCode != 0)
            {
                CancelReceipt();
                throw new ArgumentException(string.Format("ПНД отменен. Ошибка фискального регистратора OpenFDoc {0}", GetErrorDesc()));
            }
            // The results of CloseFDoc and FreeDocCutPlus are not passed to CheckError, so
            // ResultCode keeps the print call's 0 after them.
            CloseFDoc();
            FreeDocCutPlus(0x04);
        }

        /// <summary>
        /// Напечатать нефискальный документ
        /// </summary>
        /// <param name="check">Объект чека - данные</param>
        public override void PrintNonFiscalDocument(FiscalCheck check)
        {
            // Builds the whole document as one string and prints it with a single PrintOEMCRLFDoc
            // call between OpenFDoc and CloseFDoc.
            CheckError(OpenFDoc());
            if (ResultCode != 0)
            {
                CancelReceipt();
                throw new ArgumentException(string.Format("ПНД отменен. Ошибка фискального регистратора OpenFDoc {0}", GetErrorDesc()));
            }
            string checkTxt = string.Empty;
            checkTxt += check.Header;
            double docSum = 0;
            for (int i = 0; i < check.CheckRows.Count; i++)
            {
                // Each row's line text comes from CreateSaleItemString and is appended with no
                // separator added here.
                string saleStr = CreateSaleItemString(check.CheckRows[i]);
                checkTxt += saleStr;
                docSum += (double)check.CheckRows[i].Price * check.CheckRows[i].Qty;
            }
            checkTxt += string.Format("ИТОГО: {0:C}", docSum);
            // The footer goes on its own line after the total, and a final line marks the document
            // as non-fiscal.
            checkTxt = checkTxt + "\r\n" + check.Footer + "\r\nНЕ ФИСКАЛЬНЫЙ ПНД";
            CheckError(PrintOEMCRLFDoc(checkTxt, checkTxt.Length));
            if (ResultCode != 0)
            {
                CancelReceipt();
                throw new ArgumentException(string.Format("ПНД отменен. Ошибка фискального регистратора OpenFDoc {0}", GetErrorDesc()));
            }
            CloseFDoc();
            FreeDocCutPlus(0x04);
        }

        private void PrintBarCode()
        {
        }

        /// <summary>
        /// Внести средства
        /// </summary>
        /// <param name="summ">сумма к внесению</param>
        /// <param name="cashierName">Имя кассира устройства</param>
        /// <param name="cashierPwd">Пароль кассира устройства</param>
        public override void InsertCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            // The amount goes in hundredths, e.g. 1500.75 gives 150075; a decimal above
            // 21474836.47 makes Convert.ToInt32 throw OverflowException before the device is
            // called.
            CheckError(ToCashPlus(Convert.ToInt32(summ * 100), ""));
            if (ResultCode != 0)
            {
                throw new ArgumentException(string.Format("Внесение денег. Ошибка фискального регистратора ToCashEx {0}", GetErrorDesc()));
            }
        }

        /// <summary>
        /// Изъять средства
        /// </summary>
        /// <param name="summ">Сумма к изъятию</param>
        /// <param name="cashierName">Имя кассира устройства</param>
        /// <param name="cashierPwd">Пароль кассира устройства</param>
        public override void RemoveCash(decimal summ, string cashierName = null, string cashierPwd = null)
        {
            // Same conversion as InsertCash; a nonzero result throws with the GetErrorDesc text.
            CheckError(FromCashPlus(Convert.ToInt32(summ * 100), ""));
            if (ResultCode != 0)
            {
                throw new ArgumentException(string.Format("Изъятие денег. Ошибка фискального регистратора FromCashEx {0}", GetErrorDesc()));
            }
        }


        /// <summary>
        /// Установить имя кассира
        /// </summary>
        public override void SetCashierName(string cashierName)
        {
            // Errors do not throw here; the outcome is only in ResultCode, ErrorString and the
            // Error event.
            HardwareLog.Logger.Info("Фискальник Азимут. Проставляем имя кассира. Кассир: {0}", cashierName);

            if (DayOpened())
            {
                // With an open day the name is not sent. The fixed code 5376 is stored instead,
                // and since it matches no case in CheckError, ErrorString gets the default
                // unknown-error text.
                CheckError(5376);
            }
            else
            {
                // The log line that follows is written whatever code ChangeOpName returned.
                CheckError(ChangeOpName(cashierName));
                HardwareLog.Logger.Info("Фискальник Азимут. Имя кассира установлено в ФР.");
            }
        }

        /// <summary>
        /// Установить строки заголовка чека
        /// </summary>
        /// <param name="headerLines">Текст строки</param>
        /// <param name="printBorder">Нужно ли печатать рамку вокруг строк заголовка</param>
        public override void SetCheckHeader(List<string> headerLines, bool printBorder)
        {
            // Like SetCashierName, an open day stores code 5376 and sends nothing.
            if (DayOpened())
            {
                CheckError(5376);
            }
            else
            {
                // Pads the caller's list to at least six entries by appending empty strings, e.g.
                // two lines become two lines plus four empties; a list over six keeps its extra
                // lines, which are not sent.
                for (int i = 0; i < 6; i++)
                {
                    if (i > headerLines.Count - 1)
                    {
                        headerLines.Add(string.Empty);
                    }
                }
                if (!printBorder)
                {
                    CheckError(SetHeaderNew(headerLines[0], headerLines[1], headerLines[2], headerLines[3], headerLines[4], headerLines[5]));
                }
                else
                {
                    // With a border, only the first four lines are sent, and entries 4 and 5 of
                    // the caller's list are set to null.
                    headerLines[4] = null;
                    headerLines[5] = null;
                    CheckError(SetHeader(headerLines[0], headerLines[1], headerLines[2], headerLines[3]));
                }
            }
        }

        /// <summary>
        /// Установить строки подвала чека
        /// </summary>
        /// <param name="footerLines">Текст строки</param>
        public override void SetCheckFooter(List<string> footerLines)
        {
            // An open day stores code 5376 and sends nothing.
            if (DayOpened())
            {
                CheckError(5376);
            }
            else
            {
                // Pads the caller's list to at least six entries, but only the first four are sent
                // to SetTail.
                for (int i = 0; i < 6; i++)
                {
                    if (i > footerLines.Count - 1)
                    {
                        footerLines.Add(string.Empty);
                    }
                }

                CheckError(SetTail(footerLines[0], footerLines[1], footerLines[2], footerLines[3]));
            }
        }

        /// <summary>
        /// Получить список подключенных устройств
        /// </summary>
        public override List<string> GetDeviceList()
        {
            // With PortAccess false the list is empty; otherwise it holds one fixed entry and does
            // not query the port.
            List<string> res = new List<string>();
            if (PortAccess)
                res.Add("ПРИМ, БИС, АЗИМУТ");
            return res;
        }



        /// <summary>
        /// Установить секции
        /// </summary>
        /// <param name="deps">Список объектов - секций</param>
        public override void SetDepartaments(List<Departament> deps)
        {
            // An open day stores code 5376 and changes nothing on the device.
            if (DayOpened())
            {
                CheckError(5376);
            }
            else
            {
                // The first failing AddDept calls CloseDept and returns, so later sections are not
                // added and SetDept is not called. An empty list goes straight to SetDept.
                foreach (Departament dep in deps)
                {
                    CheckError(AddDept(dep.Index, dep.Name));
                    if (ResultCode != 0)
                    {
                        CloseDept();
                        return;
                    }
                }
                // The SetDept result stays in ResultCode even when CloseDept runs after it,
                // because CloseDept's own result is not checked.
                CheckError(SetDept());
                if (ResultCode != 0)
                    CloseDept();
            }
        }

        /// <summary>
        /// Отмена чека
        /// </summary>
        public override void CancelDocument(int errorCode = 0)
        {
            // errorCode is not used; the CancelReceipt result replaces ResultCode through
            // CheckError.
            CheckError(CancelReceipt());
        }

        /// <summary>
        /// Установить отделы по секциям
        /// </summary>
        /// <param name="arts">Список ид отделов</param>
        /// <param name="DepNum">ид секции</param>
        public override void SetArts(List<Art> arts, int DepNum)
        {
            // An open day stores code 5376 and sends nothing.
            if (DayOpened())
            {
                CheckError(5376);
            }
            else
            {
                foreach (Art art in arts)
                {
                    // Each entry is added with flag 0; the first failure calls CloseArt and
                    // returns before SetArt, as in SetDepartaments.
                    CheckError(AddArt(art.Index, 0, art.Name));
                    if (ResultCode != 0)
                    {
                        CloseArt();
                        return;
                    }
                }
                // Applies the added entries to section DepNum; a nonzero result is followed by
                // CloseArt.
                CheckError(SetArt(DepNum));
                if (ResultCode != 0)
                    CloseArt();
            }
        }

        /// <summary>
        /// Проверка день открыт?
        /// </summary>
        public override bool DayOpened()
        {
            // GetDate is sent first, then word 2 is read with GetFldWord.
            int res = GetDate();
            ushort statusField = (ushort)GetFldWord(2);
            res = statusField;
            // Only bit 0x800 of that word decides the result, e.g. 0x0A00 gives true and 0x0200
            // gives false.
            if ((res & 0x800) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Закрыть устройство
        /// </summary>
        public override void ReleaseDevice()
        {
            // CloseDLL's code goes through CheckError; DeviceEnabled is left as it was.
            CheckError(CloseDLL());
        }



        /// <summary>
        /// Always reads 0, and assigned values are dropped.
        /// </summary>
        public int CurrentDeviceIndex
        {
            get
            {
                return 0;
            }
            set
            { }
        }


        public bool DeviceEnabled
        {
            get
            {
                return fDeviceEnabled;
            }
            set
            {
                fDeviceEnabled = value;
            }
        }

        public string ErrorString
        {
            get
            {
                return fErrorString;
            }
            set
            {
                fErrorString = value;
            }
        }

        /// <summary>
        /// Holds the code from the latest CheckError call; CheckError is the only place in this
        /// class that sets it.
        /// </summary>
        public int ResultCode
        {
            get
            {
                return fResultCode;
            }
            set
            {
                fResultCode = value;
            }
        }

        /// <summary>
        /// Проверка кода ошибки, создание события и описание ошибки
        /// </summary>
        /// <param name="errorCode"></param>
        private void CheckError(int errorCode)
        {
            // Stored first, so the recursive StartSeans call in case 0x0007 can overwrite it and
            // the case then puts the original code back.
            ResultCode = errorCode;

            // Default text for any code without a case, such as 5376 from the setup methods.
            string description = "Неизвестная ошибка!";

            switch (errorCode)
            {
                // A zero code also gets a description and raises Error below.
                case 0: description = "Ошибок нет!"; break;
                case 0xF002: description = "Порт не найден!"; break;
                case 0xF003: description = "Ошибка имени порта!"; break;
                case 0xF005: description = "Порт занят!"; break;
                case 0xF461: description = "Таймаут передачи!"; break;
                case 0xFC61: description = "Таймаут приема!"; break;

                // Codes here come from both the library and the device; e.g. CheckError(0xF005)
                // sets ResultCode to 0xF005 and ErrorString to "Порт занят!".
                case 0x0100: description = "Ошибка печати документа!"; break;

                case 0x0001: description = "Неверный формат сообщения!"; break;
                case 0x0002: description = "Неверный формат поля!"; break;
                case 0x0003: description = "Неверное дата/время"; break;
                case 0x0005: description = "Неверный пароль передачи данных!"; break;
                case 0x0006: description = "Нет команды с таким номером!"; break;
                // For code 0x0007 the session is started here (CheckError runs on the StartSeans
                // result and Error fires for it), but the command that got the code was not done,
                // so ResultCode and ErrorString keep that code for the caller.
                case 0x0007: description = "Сеанс не начат!"; CheckError(StartSeans()); ResultCode = errorCode; break;
                case 0x0008: description = "Время изменилось больше чем на 24ч!"; break;
                case 0x0009: description = "Превышена максимальная длина строкового поля!"; break;
                case 0x000B: description = "Неправильная операция!"; break;
                case 0x000D: description = "При данном состоянии документа, эта команда не допустима!"; break;
                case 0x0010: description = "Переполнение денежного счетчика"; break;



                // These 0xF?10 codes are distinct from the plain 0x0010 case above and each has
                // its own description.
                case 0xFF10: description = "Переполнение денежного счетчика (счетчик товара на чеке)!"; break;
                case 0xFE10: description = "Переполнение денежного счетчика (итог чека)!"; break;
                case 0xFD10: description = "Переполнение денежного счетчика (дневной денежный счетчик по операциям)!"; break;
                case 0xFC10: description = "Переполнение денежного счетчика (наличные в кассе)!"; break;
                case 0xFB10: description = "Переполнение денежного счетчика (нарастающий итог)!"; break;
                case 0xFA10: description = "Переполнение денежного счетчика (вычисленный процент скидки/наценки превышает 999,99%)!"; break;


                case 0x0011: description = "Обратная операция невозможна из-за отсутствия прямой!"; break;
                case 0x000C: description = "значение поля вне диапазона"; break;
                case 0x000A: description = "превышена максимальная длина сообщения"; break;
                case 0x0012: description = "Нет столько наличных для выполнения операции!"; break;
                case 0x0013: description = "Обратная операция превысила итог прямой операции!"; break;
                case 0x0014: description = "Необходимо выполнить сертификацию (ввод заводского номера)!"; break;
                case 0x0015: description = "Необходимо выполнить Z-отчет (закрытие смены)!"; break;
                case 0x0016: description = "Таймаут при печати!"; break;
                case 0x0017: description = "Неисправимая ошибка принтера!"; break;
                case 0x0018: description = "Принтер не готов к печати!"; break;
                case 0x0019: description = "Бумага близка к концу!"; break;
                case 0x001A: description = "Необходимо произвести фискализацию!"; break;
                case 0x001B: description = "Неправильный пароль налогового инспектора!"; break;
                case 0x001C: description = "Регистратор уже сертифицирован!"; break;
                case 0x001D: description = "Исчерпано число фискализаций!"; break;
                case 0x001E: description = "Неверный буфер печати!"; break;
                case 0x0020: description = "Неверный номер типа оплаты!"; break;
                case 0x0021: description = "Таймаут приема!"; break;
                case 0x0022: description = "Ошибка приема!"; break;
                case 0x0023: description = "Неверное состояние регистратора!"; break;
                case 0x0024: description = "Слишком много операциий в документе! Необходима команда анулировать!"; break;
                case 0x0025: description = "Необходима команда открытия смены!"; break;
                case 0x0026: description = "Необходима команда печать электронного журнала!"; break;
                case 0x0027: description = "Неверный номер вида платежа!"; break;
                case 0x0028: description = "Неверное состояние принтера!"; break;
                case 0x0029: description = "Смена уже открыта!"; break;
                case 0x00B2: description = "Повторное подключение DLL!"; break;
                case 0x00B1: description = "DLL не подключена!"; break;
            }

            // ErrorString is set before Error is raised, so a handler reading it sees the new
            // text.
            ErrorString = description;
            if (Error != null)
                Error(this, new ErrorDataEventArgs(ErrorString));
        }

        public bool PortAccess
        {
            get
            {
                return fPortAccess;
            }
            set
            {
                fPortAccess = value;
            }
        }

        public override void PrintArbitraryNonFiscalDocument(List<string> rows)
        {
            // Each row is printed with its own PrintOEMCRLFDoc call; a failure cancels and throws,
            // leaving the rows before it already sent.
            HardwareLog.Logger.Info("Фискальник Азимут. PrintArbitraryNonFiscalDocument. Печать произвольного документа");
            CheckError(OpenFDoc());
            if (ResultCode != 0)
            {
                CancelReceipt();
                throw new ArgumentException(string.Format("ПНД отменен. Ошибка фискального регистратора OpenFDoc {0}", GetErrorDesc()));
            }

            for (int i = 0; i < rows.Count; i++)
            {
                // "\r\n" is appended here so each row prints on its own line, and the length
                // passed is that of the row with the line break.
                string docRow = rows[i] + "\r\n";
                // The placeholders are in the order index, total, text: {0} is the 1-based row
                // number, {2} the row count and {1} the row text.
                HardwareLog.Logger.Info(@"Фискальник Азимут. Печать строки #{0} из {2}. Текст: {1}", i+1, docRow, rows.Count);
                CheckError(PrintOEMCRLFDoc(docRow, docRow.Length));
                if (ResultCode != 0)
                {
                    CancelReceipt();
                    throw new ArgumentException(string.Format("ПНД отменен. Ошибка фискального регистратора PrintOEMCRLFDoc {0}", GetErrorDesc()));
                }
            }
            // The document is closed and cut after the rows, as in the other non-fiscal documents.
            CloseFDoc();
            // The cut runs with 0x04, the same value the other non-fiscal documents use; neither
            // this result nor CloseFDoc's is checked.
            FreeDocCutPlus(0x04);
            HardwareLog.Logger.Info("Фискальник Азимут. PrintArbitraryNonFiscalDocument. Печать произвольного документа завершена");
        }

        /// <summary>
        /// The password is not used; this overload prints exactly as the one without it.
        /// </summary>
        public override void PrintFiscalDocument(FiscalCheck check, int password)
        {
            PrintFiscalDocument(check);
        }

        /// <summary>
        /// Returns true without asking the device.
        /// </summary>
        public override bool IsPaperPresent()
        {
            return true;
        }
    }
}
