/*
 * Holds stone and wood material blocks as child scene objects, in two stacks, each capped at twice
 * the boosted level plus three. The acceptance checks (CanAcceptKind, CanLinkTo, TryLink) count
 * the current children of a kind against its cap and refuse while the wagon is blocked. TryLink
 * with simulate false reparents the block to the wagon. ArrangeCargo then stacks stone upward from
 * one origin and wood from another, asks each crafting wagon on the train to refresh, and closes
 * the label once both kinds are aboard. ReleaseCargo destroys the label and each child.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Wagons2
{
	public class BoxWagon : WagonBase, IStatisticsRecorder
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		[SpecialName]
		public override ItemKind GetKind()
		{
			return ItemKind.Box;
		}

		public bool CanRecord(SceneObject item)
		{
			MaterialBlock block;
			// Stays false until Record has stored a block; after that, a candidate matches only if
			// it is a MaterialBlock of the same material kind as the recorded one.
			return this.entry != null && ObjectLookup.TryCast<MaterialBlock, SceneObject>(item, out block) && this.entry.GetKind() == block.GetKind();
		}

		public void Record(SceneObject item)
		{
			// The as-cast leaves entry null for anything that is not a MaterialBlock, which turns
			// CanRecord back to false.
			this.entry = (item as MaterialBlock);
		}

		public override float GetFillRatio(MaterialBlock.MaterialKind kind)
		{
			if (kind == MaterialBlock.MaterialKind.Stone)
			{
				// Any kind other than Stone gets the wood ratio. With a boosted level of 1 the
				// capacity is 5, so 2 stone blocks give 0.4.
				return (float)this.CountPrimary() / (float)this.PrimaryCapacity();
			}
			return (float)this.CountSecondary() / (float)this.SecondaryCapacity();
		}

		[SpecialName]
		public int CountPrimary()
		{
			int count = 0;
			// Only children that are MaterialBlocks are counted, so other children never use up
			// stone capacity.
			using (IEnumerator<MaterialBlock> enumerator = this.GetChildren<MaterialBlock>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.GetKind() == MaterialBlock.MaterialKind.Stone)
					{
						count++;
					}
				}
			}
			return count;
		}

		[SpecialName]
		public int CountSecondary()
		{
			int count = 0;
			using (IEnumerator<MaterialBlock> enumerator = this.GetChildren<MaterialBlock>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.GetKind() == MaterialBlock.MaterialKind.Wood)
					{
						count++;
					}
				}
			}
			return count;
		}

		[SpecialName]
		private int SecondaryCapacity()
		{
			// Same formula as PrimaryCapacity: boosted level 0 gives 3 slots, and level 2 gives 7.
			return this.GetBoostedLevel() * 2 + 3;
		}

		[SpecialName]
		private int PrimaryCapacity()
		{
			return this.GetBoostedLevel() * 2 + 3;
		}

		public override string FormatDescription(string format)
		{
			// The {0} placeholder always gets the constant 2, whatever the level.
			return string.Format(format, 2);
		}

		public override List<Pair<string, string>> GetStats()
		{
			// The value uses the plain level, not the boosted one, at 2 per level: level 3 shows
			// "+6".
			return new List<Pair<string, string>> {
				PairFactory.Create<string, string>("3", "+" + (2 * this.GetLevel()))
			};
		}

		public BoxWagon () : base ("BoxWagon_1", 1.6f, 0.9f, Switch.On)
		{
			this.labelAnchor = new Vector3(0f, 0f, 0.725f);
		}

		protected override void AttachSprite()
		{
			base.AttachSprite();
			// The two-emoji label floats 1.6 above the wagon until ArrangeCargo finds both kinds
			// loaded or ReleaseCargo destroys it.
			this.Body = LabelFactory.CreateEmojiPair("Wood", "Iron");
			this.Body.BaseOffset = new Vector3(0f, 0f, 1.6f);
			this.Attach(this.Body);
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			// The model index is clamped to 1..3: level 0 loads BoxWagon_1, level 1 loads
			// BoxWagon_2, and level 5 still loads BoxWagon_3.
			int num = this.GetLevel() + 1;
			if (num >= 3)
			{
				num = 3;
			}
			if (num <= 1)
			{
				num = 1;
			}
			this.renderState = this.GetPrimaryService().LoadModel("BoxWagon_" + num);
		}

		public override bool CanInteractWith(Worker worker, SceneObject item)
		{
			return base.CanInteractWith(worker, item);
		}

		public override bool CanTake(SceneObject item)
		{
			// The is-check runs first, so the cast below never receives a non-MaterialBlock.
			return item is MaterialBlock && this.CanAcceptKind((item as MaterialBlock).GetKind());
		}

		public override bool CanAcceptKind(MaterialBlock.MaterialKind kind)
		{
			// Inactive wagons are refused here, but TryLink and CanLinkTo check only IsBlocked.
			if (this.IsBlocked() || this.IsInactive())
			{
				return false;
			}
			if (kind == MaterialBlock.MaterialKind.Wood && this.CountSecondary() < this.SecondaryCapacity())
			{
				return true;
			}
			if (kind == MaterialBlock.MaterialKind.Stone && this.CountPrimary() < this.PrimaryCapacity())
			{
				return true;
			}
			return false;
		}

		public MaterialBlock FindSecondary()
		{
			// Returns the first wood block in child order, or null when there is none.
			using (IEnumerator<SceneObject> enumerator = this.GetChildren<SceneObject>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SceneObject child = enumerator.Current;
					if (child is MaterialBlock && (child as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Wood)
					{
						return child as MaterialBlock;
					}
				}
			}
			return null;
		}

		public MaterialBlock FindPrimary()
		{
			using (IEnumerator<SceneObject> enumerator = this.GetChildren<SceneObject>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SceneObject child = enumerator.Current;
					if (child is MaterialBlock && (child as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Stone)
					{
						return child as MaterialBlock;
					}
				}
			}
			return null;
		}

		public override bool TryLink(SceneObject item, bool simulate)
		{
			// The base class gets the first chance, and if it links the item, the capacity checks
			// below are skipped.
			if (base.TryLink(item, simulate))
			{
				return true;
			}
			if (this.IsBlocked())
			{
				return false;
			}
			if (item is MaterialBlock)
			{
				MaterialBlock block = item as MaterialBlock;
				// A stone block with no room falls into the else branch, where it is rejected
				// because its kind is not Wood.
				if (block.GetKind() == MaterialBlock.MaterialKind.Stone && this.CountPrimary() < this.PrimaryCapacity())
				{
					// With simulate true, the method only reports whether the link would succeed
					// and leaves the parent unchanged.
					if (!simulate)
					{
						block.Parent = this;
					}
				}
				else
				{
					if (block.GetKind() != MaterialBlock.MaterialKind.Wood || this.CountSecondary() >= this.SecondaryCapacity())
					{
						return false;
					}
					if (!simulate)
					{
						block.Parent = this;
					}
				}
				return true;
			}
			return false;
		}

		public override SceneObject PickAt(Vector3 position)
		{
			if (this.IsBlocked())
			{
				return null;
			}
			List<SceneObject> list = this.GetChildren<SceneObject>().ToList<SceneObject>();
			float num = float.PositiveInfinity;
			MaterialBlock result = null;
			using (IEnumerator<MaterialBlock> enumerator = this.GetChildren<MaterialBlock>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MaterialBlock block = enumerator.Current;
					// Distance is measured in the X/Y plane only, squared and without a root,
					// because it is only compared. The strict comparison keeps the earlier block
					// on ties, and no blocks means null.
					float num2 = block.WorldPosition.X - position.X;
					float num3 = block.WorldPosition.Y - position.Y;
					float num4 = num2 * num2 + num3 * num3;
					if (num > num4)
					{
						num = num4;
						result = block;
					}
				}
			}
			return result;
		}

		public override SceneObject ResolveLink(SceneObject item, bool simulate)
		{
			if (this.IsBlocked())
			{
				return null;
			}
			SceneObject slot = null;
			slot = this.FindSelectableRoot();
			if (slot == null)
			{
				return null;
			}
			// When the selectable root is the wagon itself, it is returned without trying to link
			// the item.
			if (slot == this)
			{
				return slot;
			}
			if (this.TryLink(item, simulate))
			{
				return slot;
			}
			return null;
		}

		public override bool CanLinkTo(SceneObject item)
		{
			// Applies the same rules as TryLink but never reparents anything.
			if (base.CanLinkTo(item))
			{
				return true;
			}
			if (this.IsBlocked())
			{
				return false;
			}
			if (item is MaterialBlock)
			{
				MaterialBlock block = item as MaterialBlock;
				if (block.GetKind() == MaterialBlock.MaterialKind.Stone && this.CountPrimary() < this.PrimaryCapacity())
				{
					return true;
				}
				if (block.GetKind() == MaterialBlock.MaterialKind.Wood && this.CountSecondary() < this.SecondaryCapacity())
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public void HandleUpdate(FrameContext frame)
		{
			if (!GameContext.GetCurrent().GetDebugMode())
			{
				this.IsInactive();
			}
		}

		public override void ArrangeCargo()
		{
			base.ArrangeCargo();
			// Each block is placed at the running origin, which then rises by that block's
			// rendered height. For example, two stone blocks 0.2 high sit at z 0.55 and 0.75.
			Vector3 vector = this.secondaryStackOrigin;
			Vector3 vector2 = this.primaryStackOrigin;
			_ = Vector3.Zero;
			bool flag = false;
			bool flag2 = false;
			using (IEnumerator<SceneObject> enumerator = this.GetChildren<SceneObject>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current is MaterialBlock)
					{
						MaterialBlock block = enumerator.Current as MaterialBlock;
						if (block.GetKind() == MaterialBlock.MaterialKind.Stone)
						{
							flag = true;
							block.Position2 = vector2;
							block.RenderState.Play(AnimationData.Type.Idle);
							vector2 += new Vector3(0f, 0f, block.RenderState.GetHeight());
						}
						else if (block.GetKind() == MaterialBlock.MaterialKind.Wood)
						{
							flag2 = true;
							block.Position2 = vector;
							block.RenderState.Play(AnimationData.Type.Idle);
							vector += new Vector3(0f, 0f, block.RenderState.GetHeight());
						}
					}
				}
			}
			// Crafting wagons are told to refresh after the cargo has been rearranged, and no
			// train means no refresh.
			if (this.GetTrain() != null)
			{
				using (IEnumerator<CraftingWagon> enumerator = this.GetTrain().EnumerateWagons<CraftingWagon>().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.RequestRefresh();
					}
				}
			}
			// Clearing Body after closing it keeps later ArrangeCargo and ReleaseCargo calls from
			// touching the closed label.
			if (this.Body != null && flag && flag2)
			{
				this.Body.RequestClose();
				this.Body = null;
			}
		}

		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();
			if (this.Body != null)
			{
				this.Body.Destroy(false);
				this.Body = null;
			}
			// Iterating a copy keeps destruction from changing the collection being looped over.
			// Each child is cast to Context, and a child that is not one throws
			// InvalidCastException.
			foreach (IMovable child in new List<IMovable>(this.Children))
			{
				((Context)child).Destroy(false);
			}
		}

		private readonly Vector3 upperRightSlot = new Vector3(0.3f, 0f, 1.0751f);

		private readonly Vector3 upperLeftSlot = new Vector3(-0.3f, 0f, 1.0751f);

		/// <summary>
		/// Base of the wood stack on the left side, while the stone stack mirrors it on the right.
		/// </summary>
		private readonly Vector3 secondaryStackOrigin = new Vector3(-0.27f, 0f, 0.55f);

		private readonly Vector3 primaryStackOrigin = new Vector3(0.27f, 0f, 0.55f);

		/// <summary>
		/// Block kept by Record and compared by CanRecord.
		/// </summary>
		private MaterialBlock entry;

		public FadeTransition Body;
	}
}
