/*
 * Numbers nineteen blend states with explicit, consecutive values.
 */
using ms = global::System;

namespace Core
{
    public enum BlendState : int
    {
        /// <summary>
        /// Opaque is 0, so a default BlendState is Opaque, and Custom is 18.
        /// </summary>
        Opaque = 0,
        AlphaBlend = 1,
        Additive = 2,
        NonPremultiplied = 3,
        Multiply = 4,
        Screen = 5,
        Subtract = 6,
        Min = 7,
        Max = 8,
        Replace = 9,
        Overlay = 10,
        Darken = 11,
        Lighten = 12,
        Dodge = 13,
        Burn = 14,
        Difference = 15,
        Exclusion = 16,
        Invert = 17,
        Custom = 18,
    }
}
