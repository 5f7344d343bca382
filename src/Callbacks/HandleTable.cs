/*
 * Hands out reference-counted integer handles for records so that structs can refer to them by
 * int. All state is static, so every HandleTable instance shares one set of slots. A handle is the
 * slot index plus one, which leaves 0 to mean null, and each record stores its own slot.
 */
using System.Collections;
using System.Collections.Generic;

namespace Callbacks
{
	public class HandleTable
	{
		static HandleTable()
		{
			HandleTable.records = new List<Statistics.SyncRecord>(100);
			HandleTable.refCounts = new List<byte>(100);
			HandleTable.freeSlots = new Queue<int>(100);
		}

		public int Acquire(Statistics.SyncRecord record)
		{
			if (record == null)
			{
				return 0;
			}
			int slot = record.Slot;
			// A negative Slot means the record holds no handle yet. A freed slot is reused before
			// the lists grow. A record that already has a slot only has its count raised.
			if (slot < 0)
			{
				if (HandleTable.freeSlots.Count > 0)
				{
					slot = HandleTable.freeSlots.Dequeue();
					record.Slot = slot;
					HandleTable.records[slot] = record;
					HandleTable.refCounts[slot] = 1;
					return slot + 1;
				}
				slot = HandleTable.records.Count;
				record.Slot = slot;
				HandleTable.records.Add(record);
				HandleTable.refCounts.Add(1);
				return slot + 1;
			}
			else
			{
				List<byte> list = HandleTable.refCounts;
				int index = slot;
				byte value = list[index];
				list[index] = (byte)(value + 1);
				return slot + 1;
			}
		}

		public Statistics.SyncRecord Resolve(int handle)
		{
			if (handle == 0)
			{
				return null;
			}
			return HandleTable.records[handle - 1];
		}

		public void ReleaseHandle(int handle)
		{
			if (handle == 0)
			{
				return;
			}
			handle--;
			List<byte> list = HandleTable.refCounts;
			int index = handle;
			byte value = list[index];
			list[index] = --value;
			// When the count reaches zero, the slot is emptied and queued for reuse. The record's
			// Slot goes back to -1, so the next Acquire assigns it a new slot.
			if (value > 0)
			{
				return;
			}
			HandleTable.records[handle].Slot = -1;
			HandleTable.records[handle] = null;
			HandleTable.freeSlots.Enqueue(handle);
		}

		private static List<Statistics.SyncRecord> records;

		private static List<byte> refCounts;

		private static Queue<int> freeSlots;
	}
}
