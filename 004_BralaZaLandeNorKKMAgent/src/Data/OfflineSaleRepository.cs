/*
 * Stores offline sales and their line items in the local SQLite database and reads them back in
 * three shapes: a full sale with items by id, all sale headers, and a joined summary list. Each
 * method opens its own connection from AgentDatabase.ConnectionString and closes it before
 * returning, so AgentDatabase.Initialize must already have created the tables. Dates are written
 * as round-trip ISO 8601 text and parsed back with DateTime.Parse. Money and quantities go into
 * REAL columns and come back through Convert.ToDecimal. Export state lives in two columns: Save
 * writes them first, and MarkAsExported sets them later.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class OfflineSaleRepository
    {
        /// <summary>
        /// Writes the sale header and then one row per item inside a single transaction. Either
        /// every row lands, or, if any insert throws, the transaction is disposed uncommitted and
        /// none do. Saving an Id that already exists fails on the OfflineSales primary key before
        /// any item is written.
        /// </summary>
        public void Save(OfflineSale sale)
        {
            using (var conn = new SQLiteConnection(AgentDatabase.ConnectionString))
            {
                conn.Open();

                using (var tran = conn.BeginTransaction())
                {
                    var cmd = conn.CreateCommand();

                    cmd.CommandText = @"
					INSERT INTO OfflineSales
					(
						Id,
						SaleDate,
						ClientName,
						ClientPhone,
						CashPayment,
						CardPayment,
						TotalAmount,
						ExportedToCrm,
						ExportedAt
					)
                    VALUES
					(
						$id,
						$date,
						$client,
						$phone,
						$cash,
						$card,
						$total,
						$exported,
						$exportedAt
					)";
					// Parameters bind by name, so their order here does not need to follow the
					// column list.
					cmd.Parameters.AddWithValue("$phone", sale.ClientPhone);
					cmd.Parameters.AddWithValue("$id", sale.Id);
                    // The round-trip format keeps the DateTime kind and fractional seconds;
                    // GetAll, GetById and GetList parse it back with DateTime.Parse.
                    cmd.Parameters.AddWithValue("$date",sale.SaleDate.ToString("o"));
                    cmd.Parameters.AddWithValue("$client",sale.ClientName);
                    cmd.Parameters.AddWithValue("$cash",sale.CashPayment);
                    cmd.Parameters.AddWithValue("$card",sale.CardPayment);
                    cmd.Parameters.AddWithValue("$total",sale.TotalAmount);
                    // Booleans are stored as 0 or 1, and every reader treats only 1 as exported.
                    cmd.Parameters.AddWithValue("$exported",sale.ExportedToCrm ? 1 : 0);
                    // The null-conditional gives null instead of throwing when ExportedAt has no
                    // value.
                    cmd.Parameters.AddWithValue("$exportedAt", sale.ExportedAt?.ToString("o"));

                    cmd.ExecuteNonQuery();

                    // Each item row takes SaleId from the sale rather than from item.SaleId, so
                    // every item points at the header written just above.
                    foreach (var item in sale.Items)
                    {
                        var itemCmd = conn.CreateCommand();

                        itemCmd.CommandText = @"
                        INSERT INTO OfflineSaleItems
                        (
                            SaleId,
                            ProductName,
                            Qty,
                            Price,
                            MarkingCode,
                            IndustryInfo,
                            ProcessingMode
                        )
                        VALUES
                        (
                            $saleId,
                            $product,
                            $qty,
                            $price,
                            $marking,
                            $industry,
                            $mode
                        )";

                        itemCmd.Parameters.AddWithValue("$saleId", sale.Id);
                        itemCmd.Parameters.AddWithValue("$product", item.ProductName);
                        itemCmd.Parameters.AddWithValue("$qty", item.Qty);
                        itemCmd.Parameters.AddWithValue("$price", item.Price);
                        itemCmd.Parameters.AddWithValue("$marking", item.MarkingCode);
                        itemCmd.Parameters.AddWithValue("$industry", item.IndustryInfo);
                        itemCmd.Parameters.AddWithValue("$mode", item.ProcessingMode);

                        itemCmd.ExecuteNonQuery();
                    }

                    // Without this commit, leaving the using block rolls back all the inserts.
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Returns every sale header, newest first, ordered by the stored ISO text of SaleDate.
        /// Items stays the empty list from the initializer, because item rows are not queried. An
        /// empty table gives an empty list.
        /// </summary>
        public List<OfflineSale> GetAll()
        {
            var result = new List<OfflineSale>();

            using (var conn = new SQLiteConnection(AgentDatabase.ConnectionString))
            {
                conn.Open();

                var cmd = conn.CreateCommand();

                cmd.CommandText = @"
        SELECT
            Id,
            SaleDate,
            ClientName,
			ClientPhone,
            CashPayment,
            CardPayment,
            TotalAmount,
            ExportedToCrm,
            ExportedAt
        FROM OfflineSales
        ORDER BY SaleDate DESC
        ";

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL text column is returned as DBNull, not null, and DBNull.ToString
                        // is an empty string. So a missing client name or phone reads back as an
                        // empty string, not null.
                        result.Add(new OfflineSale
                        {
                            Id = reader["Id"].ToString(),
                            SaleDate = DateTime.Parse(
                                reader["SaleDate"].ToString()),

                            ClientName = reader["ClientName"]?.ToString(),
							ClientPhone=reader["ClientPhone"]?.ToString(),

							CashPayment = Convert.ToDecimal(
                                reader["CashPayment"]),

                            CardPayment = Convert.ToDecimal(
                                reader["CardPayment"]),

                            TotalAmount = Convert.ToDecimal(
                                reader["TotalAmount"]),

                            ExportedToCrm =
                                Convert.ToInt32(
                                    reader["ExportedToCrm"]) == 1,

                            ExportedAt =
                                reader["ExportedAt"] != DBNull.Value
                                    ? DateTime.Parse(
                                        reader["ExportedAt"]
                                        .ToString())
                                    : (DateTime?)null
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads one sale and its items over a single connection using two queries. Returns null
        /// when no header row matches saleId, and in that case the items query never runs.
        /// </summary>
        public OfflineSale GetById(string saleId)
        {
            OfflineSale sale = null;

            using (var conn = new SQLiteConnection(AgentDatabase.ConnectionString))
            {
                conn.Open();

                var saleCmd = conn.CreateCommand();

                saleCmd.CommandText = @"
        SELECT *
        FROM OfflineSales
        WHERE Id = $id
        ";

                saleCmd.Parameters.AddWithValue("$id", saleId);

                using (var reader = saleCmd.ExecuteReader())
                {
                    // Id is the primary key, so at most one row can match and a single Read is
                    // enough.
                    if (reader.Read())
                    {
                        sale = new OfflineSale
                        {
                            Id = reader["Id"].ToString(),
                            SaleDate = DateTime.Parse(
                                reader["SaleDate"].ToString()),

                            ClientName = reader["ClientName"]?.ToString(),
							ClientPhone= reader["ClientPhone"]?.ToString(),

							CashPayment = Convert.ToDecimal(
                                reader["CashPayment"]),

                            CardPayment = Convert.ToDecimal(
                                reader["CardPayment"]),

                            TotalAmount = Convert.ToDecimal(
                                reader["TotalAmount"]),

                            ExportedToCrm =
                                Convert.ToInt32(
                                    reader["ExportedToCrm"]) == 1,

                            ExportedAt = reader["ExportedAt"] != DBNull.Value
                                ? DateTime.Parse(
                                    reader["ExportedAt"].ToString())
                                : (DateTime?)null
                        };
                    }
                }

                if (sale == null)
                    return null;

                // Items come back in whatever order SQLite returns them, since this query has no
                // ORDER BY. A sale with no items keeps an empty Items list.
                var itemsCmd = conn.CreateCommand();

                itemsCmd.CommandText = @"
        SELECT *
        FROM OfflineSaleItems
        WHERE SaleId = $id
        ";

                itemsCmd.Parameters.AddWithValue("$id", saleId);

                using (var reader = itemsCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The DBNull check keeps a NULL ProcessingMode as null. MarkingCode and
                        // IndustryInfo, by contrast, turn NULL into empty strings, because
                        // DBNull.ToString is empty.
                        sale.Items.Add(new OfflineSaleItem
                        {
                            Id = Convert.ToInt64(reader["Id"]),

                            SaleId = reader["SaleId"].ToString(),

                            ProductName = reader["ProductName"].ToString(),

                            Qty = Convert.ToDecimal(
                                reader["Qty"]),

                            Price = Convert.ToDecimal(
                                reader["Price"]),

                            MarkingCode =
                                reader["MarkingCode"]?.ToString(),

			                IndustryInfo=
			                reader["IndustryInfo"]?.ToString(),

			                ProcessingMode =
			                reader["ProcessingMode"] != DBNull.Value
				                ? Convert.ToInt32(
					                reader["ProcessingMode"])
				                : (int?)null
		                });
                    }
                }
            }

            return sale;
        }

        /// <summary>
        /// Sets the flag to 1 and stamps the current local time in the same round-trip format. An
        /// unknown saleId matches no row, and the call finishes without error. Calling it twice
        /// overwrites ExportedAt with the later time.
        /// </summary>
        public void MarkAsExported(string saleId)
        {
            using (var conn = new SQLiteConnection(
                AgentDatabase.ConnectionString))
            {
                conn.Open();

                var cmd = conn.CreateCommand();

                cmd.CommandText = @"
        UPDATE OfflineSales
        SET
            ExportedToCrm = 1,
            ExportedAt = $date
        WHERE Id = $id
        ";

                cmd.Parameters.AddWithValue("$id", saleId);
                cmd.Parameters.AddWithValue(
                    "$date",
                    DateTime.Now.ToString("o"));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds one summary row per sale by left-joining its items and grouping by the header
        /// columns, newest SaleDate first.
        /// </summary>
        public List<OfflineSaleListItem> GetList()
        {
            var result = new List<OfflineSaleListItem>();

            using (var conn = new SQLiteConnection(AgentDatabase.ConnectionString))
            {
                conn.Open();

                var cmd = conn.CreateCommand();

                // GROUP_CONCAT joins item names with ", ": items A and B give "A, B", in an order
                // the query does not fix. MAX over the CASE is 1 once any item has a non-empty
                // marking code; codes NULL, "" and "X" map to 0, 0 and 1, so MAX is 1. A sale with
                // no items still appears through the LEFT JOIN, with Products NULL and HasMarkings
                // 0.
                cmd.CommandText = @"
SELECT
    s.Id,
    s.SaleDate,
    s.ClientName,
	s.ClientPhone,
    s.TotalAmount,
    s.ExportedToCrm,

    GROUP_CONCAT(i.ProductName, ', ') AS Products,

    MAX(
        CASE
            WHEN i.MarkingCode IS NOT NULL
                 AND i.MarkingCode <> ''
            THEN 1
            ELSE 0
        END
    ) AS HasMarkings

FROM OfflineSales s

LEFT JOIN OfflineSaleItems i
    ON i.SaleId = s.Id

GROUP BY
    s.Id,
    s.SaleDate,
    s.ClientName,
    s.TotalAmount,
	s.ClientPhone,
    s.ExportedToCrm

ORDER BY s.SaleDate DESC
        ";

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // DBNull.ToString gives an empty string, so a sale with no items gets an
                        // empty Products, and a NULL client name becomes empty.
                        result.Add(new OfflineSaleListItem
                        {
                            Id = reader["Id"].ToString(),

                            SaleDate = DateTime.Parse(
                                reader["SaleDate"].ToString()),

                            ClientName = reader["ClientName"].ToString(),
							ClientPhone= reader["ClientPhone"]?.ToString(),

							TotalAmount = Convert.ToDecimal(
                                reader["TotalAmount"]),

                            Products = reader["Products"].ToString(),

                            HasMarkings = Convert.ToInt32(
                                reader["HasMarkings"]) == 1,

                            ExportedToCrm = Convert.ToInt32(
                                reader["ExportedToCrm"]) == 1
                        });
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// ExecuteScalar returns null when no row matches, so an unknown saleId reports false
		/// instead of throwing. Otherwise only a stored 1 counts as exported.
		/// </summary>
		public bool IsExported(string saleId)
		{
			using (var conn = new SQLiteConnection(
				AgentDatabase.ConnectionString))
			{
				conn.Open();

				var cmd = conn.CreateCommand();

				cmd.CommandText = @"
        SELECT ExportedToCrm
        FROM OfflineSales
        WHERE Id = $id
        ";

				cmd.Parameters.AddWithValue("$id", saleId);

				var exported = cmd.ExecuteScalar();

				if (exported == null)
					return false;

				return Convert.ToInt32(exported) == 1;
			}
		}
	}
}
