/*
 * Connection and client identity settings; BaseUrl, the three Pmsr values and Token are read by
 * TspiotEspClient for every request.
 */
namespace BralaZa.LandeNor.Piot
{
    public class TspiotEspOptions
    {
        public string BaseUrl { get; set; }

        public string CheckEndpoint { get; set; } = "api/v3/codes/check";

        public string PmsrName { get; set; } = "KKM Agent";

        public string PmsrVersion { get; set; }

        public string PmsrId { get; set; }

        public string Token { get; set; }
    }
}
