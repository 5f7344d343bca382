/*
 * Exposes a 1 MiB byte buffer as a Stream and runs a ZStream codec over it, set up for reading or
 * writing by the Visibility mode. CompressChunk feeds caller bytes through the codec into Buffer,
 * sets Length to the output size and rewinds, after which Read and ReadByte hand out those bytes.
 * Write and WriteByte put raw bytes at position, and FlushOutput finishes the codec over
 * Buffer[0..position), placing its output right after that input and reporting where it starts and
 * how long it is. Seek, SetLength and setting Position are not supported.
 */
using System;
using System.IO;
using App.Contracts;
using Core;

namespace Scripting
{
    internal class BufferedCompressionStream : Stream
    {
        private const int BufferSize = 1048576;

        public byte[] Buffer = new byte[1048576];

        private int position;

        private int totalWritten;

        private Visibility mode;

        /// <summary>
        /// The constructor replaces this codec with one built for the requested mode.
        /// </summary>
        private ZStream codec = new ZStream(Visibility.Write);

        public BufferedCompressionStream(Visibility mode)
        {
            this.mode = mode;
            this.codec = new ZStream(mode);
            // Read mode initializes the codec with one argument; write mode also passes
            // InputKey.Default.
            if (mode == Visibility.Read)
            {
                this.codec.Initialize(false);
                return;
            }

            this.codec.Initialize(InputKey.Default, false);
        }

        public void CompressChunk(byte[] bytes, int size)
        {
            this.codec.BeginChunk();
            // Output always goes to Buffer from offset 0 with the full 1 MiB of room, so each
            // chunk overwrites what Buffer held.
            this.codec.OutputBuffer = this.Buffer;
            this.codec.OutputAvailable = BufferSize;
            this.codec.OutputOffset = 0;
            this.codec.InputBuffer = bytes;
            this.codec.InputAvailable = size;
            this.codec.InputOffset = 0;

            this.codec.Process(App.Contracts.TextureFormat.Partial);

            // Length becomes the codec's TotalOut, counted afresh from BeginChunk, so it is what
            // this chunk produced.
            this.totalWritten = (int)this.codec.TotalOut;
            this.position = 0;
        }

        public void ResetPosition()
        {
            // Rewinds for re-reading the current chunk or writing from the start; Length is kept.
            this.position = 0;
        }

        /// <summary>
        /// Input and output share Buffer: the codec reads position bytes from offset 0 and writes
        /// behind them. With 300 bytes written, output starts at 300 with up to 1048276 bytes of
        /// room.
        /// </summary>
        public void FlushOutput(out int begin, out int available)
        {
            this.codec.BeginChunk();
            this.codec.OutputBuffer = this.Buffer;
            this.codec.OutputAvailable = BufferSize - this.position;
            this.codec.InputBuffer = this.Buffer;
            this.codec.InputOffset = 0;
            this.codec.OutputOffset = this.position;
            this.codec.InputAvailable = this.position;
            this.codec.Finish(App.Contracts.TextureFormat.Full);

            // position itself is not advanced, so a later Write lands on the start of this output.
            begin = this.position;
            available = (int)this.codec.TotalOut;
        }

        public override bool CanRead
        {
            get
            {
                return this.mode == Visibility.Read;
            }
        }

        public override bool CanSeek
        {
            get
            {
                // Reports whether unread bytes remain, not seek support.
                return (long)this.position < this.Length;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return this.mode == Visibility.Write;
            }
        }

        public override long Length
        {
            get
            {
                return (long)this.totalWritten;
            }
        }

        public override long Position
        {
            get
            {
                return (long)this.position;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override void Flush()
        {
        }

        public override int ReadByte()
        {
            if (this.CanRead && (long)this.position < this.Length)
            {
                return (int)this.Buffer[this.position++];
            }
            return -1;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // count is clamped to the bytes left before Length; unlike ReadByte, this does not
            // check CanRead.
            count = Math.Min(count, (int)(this.Length - (long)this.position));
            if (count <= 0)
            {
                return 0;
            }
            Array.Copy(this.Buffer, this.position, buffer, offset, count);
            this.position += count;
            return count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void WriteByte(byte value)
        {
            // There are no bounds or mode checks; writing past the 1 MiB buffer throws.
            this.Buffer[this.position++] = value;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Array.Copy(buffer, offset, this.Buffer, this.position, count);
            this.position += count;
        }
    }
}
