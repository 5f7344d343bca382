/*
 * A compact, centered menu shelf that lists every entry of ProgressSaveData.ownedAchievements as a
 * LinkedLocomotive, built on demand through ItemProvider; an entry is shown unlocked when the
 * current progress has it in unlockedAchievements.
 */
using System;
using Components;
using Contracts;
using Profiles;
using Protocols;
using Wagons;

namespace Gameplay
{
	public class EngineShelf : Post
	{
		public EngineShelf() : base(true, null, ProgressSaveData.ownedAchievements.Count, 2, 3, Strings.GetText(Strings.Instance.Engines))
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
			// Any index at or past the end of the list yields null.
			if (ProgressSaveData.ownedAchievements.Count <= index)
			{
				return null;
			}
			Kind kind = ProgressSaveData.ownedAchievements[index];
			return new LinkedLocomotive(progress.unlockedAchievements.Contains(kind), kind);
		}
	}
}
