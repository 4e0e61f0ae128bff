using System.IO;
using Xunit;

namespace BralaZa.Tests.KKMAgent
{
    /// <summary>The agent with ini KKMType "Азимут": ServerForm drives the Azimuth.dll stand-in (stubs/Azimuth).</summary>
    public class NativeAzimuthAgentTests
    {
        [Fact]
        public void PrintCheckGoesToTheAzimuthPrinter()
        {
            using (var agent = AgentHost.Start("Азимут"))
            {
                Assert.Contains("\"success\":true", agent.Post("/hardware/fp/printCheck",
                    "{\"CheckRows\":[{\"GoodsName\":\"Кефир\",\"Price\":70,\"PriceWithDiscount\":70,\"Qty\":2,\"CountUnit\":\"шт\",\"Departament\":1}]," +
                    "\"CashPayment\":200,\"Transaction_ID\":8,\"CashierName\":\"Иванова\",\"CashierPwd\":\"30\"}"));

                // The stand-in's journal lands in the agent's current folder.
                string journal = File.ReadAllText(Path.Combine(agent.Folder, "azimuth-journal.txt"));
                Assert.Contains("Кефир  2.000 шт x 70.00 = 140.00", journal);
                Assert.Contains("НАЛИЧНЫМИ 200.00\nСДАЧА 60.00\nИТОГ 140.00", journal);
            }
        }
    }
}
