/*
 * One Products table row; PaymentItemSign defaults to 1, matching the column default.
 */
namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class ProductItem
    {
        public string Gtin { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public decimal DefaultPrice { get; set; }
        public bool IsMarked { get; set; }
        public int PaymentItemSign { get; set; } = 1;
    }
}
