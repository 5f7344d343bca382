/*
 * Supplies the binary readers and writers that Timeline<T> uses for each synchronized value type,
 * and builds Sender objects through LqFactory that pair a getter and setter with interpolation,
 * extrapolation and change tests. RegisterSerializers puts a reader and writer delegate into
 * Timeline<T>'s static slots for each listed type, so each reader must consume exactly the bytes
 * its writer produced, in the same order. Nullable shapes use either a leading bool that is true
 * for null or a -1 count sentinel, and most counts read from the stream pass through CheckedCount
 * before anything is allocated. The smoothing factories share one linear scheme: a velocity from
 * two timed samples, scaled by the elapsed time capped at MaxExtrapolation, unless a snap test
 * finds the jump too large to smooth.
 */
namespace Statistics {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Callbacks;
    using Contracts;
    using Discord;
    using Effects;
    using Game.Terrain;
    using Layout;
    using Microsoft.Xna.Framework;
    using Profiles;
    using Protocols;
    using Scripting;
    using Support;

	public static class NetSerializers {

		/// <summary>
		/// Upper bound on how far past the latest sample extrapolation projects, in the same units
		/// as TimedValue.Time. With samples 100 apart, the velocity can be applied at most 15 times
		/// (1500 / 100).
		/// </summary>
		private const float MaxExtrapolation = 1500f;

		/// <summary>
		/// Constructed with no arguments, so it emits no byte order mark and GetString replaces
		/// invalid byte sequences instead of throwing. ReadString and WriteString use it for their
		/// raw UTF-8 payload.
		/// </summary>
		private static System.Text.UTF8Encoding utf8noBOM = new System.Text.UTF8Encoding();

		/// <summary>
		/// Cached delegate that the float CreateSender overloads all pass as their change test, so
		/// they share one instance.
		/// </summary>
		private static PairComparer<float> floatChanged = new PairComparer<float>(FloatChanged);

		/// <summary>
		/// Used only by the Func&lt;bool&gt; float sender as its last extrapolator. It computes the
		/// same result as the unsnapped CreateExtrapolator&lt;float&gt;, using plain float
		/// arithmetic.
		/// </summary>
		private static AreaCallback<float> floatExtrapolator = new AreaCallback<float>(ExtrapolateFloat);

		/// <summary>
		/// Used only by the Func&lt;bool&gt; float sender as its last interpolator. It is the float
		/// form of the unsnapped CreateInterpolator.
		/// </summary>
		private static StatisticsMerge<float> floatInterpolator = new StatisticsMerge<float>(InterpolateFloat);

		/// <summary>
		/// Writes the null flag, where true means null. It returns true when the caller must go on
		/// to write the value, and the read side mirrors this with NeedsToReadNullCheck.
		/// </summary>
		private static bool WriteNullCheck<T>(T val, BinaryWriter writer) where T : class {
			bool flag = val == null;
			writer.Write(flag);
			return !flag;
		}

		/// <summary>
		/// Reads the flag written by WriteNullCheck or by the constant false that the value-type
		/// writers emit. It returns true when a payload follows.
		/// </summary>
		private static bool NeedsToReadNullCheck(BinaryReader reader) {
			return !reader.ReadBoolean();
		}

		/// <summary>
		/// Validates a count read from the stream before it sizes an allocation. Negative counts
		/// always throw. On seekable streams it also throws when count * elementSize would exceed
		/// the remaining bytes: with 100 bytes left and elementSize 8, a count of 12 passes (100 /
		/// 8 = 12 by integer division) but 13 throws. Non-seekable streams get only the sign check.
		/// elementSize is the minimum number of bytes per element.
		/// </summary>
		private static int CheckedCount(BinaryReader reader, long count, int elementSize) {
			if (count < 0) {
				throw new InvalidDataException("Negative element count " + count);
			}
			Stream stream = reader.BaseStream;
			// Dividing the remaining length, rather than multiplying the count, keeps the
			// comparison from overflowing when the count is huge.
			if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize) {
				throw new InvalidDataException("Element count " + count + " exceeds remaining data");
			}
			return (int) count;
		}

		/// <summary>
		/// Reinterprets the float's IEEE 754 bits as a uint and writes those four bytes.
		/// BinaryWriter writes a uint little-endian, which is the layout BinaryReader.ReadSingle
		/// reads back, so the exact bit pattern round-trips.
		/// </summary>
		public static unsafe void WriteFloatBits(this BinaryWriter writer, float s) {
			uint value = *(uint*) (&s);
			writer.Write(value);
		}

		/// <summary>
		/// Assigns one reader and writer pair per closed Timeline&lt;T&gt; type. Each pair must
		/// stay symmetric: the reader consumes exactly what the writer emits, field by field and in
		/// the same order. Calling it again reassigns the same kind of delegates.
		/// </summary>
		public static void RegisterSerializers() {
			Timeline<bool>.ValueReader = new StatisticsReader<bool>(ReadBool);
			Timeline<bool>.ValueWriter = new StatisticsWriter<bool>(WriteBool);
			Timeline<string>.ValueReader = new StatisticsReader<string>(ReadString);
			Timeline<string>.ValueWriter = new StatisticsWriter<string>(WriteString);
			Timeline<Pair<string, string>>.ValueReader = new StatisticsReader<Pair<string, string>>(ReadStringPair);
			Timeline<Pair<string, string>>.ValueWriter = new StatisticsWriter<Pair<string, string>>(WriteStringPair);
			Timeline<List<Pair<string, string>>>.ValueReader = new StatisticsReader<List<Pair<string, string>>>(ReadStringPairList);
			Timeline<List<Pair<string, string>>>.ValueWriter = new StatisticsWriter<List<Pair<string, string>>>(WriteStringPairList);
			Timeline<int>.ValueReader = new StatisticsReader<int>(ReadInt);
			Timeline<int>.ValueWriter = new StatisticsWriter<int>(WriteInt);
			Timeline<uint>.ValueReader = new StatisticsReader<uint>(ReadUInt);
			Timeline<uint>.ValueWriter = new StatisticsWriter<uint>(WriteUInt);
			Timeline<float>.ValueReader = new StatisticsReader<float>(ReadFloat);
			Timeline<float>.ValueWriter = new StatisticsWriter<float>(WriteFloat);
			Timeline<long>.ValueReader = new StatisticsReader<long>(ReadLong);
			Timeline<long>.ValueWriter = new StatisticsWriter<long>(WriteLong);
			Timeline<double>.ValueReader = new StatisticsReader<double>(ReadDouble);
			Timeline<double>.ValueWriter = new StatisticsWriter<double>(WriteDouble);
			Timeline<char>.ValueReader = new StatisticsReader<char>(ReadChar);
			Timeline<char>.ValueWriter = new StatisticsWriter<char>(WriteChar);
			Timeline<byte>.ValueReader = new StatisticsReader<byte>(ReadByte);
			Timeline<byte>.ValueWriter = new StatisticsWriter<byte>(WriteByte);
			// Kind values travel as one byte, so only values 0 to 255 survive the round trip.
			Timeline<Kind>.ValueReader = new StatisticsReader<Kind>(ReadEnumHc);
			Timeline<Kind>.ValueWriter = new StatisticsWriter<Kind>(WriteEnumHc);
			Timeline<byte[]>.ValueReader = new StatisticsReader<byte[]>(ReadByteArray);
			Timeline<byte[]>.ValueWriter = new StatisticsWriter<byte[]>(WriteByteArray);
			Timeline<GridPoint>.ValueReader = new StatisticsReader<GridPoint>(ReadGridPoint);
			Timeline<GridPoint>.ValueWriter = new StatisticsWriter<GridPoint>(WriteGridPoint);
			Timeline<GridPoint2>.ValueReader = new StatisticsReader<GridPoint2>(ReadTile);
			Timeline<GridPoint2>.ValueWriter = new StatisticsWriter<GridPoint2>(WriteTile);
			Timeline<ShortPoint>.ValueReader = new StatisticsReader<ShortPoint>(ReadShortPair);
			Timeline<ShortPoint>.ValueWriter = new StatisticsWriter<ShortPoint>(WriteShortPair);
			Timeline<short>.ValueReader = new StatisticsReader<short>(ReadShort);
			Timeline<short>.ValueWriter = new StatisticsWriter<short>(WriteShort);
			Timeline<CountdownSnapshot<int, float, float>>.ValueReader = new StatisticsReader<CountdownSnapshot<int, float, float>>(ReadFloatTriple);
			Timeline<CountdownSnapshot<int, float, float>>.ValueWriter = new StatisticsWriter<CountdownSnapshot<int, float, float>>(WriteFloatTriple);
			Timeline<Quad<int, float, float, string>>.ValueReader = new StatisticsReader<Quad<int, float, float, string>>(ReadQuad);
			Timeline<Quad<int, float, float, string>>.ValueWriter = new StatisticsWriter<Quad<int, float, float, string>>(WriteQuad);
			Timeline<CountdownSnapshot<float, float, bool>>.ValueReader = new StatisticsReader<CountdownSnapshot<float, float, bool>>(ReadBoolFloatPair);
			Timeline<CountdownSnapshot<float, float, bool>>.ValueWriter = new StatisticsWriter<CountdownSnapshot<float, float, bool>>(WriteBoolFloatPair);
			Timeline<Pair<float, bool>>.ValueReader = new StatisticsReader<Pair<float, bool>>(ReadFloatBoolPair);
			Timeline<Pair<float, bool>>.ValueWriter = new StatisticsWriter<Pair<float, bool>>(WriteFloatBoolPair);
			Timeline<Pair<byte, byte>>.ValueReader = new StatisticsReader<Pair<byte, byte>>(ReadBytePair);
			Timeline<Pair<byte, byte>>.ValueWriter = new StatisticsWriter<Pair<byte, byte>>(WriteBytePair);
			Timeline<Vector3>.ValueReader = new StatisticsReader<Vector3>(ReadVector3);
			Timeline<Vector3>.ValueWriter = new StatisticsWriter<Vector3>(WriteVector3);
			Timeline<List<Vector3>>.ValueReader = new StatisticsReader<List<Vector3>>(ReadVector3List);
			Timeline<List<Vector3>>.ValueWriter = new StatisticsWriter<List<Vector3>>(WriteVector3List);
			Timeline<HardRock.CellMask>.ValueReader = new StatisticsReader<HardRock.CellMask>(ReadFlags);
			Timeline<HardRock.CellMask>.ValueWriter = new StatisticsWriter<HardRock.CellMask>(WriteFlags);
			Timeline<Color>.ValueReader = new StatisticsReader<Color>(ReadColor);
			Timeline<Color>.ValueWriter = new StatisticsWriter<Color>(WriteColor);
			Timeline<HashSet<GridPoint2>>.ValueWriter = new StatisticsWriter<HashSet<GridPoint2>>(WriteTileSet);
			Timeline<HashSet<GridPoint2>>.ValueReader = new StatisticsReader<HashSet<GridPoint2>>(ReadTileSet);
			Timeline<List<Vector2>>.ValueWriter = new StatisticsWriter<List<Vector2>>(WriteVector2List);
			Timeline<List<Vector2>>.ValueReader = new StatisticsReader<List<Vector2>>(ReadVector2List);
			Timeline<List<int>>.ValueReader = new StatisticsReader<List<int>>(ReadIntList);
			Timeline<List<int>>.ValueWriter = new StatisticsWriter<List<int>>(WriteIntList);
			Timeline<List<float>>.ValueReader = new StatisticsReader<List<float>>(ReadFloatList);
			Timeline<List<float>>.ValueWriter = new StatisticsWriter<List<float>>(WriteFloatList);
			Timeline<int[,]>.ValueReader = new StatisticsReader<int[,]>(ReadIntGrid);
			Timeline<int[,]>.ValueWriter = new StatisticsWriter<int[,]>(WriteIntGrid);
			Timeline<StatisticsUpdate.StatisticsUpdateData>.ValueWriter = new StatisticsWriter<StatisticsUpdate.StatisticsUpdateData>(WriteStatistic);
			Timeline<StatisticsUpdate.StatisticsUpdateData>.ValueReader = new StatisticsReader<StatisticsUpdate.StatisticsUpdateData>(ReadStatistic);
			// Types that serialize themselves go through ReaderFor and WriterFor. These add a null
			// flag and leave the body to the type's own Read and Write.
			Timeline<SaveCode>.ValueReader = ReaderFor<SaveCode>();
			Timeline<SaveCode>.ValueWriter = WriterFor<SaveCode>();
			Timeline<LoadOptions>.ValueReader = ReaderFor<LoadOptions>();
			Timeline<LoadOptions>.ValueWriter = WriterFor<LoadOptions>();
			Timeline<SaveCode.SeedSink>.ValueReader = ReaderFor<SaveCode.SeedSink>();
			Timeline<SaveCode.SeedSink>.ValueWriter = WriterFor<SaveCode.SeedSink>();
			Timeline<FlagSet>.ValueReader = ReaderFor<FlagSet>();
			Timeline<FlagSet>.ValueWriter = WriterFor<FlagSet>();
			Timeline<Loader>.ValueReader = ReaderFor<Loader>();
			Timeline<Loader>.ValueWriter = WriterFor<Loader>();
			// Each entry of this map is an int key, a byte and a length-prefixed byte array; the
			// layout is described at ReadByteArrayMap.
			Timeline<Dictionary<int, Pair<byte, byte[]>>>.ValueReader = new StatisticsReader<Dictionary<int, Pair<byte, byte[]>>>(ReadByteArrayMap);
			Timeline<Dictionary<int, Pair<byte, byte[]>>>.ValueWriter = new StatisticsWriter<Dictionary<int, Pair<byte, byte[]>>>(WriteByteArrayMap);
		}

		/// <summary>
		/// Builds a reader for a type that serializes itself. A leading true means null; otherwise
		/// a new instance is made through its parameterless constructor and filled by its own Read.
		/// Activator.CreateInstance throws if T has no public parameterless constructor.
		/// </summary>
		private static StatisticsReader<T> ReaderFor<T>() where T : class, ISerializable {
			return reader => {
				if (reader.ReadBoolean()) {
					return default(T);
				}
				T value = (T) Activator.CreateInstance(typeof(T));
				value.Read(reader);
				return value;
			};
		}

		/// <summary>
		/// Mirror of ReaderFor: writes the null flag, then lets the value write its own body only
		/// when the value is present.
		/// </summary>
		private static StatisticsWriter<T> WriterFor<T>() where T : class, ISerializable {
			return (value, writer) => {
				bool isNull = value == null;
				writer.Write(isNull);
				if (!isNull) {
					value.Write(writer);
				}
			};
		}

		/// <summary>
		/// Sender for a tracker whose snapshot is (elapsed, running). AdvanceRunningTime serves as
		/// both interpolator and extrapolator, so a received state is always advanced from its own
		/// timestamp rather than blended between two samples. IsTrackerRunning reports a change
		/// while the running flag is set.
		/// </summary>
		public static Sender CreateSender(Priority priority, TimeTracker tracker) {
			ValueFactory<Pair<float, bool>> getter = context => tracker.Snapshot();
			ItemHandler<Pair<float, bool>> setter = (context, state) => tracker.Restore(state);
			AreaCallback<Pair<float, bool>> extrapolator = AdvanceRunningTime;
			StatisticsMerge<Pair<float, bool>> interpolator = AdvanceRunningTime;
			PairComparer<Pair<float, bool>> changed = IsTrackerRunning;
			return LqFactory.Create<Pair<float, bool>>(priority, getter, setter, interpolator, extrapolator, changed, null, null);
		}

		/// <summary>
		/// Sender for a countdown snapshot of (First, remaining, running). Restoring a received
		/// state also fires onChanged when one is supplied. CountDownClamped advances remaining but
		/// holds it at zero. IsCountdownPending reports changes only until the projected remaining
		/// time falls below zero.
		/// </summary>
		public static Sender CreateSender(Priority priority, Countdown countdown, Action onChanged = null) {
			ValueFactory<CountdownSnapshot<float, float, bool>> getter = context => countdown.Snapshot();
			ItemHandler<CountdownSnapshot<float, float, bool>> setter = (context, state) => {
				countdown.Restore(state);
				onChanged?.Invoke();
			};
			AreaCallback<CountdownSnapshot<float, float, bool>> extrapolator = CountDownClamped;
			StatisticsMerge<CountdownSnapshot<float, float, bool>> interpolator = CountDownClamped;
			PairComparer<CountdownSnapshot<float, float, bool>> changed = IsCountdownPending;
			return LqFactory.Create<CountdownSnapshot<float, float, bool>>(priority, getter, setter, interpolator, extrapolator, changed, null, null);
		}

		/// <summary>
		/// Like CreateSender, except that extrapolation clears the running flag once time runs out
		/// and does not clamp, so remaining can go below zero. Changes are sent for as long as any
		/// sample exists.
		/// </summary>
		public static Sender SyncCountdownStopping(Priority priority, Countdown countdown, Action onChanged = null) {
			// The getter and setter match the clamped sender; only the smoothing delegates and the
			// change test differ.
			ValueFactory<CountdownSnapshot<float, float, bool>> getter = context => countdown.Snapshot();
			ItemHandler<CountdownSnapshot<float, float, bool>> setter = (context, state) => {
				countdown.Restore(state);
				onChanged?.Invoke();
			};
			AreaCallback<CountdownSnapshot<float, float, bool>> extrapolator = CountDownStopping;
			StatisticsMerge<CountdownSnapshot<float, float, bool>> interpolator = CountDownStopping;
			PairComparer<CountdownSnapshot<float, float, bool>> changed = IsCountdownRunning;
			return LqFactory.Create<CountdownSnapshot<float, float, bool>>(priority, getter, setter, interpolator, extrapolator, changed, null, null);
		}

		/// <summary>
		/// Float sender whose first interpolator and extrapolator skip smoothing when two samples
		/// differ by more than 7 or when forceChange returns true. The last two delegates are the
		/// cached float ones, which never snap.
		/// </summary>
		public static Sender CreateSender(Priority priority, ValueFactory<float> getter, ItemHandler<float> setter, Func<bool> forceChange) {
			// Snapping means the interpolator returns the earlier sample's payload and the
			// extrapolator returns the latest payload unchanged. For example, samples 10 and 18
			// differ by 8, which is more than 7, so no blending happens.
			Func<float, float, bool> snap = (a, b) => Math.Abs(a - b) > 7f || forceChange();
			StatisticsMerge<float> interpolator = CreateInterpolator<float>((a, b) => a + b, (a, b) => a * b, snap);
			AreaCallback<float> extrapolator = CreateExtrapolator<float>((a, b) => a + b, (a, b) => a * b, snap, MaxExtrapolation);
			return LqFactory.Create<float>(priority, getter, setter, interpolator, extrapolator, floatChanged, floatInterpolator, floatExtrapolator);
		}

		/// <summary>
		/// Same shape as the Func&lt;bool&gt; overload, but the threshold is 5 and forceChange
		/// receives the time being sampled, so the snap decision can depend on that time. The last
		/// two delegates come from the generic factories with no snap at all.
		/// </summary>
		public static Sender CreateSender(Priority priority, ValueFactory<float> getter, ItemHandler<float> setter, Func<double, bool> forceChange) {
			Func<double, float, float, bool> snap = (time, a, b) => Math.Abs(a - b) > 5f || forceChange(time);
			StatisticsMerge<float> interpolator = CreateInterpolator<float>((a, b) => a + b, (a, b) => a * b, snap);
			AreaCallback<float> extrapolator = CreateExtrapolator<float>((a, b) => a + b, (a, b) => a * b, snap, MaxExtrapolation);
			StatisticsMerge<float> localInterpolator = CreateInterpolator<float>((a, b) => a + b, (a, b) => a * b);
			AreaCallback<float> localExtrapolator = CreateExtrapolator<float>((a, b) => a + b, (a, b) => a * b, MaxExtrapolation);
			return LqFactory.Create<float>(priority, getter, setter, interpolator, extrapolator, floatChanged, localInterpolator, localExtrapolator);
		}

		/// <summary>
		/// Vector2 sender. It snaps when the squared distance between samples exceeds 10, which is
		/// a distance above about 3.16. It treats two values as equal when the squared distance is
		/// below 1e-6, which is a distance under 0.001.
		/// </summary>
		public static Sender CreateSender(Priority priority, ValueFactory<Vector2> getter, ItemHandler<Vector2> setter, Func<bool> forceChange) {
			Func<Vector2, Vector2, bool> snap = (a, b) => (a - b).LengthSquared() > 10f || forceChange();
			StatisticsMerge<Vector2> interpolator = CreateInterpolator<Vector2>((a, b) => a + b, (a, f) => a * f, snap);
			AreaCallback<Vector2> extrapolator = CreateExtrapolator<Vector2>((a, b) => a + b, (a, f) => a * f, snap, MaxExtrapolation);
			PairComparer<Vector2> changed = CreateComparer<Vector2>((a, b) => (a - b).LengthSquared() < 1e-06);
			StatisticsMerge<Vector2> localInterpolator = CreateInterpolator<Vector2>((a, b) => a + b, (a, f) => a * f);
			AreaCallback<Vector2> localExtrapolator = CreateExtrapolator<Vector2>((a, b) => a + b, (a, f) => a * f, MaxExtrapolation);
			return LqFactory.Create<Vector2>(priority, getter, setter, interpolator, extrapolator, changed, localInterpolator, localExtrapolator);
		}

		/// <summary>
		/// Vector3 counterpart of the Vector2 sender with the same thresholds: a squared distance
		/// above 10 snaps, and one below 1e-6 counts as unchanged.
		/// </summary>
		public static Sender CreateSender(Priority priority, ValueFactory<Vector3> getter, ItemHandler<Vector3> setter, Func<bool> forceChange) {
			Func<Vector3, Vector3, bool> snap = (a, b) => (a - b).LengthSquared() > 10f || forceChange();
			StatisticsMerge<Vector3> interpolator = CreateInterpolator<Vector3>((a, b) => a + b, (a, f) => a * f, snap);
			AreaCallback<Vector3> extrapolator = CreateExtrapolator<Vector3>((a, b) => a + b, (a, f) => a * f, snap, MaxExtrapolation);
			PairComparer<Vector3> changed = CreateComparer<Vector3>((a, b) => (a - b).LengthSquared() < 1e-06);
			StatisticsMerge<Vector3> localInterpolator = CreateInterpolator<Vector3>((a, b) => a + b, (a, f) => a * f);
			AreaCallback<Vector3> localExtrapolator = CreateExtrapolator<Vector3>((a, b) => a + b, (a, f) => a * f, MaxExtrapolation);
			return LqFactory.Create<Vector3>(priority, getter, setter, interpolator, extrapolator, changed, localInterpolator, localExtrapolator);
		}

		/// <summary>
		/// Float sender whose extrapolation reads a rate from another Sender instead of taking the
		/// difference of two samples. When blend returns true, the extrapolator also averages its
		/// projection with target. The snap threshold here is 6 and applies to interpolation and to
		/// the non-blended extrapolation path.
		/// </summary>
		public static Sender CreateSender(Priority priority, ValueFactory<float> getter, ItemHandler<float> setter, Sender source, Func<bool> forceChange, Func<bool> blend, Func<float> target) {
			Func<float, float, bool> snap = (a, b) => Math.Abs(a - b) > 6f || forceChange();
			StatisticsMerge<float> interpolator = CreateInterpolator<float>((a, b) => a + b, (a, b) => a * b, snap);
			AreaCallback<float> extrapolator = CreateBlendedExtrapolator<float>((a, b) => a + b, (a, b) => a * b, source, target, blend, snap, MaxExtrapolation);
			StatisticsMerge<float> localInterpolator = CreateInterpolator<float>((a, b) => a + b, (a, b) => a * b);
			AreaCallback<float> localExtrapolator = CreateExtrapolator<float>((a, b) => a + b, (a, b) => a * b, MaxExtrapolation);
			return LqFactory.Create<float>(priority, getter, setter, interpolator, extrapolator, floatChanged, localInterpolator, localExtrapolator);
		}

		/// <summary>
		/// Synchronizes a reference to a Context by sending its EntityId, with -1 standing for
		/// null. The receiver resolves the id back to an object. If the lookup fails or yields
		/// another type, setter is not called and the current reference stays.
		/// </summary>
		public static Sender CreateSender<T>(Priority priority, ValueFactory<T> getter, ItemHandler<T> setter, Func<int, Context> find) where T : Context {
			ValueFactory<int> idGetter = context => {
				T value = getter(context);
				if ((Context) value == null) {
					return -1;
				}
				return value.EntityId;
			};
			ItemHandler<int> idSetter = (context, id) => {
				if (id == -1) {
					setter(context, default(T));
					return;
				}
				// The lookup goes through context.FindById, not the find parameter; find is used only
				// by the change test below.
				Context found = context.FindById(id);
				if (found != null && found is T) {
					setter(context, found as T);
				}
			};
			// A sample stamped at or after time counts as a change once an earlier sample exists.
			// An older sample still counts when it names an id other than -1 or 0 that find cannot
			// resolve. For example, payload 42 with find(42) returning null keeps reporting a
			// change until that entity can be found.
			PairComparer<int> changed = (current, previous, time) => {
				if (current.IsEmpty() && previous.IsEmpty()) {
					return false;
				}
				if (current.HasValue()) {
					if (current.Time >= time) {
						if (previous.IsEmpty()) {
							return false;
						}
						return true;
					}
					if (current.Payload != -1 && current.Payload != 0 && find(current.Payload) == null) {
						return true;
					}
					return false;
				}
				return false;
			};
			return LqFactory.Create<int>(priority, idGetter, idSetter, null, null, changed, null, null);
		}

		/// <summary>
		/// List form of the entity-reference sender: the list is sent as a list of ids, with -1 for
		/// null entries. idGetter reads items.Count, so getter is expected to return a list rather
		/// than null.
		/// </summary>
		public static Sender CreateSender<T>(Priority priority, ValueFactory<List<T>> getter, ItemHandler<List<T>> setter, Func<int, Context> find) where T : Context {
			ValueFactory<List<int>> idGetter = context => {
				List<T> items = getter(context);
				List<int> ids = new List<int>(items.Count);
				foreach (T item in items) {
					if ((Context) item == null) {
						ids.Add(-1);
					} else {
						ids.Add(item.EntityId);
					}
				}
				return ids;
			};
			// Rebuilds the list index by index. When the same slot already holds an object with
			// that id, the object is reused and no lookup is needed. Ids that cannot be resolved
			// to a T are skipped, so the result can be shorter than ids and later entries shift
			// down: ids [5, 9, 7] with 9 missing yield [obj5, obj7].
			ItemHandler<List<int>> idSetter = (context, ids) => {
				List<T> current = getter(context);
				int count = (current == null) ? 0 : current.Count;
				List<T> result = new List<T>(ids.Count);
				for (int i = 0; i < ids.Count; i++) {
					int id = ids[i];
					// An id of -1 adds a null entry, so a cleared reference keeps its position in
					// the list.
					if (id == -1) {
						result.Add(default(T));
					} else if (i < count && (Context) current[i] != null && current[i].EntityId == id) {
						result.Add(current[i]);
					} else {
						Context found = context.FindById(id);
						if (found != null && found is T) {
							result.Add(found as T);
						}
					}
				}
				setter(context, result);
			};
			return LqFactory.Create<List<int>>(priority, idGetter, idSetter);
		}

		/// <summary>
		/// Two-dimensional form: a null grid is sent as null, and otherwise each cell becomes an
		/// id, with -1 for null. Unlike the list form, the setter keeps the grid's shape.
		/// </summary>
		public static Sender CreateSender<T>(Priority priority, ValueFactory<T[,]> getter, ItemHandler<T[,]> setter, Func<int, Context> find) where T : Context {
			ValueFactory<int[,]> idGetter = context => {
				T[,] items = getter(context);
				if (items == null) {
					return null;
				}
				int[,] ids = new int[items.GetLength(0), items.GetLength(1)];
				for (int i = 0; i < items.GetLength(0); i++) {
					for (int j = 0; j < items.GetLength(1); j++) {
						T item = items[i, j];
						if ((Context) item == null) {
							ids[i, j] = -1;
						} else {
							ids[i, j] = item.EntityId;
						}
					}
				}
				return ids;
			};
			ItemHandler<int[,]> idSetter = (context, ids) => {
				if (ids == null) {
					setter(context, null);
					return;
				}
				T[,] items = new T[ids.GetLength(0), ids.GetLength(1)];
				for (int i = 0; i < ids.GetLength(0); i++) {
					for (int j = 0; j < ids.GetLength(1); j++) {
						int id = ids[i, j];
						if (id == -1) {
							items[i, j] = default(T);
						} else {
							// The as cast turns both a failed lookup and a Context of another type
							// into null, leaving a null cell in place.
							T item = context.FindById(id) as T;
							items[i, j] = item;
						}
					}
				}
				setter(context, items);
			};
			return LqFactory.Create<int[,]>(priority, idGetter, idSetter);
		}

		/// <summary>
		/// Builds a change test from an equality function. With neither sample present, nothing
		/// changed. With both present, the answer is whether current is stamped at or after time.
		/// Otherwise the payloads are compared, and unequal payloads mean a change.
		/// </summary>
		private static PairComparer<T> CreateComparer<T>(Func<T, T, bool> equal) {
			return (current, previous, time) => {
				if (current.IsEmpty() && previous.IsEmpty()) {
					return false;
				}
				if (current.HasValue() && previous.HasValue()) {
					if (previous.IsEmpty()) {
						return false;
					}
					return current.Time >= time;
				}
				return !equal(current.Payload, previous.Payload);
			};
		}

		/// <summary>
		/// Float form of the same test with a grace of 300. When both samples exist, a change is
		/// reported while time is at most current.Time + 300, so a sample at 1000 keeps reporting
		/// through time 1300. When only one exists, payloads that differ by more than 1e-8 count as
		/// a change.
		/// </summary>
		private static bool FloatChanged(TimedValue<float> current, TimedValue<float> previous, double time) {
			if (current.IsEmpty() && previous.IsEmpty()) {
				return false;
			}
			if (current.HasValue() && previous.HasValue()) {
				if (previous.IsEmpty()) {
					return false;
				}
				return current.Time + 300d >= time;
			}
			return Math.Abs(current.Payload - previous.Payload) > 1e-08;
		}

		/// <summary>
		/// Wraps HasFreshValue in a PairComparer delegate for callers.
		/// </summary>
		public static PairComparer<T> InterpolatorFor<T>() {
			return new PairComparer<T>(HasFreshValue<T>);
		}

		/// <summary>
		/// True only when current holds a value, previous is not empty, and current is stamped at
		/// or after time. Every other combination reports no change.
		/// </summary>
		public static bool HasFreshValue<T>(TimedValue<T> current, TimedValue<T> previous, double time) {
			if (current.IsEmpty() && previous.IsEmpty()) {
				return false;
			}
			if (current.HasValue()) {
				if (previous.IsEmpty()) {
					return false;
				}
				return current.Time >= time;
			}
			return false;
		}

		/// <summary>
		/// Linear extrapolation without a snap test. The velocity is latest minus previous, scaled
		/// by the elapsed time over the span between the two samples, with the elapsed time capped
		/// at limit. Example: previous 10 at t=1000 and latest 12 at t=1100, sampled at time 1300,
		/// give factor 200/100 = 2 and result 12 + 2*2 = 16. At time 5000 the cap gives factor
		/// 1500/100 = 15 and result 42.
		/// </summary>
		private static AreaCallback<T> CreateExtrapolator<T>(Func<T, T, T> add, Func<T, float, T> scale, float limit = MaxExtrapolation) {
			return (TimedValue<T> latest, TimedValue<T> previous, double time, out bool extrapolated) => {
				// With no usable earlier sample there is no velocity, so the latest payload is
				// returned and marked as not extrapolated.
				if (previous.IsEmpty() || previous.Time == latest.Time) {
					extrapolated = false;
					return latest.Payload;
				}
				extrapolated = true;
				double span = latest.Time - previous.Time;
				// A span under 1 would divide by a tiny number and inflate the velocity, so the
				// latest payload is kept, though the result is still marked as extrapolated.
				if (span < 1d) {
					return latest.Payload;
				}
				double factor = Math.Min((double) limit, time - latest.Time) / span;
				// add and scale are the only arithmetic available for T, so subtraction is written
				// as adding previous scaled by -1.
				T velocity = add(latest.Payload, scale(previous.Payload, -1f));
				return add(latest.Payload, scale(velocity, (float) factor));
			};
		}

		/// <summary>
		/// Float form of the unsnapped CreateExtrapolator with the cap fixed at 1500, which equals
		/// MaxExtrapolation.
		/// </summary>
		private static float ExtrapolateFloat(TimedValue<float> latest, TimedValue<float> previous, double time, out bool extrapolated) {
			if (previous.IsEmpty() || previous.Time == latest.Time) {
				extrapolated = false;
				return latest.Payload;
			}
			extrapolated = true;
			double span = latest.Time - previous.Time;
			if (span < 1d) {
				return latest.Payload;
			}
			double factor = Math.Min(1500d, time - latest.Time) / span;
			float velocity = latest.Payload - previous.Payload;
			return latest.Payload + velocity * (float) factor;
		}

		/// <summary>
		/// Extrapolator that treats source's current value as a per-unit rate. The elapsed time
		/// since latest is capped at limit and divided by 1000 before the rate is scaled.
		/// </summary>
		private static AreaCallback<T> CreateBlendedExtrapolator<T>(Func<T, T, T> add, Func<T, float, T> scale, Sender source, Func<T> target, Func<bool> blend, Func<T, T, bool> snap, float limit = MaxExtrapolation) {
			return (TimedValue<T> latest, TimedValue<T> previous, double time, out bool extrapolated) => {
				if (blend()) {
					if (previous.IsEmpty()) {
						extrapolated = false;
						return latest.Payload;
					}
					extrapolated = true;
					// The projection and target() are weighted equally. Example: latest 10, source
					// rate 4 and 500 elapsed give a step of 0.5, so advanced is 12; with target 20
					// the result is 16.
					double blendSeconds = Math.Min((double) limit, time - latest.Time) / 1000d;
					bool blendIgnored;
					// source.Fetch returns an untyped value that is cast to T, so source must
					// carry values of the same type.
					T advanced = add(latest.Payload, scale((T) source.Fetch(time, out blendIgnored), (float) blendSeconds));
					return add(scale(advanced, 0.5f), scale(target(), 0.5f));
				}
				// Outside blending, the usual snap rules apply before any projection.
				if (previous.IsEmpty() || previous.Time == latest.Time || snap(previous.Payload, latest.Payload)) {
					extrapolated = false;
					return latest.Payload;
				}
				extrapolated = true;
				// Same capped step, divided by 1000, as the blended path, but with no averaging.
				// Example: latest 10, rate 4 and 2000 elapsed are capped to 1500, giving 10 +
				// 4*1.5 = 16.
				double seconds = Math.Min((double) limit, time - latest.Time) / 1000d;
				bool ignored;
				return add(latest.Payload, scale((T) source.Fetch(time, out ignored), (float) seconds));
			};
		}

		/// <summary>
		/// Same as the unsnapped extrapolator, except that a snap test on (previous, latest)
		/// returns the latest payload unchanged when the jump is too large to smooth.
		/// </summary>
		private static AreaCallback<T> CreateExtrapolator<T>(Func<T, T, T> add, Func<T, float, T> scale, Func<T, T, bool> snap, float limit = MaxExtrapolation) {
			return (TimedValue<T> latest, TimedValue<T> previous, double time, out bool extrapolated) => {
				if (previous.IsEmpty() || previous.Time == latest.Time || snap(previous.Payload, latest.Payload)) {
					extrapolated = false;
					return latest.Payload;
				}
				extrapolated = true;
				double span = latest.Time - previous.Time;
				if (span < 1d) {
					return latest.Payload;
				}
				double factor = Math.Min((double) limit, time - latest.Time) / span;
				T velocity = add(latest.Payload, scale(previous.Payload, -1f));
				return add(latest.Payload, scale(velocity, (float) factor));
			};
		}

		/// <summary>
		/// Time-aware variant whose snap test also receives the time being sampled.
		/// </summary>
		private static AreaCallback<T> CreateExtrapolator<T>(Func<T, T, T> add, Func<T, float, T> scale, Func<double, T, T, bool> snap, float limit = MaxExtrapolation) {
			return (TimedValue<T> latest, TimedValue<T> previous, double time, out bool extrapolated) => {
				if (previous.IsEmpty() || previous.Time == latest.Time || snap(time, previous.Payload, latest.Payload)) {
					extrapolated = false;
					return latest.Payload;
				}
				extrapolated = true;
				double span = latest.Time - previous.Time;
				if (span < 1d) {
					return latest.Payload;
				}
				double factor = Math.Min((double) limit, time - latest.Time) / span;
				T velocity = add(latest.Payload, scale(previous.Payload, -1f));
				return add(latest.Payload, scale(velocity, (float) factor));
			};
		}

		/// <summary>
		/// Linear interpolation between two samples without a snap test. progress is not clamped,
		/// so a time past to extends the line. Example: from 10 at t=0 and to 20 at t=100 give
		/// 10*0.75 + 20*0.25 = 12.5 at time 25, and 25 at time 150.
		/// </summary>
		private static StatisticsMerge<T> CreateInterpolator<T>(Func<T, T, T> add, Func<T, float, T> scale) {
			return (TimedValue<T> from, TimedValue<T> to, double time, out bool extrapolated) => {
				extrapolated = true;
				double start = from.Time;
				double end = to.Time;
				// Equal timestamps leave nothing to interpolate, so the newer payload is returned.
				if (end == start) {
					return to.Payload;
				}
				double span = end - start;
				if (span < 1d) {
					return to.Payload;
				}
				float progress = (float) ((time - start) / span);
				float rest = 1f - progress;
				return add(scale(from.Payload, rest), scale(to.Payload, progress));
			};
		}

		/// <summary>
		/// Float form of the unsnapped interpolator, using plain float arithmetic.
		/// </summary>
		private static float InterpolateFloat(TimedValue<float> from, TimedValue<float> to, double time, out bool extrapolated) {
			extrapolated = true;
			double start = from.Time;
			double end = to.Time;
			if (end == start) {
				return to.Payload;
			}
			double span = end - start;
			if (span < 1d) {
				return to.Payload;
			}
			float progress = (float) ((time - start) / span);
			float rest = 1f - progress;
			return from.Payload * rest + to.Payload * progress;
		}

		/// <summary>
		/// Snapped interpolator: when snap reports a jump it returns from's payload, not to's, and
		/// marks the result as not extrapolated. Equal timestamps fall into the span &lt; 1 check
		/// and return to's payload.
		/// </summary>
		private static StatisticsMerge<T> CreateInterpolator<T>(Func<T, T, T> add, Func<T, float, T> scale, Func<T, T, bool> snap) {
			return (TimedValue<T> from, TimedValue<T> to, double time, out bool extrapolated) => {
				if (snap(from.Payload, to.Payload)) {
					extrapolated = false;
					return from.Payload;
				}
				extrapolated = true;
				double start = from.Time;
				double span = to.Time - start;
				if (span < 1d) {
					return to.Payload;
				}
				float progress = (float) ((time - start) / span);
				float rest = 1f - progress;
				return add(scale(from.Payload, rest), scale(to.Payload, progress));
			};
		}

		/// <summary>
		/// Time-aware variant whose snap test also receives the time being sampled.
		/// </summary>
		private static StatisticsMerge<T> CreateInterpolator<T>(Func<T, T, T> add, Func<T, float, T> scale, Func<double, T, T, bool> snap) {
			return (TimedValue<T> from, TimedValue<T> to, double time, out bool extrapolated) => {
				if (snap(time, from.Payload, to.Payload)) {
					extrapolated = false;
					return from.Payload;
				}
				extrapolated = true;
				double start = from.Time;
				double span = to.Time - start;
				if (span < 1d) {
					return to.Payload;
				}
				float progress = (float) ((time - start) / span);
				float rest = 1f - progress;
				return add(scale(from.Payload, rest), scale(to.Payload, progress));
			};
		}

		/// <summary>
		/// Takes incoming only when its timestamp equals time exactly; at any other time it returns
		/// current, so values are never blended.
		/// </summary>
		public static T PickLatest<T>(TimedValue<T> current, TimedValue<T> incoming, double time, out bool extrapolated) {
			extrapolated = false;
			if (incoming.Time == time) {
				return incoming.Payload;
			}
			return current.Payload;
		}

		/// <summary>
		/// Always keeps current's payload and ignores incoming and time.
		/// </summary>
		public static T KeepCurrent<T>(TimedValue<T> current, TimedValue<T> incoming, double time, out bool extrapolated) {
			extrapolated = false;
			return current.Payload;
		}

		/// <summary>
		/// While running, adds the time since current's stamp, divided by 1000, to elapsed; the
		/// other sample is ignored. Example: elapsed 5 stamped at 2000 and sampled at 3500 gives 5
		/// + 1.5 = 6.5. A stopped tracker returns 5.
		/// </summary>
		private static Pair<float, bool> AdvanceRunningTime(TimedValue<Pair<float, bool>> current, TimedValue<Pair<float, bool>> other, double time, out bool extrapolated) {
			extrapolated = true;
			bool running = current.Payload.Second;
			float elapsed = current.Payload.First;
			if (running) {
				double delta = (time - current.Time) / 1000d;
				elapsed += (float) delta;
			}
			return PairFactory.Create<float, bool>(elapsed, running);
		}

		/// <summary>
		/// Reports a change whenever current holds a value whose running flag is set, so a running
		/// tracker is reported at every check.
		/// </summary>
		private static bool IsTrackerRunning(TimedValue<Pair<float, bool>> current, TimedValue<Pair<float, bool>> previous, double time) {
			if (current.IsEmpty() && previous.IsEmpty()) {
				return false;
			}
			return current.HasValue() && current.Payload.Second;
		}

		/// <summary>
		/// While running, counts remaining down by the elapsed time divided by 1000 and holds it at
		/// zero once it runs out. Example: remaining 2 with 3000 elapsed gives -1, which becomes 0.
		/// Reaching zero leaves the running flag true and marks the result as not extrapolated.
		/// </summary>
		private static CountdownSnapshot<float, float, bool> CountDownClamped(TimedValue<CountdownSnapshot<float, float, bool>> current, TimedValue<CountdownSnapshot<float, float, bool>> other, double time, out bool extrapolated) {
			extrapolated = true;
			bool running = current.Payload.Third;
			float remaining = current.Payload.Second;
			if (running) {
				double delta = (time - current.Time) / 1000d;
				remaining -= (float) delta;
				if (remaining <= 0f) {
					remaining = 0f;
					running = true;
					extrapolated = false;
				}
			}
			return PairFactory.Create<float, float, bool>(current.Payload.First, remaining, running);
		}

		/// <summary>
		/// Example: remaining 1 with 1500 elapsed returns -0.5 with running false, and the result
		/// is marked as not extrapolated.
		/// </summary>
		private static CountdownSnapshot<float, float, bool> CountDownStopping(TimedValue<CountdownSnapshot<float, float, bool>> current, TimedValue<CountdownSnapshot<float, float, bool>> other, double time, out bool extrapolated) {
			extrapolated = true;
			bool running = current.Payload.Third;
			float remaining = current.Payload.Second;
			if (running) {
				double delta = (time - current.Time) / 1000d;
				remaining -= (float) delta;
				if (remaining <= 0f) {
					running = false;
					extrapolated = false;
				}
			}
			return PairFactory.Create<float, float, bool>(current.Payload.First, remaining, running);
		}

		/// <summary>
		/// True while the projected remaining time, remaining minus elapsed/1000, is still at least
		/// zero. A remaining of 2 stamped at 1000 stays pending until time 3000.
		/// </summary>
		private static bool IsCountdownPending(TimedValue<CountdownSnapshot<float, float, bool>> current, TimedValue<CountdownSnapshot<float, float, bool>> previous, double time) {
			if (current.IsEmpty() && previous.IsEmpty()) {
				return false;
			}
			if (current.HasValue()) {
				double delta = (time - current.Time) / 1000d;
				return current.Payload.Second - delta >= 0d;
			}
			return false;
		}

		/// <summary>
		/// Apart from the empty check, previous and time play no part.
		/// </summary>
		private static bool IsCountdownRunning(TimedValue<CountdownSnapshot<float, float, bool>> current, TimedValue<CountdownSnapshot<float, float, bool>> previous, double time) {
			if (current.IsEmpty() && previous.IsEmpty()) {
				return false;
			}
			return current.HasValue();
		}

		private static bool ReadBool(BinaryReader reader) {
			return reader.ReadBoolean();
		}

		private static void WriteBool(bool val, BinaryWriter writer) {
			writer.Write(val);
		}

		/// <summary>
		/// Custom string format: a 16-bit byte length followed by raw UTF-8 bytes, not
		/// BinaryReader's own length-prefixed string. A null written by WriteString reads back as
		/// an empty string.
		/// </summary>
		private static string ReadString(BinaryReader reader) {
			return utf8noBOM.GetString(reader.ReadBytes((int) reader.ReadUInt16()));
		}

		/// <summary>
		/// Null is written as a zero length, so null and empty strings produce identical bytes.
		/// </summary>
		private static void WriteString(string val, BinaryWriter writer) {
			if (val == null) {
				writer.Write((ushort) 0);
				return;
			}
			byte[] bytes = utf8noBOM.GetBytes(val);
			writer.Write((ushort) bytes.Length);
			writer.Write(bytes);
		}

		/// <summary>
		/// Unlike ReadString, this pair uses BinaryReader.ReadString and
		/// BinaryWriter.Write(string). Their 7-bit-encoded length prefix is a different wire format
		/// from WriteString's.
		/// </summary>
		private static Pair<string, string> ReadStringPair(BinaryReader reader) {
			return PairFactory.Create<string, string>(reader.ReadString(), reader.ReadString());
		}

		private static void WriteStringPair(Pair<string, string> val, BinaryWriter writer) {
			writer.Write(val.First);
			writer.Write(val.Second);
		}

		/// <summary>
		/// Reads an int32 count, then that many key/value string pairs. A negative count yields an
		/// empty list because the loop condition is never true.
		/// </summary>
		private static List<Pair<string, string>> ReadStringPairList(BinaryReader reader) {
			int num = reader.ReadInt32();
			List<Pair<string, string>> list = new List<Pair<string, string>>();
			while (list.Count < num) {
				string key = reader.ReadString();
				list.Add(PairFactory.Create<string, string>(key, reader.ReadString()));
			}
			return list;
		}

		private static void WriteStringPairList(List<Pair<string, string>> val, BinaryWriter writer) {
			writer.Write(val.Count);
			foreach (Pair<string, string> pair in val) {
				writer.Write(pair.First);
				writer.Write(pair.Second);
			}
		}

		private static int ReadInt(BinaryReader reader) {
			return reader.ReadInt32();
		}

		private static void WriteInt(int val, BinaryWriter writer) {
			writer.Write(val);
		}

		private static uint ReadUInt(BinaryReader reader) {
			return reader.ReadUInt32();
		}

		private static void WriteUInt(uint val, BinaryWriter writer) {
			writer.Write(val);
		}

		/// <summary>
		/// Reads back the four bytes that WriteFloat emits through WriteFloatBits.
		/// </summary>
		private static float ReadFloat(BinaryReader reader) {
			return reader.ReadSingle();
		}

		private static void WriteFloat(float val, BinaryWriter writer) {
			WriteFloatBits(writer, val);
		}

		private static long ReadLong(BinaryReader reader) {
			return reader.ReadInt64();
		}

		private static void WriteLong(long val, BinaryWriter writer) {
			writer.Write(val);
		}

		private static double ReadDouble(BinaryReader reader) {
			return reader.ReadDouble();
		}

		private static void WriteDouble(double val, BinaryWriter writer) {
			writer.Write(val);
		}

		private static char ReadChar(BinaryReader reader) {
			return reader.ReadChar();
		}

		private static void WriteChar(char val, BinaryWriter writer) {
			writer.Write(val);
		}

		private static byte ReadByte(BinaryReader reader) {
			return reader.ReadByte();
		}

		private static void WriteByte(byte val, BinaryWriter writer) {
			writer.Write(val);
		}

		/// <summary>
		/// Stored as a single byte, matching the narrowing cast in WriteEnumHc.
		/// </summary>
		private static Kind ReadEnumHc(BinaryReader reader) {
			return (Kind) reader.ReadByte();
		}

		private static void WriteEnumHc(Kind val, BinaryWriter writer) {
			writer.Write((byte) val);
		}

		/// <summary>
		/// The layout is the null flag, an int32 length, then the bytes. The length is checked at
		/// one byte per element before reading.
		/// </summary>
		private static byte[] ReadByteArray(BinaryReader reader) {
			if (NeedsToReadNullCheck(reader)) {
				int count = CheckedCount(reader, reader.ReadInt32(), 1);
				return reader.ReadBytes(count);
			}
			return null;
		}

		private static void WriteByteArray(byte[] val, BinaryWriter writer) {
			if (WriteNullCheck(val, writer)) {
				writer.Write(val.Length);
				writer.Write(val);
			}
		}

		/// <summary>
		/// X then Y, matching WriteGridPoint.
		/// </summary>
		private static GridPoint ReadGridPoint(BinaryReader reader) {
			int num2 = reader.ReadInt32();
			int num = reader.ReadInt32();
			return new GridPoint(num2, num);
		}

		private static void WriteGridPoint(GridPoint val, BinaryWriter writer) {
			writer.Write(val.X);
			writer.Write(val.Y);
		}

		/// <summary>
		/// A value-type pair that still carries a null flag in its layout. WriteTile always writes
		/// false, so the default branch is reached only for a stream that has the flag set.
		/// </summary>
		private static GridPoint2 ReadTile(BinaryReader reader) {
			if (NeedsToReadNullCheck(reader)) {
				int first = reader.ReadInt32();
				int second = reader.ReadInt32();
				return (GridPoint2) PairFactory.Create<int, int>(first, second);
			}
			return default(GridPoint2);
		}

		/// <summary>
		/// The leading false keeps the shape that ReadTile expects.
		/// </summary>
		private static void WriteTile(GridPoint2 val, BinaryWriter writer) {
			writer.Write(false);
			writer.Write(val.X);
			writer.Write(val.Y);
		}

		private static ShortPoint ReadShortPair(BinaryReader reader) {
			short num2 = reader.ReadInt16();
			short num = reader.ReadInt16();
			return new ShortPoint(num2, num);
		}

		private static void WriteShortPair(ShortPoint val, BinaryWriter writer) {
			writer.Write(val.X);
			writer.Write(val.Y);
		}

		private static short ReadShort(BinaryReader reader) {
			return reader.ReadInt16();
		}

		private static void WriteShort(short val, BinaryWriter writer) {
			writer.Write(val);
		}

		/// <summary>
		/// Layout: flag, int32, then two floats written through WriteFloatBits.
		/// </summary>
		private static CountdownSnapshot<int, float, float> ReadFloatTriple(BinaryReader reader) {
			if (NeedsToReadNullCheck(reader)) {
				int first = reader.ReadInt32();
				float second = reader.ReadSingle();
				float third = reader.ReadSingle();
				return PairFactory.Create<int, float, float>(first, second, third);
			}
			return default(CountdownSnapshot<int, float, float>);
		}

		private static void WriteFloatTriple(CountdownSnapshot<int, float, float> val, BinaryWriter writer) {
			writer.Write(false);
			writer.Write(val.First);
			WriteFloatBits(writer, val.Second);
			WriteFloatBits(writer, val.Third);
		}

		/// <summary>
		/// Layout: flag, int32, two floats, then a bool saying whether a string in BinaryWriter
		/// format follows. When no string follows, the result's string is null.
		/// </summary>
		private static Quad<int, float, float, string> ReadQuad(BinaryReader reader) {
			if (NeedsToReadNullCheck(reader)) {
				int first = reader.ReadInt32();
				float second = reader.ReadSingle();
				float third = reader.ReadSingle();
				bool hasText = reader.ReadBoolean();
				string text = null;
				if (hasText) {
					text = reader.ReadString();
				}
				return PairFactory.Create<int, float, float, string>(first, second, third, text);
			}
			return default(Quad<int, float, float, string>);
		}

		/// <summary>
		/// The Fourth string is optional, so null is marked with a false flag and is never passed
		/// to BinaryWriter.Write(string).
		/// </summary>
		private static void WriteQuad(Quad<int, float, float, string> val, BinaryWriter writer) {
			writer.Write(false);
			writer.Write(val.First);
			WriteFloatBits(writer, val.Second);
			WriteFloatBits(writer, val.Third);
			if (val.Fourth == null) {
				writer.Write(false);
				return;
			}
			writer.Write(true);
			writer.Write(val.Fourth);
		}

		/// <summary>
		/// Despite the name, the layout is float, float, bool after the flag. It carries the
		/// countdown snapshot used by CreateSender.
		/// </summary>
		private static CountdownSnapshot<float, float, bool> ReadBoolFloatPair(BinaryReader reader) {
			if (NeedsToReadNullCheck(reader)) {
				float first = reader.ReadSingle();
				float second = reader.ReadSingle();
				bool third = reader.ReadBoolean();
				return PairFactory.Create<float, float, bool>(first, second, third);
			}
			return default(CountdownSnapshot<float, float, bool>);
		}

		/// <summary>
		/// The byte order must match ReadBoolFloatPair: flag, two floats, then the bool.
		/// </summary>
		private static void WriteBoolFloatPair(CountdownSnapshot<float, float, bool> val, BinaryWriter writer) {
			writer.Write(false);
			WriteFloatBits(writer, val.First);
			WriteFloatBits(writer, val.Second);
			writer.Write(val.Third);
		}

		/// <summary>
		/// Layout: flag, a float elapsed value, then a bool running flag, matching the snapshot
		/// that the tracker sender sends.
		/// </summary>
		private static Pair<float, bool> ReadFloatBoolPair(BinaryReader reader) {
			if (NeedsToReadNullCheck(reader)) {
				float first = reader.ReadSingle();
				bool second = reader.ReadBoolean();
				return PairFactory.Create<float, bool>(first, second);
			}
			return default(Pair<float, bool>);
		}

		private static void WriteFloatBoolPair(Pair<float, bool> val, BinaryWriter writer) {
			writer.Write(false);
			WriteFloatBits(writer, val.First);
			writer.Write(val.Second);
		}

		/// <summary>
		/// Layout: flag, then two single bytes.
		/// </summary>
		private static Pair<byte, byte> ReadBytePair(BinaryReader reader) {
			if (NeedsToReadNullCheck(reader)) {
				byte first = reader.ReadByte();
				byte second = reader.ReadByte();
				return PairFactory.Create<byte, byte>(first, second);
			}
			return default(Pair<byte, byte>);
		}

		private static void WriteBytePair(Pair<byte, byte> val, BinaryWriter writer) {
			writer.Write(false);
			writer.Write(val.First);
			writer.Write(val.Second);
		}

		/// <summary>
		/// Three floats in X, Y, Z order, as WriteVector3 writes them.
		/// </summary>
		private static Vector3 ReadVector3(BinaryReader reader) {
			float num = reader.ReadSingle();
			float num2 = reader.ReadSingle();
			float z = reader.ReadSingle();
			return new Vector3(num, num2, z);
		}

		private static void WriteVector3(Vector3 val, BinaryWriter writer) {
			WriteFloatBits(writer, val.X);
			WriteFloatBits(writer, val.Y);
			WriteFloatBits(writer, val.Z);
		}

		/// <summary>
		/// The count is a 16-bit prefix, so at most 65535 entries fit; each entry is followed by
		/// twelve bytes.
		/// </summary>
		private static List<Vector3> ReadVector3List(BinaryReader reader) {
			int num = reader.ReadUInt16();
			List<Vector3> list = new List<Vector3>(num);
			for (int i = 0; i < num; i++) {
				list.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
			}
			return list;
		}

		private static void WriteVector3List(List<Vector3> val, BinaryWriter writer) {
			writer.Write((ushort) val.Count);
			foreach (Vector3 vector in val) {
				WriteFloatBits(writer, vector.X);
				WriteFloatBits(writer, vector.Y);
				WriteFloatBits(writer, vector.Z);
			}
		}

		/// <summary>
		/// Five one-byte bools in the order Left, Top, Right, Bottom, Center; WriteFlags must keep
		/// the same order.
		/// </summary>
		private static HardRock.CellMask ReadFlags(BinaryReader reader) {
			return new HardRock.CellMask {
				Left = reader.ReadBoolean(),
				Top = reader.ReadBoolean(),
				Right = reader.ReadBoolean(),
				Bottom = reader.ReadBoolean(),
				Center = reader.ReadBoolean()
			};
		}

		private static void WriteFlags(HardRock.CellMask val, BinaryWriter writer) {
			writer.Write(val.Left);
			writer.Write(val.Top);
			writer.Write(val.Right);
			writer.Write(val.Bottom);
			writer.Write(val.Center);
		}

		/// <summary>
		/// Four bytes in R, G, B, A order, matching WriteColor.
		/// </summary>
		private static Color ReadColor(BinaryReader reader) {
			byte r = reader.ReadByte();
			int g = (int) reader.ReadByte();
			int b = (int) reader.ReadByte();
			int a = (int) reader.ReadByte();
			return new Color((int) r, g, b, a);
		}

		private static void WriteColor(Color val, BinaryWriter writer) {
			writer.Write(val.R);
			writer.Write(val.G);
			writer.Write(val.B);
			writer.Write(val.A);
		}

		/// <summary>
		/// An int32 count, then X and Y for each tile, with no per-tile null flag, unlike
		/// WriteTile. The set's enumeration order decides the byte order.
		/// </summary>
		private static void WriteTileSet(HashSet<GridPoint2> val, BinaryWriter writer) {
			writer.Write(val.Count);
			foreach (GridPoint2 tile in val) {
				writer.Write(tile.X);
				writer.Write(tile.Y);
			}
		}

		/// <summary>
		/// Uses the default GridPoint2 comparer. Duplicate tiles in the stream collapse into
		/// one entry.
		/// </summary>
		private static HashSet<GridPoint2> ReadTileSet(BinaryReader reader) {
			int num = reader.ReadInt32();
			HashSet<GridPoint2> hashSet = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
			// All num pairs are read even when some collapse, so the stream position stays aligned
			// with what WriteTileSet wrote.
			for (int i = 0; i < num; i++) {
				int first = reader.ReadInt32();
				int second = reader.ReadInt32();
				hashSet.Add((GridPoint2) PairFactory.Create<int, int>(first, second));
			}
			return hashSet;
		}

		/// <summary>
		/// An int32 count, then X and Y floats for each vector: eight bytes each, which is the
		/// element size that ReadVector2List checks.
		/// </summary>
		private static void WriteVector2List(List<Vector2> val, BinaryWriter writer) {
			writer.Write(val.Count);
			foreach (Vector2 vector in val) {
				WriteFloatBits(writer, vector.X);
				WriteFloatBits(writer, vector.Y);
			}
		}

		private static List<Vector2> ReadVector2List(BinaryReader reader) {
			int num = CheckedCount(reader, reader.ReadInt32(), 8);
			List<Vector2> list = new List<Vector2>(num);
			for (int i = 0; i < num; i++) {
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				list.Add(new Vector2(x, y));
			}
			return list;
		}

		/// <summary>
		/// -1 marks a null list, as WriteIntList writes it; any other negative count throws in
		/// CheckedCount.
		/// </summary>
		private static List<int> ReadIntList(BinaryReader reader) {
			int num = reader.ReadInt32();
			if (num == -1) {
				return null;
			}
			num = CheckedCount(reader, num, 4);
			List<int> list = new List<int>(num);
			for (int i = 0; i < num; i++) {
				list.Add(reader.ReadInt32());
			}
			return list;
		}

		private static void WriteIntList(List<int> val, BinaryWriter writer) {
			if (val == null) {
				writer.Write(-1);
				return;
			}
			writer.Write(val.Count);
			foreach (int val2 in val) {
				writer.Write(val2);
			}
		}

		/// <summary>
		/// Same layout as the int list, with the floats read back from WriteFloatBits output.
		/// </summary>
		private static List<float> ReadFloatList(BinaryReader reader) {
			int num = reader.ReadInt32();
			if (num == -1) {
				return null;
			}
			num = CheckedCount(reader, num, 4);
			List<float> list = new List<float>(num);
			for (int i = 0; i < num; i++) {
				list.Add(reader.ReadSingle());
			}
			return list;
		}

		private static void WriteFloatList(List<float> val, BinaryWriter writer) {
			if (val == null) {
				writer.Write(-1);
				return;
			}
			writer.Write(val.Count);
			foreach (float val2 in val) {
				WriteFloatBits(writer, val2);
			}
		}

		/// <summary>
		/// Layout: rows, columns, then rows*columns int32 values in row-major order. A row count of
		/// -1 means null, and no column count follows it. Example: a 3 x 4 grid needs 12 values, or
		/// 48 bytes, which is checked before allocation.
		/// </summary>
		private static int[,] ReadIntGrid(BinaryReader reader) {
			int num = reader.ReadInt32();
			if (num == -1) {
				return null;
			}
			int num2 = reader.ReadInt32();
			if (num < 0 || num2 < 0) {
				throw new InvalidDataException("Negative grid dimension " + num + "x" + num2);
			}
			// The product is formed in long so that large dimensions cannot wrap before the check.
			// The returned count is not needed here.
			CheckedCount(reader, (long) num * num2, 4);
			int[,] array = new int[num, num2];
			for (int i = 0; i < num; i++) {
				for (int j = 0; j < num2; j++) {
					int num3 = reader.ReadInt32();
					array[i, j] = num3;
				}
			}
			return array;
		}

		/// <summary>
		/// Writes rows, columns, then the cells with the column index varying fastest, which is the
		/// order ReadIntGrid fills them in.
		/// </summary>
		private static void WriteIntGrid(int[,] val, BinaryWriter writer) {
			if (val == null) {
				writer.Write(-1);
				return;
			}
			if (val.Rank != 2) {
				throw new RankException("Only Rank 2 arrays supported atm");
			}
			writer.Write(val.GetLength(0));
			writer.Write(val.GetLength(1));
			for (int i = 0; i < val.GetLength(0); i++) {
				for (int j = 0; j < val.GetLength(1); j++) {
					int value = val[i, j];
					writer.Write(value);
				}
			}
		}

		/// <summary>
		/// Layout: statistic byte, operation byte, a constant true, target X and Y as int32, the
		/// amount as float bits, then an int32 filter length and that many int32 values. A null
		/// filter is written as length 0.
		/// </summary>
		private static void WriteStatistic(StatisticsUpdate.StatisticsUpdateData val, BinaryWriter writer) {
			writer.Write((byte) val.Statistic);
			writer.Write((byte) (int) val.Operation);
			writer.Write(true);
			writer.Write(val.Target.X);
			writer.Write(val.Target.Y);
			WriteFloatBits(writer, val.Amount);
			if (val.ValueFilter == null) {
				writer.Write(0);
				return;
			}
			writer.Write(val.ValueFilter.Length);
			// ObjectLookup.ForEach is given a callback that writes one int32 to the writer passed
			// alongside it. The reader expects Length values after the count.
			ObjectLookup.ForEach<int, BinaryWriter>(val.ValueFilter, (value, output) => output.Write(value), writer);
		}

		/// <summary>
		/// Mirrors WriteStatistic. A filter length of zero or less yields the shared EmptyFilter,
		/// so a null filter comes back as EmptyFilter, not null.
		/// </summary>
		private static StatisticsUpdate.StatisticsUpdateData ReadStatistic(BinaryReader reader) {
			StatisticsUpdate.StatisticsUpdateData result = default(StatisticsUpdate.StatisticsUpdateData);
			result.Statistic = (GameEngine.StatisticsType) reader.ReadByte();
			result.Operation = (StatisticsCategory) reader.ReadByte();
			// Consumes the constant flag that WriteStatistic writes; its value is not used.
			reader.ReadBoolean();
			result.Target.X = reader.ReadInt32();
			result.Target.Y = reader.ReadInt32();
			result.Amount = reader.ReadSingle();
			int num = reader.ReadInt32();
			if (num > 0) {
				// The array is sized from the checked count, and the loop then reads exactly num
				// values.
				result.ValueFilter = new int[CheckedCount(reader, num, 4)];
				for (int i = 0; i < num; i++) {
					result.ValueFilter[i] = reader.ReadInt32();
				}
			} else {
				result.ValueFilter = StatisticsUpdate.StatisticsUpdateData.EmptyFilter;
			}
			return result;
		}

		/// <summary>
		/// Any negative count returns null; WriteByteArrayMap writes -1 for that case. Each entry
		/// is at least 9 bytes (an int32 key, one byte and an int32 length), which is the element
		/// size given to CheckedCount. Each byte array length is checked again before its bytes are
		/// read.
		/// </summary>
		private static Dictionary<int, Pair<byte, byte[]>> ReadByteArrayMap(BinaryReader reader) {
			int num = reader.ReadInt32();
			if (num < 0) {
				return null;
			}
			num = CheckedCount(reader, num, 9);
			Dictionary<int, Pair<byte, byte[]>> dictionary = new Dictionary<int, Pair<byte, byte[]>>(num);
			for (int i = 0; i < num; i++) {
				int key = reader.ReadInt32();
				byte first = reader.ReadByte();
				int count = CheckedCount(reader, reader.ReadInt32(), 1);
				byte[] second = reader.ReadBytes(count);
				// Dictionary.Add throws ArgumentException if a key repeats in the stream.
				dictionary.Add(key, PairFactory.Create<byte, byte[]>(first, second));
			}
			return dictionary;
		}

		/// <summary>
		/// Entries are written in the dictionary's enumeration order; the reader does not depend on
		/// that order.
		/// </summary>
		private static void WriteByteArrayMap(Dictionary<int, Pair<byte, byte[]>> val, BinaryWriter writer) {
			if (val == null) {
				writer.Write(-1);
				return;
			}
			int count = val.Count;
			writer.Write(count);
			foreach (KeyValuePair<int, Pair<byte, byte[]>> keyValuePair in val) {
				writer.Write(keyValuePair.Key);
				writer.Write(keyValuePair.Value.First);
				writer.Write(keyValuePair.Value.Second.Length);
				writer.Write(keyValuePair.Value.Second);
			}
		}
	}
}
