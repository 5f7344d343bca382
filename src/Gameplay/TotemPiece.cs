/*
 * Renders a spinning totem scene part whose model is picked from its terrain layer. During
 * SceneRenderer's shop-receiver pass, each frame it draws a close-animation render and then an
 * open-animation render, under two different Permissions combinations.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Gameplay
{
    public class TotemPiece : Game.Terrain.ScrewPart, Statistics.IDrawable, Game.Terrain.IShopReceiver, Entities.IEntityMover, Layout.IAnimatable, Scripting.IUpdatable
    {
        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender)Slot);
        }

        public TotemPiece()
        {
            // The model starts as Totem_1 until ApplyTerrain picks the layer-specific one.
            renderState = GetPrimaryService().LoadModel("Totem_1");
            ScrewBody.SetMode(Contracts.ParticleEmitter.EmitterMode.Swirl);
        }

        /// <summary>
        /// Maps the layer to model numbers 1 to 7, with Option7 using 6 and Option6 using 7; any
        /// other layer keeps index 0 and loads Totem_0. The animation starts only if the model has
        /// any.
        /// </summary>
        protected override void ApplyTerrain()
        {
            base.ApplyTerrain();
            int index = 0;
            switch (GetLayer())
            {
                case Contracts.Kind.Option1:
                    index = 1;
                    break;
                case Contracts.Kind.Option2:
                    index = 2;
                    break;
                case Contracts.Kind.Option3:
                    index = 3;
                    break;
                case Contracts.Kind.Option4:
                    index = 4;
                    break;
                case Contracts.Kind.Option5:
                    index = 5;
                    break;
                case Contracts.Kind.Option7:
                    index = 6;
                    break;
                case Contracts.Kind.Option6:
                    index = 7;
                    break;
            }
            renderState = GetPrimaryService().LoadModel("Totem_" + index);
            if (renderState.GetAnimationCount() != 0)
            {
                renderState.SetPlaying(true);
            }
        }

        /// <summary>
        /// Holds Z at 0.25 and adds the frame's elapsed seconds to the Z rotation, so it turns one
        /// unit per second. InvalidateMatrix is needed so the TransformMatrix used when drawing
        /// reflects this change.
        /// </summary>
        public override void Add(Interop2.FrameContext context)
        {
            base.Add(context);
            position.Z = 0.25f;
            rotation.Z += 1f * (float)context.Time.ElapsedGameTime.TotalSeconds;
            InvalidateMatrix();
            ScrewBody.Update(context, true);
            renderState.Update(context.Time);
        }

        public override void Remove(Interop2.FrameContext context)
        {
            base.Remove(context);
            ScrewBody.Draw(context.Input2);
        }

        public int GetRenderLayer()
        {
            // Always 1, so every totem falls into the same layer group in
            // SceneRenderer.RenderScene.
            return 1;
        }

        public void PlayOpenAnimation(Interop2.FrameContext context)
        {
            renderState.Draw(TransformMatrix, context.Input2, Contracts.Permissions.Combo139);
        }

        public void PlayCloseAnimation(Interop2.FrameContext context)
        {
            renderState.Draw(TransformMatrix, context.Input2, Contracts.Permissions.Combo72);
        }
    }
}
