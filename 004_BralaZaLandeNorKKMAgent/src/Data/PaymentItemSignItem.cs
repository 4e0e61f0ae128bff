/*
 * Pairs an integer Value with a Text string.
 */
namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class PaymentItemSignItem
    {
        public int Value { get; set; }
        public string Text { get; set; }
    }
}
