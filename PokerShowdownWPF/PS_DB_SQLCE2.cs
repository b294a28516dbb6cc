/*
 * Keeps showdowns and hand histories in a SQL Server Compact file, creating the file with its two
 * tables when it is missing. Each public method opens its own connection. Writes go through Store,
 * which puts a whole list of rows into one transaction, logs and collects a failing row without
 * stopping, and reports progress to the UI thread. Reads catch and log their exceptions, returning
 * what was read so far or an empty text. Showdown rows map to columns through one ordered name
 * list shared by the insert, update and select statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// The program's own SQL Server Compact database of showdowns and hand histories.
    /// </summary>
    public class PS_DB_SQLCE2
    {
        /// <summary>
        /// Sits in the same folder as the log file; the constructor creates that folder when the
        /// database file is missing.
        /// </summary>
        public static string db_location = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PokerShowdown", "PokerShowdown.sdf");

        // The stored columns of a showdown besides its id, in the order of ShowdownValues
        private static readonly string[] showdown_columns = { "Site", "GameID", "PlayerName", "ShowdownTime", "W", "NAS", "NM", "NW", "NSF", "EXWP", "RIBHA", "RIBHB",
                                                              "BBO", "BB", "BB_CW", "BB_OW", "BB_F", "SOO", "SO", "SO_CW", "SO_OW", "SO_F", "LastModified" };

        private readonly string connection_string;

        public PS_DB_SQLCE2()
        {
            connection_string = String.Format("Data Source={0}", db_location);

            // Only a missing file leads to creation; an existing file is opened as it is.
            if (!File.Exists(db_location))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(db_location));
                // CreateDatabase makes the empty file at the connection string's path; the tables
                // are then added over a fresh connection.
                using (SqlCeEngine engine = new SqlCeEngine(connection_string))
                {
                    engine.CreateDatabase();
                }

                using (SqlCeConnection connection = Open())
                {
                    // Showdowns.id has no identity, so StoreShowdowns numbers new rows itself from
                    // MAX(id).
                    ExecuteNonQuery(connection, "CREATE TABLE Showdowns (id bigint PRIMARY KEY, Site nvarchar(20), GameID bigint, PlayerName nvarchar(100), ShowdownTime datetime, " +
                                                "W int, NAS int, NM int, NW int, NSF int, EXWP real, RIBHA int, RIBHB int, BBO int, BB int, BB_CW real, BB_OW real, BB_F real, " +
                                                "SOO int, SO int, SO_CW real, SO_OW real, SO_F real, LastModified datetime)");
                    // Site and GameID together form the key, so inserting a hand that is already
                    // stored fails for that row alone, which Store logs and collects.
                    ExecuteNonQuery(connection, "CREATE TABLE HandHistories (Site nvarchar(20), GameID bigint, HandHistory ntext, PRIMARY KEY (Site, GameID))");
                }
            }
        }

        /// <summary>
        /// The caller owns the open connection and must dispose it; every caller here wraps it in
        /// using.
        /// </summary>
        private SqlCeConnection Open()
        {
            SqlCeConnection connection = new SqlCeConnection(connection_string);
            connection.Open();
            return connection;
        }

        private static void ExecuteNonQuery(SqlCeConnection connection, string sql)
        {
            using (SqlCeCommand command = new SqlCeCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Listed in the same order as showdown_columns, so index i of both refers to one column;
        /// ShowdownTime takes the timestamp field. A new column has to go at the same place in both
        /// lists and in the ordinals GetShowdowns reads.
        /// </summary>
        private static object[] ShowdownValues(Showdown s)
        {
            return new object[] { s.Site, s.GameID, s.PlayerName, s.timestamp, s.W, s.NAS, s.NM, s.NW, s.NSF, s.EXWP, s.RIBHA, s.RIBHB,
                                  s.BBO, s.BB, s.BB_CW, s.BB_OW, s.BB_F, s.SOO, s.SO, s.SO_CW, s.SO_OW, s.SO_F, s.LastModified };
        }

        private static void WriteShowdown(SqlCeConnection connection, SqlCeTransaction transaction, string sql, Showdown s)
        {
            using (SqlCeCommand command = new SqlCeCommand(sql, connection, transaction))
            {
                object[] values = ShowdownValues(s);
                command.Parameters.AddWithValue("@id", s.id);
                for (int i = 0; i < showdown_columns.Length; i++)
                {
                    command.Parameters.AddWithValue("@" + showdown_columns[i], values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        private static void WriteHandHistory(SqlCeConnection connection, SqlCeTransaction transaction, string sql, Game game)
        {
            using (SqlCeCommand command = new SqlCeCommand(sql, connection, transaction))
            {
                // The same three parameters serve insert and update; the update uses Site and
                // GameID only in its WHERE clause.
                command.Parameters.AddWithValue("@Site", game.site);
                command.Parameters.AddWithValue("@GameID", game.game_id);
                // Long texts need ntext; a plain string parameter is limited to 4000 characters
                command.Parameters.Add("@HandHistory", SqlDbType.NText).Value = game.hand_history.ToString();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes each row in one transaction. A row that fails is logged and added to exceptions,
        /// and the others are still written. Returns the number of rows written.
        /// </summary>
        private int Store<T>(List<T> rows, Action<SqlCeConnection, SqlCeTransaction, T> write, List<string> exceptions, Action<int> update_pb)
        {
            int written = 0;

            try
            {
                using (SqlCeConnection connection = Open())
                using (SqlCeTransaction transaction = connection.BeginTransaction())
                {
                    foreach (T row in rows)
                    {
                        try
                        {
                            write(connection, transaction, row);
                            written++;
                        }
                        catch (Exception e)
                        {
                            // The loop goes on to the next row, and the commit below still runs.
                            AddException(exceptions, "Store", e);
                        }

                        // Only written rows count, so a failed row leaves the percentage where it
                        // was: four rows all written give 25, 50, 75 and 100.
                        ShowProgress(update_pb, (written * 100) / rows.Count);
                    }

                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                AddException(exceptions, "Store", e);
                // A failure out here (open, begin, progress or commit) leaves the transaction
                // uncommitted, so no row is reported as written.
                written = 0;
            }

            return written;
        }

        /// <summary>
        /// Inserted showdowns get the next free ids; updates go by Showdown.id. Returns the number
        /// inserted.
        /// </summary>
        public int StoreShowdowns(Dictionary<string, Showdown> insert, Dictionary<string, Showdown> update, List<string> exceptions, Action<int> update_pb)
        {
            // Gives INSERT INTO Showdowns (id, Site, GameID, ..., LastModified) VALUES (@id,
            // @Site, @GameID, ..., @LastModified).
            string insert_sql = String.Format("INSERT INTO Showdowns (id, {0}) VALUES (@id, @{1})", String.Join(", ", showdown_columns), String.Join(", @", showdown_columns));
            // Gives UPDATE Showdowns SET Site = @Site, ..., LastModified = @LastModified WHERE id
            // = @id, so an update never changes the id.
            string update_sql = String.Format("UPDATE Showdowns SET {0} WHERE id = @id", String.Join(", ", showdown_columns.Select(c => c + " = @" + c)));

            try
            {
                long next_id = 1;
                using (SqlCeConnection connection = Open())
                using (SqlCeCommand command = new SqlCeCommand("SELECT MAX(id) FROM Showdowns", connection))
                {
                    object max_id = command.ExecuteScalar();
                    // MAX over an empty table is NULL, read as DBNull, so numbering starts at 1;
                    // with a largest id of 41, three inserts get 42, 43 and 44.
                    if (max_id != null && max_id != DBNull.Value)
                    {
                        next_id = Convert.ToInt64(max_id) + 1;
                    }
                }
                foreach (Showdown s in insert.Values)
                {
                    // The ids are set on the caller's Showdown objects before any write.
                    s.id = next_id++;
                }
            }
            catch (Exception e)
            {
                AddException(exceptions, "StoreShowdowns", e);
                // When the next id can't be read, nothing is written, updates included.
                return 0;
            }

            // Updates run first and their count is dropped, so the result covers inserts only;
            // both lists drive the same progress callback, which starts over for each.
            Store(update.Values.ToList(), (c, t, s) => WriteShowdown(c, t, update_sql, s), exceptions, update_pb);
            return Store(insert.Values.ToList(), (c, t, s) => WriteShowdown(c, t, insert_sql, s), exceptions, update_pb);
        }

        public void StoreHandHistories(Dictionary<string, Game> insert, Dictionary<string, Game> update, List<string> exceptions, Action<int> update_pb)
        {
            // Inserts run before updates, each in its own transaction and progress pass; failures
            // are only logged and collected.
            Store(insert.Values.ToList(), (c, t, g) => WriteHandHistory(c, t, "INSERT INTO HandHistories (Site, GameID, HandHistory) VALUES (@Site, @GameID, @HandHistory)", g), exceptions, update_pb);
            Store(update.Values.ToList(), (c, t, g) => WriteHandHistory(c, t, "UPDATE HandHistories SET HandHistory = @HandHistory WHERE Site = @Site AND GameID = @GameID", g), exceptions, update_pb);
        }

        public void GetShowdowns(out Dictionary<string, Showdown> showdowns, List<string> exceptions)
        {
            // A dictionary is handed out even when reading fails, holding the rows read before the
            // failure.
            showdowns = new Dictionary<string, Showdown>();

            try
            {
                using (SqlCeConnection connection = Open())
                using (SqlCeCommand command = new SqlCeCommand(String.Format("SELECT id, {0} FROM Showdowns", String.Join(", ", showdown_columns)), connection))
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Showdown s = new Showdown();
                        // Ordinal 0 is id and ordinal i is showdown_columns[i - 1], following the
                        // select list built above.
                        s.id = reader.GetInt64(0);
                        s.Site = reader.GetString(1);
                        s.GameID = reader.GetInt64(2);
                        s.PlayerName = reader.GetString(3);
                        s.timestamp = reader.GetDateTime(4);
                        s.W = reader.GetInt32(5);
                        s.NAS = reader.GetInt32(6);
                        s.NM = reader.GetInt32(7);
                        s.NW = reader.GetInt32(8);
                        s.NSF = reader.GetInt32(9);
                        // SQL real columns come back as single-precision values, which GetFloat
                        // reads.
                        s.EXWP = reader.GetFloat(10);
                        s.RIBHA = reader.GetInt32(11);
                        s.RIBHB = reader.GetInt32(12);
                        s.BBO = reader.GetInt32(13);
                        s.BB = reader.GetInt32(14);
                        s.BB_CW = reader.GetFloat(15);
                        s.BB_OW = reader.GetFloat(16);
                        s.BB_F = reader.GetFloat(17);
                        s.SOO = reader.GetInt32(18);
                        s.SO = reader.GetInt32(19);
                        s.SO_CW = reader.GetFloat(20);
                        s.SO_OW = reader.GetFloat(21);
                        s.SO_F = reader.GetFloat(22);
                        s.LastModified = reader.GetDateTime(23);

                        // A later row with the same key replaces an earlier one.
                        showdowns[s.GetKey()] = s;
                    }
                }
            }
            catch (Exception e)
            {
                AddException(exceptions, "GetShowdowns", e);
            }
        }

        // The hand history of the hand the showdown belongs to
        public string GetHandHistory(Showdown s)
        {
            return LookupHandHistory("SELECT HandHistory FROM HandHistories WHERE Site = @Site AND GameID = @GameID", "@Site", s.Site, "@GameID", s.GameID);
        }

        public string GetHandHistory(long showdown_id)
        {
            // Goes through the showdown's Site and GameID; an unknown id or a hand with no stored
            // history yields no row.
            return LookupHandHistory("SELECT h.HandHistory FROM HandHistories h INNER JOIN Showdowns s ON h.Site = s.Site AND h.GameID = s.GameID WHERE s.id = @id", "@id", showdown_id);
        }

        // Parameters come as name, value pairs. A failed lookup is logged and gives an empty text.
        private string LookupHandHistory(string sql, params object[] parameters)
        {
            try
            {
                using (SqlCeConnection connection = Open())
                using (SqlCeCommand command = new SqlCeCommand(sql, connection))
                {
                    for (int i = 0; i < parameters.Length; i += 2)
                    {
                        // Pairs are read two at a time: "@Site", s.Site, "@GameID", s.GameID adds
                        // two parameters.
                        command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                    }
                    // With no row ExecuteScalar returns null, which becomes an empty text.
                    return command.ExecuteScalar() as string ?? String.Empty;
                }
            }
            catch (Exception e)
            {
                // No exceptions list is passed here, so the failure is only logged.
                LogException("GetHandHistory", e);
                return String.Empty;
            }
        }

        public List<long> LookupAllShowdownIDs(string player_name, List<string> exceptions)
        {
            List<long> ids = new List<long>();

            try
            {
                using (SqlCeConnection connection = Open())
                using (SqlCeCommand command = new SqlCeCommand("SELECT id FROM Showdowns WHERE PlayerName = @PlayerName ORDER BY id", connection))
                {
                    // Ids come back in ascending order; on failure, those read so far.
                    command.Parameters.AddWithValue("@PlayerName", player_name);
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetInt64(0));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AddException(exceptions, "LookupAllShowdownIDs", e);
            }

            return ids;
        }

        public void DeleteShowdowns(List<string> exceptions)
        {
            Delete("DELETE FROM Showdowns", exceptions);
        }

        public void DeleteHandHistories(List<string> exceptions)
        {
            Delete("DELETE FROM HandHistories", exceptions);
        }

        private void Delete(string sql, List<string> exceptions)
        {
            try
            {
                using (SqlCeConnection connection = Open())
                {
                    // One statement outside any transaction; it empties the table but keeps it.
                    ExecuteNonQuery(connection, sql);
                }
            }
            catch (Exception e)
            {
                AddException(exceptions, "Delete", e);
            }
        }

        private static string LogException(string method, Exception e)
        {
            // Returned as well as logged, so AddException records the same text it logs.
            string message = String.Format("Exception caught in PS_DB_SQLCE2::{0}\nException: {1}\nStack trace {2}\n\n", method, e.Message, e.StackTrace);
            Logger.getInstance().Log(message);
            return message;
        }

        private static void AddException(List<string> exceptions, string method, Exception e)
        {
            exceptions.Add(LogException(method, e));
        }

        // Progress goes to the UI thread, as in Model; with no progress bar there is none to show
        private static void ShowProgress(Action<int> update_pb, int percent)
        {
            if (update_pb != null)
            {
                DispatchProgress(update_pb, percent);
            }
        }

        private static void DispatchProgress(Action<int> update_pb, int percent)
        {
            if (Application.Current != null)
            {
                // Dispatcher.Invoke waits for the UI thread to run the callback, so the storing
                // thread pauses at each update; with no WPF application running, progress is
                // dropped.
                Application.Current.Dispatcher.Invoke(update_pb, DispatcherPriority.Normal, percent);
            }
        }
    }
}
