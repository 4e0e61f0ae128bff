/*
 * JSON shapes for a check request, with Newtonsoft property names fixed by attributes;
 * TspiotCodeRequest is what MarkingCheckService sends, one per code, inside the client's request
 * body.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BralaZa.LandeNor.Piot
{
    public class TspiotCheckRequest
    {
        [JsonProperty("codes")]
        public List<TspiotCodeRequest> Codes { get; set; }

        [JsonProperty("client_info")]
        public TspiotClientInfo ClientInfo { get; set; }
    }


    public class TspiotCodeRequest
    {
        [JsonProperty("cis")]
        public string Cis { get; set; }

        /// <summary>
        /// Left out of the JSON when null, as MarkingCheckService never sets it.
        /// </summary>
        [JsonProperty("pg", NullValueHandling = NullValueHandling.Ignore)]
        public int? ProductGroup { get; set; }
    }

    public class TspiotClientInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Omitted from the JSON when null, like tz below.
        /// </summary>
        [JsonProperty("lastkey", NullValueHandling = NullValueHandling.Ignore)]
        public string LastKey { get; set; }

        [JsonProperty("tz", NullValueHandling = NullValueHandling.Ignore)]
        public int? TimeZone { get; set; }
    }
}
