/*
 * Turns written values into a bit stream on top of BinaryWriter: a bool takes one bit, and byte,
 * ushort, uint, ulong and byte arrays are split into bits, lowest first, and fed through
 * Write(bool). Every eight bits are packed into one byte, with the first bit as the least
 * significant, and written through the base writer. Pending bits reach the stream only when a byte
 * fills up or when Flush emits the partial byte.
 */
using System;
using System.Collections;

namespace Scripting
{
	public class BitWriter : System.IO.BinaryWriter
	{
		private bool[] bits = new bool[8];

		private byte currentWriteBit;

		private BitArray bitArray;

		public BitWriter(System.IO.Stream output) : base(output)
		{
		}

		public override void Flush()
		{
			// Writes the pending partial byte, if any, with the unused high bits zero, then starts
			// a new byte.
			if (this.currentWriteBit > 0)
			{
				base.Write(BitWriter.PackBits(this.bits));
				this.currentWriteBit = 0;
				this.bits = new bool[8];
			}
			base.Flush();
		}

		public override void Write(bool value)
		{
			// currentWriteBit is the slot in the pending byte; writing true, false, true sets bits
			// 0 and 2, giving 0x05 once eight bits are complete.
			this.bits[(int)this.currentWriteBit] = value;
			this.currentWriteBit += 1;
			if (this.currentWriteBit == 8)
			{
				base.Write(BitWriter.PackBits(this.bits));
				this.currentWriteBit = 0;
				this.bits = new bool[8];
			}
		}

		public override void Write(byte value)
		{
			// BitArray indexes each byte from its least significant bit, so 0x81 goes out as true,
			// six false, then true.
			this.bitArray = new BitArray(new byte[]
			{
				value
			});
			for (byte b = 0; b < 8; b += 1)
			{
				this.Write(this.bitArray[(int)b]);
			}
			this.bitArray = null;
		}

		public override void Write(byte[] bytes)
		{
			for (int i = 0; i < bytes.Length; i++)
			{
				this.Write(bytes[i]);
			}
		}

		public override void Write(uint value)
		{
			// BitConverter yields the bytes in machine byte order, and the 32 bits cover all four
			// of them.
			this.bitArray = new BitArray(BitConverter.GetBytes(value));
			for (byte b = 0; b < 32; b += 1)
			{
				this.Write(this.bitArray[(int)b]);
			}
			this.bitArray = null;
		}

		public override void Write(ulong value)
		{
			this.bitArray = new BitArray(BitConverter.GetBytes(value));
			for (byte b = 0; b < 64; b += 1)
			{
				this.Write(this.bitArray[(int)b]);
			}
			this.bitArray = null;
		}

		public override void Write(ushort value)
		{
			this.bitArray = new BitArray(BitConverter.GetBytes(value));
			for (byte b = 0; b < 16; b += 1)
			{
				this.Write(this.bitArray[(int)b]);
			}
			this.bitArray = null;
		}

		/// <summary>
		/// values[i] becomes bit i, so {true, true, false, ...} packs to 3.
		/// </summary>
		private static byte PackBits(bool[] values)
		{
			byte b = 0;
			byte shift = 0;
			for (int i = 0; i < 8; i++)
			{
				if (values[i])
				{
					b |= (byte)(1 << (int)shift);
				}
				shift += 1;
			}
			return b;
		}
	}
}
