// Stand-in for the store platform library's core: start-up (GR.A), the callback pump (GR.b),
// callback registration by record id (Gj<T>) and results of asynchronous calls (GK<T>). The
// stand-in raises callbacks as native record bytes, as the platform does, and the pump hands them
// to the handlers registered for that record id.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Records.Interop;
using Support;

namespace F
{
	/// <summary>The platform's start-up and callback pump.</summary>
	public static class GR
	{
		private static readonly object gate = new object();
		private static readonly List<KeyValuePair<int, byte[]>> pending = new List<KeyValuePair<int, byte[]>>();
		private static readonly List<Tuple<ulong, byte[]>> pendingResults = new List<Tuple<ulong, byte[]>>();
		private static readonly Dictionary<int, List<Action<IntPtr>>> handlers = new Dictionary<int, List<Action<IntPtr>>>();
		private static readonly Dictionary<ulong, Action<IntPtr>> resultHandlers = new Dictionary<ulong, Action<IntPtr>>();
		private static ulong lastCall;

		/// <summary>True once A() has run.</summary>
		public static bool IsRunning { get; private set; }

		/// <summary>Starts the platform: the local user is taken from the settings.</summary>
		public static bool A()
		{
			IsRunning = true;
			return true;
		}

		/// <summary>Runs every callback and call result raised since the last pump.</summary>
		public static void b()
		{
			List<KeyValuePair<int, byte[]>> callbacks;
			List<Tuple<ulong, byte[]>> results;
			lock (gate)
			{
				callbacks = new List<KeyValuePair<int, byte[]>>(pending);
				results = new List<Tuple<ulong, byte[]>>(pendingResults);
				pending.Clear();
				pendingResults.Clear();
			}
			foreach (var callback in callbacks)
			{
				List<Action<IntPtr>> list;
				lock (gate)
				{
					if (!handlers.TryGetValue(callback.Key, out list))
						continue;
					list = new List<Action<IntPtr>>(list);
				}
				foreach (var handler in list)
					Deliver(callback.Value, handler);
			}
			foreach (var result in results)
			{
				Action<IntPtr> handler;
				lock (gate)
				{
					if (!resultHandlers.TryGetValue(result.Item1, out handler))
						continue;
					resultHandlers.Remove(result.Item1);
				}
				Deliver(result.Item2, handler);
			}
		}

		private static void Deliver(byte[] record, Action<IntPtr> handler)
		{
			IntPtr memory = Marshal.AllocHGlobal(record.Length);
			try
			{
				Marshal.Copy(record, 0, memory, record.Length);
				handler(memory);
			}
			finally
			{
				Marshal.FreeHGlobal(memory);
			}
		}

		internal static int RecordIdOf(Type type)
		{
			RecordIdAttribute id = type.GetCustomAttribute<RecordIdAttribute>();
			if (id == null)
				throw new ArgumentException(type.Name + " carries no record id");
			return id.Id;
		}

		internal static void Register(int id, Action<IntPtr> handler)
		{
			lock (gate)
			{
				List<Action<IntPtr>> list;
				if (!handlers.TryGetValue(id, out list))
					handlers[id] = list = new List<Action<IntPtr>>();
				list.Add(handler);
			}
		}

		internal static void SetResultHandler(ulong call, Action<IntPtr> handler)
		{
			lock (gate)
				resultHandlers[call] = handler;
		}

		/// <summary>Queues a callback record for the next pump.</summary>
		internal static void Raise(int id, byte[] record)
		{
			lock (gate)
				pending.Add(new KeyValuePair<int, byte[]>(id, record));
		}

		/// <summary>Starts an asynchronous call whose result record arrives with the next pump.</summary>
		internal static gN Complete(byte[] record)
		{
			lock (gate)
			{
				ulong call = ++lastCall;
				pendingResults.Add(Tuple.Create(call, record));
				return new gN { Value = call };
			}
		}
	}

	/// <summary>Native record bytes, written field by field at their offsets.</summary>
	internal sealed class RecordWriter
	{
		public readonly byte[] Bytes;

		public RecordWriter(int size)
		{
			Bytes = new byte[size];
		}

		public RecordWriter Put(int offset, ulong value)
		{
			BitConverter.TryWriteBytes(new System.Span<byte>(Bytes, offset, 8), value);
			return this;
		}

		public RecordWriter Put(int offset, int value)
		{
			BitConverter.TryWriteBytes(new System.Span<byte>(Bytes, offset, 4), value);
			return this;
		}

		public RecordWriter Put(int offset, byte value)
		{
			Bytes[offset] = value;
			return this;
		}

		/// <summary>An ANSI string cut to fit its inline buffer with the terminator.</summary>
		public RecordWriter Put(int offset, string value, int size)
		{
			byte[] text = System.Text.Encoding.UTF8.GetBytes(value ?? "");
			Array.Copy(text, 0, Bytes, offset, Math.Min(text.Length, size - 1));
			return this;
		}
	}

	/// <summary>A registered handler for the callback record T.</summary>
	public sealed class Gj<T> where T : struct
	{
		public delegate void dba(T param);

		private readonly dba handler;

		private Gj(dba handler)
		{
			this.handler = handler;
		}

		/// <summary>Registers the handler for every later T record.</summary>
		public static Gj<T> B(dba handler)
		{
			Gj<T> callback = new Gj<T>(handler);
			GR.Register(GR.RecordIdOf(typeof(T)), memory => callback.handler(Marshal.PtrToStructure<T>(memory)));
			return callback;
		}
	}

	/// <summary>Receives the result record T of one asynchronous call.</summary>
	public sealed class GK<T> where T : struct
	{
		public delegate void ResultHandler(T result, bool ioFailure);

		private ResultHandler handler;

		private GK(ResultHandler handler)
		{
			this.handler = handler;
		}

		public static GK<T> B(ResultHandler handler)
		{
			return new GK<T>(handler);
		}

		/// <summary>Waits for the result of call; a non-null handler replaces the one given at creation.</summary>
		public void A(gN call, ResultHandler handler)
		{
			if (handler != null)
				this.handler = handler;
			GR.SetResultHandler(call.Value, memory => this.handler(Marshal.PtrToStructure<T>(memory), false));
		}
	}
}
