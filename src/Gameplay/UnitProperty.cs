/*
 * Physics body drawn as tunnel water, optionally with a TrackPiece entrance as a child. The model
 * chosen depends on whether the layer is underwater and whether the entrance has a connected rail.
 * It refuses every link, lets workers pass through, and reports itself to an optional PlayScene
 * watcher when attached. It can also spawn a chain of fixed TrackPieces into a train. Acorn, a
 * Cloud using the "Acorn_1" model, shares the file.
 */
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Gameplay
{
    public class UnitProperty : PhysicsBody, IStatisticsSource, IAffected, Entities.IKinematic
    {
        /// <summary>
        /// Set once the connected-rail model is loaded. ApplyTerrain clears it so Add can choose
        /// the model again.
        /// </summary>
        private bool waterShown = false;

        public PlayScene watcher;

        /// <summary>
        /// Limits the Z height choice in Add to its first call.
        /// </summary>
        private bool heightSet = false;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public UnitProperty(bool isFirst = false, bool cutOff = true) : base(false, 0f, 0.3f, 0.1f, new Shape(0.5f, 1f, 0.5f, 0f), Priority.High, Switch.On)
        {
            renderState = GameContext.GetCurrent().GetScreenManager().LoadModel("TunnelWater");
            if (isFirst)
            {
                // The first unit gets a fixed, unselectable "WaterEntrance" piece a quarter unit
                // up, with ends Left and Down. GetWaterEntity later finds it as the first
                // TrackPiece child.
                var porte = new TrackPiece();
                ((Context)this).AddChild((Context)porte);
                ((SceneNode)porte).Parent = this;
                porte.IsFixed = true;
                ((SceneObject)porte).Selectable = false;
                porte.SetLabel("WaterEntrance");
                ((SceneNode)porte).Position2 = new Vector3(0f, 0f, 0.25f);
                porte.SetEnds(PairFactory.Create(TrackPiece.Direction.Left, TrackPiece.Direction.Down));
            }

            ((SceneNode)this).PositionZ = 0;
            Settled = cutOff;
        }

        public TrackPiece GetWaterEntity()
        {
            // Null when the body has no TrackPiece child.
            return this.FindChild<TrackPiece>();
        }

        public SceneObject GetParent()
        {
            return GetWaterEntity();
        }

        public override bool TryLink(SceneObject q, bool r)
        {
            // TryLink, ResolveLink and CanLinkTo all refuse, so nothing can be linked to this
            // body.
            return false;
        }

        public override SceneObject ResolveLink(SceneObject q, bool r)
        {
            return null;
        }

        public override bool CanLinkTo(SceneObject q)
        {
            return false;
        }

        protected override void ApplyTerrain()
        {
            base.ApplyTerrain();

            waterShown = false;

            // The Option6 layer gets the underwater model; every other layer gets the plain one.
            if (((SceneObject)this).GetLayer() == Kind.Option6)
            {
                renderState = GameContext.GetCurrent().GetScreenManager().LoadModel("TunnelWater_Underwater");
            }
            else
            {
                renderState = GameContext.GetCurrent().GetScreenManager().LoadModel("TunnelWater");
            }

            TrackPiece porte = GetWaterEntity();
            // After the terrain is applied, the entrance is lowered to just above the surface.
            if (porte != null)
            {
                ((SceneNode)porte).PositionZ = 0.005f;
            }
        }

        public override void Add(FrameContext q)
        {
            base.Add(q);

            if (!heightSet)
            {
                heightSet = true;
                // Inside a CraterTile the water sits at Z 0; anywhere else it sits 0.3 lower.
                if (this.Parent is CraterTile)
                {
                    ((SceneNode)this).PositionZ = 0;
                }
                else
                {
                    ((SceneNode)this).PositionZ = -0.3f;
                }
            }

            if (!waterShown)
            {
                // The model changes to the "_1" variant only once the entrance has a connected
                // rail. Without an entrance the check is false and the model stays as it is.
                bool connected = GetWaterEntity()?.ConnectedRail != null;
                if (connected)
                {
                    if (((SceneObject)this).GetLayer() == Kind.Option6)
                    {
                        renderState = GameContext.GetCurrent().GetScreenManager().LoadModel("TunnelWater_1_Underwater");
                    }
                    else
                    {
                        renderState = GameContext.GetCurrent().GetScreenManager().LoadModel("TunnelWater_1");
                    }
                    waterShown = true;
                }
            }
        }

        protected override void AttachChildren(bool q)
        {
            base.AttachChildren(q);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Skipped when no watcher is set.
            watcher?.AssignUnit(this);
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override void Stop()
        {
            base.Stop();
            foreach (IMovable item in this.Children)
            {
                // Children to the right of the origin (X > 0) drop to Z -1; the others keep their
                // height.
                if (item.Position().X > 0)
                {
                    (item as SceneNode).PositionZ = -1f;
                }
            }
        }

        public override bool Collides(IEntity q)
        {
            // Workers never collide with the water; other entities go to the base check.
            if (q is Worker)
            {
                return false;
            }

            return base.Collides(q);
        }

        internal TrackPiece SpawnWaterChain(int count, Train train)
        {
            TrackPiece porte = GetWaterEntity();
            TrackPiece result = null;
            // Builds count pieces, the first at Y 1 and the rest at Y 100, all one unit below.
            // Each piece copies the entrance's ends and is appended to train. Returns the last
            // piece, or null when count is 0 or less.
            for (int i = 0; i < count; i++)
            {
                result = new TrackPiece();
                ((SceneNode)result).Parent = (IMovable)this;
                if (i == 0)
                {
                    ((SceneNode)result).Position2 = new Vector3(0f, 1f, -1f);
                }
                else
                {
                    ((SceneNode)result).Position2 = new Vector3(0f, 100f, -1f);
                }
                result.IsFixed = true;
                ((SceneObject)result).Selectable = false;
                result.SetEnds(porte.GetEnds());
                ((Context)this).AddChild((Context)result);
                train.TryAppendCar(result, true, true);
            }
            return result;
        }
    }

    public class Acorn : Cloud
    {
        /// <summary>
        /// A Cloud with the "Acorn_1" model.
        /// </summary>
        public Acorn() : base("Acorn_1")
        {
        }
    }
}
