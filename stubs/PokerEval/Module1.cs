// Stand-in for the C++ runtime's operator new and operator delete, which PokerEvalWrapper calls
// for its card masks; here they sit over Marshal.AllocHGlobal and FreeHGlobal.
using System.Runtime.InteropServices;

public static unsafe class Module1
{
	public static void* @new(uint size)
	{
		return (void*)Marshal.AllocHGlobal((int)size);
	}

	public static void delete(void* pointer, uint size)
	{
		Marshal.FreeHGlobal((System.IntPtr)pointer);
	}
}
