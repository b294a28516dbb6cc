namespace PokerShowdown_WPF
{
    /// <summary>
    /// Betting rounds of a hold'em hand; the value indexes Player.rounds.
    /// </summary>
    public enum GameRound
    {
        Preflop = 0,
        Flop,
        Turn,
        River
    }
}
