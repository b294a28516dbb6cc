/*
 * Holds one player's win percentage, equity percentage and board count.
 */
namespace PokerEvalWrapper
{
	public class PlayerOdds
	{
		public PlayerOdds()
		{
		}

		public float expected_win_percentage;

		public float expected_equity;

		public int boards_evaluated;

	}

}
