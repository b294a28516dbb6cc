using System;
using PokerEvalWrapper;
using Xunit;

namespace PokerShowdown.Tests
{
    public class PokerEvalWrapperTests
    {
        private static PlayerOdds[] Calculate(string cards, int cards_known)
        {
            PlayerOdds[] odds = { new PlayerOdds(), new PlayerOdds(), new PlayerOdds() };
            new PokerEvalWrapper.PokerEvalWrapper().CalculatePlayerOdds(cards, cards_known, odds);
            return odds;
        }

        [Fact]
        public void FullBoardHasOneBoardWithWinnerOrSplit()
        {
            // Trips of nines beat ace high; on a board straight both players play the board.
            PlayerOdds[] won = Calculate("As Kd 9c 9d -- 2c 7d 9h Js 3s", 10);
            Assert.Equal(1, won[0].boards_evaluated);
            Assert.Equal(0f, won[0].expected_win_percentage);
            Assert.Equal(100f, won[1].expected_win_percentage);
            Assert.Equal(100f, won[1].expected_equity);

            PlayerOdds[] split = Calculate("2c 3d 2h 3c -- 9h Ts Jc Qd Ks", 10);
            Assert.Equal(0f, split[0].expected_win_percentage);
            Assert.Equal(50f, split[0].expected_equity);
            Assert.Equal(50f, split[1].expected_equity);
        }

        [Fact]
        public void FlopEvaluatesEveryTurnAndRiver()
        {
            // 52 - 4 hole cards - 3 board cards leave 45 unseen: C(45, 2) = 990 boards.
            PlayerOdds[] odds = Calculate("As Kd Qh Qc -- 2c 7d 9h", 8);
            Assert.Equal(990, odds[0].boards_evaluated);
            Assert.Equal(100f, odds[0].expected_equity + odds[1].expected_equity, 3);
        }

        [Fact]
        public void PreflopAcesAgainstKingsHaveKnownEquity()
        {
            PlayerOdds[] odds = Calculate("As Ah Kd Kc", 4);
            Assert.Equal(1712304, odds[0].boards_evaluated);
            Assert.InRange(odds[0].expected_equity, 81.2f, 81.3f);
            Assert.InRange(odds[1].expected_equity, 18.7f, 18.8f);
        }

        [Fact]
        public void BadOrRepeatedCardIsNamed()
        {
            Exception bad = Assert.ThrowsAny<Exception>(() => Calculate("As Xx Kd Kc", 4));
            Assert.Contains("Xx", bad.Message);
            Exception twice = Assert.ThrowsAny<Exception>(() => Calculate("As Kd Kd Kc", 4));
            Assert.Contains("Kd", twice.Message);
        }
    }
}
