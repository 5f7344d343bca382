using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Protocols;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Game.Tests.WindowLast", "Game.Tests")]

namespace Game.Tests
{
	/// <summary>
	/// The game window's collection runs last: the map generator's threads it leaves behind make
	/// the game's context current again, under the contexts other tests build.
	/// </summary>
	public class WindowLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => c.DisplayName.Contains("Window"));
		}
	}

	/// <summary>
	/// What Interop2.Startup sets before the game runs, once for the whole test run.
	/// </summary>
	internal static class GameHost
	{
		private static bool freeTypeSet;


		private static bool sdlSet;

		/// <summary>
		/// The game's storage, rooted in a temp folder, when no test has set it yet.
		/// </summary>
		public static void UseTempStorage()
		{
			lock (typeof(GameHost))
			{
				UseFreeType();
				if (Statistics.GameApp.FileStorage == null)
				{
					Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.IO.Path.GetRandomFileName()));
					Statistics.GameApp.FileStorage = new Presentation.CloudStorage();
				}
			}
		}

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

		/// <summary>
		/// The SDL bindings take the SDL library MonoGame has loaded.
		/// </summary>
		public static void UseSdl()
		{
			lock (typeof(GameHost))
			{
				if (!sdlSet)
				{
					NativeLibrary.SetDllImportResolver(typeof(SDL2.SDL).Assembly, (name, assembly, path) =>
						name == "SDL2" ? NativeLibrary.Load("libSDL2-2.0.so.0") : IntPtr.Zero);
					sdlSet = true;
				}
			}
		}
	}
}
