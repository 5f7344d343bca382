using System.IO;
using App.Contracts;
using Scripting;
using Xunit;

namespace Game.Tests
{
	public class P7ScriptingTests
	{
		private static byte[] Send(BufferedCompressionStream sender, BinaryWriter writer, int value, string text)
		{
			sender.ResetPosition();
			writer.Write(value);
			writer.Write(text);
			writer.Flush();
			sender.FlushOutput(out int begin, out int length);
			byte[] packet = new byte[length];
			System.Array.Copy(sender.Buffer, begin, packet, 0, length);
			return packet;
		}

		[Fact]
		public void NetworkPacketsRoundTripThroughOneCodecPerSide()
		{
			BufferedCompressionStream sender = new BufferedCompressionStream(Visibility.Write);
			BufferedCompressionStream receiver = new BufferedCompressionStream(Visibility.Read);
			BinaryWriter writer = new BinaryWriter(sender);
			BinaryReader reader = new BinaryReader(receiver);

			// The second packet only decodes if both sides keep their state from the first.
			foreach (int round in new[] { 1, 2, 3 })
			{
				string text = new string('x', 200 * round) + round;
				byte[] packet = Send(sender, writer, 1000 + round, text);
				receiver.CompressChunk(packet, packet.Length);
				Assert.Equal(1000 + round, reader.ReadInt32());
				Assert.Equal(text, reader.ReadString());
				Assert.Equal(receiver.Length, receiver.Position);
			}
		}
	}
}
