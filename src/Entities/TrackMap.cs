/*
 * Keeps the horizontally scrolling track map: a ring buffer of up to four TileMap parts covers the
 * world columns, and each column is routed to the last part starting at or left of it. On top of
 * that grid it resolves tiles, tile occupants and track pieces, decides where nodes may be placed,
 * stood on or passed, links track pieces into chains, and runs nearest-node and directional
 * searches. Trains come from Tracks or from the TrackLocator delegate. Optimal paths are
 * recomputed on a 1.5 second timer, after each added part, and on Resize. Network senders created
 * in Initialize mirror parts, tracks, the active building and the active level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Game.Terrain;
using GameEngine;
using Gameplay;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Screens;
using Statistics;
using Support;
using Wagons;
using Wagons2;
using Countdown = Protocols.Countdown;
using TileMap = Screens.TileMap;
using Train = Effects.Train;
namespace Entities
{
    /// <summary>
    /// Central map object: scene queries go through the inherited Query method, units through an
    /// entity filter created on attach, and replicated state through senders built in Initialize.
    /// </summary>
    public class TrackMap : Context, IMovement, Scripting.IUpdatable, IUpdateListener, IRenderContext, IScalable
    {
        /// <summary>
        /// Filter for the directional searches that holds a plain predicate and an optional
        /// distance delegate.
        /// </summary>
        public struct NodeFilter : INodeFilter
        {
            public Func<SceneObject, bool> Predicate;
            public Func<Vector3, float> Distance;
            public NodeFilter (Func<SceneObject, bool> predicate, Func<Vector3, float> distance = null)
            {
                this.Predicate = predicate;
                this.Distance = distance;
            }
            /// <summary>
            /// A false result tells the searches to rank candidates with DirectionalScore instead
            /// of GetDistance.
            /// </summary>
            public bool HasDistance ()
            {
                return Distance != null;
            }
            public bool Accepts (SceneObject node)
            {
                return this.Predicate (node);
            }
            /// <summary>
            /// Calls Distance directly, so callers must check HasDistance first; invoking a null
            /// delegate throws.
            /// </summary>
            public float GetDistance (Vector3 offset)
            {
                return this.Distance (offset);
            }
        }
        /// <summary>
        /// Same contract as NodeFilter, but Argument is passed as the second parameter to both the
        /// predicate and the distance delegate.
        /// </summary>
        public struct ValueNodeFilter <TValue> : INodeFilter
        {
            public Func<SceneObject, TValue, bool> Predicate;
            public Func<Vector3, TValue, float> Distance;
            public TValue Argument;
            public ValueNodeFilter (Func<SceneObject, TValue, bool> predicate, TValue argument, Func<Vector3, TValue, float> distance = null)
            {
                this.Predicate = predicate;
                this.Distance = distance;
                this.Argument = argument;
            }
            public bool HasDistance ()
            {
                return Distance != null;
            }
            public bool Accepts (SceneObject node)
            {
                return this.Predicate (node, this.Argument);
            }
            public float GetDistance (Vector3 offset)
            {
                return this.Distance (offset, this.Argument);
            }
        }
        /// <summary>
        /// Lets FindBestNodeFiltered and FindBestNodeDirectional accept either filter struct
        /// through a generic constraint.
        /// </summary>
        public interface INodeFilter
        {
            bool Accepts (SceneObject node);
            float GetDistance (Vector3 offset);
            bool HasDistance ();
        }
        /// <summary>
        /// Shared static scratch space for FindBestNodeFiltered: every field must be set before
        /// Query runs, because the static CheckCandidate callback reads it and has no other way to
        /// reach the call's arguments.
        /// </summary>
        static class SearchState
        {
            public static INodeFilter Filter;
            public static float BestDistance;
            public static SceneObject BestNode;
            public static Vector3 Origin;
            public static Vector3 Target;
            public static float Angle;
            public static float Radius;
        }
        /// <summary>
        /// Sender notified whenever the set of map parts changes; part of the network payload
        /// written by Serialize.
        /// </summary>
        protected Sender PartsSync;
        Sender TracksSync;
        Sender BuildingSync;
        Sender ClockSync;
        /// <summary>
        /// ValueStore component found on this map after attach; OnAttached adds one only for the
        /// local authority with telemetry allowed.
        /// </summary>
        public ValueStore Player;
        /// <summary>
        /// Replicated list of string pairs; Prepare counts the pairs whose First equals the local
        /// player's raw id.
        /// </summary>
        public TrackedValue <List <Pair <string , string >>> BlockedNames;
        /// <summary>
        /// Drives Apply: while the map is active, optimal paths are recomputed at most once per 1.5
        /// second expiry.
        /// </summary>
        Countdown pathRefreshTimer = new Countdown (1.5f, Priority.Low, null, false);
        Countdown secondaryTimer = new Countdown (1.5f, Priority.Low, null, false);
        /// <summary>
        /// ViewMinOffset and ViewMaxOffset bound the visible window around a camera or position X:
        /// 100 gives 80 to 122.3.
        /// </summary>
        public const float ViewMinOffset = -20;
        public const float ViewMaxOffset = 22.3f;
        public const float SearchRadius = 5;
        public bool HasPlayerParts;
        public Rendering.PathFinder Pathfinder;
        /// <summary>
        /// Four-slot buffer by default (see the constructor); adding a fifth part evicts the
        /// oldest.
        /// </summary>
        RingBuffer <TileMap> mapParts;
        EntityFilter <Worker> units;
        public List <Train > Tracks = new List <Train >();
        /// <summary>
        /// Per-train tile path from the last non-selectable piece of its chain to the train's
        /// cells; entries are only overwritten, never removed, here.
        /// </summary>
        public Dictionary <Train , GridPoint2 []> OptimalPaths = new Dictionary <Train , GridPoint2 []>();
        int activeLayer;
        int activeLevel;
        bool isActive = true;
        const int RulerMarkCount = 10;
        Breakable activeBuilding;
        /// <summary>
        /// Finds the train relevant to a position and node; the default returns null, so until it
        /// is replaced every train-based lookup here finds nothing.
        /// </summary>
        public Func<Vector3, SceneObject, Train > TrackLocator = (position, node) => null;
        /// <summary>
        /// Exploding projectiles registered by CanPlaceOnPart; Prepare prunes removed ones and
        /// FindBlockerNear searches them.
        /// </summary>
        List <ExplodingProjectile > blockers = new List <ExplodingProjectile >();
        bool isSnapping = true;
        bool isDrawing = true;
        AreaQuery areaQuery;
        public TrackMap () : base (Switch.On)
        {
            // The buffer must exist before anything calls GetMapParts, since almost every lookup
            // reads it without a null check.
            SetMapPartsBuffer (new RingBuffer <TileMap>(4));
            Pathfinder = new Rendering.PathFinder (this);
        }
        public override void Serialize (ref LqBuffer buffer)
        {
            // Writes the six senders in this fixed order; all of them are created in Initialize,
            // so Serialize must not run before it.
            buffer.PushAll (PartsSync, TracksSync, BuildingSync, ClockSync, (Sender)BlockedNames, (Sender)Slot);
        }
        public Layer Layer ()
        {
            return Scripting.Layer.Front;
        }
        public bool GetIsActive () {
            return isActive;
        }
        public void SetIsActive (bool value) {
            isActive = value;
        }
        public int GetActiveLayer () {
            return activeLayer;
        }
        public void SetActiveLayer (int value) {
            activeLayer = value;
        }
        public int GetActiveLevel () {
            return activeLevel;
        }
        public void SetActiveLevel (int value) {
            activeLevel = value;
            // Changing the level calls Remove on the clock sender with this map; the same call
            // follows part and building changes elsewhere in the class.
            ClockSync.Remove (this);
        }
        protected override void OnAttached ()
        {
            base.OnAttached ();
            // The filter backs GetUnits, so every unit search depends on OnAttached having run.
            units = CreateFilter <Worker >(true);
            if (IsLocalAuthority && GameContext.AllowTelemetry) {
                AddChild (new ValueStore());
            }
            Player = GetComponent <ValueStore >();
        }
        /// <summary>
        /// The syncs are created in Initialize, so calls that touch them before Initialize reach
        /// null fields.
        /// </summary>
        public override void Initialize () {
            base.Initialize ();
            // Each sender gets a getter and a setter that cast the map argument back to TrackMap,
            // plus FindById for resolving objects by id.
            TracksSync = NetSerializers.CreateSender <Train>(Priority.High, map => (map as TrackMap).Tracks, (map, value) => (map as TrackMap).Tracks = value, FindById);
            // Parts are sent as a plain list copied from the ring buffer and restored through
            // SetMapParts, which rebuilds the buffer.
            PartsSync = NetSerializers.CreateSender <TileMap>(Priority.High, map => (map as TrackMap).MapPartsInternal ().ToList (), (map, value) => (map as TrackMap).SetMapParts (value), FindById);
            BuildingSync = NetSerializers.CreateSender <Breakable>(Priority.High, map => (map as TrackMap).GetActiveBuilding (), (map, value) => (map as TrackMap).SetActiveBuilding (value), FindById);
            ClockSync = LqFactory.Create <int>(Priority.High, map => (map as TrackMap).GetActiveLevel (), (map, value) => (map as TrackMap).SetActiveLevel (value));
            BlockedNames = LqFactory.Create <List <Pair <string , string >>>(Priority.High, new List <Pair <string , string >>());
        }
        /// <summary>
        /// Delegates the train lookup to TrackLocator and then asks that train for its nearest
        /// wagon within radius; no train means null.
        /// </summary>
        public WagonBase GetPartNear (Vector3 position, float radius, SceneObject node = null)
        {
            Train train = TrackLocator (position, node);
            if (train != null) {
                return train.FindNearestWagon (position, radius);
            }
            return null;
        }
        RingBuffer <TileMap> MapPartsInternal ()
        {
            return GetMapParts ();
        }
        /// <summary>
        /// Rebuilds the buffer from received parts while keeping a larger old capacity: with
        /// capacity 4 and two incoming parts, the new two-element buffer is resized back to 4; with
        /// five incoming parts the size of the array is kept.
        /// </summary>
        void SetMapParts (List <TileMap > parts)
        {
            // Requests one pending render frame so the replaced parts are drawn.
            GameContext.GetCurrent ().GetRenderer ().PendingFrames = 1;
            int capacity = 0;
            if (GetMapParts () != null && GetMapParts ().GetCapacity () > parts.Count) {
                capacity = GetMapParts ().GetCapacity ();
            }
            SetMapPartsBuffer (new RingBuffer <TileMap>(parts.ToArray ()));
            if (capacity > 0) {
                GetMapParts ().Resize (capacity);
            }
        }
        public RingBuffer <TileMap> GetMapParts ()
        {
            return mapParts;
        }
        void SetMapPartsBuffer (RingBuffer <TileMap > parts)
        {
            mapParts = parts;
        }
        /// <summary>
        /// Fixed one-unit radius used by every wagon-first lookup in this class.
        /// </summary>
        float WagonSearchRadius ()
        {
            return 1;
        }
        public List <Worker > GetUnits ()
        {
            // Returns a fresh list on each call, so the loops below that call GetUnits per
            // iteration build a new list every time.
            return units.Items.ToList ();
        }
        public Breakable GetActiveBuilding ()
        {
            return activeBuilding;
        }
        void SetActiveBuilding (Breakable building)
        {
            activeBuilding = building;
        }
        public bool GetIsSnapping ()
        {
            return isSnapping;
        }
        public void SetIsSnapping (bool value)
        {
            isSnapping = value;
        }
        public bool GetIsDrawing ()
        {
            return isDrawing;
        }
        public void SetIsDrawing (bool value)
        {
            isDrawing = value;
        }
        public Kind GetSelectionInfo (Vector3 position)
        {
            // GetTileAt covers columns with no part too, so this reads the kind of whatever tile
            // object it returns.
            return GetTileAt (ToTile (position)).GetKind ();
        }
        /// <summary>
        /// For each train, walks from the head car along end neighbours until a selectable piece or
        /// the end, then pathfinds from that piece's tile to the train's current and next cells.
        /// </summary>
        public void RecomputeOptimalPaths ()
        {
            foreach (Train train in Tracks) {
                TrackPiece last = train.GetHeadCar ();
                TrackPiece next = last;
                do {
                    last = next;
                    // The null-conditional lets a train without a head car fall through with last
                    // and next both null.
                    next = last?.NeighbourAtEnd (this);
                } while (next != null && !((SceneObject)last).Selectable);
                if (last != null) {
                    GridPoint2 tile = ToTile (last.WorldPosition);
                    GridPoint2[] path = null;
                    try {
                        // The part index comes from the tile's column; -1 means the column lies
                        // left of every part and no path is searched.
                        int partIndex = FindPartIndex ((float)tile.X);
                        if (partIndex >= 0) {
                            path = Protocols.PathFinder.FindPath (this, partIndex, new GridPoint2 (tile.X, tile.Y), train.GetCurrentCell (), train.GetNextCell ());
                        }
                    } catch (Exception) {
                        Console.WriteLine ("Exception in RecomputeOptimalPaths, not clear why this happen.");
                    }
                    if (path != null) {
                        OptimalPaths [train] = path;
                    }
                }
            }
        }
        public void RefreshMapParts ()
        {
            // Destroys each part from a copied list so the buffer itself is not iterated while
            // parts are destroyed, then empties it.
            foreach (TileMap part in GetMapParts ().ToList ()) {
                part.Destroy (false);
            }
            GetMapParts ().Clear ();
            PartsSync.Remove (this);
        }
        /// <summary>
        /// Appends to the ring buffer; when full, AddLast hands back the evicted part, which is
        /// reset here.
        /// </summary>
        public void AddMapPart (TileMap part)
        {
            TileMap removed = GetMapParts ().AddLast (part);
            if (removed != null) {
                Log.Write ($"Deleted MapPart with XOFFSet {removed.OffsetX}  Added mapPart with XOFFset {part.OffsetX}", Log.LogLevel.Info);
                removed.ResetAll (false);
            } else {
                Log.Write ($"Added mapPart with XOFFset {part.OffsetX}", Log.LogLevel.Info);
            }
            // Only a managed map adopts the part as a child; the buffer entry is added either way.
            if (Managed) {
                AddChild (part);
            }
            PartsSync.Remove (this);
            GameContext.GetCurrent ().GetRenderer ().PendingFrames = 1;
            // Walks from one column left of the new part through its right edge, so occupants at
            // the seam get fresh neighbour data as well.
            for (int x = part.OffsetX - 1; x < part.GetWidth () + part.OffsetX; x++) {
                for (int y = 0; y < part.GetHeight (); y++) {
                    // Skips only cells that are both highlighted and selected; all other cells
                    // with a statistics-sink occupant refresh their four neighbours and column
                    // height.
                    if (!part.GetTileLocal (x, y).IsHighlighted || !part.GetTileLocal (x, y).IsSelected) {
                        IMovable node = GetNodeAtCell (x, y);
                        if (node is IStatisticsSink) {
                            (node as IStatisticsSink).UpdateNeighbors (GetNeighborhood (x, y), GetPartHeight (x));
                        }
                    }
                }
            }
            // New parts change the grid the pathfinder searches, so all optimal paths are rebuilt
            // immediately.
            RecomputeOptimalPaths ();
        }
        public bool ContainsTile (GridPoint2 tile)
        {
            // A part is found for any column at or right of the first part's offset, so the final
            // cell check decides membership.
            TileMap part = GetPartAtColumn (tile.X);
            return part != null && part.GetSpawnCells () != null && part.GetVisibleCells ().Contains (tile);
        }
        /// <summary>
        /// Runs each update; the timer is restarted before recomputing, and ApplyState then
        /// advances it with this frame's context.
        /// </summary>
        public void Apply (UpdateContext context)
        {
            if (GetIsActive () && pathRefreshTimer.IsExpired) {
                pathRefreshTimer.Start ();
                RecomputeOptimalPaths ();
            }
            pathRefreshTimer.ApplyState (context);
        }
        public TileNeighbors GetNeighborhood (int x, int y)
        {
            // Neighbours are passed in the order y+1, y-1, x-1, x+1, each as an occupant followed
            // by its tile.
            return new TileNeighbors ((GridPoint2)PairFactory.Create <int, int>(x, y), GetNodeAtCell (x, y + 1), GetTileAtCell (x, y + 1), GetNodeAtCell (x, y - 1), GetTileAtCell (x, y - 1), GetNodeAtCell (x - 1, y), GetTileAtCell (x - 1, y), GetNodeAtCell (x + 1, y), GetTileAtCell (x + 1, y));
        }
        /// <summary>
        /// A part is kept if its left edge lies in the window, its right edge lies in the window,
        /// or it spans the whole window; with the window 80 to 122.3, a part at 70 with width 20
        /// qualifies through its right edge at 90.
        /// </summary>
        internal IEnumerable<TileMap> GetPartsInRange (Vector3 position)
        {
            List <TileMap > result = new List <TileMap >();
            float start = position.X + ViewMinOffset;
            float end = position.X + ViewMaxOffset;
            for (int i = 0; i < GetMapParts ().GetCount (); i++) {
                TileMap part = GetMapParts () [i];
                if ((part.OffsetX >= start) && (part.OffsetX <= end) || (part.OffsetX + part.GetWidth () >= start) && (part.OffsetX + part.GetWidth () <= end) || (part.OffsetX < start) && part.OffsetX + part.GetWidth () > end) {
                    result.Add (part);
                }
            }
            return result;
        }
        public float GetViewMin ()
        {
            return GameContext.GetCurrent ().GetViewManager ().Camera.GetOffsetX () + ViewMinOffset;
        }
        public float GetViewMax ()
        {
            return GameContext.GetCurrent ().GetViewManager ().Camera.GetOffsetX () + ViewMaxOffset;
        }
        public int Scale ()
        {
            return 0;
        }
        /// <summary>
        /// Scans from the newest part backwards and returns the first whose OffsetX is at or left
        /// of x: with offsets 0, 20 and 40, x = 25 gives index 1 and x = -3 gives -1. Widths are
        /// not checked, so columns past the last part's right edge still map to it.
        /// </summary>
        public int FindPartIndex (float x)
        {
            for (int i = GetMapParts ().GetCount () - 1; i >= 0; i--) {
                if (GetMapParts () [i].OffsetX <= x) {
                    return i;
                }
            }
            return -1;
        }
        public List <Worker > GetUnitsInRadius (Vector3 position, float radius)
        {
            // Compares squared lengths, so the radius is squared once instead of taking a square
            // root per unit.
            radius *= radius;
            List <Worker > result = new List <Worker >();
            for (int i = 0; i < GetUnits ().Count; i++) {
                Worker unit = GetUnits () [i];
                if ((position - ((SceneNode)unit).Position2).LengthSquared () <= radius) {
                    result.Add (unit);
                }
            }
            return result;
        }
        public bool HasUnitInRadius (Vector3 position, float radius)
        {
            radius *= radius;
            for (int i = 0; i < GetUnits ().Count; i++) {
                Worker unit = GetUnits () [i];
                if ((position - ((SceneNode)unit).Position2).LengthSquared () <= radius) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Squaring the default maximum float yields positive infinity, so with no radius given
        /// every living unit qualifies.
        /// </summary>
        public Worker FindNearestUnit (Vector3 position, float radius = 3.4028235E+38f , Func <Worker , bool> filter = null)
        {
            Worker nearest = null;
            radius *= radius;
            for (int i = 0; i < GetUnits ().Count; i++) {
                Worker unit = GetUnits () [i];
                if (filter == null || filter (unit)) {
                    if (!unit.IsDead ()) {
                        float distance = (position - ((SceneNode)unit).Position2).LengthSquared ();
                        // The radius shrinks to each accepted distance; with <=, the later of two
                        // equally close units wins.
                        if (distance <= radius) {
                            radius = distance;
                            nearest = unit;
                        }
                    }
                }
            }
            return nearest;
        }
        /// <summary>
        /// Re-evaluates rail placement for track pieces around a tile by flood fill, with each
        /// piece placed for the train whose chain contains it.
        /// </summary>
        public void UpdateReachability (GridPoint2 tile)
        {
            Dictionary <TrackPiece , Train > owners = new Dictionary <TrackPiece , Train >(IdentityComparer <TrackPiece >.Instance);
            foreach (Train train in Tracks) {
                // Chains come from GetTrackChain with no stop piece, so each is the run that
                // train's head car leads.
                List <TrackPiece > chain = GetTrackChain (train, null);
                // A train without a head car gives a chain of a single null entry.
                chain.Remove (null);
                foreach (TrackPiece piece in chain) {
                    // Every chain piece is reset to not recursing, and only the chain's last piece
                    // is set back to true after the loop.
                    piece.SetRecursing (false);
                    // A piece found in more than one chain is assigned its own ConnectedRail
                    // instead of either train.
                    if (owners.ContainsKey (piece)) {
                        owners [piece] = piece.ConnectedRail;
                    } else {
                        owners [piece] = train;
                    }
                }
                chain.LastOrDefault ()?.SetRecursing (true);
            }
            HashSet <TrackPiece > visited = new HashSet <TrackPiece >(IdentityComparer <TrackPiece >.Instance);
            var pending = new Stack <TrackPiece >();
            // Seeds the stack with the tile and its four neighbours; null entries are popped and
            // skipped.
            pending.Push (FindTrackAt (tile.X, tile.Y));
            pending.Push (FindTrackAt (tile.X + 1, tile.Y));
            pending.Push (FindTrackAt (tile.X - 1, tile.Y));
            pending.Push (FindTrackAt (tile.X, tile.Y + 1));
            pending.Push (FindTrackAt (tile.X, tile.Y - 1));
            while (pending.Count () > 0) {
                var piece = pending.Pop ();
                if (piece != null) {
                    // Pieces outside every chain get a null owner from TryGetValue.
                    owners.TryGetValue (piece, out var owner);
                    visited.Add (piece);
                    // Only a piece whose rail placement succeeds spreads the fill to the pieces at
                    // its end and start points; the visited set keeps each from being pushed
                    // twice.
                    if (piece.TryPlaceRail (owner, false)) {
                        var end = GetTrackAt (ToTile (piece.EndPoint ()));
                        var start = GetTrackAt (ToTile (piece.StartPoint ()));
                        if (end != null && !visited.Contains (end)) {
                            visited.Add (end);
                            pending.Push (end);
                        }
                        if (start != null && !visited.Contains (start)) {
                            visited.Add (start);
                            pending.Push (start);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Area query centred on position with width and height of twice the radius; the nearest
        /// accepted scene object wins, later ones on ties.
        /// </summary>
        public SceneObject FindNearestNode (Vector3 position, Func <SceneObject , bool> filter, float radius)
        {
            SceneObject bestNode = null;
            float bestDistance = float.MaxValue;
            // areaQuery is a shared field, so it is reset on each call before being passed by
            // reference.
            areaQuery.Set (new Vector2 (position.X, position.Y), 2 * radius, 2 * radius);
            Query (entity =>
            {
                if (entity is SceneObject && filter (entity as SceneObject)) {
                    float distance = (position - ((SceneObject)entity).WorldPosition).LengthSquared ();
                    if (distance <= bestDistance) {
                        bestDistance = distance;
                        bestNode = entity as SceneObject;
                    }
                }
                // The callback always returns true so the query goes on through every entity in
                // the area.
                return true;
            }, ref areaQuery);
            return bestNode;
        }
        /// <summary>
        /// Like FindNearestNode, but score gives each candidate its own maximum distance: a score
        /// of 2 admits it only within distance 2, checked as squared length 4.
        /// </summary>
        public SceneObject FindNearestScoredNode (Vector3 position, Func <SceneObject , bool > filter, float radius, Func <SceneObject , float > score)
        {
            SceneObject bestNode = null;
            float bestDistance = float.MaxValue;
            areaQuery.Set (new Vector2 (position.X, position.Y), 2 * radius, 2 * radius);
            Query (entity =>
            {
                if (entity is SceneObject && filter (entity as SceneObject)) {
                    float distance = (position - ((SceneObject)entity).WorldPosition).LengthSquared ();
                    float limit = score (entity as SceneObject);
                    limit *= limit;
                    if (distance <= bestDistance && distance <= limit) {
                        bestDistance = distance;
                        bestNode = entity as SceneObject;
                    }
                }
                return true;
            }, ref areaQuery);
            return bestNode;
        }
        /// <summary>
        /// Collects tiles under settled units, skipping the ignored object; the comparer makes
        /// equal coordinates one entry.
        /// </summary>
        public HashSet <GridPoint2 > GetOccupiedTiles (SceneObject ignored)
        {
            HashSet <GridPoint2 > result = new HashSet <GridPoint2 >(DelegateEqualityComparer<GridPoint2>.Default());
            foreach (PhysicsBody unit in GetUnits ()) {
                if (unit.Settled && unit != ignored) {
                    result.Add (ToTile (unit.Position2));
                }
            }
            return result;
        }
        /// <summary>
        /// Searches up to range steps for a tile where the node could be placed and returns the
        /// tile of the path's last point.
        /// </summary>
        public bool TryFindRoute (Vector3 position, SceneObject node, out GridPoint2 result, int range = 15)
        {
            LinkedList <Vector3 > path = Pathfinder.FindPathToPredicate (node, position, tile => CanPlaceNode (tile, node, true, false, true), null, range, -1, true);
            if (path != null && path.Count > 0) {
                result = ToTile (path.Last.Value);
                return true;
            }
            result = default (GridPoint2 );
            return false;
        }
        /// <summary>
        /// Tries the origin tile first, then scans a square for the closest placeable tile by
        /// squared distance, with result.X = -1 as the not-found marker.
        /// </summary>
        public bool TryFindFreeTile (Vector3 position, SceneObject node, out GridPoint2 result, int range = 10, Func <GridPoint2 , bool > filter = null)
        {
            GridPoint2 origin = ToTile (position);
            result = origin;
            int best = range * range;
            if (CanPlaceNode (origin, node, true, false, true)) {
                return true;
            }
            result.X = -1;
            for (int dx = -range; dx <= range; dx++) {
                for (int dy = -range; dy <= range; dy++) {
                    GridPoint2 candidate = new GridPoint2 (origin.X + dx, origin.Y + dy);
                    if (filter == null || filter (candidate)) {
                        // The tile lookup's return value is discarded here; only the CanPlaceNode
                        // call decides.
                        GetTileAt (candidate);
                        if (CanPlaceNode (candidate, node, true, false, true)) {
                            int distance = dx * dx + dy * dy;
                            if (distance < best) {
                                // Shrinking range also narrows the loop bounds, which are reread
                                // every iteration: a hit at dx 3, dy 4 has distance 25 and cuts
                                // range to 5, so later rows only scan to 5.
                                range = (int)Math.Ceiling (Math.Sqrt (distance));
                                best = distance;
                                result = new GridPoint2 (origin.X + dx, origin.Y + dy);
                            }
                        }
                    }
                }
            }
            return !(result.X == -1);
        }
        /// <summary>
        /// Records the closest tile whose object has exactly the given runtime type, using squared
        /// offsets and result.X = -1 as not found.
        /// </summary>
        public bool TryFindTileOfType (Vector3 position, Type type, out GridPoint2 result, int range = 20)
        {
            GridPoint2 origin = ToTile (position);
            // From here on range holds a squared value: it is both the loop bound and the starting
            // distance limit, and each hit lowers it to that hit's distance.
            range *= range;
            result = origin;
            result.X = -1;
            for (int dx = -range; dx <= range; dx++) {
                for (int dy = -range; dy <= range; dy++) {
                    if (!(GetTileAtCell (origin.X + dx, origin.Y + dy).GetType () != type)) {
                        int distance = dx * dx + dy * dy;
                        if (distance < range) {
                            range = distance;
                            result = new GridPoint2 (origin.X + dx, origin.Y + dy);
                        }
                    }
                }
            }
            return result.X != -1;
        }
        /// <summary>
        /// Scans a square of cells around the tile of position, skipping empty cells, and keeps the
        /// node closest to position.
        /// </summary>
        public SceneObject FindNodeNear (Vector3 position, int range = 20, Func <SceneObject , bool > filter = null)
        {
            // A missing filter is replaced by one that accepts every node.
            filter = filter ??(Func <SceneObject , bool >)(node => true);
            SceneObject nearest = null;
            float bestDistance = float.MaxValue;
            GridPoint2 origin = ToTile (position);
            for (int dx = -range; dx <= range; dx++) {
                for (int dy = -range; dy <= range; dy++) {
                    SceneObject node = GetNodeAtCell (origin.X + dx, origin.Y + dy);
                    if (node == null) {
                        continue;
                    }
                    bool accepted = filter (node);
                    // A rejected node can still count through its statistics-provider parent, and
                    // that parent then becomes the candidate.
                    if (!accepted) {
                        var provider = node as IStatisticsProvider;
                        if (provider == null || provider.GetParent () == null || !filter (provider.GetParent ())) {
                            continue;
                        }
                        node = provider.GetParent ();
                    }
                    float distance = (node.Position2 - position).LengthSquared ();
                    if (distance < bestDistance) {
                        bestDistance = distance;
                        nearest = node;
                    }
                }
            }
            return nearest;
        }
        /// <summary>
        /// Counts accepted scene objects in an area from (fromX, 0) to (toX, the value GetHeightAtX
        /// gives for toX). When no filter is given, every scene object counts.
        /// </summary>
        public int CountNodes (float fromX, float toX, Func <SceneObject , bool > filter = null)
        {
            filter = filter ??(Func <SceneObject , bool >)(node => true);
            int count = 0;
            // The area runs from the origin line at y 0 up to the height of the part covering toX;
            // a column with no part gives height 0.
            AreaQuery area = new AreaQuery (new Vector2 (fromX, 0), new Vector2 (toX, GetHeightAtX (toX)));
            Query (entity =>
            {
                if (entity is SceneObject)
                {
                    var node = entity as SceneObject;
                    if (node != null && filter (node))
                    {
                        count++;
                    }
                }
                return true;
            }, ref area);
            return count;
        }
        /// <summary>
        /// With preferWagons set, a wagon within one unit takes precedence over the tile occupant;
        /// whichever is chosen is resolved through FindSelectable.
        /// </summary>
        public SceneObject GetNodeAt (Vector3 position, bool preferWagons = true)
        {
            WagonBase wagon = GetPartNear (position, WagonSearchRadius (), null);
            if (preferWagons && wagon != null) {
                return wagon.FindSelectable ();
            }
            SceneObject node = GetNodeOnTile (ToTile (position));
            if (node != null) {
                return node.FindSelectable ();
            }
            return null;
        }
        /// <summary>
        /// Checks every wagon of every train in Tracks, without TrackLocator; the strict &lt; keeps
        /// the first of equally close wagons.
        /// </summary>
        public WagonBase FindClosestPart (Vector3 position, float radius = 1)
        {
            float best = radius * radius;
            WagonBase closest = null;
            for (int i = 0; i < Tracks.Count; i++) {
                Train train = Tracks [i];
                for (int j = 0; j < train.GetWagonList ().Count; j++) {
                    float distance = (train.GetWagonList () [j].WorldPosition - position).LengthSquared ();
                    if (distance < best) {
                        best = distance;
                        closest = train.GetWagonList () [j];
                    }
                }
            }
            return closest;
        }
        /// <summary>
        /// Query callback for FindBestNodeFiltered that reads all its inputs from SearchState and
        /// always returns true to keep scanning.
        /// </summary>
        static bool CheckCandidate (IEntity entity)
        {
            if (entity is SceneObject) {
                SceneObject node = entity as SceneObject;
                if (node != null && SearchState.Filter.Accepts (node)) {
                    Vector3 offset = SearchState.Target - node.WorldPosition;
                    // A node exactly at the target gives a zero offset and is skipped; the others
                    // must have their shape intersect the sector around the search direction.
                    if (offset != Vector3.Zero && node.ActiveStatus.IntersectsSector (new Vector2 (offset.X, offset.Y), new Vector2 (SearchState.Origin.X, SearchState.Origin.Y), SearchState.Angle, SearchState.Radius)) {
                        float score = SearchState.Filter.HasDistance () ? SearchState.Filter.GetDistance (offset) : DirectionalScore (SearchState.Origin, offset);
                        if (score < SearchState.BestDistance) {
                            SearchState.BestDistance = score;
                            SearchState.BestNode = node;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Fills SearchState and runs an area query of radius by radius around position; Origin
        /// holds the direction, not a point.
        /// </summary>
        public SceneObject FindBestNodeFiltered <TFilter >(Vector3 position, Vector3 direction, TFilter filter, float angle = (float)(System.Math.PI / 4), float radius = 1) where TFilter : INodeFilter
        {
            SearchState.BestDistance = float.PositiveInfinity;
            SearchState.Origin = direction;
            SearchState.Filter = filter;
            SearchState.Radius = radius;
            SearchState.Angle = angle;
            SearchState.BestNode = null;
            SearchState.Target = position;
            AreaQuery area = new AreaQuery (new Vector2 (position.X, position.Y), radius, radius);
            Query (CheckCandidate, ref area);
            return SearchState.BestNode;
        }
        /// <summary>
        /// Penalises sideways offset three times as much as offset along the direction: direction
        /// (1,0,0) and offset (2,1,0) give side (0,-1,0), so 1·3 + 2 = 5.
        /// </summary>
        static float DirectionalScore (Vector3 direction, Vector3 offset)
        {
            Vector3 side = new Vector3 (direction.Y, -direction.X, 0);
            return Math.Abs (Vector3.Dot (offset, side)) * 3 + Math.Abs (Vector3.Dot (offset, direction));
        }
        /// <summary>
        /// Tries the node on the tile under position first, then the train's unpinned wagons, then
        /// nodes in nearby cells, keeping the lowest score among those inside the sector.
        /// </summary>
        public SceneObject FindBestNodeDirectional <TFilter >(Vector3 position, Vector3 direction, TFilter filter, float angle = (float)(System.Math.PI / 4), float radius = 1) where TFilter : INodeFilter
        {
            bool useDistance = filter.HasDistance ();
            float bestScore = float.PositiveInfinity;
            SceneObject best = null;
            Train train = TrackLocator (position, null);
            if (best == null) {
                SceneObject tileNode = GetNodeOnTile (ToTile (position));
                if (tileNode != null && filter.Accepts (tileNode)) {
                    // The shape is compared by reference with the shared half-unit rectangle, and
                    // a match returns the tile node at once.
                    if ((object)tileNode.ActiveStatus == (object)Shape.HalfUnitRectangle) {
                        return tileNode;
                    }
                    // Otherwise the tile node also wins at once when within 0.6 units of position.
                    if (Vector3.Distance (position, tileNode.Position2) <= 0.6f) {
                        return tileNode;
                    }
                }
            }
            if (train != null) {
                foreach (WagonBase wagon in train.GetWagonList ()) {
                    if (!wagon.Pinned && filter.Accepts (wagon)) {
                        Vector3 offset = position - wagon.Position2;
                        if (wagon.DefaultStatus.IntersectsSector (new Vector2 (offset.X, offset.Y), new Vector2 (direction.X, direction.Y), angle, radius)) {
                            float score = useDistance ? filter.GetDistance (offset) : DirectionalScore (direction, offset);
                            if (score < bestScore) {
                                bestScore = score;
                                best = wagon;
                            }
                        }
                    }
                }
            }
            // Cells span from -radius to radius + 1 around position truncated toward zero, unlike
            // ToTile, which floors.
            for (int dx = (int)(-radius); dx <= radius + 1; dx++) {
                for (int dy = (int)(-radius); dy <= radius + 1; dy++) {
                    SceneObject node = GetNodeAtCell ((int)position.X + dx, (int)position.Y + dy);
                    if (node != null && filter.Accepts (node)) {
                        Vector3 offset = position - node.WorldPosition;
                        if (node.ActiveStatus.IntersectsSector (new Vector2 (offset.X, offset.Y), new Vector2 (direction.X, direction.Y), angle, radius)) {
                            float score = useDistance ? filter.GetDistance (offset) : DirectionalScore (direction, offset);
                            if (score < bestScore) {
                                bestScore = score;
                                best = node;
                            }
                        }
                    }
                }
            }
            return best;
        }
        /// <summary>
        /// Resolves the node a placement at position would land on: a nearby wagon first if
        /// preferred, else the tile occupant, optionally overridden by a selectable creature close
        /// by.
        /// </summary>
        public SceneObject GetNodeForPlacement (Vector3 position, bool preferWagons = true, bool includeNearby = true, SceneObject requester = null)
        {
            WagonBase wagon = GetPartNear (position, WagonSearchRadius (), null);
            if (preferWagons && wagon != null) {
                return ((SceneObject)wagon).PickAt (position);
            }
            SceneObject result = null;
            SceneObject tileNode = GetNodeOnTile (ToTile (position));
            if (tileNode != null) {
                result = tileNode.PickAt (position);
                var track = result as TrackPiece;
                // A track piece whose rail is not the train found for the requester is discarded,
                // so a placement cannot land on another train's track.
                if (result is TrackPiece && track.ConnectedRail != null && requester != null && track.ConnectedRail != TrackLocator (requester.WorldPosition, requester)) {
                    result = null;
                }
            }
            if (includeNearby) {
                // A creature must be closer than the current result, or within 0.4 units when
                // there is none.
                float range = result == null ? 0.4f : (result.WorldPosition - position).Length ();
                SceneObject nearby = FindNearestNode (position, node => node is Creature && node.Selectable, range);
                if (nearby != null) {
                    result = nearby;
                }
            }
            return result;
        }
        /// <summary>
        /// Decides whether node can go on a tile: the ground must be locked, a tile with a railed
        /// track piece is refused, and the flags widen what an occupant or empty tile may accept.
        /// </summary>
        public bool CanPlaceNode (GridPoint2 tile, SceneObject node, bool allowStack, bool allowLink, bool allowNeighbor = true)
        {
            SceneObject occupant = GetNodeOnTile (tile);
            WorldObject ground = GetTileAtCell (tile.X, tile.Y);
            if (!ground.Locked) {
                return false;
            }
            if (occupant != null) {
                TrackPiece track = GetTrackAt (tile);
                if (track != null && track.ConnectedRail != null) {
                    return false;
                }
                // With stacking allowed, a hidden occupant accepts the node outright unless its
                // parent is a world object, in which case the ground decides.
                if (allowStack && occupant.Hidden) {
                    if (occupant.Parent is WorldObject) {
                        // Material blocks over crater tiles may also be accepted as valid
                        // neighbours when allowNeighbor is set.
                        if (node is MaterialBlock && ground is CraterTile) {
                            return ground.CanEnter (node) || allowNeighbor && ground.IsValidNeighbor (node as MaterialBlock);
                        }
                        return ground.CanEnter (node);
                    }
                    return true;
                }
                // The link attempt runs with its second argument true, the same value the linking
                // calls here pass as simulate.
                if (allowStack && occupant.TryLink (node, true)) {
                    return true;
                }
                if (allowLink) {
                    return occupant.ResolveLink (node, true) != null;
                }
            } else if (allowStack) {
                if (node is MaterialBlock && ground is CraterTile) {
                    return ground.CanEnter (node) || allowNeighbor && ground.IsValidNeighbor (node as MaterialBlock);
                }
                return ground.CanEnter (node);
            }
            return false;
        }
        /// <summary>
        /// Places a track piece on the tile at position and links it after the worker's current
        /// chain end, or after previous when given.
        /// </summary>
        public bool TryConnectTrack (TrackPiece track, Vector3 position, Worker worker, TrackPiece previous = null, bool simulate = false)
        {
            GridPoint2 tile = ToTile (position);
            // The tile lookup result is discarded; the occupant and CanPlaceNode below do the
            // checks.
            GetTileAtCell (tile.X, tile.Y);
            SceneObject occupant = GetNodeOnTile (tile);
            // GetTrackChain is called on the worker's train before any check; with no train found
            // the chain holds just null, and a track that passes the checks is placed unlinked.
            TrackPiece last = previous == null ? GetTrackChain (TrackLocator (worker.WorldPosition, worker), null).Last () : previous;
            if (!CanPlaceNode (tile, track, true, false, true)) {
                return false;
            }
            bool placed = false;
            // Direct placement is tried first, and only if it fails does the existing occupant get
            // the chance to link the track.
            placed = PlaceNode (track, tile.X, tile.Y, simulate);
            if (!placed && occupant != null) {
                placed = occupant.TryLink (track, simulate);
            }
            if (placed && !simulate) {
                // In simulation nothing is linked; otherwise a successful link also places the
                // rail for the worker's train.
                if (LinkTracks (track, last)) {
                    track.TryPlaceRail (TrackLocator (track.WorldPosition, worker), true);
                }
                ((SceneObject)track).HasPendingOverride = false;
            }
            return placed;
        }
        /// <summary>
        /// Same as TryConnectTrack, but the chain end and rail owner come from the given train
        /// instead of the worker.
        /// </summary>
        public bool TryConnectTrackToPath (TrackPiece track, Vector3 position, Train train, TrackPiece previous = null, bool simulate = false)
        {
            GridPoint2 tile = ToTile (position);
            GetTileAtCell (tile.X, tile.Y);
            SceneObject occupant = GetNodeOnTile (tile);
            TrackPiece last = previous == null ? GetTrackChain (train, null).Last () : previous;
            if (!CanPlaceNode (tile, track, true, false, true)) {
                return false;
            }
            bool placed = false;
            placed = PlaceNode (track, tile.X, tile.Y, simulate);
            if (!placed && occupant != null) {
                placed = occupant.TryLink (track, simulate);
            }
            if (placed && !simulate) {
                if (LinkTracks (track, last)) {
                    track.TryPlaceRail (train, true);
                }
                ((SceneObject)track).HasPendingOverride = false;
            }
            return placed;
        }
        /// <summary>
        /// Central placement entry: detached shop items and wagon vehicles, then wagons, then
        /// crater bridging, then ordinary placement or linking on the tile.
        /// </summary>
        public bool CanPlaceOnPart (SceneObject node, Vector3 position, bool useWagons = true, bool simulate = false, Worker worker = null)
        {
            if (worker != null && worker.isDisabled) {
                return false;
            }
            // Shop items that are not world entities, and wagon vehicles, are detached and
            // accepted without any tile check.
            if ((node is ShopItem && !(node is WorldEntity)) || node is WagonVehicle) {
                if (!simulate) {
                    ((SceneNode)node).Parent = null;
                }
                return true;
            }
            WagonBase wagon = GetPartNear (position, WagonSearchRadius (), null);
            if (useWagons && wagon != null) {
                return ((SceneObject)wagon).TryLink (node, simulate);
            }
            GridPoint2 tile = ToTile (position);
            WorldObject ground = GetTileAtCell (tile.X, tile.Y);
            SceneObject occupant = GetNodeOnTile (tile);
            if (!CanPlaceNode (tile, node, true, false, true)) {
                return false;
            }
            bool placed = false;
            if ((occupant == null || occupant.Hidden) && ground is CraterTile && node is MaterialBlock) {
                MaterialBlock block = node as MaterialBlock;
                if (GetIsSnapping ()) {
                    // Children of the ground are copied before placement so the statistics below
                    // count what sat on the tile beforehand.
                    var previousChildren = ground.Children.ToArray ();
                    // A block becomes a bridge only when the ground's walkability matches whether
                    // the block is wood; otherwise the drop is refused.
                    if (BiomeExtensions.IsWalkable (ground.GetKind ()) == ((node as MaterialBlock).GetKind () == MaterialBlock.MaterialKind.Wood)) {
                        if (!simulate) {
                            block.Destroy (false);
                        }
                        // From here node is the new support, so the support, not the block, is
                        // placed.
                        node = new BridgeSupport (BiomeExtensions.IsWalkable (ground.GetKind ()));
                        node.SetLayer (ground.GetKind ());
                        GameContext.GetCurrent ().GetUserSession ().PlaySoundByName ("sfx_bridge_build", ground.WorldPosition, ground.GetKind (), null);
                    } else {
                        return false;
                    }
                    if (PlaceNode (node, tile.X, tile.Y, simulate)) {
                        if (!simulate) {
                            int animals = 0;
                            int enabled = 0;
                            // Counts ducks, snowmen and flamingos as bridged animals and enabled
                            // children as bridged objects, scheduled as statistics for the worker.
                            foreach (IMovable child in previousChildren) {
                                if (child is Duck || child is Snowman || child is Flamingo) {
                                    animals++;
                                }
                                if (child is IHasEnabledState && (child as IHasEnabledState).IsEnabled) {
                                    enabled++;
                                }
                            }
                            StatisticsUpdate.Schedule (this, StatisticsType.AnimalsBridged, StatisticsCategory.Add, animals, worker, null);
                            StatisticsUpdate.Schedule (this, StatisticsType.ObjectsBridged, StatisticsCategory.Add, enabled, worker, null);
                        }
                        return true;
                    }
                }
            }
            // Reached with snapping off, for ordinary nodes, or when the support could not be
            // placed.
            placed = PlaceNode (node, tile.X, tile.Y, simulate);
            if (!placed && occupant != null) {
                placed = occupant.TryLink (node, simulate);
            }
            // Placed dynamite is registered as a blocker so FindBlockerNear can find it.
            if (placed && !simulate && node is Dynamite) {
                AddBlocker (node as Dynamite);
            }
            return placed;
        }
        /// <summary>
        /// Despite the name it places nothing on the tile: a wagon reports whether it can take the
        /// node, an occupant likewise, and otherwise the node is detached and moved to the tile's
        /// world position.
        /// </summary>
        public bool TryPlaceNode (SceneObject node, Vector3 position)
        {
            WagonBase wagon = GetPartNear (position, WagonSearchRadius (), null);
            if (wagon != null) {
                return wagon.CanLinkTo (node);
            }
            GridPoint2 tile = ToTile (position);
            GetTileAtCell (tile.X, tile.Y);
            SceneObject occupant = GetNodeOnTile (tile);
            if (occupant == null && !CanPlaceNode (tile, node, true, false, true)) {
                return false;
            }
            // Hidden occupants and selectable non-track occupants let the node be dropped freely
            // onto the tile position.
            if (occupant == null || occupant.Hidden || occupant.Selectable && !(occupant is TrackPiece)) {
                ((SceneNode)node).Parent = null;
                ((SceneNode)node).Position2 = GetTileWorldPos (tile.X, tile.Y);
                return true;
            }
            return occupant.CanLinkTo (node);
        }
        public SceneObject GetNodeOnTile (GridPoint2 tile)
        {
            return GetNodeAtCell (tile.X, tile.Y);
        }
        /// <summary>
        /// Delegates to the part covering column x; a column left of every part yields null.
        /// </summary>
        public SceneObject GetNodeAtCell (int x, int y)
        {
            TileMap part = GetPartAtColumn (x);
            if (part != null) {
                return part.GetTileAtCoords (x, y) as SceneObject;
            }
            return null;
        }
        public WorldObject GetTileAt (GridPoint2 tile)
        {
            return GetTileAtCell (tile.X, tile.Y);
        }
        /// <summary>
        /// Without a part, returns what BlockObject.Attach gives, so callers here use the result
        /// without a null check.
        /// </summary>
        public WorldObject GetTileAtCell (int x, int y)
        {
            TileMap part = GetPartAtColumn (x);
            if (part == null) {
                return BlockObject.Attach ();
            }
            return part.GetTileLocal (x, y);
        }
        public int GetPartHeight (int x)
        {
            TileMap part = GetPartAtColumn (x);
            if (part == null) {
                return 0;
            }
            return part.GetHeight ();
        }
        /// <summary>
        /// Floors x so negative positions map to the column on their left.
        /// </summary>
        public int GetHeightAtX (float x)
        {
            return GetPartHeight ((int)Math.Floor (x));
        }
        public TileMap GetPartAtColumn (int x)
        {
            int index = FindPartIndex ((float)x);
            if (index < 0 || index >= GetMapParts ().GetCount ()) {
                return null;
            }
            return GetMapParts () [index];
        }
        /// <summary>
        /// Looks 15 columns either side of column and 20 rows up, but only at cells inside the
        /// view; the first non-natural tile ends the search with false.
        /// </summary>
        public bool HasNearbyStation (int column)
        {
            for (int x = column - 15; x <= column + 15; x++) {
                for (int y = 0; y < 20; y++) {
                    if (IsInsideView (CellToWorld (x, y))) {
                        WorldObject tile = GetTileAtCell (x, y);
                        if (!BiomeExtensions.IsNatural (tile.GetKind ())) {
                            return false;
                        }
                        // A flat crater tile or a non-flat tile with an option-setting child
                        // counts as a station.
                        if (BiomeExtensions.IsFlat (tile.GetKind ())) {
                            if (tile is CraterTile) {
                                return true;
                            }
                        } else if (tile.Child is OptionSetting) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Free cells or cells holding only a unit need hidden, enterable ground; spawn areas
        /// decide for themselves; track pieces and bridge supports can be stood on unless both are
        /// railed tracks.
        /// </summary>
        public bool CanStandOn (int x, int y, SceneObject node)
        {
            SceneObject occupant = GetNodeAtCell (x, y);
            WorldObject tile = GetTileAtCell (x, y);
            if (occupant == null || occupant is Worker || occupant is UnitProperty) {
                return tile.Hidden && tile.CanEnter (node);
            }
            SpawnArea area;
            if (ObjectLookup.TryCast <SpawnArea, SceneObject>(node, out area)) {
                return area.CanSpawnAt (GetTrackAt ((GridPoint2)PairFactory.Create <int, int>(x, y)), occupant, tile);
            }
            if (occupant is TrackPiece && (occupant as TrackPiece).ConnectedRail != null && node is TrackPiece) {
                return false;
            }
            if (occupant is TrackPiece || occupant is BridgeSupport) {
                return true;
            }
            // Settled physics bodies block, except those that host children.
            if (occupant is PhysicsBody && (occupant as PhysicsBody).Settled && !(occupant is IChildHost)) {
                return false;
            }
            return tile.CanEnter (node) && tile.Hidden;
        }
        public bool IsNotBlockedCell (int x, int y, SceneObject node)
        {
            SceneObject occupant = GetNodeAtCell (x, y);
            // A cell is blocked only by a settled physics body that is movable.
            return !(occupant is PhysicsBody) || !occupant.IsMovable || !(occupant as PhysicsBody).Settled;
        }
        public bool CanStandOnTile (GridPoint2 tile, SceneObject node)
        {
            return CanStandOn (tile.X, tile.Y, node);
        }
        /// <summary>
        /// CanPassTile requires standable ground, while CanEnterTile only requires no settled
        /// movable body; both then reject tiles on a train's reachable path.
        /// </summary>
        public bool CanPassTile (GridPoint2 tile, SceneObject node)
        {
            if (!CanStandOn (tile.X, tile.Y, node)) {
                return false;
            }
            return !IsBlockedByPath (tile);
        }
        public bool CanEnterTile (GridPoint2 tile, SceneObject node)
        {
            if (!IsNotBlockedCell (tile.X, tile.Y, node)) {
                return false;
            }
            return !IsBlockedByPath (tile);
        }
        public bool IsBlockedByPath (GridPoint2 tile)
        {
            // The train is located from the tile centre, and the tile is blocked when that train
            // can reach it.
            Train train = TrackLocator (TileToWorld (tile), null);
            return train != null && train.IsReachable (this, tile);
        }
        public bool PlaceNode (SceneObject node, int x, int y, bool simulate = false)
        {
            // Breakable nodes become the active building and the building sender is notified
            // before the part lookup.
            if (node is Breakable) {
                SetActiveBuilding (node as Breakable);
                BuildingSync.Remove (this);
            }
            TileMap part = GetPartAtColumn (x);
            if (part == null) {
                return false;
            }
            return part.TryPlace (node, x, y, simulate);
        }
        public bool PlaceNodeAt (SceneObject node, GridPoint2 tile, bool simulate = false)
        {
            return PlaceNode (node, tile.X, tile.Y, simulate);
        }
        public static GridPoint2 ToTile (Vector3 position)
        {
            // Floors both axes, so -0.5 maps to -1 rather than the 0 a cast would give.
            int x = (int)Math.Floor (position.X);
            int y = (int)Math.Floor (position.Y);
            return new GridPoint2 (x, y);
        }
        public Vector3 GetTileWorldPos (int x, int y)
        {
            TileMap part = GetPartAtColumn (x);
            if (part == null) {
                return new Vector3 (x, y, 0);
            }
            return part.GetWorldPosition (x, y);
        }
        public Vector3 GetTileCenter (GridPoint2 tile)
        {
            return GetTileWorldPos (tile.X, tile.Y);
        }
        public static Vector3 TileToWorld (GridPoint2 tile)
        {
            // Adds half a unit to reach the tile centre: tile (3, -2) becomes (3.5, -1.5, 0).
            return new Vector3 ((tile.X + 0.5f) * 1f, (tile.Y + 0.5f) * 1f, 0);
        }
        public static Vector3 CellToWorld (int x, int y)
        {
            return new Vector3 ((x + 0.5f) * 1f, (y + 0.5f) * 1f, 0);
        }
        /// <summary>
        /// Tests only the projected X against a slightly narrowed clip range; Y is ignored.
        /// </summary>
        public static bool IsInsideView (Vector3 position)
        {
            float x = GameContext.GetCurrent ().GetViewManager ().Camera.ToViewProjection (position).X;
            return x > -0.99f && x < 0.99f;
        }
        public static bool IsNearCenter (Vector3 position, float margin = 0.9f)
        {
            float x = GameContext.GetCurrent ().GetViewManager ().Camera.ToViewProjection (position).X;
            return x > -margin && x < margin;
        }
        /// <summary>
        /// Draws ruler marks every 10 units from the left of the view, shifted by the active level
        /// and labelled in metres from it: view min 37 and level 4 give a first mark at 34,
        /// labelled 30m.
        /// </summary>
        void DrawRuler (OverlayRenderer renderer)
        {
            int spacing = RulerMarkCount;
            int drawn = 0;
            float mark = GetViewMin () - (GetViewMin () % spacing) + GetActiveLevel () % spacing;
            while (mark <= GetViewMax ()) {
                // Marks left of the active level would give negative labels and are skipped.
                if (mark - GetActiveLevel () >= 0) {
                    Vector3 at = new Vector3(mark, 0, -1.5f);
                    renderer.DrawString3D ("|", at, GameContext.GetCurrent ().GetScreenManager ().Font (), 0.0064f , Color.White, Axis.Option1);
                    at = new Vector3(mark, 0, -2.5f);
                    renderer.DrawString3D ($"{mark - GetActiveLevel ()}m", at, GameContext.GetCurrent ().GetScreenManager ().Font (), 0.0064f , Color.White, Axis.Option1);
                }
                drawn++;
                // The counter stops the loop after 11 marks even if the view is wider.
                if (drawn > RulerMarkCount) {
                    break;
                }
                mark += spacing;
            }
        }
        /// <summary>
        /// Links a new track after previous, which must be railed and in an orthogonally adjacent
        /// cell, and connects it to a free neighbouring end if one exists.
        /// </summary>
        public bool LinkTracks (TrackPiece track, TrackPiece previous)
        {
            if (previous == null || previous.ConnectedRail == null) {
                return false;
            }
            GridPoint2 tile = ToTile (track.WorldPosition);
            int x = tile.X;
            int y = tile.Y;
            TrackPiece neighbour = null;
            TrackPiece up = FindTrackAt (x, y + 1);
            TrackPiece left = FindTrackAt (x - 1, y);
            TrackPiece right = FindTrackAt (x + 1, y);
            TrackPiece down = FindTrackAt (x, y - 1);
            if (previous != left && previous != right && previous != up && previous != down) {
                return false;
            }
            // A previous piece whose start point lies on the new track's tile faces the wrong way,
            // so linking is refused.
            if (ToTile (previous.StartPoint ()).Equals (ToTile (track.WorldPosition))) {
                Log.Write ("AdjustTrack: Wrong or at least wrong rotated adjustedFrom track", Log.LogLevel.Info);
                return false;
            }
            // Fixed free ends are preferred over any free end; within each group the order is up,
            // left, right, down.
            if (up != null && up.IsFixed && IsFreeTrackEnd (up)) {
                neighbour = up;
            } else if (left != null && left.IsFixed && IsFreeTrackEnd (left)) {
                neighbour = left;
            } else if (right != null && right.IsFixed && IsFreeTrackEnd (right)) {
                neighbour = right;
            } else if (down != null && down.IsFixed && IsFreeTrackEnd (down)) {
                neighbour = down;
            } else if (up != null && IsFreeTrackEnd (up)) {
                neighbour = up;
            } else if (left != null && IsFreeTrackEnd (left)) {
                neighbour = left;
            } else if (right != null && IsFreeTrackEnd (right)) {
                neighbour = right;
            } else if (down != null && IsFreeTrackEnd (down)) {
                neighbour = down;
            }
            if (neighbour != null) {
                // Neighbours not parented by a unit property that do not already start at this
                // track are linked to it in both directions.
                if (!(neighbour.Parent is UnitProperty) && neighbour.NeighbourAtStart (this) != track) {
                    track.LinkPair (previous, neighbour);
                    neighbour.AutoLink (track, this);
                    neighbour.LinkTo (track, false);
                } else {
                    track.LinkPair (previous, neighbour);
                }
            } else {
                // With no free neighbour the track only links back to previous.
                track.LinkTo (previous, true);
            }
            previous.ConnectToward (track);
            return true;
        }
        /// <summary>
        /// Counts track pieces on the tile directly or one level under statistics-source children,
        /// stopping as soon as two are found.
        /// </summary>
        public bool IsJunction (GridPoint2 tile)
        {
            WorldObject ground = GetTileAt (tile);
            int count = 0;
            for (int i = 0; i < ground.Children.Count; i++) {
                IMovable child = ground.Children [i];
                if (child is TrackPiece) {
                    count++;
                } else if (child is IStatisticsSource) {
                    for (int j = 0; j < ((SceneNode)child).Children.Count; j++) {
                        if (((SceneNode)child).Children [j] is TrackPiece) {
                            count++;
                            if (count >= 2) {
                                break;
                            }
                        }
                    }
                }
                if (count >= 2) {
                    break;
                }
            }
            return count >= 2;
        }
        public TrackPiece GetTrackAt (GridPoint2 tile)
        {
            return FindTrackAt (tile.X, tile.Y);
        }
        /// <summary>
        /// Prefers a railed track piece on the tile, then any track piece, then the track parent of
        /// a statistics source.
        /// </summary>
        TrackPiece FindTrackAt (int x, int y)
        {
            WorldObject ground = GetTileAtCell (x, y);
            TrackPiece track = ground.Children.Find (child => child is TrackPiece && (child as TrackPiece).ConnectedRail != null) as TrackPiece;
            if (track == null) {
                track = ground.Children.Find (child => child is TrackPiece) as TrackPiece;
            }
            if (track != null) {
                // Finding a track also destroys every hidden scene-object child of the ground, so
                // this lookup changes the tile.
                ground.Children.ForEach (child =>
                {
                    SceneObject node;
                    if (ObjectLookup.TryCast <SceneObject, IMovable>(child, out node) && node.Hidden) {
                        node.Destroy (false);
                    }
                });
            }
            if (track != null) {
                return track;
            }
            IStatisticsSource provider = ground.Children.Find (child => child is IStatisticsSource) as IStatisticsSource;
            if (provider != null) {
                return provider.GetParent () as TrackPiece;
            }
            return null;
        }
        /// <summary>
        /// A free end has no rail, is not a Hub, and does not share its parent with other track
        /// pieces.
        /// </summary>
        bool IsFreeTrackEnd (TrackPiece track)
        {
            IMovable parent = track.Parent;
            bool shared;
            if (parent == null) {
                shared = false;
            } else {
                IEnumerable <TrackPiece > siblings = ((SceneNode)parent).GetChildren <TrackPiece >();
                shared = siblings != null && siblings.Count () > 1;
            }
            return track.ConnectedRail == null && !shared && !(track is Hub);
        }
        /// <summary>
        /// Follows end points from the head car to the first missing piece, the stop piece, a
        /// repeated piece, or a piece that does not face the current one. A null train or head car
        /// yields a list holding just null. Contains makes the walk quadratic in chain length.
        /// </summary>
        public List <TrackPiece > GetTrackChain (Train train, TrackPiece stopAt = null)
        {
            List <TrackPiece > chain = new List <TrackPiece >();
            TrackPiece current = train?.GetHeadCar ();
            // The head car is added even when null, which is the single null entry callers remove
            // or fall back on.
            chain.Add (current);
            TrackPiece next;
            for (; current != null; current = next) {
                Vector3 end = current.EndPoint ();
                next = GetTrackAt (ToTile (end));
                // The walk stops at the stop piece, a repeat, an empty cell, or a piece not facing
                // the current one.
                if (next == stopAt || chain.Contains (next) || next == null || !next.IsFacing (current, this) || chain.Contains (next)) {
                    break;
                }
                chain.Add (next);
            }
            return chain;
        }
        /// <summary>
        /// Keeps each blocker once; Prepare later drops removed or detached ones.
        /// </summary>
        public void AddBlocker (ExplodingProjectile blocker)
        {
            if (!blockers.Contains (blocker)) {
                blockers.Add (blocker);
            }
        }
        /// <summary>
        /// Scans newest first for a live blocker not yet ready and using its alternate status,
        /// whose blast size plus radius reaches position: blast 2 and radius 1 accept up to 3
        /// units.
        /// </summary>
        public ExplodingProjectile FindBlockerNear (Vector3 position, float radius = 1)
        {
            for (int i = blockers.Count - 1; i >= 0; i--) {
                ExplodingProjectile blocker = blockers [i];
                if (!((Context)blocker).Removed && !blocker.IsReady () && blocker.ShouldUseAltStatus ()) {
                    float reach = blocker.BlastSize + radius;
                    if ((blocker.WorldPosition - position).LengthSquared () <= reach * reach) {
                        return blocker;
                    }
                }
            }
            return null;
        }
        public void Update (FrameContext frame)
        {
            // The debug ruler is drawn in the overlay, outside the scene depth pass.
            if (GetIsDrawing () && !frame.Input2.IsRenderingScene && Protocols.GameContext.GetCurrent ().GetDebugModeFlag ()) {
                DrawRuler (frame.Input2.Batcher);
            }
        }
        /// <summary>
        /// Runs before updates: prunes dead blockers, refreshes HasPlayerParts and checks the
        /// replicated vote list.
        /// </summary>
        public void Prepare (UpdateContext context)
        {
            if (Removed) {
                return;
            }
            // Iterates backwards so RemoveAt does not skip the next blocker.
            for (int i = blockers.Count - 1; i >= 0; i--) {
                ExplodingProjectile blocker = blockers [i];
                if (((Context)blocker).Removed || blocker.Parent == null) {
                    blockers.RemoveAt (i);
                }
            }
            HasPlayerParts = GetUnits ().Any (unit => unit.stateMachine.IsActive ());
            // The check only runs while connected and with at least one entry in the list.
            if (BlockedNames.IsAssigned && BlockedNames.Get (this).Count > 0 && GameApp.GetActiveHost ().GetIsConnected ()) {
                ClientIdentity identity = GameApp.GetActiveScreen ().Find (GameApp.GetActiveScreen ().GetLocalPlayerIndex ());
                if (identity != null) {
                    var ownName = identity.RawId;
                    int players = GameApp.GetActiveHost ().GetServerInfo ().PlayerCount;
                    int votes = BlockedNames.Get (this).Count (entry => entry.First == ownName);
                    // The host shuts down when the local player is named by at least all but one
                    // player: with 4 players it takes 3 entries; one entry is required in any
                    // case.
                    if (votes >= players - 1 && votes > 0) {
                        var worker = context.Input.GetUnits ().FirstOrDefault ();
                        // The shutdown flag is set only when the first unit's leaderboard name
                        // equals the fixed marker string.
                        bool blocked = worker != null && worker.leaderboardNameProperty.GetOrDefault2 (null, worker) == "STEAM!!!!!!BLOCKED!!!!!";
                        GameApp.GetActiveHost ().Shutdown (blocked);
                    }
                }
            }
        }
        /// <summary>
        /// Only the local authority recomputes paths on resize; other instances keep the paths they
        /// have.
        /// </summary>
        public void Resize (UpdateContext context)
        {
            if (IsLocalAuthority) {
                RecomputeOptimalPaths ();
            }
        }
    }
}
