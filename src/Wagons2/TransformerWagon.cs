/*
 * Converts blocks between stone and wood. Pending blocks of one kind wait at the input; Attach
 * takes one as convertingCargo and runs conversionTimer. When the timer expires, Attach flips the
 * block's kind, adds it to convertedCargo and hands it to the drop animation. Pending capacity and
 * the converted limit are both 3 + GetBoostedLevel(), and conversion time shrinks as the boosted
 * level rises. convertedCargo and convertingCargo are replicated through attachmentNotifier and
 * slotNotifier, which get Remove(this) after the changes made in Attach, ArrangeCargo and
 * ReleaseCargo. UpdateVisuals animates the feed and, on the master, the drop; LayoutCargo
 * positions both stacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using GameEngine;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Wagons2
{
	public class TransformerWagon : WagonBase, IStatisticsRecorder
	{
		public TransformerWagon() : base("TransformerWagon_1", 1.6f, 0.75f, Switch.On)
		{
			// Attach restarts this timer with the current duration for each new block, so a level
			// change applies from the next conversion.
			this.conversionTimer = new Countdown(this.GetConversionDuration(), Priority.High, null, false);
			this.particles = new Contracts.ParticleEmitter(null, 0.2f);
			this.particles.SetMode(Contracts.ParticleEmitter.EmitterMode.Continuous);
			this.particles.Scale = new Vector3(0.55f);
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.attachmentNotifier, this.slotNotifier, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override ItemKind GetKind()
		{
			return ItemKind.Transformer;
		}

		public bool CanRecord(SceneObject target)
		{
			if (this.linkedCargo == null)
			{
				return false;
			}
			MaterialBlock block;
			if (ObjectLookup.TryCast<MaterialBlock, SceneObject>(target, out block) && block.GetKind() != this.linkedCargo.GetKind())
			{
				return false;
			}
			// If the linked block is already converted, only converted targets pass; otherwise any
			// target of a matching kind passes.
			return !this.convertedCargo.Contains(this.linkedCargo) || this.convertedCargo.Contains(target);
		}

		public void Record(SceneObject target)
		{
			// A target that is not a MaterialBlock clears linkedCargo through the as-cast.
			this.linkedCargo = (target as MaterialBlock);
		}

		private Vector3 GetInputOffset()
		{
			if (this.GetLevel() == 0)
			{
				// Upgraded wagons raise the input stack from Z 1.075 to 1.225.
				return this.baseInputOffset;
			}
			return this.upgradedInputOffset;
		}

		private int GetCapacity()
		{
			// Counts only pending blocks, because converted ones are excluded by
			// CountPendingCargo. At boosted level 1 this allows 4.
			return 3 + this.GetBoostedLevel();
		}

		private int GetMaxConverted()
		{
			// Attach compares this with convertedCargo.Count, so new conversions pause once the
			// output stack reaches it.
			return 3 + this.GetBoostedLevel();
		}

		private float GetConversionTime(int level)
		{
			// Starts at 5 seconds and drops by 2.25 per level, with a floor of 0.5. Level 0 gives
			// 5, level 1 gives 2.75, and level 2 or higher gives 0.5.
			return (float)Math.Max(0.5, 5.0 - 2.25 * (double)((float)level));
		}

		private float GetConversionDuration()
		{
			return this.GetConversionTime(this.GetBoostedLevel());
		}

		public override string FormatDescription(string format)
		{
			// Percentage gain over the previous level. At boosted level 1 it is 100 × (5 / 2.75 −
			// 1), shown as "82"; at level 2 it is 100 × (2.75 / 0.5 − 1) = 450.
			float speedup = 100f * (this.GetConversionTime(this.GetBoostedLevel() - 1) / this.GetConversionTime(this.GetBoostedLevel()) - 1f);
			// Matches the +1 per level that GetCapacity and GetMaxConverted add.
			int capacityBonus = 1;
			return string.Format(format, speedup.ToString("0"), capacityBonus.ToString("0"));
		}

		public override List<Pair<string, string>> GetStats()
		{
			return new List<Pair<string, string>>
			{
				PairFactory.Create<string, string>(Strings.FormatSeconds(this.GetConversionTime(0)), Strings.FormatSeconds(this.GetConversionTime(this.GetLevel()) - this.GetConversionTime(0))),
				PairFactory.Create<string, string>("3", "+" + this.GetLevel().ToString()),
				PairFactory.Create<string, string>("Emoji/Wood", "Emoji/Iron")
			};
		}

		public override void Initialize()
		{
			base.Initialize();
			// The getter and setter move the whole list, not single blocks.
			this.attachmentNotifier = NetSerializers.CreateSender<MaterialBlock>(Priority.High, (Context entity) => (entity as TransformerWagon).convertedCargo, delegate(Context entity, List<MaterialBlock> value)
			{
				(entity as TransformerWagon).convertedCargo = value;
			}, new Func<int, Context>(this.FindById));
			this.slotNotifier = NetSerializers.CreateSender<MaterialBlock>(Priority.High, (Context entity) => (entity as TransformerWagon).convertingCargo, delegate(Context entity, MaterialBlock value)
			{
				(entity as TransformerWagon).convertingCargo = value;
			}, new Func<int, Context>(this.FindById));
		}

		protected override void AttachSprite()
		{
			base.AttachSprite();
			this.recipeLabel = LabelFactory.CreateEmojiPair("Wood", "Iron");
			this.recipeLabel.BaseOffset = new Vector3(0f, 0f, 1.6f);
			this.Attach(this.recipeLabel);
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			int level = this.GetLevel() + 1;
			if (level >= 3)
			{
				level = 3;
			}
			if (level <= 1)
			{
				level = 1;
			}
			this.renderState = this.GetPrimaryService().LoadModel("TransformerWagon_" + level.ToString());
		}

		private int CountPendingCargo()
		{
			int count = 0;
			// Counts every child not in convertedCargo, including the block currently being
			// converted.
			foreach (IMovable child in this.Children)
			{
				if (!this.convertedCargo.Contains(child))
				{
					count++;
				}
			}
			return count;
		}

		private MaterialBlock GetFirstPendingCargo()
		{
			// Can return convertingCargo itself, since it is not in convertedCargo.
			foreach (MaterialBlock block in this.GetChildren<MaterialBlock>())
			{
				if (!this.convertedCargo.Contains(block))
				{
					return block;
				}
			}
			return null;
		}

		private IEnumerable<MaterialBlock> GetPendingCargo()
		{
			// The converting block is yielded first, so LayoutCargo puts it at the bottom of the
			// input stack where the feed sinks it.
			if (this.convertingCargo != null && this.Children.Contains(this.convertingCargo))
			{
				yield return this.convertingCargo;
			}
			foreach (MaterialBlock block in this.GetChildren<MaterialBlock>())
			{
				if (!this.convertedCargo.Contains(block) && block != this.convertingCargo)
				{
					yield return block;
				}
			}
		}

		public override bool CanTake(SceneObject target)
		{
			MaterialBlock block;
			// A new block must match the kind of the first pending block, so the input holds one
			// kind at a time. At boosted level 0 with two wood blocks pending, a third wood block
			// passes and stone is refused.
			return ObjectLookup.TryCast<MaterialBlock, SceneObject>(target, out block) && (this.CountPendingCargo() == 0 || this.GetFirstPendingCargo().GetKind() == block.GetKind()) && this.CountPendingCargo() < this.GetCapacity();
		}

		public override bool CanAcceptKind(MaterialBlock.MaterialKind kind)
		{
			return (this.CountPendingCargo() == 0 || this.GetFirstPendingCargo().GetKind() == kind) && this.CountPendingCargo() < this.GetCapacity();
		}

		public bool HasCargoOfKind(MaterialBlock.MaterialKind kind)
		{
			foreach (MaterialBlock block in this.GetChildren<MaterialBlock>())
			{
				// The block being converted is skipped, because its kind is about to change.
				if (!(block == this.convertingCargo) && block.GetKind() == kind)
				{
					return true;
				}
			}
			return false;
		}

		public override bool TryLink(SceneObject target, bool simulate)
		{
			if (base.TryLink(target, simulate))
			{
				return true;
			}
			if (this.IsBlocked() || !this.CanTake(target))
			{
				return false;
			}
			MaterialBlock block;
			if (ObjectLookup.TryCast<MaterialBlock, SceneObject>(target, out block))
			{
				// With simulate set, this only reports success without reparenting.
				if (!simulate)
				{
					block.Parent = this;
				}
				return true;
			}
			return false;
		}

		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();
			if (this.recipeLabel != null)
			{
				this.recipeLabel.Destroy(false);
				this.recipeLabel = null;
			}
			foreach (Context child in new List<Context>(this.GetChildren<Context>()))
			{
				child.Destroy(false);
			}
			this.convertedCargo.Clear();
			this.attachmentNotifier.Remove(this);
			base.ReleaseCargo();
		}

		public override SceneObject PickAt(Vector3 position)
		{
			if (this.IsBlocked())
			{
				return null;
			}
			float nearest = float.PositiveInfinity;
			MaterialBlock result = null;
			foreach (MaterialBlock block in this.GetChildren<MaterialBlock>())
			{
				// The nearest block by squared XY distance is chosen, ignoring Z. Converted and
				// pending blocks both qualify, but the converting block never does.
				if (!(block == this.convertingCargo))
				{
					float dx = block.WorldPosition.X - position.X;
					float dy = block.WorldPosition.Y - position.Y;
					float distance = dx * dx + dy * dy;
					if (nearest > distance)
					{
						nearest = distance;
						result = block;
					}
				}
			}
			return result;
		}

		public SceneObject FindCargoOfKind(MaterialBlock.MaterialKind kind)
		{
			if (this.IsBlocked())
			{
				return null;
			}
			foreach (MaterialBlock block in this.GetChildren<MaterialBlock>())
			{
				if (!(block == this.convertingCargo) && block.GetKind() == kind)
				{
					return block;
				}
			}
			return null;
		}

		public override void UpdateVisuals(FrameContext frame)
		{
			base.UpdateVisuals(frame);
			this.particles.Position = this.WorldPosition + this.GetInputOffset();
			this.particles.Update(frame, true);
			if (this.IsBlocked() && this.particles.IsActive)
			{
				this.particles.Stop();
			}
			if (!this.IsBlocked() && !this.particles.IsActive)
			{
				this.particles.Restart();
			}
			if (!this.IsBlocked())
			{
				// The feed only advances while the wagon is not blocked, which pauses the sinking
				// animation.
				this.feedTimer.ApplyState(frame);
			}
			if (!this.feedTimer.IsRunning && this.convertingCargo != null)
			{
				// Starting from the conversion's remaining time makes the feed animation span the
				// rest of the current conversion.
				this.feedTimer.Restart(this.conversionTimer.Remaining);
			}
			if (this.feedTimer.IsExpired)
			{
				this.feedTimer.Stop();
				this.GetTertiaryService().PlaySoundByName("sfx_wagon_transformer", new Vector3?(this.WorldPosition), this.GetLayer(), null);
			}
			// Passing !IsMaster lets only the Z coordinate be set when IsMaster is true, leaving X and Y to
			// be driven elsewhere.
			this.LayoutCargo(!this.IsMaster);
			// The drop animation runs only on the master instance and not during replay.
			if (this.IsMaster && !this.IsReplayed)
			{
				this.dropTimer.ApplyState(frame);
				if (this.droppingCargo != null && !this.dropTimer.IsRunning)
				{
					this.dropTimer.Restart(DropDuration);
				}
				if (this.dropTimer.IsRunning && !this.dropTimer.IsExpired && this.droppingCargo != null && this.droppingCargo.Parent == this)
				{
					float fraction = this.dropTimer.GetRemainingFraction();
					// Fraction 1 puts the block at dropStartOffset and 0 at outputOffset; halfway
					// it sits at (-0.2, 0, 0.75).
					this.droppingCargo.Position2 = fraction * this.dropStartOffset + (1f - fraction) * this.outputOffset;
				}
				if (this.dropTimer.IsExpired)
				{
					this.dropTimer.Stop();
					this.droppingCargo = null;
				}
			}
		}

		private void LayoutCargo(bool heightOnly)
		{
			Vector3 offset = this.GetInputOffset();
			if (this.feedTimer.IsRunning && !this.feedTimer.IsExpired && this.convertingCargo != null)
			{
				float fraction = this.feedTimer.GetRemainingFraction();
				// During the feed, the input base slides down by the converting block's height. At
				// fraction 0.5 with a height of 0.3, it sits 0.15 lower.
				offset = fraction * this.GetInputOffset() + (1f - fraction) * (this.GetInputOffset() - new Vector3(0f, 0f, this.convertingCargo.RenderState.GetHeight()));
			}
			float height = 0f;
			foreach (MaterialBlock block in this.GetPendingCargo())
			{
				if (heightOnly)
				{
					block.PositionZ = offset.Z + height;
				}
				else
				{
					block.Position2 = offset + new Vector3(0f, 0f, height);
				}
				height += block.RenderState.GetHeight();
			}
			height = 0f;
			// Walks convertedCargo from newest to oldest, so the newest block is at the bottom of
			// the output stack. Blocks no longer parented here are skipped without taking up
			// height.
			for (int i = this.convertedCargo.Count - 1; i >= 0; i--)
			{
				MaterialBlock converted = this.convertedCargo[i];
				if (converted.Parent == this)
				{
					if (heightOnly)
					{
						converted.PositionZ = this.outputOffset.Z + height;
					}
					else
					{
						converted.Position2 = this.outputOffset + new Vector3(0f, 0f, height);
					}
					height += converted.RenderState.GetHeight();
				}
			}
		}

		/// <summary>
		/// Empty and does not call the base, so any reset the base class performs is not run for
		/// this wagon.
		/// </summary>
		public override void ResetState()
		{
		}

		public override void Attach(UpdateContext context)
		{
			base.Attach(context);
			if (!this.IsBlocked())
			{
				this.conversionTimer.ApplyState(context);
				int pending = this.CountPendingCargo();
				// A new conversion starts only when nothing is converting, the timer is idle,
				// something is pending, and the output stack is below GetMaxConverted().
				if (this.convertingCargo == null && !this.conversionTimer.IsRunning && pending > 0 && this.convertedCargo.Count() < this.GetMaxConverted())
				{
					this.convertingCargo = this.GetFirstPendingCargo();
					this.slotNotifier.Remove(this);
					this.conversionTimer.Restart(this.GetConversionDuration());
				}
				if (this.convertingCargo == null && this.conversionTimer.IsRunning && pending == 0)
				{
					this.conversionTimer.Stop();
				}
				if (this.conversionTimer.IsExpired && this.convertingCargo != null)
				{
					this.conversionTimer.Stop();
					// Stone becomes wood, and any other kind becomes stone.
					this.convertingCargo.SetKind((this.convertingCargo.GetKind() == MaterialBlock.MaterialKind.Stone) ? MaterialBlock.MaterialKind.Wood : MaterialBlock.MaterialKind.Stone);
					float height = this.convertingCargo.RenderState.GetHeight();
					// Raises the existing converted blocks by the new block's height, leaving room
					// at outputOffset for the block about to drop to the bottom.
					foreach (MaterialBlock block in this.convertedCargo)
					{
						block.Position2 = this.outputOffset + new Vector3(0f, 0f, height);
						height += block.RenderState.GetHeight();
					}
					this.convertedCargo.Add(this.convertingCargo);
					this.droppingCargo = this.convertingCargo;
					this.convertingCargo = null;
					this.attachmentNotifier.Remove(this);
					this.slotNotifier.Remove(this);
					StatisticsUpdate.Schedule(this, StatisticsType.TransformedCommodities, StatisticsCategory.Add, 1f, null, null);
				}
			}
		}

		public override void ArrangeCargo()
		{
			base.ArrangeCargo();
			IEnumerable<MaterialBlock> children = this.GetChildren<MaterialBlock>();
			foreach (MaterialBlock block in children)
			{
				block.RenderState.Play(AnimationData.Type.Idle);
			}
			this.LayoutCargo(false);
			if (this.IsMaster)
			{
				// Only the master prunes blocks that are no longer children, then replicates the
				// trimmed list.
				this.convertedCargo.RemoveAll((MaterialBlock cargo) => !children.Contains(cargo));
				this.attachmentNotifier.Remove(this);
			}
			if (this.recipeLabel != null)
			{
				// Clearing recipeLabel after RequestClose means ReleaseCargo will not destroy it
				// again.
				this.recipeLabel.RequestClose();
				this.recipeLabel = null;
			}
		}

		private List<MaterialBlock> convertedCargo = new List<MaterialBlock>();

		protected Sender attachmentNotifier;

		private Countdown feedTimer = new Countdown(1f, Priority.Low, null, false);

		protected Sender slotNotifier;

		private MaterialBlock linkedCargo;

		private Countdown conversionTimer;

		/// <summary>
		/// Restarted with DropDuration, which has the same 1.5 seconds.
		/// </summary>
		private Countdown dropTimer = new Countdown(1.5f, Priority.Low, null, false);

		private MaterialBlock convertingCargo;

		private const float DropDuration = 1.5f;

		private Vector3 dropStartOffset = new Vector3(0f, 0f, 0.75f);

		/// <summary>
		/// The output stack's base, and the end point of the drop animation.
		/// </summary>
		private Vector3 outputOffset = new Vector3(-0.4f, 0f, 0.75f);

		private Vector3 baseInputOffset = new Vector3(0.2375f, 0f, 1.075f);

		private Vector3 upgradedInputOffset = new Vector3(0.2375f, 0f, 1.225f);

		private Vector3 cargoDropOffset = new Vector3(0f, 0f, -0.3f);

		private MaterialBlock droppingCargo;

		private FadeTransition recipeLabel;

		private Contracts.ParticleEmitter particles = new Contracts.ParticleEmitter(null, 0.2f);
	}
}
