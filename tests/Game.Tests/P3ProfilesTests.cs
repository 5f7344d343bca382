using System.IO;
using Profiles;
using Xunit;

namespace Game.Tests
{
	public class P3ProfilesTests
	{
		[Fact]
		public void RandomStateWrittenAndReadBackContinuesTheSameSequence()
		{
			var source = new Loader(42, 7);
			source.NextUInt32();
			var stream = new MemoryStream();
			source.Write(new BinaryWriter(stream));
			stream.Position = 0;
			var copy = new Loader(1, 1);
			copy.Read(new BinaryReader(stream));
			for (int i = 0; i < 5; i++)
				Assert.Equal(source.NextUInt32(), copy.NextUInt32());
		}

		[Fact]
		public void AdvancingJumpsAheadAsManyStepsAsDrawing()
		{
			var stepped = new Loader(1234, 3);
			var jumped = new Loader(1234, 3);
			for (int i = 0; i < 37; i++)
				stepped.NextUInt32();
			jumped.Advance(37);
			Assert.Equal(stepped.NextUInt32(), jumped.NextUInt32());
		}

		[Fact]
		public void RangeDrawsStayInsideAndAnEmptyRangeGivesItsMinimum()
		{
			var random = new Loader(9, 9);
			for (int i = 0; i < 200; i++)
			{
				int value = random.NextIntInRange(-3, 4);
				Assert.InRange(value, -3, 3);
			}
			Assert.Equal(5, random.NextIntInRange(5, 5));
			Assert.Equal(5, random.NextIntInRange(5, 2));
		}
	}
}
