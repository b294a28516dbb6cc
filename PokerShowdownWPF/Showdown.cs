/*
 * Holds one player's result in one hand: flags and counts from the Game, plus the player's
 * expected win percentage and bad-beat and suckout figures. The constructor copies these from a
 * Game and Player, and GetKey and GetCumulativeStatsKey build string keys from the site, hand and
 * player. Equals compares the copied values, and CompareTo sorts the showdowns newest first.
 */
using System;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// The result of one processable player in one hand, as stored in the database.
    /// </summary>
    public class Showdown : IComparable<Showdown>
    {
        public long id;
        public int exclude;
        public DateTime LastModified;

        /// <summary>
        /// ExcludeReason starts as an empty string rather than null, and LastModified is the local
        /// time at creation.
        /// </summary>
        public Showdown()
        {
            ExcludeReason = String.Empty;
            LastModified = DateTime.Now;
        }

        /// <summary>
        /// Chaining to this() applies the defaults above before the values are copied from the game
        /// and player.
        /// </summary>
        public Showdown(Game current_game, Player player) : this()
        {
            Site = current_game.site;
            GameID = current_game.game_id;
            PlayerName = player._player_name;
            timestamp = current_game.timestamp;

            // W is a 0/1 flag, not an amount: amount_collected 3.5 gives 1 and 0 gives 0.
            W = player.amount_collected != 0 ? 1 : 0;
            NAS = current_game.number_at_showdown;
            NM = current_game.number_mucked;
            NW = current_game.number_winners;
            NSF = current_game.number_saw_flop;
            EXWP = player.expected_win_percentage;
            RIBHA = player.ribha;
            RIBHB = player.ribhb;

            BBO = player.bad_beat_opportunity_flag;
            BB = player.bad_beat_flag;
            BB_CW = player.bad_beat_chips_weight;
            BB_OW = player.bad_beat_odds_weight;
            BB_F = player.bad_beat_factor;

            SOO = player.suckout_opportunity_flag;
            SO = player.suckout_flag;
            SO_CW = player.suckout_chips_weight;
            SO_OW = player.suckout_odds_weight;
            SO_F = player.suckout_factor;
        }

        public string Site { get; set; }
        public string PlayerName { get; set; }
        public long GameID { get; set; }
        public DateTime timestamp { get; set; }

        // Won chips, number at showdown, mucked, winners and number that saw the flop
        public int W { get; set; }
        public int NAS { get; set; }
        public int NM { get; set; }
        public int NW { get; set; }
        public int NSF { get; set; }

        // Preflop expected win percentage and the variance of winning, p(1 - p)
        public float EXWP { get; set; }
        public float VAR
        {
            get
            {
                // EXWP is a percentage, so it is scaled to 0..1 first. For example, EXWP 75 gives
                // p = 0.75 and VAR = 0.1875. The largest value is 0.25, at EXWP 50.
                float p = EXWP / 100f;
                return p * (1 - p);
            }
        }

        public int RIBHA { get; set; }
        public int RIBHB { get; set; }

        public int BBO { get; set; }
        public int BB { get; set; }
        public float BB_CW { get; set; }
        public float BB_OW { get; set; }
        public float BB_F { get; set; }

        public int SOO { get; set; }
        public int SO { get; set; }
        public float SO_CW { get; set; }
        public float SO_OW { get; set; }
        public float SO_F { get; set; }

        public string ExcludeReason { get; set; }

        // Unique key for hands and players
        public string GetKey()
        {
            // For example, site "PS", hand 12345 and player "Alice" give "PS:12345:Alice".
            return String.Format("{0}:{1}:{2}", Site, GameID, PlayerName);
        }

        // The same key as CumulativeStats.GetKey
        public string GetCumulativeStatsKey()
        {
            // There is no separator here, unlike GetKey: "PS" and "Alice" give "PSAlice".
            return String.Format("{0}{1}", Site, PlayerName);
        }

        /// <summary>
        /// Compares the stored values; id, LastModified and the exclude flags are not compared.
        /// </summary>
        public bool Equals(Showdown other)
        {
            // This overload takes a Showdown and does not override object.Equals. The floats are
            // compared exactly, and a null other throws NullReferenceException.
            return Site == other.Site && GameID == other.GameID && PlayerName == other.PlayerName &&
                timestamp == other.timestamp && W == other.W && NAS == other.NAS && NM == other.NM &&
                NW == other.NW && NSF == other.NSF && EXWP == other.EXWP &&
                RIBHA == other.RIBHA && RIBHB == other.RIBHB &&
                BBO == other.BBO && BB == other.BB && BB_CW == other.BB_CW && BB_OW == other.BB_OW && BB_F == other.BB_F &&
                SOO == other.SOO && SO == other.SO && SO_CW == other.SO_CW && SO_OW == other.SO_OW && SO_F == other.SO_F;
        }

        /// <summary>
        /// The arguments are reversed, comparing s to this rather than this to s, so the order is
        /// descending by timestamp and List.Sort puts the latest hand at index 0.
        /// </summary>
        public int CompareTo(Showdown s)
        {
            // Newer hands come first
            return s.timestamp.CompareTo(timestamp);
        }
    }
}
