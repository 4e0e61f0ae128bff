/*
 * Exercises the fiscal printer manager against the DrvFRLib driver's static Device state (shift
 * flag and opening time, cash in the drawer, receipt type) and its shtrih.txt journal. Printer()
 * marks the shift as open and freshly started before constructing the manager, so the constructor
 * does not open a shift itself. Each test then drives sales, returns, cash movements, reports or
 * non-fiscal documents. It asserts both the journal text and the driver's counters. Dispose
 * releases the manager, if a test made one, and the per-test journals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.FiscalPrinters;
using DrvFRLib;
using Xunit;

namespace BralaZa.Tests.Hardware
{
    /// <summary>ShtrihFiscalPrinterManager on the SHTRIH-M driver stand-in; results read from its journal and register.</summary>
    public class ShtrihFiscalPrinterTests : IDisposable
    {
        readonly DeviceJournals journals = new DeviceJournals();
        /// <summary>
        /// Set either by Printer() or directly by a test, so Dispose can release it; it stays null
        /// if a test never creates one.
        /// </summary>
        ShtrihFiscalPrinterManager printer;

        /// <summary>A register with its shift open (the manager waits five seconds after opening one itself).</summary>
        ShtrihFiscalPrinterManager Printer()
        {
            // Device is static driver state shared by all tests; both fields are set before the
            // constructor reads them.
            DrvFRClass.Device.ShiftOpen = true;
            // The opening time matters for the 24-hour limit; ShiftOlderThanADayStopsTheSale moves
            // it back afterwards.
            DrvFRClass.Device.ShiftOpenedAt = DateTime.Now;
            return printer = new ShtrihFiscalPrinterManager("COM3", null);
        }

        public void Dispose()
        {
            printer?.Dispose();
            journals.Dispose();
        }

        /// <summary>
        /// The rows total 180 + 70 = 250 (the first row is 100 × 2 with its discount, printed as
        /// 90.00 × 2 = 180.00), so cash plus card must reach 250; Sale(100, 0) falls short on
        /// purpose.
        /// </summary>
        static FiscalCheck Sale(decimal cash, decimal card) => new FiscalCheck
        {
            TaxType = 2,
            CashPayment = cash,
            CardPayment = card,
            CheckRows = new List<CheckRow>
            {
                new CheckRow { GoodsName = "Молоко", Price = 100, Qty = 2, DiscountValue = 10, DiscountName = "Акция", TaxNumber = 1, Departament = 1, PaymentItemSign = 1 },
                new CheckRow { GoodsName = "Сигареты", Price = 70, Qty = 1, TaxNumber = 1, Departament = 2, MarkingCode = "0104600000000017215abcdefg" }
            }
        };

        [Fact]
        public void ConstructorOpensAClosedShift()
        {
            // Built without Printer(), so the driver's shift is expected to be closed here; the
            // constructor opens it and journals exactly one opening document.
            printer = new ShtrihFiscalPrinterManager("COM3", null);

            Assert.True(printer.DayOpened());
            Assert.StartsWith("ОТКРЫТИЕ СМЕНЫ", journals.Documents("shtrih.txt").Single());
        }

        [Fact]
        public void SaleWithDiscountAndMarkedRowIsRegistered()
        {
            // 200 cash plus 50 card pays the 250 total exactly.
            Printer().PrintFiscalDocument(Sale(200, 50));

            var receipt = journals.Documents("shtrih.txt").Single();
            Assert.StartsWith("КАССОВЫЙ ЧЕК", receipt);
            Assert.Contains("Молоко  90.00 x 2 = 180.00  НДС: 1  ОТДЕЛ: 1  ПРИЗНАК: 1", receipt);
            Assert.Contains("Скидка Акция", receipt);
            Assert.Contains("Сигареты  70.00 x 1 = 70.00", receipt);
            Assert.Contains("СНО: 2", receipt);
            Assert.Contains("ИТОГ: 250.00", receipt);
            Assert.Contains("НАЛИЧНЫМИ: 200.00", receipt);
            Assert.Contains("ЭЛЕКТРОННЫМИ: 50.00", receipt);
            // Only the cash part goes into the drawer: 200, not 250.
            Assert.Equal(200m, DrvFRClass.Device.Cash);
        }

        [Fact]
        public void ReturnPaysBackCashOrCard()
        {
            // The drawer starts at 500. The cash return of 150 × 2 = 300 leaves 200. The card
            // return of 40 does not touch the drawer.
            Printer().InsertCash(500);
            printer.Return(new BuyReturn { ProductName = "Молоко", Price = 150, Qty = 2, PayType = 0 });
            printer.Return(new BuyReturn { ProductName = "Хлеб", Price = 40, Qty = 1, PayType = 1 });

            var returns = journals.Documents("shtrih.txt").Where(d => d.Contains("ВОЗВРАТ ПРИХОДА")).ToArray();
            Assert.Equal(2, returns.Length);
            Assert.Contains("Молоко  150.00 x 2 = 300.00", returns[0]);
            Assert.Contains("НАЛИЧНЫМИ: 300.00", returns[0]);
            Assert.Contains("ЭЛЕКТРОННЫМИ: 40.00", returns[1]);
            Assert.Equal(200m, DrvFRClass.Device.Cash);
        }

        [Fact]
        public void CashInOutAndReportsCloseTheShift()
        {
            Printer().InsertCash(500);
            printer.RemoveCash(120);
            printer.PrintXReport();
            printer.PrintZReport();

            var docs = journals.Documents("shtrih.txt");
            Assert.StartsWith("ВНЕСЕНИЕ", docs[0]);
            Assert.Contains("СУММА: 120.00", docs[1]);
            Assert.StartsWith("СУТОЧНЫЙ ОТЧЕТ БЕЗ ГАШЕНИЯ (X)", docs[2]);
            // The X report shows the drawer after 500 in and 120 out: 380.
            Assert.Contains("НАЛИЧНЫХ В КАССЕ: 380.00", docs[2]);
            Assert.StartsWith("СУТОЧНЫЙ ОТЧЕТ С ГАШЕНИЕМ (Z)", docs[3]);
            // The Z report closes the shift.
            Assert.False(printer.DayOpened());

            // Cash operations refuse what the drawer cannot pay out.
            DrvFRClass.Device.ShiftOpen = true;
            // 1000 is more than the 380 in the drawer, so the withdrawal is refused.
            Assert.Throws<ArgumentException>(() => printer.RemoveCash(1000));
        }

        [Fact]
        public void ShiftOlderThanADayStopsTheSale()
        {
            Printer();
            // 25 hours back: the shift still counts as open, but it is older than the 24-hour
            // limit.
            DrvFRClass.Device.ShiftOpenedAt = DateTime.Now.AddHours(-25);

            Assert.True(printer.DayOpened());
            var ex = Assert.Throws<ArgumentException>(() => printer.PrintFiscalDocument(Sale(250, 0)));
            Assert.Contains("более 24 часов", ex.Message);
            // The refused sale writes nothing to the journal.
            Assert.Empty(journals.Read("shtrih.txt"));
        }

        [Fact]
        public void RefusedReceiptIsCancelled()
        {
            Printer();
            // 100 cash against the 250 total is refused after the receipt was started, so the
            // receipt is cancelled.
            Assert.Throws<ArgumentException>(() => printer.PrintFiscalDocument(Sale(100, 0)));

            var cancelled = journals.Documents("shtrih.txt").Single();
            Assert.StartsWith("АННУЛИРОВАНИЕ", cancelled);
            Assert.Contains("Молоко", cancelled);
            // The receipt type is back to 0 and the drawer still holds 0, so the cancelled sale
            // left no trace in the counters.
            Assert.Equal(0, DrvFRClass.Device.ReceiptType);
            Assert.Equal(0m, DrvFRClass.Device.Cash);
        }

        [Fact]
        public void CashierPasswordComesFromTheSharedSetting()
        {
            Printer();
            // CashierPassword is a static setting shared by every manager; the value set here
            // stays in place after the test.
            FiscalPrinterManagerBase.CashierPassword = "7";
            printer.PrintFiscalDocument(Sale(250, 0));
            Assert.Contains("ОПЕРАТОР: 7", journals.Read("shtrih.txt"));

            // A password that is not a number becomes 0, which the register refuses.
            FiscalPrinterManagerBase.CashierPassword = "кассир";
            // The refused receipt adds no document; only the first sale remains.
            Assert.Throws<ArgumentException>(() => printer.PrintFiscalDocument(Sale(250, 0)));
            Assert.Single(journals.Documents("shtrih.txt"));

            // A password given with the receipt is used for that receipt alone.
            printer.PrintFiscalDocument(Sale(250, 0), 5);
            Assert.Contains("ОПЕРАТОР: 5", journals.Documents("shtrih.txt").Last());
            // The per-receipt password 5 does not overwrite the shared setting.
            Assert.Equal("кассир", FiscalPrinterManagerBase.CashierPassword);
        }

        [Fact]
        public void NonFiscalDocumentPrintsRowsAndTotal()
        {
            Printer().PrintNonFiscalDocument(new FiscalCheck
            {
                BarCode = 123456,
                CashPayment = 250,
                CheckRows = new List<CheckRow> { new CheckRow { GoodsName = "Молоко", Price = 100, Qty = 2 } }
            });

            var doc = journals.Documents("shtrih.txt").Single();
            Assert.StartsWith("НЕФИСКАЛЬНЫЙ ДОКУМЕНТ", doc);
            Assert.Contains("ШК: 123456", doc);
            Assert.Contains("Молоко", doc);
            // The total here is written with a decimal comma, unlike the fiscal receipts'
            // "250.00".
            Assert.Contains("ИТОГ: 250,00", doc);
        }
    }
}
