/*
 * Keeps the agent's local store in one SQLite file: settings as key/value rows, controller lists
 * as JSON text, keys, and the journal of pass events. Each public method opens its own connection
 * through Open, builds one statement through Command and closes it again, so no connection or
 * transaction spans two calls. Dates are stored as whole Unix seconds and read back as local time.
 * Numeric keys are normalized through decimal both when checked by cheque and when decremented, so
 * both paths look up the same text.
 */
using BralaZa.ACSAgent.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Локальная база агента: файл SQLite рядом с программой. Соединение открывается на каждый
    /// вызов, таблицы создаются, если их нет.
    /// </summary>
    public static class SQLiteProvider
    {
        /// <summary>
        /// UTC epoch used in both directions: ConvertToUnixTimestamp subtracts it, and
        /// GetListACSEventsData adds the stored seconds back to it.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string DbPath
        {
            // Resolved against the program folder rather than the current directory, so the file
            // is found wherever the process was started from.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acsagent.db"); }
        }

        private static SQLiteConnection Open()
        {
            // Existence is checked before opening, because opening a connection creates an empty
            // file and a later check would always see it.
            var isNew = !File.Exists(DbPath);
            var conn = new SQLiteConnection("Data Source=" + DbPath);
            conn.Open();
            if (isNew)
            {
                // Only a brand-new file gets its tables here. An existing file that lacks tables
                // is covered by MigrateSettingsFromProperties, which calls CreateTables again.
                CreateTables(conn);
            }
            return conn;
        }

        private static void CreateTables(SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Every statement uses IF NOT EXISTS, so running the script on a full database
                // changes nothing. Key and Number are primary keys: a duplicate insert into
                // Barcodes fails, while Settings writes rely on INSERT OR REPLACE.
                cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS Settings
            (
                Key TEXT PRIMARY KEY,
                Value TEXT
            );

            CREATE TABLE IF NOT EXISTS ControllerLists
            (
                ListName TEXT PRIMARY KEY,
                Data TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS Barcodes
            (
                Number TEXT PRIMARY KEY,
                DateFrom INTEGER NOT NULL,
                DateTill INTEGER NOT NULL,
                IsActive INTEGER NOT NULL,
                PassQty INTEGER NOT NULL,
                PersonName TEXT
            );

            CREATE TABLE IF NOT EXISTS ACSEvents
            (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Date INTEGER NOT NULL,
                EventType INTEGER NOT NULL,
                Direction INTEGER NOT NULL,
                BarcodeNumber TEXT,
                PersonName TEXT,
                ControllerName TEXT,
                ActuatorNumber INTEGER NOT NULL,
                IsRepass INTEGER NOT NULL,
                Description TEXT
            );
            ";
                cmd.ExecuteNonQuery();
            }
        }

        private static SQLiteCommand Command(SQLiteConnection conn, string sql, params object[] nameValuePairs)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        private static object Scalar(string sql, params object[] nameValuePairs)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, nameValuePairs))
            {
                var value = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matched and DBNull when the column was
                // NULL. Both become null, so callers test a single value.
                return value == DBNull.Value ? null : value;
            }
        }

        private static void Execute(string sql, params object[] nameValuePairs)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, nameValuePairs))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// У агента нет старых настроек приложения для переноса: метод готовит базу к первому чтению.
        /// </summary>
        public static void MigrateSettingsFromProperties()
        {
            using (var conn = Open())
            {
                // Runs even when Open found the file already present, so an existing database
                // gains any table it lacks.
                CreateTables(conn);
            }
        }

        public static string GetSetting(string key, string defaultValue)
        {
            var value = Scalar("SELECT Value FROM Settings WHERE Key=@key", "@key", key);
            // Both a missing key and a stored NULL return defaultValue.
            return value == null ? defaultValue : (string)value;
        }

        public static void SetSetting(string key, string value)
        {
            // INSERT OR REPLACE overwrites the row with the same key, so saving a setting twice
            // leaves one row.
            Execute("INSERT OR REPLACE INTO Settings (Key, Value) VALUES (@key, @value)", "@key", key, "@value", value);
        }

        private static List<T> GetList<T>(string listName)
        {
            var data = (string)Scalar("SELECT Data FROM ControllerLists WHERE ListName=@name", "@name", listName);
            // A list that was never saved reads back as a new empty list, not null.
            return data == null ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(data);
        }

        private static void UpdateList<T>(string listName, List<T> list)
        {
            // A null list is stored as an empty JSON array, so the next read also gets an empty
            // list.
            Execute("INSERT OR REPLACE INTO ControllerLists (ListName, Data) VALUES (@name, @data)",
                "@name", listName, "@data", JsonConvert.SerializeObject(list ?? new List<T>()));
        }

        public static List<PercoC01ControllerData> GetListPercoC01Data()
        {
            return GetList<PercoC01ControllerData>("PercoC01");
        }

        public static void UpdatePercoC01DataList(List<PercoC01ControllerData> list)
        {
            UpdateList("PercoC01", list);
        }

        public static List<FrData> GetListFrData()
        {
            return GetList<FrData>("Fr");
        }

        public static void UpdateFrDataList(List<FrData> list)
        {
            UpdateList("Fr", list);
        }

        public static List<SigurControllerData> GetListSigurData()
        {
            return GetList<SigurControllerData>("Sigur");
        }

        public static void UpdateSigurDataList(List<SigurControllerData> list)
        {
            UpdateList("Sigur", list);
        }

        public static bool IsBacodeAlreadyPresentInDB(BarcodeData barcode)
        {
            // COUNT(*) comes back as a 64-bit integer, hence Convert.ToInt64 before the
            // comparison.
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM Barcodes WHERE Number=@number", "@number", barcode.Number)) > 0;
        }

        public static void AddBarcodeToDB(BarcodeData barcode)
        {
            // PersonName is not written here, so a key added this way reads back with a null
            // person name.
            Execute("INSERT INTO Barcodes (Number, DateFrom, DateTill, IsActive, PassQty) VALUES (@number, @from, @till, @active, @qty)",
                "@number", barcode.Number,
                "@from", ConvertToUnixTimestamp(barcode.DateFrom),
                "@till", ConvertToUnixTimestamp(barcode.DateTill),
                "@active", barcode.IsActive ? 1 : 0,
                "@qty", barcode.PassQty);
        }

        /// <summary>
        /// Ключ пускает, если он есть в базе, активен, сейчас внутри DateFrom..DateTill и у него
        /// остались проходы (при IsMultiplyPass проходы не считаются).
        /// </summary>
        public static bool CheckExternalBarcode(string barcode, out string personName)
        {
            personName = null;
            // Both date bounds are inclusive and compared in whole seconds. With IsMultiplyPass
            // off, a key whose PassQty is 0 matches no row and the method returns false. With it
            // on, PassQty is not checked at all.
            using (var conn = Open())
            using (var cmd = Command(conn,
                "SELECT PersonName FROM Barcodes WHERE Number=@number AND IsActive=1 AND DateFrom<=@now AND DateTill>=@now AND (@multiply=1 OR PassQty>0)",
                "@number", barcode,
                "@now", ConvertToUnixTimestamp(DateTime.Now),
                "@multiply", SettingsData.Instant.IsMultiplyPass ? 1 : 0))
            using (var reader = cmd.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return false;
                }
                // A matching row whose PersonName is NULL still returns true, with personName left
                // null.
                personName = reader.IsDBNull(0) ? null : reader.GetString(0);
                return true;
            }
        }

        /// <summary>
        /// Ключ по чеку - число, которое касса передала по TCP; сверяется в том же нормализованном
        /// виде, в каком его сохранила команда. Не число - исключение FormatException.
        /// </summary>
        public static bool CheckAccessByCheque(string barcode)
        {
            var number = decimal.Parse(barcode);
            string personName;
            // For example, "007" parses to 7 and is looked up as "7". The person name found is
            // discarded.
            return CheckExternalBarcode(number.ToString(), out personName);
        }

        /// <summary>
        /// Ключ-число списывается в том же нормализованном виде, в каком его сохранила команда
        /// ("0800001" - это 800001), как и при проверке по чеку.
        /// </summary>
        public static void DecrimentPassQtyByBarcode(string barcode)
        {
            decimal number;
            // Only a key with PassQty above zero is decremented, so the count stops at zero. Text
            // that does not parse as a number is used as given, and an unknown key updates no row.
            Execute("UPDATE Barcodes SET PassQty=PassQty-1 WHERE Number=@number AND PassQty>0",
                "@number", decimal.TryParse(barcode, out number) ? number.ToString() : barcode);
        }

        public static string GetPersonName(string barcode)
        {
            // Looks the number up exactly as given, without decimal normalization. An unknown key
            // or a NULL name gives null.
            return (string)Scalar("SELECT PersonName FROM Barcodes WHERE Number=@number", "@number", barcode);
        }

        public static void AddACSEventToDB(ACSEvent evnt)
        {
            // Enums are stored as their integer values and the controller only by Name.
            // GetListACSEventsData later rebuilds a controller object that holds just that name.
            Execute(@"INSERT INTO ACSEvents (Date, EventType, Direction, BarcodeNumber, PersonName, ControllerName, ActuatorNumber, IsRepass, Description)
                VALUES (@date, @type, @direction, @barcode, @person, @controller, @actuator, @repass, @description)",
                "@date", ConvertToUnixTimestamp(evnt.Date),
                "@type", (int)evnt.Type,
                "@direction", (int)evnt.Direction,
                "@barcode", evnt.Barcode,
                "@person", evnt.PersonName,
                "@controller", evnt.Controller != null ? evnt.Controller.Name : null,
                "@actuator", evnt.ActuatorNumber,
                "@repass", evnt.IsRepass ? 1 : 0,
                "@description", evnt.Description);
        }

        /// <summary>
        /// whereTail - условие отбора, которое строит форма списка событий (" WHERE ..." или пусто).
        /// </summary>
        public static List<ACSEvent> GetListACSEventsData(string whereTail)
        {
            var result = new List<ACSEvent>();
            // whereTail is pasted between the table name and ORDER BY, so it must start with a
            // space or be empty. Newest events come first, and events in the same second are
            // ordered by the larger Id.
            using (var conn = Open())
            using (var cmd = Command(conn,
                "SELECT Date, EventType, Direction, BarcodeNumber, PersonName, ControllerName, ActuatorNumber, IsRepass, Description FROM ACSEvents"
                + whereTail + " ORDER BY Date DESC, Id DESC"))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Dates come back at whole-second precision in local time, since only Unix
                    // seconds were stored.
                    result.Add(new ACSEvent
                    {
                        Date = UnixEpoch.AddSeconds(reader.GetInt64(0)).ToLocalTime(),
                        Type = (EventType)reader.GetInt32(1),
                        Direction = (Direction)reader.GetInt32(2),
                        Barcode = reader.IsDBNull(3) ? null : reader.GetString(3),
                        PersonName = reader.IsDBNull(4) ? null : reader.GetString(4),
                        Controller = reader.IsDBNull(5) ? null : new ACSControllerData { Name = reader.GetString(5) },
                        ActuatorNumber = reader.GetInt32(6),
                        IsRepass = reader.GetInt32(7) != 0,
                        Description = reader.IsDBNull(8) ? null : reader.GetString(8)
                    });
                }
            }
            return result;
        }

        public static long ConvertToUnixTimestamp(DateTime date)
        {
            // Floor rounds toward the earlier time: 90.7 seconds after the epoch gives 90, and 0.3
            // seconds before it gives -1. ToUniversalTime treats a Local or Unspecified value as
            // local time.
            return (long)Math.Floor((date.ToUniversalTime() - UnixEpoch).TotalSeconds);
        }
    }
}
