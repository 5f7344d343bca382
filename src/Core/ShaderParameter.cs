/*
 * Twenty-five shader parameter slots with explicit, consecutive values from World at 0 to Custom
 * at 24.
 */
using ms = global::System;

namespace Core
{
    public enum ShaderParameter : int
    {
        World = 0,
        View = 1,
        Projection = 2,
        WorldViewProjection = 3,
        Time = 4,
        DeltaTime = 5,
        LightDirection = 6,
        LightColor = 7,
        AmbientColor = 8,
        FogColor = 9,
        FogStart = 10,
        FogEnd = 11,
        /// <summary>
        /// Texture slots run from 12 to 15, so texture n is Texture0 plus n. For example, Texture2
        /// is 12 + 2 = 14.
        /// </summary>
        Texture0 = 12,
        Texture1 = 13,
        Texture2 = 14,
        Texture3 = 15,
        ShadowMap = 16,
        ShadowMatrix = 17,
        CameraPosition = 18,
        Tint = 19,
        Alpha = 20,
        Scale = 21,
        Offset = 22,
        Bones = 23,
        Custom = 24,
    }
}
