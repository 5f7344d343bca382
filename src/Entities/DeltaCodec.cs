using System.IO;

namespace Entities
{
	/// <summary>
	/// The handshake message the master sends a peer that needs one before it is sent the game
	/// state: the master's raw id and the peer's, each as a length-prefixed UTF-8 string.
	/// </summary>
	public static class DeltaCodec
	{
		public static byte[] Encode(string ownId, string peerId)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(ownId ?? string.Empty);
					writer.Write(peerId ?? string.Empty);
				}
				return stream.ToArray();
			}
		}
	}
}
