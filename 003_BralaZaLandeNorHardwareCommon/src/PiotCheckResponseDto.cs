/*
 * Holds the fields of a marking-code check reply: outcome and mode flags, messages, the code
 * itself, processing mode, price and package figures, and industry info.
 */
namespace BralaZa.LandeNor.Hardware.Common
{
    public class PiotCheckResponseDto
    {
        public bool success { get; set; }
        public string message { get; set; }
        public string mode { get; set; }
        public bool isOffline { get; set; }
        public bool isEmergency { get; set; }
        public string markingCode { get; set; }
        public string userMessage { get; set; }
        public int processingMode { get; set; }
        /// <summary>
        /// These four members are nullable, so a figure the reply leaves out stays null instead of
        /// reading as 0.
        /// </summary>
        public decimal? mrp { get; set; }
        public decimal? smp { get; set; }
        public int? packageQuantity { get; set; }
        public decimal? suggestedPrice { get; set; }
        public bool grayZone { get; set; }
        public string industryInfo { get; set; }
    }
}
