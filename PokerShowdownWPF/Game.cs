/*
 * Holds one hand's state as the processors read it: site, id, time, blinds, round, players keyed
 * by name, board cards and hand-history text, plus counts and bad-beat fields filled in after
 * reading. The constructor starts each hand at preflop with empty collections and empty names, so
 * readers can add to them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// One hand, as the hand-history processors read it.
    /// </summary>
    public class Game
    {
        public string site;
        public long game_id;
        public DateTime timestamp;
        public float amt_bb;
        public float amt_ante;
        public GameRound round;

        // Players in seat order, keyed by name
        public Dictionary<string, Player> players;
        public List<string> board;
        public StringBuilder hand_history;

        public bool isshowdown;
        public int number_processable_players;
        public int number_at_showdown;
        public int number_mucked;
        public int number_winners;
        public int number_saw_flop;

        public List<Player> bad_beat_players;
        public string bad_beat_playername;
        public string suckout_playername;

        public Game(string site)
        {
            this.site = site;
            round = GameRound.Preflop;
            players = new Dictionary<string, Player>();
            board = new List<string>();
            hand_history = new StringBuilder();
            bad_beat_players = new List<Player>();
            bad_beat_playername = String.Empty;
            suckout_playername = String.Empty;
        }

        // Unique key for hands: site and game id
        public string GetKey()
        {
            // For site "FTP" and game id 123 the key is "FTP:123".
            return String.Format("{0}:{1}", site, game_id);
        }
    }
}
