/*
 * Holds a marking code check result kept until printing: whether sale is allowed, the processing
 * and online validation codes, the checked amount and quantity, and when the check ran.
 */
using System;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    /// <summary>
    /// Результат проверки кода маркировки, сохраненный до печати чека (CheckedMarkingCache).
    /// </summary>
    public class CheckedMarkingInfo
    {
        public string MarkingCode { get; set; }
        public bool AllowSale { get; set; }
        public uint ProcessingMode { get; set; }
        public uint OnlineValidationResult { get; set; }
        public string IndustryInfo { get; set; }
        public decimal CheckedAmount { get; set; }
        public decimal CheckedQuantity { get; set; }
        public DateTime CheckedAt { get; set; }
    }
}
