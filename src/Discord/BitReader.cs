/*
 * Reads a stream one bit at a time, least significant bit of each byte first, and rebuilds bytes
 * and unsigned integers from those bits. The constructor loads the first byte at once, so the
 * stream needs at least one byte. ReadBoolean fetches the next byte only after all eight buffered
 * bits are used.
 */
using System;
using System.Collections;
using System.IO;
namespace Discord
{
	public class BitReader : BinaryReader
	{
		public BitReader(Stream input): base(input)
		{
			var currentByte = base.ReadByte();
			bitArray = new BitArray(new byte[]
			{
				currentByte
			});
			bitArray.CopyTo(bits, 0);
			bitArray = null;
		}

		public override bool ReadBoolean()
		{
			if (bitIndex == 8)
			{
				// base.ReadByte is required here because this class's own ReadByte is built on
				// ReadBoolean and would recurse.
				var a = base.ReadByte();
				bitArray = new BitArray(new byte[]
				{
					a
				});
				bitArray.CopyTo(bits, 0);
				bitArray = null;
				bitIndex = 0;
			}
			var result = bits[(int)bitIndex];
			bitIndex += 1;
			return result;
		}

		public override byte ReadByte()
		{
			var array = new bool[8];
			byte b = 0;
			while (b < 8)
			{
				array[(int)b] = ReadBoolean();
				b += 1;
			}
			var result = 0;
			var shift = 0;
			b = 0;
			while (b < 8)
			{
				if (array[(int)b])
				{
					// Bit b goes to position b, matching the LSB-first order of BitArray, so a
					// byte-aligned read returns the stream byte unchanged.
					result |= 1 << shift;
				}
				shift++;
				b += 1;
			}
			return (byte)result;
		}

		public override byte[] ReadBytes(int count)
		{
			var array = new byte[count];
			for (var i = 0; i < count; i++)
			{
				array[i] = ReadByte();
			}
			return array;
		}

		public override ushort ReadUInt16()
		{
			return BitConverter.ToUInt16(ReadBytes(2), 0);
		}

		public override uint ReadUInt32()
		{
			return BitConverter.ToUInt32(ReadBytes(4), 0);
		}

		public override ulong ReadUInt64()
		{
			return BitConverter.ToUInt64(ReadBytes(8), 0);
		}

		private byte bitIndex;

		private BitArray bitArray;

		private readonly bool[] bits = new bool[8];
	}
}
