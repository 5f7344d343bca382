using System.IO;
using System.IO.Compression;
using Entities;
using Xunit;

namespace Game.Tests
{
	public class P5GameplayTests
	{
		[Fact]
		public void ReplayBytesReachTheCompressorInOrderChunkByChunk()
		{
			// As the replay recorder writes: through the buffered stream into a deflate stream.
			MemoryStream target = new MemoryStream();
			BufferedStream2 buffered = new BufferedStream2(new DeflateStream(target, CompressionLevel.Optimal, true), 4096, 1024);
			BinaryWriter writer = new BinaryWriter(buffered);
			for (int i = 0; i < 1500; i++)
			{
				writer.Write(i);
			}
			writer.Flush();
			long before = target.Length;
			buffered.Tick();
			buffered.Tick();
			// More than the 4096-byte buffer holds goes through before it overflows.
			for (int i = 1500; i < 3000; i++)
			{
				writer.Write(i);
			}
			buffered.Dispose();
			Assert.True(target.Length > before);

			target.Position = 0;
			BinaryReader reader = new BinaryReader(new DeflateStream(target, CompressionMode.Decompress));
			for (int i = 0; i < 3000; i++)
			{
				Assert.Equal(i, reader.ReadInt32());
			}
		}
	}
}
