/*
 * Models a rock tile that draws a position-based ground mesh or, once Configure finds the required
 * neighbour state, its top face in the plain kind colour. The isCellSet flag from Configure drives
 * DrawFaces, GetTint and TintColor, and also suspends or resumes each Gameplay.ObjectProperty
 * child. The constructor calls ApplyModel, so TileSet is set before any tint is read.
 */
namespace Game.Terrain {
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  /// <summary>
  /// This class represents a rock
  /// </summary>
  public class Rock
    : Entities.WorldObject,
        Statistics.IStatisticsProvider,
        Components.IComposite,
        Layout.IAnimatable,
        Scripting.IUpdatable,
        Rendering.IRenderVisitor {
    /// <summary>
    /// Set only by Configure.
    /// </summary>
    private bool isCellSet;
    
    private Profiles.Sender stateProperty;
    /// <summary>
    /// The texture of this <see cref="Rock"/>
    /// </summary>
    protected Contracts.ModelAsset TileSet;
    
    public override void Serialize(ref Callbacks.LqBuffer q) {
        // No rock-specific state is pushed, only the shared base notifiers.
        q.PushAll(offsetXNotifier, offsetYNotifier, positionNotifier, kindNotifier, lockNotifier, hiddenNotifier, visibleNotifier, stageNotifier, Slot);
    }

    /// <summary>
    /// Initializes a new instance of <see cref="Rock"/>
    /// </summary>
    /// <param name="type">The kind of this <see cref="Rock"/></param>
    /// <param name="position">The position of this <see cref="Rock"/></param>
    public Rock(Contracts.Kind type, Discord.GridPoint2 position)
        : base(type, position) {
        ApplyModel();
    }

    /// <summary>
    /// Option7 and Option8 share one texture, and unlisted kinds use the plain name.
    /// </summary>
    protected override void ApplyModel() {
        base.ApplyModel();

        string textureName = string.Empty;
        switch (GetKind()) {
            case Contracts.Kind.Option2:
                textureName = "RockDesert";
                break;
            case Contracts.Kind.Option3:
                textureName = "RockSnow";
                break;
            case Contracts.Kind.Option4:
                textureName = "RockLava";
                break;
            case Contracts.Kind.Option5:
                textureName = "RockSpace";
                break;
            case Contracts.Kind.Option7:
            case Contracts.Kind.Option8:
                textureName = "RockMars";
                break;
            case Contracts.Kind.Option6:
                textureName = "RockUnderwater";
                break;
            default:
                textureName = "Rock";
                break;
        }

        TileSet = Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset(textureName);
    }

    /// <summary>
    /// Initializes a new instance of <see cref="Rock"/>
    /// </summary>
    public Rock()
        : this(Contracts.Kind.Option1, (Discord.GridPoint2)Effects.PairFactory.Create<int, int>(0, 0)) {
    }

    protected override Components.SceneObject CreateOccupant() {
        return new Gameplay.ObjectProperty(GetKind(), false);
    }
    
    public override void DrawFaces(Discord.MeshBuilder q, bool r, bool s, bool t, Profiles.FlagSet u, int ab) {
        // The caller's top-face flag is replaced by isCellSet.
        t = isCellSet;
        base.DrawFaces(q, r, s, t, u, ab);
        // The ground mesh index is X·100 + Y of the position, so (3, 7) gives 307. The mesh is
        // added only outside cell state.
        var tileIndex = Contracts.BiomeExtensions.GetGround(GetKind(), Protocols.GameContext.GetCurrent().GetScreenManager(), (int)(Position2.X * 100f + Position2.Y));
        if (!isCellSet) {
            q.AddMesh(tileIndex, TransformMatrix, true);
        }
    }

    protected internal override Color GetTint() {
        if (isCellSet) { return TerrainTile.KindColor(GetKind()); }
        return TileSet.TintOverride.Value;
    }

    public override float Elevation() {
        return 0f;
    }
    protected internal override float Opacity() {
        return -1f;
    }

    protected internal override Color ShadeAt(float q) {
        return GetTint();
    }
    public override bool CanEnter(Components.SceneObject q) {
        return true;
    }

    public override Rendering.RenderQuality Kind() {
        return Rendering.RenderQuality.Rock;
    }
    
    /// <summary>
    /// Uses the same cell rule as HardRock.Configure, then suspends every ObjectProperty child
    /// whenever the tile is not in cell state.
    /// </summary>
    public void Configure(Contracts.TileNeighbors q, Profiles.FlagSet r, bool s, bool t, int u) {
        Profiles.FlagSet ab = q.GetEdgeFlags(u);
        isCellSet = ab.AnySet() && !r.AnySet() && !s && !t;
        foreach (var cloud in GetChildren<Gameplay.ObjectProperty>()) {
            cloud.SetSuspended(!isCellSet);
        }
    }

    public override void IncrementStage() {
        // The stage advances only when there is no ObjectProperty child or the child is depleted.
        if (FindChild<Gameplay.ObjectProperty>()==null || FindChild<Gameplay.ObjectProperty>().IsDepleted) {
            int clouds = GetStage();
            SetStage(clouds + 1);
        }
    }
    
    public override Entities.WorldObject Clone(Discord.GridPoint2? q = null) {
        return new Rock(GetKind(), q.HasValue ? q.Value : Position3);
    }
    public override Color TintColor() {
        var puff = FindChild<Gameplay.ObjectProperty>();
        // When cells are set and there is no ObjectProperty child or it is depleted, the tile shows
        // the plain biome colour.
        if (isCellSet && (((puff == null) || puff.IsDepleted))) {
            GetKind();
            return Profiles.AssetLibrary.ConvertColorToGamma(TerrainTile.KindColor(GetKind()));
        } if (GetKind() == Contracts.Kind.Option5) {
            return Color.Gray;
        } return Profiles.AssetLibrary.ConvertColorToGamma(TileSet.TintOverride.Value);
    }
}
}
