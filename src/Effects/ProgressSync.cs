/*
 * Two networked one-shot entities that each carry one progress change: ProgressSync carries a
 * statistic kind with a value, and AchievementSync carries an achievement kind. Initialize builds
 * a high-priority sender for each field, whose getter and setter cast the context back to the
 * concrete type. Serialize pushes those senders together with the slot. On the first Resize call
 * outside a replay, each entity applies its change to the saved progress, saves, and destroys
 * itself.
 */
using Callbacks;
using Contracts;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Effects 
{
	public sealed class ProgressSync : Context, IScalable, IUpdatable
	{
		public override void Initialize()
		{
			base.Initialize();
			// The kind travels as a byte, so ItemKind values must fit in a byte to arrive
			// unchanged.
			this.kindSender = LqFactory.Create<byte>
			(
				Priority.High, 
				((Context x) => (byte)(x as ProgressSync).statistic), 
				((Context x, byte kind) => {(x as ProgressSync).statistic = (ItemKind)kind;}));
			this.valueSender = LqFactory.Create<int>
			(
				Priority.High, 
				((Context x) => (x as ProgressSync).value), 
				((Context x, int amount) => {(x as ProgressSync).value = amount;}));
		}
	
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll
			(
				this.kindSender, 
				this.valueSender, 
				((Sender)this.Slot)
			);
		}
	
		public ProgressSync(ItemKind statistic, int value):base(Switch.On)
		{
			this.statistic = statistic;
			this.value = value;
		}
	
		private Sender kindSender;
		private Sender valueSender;
	
	
		ItemKind statistic;
		int value;
	
		[System.Runtime.CompilerServices.SpecialName]
		public int Scale()
		{
			return 1;
		}
	
		public void Resize(UpdateContext context)
		{
			// While IsReplayed is set, nothing is applied yet and the call retries next update.
			if (this.IsReplayed)
			{
				return;
			}
	
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			// UpdateStatistic keeps the larger of the stored and sent values, so a lower value
			// does not reduce progress.
			progress.UpdateStatistic(this.statistic, this.value);
			progress.SaveProgress();
			// Destroying the entity right after applying means the change is applied at most once
			// per entity.
			this.Destroy(false);
		}
	}
	public sealed class AchievementSync : Context, IScalable, IUpdatable
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll
			(
				this.kindSender, 
				((Sender)this.Slot)
			);
		}
	
		public override void Initialize()
		{
			this.kindSender = 
				LqFactory.Create<byte>
				(
					Priority.High, 
					((Context x) => (byte)(x as AchievementSync).achievement), 
					((Context x, byte kind) => {(x as AchievementSync).achievement = (Kind)kind;}));
			// Unlike ProgressSync, the sender is created before base.Initialize() runs.
			base.Initialize();
		}
	
		public AchievementSync(Kind achievement):base(Switch.On)
		{
			this.achievement = achievement;
		}
	
		private Sender kindSender;
	
		Kind achievement;
	
		[System.Runtime.CompilerServices.SpecialName]
		public int Scale()
		{
			return 1;
		}
	
		public void Resize(UpdateContext context)
		{
			if (this.IsReplayed)
			{
				return;
			}
	
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			// Saves only when the achievement is new, but destroys the entity either way.
			if (!progress.unlockedAchievements.Contains(this.achievement))
			{
				progress.unlockedAchievements.Add(this.achievement);
				progress.SaveProgress();
			}
			this.Destroy(false);
		}
	}
}
