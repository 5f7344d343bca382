/*
 * Produces pseudo-random numbers from a 64-bit linear congruential state and a permuted 32-bit
 * output, so equal seeds and sequences replay the same stream. Seeding and each draw advance the
 * state through Step. NextUInt32 is the one source that the bounded, boolean, double and float
 * helpers all draw from. State and increment are all the generator holds, so CopyFrom, Write, Read
 * and Advance touch only those two fields. Advance skips ahead through a helper in RandomHelpers
 * instead of drawing values.
 */
using System;
using Microsoft.Xna.Framework;

namespace Profiles
{
    public sealed class Loader : Protocols.ISerializable
    {
        private const int Resolution = 1000000;

        private ulong increment;

        internal ulong state;

        public Loader(ulong seed, ulong sequence)
        {
            Seed(seed, sequence);
        }

        public void Seed(ulong seed, ulong sequence)
        {
            state = 0uL;
            increment = 0uL;
            // Shifting and setting the low bit makes the increment odd for any sequence, so
            // sequence 0 gives 1 and sequence 3 gives 7, and distinct sequences pick distinct
            // streams.
            increment = (sequence << 1 | 1);
            // Step runs before and after adding the seed, so the seed passes through the
            // multiplier before the first output is taken.
            Step();
            state += seed;
            Step();
        }

        public void CopyFrom(Loader other)
        {
            state = other.state;
            increment = other.increment;
        }

        /// <summary>
        /// Seeds from the current clock ticks with sequence 0, so two instances made in the same
        /// tick give the same stream.
        /// </summary>
        public Loader()
            : this((ulong)((long)DateTime.Now.Ticks), 0uL)
        {
        }

        /// <summary>
        /// State is written before increment, and Read consumes them in that same order.
        /// </summary>
        public void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(state);
            writer.Write(increment);
        }

        public void Read(System.IO.BinaryReader reader)
        {
            state = reader.ReadUInt64();
            increment = reader.ReadUInt64();
        }

        public uint NextUInt32()
        {
            // The output is computed from the state as it was before this step.
            ulong previous = state;
            Step();
            return Protocols.RandomHelpers.PcgOutput(previous);
        }

        public int NextIntInRange(int min, int max)
        {
            int result;
            // An empty or inverted range returns min; otherwise max is exclusive, so (5, 8) yields
            // 5, 6 or 7.
            if (min >= max)
            {
                result = min;
            }
            else
            {
                result = min + NextIntBelow(max - min);
            }
            return result;
        }

        public int NextNonNegativeInt()
        {
            // Halving leaves 31 bits, from 0 to int.MaxValue.
            return (int)(NextUInt32() / 2u);
        }

        public int NextIntBelow(int bound)
        {
            return (int)NextUIntBelow((uint)bound);
        }

        public uint NextUIntBelow(uint bound)
        {
            // threshold is 2^32 mod bound. Rejecting candidates below it leaves a count of values
            // that is a multiple of bound, so the modulo is unbiased. For bound 3 the threshold is
            // 1, and only 0 is redrawn.
            uint threshold = (uint)(-(long)bound) % bound;
            uint result;
            uint candidate;
            do
            {
                candidate = NextUInt32();
            } while (threshold > candidate);
            result = candidate % bound;
            return result;
        }

        public double NextDouble()
        {
            // Yields multiples of 0.000001 from 0 up to 0.999999.
            return NextIntBelow(Resolution) / (double)Resolution;
        }

        public Protocols.Scalar NextFloat()
        {
            Protocols.Scalar max = Protocols.Scalar.A(false, 127u, 8388607u);
            Protocols.Scalar value = Protocols.Scalar.A(false, 127u, NextUInt32());
            // Rescales the ratio r of value to max as 2(r − 0.5), so a ratio of 0.5 maps to 0 and
            // a ratio of 1 maps to 1.
            return (Protocols.Scalar)2f * (value / max - (Protocols.Scalar)0.5f);
        }

        public bool NextBool()
        {
            return NextIntInRange(0, 2) == 1;
        }

        public bool IsBelow(Protocols.Scalar threshold)
        {
            return NextFloat() < threshold;
        }

        public void Advance(ulong delta)
        {
            // Has the same effect as calling Step delta times, in time that grows with the bit
            // length of delta.
            state = Protocols.RandomHelpers.AdvanceState(state, delta, 6364136223846793005uL, increment);
        }

        private void Step()
        {
            state = state * 6364136223846793005uL + increment;
        }
    }

}
