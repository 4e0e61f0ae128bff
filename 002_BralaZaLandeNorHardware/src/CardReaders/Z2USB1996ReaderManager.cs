/*
 * Reads proximity cards through the RF1996 library by event. ConnectToDevice initializes the
 * library, reopens the device on the given port, creates an unnamed manual-reset Win32 event,
 * starts a thread in EventsWait on it and then hands the event to the library through
 * SetModeSelectEvent. Each time the event is signalled, the thread resets it and calls ReadData,
 * which reads the card, turns its EM-Marine code into a decimal number and raises OnDataEvent. The
 * number is kept in _CardNumber, which ProcessData returns, so a caller polling ProcessData sees
 * the last card read on the wait thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace BralaZa.LandeNor.Hardware.CardReaders
{
    public class Z2USB1996ReaderManager : CardReaderManagerBase
    {
        /// <summary>
        /// Win32 WaitForSingleObject return values for a signalled object and for an elapsed
        /// timeout.
        /// </summary>
        private const uint WAIT_OBJECT_0 = 0;
        private const uint WAIT_TIMEOUT = 258;
        /// <summary>
        /// Raw event handle, created in ConnectToDevice, passed to the wait thread and the library,
        /// and closed in Dispose; zero means creation failed.
        /// </summary>
        private uint evtHandle;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern UInt32 CreateEvent(UInt32 lpEventAttributes, bool bManualReset, bool bInitialState, UInt32 lpName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool ResetEvent(UInt32 hEvent);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern UInt32 WaitForSingleObject(UInt32 hHandle, UInt32 dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(UInt32 hEvent);

        /// <summary>
        /// Номер карты
        /// </summary>
        private string _CardNumber = string.Empty;

        public Z2USB1996ReaderManager(string comPortName) : base(comPortName)
        {
        }

        public void EventsWait(object x)
        {
            Boolean running = true;
            UInt32 event_to_wait = (UInt32)x;

            // Waits in 500 ms slices and stops only when the result is neither WAIT_OBJECT_0 nor
            // WAIT_TIMEOUT.
            while (running)
            {
                UInt32 result = WaitForSingleObject(event_to_wait, 500);
                switch (result)
                {
                    case WAIT_OBJECT_0: // событие произошло (событие в сигнальном состоянии)
                        // The event is manual-reset, so without this reset it would stay signalled
                        // and every following wait would return at once and read again.
                        ResetEvent(event_to_wait);
                        ReadData();
                        break;
                    case WAIT_TIMEOUT: // вышло время ожидания
                        break;
                    default: // непонятная ошибка, выходим из цикла
                        running = false;
                        break;
                }
            }
        }

        public override void ConnectToDevice(string ComPortName)
        {
            var initResult = CRF1996.Init();
            // On a nonzero Init result nothing is opened and no thread starts, so this instance
            // raises no card events.
            if (initResult != 0)
            {
                HardwareLog.Logger.Info("Error of init RF1996.dll! Number of error: {0}", initResult);
                return;
            }

            // Closing an already open device first means OpenDeviceW always starts from a closed
            // device.
            if (CRF1996.IsDeviceOpen() != 0)
            {
                CRF1996.CloseDevice();
            }
            CRF1996.OpenDeviceW(ComPortName);
            evtHandle = CreateEvent(0, true, false, 0);
            // A failed CreateEvent is only logged; the wait thread and the library registration
            // still receive the zero handle.
            if (evtHandle == 0)
            {
                HardwareLog.Logger.Info("Error of init Event RF1996! Number of error: {0}", evtHandle);
            }

            // The thread is not marked as background, so while its loop runs it keeps the process
            // alive.
            var thread = new Thread(new ParameterizedThreadStart(EventsWait));
            thread.Start(evtHandle);

            CRF1996.SetModeSelectEvent(evtHandle, 0);
        }

        public override void Dispose()
        {
            try
            {
                // The event handle is closed before the device.
                CloseHandle(evtHandle);
                CRF1996.CloseDevice();
                HardwareLog.Logger.Info("Dispose RF1996!");
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Info("Error dispose RF1996!", ex.Message);
            }
        }

        public override string ProcessData()
        {
            return _CardNumber;
        }
        
        public void ReadData()
        {
            var cardData = new CRF1996.SCardInfo(); //структура для работы использования функции ReadCard()
            // Only a zero return counts as a read; any other value leaves _CardNumber unchanged
            // and raises nothing.
            int nRet = CRF1996.ReadCard(ref cardData);
            if (nRet == 0)
            {
                string CardType = "";
                //читаем тип карты
                cardData.GetCardType(ref CardType);

                //Получаем код карты TEMIC в 16-и ричном формате
                string TemicCode = string.Empty;
                cardData.GetTemicCode(ref TemicCode);

                //Получаем код карты EM-MARINE в 16-и ричном формате
                string EmMarineCode = "";
                cardData.GetEmMarineCode(ref EmMarineCode);

                //Получаем количество выдач/возвратов карты
                string CountBorrow = "";
                cardData.GetCountBorrow(ref CountBorrow);

                //Получаем значение последних прошивок
                string NumLastLocks = "";
                cardData.GetNumLastLocks(ref NumLastLocks);

                //Получаем информацию о состоянии батарейки
                string BatteryCondition = "";
                cardData.GetBatteryCondition(ref BatteryCondition);

                // Only the EM-Marine code sets the card number.
                if (EmMarineCode != string.Empty)
                {
                    var cardNumber = 0;
                    string numberText = string.Empty;
                    // The number text starts two characters after the first ']' and is split at
                    // commas. For a trimmed remainder "5,100" the parts are "5" and "100", giving
                    // 5 * 65536 + 100 = 327780. With no ']', IndexOf gives -1 and the text starts
                    // at index 1. Fewer than two parts, or a part that is not a decimal integer,
                    // makes the index or int.Parse throw on the wait thread.
                    int bracketIndex = EmMarineCode.IndexOf("]");
                    numberText = EmMarineCode.Substring(bracketIndex + 2);
                    numberText = numberText.Trim();
                    string[] numbers = numberText.Split(new char[] { ',' });
                    string firstPart = numbers[0];
                    string secondPart = numbers[1];
                    cardNumber = ConvertCardNumber(firstPart, secondPart);
                    // _CardNumber is set even when the event below is not raised, so ProcessData
                    // still returns this card.
                    _CardNumber = cardNumber.ToString();
                    var tempCardNumber = ProcessData();
                    // The event fires only when all three extra fields are non-empty. NumLastLocks
                    // must parse as an integer, a CountBorrow of 1 becomes true, and
                    // BatteryCondition must be text that Convert.ToBoolean accepts, such as "True"
                    // or "False".
                    if (CountBorrow != string.Empty && NumLastLocks != string.Empty && BatteryCondition != string.Empty)
                    {
                        OnDataEvent(tempCardNumber, Convert.ToInt32(NumLastLocks), Convert.ToBoolean(Convert.ToInt32(CountBorrow) == 1), Convert.ToBoolean(BatteryCondition));
                    }

                }

                string limitBoxes = "";
                cardData.GetLimitBoxes(ref limitBoxes);
            }
        }

        /// <summary>
        /// Joins two decimal parts as part1 * 65536 + part2; part1 must stay below 32768 for the
        /// product to fit in an int.
        /// </summary>
        private int ConvertCardNumber(string firstPart, string secondPart)
        {
            var part1 = 0;
            var part2 = 0;
            part1 = int.Parse(firstPart);
            part2 = int.Parse(secondPart);
            return (65536 * part1) + part2;
        }
    }
}
