/*
 * Gives a terrain tile at elevation 0 whose kind sets its colour, render quality, starting stage
 * and layer model, plus a variant flag with its own notifier. Option3 and Option5 tiles start with
 * one stage, and every later kind change resets the stage through ApplyModel. Variant tiles get an
 * occupant from CreateOccupant and, for Option3 and Option5, drop their top face. Serialize writes
 * the variant notifier first, then all the base notifiers and Slot.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Layout;
using Profiles;
using Rendering;
using Scripting;
namespace Game.Terrain {
    public class TerrainTile : WorldObject, IComposite, IAnimatable, Scripting.IUpdatable, IRenderVisitor {
        protected Sender stateNotifier;
        private bool variant;

        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(stateNotifier, offsetXNotifier, offsetYNotifier, positionNotifier, kindNotifier, lockNotifier, hiddenNotifier, visibleNotifier, stageNotifier, (Sender)Slot);
        }

        /// <summary>
        /// Defaults to a non-variant Option1 tile at cell (0,0).
        /// </summary>
        public TerrainTile() : this(Contracts.Kind.Option1, (GridPoint2)PairFactory.Create<int, int>(0, 0), false) {}

        public override void Initialize() {
            base.Initialize();
            // The state notifier reads the variant flag through Attach and writes it through
            // SetVariant.
            stateNotifier=LqFactory.Create<bool>(Priority.High, context => (context as TerrainTile).Attach(), (context, value) => (context as TerrainTile).SetVariant(value));
        }

        public TerrainTile(Kind kind, GridPoint2 position, bool isVariant = false) : base(kind, position) {
            if(kind==Contracts.Kind.Option3||kind==Contracts.Kind.Option5)
                SetStage(1);

            SetVariant(isVariant);
        }

        /// <summary>
        /// Hides WorldObject.Attach with new, so on a TerrainTile reference this returns the
        /// variant flag, while a call through a WorldObject reference still runs the base occupant
        /// logic.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public new bool Attach() {
            return variant;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetVariant(bool value) {
            variant=value;
            stateNotifier.Remove(this);
        }

        public override float GetSpeedMultiplier() {
            // Only a non-variant Option3 tile with no stage gets 0.9; all others use the base
            // rule.
            if(GetKind()==Contracts.Kind.Option3&&!Attach()&&stage==0)
                return 0.9f;
            else
                return base.GetSpeedMultiplier();
        }

        /// <summary>
        /// Variant Option3 and Option5 tiles keep their walls but lose the top face, and Option2
        /// tiles draw nothing.
        /// </summary>
        public override void DrawFaces(MeshBuilder builder, bool drawLeft, bool drawFront, bool drawTop, FlagSet flags, int index) {
            if(Attach()) {
                if(GetKind()==Contracts.Kind.Option3||GetKind()==Contracts.Kind.Option5)
                    drawTop=false;
            }

            if(GetKind()==Contracts.Kind.Option2)
                return;
            else
                base.DrawFaces(builder, drawLeft, drawFront, drawTop, flags, index);
        }

        protected override SceneObject CreateOccupant() {
            // Only variant tiles get an occupant: kinds with snow get GrassTile2, the rest get
            // ParamSetting.
            if(Attach()) {
                if(BiomeExtensions.HasSnow(GetKind()))
                    return new GrassTile2(GetKind());
                else
                    return new ParamSetting(GetKind());
            }

            return null;
        }

        public override float Elevation() {
            return 0f;
        }

        protected internal override Color GetTint() {
            // With a ParamSetting as the first child, the decoration tint applies; otherwise the
            // tile shows its kind colour.
            if(Child!=null&&Child is ParamSetting)
                return base.GetTint();
            else {
                return KindColor(GetKind());
            }
        }

        public static Color KindColor(Kind kind) {
            // Option2 and Option6 share a colour, as do Option7 and Option8; any kind not listed
            // falls back to GrassGreen.
            switch(kind) {
                case Contracts.Kind.Option1:
                    return AssetLibrary.colorPalette[1];
                case Contracts.Kind.Option2:
                    return AssetLibrary.colorPalette[31];
                case Contracts.Kind.Option3:
                    return AssetLibrary.colorPalette[39];
                case Contracts.Kind.Option4:
                    return AssetLibrary.colorPalette[34];
                case Contracts.Kind.Option5:
                    return AssetLibrary.colorPalette[56];
                case Contracts.Kind.Option7:
                    return AssetLibrary.colorPalette[87];
                case Contracts.Kind.Option6:
                    return AssetLibrary.colorPalette[31];
                case Contracts.Kind.Option8:
                    return AssetLibrary.colorPalette[87];
                default:
                    return Palette.GrassGreen;
            }
        }

        protected internal override float Opacity() {
            // A negative opacity means DrawWall never splits walls for this tile.
            return -1;
        }

        protected internal override Color ShadeAt(float height) {
            // Walls use the same tint as the top, whatever the height.
            return this.GetTint();
        }

        public override bool CanEnter(SceneObject visitor) {
            return true;
        }

        public override RenderQuality Kind() {
            // Option3 is High, Option2 and Option4 are Medium, and every other kind is Low.
            switch(GetKind()) {
                case Contracts.Kind.Option1:
                    return RenderQuality.Low;
                case Contracts.Kind.Option2:
                    return RenderQuality.Medium;
                case Contracts.Kind.Option3:
                    return RenderQuality.High;
                case Contracts.Kind.Option4:
                    return RenderQuality.Medium;
            }

            return RenderQuality.Low;
        }

        public override void IncrementStage() {
            int currentStage=GetStage();
            this.SetStage(currentStage+1);
        }

        protected override void ApplyModel() {
            base.ApplyModel();
            // Each kind change resets the stage to 1 for Option3 and Option5 and to 0 for the
            // rest, dropping any stage built up.
            if(GetKind()==Contracts.Kind.Option3||GetKind()==Contracts.Kind.Option5)
                this.SetStage(1);
            else
                this.SetStage(0);
        }

        public override WorldObject Clone(GridPoint2? position = null) {
            // The copy keeps the kind, variant flag, Hidden and Locked, and takes the given cell
            // or this one. Its stage is the kind's starting stage, and only an OptionSetting
            // occupant is replaced by a fresh one.
            TerrainTile copy=new TerrainTile(GetKind(), position.HasValue?position.Value:Position3, Attach());

            if(Occupant is OptionSetting)
                copy.Occupant=new OptionSetting();

            copy.Hidden=Hidden;
            copy.Locked=Locked;
            return copy;
        }

        public override Color TintColor() {
            // Gamma-converted kind colour, ignoring any decoration tint.
            return AssetLibrary.ConvertColorToGamma(KindColor(GetKind()));
        }
    }
}
