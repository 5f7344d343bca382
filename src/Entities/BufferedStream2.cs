using System;
using System.IO;

namespace Entities
{
	/// <summary>
	/// A write-only stream that holds what is written and hands it to the inner stream a chunk at
	/// a time on each Tick, so the cost of the inner stream (compressing the replay) is spread
	/// over the frames. It hands everything on at once when full, on Flush and on Dispose.
	/// </summary>
	public class BufferedStream2 : Stream
	{
		private readonly Stream inner;

		private readonly byte[] buffer;

		private readonly int chunkSize;

		private int start;

		private int count;

		public BufferedStream2(Stream inner, int capacity, int chunkSize)
		{
			this.inner = inner;
			this.buffer = new byte[capacity];
			this.chunkSize = chunkSize;
		}

		/// <summary>
		/// Hands at most one chunk of the held bytes to the inner stream.
		/// </summary>
		public void Tick()
		{
			Drain(Math.Min(chunkSize, count));
		}

		private void Drain(int length)
		{
			if (length <= 0)
			{
				return;
			}
			inner.Write(buffer, start, length);
			start += length;
			count -= length;
			if (count == 0)
			{
				start = 0;
			}
		}

		public override void Write(byte[] data, int offset, int length)
		{
			if (count + length > buffer.Length)
			{
				Drain(count);
			}
			if (length > buffer.Length)
			{
				inner.Write(data, offset, length);
				return;
			}
			if (start + count + length > buffer.Length)
			{
				Buffer.BlockCopy(buffer, start, buffer, 0, count);
				start = 0;
			}
			Buffer.BlockCopy(data, offset, buffer, start + count, length);
			count += length;
		}

		public override void Flush()
		{
			Drain(count);
			inner.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Flush();
				inner.Dispose();
			}
			base.Dispose(disposing);
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override int Read(byte[] data, int offset, int length)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}
