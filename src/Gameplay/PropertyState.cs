/*
 * Models a choppable tree as a physics body. Chop count, growth stage and origin each travel
 * through a byte channel built in Initialize, and those channels write back through ChopTo,
 * SetGrowthStage and SetTreeOrigin. Any change to stage, origin or terrain rebuilds the model,
 * which picks the asset name and wood type from the layer and origin. Each action adds one chop
 * until the count passes the Mine animation frame count. FellTree then drops wood, stops physics
 * and destroys the tree. Selection and linking queries go to the first child, which GetParent
 * returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Entities;
using Game.Terrain;
using GameEngine;
using Interop2;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;

namespace Gameplay
{
	public class PropertyState : PhysicsBody, IStatisticsSource
	{
		public enum GrowthStage
		{
			Young,
			Grown
		}

		public enum TreeOrigin
		{
			Unset,
			Planted
		}

		/// <summary>
		/// Created in Initialize, so it is null before that runs. Reading gives chopCount as a
		/// byte; writing calls ChopTo.
		/// </summary>
		protected Sender ChopChannel;

		protected Sender GrowChannel;

		protected Sender StateChannel;

		private GrowthStage growthStage;

		private TreeOrigin treeOrigin;

		/// <summary>
		/// 0 means the tree is untouched. Values 1..N, where N is the Mine frame count, show
		/// animation frame chopCount-1 in Add. Any value above N means the tree is felled.
		/// </summary>
		private int chopCount;

		private MaterialBlock.WoodType woodType;

		public override void Serialize(ref LqBuffer q)
		{
			// The three tree channels go first, followed by the same motion, notifier and slot set
			// that other bodies push.
			q.PushAll(this.ChopChannel, this.GrowChannel, this.StateChannel, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
		}

		public GrowthStage GetGrowthStage()
		{
			return this.growthStage;
		}

		public void SetGrowthStage(GrowthStage q)
		{
			this.growthStage = q;
			// Setting the stage rebuilds the model because the asset number depends on it.
			this.UpdateModel();
		}

		public TreeOrigin GetTreeOrigin()
		{
			return this.treeOrigin;
		}

		public void SetTreeOrigin(TreeOrigin q)
		{
			this.treeOrigin = q;
			this.UpdateModel();
		}

		protected override bool UsesVertexBuffer
		{
			get { return true; }
		}

		/// <summary>
		/// The layer may have changed, so the asset prefix and wood type are recomputed after the
		/// base terrain step.
		/// </summary>
		protected override void ApplyTerrain()
		{
			base.ApplyTerrain();
			this.UpdateModel();
		}

		/// <summary>
		/// A rising count spawns a particle emitter whose capacity equals the number of new chops.
		/// For example, going from 2 to 5 gives capacity 3. It also fires the axe cue, and the
		/// debris cue too once the tree is fully chopped. An equal or lower count only stores the
		/// value, with no effects.
		/// </summary>
		public void ChopTo(int q)
		{
			if (q > this.chopCount)
			{
				Profiles.ParticleEmitter emitter = new Profiles.ParticleEmitter(this.RenderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Default);
				emitter.Position = this.WorldPosition;
				emitter.capacity = q - this.chopCount;
				emitter.surfaceType = this.GetLayer();
				this.AddChild(new Emitter(emitter, false));
				this.chopCount = q;
				if (this.IsFullyChopped)
				{
					this.ShowTooltip("sfx_axe_wood", null);
					this.ShowTooltip("sfx_wood_debris", null);
				}
				else
				{
					this.ShowTooltip("sfx_axe_wood", null);
				}
			}
			else
			{
				this.chopCount = q;
			}
			// Reached on every path, including unchanged or lowered counts.
			ChopChannel.Remove(this);
		}

		/// <summary>
		/// Returns the first child, or null when there are no children. FindSelectable, ResolveLink
		/// and FindSelectableRoot all depend on this.
		/// </summary>
		public SceneObject GetParent()
		{
			if (this.Children.Count <= 0)
			{
				return null;
			}
			return this.Children[0] as SceneObject;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Each getter casts to byte, so only the low eight bits of each value cross the
			// channel.
			this.ChopChannel = LqFactory.Create<byte>(Priority.Medium, (Context q) => (byte)(q as PropertyState).chopCount, (Context q, byte r) => (q as PropertyState).ChopTo((int)r));
			this.StateChannel = LqFactory.Create<byte>(Priority.Medium, (Context q) => (byte)(int)(q as PropertyState).GetGrowthStage(), delegate(Context q, byte r)
			{
				(q as PropertyState).SetGrowthStage((GrowthStage)((int)r));
			});
			this.GrowChannel = LqFactory.Create<byte>(Priority.Medium, (Context q) => (byte)(int)(q as PropertyState).GetTreeOrigin(), delegate(Context q, byte r)
			{
				(q as PropertyState).SetTreeOrigin((TreeOrigin)((int)r));
			});
		}

		private void RandomizeRotation()
		{
			// Gives every tree its own Z rotation, taken from the primary service's angle source.
			this.rotation.Z = this.GetPrimaryService().NextAngle();
		}

		public PropertyState()
			: this(TreeOrigin.Planted, Kind.Option1)
		{
		}

		/// <summary>
		/// When q is true, the tree starts with one chop already applied and Settled cleared.
		/// </summary>
		public PropertyState(bool q)
			: this(TreeOrigin.Planted, Kind.Option1)
		{
			if (q)
			{
				this.chopCount = 1;
				this.Settled = false;
			}
		}

		public PropertyState(TreeOrigin q, Kind r)
			: base(false, 0f, 0.2f, 0f, new Shape(0.4f), Priority.Medium, Switch.On)
		{
			// Origin and layer are set before UpdateModel because both choose the asset name and
			// wood type.
			this.treeOrigin = q;
			this.SetLayer(r);
			// Young appears twice in the three-entry array, so with an even pick two out of three
			// trees start Young.
			this.growthStage = (GrowthStage)this.GetPrimaryService().PickRandom(new GrowthStage[] { GrowthStage.Young, GrowthStage.Young, GrowthStage.Grown });
			this.UpdateModel();
			this.RandomizeRotation();
			this.InvalidateMatrix();
		}

		/// <summary>
		/// The action duration comes from the Kind at the worker's position and is then divided by
		/// the worker's speedMultiplier. For example, Option3 at multiplier 2 gives 0.48 / 2 =
		/// 0.24. Option6 is not listed, so it takes the 0.58 default.
		/// </summary>
		protected override void OnActionUpdated(UpdateContext q, Worker r, SceneObject s)
		{
			float num;
			switch (q.Input.TrackLocator(r.WorldPosition, r).GetTrainClass())
			{
				case Kind.Option2:
					num = 0.53f;
					break;
				case Kind.Option3:
					num = 0.48f;
					break;
				case Kind.Option4:
					num = 0.43f;
					break;
				case Kind.Option5:
					num = 0.38f;
					break;
				case Kind.Option7:
				case Kind.Option8:
					num = 0.33f;
					break;
				default:
					num = 0.58f;
					break;
			}
			num /= r.speedMultiplier;
			this.movement.Duration = num;
			base.OnActionUpdated(q, r, s);
		}

		/// <summary>
		/// Sets the asset name to a layer prefix plus a number. Planted gives 1, any other origin
		/// gives 3, and Grown adds 1. For example, Planted and Young in the default layer give
		/// "Tree_1"; Unset and Grown give "Tree_4". Option3 always yields Light wood and Option7/8
		/// always yield Dark, whatever the origin.
		/// </summary>
		private void UpdateModel()
		{
			string empty = string.Empty;
			switch (this.GetLayer())
			{
				case Kind.Option2:
					empty = "Tree_desert_";
					this.woodType = ((this.GetTreeOrigin() == TreeOrigin.Planted) ? MaterialBlock.WoodType.Cactus : MaterialBlock.WoodType.Dark);
					break;
				case Kind.Option3:
					empty = "Tree_snow_";
					this.woodType = ((this.GetTreeOrigin() == TreeOrigin.Planted) ? MaterialBlock.WoodType.Light : MaterialBlock.WoodType.Light);
					break;
				case Kind.Option4:
					empty = "Tree_lava_";
					this.woodType = ((this.GetTreeOrigin() == TreeOrigin.Planted) ? MaterialBlock.WoodType.Pumpkin : MaterialBlock.WoodType.Light);
					break;
				case Kind.Option5:
					empty = "Tree_space_";
					this.woodType = ((this.GetTreeOrigin() == TreeOrigin.Planted) ? MaterialBlock.WoodType.Crystal : MaterialBlock.WoodType.Kryptonite);
					break;
				case Kind.Option6:
					empty = "Tree_underwater_";
					this.woodType = ((this.GetTreeOrigin() == TreeOrigin.Planted) ? MaterialBlock.WoodType.Coral1 : MaterialBlock.WoodType.Coral2);
					break;
				case Kind.Option7:
				case Kind.Option8:
					empty = "Tree_mars_";
					this.woodType = MaterialBlock.WoodType.Dark;
					break;
				default:
					empty = "Tree_";
					this.woodType = ((this.GetTreeOrigin() == TreeOrigin.Planted) ? MaterialBlock.WoodType.Light : MaterialBlock.WoodType.Dark);
					break;
			}
			int q = (this.GetTreeOrigin() == TreeOrigin.Planted) ? 1 : 3;
			q += ((this.GetGrowthStage() == GrowthStage.Grown) ? 1 : 0);
			this.renderState = this.GetPrimaryService().FindAsset(empty + q);
			// The asset is left paused; Add later selects a Mine frame for partly chopped trees.
			this.renderState.SetPlaying(false);
		}

		/// <summary>
		/// A standing tree is felled at once and the item is accepted. A felled tree refuses the
		/// item.
		/// </summary>
		public override bool CanAcceptItem(TrackMap q)
		{
			if (!this.IsFullyChopped)
			{
				this.FellTree();
				return true;
			}
			return false;
		}

		[Browsable(false)]
		public bool IsFullyChopped
		{
			get
			{
				// The test is strictly greater than. With N frames, a count of N still stands, and
				// the next ChopOnce fells the tree.
				return this.chopCount > AnimationData.FrameCounts[AnimationData.Type.Mine];
			}
		}

		/// <summary>
		/// Felling does nothing if the tree is already down. Otherwise it drops wood into the
		/// parent, marks the tree fully chopped, stops its physics and takes the tree off its
		/// cell, where the wood then lies.
		/// </summary>
		public void FellTree()
		{
			if (!this.IsFullyChopped)
			{
				IStatisticsRecorder recorder = this.Parent as IStatisticsRecorder;
				if (recorder != null)
				{
					recorder.Record(null);
				}
				// The wood type comes from the last UpdateModel call, so the layer and origin at
				// felling time decide the drop.
				SceneObject wood = new MaterialBlock(MaterialBlock.MaterialKind.Wood, this.woodType);
				wood.Parent = this.Parent;
				this.AddChild(wood);
				// Jumping to N+1 makes IsFullyChopped true and runs ChopTo's particle and debris
				// effects.
				this.ChopTo(AnimationData.FrameCounts[AnimationData.Type.Mine] + 1);
				this.Selectable = false;
				// With Settled cleared, Remove(FrameContext) stops forwarding to the base class.
				this.Settled = false;
				this.SetVelocity(Vector3.Zero);
				this.Destroy(false);
				// With the GoldenAxe ability, a bonus spawner is also attached at the tree's
				// Position2.
				if (Ability.ContainsAbility<GoldenAxe>())
				{
					this.AddChild(BonusSpawner.CreateAt(this.Position2));
				}
			}
		}

		public override SceneObject FindSelectable()
		{
			SceneObject item = this.GetParent();
			if (item == null)
			{
				return null;
			}
			return item.FindSelectable();
		}

		/// <summary>
		/// The call goes to the first child. When that child returns itself and r is false, q is
		/// reparented under this tree. The child's result is returned either way, and null is
		/// returned when there are no children.
		/// </summary>
		public override SceneObject ResolveLink(SceneObject q, bool r)
		{
			SceneObject item = this.GetParent();
			if (item != null)
			{
				SceneObject result = item.ResolveLink(q, r);
				if (result == item && !r)
				{
					item = q;
					if (item != null)
					{
						item.Parent = this;
					}
				}
				return result;
			}
			return null;
		}

		public override SceneObject FindSelectableRoot()
		{
			SceneObject item = this.GetParent();
			if (item != null)
			{
				SceneObject result = item.FindSelectableRoot();
				// If the child is its own selectable root, the tree stops being selectable itself.
				if (result == item)
				{
					this.Selectable = false;
				}
				return result;
			}
			return null;
		}

		public override bool TryLink(SceneObject q, bool r)
		{
			// The tree never accepts a link.
			return false;
		}

		public override bool CanInteractWith(Worker q, SceneObject r)
		{
			// Allowed for a Barrel, or for a Rock when the worker is burning. Neither is allowed
			// once the tree is felled.
			return ((r is Barrel || (q != null && r is Rock && q.IsBurning())) && !this.IsFullyChopped);
		}

		protected override void OnActionStarted(UpdateContext q, Worker r, SceneObject s)
		{
			// A confused worker fells the tree in one action instead of chopping once.
			if (r.IsConfused())
			{
				this.FellTree();
			}
			else
			{
				this.ChopOnce();
			}
			// Checked after the chop, so the Barrel flag and the TreesChopped statistic apply
			// whenever the action leaves the tree felled.
			if (this.IsFullyChopped)
			{
				Barrel tool = s as Barrel;
				if (tool != null)
				{
					tool.hasFelled = true;
				}
				StatisticsUpdate.Schedule(this, StatisticsType.TreesChopped, StatisticsCategory.Add, 1f, r, null);
			}
		}

		public void ChopOnce()
		{
			// Fells at exactly N chops, or on any chop while the tutorial is shown, so in the
			// tutorial one action brings a tree down.
			if (this.chopCount == AnimationData.FrameCounts[AnimationData.Type.Mine] || GameContext.GetCurrent().GetShowTutorial())
			{
				this.FellTree();
				return;
			}
			this.ChopTo(this.chopCount + 1);
		}

		public override void Add(FrameContext q)
		{
			base.Add(q);
			// Counts of 0 or above N leave the model as UpdateModel set it.
			if (this.chopCount >= 1 && this.chopCount <= AnimationData.FrameCounts[AnimationData.Type.Mine])
			{
				this.renderState.Play(AnimationData.Type.Mine);
				this.renderState.SetFrame(this.chopCount - 1);
			}
		}

		public override void Remove(FrameContext q)
		{
			// Only a settled tree forwards removal to the base class. FellTree and the bool
			// constructor clear Settled.
			if (this.Settled)
			{
				base.Remove(q);
			}
		}

		public override void Stop()
		{
			base.Stop();
			// Stacks children upward from z = 0, each raised by the heights of those before it.
			// For example, heights 0.5 and 0.3 put three children at 0, 0.5 and 0.8.
			float num = 0f;
			foreach (SceneObject current in this.Children)
			{
				current.Position2 = new Vector3(0f, 0f, num);
				num += current.RenderState.GetHeight();
			}
		}

		public int GetVariant()
		{
			return 1;
		}

		/// <summary>
		/// DrawNormal and DrawHighlighted differ only in the Permissions value passed to Draw.
		/// </summary>
		public void DrawNormal(FrameContext q)
		{
			this.renderState.Draw(this.TransformMatrix, q.Input2, Permissions.Combo139);
		}

		public void DrawHighlighted(FrameContext q)
		{
			this.renderState.Draw(this.TransformMatrix, q.Input2, Permissions.Combo72);
		}
	}
}
