/*
 * Keeps short keyframe histories for values of type T0 and samples them at any time. SampleBuffer
 * hands out integer ids backed by chunked arrays of TimelineSlot structs. Timeline2 holds one such
 * buffer per T0 in static fields, so its instances share all slots and act only as front ends
 * addressed by id. CreateTimeline registers the getter and blender delegates, allocates and
 * initializes a slot and returns a Sender. Values are then recorded through Insert and read back
 * through InterpolateValue, and Flush gives back the delegates, handles and id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Profiles
{
	/// <summary>
	/// An id splits into a chunk number (id &gt;&gt; 10) and a position in that chunk's
	/// 1024-element array (id &amp; Mask), so id 2050 lives in chunk 2. Each chunk counts its live
	/// ids, and its array is dropped once that count falls to zero.
	/// </summary>
	internal class SampleBuffer<T0> : Callbacks.Limits where T0 : struct
	{
		public SampleBuffer()
		{
			this.freeIds = new Contracts.PriorityQueue<int>();
			this.slotArrays = new List<T0[]>(256);
			this.slotRefCounts = new List<int>();
		}

		/// <summary>
		/// Freed ids are reused first, otherwise nextId is taken. When nextId &amp; Mask is 0, as
		/// for nextId 0, a new chunk entry with count 1 is appended instead of raising an existing
		/// count. The array is created on demand, which also rebuilds one dropped by Release. The
		/// element is reset to default, so a TimelineSlot starts with head and count at zero.
		/// </summary>
		public Callbacks.IndexId Allocate()
		{
			int num = 0;
			if (this.freeIds.GetCount() > 0)
			{
				num = this.freeIds.Dequeue();
				List<int> list = this.slotRefCounts;
				int num2 = num >> 10;
				int value = list[num2];
				list[num2] = value + 1;
			}
			else if ((this.nextId & Mask) > 0)
			{
				SampleBuffer<T0> obj = this;
				int num2 = this.nextId;
				obj.nextId = num2 + 1;
				num = num2;
				List<int> list = this.slotRefCounts;
				int num3 = num >> 10;
				int value = list[num3];
				list[num3] = value + 1;
			}
			else
			{
				this.slotArrays.Add(default(T0[]));
				this.slotRefCounts.Add(1);
				SampleBuffer<T0> obj = this;
				int num2 = this.nextId;
				obj.nextId = num2 + 1;
				num = num2;
			}
			if (this.slotArrays[num >> 10] == null)
			{
				this.slotArrays[num >> 10] = new T0[1024];
			}
			this.slotArrays[num >> 10][num & Mask] = default(T0);
			// nextId minus the queued free ids is the number of live ids, and peakUsage keeps the
			// highest value seen.
			this.peakUsage = Math.Max(this.peakUsage, this.nextId - this.freeIds.GetCount());
			return new Callbacks.IndexId(num);
		}

		/// <summary>
		/// Clears the element, lowers the chunk's count and queues the id. The chunk array is set
		/// to null once none of its ids are live.
		/// </summary>
		public void Release(Callbacks.IndexId q)
		{
			this.slotArrays[(int)q >> 10][(int)q & Mask] = default(T0);
			List<int> list = this.slotRefCounts;
			int num = (int)q;
			int num2 = num >> 10;
			int value = list[num2];
			list[num2] = value - 1;
			if (this.slotRefCounts[(int)q >> 10] == 0)
			{
				this.slotArrays[(int)q >> 10] = null;
			}
			this.freeIds.Enqueue((int)q);
		}

		/// <summary>
		/// The returned array is null when the id's chunk has been dropped.
		/// </summary>
		public T0[] GetSlots(Callbacks.IndexId q, out int index)
		{
			T0[] array = this.slotArrays[(int)q >> 10];
			index = (q.Value & Mask);
			return array;
		}

		private Contracts.PriorityQueue<int> freeIds;

		public List<T0[]> slotArrays;

		public List<int> slotRefCounts;

		private int nextId;

		public int peakUsage;
	}

	/// <summary>
	/// Each member looks up the TimelineSlot for an id in the shared static buffer and forwards to
	/// it.
	/// </summary>
	public class Timeline2<T0> : Callbacks.ISerializer
	{
		public void Read(Callbacks.IndexId id, BinaryReader reader, double time, bool skipStore)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].ReadValue(reader, time, skipStore);
		}

		public void Update(Callbacks.IndexId id, Scripting.Context context, double time)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].Set(context, time);
		}

		public void Write(Callbacks.IndexId id, Scripting.Context context, BinaryWriter writer)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].WriteCurrent(context, writer);
		}

		public void WriteScaled(Callbacks.IndexId id, Scripting.Context context, BinaryWriter writer, double time)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].WriteAtTime(context, writer, time);
		}

		public void Append(Callbacks.IndexId id, int count, System.Text.StringBuilder stringBuilder)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].AppendKeys(count, stringBuilder);
		}

		public void DumpToLog(Callbacks.IndexId id, int count = 3)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			this.Append(id, count, stringBuilder);
			Protocols.Log.Write(stringBuilder.ToString(), Protocols.Log.LogLevel.Info);
		}

		/// <summary>
		/// Blends the value at time into the context before notifying the bound records. The result
		/// comes from DefaultUpdater.
		/// </summary>
		public bool TryUpdate(Callbacks.IndexId id, Scripting.Context context, double time)
		{
			int index;
			return Timeline2<T0>.slots.GetSlots(id, out index)[index].UpdateAndRelease(id, context, time);
		}

		/// <summary>
		/// Tests the array for null before notifying, because the id's chunk may already have been
		/// dropped.
		/// </summary>
		public void Initialize(Callbacks.IndexId id)
		{
			int index;
			Timeline2<T0>.TimelineSlot[] array = Timeline2<T0>.slots.GetSlots(id, out index);
			if (array != null)
			{
				array[index].Destroy(id);
			}
		}

		public void Shutdown(Callbacks.IndexId id)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].ClearKeys();
		}

		public byte ReadByte(Callbacks.IndexId id)
		{
			int index;
			return Timeline2<T0>.slots.GetSlots(id, out index)[index].GetFlagsValue();
		}

		public void Bind(Callbacks.IndexId id, byte flags)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].SetFlagsValue(flags);
		}

		public double ReadDouble(Callbacks.IndexId id)
		{
			int index;
			return Timeline2<T0>.slots.GetSlots(id, out index)[index].FirstTime();
		}

		public void Bind(Callbacks.IndexId id, Statistics.SyncRecord record)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].SetPrimaryObject(record);
		}

		public void Unbind(Callbacks.IndexId id, Statistics.SyncRecord record)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].SetSecondaryObject(record);
		}

		public Statistics.SyncRecord Bind(Callbacks.IndexId id, bool primary)
		{
			int index;
			if (primary)
			{
				return Timeline2<T0>.slots.GetSlots(id, out index)[index].GetPrimary();
			}
			return Timeline2<T0>.slots.GetSlots(id, out index)[index].GetSecondary();
		}

		public Callbacks.Priority GetPriorityOf(Callbacks.IndexId id)
		{
			int index;
			return Timeline2<T0>.slots.GetSlots(id, out index)[index].Context();
		}

		/// <summary>
		/// Sends the same notifications as Initialize, but with the third argument true.
		/// </summary>
		public void Reset(Callbacks.IndexId id)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].ReleaseHandles(id);
		}

		public virtual bool IsDirty(Callbacks.IndexId id)
		{
			return true;
		}

		public object Evaluate(Callbacks.IndexId id, double time, out bool extrapolated)
		{
			int index;
			return Timeline2<T0>.slots.GetSlots(id, out index)[index].Interpolate(time, out extrapolated);
		}

		/// <summary>
		/// The delegate tables return an existing index when the same delegate, or another delegate
		/// of the same static method, is already registered. The Sender pairs this type's
		/// registered sender id with the new slot id.
		/// </summary>
		public static Sender CreateTimeline(Callbacks.Priority priority, Callbacks.ValueFactory<T0> getter, Callbacks.ItemHandler<T0> blender)
		{
			int getterId = Timeline2<T0>.getterTable.Add(getter);
			int blenderId = Timeline2<T0>.blenderTable.Add(blender);
			Callbacks.IndexId id = Timeline2<T0>.slots.Allocate();
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].Initialize(priority, getterId, blenderId);
			return new Sender(Timeline2<T0>.senderId, id);
		}

		/// <summary>
		/// The slot's references are released before the id goes back, because Release clears the
		/// element that holds them.
		/// </summary>
		public void Flush(Callbacks.IndexId id)
		{
			int index;
			Timeline2<T0>.slots.GetSlots(id, out index)[index].ReleaseSlots();
			Timeline2<T0>.slots.Release(id);
		}

		public void Release()
		{
			Console.WriteLine(string.Format("{0}:{1}", Callbacks.TypeNames.GetDisplayName(Timeline2<T0>.slots.GetType()), Timeline2<T0>.slots.peakUsage));
		}

		Statistics.SyncRecord Callbacks.ISerializer.Resolve(Callbacks.IndexId id, bool primary)
		{
			return this.Bind(id, primary);
		}

		void Callbacks.ISerializer.SetFlags(Callbacks.IndexId id, byte flags)
		{
			this.Bind(id, flags);
		}

		private static Callbacks.DelegateTable<Callbacks.ValueFactory<T0>> getterTable = new Callbacks.DelegateTable<Callbacks.ValueFactory<T0>>();

		private static Callbacks.DelegateTable<Callbacks.ItemHandler<T0>> blenderTable = new Callbacks.DelegateTable<Callbacks.ItemHandler<T0>>();

		private static Callbacks.HandleTable handles = new Callbacks.HandleTable();

		/// <summary>
		/// Must stay at 3 or below. Keyframes holds exactly three keys, ignores writes past index 2
		/// and returns default for them.
		/// </summary>
		private static short capacity = 3;

		/// <summary>
		/// Registered once per T0 during static initialization, and every Sender built here carries
		/// it.
		/// </summary>
		private static int senderId = Sender.Register(new Timeline2<T0>());

		private static SampleBuffer<Timeline2<T0>.TimelineSlot> slots = new SampleBuffer<Timeline2<T0>.TimelineSlot>();

		/// <summary>
		/// Fixed storage for three keys, so the slot stays a plain struct. Indices 0 to 2 map to
		/// the three fields.
		/// </summary>
		[DefaultMember("Item")]
		private struct Keyframes
		{
			[SpecialName]
			public Callbacks.TimedValue<T0> Get(int index)
			{
				int num = index;
				if (num == 0)
				{
					return this.first;
				}
				if (num == 1)
				{
					return this.second;
				}
				if (num != 2)
				{
					return default(Callbacks.TimedValue<T0>);
				}
				return this.third;
			}

			[SpecialName]
			public void Set(int index, Callbacks.TimedValue<T0> sample)
			{
				int num = index;
				if (num != 0)
				{
					if (num != 1)
					{
						if (num == 2)
						{
							this.third = sample;
							return;
						}
					}
					else
					{
						this.second = sample;
					}
				}
				else
				{
					this.first = sample;
				}
			}

			private Callbacks.TimedValue<T0> first;

			private Callbacks.TimedValue<T0> second;

			private Callbacks.TimedValue<T0> third;
		}

		/// <summary>
		/// Keys form a ring buffer starting at physical index head, ordered newest first. Logical
		/// index 0 holds the latest time and count - 1 the oldest. The two handles point into the
		/// shared HandleTable, and 0 means no record is bound.
		/// </summary>
		private struct TimelineSlot
		{
			/// <summary>
			/// Registers the serializers while Timeline&lt;T0&gt;.ValueReader is still null, so the
			/// read and write delegates exist before use. head and count start at zero because
			/// Allocate clears the element before this runs.
			/// </summary>
			public void Initialize(Callbacks.Priority priority, int getterId, int blenderId)
			{
				this.SetContext(priority);
				if (Timeline<T0>.ValueReader == null)
				{
					Statistics.NetSerializers.RegisterSerializers();
				}
				this.blenderId = blenderId;
				this.getterId = getterId;
				for (int i = 0; i < (int)Timeline2<T0>.capacity; i++)
				{
					Callbacks.TimedValue<T0> value = default(Callbacks.TimedValue<T0>);
					this.keys.Set(i, value);
					value.Time = 0.0;
					value.Payload = Timeline<T0>.DefaultValueFactory.Invoke();
				}
			}

			[SpecialName]
			public Callbacks.ItemHandler<T0> GetBlender()
			{
				return Timeline2<T0>.blenderTable.Get(this.blenderId);
			}

			[SpecialName]
			public Callbacks.ValueFactory<T0> GetGetter()
			{
				return Timeline2<T0>.getterTable.Get(this.getterId);
			}

			[SpecialName]
			[App.Contracts.SecondMarker]
			public Callbacks.Priority Context()
			{
				return this.context;
			}

			[SpecialName]
			public void SetContext(Callbacks.Priority priority)
			{
				this.context = priority;
			}

			[SpecialName]
			[App.Contracts.SecondMarker]
			public byte GetFlagsValue()
			{
				return this.flags;
			}

			[SpecialName]
			public void SetFlagsValue(byte flags)
			{
				this.flags = flags;
			}

			[SpecialName]
			public Statistics.SyncRecord GetPrimary()
			{
				return Timeline2<T0>.handles.Resolve(this.primaryHandle);
			}

			[SpecialName]
			public Statistics.SyncRecord GetSecondary()
			{
				return Timeline2<T0>.handles.Resolve(this.secondaryHandle);
			}

			/// <summary>
			/// Maps a logical offset to a physical key index and wraps negative offsets. With head
			/// 0 and offset -1, -1 % 3 is -1, so 2 is returned.
			/// </summary>
			private int WrapIndex(int offset)
			{
				int num = (int)(this.head + offset) % Timeline2<T0>.capacity;
				if (num >= 0)
				{
					return num;
				}
				return num + (int)Timeline2<T0>.capacity;
			}

			/// <summary>
			/// The old handle is released before the new one is taken. Passing null just clears the
			/// binding, since Acquire returns 0 for it.
			/// </summary>
			public void SetPrimaryObject(Statistics.SyncRecord record)
			{
				Timeline2<T0>.handles.ReleaseHandle(this.primaryHandle);
				this.primaryHandle = Timeline2<T0>.handles.Acquire(record);
			}

			public void SetSecondaryObject(Statistics.SyncRecord record)
			{
				Timeline2<T0>.handles.ReleaseHandle(this.secondaryHandle);
				this.secondaryHandle = Timeline2<T0>.handles.Acquire(record);
			}

			public bool HasValueAtOrBefore(double time)
			{
				return this.count > 0 && this.keys.Get(this.WrapIndex((int)(this.count - 1))).Time <= time;
			}

			/// <summary>
			/// Scans from the oldest key toward the newest, so it returns the earliest key whose
			/// Time is at or after time.
			/// </summary>
			public Callbacks.TimedValue<T0> FindLastAtOrAfter(double time)
			{
				for (int i = (int)(this.count - 1); i >= 0; i--)
				{
					if (this.keys.Get(this.WrapIndex(i)).Time >= time)
					{
						return this.keys.Get(this.WrapIndex(i));
					}
				}
				return Callbacks.TimedValue<T0>.Empty;
			}

			/// <summary>
			/// Scans from the newest key, so it returns the latest key strictly before time.
			/// </summary>
			public Callbacks.TimedValue<T0> FindFirstBefore(double time)
			{
				for (int i = 0; i < (int)this.count; i++)
				{
					if (this.keys.Get(this.WrapIndex(i)).Time < time)
					{
						return this.keys.Get(this.WrapIndex(i));
					}
				}
				return Callbacks.TimedValue<T0>.Empty;
			}

			public object Interpolate(double time, out bool extrapolated)
			{
				return this.InterpolateValue(time, out extrapolated);
			}

			/// <summary>
			/// A negative Time marks a search that found nothing. Take keys at 5, 3 and 1. Time 4
			/// interpolates between 3 and 5. Time 6 has no key at or after it, so it is
			/// extrapolated from the two newest keys, 5 and 3. Time 0.5 has no key before it, so
			/// the payload at 1 is returned unchanged. With no keys, the default value is returned.
			/// </summary>
			public T0 InterpolateValue(double time, out bool extrapolated)
			{
				Callbacks.TimedValue<T0> iD = this.FindLastAtOrAfter(time);
				Callbacks.TimedValue<T0> iD2 = this.FindFirstBefore(time);
				if (iD.Time < 0.0 && iD2.Time < 0.0)
				{
					extrapolated = false;
					return Timeline<T0>.DefaultValueFactory.Invoke();
				}
				if (iD.Time < 0.0)
				{
					if (this.count > 1)
					{
						return Timeline<T0>.DefaultExtrapolator.Invoke(this.keys.Get(this.WrapIndex(0)), this.keys.Get(this.WrapIndex(1)), time, out extrapolated);
					}
					if (this.count == 1)
					{
						return Timeline<T0>.DefaultExtrapolator.Invoke(this.keys.Get(this.WrapIndex(0)), Callbacks.TimedValue<T0>.Empty, time, out extrapolated);
					}
					extrapolated = false;
					return Timeline<T0>.DefaultValueFactory.Invoke();
				}
				else
				{
					if (iD2.Time < 0.0)
					{
						extrapolated = false;
						return iD.Payload;
					}
					return Timeline<T0>.DefaultInterpolator.Invoke(iD2, iD, time, out extrapolated);
				}
			}

			public string ToDebugString()
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				this.AppendKeys((int)this.count, stringBuilder);
				return stringBuilder.ToString();
			}

			/// <summary>
			/// The value is always read, so the reader advances even when skipStore discards it.
			/// </summary>
			public void ReadValue(BinaryReader reader, double time, bool skipStore)
			{
				T0 t = Timeline<T0>.ValueReader.Invoke(reader);
				if (!skipStore)
				{
					this.Insert(t, time);
				}
			}

			public T0 ReadAndStore(BinaryReader reader, double time, bool skipStore)
			{
				T0 t = Timeline<T0>.ValueReader.Invoke(reader);
				if (!skipStore)
				{
					this.Insert(t, time);
				}
				return t;
			}

			/// <summary>
			/// Writes the getter's current value without recording it, whereas WriteAtTime records
			/// it at time first.
			/// </summary>
			public void WriteCurrent(Scripting.Context context, BinaryWriter writer)
			{
				Timeline<T0>.ValueWriter.Invoke(this.GetGetter().Invoke(context), writer);
			}

			public void WriteAtTime(Scripting.Context context, BinaryWriter writer, double time)
			{
				T0 t = this.GetGetter().Invoke(context);
				this.Insert(t, time);
				Timeline<T0>.ValueWriter.Invoke(t, writer);
			}

			/// <summary>
			/// Only count is reset. The stored keys stay but can no longer be reached, and head
			/// keeps its position.
			/// </summary>
			public void ClearKeys()
			{
				this.count = 0;
			}

			/// <summary>
			/// Time of the newest key, or -1 when there are no keys.
			/// </summary>
			[SpecialName]
			public double FirstTime()
			{
				if (this.count != 0)
				{
					return this.keys.Get(this.WrapIndex(0)).Time;
				}
				return -1.0;
			}

			[SpecialName]
			public T0 FirstValue()
			{
				if (this.count != 0)
				{
					return this.keys.Get(this.WrapIndex(0)).Payload;
				}
				return Timeline<T0>.DefaultValueFactory.Invoke();
			}

			/// <summary>
			/// Prints at most count keys, newest first, one per line. Enumerable payloads are
			/// listed in brackets, with a comma after each element.
			/// </summary>
			public void AppendKeys(int index, System.Text.StringBuilder stringBuilder)
			{
				if (index > (int)this.count)
				{
					index = (int)this.count;
				}
				for (int i = 0; i < index; i++)
				{
					Callbacks.TimedValue<T0> iD = this.keys.Get(this.WrapIndex(i));
					stringBuilder.Append(i);
					stringBuilder.Append(": ");
					stringBuilder.Append(iD.Time);
					stringBuilder.Append("\t");
					IEnumerable enumerable = (object)iD.Payload as IEnumerable;
					if (enumerable != null)
					{
						stringBuilder.Append('[');
						foreach (object obj in enumerable)
						{
							stringBuilder.Append(obj.ToString());
							stringBuilder.Append(',');
						}
						stringBuilder.Append(']');
					}
					else
					{
						stringBuilder.Append((object)iD.Payload);
					}
					stringBuilder.Append("\n");
				}
			}

			public void Set(Scripting.Context context, double time)
			{
				this.Insert(this.GetGetter().Invoke(context), time);
			}

			/// <summary>
			/// Keeps the keys sorted newest first. The new key goes before the first key it is
			/// strictly newer than: the keys ahead of it shift back one place and head moves back,
			/// which in a full buffer overwrites the oldest key. For example, keys 5, 3, 1 with 4
			/// inserted become 5, 4, 3. A time no newer than any key is appended only while there
			/// is room, and is otherwise dropped.
			/// </summary>
			public void Insert(T0 value, double time)
			{
				for (int i = 0; i < (int)this.count; i++)
				{
					if (time > this.keys.Get(this.WrapIndex(i)).Time)
					{
						this.keys.Get(this.WrapIndex(-1));
						for (int j = 0; j < i; j++)
						{
							this.keys.Set(this.WrapIndex(j - 1), this.keys.Get(this.WrapIndex(j)));
						}
						this.keys.Set(this.WrapIndex(i - 1), new Callbacks.TimedValue<T0>(time, value));
						this.head -= 1;
						if (this.head < 0)
						{
							this.head += Timeline2<T0>.capacity;
						}
						if (this.count < Timeline2<T0>.capacity)
						{
							this.count += 1;
						}
						return;
					}
				}
				if (this.count < Timeline2<T0>.capacity)
				{
					int i = (int)this.count;
					this.keys.Set(this.WrapIndex(i), new Callbacks.TimedValue<T0>(time, value));
					this.count += 1;
				}
			}

			/// <summary>
			/// The blend runs before CheckUpdate and the notifications, so the records are notified
			/// after the context already holds the new value.
			/// </summary>
			public bool UpdateAndRelease(Callbacks.IndexId id, Scripting.Context context, double time)
			{
				bool extrapolated;
				this.GetBlender().Invoke(context, this.InterpolateValue(time, out extrapolated));
				bool result = this.CheckUpdate(time);
				this.Destroy(id);
				return result;
			}

			/// <summary>
			/// With fewer than two keys, the newest key is paired with Empty.
			/// </summary>
			private bool CheckUpdate(double time)
			{
				if (this.count > 1)
				{
					return Timeline<T0>.DefaultUpdater.Invoke(this.keys.Get(this.WrapIndex(0)), this.keys.Get(this.WrapIndex(1)), time);
				}
				return Timeline<T0>.DefaultUpdater.Invoke(this.keys.Get(this.WrapIndex(0)), Callbacks.TimedValue<T0>.Empty, time);
			}

			public void Destroy(Callbacks.IndexId id)
			{
				Sender sender = new Sender(Timeline2<T0>.senderId, id);
				if (this.GetSecondary() != null)
				{
					this.GetSecondary().Notify(sender, false, false);
				}
				if (this.GetPrimary() != null)
				{
					this.GetPrimary().Notify(sender, false, false);
				}
			}

			public void ReleaseHandles(Callbacks.IndexId id)
			{
				Sender sender = new Sender(Timeline2<T0>.senderId, id);
				if (this.GetSecondary() != null)
				{
					this.GetSecondary().Notify(sender, false, true);
				}
				if (this.GetPrimary() != null)
				{
					this.GetPrimary().Notify(sender, false, true);
				}
			}

			/// <summary>
			/// A delegate entry marked shared stays registered, and each handle release drops one
			/// reference.
			/// </summary>
			public void ReleaseSlots()
			{
				Timeline2<T0>.getterTable.Remove(this.getterId);
				Timeline2<T0>.blenderTable.Remove(this.blenderId);
				Timeline2<T0>.handles.ReleaseHandle(this.primaryHandle);
				Timeline2<T0>.handles.ReleaseHandle(this.secondaryHandle);
			}

			private int getterId;

			private int blenderId;

			public Timeline2<T0>.Keyframes keys;

			private Callbacks.Priority context;

			/// <summary>
			/// Physical index of logical key 0.
			/// </summary>
			public short head;

			public short count;

			private byte flags;

			private int primaryHandle;

			private int secondaryHandle;
		}
	}
}
