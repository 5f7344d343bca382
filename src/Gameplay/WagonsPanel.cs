/*
 * Shows which locomotives and wagon levels the saved progress has unlocked, by placing a grid of
 * display vehicles on the tile map and setting the progress bar to unlocked over total. The grid
 * is built once, on the first Apply, after a 50 by 20 empty map part has been added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace Gameplay
{
	public class WagonsPanel : Screens.ScaledWidget, Layout.IMovement, Scripting.IUpdatable
	{
		private bool built;

		/// <summary>
		/// Width is 1 + 2 * (tracked statistics + 1), one two-tile column per statistic plus the
		/// locomotive column, so 3 statistics give 9.
		/// </summary>
		public WagonsPanel() : base(!Profiles.GameplayScreen.IsSettingEnabled(), 1 + 2 * (Profiles.ProgressSaveData.GetTrackedStatistics().Count + 1), 11.5f, Protocols.Strings.GetText(Protocols.Strings.Instance.WagonsUnlocked), Scripting.Switch.Off)
		{
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public void BuildWagonGrid(Statistics.UpdateContext context)
		{
			int unlockedCount = 0;
			int totalCount = 0;
			Screens.TileMap map = new Screens.TileMap();
			int width = 50;
			map.tiles = new Entities.WorldObject[width, 20];
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < 20; j++)
				{
					map.tiles[i, j] = new Screens.EmptyTile(new Discord.GridPoint2(i, j));
				}
			}
			context.Input.AddMapPart(map);
			Screens.StandScreen stand = new Screens.StandScreen(new Layout.SaveCode());
			Profiles.ProgressSaveData progress = Protocols.GameContext.GetCurrent().GetMenuController();
			int column = 7;
			int row = 10;
			int index = 0;
			// Locomotives fill column 7 from row 10 in steps of 2 rows, one per owned achievement;
			// each is halted and pinned unless its achievement is unlocked.
			foreach (Contracts.Kind kind in Profiles.ProgressSaveData.ownedAchievements)
			{
				Wagons.Locomotive locomotive = new Wagons.Locomotive(stand, kind);
				locomotive.Halted = true;
				locomotive.Pinned = !progress.unlockedAchievements.Contains(kind);
				context.Input.PlaceNodeAt(locomotive, (Discord.GridPoint2)Effects.PairFactory.Create(column, row + 2 * index), false);
				index++;
				if (!locomotive.Pinned)
				{
					unlockedCount++;
				}
				totalCount++;
			}
			column += 2;
			// Each tracked statistic gets its own column, starting at 9, with one wagon per level
			// from 0 up to MaxLevel.
			foreach (Protocols.ItemKind item in Profiles.ProgressSaveData.GetTrackedStatistics())
			{
				index = 0;
				bool hasMore = true;
				while (hasMore)
				{
					Wagons.Wagon wagon = new Wagons.Wagon(stand, 0, item, 0);
					wagon.SetQuantity(index);
					wagon.IsPlacing = true;
					// A level is pinned when the statistic is missing or below that level: a
					// stored value of 2 with MaxLevel 4 leaves levels 0 to 2 unpinned and levels 3
					// and 4 pinned, 5 wagons in all.
					wagon.Pinned = !progress.intStatistics.ContainsKey((int)wagon.Thrust()) || progress.intStatistics[(int)wagon.Thrust()] < index;
					context.Input.PlaceNodeAt(wagon, (Discord.GridPoint2)Effects.PairFactory.Create(column, row + 2 * index), false);
					WagonBase wagonBase = WagonBase.Create(item);
					// This is checked before index increases, so the loop runs once more for the
					// level equal to MaxLevel.
					hasMore = index < wagonBase.MaxLevel;
					if (!wagon.Pinned)
					{
						unlockedCount++;
					}
					index++;
					totalCount++;
				}
				column += 2;
			}
			SetProgress(unlockedCount, totalCount);
			built = true;
		}

		public void Apply(Statistics.UpdateContext context)
		{
			if (!built)
			{
				BuildWagonGrid(context);
			}
		}
	}
}
