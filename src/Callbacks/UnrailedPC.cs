/*
 * Declares the contracts, value types and callback signatures used across several namespaces. The
 * interfaces cover network session and room control, per-item serialization, positioned and
 * movable objects, entities and composites. The enums have fixed numeric values, and the structs
 * are plain fields, four of them carrying fixed-length string fields for native interop. Nothing
 * here holds behavior. Field order in the interop structs sets their sequential layout, and
 * several accessor pairs are written as methods marked SpecialName rather than as properties.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Callbacks
{
    /// <summary>
    /// Gathers session, room and transport operations behind one interface. The Send and Write
    /// chunk methods share a channel, array, offset, length and reliable-flag shape, and the tagged
    /// and indexed variants add one trailing int.
    /// </summary>
    public interface IController
    {
        bool IsReady();

        int GetSessionKeyLength();

        bool CanAccept(int count);

        int GetLastErrorCode();

        bool HasPending();

        void Subscribe(System.Action<bool> callback);

        void Flush();

        System.Collections.Generic.IEnumerable<RegionCode> GetItems();

        bool Exists(string name);

        System.Threading.Tasks.Task<bool> ConnectAsync(string name, bool force);

        System.Collections.Generic.IReadOnlyCollection<Profiles.PlayerInfo> GetPlayers();

        ServerEntry CreateView();

        PacketKind GetPacketKind();

        /// <summary>
        /// Returns an IController, so a caller can keep configuring through the returned value.
        /// </summary>
        IController Configure(bool enabled);

        void SendChunk(byte channel, byte[] data, int offset, int length, bool reliable);

        void SendChunkTagged(byte channel, byte[] data, int offset, int length, bool reliable, int tag);

        void WriteChunk(byte channel, byte[] data, int offset, int length, bool reliable);

        void WriteChunkIndexed(byte channel, byte[] data, int offset, int length, bool reliable, int index);

        /// <summary>
        /// Takes the whole array with no offset or length, unlike the four chunk methods above.
        /// </summary>
        void SendBuffer(byte channel, byte[] data, bool reliable);

        void Restart();

        void Close();

        string GetLabel();

        int GetTimeout();

        /// <summary>
        /// Target/SetTarget and the similar pairs below are ordinary methods marked SpecialName, so
        /// callers invoke them as methods, not through C# property syntax.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        ChunkWriter Target();

        [System.Runtime.CompilerServices.SpecialName]
        void SetTarget(ChunkWriter target);

        [System.Runtime.CompilerServices.SpecialName]
        IndexChanged IndexHandler();

        [System.Runtime.CompilerServices.SpecialName]
        void SetIndexHandler(IndexChanged handler);

        [System.Runtime.CompilerServices.SpecialName]
        IndexHandler State();

        [System.Runtime.CompilerServices.SpecialName]
        void SetState(IndexHandler state);

        char GetRegionCode();

        string GetRegionForCode(char separator);

        void Clear();

        [System.Runtime.CompilerServices.SpecialName]
        string Title();

        bool CreatePrivateRoom(string name, int count);

        bool JoinRandomRoom(int index);

        bool CreatePublicRoom(int count);

        void JoinPrivateRoom(string name);

        void LeaveRoom();

        ClientIdentity Find(int index);

        int GetPriority();

        int GetLocalPlayerIndex();

        System.Collections.Generic.IReadOnlyCollection<ClientIdentity> GetMatches();

        void Commit();

        void Load(System.Collections.Generic.IReadOnlyCollection<Profiles.PlayerInfo> entries);

        void Finish();

        bool UpdateRoom(ServerEntry view);

        void Pause();

        void SetRoomFlags(int position);
    }

    /// <summary>
    /// Declared low to high, so comparing the numeric values ranks them. default(Priority) is Low.
    /// </summary>
    public enum Priority
    {
        Low = 0,

        Medium = 1,

        High = 2
    }

    /// <summary>
    /// Every member except Release takes the IndexId first, so one serializer instance works across
    /// many items. Evaluate reports through its out parameter whether the value changed.
    /// </summary>
    public interface ISerializer
    {
        void Read(IndexId item, BinaryReader reader, double time, bool apply);

        void Update(IndexId item, Scripting.Context context, double time);

        void Write(IndexId item, Scripting.Context context, BinaryWriter writer);

        void WriteScaled(IndexId item, Scripting.Context context, BinaryWriter writer, double scale);

        void Append(IndexId item, int indent, StringBuilder builder);

        double ReadDouble(IndexId item);

        bool TryUpdate(IndexId item, Scripting.Context context, double time);

        void Initialize(IndexId item);

        void Shutdown(IndexId item);

        byte ReadByte(IndexId item);

        void Bind(IndexId item, Statistics.SyncRecord target);

        void Unbind(IndexId item, Statistics.SyncRecord target);

        Priority GetPriorityOf(IndexId item);

        Statistics.SyncRecord Resolve(IndexId item, bool create);

        void Reset(IndexId item);

        bool IsDirty(IndexId item);

        object Evaluate(IndexId item, double time, out bool changed);

        void SetFlags(IndexId item, byte flags);

        void Flush(IndexId item);

        void Release();
    }

    public interface IPositioned
    {
        void Attach(Entities.GameModeBase owner);

        /// <summary>
        /// Places the element at the given position (a menu stack lays its elements out with it).
        /// </summary>
        void Attach(Vector3 position);

        [System.Runtime.CompilerServices.SpecialName]
        Vector3 Position();

        [System.Runtime.CompilerServices.SpecialName]
        void SetPosition(Vector3 position);
    }

    /// <summary>
    /// A default SaveSlot has both flags false and Index 0.
    /// </summary>
    public struct SaveSlot
    {
        public bool IsReady;

        public bool IsActive;

        public Contracts.Kind Target;

        public int Index;
    }

    /// <summary>
    /// Values are sparse and none is 0, so default(PacketKind) or a cast from an arbitrary number
    /// can hold a value matching no named member. For example, 9 is Data while 10 is unnamed, and
    /// Enum.IsDefined tells them apart.
    /// </summary>
    public enum PacketKind
    {
        Hello = 3,

        Ping = 8,

        Data = 9,

        Ack = 12,

        Close = 14,

        Error = 15,

        Timeout = 16
    }

    /// <summary>
    /// default(RunState) is Idle.
    /// </summary>
    public enum RunState
    {
        Idle = 0,

        Running = 1,

        Paused = 2,

        Stopped = 3,

        Failed = 4
    }

    /// <summary>
    /// The time argument lets the comparison of the two timed values depend on the moment it is
    /// made.
    /// </summary>
    public delegate bool PairComparer<T>(TimedValue<T> first, TimedValue<T> second, double time);

    public delegate void DataReceived(byte channel, int sender, byte[] data, bool reliable);

    public delegate T ValueFactory<T>(Scripting.Context context);

    public delegate void IndexChanged(int index);

    public delegate T Producer<T>();
}

namespace Scripting
{
    /// <summary>
    /// Extends IDisposable, so a session can be held in a using statement and disposed when its
    /// work ends.
    /// </summary>
    public interface ISession : System.IDisposable
    {
        void Attach(GameSession item);

        System.Collections.IEnumerable Enumerate();
    }

    /// <summary>
    /// Children returns a List, so callers can add or remove children on it directly. GetComponents
    /// and GetComponent take a runtime Type and return object, so callers cast the result.
    /// </summary>
    public interface IMovable
    {
        void Stop();

        void SetEnabled(bool enabled);

        System.Collections.Generic.IEnumerable<object> GetComponents(System.Type type);

        object GetComponent(System.Type type);

        [System.Runtime.CompilerServices.SpecialName]
        Microsoft.Xna.Framework.Vector3 Velocity();

        [System.Runtime.CompilerServices.SpecialName]
        void SetVelocity(Microsoft.Xna.Framework.Vector3 velocity);

        [System.Runtime.CompilerServices.SpecialName]
        Microsoft.Xna.Framework.Vector3 Position();

        [System.Runtime.CompilerServices.SpecialName]
        void SetPositionValue(Microsoft.Xna.Framework.Vector3 position);

        /// <summary>
        /// Where the object is in the world.
        /// </summary>
        Microsoft.Xna.Framework.Vector3 WorldPosition { get; }

        System.Collections.Generic.List<IMovable> Children { get; }

        Microsoft.Xna.Framework.Matrix TransformMatrix { get; }
    }

    /// <summary>
    /// Both methods write into the caller's variable through ref, so the passed AreaQuery or
    /// GlyphLayout is an in-out value the caller reads after the call.
    /// </summary>
    public interface ISelector
    {
        void Filter(System.Func<Layout.IEntity, bool> predicate, ref App.Contracts.AreaQuery result);

        void Score(System.Func<App.Contracts.GlyphLayout, Layout.IEntity, float> scorer, ref App.Contracts.GlyphLayout best);
    }

    public interface IEventSink
    {
        void Handle(Interop2.FrameContext item);
    }

    /// <summary>
    /// Same signature as IEventSink but a separate type, so an implementation of one is not
    /// accepted where the other is expected.
    /// </summary>
    public interface IEventListener
    {
        void Notify(Interop2.FrameContext item);
    }

    public enum Layer
    {
        Back = 0,

        Middle = 1,

        Front = 2
    }

    public delegate void EntityAction(Context context);

    public delegate void EntityCallback(Context context);

    /// <summary>
    /// The constraint lets a visitor be declared for a Context subtype and receive that subtype
    /// without casting.
    /// </summary>
    public delegate void EntityVisitor<T>(T context) where T : Context;

    public enum Switch
    {
        Off = 0,

        On = 1
    }

    /// <summary>
    /// ReadWrite is 3, which equals Read | Write, so (mode &amp; AccessMode.Write) != 0 holds for
    /// both Write and ReadWrite. The enum carries no Flags attribute.
    /// </summary>
    internal enum AccessMode
    {
        Off = 0,

        Read = 1,

        Write = 2,

        ReadWrite = 3
    }

    /// <summary>
    /// Plain fields with no checks. Nothing ties Right to Left plus Width or Bottom to Top plus
    /// Height, so any such relation is left to the code that fills them.
    /// </summary>
    public struct Bounds
    {
        public int Width;

        public int Height;

        public int Depth;

        public int Left;

        public int Top;

        public int Right;

        public int Bottom;

        public long Timestamp;
    }
}

namespace Layout
{
    public interface IBuffer<T> : Scripting.IUpdatable
    {
        [System.Runtime.CompilerServices.SpecialName]
        Scripting.RingBuffer<T> Items();

        [System.Runtime.CompilerServices.SpecialName]
        void SetItems(Scripting.RingBuffer<T> items);
    }

    public interface IMovement : Scripting.IUpdatable
    {
        void Apply(Statistics.UpdateContext input);

        [System.Runtime.CompilerServices.SpecialName]
        Scripting.Layer Layer();
    }

    public interface IScalable : Scripting.IUpdatable
    {
        void Resize(Statistics.UpdateContext input);

        [System.Runtime.CompilerServices.SpecialName]
        int Scale();
    }

    /// <summary>
    /// Extends IMovable, so every entity also exposes velocity, position, children and components.
    /// </summary>
    public interface IEntity : Scripting.IMovable
    {
        bool Collides(IEntity other);

        void Move(Microsoft.Xna.Framework.Vector3 offset);

        [System.Runtime.CompilerServices.SpecialName]
        void Controller(Components.ColliderManager shape);

        [System.Runtime.CompilerServices.SpecialName]
        Components.ColliderManager Shape();

        /// <summary>
        /// The collision shape the collider manager indexes the entity by.
        /// </summary>
        Profiles.Shape Collider();

        /// <summary>
        /// The contacts the entity takes part in this step; the contact resolver fills and clears
        /// them.
        /// </summary>
        System.Collections.Generic.List<Contracts.ParticleSlot> Contacts { get; }

        /// <summary>
        /// Only solid entities make contacts.
        /// </summary>
        bool IsSolid { get; }
    }
}

namespace Components
{
    /// <summary>
    /// An implementation must satisfy all three base interfaces as well as these members.
    /// </summary>
    public interface IComposite : Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor
    {
        void Add(Interop2.FrameContext item);

        void Remove(Interop2.FrameContext item);

        bool IsStatic();
    }
}

namespace Interop2
{
    /// <summary>
    /// Offset and Size are 64-bit, so values beyond the int range fit.
    /// </summary>
    public struct FileHeader
    {
        public long Offset;

        public Discord.DiscordEntitlementKind Kind;

        public long Size;
    }

    /// <summary>
    /// Name marshals as an inline fixed buffer of 256 characters including the terminating null, so
    /// at most 255 characters survive and longer strings are truncated. The Tag that follows is
    /// laid out inline after it.
    /// </summary>
    public struct NamedEntry
    {
        public long Id;

        public Discord.DiscordUserFlags Info;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr,
            SizeConst = 256)]
        public string Name;

        public Tag Header;
    }

    /// <summary>
    /// Label marshals into 64 inline characters, leaving room for 63 plus the terminator.
    /// </summary>
    public struct Record
    {
        public long Start;

        public long End;

        public byte Flags;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Label;
    }

    /// <summary>
    /// Code marshals into 16 inline characters, so at most 15 survive marshaling.
    /// </summary>
    public struct Tag
    {
        public uint Version;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Code;
    }

    /// <summary>
    /// Path follows the same 256-character inline rule as NamedEntry.Name.
    /// </summary>
    public struct Descriptor
    {
        public Discord.DiscordInputMode Source;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr,
            SizeConst = 256)]
        public string Path;
    }
}
