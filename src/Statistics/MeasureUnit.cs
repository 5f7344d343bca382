/*
 * Four units counting from Count at 0 to Percent at 3.
 */
using ms = global::System;

namespace Statistics
{
    public enum MeasureUnit : int
    {
        Count,
        Seconds,
        Meters,
        Percent,
    }
}
