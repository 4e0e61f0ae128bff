/*
 * Exercises Atol10FiscalPrinterManager on the Fptr driver classes. Printed documents are read from
 * the journal file, and cash, paper, shift and open-receipt state from the static Fptr.Device.
 * DeviceJournals is declared before the printer field, so each test's device is replaced before
 * its manager is built. Sale builds the two-row check most tests use, with an optional marking
 * code so a second, different marked item can be sold. Only the cash part of a payment moves
 * Fptr.Device.Cash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Atol.Drivers10.Fptr;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.FiscalPrinters;
using Xunit;

namespace BralaZa.Tests.Hardware
{
    /// <summary>Atol10FiscalPrinterManager on the ATOL 10 driver stand-in; results read from its journal and register.</summary>
    public class Atol10FiscalPrinterTests : IDisposable
    {
        // The manager turns the escaped group separator into the real one.
        const string Code = "0104600000000017215abcdefg\\u001d93abcd";
        readonly DeviceJournals journals = new DeviceJournals();
        readonly Atol10FiscalPrinterManager printer = new Atol10FiscalPrinterManager("", null);

        public void Dispose()
        {
            printer.Dispose();
            journals.Dispose();
        }

        /// <summary>
        /// Empty when nothing was printed, since Read returns an empty string for a missing journal
        /// file.
        /// </summary>
        string Journal => journals.Read("atol10.txt");

        /// <summary>
        /// Totals: 90.00 x 3 = 270.00 after the 30.00 discount, plus 150.00, so 420.00. Callers
        /// choose how cash and card split it.
        /// </summary>
        static FiscalCheck Sale(decimal cash, decimal card, string code = Code) => new FiscalCheck
        {
            CashierName = "Иванова",
            CashierPwd = "30",
            IsNeedToPrint = true,
            TaxType = 2,
            CashPayment = cash,
            CardPayment = card,
            CheckRows = new List<CheckRow>
            {
                new CheckRow { GoodsName = "Молоко", Price = 100, PriceWithDiscount = 90, Qty = 3, DiscountValue = 30, TaxNumber = 1, CountUnitId = 1, Departament = 1 },
                new CheckRow { GoodsName = "Сигареты", Price = 150, PriceWithDiscount = 150, Qty = 1, TaxNumber = 1, CountUnitId = 1, Departament = 2, MarkingCode = code }
            }
        };

        [Fact]
        public void SaleWithDiscountAndMarkedRowIsRegistered()
        {
            printer.PrintFiscalDocument(Sale(400, 20));

            var receipt = journals.Documents("atol10.txt").Single(d => d.StartsWith("КАССОВЫЙ ЧЕК"));
            Assert.Contains("КАССИР: Иванова", receipt);
            Assert.Contains("СНО: 2", receipt);
            Assert.Contains("Молоко  90.00 x 3 = 270.00", receipt);
            Assert.Contains("СКИДКА: 30.00", receipt);
            Assert.Contains("Сигареты  150.00 x 1 = 150.00", receipt);
            // The escaped group separator in Code shows up as a space between the two parts of the
            // code.
            Assert.Contains("КМ: 0104600000000017215abcdefg 93abcd [M+]", receipt);
            Assert.Contains("ИТОГ: 420.00", receipt);
            Assert.Contains("НАЛИЧНЫМИ: 400.00", receipt);
            Assert.Contains("ЭЛЕКТРОННЫМИ: 20.00", receipt);
            // Only the 400 cash part reaches the drawer. A fresh device has no open shift, yet
            // after the sale DayOpened is true.
            Assert.Equal(400m, Fptr.Device.Cash);
            Assert.True(printer.DayOpened());
        }

        [Fact]
        public void MarkedRowWithIndustryInfoKeepsItsCode()
        {
            var check = Sale(420, 0);
            // IndustryInfo on the marked row must leave the code the register records unchanged.
            check.CheckRows[1].IndustryInfo = "mode=1";
            printer.PrintFiscalDocument(check);

            Assert.Contains("КМ: 0104600000000017215abcdefg 93abcd [M+]", journals.Documents("atol10.txt").Single(d => d.StartsWith("КАССОВЫЙ ЧЕК")));
        }

        [Fact]
        public void ReturnPaysBackFromTheDrawerInTheGivenPaymentType()
        {
            printer.InsertCash(1000);
            printer.Return(new BuyReturn { ProductName = "Молоко", Price = 90, Qty = 2, PayType = BuyReturnPayType.Cash, CashierName = "Петров", CashierPwd = "1", IsNeedToPrint = true });
            printer.Return(new BuyReturn { ProductName = "Хлеб", Price = 40, Qty = 1, PayType = BuyReturnPayType.CardOrBeznal, CashierName = "Петров", CashierPwd = "1" });

            var returns = journals.Documents("atol10.txt").Where(d => d.Contains("ВОЗВРАТ ПРИХОДА")).ToArray();
            Assert.Equal(2, returns.Length);
            Assert.Contains("Молоко  90.00 x 2 = 180.00", returns[0]);
            Assert.Contains("НАЛИЧНЫМИ: 180.00", returns[0]);
            Assert.Contains("КАССИР: Петров", returns[0]);
            Assert.Contains("ЭЛЕКТРОННЫМИ: 40.00", returns[1]);
            // 1000 inserted minus the 180 cash return is 820; the 40 card return does not touch
            // the drawer.
            Assert.Equal(820m, Fptr.Device.Cash);
        }

        [Fact]
        public void CashInOutAndReportsCloseTheShift()
        {
            printer.InsertCash(500, "Сидоров", "5");
            printer.RemoveCash(200);
            printer.PrintXReport();
            printer.PrintZReport();

            var docs = journals.Documents("atol10.txt");
            Assert.Contains(docs, d => d.StartsWith("ВНЕСЕНИЕ") && d.Contains("СУММА: 500.00") && d.Contains("КАССИР: Сидоров"));
            Assert.Contains(docs, d => d.StartsWith("ВЫПЛАТА") && d.Contains("СУММА: 200.00"));
            // 500 in and 200 out leave 300.00 in the drawer.
            Assert.Contains(docs, d => d.StartsWith("X-ОТЧЕТ") && d.Contains("ВНЕСЕНИЙ: 500.00") && d.Contains("НАЛИЧНЫХ В КАССЕ: 300.00"));
            Assert.Contains(docs, d => d.StartsWith("ОТЧЕТ О ЗАКРЫТИИ СМЕНЫ"));
            Assert.False(printer.DayOpened());
            // The Z report closed the shift, so a second one throws SystemException.
            Assert.Throws<SystemException>(() => printer.PrintZReport());
        }

        [Fact]
        public void PaperAndShiftStatesAreReported()
        {
            Assert.True(printer.IsPaperPresent());
            Assert.True(printer.CheckConnectionToFP());
            Fptr.Device.PaperPresent = false;
            Assert.False(printer.IsPaperPresent());
            Fptr.Device.PaperPresent = true;

            Assert.False(printer.DayOpened());
            Assert.Equal("Смена открыта!", printer.OpenShift("Иванова"));
            Assert.Equal("Смена уже открыта!", printer.OpenShift("Иванова"));
            Assert.True(printer.DayOpened());

            // Opening the shift 25 hours back makes it overdue: DayOpened throws, OpenShift
            // returns a message, and a sale is refused. A Z report still closes the shift.
            Fptr.Device.ShiftOpenedAt = DateTime.Now.AddHours(-25);
            Assert.Throws<SystemException>(() => printer.DayOpened());
            Assert.Contains("более 24 часов", printer.OpenShift("Иванова"));
            Assert.ThrowsAny<Exception>(() => printer.PrintFiscalDocument(Sale(420, 0)));
            printer.PrintZReport();
            Assert.False(printer.DayOpened());
        }

        [Fact]
        public void ReturnOnAClosedShiftIsRefused()
        {
            // Assert.Throws demands exactly Exception, not a subclass. The empty journal shows
            // nothing was printed before the refusal.
            var ex = Assert.Throws<Exception>(() => printer.Return(new BuyReturn { ProductName = "Молоко", Price = 90, Qty = 1 }));
            Assert.Equal("Смена закрыта!", ex.Message);
            Assert.Equal("", Journal);
        }

        [Fact]
        public void RefusedOperationsThrowTheRegistersErrorAndLeaveNoReceiptOpen()
        {
            // This sale puts 420 in the drawer and uses up the marked item in Code.
            printer.PrintFiscalDocument(Sale(420, 0));

            // The same marked item cannot be sold twice: the receipt is cancelled.
            var ex = Assert.ThrowsAny<Exception>(() => printer.PrintFiscalDocument(Sale(420, 0)));
            Assert.Contains("уже выведен из оборота", ex.Message);
            Assert.StartsWith("АННУЛИРОВАНИЕ", journals.Documents("atol10.txt").Last());

            // Too little paid.
            ex = Assert.Throws<SystemException>(() => printer.PrintFiscalDocument(Sale(100, 0, "0104600000000017215zzzzzz")));
            Assert.Contains("Сумма оплаты меньше суммы чека", ex.Message);

            ex = Assert.Throws<SystemException>(() => printer.RemoveCash(1000));
            Assert.Contains("Недостаточно наличности", ex.Message);
            // After three refused operations, the drawer still holds the 420 from the one good
            // sale, no receipt is left open, and only one sales receipt exists.
            Assert.Equal(420m, Fptr.Device.Cash);
            Assert.Null(Fptr.Device.Receipt);
            Assert.Single(journals.Documents("atol10.txt"), d => d.StartsWith("КАССОВЫЙ ЧЕК"));
        }

        [Fact]
        public void ElectronicReceiptKeepsTheLoggedInCashier()
        {
            printer.SetCashierName("Кузнецова");
            var check = Sale(420, 0);
            check.IsNeedToPrint = false;
            check.CashierName = "Иванова";
            check.CustomerEmailOrPhone = "buyer@example.com";
            // The check names Иванова, but the receipt must carry the cashier set through
            // SetCashierName. With IsNeedToPrint false and a customer contact, the receipt is
            // marked electronic.
            printer.PrintFiscalDocument(check, 1);

            var receipt = journals.Documents("atol10.txt").Single(d => d.StartsWith("КАССОВЫЙ ЧЕК"));
            Assert.Contains("КАССИР: Кузнецова", receipt);
            Assert.Contains("ЭЛЕКТРОННЫЙ ЧЕК", receipt);
            Assert.Contains("ПОКУПАТЕЛЬ: buyer@example.com", receipt);
        }
    }
}
