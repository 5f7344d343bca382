/*
 * Wraps an engine cue description as a named sound. Each instance takes the next value of a shared
 * static short counter as its id, and its length is converted from milliseconds to seconds.
 * CreateInstance starts new cues and applies position and kind through ApplySpatialSettings.
 */
using System;
using Contracts;
using Core;
using Microsoft.Xna.Framework;
using c;

namespace Statistics
{
    public class Tile
    {
        private CueInfo info;
        private static short nextSoundId;
        public short soundId;
        private string name;
        private float length;

        public string GetName()
        {
            return name;
        }

        public float GetLength()
        {
            return length;
        }

        public Tile(string name, CueInfo info)
        {
            this.name = name;
            this.info = info;
            // The counter is a short, so past 32767 it wraps to negative ids.
            soundId = nextSoundId++;
            int lengthInMilliseconds;
            info.GetLength(out lengthInMilliseconds);
            // For example, 2500 ms is stored as 2.5.
            length = lengthInMilliseconds / 1000f;
        }

        public SoundCue CreateInstance(Vector3? position, Kind kind)
        {
            SoundCue cue;
            info.CreateInstance(out cue);
            int instanceCount;
            info.GetInstanceCount(out instanceCount);
            cue.SetParameter("InstanceCount", instanceCount, false);
            ApplySpatialSettings(cue, position, kind);
            // Exceptions from Start or Release are swallowed, and the cue is returned either way.
            try
            {
                cue.Start();
                cue.Release();
            }
            catch (Exception)
            {
            }
            return cue;
        }

        public static void ApplySpatialSettings(SoundCue cue, Vector3? position, Kind kind)
        {
            if (position.HasValue)
            {
                cue.SetTransform(new Transform3
                {
                    Pivot = new Vector3Float { X = 0f, Y = 0f, Z = 1f },
                    Position = new Vector3Float { X = position.Value.X, Y = position.Value.Y, Z = position.Value.Z }
                });
            }
            // Kind.Option0 skips the ambient call; any other kind is passed on.
            if (kind != Kind.Option0)
            {
                BiomeExtensions.PlayAmbientSound(kind, cue);
            }
        }
    }
}
