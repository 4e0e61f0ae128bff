/*
 * Fills the Products table from products.json only when that file exists and the table is still
 * empty, so a later run never replaces existing products.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public static class ProductMigration
    {
        public static void ImportJsonIfNeeded()
        {
            // A relative path, so the file is looked up in the process's current working
            // directory.
            var jsonPath = "products.json";

            if (!File.Exists(jsonPath))
                return;

            using (var conn = new SQLiteConnection(AgentDatabase.ConnectionString))
            {
                conn.Open();

                var checkCmd = conn.CreateCommand();

                checkCmd.CommandText = "SELECT COUNT(*) FROM Products";

                // SQLite returns COUNT(*) as a 64-bit integer, which is why the result is cast to
                // long.
                var count = (long)checkCmd.ExecuteScalar();

                if (count > 0)
                    return;
            }

            var json = File.ReadAllText(jsonPath);

            var items = JsonConvert.DeserializeObject<List<ProductItem>>(json);

            // JSON text of null deserializes to null and stops here; an empty array passes through
            // as an empty list.
            if (items == null)
                return;

            var repo = new ProductRepository();

            repo.SaveAll(items);
        }
    }
}
