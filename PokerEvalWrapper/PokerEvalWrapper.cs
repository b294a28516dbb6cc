/*
 * Computes exact showdown odds by dealing every possible completion of a five-card board. The
 * constructor allocates three unmanaged card masks, held in static fields that every instance
 * shares. CalculatePlayerOdds resets these masks and fills them from the parsed tokens, collects
 * each player's two-card mask and lists the cards not yet used. It passes them to the recursive
 * EnumerateBoards, which counts outright wins and split-pot shares, and then turns the counts into
 * percentages. Calculations must come after construction and before Dispose frees the masks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PokerEvalWrapper
{
	public class PokerEvalWrapper : IDisposable
	{

		private unsafe static StdDeck_CardMask* m_deadCards;

		private unsafe static StdDeck_CardMask* m_commonCards;

		private unsafe static StdDeck_CardMask* m_playerCards;

		private static int gNCommon;

		private static int gNDead;

		private static int gNPlayers;

		public unsafe PokerEvalWrapper()
		{
			m_deadCards = (StdDeck_CardMask*)Marshal.AllocHGlobal(sizeof(StdDeck_CardMask)).ToPointer();
			m_commonCards = (StdDeck_CardMask*)Marshal.AllocHGlobal(sizeof(StdDeck_CardMask)).ToPointer();
			m_playerCards = (StdDeck_CardMask*)Marshal.AllocHGlobal(sizeof(StdDeck_CardMask)).ToPointer();
		}

		/// <summary>
		/// cards holds each player's two hole cards, then optionally "--" and the board; cards_known
		/// counts its tokens, "--" included. Every completion of the board is dealt from the unseen
		/// cards, and odds[i] gets player i's share of boards won alone and of the pot.
		/// </summary>
		public unsafe void CalculatePlayerOdds(string cards, int cards_known, PlayerOdds[] odds)
		{
			// Null separators split on whitespace, and cards_known must not exceed the token
			// count, or tokens[i] throws.
			string[] tokens = cards.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			List<ulong> hands = new List<ulong>();
			bool board = false;
			// Zero means no hole card is pending, so a lone trailing card is marked used but forms
			// no hand.
			ulong hand = 0;
			m_deadCards->cards = 0;
			m_commonCards->cards = 0;
			m_playerCards->cards = 0;
			gNPlayers = 0;
			gNCommon = 0;
			gNDead = 0;

			for (int i = 0; i < cards_known; i++)
			{
				StdDeck_CardMask card;
				if (tokens[i] == "--")
				{
					board = true;
					continue;
				}
				if (!StdDeck_CardMask.TryFromName(tokens[i], out card))
				{
					throw new ArgumentException(String.Format("Not a card: {0}", tokens[i]));
				}
				if (((m_playerCards->cards | m_commonCards->cards | m_deadCards->cards) & card.cards) != 0)
				{
					throw new ArgumentException(String.Format("Card given twice: {0}", tokens[i]));
				}
				// Every card after "--" goes to the board, and more than five board cards make the
				// missing count negative, which EnumerateBoards treats as a complete board.
				if (board)
				{
					m_commonCards->cards |= card.cards;
					gNCommon++;
				}
				else if (hand == 0)
				{
					m_playerCards->cards |= card.cards;
					hand = card.cards;
				}
				else
				{
					m_playerCards->cards |= card.cards;
					hands.Add(hand | card.cards);
					hand = 0;
					gNPlayers++;
				}
			}

			List<ulong> unseen = new List<ulong>();
			for (int bit = 0; bit < 64; bit++)
			{
				ulong card = 1UL << bit;
				// Each suit takes 16 bits, of which the low 13 are cards, so bits 13 to 15 of each
				// group are skipped; two players and no board leave 48 unseen cards.
				if (bit % 16 < 13 && ((m_playerCards->cards | m_commonCards->cards | m_deadCards->cards) & card) == 0)
				{
					unseen.Add(card);
				}
			}

			int[] wins = new int[gNPlayers];
			double[] equity = new double[gNPlayers];
			// With those 48 unseen cards and 5 missing, this gives 1,712,304 boards.
			int boards = EnumerateBoards(unseen, 0, 5 - gNCommon, m_commonCards->cards, hands, wins, equity);

			for (int i = 0; i < gNPlayers; i++)
			{
				// odds needs a non-null entry for each player, and boards is at least one, so the
				// division is defined.
				odds[i].expected_win_percentage = (float)(wins[i] * 100.0 / boards);
				odds[i].expected_equity = (float)(equity[i] * 100.0 / boards);
				odds[i].boards_evaluated = boards;
			}
		}

		// Deals the missing board cards in every combination from unseen[start..] and returns the
		// number of boards; wins counts boards won alone, equity adds each winner's share.
		private static int EnumerateBoards(List<ulong> unseen, int start, int missing, ulong common, List<ulong> hands, int[] wins, double[] equity)
		{
			if (missing > 0)
			{
				int boards = 0;
				// Stopping at Count - missing leaves enough cards for the later picks, and rising
				// indices visit each combination exactly once.
				for (int i = start; i <= unseen.Count - missing; i++)
				{
					boards += EnumerateBoards(unseen, i + 1, missing - 1, common | unseen[i], hands, wins, equity);
				}
				return boards;
			}

			uint best = 0;
			int winners = 0;
			uint[] values = new uint[hands.Count];
			for (int p = 0; p < hands.Count; p++)
			{
				StdDeck_CardMask seven = new StdDeck_CardMask();
				seven.cards = hands[p] | common;
				values[p] = seven.HandValue();
				if (values[p] > best)
				{
					best = values[p];
					winners = 0;
				}
				// A new best resets winners first, so this counts it; in a two-way tie each tied
				// player gets 0.5 equity and no win.
				if (values[p] == best)
				{
					winners++;
				}
			}
			for (int p = 0; p < hands.Count; p++)
			{
				if (values[p] == best)
				{
					wins[p] += winners == 1 ? 1 : 0;
					equity[p] += 1.0 / winners;
				}
			}
			return 1;
		}

		private unsafe void ReleaseCardMasks()
		{
			Marshal.FreeHGlobal((IntPtr)m_deadCards);
			Marshal.FreeHGlobal((IntPtr)m_commonCards);
			Marshal.FreeHGlobal((IntPtr)m_playerCards);
			// Cleared, so that a second release frees null, which does nothing
			m_deadCards = null;
			m_commonCards = null;
			m_playerCards = null;
		}

		/// <summary>
		/// The masks are freed only on the disposing path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseCardMasks();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

}
