/*
 * Writes hand histories straight into PostgreSQL through Npgsql, then reads them back through
 * PT_DB. The rows are inserted out of id order, so the test checks that ids come back ascending
 * and that each id fetches its own text.
 */
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using PokerShowdown_WPF;
using Xunit;

namespace PokerShowdown.Tests
{
    // Needs the PostgreSQL server and the pt3_test database that .ci/run starts and creates
    public class PokerTrackerDatabaseTests
    {
        [Fact]
        public void HandHistoriesComeBackInHandOrder()
        {
            using (NpgsqlConnection connection = new NpgsqlConnection("Host=localhost;Database=pt3_test;Username=postgres;Password=postgres"))
            {
                connection.Open();
                // Dropping the table first lets reruns start empty. Inserting 7, 3, 12 makes
                // insertion order differ from id order.
                new NpgsqlCommand("DROP TABLE IF EXISTS holdem_hand_histories; CREATE TABLE holdem_hand_histories (id_hand integer PRIMARY KEY, history text); " +
                                  "INSERT INTO holdem_hand_histories VALUES (7, 'second hand'), (3, 'first hand'), (12, 'third hand')", connection).ExecuteNonQuery();
            }

            using (PT_DB pt_database = new PT_DB("pt3_test", "postgres", "postgres"))
            {
                List<GameID> game_ids = pt_database.LookupAllGameIDs();
                Assert.Equal(new[] { 3, 7, 12 }, game_ids.Select(g => g.id_hand));
                // The history is fetched once per GameID, so each id must map to its own row.
                Assert.Equal(new[] { "first hand", "second hand", "third hand" }, game_ids.Select(g => pt_database.GetHHForGame(g)));
            }
        }
    }
}
