using System;
using System.IO;
using System.IO.Compression;

namespace Support
{
	/// <summary>
	/// Deflate over a whole stream, read from either side: in Compress mode reading gives the
	/// source's bytes compressed, in Decompress mode it gives compressed bytes restored. A read
	/// asking for more than the buffer holds is cut to the buffer.
	/// </summary>
	public class CipherStream : Stream
	{
		private readonly Stream source;

		private readonly CompressionMode mode;

		private Stream output;

		public CipherStream(Stream source, CompressionMode mode)
		{
			this.source = source;
			this.mode = mode;
		}

		public override bool CanRead => true;

		public override bool CanSeek => false;

		public override bool CanWrite => false;

		public override long Length => throw new NotSupportedException();

		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (output == null)
			{
				if (mode == CompressionMode.Compress)
				{
					MemoryStream compressed = new MemoryStream();
					using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress, true))
					{
						source.CopyTo(deflate);
					}
					compressed.Position = 0;
					output = compressed;
				}
				else
				{
					output = new DeflateStream(source, CompressionMode.Decompress);
				}
			}
			return output.Read(buffer, offset, Math.Min(count, buffer.Length - offset));
		}

		public override void Flush()
		{
			output?.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				output?.Dispose();
				source.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
