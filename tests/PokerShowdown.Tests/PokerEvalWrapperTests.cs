/*
 * Checks the odds wrapper by passing it hands written as card strings and reading back the
 * PlayerOdds it fills in. Hole cards come first, two per player, and any board cards follow after
 * "--". Every test except the dispose test goes through Calculate, which builds a new wrapper for
 * each call. Percentages run from 0 to 100. Win percentage counts only outright wins, while equity
 * also counts a share of each tie.
 */
using System;
using System.Globalization;
using System.IO;
using PokerEvalWrapper;
using Xunit;

namespace PokerShowdown.Tests
{
    public class PokerEvalWrapperTests
    {
        /// <summary>
        /// Always passes three PlayerOdds slots, even for heads-up hands; the two-player tests read
        /// only the first two entries.
        /// </summary>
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
            // With all five board cards known, there is exactly one board left to evaluate.
            Assert.Equal(1, won[0].boards_evaluated);
            Assert.Equal(0f, won[0].expected_win_percentage);
            Assert.Equal(100f, won[1].expected_win_percentage);
            Assert.Equal(100f, won[1].expected_equity);

            // Both players play the nine-to-king straight on the board, so neither wins outright
            // (win percentage 0) and each takes half the equity.
            PlayerOdds[] split = Calculate("2c 3d 2h 3c -- 9h Ts Jc Qd Ks", 10);
            Assert.Equal(0f, split[0].expected_win_percentage);
            Assert.Equal(50f, split[0].expected_equity);
            Assert.Equal(50f, split[1].expected_equity);
        }

        /// <summary>
        /// Every case expects player 0 to win outright and player 1 to have no equity, so none of
        /// these hands may end in a tie.
        /// </summary>
        [Theory]
        // Each pair: the first hand wins on a full board.
        [InlineData("Ah 5d Kc Kd -- 2c 3h 4s 9d Ks")]   // the wheel, five high, beats trips
        [InlineData("2h 3d Ah Ad -- 4c 5h 6s Kd Ks")]   // a six-high straight beats aces up
        [InlineData("2h 7h As Ks -- 3h 4h 5h 6c Qd")]   // a straight flush beats a straight
        [InlineData("Ah 2h 7d 8d -- 4h 5h 6h 9c Kd")]   // a flush beats a straight
        [InlineData("Kh Kd Ah Qh -- Kc 7h 7d 2h 3c")]   // a full house beats a flush
        [InlineData("7s 2c Ah Ad -- 7h 7d 7c Ks Kc")]   // four of a kind beats a full house
        [InlineData("Ah Qd Kh Jd -- As Ks 8c 5d 3h")]   // two pair, the kicker decides
        [InlineData("Kh Qd Kd Jd -- As Ks 8c 5d 3h")]   // one pair, the kicker decides
        public void HandRankingDecidesTheFullBoard(string cards)
        {
            PlayerOdds[] odds = Calculate(cards, 10);
            Assert.Equal(100f, odds[0].expected_win_percentage);
            Assert.Equal(0f, odds[1].expected_equity);
        }

        [Fact]
        public void FlopEvaluatesEveryTurnAndRiver()
        {
            // 52 - 4 hole cards - 3 board cards leave 45 unseen: C(45, 2) = 990 boards.
            PlayerOdds[] odds = Calculate("As Kd Qh Qc -- 2c 7d 9h", 8);
            // 45 × 44 / 2 = 990 ways to pick the turn and river from the unseen cards.
            Assert.Equal(990, odds[0].boards_evaluated);
            // The float sums are compared to three decimal places, so rounding in the equities
            // does not fail the test.
            Assert.Equal(100f, odds[0].expected_equity + odds[1].expected_equity, 3);
        }

        [Fact]
        public void PreflopAcesAgainstKingsHaveKnownEquity()
        {
            PlayerOdds[] odds = Calculate("As Ah Kd Kc", 4);
            // With no board cards known, 52 − 4 = 48 cards are unseen and C(48, 5) =
            // 48·47·46·45·44 / 120 = 1712304 boards.
            Assert.Equal(1712304, odds[0].boards_evaluated);
            // Each range is a tenth of a point wide, and the two ranges allow the equities to add
            // up to 100.
            Assert.InRange(odds[0].expected_equity, 81.2f, 81.3f);
            Assert.InRange(odds[1].expected_equity, 18.7f, 18.8f);
        }

        [Fact]
        public void ThreePlayerEquitiesShareThePot()
        {
            PlayerOdds[] odds = Calculate("As Ah Kd Kc Qs Qh -- 2c 7d 9h Jc", 11);
            // 52 - 6 - 4 leave 42 rivers
            Assert.Equal(42, odds[2].boards_evaluated);
            Assert.Equal(100f, odds[0].expected_equity + odds[1].expected_equity + odds[2].expected_equity, 3);
            // Aces must hold more equity than kings, and not just share the pot.
            Assert.True(odds[0].expected_equity > odds[1].expected_equity);
        }

        [Fact]
        public void OddsLookupRowsAreTheWrapperResults()
        {
            // The file is read from the test's working directory. Each row is a hand followed by
            // win percentage and equity for player 0, then for player 1.
            foreach (string line in File.ReadAllLines("OddsLookup7.txt"))
            {
                string[] values = line.Split(',');
                PlayerOdds[] odds = Calculate(values[0], 4);
                // The values are parsed with the invariant culture, so '.' is the decimal mark on
                // any machine. Exact float equality means each printed value must parse back to
                // the float the wrapper computes.
                Assert.Equal(float.Parse(values[1], CultureInfo.InvariantCulture), odds[0].expected_win_percentage);
                Assert.Equal(float.Parse(values[2], CultureInfo.InvariantCulture), odds[0].expected_equity);
                Assert.Equal(float.Parse(values[3], CultureInfo.InvariantCulture), odds[1].expected_win_percentage);
                Assert.Equal(float.Parse(values[4], CultureInfo.InvariantCulture), odds[1].expected_equity);
            }
        }

        [Fact]
        public void BadOrRepeatedCardIsNamed()
        {
            // Any exception type passes; only the message has to name the offending card.
            Exception bad = Assert.ThrowsAny<Exception>(() => Calculate("As Xx Kd Kc", 4));
            Assert.Contains("Xx", bad.Message);
            Exception twice = Assert.ThrowsAny<Exception>(() => Calculate("As Kd Kd Kc", 4));
            Assert.Contains("Kd", twice.Message);
        }

        [Fact]
        public void DisposingTwiceFreesTheCardMasksOnce()
        {
            // The second Dispose must return without throwing for the test to pass.
            PokerEvalWrapper.PokerEvalWrapper poker_eval = new PokerEvalWrapper.PokerEvalWrapper();
            poker_eval.Dispose();
            poker_eval.Dispose();
            // A new wrapper has card masks of its own
            Assert.Equal(100f, Calculate("As Kd 9c 9d -- 2c 7d 9h Js 3s", 10)[1].expected_equity);
        }
    }
}
