using System.Net.Http;
using System.Threading.Tasks;

namespace BralaZa.LandeNor.Piot
{
    public static class Helper
    {
        /// <summary>
        /// Off by default; when true, NormalizeMarkingCode also calls RestoreMissingGsBeforeAi93.
        /// </summary>
        public static bool RestoreMissingGSBeforeAI93 { get; set; } = false;

        public static string NormalizeMarkingCode(string markingCode)
        {
            if (string.IsNullOrEmpty(markingCode))
            {
                return markingCode;
            }

            markingCode = markingCode
                .Replace(@"\u001d", ((char)0x1D).ToString())
                .Replace(@"\u001D", ((char)0x1D).ToString());

            if (RestoreMissingGSBeforeAI93)
            {
                markingCode = RestoreMissingGsBeforeAi93(markingCode);
            }

            return markingCode;
        }

        public static string ConvertMarkingToBase64(string markingCode)
        {
            if (string.IsNullOrEmpty(markingCode))
            {
                return markingCode;
            }

            // Keeps only the low byte of each char, so codes limited to the Latin-1 range map one
            // byte per char; "01" gives 0x30 0x31, encoded as "MDE=".
            var latin1Bytes = new byte[markingCode.Length];

            for (int i = 0; i < markingCode.Length; i++)
            {
                latin1Bytes[i] = (byte)markingCode[i];
            }

            return System.Convert.ToBase64String(latin1Bytes);
        }

        public static async Task<MarkingCheckResult> CheckMarkingCodeAsync(
            TspiotEspOptions options,
            string markingCode,
            decimal salePrice,
            HttpClient httpClient,
            bool forceOffline = false,
            IPiotLogger logger = null)
        {
            if (string.IsNullOrWhiteSpace(markingCode))
            {
                return MarkingCheckResult.Fail("Не указан код маркировки.");
            }

            markingCode = NormalizeMarkingCode(markingCode);
            string cis = ConvertMarkingToBase64(markingCode);
            // A new client and service are built per call; the emergency flag they change lives in
            // EmergencyState, not in these objects.
            var client = new TspiotEspClient(options, httpClient, logger);
            var markingCheck = new MarkingCheckService(client);
            return await markingCheck.CheckAsync(cis, salePrice, forceOffline).ConfigureAwait(false);
        }

        public static string RestoreMissingGsBeforeAi93(string markingCode)
        {
            if (string.IsNullOrWhiteSpace(markingCode))
            {
                return markingCode;
            }

            if (markingCode.IndexOf((char)0x1D) >= 0)
            {
                return markingCode;
            }

            if (!markingCode.StartsWith("01"))
            {
                return markingCode;
            }

            if (markingCode.Length < 18)
            {
                return markingCode;
            }

            if (markingCode.Substring(16, 2) != "21")
            {
                return markingCode;
            }

            // Expects 93 followed by exactly four characters at the end. For a 31-character code
            // ("01", 14 chars, "21", a 7-char serial, "93", 4 chars) the index is 25, and the
            // separator is inserted there.
            int ai93Index = markingCode.Length - 6;

            if (ai93Index <= 18)
            {
                return markingCode;
            }

            if (markingCode.Substring(ai93Index, 2) != "93")
            {
                return markingCode;
            }

            return markingCode.Insert(ai93Index, ((char)0x1D).ToString());
        }
    }
}
