// Stands in for the rooms client library's stream over a byte array that can be swapped
// (SetBuffer), so one BinaryReader/BinaryWriter serves many messages. Writing past the end
// grows the array.
using System;
using System.IO;

namespace Core
{
	public class ByteStream : Stream
	{
		private byte[] buffer = new byte[0];
		private long position;

		public byte[] Buffer
		{
			get { return this.buffer; }
		}

		public void SetBuffer(byte[] data)
		{
			this.buffer = data;
			this.position = 0;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return this.buffer.Length; }
		}

		public override long Position
		{
			get { return this.position; }
			set { this.position = value; }
		}

		public override void Flush()
		{
			// Writes go straight into the array: nothing is held back.
		}

		public override int Read(byte[] target, int offset, int count)
		{
			int available = (int)Math.Max(0, this.buffer.Length - this.position);
			int n = Math.Min(count, available);
			Array.Copy(this.buffer, this.position, target, offset, n);
			this.position += n;
			return n;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					this.position = offset;
					break;
				case SeekOrigin.Current:
					this.position += offset;
					break;
				default:
					this.position = this.buffer.Length + offset;
					break;
			}

			return this.position;
		}

		public override void SetLength(long value)
		{
			Array.Resize(ref this.buffer, (int)value);
			this.position = Math.Min(this.position, value);
		}

		public override void Write(byte[] source, int offset, int count)
		{
			if (this.position + count > this.buffer.Length)
			{
				Array.Resize(ref this.buffer, (int)Math.Max(this.position + count, this.buffer.Length * 2L));
			}

			Array.Copy(source, offset, this.buffer, this.position, count);
			this.position += count;
		}
	}
}
