/*
 * Builds the heads-up BadBeatGame fixture, which ShowdownDatabaseTests also uses, and checks what
 * a Showdown takes from a Game and one of its players. The game-level counts are shared by both
 * players, while each player's flags and factors stay separate. The same fixture also shows that
 * Equals separates a changed result from a repeat and how Showdowns sort.
 */
using System;
using System.Collections.Generic;
using PokerShowdown_WPF;
using Xunit;

namespace PokerShowdown.Tests
{
    public class ShowdownTests
    {
        // A heads-up hand as the processors leave it: Bob won, Alice lost a bad beat
        internal static Game BadBeatGame()
        {
            // Fields left unset on the game and players keep their defaults, and the expected
            // zeros below rely on them.
            Game game = new Game("PS");
            game.game_id = 123456789;
            game.timestamp = new DateTime(2014, 3, 5, 12, 34, 56);
            game.number_at_showdown = 2;
            game.number_winners = 1;
            game.number_saw_flop = 3;

            Player alice = new Player("Alice", "PS", 2f, 1);
            alice.expected_win_percentage = 80f;
            alice.ribhb = 1;
            alice.bad_beat_opportunity_flag = 1;
            alice.bad_beat_flag = 1;
            alice.bad_beat_chips_weight = 76f;
            alice.bad_beat_odds_weight = 30f;
            alice.bad_beat_factor = 2280f;
            Player bob = new Player("Bob", "PS", 1.5f, 2);
            bob.expected_win_percentage = 20f;
            bob.amount_collected = 1.5f;
            bob.won_game = 1;
            bob.ribha = 1;
            bob.suckout_opportunity_flag = 1;
            bob.suckout_flag = 1;
            bob.suckout_factor = 2280f;
            game.players[alice._player_name] = alice;
            game.players[bob._player_name] = bob;
            return game;
        }

        [Fact]
        public void ShowdownTakesThePlayersResultFromTheHand()
        {
            Game game = BadBeatGame();
            Showdown alice = new Showdown(game, game.players["Alice"]);
            Showdown bob = new Showdown(game, game.players["Bob"]);

            Assert.Equal(new object[] { "PS", "Alice", 123456789L, game.timestamp }, new object[] { alice.Site, alice.PlayerName, alice.GameID, alice.timestamp });
            // W, RIBHA and the NM zero come from fields never set on Alice or the game. NAS 2, NW
            // 1 and NSF 3 come from the game's counts.
            Assert.Equal(new[] { 0, 2, 0, 1, 3, 0, 1 }, new[] { alice.W, alice.NAS, alice.NM, alice.NW, alice.NSF, alice.RIBHA, alice.RIBHB });
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { alice.BBO, alice.BB, alice.SOO, alice.SO });
            Assert.Equal(new[] { 76f, 30f, 2280f }, new[] { alice.BB_CW, alice.BB_OW, alice.BB_F });
            Assert.Equal(80f, alice.EXWP);
            // 0.16 is 0.8 × (1 − 0.8) for EXWP 80, compared to five decimal places.
            Assert.Equal(0.16f, alice.VAR, 5);
            // SO_F is cast to int only to fit this int array; 2280 is whole, so nothing is lost.
            Assert.Equal(new[] { 1, 1, 0, 1, 1, 2280 }, new[] { bob.W, bob.RIBHA, bob.BBO, bob.SOO, bob.SO, (int)bob.SO_F });

            // One key per hand and player; the statistics key is CumulativeStats'
            Assert.NotEqual(alice.GetKey(), bob.GetKey());
            Assert.Equal(new CumulativeStats("PS") { PlayerName = "Alice" }.GetKey(), alice.GetCumulativeStatsKey());
        }

        [Fact]
        public void EqualsTellsAnUpdateFromADuplicate()
        {
            Game game = BadBeatGame();
            Showdown stored = new Showdown(game, game.players["Alice"]);
            Showdown again = new Showdown(game, game.players["Alice"]);
            // A different id and LastModified must not break equality, so re-reading a stored row
            // does not count as a change.
            again.id = 5;
            again.LastModified = DateTime.MinValue;
            Assert.True(again.Equals(stored));

            // Changing a result field makes Equals false, which marks the Showdown as an update
            // rather than a duplicate.
            game.players["Alice"].ribha = 2;
            Assert.False(new Showdown(game, game.players["Alice"]).Equals(stored));
        }

        [Fact]
        public void ShowdownsSortNewestFirst()
        {
            Game game = BadBeatGame();
            Showdown older = new Showdown(game, game.players["Alice"]);
            // Changing the timestamp after older is built leaves older's timestamp as it was,
            // since each Showdown takes the game's timestamp when it is constructed.
            game.timestamp = game.timestamp.AddDays(1);
            Showdown newer = new Showdown(game, game.players["Alice"]);
            List<Showdown> list = new List<Showdown> { older, newer };
            // Sort uses Showdown's own ordering, which puts the later timestamp first.
            list.Sort();
            Assert.Same(newer, list[0]);
        }
    }
}
