/*
 * A replicated key-value store in which each RenderFlags key, cast to int, maps to a byte array
 * tagged with a one-byte version that SetBytes advances on every direct write. The typed setters
 * turn strings, unmanaged values, entity ids and ISerializable objects into bytes, and all of them
 * go through SetBytes. The readers decode values back; GetString and GetSerializable keep decoded
 * results in cachedValues and reuse one only while its version still matches the raw entry. Only
 * the master store or the default environment writes directly, while any other store attaches a
 * PendingWrite child. The raw dictionary is replicated through valuesSender, which Initialize
 * creates.
 */
using Callbacks;
using Effects;
using Entities;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Layout
{
	public sealed class ValueStore : Context
	{
		/// <summary>
		/// Queues a write from a store without authority; it is synced as its own entity and
		/// applied to the screen once IsMaster holds.
		/// </summary>
		public class PendingWrite : Context, IScalable, IUpdatable
		{
			/// <summary>
			/// Holds the field accessors handed to the senders. The static delegates are built on
			/// first use in Initialize and then shared by every PendingWrite.
			/// </summary>
			[Serializable]
			private sealed class PendingWriteAccessors
			{
				internal int GetEntityId(Context entity)
				{
					// The key round-trips through uint so all 32 bits survive; a key of 0x80000000
					// becomes the int -2147483648 and converts back unchanged.
					return (int)(uint)((PendingWrite)entity).key;
				}

				internal void SetEntityId(Context entity, int value)
				{
					((PendingWrite)entity).key = (RenderFlags)(uint)value;
				}

				internal byte[] GetPayload(Context entity)
				{
					return ((PendingWrite)entity).payload;
				}

				internal void SetPayload(Context entity, byte[] value)
				{
					((PendingWrite)entity).payload = value;
				}

				public static ValueFactory<int> intGetter;

				public static ItemHandler<int> intSetter;

				public static readonly PendingWriteAccessors accessors = new PendingWriteAccessors();

				public static ValueFactory<byte[]> payloadGetter;

				public static ItemHandler<byte[]> payloadSetter;
			}

			private RenderFlags key;

			private byte[] payload;

			private Sender keySender;

			private Sender payloadSender;

			public int Scale()
			{
				return 0;
			}

			public PendingWrite(RenderFlags key, byte[] payload) : base(Switch.On)
			{
				this.key = key;
				this.payload = payload;
			}

			public override void Initialize()
			{
				base.Initialize();
				// Both fields replicate at low priority, unlike the store's own values.
				this.keySender = LqFactory.Create<int>(Priority.Low, PendingWriteAccessors.intGetter ?? (PendingWriteAccessors.intGetter = new ValueFactory<int>(PendingWriteAccessors.accessors.GetEntityId)), PendingWriteAccessors.intSetter ?? (PendingWriteAccessors.intSetter = new ItemHandler<int>(PendingWriteAccessors.accessors.SetEntityId)));
				this.payloadSender = LqFactory.Create<byte[]>(Priority.Low, PendingWriteAccessors.payloadGetter ?? (PendingWriteAccessors.payloadGetter = new ValueFactory<byte[]>(PendingWriteAccessors.accessors.GetPayload)), PendingWriteAccessors.payloadSetter ?? (PendingWriteAccessors.payloadSetter = new ItemHandler<byte[]>(PendingWriteAccessors.accessors.SetPayload)));
			}

			public override void Serialize(ref LqBuffer buffer)
			{
				buffer.Push((Sender)Slot);
				buffer.Push(this.keySender);
				buffer.Push(this.payloadSender);
			}

			public void Resize(UpdateContext context)
			{
				if (IsMaster)
				{
					context.Screen.SetBytes(this.key, this.payload);
				}
			}
		}

		[Serializable]
		private sealed class ValueStoreAccessors
		{
			internal Dictionary<int, Pair<byte, byte[]>> GetValues(Context entity)
			{
				return ((ValueStore)entity).rawValues;
			}

			internal void SetValues(Context entity, Dictionary<int, Pair<byte, byte[]>> values)
			{
				((ValueStore)entity).rawValues = values;
			}

			public static ValueFactory<Dictionary<int, Pair<byte, byte[]>>> getterCache;

			public static ItemHandler<Dictionary<int, Pair<byte, byte[]>>> setterCache;

			public static readonly ValueStoreAccessors accessors = new ValueStoreAccessors();
		}

		/// <summary>
		/// Decoded strings and objects, each tagged with the raw version it came from; an entry
		/// counts only while that version still matches.
		/// </summary>
		private Dictionary<RenderFlags, Pair<byte, object>> cachedValues = new Dictionary<RenderFlags, Pair<byte, object>>(DelegateEqualityComparer<RenderFlags>.Default());

		private Dictionary<int, Pair<byte, byte[]>> rawValues = new Dictionary<int, Pair<byte, byte[]>>();

		private Sender valuesSender;

		public ValueStore() : base(Switch.On)
		{
		}

		public void SetBytes(RenderFlags key, byte[] bytes)
		{
			// Any store that is neither the master nor the default environment queues the write as
			// a PendingWrite child instead.
			if (this.IsMaster || this == EntityUpdater.DefaultEnvironment)
			{
				Pair<byte, byte[]> entry;
				this.rawValues.TryGetValue((int)key, out entry);
				// The new version is one past the stored one, and readers only compare versions
				// for inequality, so a decode cached before this write stops matching.
				this.rawValues[(int)key] = PairFactory.Create(++entry.First, bytes);
				this.valuesSender.Remove(this);
				return;
			}
			this.AddChild(new ValueStore.PendingWrite(key, bytes));
		}

		public void SetString(RenderFlags key, string value)
		{
			this.SetBytes(key, Encoding.UTF8.GetBytes(value));
		}

		public void SetEntity(RenderFlags key, Context entity)
		{
			this.SetValue<int>(key, entity.EntityId);
		}

		public unsafe void SetValue<T>(RenderFlags key, T value) where T : unmanaged
		{
			// Copies the value's raw memory, sized by Marshal.SizeOf, in the machine's byte order;
			// the int 1 becomes the bytes 01 00 00 00 on a little-endian machine.
			byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
			fixed (byte* pointer = bytes)
			{
				*(T*)pointer = value;
			}
			this.SetBytes(key, bytes);
		}

		public TEntity GetEntity<TEntity>(RenderFlags key) where TEntity : Context
		{
			// An unset key yields id 0, which is passed to FindById as it is; the as cast gives
			// null when the entity found is not a TEntity.
			int id = this.GetValue<int>(key, 0);
			return this.FindById(id) as TEntity;
		}

		public void SetSerializable<TValue>(RenderFlags key, TValue value) where TValue : class, ISerializable
		{
			MemoryStream memoryStream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			value.Write(binaryWriter);
			binaryWriter.Flush();
			this.SetBytes(key, memoryStream.ToArray());
		}

		/// <summary>
		/// A missing key gives default, null bytes and version 0. A cached version equal to the raw
		/// one gives the cached object and null bytes. Otherwise the result is default with the raw
		/// bytes, which tells the caller to decode them and cache the result under the returned
		/// version.
		/// </summary>
		private TValue TryGetCached<TValue>(RenderFlags key, out byte[] bytes, out byte version) where TValue : class
		{
			version = 0;
			bytes = null;
			Pair<byte, byte[]> raw;
			if (!this.rawValues.TryGetValue((int)key, out raw))
			{
				return default(TValue);
			}
			version = raw.First;
			Pair<byte, object> cached;
			bool found = this.cachedValues.TryGetValue(key, out cached);
			if (!found || cached.First != raw.First)
			{
				bytes = raw.Second;
			}
			if (found && cached.First == raw.First)
			{
				return cached.Second as TValue;
			}
			return default(TValue);
		}

		public bool TryGetBytes(RenderFlags key, out byte[] bytes)
		{
			bytes = null;
			Pair<byte, byte[]> raw;
			bool found = this.rawValues.TryGetValue((int)key, out raw);
			if (found)
			{
				bytes = raw.Second;
			}
			return found;
		}

		/// <summary>
		/// The caller keeps its own version: if it holds 0 and the store holds 3, this returns true
		/// and sets it to 3. Later calls return false until another write.
		/// </summary>
		public bool TryGetBytesIfChanged(RenderFlags key, ref byte version, out byte[] bytes)
		{
			bytes = null;
			Pair<byte, byte[]> raw;
			if (this.rawValues.TryGetValue((int)key, out raw) && version != raw.First)
			{
				version = raw.First;
				bytes = raw.Second;
				return true;
			}
			return false;
		}

		public string GetString(RenderFlags key, string fallback = null)
		{
			byte[] bytes;
			byte version;
			string text = this.TryGetCached<string>(key, out bytes, out version);
			if (bytes != null)
			{
				text = Encoding.UTF8.GetString(bytes);
				this.cachedValues[key] = PairFactory.Create<byte, object>(version, text);
			}
			if (text == null)
			{
				return fallback;
			}
			return text;
		}

		public unsafe T GetValue<T>(RenderFlags key, T fallback = default(T)) where T : unmanaged
		{
			byte[] bytes;
			// Entries shorter than T give the fallback, for example a 2-byte entry read as an int;
			// longer entries are read from their first bytes.
			if (this.TryGetBytes(key, out bytes) && bytes != null && bytes.Length >= Marshal.SizeOf(typeof(T)))
			{
				fixed (byte* pointer = bytes)
				{
					return *(T*)pointer;
				}
			}
			return fallback;
		}

		public TValue GetSerializable<TValue>(RenderFlags key, TValue fallback = null) where TValue : class, ISerializable, new()
		{
			byte[] bytes;
			byte version;
			// A fresh decode builds a new instance through the parameterless constructor and reads
			// into it; a Context result is attached as a child before it is cached.
			TValue cached = this.TryGetCached<TValue>(key, out bytes, out version);
			if (bytes != null)
			{
				(cached as Context)?.Destroy(false);
				BinaryReader binaryReader = new BinaryReader(new MemoryStream(bytes));
				TValue created = Activator.CreateInstance<TValue>();
				created.Read(binaryReader);
				if (created is Context)
				{
					this.AddChild(created as Context);
				}
				cached = created;
				this.cachedValues[key] = PairFactory.Create<byte, object>(version, cached);
			}
			if (cached != null)
			{
				return cached;
			}
			return fallback;
		}

		public override void Initialize()
		{
			base.Initialize();
			// The raw dictionary replicates at high priority; the accessor delegates are built
			// once and shared by all stores.
			this.valuesSender = LqFactory.Create<Dictionary<int, Pair<byte, byte[]>>>(Priority.High, ValueStoreAccessors.getterCache ?? (ValueStoreAccessors.getterCache = new ValueFactory<Dictionary<int, Pair<byte, byte[]>>>(ValueStoreAccessors.accessors.GetValues)), ValueStoreAccessors.setterCache ?? (ValueStoreAccessors.setterCache = new ItemHandler<Dictionary<int, Pair<byte, byte[]>>>(ValueStoreAccessors.accessors.SetValues)));
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.Push((Sender)this.Slots);
			buffer.Push(this.valuesSender);
		}
	}
}
