/*
 * Builds a plain-text summary of one return and shows it in the shared confirmation dialog before
 * the return is printed.
 */
using BralaZa.LandeNor.Hardware.Common;
using System;
using System.Text;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Подтверждение оператором печати документа возврата.
    /// </summary>
    public class ConfirmBuyReturn : ConfirmDocumentForm
    {
        public ConfirmBuyReturn(BuyReturn buyReturn) : base("Подтверждение возврата", Describe(buyReturn))
        {
        }

        private static string Describe(BuyReturn buyReturn)
        {
            var text = new StringBuilder();
            // The line total is price times quantity, for example 2 x 150.00 = 300.00; Qty is cast
            // to decimal for the product.
            text.AppendLine(String.Format("{0}  {1} x {2:0.00} = {3:0.00}", buyReturn.ProductName, buyReturn.Qty, buyReturn.Price, buyReturn.Price * (decimal)buyReturn.Qty));
            if (!String.IsNullOrEmpty(buyReturn.MarkingCode))
                text.AppendLine("    КМ: " + buyReturn.MarkingCode);
            // PayType 0 and 1 get wording; any other value, such as 2, is shown as its number.
            text.AppendLine(buyReturn.PayType == 0 ? "Возврат наличными" : buyReturn.PayType == 1 ? "Возврат на карту" : "Тип оплаты: " + buyReturn.PayType);
            if (!String.IsNullOrEmpty(buyReturn.ClientName))
                text.AppendLine("Клиент: " + buyReturn.ClientName);
            return text.ToString();
        }
    }
}
