/*
 * Reads per-channel float sample buffers from a native layout with two counts and a fixed array of
 * up to 32 channel pointers, either into new arrays or into caller-owned ones.
 */
using System;
using System.Runtime.InteropServices;

namespace App.NativeLayouts
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ChannelSamples
    {
        public int SampleCount;
        public int ChannelCount;

        /// <summary>
        /// Marshalled inline as exactly 32 pointers, matching the native struct's fixed size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        private IntPtr[] buffers;

        /// <summary>
        /// Allocates ChannelCount arrays of SampleCount floats each and copies every channel into
        /// them.
        /// </summary>
        public float[][] GetSamples()
        {
            float[][] samples = new float[ChannelCount][];
            for (int i = 0; i < ChannelCount; i += 1)
            {
                samples[i] = new float[SampleCount];
                Marshal.Copy(buffers[i], samples[i], 0, SampleCount);
            }
            return samples;
        }

        public void ReadInto(ref float[][] destination)
        {
            // Copies only as many channels as both sides have: a 2-element destination with 6
            // channels copies channels 0 and 1.
            for (int i = Math.Min(
                destination.Length,
                ChannelCount
            ), o = 0; o < i; o += 1)
                ReadChannel(o, ref destination[o]);
        }

        public void ReadChannel(int channel, ref float[] destination)
        {
            // Copies at most SampleCount floats, fewer if destination is shorter, and leaves any
            // remaining elements untouched.
            int length = Math.Min(
                destination.Length,
                SampleCount
            );
            Marshal.Copy(buffers[channel], destination, 0, length);
        }
    }
}
