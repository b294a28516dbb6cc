/*
 * Tests how the PS hand-history processor applies single action lines to a Game with two players,
 * Alice and Bob, each with 10 chips. The processor is created by reflection around a Model whose
 * constructor never runs. Each line is then passed through the processor's regex and the
 * non-public ProcessPlayerActions.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using PokerShowdown_WPF;
using Xunit;

namespace PokerShowdown.Tests
{
    public class HandHistoryProcessorTests
    {
        private readonly HandHistoryProcessor ps;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with a
        /// fresh game and fresh players.
        /// </summary>
        private readonly Game game = new Game("PS");
        private readonly Player alice = new Player("Alice", "PS", 10f, 1);
        private readonly Player bob = new Player("Bob", "PS", 10f, 2);

        public HandHistoryProcessorTests()
        {
            // Model's constructor needs WPF; these action lines read none of its fields
            Model model = (Model)RuntimeHelpers.GetUninitializedObject(typeof(Model));
            // The processor type is looked up by its full name and given the model as its
            // constructor argument. If the name changes, GetType returns null and CreateInstance
            // throws.
            ps = (HandHistoryProcessor)Activator.CreateInstance(typeof(Model).Assembly.GetType("PokerShowdown_WPF.HandHistoryProcessorPS"), model);
            game.players[alice._player_name] = alice;
            game.players[bob._player_name] = bob;
        }

        // One action line, handed to the PS hook as both passes of processFile do
        private void Act(string line)
        {
            // An exception thrown inside the invoked method reaches the test wrapped in a
            // TargetInvocationException.
            typeof(HandHistoryProcessor).GetMethod("ProcessPlayerActions", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ps, new object[] { game, ps.RegExPlayerActions.Matches(line) });
        }

        [Fact]
        public void AReceivedCardIsAddedToTheHoleCards()
        {
            Act("Alice: received card: [Ah]");
            Assert.Equal(new[] { "Ah" }, alice.hole_cards);
        }

        [Fact]
        public void AmountsAreReadWithADotWhateverTheCulture()
        {
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo saved = CultureInfo.CurrentCulture;
            // Under this culture the comma is the decimal separator, so a parse that followed the
            // current culture would not give 0.25 from "0.25".
            CultureInfo.CurrentCulture = comma;
            try
            {
                Act("Alice: posts the ante 0.25");
            }
            finally
            {
                // The original culture is restored in finally so later tests on this thread are
                // not affected, even when the line throws.
                CultureInfo.CurrentCulture = saved;
            }
            Assert.Equal(0.25f, game.amt_ante);
        }

        [Fact]
        public void ARaiseToATotalCallsWhatIsOwedAndRaisesTheRest()
        {
            ps.Backwards_Compatible_Mode = 1;
            game.round = GameRound.Flop;
            alice.available_chips = 10f;
            bob.available_chips = 10f;
            Act("Bob: bets $2");
            Act("Alice: raises to $6");
            // Bob bets 2 and Alice raises to a total of 6, so she puts in 6 of her 10 and keeps 4.
            // Bob, who has 2 in, now owes 6 - 2 = 4.
            Assert.Equal(4f, alice._chip_count);
            Assert.Equal(4f, bob.bet_to_be_called);
        }
    }
}
