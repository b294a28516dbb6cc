// Stand-in for the poker-eval C library that PokerEvalWrapper is built against; no package
// registry serves it. Only what the wrapper calls is here: the card mask (one bit per card,
// 8 bytes), a card from its two-letter name and the seven-card hold'em hand value.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct StdDeck_CardMask
{
	// Bit (suit * 16 + rank), suits h, d, c, s and ranks 2 to A as 0 to 12.
	public ulong cards;

	private const string RANKS = "23456789TJQKA";
	private const string SUITS = "hdcs";

	public static bool TryFromName(string name, out StdDeck_CardMask card)
	{
		card = new StdDeck_CardMask();
		int rank = name.Length == 2 ? RANKS.IndexOf(Char.ToUpperInvariant(name[0])) : -1;
		int suit = name.Length == 2 ? SUITS.IndexOf(Char.ToLowerInvariant(name[1])) : -1;
		if (rank < 0 || suit < 0)
		{
			return false;
		}
		card.cards = 1UL << (suit * 16 + rank);
		return true;
	}

	// Higher is better and equal hands get equal values: the category (0 high card to 8 straight
	// flush) above the ranks that decide it, then the kickers, each a 13-bit rank mask.
	public uint HandValue()
	{
		uint h = (uint)(cards & 0x1FFF);
		uint d = (uint)((cards >> 16) & 0x1FFF);
		uint c = (uint)((cards >> 32) & 0x1FFF);
		uint s = (uint)((cards >> 48) & 0x1FFF);
		uint ranks = h | d | c | s;
		uint flush = 0;
		foreach (uint suit in new uint[] { h, d, c, s })
		{
			if (BitCount(suit) >= 5)
			{
				flush = suit;
			}
		}
		if (flush != 0 && StraightTop(flush) != 0)
		{
			return Value(8, StraightTop(flush), 0);
		}
		uint two = (h & d) | (h & c) | (h & s) | (d & c) | (d & s) | (c & s);
		uint three = (h & d & c) | (h & d & s) | (h & c & s) | (d & c & s);
		uint four = h & d & c & s;
		if (four != 0)
		{
			return Value(7, four, Top(ranks & ~four, 1));
		}
		uint pairs = two & ~three;
		if (three != 0)
		{
			uint trips = Top(three, 1);
			uint rest = (three & ~trips) | pairs;
			if (rest != 0)
			{
				return Value(6, trips, Top(rest, 1));
			}
		}
		if (flush != 0)
		{
			return Value(5, Top(flush, 5), 0);
		}
		if (StraightTop(ranks) != 0)
		{
			return Value(4, StraightTop(ranks), 0);
		}
		if (three != 0)
		{
			return Value(3, three, Top(ranks & ~three, 2));
		}
		if (BitCount(pairs) >= 2)
		{
			uint two_pair = Top(pairs, 2);
			return Value(2, two_pair, Top(ranks & ~two_pair, 1));
		}
		if (pairs != 0)
		{
			return Value(1, pairs, Top(ranks & ~pairs, 3));
		}
		return Value(0, Top(ranks, 5), 0);
	}

	private static uint Value(uint category, uint primary, uint kickers)
	{
		return (category << 26) | (primary << 13) | kickers;
	}

	// The top card of the highest five in a row as a rank bit, 0 for none; A-2-3-4-5 is five high.
	private static uint StraightTop(uint ranks)
	{
		for (int top = 12; top >= 4; top--)
		{
			uint run = 0x1Fu << (top - 4);
			if ((ranks & run) == run)
			{
				return 1u << top;
			}
		}
		return (ranks & 0x100F) == 0x100F ? 1u << 3 : 0;
	}

	private static uint Top(uint ranks, int count)
	{
		while (BitCount(ranks) > count)
		{
			ranks &= ranks - 1;
		}
		return ranks;
	}

	private static int BitCount(uint ranks)
	{
		int count = 0;
		for (; ranks != 0; ranks &= ranks - 1)
		{
			count++;
		}
		return count;
	}
}
