/*
 * Creatures are physics bodies that steer by turning a drift direction a bounded step toward a
 * desired heading, keep their height snapped to the tile below, and replicate health, selection,
 * parent, position and facing through channels built in Initialize. Each update, Prepare places
 * the creature on its tile and Attach (also reached through IMovement.Apply) kills or removes it
 * when it stands where it cannot, clamps velocity and handles death. Carrying is tracked through
 * holder and heldThisFrame: OnParentChanged and Collides refresh the flag, and Attach or Add clear
 * holder once a pass goes by without a refresh. The second namespace holds the concrete animals
 * and the robot, which swap models, animations, flocking and music on top of this base.
 */
namespace Gameplay
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using global::Callbacks;
   using global::Components;
   using global::Contracts;
   using global::Discord;
   using global::Effects;
   using global::Entities;
   using global::Game.Terrain;
   using global::Interop2;
   using global::Layout;
   using global::Presentation;
   using global::Profiles;
   using global::Protocols;
   using global::Rendering;
   using global::Screens;
   using global::Scripting;
   using global::Statistics;
   using global::Support;
   using global::Wagons2;
   using Microsoft.Xna.Framework;
   public class Creature : PhysicsBody, IChildHost, IMovement, Scripting.IUpdatable, IRenderContext
   {
      /// <summary>
      /// Built in Initialize; its setter goes through SetHealth, so a received value plays the same
      /// hit or debris effects as a local change.
      /// </summary>
      protected Sender healthChannel;
      /// <summary>
      /// Seeded from the clock ticks and the running instance count; GetAlertRange draws from it.
      /// </summary>
      protected Loader seededRandom;
      /// <summary>
      /// Refreshed from the map in both Prepare and Add.
      /// </summary>
      private Kind currentTile;
      private TimeTracker timeTracker;
      public MessageLabel textLabel;
      protected Sender stateChannel;
      /// <summary>
      /// Changed only through ApplyState, which reports each change to stateChannel.
      /// </summary>
      private bool selected;
      /// <summary>
      /// Static and shared by every creature; each constructor raises it before seeding
      /// seededRandom, so the first creature seeds with 1, and nothing shown lowers it.
      /// </summary>
      private static uint instanceCount;
      /// <summary>
      /// The SceneObject that carried this creature most recently. Collides ignores it, and
      /// OnParentChanged drops the creature at its position when the creature is released.
      /// </summary>
      private SceneObject holder;
      /// <summary>
      /// Set by Collides and OnParentChanged, then checked and reset by Attach (and by Add for
      /// remote creatures); if it is still false at that check, holder is cleared.
      /// </summary>
      private bool heldThisFrame;
      protected bool isActive;
      private bool suspended;
      /// <summary>
      /// Robot and big Squirrel replace this value.
      /// </summary>
      protected Vector3 cameraOffset = new Vector3(0.3F, 0F, 0.2F);
      /// <summary>
      /// Radians the drift direction may turn per Thrust call; 0 makes Thrust face the new heading
      /// at once, which Robot uses.
      /// </summary>
      protected float turnRate = 0.04F;
      /// <summary>
      /// Upper bound handed to ClampVelocity in Attach.
      /// </summary>
      protected float speed = 1F;
      protected float forwardSpeed = 10F;
      /// <summary>
      /// When null, PlaySound does nothing; Robot sets it only for its big model.
      /// </summary>
      protected string soundName;
      /// <summary>
      /// Starts at 8; IsDead holds at 0 or below.
      /// </summary>
      protected int health = 8;
      
      public Scripting.Layer Layer()
      {
         return Scripting.Layer.Front;
      }
      
      
      /// <summary>
      /// The four arguments go straight to the base body. The drift direction starts along +X, and
      /// the label is created empty with its fade-out already started.
      /// </summary>
      public Creature(float q, float r, float s, Shape u) : base(true, q, r, s, u, Priority.Medium, Switch.On)
      {
         instanceCount++;
         this.movement.Duration = 0.58F;
         this.DriftVector = new Vector3(1F, 0F, 0F);
         this.seededRandom = new Loader((ulong)DateTime.Now.Ticks, (ulong)instanceCount);
         this.timeTracker = new TimeTracker(Priority.High);
         this.timeTracker.Begin();
         this.textLabel = LabelFactory.CreateEmptyMessage("");
         this.textLabel.BeginFadeOut();
      }
      
      /// <summary>
      /// The label becomes a child only after the base attach has run.
      /// </summary>
      protected override void OnAttached()
      {
         base.OnAttached();
         base.Attach(this.textLabel);
      }
      
      
      /// <summary>
      /// Goat and Sheep lower this to 1.
      /// </summary>
      public virtual Vector3 GetLookOffset()
      {
         return new Vector3(0f, 0f, 1.2F);
      }
      
      /// <summary>
      /// Randomised per creature from seededRandom; a draw of 0.5 gives 10 + 7.5 = 17.5. Robot and
      /// Squirrel return a fixed 0.5 instead.
      /// </summary>
      protected virtual float GetAlertRange()
      {
         return 10f + (float)this.seededRandom.NextDouble() * 15f;
      }
      
      [Browsable(false)]
      public Kind CurrentTile
      {
         get
         {
            return this.currentTile;
         }
         private set
         {
            this.currentTile = value;
         }
      }
      
      [Browsable(false)]
      public bool IsDead
      {
         get
         {
            return this.health <= 0;
         }
      }
      
      public bool IsSelected()
      {
         return this.selected;
      }
      
      /// <summary>
      /// Acts only on a real change, so passing the current value again sends nothing on
      /// stateChannel. Snowman declares its own ApplyState(bool), which hides this one, so calls
      /// made through a Creature reference, such as the stateChannel setter, still reach this
      /// version.
      /// </summary>
      public void ApplyState(bool q)
      {
         if (this.selected != q)
         {
            this.selected = q;
            this.stateChannel.Remove(this);
         }
      }
      
      
      public bool IsPassive()
      {
         return this.suspended;
      }
      
      
      public void SetSuspended(bool q)
      {
         this.suspended = q;
      }
      
      
      /// <summary>
      /// A passive creature passes through wagons and workers, and a creature that has a parent
      /// collides with nothing. Every check that reaches the end refreshes heldThisFrame, so holder
      /// stays set for as long as collision checks keep arriving, and the holder itself is never
      /// collided with.
      /// </summary>
      public override bool Collides(IEntity q)
      {
         if (this.IsPassive())
         {
            if (q is WagonBase || q is Worker)
            {
               return false;
            }
         }
         if (this.Parent != null)
         {
            return false;
         }
         this.heldThisFrame = true;
         return (Context)(q as SceneObject) != (Context)this.holder;
      }
      
      
      /// <summary>
      /// Only barrels and rocks can act on a creature, and only while it is neither passive nor
      /// dead.
      /// </summary>
      public override bool CanInteractWith(Worker q, SceneObject r)
      {
         if (r is Barrel || r is Rock)
         {
            if (!this.IsPassive())
            {
               return !this.IsDead;
            }
         }
         return false;
      }
      
      /// <summary>
      /// A Collector that links this creature to the acting worker is always added. In tutorial
      /// mode the creature is then set to zero health, which plays the debris effect, and
      /// TryInteract removes it.
      /// </summary>
      protected override void OnActionStarted(UpdateContext q, Worker r, SceneObject s)
      {
         ((Context)this).AddChild(new Collector(this, r));
         if (GameContext.GetCurrent().GetShowTutorial())
         {
            if (GameContext.GetCurrent().GetShowTutorial() || r.IsLocal)
            {
               this.SetHealth(0);
            }
            this.TryInteract(q.Input);
         }
      }
      
      /// <summary>
      /// Returns true once the target is within distance r. Otherwise it steers toward the target
      /// and returns false. Example: a creature at the origin with a target at (3,4,0) and r=1 has
      /// a squared distance of 25, which is above 1, so it thrusts toward (3,4).
      /// </summary>
      protected bool FindNearby(Vector3 q, float r)
      {
         Vector3 s = q - this.Position2;
         if (s.LengthSquared() > r * r)
         {
            this.Thrust(s);
            return false;
         }
         return true;
      }
      
      
      /// <summary>
      /// The opposite test: when the point is closer than r, it thrusts away from it and returns
      /// false, and it returns true once at least r away. Example: a distance of 0.5 with r=2 gives
      /// 0.25 &lt; 4, so it pushes off.
      /// </summary>
      protected bool TryApproach(Vector3 q, float r)
      {
         Vector3 s = this.Position2 - q;
         if (s.LengthSquared() < r * r)
         {
            this.Thrust(s);
            return false;
         }
         return true;
      }
      
      
      /// <summary>
      /// Steering is flat on the ground because Z is dropped, and a zero direction leaves
      /// everything untouched. With a positive turnRate the drift direction rotates one step toward
      /// the target, or snaps to it within 0.01 rad. Example: drift (1,0,0), target (0,1,0),
      /// turnRate 0.04 gives Mass(-π/2) = -π/2 &lt; Mass(π/2), so the sign is +1 and drift rotates
      /// +0.04 rad toward +Y.
      /// </summary>
      protected void Thrust(Vector3 q)
      {
         q.Z = 0f;
         if (q.X == 0f && q.Y == 0f)
         {
            return;
         }
         if (this.turnRate > 0f)
         {
            float r = (float)Math.Atan2(q.Y, q.X);
            float s = (float)Math.Atan2(this.DriftVector.Y, this.DriftVector.X);
            float num = this.Mass(s - r);
            float num2 = this.Mass(r - s);
            // The two wrapped differences are negatives of each other, so the smaller one's
            // absolute value is the angular gap.
            if (Math.Abs(Math.Min(num, num2)) < 0.01f)
            {
               this.DriftVector = q;
               this.DriftVector.Normalize();
            }
            else
            {
               float num3 = (num < num2) ? 1F : -1F;
               this.DriftVector = Vector3.Transform(this.DriftVector, Matrix.CreateRotationZ(this.turnRate * num3));
               this.DriftVector.Normalize();
            }
         }
         else
         {
            this.DriftVector = q;
            this.DriftVector.Normalize();
         }
         // Two base impulses follow, the unit drift direction and then the parameterless Thrust()
         // value scaled by forwardSpeed, and facing is then synced to the new drift.
         base.Thrust(this.DriftVector);
         base.Thrust(this.Thrust() * this.forwardSpeed);
         this.UpdateFacing();
         this.InvalidateMatrix();
      }
      
      
      /// <summary>
      /// Yaw always follows the drift direction, and zNotifier is told after each change so facing
      /// replicates.
      /// </summary>
      public void UpdateFacing()
      {
         this.rotation.Z = (float)Math.Atan2(this.DriftVector.Y, this.DriftVector.X);
         this.zNotifier.Remove(this);
      }
      
      /// <summary>
      /// Sums three parts: cohesion (offset to the group's average position times r), alignment
      /// (average velocity times s), and separation, which subtracts the offset to each body whose
      /// squared distance is under u. An empty list divides by a zero count and gives NaN averages.
      /// Example: one body at +2 X moving (1,0,0), r=0.1, s=0.5, u=9 gives 0.2 + 0.5 - 2 = -1.3 on
      /// X.
      /// </summary>
      protected internal Vector3 ComputeFlockForce(List<PhysicsBody> q, float r, float s, float u)
      {
         Vector3 zero = Vector3.Zero;
         Vector3 zero2 = Vector3.Zero;
         Vector3 dCV = this.WorldPosition;
         foreach (PhysicsBody current in q)
         {
            zero += current.WorldPosition;
            zero2 += current.Velocity2();
         }
         zero /= (float)q.Count;
         zero2 /= (float)q.Count;
         Vector3 vector = (zero - dCV) * r;
         vector += zero2 * s;
         foreach (PhysicsBody current2 in q)
         {
            if ((current2.WorldPosition - dCV).LengthSquared() < u)
            {
               vector -= (current2.WorldPosition - dCV);
            }
         }
         return vector;
      }
      
      
      /// <summary>
      /// Main movement step. A living creature that may pursue and cannot stand on its tile is
      /// destroyed outright when its column has no map part, and otherwise dies. Velocity is then
      /// clamped to speed, holder expires if nothing refreshed it, and a dead creature is handed to
      /// TryInteract. Because the death check comes first, a creature killed here is removed in the
      /// same step.
      /// </summary>
      public virtual void Attach(UpdateContext q)
      {
         if (!this.IsDead && this.CanPursue() && !q.Input.CanStandOnTile(TrackMap.ToTile(this.WorldPosition), this))
         {
            if (q.Input.GetPartAtColumn(TrackMap.ToTile(this.WorldPosition).X) == null)
            {
               this.Destroy(false);
            }
            else
            {
               this.SetHealth(0);
            }
         }
         base.ClampVelocity(this.speed);
         if (this.Parent == null)
         {
            if (!this.heldThisFrame)
            {
               this.holder = null;
            }
            this.heldThisFrame = false;
         }
         if (this.health <= 0)
         {
            this.TryInteract(q.Input);
         }
      }
      
      /// <summary>
      /// The interface entry point only forwards to the virtual Attach, so subclass overrides
      /// apply.
      /// </summary>
      void IMovement.Apply(UpdateContext q)
      {
         this.Attach(q);
      }
      
      
      /// <summary>
      /// Effects play only when health drops. The particle count is the health lost while some
      /// remains; at zero or below, the preset's default count is kept. Example: 8→5 emits 3
      /// particles with the hit sound, 1→0 plays the debris sound, and a negative value plays the
      /// hit sound. healthChannel is told after every call, even when health rises.
      /// </summary>
      protected void SetHealth(int q)
      {
         if (q < this.health)
         {
            Profiles.ParticleEmitter lD = new Profiles.ParticleEmitter(this.RenderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Default);
            lD.Position = this.WorldPosition;
            if (q > 0)
            {
               lD.capacity = this.health - q;
            }
            ((Context)this).AddChild(new Emitter(lD, false));
            if (q == 0)
            {
               this.ShowTooltip("sfx_enemy_debris", null);
            }
            else
            {
               this.ShowTooltip("sfx_tool_hit_enemy", null);
            }
         }
         this.health = q;
         this.healthChannel.Remove(this);
      }
      
      /// <summary>
      /// One point per call; from 1 it reaches 0, which plays the debris effect.
      /// </summary>
      public void TakeDamage()
      {
         this.SetHealth(this.health - 1);
      }
      
      /// <summary>
      /// Gates the tile check in Attach; Robot returns false, so it is never removed for bad
      /// footing.
      /// </summary>
      protected virtual bool CanPursue()
      {
         return true;
      }
      
      /// <summary>True while the creature is after a target; bots that hunt say so.</summary>
      public virtual bool IsChasing()
      {
         return false;
      }
      
      /// <summary>
      /// Only a local (not remote) creature with no parent can be pushed; carried ones follow their parent.
      /// </summary>
      public override void Move(Vector3 q)
      {
         // The move also rebuilds the matrix and passes X and Y to their notifiers.
         if (this.Parent == null && !((Context)this).IsRemote())
         {
            this.position += q;
            this.InvalidateMatrix();
            this.xNotifier.Remove(this);
            this.yNotifier.Remove(this);
         }
      }
      
      /// <summary>
      /// Sets Z to the top of the tile under the creature (tile Z plus its elevation). A tile
      /// carrying a BridgeSupport gives 0, and Pufferfish sits 0.75 higher. Example: a tile at Z 1
      /// with elevation 0.5 gives 1.5, or 2.25 for a Pufferfish. Parented creatures and creatures
      /// on BlockObject tiles keep their height, and the matrix is rebuilt only when Z actually
      /// changes.
      /// </summary>
      public virtual void Prepare(UpdateContext q)
      {
         if (q.Input != null)
         {
            this.CurrentTile = q.Input.GetSelectionInfo(this.WorldPosition);
            WorldObject b = q.Input.GetTileAt(TrackMap.ToTile(this.WorldPosition));
            if (this.Parent == null && !(b is BlockObject))
            {
               float num = b.WorldPosition.Z + b.Elevation();
               if (b.FindChild<BridgeSupport>() != null)
               {
                  num = 0f;
               }
               if (this is Pufferfish)
               {
                  num += 0.75F;
               }
               if (this.position.Z != num)
               {
                  this.position.Z = num;
                  this.InvalidateMatrix();
               }
            }
         }
      }
      
      public void ResetText()
      {
         this.textLabel.BeginFadeOut();
      }
      
      /// <summary>
      /// Appends to the current message rather than replacing it; a null value leaves the label as
      /// it is.
      /// </summary>
      public void SetLabelText(string q)
      {
         if (q != null)
         {
            this.textLabel.AppendText(q);
            this.textLabel.BeginFadeIn();
         }
      }
      
      public void SetLabelFromKey(ShapeTimeline q)
      {
         if (q != null)
         {
            this.textLabel.ReplaceMessage(q);
            this.textLabel.BeginFadeIn();
         }
      }
      
      /// <summary>
      /// Given to xNotifier in Initialize; true while parented, held or at X = 0. IsYFixed plays
      /// the same role for Y.
      /// </summary>
      private bool IsXFixed()
      {
         return this.Parent != null || this.position.X == 0f || this.holder != null;
      }
      
      private bool IsYFixed()
      {
         return this.Parent != null || this.position.Y == 0f || this.holder != null;
      }
      
      /// <summary>
      /// Remote, unparented creatures also run the holder-expiry check here each frame, alongside
      /// the one in Attach.
      /// </summary>
      public override void Add(FrameContext q)
      {
         base.Add(q);
         if (q.Input != null)
         {
            this.CurrentTile = q.Input.GetSelectionInfo(this.WorldPosition);
         }
         if (((Context)this).IsRemote() && this.Parent == null)
         {
            if (!this.heldThisFrame)
            {
               this.holder = null;
            }
            this.heldThisFrame = false;
         }
      }
      
      
      /// <summary>
      /// With the flag set it plays the key with "_force" appended, for example "sfx_robot_force".
      /// The second parameter is not read.
      /// </summary>
      public void PlaySound(bool q = false, string r = null)
      {
         if (this.soundName == null)
         {
            return;
         }
         if (q)
         {
            this.ShowTooltip(this.soundName + "_force", null);
            return;
         }
         this.ShowTooltip(this.soundName, null);
      }
      
      protected virtual void OnSpawn()
      {
      }
      
      /// <summary>
      /// A forced sound plays on every action update.
      /// </summary>
      protected override void OnActionUpdated(UpdateContext q, Worker r, SceneObject s)
      {
         base.OnActionUpdated(q, r, s);
         this.PlaySound(true, null);
      }
      
      /// <summary>
      /// Gaining a parent runs the OnSpawn hook, and losing one plays the normal sound.
      /// </summary>
      protected override void OnParentAssigned(IMovable q)
      {
         base.OnParentAssigned(q);
         this.OnSpawn();
      }
      
      protected override void OnParentRemoved(IMovable q)
      {
         base.OnParentRemoved(q);
         this.PlaySound(false, null);
      }
      
      public override bool CanAcceptItem(TrackMap q)
      {
         return this.TryInteract(q);
      }
      
      /// <summary>
      /// By default the creature destroys itself and reports success; CanAcceptItem and the death
      /// path in Attach both rely on it.
      /// </summary>
      public virtual bool TryInteract(TrackMap q)
      {
         this.Destroy(false);
         return true;
      }
      
      /// <summary>
      /// Wraps an angle into [-π, π] with at most one 2π step, which is enough for a difference of
      /// two Atan2 results. Example: 4 becomes 4 - 6.283 = -2.283.
      /// </summary>
      protected float Mass(float q)
      {
         float num = 3.14159274f;
         if (q < -num)
         {
            q += 2f * num;
         }
         if (q > num)
         {
            q -= 2f * num;
         }
         return q;
      }
      
      protected override void AttachChildren(bool q)
      {
         base.AttachChildren(q);
         if (q)
         {
            ((Context)this).AddChild(new BoundaryBehavior(this, true));
         }
      }
      
      /// <summary>
      /// Settled holds only while there is no parent. A SceneObject parent becomes the holder. A
      /// Worker parent zeroes the local position and velocity. On release, the creature lands at
      /// the holder's ground position, and holder stays set afterwards, so Collides keeps ignoring
      /// it until it expires.
      /// </summary>
      protected override void OnParentChanged(IMovable q)
      {
         base.OnParentChanged(q);
         base.Settled = (q == null);
         if (q != null && q is SceneObject)
         {
            this.holder = (q as SceneObject);
            this.heldThisFrame = true;
         }
         if (q is Worker)
         {
            this.Position2 = Vector3.Zero;
            this.SetVelocity(Vector3.Zero);
         }
         if (q == null && this.holder != null)
         {
            Vector3 dCV = this.holder.WorldPosition;
            dCV.Z = 0f;
            this.Position2 = dCV;
         }
      }
      
      /// <summary>
      /// Each inherited sender is released before being replaced with creature-specific getters and
      /// setters. The position and rotation setters write 0 while the creature is parented, so
      /// remote values apply only to free creatures.
      /// </summary>
      public override void Initialize()
      {
         base.Initialize();
         this.worldNotifier.TryRelease();
         this.xNotifier.TryRelease();
         this.yNotifier.TryRelease();
         this.zNotifier.TryRelease();
         this.PositionXMotion.TryRelease();
         this.PositionYMotion.TryRelease();
         this.VelocityXMotion.TryRelease();
         this.VelocityYMotion.TryRelease();
         this.PositionXMotion = LqFactory.Create<float>(Priority.High, q => (q as Creature).Movement.X, (q, r) => (q as Creature).Movement.X = r);
         this.PositionYMotion = LqFactory.Create<float>(Priority.High, q => (q as Creature).Movement.Y, (q, r) => (q as Creature).Movement.Y = r);
         this.VelocityXMotion = LqFactory.Create<float>(Priority.High, q => (q as Creature).ThrustVector.X, (q, r) => (q as Creature).ThrustVector.X = r);
         this.VelocityYMotion = LqFactory.Create<float>(Priority.High, q => (q as Creature).ThrustVector.Y, (q, r) => (q as Creature).ThrustVector.Y = r);
         // Health travels as a byte, so the unchecked cast turns -1 into 255 on the wire.
         this.healthChannel = LqFactory.Create<byte>(Priority.High, q => (byte)(q as Creature).health, (q, r) => (q as Creature).SetHealth(r));
         this.stateChannel = LqFactory.Create<bool>(Priority.High, q => (q as Creature).IsSelected(), (q, r) => (q as Creature).ApplyState(r));
         // Syncs the parent by id, resolving ids back to objects through FindById.
         this.worldNotifier = NetSerializers.CreateSender<Context>(Priority.Medium, q => (q as Creature).Parent as Context, (q, r) => (q as Creature).Parent = (IMovable)r, new Func<int, Context>(((Context)this).FindById));
         this.xNotifier = NetSerializers.CreateSender(Priority.Medium, q => (q as Creature).position.X, (q, r) =>
         {
            Creature creature = q as Creature;
            if (creature.Parent == null)
            {
               creature.position.X = r;
               creature.InvalidateMatrix();
               return;
            }
            creature.position.X = 0f;
         }, new Func<bool>(this.IsXFixed));
         this.yNotifier = NetSerializers.CreateSender(Priority.Medium, q => (q as Creature).position.Y, (q, r) =>
         {
            Creature creature = q as Creature;
            if (creature.Parent == null)
            {
               creature.position.Y = r;
               creature.InvalidateMatrix();
               return;
            }
            creature.position.Y = 0f;
         }, new Func<bool>(this.IsYFixed));
         this.zNotifier = LqFactory.Create<float>(Priority.Medium, q => (q as Creature).rotation.Z, (q, r) =>
         {
            Creature creature = q as Creature;
            if (creature.Parent == null)
            {
               creature.rotation.Z = r;
               creature.InvalidateMatrix();
               return;
            }
            creature.rotation.Z = 0f;
         });
      }
   }
}

namespace Wagons2
{
   using System;
   using System.Collections.Generic;
   using global::Callbacks;
   using global::Components;
   using global::Contracts;
   using global::Entities;
   using global::Game.Terrain;
   using global::Gameplay;
   using global::Interop2;
   using global::Profiles;
   using global::Protocols;
   using global::Screens;
   using global::Scripting;
   using global::Statistics;
   using global::Support;
   using Microsoft.Xna.Framework;

   public class Snowman : Creature, IInteractive, IHasEnabledState
   {
      /// <summary>
      /// True selects the Snowman model and false the Penguin model.
      /// </summary>
      private bool isSnowman;
      
      /// <summary>
      /// Returns position, and the setter writes position with Z flattened to 0.
      /// </summary>
      public override Microsoft.Xna.Framework.Vector3 Position2
      {
         get
         {
            return this.position;
         }
         set
         {
            this.position = value;
            this.position.Z = 0f;
            this.InvalidateMatrix();
         }
      }
      
      /// <summary>
      /// Pushes the same channels in the same order as Sheep and Robot; Squirrel puts isBigChannel
      /// in front of them.
      /// </summary>
      public override void Serialize(ref LqBuffer q)
      {
         q.PushAll(this.healthChannel, this.stateChannel, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
      }
      
      /// <summary>
      /// On gaining a parent, InputPulse.TryPulse at the parent's position chooses the form. This
      /// calls Snowman's own ApplyState, so stateChannel is not told.
      /// </summary>
      protected override void OnParentChanged(IMovable q)
      {
         base.OnParentChanged(q);
         if (q != null)
         {
            this.ApplyState(InputPulse.TryPulse(q.WorldPosition, false));
         }
      }
      
      
      private void InitModel()
      {
         // Starts as a hidden penguin.
         this.renderState = base.GetPrimaryService().LoadModel("Penguin_1");
         base.Hidden = true;
         this.InvalidateMatrix();
      }
      
      /// <summary>
      /// A random starting angle is pulled toward the middle: values at or below -π gain π/2, and
      /// values at or above 0 lose π/2. Example: 1.0 becomes about -0.571.
      /// </summary>
      public Snowman() : base(0f, 0.5f, 0f, new Shape(0.1f))
      {
         this.rotation.Z = base.GetPrimaryService().NextAngle();
         if ((double)this.rotation.Z <= -3.14159265358979)
         {
            this.rotation.Z += 1.57079637f;
         }
         else
         {
            if ((double)this.rotation.Z >= 0.0f)
            {
               this.rotation.Z -= 1.57079637f;
            }
         }
         this.InitModel();
      }
      
      public override void Attach(UpdateContext q)
      {
         // Movement is skipped entirely inside the zoom area.
         if (base.IsInZoomArea)
         {
            return;
         }
         base.Attach(q);
      }
      
      public bool IsEnabled
      {
         get { return this.isSnowman; }
      }
      
      /// <summary>
      /// Swaps the model on every call, without checking whether the form actually changed.
      /// </summary>
      public void ApplyState(bool q)
      {
         this.isSnowman = q;
         if (this.isSnowman)
         {
            this.renderState = base.GetPrimaryService().LoadModel("Snowman_1");
            return;
         }
         this.renderState = base.GetPrimaryService().LoadModel("Penguin_1");
      }
   }
   
   
   public class Goat : Creature
   {
      public override Vector3 GetLookOffset()
      {
         return new Vector3(0f, 0f, 1f);
      }
      
      public Goat() : base(1.5f, 1f, 0.9f, new Shape(0.4f))
      {
         this.renderState = base.GetPrimaryService().LoadModel("Goat_1");
      }
   }
   
   
   public class Sheep : Creature, Statistics.IDrawable
   {
      private Flock<Sheep> flock;

      public override void Serialize(ref LqBuffer q)
      {
         q.PushAll(this.healthChannel, this.stateChannel, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
      }
      
      public override Vector3 GetLookOffset()
      {
         return new Vector3(0f, 0f, 1f);
      }
      
      /// <summary>
      /// Moves faster than the base creature (speed 2) but turns half as fast (0.02 rad per step).
      /// </summary>
      public Sheep() : base(1.5f, 1f, 0.9f, new Shape(0.4f))
      {
         this.renderState = base.GetPrimaryService().LoadModel("Sheep_1");
         this.flock = new Flock<Sheep>();
         this.speed = 2f;
         this.turnRate = 0.02f;
      }
      
      public override void Attach(UpdateContext q)
      {
         if (base.IsInZoomArea)
         {
            return;
         }
         base.Attach(q);
         // Flocking runs after the base movement step, so it sees this update's clamped velocity.
         this.flock.Update(q, this);
      }
      
      public override void Add(FrameContext q)
      {
         base.Add(q);
         // Animation speed is inversely proportional to ground speed; at length 0.2 it is 0.5, and
         // at zero velocity the float division gives infinity. Walking starts above a squared
         // speed of 0.02, about 0.14 units.
         this.renderState.SetSpeed(0.1f / this.Velocity2().Length());
         if (this.Velocity2().LengthSquared() > 0.02f)
         {
            base.RenderState.Play(AnimationData.Type.Walk);
            return;
         }
         base.RenderState.Play(AnimationData.Type.Idle);
      }
      
      public void JoinFlock(List<Sheep> q)
      {
         this.flock.SetMembers(q);
      }
   }
   
   
   public class Sheriff : Creature
   {
      public Sheriff() : base(1.5f, 1f, 0.9f, new Shape(0.4f))
      {
         this.renderState = base.GetPrimaryService().LoadModel("Sheriff_1");
         // Faces -X at spawn.
         this.rotation.Z = 3.1415927f;
      }
   }
   
   
   public class Robot : Creature, Statistics.IDrawable
   {
      /// <summary>
      /// Set together with chasing in Prepare, and only while the renderer is enabled.
      /// </summary>
      private bool idle = true;
      private bool chasing;
      private bool carrying;
      /// <summary>
      /// Frames that must pass between song changes; Add counts songCooldown down once per frame.
      /// </summary>
      private const int SongCooldownTicks = 30;
      /// <summary>
      /// Songs still to be played this round. Each pick removes its entry, and FillPlaylist refills
      /// the list once it is empty.
      /// </summary>
      private List<string> playlist = new List<string>();
      private int songCooldown = 30;
      public int musicTimer = 10;
      /// <summary>
      /// Static, so every robot draws song picks from one shared generator.
      /// </summary>
      private static Loader random = new Loader();
      /// <summary>
      /// Created only for the big robot model with the renderer enabled; otherwise it stays null.
      /// </summary>
      private Contracts.ParticleEmitter noteEmitter;
      /// <summary>
      /// A zero vector means no target, and MoveToTarget then does nothing.
      /// </summary>
      public Vector3 targetPosition;
      public int playCount;
      public float lastRefreshTime;
      public bool hasFlag;
      
      public override void Serialize(ref LqBuffer q)
      {
         q.PushAll(this.healthChannel, this.stateChannel, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
      }
      
      public override bool IsIdle()
      {
         return this.idle;
      }
      
      public override bool IsChasing()
      {
         return this.chasing;
      }
      
      private SceneObject GetHeldObject()
      {
         return base.FindChild<SceneObject>();
      }
      
      protected override float GetAlertRange()
      {
         return 0.5f;
      }
      
      protected override bool CanPursue()
      {
         return false;
      }
      
      /// <summary>
      /// A true flag selects the Worker_44 model without sound, playlist or note emitter. Otherwise
      /// the robot gets Bot_Big, a sound and, when rendering, music. It steers with no turn limit
      /// and starts facing -X.
      /// </summary>
      public Robot(bool q = false) : base(2.2f, 1f, 0.9f, new Shape(0.4f))
      {
         this.speed = 8f;
         this.forwardSpeed = 45f;
         this.turnRate = 0f;
         if (q)
         {
            this.renderState = base.GetPrimaryService().LoadModel("Worker_44");
         }
         else
         {
            this.renderState = base.GetPrimaryService().LoadModel("Bot_Big");
         }
         this.DriftVector = new Vector3(-1f, 0f, 0f);
         if (!q)
         {
            this.soundName = "sfx_robot";
         }
         this.cameraOffset = new Vector3(0.05f, 0f, 1.15f);
         if (!q && GameContext.GetCurrent().GetRenderer().IsEnabled())
         {
            this.FillPlaylist();
            this.noteEmitter = new Contracts.ParticleEmitter(null, 0.2f);
            this.noteEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Notes);
            this.noteEmitter.ParentNode = this;
            this.noteEmitter.Position = new Vector3(1f, 0f, 2f);
         }
      }
      
      /// <summary>
      /// Five base tracks are always added, and each unlocked option adds its own group.
      /// </summary>
      private void FillPlaylist()
      {
         this.playlist.Add("music_ingame_1");
         this.playlist.Add("music_ingame_2");
         this.playlist.Add("music_ingame_3");
         this.playlist.Add("music_ingame_4");
         this.playlist.Add("music_shop");
         if (GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(Kind.Option2))
         {
            this.playlist.Add("music_desert_1");
            this.playlist.Add("music_desert_2");
            this.playlist.Add("music_desert_3");
            this.playlist.Add("music_desert_4");
         }
         if (GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(Kind.Option3))
         {
            this.playlist.Add("music_winter_1");
            this.playlist.Add("music_winter_2");
         }
         if (GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(Kind.Option4))
         {
            this.playlist.Add("music_lava_1");
            this.playlist.Add("music_lava_2");
         }
         if (GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(Kind.Option5))
         {
            this.playlist.Add("music_space");
         }
      }
      
      /// <summary>
      /// With the renderer enabled, the robot idles when there is no map, the map has no parts, or
      /// cell (0,0) is empty; otherwise it chases.
      /// </summary>
      public override void Prepare(UpdateContext q)
      {
         base.Prepare(q);
         if (GameContext.GetCurrent().GetRenderer().IsEnabled())
         {
            TrackMap map = q.Input;
            if (map == null || map.GetMapParts().GetCount() == 0 || map.GetTileAtCell(0, 0) is EmptyTile)
            {
               this.idle = true;
               this.chasing = false;
               return;
            }
            this.idle = false;
            this.chasing = true;
         }
      }
      
      public void OnTargetSeen(Worker q)
      {
         // A radius of 0 means it keeps steering unless it is exactly on the worker.
         this.FindNearby(q.WorldPosition, 0f);
      }
      
      public void MoveToTarget()
      {
         if (this.targetPosition != Vector3.Zero)
         {
            this.FindNearby(this.targetPosition, 1f);
         }
      }
      
      public override void Add(FrameContext q)
      {
         base.Add(q);
         this.renderState.SetSpeed(0.06f);
         if (GameContext.GetCurrent().GetRenderer().IsEnabled() && this.renderState.Name == "Bot_Big")
         {
            // The counters reset every 5 seconds of game time, and on every frame while playCount
            // is 0. Example: with lastRefreshTime 12, the reset comes at 17.
            if (this.playCount == 0 || q.Time.TotalGameTime.TotalSeconds >= (double)(this.lastRefreshTime + 5f))
            {
               this.lastRefreshTime = (float)q.Time.TotalGameTime.TotalSeconds;
               this.playCount = 0;
               this.musicTimer = 0;
            }
            // With a radio speaker child, notes show while non-ambient music plays and stop during
            // the listed ambient tracks. Without one, the emitter stops and the main-menu ambience
            // is requested whenever notes are active or no music is playing.
            if (this.FindChild<RadioSpeaker>() != null)
            {
               if (this.songCooldown > 0)
               {
                  this.songCooldown--;
               }
               if (this.noteEmitter != null)
               {
                  bool flag = base.GetTertiaryService().IsMusicTrack("atm_main_menu") || base.GetTertiaryService().IsMusicTrack("music_lava_atm") || base.GetTertiaryService().IsMusicTrack("music_desert_atm") || base.GetTertiaryService().IsMusicTrack("music_underwater_atm") || base.GetTertiaryService().IsMusicTrack("music_winter_atm");
                  if (base.GetTertiaryService().IsMusicPlaying() && !flag && !this.noteEmitter.IsActive)
                  {
                     this.noteEmitter.Restart();
                  }
                  else
                  {
                     if (flag && this.noteEmitter.IsActive)
                     {
                        this.noteEmitter.Stop();
                     }
                  }
               }
            }
            else
            {
               if (this.noteEmitter.IsActive || !base.GetTertiaryService().IsMusicPlaying())
               {
                  this.noteEmitter.Stop();
                  GameContext.GetCurrent().GetUserSession().PlayMusic("atm_main_menu");
               }
            }
            this.noteEmitter.Update(q, true);
         }
         this.position.Z = 0f;
         // Only ever set to true, so once the robot holds something other than a rock or barrel it
         // keeps carry animations.
         if (this.GetHeldObject() != null && !(this.GetHeldObject() is Gameplay.Rock) && !(this.GetHeldObject() is Barrel))
         {
            this.carrying = true;
         }
         if (this.Velocity2().LengthSquared() > 0.5f)
         {
            if (this.carrying)
            {
               this.renderState.Play(AnimationData.Type.Carry);
            }
            else
            {
               this.renderState.Play(AnimationData.Type.Walk);
            }
            this.renderState.SetSpeed(0.15f / this.Velocity2().Length());
         }
         else
         {
            if (this.carrying)
            {
               this.renderState.Play(AnimationData.Type.IdleCarry);
            }
            else
            {
               this.renderState.Play(AnimationData.Type.Respawn);
            }
         }
         // Held objects whose animation drifts out of sync with the robot are snapped back to its
         // render state.
         if (this.GetHeldObject() != null)
         {
            foreach (SceneObject current in this.GetChildren<SceneObject>())
            {
               if (!current.RenderState.IsSynced(29, base.RenderState.GetAnimationType(), base.RenderState))
               {
                  current.RenderState.Match(this.renderState);
               }
            }
         }
      }
      
      public override void Remove(FrameContext q)
      {
         // Drawing happens only while solid or inside the zoom area.
         if (!base.IsSolid && !base.IsInZoomArea)
         {
            return;
         }
         base.Remove(q);
         if (this.noteEmitter != null)
         {
            this.noteEmitter.Draw(q.Input2);
         }
      }
      
      public override void Attach(UpdateContext q)
      {
         base.Attach(q);
      }
      
      internal void OnMusicTick(Worker q)
      {
         if (GameContext.GetCurrent().GetRenderer().IsEnabled() && this.renderState.Name == "Bot_Big")
         {
            // The timer runs down from 10, so playCount rises once every 11 ticks: ten decrements,
            // then one tick that sees 0 and resets the timer.
            if (this.musicTimer <= 0)
            {
               this.playCount++;
               this.musicTimer = 10;
            }
            else
            {
               this.musicTimer--;
            }
            if (this.FindChild<RadioSpeaker>() != null)
            {
               // After each song change the cooldown restarts at 30 frames. An empty playlist
               // resets the note counter, plays the main-menu ambience and refills the list
               // instead of picking a song.
               if (this.songCooldown <= 0)
               {
                  this.songCooldown = SongCooldownTicks;
                  if (this.playlist.Count == 0)
                  {
                     this.noteEmitter.ResetCounter();
                     GameContext.GetCurrent().GetUserSession().PlayMusic("atm_main_menu");
                     this.FillPlaylist();
                     return;
                  }
                  // A random entry is played and removed, so no song repeats until the list is
                  // refilled.
                  int num = random.NextIntBelow(this.playlist.Count);
                  string text = this.playlist[num];
                  base.GetTertiaryService().PlayMusic(text);
                  this.playlist.RemoveAt(num);
                  this.noteEmitter.Restart();
                  return;
               }
            }
            else
            {
               this.PlaySound(false, null);
            }
         }
         else
         {
            this.PlaySound(false, null);
         }
      }
   }
   
   
   public class Squirrel : Creature
   {
      /// <summary>
      /// Replicates the big/small form, with Medium rather than the High priority used for health.
      /// </summary>
      protected Sender isBigChannel;
      private bool isBig;
      
      public override void Serialize(ref LqBuffer q)
      {
         q.PushAll(this.isBigChannel, this.healthChannel, this.stateChannel, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
      }
      
      public override bool IsIdle()
      {
         return true;
      }
      
      protected override float GetAlertRange()
      {
         return 0.5f;
      }
      
      public Squirrel() : base(2.2f, 1f, 0.9f, new Shape(0.4f))
      {
         this.renderState = base.GetPrimaryService().LoadModel("Squirrel_1");
         this.DriftVector = new Vector3(-1f, 0f, 0f);
      }
      
      public override void Initialize()
      {
         base.Initialize();
         // Created after the base channels, and its setter goes through ApplyState, so a received
         // value also swaps the model.
         this.isBigChannel = LqFactory.Create<bool>(Priority.Medium, q => (q as Squirrel).isBig, (q, r) => (q as Squirrel).ApplyState(r));
      }
      
      public bool IsBig()
      {
         return this.isBig;
      }
      
      /// <summary>
      /// The model name is "Squirrel_Big" or "Squirrel_1". Only the big form sets a camera offset.
      /// </summary>
      public void ApplyState(bool q)
      {
         this.isBig = q;
         this.renderState = base.GetPrimaryService().LoadModel("Squirrel_" + (this.isBig ? "Big" : "1"));
         if (this.isBig)
         {
            this.cameraOffset = new Vector3(0.5f, 0f, 0.3f);
         }
      }
      
      public override void Add(FrameContext q)
      {
         base.Add(q);
         this.renderState.SetSpeed(0.06f);
         // Same walk threshold as Robot: a squared speed above 0.5, about 0.71 units.
         if (this.Velocity2().LengthSquared() > 0.5f)
         {
            this.renderState.Play(AnimationData.Type.Walk);
            this.renderState.SetSpeed(0.15f / this.Velocity2().Length());
            return;
         }
         this.renderState.Play(AnimationData.Type.Idle);
      }
   }
}
