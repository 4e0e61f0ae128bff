/*
 * Defines the in-memory shapes of one OfflineSales row and one OfflineSaleItems row, which
 * OfflineSaleRepository fills and reads. A sale owns its item list; the list starts empty and
 * stays empty when the sale is loaded through GetAll.
 */
using System;
using System.Collections.Generic;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class OfflineSale
    {
        public string Id { get; set; }

        public DateTime SaleDate { get; set; }

        public string ClientName { get; set; }
        public string ClientPhone { get; set; }

        public decimal CashPayment { get; set; }
        public decimal CardPayment { get; set; }

        public decimal TotalAmount { get; set; }

        public bool ExportedToCrm { get; set; }

        public DateTime? ExportedAt { get; set; }

        /// <summary>
        /// Initialized so that Save and GetById can iterate over it or add to it without a null
        /// check.
        /// </summary>
        public List<OfflineSaleItem> Items { get; set; } = new List<OfflineSaleItem>();
    }

    public class OfflineSaleItem
    {
        /// <summary>
        /// Assigned by SQLite on insert; Save never sends it.
        /// </summary>
        public long Id { get; set; }

        public string SaleId { get; set; }

        public string ProductName { get; set; }

        public decimal Qty { get; set; }

        public decimal Price { get; set; }

        public string MarkingCode { get; set; }
        public string IndustryInfo { get; set; }
        public int? ProcessingMode { get; set; }
    }
}
