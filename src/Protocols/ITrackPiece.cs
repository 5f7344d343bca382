using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    /// <summary>
    /// A track piece; placement, position and direction can be set, while connection and rotation
    /// are read-only.
    /// </summary>
    public interface ITrackPiece
    {
        Boolean IsPlaced { get; set; }
        Boolean IsConnected { get; }
        Single Rotation { get; }
        p.Vector3 Position { get; set; }
        p.Vector3 Direction { get; set; }
    }
}
