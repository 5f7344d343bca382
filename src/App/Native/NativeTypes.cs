/*
 * Delegate signatures and plain structs for calls between managed code and the native audio layer:
 * system, sound, file, memory, rolloff and channel callbacks, along with tags, settings and
 * sound-creation records. Callbacks receive raw IntPtr handles and an IntPtr userData instead of
 * managed objects, and most return a ResultCode. A delegate stored in a struct field handed to
 * native code must stay referenced while that code can call it, or the garbage collector may
 * reclaim it.
 */
using Core;
using System;

namespace App.Native
{
    public delegate ResultCode SystemCallback(IntPtr system, SystemCallbackType type, IntPtr commandData1, IntPtr commandData2, IntPtr userData);

    public delegate ResultCode SoundNonBlockCallback(IntPtr sound, ResultCode result);

    public delegate ResultCode SoundPcmSetPositionCallback(IntPtr sound, int subSound, uint position, TimeUnit positionType);

    public delegate ResultCode FileCloseCallback(IntPtr handle, IntPtr userData);

    public delegate ResultCode FileSeekCallback(IntPtr handle, uint position, IntPtr userData);

    public delegate ResultCode FileAsyncCancelCallback(IntPtr info, IntPtr userData);

    /// <summary>
    /// The memory callbacks form a set: Alloc returns a new pointer, Realloc takes the existing
    /// pointer and returns its replacement, and Free returns nothing. All three also receive the
    /// MemoryFlags type and a source string.
    /// </summary>
    public delegate IntPtr MemoryAllocCallback(uint size, MemoryFlags type, NativeString source);

    public delegate void MemoryFreeCallback(IntPtr pointer, MemoryFlags type, NativeString source);

    /// <summary>
    /// The tag's value is dataLength bytes at data, and dataType says how to read them, whether
    /// binary, a number, or one of the string encodings. The updated flag is stored next to them.
    /// </summary>
    public struct Tag
    {
        public TagType type;
        public TagDataType dataType;
        public NativeString name;
        public IntPtr data;
        public uint dataLength;
        public bool updated;
    }

    public struct PortIndex
    {
        /// <summary>
        /// All 64 bits set, which equals ulong.MaxValue.
        /// </summary>
        public const ulong None = 0xFFFFFFFFFFFFFFFF;
    }

    /// <summary>
    /// Mostly per-codec limits, stack and buffer sizes, and mixer tuning, read as a single block.
    /// It begins with an int size field, and CreateSoundExInfo begins with one too.
    /// </summary>
    public struct AdvancedSettings
    {
        public int size;
        public int maxMpegCodecs;
        public int maxAdpcmCodecs;
        public int maxXmaCodecs;
        public int maxVorbisCodecs;
        public int maxAt9Codecs;
        public int maxFadpcmCodecs;
        public int maxPcmCodecs;
        public int asioChannelCount;
        public IntPtr asioChannelList;
        public IntPtr asioSpeakerList;
        public float virtualVolumeThreshold;
        public uint defaultDecodeBufferSize;
        public ushort profilePort;
        public uint geometryMaxFadeTime;
        public float distanceFilterCenterFrequency;
        public int reverb3DInstance;
        public int dspBufferPoolSize;
        public uint streamStackSize;
        public uint nonBlockingStackSize;
        public uint mixerStackSize;
        public DspResampler resamplerMethod;
        public uint commandQueueSize;
        public uint randomSeed;
    }

    /// <summary>
    /// The values are negative so they cannot collide with a real non-negative position in an
    /// effect chain.
    /// </summary>
    public struct ChannelControlDspIndex
    {
        public const int Head = -1;
        public const int Fader = -2;
        public const int Tail = -3;
    }

    public struct NativeCursorInfo
    {
        public ResultCode result;
        public ErrorCallbackInstanceType instanceType;
        public IntPtr instance;
        public NativeString functionName;
        public NativeString functionParams;
    }

    public delegate ResultCode AudioLock(WindowFlags flags, NativeString file, int line, NativeString function, NativeString message);

    public delegate ResultCode ChannelControlCallback(IntPtr channelControl, TextureFormat controlType, ChannelControlCallbackType callbackType, IntPtr commandData1, IntPtr commandData2);

    public delegate ResultCode SoundPcmReadCallback(IntPtr sound, IntPtr data, uint dataLength);

    /// <summary>
    /// The opened file's size and handle come back through ref. The handle is the same IntPtr type
    /// that the read, seek and close callbacks take as their first argument, and userData is passed
    /// to all four.
    /// </summary>
    public delegate ResultCode FileOpenCallback(NativeString name, ref uint fileSize, ref IntPtr handle, IntPtr userData);

    /// <summary>
    /// The requested size (sizeBytes) and the count actually read (bytesRead, by ref) are separate
    /// values, so a read that returns fewer bytes can be reported.
    /// </summary>
    public delegate ResultCode FileReadCallback(IntPtr handle, IntPtr buffer, uint sizeBytes, ref uint bytesRead, IntPtr userData);

    public delegate ResultCode FileAsyncReadCallback(IntPtr info, IntPtr userData);

    public delegate ResultCode FileAsyncDoneCallback(IntPtr info, ResultCode result);

    public delegate IntPtr MemoryReallocCallback(IntPtr pointer, uint size, MemoryFlags type, NativeString source);

    public delegate float RolloffCallback(IntPtr channelControl, float distance);

    /// <summary>
    /// Combines sizes and counts, callbacks for PCM reading, seeking and non-blocking completion, a
    /// full set of file callbacks, and raw pointers to names, lists and keys. The file callbacks
    /// share fileUserData as their userData.
    /// </summary>
    public struct CreateSoundExInfo
    {
        public int size;
        public uint length;
        public uint fileOffset;
        public int channelCount;
        public int defaultFrequency;
        public DepthMode format;
        public uint decodeBufferSize;
        public int initialSubSound;
        public int subSoundCount;
        public IntPtr inclusionList;
        public int inclusionListCount;
        public SoundPcmReadCallback pcmReadCallback;
        public SoundPcmSetPositionCallback pcmSetPositionCallback;
        public SoundNonBlockCallback nonBlockCallback;
        public IntPtr dlsName;
        public IntPtr encryptionKey;
        public int maxPolyphony;
        public IntPtr userData;
        public ShaderParameter suggestedSoundType;
        public FileOpenCallback fileUserOpen;
        public FileCloseCallback fileUserClose;
        public FileReadCallback fileUserRead;
        public FileSeekCallback fileUserSeek;
        public FileAsyncReadCallback fileUserAsyncRead;
        public FileAsyncCancelCallback fileUserAsyncCancel;
        public IntPtr fileUserData;
        public int fileBufferSize;
        public ConnectionState channelOrder;
        public IntPtr initialSoundGroup;
        public uint initialSeekPosition;
        public TimeUnit initialSeekPositionType;
        public int ignoreSetFileSystem;
        public uint audioQueuePolicy;
        public uint minMidiGranularity;
        public int nonBlockThreadId;
        public IntPtr fsbGuid;
    }

    /// <summary>
    /// Holds per-buffer data as managed arrays that are meant to line up by index over count
    /// entries. BufferArray in NativeLayouts carries the same data as raw pointers instead.
    /// </summary>
    public struct NativeBatch
    {
        public int count;
        public int[] channelCounts;
        public InputFlags[] channelMasks;
        public IntPtr[] buffers;
        public ScreenMode speakerMode;
    }

    public struct NativeSize
    {
        public float width;
        public float height;
    }
}
