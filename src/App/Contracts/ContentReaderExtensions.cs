/*
 * Extension readers for a ContentReader: a variable-length packed integer, and a bounding sphere
 * stored as a Vector3 center followed by a float radius.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace App.Contracts
{
	public static class ContentReaderExtensions
	{
		public static int ReadPackedInt(this ContentReader reader)
		{
			int result = 0;
			int shift = 0;
			byte b;
			// Seven bits per byte, lowest group first, with the high bit meaning more bytes
			// follow: bytes 0xAC 0x02 give 44 + 2*128 = 300. After five bytes it gives up and
			// returns 0.
			while (shift != 35)
			{
				b = reader.ReadByte();
				result |= ((int)b & 127) << shift;
				shift += 7;
				if ((b & 128) == 0)
				{
					return result;
				}
			}
			return 0;
		}

		public static Microsoft.Xna.Framework.BoundingSphere ReadBoundingSphere(this ContentReader reader)
		{
			Vector3 center = reader.ReadVector3();
			float radius = reader.ReadSingle();
			return new Microsoft.Xna.Framework.BoundingSphere(center, radius);
		}
	}
}
