/*
 * A physics body whose model follows its Kind layer. ApplyTerrain picks a station model for each
 * kind, randomly between two for some kinds, and for Option6 by whether the body is activated.
 * ApplyState sets that flag and reloads the model, and an Option6 that is not activated lets
 * workers pass through. A Floppy child is moved above the model each time the model is reloaded.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Entities;
using Game.Terrain;
using Layout;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Support;

namespace Gameplay
{
	public class Character : PhysicsBody, Scripting.IUpdatable, lU, IKinematic, IRenderVisitor
	{
		private ModelAsset maskModel;

		private Loader random;

		private bool activated;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override bool IsAlwaysVisible()
		{
			return true;
		}

		public void ApplyState(bool value)
		{
			activated = value;
			ApplyTerrain();
			if (IsMaster)
			{
				// Because of |=, Settled can only be set here, never cleared, and only on the
				// master instance.
				Settled |= value;
			}
		}

		public bool IsActivated()
		{
			return activated;
		}

		public Character()
			: this(Kind.Option1)
		{
		}

		public Character(Kind kind)
			: base(false, 0f, 0.3f, 0.1f, new Shape(1f, 1f, 0f, 0f), Priority.High, Switch.On)
		{
			random = new Loader();
			SetLayer(kind);
			ApplyTerrain();
			movement.Duration = 99f;
		}

		protected override void AttachChildren(bool value)
		{
			base.AttachChildren(value);
			WorldObject worldObject;
			// An Option6 station hides the parent object and clears Settled only when the lookup
			// finds that parent and IsMaster holds.
			if (GetLayer() == Kind.Option6 && ObjectLookup.TryCast(Parent, out worldObject) && IsMaster)
			{
				worldObject.Hidden = true;
				Settled = false;
			}
		}

		public override bool Collides(IEntity other)
		{
			// An Option6 that is not activated does not collide with workers; every other case
			// uses the base check.
			if (!IsActivated() && GetLayer() == Kind.Option6 && other is Worker)
			{
				return false;
			}
			return base.Collides(other);
		}

		protected override void ApplyTerrain()
		{
			base.ApplyTerrain();
			switch (GetLayer())
			{
			case Kind.Option2:
				// Each ApplyTerrain call rolls again, so Option2 and the taipei default can change
				// model on every ApplyState.
				if (random.NextDouble() < 0.5)
				{
					renderState = GetPrimaryService().LoadModel("Station_2");
				}
				else
				{
					renderState = GetPrimaryService().LoadModel("Station_3");
				}
				break;
			case Kind.Option3:
				renderState = GetPrimaryService().LoadModel("Station_4");
				break;
			case Kind.Option4:
				renderState = GetPrimaryService().LoadModel("Station_5");
				break;
			case Kind.Option5:
				renderState = GetPrimaryService().LoadModel("Station_6");
				break;
			case Kind.Option6:
				if (IsActivated())
				{
					renderState = GetPrimaryService().LoadModel("Station_7");
				}
				else
				{
					renderState = GetPrimaryService().LoadModel("Station_7_Ball");
				}
				break;
			case Kind.Option7:
				renderState = GetPrimaryService().LoadModel("Station_8");
				break;
			case Kind.Option8:
				renderState = GetPrimaryService().LoadModel("Station_8");
				break;
			default:
				if (GameContext.GetCurrent().GetSettings().GetBool("taipei", false))
				{
					if (random.NextDouble() < 0.5)
					{
						renderState = GetPrimaryService().LoadModel("Station_101");
					}
					else
					{
						renderState = GetPrimaryService().LoadModel("Station_102");
					}
				}
				else
				{
					renderState = GetPrimaryService().LoadModel("Station_1");
				}
				break;
			}
			if (renderState.GetMesh() != null)
			{
				renderState.GetMesh().IsSelectable = true;
			}
			maskModel = GetPrimaryService().LoadModel("Station_mask");
			Floppy floppy = this.FindChild<Floppy>();
			if (floppy != null)
			{
				floppy.PlaceAbove(this);
			}
		}

		public void SpawnCoinDropper()
		{
			// The dropper starts at the model's top, offset by (-0.5, 0, -1). With WorldPosition
			// (2, 3, 0) and height 2, that gives (1.5, 3, 1).
			AddChild((Context)new CoinDropper(WorldPosition + new Vector3(0f, 0f, renderState.GetHeight()) + new Vector3(-0.5f, 0f, -1f)));
		}

		public void ShowMarker()
		{
			// The marker is placed above the model at the next ApplyTerrain, which repositions the
			// Floppy child it finds.
			Floppy floppy = new Floppy();
			floppy.Parent = this;
			AddChild((Context)floppy);
		}
	}
}
