/*
 * Turns one world tile into a compact record holding its terrain kind, a render category and a
 * list of blend connections. The constructor reads BridgeSupport, GrassTile2 and ObjectProperty
 * markers from the tile's statistics source, then scans components for tracks, rocks, barrels,
 * breakables and material blocks, and picks the category from the tile's concrete type. Write
 * emits every value as a single byte, with the connection count ahead of the list. Read consumes
 * them in that same order, so the parameterless constructor followed by Read rebuilds what Write
 * produced.
 */
using System.Collections.Generic;
using System.IO;
using Contracts;
using Entities;
using Game.Terrain;
using Gameplay;
using Protocols;
using Rendering;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Layout
{
    public class TileInfo : ISerializable
    {
        /// <summary>
        /// Write stores this and terrain as one byte each, so only values that fit in a byte
        /// survive the round trip.
        /// </summary>
        public RenderLayer category;
        public Kind terrain;
        /// <summary>
        /// Filled in discovery order; Write stores its count in one byte, which is why the
        /// constructor stops adding at 255.
        /// </summary>
        public List<BlendMode> connections;

        /// <summary>
        /// Returns the parent of the object's IStatisticsSource when that parent is a T, otherwise
        /// whatever ComponentFinder finds as T directly, or null when neither lookup succeeds.
        /// </summary>
        private T FindComponent<T>(IMovable jb) where T : class
        {
            var disable = ComponentFinder.Find<IStatisticsSource>(jb);
            if (disable != null && disable.GetParent() is T a)
                return a;
            else if (ComponentFinder.Find<T>(jb) != null)
                return ComponentFinder.Find<T>(jb);
            return null;
        }

        public TileInfo(WorldObject Tile)
        {
            terrain = Tile.GetKind();
            connections = new List<BlendMode>();
            // Components are scanned on this object, which is replaced below by the statistics
            // source when that source is itself IMovable.
            IMovable n = Tile;

            // A source can match several of these checks and adds one connection for each.
            if (FindComponent<IStatisticsSource>(Tile) is IStatisticsSource d)
            {
                if (d is BridgeSupport)
                    connections.Add(BlendMode.Bridge);
                if (d is GrassTile2)
                    connections.Add(BlendMode.Grass);
                if (d is ObjectProperty)
                    connections.Add(BlendMode.Property);
                if (d is IMovable nd)
                    n = nd;
            }

            // Within one component the first matching branch wins, so a track is never also
            // counted as a rock or a block; a component matching no branch adds nothing.
            foreach (IMovable e in n.GetComponents(typeof(IMovable)))
            {
                MaterialBlock block;
                if (ObjectLookup.TryCast<TrackPiece, IMovable>(e, out TrackPiece track))
                {
                    // Horizontal is also the fallback when the two ends form none of the listed
                    // pairs; each pair matches in either order, so ends (Up, Left) give
                    // TrackLeftUp.
                    BlendMode gadget = BlendMode.TrackHorizontal;
                    TrackPiece.Direction _pos = track.GetEnds().First;
                    TrackPiece.Direction _neg = track.GetEnds().Second;
                    if ((_pos == TrackPiece.Direction.Left && _neg == TrackPiece.Direction.Right) || (_neg == TrackPiece.Direction.Left && _pos == TrackPiece.Direction.Right))
                        gadget = BlendMode.TrackHorizontal;
                    else if ((_pos == TrackPiece.Direction.Left && _neg == TrackPiece.Direction.Up) || (_neg == TrackPiece.Direction.Left && _pos == TrackPiece.Direction.Up))
                        gadget = BlendMode.TrackLeftUp;
                    else if ((_pos == TrackPiece.Direction.Left && _neg == TrackPiece.Direction.Down) || (_neg == TrackPiece.Direction.Left && _pos == TrackPiece.Direction.Down))
                        gadget = BlendMode.TrackLeftDown;
                    else if ((_pos == TrackPiece.Direction.Up && _neg == TrackPiece.Direction.Right) || (_neg == TrackPiece.Direction.Up && _pos == TrackPiece.Direction.Right))
                        gadget = BlendMode.TrackUpRight;
                    else if ((_pos == TrackPiece.Direction.Down && _neg == TrackPiece.Direction.Right) || (_neg == TrackPiece.Direction.Down && _pos == TrackPiece.Direction.Right))
                        gadget = BlendMode.TrackDownRight;
                    else if ((_pos == TrackPiece.Direction.Up && _neg == TrackPiece.Direction.Down) || (_neg == TrackPiece.Direction.Up && _pos == TrackPiece.Direction.Down))
                        gadget = BlendMode.TrackVertical;
                    connections.Add(gadget);
                }
                else if (e is Gameplay.Rock)
                {
                    connections.Add(BlendMode.Rock);
                }
                else if (e is Barrel)
                {
                    connections.Add(BlendMode.Barrel);
                }
                else if (e is Breakable)
                {
                    connections.Add(BlendMode.Breakable);
                }
                else if (ObjectLookup.TryCast<MaterialBlock, IMovable>(e, out block))
                {
                    // Materials other than Wood and Stone add no connection.
                    if (block.GetKind() == MaterialBlock.MaterialKind.Wood)
                    {
                        connections.Add(BlendMode.Wood);
                    }
                    else if (block.GetKind() == MaterialBlock.MaterialKind.Stone)
                    {
                        connections.Add(BlendMode.Stone);
                    }
                }
                // Checked after each add, so the list holds at most 255 entries and its count fits
                // the byte that Write uses.
                if (connections.Count >= 255)
                    break;
            }

            // A plant that is fully chopped or has no PropertyState, and a rock that is depleted
            // or has no ObjectProperty, fall through to the later checks and end as Plain unless
            // another type matches.
            if (Tile is Plant && (Tile.FindChild<PropertyState>() != null) && !Tile.FindChild<PropertyState>().IsFullyChopped)
                category = RenderLayer.Tree;
            else if (Tile is Game.Terrain.Rock && (Tile.FindChild<ObjectProperty>() != null) && !Tile.FindChild<ObjectProperty>().IsDepleted)
                category = RenderLayer.Rock;
            else if (Tile is Game.Terrain.HardRock)
                category = RenderLayer.Mountain;
            else if (Tile is BlockObject)
                category = RenderLayer.Block;
            else if (Tile is CraterTile)
                category = RenderLayer.Crater;
            else
                category = RenderLayer.Plain;
        }

        public void Write(BinaryWriter q)
        {
            q.Write((byte)this.category);
            q.Write((byte)this.terrain);
            // The count goes before the entries so Read knows how many bytes to consume.
            q.Write((byte)this.connections.Count);
            foreach (var elem in this.connections)
            {
                q.Write((byte)elem);
            }
        }

        /// <summary>
        /// Reads back what Write wrote, in the same order.
        /// </summary>
        public void Read(BinaryReader q)
        {
            this.category = (RenderLayer)q.ReadByte();
            this.terrain = (Kind)q.ReadByte();
            // One byte, matching Write, so at most 255 entries; the list is pre-sized to this
            // count.
            int count = q.ReadByte();
            this.connections = new List<BlendMode>(count);
            for (int i = 0; i < count; i++)
            {
                this.connections.Add((BlendMode)q.ReadByte());
            }
        }

        /// <summary>
        /// An empty tile for Read to fill.
        /// </summary>
        public TileInfo()
        {
            this.connections = new List<BlendMode>();
        }
    }
}
