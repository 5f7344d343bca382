/*
 * Wraps one voice of a sound with its tag. The released flag, set by Stop(true), turns every later
 * call into a no-op, and after release IsFinished and IsStopped both return false.
 */
using App.NativeLayouts;
using c;

namespace Statistics
{
    public class SoundHandle
    {
        public Tile sound;
        public SoundCue? voice;
        public string key;
        public bool isLooping;
        private bool released;

        public bool IsFinished()
        {
            if (!released)
            {
                bool finished;
                voice.Value.GetFinished(out finished);
                return finished;
            }
            return false;
        }

        public bool IsStopped()
        {
            if (!released)
            {
                PlaybackState state;
                voice.Value.GetPlaybackState(out state);
                return state == PlaybackState.Stopped;
            }
            return false;
        }

        public SoundHandle(Tile sound, SoundCue voice, string key)
        {
            this.sound = sound;
            this.voice = voice;
            this.key = key;
        }

        public void Stop(bool release = false)
        {
            if (!released)
            {
                voice.Value.Stop(VolumeLevel.Immediate);
                if (release)
                {
                    voice.Value.Release();
                }
                // Stop(false) leaves released false, so the voice can still be resumed.
                released = release;
            }
        }

        public void Resume()
        {
            if (!released)
            {
                voice.Value.SetActive(true);
            }
        }

        public void Pause()
        {
            if (!released)
            {
                voice.Value.SetActive(false);
            }
        }

        internal void SetSpeed(float speed)
        {
            if (!released)
            {
                voice.Value.SetSpeed(speed);
            }
        }

        /// <summary>
        /// This sets the playback position to that fraction of the cue length. A fraction of 0.5 on
        /// a 4000-unit cue seeks to 2000.
        /// </summary>
        internal void SetScaledVolume(float fraction)
        {
            if (!released)
            {
                CueInfo info;
                voice.Value.GetDescription(out info);
                int length;
                info.GetLength(out length);
                voice.Value.SetPosition((int)(fraction * length));
            }
        }
    }
}
