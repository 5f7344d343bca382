/*
 * Sequential struct layouts for a native effect plugin. NativeRecord describes the plugin: its SDK
 * version, name, version, input and output buffer counts, a callback for each lifecycle,
 * processing and typed parameter get/set step, and the parameter table. NativeBundle groups the
 * callbacks for matrix summing, panning and rolloff gain, and NativeRange holds per-instance
 * pointers, the channel mask and speaker mode, and sidechain data.
 */
using System;
using System.Runtime.InteropServices;

namespace App.NativeLayouts
{
    public struct NativeHeader
    {
        public int value;
    }

    public struct NativeRecord
    {
        public uint pluginSdkVersion;
        /// <summary>
        /// Marshalled inline as a fixed run of 32 elements rather than as a pointer, so the struct
        /// layout does not depend on the length of the name. With the default ANSI charset, each
        /// char takes one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] name;
        public uint version;

        public int inputBufferCount;
        public int outputBufferCount;
        /// <summary>
        /// Create and release share one delegate type, NativeHandler.
        /// </summary>
        public NativeInterop.NativeHandler create;
        public NativeInterop.NativeHandler release;
        public NativeInterop.DspResetCallback reset;
        public NativeInterop.DspReadCallback read;
        public NativeInterop.DspProcessCallback process;
        public NativeInterop.DspSetPositionCallback setPosition;
        /// <summary>
        /// Gives how many description entries are found at the parameterDescriptions pointer.
        /// </summary>
        public int parameterCount;
        public IntPtr parameterDescriptions;
        public NativeInterop.DspSetFloatCallback setParameterFloat;
        public NativeInterop.DspSetIntCallback setParameterInt;
        public NativeInterop.DspSetBoolCallback setParameterBool;
        public NativeInterop.DspSetDataCallback setParameterData;
        public NativeInterop.DspGetFloatCallback getParameterFloat;
        public NativeInterop.DspGetIntCallback getParameterInt;
        public NativeInterop.DspGetBoolCallback getParameterBool;
        public NativeInterop.DspDataCallback getParameterData;
        public NativeInterop.DspShouldProcessCallback shouldProcess;
        public IntPtr userData;
        /// <summary>
        /// Register and deregister share one delegate type; systemMix uses its own.
        /// </summary>
        public NativeInterop.DspSystemRegisterCallback systemRegister;
        public NativeInterop.DspSystemRegisterCallback systemDeregister;
        public NativeInterop.DspSystemMixCallback systemMix;
    }

    public struct NativeBundle
    {
        public NativeInterop.DspSumMatrixCallback sumMonoMatrix;
        public NativeInterop.DspSumMatrixCallback sumStereoMatrix;
        public NativeInterop.DspSumSurroundCallback sumSurroundMatrix;
        public NativeInterop.DspPanMonoCallback sumMonoToSurroundMatrix;
        public NativeInterop.DspPanStereoCallback sumStereoToSurroundMatrix;
        public NativeInterop.DspRolloffGainCallback getRolloffGain;
    }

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
