/*
 * One entry of the items array: the name, quantity and discounted price of a CheckRow, copied as
 * floats. Articul is always 1, and Excise is never set, so it serializes as null.
 */
using BralaZa.LandeNor.Hardware.Common;
using Newtonsoft.Json;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    public class CheckItem
    {
        [JsonProperty("articul")]
        public int Articul { get; set; }

        [JsonProperty("cnt")]
        public float Count { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("price")]
        public float Price { get; set; }

        [JsonProperty("excise")]
        public string Excise { get; set; }

        public CheckItem(CheckRow item)
        {
            Articul = 1;
            Count = (float)item.Qty;
            Name = item.GoodsName;
            Price = (float)item.PriceWithDiscount;
        }
    }
}
