using System;
using System.IO;
using c;
using Contracts;
using GameEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Presentation;
using Profiles;
using Protocols;
using Statistics;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class StandInTests
	{
		static StandInTests()
		{
			// As Interop2.Startup does: the font renderer imports FreeType under its Windows name.
			System.Runtime.InteropServices.NativeLibrary.SetDllImportResolver(typeof(GameContext).Assembly, (name, assembly, path) =>
				name == "freetype6.dll" ? System.Runtime.InteropServices.NativeLibrary.Load("libfreetype.so.6") : IntPtr.Zero);
		}

		private static GameContext StartContext()
		{
			Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N")));
			GameApp.FileStorage = new CloudStorage();
			return GameContext.CreateWithGame(null, null, new ContentManager(new GameServiceContainer(), "Content"));
		}

		[Fact]
		public void SoundManagerPlaysACueSetsBusVolumesFromSettingsAndStopsAll()
		{
			GameContext context = StartContext();
			context.GetSettings().SetInt("musicvolume", 40);
			context.GetSettings().SetInt("soundvolume", 80);
			((AssetLibrary)context.GetScreenManager()).SetLevel(4);
			AudioManager audio = context.GetScreenManager().Screen();
			float volume;
			audio.GetBus(AudioManager.BusEnum.Music).GetVolume(out volume);
			Assert.Equal(0.4f, volume);
			audio.GetBus(AudioManager.BusEnum.Effects).GetVolume(out volume);
			Assert.Equal(0.8f, volume);

			SoundManager sound = context.GetUserSession();
			sound.PlayMusic("music_ingame");
			Assert.True(sound.IsMusicTrack("music_ingame"));
			Assert.NotNull(sound.PlaySoundByName("sfx_UI_confirm", null, Kind.Option0, "ui"));
			Assert.True(sound.IsSoundPlaying("ui"));
			sound.StopAllSounds();
			Assert.False(sound.IsSoundPlaying("ui"));
			Assert.False(sound.IsMusicPlaying());
		}
	}
}
