using System;
using System.Collections.Generic;
using System.IO;
using PokerShowdown_WPF;
using Xunit;

namespace PokerShowdown.Tests
{
    public class ShowdownDatabaseTests
    {
        [Fact]
        public void StoredShowdownsReadBackEqual()
        {
            PS_DB_SQLCE2.db_location = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
            PS_DB_SQLCE2 db = new PS_DB_SQLCE2();
            Game g = new Game("PS");
            g.game_id = 42;
            g.timestamp = new DateTime(2014, 3, 5, 12, 34, 56);
            Player p = new Player("Alice", "PS", 100, 1);
            p.expected_win_percentage = 61.5f;
            Showdown s = new Showdown(g, p);
            List<string> exceptions = new List<string>();
            int n = db.StoreShowdowns(new Dictionary<string, Showdown> { { s.GetKey(), s } }, new Dictionary<string, Showdown>(), exceptions, null);
            Assert.Empty(exceptions);
            Assert.Equal(1, n);
            Dictionary<string, Showdown> back;
            db.GetShowdowns(out back, exceptions);
            Assert.True(back[s.GetKey()].Equals(s));
        }
    }
}
