/*
 * Summary row built by OfflineSaleRepository.GetList: header fields, plus item names joined by ",
 * " in Products, and HasMarkings, which is true when any item carries a marking code.
 */
using System;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class OfflineSaleListItem
    {
        public string Id { get; set; }

        public DateTime SaleDate { get; set; }

        public string ClientName { get; set; }

        public decimal TotalAmount { get; set; }

        public bool HasMarkings { get; set; }

        public bool ExportedToCrm { get; set; }

        public string Products { get; set; }

        public string ClientPhone { get; set; }

    }
}
