/*
 * Wraps a native geometry object from libfmod, built from polygons with occlusion values and
 * placed in space by position, rotation and scale. Each method forwards Handle to a matching entry
 * point and returns the ResultCode unchanged. Polygons are addressed by the index that AddPolygon
 * returns, and vertices by a second index within that polygon. Vectors use Vector3Float and cross
 * as ref or out pointers, so the caller's variables are read or written in place. Release does not
 * clear Handle; Invalidate does, on the copy it is called on.
 */
using Core;
using System;
using System.Runtime.InteropServices;

namespace App.Native
{
    /// <summary>
    /// Holds only the native pointer, so every copy of the struct refers to the same native
    /// geometry.
    /// </summary>
    public struct Geometry
    {
        /// <summary>
        /// Zero means invalid to IsValid; nothing here sets it except Invalidate.
        /// </summary>
        public IntPtr Handle;

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_Release")]
        private static extern ResultCode FMOD5_Geometry_Release(IntPtr geometry);

        /// <summary>
        /// vertices is marshalled as a pointer to the array's elements, and numvertices is sent
        /// separately instead of being taken from the array length.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_AddPolygon")]
        private static extern ResultCode FMOD5_Geometry_AddPolygon(IntPtr geometry, float directocclusion, float reverberationocclusion, bool doublesided, int numvertices, Vector3Float[] vertices, out int polygonindex);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetNumPolygons")]
        private static extern ResultCode FMOD5_Geometry_GetNumPolygons(IntPtr geometry, out int numpolygons);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetMaxPolygons")]
        private static extern ResultCode FMOD5_Geometry_GetMaxPolygons(IntPtr geometry, out int maxpolygons, out int maxvertices);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetPolygonNumVertices")]
        private static extern ResultCode FMOD5_Geometry_GetPolygonNumVertices(IntPtr geometry, int index, out int numvertices);

        /// <summary>
        /// Passed by ref so the vertex crosses as a pointer to the caller's variable.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_SetPolygonVertex")]
        private static extern ResultCode FMOD5_Geometry_SetPolygonVertex(IntPtr geometry, int index, int vertexindex, ref Vector3Float vertex);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetPolygonVertex")]
        private static extern ResultCode FMOD5_Geometry_GetPolygonVertex(IntPtr geometry, int index, int vertexindex, out Vector3Float vertex);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_SetPolygonAttributes")]
        private static extern ResultCode FMOD5_Geometry_SetPolygonAttributes(IntPtr geometry, int index, float directocclusion, float reverberationocclusion, bool doublesided);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetPolygonAttributes")]
        private static extern ResultCode FMOD5_Geometry_GetPolygonAttributes(IntPtr geometry, int index, out float directocclusion, out float reverberationocclusion, out bool doublesided);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_SetActive")]
        private static extern ResultCode FMOD5_Geometry_SetActive(IntPtr geometry, bool active);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetActive")]
        private static extern ResultCode FMOD5_Geometry_GetActive(IntPtr geometry, out bool active);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_SetRotation")]
        private static extern ResultCode FMOD5_Geometry_SetRotation(IntPtr geometry, ref Vector3Float forward, ref Vector3Float up);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetRotation")]
        private static extern ResultCode FMOD5_Geometry_GetRotation(IntPtr geometry, out Vector3Float forward, out Vector3Float up);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_SetPosition")]
        private static extern ResultCode FMOD5_Geometry_SetPosition(IntPtr geometry, ref Vector3Float position);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetPosition")]
        private static extern ResultCode FMOD5_Geometry_GetPosition(IntPtr geometry, out Vector3Float position);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_SetScale")]
        private static extern ResultCode FMOD5_Geometry_SetScale(IntPtr geometry, ref Vector3Float scale);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetScale")]
        private static extern ResultCode FMOD5_Geometry_GetScale(IntPtr geometry, out Vector3Float scale);

        /// <summary>
        /// data is a caller-supplied pointer, and the size is returned through datasize.
        /// </summary>
        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_Save")]
        private static extern ResultCode FMOD5_Geometry_Save(IntPtr geometry, IntPtr data, out int datasize);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_SetUserData")]
        private static extern ResultCode FMOD5_Geometry_SetUserData(IntPtr geometry, IntPtr userdata);

        [DllImport("libfmod", EntryPoint = "FMOD5_Geometry_GetUserData")]
        private static extern ResultCode FMOD5_Geometry_GetUserData(IntPtr geometry, out IntPtr userdata);

        public ResultCode Release()
        {
            return FMOD5_Geometry_Release(Handle);
        }

        /// <summary>
        /// numvertices is passed as given, so a caller adding a quad sends 4 with an array of at
        /// least 4 elements.
        /// </summary>
        public ResultCode AddPolygon(float directocclusion, float reverberationocclusion, bool doublesided, int numvertices, Vector3Float[] vertices, out int polygonindex)
        {
            return FMOD5_Geometry_AddPolygon(Handle, directocclusion, reverberationocclusion, doublesided, numvertices, vertices, out polygonindex);
        }

        public ResultCode GetNumPolygons(out int numpolygons)
        {
            return FMOD5_Geometry_GetNumPolygons(Handle, out numpolygons);
        }

        /// <summary>
        /// Returns both limits in one call: the polygon limit and the vertex limit.
        /// </summary>
        public ResultCode GetMaxPolygons(out int maxpolygons, out int maxvertices)
        {
            return FMOD5_Geometry_GetMaxPolygons(Handle, out maxpolygons, out maxvertices);
        }

        /// <summary>
        /// index selects the polygon, as returned by AddPolygon.
        /// </summary>
        public ResultCode GetPolygonNumVertices(int index, out int numvertices)
        {
            return FMOD5_Geometry_GetPolygonNumVertices(Handle, index, out numvertices);
        }

        /// <summary>
        /// index picks the polygon and vertexindex the vertex within it; the ref vertex is read by
        /// native.
        /// </summary>
        public ResultCode SetPolygonVertex(int index, int vertexindex, ref Vector3Float vertex)
        {
            return FMOD5_Geometry_SetPolygonVertex(Handle, index, vertexindex, ref vertex);
        }

        public ResultCode GetPolygonVertex(int index, int vertexindex, out Vector3Float vertex)
        {
            return FMOD5_Geometry_GetPolygonVertex(Handle, index, vertexindex, out vertex);
        }

        /// <summary>
        /// Changes the two occlusion values and the sidedness of an existing polygon, leaving its
        /// vertices as they are.
        /// </summary>
        public ResultCode SetPolygonAttributes(int index, float directocclusion, float reverberationocclusion, bool doublesided)
        {
            return FMOD5_Geometry_SetPolygonAttributes(Handle, index, directocclusion, reverberationocclusion, doublesided);
        }

        /// <summary>
        /// Reads back the same three attributes that SetPolygonAttributes writes, through out
        /// parameters.
        /// </summary>
        public ResultCode GetPolygonAttributes(int index, out float directocclusion, out float reverberationocclusion, out bool doublesided)
        {
            return FMOD5_Geometry_GetPolygonAttributes(Handle, index, out directocclusion, out reverberationocclusion, out doublesided);
        }

        public ResultCode SetActive(bool active)
        {
            return FMOD5_Geometry_SetActive(Handle, active);
        }

        public ResultCode GetActive(out bool active)
        {
            return FMOD5_Geometry_GetActive(Handle, out active);
        }

        /// <summary>
        /// Both vectors are passed by ref, so the caller's forward and up variables are passed by
        /// address and not copied.
        /// </summary>
        public ResultCode SetRotation(ref Vector3Float forward, ref Vector3Float up)
        {
            return FMOD5_Geometry_SetRotation(Handle, ref forward, ref up);
        }

        public ResultCode GetRotation(out Vector3Float forward, out Vector3Float up)
        {
            return FMOD5_Geometry_GetRotation(Handle, out forward, out up);
        }

        /// <summary>
        /// Position is passed by ref as well; the caller's variable must be assigned before the
        /// call.
        /// </summary>
        public ResultCode SetPosition(ref Vector3Float position)
        {
            return FMOD5_Geometry_SetPosition(Handle, ref position);
        }

        public ResultCode GetPosition(out Vector3Float position)
        {
            return FMOD5_Geometry_GetPosition(Handle, out position);
        }

        public ResultCode SetScale(ref Vector3Float scale)
        {
            return FMOD5_Geometry_SetScale(Handle, ref scale);
        }

        public ResultCode GetScale(out Vector3Float scale)
        {
            return FMOD5_Geometry_GetScale(Handle, out scale);
        }

        /// <summary>
        /// Passes the caller's data pointer and reports the size through datasize; no managed
        /// buffer is created here.
        /// </summary>
        public ResultCode Save(IntPtr data, out int datasize)
        {
            return FMOD5_Geometry_Save(Handle, data, out datasize);
        }

        /// <summary>
        /// The pointer is stored natively as opaque data and never read here.
        /// </summary>
        public ResultCode SetUserData(IntPtr userdata)
        {
            return FMOD5_Geometry_SetUserData(Handle, userdata);
        }

        public ResultCode GetUserData(out IntPtr userdata)
        {
            return FMOD5_Geometry_GetUserData(Handle, out userdata);
        }

        /// <summary>
        /// Only checks that the pointer is non-zero.
        /// </summary>
        public bool IsValid()
        {
            return Handle != IntPtr.Zero;
        }

        /// <summary>
        /// Zeroes this copy's pointer and makes no native call.
        /// </summary>
        public void Invalidate()
        {
            Handle = IntPtr.Zero;
        }
    }
}
