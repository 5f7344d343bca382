/*
 * Base for behaviors tied to an owner scene object. Subclasses decide through ShouldContinue, and
 * Apply puts both the owner and the behavior to sleep once that check fails. The owner reference
 * is synchronized by a high-priority sender that resolves ids back to objects.
 */
using Statistics;
using Callbacks;
using Scripting;
using Layout;
using Profiles;
using Microsoft.Xna.Framework;
using Components;
using Game.Terrain;

namespace Effects
{
	public abstract class ActorBehavior : Context, IMovement, IUpdatable
	{
		protected Sender link;

		protected SceneObject owner;

		public Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		public SceneObject Owner()
		{
			return this.owner;
		}

		public override void Initialize()
		{
			base.Initialize();
			link = NetSerializers.CreateSender(Priority.High, (Context entity) => ((ActorBehavior)entity).owner, delegate(Context entity, SceneObject value)
			{
				((ActorBehavior)entity).owner = value;
			}, (int id) => FindById(id));
		}

		public ActorBehavior(SceneObject owner)
			: base(Switch.On)
		{
			this.owner = owner;
		}

		public abstract bool ShouldContinue(UpdateContext context);

		public void Apply(UpdateContext context)
		{
			if (this.owner != null && !this.ShouldContinue(context))
			{
				if (!this.owner.IsAsleep)
				{
					this.owner.SetAwake(false);
				}
				this.SetAwake(false);
			}
			// A behavior without an owner skips ShouldContinue through the null check above and
			// goes to sleep on its first Apply.
			if (this.owner == null)
			{
				this.SetAwake(false);
			}
		}
	}
}
