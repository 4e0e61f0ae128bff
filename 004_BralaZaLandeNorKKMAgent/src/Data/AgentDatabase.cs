/*
 * Locates the agent's SQLite file beside the application binaries and builds its schema: tables
 * for sold marking codes, offline sale headers, their line items, and products. Initialize has to
 * run before any repository call, because each repository opens a connection from ConnectionString
 * and expects these tables to exist. Every statement is CREATE TABLE IF NOT EXISTS, so running it
 * on each start leaves existing data untouched. After the schema is in place, a product list may
 * be imported from JSON.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public static class AgentDatabase
    {
        /// <summary>
        /// Resolved against AppDomain.CurrentDomain.BaseDirectory, so the file sits in the install
        /// folder whatever the working directory is.
        /// </summary>
        public static string DbPath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agent.db");
            }
        }

        public static string ConnectionString
        {
            get
            {
                return "Data Source=" + DbPath;
            }
        }

        public static void Initialize()
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                var cmd = conn.CreateCommand();

                // OfflineSaleItems refers to OfflineSales only by the SaleId value, with no
                // foreign key. SoldMarkings rejects a second row with the same MarkingCode.
                cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS SoldMarkings
            (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                MarkingCode TEXT NOT NULL UNIQUE,
                SaleDate TEXT NOT NULL,
                Source TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS OfflineSales
            (
                Id TEXT PRIMARY KEY,
                SaleDate TEXT NOT NULL,

                ClientName TEXT,
                ClientPhone TEXT,

                CashPayment REAL NOT NULL,
                CardPayment REAL NOT NULL,
                TotalAmount REAL NOT NULL,

                ExportedToCrm INTEGER NOT NULL DEFAULT 0,
                ExportedAt TEXT
            );

            CREATE TABLE IF NOT EXISTS OfflineSaleItems
            (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,

                SaleId TEXT NOT NULL,

                ProductName TEXT NOT NULL,

                Qty REAL NOT NULL,
                Price REAL NOT NULL,

                MarkingCode TEXT,
                IndustryInfo TEXT,
                ProcessingMode INTEGER
            );

            CREATE TABLE IF NOT EXISTS Products
            (
                Gtin TEXT PRIMARY KEY,
                Name TEXT NOT NULL,
                Unit TEXT NOT NULL,
                DefaultPrice REAL NOT NULL,
                IsMarked INTEGER NOT NULL,
                PaymentItemSign INTEGER NOT NULL DEFAULT 1
            );
            ";

                cmd.ExecuteNonQuery();
            }

            // Runs after the schema connection is closed and the Products table exists, because
            // the import first counts the rows in that table.
            ProductMigration.ImportJsonIfNeeded();
        }

    }
}
