/*
 * Unlocks an achievement through the current game context's save manager whenever Resize runs, as
 * long as no trigger worker is set or the trigger is local. Initialize builds two medium-priority
 * senders. One carries the achievement id as a ushort, and the other carries the trigger as a
 * Worker reference.
 */
using System;
using GameEngine;
using Protocols;
using Statistics;
using Scripting;
using Layout;
using Profiles;
using Gameplay;
using Callbacks;

namespace Effects
{
	[Obsolete("Probably not needed with new system")]
	public class AchievementBehavior : Context, IScalable, IUpdatable
	{
		private AchievementID achievementId;

		private Worker trigger;

		private Sender achievementChannel;

		private Sender triggerChannel;

		public int Scale()
		{
			// Reports a scale of 0 unconditionally.
			return 0;
		}

		public override void Initialize()
		{
			base.Initialize();
			// The id is narrowed to ushort for sending, so only enum values that fit in 16 bits
			// survive the round trip.
			achievementChannel = LqFactory.Create(Priority.Medium, (Context entity) => (ushort)((AchievementBehavior)entity).achievementId, delegate(Context entity, ushort value)
			{
				((AchievementBehavior)entity).achievementId = (AchievementID)value;
			});
			// The trigger is sent as an entity reference and resolved back through FindById on
			// the receiving side.
			triggerChannel = NetSerializers.CreateSender(Priority.Medium, (Context entity) => ((AchievementBehavior)entity).trigger, delegate(Context entity, Worker value)
			{
				((AchievementBehavior)entity).trigger = value;
			}, (int id) => FindById(id));
		}

		public AchievementBehavior(AchievementID achievementId, Worker trigger = null)
			: base(Switch.On)
		{
			this.achievementId = achievementId;
			this.trigger = trigger;
		}

		public void Resize(UpdateContext context)
		{
			// With a trigger set, only an instance where that trigger is local unlocks, so a
			// remote trigger does nothing here.
			if (trigger == null || trigger.IsLocal)
			{
				GameContext.GetCurrent().GetSaveManager().UnlockAchievement(achievementId);
			}
		}
	}
}
