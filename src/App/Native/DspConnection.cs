/*
 * Wraps a native link between two DSP units as a struct that holds only a pointer. Each method
 * forwards Handle to a libfmod entry point and returns the ResultCode unchanged. GetInput and
 * GetOutput write into the Handle field of a Dsp, which lets a caller walk from a connection to
 * the units at either end.
 */
using Core;
using System;
using System.Runtime.InteropServices;

namespace App.Native
{
    /// <summary>
    /// Copying this struct copies only the pointer, so every copy refers to the same native
    /// connection.
    /// </summary>
    public struct DspConnection
    {
        public IntPtr Handle;

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_GetInput")]
        private static extern ResultCode FMOD5_DSPConnection_GetInput(IntPtr connection, out IntPtr input);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_GetOutput")]
        private static extern ResultCode FMOD5_DSPConnection_GetOutput(IntPtr connection, out IntPtr output);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_SetMix")]
        private static extern ResultCode FMOD5_DSPConnection_SetMix(IntPtr connection, float volume);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_GetMix")]
        private static extern ResultCode FMOD5_DSPConnection_GetMix(IntPtr connection, out float volume);

        /// <summary>
        /// The managed float[] is marshalled as a pointer to its elements, so its length must cover
        /// the outchannels by inchannels size sent with it.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_SetMixMatrix")]
        private static extern ResultCode FMOD5_DSPConnection_SetMixMatrix(IntPtr connection, float[] matrix, int outchannels, int inchannels, int inchannel_hop);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_GetMixMatrix")]
        private static extern ResultCode FMOD5_DSPConnection_GetMixMatrix(IntPtr connection, float[] matrix, out int outchannels, out int inchannels, int inchannel_hop);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_GetType")]
        private static extern ResultCode FMOD5_DSPConnection_GetType(IntPtr connection, out DspConnectionType type);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_SetUserData")]
        private static extern ResultCode FMOD5_DSPConnection_SetUserData(IntPtr connection, IntPtr userdata);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSPConnection_GetUserData")]
        private static extern ResultCode FMOD5_DSPConnection_GetUserData(IntPtr connection, out IntPtr userdata);

        /// <summary>
        /// Writes the input unit's pointer straight into input.Handle.
        /// </summary>
        public ResultCode GetInput(out Dsp input)
        {
            return FMOD5_DSPConnection_GetInput(Handle, out input.Handle);
        }

        public ResultCode GetOutput(out Dsp output)
        {
            return FMOD5_DSPConnection_GetOutput(Handle, out output.Handle);
        }

        public ResultCode SetMix(float volume)
        {
            return FMOD5_DSPConnection_SetMix(Handle, volume);
        }

        public ResultCode GetMix(out float volume)
        {
            return FMOD5_DSPConnection_GetMix(Handle, out volume);
        }

        /// <summary>
        /// inchannel_hop defaults to 0 and is passed through unchanged, as are both channel counts.
        /// </summary>
        public ResultCode SetMixMatrix(float[] matrix, int outchannels, int inchannels, int inchannel_hop = 0)
        {
            return FMOD5_DSPConnection_SetMixMatrix(Handle, matrix, outchannels, inchannels, inchannel_hop);
        }

        /// <summary>
        /// The caller allocates matrix and native fills it; the actual channel counts come back
        /// through the out parameters.
        /// </summary>
        public ResultCode GetMixMatrix(float[] matrix, out int outchannels, out int inchannels, int inchannel_hop = 0)
        {
            return FMOD5_DSPConnection_GetMixMatrix(Handle, matrix, out outchannels, out inchannels, inchannel_hop);
        }

        public ResultCode GetType(out DspConnectionType type)
        {
            return FMOD5_DSPConnection_GetType(Handle, out type);
        }

        public ResultCode SetUserData(IntPtr userdata)
        {
            return FMOD5_DSPConnection_SetUserData(Handle, userdata);
        }

        public ResultCode GetUserData(out IntPtr userdata)
        {
            return FMOD5_DSPConnection_GetUserData(Handle, out userdata);
        }

        /// <summary>
        /// Checks only for a non-zero pointer, not whether the native connection still exists.
        /// </summary>
        public bool IsValid()
        {
            return Handle != IntPtr.Zero;
        }

        public void Invalidate()
        {
            Handle = IntPtr.Zero;
        }
    }
}
