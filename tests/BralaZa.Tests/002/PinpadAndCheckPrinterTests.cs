/*
 * Exercises a pinpad acquiring manager and a receipt printer manager, checking the boolean
 * results, the slip text they return and the documents they leave in the device journals. xunit
 * builds a new instance for each test, so every test starts with fresh journals and a fresh
 * pinpad, and Dispose releases both afterwards.
 */
using System;
using System.Collections.Generic;
using BralaZa.LandeNor.Hardware.CheckPrinters;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.Acquiring;
using Xunit;

namespace BralaZa.Tests.Hardware
{
    /// <summary>The Sberbank pinpad and the Aura receipt printer managers on their driver stand-ins.</summary>
    public class PinpadAndCheckPrinterTests : IDisposable
    {
        readonly DeviceJournals journals = new DeviceJournals();
        readonly SberbankAcquiringProviderManager pinpad = new SberbankAcquiringProviderManager();

        public void Dispose()
        {
            pinpad.Dispose();
            journals.Dispose();
        }

        [Fact]
        public void PaymentRefundAndDayCloseGiveTheBankSlips()
        {
            // The amount comes back with two decimals: 150.25 stays 150.25, and the 50m refund
            // below prints as 50.00.
            Assert.True(pinpad.PayWithChipCard(150.25m, out string slip));
            Assert.Contains("ОПЛАТА", slip);
            Assert.Contains("СУММА: 150.25", slip);

            Assert.True(pinpad.BuyReturn(50m, out slip));
            Assert.Contains("ВОЗВРАТ ПОКУПКИ", slip);
            Assert.Contains("СУММА: 50.00", slip);

            Assert.True(pinpad.CloseDay(out slip));
            // The day close counts payments and refunds separately instead of netting them: one
            // payment of 150.25 and one refund of 50.00.
            Assert.Contains("ОПЛАТА: 1 НА СУММУ 150.25", slip);
            Assert.Contains("ВОЗВРАТ: 1 НА СУММУ 50.00", slip);
            // Three documents: the payment slip, the refund slip and the day-close slip.
            Assert.Equal(3, journals.Documents("sbrf.txt").Length);

            // The closed day starts from nothing.
            Assert.True(pinpad.CloseDay(out slip));
            // The totals were reset by the previous close, so the counts and sums are zero.
            Assert.Contains("ОПЛАТА: 0 НА СУММУ 0.00", slip);
        }

        [Fact]
        public void RefusedOperationsThrowTheTerminalsCode()
        {
            // A zero amount is refused with an ArgumentException whose message carries the
            // terminal's code.
            var ex = Assert.Throws<ArgumentException>(() => pinpad.PayWithChipCard(0m, out _));
            Assert.Contains("код 4353", ex.Message);

            pinpad.PayWithChipCard(100m, out _);
            // The refund of 100.01 is more than the 100 paid, so it is refused with a different
            // code.
            ex = Assert.Throws<ArgumentException>(() => pinpad.BuyReturn(100.01m, out _));
            Assert.Contains("код 4354", ex.Message);
            // Only the one successful payment reaches the journal; refused operations leave no
            // document.
            Assert.Single(journals.Documents("sbrf.txt"));
        }

        [Fact]
        public void AuraPrintsTheCheckUntilReleased()
        {
            var printer = new AuraCheckPrinterManager("COM1");
            var rows = new List<CheckRow> { new CheckRow { GoodsName = "Билет взрослый", Qty = 2, CountUnit = "шт", Price = 350 } };
            // The total of 700 is passed separately; it matches 2 × 350 for the single row.
            printer.PrintCheck("Каток", rows, 700, "4600000000011");

            string check = journals.Read("opos.txt");
            Assert.Contains("(PP Demo)", check);
            Assert.Contains("Каток", check);
            Assert.Contains("Билет взрослый", check);
            Assert.Contains("ИТОГО:", check);
            Assert.Contains("ШК: 4600000000011", check);

            // A released printer is disabled: the check is skipped.
            printer.Dispose();
            printer.PrintCheck("Каток", rows, 700, "4600000000011");
            // Nothing is appended after Dispose, so the journal text is unchanged.
            Assert.Equal(check, journals.Read("opos.txt"));
        }
    }
}
