/*
 * Three values counting from Open at 0 to Hard at 2.
 */
using ms = global::System;

namespace Protocols
{
    public enum Difficulty : int
    {
        Open,
        BetweenLevels,
        Hard,
    }
}
