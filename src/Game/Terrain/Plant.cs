/*
 * Models a plant tile whose look depends on its kind and a TreeOrigin value. Initialize creates
 * synced properties for the origin and the tint, and Serialize pushes them ahead of the base
 * notifiers. ApplyModel and CreateOccupant take the tint from a Gameplay.PropertyState built from
 * origin and kind. ApplyModel caches that tint per pair in a static dictionary shared by all
 * plants. Option3 and Option5 start at stage 1, and Remove acts only above stage 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Game.Terrain {
    public class Plant : Entities.WorldObject, Components.IComposite, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor {
        /// <summary>
        /// Read by Attach and written by SetKind. Together with the kind it selects the
        /// PropertyState and so the tint.
        /// </summary>
        private Gameplay.PropertyState.TreeOrigin treeOrigin;
        // The cell flag Rock keeps as isCellSet; nothing sets it for a plant yet.
        private bool DCS;
        /// <summary>
        /// Carries the origin as a byte and casts it back to TreeOrigin on write.
        /// </summary>
        protected Profiles.Sender GrowthProperty;
        /// <summary>
        /// Reads and writes the tint field directly, without SetTint.
        /// </summary>
        protected Profiles.Sender TintProperty;
        public override void Serialize(ref Callbacks.LqBuffer q) {
            q.PushAll(GrowthProperty, TintProperty, offsetXNotifier, offsetYNotifier, positionNotifier, kindNotifier, lockNotifier, hiddenNotifier, visibleNotifier, stageNotifier, Slot);
        }
        public Gameplay.PropertyState.TreeOrigin Attach() {
            return treeOrigin;
        }
        public void SetKind(Gameplay.PropertyState.TreeOrigin q) {
            treeOrigin = q;
        }
        public Color EnsureOccupant() {
            return tint;
        }
        public void SetTint(Color q) {
            tint = q;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Plant"/>
        /// </summary>
        public Plant()
            : this(Contracts.Kind.Option1, (Discord.GridPoint2)Effects.PairFactory.Create<int, int>(0, 0), Gameplay.PropertyState.TreeOrigin.Planted) {
        }
        
        public override void Initialize() {
            base.Initialize();
            this.GrowthProperty = Callbacks.LqFactory.Create<byte>(Callbacks.Priority.High, new Callbacks.ValueFactory<byte>((Scripting.Context q) => (byte)((Plant)q).Attach()), new Callbacks.ItemHandler<byte>((Scripting.Context q, byte r) => ((Plant)q).SetKind((Gameplay.PropertyState.TreeOrigin)r)));
            this.TintProperty = Callbacks.LqFactory.Create<Microsoft.Xna.Framework.Color>(Callbacks.Priority.High, new Callbacks.ValueFactory<Color>((Scripting.Context q) => ((Plant)q).tint), new Callbacks.ItemHandler<Color>((Scripting.Context q, Color r) => ((Plant)q).tint = r));
        }

        /// <summary>
        /// White until ApplyModel or CreateOccupant replaces it.
        /// </summary>
        Color tint = Color.White;
        /// <summary>
        /// Initializes a new instance of <see cref="Plant"/>
        /// </summary>
        public Plant(Contracts.Kind landscapeType, Discord.GridPoint2 position, Gameplay.PropertyState.TreeOrigin spaceBallType)
            : base(landscapeType, position) {
            SetKind(spaceBallType);
            // ApplyModel applies the same stage rule again.
            if ((landscapeType == Contracts.Kind.Option3) || (landscapeType == Contracts.Kind.Option5))
            {
                SetStage(1);
            }
        }

        public override void Remove(Interop2.FrameContext q) {
            // At stage 0 the removal request is ignored.
            if (this.stage > 0) {
                base.Remove(q);
            }
        }
        protected override Components.SceneObject CreateOccupant() {
            var sb = new Gameplay.PropertyState(Attach(), GetKind());
            // The occupant's TintOverride also becomes this plant's tint.
            tint = sb.RenderState.TintOverride.Value;
            return sb;
        }

        public override float Elevation() {
            return 0f;
        }
        protected internal override float Opacity() {
            return -1f;
        }

        protected override void ApplyModel() {
            base.ApplyModel();
            if ((GetKind() == Contracts.Kind.Option3) || (GetKind() == Contracts.Kind.Option5))
            {
                SetStage(1);
            }
            // On a cache miss, a PropertyState is built only to read its tint, and the result then
            // serves every later plant with the same (kind, origin) pair.
            var key = Effects.PairFactory.Create(GetKind(), Attach());
            if (tintCache.ContainsKey(key)) {
                tint = tintCache[key];
                return;
            }
            tint = new Gameplay.PropertyState(Attach(), GetKind()).RenderState.TintOverride.Value;
            tintCache[key] = tint;
        }

        protected internal override Color ShadeAt(float q) {
            // Ignores q.
            return GetTintColor();
        }
        public override bool CanEnter(Components.SceneObject q) {
            return true;
        }

        protected internal override Color GetTint() {
            return tint;
        }

        public override Rendering.RenderQuality Kind() {
            // Option2 and Option4 render at Medium, Option3 at High, and all other kinds at Low.
            switch (GetKind()) {
                case Contracts.Kind.Option2:

                    return Rendering.RenderQuality.Medium;
                case Contracts.Kind.Option3:

                    return Rendering.RenderQuality.High;
                case Contracts.Kind.Option4:

                    return Rendering.RenderQuality.Medium;
            }
            return Rendering.RenderQuality.Low;
        }

        public override Entities.WorldObject Clone(Discord.GridPoint2? q = null) {
            // Only kind, position (q when given) and origin are passed, not tint or stage.
            return new Plant(GetKind(), q.HasValue ? q.Value : Position3, Attach());
        }

        public override void IncrementStage() {
            int clouds = GetStage();
            SetStage(clouds + 1);
        }

        public override Color TintColor() {
            var sb = FindChild<Gameplay.PropertyState>();
            // Falls back to the kind colour only while DCS is set and there is no PropertyState
            // child or it is fully chopped.
            if (DCS && (((sb == null) || sb.IsFullyChopped))) {
                return Profiles.AssetLibrary.ConvertColorToGamma(TerrainTile.KindColor(GetKind()));
            }
            // Option1 and Option3 share one palette entry, as do Option2, Option7 and Option8. An
            // unlisted kind gets plain green.
            switch (GetKind()) {
                case Contracts.Kind.Option1:

                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(2));
                case Contracts.Kind.Option2:

                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(10));
                case Contracts.Kind.Option3:
                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(2));
                
                case Contracts.Kind.Option4:

                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(35));
                case Contracts.Kind.Option5:
                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(6));
                case Contracts.Kind.Option7:
                case Contracts.Kind.Option8:

                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(10));
                case Contracts.Kind.Option6:

                    return Profiles.AssetLibrary.ConvertColorToGamma(Profiles.AssetLibrary.PaletteColorOf(16));
            }

            return Color.Green;
        }
        static Dictionary<Effects.Pair<Contracts.Kind, Gameplay.PropertyState.TreeOrigin>, Color> tintCache = new Dictionary<Effects.Pair<Contracts.Kind, Gameplay.PropertyState.TreeOrigin>, Color>();
    }
    }
