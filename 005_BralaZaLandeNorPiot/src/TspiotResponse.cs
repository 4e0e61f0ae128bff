/*
 * Newtonsoft targets for the check reply: a list of per-request blocks, each with a status code,
 * request metadata and per-code results that MarkingCheckService.BuildResult turns into a sale
 * decision.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BralaZa.LandeNor.Piot
{
    public class TspiotCheckResponse
    {
        [JsonProperty("codesResponse")]
        public List<TspiotCodesResponse> CodesResponse { get; set; }
    }

    public class TspiotCodesResponse
    {
        /// <summary>
        /// 0 carries results, while 203 and 204 switch emergency mode on and off;
        /// MarkingCheckService fails on any other value.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("codes")]
        public List<TspiotCodeResult> Codes { get; set; }

        [JsonProperty("reqId")]
        public string RequestId { get; set; }

        /// <summary>
        /// Non-nullable, so a missing reqTimestamp deserializes as 0.
        /// </summary>
        [JsonProperty("reqTimestamp")]
        public long RequestTimestamp { get; set; }

        /// <summary>
        /// When true, BuildResult checks only IsBlocked and ignores the other flags.
        /// </summary>
        [JsonProperty("isCheckedOffline")]
        public bool IsCheckedOffline { get; set; }

        [JsonProperty("inst")]
        public string Inst { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }

    public class TspiotCodeResult
    {
        [JsonProperty("cis")]
        public string Cis { get; set; }

        [JsonProperty("found")]
        public bool Found { get; set; }

        [JsonProperty("valid")]
        public bool Valid { get; set; }

        [JsonProperty("verified")]
        public bool Verified { get; set; }

        [JsonProperty("realizable")]
        public bool Realizable { get; set; }

        [JsonProperty("utilised")]
        public bool Utilised { get; set; }

        [JsonProperty("isBlocked")]
        public bool IsBlocked { get; set; }

        [JsonProperty("sold")]
        public bool Sold { get; set; }

        [JsonProperty("grayZone")]
        public bool GrayZone { get; set; }

        /// <summary>
        /// Amounts are in hundredths: BuildResult divides by 100, so 15000 means 150.00.
        /// </summary>
        [JsonProperty("mrp")]
        public decimal? Mrp { get; set; }

        [JsonProperty("smp")]
        public decimal? Smp { get; set; }

        /// <summary>
        /// Only values above 1 multiply the Smp minimum in BuildResult.
        /// </summary>
        [JsonProperty("packageQuantity")]
        public int? PackageQuantity { get; set; }

        [JsonProperty("expireDate")]
        public DateTime? ExpireDate { get; set; }

        /// <summary>
        /// Containing 16 enables the Mrp floor check on the sale price.
        /// </summary>
        [JsonProperty("groupIds")]
        public List<int> GroupIds { get; set; }

        [JsonProperty("ogvs")]
        public List<string> Ogvs { get; set; }
    }
}
