/*
 * A left-aligned wagon shelf that shows each tracked wagon kind as a column of tier items, one
 * ActivatableEntity per level. The constructor counts how many tiers each kind has and stores the
 * counts in tierCounts. PopulatePage later uses those counts to fill or clear the grid tiles of
 * the current page, creating each item through CreateItem.
 */
using System;
using System.Collections.Generic;
using Components;
using Contracts;
using Discord;
using Effects;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Screens;
using Statistics;
using Wagons;

namespace Gameplay
{
	public class WagonShelf : Post
	{
		public WagonShelf() : base(true, null, ProgressSaveData.GetTrackedStatistics().Count, 3, 2, Strings.GetText(Strings.Instance.Wagons))
		{
			base.StartOffset = 2;
			base.ItemOffsetX = 0f;
			base.OnBehaviorDetached(this);
			this.IsCompact = true;
			this.TitleLabel.SetAlignment(Hint.Alignment.Left);
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			List<ItemKind> kinds = ProgressSaveData.GetTrackedStatistics();
			new StandScreen(null);
			for (int i = 0; i < kinds.Count; i++)
			{
				int count = 0;
				ItemKind kind = kinds[i];
				int tier = 0;
				bool more = true;
				// Counts tiers 0 through MaxLevel, so a wagon with MaxLevel 2 records 3; the
				// entities built in this loop only drive the count.
				while (more)
				{
					ActivatableEntity entity = new ActivatableEntity(progress.intStatistics.ContainsKey((int)kind) && progress.intStatistics[(int)kind] >= tier, kind, tier);
					entity.SetQuantity(tier);
					WagonBase wagon = WagonBase.Create(kind);
					more = (tier < wagon.MaxLevel);
					tier++;
					count++;
				}
				this.tierCounts.Add(count);
			}
		}

		private ActivatableEntity CreateItem(int index, int tier)
		{
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			List<ItemKind> kinds = ProgressSaveData.GetTrackedStatistics();
			new StandScreen(null);
			if (kinds.Count <= index)
			{
				return null;
			}
			ItemKind kind = kinds[index];
			// A tier is unlocked once the stored statistic for this kind has reached it; a missing
			// key means locked.
			ActivatableEntity entity = new ActivatableEntity(progress.intStatistics.ContainsKey((int)kind) && progress.intStatistics[(int)kind] >= tier, kind, tier);
			entity.SetQuantity(tier);
			return entity;
		}

		protected override void PopulatePage(UpdateContext context, bool clear)
		{
			// Only the master instance edits the tiles.
			if (this.IsMaster)
			{
				int x = (int)this.WorldPosition.X + this.StartOffset;
				int top = (int)this.WorldPosition.Y - 2;
				// Index of the page's first item: page 1 with 3 columns starts at index 3.
				int first = this.GetCurrentPage() * this.ColumnCount;
				for (int i = 0; i < this.ColumnCount; i++)
				{
					int y = top;
					// Rows step downward by rowSpacing, starting two tiles below the shelf, with
					// tier 0 at the top.
					for (int j = 0; j < 3; j++)
					{
						if (clear)
						{
							SceneObject node = context.Input.GetNodeOnTile((GridPoint2)PairFactory.Create<int, int>(x, y));
							context.Input.PlaceNodeAt(null, (GridPoint2)PairFactory.Create<int, int>(x, y), false);
							if (node != null)
							{
								this.SpawnedItems.Remove(node);
							}
						}
						else
						{
							// The whole fill stops at the first column past the item count.
							if (base.TotalItems <= first + i)
							{
								return;
							}
							// Tiers the kind does not have are skipped, and so are occupied tiles,
							// so refilling does not duplicate items.
							if (this.tierCounts[first + i] > j && context.Input.GetNodeOnTile((GridPoint2)PairFactory.Create<int, int>(x, y)) == null)
							{
								ActivatableEntity entity = this.CreateItem(first + i, j);
								context.Input.PlaceNodeAt(entity, (GridPoint2)PairFactory.Create<int, int>(x, y), false);
								((SceneNode)entity).Position2 = new Vector3(this.ItemOffsetX, 0f, 0f);
								if (entity != null)
								{
									((ShopItem)entity).GetPrimaryService();
								}
								this.SpawnedItems.Add(entity);
							}
						}
						y -= this.rowSpacing;
					}
					x += this.SlotSpacing;
				}
			}
		}

		private int rowSpacing = 2;

		private List<int> tierCounts = new List<int>();
	}
}
