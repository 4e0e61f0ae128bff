/*
 * Drives a customer display over a serial port by writing fixed command byte sequences and code
 * page 866 text through one helper, TransferCommand. That helper writes only while the port is
 * open and turns any write failure into an ArgumentException. DisplayMessage first lets the base
 * class record the time, so its clearing thread later runs CLS and then ShowGreeting, which here
 * replays the stored message after clearing again. A message goes out as two writes: a cursor
 * command computed from the message length, then the text. Port settings are applied after the
 * base connection code runs.
 */
using System;
using System.IO.Ports;
using System.Text;

/// <summary>  
/// Дисплей покупателя
/// </summary>  
namespace BralaZa.LandeNor.Hardware.SaleDisplays
{
    /// <summary>  
    /// Менеджер дисплея покупателя Gigatek
    /// </summary>  
    public class GigatekDisplayManager : DisplayManagerBase
    {

        /// <summary>
        /// The level fills index 3 of both the save and the show commands, and the mode fills index
        /// 4 of the show command. Both start at 1, and a value outside 1 to 3 leaves that byte at
        /// 0.
        /// </summary>
        int _levelForSaveMessage = 1; // 1 2 3
        int _modeForShowStoredMessage = 1; //1 2 3

        /// <summary>
        /// The base constructor calls the virtual ConnectToDevice, so the override below runs
        /// before this constructor's body; the field initializers above have already run by then.
        /// </summary>
        public GigatekDisplayManager(string comPortName)
            : base(comPortName)
        {
        }

        /// <summary>  
        /// Очиста экрана
        /// </summary>  
        public override void CLS()
        {
            byte[] cmd = new byte[6];
            cmd[0] = 0x04;
            cmd[1] = 0x01;
            cmd[2] = 0x43;
            cmd[3] = 0x31;
            cmd[4] = 0x58;
            cmd[5] = 0x17;

            TransferCommand(ref cmd);
        }

        /// <summary>  
        /// Метод для отправки команды дисплею
        /// </summary>  
        /// <param name="bCmd"></param>
        void TransferCommand(ref byte[] bCmd)
        {
            try
            {
                // When the port is closed the command is dropped without an error, so callers
                // cannot tell a skipped write from a sent one.
                if (_ComPort.IsOpen) 
                {
                    _ComPort.WriteTimeout = 100; // быстро отваливается с ошибкой
                    _ComPort.Write(bCmd, 0, bCmd.Length);
                }
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Error("Дисплей покупателя Gigatek. Ошибка отправки команды устройству!" + ex.Message);
                // Rethrowing lets the base class clearing loop catch the failure, log it and leave
                // the display marked for clearing, so the clear is tried again on its next check.
                throw new ArgumentException("Дисплей покупателя Gigatek. Ошибка отправки команды устройству!" + ex.Message);
            }
        }

        void SetTable()
        {
            byte[] cmd = new byte[6];
            cmd[0] = 0x04;
            cmd[1] = 0x01;
            cmd[2] = 0x49;
            cmd[3] = 0x3C;
            cmd[5] = 0x17;
            TransferCommand(ref cmd);
        }

        /// <summary>  
        /// Показать сохраненное сообщение
        /// </summary>  
        public override void ShowStoredMessage()
        {
            // The display is cleared before the stored message is recalled, so when the clearing
            // loop calls CLS and then ShowGreeting the screen is cleared twice.
            CLS();
            byte[] cmd = new byte[6];
            cmd[0] = 0x04;
            cmd[1] = 0x01;
            cmd[2] = 0x44;
            switch (_levelForSaveMessage)
            {
                case 1:
                    cmd[3] = 0x31;
                    break;
                case 2:
                    cmd[3] = 0x32;
                    break;
                case 3:
                    cmd[3] = 0x33;
                    break;
                default:
                    break;
            }
            switch (_modeForShowStoredMessage)
            {
                case 1:
                    cmd[4] = 0x31;
                    break;
                case 2:
                    cmd[4] = 0x32;
                    break;
                case 3:
                    cmd[4] = 0x33;
                    break;
                default:
                    break;
            }
            cmd[5] = 0x17;
            TransferCommand(ref cmd);
        }

        /// <summary>  
        /// Сохранить сообщение
        /// </summary>  
        public override void SaveMessage()
        {
            byte[] cmd = new byte[5];
            cmd[0] = 0x04;
            cmd[1] = 0x01;
            cmd[2] = 0x53;
            switch (_levelForSaveMessage)
            {
                case 1:
                    cmd[3] = 0x31;
                    break;
                case 2:
                    cmd[3] = 0x32;
                    break;
                case 3:
                    cmd[3] = 0x33;
                    break;
                default:
                    break;
            }
            cmd[4] = 0x17;
            TransferCommand(ref cmd);
        }
        /// <summary>  
        /// Отобразить приветствие
        /// </summary>  
        public override void ShowGreeting()
        {
            ShowStoredMessage();
        }
        /// <summary>  
        /// Показать переданное сообщение на дисплее
        /// </summary>  
        /// <param name="position"></param>
        /// <param name="message"></param>
        public override void DisplayMessage(CursorPosition position, string message)
        {
            // The base call marks the display for clearing and stamps the time, so the clearing
            // loop wipes this text after the configured number of seconds. It runs before any
            // write, so even a failed send is later followed by a clear.
            base.DisplayMessage(position, message);
            // The position is derived from the character count; code page 866 maps each character
            // to one byte, so this equals the number of bytes sent.
            SetCursorPosition(position, message.Length);
            Byte[] buffer = Encoding.GetEncoding(866).GetBytes(message);
            TransferCommand(ref buffer);
        }
        /// <summary>  
        /// Установить позицию курсора
        /// </summary>  
        /// <param name="position"></param>
        /// <param name="symbolCount"></param>
        void SetCursorPosition(CursorPosition position, int symbolCount)
        {
            byte[] cmd = new byte[5];
            cmd[0] = 0x04;
            cmd[1] = 0x01;
            cmd[2] = 0x50;
            string hValue = "";
            switch (position)
            {
                case CursorPosition.TopLeftCorner:
                    cmd[3] = 0x31;
                    break;
                case CursorPosition.TopRightCorner:
                    // Each offset is turned into hex text and parsed back, which gives the same
                    // number as a byte: for a 5-character message, 69 - 5 = 64, "40", 0x40. A
                    // message longer than 69 characters gives a negative offset whose eight hex
                    // digits make Byte.Parse throw an OverflowException.
                    hValue = Convert.ToString((69 - symbolCount), 16);
                    cmd[3] = Byte.Parse(hValue, System.Globalization.NumberStyles.HexNumber);
                    break;
                case CursorPosition.LowerLeftCorner:
                    cmd[3] = 0x45;
                    break;
                case CursorPosition.LowerRightCorner:
                    hValue = Convert.ToString((89 - symbolCount), 16);
                    cmd[3] = Byte.Parse(hValue, System.Globalization.NumberStyles.HexNumber);
                    break;
                case CursorPosition.TopMiddle:
                    // Integer division centres the text as if on a 20-character line and drops an
                    // odd remainder: 6 characters give (20 - 6) / 2 = 7 and 49 + 7 = 56. Over 20
                    // characters the offset goes negative, so 24 characters give -2 and 47.
                    int place = (20 - symbolCount) / 2;
                    hValue = Convert.ToString((49 + place), 16);
                    cmd[3] = Byte.Parse(hValue, System.Globalization.NumberStyles.HexNumber);
                    break;
                case CursorPosition.LowerMiddle:
                    int place2 = (20 - symbolCount) / 2;
                    hValue = Convert.ToString((69 + place2), 16);
                    cmd[3] = Byte.Parse(hValue, System.Globalization.NumberStyles.HexNumber);
                    break;
                default:
                    // An enum value outside the declared ones falls back to the same byte as
                    // TopLeftCorner.
                    cmd[3] = 0x31;
                    break;
            }
            cmd[4] = 0x17;
            TransferCommand(ref cmd);
        }
        /// <summary>  
        /// Освобождение ресурсов
        /// </summary>  
        public override void Dispose()
        {
            base.Dispose();
        }

        public override void ConnectToDevice(string ComPortName)
        {
            // Failures from the base call or the settings are logged at Info level and swallowed,
            // so constructing the manager does not fail when the port cannot be set up.
            try
            {
                base.ConnectToDevice(ComPortName);
                _ComPort.Parity = Parity.None;
                _ComPort.StopBits = StopBits.One;
                _ComPort.BaudRate = 19200;
                _ComPort.DataBits = 8;
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Info("Дисплей Gigatek. ConnectToDevice. Ошибка соедиенения с устройством! " + ex.Message);
            }
        }
    }
}
