/*
 * Models a physics-driven item whose behaviour comes from an ItemDefinition looked up by name. The
 * constructor sets a placeholder model and a 60-unit countdown, then LoadDefinition applies drag,
 * friction, mass, model, collider shape and scale. It falls back to a fixed model when the name
 * does not resolve, and a replicated name re-runs the same loading. Each Apply destroys a crate
 * that has no definition. It also starts and advances the lifetime, and on expiry replaces the
 * crate with a blast or a particle spawner. It removes the crate according to whether it lies in
 * the zoom area. When the definition asks for it, Apply bounces the crate off the four screen
 * edges in the XY plane.
 */
using Support;
using Protocols;
using Callbacks;
using Scripting;
using Interop2;
using Profiles;
using Layout;
using Presentation;
using Effects;
using Components;
using Game.Terrain;
using Statistics;

namespace Wagons2
{
	public sealed class Crate : PhysicsBody, IMovement, Scripting.IUpdatable
	{
		/// <summary>
		/// Created with 60 in the constructor, but restarted with the definition's TimeAlive on the
		/// first Apply.
		/// </summary>
		private Countdown lifetime;

		private ItemDefinition definition;

		private string modelName;

		private Microsoft.Xna.Framework.Vector3 spawnPosition;

		/// <summary>
		/// Only replicated through stateSender; nothing in this class reads it.
		/// </summary>
		private byte[] state;

		private Sender positionSender;

		private Sender spawnPositionSender;

		private Sender stateSender;

		private Sender modelNameSender;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(modelNameSender, positionSender, spawnPositionSender, stateSender, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override bool IsSolid
		{ get {
			// With no definition, the crate is neither solid nor movable.
			if (definition == null)
			{
				return false;
			}
			return !definition.DestroyOnNonBlueprint;
		} }

		public override bool IsMovable
		{ get {
			if (definition == null)
			{
				return false;
			}
			return !definition.DestroyOnBlueprint;
		} }

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		public void LoadDefinition(string name)
		{
			modelName = name;
			// Any result that is not an ItemDefinition is treated as a missing definition.
			definition = (GameContext.GetCurrent().GetScreenManager().LoadOrDefault(name, (string)null) as ItemDefinition);
			if (definition != null)
			{
				// Friction is passed to Drag, Restitution to Friction, and Mass to Mass.
				Drag(definition.Friction);
				Friction(definition.Restitution);
				Mass(definition.Mass);
				renderState = GetPrimaryService().LoadModel(definition.Model);
				if (definition.Ball)
				{
					// A ball gets a circle with radius BoundingBox.X. Any other item gets a
					// rectangle with sides X and Z and zero offsets.
					Collider().SetCircle(definition.BoundingBox.X);
				}
				else
				{
					Collider().InitRectangle(definition.BoundingBox.X, definition.BoundingBox.Z, 0f, 0f);
				}
				SetPosition(definition.Scale);
			}
			else
			{
				// Used only when the lookup failed. The definition stays null, so the next Apply
				// destroys the crate.
				renderState = GetPrimaryService().LoadModel("Cow_1");
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			// Position is read through Position() and written back through SetPosition.
			positionSender = LqFactory.Create<Microsoft.Xna.Framework.Vector3>(Priority.High, (Context entity) => (entity as Crate).Position(), delegate(Context entity, Microsoft.Xna.Framework.Vector3 value)
			{
				(entity as Crate).SetPosition(value);
			});
			stateSender = LqFactory.Create<byte[]>(Priority.High, (Context entity) => (entity as Crate).state, delegate(Context entity, byte[] value)
			{
				(entity as Crate).state = value;
			});
			spawnPositionSender = LqFactory.Create<Microsoft.Xna.Framework.Vector3>(Priority.High, (Context entity) => (entity as Crate).spawnPosition, delegate(Context entity, Microsoft.Xna.Framework.Vector3 value)
			{
				(entity as Crate).spawnPosition = value;
			});
			// A received name runs the full LoadDefinition, so it re-applies the physics settings,
			// model and collider on the receiving side.
			modelNameSender = LqFactory.Create<string>(Priority.High, (Context entity) => (entity as Crate).modelName, delegate(Context entity, string value)
			{
				(entity as Crate).LoadDefinition(value);
			});
		}

		public Crate(string name)
			: base(true, 0.1f, 1f, 0.2f, new Shape(0.5f), Priority.Medium, Switch.On)
		{
			modelName = name;
			lifetime = new Countdown(60f, Priority.Low, null, false);
			// This placeholder is replaced when LoadDefinition resolves the name. A null name
			// keeps it, and the first Apply destroys the crate.
			renderState = GameContext.GetCurrent().GetScreenManager().LoadModel("Crate_1");
			if (name != null)
			{
				LoadDefinition(name);
			}
		}

		public void Apply(UpdateContext context)
		{
			if (definition == null)
			{
				Destroy(false);
				return;
			}
			// The countdown is started once. Later calls only advance it through ApplyState.
			if (!lifetime.IsRunning)
			{
				lifetime.Restart(definition.TimeAlive);
			}
			lifetime.ApplyState(context);
			if (lifetime.IsExpired)
			{
				// A blast takes precedence over the particle effect. Both paths end by destroying
				// the crate.
				if (definition.ExplosionRadiusOnTimeover > 0)
				{
					AddChild(new DynamiteBlast(WorldPosition, definition.ExplosionRadiusOnTimeover));
				}
				else if (definition.DeleteWithParticleExplosion)
				{
					// Passes the definition's Id as the name, so the spawner looks up this same
					// definition and uses its Model and Scale.
					AddChild(new ModelSpawner(WorldPosition, Velocity(), definition.Id));
				}
				Destroy(false);
				return;
			}
			bool visible = IsInZoomArea;
			// DestroyOnNonBlueprint removes the crate outside the zoom area, and
			// DestroyOnBlueprint removes it inside.
			if ((!visible && definition.DestroyOnNonBlueprint) || (visible && definition.DestroyOnBlueprint))
			{
				Destroy(false);
				return;
			}
			if (definition.CollideWithScreenBorders)
			{
				// The four screen corners come from unprojecting clip-space points, where each
				// axis runs from -1 to 1.
				Microsoft.Xna.Framework.Vector3 topLeft = GameContext.GetCurrent().GetViewManager().Camera.Unproject(new Microsoft.Xna.Framework.Vector2(-1f, 1f));
				Microsoft.Xna.Framework.Vector3 topRight = GameContext.GetCurrent().GetViewManager().Camera.Unproject(new Microsoft.Xna.Framework.Vector2(1f, 1f));
				Microsoft.Xna.Framework.Vector3 bottomLeft = GameContext.GetCurrent().GetViewManager().Camera.Unproject(new Microsoft.Xna.Framework.Vector2(-1f, -1f));
				Microsoft.Xna.Framework.Vector3 bottomRight = GameContext.GetCurrent().GetViewManager().Camera.Unproject(new Microsoft.Xna.Framework.Vector2(1f, -1f));
				Microsoft.Xna.Framework.Vector3 current = Position2;
				Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2(current.X, current.Y);
				Microsoft.Xna.Framework.Vector3 currentVelocity = Velocity2();
				Microsoft.Xna.Framework.Vector2 velocity = new Microsoft.Xna.Framework.Vector2(currentVelocity.X, currentVelocity.Y);
				// The edges are checked in the order top-left to bottom-left, to bottom-right, to
				// top-right, and back to top-left. Each check clamps the result of the one before.
				// Z position and Z velocity are kept unchanged.
				ReflectOffEdge(ref position, topLeft, bottomLeft, ref velocity);
				ReflectOffEdge(ref position, bottomLeft, bottomRight, ref velocity);
				ReflectOffEdge(ref position, bottomRight, topRight, ref velocity);
				ReflectOffEdge(ref position, topRight, topLeft, ref velocity);
				(this as SceneNode).Position2 = new Microsoft.Xna.Framework.Vector3(position.X, position.Y, current.Z);
				Velocity(new Microsoft.Xna.Framework.Vector3(velocity.X, velocity.Y, currentVelocity.Z));
			}
		}

		/// <summary>
		/// The normal is the edge turned left and normalised, and a negative distance means the
		/// point lies past the edge. For example, an edge from (0,0) to (0,-10) gives normal (1,0).
		/// Position (-2,5) then has distance -2, so the velocity (-3,1) is mirrored to (3,1) and
		/// the position is pushed back to (0,5). Returns true when a reflection happened.
		/// </summary>
		private bool ReflectOffEdge(ref Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector3 start, Microsoft.Xna.Framework.Vector3 end, ref Microsoft.Xna.Framework.Vector2 velocity)
		{
			Microsoft.Xna.Framework.Vector3 edge = end - start;
			Microsoft.Xna.Framework.Vector2 normal = -Microsoft.Xna.Framework.Vector2.Normalize(new Microsoft.Xna.Framework.Vector2(edge.Y, -edge.X));
			Microsoft.Xna.Framework.Vector2 offset = new Microsoft.Xna.Framework.Vector2(position.X - start.X, position.Y - start.Y);
			float distance = Microsoft.Xna.Framework.Vector2.Dot(normal, offset);
			if (distance < 0f)
			{
				velocity -= 2f * (Microsoft.Xna.Framework.Vector2.Dot(velocity, normal) * normal);
				position -= distance * normal;
				return true;
			}
			return false;
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
		}
	}
}
