using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using BralaZa.LandeNor.Hardware.FiscalPrinters;
using Newtonsoft.Json;
using Servers;
using Xunit;

namespace BralaZa.Tests.KKMAgent
{
    /// <summary>
    /// Card payments through the Sberbank pinpad stand-in, the AMAN cloud register stand-in as the
    /// agent's register, and the agent's choice of the cashier for each request.
    /// </summary>
    public class JobsCardAndAmanTests
    {
        /// <summary>
        /// Substring found in every successful JSON answer from the agent.
        /// </summary>
        const string Success = "\"success\":true";
        /// <summary>
        /// A one-row sale of 1500 paid entirely by card; the AMAN test swaps its CashierPwd to pick
        /// a listed cashier.
        /// </summary>
        const string CardSale = "{\"CheckRows\":[{\"GoodsName\":\"Абонемент\",\"Price\":1500,\"PriceWithDiscount\":1500,\"Qty\":1,\"TaxNumber\":1,\"Departament\":1}]," +
                                "\"CardPayment\":1500,\"Transaction_ID\":21,\"CashierName\":\"Иванова\",\"CashierPwd\":\"30\"}";

        static string[] Atol(AgentHost agent) => agent.Journals.Documents("atol10.txt");

        [Fact]
        public void CardPaymentRefundAndZReportGoThroughThePinpad()
        {
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "IsNeedToConnectPinpad", "True")))
            {
                Assert.Contains(Success, agent.Post("/hardware/fp/printCheck", CardSale));
                Assert.Contains("ОПЛАТА", agent.Journals.Read("sbrf.txt"));
                // The pinpad's slip for 1500 appears on the register as a non-fiscal document,
                // alongside the fiscal receipt that books the same amount as electronic payment.
                Assert.Contains(Atol(agent), d => d.StartsWith("НЕФИСКАЛЬНЫЙ ДОКУМЕНТ") && d.Contains("СУММА: 1500.00 RUB"));
                Assert.Contains(Atol(agent), d => d.StartsWith("КАССОВЫЙ ЧЕК") && d.Contains("ЭЛЕКТРОННЫМИ: 1500.00"));

                Assert.Contains(Success, agent.Post("/hardware/fp/buyReturn",
                    "{\"ProductName\":\"Абонемент\",\"Price\":500,\"Qty\":1,\"PayType\":1,\"CashierName\":\"Петров\",\"CashierPwd\":\"1\"}"));
                // The 500 refund is accepted here because the bank day already holds the 1500 card
                // sale; the next test shows the same refund refused without it.
                Assert.Contains("ВОЗВРАТ ПОКУПКИ" + Environment.NewLine + "СУММА: 500.00 RUB", agent.Journals.Read("sbrf.txt"));
                Assert.Contains(Atol(agent), d => d.StartsWith("КАССОВЫЙ ЧЕК") && d.Contains("ВОЗВРАТ ПРИХОДА"));

                // Closing the shift also reconciles the pinpad's totals: its slip lists one refund
                // of 500, and the shift-closing report is the last document printed.
                Assert.Equal("SUCC", agent.Get("/hardware/fp/printZReport"));
                Assert.Contains("СВЕРКА ИТОГОВ", agent.Journals.Read("sbrf.txt"));
                Assert.Contains(Atol(agent), d => d.StartsWith("НЕФИСКАЛЬНЫЙ ДОКУМЕНТ") && d.Contains("ВОЗВРАТ: 1 НА СУММУ 500.00"));
                Assert.StartsWith("ОТЧЕТ О ЗАКРЫТИИ СМЕНЫ", Atol(agent).Last());
            }
        }

        [Fact]
        public void ARefusedCardPaymentPrintsNoReceipt()
        {
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "IsNeedToConnectPinpad", "True")))
            {
                // The pinpad refuses a refund above what the bank day has taken.
                Assert.Contains("\"success\":false", agent.Post("/hardware/fp/buyReturn",
                    "{\"ProductName\":\"Абонемент\",\"Price\":500,\"Qty\":1,\"PayType\":1,\"CashierName\":\"Петров\",\"CashierPwd\":\"1\"}"));
                // With no sale taken, the 500 refund is refused, so the register prints no fiscal
                // receipt at all.
                Assert.DoesNotContain(Atol(agent), d => d.StartsWith("КАССОВЫЙ ЧЕК"));
            }
        }

        [Fact]
        public void AlwaysUsingTheDefaultCashierOverridesTheRequestsCashier()
        {
            // With the default-cashier flag set, the cashier named in each request is ignored for
            // both the sale and the refund.
            using (var agent = AgentHost.Start(configure: ini =>
            {
                ini.Write("Default", "IsNeedAlwaysUseDefaultCashier", "True");
                ini.Write("Default", "CashierName", "Смирнова");
            }))
            {
                Assert.Contains(Success, agent.Post("/hardware/fp/printCheck", CardSale));
                Assert.Contains("КАССИР: Смирнова", Atol(agent).Last(d => d.StartsWith("КАССОВЫЙ ЧЕК")));
                Assert.Contains(Success, agent.Post("/hardware/fp/buyReturn",
                    "{\"ProductName\":\"Абонемент\",\"Price\":500,\"Qty\":1,\"PayType\":1,\"CashierName\":\"Петров\",\"CashierPwd\":\"1\"}"));
                // Last() with the filter picks the newest fiscal receipt, so this check looks at
                // the refund rather than the sale.
                Assert.Contains("КАССИР: Смирнова", Atol(agent).Last(d => d.StartsWith("КАССОВЫЙ ЧЕК")));
            }
        }

        [Fact]
        public void AmanRegisterLogsInAndTakesTheOperationsWithTheCashierOfEachRequest()
        {
            string dataFile = Path.Combine(Path.GetTempPath(), "bralaza-aman-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(new
            {
                cashiers = new[] { new { email = "main@club.kz", password = "m1" }, new { email = "anna@club.kz", password = "a2" } }
            }));
            string prefix = "http://127.0.0.1:" + TestPorts.Free() + "/ru/api/v2/";
            // The agent reads AMAN_URL from the app settings, which Mono builds afresh on each read from the
            // configuration it loaded: the setting goes into that configuration.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var settings = ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(system)).AppSettings.Settings;
            settings.Add("AMAN_URL", prefix);
            try
            {
                using (var aman = new AmanServer(prefix, dataFile))
                {
                    aman.Start();
                    // Starts the agent with the AMAN register type, the first account as default
                    // cashier, and a users.txt line that maps the request password 77 to the
                    // second account.
                    using (var agent = AgentHost.Start("AMAN", ini =>
                    {
                        ini.Write("Default", "CashierName", "main@club.kz");
                        ini.Write("Default", "CashierPwd", "m1");
                        File.WriteAllText("users.txt", "Анна Петрова\tanna@club.kz\ta2\t77\n");
                    }))
                    {
                        // ServerForm.Cashiers holds the single cashier read from users.txt.
                        Assert.Single(LandeNor.KKMAgent.ServerForm.Cashiers);
                        // Swapping CashierPwd 30 for 77 selects the listed cashier, whose login
                        // and password the register then uses.
                        Assert.Contains(Success, agent.Post("/hardware/fp/printCheck", CardSale.Replace("\"30\"", "\"77\"")));
                        Assert.Equal("anna@club.kz", FiscalPrinterManagerBase.CashierName);
                        Assert.Equal("a2", FiscalPrinterManagerBase.CashierPassword);

                        // A password absent from users.txt falls back to the default cashier from
                        // the INI.
                        Assert.Contains(Success, agent.Post("/hardware/fp/insertCash", "{\"Sum\":1000,\"CashierPwd\":\"unknown\"}"));
                        Assert.Equal("main@club.kz", FiscalPrinterManagerBase.CashierName);
                        Assert.Contains(Success, agent.Post("/hardware/fp/buyReturn",
                            "{\"ProductName\":\"Абонемент\",\"Price\":200,\"Qty\":1,\"PayType\":0,\"CashierPwd\":\"77\"}"));
                        Assert.Contains(Success, agent.Post("/hardware/fp/removeCash", "{\"Sum\":300,\"CashierPwd\":\"77\"}"));
                        Assert.Equal("SUCC", agent.Get("/hardware/fp/printZReport"));

                        string journal = File.ReadAllText(aman.JournalPath);
                        Assert.Contains("Абонемент  1500.00 x 1 = 1500.00", journal);
                        Assert.Contains("ВОЗВРАТ ПРОДАЖИ", journal);
                        Assert.Contains("==== ВНЕСЕНИЕ ====", journal);
                        Assert.Contains("==== ИЗЪЯТИЕ ====", journal);
                        Assert.Contains("ВОЗВРАТЫ: 200.00", journal);
                        var documents = journal.Split(new[] { "==== " }, StringSplitOptions.RemoveEmptyEntries);
                        Assert.Contains("КАССИР: anna@club.kz", documents.Single(d => d.Contains("Абонемент  1500.00")));
                        Assert.Contains("КАССИР: main@club.kz", documents.Single(d => d.StartsWith("ВНЕСЕНИЕ")));
                        Assert.Contains("КАССИР: anna@club.kz", documents.Single(d => d.StartsWith("ИЗЪЯТИЕ")));
                        Assert.Contains("КАССИР: anna@club.kz", documents.Single(d => d.Contains("ВОЗВРАТ ПРОДАЖИ")));
                    }
                }
            }
            finally
            {
                settings.Remove("AMAN_URL");
                File.Delete(dataFile);
                File.Delete(dataFile + ".journal.txt");
            }
        }
    }
}
