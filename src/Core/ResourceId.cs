/*
 * Twenty-four resource format ids with explicit, consecutive values from Unknown at 0 to Fadpcm at
 * 23. Unknown is what a default value holds.
 */
using ms = global::System;

namespace Core
{
    public enum ResourceId : int
    {
        Unknown = 0,
        Aiff = 1,
        Asf = 2,
        Dls = 3,
        Flac = 4,
        Fsb = 5,
        It = 6,
        Midi = 7,
        Mod = 8,
        Mpeg = 9,
        OggVorbis = 10,
        Playlist = 11,
        Raw = 12,
        S3m = 13,
        User = 14,
        Wav = 15,
        Xm = 16,
        Xma = 17,
        AudioQueue = 18,
        At9 = 19,
        Vorbis = 20,
        MediaFoundation = 21,
        MediaCodec = 22,
        Fadpcm = 23,
    }
}
