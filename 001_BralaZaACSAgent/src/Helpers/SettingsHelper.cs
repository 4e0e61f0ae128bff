/*
 * Fills the shared SettingsData.Instant object at load and writes it back on save. Most values are
 * key/value pairs in the SQLite store, read through GetString, GetInt and GetBool, which return a
 * default when a value is missing or does not parse. UpdateInterval and three feature flags come
 * from the app.config appSettings section instead. The FR and controller lists are loaded and
 * saved as whole lists. SaveSettings writes each SQLite-backed value as text in the form those
 * readers parse back. Calling it before InitSettings would store whatever SettingsData holds at
 * that moment.
 */
using BralaZa.ACSAgent.Data;
using System;
using System.Configuration;
using System.IO;

namespace BralaZa.ACSAgent.Helpers
{
    /// <summary>
    /// Класс помощник для работы с настройками системы
    /// </summary>
    public class SettingsHelper
    {
        /// <summary>
        /// Читает все настройки системы
        /// </summary>
        public static void InitSettings()
        {
            // Runs before any setting is read here, so every read below sees what it places in the
            // store.
            SQLiteProvider.MigrateSettingsFromProperties();

            // Enum settings are stored as integers and cast back; a missing or unparsable value
            // becomes 0, or 2 for HowToCheckAccess.
            SettingsData.Instant.ControllersType = (Common.ACSControllerType)GetInt("ControllersType");

            SettingsData.Instant.HowToCheckAccess = (Common.CheckAccessMode)GetInt("HowToCheckAccess", 2);

            //при загрузке подставляем дефолтное значение
            SettingsData.Instant.PortForExternalTCPCommands = GetInt("PortForExternalTCPCommands");

            //string
            SettingsData.Instant.SKDServerIPAdress = GetString("SKDServerIPAdress");
            SettingsData.Instant.SKDServerPort = GetInt("SKDServerPort");
            SettingsData.Instant.LogFilePath = GetString("LogFilePath");

            // An empty path or the bare drive root falls back to a Logs folder under the
            // application's base directory, and SaveSettings later persists this substituted path.
            if (string.IsNullOrEmpty(SettingsData.Instant.LogFilePath) || SettingsData.Instant.LogFilePath == @"C:\")
            {
                SettingsData.Instant.LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            }

            SettingsData.Instant.LogToFileLevel = (Common.MinLogLevel)GetInt("LogToFileLevel");
            SettingsData.Instant.LogToWindowLevel = (Common.MinLogLevel)GetInt("LogToWindowLevel");

            SettingsData.Instant.ACSSystemLogin = GetString("ACSSystemLogin");
            SettingsData.Instant.ACSSystemPassword = GetString("ACSSystemPassword");
            SettingsData.Instant.KeyValidPeriod = GetInt("KeyValidPeriod");
            // A missing or unparsable PassQty gives 1 rather than the GetInt default of 0.
            SettingsData.Instant.PassQty = GetInt("PassQty", 1);
            SettingsData.Instant.IsMultiplyPass = GetBool("IsMultiplyPass");
            SettingsData.Instant.MarkPassWhenOpen = GetBool("MarkPassWhenOpen");
            // The 3000 default covers only a missing or unparsable value; a stored "0" parses
            // successfully and is handled by the check further down.
            SettingsData.Instant.PassDuration = GetInt("PassDuration", 3000);
            SettingsData.Instant.CheckAccessExternalMethod = GetString("CheckAccessExternalMethod");
            SettingsData.Instant.IsOnlyByReserve = GetBool("IsOnlyByReserve");

            SettingsData.Instant.FaceVerificationType = (Common.FaceVerificationType)GetInt("FaceVerificationType");

            SettingsData.Instant.IsNeedOpenedVisitToAccess = GetBool("IsNeedOpenedVisitToAccess");
            SettingsData.Instant.IsAllowRepass = GetBool("IsAllowRepass");
            SettingsData.Instant.IsAllowExitToAll = GetBool("IsAllowExitToAll");
            SettingsData.Instant.MinSummToAllowPass = GetInt("MinSummToAllowPass");

            SettingsData.Instant.IsNeedNotToCheckScheduleOnExit = GetBool("IsNeedNotToCheckScheduleOnExit");

            // A missing or invalid value gives a timeout of 5.
            SettingsData.Instant.ExternalApiTimeoutSec = GetInt("ExternalApiTimeoutSec", 5);

            int updateInterval;
            // These four values come from app.config, not from the SQLite store, and SaveSettings
            // writes none of them back.
            if (int.TryParse(ConfigurationManager.AppSettings["UpdateInterval"], out updateInterval))
            {
                SettingsData.Instant.UpdateCustomersDataInterval = updateInterval;
            }
            else
            {
                // A missing or non-numeric UpdateInterval gives 30.
                SettingsData.Instant.UpdateCustomersDataInterval = 30;
            }

            bool isTransactionIdUse;
            // When the key is missing or is not a valid bool, the property keeps the value
            // SettingsData already held; the same applies to the two flags below.
            if (bool.TryParse(ConfigurationManager.AppSettings["IsTransactionIdUse"], out isTransactionIdUse))
            {
                SettingsData.Instant.IsTransactionIdUse = isTransactionIdUse;
            }

            bool isSaleItemIdUse;
            if (bool.TryParse(ConfigurationManager.AppSettings["IsSaleItemIdUse"], out isSaleItemIdUse))
            {
                SettingsData.Instant.IsSaleItemIdUse = isSaleItemIdUse;
            }

            bool isSaleItemBarcodeUse;
            if (bool.TryParse(ConfigurationManager.AppSettings["IsSaleItemBarcodeUse"], out isSaleItemBarcodeUse))
            {
                SettingsData.Instant.IsSaleItemBarcodeUse = isSaleItemBarcodeUse;
            }

            // The date is stored as the Int64 from DateTime.ToBinary, as SaveSettings writes it,
            // and FromBinary restores it with its DateTimeKind. Empty or non-numeric text leaves
            // the current value untouched.
            string updateClientsDateStr = GetString("UpdateClientsDate");
            if (!string.IsNullOrEmpty(updateClientsDateStr))
            {
                long updateClientsDate;
                if (long.TryParse(updateClientsDateStr, out updateClientsDate))
                {
                    SettingsData.Instant.UpdateClientsDate = DateTime.FromBinary(updateClientsDate);
                }
            }

            // A stored zero is replaced with 3000, so PassDuration is never 0 after loading; a
            // negative stored value still passes through.
            if (SettingsData.Instant.PassDuration == 0)
            {
                SettingsData.Instant.PassDuration = 3000;
            }

            // The FR and controller lists are read as whole lists, separately from the key/value
            // settings.
            SettingsData.Instant.FrData = SQLiteProvider.GetListFrData();
            SettingsData.Instant.PercoControllersData = SQLiteProvider.GetListPercoC01Data();
            SettingsData.Instant.SigurControllersData = SQLiteProvider.GetListSigurData();
        }

        /// <summary>
        /// Сохраняет все настройки системы
        /// </summary>
        public static void SaveSettings()
        {
            // Enums are written as integer text so that GetInt and the casts in InitSettings read
            // them back unchanged.
            SQLiteProvider.SetSetting("ControllersType", ((int)SettingsData.Instant.ControllersType).ToString());
            SQLiteProvider.SetSetting("HowToCheckAccess", ((int)SettingsData.Instant.HowToCheckAccess).ToString());
            SQLiteProvider.SetSetting("PortForExternalTCPCommands", SettingsData.Instant.PortForExternalTCPCommands.ToString());
            SQLiteProvider.SetSetting("SKDServerIPAdress", SettingsData.Instant.SKDServerIPAdress);
            SQLiteProvider.SetSetting("SKDServerPort", SettingsData.Instant.SKDServerPort.ToString());
            SQLiteProvider.SetSetting("LogFilePath", SettingsData.Instant.LogFilePath);
            SQLiteProvider.SetSetting("LogToFileLevel", ((int)SettingsData.Instant.LogToFileLevel).ToString());
            SQLiteProvider.SetSetting("LogToWindowLevel", ((int)SettingsData.Instant.LogToWindowLevel).ToString());
            SQLiteProvider.SetSetting("ACSSystemLogin", SettingsData.Instant.ACSSystemLogin);
            SQLiteProvider.SetSetting("ACSSystemPassword", SettingsData.Instant.ACSSystemPassword);
            SQLiteProvider.SetSetting("KeyValidPeriod", SettingsData.Instant.KeyValidPeriod.ToString());
            SQLiteProvider.SetSetting("PassQty", SettingsData.Instant.PassQty.ToString());
            // bool.ToString gives "True" or "False", which bool.TryParse in GetBool accepts
            // regardless of case.
            SQLiteProvider.SetSetting("IsMultiplyPass", SettingsData.Instant.IsMultiplyPass.ToString());
            SQLiteProvider.SetSetting("MarkPassWhenOpen", SettingsData.Instant.MarkPassWhenOpen.ToString());
            SQLiteProvider.SetSetting("PassDuration", SettingsData.Instant.PassDuration.ToString());
            SQLiteProvider.SetSetting("CheckAccessExternalMethod", SettingsData.Instant.CheckAccessExternalMethod);
            SQLiteProvider.SetSetting("IsOnlyByReserve", SettingsData.Instant.IsOnlyByReserve.ToString());
            SQLiteProvider.SetSetting("FaceVerificationType", ((int)SettingsData.Instant.FaceVerificationType).ToString());
            // Stored as the ToBinary Int64 so that InitSettings can rebuild it with
            // DateTime.FromBinary.
            SQLiteProvider.SetSetting("UpdateClientsDate", SettingsData.Instant.UpdateClientsDate.ToBinary().ToString());
            SQLiteProvider.SetSetting("IsNeedOpenedVisitToAccess", SettingsData.Instant.IsNeedOpenedVisitToAccess.ToString());
            SQLiteProvider.SetSetting("IsAllowRepass", SettingsData.Instant.IsAllowRepass.ToString());
            SQLiteProvider.SetSetting("IsAllowExitToAll", SettingsData.Instant.IsAllowExitToAll.ToString());
            SQLiteProvider.SetSetting("MinSummToAllowPass", SettingsData.Instant.MinSummToAllowPass.ToString());
            SQLiteProvider.SetSetting("IsNeedNotToCheckScheduleOnExit", SettingsData.Instant.IsNeedNotToCheckScheduleOnExit.ToString());
            SQLiteProvider.SetSetting("ExternalApiTimeoutSec", SettingsData.Instant.ExternalApiTimeoutSec.ToString());

            // The lists are passed whole to the provider, mirroring the three list loads at the
            // end of InitSettings.
            SQLiteProvider.UpdateFrDataList(SettingsData.Instant.FrData);
            SQLiteProvider.UpdatePercoC01DataList(SettingsData.Instant.PercoControllersData);
            SQLiteProvider.UpdateSigurDataList(SettingsData.Instant.SigurControllersData);
        }

        // ---- Вспомогательные методы для типизированного чтения конфигурации ----

        /// <summary>
        /// Читает строковое значение настройки
        /// </summary>
        private static string GetString(string key, string defaultValue = "")
        {
            // The default goes straight to SQLiteProvider.GetSetting; no parsing or check is done
            // here.
            return SQLiteProvider.GetSetting(key, defaultValue);
        }

        /// <summary>
        /// Читает целочисленное значение настройки
        /// </summary>
        private static int GetInt(string key, int defaultValue = 0)
        {
            // Null is passed as the provider default, and int.TryParse rejects null, empty and
            // non-numeric text: "15" gives 15, while "abc" gives defaultValue.
            string val = SQLiteProvider.GetSetting(key, null);
            return int.TryParse(val, out int result) ? result : defaultValue;
        }

        /// <summary>
        /// Читает логическое значение настройки
        /// </summary>
        private static bool GetBool(string key, bool defaultValue = false)
        {
            // "True" and "false" parse, but "1" or "yes" do not and give defaultValue.
            string val = SQLiteProvider.GetSetting(key, null);
            return bool.TryParse(val, out bool result) ? result : defaultValue;
        }

        /// <summary>
        /// Читает decimal-значение настройки
        /// </summary>
        private static decimal GetDecimal(string key, decimal defaultValue = 0)
        {
            // Works the same way for decimals, with parsing that follows the current culture's
            // number format.
            string val = SQLiteProvider.GetSetting(key, null);
            return decimal.TryParse(val, out decimal result) ? result : defaultValue;
        }
    }
}
