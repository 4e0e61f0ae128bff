/*
 * Runs each HTTP job of the agent the way the CRM calls it and checks the result in two places.
 * One is the JSON or text answer. The other is either the printed documents in the atol10.txt
 * journal or the static Fptr.Device and EmergencyState. Each test starts its own agent through
 * AgentHost.Start, sometimes with ini values written first through configure, and disposes it at
 * the end. Document reads the journal after the request returns, so each assertion sees what that
 * request printed.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Atol.Drivers10.Fptr;
using BralaZa.LandeNor.Piot;
using Xunit;

namespace BralaZa.Tests.KKMAgent
{
    /// <summary>The agent's HTTP jobs as the CRM calls them, on the ATOL 10 stand-in.</summary>
    public class ServerFormTests
    {
        /// <summary>
        /// A one-row sale: two items at a discounted price of 90 make 180, and the cash payment of
        /// 180 covers it exactly. Several tests reuse it, and the expected totals of 180 in
        /// receipts and reports come from here.
        /// </summary>
        const string Sale = "{\"CheckRows\":[{\"GoodsName\":\"Молоко\",\"Price\":100,\"PriceWithDiscount\":90,\"Qty\":2,\"TaxNumber\":1,\"Departament\":1}]," +
                            "\"CashPayment\":180,\"Transaction_ID\":7,\"CashierName\":\"Иванова\",\"CashierPwd\":\"30\"}";
        const string Success = "\"success\":true";

        /// <summary>
        /// Takes the last journal document whose text starts with the title. When the same title is
        /// printed twice, as with the sale and then the return in BuyReturnPrintsTheReturnReceipt,
        /// the newer document is the one checked.
        /// </summary>
        static string Document(AgentHost agent, string title) =>
            agent.Journals.Documents("atol10.txt").Last(d => d.StartsWith(title));

        [Fact]
        public void StartWritesTheIniDefaultsAndServesTheEchoRequest()
        {
            using (var agent = AgentHost.Start())
            {
                // With no configure callback, these values show what Start writes into the ini.
                // The port check ties the ini to the port this agent actually listens on.
                Assert.Equal("False", agent.Ini.ReadINI("Default", "IsNeedConfirmOperation"));
                Assert.Equal("True", agent.Ini.ReadINI("Default", "IsNeedToSendChequeToCustomer"));
                Assert.Equal(agent.Port.ToString(), agent.Ini.ReadINI("Default", "ServerPort"));
                Assert.True(File.Exists(LandeNor.KKMAgent.Data.AgentDatabase.DbPath));

                Assert.Equal("echo-42", agent.Get("/hardware/fp/printZReport?x=echo-42"));
                Assert.DoesNotContain(agent.Journals.Documents("atol10.txt"), d => d.StartsWith("ОТЧЕТ О ЗАКРЫТИИ"));
            }
        }

        [Fact]
        public void PrintCheckPrintsTheReceiptAtTheDiscountedPrice()
        {
            using (var agent = AgentHost.Start())
            {
                Assert.Contains(Success, agent.Post("/hardware/fp/printCheck", Sale));

                // The receipt line shows PriceWithDiscount (90), not Price (100), so 90 x 2 = 180.
                string receipt = Document(agent, "КАССОВЫЙ ЧЕК");
                Assert.Contains("КАССИР: Иванова", receipt);
                Assert.Contains("Молоко  90.00 x 2 = 180.00", receipt);
                Assert.Contains("НАЛИЧНЫМИ: 180.00", receipt);
            }
        }

        [Fact]
        public void ABodySentInChunksIsReadWhole()
        {
            using (var agent = AgentHost.Start())
            {
                // Sent with chunked transfer encoding, so the request has no Content-Length. The
                // agent has to read until the body ends, or it would parse an empty or partial
                // JSON body.
                var post = new HttpRequestMessage(HttpMethod.Post, agent.BaseUrl + "/hardware/fp/printCheck") { Content = new StringContent(Sale) };
                post.Headers.TransferEncodingChunked = true;
                Assert.Contains(Success, agent.Send(post).Content.ReadAsStringAsync().Result);
                Assert.Contains("Молоко  90.00 x 2 = 180.00", Document(agent, "КАССОВЫЙ ЧЕК"));
            }
        }

        [Fact]
        public void OnlyPagesOfTheSetOriginsAreServed()
        {
            // Only the one origin set in the ini is allowed.
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "AllowedOrigins", "https://crm.example")))
            {
                System.Func<string, HttpResponseMessage> insertFrom = origin =>
                {
                    var post = new HttpRequestMessage(HttpMethod.Post, agent.BaseUrl + "/hardware/fp/insertCash") { Content = new StringContent("{\"Sum\":1000}") };
                    post.Headers.Add("Origin", origin);
                    return agent.Send(post);
                };
                // A page from another origin gets 403, and the drawer stays at 0, so the job never
                // ran.
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, insertFrom("https://other.example").StatusCode);
                Assert.Equal(0m, Fptr.Device.Cash);

                var answer = insertFrom("https://crm.example");
                Assert.Contains(Success, answer.Content.ReadAsStringAsync().Result);
                // For an allowed origin, the answer echoes that exact origin back in
                // Access-Control-Allow-Origin, so the browser accepts the response.
                Assert.Equal("https://crm.example", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());
                Assert.Equal(1000m, Fptr.Device.Cash);
            }
        }

        [Fact]
        public void TheSameSaleIsNotPrintedTwiceWithinHalfAMinute()
        {
            using (var agent = AgentHost.Start())
            {
                Assert.Contains(Success, agent.Post("/hardware/fp/printCheck", Sale));
                // The same body sent again right away is refused. The journal then holds exactly
                // one receipt.
                Assert.Contains("\"success\":false", agent.Post("/hardware/fp/printCheck", Sale));
                Assert.Single(agent.Journals.Documents("atol10.txt"), d => d.StartsWith("КАССОВЫЙ ЧЕК"));
            }
        }

        [Fact]
        public void BuyReturnPrintsTheReturnReceipt()
        {
            using (var agent = AgentHost.Start())
            {
                agent.Post("/hardware/fp/printCheck", Sale);
                Assert.Contains(Success, agent.Post("/hardware/fp/buyReturn",
                    "{\"ProductName\":\"Хлеб\",\"Price\":40,\"Qty\":2,\"PayType\":0,\"CashierName\":\"Петров\",\"CashierPwd\":\"1\"}"));

                string receipt = Document(agent, "КАССОВЫЙ ЧЕК");
                Assert.Contains("ВОЗВРАТ ПРИХОДА", receipt);
                Assert.Equal(100m, Fptr.Device.Cash);
                Assert.Contains("Хлеб  40.00 x 2 = 80.00", receipt);
                Assert.Contains("КАССИР: Петров", receipt);
            }
        }

        [Fact]
        public void InsertAndRemoveCashMoveTheDrawer()
        {
            using (var agent = AgentHost.Start(configure: ini =>
            {
                ini.Write("Default", "CashierName", "Сидоров");
                ini.Write("Default", "CashierPwd", "5");
            }))
            {
                Assert.Contains(Success, agent.Post("/hardware/fp/insertCash", "{\"Sum\":1000}"));
                // 1000 in and 300 out leaves 700 in the drawer.
                Assert.Contains(Success, agent.Post("/hardware/fp/removeCash", "{\"Sum\":300,\"CashierName\":\"Петров\"}"));

                Assert.Contains("КАССИР: Сидоров", Document(agent, "ВНЕСЕНИЕ"));
                Assert.Contains("СУММА: 300.00", Document(agent, "ВЫПЛАТА"));
                Assert.Equal(700m, Fptr.Device.Cash);
            }
        }

        [Fact]
        public void ConfirmationBoxesAreAnsweredOnTheWindowsThread()
        {
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "IsNeedConfirmOperation", "True")))
            {
                var shownFromOtherThread = new System.Collections.Generic.List<bool>();
                // One dialog handler is queued for each of the three confirmations, answered in
                // order OK, Cancel, OK.
                foreach (var answer in new[] { DialogResult.OK, DialogResult.Cancel, DialogResult.OK })
                    agent.OnDialog<Form>(box =>
                    {
                        // InvokeRequired is false only when the handler runs on the form's own
                        // thread. That is where the confirmation box must be shown and answered.
                        shownFromOtherThread.Add(agent.Form.InvokeRequired);
                        box.DialogResult = answer;
                    });
                Assert.Contains(Success, agent.Post("/hardware/fp/insertCash", "{\"Sum\":500}"));
                // The cancelled 200 prints nothing. Only the 500 and 300 deposits reach the
                // journal, and 500 + 300 = 800.
                Assert.Contains("Отменено оператором!", agent.Post("/hardware/fp/insertCash", "{\"Sum\":200}"));
                Assert.Contains(Success, agent.Post("/hardware/fp/insertCash", "{\"Sum\":300}"));

                Assert.Equal(2, agent.Journals.Documents("atol10.txt").Count(d => d.StartsWith("ВНЕСЕНИЕ")));
                Assert.Equal(800m, Fptr.Device.Cash);
                Assert.Equal(new[] { false, false, false }, shownFromOtherThread);
            }
        }

        [Fact]
        public void PrintCheckWithoutCashierPasswordIsPrinted()
        {
            using (var agent = AgentHost.Start())
            {
                // Replace removes the whole password pair, including its leading comma. If this
                // text stopped matching Sale, the body would go out unchanged and the test would
                // no longer cover a missing password.
                Assert.Contains(Success, agent.Post("/hardware/fp/printCheck", Sale.Replace(",\"CashierPwd\":\"30\"", "")));
                Assert.Contains("КАССИР: Иванова", Document(agent, "КАССОВЫЙ ЧЕК"));
            }
        }

        [Fact]
        public void RemovingMoreCashThanTheDrawerHoldsFails()
        {
            using (var agent = AgentHost.Start())
            {
                // No cash was put in on this agent, so taking out 300 is refused and no payout
                // document is printed.
                Assert.Contains("\"success\":false", agent.Post("/hardware/fp/removeCash", "{\"Sum\":300,\"CashierName\":\"Петров\"}"));
                Assert.DoesNotContain(agent.Journals.Documents("atol10.txt"), d => d.StartsWith("ВЫПЛАТА"));
            }
        }

        [Fact]
        public void XAndZReportsArePrintedAndZClosesTheShift()
        {
            using (var agent = AgentHost.Start())
            {
                agent.Post("/hardware/fp/printCheck", Sale);
                // The report endpoints answer the plain text SUCC, not JSON. The X report counts
                // the earlier sale of 180 as income.
                Assert.Equal("SUCC", agent.Get("/hardware/fp/printXReport"));
                Assert.Contains("ПРИХОД: 180.00", Document(agent, "X-ОТЧЕТ"));

                // The Z report repeats the same income and also closes the shift on the device.
                Assert.Equal("SUCC", agent.Get("/hardware/fp/printZReport"));
                Assert.Contains("ПРИХОД: 180.00", Document(agent, "ОТЧЕТ О ЗАКРЫТИИ СМЕНЫ"));
                Assert.False(Fptr.Device.ShiftOpen);
            }
        }

        [Fact]
        public void ResetEmergencyTurnsTheEmergencyModeOff()
        {
            using (var agent = AgentHost.Start())
            {
                // EmergencyState is static, so the mode set here is the one the endpoint, called
                // with an empty body, has to switch off.
                EmergencyState.Enable();
                Assert.Contains(Success, agent.Post("/hardware/piot/resetEmergency", ""));
                Assert.False(EmergencyState.IsEmergency);
            }
        }
    }
}
