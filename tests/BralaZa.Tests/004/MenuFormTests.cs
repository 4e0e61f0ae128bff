using System.IO;
using System.Linq;
using System.Windows.Forms;
using BralaZa.LandeNor.KKMAgent;
using BralaZa.LandeNor.KKMAgent.Data;
using Xunit;
using static BralaZa.Tests.KKMAgent.AgentHost;

namespace BralaZa.Tests.KKMAgent
{
    /// <summary>The windows the agent's menu and its print paths open, driven as a user does.</summary>
    public class MenuFormTests
    {
        /// <summary>
        /// Left without its closing brace so each test appends it, optionally after an extra field
        /// such as IsOfflineSale; two units at 90 are paid 180 in cash.
        /// </summary>
        const string Sale = "{\"CheckRows\":[{\"GoodsName\":\"Молоко\",\"Price\":90,\"PriceWithDiscount\":90,\"Qty\":2,\"TaxNumber\":1,\"Departament\":1}]," +
                            "\"CashPayment\":180,\"Transaction_ID\":8,\"CashierName\":\"Иванова\",\"CashierPwd\":\"30\"";

        static void Click(Form form, string button) => Field<Button>(form, button).PerformClick();

        [Fact]
        public void SettingsWritesTheIniAndTheCashierList()
        {
            using (var agent = AgentHost.Start())
            {
                // Captured in the dialog callback and checked after ClickMenu returns.
                object[] kkmTypes = null;
                agent.OnDialog<Settings>(f =>
                {
                    var kkmType = Field<ComboBox>(f, "kkmTypeComboBox");
                    kkmTypes = kkmType.Items.Cast<object>().ToArray();
                    // The current register type is preselected before it is changed.
                    Assert.Equal("АТОЛ 10", kkmType.SelectedItem);
                    kkmType.SelectedItem = "ШТРИХ-М";
                    Field<TextBox>(f, "tspiotBaseUrlTextBox").Text = "http://127.0.0.1:5999";
                    Field<CheckBox>(f, "isNeedConfirmOperationCheckBox").Checked = true;
                    // The cashier grid lives on its own tab, which is selected before adding a
                    // row.
                    Field<TabControl>(f, "tabControl").SelectedTab = Field<TabPage>(f, "cashiersTabPage");
                    Click(f, "addCashierBtn");
                    var cashier = Field<DataGridView>(f, "cashiersGrid").Rows[0];
                    cashier.Cells["colFullName"].Value = "Иванова Анна";
                    cashier.Cells["colLogin"].Value = "ivanova";
                    cashier.Cells["colPassword"].Value = "secret";
                    cashier.Cells["colPasswordInFitness"].Value = "30";
                    Click(f, "okBtn");
                });
                // The OK answer is registered before the menu click, so it is ready for a message
                // box shown during the settings job.
                agent.AnswerMessageBox(DialogResult.OK);
                agent.ClickMenu("settingsToolStripMenuItem");

                Assert.Equal(new object[] { "АТОЛ", "Азимут", "ШТРИХ-М", "АТОЛ 10", "AMAN" }, kkmTypes);
                Assert.Equal("ШТРИХ-М", agent.Ini.ReadINI("Default", "KKMType"));
                Assert.Equal("http://127.0.0.1:5999", agent.Ini.ReadINI("Default", "TspiotBaseUrl"));
                Assert.Equal("True", agent.Ini.ReadINI("Default", "IsNeedConfirmOperation"));
                // Saving also writes the port the agent listens on.
                Assert.Equal(agent.Port.ToString(), agent.Ini.ReadINI("Default", "ServerPort"));
                // Each cashier row becomes one tab-separated users.txt line in the grid's column
                // order: full name, login, password and the password in fitness.
                Assert.Equal("Иванова Анна\tivanova\tsecret\t30", File.ReadAllLines("users.txt").Single());
            }
        }

        [Fact]
        public void ProductSavedInTheCatalogFormComesBackFromTheCatalog()
        {
            using (var agent = AgentHost.Start())
            {
                agent.OnDialog<ProductCatalogForm>(f =>
                {
                    // Adds an empty row that the next lines fill; the unit column is left
                    // untouched.
                    Click(f, "addBtn");
                    var row = Field<DataGridView>(f, "productsGrid").Rows[0];
                    row.Cells["colGtin"].Value = "04600000000017";
                    row.Cells["colName"].Value = "Сок";
                    row.Cells["colDefaultPrice"].Value = 55.5m;
                    row.Cells["colIsMarked"].Value = true;
                    row.Cells["colPaymentItemSign"].Value = 33;
                    Click(f, "saveBtn");
                });
                agent.ClickMenu("productCatalogToolStripMenuItem");

                var product = new ProductCatalog().FindByGtin("04600000000017");
                Assert.Equal("Сок", product.Name);
                // The unit, never set in the grid, comes back as шт.
                Assert.Equal("шт", product.Unit);
                Assert.Equal(55.5m, product.DefaultPrice);
                Assert.True(product.IsMarked);
                Assert.Equal(33, product.PaymentItemSign);
            }
        }

        [Fact]
        public void OfflineSaleIsListedWithItsItemsAndMarkedAsExported()
        {
            using (var agent = AgentHost.Start())
            {
                // IsOfflineSale is appended before the closing brace, so this sale is stored for
                // the offline sales list.
                Assert.Contains("\"success\":true", agent.Post("/hardware/fp/printCheck", Sale + ",\"IsOfflineSale\":true}"));
                string saleId = null;
                string[] items = null;
                agent.OnDialog<OfflineSalesForm>(f =>
                {
                    var sales = Field<DataGridView>(f, "salesGrid");
                    // The single listed sale's Id is kept to query the repository after the dialog
                    // closes.
                    saleId = ((OfflineSaleListItem)sales.Rows.Cast<DataGridViewRow>().Single().DataBoundItem).Id;
                    items = Field<DataGridView>(f, "itemsGrid").Rows.Cast<DataGridViewRow>()
                        .Select(r => ((OfflineSaleItem)r.DataBoundItem).ProductName).ToArray();
                    sales.Rows[0].Selected = true;
                    Click(f, "markExportedBtn");
                    f.Close();
                });
                agent.ClickMenu("offlineSalesToolStripMenuItem");

                Assert.Equal(new[] { "Молоко" }, items);
                // A new repository instance reads the exported flag that markExportedBtn stored.
                Assert.True(new OfflineSaleRepository().IsExported(saleId));
            }
        }

        [Fact]
        public void CashFormsPrintTheInsertAndTheRemoval()
        {
            using (var agent = AgentHost.Start())
            {
                agent.OnDialog<InsertCashForm>(f =>
                {
                    Field<NumericUpDown>(f, "sumNumericUpDown").Value = 250;
                    Click(f, "okBtn");
                });
                agent.ClickMenu("insertToolStripMenuItem");
                agent.OnDialog<RemoveCashForm>(f =>
                {
                    Field<NumericUpDown>(f, "sumNumericUpDown").Value = 100;
                    Click(f, "okBtn");
                });
                agent.ClickMenu("removeToolStripMenuItem");

                var journal = agent.Journals.Documents("atol10.txt");
                Assert.Contains("СУММА: 250.00", journal.Single(d => d.StartsWith("ВНЕСЕНИЕ")));
                Assert.Contains("СУММА: 100.00", journal.Single(d => d.StartsWith("ВЫПЛАТА")));
                Assert.Equal(150m, Atol.Drivers10.Fptr.Fptr.Device.Cash);
            }
        }

        [Fact]
        public void ConfirmationOkPrintsAndCancelRefuses()
        {
            // Confirmation is switched on, so each print request opens a confirmation dialog
            // before the register prints.
            using (var agent = AgentHost.Start(configure: ini => ini.Write("Default", "IsNeedConfirmOperation", "True")))
            {
                string shown = null;
                agent.OnDialog<ConfirmSale>(f =>
                {
                    shown = Field<TextBox>(f, "documentTextBox").Text;
                    Click(f, "cancelBtn");
                });
                // Cancelling fails the request and leaves no fiscal receipt; the dialog had shown
                // the row as 2 x 90.00 = 180.00, formatted in the current culture.
                Assert.Contains("\"success\":false", agent.Post("/hardware/fp/printCheck", Sale + "}"));
                Assert.Contains(string.Format("Молоко  2 x {0:0.00} = {1:0.00}", 90m, 180m), shown);
                Assert.DoesNotContain(agent.Journals.Documents("atol10.txt"), d => d.StartsWith("КАССОВЫЙ ЧЕК"));

                agent.OnDialog<ConfirmSale>(f => Click(f, "okBtn"));
                // The approved sale is sent with Transaction_ID 9 instead of 8.
                Assert.Contains("\"success\":true", agent.Post("/hardware/fp/printCheck", Sale.Replace("\"Transaction_ID\":8", "\"Transaction_ID\":9") + "}"));

                agent.OnDialog<ConfirmBuyReturn>(f =>
                {
                    shown = Field<TextBox>(f, "documentTextBox").Text;
                    Click(f, "okBtn");
                });
                Assert.Contains("\"success\":true", agent.Post("/hardware/fp/buyReturn",
                    "{\"ProductName\":\"Молоко\",\"Price\":90,\"Qty\":1,\"PayType\":0,\"CashierName\":\"Петров\",\"CashierPwd\":\"1\"}"));
                // The return dialog states a cash refund, as PayType 0 requests; the two fiscal
                // receipts are the approved sale and this refund.
                Assert.Contains("Возврат наличными", shown);
                Assert.Equal(2, agent.Journals.Documents("atol10.txt").Count(d => d.StartsWith("КАССОВЫЙ ЧЕК")));
            }
        }
    }
}
