/*
 * Runs PS_DB_SQLCE2 against a new database file in the temp folder for every test. xUnit creates a
 * new instance of the class for each test, so every test also gets its own exceptions list and
 * BadBeatGame fixture. Showdowns are stored as new rows or as updates, then read back, and hand
 * histories are stored, looked up and deleted alongside them. Errors are collected in the
 * exceptions list rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PokerShowdown_WPF;
using Xunit;

namespace PokerShowdown.Tests
{
    public class ShowdownDatabaseTests
    {
        private readonly List<string> exceptions = new List<string>();
        private readonly Game game = ShowdownTests.BadBeatGame();
        private readonly PS_DB_SQLCE2 db;

        public ShowdownDatabaseTests()
        {
            // db_location is static, so it must be set before the constructor runs for the
            // database to open this test's file.
            PS_DB_SQLCE2.db_location = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
            db = new PS_DB_SQLCE2();
        }

        /// <summary>
        /// Keys each Showdown by GetKey, the dictionary shape that StoreShowdowns takes.
        /// </summary>
        private Dictionary<string, Showdown> Showdowns(params string[] players)
        {
            Dictionary<string, Showdown> showdowns = new Dictionary<string, Showdown>();
            foreach (string player in players)
            {
                Showdown s = new Showdown(game, game.players[player]);
                showdowns[s.GetKey()] = s;
            }
            return showdowns;
        }

        [Fact]
        public void StoredShowdownsReadBackEqualAndUpdatesGoById()
        {
            Dictionary<string, Showdown> first = Showdowns("Alice");
            // The first dictionary holds new showdowns and the second holds updates. Here the
            // return value counts the new rows: 1 for one new showdown.
            Assert.Equal(1, db.StoreShowdowns(first, new Dictionary<string, Showdown>(), exceptions, null));
            Assert.Equal(1, db.StoreShowdowns(Showdowns("Bob"), new Dictionary<string, Showdown>(), exceptions, null));

            Dictionary<string, Showdown> back;
            db.GetShowdowns(out back, exceptions);
            Showdown alice = first.Values.Single();
            // Equals ignores id and LastModified, so the stored copy matches even after the
            // database assigns them.
            Assert.True(back[alice.GetKey()].Equals(alice));
            Assert.NotEqual(back[alice.GetKey()].id, back[new Showdown(game, game.players["Bob"]).GetKey()].id);

            Showdown changed = new Showdown(game, game.players["Alice"]);
            changed.id = alice.id;
            changed.RIBHA = 3;
            // The change carries alice's id and goes in as an update. It adds no row (returns 0),
            // the count stays 2, and RIBHA becomes 3.
            Assert.Equal(0, db.StoreShowdowns(new Dictionary<string, Showdown>(), new Dictionary<string, Showdown> { { changed.GetKey(), changed } }, exceptions, null));
            db.GetShowdowns(out back, exceptions);
            Assert.Equal(2, back.Count);
            Assert.Equal(3, back[alice.GetKey()].RIBHA);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void HandHistoriesAreFoundByShowdownAndDeleted()
        {
            // Makes the stored history longer than 5000 characters; the checks below compare the
            // full text.
            game.hand_history.AppendLine(new string('x', 5000));
            db.StoreShowdowns(Showdowns("Alice", "Bob"), new Dictionary<string, Showdown>(), exceptions, null);
            db.StoreHandHistories(new Dictionary<string, Game> { { game.GetKey(), game } }, new Dictionary<string, Game>(), exceptions, null);

            List<long> ids = db.LookupAllShowdownIDs("Bob", exceptions);
            Assert.Single(ids);
            Assert.Equal(game.hand_history.ToString(), db.GetHandHistory(ids[0]));
            // Looking up the history by Alice's Showdown finds the same game as looking it up by
            // Bob's id.
            Assert.Equal(game.hand_history.ToString(), db.GetHandHistory(new Showdown(game, game.players["Alice"])));

            // A hand stored twice is an error of that row only
            db.StoreHandHistories(new Dictionary<string, Game> { { game.GetKey(), game } }, new Dictionary<string, Game>(), exceptions, null);
            // The repeated game adds exactly one entry to exceptions instead of throwing.
            Assert.Single(exceptions);

            db.DeleteShowdowns(exceptions);
            db.DeleteHandHistories(exceptions);
            Dictionary<string, Showdown> back;
            db.GetShowdowns(out back, exceptions);
            Assert.Empty(back);
            // After deletion, a lookup by an id that no longer exists returns an empty string.
            Assert.Equal(String.Empty, db.GetHandHistory(ids[0]));
        }
    }
}
