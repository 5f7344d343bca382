using System;

namespace Support
{
	/// <summary>
	/// Base64 text of bytes and back.
	/// </summary>
	public static class Base64Codec
	{
		/// <summary>
		/// Encodes count bytes from offset; a negative count means to the end.
		/// </summary>
		public static string Encode(byte[] data, int offset, int count)
		{
			return Convert.ToBase64String(data, offset, count < 0 ? data.Length - offset : count);
		}

		public static byte[] Decode(string text)
		{
			return Convert.FromBase64String(text);
		}
	}
}
