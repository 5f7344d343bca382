/*
 * Base for the constraints Rope relaxes: Initialize captures rest state, and Solve corrects
 * positions.
 */
using Microsoft.Xna.Framework;

namespace Statistics
{
    public abstract class Constraint
    {
        public abstract void Solve();

        public abstract void Initialize();
    }
}
