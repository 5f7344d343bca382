/*
 * Defines a grey block tile with two variants: a solid one that draws all faces at elevation 0 and
 * can be entered, and a melt one that draws none at -20 and cannot be entered.
 */
namespace Gameplay {
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  public class PlaceholderProp
        : global::Game.Terrain.TerrainTile {
    readonly bool isSolid = true;
    /// <summary>
    /// Initializes a new instance of <see cref="PlaceholderProp"/>
    /// </summary>
    public PlaceholderProp(Contracts.Kind type, Discord.GridPoint2 position, bool meltInsteadOfIce=false)
        : base(type, position, false) {
            // Clone passes the inverse back, so copies keep the variant.
            isSolid = !meltInsteadOfIce;
    }

    /// <summary>
    /// Ignores the caller's face flags. The melt variant also clears the passed flag set u before
    /// drawing.
    /// </summary>
    public override void DrawFaces(Discord.MeshBuilder q, bool r, bool s, bool t, Profiles.FlagSet u, int ab) {
            if (isSolid)
            {
                base.DrawFaces(q, true, true, true, u, ab);
            } else
            {
                u.Clear();
                base.DrawFaces(q, false, false, false, u, ab);
            }
    }
    
    public override Rendering.RenderQuality Kind() {
        return Rendering.RenderQuality.Block;
    }

    protected internal override Color GetTint() {
        return Color.Gray;
    }
    protected internal override Color ShadeAt(float q) {
        return Color.Gray;
    }

    public override bool CanEnter(Components.SceneObject q) {
        return isSolid;
    }

    public override float Elevation() {
        if(isSolid) { return 0f; }
        return -20f;
    }
    
    public override Entities.WorldObject Clone(Discord.GridPoint2? q = null) {
        return new PlaceholderProp(GetKind(), q.HasValue ? q.Value : Position3, !isSolid);
    }
}
}
