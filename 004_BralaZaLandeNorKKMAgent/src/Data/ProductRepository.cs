/*
 * Reads and replaces the product list kept in the Products table of the agent's SQLite database,
 * whose connection string comes from AgentDatabase. GetAll opens a connection per call and maps
 * each row to a ProductItem, ordered by Name. SaveAll deletes every row and inserts the given list
 * inside one transaction, so the table ends up holding exactly that list. IsMarked is stored as 0
 * or 1 and PaymentItemSign as an integer.
 */
using BralaZa.LandeNor.KKMAgent.Data;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class ProductRepository
    {

        /// <summary>
        /// A NULL DefaultPrice, IsMarked or PaymentItemSign makes Convert throw on DBNull, while
        /// NULL text columns become empty strings.
        /// </summary>
        public List<ProductItem> GetAll()
        {
            List<ProductItem> result = new List<ProductItem>();

            using (
                SQLiteConnection conn =
                    new SQLiteConnection(
                        AgentDatabase.ConnectionString
                    )
            )
            {
                conn.Open();

                SQLiteCommand cmd = conn.CreateCommand();

                cmd.CommandText = @"
                SELECT
                    Gtin,
                    Name,
                    Unit,
                    DefaultPrice,
                    IsMarked,
					PaymentItemSign
                FROM Products
                ORDER BY Name
                ";

                using (
                    SQLiteDataReader r =
                        cmd.ExecuteReader()
                )
                {
                    while (r.Read())
                    {
                        // IsMarked is true only for a stored 1; any other number reads as false.
                        result.Add(
                            new ProductItem
                            {
                                Gtin =
                                    r["Gtin"].ToString(),

                                Name =
                                    r["Name"].ToString(),

                                Unit =
                                    r["Unit"].ToString(),

                                DefaultPrice =
                                    Convert.ToDecimal(
                                        r["DefaultPrice"]
                                    ),

                                IsMarked =
                                    Convert.ToInt32(
                                        r["IsMarked"]
                                    ) == 1,

								PaymentItemSign =
									Convert.ToInt32(
										r["PaymentItemSign"]
									)
                            }
                        );
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the whole table with the list, and an empty list leaves it empty. If any insert
        /// throws, or the list is null, the transaction is disposed without Commit and rolled back,
        /// so the old rows stay.
        /// </summary>
        public void SaveAll(
            List<ProductItem> products)
        {
            using (
                SQLiteConnection conn =
                    new SQLiteConnection(
                        AgentDatabase.ConnectionString
                    )
            )
            {

                conn.Open();

                using (
                    SQLiteTransaction tr =
                        conn.BeginTransaction()
                )
                {
                    SQLiteCommand clear =
                        conn.CreateCommand();

                    clear.CommandText =
                        "DELETE FROM Products";

                    clear.ExecuteNonQuery();

                    foreach (
                        ProductItem p in
                        products)
                    {
                        // A new command is made for each product, with its values bound as
                        // parameters rather than placed in the SQL text.
                        SQLiteCommand ins =
                            conn.CreateCommand();

                        ins.CommandText = @"
                        INSERT INTO Products
                        (
                            Gtin,
                            Name,
                            Unit,
                            DefaultPrice,
                            IsMarked,
							PaymentItemSign
                        )
                        VALUES
                        (
                            $gtin,
                            $name,
                            $unit,
                            $price,
                            $marked,
							$paymentItemSign
                        )
                        ";
                        ins.Parameters.AddWithValue("$gtin", p.Gtin);
                        ins.Parameters.AddWithValue("$name", p.Name);
                        ins.Parameters.AddWithValue("$unit", p.Unit);
                        ins.Parameters.AddWithValue("$price", p.DefaultPrice);
                        ins.Parameters.AddWithValue("$marked", p.IsMarked ? 1 : 0);
                        ins.Parameters.AddWithValue("$paymentItemSign", p.PaymentItemSign);

                        ins.ExecuteNonQuery();
                    }
                    // Nothing is written until Commit; a SQLite transaction covers the whole
                    // connection, so the commands above run inside it.
                    tr.Commit();
                }
            }
        }

    }
}
