namespace PokerShowdown_WPF
{
    /// <summary>
    /// One hand of the PokerTracker database.
    /// </summary>
    public class GameID
    {
        public int id_hand;

        public GameID(int id_hand)
        {
            this.id_hand = id_hand;
        }
    }
}
