using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// The window mode, as saved in the "windowmode" setting.
    /// </summary>
    public enum StatisticsScope : int
    {
        Windowed,
        Fullscreen,
        BorderlessWindowed,
    }
}
