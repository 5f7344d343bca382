using System.IO;
using App.Contracts;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Game.Tests
{
	public class FoundationTests
	{
		[Fact]
		public void IntKeyedMapReusesFreedSlotsAndKeepsNegativeKeys()
		{
			var map = new IntKeyedMap<string>();
			for (int i = -5; i < 20; i++)
				map.Add(i, "v" + i);
			Assert.True(map.Remove(3));
			Assert.False(map.Remove(3));
			map.Add(100, "x");
			Assert.Equal(25, map.GetCount());
			Assert.Equal("v-5", map[-5]);
			Assert.Equal("x", map[100]);
			Assert.False(map.ContainsKey(3));
		}

		[Fact]
		public void StorageContainerWritesAndReadsFilesUnderItsFolder()
		{
			var device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
			var container = device.EndOpenContainer(device.BeginOpenContainer("TestState" + Path.GetRandomFileName(), null, null));
			container.CreateDirectory("SaveGames");
			using (var writer = new StreamWriter(container.OpenFile("SaveGames/a.sav", FileMode.Create, FileAccess.Write)))
				writer.Write("hello");
			Assert.True(container.FileExists("SaveGames/a.sav"));
			Assert.Equal(new[] { "SaveGames/a.sav" }, container.GetFileNames("SaveGames/*.sav"));
			using (var reader = new StreamReader(container.OpenFile("SaveGames/a.sav", FileMode.Open, FileAccess.Read)))
				Assert.Equal("hello", reader.ReadToEnd());
			container.DeleteFile("SaveGames/a.sav");
			Assert.False(container.FileExists("SaveGames/a.sav"));
		}
	}
}
