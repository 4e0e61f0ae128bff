/*
 * Summarizes a fiscal check as text for the shared confirmation dialog before the sale is printed:
 * one line per row, then the total, the payments and the client.
 */
using BralaZa.LandeNor.Hardware.Common;
using System;
using System.Text;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Подтверждение оператором печати чека продажи.
    /// </summary>
    public class ConfirmSale : ConfirmDocumentForm
    {
        public ConfirmSale(FiscalCheck check) : base("Подтверждение продажи", Describe(check))
        {
        }

        private static string Describe(FiscalCheck check)
        {
            var text = new StringBuilder();
            decimal total = 0;
            foreach (CheckRow row in check.CheckRows)
            {
                // Row sums use the discounted price, for example 3 x 99.50 = 298.50, and the shown
                // total is the sum of these rather than a value taken from the check.
                decimal sum = row.PriceWithDiscount * (decimal)row.Qty;
                total += sum;
                text.AppendLine(String.Format("{0}  {1} x {2:0.00} = {3:0.00}", row.GoodsName, row.Qty, row.PriceWithDiscount, sum));
                if (!String.IsNullOrEmpty(row.MarkingCode))
                    text.AppendLine("    КМ: " + row.MarkingCode);
            }
            text.AppendLine();
            text.AppendLine(String.Format("Итого: {0:0.00}", total));
            // Cash and card amounts are shown as stored on the check, with no comparison against
            // the total.
            text.AppendLine(String.Format("Наличными: {0:0.00}", check.CashPayment));
            text.AppendLine(String.Format("Картой: {0:0.00}", check.CardPayment));
            if (!String.IsNullOrEmpty(check.ClientName))
                text.AppendLine("Клиент: " + check.ClientName);
            return text.ToString();
        }
    }
}
