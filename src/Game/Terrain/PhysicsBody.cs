/*
 * Holds a movable body's mass, friction, drag, thrust, velocity and drift. Integrate advances the
 * position by averaging the velocity before and after drag and thrust. Changes are reported by
 * calling Remove on Sender objects built in Initialize. Frozen bodies get networked position
 * senders that also take parent, contact and position checks, and other bodies get plain animation
 * senders. The velocity and thrust setters call Remove only for X or Y components that actually
 * change, and a mass of 0 marks the body static with zero inverse mass.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Support;
using Layout;

using Profiles;
using Callbacks;
using Scripting;
using Interop2;
using Components;
using Statistics;

using Contracts;

namespace Game.Terrain {
	public class PhysicsBody : SceneObject, IEntity, IMovable {
		protected Sender PositionXMotion, PositionYMotion, VelocityXMotion, StateMotion, VelocityYMotion;

		public const float Gravity = -12f;
		private const float MaxMovement = 1000000f;
		private const float MaxThrust = 1000000f;

		public float Mass() { return mass; }
		/// <summary>
		/// Inverse mass is kept in step with mass. Mass 4 gives 0.25, and mass 0 gives 0 instead of
		/// dividing by zero.
		/// </summary>
		public void Mass(float value) { mass = value; InverseMass = (mass == 0) ? 0 : 1.0f / value; }
		private float mass;

		[System.ComponentModel.Browsable(false)]
		public float InverseMass { get => this.inverseMass; private set => this.inverseMass = value; }
		private float inverseMass;

		/// <summary>
		/// Returns the friction value set through Friction.
		/// </summary>
		public float ShouldUseAltStatus() { return friction; }
		public void Friction(float value) { friction = value; }
		private float friction;

		public float Drag() { return drag; }
		public void Drag(float value) { drag = value; }
		private float drag;

		public Vector3 Thrust() { return ThrustVector; }
		public void Thrust(Vector3 value)
		{
			// Only X and Y are compared, so a change in thrust Z calls no sender.
			if(ThrustVector.X != value.X)
				VelocityXMotion.Remove(this);
			if(ThrustVector.Y != value.Y)
				VelocityYMotion.Remove(this);

			ThrustVector = value;
		}
		protected Vector3 ThrustVector;

		public virtual Vector3 Velocity2() { return Movement; }
		public virtual void Velocity(Vector3 value)
		{
			// Components under 0.000001 in size are snapped to 0 first. A change from 0 to
			// 0.0000005 therefore counts as no change.
			if (System.Math.Abs(value.X) < 0.000001)
				value.X = 0;
			if (System.Math.Abs(value.Y) < 0.000001)
				value.Y = 0;

			if (Movement.X != value.X)
				PositionXMotion.Remove(this);
			if (Movement.Y != value.Y)
				PositionYMotion.Remove(this);

			Movement = value;
		}

		protected Vector3 Movement;

		public Vector3 GetDrift() { return DriftVector; }
		public void Drift(Vector3 value) { DriftVector = value; }
		protected Vector3 DriftVector;

		[System.ComponentModel.Browsable(false)]
		public bool Airborne { get => this.airborne; set => this.airborne = value; }
		private bool airborne;

		[System.ComponentModel.Browsable(false)]
		public bool Settled { get => settled; protected set { settled = value; StateMotion.Remove(this); } }
		private bool settled = true;

		public Shape Collider() { return collider; }
		protected void Collider(Shape value) { collider = value;  }
		private Shape collider;
		[System.ComponentModel.Browsable(false)]
		public override Shape DefaultStatus => Collider();

		[System.ComponentModel.Browsable(false)]
		public List<ParticleSlot> Contacts { get => this.contacts; private set => this.contacts = value; }
		private List<ParticleSlot> contacts = new List<ParticleSlot>();
		public virtual bool Collides(IEntity other) { return true; }
		/// <summary>Bodies are drawn only while in view unless a subclass says otherwise.</summary>
		public virtual bool IsAlwaysVisible() { return false; }
		public virtual bool IsStatic2() { return false; }
		public virtual bool IsVisibleToPlayer => true;
		public virtual bool IsInteractable => true;
		/// <summary>The position relative to the parent; subclasses that draw with an offset take it out.</summary>
		public virtual Vector3 GetLocalPosition() { return Position2; }
		public virtual void SetLocalPosition(Vector3 value) { Position2 = value; }


		[System.ComponentModel.Browsable(false)]
		public bool IsStatic => mass == 0;

		[System.ComponentModel.Browsable(false)]
		public Vector3 LastStep { get => this.lastStep; private set => this.lastStep = value; }
		private Vector3 lastStep;

		public ColliderManager Shape() { return controller; }
		public void Controller(ColliderManager value) { controller = value; }
		private ColliderManager controller;

		public bool Frozen() { return frozen; }
		private void SetFrozen(bool value) { frozen = value; }
		private bool frozen;

		public override void Initialize()
		{
			base.Initialize();

			xNotifier.TryRelease();
			yNotifier.TryRelease();

			// The motion senders are created before the position notifiers because the frozen
			// branch passes PositionXMotion and PositionYMotion into them.
			this.PositionXMotion = LqFactory.Create<float>(animationClock, (Context c) => (c as PhysicsBody).Movement.X, (Context c, float v) => { (c as PhysicsBody).Movement.X = v; });
			this.PositionYMotion = LqFactory.Create<float>(animationClock, (Context c) => (c as PhysicsBody).Movement.Y, (Context c, float v) => { (c as PhysicsBody).Movement.Y = v; });

			this.VelocityXMotion = LqFactory.Create<float>(animationClock, (Context c) => (c as PhysicsBody).ThrustVector.X, (Context c, float v) => { (c as PhysicsBody).ThrustVector.X = v; });
			this.VelocityYMotion = LqFactory.Create<float>(animationClock, (Context c) => (c as PhysicsBody).ThrustVector.Y, (Context c, float v) => { (c as PhysicsBody).ThrustVector.Y = v; });

			this.StateMotion = LqFactory.Create<bool>(animationClock, (Context c) => (c as PhysicsBody).Settled, (Context c, bool v) => { (c as PhysicsBody).Settled = v; });

			if (Frozen())
			{
				xNotifier = NetSerializers.CreateSender(animationClock, (Context c) => (c as PhysicsBody).position.X, (Context c, float v) => { (c as PhysicsBody).position.X = v; (c as PhysicsBody).InvalidateMatrix(); }, PositionXMotion, HasParentX, HasContactsX, PositionX);
				yNotifier = NetSerializers.CreateSender(animationClock, (Context c) => (c as PhysicsBody).position.Y, (Context c, float v) => { (c as PhysicsBody).position.Y = v; (c as PhysicsBody).InvalidateMatrix(); }, PositionYMotion, HasParentY, HasContactsY, PositionY);
			}
			else
			{
				xNotifier = LqFactory.Create<float>(animationClock, (Context c) => (c as PhysicsBody).position.X, (Context c, float v) => { (c as PhysicsBody).position.X = v; (c as PhysicsBody).InvalidateMatrix(); });
				yNotifier = LqFactory.Create<float>(animationClock, (Context c) => (c as PhysicsBody).position.Y, (Context c, float v) => { (c as PhysicsBody).position.Y = v; (c as PhysicsBody).InvalidateMatrix(); });
			}
		}

		public PhysicsBody(bool isFrozen, float bodyMass, float bodyFriction, float bodyDrag, Shape bodyCollider, Priority priority, Switch state = Switch.On) : base(isFrozen, priority, state)
		{
			SetFrozen(isFrozen);

			Mass(bodyMass);
			Friction(bodyFriction);

			Collider(bodyCollider);
			Drag(bodyDrag);

			// The field is written directly, and zero velocity and thrust match the
			// zero-initialised vectors. None of the senders' Remove calls run here.
			settled = true;

			Velocity(Vector3.Zero);
			Thrust(Vector3.Zero);
		}

		public virtual void Move(Vector3 offset)
		{
			position += offset;
			InvalidateMatrix();

			// Only when IsOwner is set are the position notifiers marked after a direct move.
			if(((Context)this).IsOwner)
			{
				xNotifier.Remove(this);
				yNotifier.Remove(this);
			}
		}

		protected void ClampVelocity(float limit)
		{
			// Compares squared lengths to avoid a square root. With limit 5, (6, 8, 0) has length
			// 10 and becomes (0.6, 0.8, 0) * 5 = (3, 4, 0).
			if (Movement.LengthSquared() > limit * limit)
			{
				Movement.Normalize();
				Movement *= limit;
			}
		}

		public override void SetEnabled(bool enabled)
		{
			base.SetEnabled(enabled);
			// The null-conditional skips re-attaching when no controller has been set.
			Shape()?.Attach(this);
		}

		public void ResetState()
		{
			Thrust(new Vector3());
			Velocity(new Vector3());
		}

		public bool IsOnGround()
		{
			// Counts as grounded below Z 0.01, without checking velocity.
			return Position2.Z < 0.01f;
		}

		public void Integrate(float elapsed)
		{
			// X and Y of velocity and thrust above 1,000,000 are cut to that value, and NaN or
			// infinite ones are reset to 0, before they can reach the position. Z components are
			// left as they are.
			if (Movement.X > 1000000)
				Movement.X = 1000000;
			if(Movement.Y > 1000000)
				Movement.Y = 1000000;
			if (ThrustVector.X > 1000000)
				ThrustVector.X = 1000000;
			if (ThrustVector.Y > 1000000)
				ThrustVector.Y = 1000000;

			if(float.IsNaN(Movement.X) || float.IsInfinity(Movement.X))
				Movement.X = 0;
			if (float.IsNaN(Movement.Y) || float.IsInfinity(Movement.Y))
				Movement.Y = 0;
			if (float.IsNaN(ThrustVector.X) || float.IsInfinity(ThrustVector.X))
				ThrustVector.X = 0;
			if (float.IsNaN(ThrustVector.Y) || float.IsInfinity(ThrustVector.Y))
				ThrustVector.Y = 0;

			// The velocity from before drag is kept so the step can average the old and new
			// values.
			Vector3 shot = Movement;
			// Drag is a factor applied once per call and is not scaled by elapsed time.
			Movement *= Drag();

			if (System.Math.Abs(Movement.X) < 0.000001)
				Movement.X = 0;
			if (System.Math.Abs(Movement.Y) < 0.000001)
				Movement.Y = 0;

			Vector3 now = Movement + Thrust() * elapsed;

			Movement = now;
			// The step averages the velocities. With X velocity 2, drag 0.5, no thrust and elapsed
			// 0.1, the new velocity is 1 and the step is (1 + 2) * 0.5 * 0.1 = 0.15. That step is
			// stored in LastStep and added to position.
			now = (Movement + shot) * 0.5f * elapsed;
			LastStep = now;

			position += LastStep;

			// Remove is called on both position notifiers after every integration, but on the
			// velocity senders only for nonzero components.
			xNotifier.Remove(this);
			yNotifier.Remove(this);

			if (Movement.X != 0)
				PositionXMotion.Remove(this);
			if (Movement.Y != 0)
				PositionYMotion.Remove(this);

			InvalidateMatrix();
		}

		/// <summary>
		/// These checks and position readers are handed to the networked senders for frozen bodies
		/// in Initialize.
		/// </summary>
		private bool HasParentX() { return Parent != null; }
		private bool HasContactsX() { return Contacts.Count > 0; }
		private float PositionX() { return Position2.X; }

		private bool HasParentY() { return Parent != null; }
		private bool HasContactsY() { return Contacts.Count > 0; }
		private float PositionY() { return Position2.Y; }
	}
}
