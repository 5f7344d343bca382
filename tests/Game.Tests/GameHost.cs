using System;
using System.Runtime.InteropServices;
using Protocols;

namespace Game.Tests
{
	/// <summary>
	/// What Interop2.Startup sets before the game runs, once for the whole test run.
	/// </summary>
	internal static class GameHost
	{
		private static bool freeTypeSet;

		/// <summary>
		/// The font renderer imports FreeType under its Windows name.
		/// </summary>
		public static void UseFreeType()
		{
			lock (typeof(GameHost))
			{
				if (!freeTypeSet)
				{
					NativeLibrary.SetDllImportResolver(typeof(GameContext).Assembly, (name, assembly, path) =>
						name == "freetype6.dll" ? NativeLibrary.Load("libfreetype.so.6") : IntPtr.Zero);
					freeTypeSet = true;
				}
			}
		}
	}
}
