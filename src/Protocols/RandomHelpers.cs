/*
 * Static helpers for random generation and a few small utilities. AdvanceState and PcgOutput serve
 * Loader: the first jumps the linear congruential state ahead, the second turns a 64-bit state
 * into a 32-bit output. The other members wrap System.Random for wider integers, multiply matrices
 * by reference, and pad grid values to a common width.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace Protocols
{
    internal static class RandomHelpers
    {
        public const ulong DefaultIncrement = 1442695040888963407uL;

        /// <summary>
        /// This is the same multiplier that Loader's Step uses.
        /// </summary>
        public const ulong LcgMultiplier = 6364136223846793005uL;

        public static void FormatGrid<T>(T[,] a)
        {
            string text = "";
            int totalWidth = 0;
            /* Get the longest length. */
            foreach (T value in a)
            {
                totalWidth = Math.Max(totalWidth, value.ToString().Length);
            }
            // One more than the widest value, which leaves at least one space between columns.
            totalWidth++;

            for (int inst = 0; inst != a.GetLength(0); inst++)
            {
                for (int j = 0; j != a.GetLength(1); j++)
                {
                    text += a[inst, j].ToString().PadLeft(totalWidth, ' ');
                }
                text += Environment.NewLine;
            }
        }

        public static void MultiplyMatrices(this ref Matrix left, ref Matrix right, out Matrix result)
        {
            Matrix.Multiply(ref left, ref right, out result);
        }

        public static ulong NextUInt64(Random rnd)
        {
            byte[] array = new byte[8];
            // All 64 bits come from random bytes, read in the machine's byte order.
            rnd.NextBytes(array);
            return BitConverter.ToUInt64(array, 0);
        }

        public static uint NextUInt32(Random rnd)
        {
            return (uint)(rnd.Next(-2147483648, int.MaxValue) + 2147483647L);
        }

        public static ulong AdvanceState(ulong state, ulong delta, ulong multiplier, ulong increment)
        {
            ulong accumulatedMultiplier = 1uL;
            ulong accumulatedIncrement = 0uL;
            // Square-and-multiply over the bits of delta. Each set bit composes the current power
            // of the step map into the accumulator, and then the map is squared, since stepping x
            // to m·x + c twice gives m²·x + (m + 1)·c. For delta 3 the result is m³·state + (m² +
            // m + 1)·c, which equals three steps.
            for (; delta > 0uL; delta /= 2uL)
            {
                if (delta % 2uL == 1uL)
                {
                    accumulatedMultiplier *= multiplier;
                    accumulatedIncrement = accumulatedIncrement * multiplier + increment;
                }
                increment = (multiplier + 1uL) * increment;
                multiplier *= multiplier;
            }
            return accumulatedMultiplier * state + accumulatedIncrement;
        }

        public static uint XorShiftOutput(ulong value)
        {
            // The top three bits add 0 to 7 to the base shift of 22.
            return (uint)((value >> 22 ^ value) >> (int)((value >> 61) + 22uL));
        }

        public static uint PcgOutput(ulong state)
        {
            // Applies a xorshift of the high bits, then rotates by the top five bits of the state,
            // which range from 0 to 31.
            return RotateRight((uint)((state >> 18 ^ state) >> 27), (int)(state >> 59));
        }

        public static uint RotateRight(uint value, int count)
        {
            // (-count & 31) is 32 − count modulo 32, so a count of 0 shifts left by 0 instead of
            // 32.
            return value >> count | value << (-count & 31);
        }

    }

}
