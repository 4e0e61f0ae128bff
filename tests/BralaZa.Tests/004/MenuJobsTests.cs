using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.KKMAgent;
using BralaZa.LandeNor.KKMAgent.Data;
using Xunit;

namespace BralaZa.Tests.KKMAgent
{
    /// <summary>The agent's menu jobs driven as a cashier does, on the ATOL 10 stand-in.</summary>
    public class MenuJobsTests
    {
        /// <summary>
        /// The first product is marked, so adding it needs a marking code; the second is a plain
        /// item at 50.
        /// </summary>
        const string Products = "[{\"Gtin\":\"4600000000017\",\"Name\":\"Сигареты\",\"Unit\":\"шт\",\"DefaultPrice\":150,\"IsMarked\":true}," +
                                "{\"Gtin\":\"4600000000024\",\"Name\":\"Вода\",\"Unit\":\"шт\",\"DefaultPrice\":50,\"IsMarked\":false}]";

        static AgentHost StartWithCatalog(string tspiotUrl = "") => AgentHost.Start(configure: ini =>
        {
            ini.Write("Default", "TspiotBaseUrl", tspiotUrl);
            File.WriteAllText("products.json", Products);
        });

        static string[] Journal(AgentHost agent) => agent.Journals.Documents("atol10.txt");

        /// <summary>
        /// Selects the catalog entry with the given GTIN; Single throws if the combo box lists it
        /// zero times or more than once.
        /// </summary>
        static void Pick(Form form, string gtin)
        {
            var products = AgentHost.Field<ComboBox>(form, "productComboBox");
            products.SelectedItem = products.Items.Cast<ProductItem>().Single(p => p.Gtin == gtin);
        }

        [Fact]
        public void MenuSaleChecksTheMarkedItemPrintsThePaperReceiptAndStoresTheOfflineSale()
        {
            using (var marking = new MarkingJobsTests())
            using (marking.StartTspiot())
            using (var agent = StartWithCatalog(marking.Prefix))
            {
                FiscalCheck check = null;
                agent.OnDialog<SimpleSale>(f =>
                {
                    Pick(f, "4600000000017");
                    AgentHost.Field<TextBox>(f, "markingCodeTextBox").Text = MarkingJobsTests.Code;
                    AgentHost.Field<Button>(f, "addPositionBtn").PerformClick();
                    Pick(f, "4600000000024");
                    AgentHost.Field<NumericUpDown>(f, "qtyNumericUpDown").Value = 2;
                    AgentHost.Field<Button>(f, "addPositionBtn").PerformClick();
                    // Total after both rows: 150 x 1 + 50 x 2 = 250, all shown as cash before any
                    // card amount is typed.
                    Assert.Equal(250m, decimal.Parse(AgentHost.Field<TextBox>(f, "cashPaymentTextBox").Text));
                    // Typing 100 as card leaves 150 cash, as the receipt shows.
                    AgentHost.Field<TextBox>(f, "cardPaymentTextBox").Text = "100";
                    AgentHost.Field<Button>(f, "confirmBtn").PerformClick();
                    check = f.Check;
                });
                agent.ClickMenu("createSaleToolStripMenuItem");

                // The SHTRIH-M manager prints the rows at Price (the ATOL 10 one at the discounted price).
                Assert.Equal(new[] { 150m, 50m }, check.CheckRows.Select(r => r.Price));

                // Exactly one fiscal receipt is printed, and it is a paper one with no
                // electronic-receipt line.
                string receipt = Journal(agent).Single(d => d.StartsWith("КАССОВЫЙ ЧЕК"));
                Assert.Contains("Сигареты  150.00 x 1 = 150.00", receipt);
                Assert.Contains("КМ: " + MarkingJobsTests.Code.Replace('\u001d', ' '), receipt);
                Assert.Contains("Вода  50.00 x 2 = 100.00", receipt);
                Assert.Contains("НАЛИЧНЫМИ: 150.00", receipt);
                Assert.Contains("ЭЛЕКТРОННЫМИ: 100.00", receipt);
                Assert.DoesNotContain("ЭЛЕКТРОННЫЙ ЧЕК", receipt);

                // The same sale is also stored offline with its full 250.
                var sale = new OfflineSaleRepository().GetList().Single();
                Assert.Equal(250m, sale.TotalAmount);
                agent.OnDialog<OfflineSalesForm>(f =>
                {
                    Assert.Equal(1, AgentHost.Field<DataGridView>(f, "salesGrid").Rows.Count);
                    f.Close();
                });
                agent.ClickMenu("offlineSalesToolStripMenuItem");
            }
        }

        [Fact]
        public void MenuSalePaymentsFollowTheTotalAndTakeTypedAmounts()
        {
            using (var agent = StartWithCatalog())
            {
                string[] payments = null;
                agent.OnDialog<SimpleSale>(f =>
                {
                    var card = AgentHost.Field<TextBox>(f, "cardPaymentTextBox");
                    Pick(f, "4600000000024");
                    AgentHost.Field<Button>(f, "addPositionBtn").PerformClick();
                    // Typed key by key, as a cashier does.
                    card.SelectAll();
                    foreach (char key in "30")
                        card.SelectedText = key.ToString();
                    Pick(f, "4600000000024");
                    AgentHost.Field<NumericUpDown>(f, "qtyNumericUpDown").Value = 2;
                    AgentHost.Field<Button>(f, "addPositionBtn").PerformClick();
                    // Card keeps the typed 30 while cash follows the total: one water at 50 leaves
                    // cash 20, and two more make the total 150 and cash 120.
                    var cash = AgentHost.Field<TextBox>(f, "cashPaymentTextBox");
                    payments = new[] { card.Text, cash.Text, null };
                    // Removing the second row (2 x 50) brings the total back to 50, so cash falls
                    // to 20 while card stays at 30.
                    AgentHost.Field<DataGridView>(f, "receiptGrid").Rows[1].Selected = true;
                    AgentHost.Field<Button>(f, "removePositionBtn").PerformClick();
                    payments[2] = cash.Text;
                    f.Close();
                });
                agent.ClickMenu("createSaleToolStripMenuItem");

                Assert.Equal("30", payments[0]);
                Assert.Equal(new[] { 120m, 20m }, payments.Skip(1).Select(p => decimal.Parse(p)));
            }
        }

        [Fact]
        public void MenuSaleRefusesAnItemWithoutPriceOrWithoutTheAgentsCheck()
        {
            using (var agent = StartWithCatalog())
            {
                // The server is stopped first, so the agent cannot check the marked item's code.
                agent.AnswerMessageBox(DialogResult.Yes);
                agent.ClickMenu("serverStopToolStripMenuItem");
                // rows starts at -1 so that a count never reached fails the assertion.
                int rows = -1, answered = 0;
                Exception error = null;
                // Posted to the form's loop, so that the message boxes it shows are answered.
                agent.OnDialog<SimpleSale>(f => f.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        Pick(f, "4600000000024");
                        // With the price cleared, adding the water is refused with a message box.
                        AgentHost.Field<TextBox>(f, "priceTextBox").Clear();
                        // Each answer is queued just before the click that raises its box and
                        // increments the counter.
                        agent.AnswerMessageBox(DialogResult.OK, text => answered++);
                        AgentHost.Field<Button>(f, "addPositionBtn").PerformClick();
                        Pick(f, "4600000000017");
                        AgentHost.Field<TextBox>(f, "markingCodeTextBox").Text = MarkingJobsTests.Code;
                        agent.AnswerMessageBox(DialogResult.OK, text => answered++);
                        // With the server stopped the code cannot be checked, so the marked item
                        // is refused as well.
                        AgentHost.Field<Button>(f, "addPositionBtn").PerformClick();
                        rows = AgentHost.Field<DataGridView>(f, "receiptGrid").Rows.Count;
                    }
                    catch (Exception ex)
                    {
                        // Errors are captured here and reported by Assert.Null on the test thread.
                        error = ex;
                    }
                    // The form is closed whether or not the steps failed.
                    f.Close();
                })));
                agent.ClickMenu("createSaleToolStripMenuItem");

                Assert.Null(error);
                Assert.Equal(0, rows);
                Assert.Equal(2, answered);
            }
        }

        [Fact]
        public void MenuCashReturnAndReportsArePrinted()
        {
            using (var agent = StartWithCatalog())
            {
                agent.OnDialog<InsertCashForm>(f =>
                {
                    AgentHost.Field<NumericUpDown>(f, "sumNumericUpDown").Value = 500;
                    AgentHost.Field<Button>(f, "okBtn").PerformClick();
                });
                agent.ClickMenu("insertToolStripMenuItem");
                agent.OnDialog<BuyReturnForm>(f =>
                {
                    Pick(f, "4600000000024");
                    AgentHost.Field<RadioButton>(f, "cashRadioButton").Checked = true;
                    AgentHost.Field<Button>(f, "confirmBtn").PerformClick();
                });
                agent.ClickMenu("buyReturnToolStripMenuItem");
                agent.OnDialog<RemoveCashForm>(f =>
                {
                    AgentHost.Field<NumericUpDown>(f, "sumNumericUpDown").Value = 100;
                    AgentHost.Field<Button>(f, "okBtn").PerformClick();
                });
                agent.ClickMenu("removeToolStripMenuItem");
                agent.ClickMenu("printXReportToolStripMenuItem");
                agent.ClickMenu("printZReportToolStripMenuItem");

                // Cash trace: 500 inserted, 50 refunded in cash, 100 removed, so the X report
                // shows 350.
                var journal = Journal(agent);
                Assert.Contains("СУММА: 500.00", journal.Single(d => d.StartsWith("ВНЕСЕНИЕ")));
                string refund = journal.Single(d => d.StartsWith("КАССОВЫЙ ЧЕК"));
                Assert.Contains("ВОЗВРАТ ПРИХОДА", refund);
                Assert.Contains("Вода  50.00 x 1 = 50.00", refund);
                // The refund receipt is a paper one as well.
                Assert.DoesNotContain("ЭЛЕКТРОННЫЙ ЧЕК", refund);
                Assert.Contains("СУММА: 100.00", journal.Single(d => d.StartsWith("ВЫПЛАТА")));
                Assert.Contains("НАЛИЧНЫХ В КАССЕ: 350.00", journal.Single(d => d.StartsWith("X-ОТЧЕТ")));
                // The Z report is printed last and totals the 50 refund.
                Assert.Contains("ВОЗВРАТ ПРИХОДА: 50.00", journal.Last());
                Assert.StartsWith("ОТЧЕТ О ЗАКРЫТИИ СМЕНЫ", journal.Last());
            }
        }

        [Fact]
        public void MarkingCodeCheckFormGetsTheAgentsTspiotAnswer()
        {
            using (var marking = new MarkingJobsTests())
            using (marking.StartTspiot())
            using (var agent = StartWithCatalog(marking.Prefix))
            {
                string result = null;
                agent.OnDialog<CheckMarkingCodeForm>(f =>
                {
                    AgentHost.Field<TextBox>(f, "markingCodeTextBox").Text = MarkingJobsTests.Code;
                    AgentHost.Field<Button>(f, "checkButton").PerformClick();
                    result = AgentHost.Field<TextBox>(f, "resultTextBox").Text;
                    f.Close();
                });
                // The form's click handler is called through reflection on the form's thread
                // instead of through ClickMenu.
                agent.Invoke(() => AgentHost.Call(agent.Form, "checkMarkingCodeToolStripMenuItem_Click", null, EventArgs.Empty));

                Assert.Contains("\"success\":true", result);
                Assert.Contains("\"mode\":\"ONLINE\"", result);
            }
        }

        [Fact]
        public void ServerStopAndStartFromTheMenu()
        {
            using (var agent = StartWithCatalog())
            {
                agent.AnswerMessageBox(DialogResult.Yes);
                agent.ClickMenu("serverStopToolStripMenuItem");

                // Once stopped, a request to the agent fails.
                Assert.ThrowsAny<Exception>(() => agent.Get("/hardware/fp/printXReport?ping=stopped"));
                // Stopping enables the start menu item; its state is read on the UI thread.
                Assert.True(agent.Invoke(() => AgentHost.Field<ToolStripMenuItem>(agent.Form, "serverStartToolStripMenuItem").Enabled));

                // Mono lists the port's TIME_WAIT sockets as listeners, and StartServer refuses a listed port.
                var deadline = DateTime.Now.AddSeconds(120);
                // Polls every half second, for up to 120 seconds, until the port is no longer
                // listed.
                while (IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == agent.Port) && DateTime.Now < deadline)
                    System.Threading.Thread.Sleep(500);
                agent.ClickMenu("serverStartToolStripMenuItem");
                // WaitUntilServing then waits for the restarted agent to serve on its port again.
                agent.WaitUntilServing();
            }
        }
    }
}
