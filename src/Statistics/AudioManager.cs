/*
 * Keeps the music, effects and atmosphere volumes and pushes them to engine buses. Plays sounds,
 * keeping tagged ones in a table so that each tag has at most one live instance. It owns a single
 * current music cue and crossfades between music states. Each effective volume is the base volume
 * times a multiplier clamped to 0–1. SetMusicState starts or redirects a fade on the
 * atmosphereFade countdown, and Update drives both the fade and the release of a finished music
 * cue through QueueCurrentMusicInstance. NullSoundManager turns every virtual member into a no-op.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.NativeLayouts;
using Contracts;
using Microsoft.Xna.Framework;
using c;
using Callbacks;
using Effects;
using Protocols;
using Scripting;

namespace Statistics
{
    /// <summary>
    /// Has various sounds and effects implemented.
    /// </summary>
    public class SoundManager
    {
        public bool isDisabled;
        private float atmosphereVolume;
        private SoundCue? currentMusicInstance;
        private string currentMusicTag;
        /// <summary>
        /// These defaults of 0.3 and 0.5 match the settings defaults of 30 and 50 used in
        /// LoadVolumeSettings.
        /// </summary>
        private float musicVolume = 0.3f;
        private float musicMultiplier = 1f;
        private float soundEffectsVolume = 0.5f;
        private float soundEffectsMultiplier = 1f;
        private Dictionary<string, SoundHandle> staticSoundSamples = new Dictionary<string, SoundHandle>(DelegateEqualityComparer<string>.Default());
        /// <summary>
        /// The crossfade timer starts with 5f, the same as SetMusicState's default duration.
        /// </summary>
        private Countdown atmosphereFade = new Countdown(5f, Priority.Low, null, false);
        /// <summary>
        /// From is the state fading out and To is the target. When no fade runs, both hold the
        /// settled state.
        /// </summary>
        private Binding atmosphereFadeBusFrom = Binding.Option1;
        private Binding atmosphereFadeBusTo = Binding.Option1;

        public float GetMusicVolume()
        {
            return musicVolume;
        }

        public void SetMusicVolume(float volume)
        {
            ApplyMusicVolume(volume);
        }

        public float GetEffectiveMusicVolume()
        {
            // For example, a volume of 0.3 with a multiplier of 0.5 gives 0.15.
            return musicVolume * GetMusicMultiplier();
        }

        public void ApplyMusicVolume(float volume)
        {
            musicVolume = volume;
            // Both the screen manager and its screen may be null; the bus is then left unchanged.
            GameContext.GetCurrent().GetScreenManager()?.Screen()?.SetBusVolume(AudioManager.BusEnum.Music, GetEffectiveMusicVolume());
            // The atmosphere bus is set relative to the music bus, so it must be recomputed
            // whenever the music bus changes.
            SetAtmosphereVolume(atmosphereVolume);
        }

        public float GetMusicMultiplier()
        {
            return musicMultiplier;
        }

        public void SetMusicMultiplier(float multiplier)
        {
            // The multiplier is only stored; it reaches the bus at the next ApplyMusicVolume call.
            musicMultiplier = Math.Max(0f, Math.Min(multiplier, 1f));
        }

        public float GetAtmosphereVolume()
        {
            return atmosphereVolume;
        }

        /// <summary>
        /// The atmosphere bus gets volume divided by the music bus volume, so the product of the
        /// two equals the requested value. An atmosphere of 0.3 over a music bus of 0.6 gives 0.5.
        /// </summary>
        public void SetAtmosphereVolume(float volume)
        {
            atmosphereVolume = volume;
            float musicBusVolume = 0f;
            AudioManager audio = GameContext.GetCurrent().GetScreenManager()?.Screen();
            audio?.GetBus(AudioManager.BusEnum.Music).GetVolume(out musicBusVolume);
            if (musicBusVolume > 0f)
            {
                audio?.GetBus(AudioManager.BusEnum.Atmosphere).SetVolume(volume / musicBusVolume);
                return;
            }
            // With a silent music bus, the music bus is raised to 0.001 so the ratio stays
            // defined. An atmosphere of 0.2 then gives 200. If both are zero, nothing changes.
            if (volume > 0f)
            {
                audio?.GetBus(AudioManager.BusEnum.Music).SetVolume(0.001f);
                audio?.GetBus(AudioManager.BusEnum.Atmosphere).SetVolume(volume / 0.001f);
            }
        }

        public float GetEffectsVolume()
        {
            return soundEffectsVolume;
        }

        public void SetEffectsVolume(float volume)
        {
            ApplyEffectsVolume(volume);
        }

        public float GetEffectiveEffectsVolume()
        {
            return soundEffectsVolume * GetEffectsMultiplier();
        }

        public void ApplyEffectsVolume(float volume)
        {
            soundEffectsVolume = volume;
            GameContext.GetCurrent().GetScreenManager()?.Screen()?.SetBusVolume(AudioManager.BusEnum.Effects, GetEffectiveEffectsVolume());
        }

        public float GetEffectsMultiplier()
        {
            return soundEffectsMultiplier;
        }

        public void SetEffectsMultiplier(float multiplier)
        {
            soundEffectsMultiplier = Math.Max(0f, Math.Min(multiplier, 1f));
        }

        public void LoadVolumeSettings()
        {
            // Settings are stored as percentages, from 0 to 100.
            ApplyMusicVolume(GameContext.GetCurrent().GetSettings().GetInt("musicvolume", 30) / 100f);
            ApplyEffectsVolume(GameContext.GetCurrent().GetSettings().GetInt("soundvolume", 50) / 100f);
            // This must come after the music volume is applied, because the atmosphere default is
            // derived from it. Music at 30 with a multiplier of 1 gives a default of 30.
            SetAtmosphereVolume(GameContext.GetCurrent().GetSettings().GetInt("atmospherevolume", (int)(GetEffectiveMusicVolume() * 100f)) / 100f);
            GameContext.GetCurrent().GetScreenManager().Screen().SetParameter("MusicNormal", 1f, true);
        }

        /// <summary>
        /// Returns null when disabled or given a null sample. Untagged calls always start a new
        /// instance. Tagged calls start one only if the tag is absent or its sound has stopped;
        /// otherwise they return the running voice.
        /// </summary>
        public virtual SoundCue? PlaySound(Tile SampleToPlay, Vector3? Position, Kind Action, string Tag = null)
        {
            if (isDisabled)
            {
                return null;
            }
            if (SampleToPlay == null)
            {
                Log.Write("Try to play null sound", Log.LogLevel.Error);
                return null;
            }

            SoundCue Instance;

            if (Tag != null)
            {
                if (!staticSoundSamples.ContainsKey(Tag) || staticSoundSamples[Tag].IsStopped())
                {
                    // This removal is a no-op for an absent tag and drops a stopped entry before
                    // the replacement is added.
                    staticSoundSamples.Remove(Tag);
                    Instance = SampleToPlay.CreateInstance(Position, Action);
                    Instance.Release();

                    var soundSample = new SoundHandle(SampleToPlay, Instance, Tag);
                    staticSoundSamples.Add(Tag, soundSample);
                    return Instance;
                }
                var cs1 = staticSoundSamples[Tag].voice;
                // An existing tagged voice is not restarted, only moved to the new position and
                // kind.
                Tile.ApplySpatialSettings(cs1.Value, Position, Action);
                return staticSoundSamples[Tag].voice;
            }
            Instance = SampleToPlay.CreateInstance(Position, Action);
            Instance.Release();
            return Instance;
        }

        public virtual SoundCue? PlaySoundByName(string sampleName, Vector3? Position, Kind Action, string Tag = null)
        {
            if (isDisabled)
            {
                return null;
            }
            
            Tile Sample = GameContext.GetCurrent().GetScreenManager().LoadEntries(sampleName);
            if (Sample == null)
            {
                return null;
            }
            return PlaySound(Sample, Position, Action, Tag);
        }

        public virtual void StopSound(SoundCue? InstanceToStop)
        {
            if (!InstanceToStop.HasValue)
            {
                return;
            }
            InstanceToStop.Value.Stop(VolumeLevel.Immediate);
            InstanceToStop.Value.Release();
        }

        /// <summary>
        /// This checks only that the tag is present, so it is true for a tagged sound that has
        /// stopped but has not been replaced or removed.
        /// </summary>
        public virtual bool IsSoundPlaying(string Tag)
        {
            return staticSoundSamples.ContainsKey(Tag);
        }

        public virtual SoundHandle GetSoundHandle(string Tag)
        {
            return staticSoundSamples.ContainsKey(Tag) ? staticSoundSamples[Tag] : null;
        }

        public virtual void StopSoundByName(string Tag)
        {
            if (staticSoundSamples.ContainsKey(Tag))
            {
                // The handle is stopped and released before its entry is removed, so the tag can
                // be played fresh again.
                staticSoundSamples?[Tag]?.Stop(true);
                staticSoundSamples.Remove(Tag);
            }
        }

        public virtual void ResumeSound(string Tag)
        {
            if (staticSoundSamples.ContainsKey(Tag))
            {
                staticSoundSamples[Tag].Resume();
            }
        }

        public virtual void PauseAllSounds()
        {
            GameContext.GetCurrent().GetScreenManager().Screen().PauseEffects();
        }

        public virtual void ResumeAllSounds()
        {
            GameContext.GetCurrent().GetScreenManager().Screen().ResumeEffects();
        }

        public virtual void StopAllSounds()
        {
            // Every tagged voice is stopped before the engine mute; the whole tag table is
            // cleared afterwards.
            foreach(var sample in staticSoundSamples.Values)
            {
                sample.Stop(true);
            }
            GameContext.GetCurrent().GetScreenManager().Screen().SetMuted(true);
            staticSoundSamples.Clear();
        }

        public virtual void Update(GameTime Timestep)
        {
            QueueCurrentMusicInstance(Timestep);
        }
        
        public string GetStatusText()
        {
            return "";
        }

        /// <summary>
        /// This stops the current cue, fading by default. The cue reference is cleared later, once
        /// QueueCurrentMusicInstance sees it stopped.
        /// </summary>
        public virtual void SetMusicPlaying(bool FadeOut = true)
        {
            if (!currentMusicInstance.HasValue)
            {
                return;
            }
            currentMusicInstance.Value.Stop(FadeOut ? VolumeLevel.FadeOut : VolumeLevel.Immediate);
        }

        public virtual void PlayStinger(string Sample)
        {
            // No reference is kept, so a stinger cannot be stopped by any method here.
            GameContext.GetCurrent().GetScreenManager().LoadEntries(Sample)?.CreateInstance(null, Kind.Option0);
        }

        public virtual void SetAtmospherePlaying(bool FadeOut = false)
        {
            AudioBusHandle bus = GameContext.GetCurrent().GetScreenManager().Screen().GetBus(AudioManager.BusEnum.Atmosphere);
            bus.StopAllEvents(FadeOut ? VolumeLevel.FadeOut : VolumeLevel.Immediate);
        }

        public virtual void PlayMusic(string Music)
        {
            Tile MusicSample = GameContext.GetCurrent().GetScreenManager().LoadEntries(Music);
            // The previous cue is faded out and released before the new name is tried. An unknown
            // name therefore leaves no music playing.
            if (currentMusicInstance.HasValue)
            {
                currentMusicInstance.Value.Stop(VolumeLevel.FadeOut);
                currentMusicInstance.Value.Release();
                currentMusicInstance = null;
                currentMusicTag = null;
            }
            if (MusicSample != null)
            {
                currentMusicTag = Music;
                currentMusicInstance = MusicSample.CreateInstance(null, Kind.Option0);
            }
            else
            {
                Log.Write("Music " + Music + " not found!", Log.LogLevel.Error);
            }
        }

        public virtual bool IsMusicPlaying()
        {
            if(currentMusicInstance.HasValue)
            {
                PlaybackState playbackState;
                currentMusicInstance.Value.GetPlaybackState(out playbackState);
                return (playbackState != PlaybackState.Stopped);
            }
            return false;
        }

        public bool IsMusicTrack(string music)
        {
            return IsMusicPlaying() && currentMusicTag != null && currentMusicTag == music;
        }

        public virtual bool IsMusicLocked()
        {
            return false;
        }

        /// <summary>
        /// Asking for the current target is ignored. The TimeSpan is used only when no fade is
        /// running.
        /// </summary>
        public virtual void SetMusicState(Binding Bus, float TimeSpan = 5f)
        {
            if (atmosphereFadeBusTo == Bus)
                return;

            // Mid-fade, the old source is silenced at once and the current target becomes the new
            // source. The countdown is restored with the elapsed time as computed on the next
            // line. For example, fading A to B and then switching to C zeroes A and fades B to C.
            if (atmosphereFade.IsRunning)
            {
                GameContext.GetCurrent().GetScreenManager().Screen().SetParameter(MusicTrackNames.ToMusicName(atmosphereFadeBusFrom), 0f, false);
                var Percent = atmosphereFade.Duration - atmosphereFade.Remaining; // "complete" remaining animation 
                atmosphereFade.Restore(PairFactory.Create<float, float, bool>(atmosphereFade.Duration, Percent, true));
                atmosphereFadeBusFrom = atmosphereFadeBusTo;
            }
            else
            {
                // From idle, the countdown restarts from zero with the new duration, and the
                // settled state fades out.
                atmosphereFade.Duration = TimeSpan;
                atmosphereFade.Stop();
                atmosphereFade.Start();
            }

            atmosphereFadeBusTo = Bus;
        }

        public void PlayIngameMusic()
        {
            PlayMusic("music_ingame");
        }

        /// <summary>
        /// Sine easing: a phase of 0.5 gives sin(π/4), about 0.707. Phases of 1 or more clamp to 1,
        /// and values above 0.99999 snap to 1.
        /// </summary>
        private float fadeProgress(float phase)
        {
            if (phase >= 1) phase = 1f;
            float val = (float)Math.Sin(phase * Math.PI * 0.5);
            if (val > 0.99999) val = 1f;
            return val;
        }

        /// <summary>
        /// The fade advances only while a music cue exists. On expiry the target is pinned to 1 and
        /// the source to 0, and the two are made equal.
        /// </summary>
        private void QueueCurrentMusicInstance(GameTime ts)
        {
            if (currentMusicInstance.HasValue)
            {
                atmosphereFade.Update(ts);
                if (atmosphereFade.IsRunning)
                {
                    if (atmosphereFade.IsExpired)
                    {
                        GameContext.GetCurrent().GetScreenManager().Screen().SetParameter(MusicTrackNames.ToMusicName(atmosphereFadeBusTo), 1f, true);
                        GameContext.GetCurrent().GetScreenManager().Screen().SetParameter(MusicTrackNames.ToMusicName(atmosphereFadeBusFrom), 0f, true);
                        atmosphereFadeBusFrom = atmosphereFadeBusTo;
                        atmosphereFade.Stop();
                    }
                    else
                    {
                        // Both tracks use the same curve, one on elapsed time and one on remaining
                        // time, so at the midpoint each sits near 0.707.
                        GameContext.GetCurrent().GetScreenManager().Screen().SetParameter(MusicTrackNames.ToMusicName(atmosphereFadeBusTo), this.fadeProgress(atmosphereFade.GetElapsedFraction()), true);
                        GameContext.GetCurrent().GetScreenManager().Screen().SetParameter(MusicTrackNames.ToMusicName(atmosphereFadeBusFrom), this.fadeProgress(atmosphereFade.GetRemainingFraction()), true);
                    }
                }
                PlaybackState playbackState;
                currentMusicInstance.Value.GetPlaybackState(out playbackState);
                // A cue that stopped on its own, or through SetMusicPlaying, is released here, and
                // the reference is cleared.
                if (playbackState == PlaybackState.Stopped)
                {
                    currentMusicInstance.Value.Stop(VolumeLevel.Immediate);
                    currentMusicInstance.Value.Release();
                    currentMusicInstance = null;
                }
            }
        }
    }
}

namespace Profiles
{
    using Statistics;

    /// <summary>
    /// This overrides only virtual members. The volume setters and LoadVolumeSettings still reach
    /// the engine, and IsMusicTrack returns false because IsMusicPlaying does.
    /// </summary>
    public class NullSoundManager : SoundManager
    {
        public override SoundCue? PlaySound(Tile SampleToPlay, Vector3? Position, Kind Action, string Tag = null)
        {
            return null;
        }

         public override SoundCue? PlaySoundByName(string sampleName, Vector3? Position, Kind Action, string Tag = null)
         {
            return null;
         }

         public override void StopSound(SoundCue? InstanceToStop)
         {
         }

         public override bool IsSoundPlaying(string Tag)
         {
            return false;
         }

         public override SoundHandle GetSoundHandle(string Tag)
         {
            return null;
         }

         public override void StopSoundByName(string Tag)
         {
         }

         public override void ResumeSound(string Tag)
         {
         }

         public override void PauseAllSounds()
         {
         }

         public override void ResumeAllSounds()
         {
         }

         public override void StopAllSounds()
         {
         }
         public override void Update(GameTime Timestep)
         {
         }

         public override void SetMusicPlaying(bool FadeOut = true)
         {
         }

         public override void PlayStinger(string Sample)
         {
         }

         public override void SetAtmospherePlaying(bool FadeOut)
         {
         }

        public override void PlayMusic(string Music)
        {
        }

        public override bool IsMusicPlaying()
        {
            return false;
        }

        public override bool IsMusicLocked()
        {
            return false;
        }

        public override void SetMusicState(Binding Bus, float TimeSpan = 5f)
        {
        }
    }
}
