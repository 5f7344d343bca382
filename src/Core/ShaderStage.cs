/*
 * Internal stage numbers 0 to 4 over Int32, with Vertex first and Pixel last.
 */
using System;
using ms = global::System;

namespace Core
{
    internal enum ShaderStage : Int32
    {
        Vertex = 0,
        Hull = 1,
        Domain = 2,
        Geometry = 3,
        Pixel = 4,
    }
}
