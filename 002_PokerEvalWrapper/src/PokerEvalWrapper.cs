using System;
using System.Runtime.InteropServices;

namespace PokerEvalWrapper
{
	public class PokerEvalWrapper : IDisposable
	{

		/// <summary>
		/// Static, so all instances share these buffers; disposing any instance frees them for all.
		/// </summary>
		private unsafe static StdDeck_CardMask* m_deadCards;

		private unsafe static StdDeck_CardMask* m_commonCards;

		private unsafe static StdDeck_CardMask* m_playerCards;

		private static int gNCommon;

		private static int gNDead;

		private static int gNPlayers;

		private unsafe void ReleaseCardMasks()
		{
			Module1.delete((void*)m_deadCards, 8u);
			Module1.delete((void*)m_commonCards, 8u);
			Module1.delete((void*)m_playerCards, 8u);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			// Only explicit disposal frees the buffers; false releases nothing.
			if (A_0)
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
