/*
 * Turns a FiscalCheck into the JSON posted in the "data" field of sales and returns, with the
 * service's field names fixed by JsonProperty. The constructor sets type to "g" and copies the
 * card, cash and BeznalPayment amounts as floats into card, nal and mobile. Sdacha, Section and
 * NDS are never assigned and serialize as 0.
 */
using BralaZa.LandeNor.Hardware.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    public class CheckData
    {
        [JsonProperty("items")]
        public List<CheckItem> Items { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("card")]
        public float Card { get; set; }

        [JsonProperty("nal")]
        public float Nal { get; set; }

        [JsonProperty("mobile")]
        public float Mobile { get; set; }

        [JsonProperty("sdacha")]
        public float Sdacha { get; set; }

        [JsonProperty("section_id")]
        public int Section { get; set; }

        [JsonProperty("ndszero")]
        public int NDS { get; set; }

        [JsonProperty("contragent")]
        public string Contragent { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        public CheckData(FiscalCheck check)
        {

            Type = "g";
            Card = (float)check.CardPayment;
            Nal = (float)check.CashPayment;
            Mobile = (float)check.BeznalPayment;
            Comment = check.AdditionalInfo;
            Contragent = check.ClientName;
            Items = new List<CheckItem>();
            // A check with null CheckRows throws NullReferenceException here; an empty list sends
            // an empty items array.
            foreach (var i in check.CheckRows)
            {
                Items.Add(new CheckItem(i));
            }
        }
    }
}
