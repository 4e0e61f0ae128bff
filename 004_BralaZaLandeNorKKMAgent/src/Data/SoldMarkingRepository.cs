/*
 * Records, looks up and deletes sold marking codes in the SoldMarkings table of the agent's SQLite
 * database, opening a new connection for each call. Codes are matched exactly as passed, with no
 * trimming or separator normalisation. Add, Exists and Remove therefore only find each other's
 * rows when callers pass the same form of the code.
 */
using System;

using BralaZa.LandeNor.KKMAgent.Data;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class SoldMarkingRepository
    {
        public bool Exists(string markingCode)
        {
            using (
                var conn =
                    new System.Data.SQLite.SQLiteConnection(
                        AgentDatabase.ConnectionString
                    )
            )
            {
                conn.Open();

                var cmd =
                    conn.CreateCommand();

                cmd.CommandText = @"
            SELECT COUNT(*)
            FROM SoldMarkings
            WHERE MarkingCode = $code
            ";

                cmd.Parameters.AddWithValue(
                    "$code",
                    markingCode
                );

                // SQLite returns COUNT(*) as a 64-bit integer, so the cast to long holds; any
                // matching row counts as sold.
                long count =
                    (long)cmd.ExecuteScalar();

                return count > 0;
            }
        }

        public void Add(
            string markingCode,
            string source)
        {
            using (
                var conn =
                    new System.Data.SQLite.SQLiteConnection(
                        AgentDatabase.ConnectionString
                    )
            )
            {
                conn.Open();

                var cmd =
                    conn.CreateCommand();

                // When the row would violate a table constraint, INSERT OR IGNORE drops it
                // silently instead of raising an error.
                cmd.CommandText = @"
            INSERT OR IGNORE INTO SoldMarkings
            (
                MarkingCode,
                SaleDate,
                Source
            )
            VALUES
            (
                $code,
                $date,
                $source
            )
            ";

                cmd.Parameters.AddWithValue(
                    "$code",
                    markingCode
                );

                // SaleDate is local time as round-trip "o" text, which includes the offset.
                cmd.Parameters.AddWithValue(
                    "$date",
                    DateTime
                        .Now
                        .ToString("o")
                );

                cmd.Parameters.AddWithValue(
                    "$source",
                    source
                );

                cmd.ExecuteNonQuery();
            }
        }
        public bool Remove(string markingCode)
        {
            using (
                var conn =
                    new System.Data.SQLite.SQLiteConnection(
                        AgentDatabase.ConnectionString
                    )
            )
            {
                conn.Open();

                var cmd =
                    conn.CreateCommand();

                cmd.CommandText = @"
        DELETE
        FROM SoldMarkings
        WHERE MarkingCode = $code
        ";

                cmd.Parameters.AddWithValue(
                    "$code",
                    markingCode
                );

                // True when at least one row was deleted; an unknown code gives false.
                int affected =
                    cmd.ExecuteNonQuery();

                return affected > 0;
            }
        }

    }
}
