using System;
using System.IO;
using System.IO.Compression;
using App.Contracts;

namespace Scripting
{
	/// <summary>
	/// A raw deflate codec that keeps its state across chunks, so one long stream can travel in
	/// pieces. The caller sets the input and output buffers, offsets and counts, then runs
	/// Finish (compress) or Process (decompress); the offsets and counts move on by what was used
	/// and produced. The work is handed to System.IO.Compression; a flush other than None ends
	/// each compressed piece on a byte boundary, so the other side can decode it at once.
	/// </summary>
	internal class ZStream
	{
		private readonly Visibility mode;

		private readonly MemoryStream pending = new MemoryStream();

		private readonly ChunkSource source = new ChunkSource();

		private Stream codec;

		public byte[] InputBuffer;

		public int InputOffset;

		public int InputAvailable;

		public byte[] OutputBuffer;

		public int OutputOffset;

		public int OutputAvailable;

		public long TotalIn;

		public long TotalOut;

		public ZStream(Visibility mode)
		{
			this.mode = mode;
		}

		/// <summary>
		/// Starts decompressing; with header set the data carries a zlib header.
		/// </summary>
		public void Initialize(bool header)
		{
			if (header)
			{
				codec = new ZLibStream(source, CompressionMode.Decompress, true);
			}
			else
			{
				codec = new DeflateStream(source, CompressionMode.Decompress, true);
			}
		}

		/// <summary>
		/// Starts compressing at the given level (0 stores, 1 to 5 fast, 6 to 8 normal, 9 best).
		/// </summary>
		public void Initialize(InputKey level, bool header)
		{
			CompressionLevel compression = CompressionLevel.SmallestSize;
			if ((int)level == 0)
			{
				compression = CompressionLevel.NoCompression;
			}
			else if ((int)level < 6)
			{
				compression = CompressionLevel.Fastest;
			}
			else if ((int)level < 9)
			{
				compression = CompressionLevel.Optimal;
			}
			if (header)
			{
				codec = new ZLibStream(pending, compression, true);
			}
			else
			{
				codec = new DeflateStream(pending, compression, true);
			}
		}

		/// <summary>
		/// Starts counting TotalIn and TotalOut afresh for the next piece.
		/// </summary>
		public void BeginChunk()
		{
			TotalIn = 0;
			TotalOut = 0;
		}

		/// <summary>
		/// Decompresses the input, as far as the output has room.
		/// </summary>
		public void Process(TextureFormat flush)
		{
			if (mode != Visibility.Read)
			{
				throw new InvalidOperationException("ZStream: Process needs a decompressing stream");
			}
			source.Set(InputBuffer, InputOffset, InputAvailable);
			int read;
			while (OutputAvailable > 0 && (read = codec.Read(OutputBuffer, OutputOffset, OutputAvailable)) > 0)
			{
				OutputOffset += read;
				OutputAvailable -= read;
				TotalOut += read;
			}
			TotalIn += InputAvailable - source.Left;
			InputOffset += InputAvailable - source.Left;
			InputAvailable = source.Left;
		}

		/// <summary>
		/// Compresses the input and hands out what is ready, as far as the output has room; the
		/// rest waits for the next call.
		/// </summary>
		public void Finish(TextureFormat flush)
		{
			if (mode != Visibility.Write)
			{
				throw new InvalidOperationException("ZStream: Finish needs a compressing stream");
			}
			codec.Write(InputBuffer, InputOffset, InputAvailable);
			if (flush == TextureFormat.Finish)
			{
				codec.Dispose();
			}
			else if (flush != TextureFormat.None)
			{
				codec.Flush();
			}
			TotalIn += InputAvailable;
			InputOffset += InputAvailable;
			InputAvailable = 0;
			int count = (int)Math.Min(pending.Length, OutputAvailable);
			pending.Position = 0;
			pending.Read(OutputBuffer, OutputOffset, count);
			byte[] rest = pending.ToArray();
			pending.SetLength(0);
			pending.Write(rest, count, rest.Length - count);
			OutputOffset += count;
			OutputAvailable -= count;
			TotalOut += count;
		}

		/// <summary>
		/// The compressed bytes of the current chunk, read by the decompressor.
		/// </summary>
		private sealed class ChunkSource : Stream
		{
			private byte[] buffer;

			private int offset;

			public int Left;

			public void Set(byte[] bytes, int start, int count)
			{
				buffer = bytes;
				offset = start;
				Left = count;
			}

			public override int Read(byte[] target, int start, int count)
			{
				count = Math.Min(count, Left);
				Array.Copy(buffer, offset, target, start, count);
				offset += count;
				Left -= count;
				return count;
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

			public override void Flush()
			{
			}

			public override long Seek(long position, SeekOrigin origin) => throw new NotSupportedException();

			public override void SetLength(long length) => throw new NotSupportedException();

			public override void Write(byte[] bytes, int start, int count) => throw new NotSupportedException();
		}
	}
}
