/*
 * Drives AzimuthFiscalPrinterManager on COM3 with cashier Петрова. Printed documents are read from
 * the journal named by the AZIMUTH_JOURNAL environment variable, and the manager's ResultCode is
 * read after calls. The variable is set before the manager is built. It is cleared in Dispose
 * after the device is released, and DeviceJournals supplies a fresh temp folder per test. Sale and
 * Row build cash checks whose rows are counted in шт, each with an optional discount value and
 * type. Refused operations surface as ArgumentException carrying the register's message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.FiscalPrinters;
using Xunit;

namespace BralaZa.Tests.Hardware
{
    /// <summary>AzimuthFiscalPrinterManager on the Azimuth.dll stand-in (stubs/Azimuth); results read from its journal.</summary>
    public class NativeAzimuthTests : IDisposable
    {
        readonly DeviceJournals journals = new DeviceJournals();
        readonly AzimuthFiscalPrinterManager printer;

        public NativeAzimuthTests()
        {
            Environment.SetEnvironmentVariable("AZIMUTH_JOURNAL", Path.Combine(journals.Folder, "azimuth.txt"));
            printer = new AzimuthFiscalPrinterManager("COM3", "Петрова");
        }

        public void Dispose()
        {
            // The device is released before the folder it journals to is deleted.
            printer.ReleaseDevice();
            Environment.SetEnvironmentVariable("AZIMUTH_JOURNAL", null);
            journals.Dispose();
        }

        string[] Documents() => journals.Documents("azimuth.txt");

        static FiscalCheck Sale(decimal cash, params CheckRow[] rows) =>
            new FiscalCheck { CashPayment = cash, PayType = 0, CheckRows = rows.ToList() };

        /// <summary>
        /// DiscountName keeps its trailing space; it is printed after СКИДКА in the row's discount
        /// line.
        /// </summary>
        static CheckRow Row(string name, decimal price, double qty, decimal discount = 0, int discountType = 0) =>
            new CheckRow { GoodsName = name, Price = price, Qty = qty, CountUnit = "шт", DiscountValue = discount, DiscountType = discountType, DiscountName = "Скидка " };

        [Fact]
        public void SaleWithDiscountsIsRegisteredAndOpensTheDay()
        {
            Assert.False(printer.DayOpened());

            // Traced: 2 x 80.00 = 160.00 less 10.00. Then 1.5 x 50.00 = 75.00 less 7.50, as
            // discount 10 with type 1 takes a tenth of the row. The total is 217.50, and the
            // change from 500.00 is 282.50.
            printer.PrintFiscalDocument(Sale(500, Row("Молоко", 80, 2, 10), Row("Хлеб", 50, 1.5, 10, 1)));

            var receipt = Documents().Single();
            Assert.StartsWith("ЧЕК ПРОДАЖИ", receipt);
            Assert.Contains("КАССИР: Петрова", receipt);
            Assert.Contains("Молоко  2.000 шт x 80.00 = 160.00\n  СКИДКА Скидка -10.00", receipt);
            Assert.Contains("Хлеб  1.500 шт x 50.00 = 75.00\n  СКИДКА Скидка -7.50", receipt);
            Assert.Contains("НАЛИЧНЫМИ 500.00\nСДАЧА 282.50\nИТОГ 217.50", receipt);
            Assert.True(printer.DayOpened());
            Assert.Equal(0, printer.ResultCode);
        }

        [Fact]
        public void FailedRowCancelsTheReceiptAndTheNextSaleGoesThrough()
        {
            // Вода costs 30 but carries a 40 discount, so that row fails and the whole receipt is
            // annulled. The next sale proves no receipt stayed open.
            var ex = Assert.Throws<ArgumentException>(() => printer.PrintFiscalDocument(Sale(100, Row("Сок", 60, 1), Row("Вода", 30, 1, 40))));
            Assert.Contains("Обратная операция превысила итог прямой операции!", ex.Message);
            Assert.Contains("ДОКУМЕНТ АННУЛИРОВАН", Documents().Single());

            printer.PrintFiscalDocument(Sale(60, Row("Сок", 60, 1)));
            Assert.Contains("ИТОГ 60.00", Documents().Last());
        }

        [Fact]
        public void PaymentShortOfTheTotalIsRefused()
        {
            var ex = Assert.Throws<ArgumentException>(() => printer.PrintFiscalDocument(Sale(50, Row("Сок", 60, 1))));
            Assert.Contains("закрытии фискального документа", ex.Message);
            // 50 paid falls short of the 60 total; ResultCode keeps the failed close's code.
            Assert.Equal(0x000D, printer.ResultCode);
        }

        [Fact]
        public void CashInAndOutMoveTheDrawerAndCannotTakeMoreThanItHolds()
        {
            printer.InsertCash(1000);
            printer.RemoveCash(250.5m);
            // 800 exceeds the 749.50 left after 1000 in and 250.50 out. The refused payout writes
            // no document, so only two remain.
            var ex = Assert.Throws<ArgumentException>(() => printer.RemoveCash(800));
            Assert.Contains("Нет столько наличных", ex.Message);

            var docs = Documents();
            Assert.Equal(2, docs.Length);
            Assert.Contains("СУММА 1000.00\nВ КАССЕ 1000.00", docs[0]);
            Assert.StartsWith("ВЫПЛАТА", docs[1]);
            Assert.Contains("В КАССЕ 749.50", docs[1]);

            // The refused payout's code does not keep the Z report from closing the open day.
            printer.PrintZReport();
            Assert.False(printer.DayOpened());
            Assert.StartsWith("Z-ОТЧЕТ", Documents().Last());
        }

        [Fact]
        public void XReportCountsTheShiftAndZReportClosesIt()
        {
            printer.InsertCash(100);
            printer.PrintFiscalDocument(Sale(40, Row("Чай", 40, 1)));

            printer.PrintXReport();
            Assert.True(printer.DayOpened());
            printer.PrintZReport();
            Assert.False(printer.DayOpened());

            var docs = Documents();
            // By index: 0 is the deposit, 1 the receipt, 2 the X report, 3 the Z report. The
            // 140.00 is the 100 deposit plus the 40 cash sale.
            Assert.StartsWith("X-ОТЧЕТ", docs[2]);
            Assert.Contains("ПРОДАЖ 1 НА СУММУ 40.00\nВНЕСЕНО 100.00\nВЫПЛАЧЕНО 0.00\nВ КАССЕ 140.00", docs[2]);
            Assert.StartsWith("Z-ОТЧЕТ", docs[3]);
            Assert.Contains("СМЕНА 1 ЗАКРЫТА", docs[3]);
        }

        [Fact]
        public void ZReportOnAClosedDayOpensItFirst()
        {
            // A Z report on a closed day still ends with result 0. It prints one report with no
            // sales and leaves the day closed.
            printer.PrintZReport();

            Assert.Equal(0, printer.ResultCode);
            Assert.Contains("ПРОДАЖ 0 НА СУММУ 0.00", Documents().Single());
            Assert.False(printer.DayOpened());
        }

        [Fact]
        public void CashierAndSectionsAreSetOnlyWhileTheDayIsClosed()
        {
            printer.SetCashierName("Смирнов");
            printer.SetDepartaments(new List<Departament> { new Departament(2, "Бар") });
            var sale = Sale(30, Row("Кофе", 30, 1));
            sale.IsDevideBySections = true;
            sale.CheckRows[0].Departament = 2;
            printer.PrintFiscalDocument(sale);

            // The sale has opened the day, so this change is refused. It leaves result code 5376,
            // and the receipt keeps Смирнов.
            printer.SetCashierName("Орлов");
            Assert.Equal(5376, printer.ResultCode);

            var receipt = Documents().Single();
            Assert.Contains("КАССИР: Смирнов", receipt);
            // With IsDevideBySections set, the row is prefixed by its section number and the name
            // given through SetDepartaments.
            Assert.Contains("[2 Бар] Кофе  1.000 шт x 30.00 = 30.00", receipt);
        }

        [Fact]
        public void BarCodeIsPrintedAsAFreeDocumentBeforeTheReceipt()
        {
            var sale = Sale(10, Row("Жетон", 10, 1));
            sale.BarCode = 12345;
            printer.PrintFiscalDocument(sale);

            var docs = Documents();
            Assert.StartsWith("НЕФИСКАЛЬНЫЙ ДОКУМЕНТ", docs[0]);
            // The 12345 barcode appears padded to nine digits in a free document printed ahead of
            // the receipt.
            Assert.Contains("[ШТРИХ-КОД 69: 000012345]", docs[0]);
            Assert.StartsWith("ЧЕК ПРОДАЖИ", docs[1]);

            // The whole code is printed, whatever its length.
            sale.IsLegosCodeFormat = true;
            // This second sale adds its free document at index 2, followed by its receipt.
            printer.PrintFiscalDocument(sale);
            Assert.Contains("[ШТРИХ-КОД 69: A0012345000A]", Documents()[2]);
        }
    }
}
