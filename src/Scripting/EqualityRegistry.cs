using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Contracts;
using Core;
using Discord;
using Effects;
using GameEngine;
using Protocols;
using Rendering;
using Statistics;

namespace Scripting {
	/// <summary>
	/// Container class for default equality comparers.
	/// </summary>
	public static class EqualityRegistry {

		/// <summary>
		/// Starts true so the first call to RegisterComparers runs the registrations and every
		/// later call returns at once.
		/// </summary>
		private static bool none = true;

		/// <summary>
		/// Installs the comparers into the DelegateEqualityComparer custom type handler.
		/// </summary>
		public static void RegisterComparers() {
			if(!none) {
				return;
			}
			// Cleared before registering because each SetEqualsFunc call below touches another
			// DelegateEqualityComparer<T> and runs its static constructor, which calls back into
			// RegisterComparers; the flag stops that from recursing.
			none = false;
			DelegateEqualityComparer<String>.SetEqualsFunc((x, y) => x == y);
			// This overload takes a one-argument function, so it sets the hash function rather
			// than the equality test.
			DelegateEqualityComparer<String>.SetEqualsFunc(x => x.GetHashCode());
			DelegateEqualityComparer<StatisticsType>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<StatisticsType>.SetEqualsFunc(x => (Byte) x);
			DelegateEqualityComparer<AchievementID>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<AchievementID>.SetEqualsFunc(x => (UInt16) x);
			DelegateEqualityComparer<ItemKind>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<ItemKind>.SetEqualsFunc(x => (Byte) x);

			DelegateEqualityComparer<UInt16>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<UInt16>.SetEqualsFunc(x => x);
			DelegateEqualityComparer<Byte>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<Byte>.SetEqualsFunc(x => x);
			DelegateEqualityComparer<Int64>.SetEqualsFunc((x, y) => x == y);
			// Casting to Int32 keeps only the low 32 bits, so values that differ only in the high
			// bits share a hash; equality still tells them apart.
			DelegateEqualityComparer<Int64>.SetEqualsFunc(x => (Int32) x);
			DelegateEqualityComparer<AnimationData.Type>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<AnimationData.Type>.SetEqualsFunc(x => (Int32) x);
			DelegateEqualityComparer<UInt64>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<UInt64>.SetEqualsFunc(x => (Int32) x);
			// Handlers are matched by reference, so two separate handler instances are different
			// keys even if they behave the same.
			DelegateEqualityComparer<CellRules.RuleHandler>.SetEqualsFunc((x, y) => Object.ReferenceEquals(x, y));
			DelegateEqualityComparer<CellRules.RuleHandler>.SetEqualsFunc(x => x.GetHashCode());
			DelegateEqualityComparer<AnimationCache.CacheKey>.SetEqualsFunc(AnimationCache.CacheKey.AreEqual);
			DelegateEqualityComparer<AnimationCache.CacheKey>.SetEqualsFunc(x => x.GetHashCode());

			DelegateEqualityComparer<Int32>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<Int32>.SetEqualsFunc(x => x);
			DelegateEqualityComparer<SortOrder>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<SortOrder>.SetEqualsFunc(x => (Int32) x);
			DelegateEqualityComparer<CullMode>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<CullMode>.SetEqualsFunc(x => (Int32) x);
			DelegateEqualityComparer<Pair<GridPoint2, MapGenerator.Direction>>.SetEqualsFunc((x, y) => x.First.X == y.First.X && x.First.Y == y.First.Y && x.Second == y.Second);
			DelegateEqualityComparer<Pair<GridPoint2, MapGenerator.Direction>>.SetEqualsFunc(x => HashCombiner.Combine(x.First.X, HashCombiner.Combine(x.First.Y, (Int32) x.Second)));
			// GridPoint2 gets a ready-made comparer instead of delegates; Default returns it
			// directly without checking equalsFunc or hashFunc.
			DelegateEqualityComparer<GridPoint2>.DefaultComparer = EqualityComparer<GridPoint2>.Default;
			DelegateEqualityComparer<Microsoft.Xna.Framework.Color>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<Microsoft.Xna.Framework.Color>.SetEqualsFunc(x => (Int32) x.PackedValue);
			DelegateEqualityComparer<Kind>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<Kind>.SetEqualsFunc(x => (Int32) x);
			DelegateEqualityComparer<Microsoft.Xna.Framework.Vector4>.SetEqualsFunc((x, y) => x == y);
			DelegateEqualityComparer<Microsoft.Xna.Framework.Vector4>.SetEqualsFunc(x => x.GetHashCode());
			DelegateEqualityComparer<RenderFlags>.SetEqualsFunc((x, y) => x == y);
			// Going through UInt32 first lets flag values above Int32.MaxValue wrap into a
			// negative hash instead of failing the conversion.
			DelegateEqualityComparer<RenderFlags>.SetEqualsFunc(x => (Int32) ((UInt32) x));
			// Types are compared by their UnderlyingSystemType, so two Type objects for the same
			// runtime type count as one key.
			DelegateEqualityComparer<System.Type>.SetEqualsFunc((x, y) => Object.ReferenceEquals(x.UnderlyingSystemType, y.UnderlyingSystemType));
			DelegateEqualityComparer<System.Type>.SetEqualsFunc(x => RuntimeHelpers.GetHashCode(x.UnderlyingSystemType));
		}
	}

	/// <summary>
	/// Custom equality comparer type for classes and structs that allows definition of custom equality and hash code behavior.
	/// </summary>
	/// <typeparam name="T0">Type</typeparam>
	public class DelegateEqualityComparer<T0> : IEqualityComparer<T0> {

		/// <summary>
		/// Default hasher set for type T0
		/// </summary>
		internal static IEqualityComparer<T0> DefaultComparer = null;

		private static Func<T0, T0, bool> equalsFunc;

		/// <summary>
		/// Any first use of a closed DelegateEqualityComparer&lt;T&gt; triggers full registration,
		/// so callers never need to call RegisterComparers themselves.
		/// </summary>
		static DelegateEqualityComparer() {
			EqualityRegistry.RegisterComparers();
		}

		/// <summary>
		/// Provides the default equality test to use for objects of Type T0. If the type has operators for performing an equality test, the equivalent logic should be defined here.
		/// </summary>
		public static void SetEqualsFunc(Func<T0, T0, bool> equals) {
			equalsFunc = equals;
		}

		private static Func<T0, int> hashFunc = null;

		/// <summary>
		/// Provides the default hash code generator to use for objects of Type T0. In most cases, this just returns the builtin GetHashCode unless some customization is used.
		/// </summary>
		public static void SetEqualsFunc(Func<T0, int> hash) {
			hashFunc = hash;
		}

		/// <summary>
		/// Returns the default equality comparer for type T0.
		/// </summary>
		public static IEqualityComparer<T0> Default() {
			// Once built, the comparer is cached, so later changes to equalsFunc or hashFunc are
			// read by the same instance because Equals and GetHashCode read the static fields on
			// every call.
			if(DefaultComparer != null) {
				return DefaultComparer;
			}
			// Both functions must be set; with only one of them this returns null and logs at Info
			// level, and callers must handle the null.
			if(equalsFunc != null && hashFunc != null) {
				DefaultComparer = new DelegateEqualityComparer<T0>();
				return DefaultComparer;
			}
			Log.Write(String.Format("Missing DefaultEq for type {0}", typeof(T0).FullName), Log.LogLevel.Info);
			return null;
		}

		/// <summary>
		/// Performs the registered equality test.
		/// </summary>
		public bool Equals(T0 x, T0 y) {
			// The instance holds no state; every instance for the same T shares the static
			// functions.
			return equalsFunc(x, y);
		}

		/// <summary>
		/// Returns the registered hash code.
		/// </summary>
		public int GetHashCode(T0 value) {
			return hashFunc(value);
		}

	}

	/// <summary>
	/// Custom equality comparer type for reference classes that are compared by reference only.
	/// </summary>
	public class IdentityComparer<T> : IEqualityComparer<T> where T: class {
		/// <summary>
		/// Common static instance for reference equality comparer of type T.
		/// </summary>
		public static readonly IEqualityComparer<T> Instance = new IdentityComparer<T>();

		/// <summary>
		/// Performs reference equality test.
		/// </summary>
		public bool Equals(T x, T y) {
			return Object.ReferenceEquals(x, y);
		}

		/// <summary>
		/// Returns reference hash code.
		/// </summary>
		public int GetHashCode(T value) {
			// Uses the object's identity hash, ignoring any GetHashCode override, to stay
			// consistent with ReferenceEquals.
			return RuntimeHelpers.GetHashCode(value);
		}

	}
}
