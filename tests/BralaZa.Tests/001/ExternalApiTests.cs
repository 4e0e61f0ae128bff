using System;
using System.IO;
using System.Linq;
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using Servers;
using Xunit;

namespace BralaZa.Tests.ACSAgent
{
    /// <summary>ExternalApi and MixMode against the access API stand-in (stubs/Servers/AccessApiServer).</summary>
    public class ExternalApiTests : IDisposable
    {
        /// <summary>
        /// The agent's controller has PlaceId 1. Key 3003 lists only place 2, and key 4004 already
        /// has an open visit at place 1, which is what the repass test relies on.
        /// </summary>
        const string Data = @"{""keys"":[
            {""number"":""1001"",""owner"":""Иванов"",""places"":[1],""visits"":2,""saledService"":7},
            {""number"":""3003"",""owner"":""Петров"",""places"":[2],""visits"":5,""saledService"":8},
            {""number"":""4004"",""owner"":""Сидоров"",""places"":[1],""visits"":5,""saledService"":9}],
            ""openVisits"":[{""number"":""4004"",""place"":1}]}";

        /// <summary>
        /// A Guid in "N" format makes the directory name unique to each test instance.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "acs-api-" + Guid.NewGuid().ToString("N"));
        readonly string url;
        readonly AccessApiServer server;

        public ExternalApiTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "data.json"), Data);
            var prefix = "http://127.0.0.1:" + TestPorts.Free() + "/";
            server = new AccessApiServer(prefix, Path.Combine(dir, "data.json"));
            server.Start();
            url = prefix + "api";
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(dir, true);
        }

        AgentRun Run(CheckAccessMode mode, params string[] settings)
        {
            // The URL is appended after the test's settings, so every run made through Run points
            // at this server.
            return new AgentRun(mode, settings.Concat(new[] { "CheckAccessExternalMethod", url }).ToArray());
        }

        [Fact]
        public void ApiDecidesAndPassEventMarksTheVisit()
        {
            using (var agent = Run(CheckAccessMode.ExternalApi))
            {
                // Key 1001 opens once. After its pass event, the same card is refused.
                Assert.Single(agent.Card("1001"));
                Assert.Empty(agent.Card("2002"));   // unknown key
                Assert.Empty(agent.Card("3003"));   // other place

                agent.Pass("1001");

                // the visit is open now, and a repass is not allowed
                Assert.Empty(agent.Card("1001"));
                Assert.Contains("1001", agent.LastEvent().Barcode);
            }
        }

        [Fact]
        public void RepassOpensWhenAllowedWithoutMarkingAgain()
        {
            using (var agent = Run(CheckAccessMode.ExternalApi, "IsAllowRepass", "True"))
            {
                // Key 4004 starts with an open visit in the data, so this opening only happens
                // because repass is allowed, and the event is logged as a repass.
                Assert.Single(agent.Card("4004"));
                Assert.True(agent.LastEvent().IsRepass);
            }
        }

        [Fact]
        public void VisitIsMarkedWhenTheTurnstileOpensWithoutPassSensor()
        {
            using (var agent = Run(CheckAccessMode.ExternalApi, "MarkPassWhenOpen", "True"))
            {
                Assert.Single(agent.Card("1001"));
                agent.Pass("1001");
                Assert.Empty(agent.Card("1001"));
            }
        }

        [Fact]
        public void MixModeFallsBackToTheLocalDatabase()
        {
            using (var agent = Run(CheckAccessMode.MixMode))
            {
                // Key 555 is unknown to the server. It is refused until it is stored locally over
                // TCP, and then it opens from the local database. Key 1001 still opens through the
                // server.
                Assert.Empty(agent.Card("555"));
                agent.SendKey("555", "555");

                Assert.Single(agent.Card("555"));
                Assert.Single(agent.Card("1001"));

                // a check event without a controller, refused by both
                agent.Provider.ProcessEvent(new ACSEvent { Type = EventType.RequestToCheck, Barcode = "2002" });
                Assert.Equal("Вход запрещен", agent.LastEvent().Description);
            }
        }

        [Fact]
        public void UnreachableApiRefuses()
        {
            // No server is started on this fresh port, and AgentRun is built directly so that
            // Run's URL is not appended.
            using (var agent = new AgentRun(CheckAccessMode.ExternalApi, "CheckAccessExternalMethod", "http://127.0.0.1:" + TestPorts.Free() + "/api"))
            {
                Assert.Empty(agent.Card("1001"));
            }
        }
    }
}
