/*
 * Wraps a native DSP unit from libfmod as a value-type struct that holds only a pointer. Each
 * public method passes Handle and its arguments to a matching DllImport entry point and returns
 * the native ResultCode unchanged. Out results, including the Handle fields of other Dsp,
 * DspConnection and SystemHandle structs, are written straight by the native call. GetInfo with a
 * name is the one method that allocates unmanaged memory, and it decodes the name through
 * Utf8MarshallerPool. Release and Invalidate are separate steps, so a released unit still reports
 * IsValid until Invalidate clears the pointer.
 */
using App.NativeLayouts;
using Core;
using NativeInterop;
using System;
using System.Runtime.InteropServices;

namespace App.Native
{
    /// <summary>
    /// Copying this struct copies only the pointer, so every copy refers to the same native unit,
    /// and Invalidate on one copy leaves the others unchanged.
    /// </summary>
    public struct Dsp
    {
        /// <summary>
        /// Public so that out parameters in other wrappers can write it directly; IsValid treats
        /// zero as the only invalid value.
        /// </summary>
        public IntPtr Handle;

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_Release")]
        private static extern ResultCode FMOD5_DSP_Release(IntPtr dsp);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetSystemObject")]
        private static extern ResultCode FMOD5_DSP_GetSystemObject(IntPtr dsp, out IntPtr system);

        /// <summary>
        /// This overload is used when the caller does not want the connection back, and receives
        /// IntPtr.Zero in that slot.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_AddInput")]
        private static extern ResultCode FMOD5_DSP_AddInput(IntPtr dsp, IntPtr inputDsp, IntPtr connection, DspConnectionType type);

        /// <summary>
        /// Binds the same native entry point as the overload above, but receives the created
        /// connection through an out pointer.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_AddInput")]
        private static extern ResultCode FMOD5_DSP_AddInput(IntPtr dsp, IntPtr inputDsp, out IntPtr connection, DspConnectionType type);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_DisconnectFrom")]
        private static extern ResultCode FMOD5_DSP_DisconnectFrom(IntPtr dsp, IntPtr target, IntPtr connection);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_DisconnectAll")]
        private static extern ResultCode FMOD5_DSP_DisconnectAll(IntPtr dsp, bool inputs, bool outputs);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetNumInputs")]
        private static extern ResultCode FMOD5_DSP_GetNumInputs(IntPtr dsp, out int numInputs);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetNumOutputs")]
        private static extern ResultCode FMOD5_DSP_GetNumOutputs(IntPtr dsp, out int numOutputs);

        /// <summary>
        /// GetInput and GetOutput each return two pointers at once: the neighbouring unit and the
        /// connection that joins it to this one.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetInput")]
        private static extern ResultCode FMOD5_DSP_GetInput(IntPtr dsp, int index, out IntPtr input, out IntPtr inputConnection);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetOutput")]
        private static extern ResultCode FMOD5_DSP_GetOutput(IntPtr dsp, int index, out IntPtr output, out IntPtr outputConnection);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetActive")]
        private static extern ResultCode FMOD5_DSP_SetActive(IntPtr dsp, bool active);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetActive")]
        private static extern ResultCode FMOD5_DSP_GetActive(IntPtr dsp, out bool active);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetBypass")]
        private static extern ResultCode FMOD5_DSP_SetBypass(IntPtr dsp, bool bypass);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetBypass")]
        private static extern ResultCode FMOD5_DSP_GetBypass(IntPtr dsp, out bool bypass);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetWetDryMix")]
        private static extern ResultCode FMOD5_DSP_SetWetDryMix(IntPtr dsp, float prewet, float postwet, float dry);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetWetDryMix")]
        private static extern ResultCode FMOD5_DSP_GetWetDryMix(IntPtr dsp, out float prewet, out float postwet, out float dry);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetChannelFormat")]
        private static extern ResultCode FMOD5_DSP_SetChannelFormat(IntPtr dsp, InputFlags channelmask, int numchannels, ScreenMode source_speakermode);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetChannelFormat")]
        private static extern ResultCode FMOD5_DSP_GetChannelFormat(IntPtr dsp, out InputFlags channelmask, out int numchannels, out ScreenMode source_speakermode);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetOutputChannelFormat")]
        private static extern ResultCode FMOD5_DSP_GetOutputChannelFormat(IntPtr dsp, InputFlags inmask, int inchannels, ScreenMode inspeakermode, out InputFlags outmask, out int outchannels, out ScreenMode outspeakermode);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_Reset")]
        private static extern ResultCode FMOD5_DSP_Reset(IntPtr dsp);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetParameterFloat")]
        private static extern ResultCode FMOD5_DSP_SetParameterFloat(IntPtr dsp, int index, float value);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetParameterInt")]
        private static extern ResultCode FMOD5_DSP_SetParameterInt(IntPtr dsp, int index, int value);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetParameterBool")]
        private static extern ResultCode FMOD5_DSP_SetParameterBool(IntPtr dsp, int index, bool value);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetParameterData")]
        private static extern ResultCode FMOD5_DSP_SetParameterData(IntPtr dsp, int index, IntPtr value, uint length);

        /// <summary>
        /// The four GetParameter externs take a value-string buffer and its length; every wrapper
        /// below passes IntPtr.Zero and 0, so only the typed value comes back.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetParameterFloat")]
        private static extern ResultCode FMOD5_DSP_GetParameterFloat(IntPtr dsp, int index, out float value, IntPtr valuestr, int valuestrlen);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetParameterInt")]
        private static extern ResultCode FMOD5_DSP_GetParameterInt(IntPtr dsp, int index, out int value, IntPtr valuestr, int valuestrlen);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetParameterBool")]
        private static extern ResultCode FMOD5_DSP_GetParameterBool(IntPtr dsp, int index, out bool value, IntPtr valuestr, int valuestrlen);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetParameterData")]
        private static extern ResultCode FMOD5_DSP_GetParameterData(IntPtr dsp, int index, out IntPtr value, out uint length, IntPtr valuestr, int valuestrlen);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetNumParameters")]
        private static extern ResultCode FMOD5_DSP_GetNumParameters(IntPtr dsp, out int numparams);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetParameterInfo")]
        private static extern ResultCode FMOD5_DSP_GetParameterInfo(IntPtr dsp, int index, out ParameterDescription desc);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetDataParameterIndex")]
        private static extern ResultCode FMOD5_DSP_GetDataParameterIndex(IntPtr dsp, int datatype, out int index);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_ShowConfigDialog")]
        private static extern ResultCode FMOD5_DSP_ShowConfigDialog(IntPtr dsp, IntPtr hwnd, bool show);

        /// <summary>
        /// The name is a raw pointer, so the caller either supplies a buffer or passes IntPtr.Zero
        /// to skip it.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetInfo")]
        private static extern ResultCode FMOD5_DSP_GetInfo(IntPtr dsp, IntPtr name, out uint version, out int channels, out int configwidth, out int configheight);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetType")]
        private static extern ResultCode FMOD5_DSP_GetType(IntPtr dsp, out DspType type);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetIdle")]
        private static extern ResultCode FMOD5_DSP_GetIdle(IntPtr dsp, out bool idle);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetUserData")]
        private static extern ResultCode FMOD5_DSP_SetUserData(IntPtr dsp, IntPtr userdata);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetUserData")]
        private static extern ResultCode FMOD5_DSP_GetUserData(IntPtr dsp, out IntPtr userdata);

        /// <summary>
        /// The metering and CPU externs are public, unlike the rest, so they can also be called
        /// with a raw pointer instead of through an instance.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_SetMeteringEnabled")]
        public static extern ResultCode FMOD5_DSP_SetMeteringEnabled(IntPtr dsp, bool inputEnabled, bool outputEnabled);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetMeteringEnabled")]
        public static extern ResultCode FMOD5_DSP_GetMeteringEnabled(IntPtr dsp, out bool inputEnabled, out bool outputEnabled);

        /// <summary>
        /// Three GetMeteringInfo overloads bind the same entry point; the IntPtr slot lets a caller
        /// skip one side by passing IntPtr.Zero.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetMeteringInfo")]
        public static extern ResultCode FMOD5_DSP_GetMeteringInfo(IntPtr dsp, IntPtr ptr, out MeteringInfo outputInfo);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetMeteringInfo")]
        public static extern ResultCode FMOD5_DSP_GetMeteringInfo(IntPtr dsp, out MeteringInfo inputInfo, IntPtr ptr);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetMeteringInfo")]
        public static extern ResultCode FMOD5_DSP_GetMeteringInfo(IntPtr dsp, out MeteringInfo inputInfo, out MeteringInfo outputInfo);

        [DllImport("libfmod", EntryPoint = "FMOD5_DSP_GetCPUUsage")]
        public static extern ResultCode FMOD5_DSP_GetCPUUsage(IntPtr dsp, out uint userms, out uint systemms);

        /// <summary>
        /// Handle is left as it was after the call, so call Invalidate afterwards if IsValid should
        /// report false.
        /// </summary>
        public ResultCode Release()
        {
            return FMOD5_DSP_Release(Handle);
        }

        public ResultCode GetSystemObject(out SystemHandle system)
        {
            // The native call writes the system pointer into the iv field of the out struct, with
            // no intermediate copy.
            return FMOD5_DSP_GetSystemObject(Handle, out system.iv);
        }

        public ResultCode AddInput(Dsp inputDsp)
        {
            // Always makes a Standard connection and discards the connection pointer by passing
            // IntPtr.Zero.
            return FMOD5_DSP_AddInput(Handle, inputDsp.Handle, IntPtr.Zero, DspConnectionType.Standard);
        }

        /// <summary>
        /// Type defaults to Standard; the new connection's pointer is written into
        /// connection.Handle.
        /// </summary>
        public ResultCode AddInput(Dsp inputDsp, out DspConnection connection, DspConnectionType type = DspConnectionType.Standard)
        {
            return FMOD5_DSP_AddInput(Handle, inputDsp.Handle, out connection.Handle, type);
        }

        /// <summary>
        /// Both target and connection are passed by their pointers only; a default DspConnection
        /// passes zero.
        /// </summary>
        public ResultCode DisconnectFrom(Dsp target, DspConnection connection)
        {
            return FMOD5_DSP_DisconnectFrom(Handle, target.Handle, connection.Handle);
        }

        /// <summary>
        /// The two flags pick which side or sides to disconnect; passing false for both still makes
        /// the native call.
        /// </summary>
        public ResultCode DisconnectAll(bool inputs, bool outputs)
        {
            return FMOD5_DSP_DisconnectAll(Handle, inputs, outputs);
        }

        public ResultCode GetNumInputs(out int numinputs)
        {
            return FMOD5_DSP_GetNumInputs(Handle, out numinputs);
        }

        public ResultCode GetNumOutputs(out int numoutputs)
        {
            return FMOD5_DSP_GetNumOutputs(Handle, out numoutputs);
        }

        /// <summary>
        /// The out structs receive raw pointers; use GetNumInputs for the count to iterate, for
        /// example indices 0, 1 and 2 when it reports 3.
        /// </summary>
        public ResultCode GetInput(int index, out Dsp input, out DspConnection inputConnection)
        {
            return FMOD5_DSP_GetInput(Handle, index, out input.Handle, out inputConnection.Handle);
        }

        public ResultCode GetOutput(int index, out Dsp output, out DspConnection outputConnection)
        {
            return FMOD5_DSP_GetOutput(Handle, index, out output.Handle, out outputConnection.Handle);
        }

        public ResultCode SetActive(bool active)
        {
            return FMOD5_DSP_SetActive(Handle, active);
        }

        public ResultCode GetActive(out bool active)
        {
            return FMOD5_DSP_GetActive(Handle, out active);
        }

        public ResultCode SetBypass(bool bypass)
        {
            return FMOD5_DSP_SetBypass(Handle, bypass);
        }

        public ResultCode GetBypass(out bool bypass)
        {
            return FMOD5_DSP_GetBypass(Handle, out bypass);
        }

        /// <summary>
        /// The three levels are passed as given, with no clamping or checks in this layer.
        /// </summary>
        public ResultCode SetWetDryMix(float prewet, float postwet, float dry)
        {
            return FMOD5_DSP_SetWetDryMix(Handle, prewet, postwet, dry);
        }

        public ResultCode GetWetDryMix(out float prewet, out float postwet, out float dry)
        {
            return FMOD5_DSP_GetWetDryMix(Handle, out prewet, out postwet, out dry);
        }

        /// <summary>
        /// The mask, count and ScreenMode value go to native unchanged; any check on them happens
        /// on the native side.
        /// </summary>
        public ResultCode SetChannelFormat(InputFlags channelmask, int numchannels, ScreenMode source_speakermode)
        {
            return FMOD5_DSP_SetChannelFormat(Handle, channelmask, numchannels, source_speakermode);
        }

        public ResultCode GetChannelFormat(out InputFlags channelmask, out int numchannels, out ScreenMode source_speakermode)
        {
            return FMOD5_DSP_GetChannelFormat(Handle, out channelmask, out numchannels, out source_speakermode);
        }

        /// <summary>
        /// Takes a proposed input format by value and returns the matching output format through
        /// the three out parameters.
        /// </summary>
        public ResultCode GetOutputChannelFormat(InputFlags inmask, int inchannels, ScreenMode inspeakermode, out InputFlags outmask, out int outchannels, out ScreenMode outspeakermode)
        {
            return FMOD5_DSP_GetOutputChannelFormat(Handle, inmask, inchannels, inspeakermode, out outmask, out outchannels, out outspeakermode);
        }

        public ResultCode Reset()
        {
            return FMOD5_DSP_Reset(Handle);
        }

        public ResultCode SetParameterFloat(int index, float value)
        {
            return FMOD5_DSP_SetParameterFloat(Handle, index, value);
        }

        public ResultCode SetParameterInt(int index, int value)
        {
            return FMOD5_DSP_SetParameterInt(Handle, index, value);
        }

        public ResultCode SetParameterBool(int index, bool value)
        {
            return FMOD5_DSP_SetParameterBool(Handle, index, value);
        }

        /// <summary>
        /// The byte count is data.Length cast to uint, so a 16-byte array sends length 16 along
        /// with the address of element 0.
        /// </summary>
        public ResultCode SetParameterData(int index, byte[] data)
        {
            return FMOD5_DSP_SetParameterData(Handle, index, Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), (uint)data.Length);
        }

        /// <summary>
        /// Zero pointer and zero length for the value string mean no text form is requested.
        /// </summary>
        public ResultCode GetParameterFloat(int index, out float value)
        {
            return FMOD5_DSP_GetParameterFloat(Handle, index, out value, IntPtr.Zero, 0);
        }

        public ResultCode GetParameterInt(int index, out int value)
        {
            return FMOD5_DSP_GetParameterInt(Handle, index, out value, IntPtr.Zero, 0);
        }

        public ResultCode GetParameterBool(int index, out bool value)
        {
            return FMOD5_DSP_GetParameterBool(Handle, index, out value, IntPtr.Zero, 0);
        }

        /// <summary>
        /// Returns a native pointer and byte length; the bytes stay in native memory and are not
        /// copied into a managed array here.
        /// </summary>
        public ResultCode GetParameterData(int index, out IntPtr data, out uint length)
        {
            ResultCode result = FMOD5_DSP_GetParameterData(Handle, index, out data, out length, IntPtr.Zero, 0);
            return result;
        }

        public ResultCode GetNumParameters(out int numparams)
        {
            return FMOD5_DSP_GetNumParameters(Handle, out numparams);
        }

        public ResultCode GetParameterInfo(int index, out ParameterDescription desc)
        {
            return FMOD5_DSP_GetParameterInfo(Handle, index, out desc);
        }

        /// <summary>
        /// datatype is a plain int passed through unchanged; the matching parameter index comes
        /// back through index.
        /// </summary>
        public ResultCode GetDataParameterIndex(int datatype, out int index)
        {
            return FMOD5_DSP_GetDataParameterIndex(Handle, datatype, out index);
        }

        public ResultCode ShowConfigDialog(IntPtr hwnd, bool show)
        {
            return FMOD5_DSP_ShowConfigDialog(Handle, hwnd, show);
        }

        /// <summary>
        /// Decodes the name as UTF-8 up to its first zero byte and frees the buffer before
        /// returning the native result.
        /// </summary>
        public ResultCode GetInfo(out string name, out uint version, out int channels, out int configwidth, out int configheight)
        {
            // The 32-byte buffer is the only space handed to the native call for the name.
            IntPtr namePtr = Marshal.AllocHGlobal(32);
            ResultCode result = FMOD5_DSP_GetInfo(Handle, namePtr, out version, out channels, out configwidth, out configheight);

            // The marshaller goes back to the pool when the using block disposes it; DecodeString
            // copies the bytes into a managed string.
            using (var marshaller = Utf8MarshallerPool.Acquire())
                name = marshaller.DecodeString(namePtr);

            // Freeing here is possible because name already holds its own managed copy of the
            // text.
            Marshal.FreeHGlobal(namePtr);
            return result;
        }

        /// <summary>
        /// Passes IntPtr.Zero for the name, so no buffer is allocated and no string is decoded.
        /// </summary>
        public ResultCode GetInfo(out uint version, out int channels, out int configwidth, out int configheight)
        {
            return FMOD5_DSP_GetInfo(Handle, IntPtr.Zero, out version, out channels, out configwidth, out configheight);
        }

        /// <summary>
        /// An overload beside object.GetType(), not a replacement, because it takes an out
        /// parameter.
        /// </summary>
        public ResultCode GetType(out DspType type)
        {
            return FMOD5_DSP_GetType(Handle, out type);
        }

        public ResultCode GetIdle(out bool idle)
        {
            return FMOD5_DSP_GetIdle(Handle, out idle);
        }

        /// <summary>
        /// The pointer is stored natively as opaque data; this layer never reads or frees what it
        /// points to.
        /// </summary>
        public ResultCode SetUserData(IntPtr userdata)
        {
            return FMOD5_DSP_SetUserData(Handle, userdata);
        }

        public ResultCode GetUserData(out IntPtr userdata)
        {
            return FMOD5_DSP_GetUserData(Handle, out userdata);
        }

        public ResultCode SetMeteringEnabled(bool inputEnabled, bool outputEnabled)
        {
            return FMOD5_DSP_SetMeteringEnabled(Handle, inputEnabled, outputEnabled);
        }

        public ResultCode GetMeteringEnabled(out bool inputEnabled, out bool outputEnabled)
        {
            return FMOD5_DSP_GetMeteringEnabled(Handle, out inputEnabled, out outputEnabled);
        }

        /// <summary>
        /// Fills only the output side; ptr stands in for the input-side argument.
        /// </summary>
        public ResultCode GetMeteringInfo(IntPtr ptr, out MeteringInfo outputInfo)
        {
            return FMOD5_DSP_GetMeteringInfo(Handle, ptr, out outputInfo);
        }

        /// <summary>
        /// Fills only the input side; ptr stands in for the output-side argument.
        /// </summary>
        public ResultCode GetMeteringInfo(out MeteringInfo inputInfo, IntPtr ptr)
        {
            return FMOD5_DSP_GetMeteringInfo(Handle, out inputInfo, ptr);
        }

        public ResultCode GetMeteringInfo(out MeteringInfo inputInfo, out MeteringInfo outputInfo)
        {
            return FMOD5_DSP_GetMeteringInfo(Handle, out inputInfo, out outputInfo);
        }

        /// <summary>
        /// Both timings come back as unsigned ints through the out parameters.
        /// </summary>
        public ResultCode GetCPUUsage(out uint userms, out uint systemms)
        {
            return FMOD5_DSP_GetCPUUsage(Handle, out userms, out systemms);
        }

        /// <summary>
        /// A pure pointer check: a handle that has been released but not invalidated still returns
        /// true.
        /// </summary>
        public bool IsValid()
        {
            return Handle != IntPtr.Zero;
        }

        /// <summary>
        /// Zeroes only this copy's pointer and makes no native call, so it does not release
        /// anything.
        /// </summary>
        public void Invalidate()
        {
            Handle = IntPtr.Zero;
        }
    }
}
