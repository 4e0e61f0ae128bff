/*
 * Tests the agent in its local check modes through AgentRun. Keys are sent over the TCP command
 * port and then presented as cards, and the tests check open commands, pass counting, date and
 * activity checks, exit to all, socket failures and the controller's salted-hash login. One test
 * calls TCPServiceManager.ReadLine directly on a loopback connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.TCP;
using Xunit;

namespace BralaZa.Tests.ACSAgent
{
    public class LocalAccessTests
    {
        [Fact]
        public void KeySentOverTcpOpensTurnstileInLocalDbMode()
        {
            using (var agent = new AgentRun(CheckAccessMode.LocalDB))
            {
                // A key that is not stored yet is refused.
                Assert.Empty(agent.Card("123456"));

                agent.SendKey("123456", "123456");

                // The open command names direction 0, which is the direction Card sends by
                // default.
                var opened = Assert.Single(agent.Card("123456"));
                Assert.Contains("\"direction\":0,\"action\":\"open\"", opened);
                Assert.Equal("Вход разрешен", agent.LastEvent().Description);

                // the add-barcode token command, with a key that is no number
                agent.SendKey("AddBarcodeToLocalDB?Number=K-42&DateFrom=2020-01-01&DateTill=2099-01-01", "K-42");
                // The key given in the command's Number field opens like a plain key.
                Assert.Single(agent.Card("K-42"));
            }
        }

        [Fact]
        public void TcpReadLineEndsAtTheLineFeed()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
                using (var server = listener.AcceptTcpClient())
                {
                    var bytes = Encoding.ASCII.GetBytes("BAD\n");
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    // The result is the text before the line feed, without the line feed itself.
                    Assert.Equal("BAD", TCPServiceManager.ReadLine(server.GetStream()));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PassEventUsesTheKeysLastPass()
        {
            using (var agent = new AgentRun(CheckAccessMode.LocalDB))
            {
                agent.SendKey("777", "777");
                Assert.Single(agent.Card("777"));

                // With the default PassQty of 1, this pass uses up the key's only pass, so the
                // next card is refused.
                agent.Pass("777");

                Assert.Empty(agent.Card("777"));
                Assert.Equal("Вход запрещен", agent.LastEvent().Description);
            }
        }

        [Fact]
        public void ByCheckOpensForTheChequeNumberUntilItsPassesAreUsedAndRefusesText()
        {
            using (var agent = new AgentRun(CheckAccessMode.ByCheck, "PassQty", "2"))
            {
                // The cheque number loses its leading zero when stored, yet a card with the zero
                // still matches it.
                agent.SendKey("0800001", "800001");

                // PassQty 2 allows two card and pass rounds; the third card is refused.
                for (int i = 0; i < 2; i++)
                {
                    Assert.Single(agent.Card("0800001"));
                    agent.Pass("0800001");
                }
                Assert.Empty(agent.Card("0800001"));
                Assert.Empty(agent.Card("abc"));
                // A refused non-numeric value is still logged with its text as the barcode.
                Assert.Equal("abc", agent.LastEvent().Barcode);
            }
        }

        [Fact]
        public void LocalKeyIsRefusedWhenInactiveOutOfDatesOrWithoutPasses()
        {
            using (var agent = new AgentRun(CheckAccessMode.LocalDB))
            {
                var now = DateTime.Now;
                // Each key fails exactly one condition: IsActive is left unset, the period has
                // ended, the period has not begun, or PassQty is 0. "unknown" is never stored at
                // all.
                SQLiteProvider.AddBarcodeToDB(new BarcodeData { Number = "inactive", DateFrom = now.AddHours(-1), DateTill = now.AddHours(1), PassQty = 1 });
                SQLiteProvider.AddBarcodeToDB(new BarcodeData { Number = "expired", DateFrom = now.AddHours(-2), DateTill = now.AddHours(-1), IsActive = true, PassQty = 1 });
                SQLiteProvider.AddBarcodeToDB(new BarcodeData { Number = "later", DateFrom = now.AddHours(1), DateTill = now.AddHours(2), IsActive = true, PassQty = 1 });
                SQLiteProvider.AddBarcodeToDB(new BarcodeData { Number = "used", DateFrom = now.AddHours(-1), DateTill = now.AddHours(1), IsActive = true, PassQty = 0 });

                foreach (var key in new[] { "inactive", "expired", "later", "used", "unknown" })
                    Assert.Empty(agent.Card(key));

                // The flag is set directly on the running settings object rather than written to
                // the database. After that, key "used" opens even with PassQty 0.
                SettingsData.Instant.IsMultiplyPass = true;
                Assert.Single(agent.Card("used"));
            }
        }

        [Fact]
        public void ExitIsOpenToAllWhenTheSettingSaysSo()
        {
            using (var agent = new AgentRun(CheckAccessMode.LocalDB, "IsAllowExitToAll", "True"))
            {
                Assert.Empty(agent.Card("nobody", 0));
                // An unknown key is refused on entry (0) but opens on exit (1).
                Assert.Contains("\"direction\":1,\"action\":\"open\"", Assert.Single(agent.Card("nobody", 1)));

                // the socket closes mid-send: the error stays in the provider, the pass is still logged
                agent.Socket.SendError = new WebSocketException("closed");
                // The failed send records nothing, so the list is empty even though the agent did
                // try to open.
                Assert.Empty(agent.Card("nobody", 1));
                Assert.Equal(Direction.Exit, agent.LastEvent().Direction);
            }
        }

        [Fact]
        public void ControllerAuthenticationAnswersWithTheSaltedPasswordHash()
        {
            using (var agent = new AgentRun(CheckAccessMode.LocalDB))
            {
                agent.FromController("{\"event\":\"need_auth\",\"need_auth\":{\"salt\":\"abc\"}}");

                // md5("abc" + "secret")
                Assert.Equal("{\"set\":\"auth\",\"auth\":{\"hash\":\"33e7cb694fb6fb2f848af6774d9ff138\"}}", Assert.Single(agent.Socket.Sent));
                // After the auth reply, the provider reports this controller as connected.
                Assert.True(agent.Provider.GetConnectionState(agent.Controller));
            }
        }
    }
}
