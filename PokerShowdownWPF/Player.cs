using System.Collections.Generic;
using System.Linq;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// One seat in one hand. The int flags hold 0 or 1 and are set as the hand is parsed.
    /// </summary>
    public class Player
    {
        public string _player_name;
        public string site;

        public int m_player_id;
        public int m_site_id;
        public List<string> hole_cards;
        public bool went_to_showdown;
        public bool mucked_cards;
        /// <summary>
        /// Capacity 4 only reserves space; the list starts empty.
        /// </summary>
        public List<PlayerRound> rounds; // Per round of game

        public int _seat;
        public float amt_before;
        public float amt_blind;
        public float amt_ante;
        public int won_game;

        // We need these because we only parse opponent's shows, so if there is no (me.) and the current player is us
        // We know then that this is a showdown game.
        public int is_this_me;

        // Per Round variable, must be reset after each round
        public int folded;
        public int allin;
        public int bet_called_flag;

        // Flag for 1 round debug processing to stop data from being modified
        public int stop_updates;

        // Things that remember how to back everything out... 
        public float available_pot;
        public float bet_to_be_called;
        public float original_wager;
        public float amount_put_in_pot;
        public float _chip_count;

        public int cannot_be_bad_beat_flag;
        public int cannot_be_suckout_flag;
        public int bad_beat_opportunity_flag;
        public int suckout_opportunity_flag;
        public int bad_beat_flag;
        public int suckout_flag;

        public int headsup_flag;
        public int pf_allin_flag;

        public float expected_win_percentage;
        public float expected_equity;
        public float opponent_expected_equity;

        public float available_chips;
        public int bad_beat_draws;
        public int suckout_draws;
        public int number_bad_bets;
        public int number_good_bets;
        public float bad_beat_factor;
        public float suckout_factor;
        public float bad_beat_odds_weight;
        public float bad_beat_chips_weight;
        public float suckout_odds_weight;
        public float suckout_chips_weight;
		
		public int good_bet_by_player;
        public int bad_bet_by_player;
        public int good_bet_by_opponent;
        public int bad_bet_by_opponent;

        // These will end up getting processed at the end of the hand... Not individually per player
        public float amount_collected;
        /// <summary>
        /// Counters for rounds in which bets happened, kept for the end-of-hand totals.
        /// </summary>
        public int ribha; // Round in bets happened... Use with extreme caution...
        public int ribhb; // Round in bets happened...

        // Generic processing flags
        public bool processable;

        /// <summary>
        /// this() runs first and sets every default and both lists, so only these four fields are
        /// overwritten.
        /// </summary>
        public Player(string player_name, string site, float chip_count, int seat) : this()
        {
            _player_name = player_name;
            this.site = site;
            _chip_count = chip_count;
            _seat = seat;
        }

        /// <summary>
        /// Leaves _player_name and site null. hole_cards and rounds are never null after either
        /// constructor.
        /// </summary>
        public Player()
        {
            m_player_id = 0;
            m_site_id = 0;

            went_to_showdown = false;
            mucked_cards = false;

            _seat = 0;
            amt_before = 0;
            amt_blind = 0;
            amt_ante = 0;
            won_game = 0;

            is_this_me = 0;

            folded = 0;
            allin = 0;
            bet_called_flag = 0;

            stop_updates = 0;
            available_pot = 0.0f;
            bet_to_be_called = 0.0f;
            original_wager = 0.0f;
            amount_put_in_pot = 0.0f;
            _chip_count = 0.0f;

            cannot_be_bad_beat_flag = 0;
            cannot_be_suckout_flag = 0;

            bad_beat_opportunity_flag = 0;
            suckout_opportunity_flag = 0;
            bad_beat_flag = 0;
            suckout_flag = 0;

            headsup_flag = 0;
            pf_allin_flag = 0;

            expected_win_percentage = 0.0f;
            expected_equity = 0.0f;
            opponent_expected_equity = 0.0f;

            available_chips = 0.0f;
            bad_beat_draws = 0;
            suckout_draws = 0;
            number_bad_bets = 0;
            number_good_bets = 0;
            bad_beat_factor = 0.0f; 
            suckout_factor = 0.0f;
            bad_beat_odds_weight = 0.0f;
            bad_beat_chips_weight = 0.0f;
            suckout_odds_weight = 0.0f;
            suckout_chips_weight = 0.0f;

            amount_collected = 0.0f;
            ribha = 0;
            ribhb = 0;

            processable = false;

            hole_cards = new List<string>();
            rounds = new List<PlayerRound>(4);
        }

        /// <summary>
        /// Only the name is compared; site, seat and chips are ignored. other must not be null.
        /// This overload does not override Object.Equals, so List.Contains and dictionary lookups
        /// still compare references.
        /// </summary>
        public bool Equals(Player other)
        {
            bool ret = false;

            if (this._player_name == other._player_name)
                ret = true;

            return ret;
        }
    }
}
