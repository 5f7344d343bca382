/*
 * A map tile whose mesh, colors, height and passability all depend on its Kind. The first instance
 * built loads two shared arrays of eight meshes each from the current screen manager, and every
 * later instance draws from them. Configure reads the neighbours' inner edge flags into a variant
 * and a quarter-turn rotation kept on the instance. DrawFaces later uses that pair to pick and
 * turn a mesh for Option6, Option7 and Option8 tiles. Other decorated kinds are drawn instead as a
 * flat quad at Elevation(), with optional side walls and edge walls, colored by
 * ComputeEdgeWeights.
 */
using Microsoft.Xna.Framework;

namespace Game.Terrain
{
    public class CraterTile : Entities.WorldObject, Statistics.IStatisticsProvider
    {
        /// <summary>
        /// Side marker passed in through the constructor, 0 by default; 1 and 2 force the far or
        /// near edge treatment in DrawFaces, DrawEdges and ComputeEdgeWeights, whatever the row.
        /// </summary>
        private readonly int _direction;
        /// <summary>
        /// While true, CreateOccupant spawns a stock occupant for kinds Option1 to Option4;
        /// EnsureOccupant clears it.
        /// </summary>
        private bool showGenerics;
        /// <summary>
        /// Shared by all instances and filled once, by the first constructor call that finds it
        /// null; slot i holds the mesh used for variant i + 1.
        /// </summary>
        private static Contracts.MeshNode[] craterModels;
        /// <summary>
        /// DrawFaces uses slots 0 to 5 for variants 1 to 6 and draws slot 6 as a separate overlay.
        /// </summary>
        private static Contracts.MeshNode[] craterOverlayModels;
        /// <summary>
        /// Number of quarter turns applied to the chosen mesh; each step rotates by -π/2 about Z,
        /// so 3 gives -3π/2.
        /// </summary>
        private short rotation;

        public override void Serialize(ref Callbacks.LqBuffer q)
        {
            // Writes the tile's notifiers and Slot in a fixed order; changing the order or the
            // count changes the serialized layout.
            q.PushAll(offsetXNotifier, offsetYNotifier, positionNotifier, kindNotifier, lockNotifier, hiddenNotifier, visibleNotifier, stageNotifier, Slot);
        }
        /// <summary>
        /// The lazy mesh load needs a current GameContext with a screen manager, even for the
        /// parameterless constructor, which builds an Option1 tile at (0, 0).
        /// </summary>
        public CraterTile(Contracts.Kind q, Discord.GridPoint2 r, bool s = false, int t = 0) : base(q, r)
        {
            _direction = t;
            showGenerics = s;
            // Only craterModels is tested, because both arrays are assigned together in this
            // block.
            if (craterModels == null)
            {
                craterModels = new Contracts.MeshNode[]
                {
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_1").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_2").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_3").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_4").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_5").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_6").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_7").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Crater_8").GetMesh(),
                };

                craterOverlayModels = new Contracts.MeshNode[]
                {
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_1").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_2").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_3").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_4").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_5").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_6").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_7").GetMesh(),
                    Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("CraterU_8").GetMesh(),
                };
            }
        }
        public CraterTile() : this(Contracts.Kind.Option1, new Discord.GridPoint2(0, 0), false, 0)
        {

        }


        /// <summary>
        /// Returns an occupant only while showGenerics is set: Option1 to Option4 each map to one
        /// creature or plant, and every other kind, or a cleared flag, yields null.
        /// </summary>
        protected override Components.SceneObject CreateOccupant()
        {
            if (showGenerics)
            {
                switch (GetKind())
                {
                    case Contracts.Kind.Option1:
                        return new Wagons2.Duck();
                    case Contracts.Kind.Option2:
                        return new Wagons2.Flamingo();
                    case Contracts.Kind.Option3:
                        return new Wagons2.Snowman();
                    case Contracts.Kind.Option4:
                        return new Plant2();
                }
            }
            return null;
        }

        /// <summary>
        /// Palette tint keyed by kind; Option7 and Option8 share entry 91, and every kind not
        /// listed falls back to entry 6.
        /// </summary>
        protected internal override Microsoft.Xna.Framework.Color GetTint()
        {
            switch (GetKind())
            {
                case Contracts.Kind.Option4:
                    return Profiles.AssetLibrary.colorPalette[42];
                case Contracts.Kind.Option6:
                    return Profiles.AssetLibrary.colorPalette[94];
                case Contracts.Kind.Option7:
                case Contracts.Kind.Option8:
                    return Profiles.AssetLibrary.colorPalette[91];
            }
            return Profiles.AssetLibrary.colorPalette[6];
        }

        /// <summary>
        /// Option6, Option7 and Option8 sit lower, at -0.75, than every other kind at -0.3; the
        /// decorated branch of DrawFaces uses this value as the quad's height.
        /// </summary>
        public override float Elevation()
        {
            switch (GetKind())
            {
                case Contracts.Kind.Option6:
                    return -0.75f;
                case Contracts.Kind.Option7:
                case Contracts.Kind.Option8:
                    return -0.75f;
            }
            return -0.3f;
        }

        /// <summary>
        /// An Option5 tile without a BridgeSupport child reports -100, far below any other tile;
        /// once a bridge support is attached it reports the base height.
        /// </summary>
        public override float GetTotalHeight()
        {
            if (GetKind() == Contracts.Kind.Option5 && this.FindChild<BridgeSupport>() == null)
            {
                return -100f;
            }
            return base.GetTotalHeight();
        }

        /// <summary>
        /// Stays -1 until Configure runs, and DrawFaces adds no crater mesh while it is not above
        /// 0. Values 1 to 8 index the mesh arrays, 7 means no edge flag was set, and DrawFaces sets
        /// 0 when it rolls no decal.
        /// </summary>
        private short variant = -1;

        /// <summary>
        /// Maps the four inner edge flags for index u to a variant and rotation. No flag set gives
        /// 7, all four give 1, three give 3, the pairs First+Second and Third+Fourth give 2, the
        /// other pairs give 4, and a single flag gives 5. Three-flag tests come before pair tests
        /// because any triple also satisfies a pair test. Example: First and Third alone fail every
        /// triple and the first two pairs, then reach the First+Third test, giving variant 4 and
        /// rotation 3.
        /// </summary>
        public void Configure(Contracts.TileNeighbors q, Profiles.FlagSet r, bool s, bool t, int u)
        {
            var rr = q.GetInnerEdgeFlags(u);
            if (rr.NoneSet())
            {
                variant = 7;
                return;
            }
            else if (rr.FirstFlag && rr.SecondFlag && rr.ThirdFlag && rr.FourthFlag)
            {
                variant = 1;
                return;
            }
            else if (rr.FirstFlag && rr.FourthFlag && rr.SecondFlag)
            {
                variant = 3;
                rotation = 0;
                return;
            }
            else if (rr.FirstFlag && rr.ThirdFlag && rr.SecondFlag)
            {
                variant = 3;
                rotation = 2;
                return;
            }
            else if (rr.ThirdFlag && rr.FourthFlag && rr.SecondFlag)
            {
                variant = 3;
                rotation = 1;
                return;
            }
            else if (rr.FirstFlag && rr.ThirdFlag && rr.FourthFlag)
            {
                variant = 3;
                rotation = 3;
                return;
            }
            else if (rr.FirstFlag && rr.SecondFlag)
            {
                variant = 2;
                rotation = 0;
                return;
            }
            else if (rr.ThirdFlag && rr.FourthFlag)
            {
                variant = 2;
                rotation = 1;
                return;
            }
            else if (rr.SecondFlag && rr.ThirdFlag)
            {
                variant = 4;
                rotation = 2;
                return;
            }
            else if (rr.FirstFlag && rr.ThirdFlag)
            {
                variant = 4;
                rotation = 3;
                return;
            }
            else if (rr.SecondFlag && rr.FourthFlag)
            {
                variant = 4;
                rotation = 1;
                return;
            }
            else if (rr.FirstFlag && rr.FourthFlag)
            {
                variant = 4;
                rotation = 0;
                return;
            }
            else if (rr.FirstFlag)
            {
                variant = 5;
                rotation = 0;
                return;
            }
            else if (rr.ThirdFlag)
            {
                variant = 5;
                rotation = 3;
                return;
            }
            else if (rr.FourthFlag)
            {
                variant = 5;
                rotation = 1;
                return;
            }
            else if (rr.SecondFlag)
            {
                variant = 5;
                rotation = 2;
                return;
            }
        }
        /// <summary>
        /// For Option7 and Option8, the tile snaps to Position2, draws its base faces and then one
        /// crater mesh chosen from variant and rotation. Option6 does the same with the overlay
        /// set. Other decorated kinds build their own quad and walls, and any remaining kind draws
        /// nothing and clears u.
        /// </summary>
        public override void DrawFaces(Discord.MeshBuilder q, bool r, bool s, bool t, Profiles.FlagSet u, int ab)
        {
            if (GetKind() == Contracts.Kind.Option7 || GetKind() == Contracts.Kind.Option8)
            {
                // The position is set and the cached matrix invalidated before TransformMatrix is
                // read for the meshes below.
                position = Position2;
                InvalidateMatrix();
                base.DrawFaces(q, r, s, t, u, ab);
                if (variant == 7)
                {
                    // The seed depends only on ab and the tile's grid cell, so a given tile makes
                    // the same choice on every redraw. Example: ab = 10 at (3, 4) seeds 34.
                    Profiles.Loader bj = new Profiles.Loader((ulong)(ab * Position3.X + Position3.Y), 0UL);
                    // Only a roll of 0 from NextIntBelow(9) keeps a decal, picking variant 7 or 8
                    // with a rotation from NextIntBelow(3); any other roll sets variant 0. Because
                    // variant is overwritten here, the roll repeats only while it stays 7, and the
                    // fixed seed gives the same result each time.
                    if (bj.NextIntBelow(9) < 1)
                    {
                        variant = bj.NextBool() ? (short)7 : (short)8;
                        rotation = (short)bj.NextIntBelow(3);
                    }
                    else
                    {
                        variant = 0;
                    }
                }
                if (variant > 0)
                {
                    if (rotation > 0)
                    {
                        // XNA multiplies row vectors, so the Z rotation is applied in the tile's
                        // local space before TransformMatrix places it.
                        q.AddMesh(craterModels[variant - 1], Matrix.CreateRotationZ(-1.5707964f * rotation) * TransformMatrix, false);
                    }
                    else
                    {
                        q.AddMesh(craterModels[variant - 1], TransformMatrix, false);
                    }
                }
            }
            else if (GetKind() == Contracts.Kind.Option6)
            {
                position = Position2;
                InvalidateMatrix();
                base.DrawFaces(q, r, s, t, u, ab);
                // Same seed rule as the Option7 branch, so the overlay choice is stable across
                // redraws.
                Profiles.Loader b = new Profiles.Loader((ulong)(ab * Position3.X + Position3.Y), 0UL);
                // The slot-6 overlay is drawn whenever the tile has a main object, and otherwise
                // only when NextIntBelow(7) returns 0 to 3.
                if (HasMainObject() || b.NextIntBelow(7) < 4)
                {
                    q.AddMesh(craterOverlayModels[6], TransformMatrix, false);
                }
                // Only variants 1 to 6 take a shaped overlay here; 7, 8 and the unset -1 add
                // nothing.
                if (variant > 0 && variant < 7)
                {
                    if (rotation > 0)
                    {
                        q.AddMesh(craterOverlayModels[variant - 1], Matrix.CreateRotationZ(-1.5707964f * rotation) * TransformMatrix, false);
                    }
                    else
                    {
                        q.AddMesh(craterOverlayModels[variant - 1], TransformMatrix, false);
                    }
                }
            }
            else if (Contracts.BiomeExtensions.IsDecorated(GetKind()))
            {
                int q2 = Position3.X;
                int r2 = Position3.Y;
                float H = Elevation();
                float s2 = 0f;
                // The first and last rows (0 and ab), and any tile with a non-zero _direction,
                // shift the near edge of the quad by 0.3 along Y; the last row and direction 1
                // shift it the other way. Example: row 0 with direction 0 moves the near corners
                // to Y + 0.3.
                if (r2 == 0 || r2 == ab || _direction != 0)
                {
                    s2 = 0.3f;

                    if (r2 == ab || _direction == 1)
                    {
                        s2 *= -1;
                    }
                }

                // Corners run near-left, near-right, far-right, far-left, and only the two near
                // corners take the s2 shift.
                Vector3 vector = new Vector3(GetOffsetX() + q2 * 1f, GetOffsetY() + r2 * 1f + s2, H);
                Vector3 vector2 = new Vector3(GetOffsetX() + (q2 + 1) * 1f, GetOffsetY() + r2 * 1f + s2, H);
                Vector3 vector3 = new Vector3(GetOffsetX() + (q2 + 1) * 1f, GetOffsetY() + (r2 + 1) * 1f, H);
                Vector3 vector4 = new Vector3(GetOffsetX() + q2 * 1f, GetOffsetY() + (r2 + 1) * 1f, H);
                // Each edge condition in ComputeEdgeWeights lights one color channel of the quad.
                Color color = new Color(ComputeEdgeWeights(u, ab));

                // t, r and s switch the top quad and the two walls; the quad is passed in reverse
                // corner order, and its final flag is set only for Option4.
                if (t)
                {
                    q.AddShadedQuad(vector, vector4, vector3, vector2, color, GetKind() == Contracts.Kind.Option4);
                }
                if (r)
                {
                    DrawWall(q, vector4, vector, -1f);
                }
                if (s)
                {
                    DrawWall(q, vector, vector2, -1f);
                }
                // Edge walls are added whether or not the top quad was drawn.
                DrawEdges(q, vector, vector2, vector3, vector4, u, ab);
            }
            else
            {
                // Non-decorated kinds add no geometry and leave the flag set empty for the caller.
                u.Clear();
            }
        }
        /// <summary>
        /// Adds walls along the edges of decorated tiles: +30 on the far edge of the last row or
        /// with direction 1, and -30 on the near edge, the inner far edge and the two sides,
        /// according to position and flags. The conditions match ComputeEdgeWeights one for one, so
        /// the walls and the quad colors agree.
        /// </summary>
        protected override void DrawEdges(Discord.MeshBuilder q, Vector3 r, Vector3 s, Vector3 t, Vector3 u, Profiles.FlagSet la, int z)
        {
            if (GetKind() == Contracts.Kind.Option7 || GetKind() == Contracts.Kind.Option8 || GetKind() == Contracts.Kind.Option6)
            {
                return;
            }

            // The far edge rises only on the last row z - 1 or with direction 1; on earlier rows,
            // FirstFlag instead drops a wall on that same edge.
            bool cb = Position3.Y == z - 1 || _direction == 1;
            if (cb)
            {
                DrawWall(q, u, t, 30f);
            }
            // The first row is found by comparing Position3.Y with GetOffsetY(), while the last
            // row is z - 1.
            bool bcb = Position3.Y == GetOffsetY() || _direction == 2 || la.SecondFlag;
            if (bcb)
            {
                DrawWall(q, r, s, -30f);
            }
            if (Position3.Y < z - 1 && la.FirstFlag)
            {
                DrawWall(q, u, t, -30f);
            }
            if (la.ThirdFlag)
            {
                DrawWall(q, u, r, -30f);
            }
            if (la.FourthFlag)
            {
                DrawWall(q, t, s, -30f);
            }
        }
        /// <summary>
        /// Builds one weight per edge: the near edge goes in X (red), the FourthFlag side in Y
        /// (green), the far edge in Z (blue) and the ThirdFlag side in W (alpha). The far-edge and
        /// FirstFlag terms can both add to Z, for example on an earlier row with direction 1 and
        /// FirstFlag set, giving 2, which the XNA Color constructor clamps to full.
        /// </summary>
        private Microsoft.Xna.Framework.Vector4 ComputeEdgeWeights(Profiles.FlagSet q, int r)
        {
            Microsoft.Xna.Framework.Vector4 vector4_1 = new();

            if (Position3.Y == r - 1 || _direction == 1)
                vector4_1 += new Microsoft.Xna.Framework.Vector4(0.0f, 0.0f, 1f, 0.0f);

            if (Position3.Y == GetOffsetY() || _direction == 2 || q.SecondFlag)
                vector4_1 += new Microsoft.Xna.Framework.Vector4(1f, 0.0f, 0.0f, 0.0f);

            if (Position3.Y < r - 1 && q.FirstFlag)
                vector4_1 += new Microsoft.Xna.Framework.Vector4(0.0f, 0.0f, 1f, 0.0f);

            if (q.ThirdFlag)
                vector4_1 += new Microsoft.Xna.Framework.Vector4(0.0f, 0.0f, 0.0f, 1f);

            if (q.FourthFlag)
                vector4_1 += new Microsoft.Xna.Framework.Vector4(0.0f, 1f, 0.0f, 0.0f);
            return vector4_1;
        }
        /// <summary>
        /// Shading weight for ShadeAt: blue when the occupant is a UnitProperty, alpha for Option4,
        /// otherwise zero.
        /// </summary>
        private Microsoft.Xna.Framework.Vector4 ComputeSurfaceWeights()
        {
            if (Occupant is Gameplay.UnitProperty)
                return new Microsoft.Xna.Framework.Vector4(0.0f, 0.0f, 1f, 0.0f);
            return GetKind() != Contracts.Kind.Option4 ? new Microsoft.Xna.Framework.Vector4(0.0f, 0.0f, 0.0f, 0.0f) : new Microsoft.Xna.Framework.Vector4(0.0f, 0.0f, 0.0f, 1f);
        }

        protected internal override float Opacity()
        {
            return -1f;
        }
        /// <summary>
        /// Crater kinds use the same fixed palette entries as GetTint; every other kind returns its
        /// surface weights as a color.
        /// </summary>
        protected internal override Microsoft.Xna.Framework.Color ShadeAt(float q)
        {
            if (GetKind() == Contracts.Kind.Option7 || GetKind() == Contracts.Kind.Option8)
            {
                return Profiles.AssetLibrary.colorPalette[91];
            }
            if (GetKind() == Contracts.Kind.Option6)
            {
                return Profiles.AssetLibrary.colorPalette[94];
            }
            return new Microsoft.Xna.Framework.Color(ComputeSurfaceWeights());
        }
        /// <summary>
        /// Entry is granted by the first rule that matches and denied only when none does: a
        /// boosted worker, any worker on Option6, a listed creature, or a BridgeSupport or
        /// UnitProperty child on this tile.
        /// </summary>
        public override bool CanEnter(Components.SceneObject q)
        {
            // TryGet fills t; a worker on a milk boost may enter any kind.
            if (Support.ObjectLookup.TryCast(q, out Gameplay.Worker t) && t.HasSpeedBoost())
            {
                return true;
            }
            // t is still set here when the cast succeeded without a boost, so any worker may enter
            // an Option6 tile.
            if (t != null && GetKind() == Contracts.Kind.Option6)
            {
                return true;
            }
            // Because && binds tighter than ||, BlobCreature may enter only Option4 tiles, while
            // SpawnArea, Duck, Snowman, Flamingo and Pufferfish are admitted on any kind.
            if (GetKind() == Contracts.Kind.Option4 && q is Wagons2.BlobCreature || q is SpawnArea || q is Wagons2.Duck || q is Wagons2.Snowman || q is Wagons2.Flamingo || q is Wagons2.Pufferfish)
            {
                return true;
            }
            if (FindChild<BridgeSupport>() != null)
            {
                return true;
            }
            if (FindChild<Gameplay.UnitProperty>() != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A null block is rejected; walkable kinds accept only Wood neighbours, and the rest
        /// accept only Stone.
        /// </summary>
        public override bool IsValidNeighbor(MaterialBlock q)
        {
            if (q == null)
            {
                return false;
            }
            return Contracts.BiomeExtensions.IsWalkable(GetKind()) && q.GetKind() == MaterialBlock.MaterialKind.Wood || !Contracts.BiomeExtensions.IsWalkable(GetKind()) && q.GetKind() == MaterialBlock.MaterialKind.Stone;
        }
        public override Rendering.RenderQuality Kind()
        {
            return Rendering.RenderQuality.Standard;
        }
        /// <summary>
        /// The tile counts as static until a BridgeSupport child is attached.
        /// </summary>
        public override bool IsStatic()
        {
            return FindChild<BridgeSupport>() == null;
        }
        /// <summary>
        /// The copy keeps kind, showGenerics and _direction, and takes the new cell when one is
        /// given. Its variant starts at -1, so it draws no crater mesh until Configure runs on it.
        /// </summary>
        public override Entities.WorldObject Clone(Discord.GridPoint2? q = default)
        {
            return new CraterTile(GetKind(), q.HasValue ? q.Value : Position3, showGenerics, _direction);
        }

        /// <summary>
        /// Clearing showGenerics makes later CreateOccupant calls return null.
        /// </summary>
        public void EnsureOccupant()
        {
            showGenerics = false;
        }
        /// <summary>
        /// A BridgeSupport child switches the tile to a bridge palette, falling back to Transparent
        /// for unlisted kinds. Without one, colors follow the kind, with Option5 and unlisted kinds
        /// Transparent. All non-transparent results pass through ConvertColorToGamma except the
        /// fixed bridge color for Option7 and Option8.
        /// </summary>
        public override Microsoft.Xna.Framework.Color TintColor()
        {
            if (FindChild<BridgeSupport>() != null)
            {
                switch (GetKind())
                {
                    case Contracts.Kind.Option1:
                    case Contracts.Kind.Option2:
                    case Contracts.Kind.Option3:
                        return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.colorPalette[13]);
                    case Contracts.Kind.Option4:
                        return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.colorPalette[17]);
                    case Contracts.Kind.Option7:
                    case Contracts.Kind.Option8:
                        return new Microsoft.Xna.Framework.Color(65, 54, 53);
                    case Contracts.Kind.Option5:
                        return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.colorPalette[11]);
                    default:
                        return Microsoft.Xna.Framework.Color.Transparent;
                }
            }
            switch (GetKind())
            {
                case Contracts.Kind.Option7:
                case Contracts.Kind.Option8:
                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.colorPalette[91]);
                case Contracts.Kind.Option1:
                case Contracts.Kind.Option2:
                case Contracts.Kind.Option3:
                    return Profiles.AssetLibrary.ConvertColorToGamma(new Microsoft.Xna.Framework.Color(0.109f, 0.8f, 0.58f));
                case Contracts.Kind.Option5:
                    return Microsoft.Xna.Framework.Color.Transparent;
                case Contracts.Kind.Option4:
                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(36));
                case Contracts.Kind.Option6:
                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(94));
                default:
                    return Microsoft.Xna.Framework.Color.Transparent;
            }
        }
    }
}
