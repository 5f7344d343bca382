/*
 * Builds the progress hub from a character carousel, a wagon carousel and a statistics button.
 * Each carousel is a Post given a count and a selector that builds the scene object for an index,
 * so each count function must walk the same sequence as its selector. Characters are walked group
 * by group. Wagons are walked as owned achievements first, then each tracked modifier's levels 0
 * through MaxLevel. Objects not yet unlocked come back pinned. Leaving destroys the worker actors
 * and shop items of the last entity when the map has parts.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Layout;
using Components;
using Contracts;
using Protocols;
using Scripting;
using Profiles;
using Entities;
using Statistics;
using Gameplay;
using Wagons;

namespace Screens
{
	public class ProgressHubScreen : GameModeBase
	{
		public ProgressHubScreen() : base(Switch.Off)
		{
		}

		public override void BuildItems()
		{
			MenuBuilder menu = new MenuBuilder();
			menu.Attach(new Vector3(0f, 0f, 0f));

			var progress = GameContext.GetCurrent().GetMenuController();
			string text = Strings.GetText(Strings.Instance.Characters);
			// The hint appears only while the level is below the unlockedIds count and replays are
			// off. A remaining count above 1 is formatted into NextInXStations, and 1 or less uses
			// NextIn1Station.
			if (progress.GetLevel() < AssetLibrary.unlockedIds.Count && !GameContext.EnableReplays)
			{
				int num = progress.GetRemainingPoints();
				if (num > 1)
				{
					text =
						text + " (" + string.Format(Strings.GetText(Strings.Instance.NextInXStations), num) + ")";
				}
				else
				{
					text = text + " (" + Strings.GetText(Strings.Instance.NextIn1Station) + ")";
				}
			}

			characterCarousel = new Post(!GameplayScreen.IsSettingEnabled(), characterSelector,
				countNumberOfUnlockedCharacters(), 6, 2,
								  text);
			menu.Add(characterCarousel);
			wagonCarousel = new Post(!GameplayScreen.IsSettingEnabled(), wagonSelector, countUnlockedWagons(),
										4, 3, Strings.GetText(Strings.Instance.WagonsUnlocked));
			wagonCarousel.StartOffset = 1;
			wagonCarousel.ItemOffsetX = 0.5f;
			menu.Add(wagonCarousel);
			var pf = new BackActionButton(Strings.Instance.Statistics, null, delegate (UpdateContext context, Worker worker)
			{
				MenuFactory.OpenStatisticsMenu(null, worker.GetAssignedController());
			}, Hint.Alignment.BrT, Axis.Option0, Switch.Off, null, true, false);
			menu.Add(pf);
			menu.Attach(this);

			// This runs after menu.Attach, so Position() reflects the laid-out place. X shifts by
			// 13 minus Position().X, and Y drops by 0.5.
			pf.Position2 =
				new Vector3(pf.Position2.X - pf.Position().X + 13f,
				pf.Position2.Y - 0.5f, pf.Position2.Z);

			characterCarousel.RequestRefresh();
			wagonCarousel.RequestRefresh();

			SetStartHandler((q, r) =>
			{
				NavigateTo(q, new MainMenuScreen());
			}, false);
			SetNetworked(false);

			SetModName("Progress");
		}

		private int countNumberOfUnlockedCharacters()
		{
			// Sums the sizes of all groups, matching the index order characterSelector walks.
			int search = 0;
			var lists = AssetLibrary.GetGroupedIds();
			for (int i = 0; i < lists.Count; i++)
			{
				var list = lists[i];
				search += list.Count;
			}
			return search;
		}

		private SceneObject characterSelector(int index)
		{
			var progress = GameContext.GetCurrent().GetMenuController();

			var unlockedCharacters = AssetLibrary.GetFilteredIds();
			var list = AssetLibrary.GetGroupedIds();
			int search = 0;
			foreach (var list2 in list)
			{
				foreach (int num in list2)
				{
					// search counts characters across groups in order. With groups of 3 and 2,
					// index 4 is the second id of the second group. An out-of-range index returns
					// null.
					if (search == index)
					{
						return new WorkerActor(num)
						{
							Pinned = !unlockedCharacters.Contains(num)
						};

					}
					search++;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the owned count plus MaxLevel+1 per tracked modifier, because i runs from 0
		/// through its MaxLevel. For example, MaxLevel 2 adds 3. This must match the order in
		/// wagonSelector.
		/// </summary>
		private int countUnlockedWagons()
		{
			var progress = GameContext.GetCurrent().GetMenuController();
			int search = ProgressSaveData.ownedAchievements.Count;

			foreach (ItemKind wagonModifier in ProgressSaveData.GetTrackedStatistics())
			{
				int i = 0;
				bool flag = true;
				while (flag)
				{
					int num = WagonBase.Create(wagonModifier).MaxLevel;
					flag = (i < num);
					search++;
					i++;
				}
			}
			return search;
		}

		private SceneObject wagonSelector(int index)
		{
			var list = new List<SceneObject>();
			var stand = new StandScreen(new SaveCode());

			var progress = GameContext.GetCurrent().GetMenuController();
			int num = 0;
			// Owned achievements take indices 0 through Count-1, in the same order
			// countUnlockedWagons counts them.
			foreach (Kind wagonType in ProgressSaveData.ownedAchievements)
			{
				if (num == index)
				{
					var engineWagons = new Locomotive(stand, wagonType)
					{ Halted = true };

					engineWagons.Pinned =
						!progress.unlockedAchievements.Contains(wagonType);

					return engineWagons;

				}
				num++;
			}
			foreach (ItemKind wagonModifier in ProgressSaveData.GetTrackedStatistics())
			{
				int i = 0;
				bool flag = true;
				// Example: with two owned entries and a first modifier of MaxLevel 2, indices 2, 3
				// and 4 give levels 0, 1 and 2.
				while (flag)
				{
					if (num == index)
					{
						var extraCarWagons =
							new Wagon(stand, 0, wagonModifier, 0);
						extraCarWagons.SetQuantity(i);
						extraCarWagons.IsPlacing = true;
						// Pinned unless intStatistics has an entry keyed by Thrust() whose value
						// is at least i.
						extraCarWagons.Pinned = !progress.intStatistics.ContainsKey((int)extraCarWagons.Thrust()) ||
							progress.intStatistics[(int)extraCarWagons.Thrust()] < i;
						return extraCarWagons;
					}
					int num2 = WagonBase.Create(wagonModifier).MaxLevel;
					flag = (i < num2);
					i++;
					num++;
				}
			}
			return null;
		}

		public override void NavigateTo(UpdateContext a, GameModeBase b)
		{
			// When the map has parts, the worker actors and shop items of the last entity are destroyed
			// before navigating.
			if (a.Input.GetMapParts().GetCount() > 0)
			{
				// The ?. yields null when GetEntities returns null, and that skips the cleanup.
				var previous = GameContext.GetCurrent().GetEntities()?.Last();
				if (previous != null)
				{
					foreach (var passenger in previous.EnumerateOfType<WorkerActor>())
					{
						passenger.Destroy(false);
					}
					foreach (var worker in previous.EnumerateOfType<ShopItem>())
					{
						worker.Destroy(false);
					}
				}

			}
			base.NavigateTo(a, b);
		}

		private Post characterCarousel;
		private Post wagonCarousel;
	}
}
