namespace PokerShowdown_WPF
{
    /// <summary>
    /// Per-round figures for one player, held in Player.rounds.
    /// </summary>
    public class PlayerRound
    {
        public int chip_count;
        public int bad_beat;
        public int suckout;
        public int good_bet;
        public int bad_bet;

        // Flag to let TimingAnalysis know how many boards
        // were evaluated and we should know how much longer
        // it will take to evaluate all of them.
        public int _boards_evaluated;

        // These will always sum to 1.0, hopefully ;)
        public float _expected_win_percentage;
        public float _expected_equity;

        public float pot_odds_call;
        public float expected_value_call;

        public float pot_odds_bet;
        public float expected_value_bet;

        // 1 if bet was correct, 0 if it was wrong
        // bad_beat, suckout, good_bet, and bad_bet are mutually exclusive
        // favorite = 1 = bad_beat = -suckout
        // favorite = 2 = bad_bet = -good_bet
        public int favorite;

        public int hand_rank;

        /// <summary>
        /// Does not chain to this(). The other fields keep their zero defaults, the same values the
        /// parameterless constructor sets.
        /// </summary>
        public PlayerRound(float expected_win_percentage, float expected_equity, int boards_evaluated)
        {
            _expected_win_percentage = expected_win_percentage;
            _expected_equity = expected_equity;
            _boards_evaluated = boards_evaluated;
        }

        public PlayerRound()
        {
            chip_count = 0;
            good_bet = 0;
            bad_bet = 0;

            _boards_evaluated = 0;
            _expected_win_percentage = 0.0f;
            _expected_equity = 0.0f;

            pot_odds_call = 0.0f;
            expected_value_call = 0.0f;

            pot_odds_bet = 0.0f;
            expected_value_bet = 0.0f;

            favorite = 0;
            hand_rank = 0;

        }
    }
}
