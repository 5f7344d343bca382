/*
 * Defines a grid world object that draws no faces, reports elevation -100 and lets only boosted
 * workers enter. Attach returns one shared default instance and SetKind returns one cached
 * instance per kind, while Clone always builds a new object. Serialize pushes the notifiers and
 * the slot, cast to Profiles.Sender, in a fixed order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Screens
{
    public class BlockObject : Entities.WorldObject {
        public override void Serialize(ref Callbacks.LqBuffer buffer) {
            buffer.PushAll(offsetXNotifier, offsetYNotifier, positionNotifier, kindNotifier, lockNotifier, hiddenNotifier, visibleNotifier, stageNotifier, (Profiles.Sender)Slot);
        }
        public BlockObject()
            : this(
                Contracts.Kind.Option1,
                new Discord.GridPoint2(0, 0)
            ) {
        }
        public BlockObject(Contracts.Kind kind, Discord.GridPoint2 position)
            : base(kind, position) {
        }
        public static BlockObject Attach() {
            return defaultInstance;
        }
        /// <summary>
        /// Builds the instance for a kind at (0, 0) on first request and returns that same object
        /// afterwards. The cache has ten slots, so a kind whose integer value is negative or 10 or
        /// more throws IndexOutOfRangeException.
        /// </summary>
        public static BlockObject SetKind(Contracts.Kind kind) {
            if (instancesByKind[(int)kind] == null) {
                instancesByKind[(int)kind] = new BlockObject(kind, new Discord.GridPoint2(0, 0));
            }
            return instancesByKind[(int)kind];
        }
        protected override Components.SceneObject CreateOccupant() {
            return null;
        }
        public override float Elevation() {
            return -100;
        }
        /// <summary>
        /// Clears any flag set passed in, then calls the base with all three face switches off,
        /// whatever the caller asked for.
        /// </summary>
        public override void DrawFaces(Discord.MeshBuilder mesh, bool drawTop = false, bool drawSides = false, bool drawBottom = false, Profiles.FlagSet flags = null, int stage = 0) {
            flags?.Clear();
            base.DrawFaces(mesh, false, false, false, flags, stage);
        }
        public override bool CanEnter(Components.SceneObject other) {
            // Null, non-workers and workers without a milk boost are all refused.
            return (other as Gameplay.Worker)?.HasSpeedBoost() ?? false;
        }
        protected internal override float Opacity() {
            // No faces are drawn, so walls never split at a height.
            return -1;
        }
        /// <summary>
        /// Ignores the height and returns the tint.
        /// </summary>
        protected internal override Color ShadeAt(float height) {
            return this.GetTint();
        }
        public override Rendering.RenderQuality Kind() {
            return Rendering.RenderQuality.Block;
        }
        public override bool IsStatic() {
            return true;
        }
        /// <summary>
        /// Keeps the kind and falls back to Position3 when no position is given.
        /// </summary>
        public override Entities.WorldObject Clone(Discord.GridPoint2? position = null) {
            return new BlockObject(GetKind(), position ?? Position3);
        }
        public override Color TintColor() {
            return Color.Transparent;
        }
        /// <summary>
        /// Sits at (-1, -1), unlike the instances SetKind creates at (0, 0).
        /// </summary>
        private static readonly BlockObject defaultInstance = new BlockObject(Contracts.Kind.Option1, new Discord.GridPoint2(-1, -1));
        private static BlockObject[] instancesByKind = new BlockObject[10];
    }
}
