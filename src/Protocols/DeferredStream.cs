using System;
using System.IO;

namespace Protocols
{
	/// <summary>
	/// A stream whose content is fetched only when it is first used: the factory (a download, for
	/// example) runs once, on the first read or seek, and everything after goes to what it
	/// returned. The name only tells what the content is, for messages.
	/// </summary>
	public class DeferredStream : Stream
	{
		private readonly Func<Stream> open;

		private readonly string name;

		private Stream inner;

		public DeferredStream(Func<Stream> open, string name)
		{
			this.open = open;
			this.name = name;
		}

		private Stream Inner
		{
			get
			{
				if (inner == null)
				{
					inner = open() ?? throw new IOException("No content for " + name);
				}
				return inner;
			}
		}

		public override bool CanRead => Inner.CanRead;

		public override bool CanSeek => Inner.CanSeek;

		public override bool CanWrite => false;

		public override long Length => Inner.Length;

		public override long Position
		{
			get => Inner.Position;
			set => Inner.Position = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return Inner.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return Inner.Seek(offset, origin);
		}

		public override void Flush()
		{
			Inner.Flush();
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
				inner?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
