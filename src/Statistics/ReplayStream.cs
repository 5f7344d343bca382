/*
 * Keeps a replay recording in one byte buffer laid out as a 4-byte part count followed by parts,
 * each a 4-byte little-endian length and its bytes. The last part is the open one; its length slot
 * is at partStart and is filled in only when the part is closed or saved. Writes append at
 * position, and when the buffer fills, the oldest closed parts are dropped and the rest shifted
 * down. Closed part lengths are queued oldest first, and the header count is kept as the queue
 * size plus one for the open part. SaveState and Replay finalize the open part's length and emit
 * the buffer, trimming old parts to fit.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

using Effects;
using Profiles;
using Protocols;
using Support;

namespace Statistics {
    internal class ReplayStream : Stream {
        private const int headerOffset = 0;
        private const int lengthSize = 4;
        private byte[] buffer;
        private int capacity;
        private int position;
        /// <summary>
        /// Offset of the open part's length slot; in the constructor's layout it sits right after
        /// the 4-byte header.
        /// </summary>
        private int partStart = 4;
        /// <summary>
        /// When set, writes only advance position, so bytes are counted without being stored.
        /// </summary>
        private bool dead = false;

        /// <summary>
        /// Lengths of the closed parts, oldest first, used to drop parts from the front.
        /// </summary>
        private Queue<int> queue = new Queue<int>();

        private ReplayStream() { }
        public static ReplayStream Create(byte[] data, int length, int ignore = 4) {
            ReplayStream stream = new ReplayStream();

            byte[] ndata = data;
            // Array.Resize copies into a new array 1 MiB larger, leaving the caller's array
            // unchanged and giving room for the inserted state.
            Array.Resize(ref ndata, ndata.Length + 1024 * 1024); //Default allocation Unit
            stream.buffer = ndata;

            // The first length bytes are taken as existing replay data and ignore as the open
            // part's length slot; the queue starts empty, so no older parts can be dropped.
            stream.position = length;
            stream.capacity = stream.buffer.Length;
            stream.partStart = ignore;

            return stream;
        }

        public static void Save(string file, int length, int ignore = 4) {
            LoadOptions powerups = null;
            // Only the first listed save is used; its LoadOptions become the state embedded by the
            // first pass.
            foreach (Quad<LoadOptions, bool, string, int> entry in SaveFileSystem.ListSaves())
            {
                powerups = entry.First;
                break;
            }

            byte[] raw = File.ReadAllBytes(file);

            var stream = Create(raw, length, ignore);
            // Taken before SaveState nulls the stream's buffer; InsertSpace works in place, so
            // this array holds the result.
            byte[] newData = stream.buffer;
            stream.SaveState(powerups);
            long newLength = stream.Position;

            string out_file = SaveFileSystem.NewReplayPath();
            try {
                GameApp.FileStorage.WriteBytes (out_file, newData, 0, (int)newLength);

                // The first output is played back in memory to its end to obtain the level state
                // it produces.
                ReplayScreen replay = new ReplayScreen (new MemoryStream (newData), 1.0f, null, null);
                replay.Initialize ();
                replay.RunUntil (() => replay.GetReplay ().finished, new GameTime (new TimeSpan (), new TimeSpan ()));

                powerups = new LoadOptions (replay.GetWorld ().FindEntity<LevelBase> ());

                // Rebuilds from the untouched raw bytes and overwrites the same file, this time
                // embedding that final state.
                var stream2 = Create (raw, length, ignore);
                newData = stream2.buffer;
                stream2.SaveState (powerups);
                newLength = stream2.Position;

                GameApp.FileStorage.WriteBytes (out_file, newData, 0, (int)newLength);
            } catch (Exception) {
                throw;
            }
        }

        public override bool CanRead
        {
            get
            {
                return true;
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
                // Reports buffer capacity, not the amount written; Position is the write cursor.
                return capacity;
            }
        }

        public override long Position
        {
            get
            {
                return position;
            }

            set
            {
                throw new NotSupportedException();
            }
        }
        public ReplayStream(byte[] data) {
            buffer = data;
            capacity = data.Length;
            // Writes a count of 1 and a zero length slot, leaving position at 8 with partStart at
            // 4 from its initializer.
            WriteInt32(1, ref position);
            WriteInt32(0, ref position);
        }

        /// <summary>
        /// Rebuilds the buffer from a serialized part list read from r, then opens a fresh empty
        /// part after those parts.
        /// </summary>
        public void ReadParts(BinaryReader r) {
            position = 0;
            int count = r.ReadInt32 ();

            // for marker
            WriteInt32 (count + 1, ref position);

            for (int l = 0; l < count; l++) {
                int length = r.ReadInt32 ();
                queue.Enqueue (length);
                WriteInt32 (length, ref position);

                int num2 = 0;
                // Stream.Read may return fewer bytes than asked, so this loops; a zero read means
                // the source ended early.
                while (num2 < length) {
                    int read = r.BaseStream.Read (buffer, position + num2, length - num2);
                    if (read == 0)
                        throw new EndOfStreamException ();
                    num2 += read;
                }
                position += num2;
            }

            this.partStart = position;
            WriteInt32 (0, ref position);//Clear remnant
        }

        /// <summary>
        /// Little-endian: 0x12345678 is stored as 78 56 34 12, and ret advances by 4.
        /// </summary>
        private void WriteInt32(int obj, ref int ret) {
            buffer[ret++] = (byte)(obj & 0xFF);
            buffer[ret++] = (byte)((obj >> 8) & 0xFF);
            buffer[ret++] = (byte)((obj >> 16) & 0xFF);
            buffer[ret++] = (byte)((obj >> 24) & 0xFF);
        }
        /// <summary>
        /// Takes the offset by value, so the caller's variable does not move.
        /// </summary>
        private void WriteInt32(int obj, int ret) {
            WriteInt32(obj, ref ret);
        }

        public override void Flush() { }

        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Drops the oldest closed part by shifting everything after it down over it, and returns
        /// false when there is none. Example: with parts of 100 and 50 and position 200, first is
        /// 104, 92 bytes move from 108 to 4, position becomes 96, partStart falls from 162 to 58,
        /// and the header becomes 2.
        /// </summary>
        private bool MakeFreeSpace() {
            if (queue.Count == 0)
                return false;

            int first = queue.Dequeue() + 4;

            if (first == 0)
                return MakeFreeSpace();

            partStart -= first;

            int copy = this.position - 4 - first;

            // Update the part count header.
            WriteInt32(queue.Count + 1, 0);

            position -= first;
            Array.Copy(buffer, 4 + first, buffer, 4, copy);

            return true;
        }

        public override void WriteByte(byte value) {
            if (dead) {
                position++;
                return;
            }

            // With no part left to drop, the byte is discarded.
            if (position == capacity) {
                if (!MakeFreeSpace())
                    return;
            }

            buffer[position++] = value;
        }

        public override void Write(byte[] buffer, int offset, int count) {
            if (dead) {
                position += count;
                return;
            }

            // Evicts as many old parts as needed; if the data still cannot fit, the cursor is set
            // to capacity and the bytes are dropped.
            while (position + count > capacity) {
                if (!MakeFreeSpace()) {
                    position = capacity;
                    return;
                }
            }

            Array.Copy (buffer, offset, this.buffer, position, count);
            position += count;
        }

        /// <summary>
        /// True when the space from the open part's start exceeds a quarter of capacity and the
        /// open part fills more than half of it; with capacity 1000 and partStart 600, that happens
        /// once position passes 800.
        /// </summary>
        public bool ShouldCompact() {
            int lennalen = this.capacity - this.partStart;
            return lennalen > (this.capacity / 4) && this.position - this.partStart > lennalen / 2;
        }

        /// <summary>
        /// Closes the open part: its length goes into its slot and the queue, the header is
        /// updated, and a new zero length slot opens at position.
        /// </summary>
        public void EndPart() {
            int length = this.position - this.partStart - 4;
            queue.Enqueue(length);

            WriteInt32(length, partStart);
            WriteInt32(queue.Count + 1, 0);
            this.partStart = position;
            WriteInt32(0, ref position);
        }

        /// <summary>
        /// Writes the serialized state in front of the replay bytes and consumes the stream; buffer
        /// is null afterwards, so the stream cannot be written again.
        /// </summary>
        public void SaveState(LoadOptions powerups) {
            // Finalizes the open part's length; unlike EndPart, this does not queue it.
            int length = this.position - this.partStart - 4;
            WriteInt32(length, partStart);

            // This is only the initial capacity; the MemoryStream still grows if the fields need
            // more.
            int size = 1024;
            if (powerups.Screenshot != null)
            {
                size += powerups.Screenshot.Length;
            }

            MemoryStream ms = new MemoryStream(size);
            BinaryWriter writer = new BinaryWriter(ms);
            powerups.WriteFields(writer);
            writer.Flush();
            long ln = ms.Position;
            this.InsertSpace((int)ln);
            // GetBuffer exposes the whole backing array, so only the ln bytes written are copied.
            Array.Copy(ms.GetBuffer(), buffer, ln);
            writer.Dispose();
            buffer = null;
        }

        /// <summary>
        /// Shifts the replay up by space bytes to free a prefix, dropping the oldest parts, or
        /// truncating the open part, when the result would overflow. Example: with buffer 1000,
        /// space 100, position 950 and parts of 300 and 200, dropping the first leaves 642 bytes,
        /// which fit in 896. Header 2 then goes at 100, the rest at 104, and position ends at 746.
        /// </summary>
        private void InsertSpace(int space) {
            int copy = this.buffer.Length - space;
            int first = this.position;
            this.position += space;

            // Array.Copy copies overlapping ranges as if through a temporary buffer, so shifting
            // up within one array preserves the data.
            if (first <= copy) {
                Array.Copy(this.buffer, 0, this.buffer, space, first);
                return;
            }
            // num counts bytes from the buffer start through the parts dropped so far, beginning
            // after the 4-byte header.
            int num = 4;
            int num2 = 0;
            foreach (int current in this.queue) {
                num += current + 4;
                num2++;

                if (first - num < copy) {
                    break;
                }
            }
            // The remainder fits with room for a new 4-byte count header in front of it.
            if (first - num <= copy - 4) {
                int second = space;
                WriteInt32(this.queue.Count - num2 + 1, ref second);
                Array.Copy (this.buffer, num, this.buffer, second, first - num);
                this.position = second + first - num;
                return;
            }
            else {
                // Even with every closed part dropped the remainder does not fit, so a single part
                // holding the first copy - 8 bytes of the open part's data is written, filling the
                // buffer exactly.
                int second2 = space;
                WriteInt32(1, ref second2);
                WriteInt32(copy - 8, ref second2);
                Array.Copy (this.buffer, this.partStart + 4, this.buffer, second2, copy - 8);
                this.position = this.buffer.Length;
            }
        }

        /// <summary>
        /// Writes the recording to writer within rl bytes and returns the count written: everything
        /// if it fits, else only the newest parts, else a truncated open part.
        /// </summary>
        public int Replay(BinaryWriter writer, int rl) {
            int length = this.position - this.partStart - 4;
            WriteInt32(length, this.partStart);

            // Everything fits under rl, so the buffer is written as is.
            if (this.position < rl) {
                Log.Write("Writing " + (this.queue.Count + 1) + " of " + (this.queue.Count + 1) + " parts with <= " + this.position + " bytes memory", Log.LogLevel.Info);

                writer.Write(buffer, 0, this.position);

                return this.position;
            }

            int num = 4;
            int num2 = 0;
            foreach (int current in this.queue) {
                num += current + 4;
                num2++;

                if (position - num < rl) {
                    break;
                }
            }

            // The kept parts must leave 4 bytes for a fresh count; BinaryWriter writes that int
            // little-endian, matching WriteInt32.
            if (this.position - num <= rl - 4) {
                Log.Write("SKipping " + num2 + " of " + (this.queue.Count + 1) + " parts with <= " + num + " bytes memory  and " + (this.position - num) + " written memory", Log.LogLevel.Info);

                // queue size for skipping
                writer.Write(this.queue.Count - num2 + 1);

                writer.Write(buffer, num, this.position - num);
                return 4 + this.position - num;
            }
            else
            {
                Log.Write("Skipping all replay parts but append last partly", Log.LogLevel.Info);

                // Fallback: one part holding the first rl - 8 bytes of the open part, so header,
                // length and data total exactly rl.
                writer.Write(1);
                writer.Write(rl - 8);

                writer.Write(buffer, this.partStart + 4, rl - 8);
                return rl;
            }
        }
    }
}
