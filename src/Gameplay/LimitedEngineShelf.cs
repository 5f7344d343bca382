/*
 * The same shelf as the full engine list, except that the item count and CreateItem both stop one
 * short, so the last entry of ownedAchievements is never offered; with five entries, only indexes
 * 0 to 3 produce a LinkedLocomotive.
 */
using System;
using Components;
using Contracts;
using Profiles;
using Protocols;
using Wagons;

namespace Gameplay
{
	public class LimitedEngineShelf : Post
	{
		public LimitedEngineShelf() : base(true, null, ProgressSaveData.ownedAchievements.Count - 1, 2, 3, Strings.GetText(Strings.Instance.Engines))
		{
			base.StartOffset = 2;
			base.ItemOffsetX = 1f;
			base.OnBehaviorDetached(this);
			this.IsCompact = true;
			this.TitleLabel.SetAlignment(Hint.Alignment.Center);
			this.ItemProvider = new Func<int, SceneObject>(this.CreateItem);
		}

		private SceneObject CreateItem(int index)
		{
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			// This limit matches the count passed to the base constructor.
			if (ProgressSaveData.ownedAchievements.Count - 1 <= index)
			{
				return null;
			}
			Kind kind = ProgressSaveData.ownedAchievements[index];
			return new LinkedLocomotive(progress.unlockedAchievements.Contains(kind), kind);
		}
	}
}
