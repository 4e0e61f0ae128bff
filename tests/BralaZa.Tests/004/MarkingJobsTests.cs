using System;
using System.IO;
using System.Linq;
using BralaZa.LandeNor.Piot;
using BralaZa.LandeNor.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers;
using Xunit;

namespace BralaZa.Tests.KKMAgent
{
    /// <summary>
    /// The agent's marking-code checks as the CRM calls them: through TS PIOT (part 005) and the local
    /// module, on their stand-ins, with the ATOL 10 stand-in printing the receipts.
    /// </summary>
    public class MarkingJobsTests : IDisposable
    {
        public const string Code = "0104600000000017215abcdefghijkl\u001d93abcd";
        const string Blocked = "0104600000000024215zyxwvutsrqpon\u001d93dcba";
        /// <summary>
        /// Blocked like Blocked, but with +, &amp;, % and = inside the first 31 characters the
        /// module keys on, so they must reach the module unaltered.
        /// </summary>
        const string BlockedWithSigns = "0104600000000031215ab+c&d%e=fgh\u001d93dcba";
        readonly string dataFile = Path.Combine(Path.GetTempPath(), "bralaza-marking-" + Guid.NewGuid().ToString("N") + ".json");
        public readonly string Prefix = "http://127.0.0.1:" + TestPorts.Free() + "/";

        public MarkingJobsTests()
        {
            EmergencyState.Disable();
        }

        public void Dispose()
        {
            File.Delete(dataFile);
            EmergencyState.Disable();
        }

        /// <summary>Starts the TS PIOT stand-in with <see cref="Code"/> sellable and <see cref="Blocked"/> blocked.</summary>
        public TspiotServer StartTspiot(bool emergency = false)
        {
            // Code gets all three flags set, while Blocked only carries isBlocked.
            var sellable = new { verified = true, utilised = true, realizable = true };
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(new
            {
                emergency,
                codes = new JObject { [Code] = JObject.FromObject(sellable), [Blocked] = JObject.FromObject(new { isBlocked = true }) }
            }));
            var server = new TspiotServer(Prefix, dataFile);
            server.Start();
            return server;
        }

        /// <summary>
        /// Posts the code and price as JSON to the agent's TSPIOT check endpoint and returns the
        /// raw reply text.
        /// </summary>
        public static string CheckViaTspiot(AgentHost agent, string code, decimal price = 100m) =>
            agent.Post("/hardware/checkMarkingCodeViaTspiot", JsonConvert.SerializeObject(new { markingCode = code, salePrice = price }));

        /// <summary>
        /// A one-row cash sale at 100 per unit: qty sets both the row and the cash total (qty 2
        /// pays 200), and id sets Transaction_ID. The code is JSON-serialised so its control
        /// character is escaped.
        /// </summary>
        static string Sale(string code, int qty, int id) =>
            "{\"CheckRows\":[{\"GoodsName\":\"Сигареты\",\"Price\":100,\"PriceWithDiscount\":100,\"Qty\":" + qty + ",\"TaxNumber\":1,\"Departament\":1," +
            "\"MarkingCode\":" + JsonConvert.SerializeObject(code) + "}],\"CashPayment\":" + (100 * qty) + ",\"Transaction_ID\":" + id + ",\"CashierName\":\"Иванова\",\"CashierPwd\":\"30\"}";

        /// <summary>
        /// Joins only fiscal receipts, so an empty string means none was printed.
        /// </summary>
        static string Receipts(AgentHost agent) =>
            string.Join("", agent.Journals.Documents("atol10.txt").Where(d => d.StartsWith("КАССОВЫЙ ЧЕК")));

        [Fact]
        public void CheckedCodeIsPrintedWithItsMarkingAndThenBlockedAsSold()
        {
            using (StartTspiot())
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "TspiotBaseUrl", Prefix)))
            {
                // Sends the separator as six-character escape text; the later repeat block on the
                // raw Code shows the agent treats both forms as one code.
                var answer = JObject.Parse(CheckViaTspiot(agent, Code.Replace("\u001d", "\\u001d")));
                Assert.True((bool)answer["success"], answer.ToString());
                Assert.Equal("ONLINE", (string)answer["mode"]);

                Assert.Contains("\"success\":true", agent.Post("/hardware/fp/printCheck", Sale(Code, 1, 1)));
                // The receipt prints the code with its separator turned into a space, followed by
                // [M+].
                Assert.Contains("КМ: " + Code.Replace('\u001d', ' ') + " [M+]", Receipts(agent));

                // After the sale, checking the same code again is refused with LOCAL_REPEAT_BLOCK.
                answer = JObject.Parse(CheckViaTspiot(agent, Code));
                Assert.False((bool)answer["success"]);
                Assert.Equal("LOCAL_REPEAT_BLOCK", (string)answer["mode"]);
            }
        }

        [Fact]
        public void PrintCheckRefusesAnUncheckedOrRefusedCodeAndAQuantityChangedAfterTheCheck()
        {
            using (StartTspiot())
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "TspiotBaseUrl", Prefix)))
            {
                // No check has been made yet, so the sale is refused as not previously checked.
                string refused = agent.Post("/hardware/fp/printCheck", Sale(Code, 1, 1));
                Assert.Contains("не был предварительно проверен", refused);

                // A failed check does not count as a check, so the blocked code's sale is refused
                // the same way.
                Assert.Contains("\"success\":false", CheckViaTspiot(agent, Blocked));
                Assert.Contains("не был предварительно проверен", agent.Post("/hardware/fp/printCheck", Sale(Blocked, 1, 2)));

                // The check covers one unit; selling two afterwards is refused as a changed
                // quantity, and none of the three attempts prints a receipt.
                Assert.Contains("\"success\":true", CheckViaTspiot(agent, Code));
                Assert.Contains("Количество товара было изменено", agent.Post("/hardware/fp/printCheck", Sale(Code, 2, 3)));
                Assert.Equal("", Receipts(agent));
            }
        }

        [Fact]
        public void ForcedOfflineModeAndTheEmergencyAnswerChangeTheReplysMode()
        {
            using (StartTspiot())
            using (var agent = AgentHost.Start(configure: ini =>
            {
                ini.Write("Default", "TspiotBaseUrl", Prefix);
                ini.Write("Default", "ForceOfflineMode", "True");
            }))
            {
                var answer = JObject.Parse(CheckViaTspiot(agent, Code));
                Assert.True((bool)answer["success"], answer.ToString());
                Assert.Equal("OFFLINE", (string)answer["mode"]);
                // Offline replies carry processingMode 1 and an industryInfo string starting with
                // UUID=.
                Assert.Equal(1, (int)answer["processingMode"]);
                Assert.StartsWith("UUID=", (string)answer["industryInfo"]);
            }
            File.Delete(dataFile);
            using (StartTspiot(emergency: true))
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "TspiotBaseUrl", Prefix)))
            {
                var answer = JObject.Parse(CheckViaTspiot(agent, Code));
                Assert.True((bool)answer["success"], answer.ToString());
                Assert.Equal("EMERGENCY", (string)answer["mode"]);
                Assert.Equal(2, (int)answer["processingMode"]);
                Assert.True(EmergencyState.IsEmergency);
            }
        }

        [Fact]
        public void LocalModuleCheckInitialisesTheModuleAndRefusesABlockedCode()
        {
            // Module data: the login and password the agent must present, and both blocked codes
            // keyed by their first 31 characters.
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(new
            {
                login = "lm",
                password = "secret",
                codes = new JObject
                {
                    [Blocked.Substring(0, 31)] = JObject.FromObject(new { isBlocked = true }),
                    [BlockedWithSigns.Substring(0, 31)] = JObject.FromObject(new { isBlocked = true })
                }
            }));
            // The module is only started after the agent is up, and the first check request still
            // succeeds.
            using (var module = new LocalModuleServer(Prefix, dataFile))
            using (var agent = AgentHost.Start(configure: ini =>
            {
                // The host is written without the trailing slash of Prefix.
                ini.Write("Default", "LMHost", Prefix.TrimEnd('/'));
                ini.Write("Default", "LMLogin", "lm");
                ini.Write("Default", "LMPassword", "secret");
                ini.Write("Default", "HSToken", "hs-token");
            }))
            {
                module.Start();
                var answer = JObject.Parse(agent.Post("/hardware/checkMarkingCodeViaLM", JsonConvert.SerializeObject(new { MarkingCode = Code })));
                Assert.True((bool)answer["success"], answer.ToString());
                // The module received the HSToken configured in the agent's INI.
                Assert.Equal("hs-token", module.Token);
                Assert.StartsWith("UUID=", (string)answer["operationInfo"]);

                // Both blocked codes, with and without the special signs, are refused with the
                // message about a decision by state bodies.
                foreach (var blocked in new[] { Blocked, BlockedWithSigns })
                {
                    answer = JObject.Parse(agent.Post("/hardware/checkMarkingCodeViaLM", JsonConvert.SerializeObject(new { MarkingCode = blocked })));
                    Assert.False((bool)answer["success"], blocked);
                    Assert.Contains("по решению гос. органов", (string)answer["errorMessage"]);
                }
            }
        }

        [Fact]
        public void OnlineCheckRequestCarriesTheScannedCodeWithOneSeparator()
        {
            // CheckMarkingCode writes the corrected code between quotes into its request JSON.
            foreach (var code in new[] { "0104600000000017215ab\"cdefghijk", Code, Code + "\"" })
                Assert.Equal(code, JArray.Parse("[\"" + HonestSignHelper.CheckAndCorrectMarkingCode(code) + "\"]")[0].ToString());
        }
    }
}
