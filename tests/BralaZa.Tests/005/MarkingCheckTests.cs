/*
 * Checks marking codes end to end: Helper.CheckMarkingCodeAsync sends them to a local
 * TspiotServer. That server answers from a JSON data file, which Registry rewrites before the
 * checks. xUnit builds a new instance for each test, so each test gets its own port, data file,
 * server and HttpClient, and Dispose removes all of them. EmergencyState is static, so it is
 * turned off in both the constructor and Dispose to keep one test from affecting the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using BralaZa.LandeNor.Piot;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers;
using Xunit;

namespace BralaZa.Tests.Piot
{
    /// <summary>Checks marking codes through Helper.CheckMarkingCodeAsync against the TS PIOT stand-in.</summary>
    public class MarkingCheckTests : IDisposable
    {
        const string Code = "0104600000000017215abcdef\u001d93abcd";
        /// <summary>
        /// The Guid makes the file name unique, so instances never share a registry file.
        /// </summary>
        readonly string dataFile = Path.Combine(Path.GetTempPath(), "tspiot-" + Guid.NewGuid() + ".json");
        readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly TspiotServer server;
        readonly TspiotEspOptions options;

        public MarkingCheckTests()
        {
            // The server listens on a loopback port that was free when it was chosen.
            string prefix = "http://127.0.0.1:" + TestPorts.Free() + "/";
            options = new TspiotEspOptions { BaseUrl = prefix, PmsrVersion = "1.0", PmsrId = "1", Token = "token" };
            server = new TspiotServer(prefix, dataFile);
            server.Start();
            EmergencyState.Disable();
        }

        public void Dispose()
        {
            server.Dispose();
            http.Dispose();
            File.Delete(dataFile);
            EmergencyState.Disable();
        }

        /// <summary>
        /// Writes the whole registry: the emergency flag, inst 7, version 3.1, and the code states
        /// keyed by the exact code string. Tests that call it a second time, as in
        /// EmergencyAnswersSwitchEmergencyStateOnAndOff, show that the server answers from the
        /// rewritten file.
        /// </summary>
        void Registry(Dictionary<string, object> codes, bool emergency = false) =>
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(new { emergency, inst = "7", version = "3.1", codes }));

        /// <summary>A code that passes every rule, with the given fields over it.</summary>
        static JObject Sellable(object fields = null)
        {
            // Merge overlays the given fields on the three base flags. For example, new { sold =
            // true } gives verified, utilised and realizable true plus sold true.
            var state = JObject.FromObject(new { verified = true, utilised = true, realizable = true });
            if (fields != null) state.Merge(JObject.FromObject(fields));
            return state;
        }

        /// <summary>
        /// Blocks on the async call, so a test reads the result directly. GetResult rethrows the
        /// original exception rather than an AggregateException.
        /// </summary>
        MarkingCheckResult Check(string code, decimal price = 100m, bool offline = false) =>
            Helper.CheckMarkingCodeAsync(options, code, price, http, offline).GetAwaiter().GetResult();

        [Fact]
        public void ValidCodeIsAllowedAndOfflineCheckBuildsIndustryInfo()
        {
            Registry(new Dictionary<string, object> { [Code] = Sellable(new { mrp = 15000 }) });

            // The escaped form is sent, but Cis comes back with the control character, so the code
            // is normalized before the request. An mrp of 15000 is turned into a SuggestedPrice of
            // 150, one hundredth of the value.
            var online = Check(Code.Replace("\u001d", "\\u001d"), 120m);
            Assert.True(online.AllowSale, online.Message);
            Assert.Equal("Продажа разрешена.", online.Message);
            Assert.Equal(Code, online.RawResult.Cis);
            Assert.Equal(150m, online.SuggestedPrice);
            Assert.False(string.IsNullOrEmpty(online.RequestId));
            Assert.Null(online.IndustryInfo);

            var offline = Check(Code, 120m, offline: true);
            Assert.True(offline.AllowSale, offline.Message);
            Assert.True(offline.IsOffline);
            Assert.True(offline.RequestTimestamp > 0);
            // Only the offline check fills IndustryInfo. It joins the request's own id and
            // timestamp with the registry's inst and version.
            Assert.Equal($"UUID={offline.RequestId}&Time={offline.RequestTimestamp}&Inst=7&Ver=3.1", offline.IndustryInfo);
        }

        [Fact]
        public void RefusalNamesTheFirstRuleTheCodeBreaks()
        {
            // Each code breaks exactly one rule, so each refusal message can be tied to that rule.
            Registry(new Dictionary<string, object>
            {
                ["invalid"] = Sellable(new { valid = false }),
                ["notApplied"] = Sellable(new { utilised = false }),
                ["sold"] = Sellable(new { sold = true }),
                ["notInCirculation"] = Sellable(new { realizable = false }),
                ["blocked"] = Sellable(new { isBlocked = true }),
                ["expired"] = Sellable(new { expireDate = new DateTime(2020, 1, 1) })
            });

            Assert.Equal("Продажа запрещена. Код маркировки не найден в системе маркировки.", Check("unknown").Message);
            Assert.Equal("Продажа запрещена. Некорректный код маркировки.", Check("invalid").Message);
            Assert.Equal("Продажа запрещена. Код маркировки не нанесён.", Check("notApplied").Message);
            Assert.Equal("Продажа запрещена. Код маркировки уже выведен из оборота.", Check("sold").Message);
            Assert.Equal("Продажа запрещена. Товар не введён в оборот.", Check("notInCirculation").Message);
            Assert.Equal("Продажа запрещена. Продажа товара запрещена по решению органов государственной власти.", Check("blocked").Message);
            var expired = Check("expired");
            Assert.False(expired.AllowSale);
            Assert.Equal("Продажа запрещена. Истёк срок годности товара.", expired.Message);
        }

        [Fact]
        public void PriceRulesUseMrpSmpAndPackSize()
        {
            Registry(new Dictionary<string, object>
            {
                ["tobacco"] = Sellable(new { groupIds = new[] { 16 }, mrp = 15000 }),
                ["pack"] = Sellable(new { mrp = 100000, smp = 12000, packageQuantity = 10 }),
                ["single"] = Sellable(new { mrp = 10000, smp = 12000 }),
                ["grayZone"] = Sellable(new { realizable = false, grayZone = true, mrp = 15000 })
            });

            // The minimum for this code is 150, from mrp 15000. 149.99 is refused with 150
            // suggested, and exactly 150 is allowed.
            var tobacco = Check("tobacco", 149.99m);
            Assert.Equal("Продажа запрещена. Цена ниже минимально допустимой.", tobacco.Message);
            Assert.Equal(150m, tobacco.SuggestedPrice);
            Assert.True(Check("tobacco", 150m).AllowSale);

            // Refused with no suggested price, unlike the tobacco case.
            var pack = Check("pack", 2000m);
            Assert.Equal("Продажа запрещена. Цена ниже минимально допустимой.", pack.Message);
            Assert.Null(pack.SuggestedPrice);
            // An mrp of 10000 (100) is below an smp of 12000 (120), which gives its own refusal.
            Assert.Equal("Продажа запрещена. МРЦ ниже минимально допустимой цены.", Check("single", 200m).Message);

            // Not realizable, but grayZone lets it sell, and no price is suggested even though mrp
            // is set.
            var grayZone = Check("grayZone");
            Assert.True(grayZone.AllowSale, grayZone.Message);
            Assert.Null(grayZone.SuggestedPrice);
        }

        [Fact]
        public void OfflineAnswerRefusesOnlyBlockedCodes()
        {
            Registry(new Dictionary<string, object>
            {
                ["sold"] = Sellable(new { sold = true }),
                ["blocked"] = Sellable(new { isBlocked = true })
            });

            // Offline, a sold code is still allowed. A blocked one is refused, with a different
            // message from the online refusal.
            var sold = Check("sold", offline: true);
            Assert.True(sold.AllowSale, sold.Message);
            Assert.True(sold.IsOffline);

            var blocked = Check("blocked", offline: true);
            Assert.False(blocked.AllowSale);
            Assert.True(blocked.IsOffline);
            Assert.Equal("Продажа запрещена. Товар заблокирован в ЛМ ЧЗ.", blocked.Message);
        }

        [Fact]
        public void EmergencyAnswersSwitchEmergencyStateOnAndOff()
        {
            var codes = new Dictionary<string, object> { [Code] = Sellable() };
            // An emergency answer allows the sale and also turns the static EmergencyState on.
            Registry(codes, emergency: true);

            var emergency = Check(Code);
            Assert.True(emergency.AllowSale);
            Assert.True(emergency.IsEmergency);
            Assert.Equal("Аварийный режим. Продажа разрешена.", emergency.Message);
            Assert.True(EmergencyState.IsEmergency);

            // After the registry loses the flag, the next answer turns EmergencyState off. That
            // result carries a RequestId but no RawResult.
            Registry(codes);
            var over = Check(Code);
            Assert.True(over.AllowSale);
            Assert.False(over.IsEmergency);
            Assert.False(string.IsNullOrEmpty(over.RequestId));
            Assert.Null(over.RawResult);
            Assert.False(EmergencyState.IsEmergency);

            // An ordinary refusal also turns an enabled EmergencyState off.
            EmergencyState.Enable();
            Assert.False(Check("unknown").AllowSale);
            Assert.False(EmergencyState.IsEmergency);
        }

        [Fact]
        public void CheckFailsWhenTheServiceCannotAnswer()
        {
            // A code of only spaces is reported as missing.
            Assert.Equal("Не указан код маркировки.", Check("  ").Message);

            // The wrong path gets 404 from the server, and the message starts with the status.
            options.BaseUrl += "wrong/";
            Assert.StartsWith("HTTP 404", Check(Code).Message);

            EmergencyState.Enable();
            // Nothing listens on this new port, so the check gets the unavailable message. The
            // emergency mode enabled just before is off afterwards.
            options.BaseUrl = "http://127.0.0.1:" + TestPorts.Free();
            var unreachable = Check(Code);
            Assert.False(unreachable.AllowSale);
            Assert.Equal("Не удалось выполнить проверку маркировки. ТС ПИоТ недоступно.", unreachable.Message);
            Assert.False(EmergencyState.IsEmergency);
        }
    }
}
