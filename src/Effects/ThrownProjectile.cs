/*
 * Moves a thrown object as a scene node under constant downward acceleration. The thrower becomes
 * its child and rides along at its origin. Apply runs each update: it plays the throw sound once,
 * advances velocity and then position, and destroys the node below Z -30. Its Z coordinate is
 * exposed through a high-priority sender created in Initialize.
 */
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

using Statistics;
using Presentation;
using Components;
using Contracts;
using Protocols;

namespace Effects
{
	public class ThrownProjectile : SceneNode, IMovement, Scripting.IUpdatable
	{
		protected Sender Motion;

		public Vector3 Velocity4;
		public Vector3 Acceleration;
		public float Bounciness;

		private bool hasPlayedSound;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(Motion, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)this.Slot);
		}

		public Scripting.Layer Layer() { return Scripting.Layer.Front; }

		public override void Initialize()
		{
			useAnimationPredicates = true;
			// The sender reads and writes position.Z and rebuilds the matrix on each write;
			// HasParent is passed along as a predicate.
			Motion = NetSerializers.CreateSender(Priority.High, (Context c) => (c as ThrownProjectile).position.Z, (Context c, float v) => { (c as ThrownProjectile).position.Z = v; (c as ThrownProjectile).InvalidateMatrix(); }, HasParent);
			base.Initialize();
		}

		public ThrownProjectile(SceneObject thrower, bool launch) : base(true, Priority.High, Switch.On)
		{
			Bounciness = 0.9f;

			// The cast to object makes this a plain reference check that ignores any operator
			// overloads on SceneObject.
			if((object)thrower != null)
			{
				if(thrower.Parent != null)
				{
					thrower.SetVelocity(thrower.Parent.Velocity());
					this.SetVelocity(thrower.Velocity());
				}

				((SceneNode)thrower).Parent = this;
				((SceneNode)thrower).Position2 = Vector3.Zero;

				if (launch)
					Velocity4 = Vector3.Transform(new Vector3(2, 0, 2), Matrix.CreateRotationZ(thrower.Velocity().Z));
			}
		}

		public void Apply(UpdateContext context)
		{
			if (!hasPlayedSound)
			{
				GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_bandit_throws", WorldPosition, context.Input.GetSelectionInfo(WorldPosition), null);
				hasPlayedSound = true;
			}

			Acceleration = new Vector3(0, 0, -12);

			if (IsBelowFloor())
			{
				Destroy(false);
				return;
			}

			// Velocity is updated before position, so the new velocity moves the node. With
			// elapsed 0.5 and Velocity4.Z 2, Z velocity becomes -4 and Z moves by -2.
			Velocity4 += Acceleration * (float)context.Time.ElapsedGameTime.TotalSeconds;
			Position2 = Position2 + Velocity4 * (float)context.Time.ElapsedGameTime.TotalSeconds;
			InvalidateMatrix();
			Motion.Remove(this);
		}

		public bool IsBelowFloor()
		{
			return this.Position2.Z < -30;
		}

		private bool HasParent()
		{
			return Parent != null;
		}
	}
}
