/*
 * Models a falling meteor: it spawns at a fixed height, moves along its heading each update, hits
 * nearby objects, and on dropping below zero height turns surrounding tiles into craters, adds an
 * explosion and destroys itself. Apply drives everything. On the master instance it moves the
 * meteor. An area query then passes each nearby entity through TryHitCandidate to HitObject.
 * ForEachTileInRange feeds tiles to ApplyImpulse and, at impact, to AbsorbTarget. The nested
 * ColorBurst and BlockDrop are one-shot effects that start a particle emitter on their first
 * Resize call and then destroy themselves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using App.Contracts;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Interop2;
using Layout;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Screens;
using Statistics;
using Support;

namespace Gameplay
{
	public class Meteor : SceneObject, IMovement, Scripting.IUpdatable, IEntity, IMovable, IEntityPlacer, IAnimatable, IRenderVisitor
	{
		public const float Speed = 1f;
		/// <summary>
		/// Collision radius per unit of X scale; a scale.X of 1 gives a radius of 0.9.
		/// </summary>
		private const float RadiusFactor = 0.9f;
		/// <summary>
		/// Every meteor starts at this Z, whatever Z the start point had.
		/// </summary>
		public static float InitialHeight = 10f;

		private ColliderManager colliders;
		protected Sender heightBinding;
		private bool hasImpacted;
		/// <summary>
		/// Unit length after construction, unless the heading was zero, in which case Apply adds
		/// nothing to the position.
		/// </summary>
		public Vector3 Direction;
		private Profiles.Shape hitShape;
		private Contracts.ParticleEmitter emitter;
		public float radius;
		public float searchRadius;
		private ModelAsset innerModel;
		private bool unusedFlag;
		private readonly List<ParticleSlot> trackedParts = new List<ParticleSlot>();
		private Protocols.Countdown cooldown = new Protocols.Countdown(0.5f, Priority.Low, null, false);
		/// <summary>
		/// Targets that already produced a BlockDrop; both drop branches of HitObject check it, so
		/// a target hit on several updates yields debris once.
		/// </summary>
		private HashSet<SceneObject> affected = new HashSet<SceneObject>();

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(heightBinding, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
		}

		public ColliderManager Shape()
		{
			return colliders;
		}

		public void Controller(ColliderManager q)
		{
			colliders = q;
		}

		/// <summary>
		/// Distance from q to the meteor's surface rather than its centre, negative inside the
		/// sphere; a point 1.4 away with radius 0.9 gives 0.5.
		/// </summary>
		internal float DistanceTo(Vector3 q)
		{
			return Vector3.Distance(WorldPosition, q) - radius;
		}

		public void Move(Vector3 q)
		{
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public bool IsSolid2()
		{
			return true;
		}

		public List<ParticleSlot> Contacts
		{
			get { return trackedParts; }
		}

		public Profiles.Shape Collider()
		{
			return hitShape;
		}

		/// <summary>
		/// searchRadius is radius·√2, the distance from the centre to a corner of a square of
		/// half-size radius, so a radius of 0.9 gives about 1.27.
		/// </summary>
		public Meteor(Vector3 start, Vector3 heading) : base(true, Priority.High, Switch.On)
		{
			renderState = GetPrimaryService().LoadModel("Meteor_1");
			innerModel = GetPrimaryService().LoadModel("Meteor_1_Inner");
			position = start;
			position.Z = InitialHeight;
			emitter = new Contracts.ParticleEmitter(null, 0.2f);
			emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Fireball);
			emitter.Restart();
			emitter.ParentNode = this;
			((SceneNode)this).SetPosition(new Vector3(1.5f));
			radius = RadiusFactor * scale.X;
			searchRadius = (float)Math.Sqrt(radius * radius + radius * radius);
			Direction = heading;
			// Normalizing a zero vector would divide by zero, so a zero heading is kept as is.
			if (Direction.Length() > 0f)
			{
				Direction.Normalize();
			}
			hitShape = new Profiles.Shape(radius, radius, 0f, 0f);
			// A random angle (0 to 2π) per axis; Opacity is the host's random-angle draw.
			SetVelocity(new Vector3(GetPrimaryService().NextAngle(), GetPrimaryService().NextAngle(), GetPrimaryService().NextAngle()));
		}

		public override void Initialize()
		{
			base.Initialize();
			// The setter also calls InvalidateMatrix after writing the height.
			heightBinding = LqFactory.Create<float>(Priority.High, q => (q as Meteor).position.Z, (q, value) =>
			{
				(q as Meteor).position.Z = value;
				(q as Meteor).InvalidateMatrix();
			});
		}

		protected override void AttachChildren(bool q)
		{
			base.AttachChildren(q);
			if (q)
			{
				((Context)this).AddChild(new TimedActor(45f, this, true));
			}
		}

		/// <summary>
		/// A live Worker owned here loses an item and gets debris whether or not this is the
		/// master. The master branch sorts the target into hide (destroy it) and drop (spawn a
		/// BlockDrop). hide starts as target.Hidden, so a Hub, TrackEnd or Tool is destroyed only
		/// if already hidden. An ObjectProperty hit with force is destroyed, and its children move
		/// to its parent and are hit with force too. Without force it is only switched off with
		/// ApplyState(false) and kept.
		/// </summary>
		private void HitObject(UpdateContext q, SceneObject target, bool force)
		{
			Worker worker;
			if (ObjectLookup.TryCast<Worker, SceneObject>(target, out worker) && !worker.IsDead() && ((Context)worker).IsOwner)
			{
				worker.TryTakeItem(q.Input, false);
				if (!affected.Contains(target))
				{
					Vector3 offset = WorldPosition - target.WorldPosition;
					((Context)this).AddChild(new BlockDrop(target.RenderState.GetMesh(), target.WorldPosition, offset));
					affected.Add(target);
				}
			}
			// Everything below runs only when the IsMaster flag is set on this meteor; the worker item
			// grab above does not depend on it.
			if (((Context)this).IsMaster)
			{
				bool hide = target.Hidden;
				bool drop = false;
				if (target is GrassTile2)
				{
					hide = true;
					drop = true;
				}
				else if (!(target is Hub) && !(target is TrackEnd))
				{
					TrackPiece track;
					if (ObjectLookup.TryCast<TrackPiece, SceneObject>(target, out track))
					{
						if (!track.IsDisabled && !track.IsFixed)
						{
							hide = true;
							drop = true;
						}
					}
					else if (target is MaterialBlock || target is PropertyState || target is HardRock)
					{
						hide = true;
						drop = true;
					}
					else
					{
						ObjectProperty property;
						WagonBase wagon;
						if (ObjectLookup.TryCast<ObjectProperty, SceneObject>(target, out property))
						{
							if (force)
							{
								hide = true;
								drop = true;
								// Walks an array copy, so reparenting children inside the loop
								// does not alter the sequence being iterated.
								foreach (IMovable child in property.Children.ToArray())
								{
									((SceneNode)child).Parent = property.Parent;
									HitObject(q, child as SceneObject, true);
								}
							}
							else
							{
								hide = false;
								property.ApplyState(false);
								drop = true;
							}
						}
						else if (ObjectLookup.TryCast<WagonBase, SceneObject>(target, out wagon))
						{
							hide = false;
							drop = false;
						}
						else if (target is Tool)
						{
							drop = true;
						}
						else if (target is Creature)
						{
							hide = true;
							drop = true;
						}
					}
				}
				if (drop && !affected.Contains(target))
				{
					Vector3 offset = WorldPosition - target.WorldPosition;
					((Context)this).AddChild(new BlockDrop(target.RenderState.GetMesh(), target.WorldPosition, offset));
					affected.Add(target);
				}
				if (hide)
				{
					target.Destroy(true);
				}
			}
		}

		public override void SetEnabled(bool q)
		{
			base.SetEnabled(q);
			Shape()?.Attach((Context)this);
		}

		/// <summary>
		/// Only the master moves the meteor, by Speed·Direction·elapsed seconds (about 0.0167 units
		/// at 60 updates per second), and edits terrain. Every instance runs the area query, so
		/// hits on workers it owns are handled locally. Impact is the first master update with
		/// Position2.Z below zero.
		/// </summary>
		public void Apply(UpdateContext q)
		{
			if (((Context)this).IsMaster)
			{
				((SceneNode)this).Position2 = Position2 + Speed * Direction * (float)q.Time.ElapsedGameTime.TotalSeconds;
				heightBinding.Remove(this);
				SetEnabled(false);
			}
			AreaQuery area = new AreaQuery(new Vector2(WorldPosition.X, WorldPosition.Y), radius, radius);
			Query(candidate => TryHitCandidate(q, candidate), ref area);
			if (((Context)this).IsMaster)
			{
				// Runs on every master update while falling, not only at impact.
				ForEachTileInRange(tile => ApplyImpulse(q, tile), q.Input, true);
				if (Position2.Z < 0f && !hasImpacted)
				{
					ForEachTileInRange(tile => AbsorbTarget(q, tile), q.Input, false);
					((Context)this).AddChild(new ModelExplosion(renderState.GetMesh(), WorldPosition, Velocity(), Position(), Profiles.ParticleEmitter.EmitterPreset.Shower));
					Destroy(false);
				}
			}
		}

		/// <summary>
		/// Scans a square of ceil(radius) cells each way around the meteor's tile and passes on
		/// tiles within searchRadius in the XY plane, except BlockObject tiles. A radius of 0.9
		/// gives a range of 1, a 3×3 block.
		/// </summary>
		private void ForEachTileInRange(Action<WorldObject> action, TrackMap map, bool force = false)
		{
			GridPoint2 center = TrackMap.ToTile(WorldPosition);
			int rangeX = (int)Math.Ceiling(radius);
			int rangeY = (int)Math.Ceiling(radius);
			Vector3 origin = WorldPosition;
			for (int x = -rangeX; x <= rangeX; x++)
			{
				for (int y = -rangeY; y <= rangeY; y++)
				{
					WorldObject tile = map.GetTileAtCell(x + center.X, y + center.Y);
					if (!(tile is BlockObject) && !(Vector2.Distance(new Vector2(origin.X, origin.Y), new Vector2(tile.WorldPosition.X, tile.WorldPosition.Y)) > searchRadius))
					{
						action(tile);
					}
				}
			}
		}

		/// <summary>
		/// π radians per second of game time, half a turn each second.
		/// </summary>
		public override void Add(FrameContext q)
		{
			rotation.X += (float)(q.Time.ElapsedGameTime.TotalSeconds * Math.PI);
			InvalidateMatrix();
		}

		public bool Collides(IEntity q)
		{
			return false;
		}

		/// <summary>
		/// Draws nothing while IsRenderingScene is set or ZoomLevel is above zero; otherwise the
		/// tinted inner model is drawn first, then the outer one with the same matrix and flags.
		/// </summary>
		public void Complete(FrameContext q)
		{
			if (q.Input2.IsRenderingScene || q.Input2.ZoomLevel > 0f)
			{
				return;
			}
			Permissions flags = Permissions.Option8;
			if (IsMovable)
			{
				flags |= Permissions.Option4;
			}
			if (Pinned)
			{
				flags |= Permissions.Option2;
			}
			if (HasPendingOverride)
			{
				flags |= Permissions.Option1;
			}
			// The factor sin(π/2·cos(4t))·0.25 + 1 swings between 0.75 and 1.25; at t = 0, cos is
			// 1, sin(π/2) is 1 and the factor is 1.25.
			Vector4 glow = new Vector4((GetPrimaryService().ColorAt(42) * (float)(Math.Sin(Math.PI / 2 * Math.Cos(q.Time.TotalGameTime.TotalSeconds * 4d)) * 0.25 + 1d)).ToVector3(), 1f);
			innerModel.DrawTinted(TransformMatrix, glow, q.Input2, flags);
			renderState.Draw(TransformMatrix, q.Input2, flags);
		}

		/// <summary>
		/// Hits entities closer than 0.5 to the surface, that is within radius + 0.5 of the centre,
		/// and not removed; returns true for every candidate.
		/// </summary>
		private bool TryHitCandidate(UpdateContext context, IEntity q)
		{
			if (DistanceTo(q.WorldPosition) < 0.5f)
			{
				SceneObject u = q as SceneObject;
				if (!((Context)u).Removed)
				{
					HitObject(context, u, false);
				}
			}
			return true;
		}

		/// <summary>
		/// Only HardRock tiles change. ae is the smaller root of h² − ab·h + ac = 0, and a negative
		/// discriminant leaves the rock alone. Example: Z = 2, squared distance 4.5 and
		/// searchRadius² 1.62 give ab = 4, ac = 2.88, ad = 4.48 and ae ≈ 0.94.
		/// </summary>
		private void ApplyImpulse(UpdateContext context, WorldObject q)
		{
			global::Game.Terrain.HardRock rock;
			if (ObjectLookup.TryCast<global::Game.Terrain.HardRock, WorldObject>(q, out rock))
			{
				float ab = 2f * WorldPosition.Z;
				float ac = Vector3.DistanceSquared(TrackMap.TileToWorld(q.WorldPosition2), WorldPosition) - searchRadius * searchRadius;
				float ad = ab * ab - 4f * ac;
				if (ad >= 0f)
				{
					float ae = (ab - (float)Math.Sqrt(ad)) / 2f;
					// The new base height ae + Direction.Z/2 is written only when ae is at most
					// what EnsureOccupant returns; the column's tile map is then marked for
					// rebuild.
					if (ae <= rock.EnsureOccupant())
					{
						rock.SetBaseHeight(ae + Direction.Z / 2f);
						context.Input.GetPartAtColumn(q.WorldPosition2.X).MarkRebuild();
					}
				}
			}
		}

		/// <summary>
		/// Swaps the tile for a CraterTile of the same kind and position, hitting every child with
		/// force first. Anything still on q.Child is moved onto a new BridgeSupport under the
		/// crater before the old tile is destroyed.
		/// </summary>
		private void AbsorbTarget(UpdateContext context, WorldObject q)
		{
			if (!(q is CraterTile) && !(q is BlockObject))
			{
				q.GetTint();
				BridgeSupport support = q.FindChild<BridgeSupport>();
				TrackPiece track = support?.FindChild<TrackPiece>();
				// Tiles that hold fixed or disabled track on a bridge support, a Hub or a track end are
				// left without a crater.
				if (support != null && track != null && (track.IsDisabled || track.IsFixed))
				{
					return;
				}
				if (q.FindChild<Hub>() != null)
				{
					return;
				}
				if (q.FindChild<TrackEnd>() != null)
				{
					return;
				}
				CraterTile crater = new CraterTile(q.GetKind(), q.Position3);
				Screens.TileMap map = context.Input.GetPartAtColumn(q.WorldPosition2.X);
				map.SetTile(q.Position3.X, q.Position3.Y, crater);
				IMovable[] array = q.Children.ToArray();
				foreach (IMovable child in array)
				{
					HitObject(context, child as SceneObject, true);
				}
				if (q.Child != null)
				{
					BridgeSupport newSupport = new BridgeSupport();
					((Context)this).AddChild(newSupport);
					newSupport.Parent = crater;
					while (q.Child != null)
					{
						((SceneNode)q.Child).Parent = newSupport;
					}
				}
				q.Children.Clear();
				q.Destroy(false);
				map.MarkRebuild();
			}
		}

		public class ColorBurst : Context, IScalable, Scripting.IUpdatable
		{
			private Sender originBinding;
			private Sender directionBinding;
			private Sender tintBinding;
			private Vector3 origin;
			private Vector3 direction;
			private Color tint;
			private Protocols.Countdown lifetime = new Protocols.Countdown(3f, Priority.Low, null, false);

			public override void Serialize(ref LqBuffer q)
			{
				q.PushAll(originBinding, directionBinding, tintBinding, (Sender)Slot);
			}

			public int Scale()
			{
				return 0;
			}

			public override void Initialize()
			{
				base.Initialize();
				tintBinding = LqFactory.Create<Color>(Priority.Medium, q => (q as ColorBurst).tint, (q, value) =>
				{
					(q as ColorBurst).tint = value;
				});
				originBinding = LqFactory.Create<Vector3>(Priority.Medium, q => (q as ColorBurst).origin, (q, value) =>
				{
					(q as ColorBurst).origin = value;
				});
				directionBinding = LqFactory.Create<Vector3>(Priority.Medium, q => (q as ColorBurst).direction, (q, value) =>
				{
					(q as ColorBurst).direction = value;
				});
			}

			public ColorBurst(Color tint, Vector3 origin, Vector3 direction) : base(Switch.On)
			{
				this.tint = tint;
				this.origin = origin;
				this.direction = direction;
			}

			public void Resize(UpdateContext q)
			{
				Contracts.ParticleEmitter burst = new Contracts.ParticleEmitter(null, 0.2f);
				burst.Position = origin;
				burst.tint = tint.ToVector4();
				// Only Z is set, to the heading atan2(x, −y); a direction of (1, 0, 0) gives π/2
				// and (0, −1, 0) gives 0.
				burst.Velocity = new Vector3(0f, 0f, (float)Math.Atan2(direction.X, -direction.Y));
				burst.SetMode(Contracts.ParticleEmitter.EmitterMode.Debris);
				burst.Restart();
				AddChild(new Emitter(burst, false));
				Destroy(false);
			}
		}

		/// <summary>
		/// Debris built from a hit target's mesh at its position; direction is the vector from the
		/// target to the meteor.
		/// </summary>
		public class BlockDrop : Context, IScalable, Scripting.IUpdatable
		{
			private Sender originBinding;
			private Sender directionBinding;
			private Sender blockIdBinding;
			private Vector3 origin;
			private Vector3 direction;
			private MeshNode mesh;

			public override void Serialize(ref LqBuffer q)
			{
				q.PushAll(originBinding, directionBinding, blockIdBinding, (Sender)Slot);
			}

			public int Scale()
			{
				return 0;
			}

			public override void Initialize()
			{
				base.Initialize();
				// The mesh is synced as an int: the getter caps the render order at the frame
				// count, and the setter falls back to a new Block_1 asset when the id is not
				// found.
				blockIdBinding = LqFactory.Create<int>(Priority.Medium, q =>
				{
					int order = (q as BlockDrop).mesh.GetRenderOrder();
					return Math.Min(GameContext.FrameCount, order);
				}, (q, id) =>
				{
					MeshNode found = GameContext.GetCurrent().GetScreenManager().FindSlot(id);
					if (found == null)
					{
						found = GameContext.GetCurrent().GetScreenManager().CreateAsset("Block_1", AnimationData.Type.Idle);
					}
					(q as BlockDrop).mesh = found;
				});
				originBinding = LqFactory.Create<Vector3>(Priority.Medium, q => (q as BlockDrop).origin, (q, value) =>
				{
					(q as BlockDrop).origin = value;
				});
				directionBinding = LqFactory.Create<Vector3>(Priority.Medium, q => (q as BlockDrop).direction, (q, value) =>
				{
					(q as BlockDrop).direction = value;
				});
			}

			public BlockDrop(MeshNode mesh, Vector3 origin, Vector3 direction) : base(Switch.On)
			{
				this.mesh = mesh;
				this.origin = origin;
				this.direction = direction;
			}

			public void Resize(UpdateContext q)
			{
				Profiles.ParticleEmitter debris = new Profiles.ParticleEmitter(mesh, Profiles.ParticleEmitter.EmitterPreset.Spray);
				debris.Position = origin;
				debris.Velocity = new Vector3(0f, 0f, (float)Math.Atan2(direction.X, -direction.Y));
				debris.Restart();
				AddChild(new Emitter(debris, false));
				Destroy(false);
			}
		}
	}
}
