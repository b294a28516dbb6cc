/*
 * Opens a connection to a PostgreSQL database on localhost in the constructor and keeps it open
 * until Dispose. LookupAllGameIDs and GetHHForGame both run their queries over that one
 * connection: the first reads the ids of all rows of holdem_hand_histories, and the second fetches
 * the history text of one of those ids.
 */
using System;
using System.Collections.Generic;
using Npgsql;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// The PokerTracker 3 PostgreSQL database on this computer, read for its hand histories.
    /// </summary>
    public class PT_DB : IDisposable
    {
        private NpgsqlConnection connection;

        public PT_DB(string db_name, string user, string password)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = "localhost";
            builder.Database = db_name;
            builder.Username = user;
            builder.Password = password;

            // Open runs in the constructor, so a wrong name, user or password, or a server that is
            // not running, throws here rather than at the first lookup.
            connection = new NpgsqlConnection(builder.ConnectionString);
            connection.Open();
        }

        // Every hand, in id_hand order
        public List<GameID> LookupAllGameIDs()
        {
            List<GameID> game_ids = new List<GameID>();

            using (NpgsqlCommand command = new NpgsqlCommand("SELECT id_hand FROM holdem_hand_histories ORDER BY id_hand", connection))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                // Each row gives one GameID, so the list is empty when the table has no rows.
                while (reader.Read())
                {
                    game_ids.Add(new GameID(reader.GetInt32(0)));
                }
            }

            return game_ids;
        }

        public string GetHHForGame(GameID game_id)
        {
            using (NpgsqlCommand command = new NpgsqlCommand("SELECT history FROM holdem_hand_histories WHERE id_hand = @id_hand", connection))
            {
                command.Parameters.AddWithValue("@id_hand", game_id.id_hand);
                // When no row has this id_hand, ExecuteScalar returns null and the cast passes
                // null back to the caller.
                return (string)command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
