using System;
using System.Runtime.InteropServices;

namespace App.NativeLayouts
{
    public struct NativeHeader
    {
        public int value;
    }

    /// <summary>
    /// Sequential layout passed to native code: the field order, the fixed 32-char name and each
    /// delegate slot must match the native plugin description.
    /// </summary>
    public struct NativeRecord
    {
        public uint pluginSdkVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] name;
        public uint version;

        public int inputBufferCount;
        public int outputBufferCount;
        public NativeInterop.NativeHandler create;
        public NativeInterop.bB release;
        public NativeInterop.bb reset;
        public NativeInterop.bc read;
        public NativeInterop.bd process;
        public NativeInterop.bC setPosition;
        /// <summary>
        /// parameterCount has to match the number of descriptions that parameterDescriptions points
        /// to.
        /// </summary>
        public int parameterCount;
        public IntPtr parameterDescriptions;
        public NativeInterop.bE setParameterFloat;
        public NativeInterop.be setParameterInt;
        public NativeInterop.bF setParameterBool;
        public NativeInterop.bf setParameterData;
        public NativeInterop.bG getParameterFloat;
        public NativeInterop.bg getParameterInt;
        public NativeInterop.bH getParameterBool;
        public NativeInterop.bh getParameterData;
        public NativeInterop.bD shouldProcess;
        public IntPtr userData;
        public NativeInterop.bI systemRegister;
        public NativeInterop.bi systemDeregister;
        public NativeInterop.bJ systemMix;
    }

    public struct NativeBundle
    {
        public NativeInterop.bp sumMonoMatrix;
        public NativeInterop.bQ sumStereoMatrix;
        public NativeInterop.bq sumSurroundMatrix;
        public NativeInterop.bR sumMonoToSurroundMatrix;
        public NativeInterop.br sumStereoToSurroundMatrix;
        public NativeInterop.bS getRolloffGain;
    }

    /// <summary>
    /// State that native code hands to each plugin callback. instance and pluginData are native
    /// pointers that managed code does not own.
    /// </summary>
    public struct NativeRange
    {
        public IntPtr instance;
        public IntPtr pluginData;
        public uint channelMask;
        public int sourceSpeakerMode;
        public IntPtr sidechainData;
        public int sidechainChannels;
        public IntPtr functions;
        public int systemObject;
    }
}
