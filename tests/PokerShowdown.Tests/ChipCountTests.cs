using System.Runtime.CompilerServices;
using PokerShowdown_WPF;
using Xunit;

namespace PokerShowdown.Tests
{
    public class ChipCountTests
    {
        [Fact]
        public void AStackInCentsPutAllInIsFlaggedAllIn()
        {
            // Model's constructor needs WPF; ProcessCall and ProcessBet read none of its fields
            Model model = (Model)RuntimeHelpers.GetUninitializedObject(typeof(Model));
            Game game = new Game("PS");
            Player alice = new Player("Alice", "PS", 1.37f, 1);
            Player bob = new Player("Bob", "PS", 5f, 2);
            game.players[alice._player_name] = alice;
            game.players[bob._player_name] = bob;

            // Alice's big blind, Bob's raise of 0.04 over it, and Alice's raise of the 1.31 she has left
            alice.bet_to_be_called = 0.02f;
            model.ProcessCall(game, 0.02f, alice);
            model.ProcessBet(game, 0.04f, bob);
            model.ProcessCall(game, 0.04f, alice);
            model.ProcessBet(game, 1.31f, alice);

            Assert.Equal(0f, alice._chip_count);
            Assert.Equal(1, alice.allin);
        }
    }
}
