/*
 * Runs AMANFiscalPrinterManager against an AmanServer on a free local port and checks the
 * documents the server writes to its journal. Each test gets a fresh temp folder from
 * DeviceJournals and a data file listing two cashiers. It also gets the static cashier credentials
 * the manager logs in with. Building the manager logs in, so a bad password fails at construction.
 * Printer() builds the manager and also stores it in the field, so Dispose can release it before
 * the server and folder go.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.FiscalPrinters;
using Servers;
using Xunit;

namespace BralaZa.Tests.Hardware
{
    /// <summary>AMANFiscalPrinterManager against the AMAN cloud register stand-in; results read from its journal.</summary>
    public class AmanFiscalPrinterTests : IDisposable
    {
        /// <summary>
        /// Declared before prefix and run before the constructor body, so the temp folder exists
        /// and the shared cashier is reset before anything uses them.
        /// </summary>
        readonly DeviceJournals journals = new DeviceJournals();
        readonly string prefix = "http://127.0.0.1:" + TestPorts.Free() + "/";
        readonly string dataFile;
        AmanServer server;
        AMANFiscalPrinterManager printer;

        public AmanFiscalPrinterTests()
        {
            dataFile = Path.Combine(journals.Folder, "aman.json");
            // Both cashiers share the password secret, so switching cashier needs no new password.
            File.WriteAllText(dataFile, "{\"cashiers\":[{\"email\":\"kassir@example.com\",\"password\":\"secret\"},{\"email\":\"senior@example.com\",\"password\":\"secret\"}]}");
            StartServer();
            FiscalPrinterManagerBase.CashierName = "kassir@example.com";
            FiscalPrinterManagerBase.CashierPassword = "secret";
        }

        /// <summary>
        /// Kept apart so a test can dispose the server and start a new one on the same prefix and
        /// data file.
        /// </summary>
        void StartServer()
        {
            server = new AmanServer(prefix, dataFile) { JournalPath = Path.Combine(journals.Folder, "aman.txt") };
            server.Start();
        }

        AMANFiscalPrinterManager Printer() => printer = new AMANFiscalPrinterManager(prefix + "ru/api/v2/", null);

        public void Dispose()
        {
            // The null-conditional covers tests that never built a manager or whose construction
            // threw.
            printer?.Dispose();
            server.Dispose();
            journals.Dispose();
        }

        string[] Documents => journals.Documents("aman.txt");

        [Fact]
        public void SaleWithDiscountAndMarkedRowIsRegistered()
        {
            Printer().PrintFiscalDocument(new FiscalCheck
            {
                CashPayment = 300,
                CardPayment = 150,
                AdditionalInfo = "Заказ 15",
                CheckRows = new List<CheckRow>
                {
                    new CheckRow { GoodsName = "Молоко", Price = 100, PriceWithDiscount = 90, Qty = 3, DiscountValue = 30 },
                    new CheckRow { GoodsName = "Сигареты", Price = 150, PriceWithDiscount = 150, Qty = 1, MarkingCode = "0104600000000017215abcdefg" }
                }
            });

            var receipt = Documents.Single(d => d.StartsWith("ЧЕК"));
            Assert.Contains("КАССИР: kassir@example.com", receipt);
            Assert.Contains("ПРОДАЖА", receipt);
            // Traced: 90.00 x 3 = 270.00, plus 150.00 gives 420.00. Cash 300 plus card 150 is
            // 450.00, so the change is 30.00.
            Assert.Contains("Молоко  90.00 x 3 = 270.00", receipt);
            Assert.Contains("Сигареты  150.00 x 1 = 150.00", receipt);
            Assert.Contains("ИТОГО: 420.00", receipt);
            Assert.Contains("КАРТА: 150.00", receipt);
            Assert.Contains("СДАЧА: 30.00", receipt);
            Assert.Contains("КОММЕНТАРИЙ: Заказ 15", receipt);
        }

        [Fact]
        public void ReturnCashInOutAndReports()
        {
            Printer().InsertCash(1000.5m);
            printer.RemoveCash(200);
            printer.Return(new BuyReturn { ProductName = "Молоко", Price = 90, Qty = 2, PayType = 0 });
            printer.Return(new BuyReturn { ProductName = "Хлеб", Price = 40, Qty = 1, PayType = 1 });
            printer.PrintXReport();
            printer.PrintZReport();

            var docs = Documents;
            Assert.Contains(docs, d => d.StartsWith("ВНЕСЕНИЕ") && d.Contains("СУММА: 1000.50"));
            Assert.Contains(docs, d => d.StartsWith("ИЗЪЯТИЕ") && d.Contains("СУММА: 200.00"));
            Assert.Contains(docs, d => d.Contains("ВОЗВРАТ ПРОДАЖИ") && d.Contains("Молоко  90.00 x 2 = 180.00") && d.Contains("НАЛИЧНЫЕ: 180.00"));
            Assert.Contains(docs, d => d.Contains("ВОЗВРАТ ПРОДАЖИ") && d.Contains("КАРТА: 40.00"));
            // The returns are 180.00 in cash plus 40.00 by card, 220.00 in all. The drawer holds
            // 1000.50 - 200.00 - 180.00 = 620.50, since the card return takes no cash.
            Assert.Contains(docs, d => d.StartsWith("X-ОТЧЕТ") && d.Contains("ВОЗВРАТЫ: 220.00") && d.Contains("НАЛИЧНЫХ В КАССЕ: 620.50"));
            Assert.StartsWith("Z-ОТЧЕТ", docs.Last());

            // The shift is closed now: a second Z report is refused with the server's message.
            var ex = Assert.ThrowsAny<Exception>(() => printer.PrintZReport());
            Assert.Contains("Смена не открыта", ex.Message);
        }

        [Fact]
        public void ShiftStateIsNotOfferedAndPaperIsAlwaysThere()
        {
            Printer();
            Assert.Throws<NotImplementedException>(() => printer.DayOpened());
            Assert.True(printer.IsPaperPresent());
        }

        [Fact]
        public void WrongPasswordStopsTheConnection()
        {
            FiscalPrinterManagerBase.CashierPassword = "wrong";
            var ex = Assert.Throws<ArgumentException>(() => Printer());
            Assert.Contains("Неверный email или пароль", ex.Message);
        }

        [Fact]
        public void LostTokenLeadsToANewLogin()
        {
            Printer();
            // A restarted service knows no token any more.
            server.Dispose();
            // The new server reads the same data file, so the cashier still exists and a fresh
            // login can succeed.
            StartServer();

            // The test makes no extra call here, so the deposit only succeeds if the manager logs
            // in again by itself after its old token is refused.
            printer.InsertCash(100);
            Assert.Contains(Documents, d => d.StartsWith("ВНЕСЕНИЕ") && d.Contains("kassir@example.com"));
        }

        [Fact]
        public void NewCashierLogsInForTheNextOperation()
        {
            Printer().InsertCash(100);
            printer.SetCashierName("senior@example.com");
            printer.InsertCash(50);

            var deposits = Documents.Where(d => d.StartsWith("ВНЕСЕНИЕ")).ToArray();
            Assert.Contains("КАССИР: kassir@example.com", deposits[0]);
            Assert.Contains("КАССИР: senior@example.com", deposits[1]);
        }

        [Fact]
        public void RefusedWithdrawalKeepsTheCash()
        {
            Printer().InsertCash(100);
            // 150 exceeds the 100 deposited; the X report afterwards must still show 100.00,
            // proving the refusal moved no cash.
            var ex = Assert.ThrowsAny<Exception>(() => printer.RemoveCash(150));
            Assert.Contains("Недостаточно наличных", ex.Message);
            printer.PrintXReport();
            Assert.Contains("НАЛИЧНЫХ В КАССЕ: 100.00", Documents.Last());
        }
    }
}
