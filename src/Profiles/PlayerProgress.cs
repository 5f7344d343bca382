/*
 * Tracks which of seven biome kinds have been completed, as bits in an int, along with a progress
 * level. Both values pass through a change notifier as a single packed int: flags in the low 16
 * bits and the level in the high 16. Initialize must run before AddFlag or the ProgressLevel
 * setter, because both call the notifier.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Profiles
{
    public class PlayerProgress : Scripting.Context
    {
        private int completedFlags;

        private int progressLevel;

        protected Sender changeNotifier;

        public int ProgressLevel
        {
            get
            {
                return progressLevel;
            }
            set
            {
                // Setting the current value again does not call the notifier.
                if (progressLevel != value)
                {
                    progressLevel = value;
                    changeNotifier.Remove(this);
                }
            }
        }

        /// <summary>
        /// Gives each kind one bit from 1 to 64; Option7 gets 32 and Option6 gets 64. Any other
        /// kind returns 0, so adding it sets nothing and testing it is always false.
        /// </summary>
        private int GetFlag(Contracts.Kind kind)
        {
            switch (kind)
            {
                case Contracts.Kind.Option1:
                    return 1;
                case Contracts.Kind.Option2:
                    return 2;
                case Contracts.Kind.Option3:
                    return 4;
                case Contracts.Kind.Option4:
                    return 8;
                case Contracts.Kind.Option5:
                    return 16;
                case Contracts.Kind.Option7:
                    return 32;
                case Contracts.Kind.Option6:
                    return 64;
            }
            return 0;
        }

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(changeNotifier, (Sender)Slot);
        }

        /// <summary>
        /// Takes the flags from the given entity and the level from this instance. For example,
        /// flags 5 and level 3 pack to 5 | 196608 = 196613.
        /// </summary>
        private int PackState(Scripting.Context entity)
        {
            return (entity as PlayerProgress).completedFlags | progressLevel << 16;
        }

        private void UnpackState(int packed, Scripting.Context entity)
        {
            int flags = packed & 65535;
            (entity as PlayerProgress).completedFlags = flags;
            // Masking with a long constant, 0xFFFF0000, keeps only bits 16 to 31 even when packed
            // is negative, so the level always comes out in 0 to 65535; 196613 gives back 3.
            int level = (int)((packed & 4294901760L) >> 16);
            (entity as PlayerProgress).progressLevel = level;
        }

        public override void Initialize()
        {
            base.Initialize();
            changeNotifier = Callbacks.LqFactory.Create<int>(Callbacks.Priority.High, this.ReadState, this.WriteState);
        }

        public PlayerProgress() : base(Scripting.Switch.On)
        {
        }

        /// <summary>
        /// Adding a kind that is already set changes no bit but still notifies and reschedules the
        /// completed-biomes statistic with the current count.
        /// </summary>
        public void AddFlag(Contracts.Kind kind)
        {
            completedFlags |= GetFlag(kind);
            changeNotifier.Remove(this);
            Effects.StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.CompletedBiomes, Statistics.StatisticsCategory.Max, CountBits(completedFlags), null, null);
        }

        public bool HasFlag(Contracts.Kind kind)
        {
            return (completedFlags & GetFlag(kind)) != 0;
        }

        /// <summary>
        /// Parallel bit count: it sums bits in pairs, then in nibbles, then bytes, and the multiply
        /// adds all bytes into the top one. For example, 11 (binary 1011) becomes 6, then 3, then 3
        /// at the top byte, so it returns 3.
        /// </summary>
        private int CountBits(int value)
        {
            value -= (value >> 1) & 0x55555555;
            value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
            return (((value + (value >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
        }

        /// <summary>
        /// Always true while logging is enabled; otherwise it needs at least 6 of the 7 flags,
        /// while IsMastered needs all 7.
        /// </summary>
        public bool IsAdvanced()
        {
            if (Protocols.GameContext.GetCurrent().GetLogEnabled())
            {
                return true;
            }
            return CountBits(completedFlags) >= 6;
        }

        public bool IsMastered()
        {
            if (Protocols.GameContext.GetCurrent().GetLogEnabled())
            {
                return true;
            }
            return CountBits(completedFlags) >= 7;
        }

        /// <summary>
        /// Passes the kind's bit, or 0 for an unmapped kind, and always returns 2.
        /// </summary>
        public int WriteTo(Layout.SaveCode code, Contracts.Kind kind)
        {
            code.ForObject(this, GetFlag(kind));
            return 2;
        }

        private int ReadState(Scripting.Context entity)
        {
            return PackState(entity);
        }

        private void WriteState(Scripting.Context entity, int value)
        {
            UnpackState(value, entity);
        }
    }
}
