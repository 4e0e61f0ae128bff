using System;
using System.Runtime.InteropServices;

namespace BralaZa.LandeNor.Hardware
{
    /// <summary>
    /// Wrapper over the native RF1996.dll reader library; every P/Invoke here uses the Cdecl
    /// convention, and the structs must match the native layout field for field.
    /// </summary>
    class CRF1996
    {
        // Data Strucrures
        #region
        #region SDeviceInfoW
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct SDeviceInfoW
        {
            /// <summary>
            /// Fixed 16-character inline buffer; longer port names are cut off when marshalled, so
            /// keep SizeConst in step with the native struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String Port;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String DeviceName;
            /// <summary>
            /// Field order and widths below must stay as they are, since the native side fills the
            /// struct by offset with Pack = 4.
            /// </summary>
            public UInt32 SerialNumber;
            public UInt32 ModelNumber;
            public UInt32 FirmwareVersion;
            /// <summary>
            /// Marshalled as a uint because ELicenseStatus is declared with uint as its base type;
            /// changing that base type would shift every later field.
            /// </summary>
            public ELicenseStatus LicenseStatus;
            public UInt32 LicenseYear;
            public UInt32 LicenseMonth;
            public UInt32 LicenseDay;
            public UInt32 CountCard;

            /// <summary>
            /// C# structs cannot declare a parameterless constructor here, so the Flag argument is
            /// ignored and exists only to allow this explicit initialisation.
            /// </summary>
            public SDeviceInfoW(int Flag)
            {
                Port = "";
                DeviceName = "";
                SerialNumber = 0;
                ModelNumber = 0;
                FirmwareVersion = 0;
                // Starts as "no information" so an unfilled struct never reads as licensed.
                LicenseStatus = ELicenseStatus.els_no_info;
                LicenseYear = 0;
                LicenseMonth = 0;
                LicenseDay = 0;
                CountCard = 0;
            }
        };
        #endregion SDeviceInfoW

        #region ECardTyoe
        // Modification CRF1996S - RF-1996-S-USB-R!
        public enum ECardType : uint         // Card format
        {
            ect_none = 0,                // No card found
            ect_clean_temic = 0x10,      // Blank card Temic
            ect_temic = 0x20,            // Temic card with password
            ect_bad_password = 0x30,     // Temic card with incorrect password
            esi_em_marine = 0x40,        // Em-Marine card
            ect_EEPROM_error = 0x80,     // EEPROM error of the reader
            ect_data_error = 0x81,       // Error data in synchrobyte, pack 0 of the first block locks

            ect_unknow = 0xF0            // Unknown card type
        };
        #endregion ECardTyoe

        #region SCardInfo
        /// <summary>
        /// Pack = 4 with uint fields and fixed 8-byte arrays must match the native card structure
        /// exactly, or ReadCard writes past or short of the fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct SCardInfo
        {
            /// <summary>
            /// Each getter below checks its own bit and returns an empty string when the bit is
            /// clear, so absent data is never shown as zeros.
            /// </summary>
            public uint Flags;                        // Card Data Flags:
                                                      // 0x00001 - valid data in TemicCode
                                                      // 0x00002 - valid data in EmMarineCode
                                                      // 0x00004 - valid data by LimitLocks
                                                      // 0x00008 - valid data in CountBorrow, NumLastLocks, BatteryCondition

            public ECardType CardType;                // Card format

            /// <summary>
            /// Arrays must be exactly 8 bytes; a null or shorter array on the managed side breaks
            /// marshalling or the indexed reads below.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] TemicCode;                 // Temic unique code

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] EmMarineCode;              // Em-Marine code.
                                                     // EmMarineCode[0],EmMarineCode[1] - individual number card        Emarine code contains:
                                                     //                                   in [0];[1] individual numberr card Emarine
                                                     // EmMarineCode[2] - country code in [2] country code Emarine-cards
                                                     // EmMarineCode[3],EmMarineCode[4] - pre-programmed individual number of the reader 
                                                     //                                   in [3];[4] pre-programmed individual reader number
                                                     //                                   in [5]    reading field strength needed to read the code

            public UInt32 LimitLocks;                // Группа замков, которым разрешен Возврат (открытие)
                                                     // Возможные значения 1, 2, 3, 4

            public UInt32 CountBorrow;               // Сколько раз карта бралась
            public UInt32 NumLastLocks;              // Номер последнего открытого замка
            public UInt32 BatteryCondition;          // Состояние батареи при последнем считывании.
                                                     // Батарея КЗ, т.е. не полностью разряжена, напряжение >0
                                                     // Остальные значения указывают, что карта не разряжена

            public void GetCardType(ref String str)
            {
                // Only four card types get names; none, EEPROM error, data error and unknown all
                // fall to the default text.
                switch (CardType)
                {
                    case ECardType.ect_clean_temic:
                        str = "Чистый Темик"; break;
                    case ECardType.ect_temic:
                        str = "Темик с паролем"; break;
                    case ECardType.ect_bad_password:
                        str = "Неверный пароль"; break;
                    case ECardType.esi_em_marine:
                        str = "Em-Marine"; break;
                    default:
                        str = "Неизвестное значение"; break;
                };
            }
            public void GetTemicCode(ref String str)
            {
                int i;
                str = "";
                // Bit 0x01 (FCI_TEMIC) gates the Temic code; without it the output stays empty.
                if ((Flags & FCI_TEMIC) > 0)
                {
                    // Prints all 8 bytes as lowercase hex with a trailing space each, e.g. bytes
                    // 01 A0 ... give "01 a0 ...".
                    for (i = 0; i < 8; i++)
                        str += String.Format("{0:x2} ", TemicCode[i]);
                }
            }

            public void GetEmMarineCode(ref String str)
            {
                int Id, Code;
                str = "";
                if ((Flags & FCI_EM_MARINE) > 0)
                {
                    // Bytes 3 and 4 form a little-endian 16-bit reader number: [3]=0x34, [4]=0x12
                    // gives 0x1234.
                    Code = ((int)EmMarineCode[4] << 8) + EmMarineCode[3];
                    // Bytes 0 and 1 form the little-endian card number: [0]=0x10, [1]=0x27 gives
                    // 0x2710 = 10000.
                    Id = ((int)EmMarineCode[1] << 8) + EmMarineCode[0];
                    // Output looks like "[1234] 5, 10000": reader number in hex, country byte in
                    // decimal, card number in decimal.
                    str += String.Format("[{0:X4}] {1:d}, {2:d}", Code, EmMarineCode[2], Id);
                }
            }
            public void GetLimitBoxes(ref String str)
            {
                str = "";
                if ((Flags & FCI_LIMIT_LOCKS) > 0)
                    str = LimitLocks.ToString();
            }
            public void GetCountBorrow(ref String str)
            {
                str = "";
                if ((Flags & FCI_LOCK_INFO) > 0)
                    str = CountBorrow.ToString();
            }
            public void GetNumLastLocks(ref String str)
            {
                str = "";
                // Uses the same 0x08 flag as CountBorrow and BatteryCondition; all three arrive
                // together.
                if ((Flags & FCI_LOCK_INFO) > 0)
                    str = NumLastLocks.ToString();
            }
            public void GetBatteryCondition(ref String str)
            {
                str = "";
                if ((Flags & FCI_LOCK_INFO) > 0)
                {
                    // Zero maps to "false" and any non-zero value to "true".
                    if (BatteryCondition == 0)
                        str = "false";    // Батарея КЗ, т.е. не полностью разряжена, напряжение >0
                    else
                        str = "true";     // Остальные значения указывают, что карта НЕ разряжена
                };
            }
        };
        #endregion SCardinfo
        #endregion Data Strucrures

        #region CONST
        #region Error codes
        /// <summary>
        /// Negative values are errors from the DLL; the trailing els_ values repeat ELicenseStatus
        /// and share this enum's numeric space with rf_SUCCESS at 0.
        /// </summary>
        public enum EErrorCode : int
        {
            rf_SUCCESS = 0,                // No error  
            rf_INVALID_PARAM = -1,         // Incorrect setting Port 
            rf_OPEN_NOT_EXIST = -2,        // COM-port is *** device is not installed (driver not loaded)
            rf_OPEN_ACCESS = -3,           // Error connecting COM-port
            rf_NOT_USB = -4,               // No driver installed WinUsb
            rf_OPEN_PORT = -5,             // Error connecting CUsbCom port
            rf_UNKNOWN_DEVICE = -6,        // Unknown device
            rf_DEVICE_NOT_FOUND = -7,      // Device not found
            rf_ALREADY_OPEN = -8,          // Device already connected

            rf_EEPROM_ERROR = -9,          // EEPROM error of the reader

            rf_DATA_ERROR = -10,           // Error data in sybchrobajte 0 pack of the first cluster locks

            rf_DEVICE_NOT_CONNECT = -11, // Device not connected
            rf_NO_CARD = -12,           // There is no type in the proximity card


            rf_DLL_NOT_INIT = -14,         // Init() Not caused       
            rf_NO_ANSWER_FOR_CMD = -15,    // No answer from the reader

            rf_DISPLAY_MODE_ERROR = -16,      // Incorrectly installed mode display unit. Valid values 0 - 3.
            rf_UNKNOWN_ERROR = -17,           // Unknown error
            rf_FAIL_GET_LIST_COM_PORT = -18,  // Failed to get a list of USB adapters or devices

            rf_PORT_NOT_OPEN = -19,           // The port is not open
            rf_ERROR_LICENSE_HARD = -20,      // Error licensed control unit
            rf_LICENSE_FINISHED = -21,        // temporary license for all devices has ended
            rf_LICENSE_NOT_VALID = -22,       // invalid license established in the device

            rf_CARD_NOT_FOUND = -30,          // Failed to identify the card with which they were trying to work (Clearkard, WrightCard, etc.)
            rf_BAD_PASSWORD = -31,            // Temic card password is not the same with the memo

            rf_ERROR_SAVE_CARD = -32,         // Error saving maintenance tags


            /// <summary>
            /// The gaps at -13 and between -22 and -30 have no named value; casting such a result
            /// yields an unnamed enum value.
            /// </summary>
            rf_ERROR_INIT_DLL = -40,          // Failed to initialize dll

            // Errors License
            els_no_info = 0x000,              // No license information
            els_ok = 0x0AA,                   // License installed
            els_none = 0x0FE,                 // No license
            els_conclude = 0x0FD,             // expired license
            els_hard_error = 0x0FC            // licensing device error

        };

        #endregion

        // License Control Unit
        public enum ELicenseStatus : uint
        {
            els_no_info = 0x000,         // No license information
            els_ok = 0x0AA,              // License installed
            els_none = 0x0FE,            // No license
            els_conclude = 0x0FD,        // expired license
            els_hard_error = 0x0FC       // licensing device error
        }; // = uint

        #endregion

        /// <summary>
        /// Only ReadCard and SetIndicationMode use this constant; the other imports spell the name
        /// out, so a rename must touch both.
        /// </summary>
        public const string ZpDllName = "RF1996.dll";

        // Card data flags (SCardInfo.Flags)
        public const uint FCI_TEMIC = 0x01;
        /// <summary>
        /// These are the masks the getters in SCardInfo test.
        /// </summary>
        public const uint FCI_EM_MARINE = 0x02;
        public const uint FCI_LIMIT_LOCKS = 0x04;
        public const uint FCI_LOCK_INFO = 0x08;

        #region METHODS
        #region RF1996_Interface
        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Init();

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsDeviceOpen();

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SearchDevice();

        /// <summary>
        /// Port name is passed as a wide string to match the W entry point.
        /// </summary>
        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OpenDeviceW([MarshalAs(UnmanagedType.LPWStr)]string s);

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CloseDevice();

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceInfoW(ref SDeviceInfoW DevInfo);

        [DllImport(ZpDllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReadCard(ref SCardInfo CardInfo);

        [DllImport(ZpDllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetIndicationMode(int mode);

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDisplay(int fRed, int fGreen);

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDisplayRed(int fRed);

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDisplayGreen(int fGreen);

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ClearCard();

        /// <summary>
        /// Window handle and message id to be posted on card events; the handle must outlive the
        /// registration.
        /// </summary>
        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetModeSelectMsg(IntPtr hWnd, int Msg, int Delay);

        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetModeSelectEvent(uint hEvent, int Delay);

        /// <summary>
        /// The array must hold the 8 bytes read into EmMarineCode.
        /// </summary>
        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitCard(byte[] EmMarineCode);

        //	Specifies the value to which you want to init the maximum number of group locks connected.
        //	Valid values 1, 2, 3, 4
        //       1 - Write group of locks 1 
        //       2 - Write group of locks 1, 2;
        //       3 - Write group of locks 1, 2, 3;
        //       4 - Write a group of locks 1, 2, 3, 4. don't care what group of locks will indicate when opening. 
        //        INITIALIZATION
        [DllImport("RF1996.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteCard(int LimitLocks);
        #endregion Methods
        #endregion METHODS
    };
}
