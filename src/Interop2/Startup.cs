using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Discord;
using Presentation;
using Statistics;

namespace Interop2
{
	/// <summary>
	/// The program's start: installs the crash dumper, makes the platform service of the full game
	/// (the store platform as primary, with the chat presence beside it) and hands the command line
	/// on to Program.Main.
	/// </summary>
	public static class Startup
	{
		public static void Main(string[] args)
		{
			// FontRenderer imports FreeType under its Windows name; the SDL bindings take the SDL
			// library MonoGame has loaded.
			NativeLibrary.SetDllImportResolver(typeof(Startup).Assembly, (name, assembly, path) =>
				name == "freetype6.dll" ? NativeLibrary.Load("libfreetype.so.6") : IntPtr.Zero);
			NativeLibrary.SetDllImportResolver(typeof(SDL2.SDL).Assembly, (name, assembly, path) =>
				name == "SDL2" ? NativeLibrary.Load("libSDL2-2.0.so.0") : IntPtr.Zero);
			// The crash report names the build, whose version class makes its folders in the storage.
			GameApp.FileStorage = new CloudStorage();
			CrashDumper.Install();
			CompositePresenceService platform = new CompositePresenceService();
			platform.AddHandler(new SteamPlatform(), true);
			platform.AddHandler(new DiscordPresenceService(), false);
			GameApp.Profiler = platform;
			GameApp.LaunchArgs = string.Join(" ", args.Where(a => a != "-useRegionalMaster"));
			Program.Main(args, args.Contains("-useRegionalMaster"));
		}
	}
}
