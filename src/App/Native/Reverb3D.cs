/*
 * Wraps a native 3D reverb zone from libfmod as a pointer-only struct. Each method forwards Handle
 * and its arguments to a matching entry point and returns the ResultCode unchanged. The getters
 * use ref rather than out, so the caller must assign every argument before calling, and native
 * then overwrites it.
 */
using Core;
using System;
using System.Runtime.InteropServices;

namespace App.Native
{
    /// <summary>
    /// Copies share the pointer, so Release through one copy affects every copy, while Invalidate
    /// zeroes only the one it is called on.
    /// </summary>
    public struct Reverb3D
    {
        public IntPtr Handle;

        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_Release")]
        private static extern ResultCode FMOD5_Reverb3D_Release(IntPtr reverb3d);

        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_Set3DAttributes")]
        private static extern ResultCode FMOD5_Reverb3D_Set3DAttributes(IntPtr reverb3d, ref Vector3Float position, float mindistance, float maxdistance);

        /// <summary>
        /// Every result comes back through ref parameters, so C# requires the caller's variables to
        /// be assigned before the call.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_Get3DAttributes")]
        private static extern ResultCode FMOD5_Reverb3D_Get3DAttributes(IntPtr reverb3d, ref Vector3Float position, ref float mindistance, ref float maxdistance);

        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_SetProperties")]
        private static extern ResultCode FMOD5_Reverb3D_SetProperties(IntPtr reverb3d, ref ReverbProperties properties);

        /// <summary>
        /// ReverbProperties also crosses by ref, so the caller passes an initialized struct that
        /// native fills.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_GetProperties")]
        private static extern ResultCode FMOD5_Reverb3D_GetProperties(IntPtr reverb3d, ref ReverbProperties properties);

        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_SetActive")]
        private static extern ResultCode FMOD5_Reverb3D_SetActive(IntPtr reverb3d, bool active);

        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_GetActive")]
        private static extern ResultCode FMOD5_Reverb3D_GetActive(IntPtr reverb3d, out bool active);

        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_SetUserData")]
        private static extern ResultCode FMOD5_Reverb3D_SetUserData(IntPtr reverb3d, IntPtr userdata);

        [DllImport("libfmod", EntryPoint = "FMOD5_Reverb3D_GetUserData")]
        private static extern ResultCode FMOD5_Reverb3D_GetUserData(IntPtr reverb3d, out IntPtr userdata);

        public ResultCode Release()
        {
            return FMOD5_Reverb3D_Release(Handle);
        }

        /// <summary>
        /// position is passed by address; the two distances are passed by value.
        /// </summary>
        public ResultCode Set3DAttributes(ref Vector3Float position, float mindistance, float maxdistance)
        {
            return FMOD5_Reverb3D_Set3DAttributes(Handle, ref position, mindistance, maxdistance);
        }

        /// <summary>
        /// All three outputs are ref, so the caller's variables must be assigned before the call.
        /// </summary>
        public ResultCode Get3DAttributes(ref Vector3Float position, ref float mindistance, ref float maxdistance)
        {
            return FMOD5_Reverb3D_Get3DAttributes(Handle, ref position, ref mindistance, ref maxdistance);
        }

        public ResultCode SetProperties(ref ReverbProperties properties)
        {
            return FMOD5_Reverb3D_SetProperties(Handle, ref properties);
        }

        /// <summary>
        /// The caller's struct is overwritten in place when the call fills it.
        /// </summary>
        public ResultCode GetProperties(ref ReverbProperties properties)
        {
            return FMOD5_Reverb3D_GetProperties(Handle, ref properties);
        }

        public ResultCode SetActive(bool active)
        {
            return FMOD5_Reverb3D_SetActive(Handle, active);
        }

        public ResultCode GetActive(out bool active)
        {
            return FMOD5_Reverb3D_GetActive(Handle, out active);
        }

        public ResultCode SetUserData(IntPtr userdata)
        {
            return FMOD5_Reverb3D_SetUserData(Handle, userdata);
        }

        public ResultCode GetUserData(out IntPtr userdata)
        {
            return FMOD5_Reverb3D_GetUserData(Handle, out userdata);
        }

        /// <summary>
        /// Checks only for a non-zero pointer.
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
