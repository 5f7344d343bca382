/*
 * Declares shared value shapes, enums and priority-collection contracts, and loads one embedded
 * resource into a byte array once, the first time EmbeddedData is touched.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Contracts
{
    internal static class EmbeddedData
    {
        /// <summary>
        /// The localisation table, embedded in the assembly under the name "EmbeddedData.bytes".
        /// </summary>
        public static readonly byte[] bytes;

        /// <summary>
        /// Runs once, before the first read of bytes, copying the whole resource stream into a
        /// MemoryStream and then into an array. If no resource has that name,
        /// GetManifestResourceStream returns null, CopyTo throws, and the type fails to initialise
        /// on every later access.
        /// </summary>
        static EmbeddedData()
        {
            using var stream = new System.IO.MemoryStream();
            typeof(EmbeddedData).Assembly.GetManifestResourceStream("EmbeddedData.bytes").CopyTo(stream);
            bytes = stream.ToArray();
        }
    }

    public struct GlyphLayout
    {
        public float advance;
        public Vector2 origin;
        public Vector2 extent;
    }

    public interface IIndexedValue
    {
        int Index { get; set; }
        int Count { get; set; }
    }

    /// <summary>
    /// Items are ordered by a separate TKey priority, not by the item itself. Because TKey is
    /// contravariant, a collection keyed by a broader comparable type can stand in where a narrower
    /// key type is expected.
    /// </summary>
    public interface ISortedCollection<T, in TKey> : IEnumerable<T>, IEnumerable where TKey : IComparable<TKey>
    {
        void Enqueue(T item, TKey priority);
        T Dequeue();
        void Clear();
        bool Contains(T item);
        void Remove(T item);
        void UpdatePriority(T item, TKey priority);
        T First { get; }
        int Count { get; }
    }

    /// <summary>
    /// Extends the sorted collection with explicit capacity control and an Update that takes only
    /// the item, with no new priority.
    /// </summary>
    internal interface IExtendedList<T, in TKey> : ISortedCollection<T, TKey>, IEnumerable<T>, IEnumerable where TKey : IComparable<TKey>
    {
        void Resize(int capacity);
        int Capacity { get; }

        void Update(T item);
    }

    /// <summary>
    /// Several names share a value: Unknown and Default are 0, Up and Primary are 1, Cancel and
    /// Back are 6, Last and Count are 9. Aliased names compare equal, and ToString may give either
    /// one. Count is 9, the number of distinct values 0 through 8, so it can size an array indexed
    /// by key.
    /// </summary>
    public enum InputKey
    {
        Unknown = 0,
        Default = 0,
        Up = 1,
        Primary = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        Confirm = 5,
        Cancel = 6,
        Back = 6,
        Pause = 7,
        Menu = 8,
        Last = 9,
        Count = 9,
    }

    public enum BlendMode
    {
        Opaque = 0,
        AlphaBlend = 1,
        Additive = 2,
    }

    public struct Transform2D
    {
        public float rotation;
        public Vector2 offset;
    }

    /// <summary>
    /// How far a compression step flushes its output (ZStream).
    /// </summary>
    public enum TextureFormat
    {
        None = 0,
        Partial = 1,
        Sync = 2,
        Full = 3,
        Finish = 4,
    }

    /// <summary>
    /// Which way a compression stream works: Write compresses, Read decompresses.
    /// </summary>
    public enum Visibility
    {
        Write = 0,
        Read = 1,
    }

    internal enum ImageKind
    {
        Png = 0,
        Jpeg = 1,
        Bmp = 2,
        Raw = 3,
    }

    internal enum SortMode
    {
        Ascending = 0,
        Descending = 1,
        None = 2,
    }
}
