/*
 * Models a solid rock tile that draws either as an ordinary tile through the base class or, in
 * cell mode, as a stack of up to three cell meshes picked at random by CellBuilder. Configure and
 * UpdateNeighbors store neighbour data (CellInfo, solidFlags), which DrawFaces, CreateOccupant and
 * Elevation later read. In cell mode the value that BuildCells returns becomes the tile height.
 * Serialize pushes the two properties that Initialize creates, so it relies on Initialize having
 * run.
 */
namespace Game.Terrain {
  using Microsoft.Xna.Framework;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// This class represents hard rocks, rock like tiles that are solid.
  /// </summary>
  public class HardRock : Entities.WorldObject, Statistics.IStatisticsSink, Statistics.IStatisticsProvider {
    
    /// <summary>
    /// Synced height value: it reads through EnsureOccupant and writes through SetBaseHeight,
    /// skipping NaN. It is assigned only in Initialize.
    /// </summary>
    protected Profiles.Sender HeightProperty;
    
    /// <summary>
    /// Synced solidity value: it reads true when any bit of solidFlags is set, and a write either
    /// sets every bit or clears them all.
    /// </summary>
    protected Profiles.Sender VisibleProperty;
    
    /// <summary>
    /// Gets the hard texture
    /// </summary>
    protected Contracts.ModelAsset TileSet;
    
    /// <summary>
    /// Tile height. The constructor, the synced HeightProperty and, in cell mode, the result of
    /// CellBuilder.BuildCells on each draw all set it.
    /// </summary>
    private float baseHeight;
    
    /// <summary>
    /// Becomes true through Configure or a cell-mode DrawFaces. While it is true, GetTint and
    /// ShadeAt return the plain kind colour.
    /// </summary>
    protected bool isCellSet = false;
    /// <summary>
    /// Selects the cell path in DrawFaces and also changes the results of CreateOccupant, Elevation
    /// and Stop.
    /// </summary>
    public bool IsCellMode = false;
    public byte Variant;
    /// <summary>
    /// Neighbour channels taken from TileNeighbors.GetTileIndices by Configure and passed to
    /// BuildCells. A channel equal to 5 makes BuildCells skip that neighbour.
    /// </summary>
    protected Protocols.ColorChannels CellInfo;
    
    public override void Serialize(ref Callbacks.LqBuffer q) {
        q.PushAll(HeightProperty, VisibleProperty, offsetXNotifier, offsetYNotifier, positionNotifier, kindNotifier, lockNotifier, hiddenNotifier, visibleNotifier, stageNotifier, Slot);
    }
    /// <summary>
    /// Depth for the parameterless constructor: one plus the next NextDouble of the shared
    /// generator.
    /// </summary>
    static float InitialDepth() {
        return (float) random.NextDouble() + 1f;
    }

    /// <summary>
    /// Initializes a new instance of <see cref="HardRock"/>
    /// </summary>
    public HardRock()
        : this(Contracts.Kind.Option1, (Discord.GridPoint2)Effects.PairFactory.Create<int, int>(0, 0), InitialDepth()) {
    }
    
    public override void Initialize()
    {
        base.Initialize();
        // The callbacks cast the context back to HardRock, so each property reads and writes the
        // state of the tile that owns it.
        this.HeightProperty = Callbacks.LqFactory.Create<float>(Callbacks.Priority.High, new Callbacks.ValueFactory<float>((Scripting.Context q) => ((HardRock) q).EnsureOccupant()), new Callbacks.ItemHandler<float>((Scripting.Context q, float r) => {
                if (float.IsNaN(r)) { return; }
                ((HardRock)q).SetBaseHeight(r);
        }));
        this.VisibleProperty = Callbacks.LqFactory.Create<bool>(Callbacks.Priority.High, new Callbacks.ValueFactory<bool>((Scripting.Context q) => ((HardRock)q).solidFlags.AnySet()), new Callbacks.ItemHandler<bool>((Scripting.Context q, bool r) => {
                if (r)
                {
                    ((HardRock)q).solidFlags.SetAll();
                }
                else
                {
                    ((HardRock)q).solidFlags.Clear();
                }
        }));
    }
    /// <summary>
    /// Replaced by UpdateNeighbors and cleared by the constructor. Outside cell mode, any set bit
    /// gives the tile a Gameplay.HardRock occupant and an elevation of 0.
    /// </summary>
    Profiles.FlagSet solidFlags = new Profiles.FlagSet();
    
    /// <summary>
    /// Initializes a new instance of <see cref="HardRock"/>
    /// </summary>
    public HardRock(Contracts.Kind type, Discord.GridPoint2 position, float depth)
        : base(type, position) {
        // Starts with no solid edges, so CreateOccupant returns null until UpdateNeighbors or the
        // synced property sets a bit.
        this.solidFlags.Clear();
        SetBaseHeight(depth);
    }

    /// <summary>
    /// Picks a texture name from the kind: Option7 and Option8 share one, and any unlisted kind
    /// falls back to the plain name. It then looks the asset up through the current screen manager
    /// for GetTint, ShadeAt and TintColor.
    /// </summary>
    protected override void ApplyModel() {
        base.ApplyModel();

        string textureName = string.Empty;
        switch (GetKind()) {
            case Contracts.Kind.Option2:
                textureName = "RockHardDesert";
                break;
            case Contracts.Kind.Option3:
                textureName = "RockHardSnow";
                break;
            case Contracts.Kind.Option4:
                textureName = "RockHardLava";
                break;
            case Contracts.Kind.Option5:
                textureName = "RockHardSpace";
                break;
            case Contracts.Kind.Option7:
            case Contracts.Kind.Option8:
                textureName = "RockHardMars";
                break;
            case Contracts.Kind.Option6:
                textureName = "RockHardUnderwater";
                break;
            default:
                textureName = "RockHard";
                break;
        }

        TileSet = Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset(textureName);
    }

    /// <summary>
    /// Gets or sets depth 
    /// </summary>
    public float EnsureOccupant() {
        return baseHeight;
    }
    public void SetBaseHeight(float depth) {
        baseHeight = depth;
    }

    /// <summary>
    /// In cell mode u and ab go unused: the cell stack is built into q, its returned height
    /// replaces baseHeight, and the four-argument overload adds the top quad and walls. Outside
    /// cell mode nothing is drawn while the occupant is a Gameplay.UnitProperty.
    /// </summary>
    public override void DrawFaces(Discord.MeshBuilder q, bool r, bool s, bool t, Profiles.FlagSet u, int ab) {
        if (IsCellMode) {
            isCellSet = true;

            // Prefix such as Cell_3 for a kind whose GetLayer value is 3. BuildCells appends the
            // layer type and the variant.
            string blockNr = "Cell_" + Contracts.BiomeExtensions.GetLayer(GetKind()).ToString();
            SetBaseHeight(CellBuilder.BuildCells(Position3, q, null, TransformMatrix, CellInfo, blockNr));
            DrawFaces(q, r, s, t);
        } else if (!(Occupant is Gameplay.UnitProperty)) {
            base.DrawFaces(q, r, s, t, u, ab);
        }
    }

    /// <summary>
    /// Builds the unit square at (x, y), shifted by the tile offsets, at z = 0. For x = 2, y = 3
    /// and zero offsets the corners are (2,3), (3,3), (3,4) and (2,4). t adds the top quad in the
    /// kind colour, r adds a wall of depth -1 along the x = 2 edge, and s adds one along the y = 3
    /// edge.
    /// </summary>
    public void DrawFaces(Discord.MeshBuilder q, bool r, bool s, bool t) {
        int x = Position3.X;
        int y = Position3.Y;
        int num = 0;

        Vector3 vector31 = new Vector3(GetOffsetX() + x * 1f, this.GetOffsetY() + y * 1f, num);
        Vector3 vector32 = new Vector3(GetOffsetX() + (x + 1) * 1f, this.GetOffsetY() + y * 1f, num);
        Vector3 vector33 = new Vector3(GetOffsetX() + (x + 1) * 1f, this.GetOffsetY() + (y + 1) * 1f, num);
        Vector3 vector34 = new Vector3(GetOffsetX() + x * 1f, this.GetOffsetY() + (y + 1) * 1f, num);
        if (t) {
            q.AddQuad(vector31, vector34, vector33, vector32, TerrainTile.KindColor(GetKind()));
        }

        if (r) {
            base.DrawWall(q, vector34, vector31, -1f);
        }

        if (s) {
            base.DrawWall(q, vector31, vector32, -1f);
        }
    }

    protected override Components.SceneObject CreateOccupant() {
        // No occupant in cell mode, or when no solid edge flag is set.
        if (IsCellMode || !solidFlags.AnySet()) { return null; }
        
        return new Gameplay.HardRock(GetKind());
    }

    /// <summary>
    /// Outside cell state the colour comes from the texture mesh: the last vertex tint when the
    /// height exceeds the Opacity threshold, otherwise the first. With height 1.5, Option3
    /// (threshold 1) gets the last vertex and other kinds (threshold 2) the first.
    /// </summary>
    protected internal override Color GetTint() {
        if (isCellSet) { return TerrainTile.KindColor(GetKind()); }
        if (TileSet.GetMesh() != null) {
            if ((EnsureOccupant() > Opacity())) { return TileSet.GetMesh().GetMeshData().GetVertices().Last().Tint; } else { return TileSet.GetMesh().GetMeshData().GetVertices().First().Tint; }
        } return Color.Black;
    }

    /// <summary>
    /// Cell mode reports the stored height. Otherwise a tile with any solid flag sits at 0, and one
    /// without uses the stored height.
    /// </summary>
    public override float Elevation() {
        if (IsCellMode) { return EnsureOccupant(); }
        if (solidFlags.AnySet()) { return 0f; }
        return EnsureOccupant();
    }
    /// <summary>
    /// Height threshold for GetTint and ShadeAt: 1 for Option3 and 2 for every other kind.
    /// </summary>
    protected internal override float Opacity() {
        if (GetKind() == Contracts.Kind.Option3) { return 1f; } else { return 2f; }
    }

    /// <summary>
    /// Works like GetTint but tests q instead of the stored height. It picks the last vertex only
    /// when BiomeExtensions.IsEnclosed is also true for the kind.
    /// </summary>
    protected internal override Color ShadeAt(float q) {
        if (isCellSet) { return TerrainTile.KindColor(GetKind()); }
        if (TileSet.GetMesh() != null) {
            if ((q > Opacity()) && Contracts.BiomeExtensions.IsEnclosed(GetKind())) { return TileSet.GetMesh().GetMeshData().GetVertices().Last().Tint; }
            return TileSet.GetMesh().GetMeshData().GetVertices().First().Tint;
        } return Color.Black;
    }

    /// <summary>
    /// Reads always report Z = 0, while writes pass the full vector, Z included, to the base.
    /// </summary>
    public override Vector3 Position2 { get {
        Vector3 position = base.Position2;
        position.Z = 0f;
        return position;
    }
    set {
        base.Position2 = value;
    } }
    public override bool CanEnter(Components.SceneObject q) {
        // Only Option6 tiles can be entered, and only while HasMainObject is true. q is not
        // consulted.
        return HasMainObject() && (GetKind() == Contracts.Kind.Option6);
    }

    public override Rendering.RenderQuality Kind() {
        return Rendering.RenderQuality.Rock;
    }
    
    public void UpdateNeighbors(Contracts.TileNeighbors q, int r) {
        solidFlags = q.GetEdgeFlags(r);
    }
    /// <summary>
    /// isCellSet becomes true only when the edge flags for index u have a bit set, r has none, and
    /// s and t are both false. CellInfo is refreshed either way, and IsCellMode is not touched.
    /// </summary>
    public void Configure(Contracts.TileNeighbors q, Profiles.FlagSet r, bool s, bool t, int u) {
        Profiles.FlagSet ab = q.GetEdgeFlags(u);
        CellInfo = q.GetTileIndices();

        isCellSet = ab.AnySet() && !r.AnySet() && !s && !t;
    }
    
    public override Entities.WorldObject Clone(Discord.GridPoint2? q = null) {
        // Only kind, position (q when given) and height carry over. The constructor gives the copy
        // cleared solid flags and the default cell flags.
        return new HardRock(GetKind(), q.HasValue ? q.Value : Position3, EnsureOccupant());
    }

    /// <summary>
    /// In cell mode, stacks the children along Z starting at the elevation, each one raised by the
    /// CurrentScale of the child before it. With elevation 2.1 and scales 0.5 and 1, the children
    /// sit at 2.1 and 2.6.
    /// </summary>
    public override void Stop() {
        if (!IsCellMode) { return; }
        var depth = Elevation();
        foreach (var water in GetChildren<Components.SceneObject>()) {
            ((Presentation.SceneNode)water).Position2 = new Vector3(0f, 0f, depth);
            depth += water.CurrentScale;
        }
    }

    /// <summary>
    /// Option4, Option5 and Option7 use fixed dark greys, and Option8 shares the Option7 texture
    /// but not its grey. Other kinds take the first vertex tint of the texture converted to gamma,
    /// or black when there is no mesh.
    /// </summary>
    public override Color TintColor() {
        if (GetKind() == Contracts.Kind.Option4) {
            return new Color(48, 48, 48);
        } else if (GetKind() == Contracts.Kind.Option5) {
            return new Color(21, 21, 21);
        } else if (GetKind() == Contracts.Kind.Option7) {
            return new Color(23, 23, 23);
        }
        if (TileSet.GetMesh() != null) {
            return Profiles.AssetLibrary.ConvertColorToGamma(this.TileSet.GetMesh().GetMeshData().GetVertices().First().Tint);
        }
        return Color.Black;
        
    }

    /// <summary>
    /// When the renderer's IsEnabled() flag is set, the shared generator is created from a fixed all-zero
    /// seed instead of the default one.
    /// </summary>
    static Profiles.Loader random = Protocols.GameContext.GetCurrent().GetRenderer().IsEnabled() ? new Profiles.Loader(UInt64.MinValue, UInt64.MinValue) : new Profiles.Loader();
    
    /// <summary>
    /// For three layers, picks a block type 0 to 4 at the tile and at each neighbour that is not
    /// skipped. It then turns the tile's own column into meshes whose variant and rotation follow
    /// the neighbours' types at the same layer.
    /// </summary>
    protected static class CellBuilder {
        /// <summary>
        /// Base pick weights for types 0 to 4. BuildCells clones them for each pick, so it never
        /// changes this shared array.
        /// </summary>
        public static float[] Weights = new float[] { 32f, 24f, 5f, 4f, 10f };
        /// <summary>
        /// Pairs a four-neighbour shape with the mesh variant used for centre types 1 and 3.
        /// </summary>
        public struct CellPattern {
            private bool[] shape;
            private Dictionary<byte, byte> mapping;
            [App.Contracts.SecondMarker]
            public bool[] GetShape() {
                return shape;
            }
            public void SetShape(bool[] q) {
                shape = q;
            }
            [App.Contracts.SecondMarker]
            public Dictionary<byte, byte> GetMapping() {
                return mapping;
            }
            public void SetMapping(Dictionary<byte, byte> q) {
                mapping = q;
            }
            public CellPattern(bool[] q, Dictionary<byte, byte> r) {
                this.SetShape(q);
                this.SetMapping(r);
            }
        }
        /// <summary>
        /// The six shapes are, in order: none, an opposite pair, one, an adjacent pair, three and
        /// all four. Every four-element mask equals one of them under some rotation, so the search
        /// in BuildCells always matches, and the variant is the pattern's position, 0 to 5.
        /// </summary>
        public static CellPattern[] Patterns = new CellPattern[] { new CellPattern(new bool[4], new Dictionary<byte, byte>() { { 1, 0 }, { 3, 0 } }), new CellPattern(new bool[]{ true, false, true, false }, new Dictionary<byte, byte>() {{1, 1}, {3, 1}}), new CellPattern(new bool[]{ true, false, false, false }, new Dictionary<byte, byte>() {{1, 2}, {3, 2}}), new CellPattern(new bool[]{ true, true, false, false}, new Dictionary<byte, byte>() {{1, 3}, {3, 3}}), new CellPattern(new bool[]{ true, true, true, false}, new Dictionary<byte, byte>() {{1, 4}, {3, 4}}), new CellPattern(new bool[]{ true, true, true, true}, new Dictionary<byte, byte>() {{1, 5}, {3, 5}})};
        
        /// <summary>
        /// Returns 0.1 plus one for each processed layer whose centre type is 1 or 2 and for each
        /// layer skipped as covered. Processing ends at the first centre type 0, so types 1, 2, 0
        /// give 2.1. Meshes go to q, and (mesh, matrix) pairs go to r, each only when it is not
        /// null.
        /// </summary>
        public static float BuildCells(Discord.GridPoint2 position, Discord.MeshBuilder q, List<Tuple<Contracts.MeshNode, Matrix>> r, Matrix s, Protocols.ColorChannels t, string blockNr, CellMask chunkSide = default(CellMask)) {
            float ab = 0.1f;
            int x = (int)position.X;
            int y = (int)position.Y;
            int ac = (int)30u;
            // Slot 0 is the tile, and slots 1 to 4 are (x-1, y), (x, y-1), (x+1, y) and (x, y+1).
            // Each is seeded with 30·x + y of its cell, so the tile at (2, 3) uses seed 63. A
            // neighbour whose channel is 5 gets null and is skipped.
            Profiles.Loader[] ap = new Profiles.Loader[] { new Profiles.Loader((ulong)(ac * x + y), 0ul), t.Blue == 5 ? null : new Profiles.Loader((ulong)(ac * (x - 1) + y), 0ul), t.Green == 5 ? null : new Profiles.Loader((ulong)(ac * x + y - 1), 0ul), t.Alpha == 5 ? null : new Profiles.Loader((ulong)(ac * (x + 1) + y), 0ul), t.Red == 5 ? null : new Profiles.Loader((ulong)(ac * x + y + 1), 0ul)};
            int af=ap.Length,aj = 3;
            // Slot 0 holds how many channels equal 5, and slots 1 to 4 hold the neighbours' own
            // channel values.
            float[] av =
                new float[]
                {
                    (t.Blue == 5 ? 1:0)+(t.Green == 5 ? 1:0)+(t.Alpha == 5 ? 1:0)+(t.Red == 5 ? 1:0), t.Blue, t.Green, t.Alpha, t.Red
                };
            // Maps each value v to 1 - v / 4, e.g. a count of 2 gives 0.5. Weights 3 and 4 are
            // later divided by this, so a value of 4 leaves only types 3 and 4 where they are allowed.
            av = av.Select(el => 1f-el/4f).ToArray();
            // Chosen type per slot and layer, with layer 0 on top. Rows of skipped neighbours stay
            // 0.
            byte[,] ax = new byte[af,aj];
            for (int ay=0;ay<af;ay++)
            {
                if (ap[ay] != null)
                {
                    for (int az=0; az<aj;az++)
                    {
                        // Dividing by the slot factor raises types 3 and 4: a factor of 0.5 turns
                        // 4 and 10 into 8 and 20.
                        float[] ba = Weights.Clone() as float[];
                        if (av[ay] != 0) {
                            ba[3] /= av[ay];
                            ba[4] /= av[ay];
                        }
                        // The top layer can only be type 1 or 2.
                        if (az==0) { // nur oben
                            ba[0] = ba[3] = ba[4] = 0;
                        } else if (ax[ay,az-1] == 1 || ax[ay,az-1] == 2) {
                            if (chunkSide.GetFlag(ay))
                            {
                                ba[0] = 0;
                            } else
                            {
                                ba[0] /= 5;
                            }
                        } else if (ax[ay,az-1] == 0 || ax[ay,az-1] == 3 || ax[ay,az-1] == 4) {
                            ba[1] = ba[2] = ba[3] = ba[4] = 0;
                        }
                        // The bottom layer cannot be type 1 or 2.
                        if (az == aj-1) { // nur unten
                            ba[1] = ba[2] = 0;
                        }
                        if (chunkSide.GetFlag(ay)) {
                            ba[4] = 0;
                        }
                        // With a factor of 0 (channel value 4), type 3 or 4 is forced over 0, 1
                        // and 2 whenever either still has weight.
                        if (av[ay] == 0 && (ba[3] > 0 || ba[4] > 0)) {
                            ba[0] = ba[1] = ba[2] = 0;
                        }
                        Profiles.WeightedTable<byte> baa = new Profiles.WeightedTable<byte>();
                        for (byte bab = 0; bab < ba.Length; bab++)
                        {
                            baa.Add(bab, ba[bab]);
                        }
                        // Picks an index 0 to 4 from the table using this slot's generator.
                        ax[ay, az] = baa.PickFrom(ap[ay]);
                    }
                }
            }
            for (int bf=0;bf<aj;bf++)
            {
                byte bg = ax[0, bf];
                // A centre type 0 returns at once, so no lower layer is drawn either.
                if (bg == 0) { // Block Mitte: nichts machen
                    return ab;
                }
                else if (ax[1, bf] == 1 || ax[1, bf] == 2)
                {
                    // When the slot 1 and slot 2 neighbours are both 1 or 2 and the next centre
                    // type is 1, or 4 unless blockNr is Cell_5, the layer adds no mesh but still
                    // counts toward the height.
                    if (ax[2, bf] == 1 || ax[2, bf] == 2)
                    {
                        if (bf < aj)
                        {
                            if (ax[0, bf+1] == 1 || ((blockNr == "Cell_5") ? false : ax[0, bf+1] == 4))
                            {
                                ab++;
                                continue;
                            }
                        }
                    }
                }
                int bh = 0;
                int bj = 0;
                byte[] bi = new byte[] { ax[1, bf], ax[2, bf], ax[3, bf], ax[4, bf] };
                bool[] el = null;
                // Type 1 matches on neighbours of type 3, and type 3 on neighbours of type 1, 2 or
                // 3. Type 2 keeps variant 0 and no rotation, and type 4 keeps variant 0 with a
                // rotation from NextIntInRange(0, 3).
                if (bg == 1) {
                    el = bi.Select(eel => eel == 3).ToArray();
                }
                else if (bg == 2)
                {
                }
                else if (bg == 3)
                {
                    el = bi.Select(eel => eel == 3 || eel == 1 || eel == 2).ToArray();
                }
                else { bj = ap[0].NextIntInRange(0, 3); }
                if (el != null)
                {
                    // The first matching pattern gives the rotation, and its mapping gives the
                    // variant.
                    foreach (var bl in Patterns)
                    {
                        bj = FindRotation(el, bl.GetShape());
                        if (bj != -1)
                        {
                            bh = bl.GetMapping()[bg];
                            break;
                        }
                    }
                }

                // Prefix, centre type and variant are joined: Cell_3 with type 1 and variant 2
                // gives Cell_312.
                string bk = blockNr+ax[0, bf].ToString()+ bh.ToString();

                var bm = Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset(bk).GetBaseMesh();
                // Raises the mesh by the layer index, turns it a quarter turn about Z per rotation
                // step, then applies s.
                var bn = Matrix.CreateTranslation(0f, 0f, bf) * Matrix.CreateRotationZ((float)Math.PI / 2 * bj) * s;

                if (q != null) {
                    q.AddMesh(bm, bn, false);
                }
                if (r != null) {
                    r.Add(Tuple.Create(bm, bn));
                }
                if ((bg == 1) || (bg == 2)) { ab++; } 
                
            }
            
            return ab;
        }
        /// <summary>
        /// Returns the first shift s from 0 to 3 at which q, read from position s with wrap-around,
        /// equals r, or -1. For q = {false, true, false, false} and r = {true, false, false, false}
        /// it returns 1.
        /// </summary>
        private static int FindRotation(bool[] q, bool[] r) {
            for (byte s = 0; s < 4; s++) {
                bool t = true;
                for (int u = 0; u < q.Length; u++) {
                    t &= q[(u+s)%q.Length]==r[u];
                }
                if (t) { return s; }
            }
            return -1;
        }
    };

    /// <summary>
    /// BuildCells reads these flags through GetFlag with its slot index. The default value has
    /// every flag false and leaves the weights unchanged.
    /// </summary>
    public struct CellMask {
        public bool Left;
        public bool Top;
        public bool Right;
        public bool Bottom;
        public bool Center;
        /// <summary>
        /// Index 0 to 4 reads Left, Top, Right, Bottom or Center, and any other index reads false.
        /// </summary>
        public bool GetFlag(int index) {
            switch (index) {
                case 0:
                    { return Left; }
                case 1:
                    { return Top; }
                case 2:
                    { return Right; }
                case 3:
                    { return Bottom; }
                case 4:
                    { return Center; }
                default:
                    { return false; }
            }
        }
    }
}
}
