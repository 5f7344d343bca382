// Stands in for the rooms client library's pool of send buffers: rented buffers are handed back
// after the event is sent and reused for later events of the same or a smaller size.
using System.Collections.Generic;

namespace Core
{
	public class BufferPool
	{
		private readonly int maxPooled;
		private readonly int maxBufferSize;
		private readonly List<byte[]> free = new List<byte[]>();

		public BufferPool(int maxPooled, int maxBufferSize)
		{
			this.maxPooled = maxPooled;
			this.maxBufferSize = maxBufferSize;
		}

		public byte[] Rent(int size)
		{
			lock (this.free)
			{
				for (int i = 0; i < this.free.Count; i++)
				{
					if (this.free[i].Length >= size)
					{
						byte[] buffer = this.free[i];
						this.free.RemoveAt(i);
						return buffer;
					}
				}
			}

			return new byte[size];
		}

		public void Return(byte[] buffer)
		{
			lock (this.free)
			{
				if (buffer.Length <= this.maxBufferSize && this.free.Count < this.maxPooled)
				{
					this.free.Add(buffer);
				}
			}
		}
	}
}
