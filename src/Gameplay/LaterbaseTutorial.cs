/*
 * Defines two tile kinds for the world grid. CellView is a HardRock in cell mode whose CellMask
 * state is read and written through a sender built in Initialize, so Initialize must run before
 * Serialize, which pushes that sender first. Each DrawFaces call rebuilds the cell geometry from
 * State and collects surrounding mesh and matrix pairs, and Remove draws those same pairs again.
 * EmptyTile is a hidden, transparent WorldObject that lets any object enter, reports zero
 * elevation and draws with its flags cleared.
 */
namespace Gameplay
{
    using System;
    using System.Collections.Generic;
    using Callbacks;
    using Components;
    using Contracts;
    using Discord;
    using Game.Terrain;
    using Interop2;
    using Layout;
    using Microsoft.Xna.Framework;
    using Profiles;
    using Rendering;
    using Scripting;
    
    public class CellView : global::Game.Terrain.HardRock, IComposite, IAnimatable, Scripting.IUpdatable, IRenderVisitor
    {
        public global::Game.Terrain.HardRock.CellMask State;
        /// <summary>
        /// Null until Initialize assigns it.
        /// </summary>
        private Sender stateSender;
        /// <summary>
        /// Emptied at the start of every DrawFaces and handed to BuildCells, so it holds only pairs
        /// from the latest draw; Remove walks it.
        /// </summary>
        private List<Tuple<MeshNode, Matrix>> influencingSurrounding = new List<Tuple<MeshNode, Matrix>>();
        
        public CellView()
        { 
            this.IsCellMode = true;
        }

        public override void Initialize()
        {
            base.Initialize();

            // The getter and setter cast the context to CellView, so the sender reaches State on
            // whichever CellView it is given; it is created after base.Initialize and tied to
            // animationClock.
            this.stateSender = LqFactory.Create<global::Game.Terrain.HardRock.CellMask>(
                this.animationClock,
                context => (context as CellView).State,
                (context, value) => (context as CellView).State = value
            ); 
        }

        public override void Serialize(ref LqBuffer buffer)
        {
            // State goes first, then height and visibility, then the same notifier sequence
            // EmptyTile pushes, with the slot last.
            buffer.PushAll(this.stateSender, this.HeightProperty, this.VisibleProperty, this.offsetXNotifier, this.offsetYNotifier, this.positionNotifier, this.kindNotifier, this.lockNotifier, this.hiddenNotifier, this.visibleNotifier, this.stageNotifier, (Sender)this.Slot);
        }

        public override void DrawFaces(MeshBuilder mesh, bool swapViewport, bool drawDebugOverlays, bool performUpdate, FlagSet flags, int renderIdx)
        {
            this.isCellSet = true;
            influencingSurrounding.Clear();

            // The layer of this tile's kind is appended to "Cell_" to name the element.
            string elementName = "Cell_" + BiomeExtensions.GetLayer(this.GetKind()).ToString();
            // Whatever BuildCells returns becomes the base height; the surrounding list is handed
            // over empty.
            this.SetBaseHeight(global::Game.Terrain.HardRock.CellBuilder.BuildCells(this.Position3, null, this.influencingSurrounding, this.TransformMatrix, this.CellInfo, elementName, this.State));

            // The shorter overload runs only after the base height is set; flags and renderIdx are
            // not passed on.
            this.DrawFaces(mesh, swapViewport, drawDebugOverlays, performUpdate);
        }

        public override void Remove(FrameContext graphicsState)
        {
            for(int i = 0; i < influencingSurrounding.Count; ++i)
            {
                var element = influencingSurrounding[i];
                // If DrawFaces has not run, the list is empty and nothing is drawn.
                element.Item1.Draw(element.Item2, graphicsState.Input2, Permissions.Option8);
            }
        }
    }
}
namespace Screens
{
    using Callbacks;
    using Components;
    using Discord;
    using Entities;
    using Microsoft.Xna.Framework;
    using Profiles;
    using Rendering;

    /// <summary>
    /// An invisible, transparent tile that anything may enter.
    /// </summary>
    internal class EmptyTile : WorldObject
    {
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(this.offsetXNotifier, this.offsetYNotifier, this.positionNotifier, this.kindNotifier, this.lockNotifier, this.hiddenNotifier, this.visibleNotifier, this.stageNotifier, (Sender)this.Slot);
        }

        public override WorldObject Clone(GridPoint2? loc = null)
        {
            // A null loc clones in place, at this tile's Position3.
            return new EmptyTile(loc.HasValue ? loc.Value : this.Position3);
        }

        public override bool CanEnter(SceneObject entity)
        {
            return true;
        }

        public override float Elevation()
        {
            return 0f;
        }

        protected internal override float Opacity()
        {
            return -1f;
        }

        protected internal override Color ShadeAt(float height)
        {
            return this.GetTint();
        }

        public override void DrawFaces(MeshBuilder mesh, bool applyWVP, bool drawDebugOverlays, bool renderTracks, FlagSet flags, int layer)
        {
            // Flags are cleared and all three options forced false, whatever the caller passed;
            // only layer is forwarded.
            flags.Clear();
            base.DrawFaces(mesh, false, false, false, flags, layer);
        }

        protected internal override Color GetTint()
        {
            return Color.Transparent;
        }

        public override RenderQuality Kind()
        {
            return RenderQuality.BackgroundEffect;
        }

        public override Color TintColor()
        {
            return Color.Transparent;
        }

        public EmptyTile(GridPoint2 loc) : base(Contracts.Kind.Option0, loc)
        {
            this.Hidden = true;
        }
    }
}
