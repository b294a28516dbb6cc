namespace PokerShowdown_WPF
{
    /// <summary>
    /// Preflop odds of one heads-up matchup from OddsLookup7.txt: win percentage and equity of
    /// each player.
    /// </summary>
    public class ProbabilitiesHU
    {
        public float ex_wp_p1;
        public float ex_eq_p1;
        public float ex_wp_p2;
        public float ex_eq_p2;
    }
}
