using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    /// <summary>
    /// A part the train lays along its track: position and direction can be set; burning, locking
    /// and length are read from the part.
    /// </summary>
    public interface ITrackPiece
    {
        p.Vector3 Position { get; set; }
        p.Vector3 Direction { get; set; }

        /// <summary>
        /// True while the part burns.
        /// </summary>
        Boolean IsBlocked();

        /// <summary>
        /// A locked part keeps its place; the train does not move it along the track.
        /// </summary>
        Boolean IsLocked();

        /// <summary>
        /// The length the part takes up on the track.
        /// </summary>
        Single GetMass();

        /// <summary>
        /// The velocity the part moved with in the last placement.
        /// </summary>
        void SetOffset(p.Vector3 value);
    }
}
