/*
 * Burns stone blocks as fuel and sweeps two beams out from the wagon that chop trees and mine
 * rocks. Stone taken through TryLink becomes a child. The update tick in Attach(UpdateContext)
 * links one child as LinkedOre, runs fuelTimer for fifteen seconds, then destroys that block and
 * links the next. While fuel runs, cycleTimer restarts beamTimer every MineInterval, and FireBeam
 * strikes entities step by step forward and backward as the sweep's elapsed fraction grows. Beam
 * length, sweep time, interval and stone capacity all come from the boosted level, and the frame
 * methods match the emitters, animation and sound to the timers.
 */
namespace Wagons
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Linq;
	using global::Protocols;
	using global::Statistics;
	using global::Profiles;
	using global::Gameplay;
	using global::Support;
	using global::Contracts;
	using global::Callbacks;
	using global::Scripting;
	using global::Interop2;
	using global::Layout;
	using global::Effects;
	using global::Components;
	using global::Game.Terrain;
	using global::App.Contracts;
	using global::GameEngine;
	using global::Microsoft.Xna.Framework;
	
	public class MineWagon : WagonBase, IStatisticsRecorder
	{
		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(
				PowerNotifier,
				RateNotifier,
				linkedOreNotifier,
				upgradeSync,
				slotSync,
				indexSync,
				burnSync,
				damageSync,
				PositionXMotion,
				PositionYMotion,
				VelocityXMotion,
				VelocityYMotion,
				StateMotion,
				updateQueue,
				xNotifier,
				yNotifier,
				zNotifier,
				worldNotifier,
				parentNotifier,
				Slot);
		}
		
		/// <summary>
		/// Seconds each linked stone block fuels the wagon before it is destroyed.
		/// </summary>
		private float fuelDuration = 15f;
		private Vector3 oreSlot = new Vector3(-0.4125f, 0f, 0.7f);
		/// <summary>
		/// Beam steps are 0.5 units, so a beam of length 5 is struck in 10 steps.
		/// </summary>
		private float stepLength = 0.5f;
		private float beamWidth = 3f;
		protected Vector3 oreOffset = new Vector3(0f, 0f, 1.6f);
		
		protected Sender PowerNotifier;
		private Countdown fuelTimer;
		private Countdown cycleTimer;
		protected Sender RateNotifier;
		private Countdown beamTimer;
		private Sender linkedOreNotifier;
		private MaterialBlock linkedOre;
		private bool linked;
		private Contracts.ParticleEmitter leftBeam;
		private Contracts.ParticleEmitter rightBeam;
		private int forwardStep;
		private int backwardStep;
		public FadeTransition OreModel;
		
		/// <summary>
		/// Up to boosted level 2 this is BeamLength/3: 1 s at level 0, about 1.67 s at level 1 and
		/// about 2.67 s at level 2. Above level 2 it is 10/(level+1), so level 3 gives 2.5 s.
		/// </summary>
		private float BeamDuration
		{
			get
			{
				if (GetBoostedLevel() > 2)
				{
					return BeamLengthFor(3) / (3f + ((float)(GetBoostedLevel())) - 2f);
				}
				return ((float)(BeamLength)) / 3f;
			}
		}
		
		private MaterialBlock LinkedOre
		{
			get
			{
				return linkedOre;
			}
			// Calls linkedOreNotifier.Remove only when the reference actually changes; assigning
			// the same block again does nothing.
			set
			{
				if ((Context)this.linkedOre != (Context)value)
				{
					this.linkedOre = value;
					this.linkedOreNotifier.Remove(this);
				}
			}
		}
		
		public override float GetFillRatio(MaterialBlock.MaterialKind q)
		{
			if (q == MaterialBlock.MaterialKind.Stone)
			{
				// Stone reports how full the wagon is, for example 2 children out of a capacity of
				// 3 gives about 0.67; every other kind reports 1.
				return ((float)(Children.Count)) / Capacity;
			}
			return 1f;
		}
		
		public bool CanRecord(SceneObject q)
		{
			// The linked ore itself never counts for recording.
			return this.linked && (Context)q != (Context)LinkedOre;
		}
		
		public void Record(SceneObject q)
		{
			this.linked = (Context)q != (Context)null;
		}
		
		public override ItemKind GetKind()
		{
				return ItemKind.Mine;
		}
		
		/// <summary>
		/// Up to boosted level 2 this is the larger of the current sweep time and 5 - 0.5q, so q=0
		/// gives 5 s and q=2 gives 4 s. Above level 2 the interval equals the sweep time, so sweeps
		/// run back to back. BeamDuration always comes from the current level, not from q.
		/// </summary>
		private float IntervalFor(int q)
		{
			if (GetBoostedLevel() <= 2)
			{
				return Math.Max(BeamDuration, 5f - ((float)(q)) * 0.5f);
			}
			return BeamDuration;
		}
		
		private float MineInterval
		{
			get
			{
				return IntervalFor(GetBoostedLevel());
			}
		}
		
		private int Capacity
		{
			get
			{
				return 3 + GetBoostedLevel();
			}
		}
		
		/// <summary>
		/// The int cast truncates: level 0 gives 3, level 1 gives 5 (from 5.5), level 2 gives 8 and
		/// level 3 gives 10.
		/// </summary>
		private int BeamLengthFor(int q)
		{
			return (int)(3f + 2.5f * ((float)(q)));
		}
		
		private int BeamLength
		{
			get
			{
				return BeamLengthFor(GetBoostedLevel());
			}
		}
		
		public override string FormatDescription(string q)
		{
			float num = 1f;
			// The length gain from the previous level: 2 at level 1 and 3 at level 2.
			float num2 = BeamLengthFor(GetBoostedLevel()) - BeamLengthFor(GetBoostedLevel() - 1);
			// The speed-up in percent between consecutive intervals. At boosted level 2, 4.5 s
			// over 4 s gives 12.5. The third argument is always 1.
			float num3 = 100f * (IntervalFor(GetBoostedLevel() - 1) / IntervalFor(GetBoostedLevel()) - 1f);
			return string.Format(q, num2.ToString("0"), num3.ToString("0"), num.ToString("0"));
		}
		
		public override List<Pair<string, string>> GetStats()
		{
			List<Pair<string, string>> list = new List<Pair<string, string>>();
			int num = BeamLengthFor(0);
			// Three rows follow: base length 3 with the level bonus (+5 at level 2), base interval
			// 5 with the reduction (-1 at level 2), and capacity shown as 3 plus twice the level.
			list.Add(PairFactory.Create<string, string>(num.ToString(), "+" + (BeamLengthFor(GetLevel()) - BeamLengthFor(0)).ToString()));
			float num2 = IntervalFor(0);
			list.Add(PairFactory.Create<string, string>(num2.ToString(), "-" + (IntervalFor(0) - IntervalFor(GetLevel())).ToString()));
			list.Add(PairFactory.Create<string, string>("3", "+" + (2 * GetLevel()).ToString()));
			list.Add(PairFactory.Create<string, string>("Emoji/Iron", null));
			return list;
		}

		public override void Initialize()
		{
			base.Initialize();
			// The power and rate senders are the samplers of fuelTimer and beamTimer, so they need
			// the constructor to have created those timers first.
			this.PowerNotifier = this.fuelTimer.Sampler;
			this.linkedOreNotifier = NetSerializers.CreateSender<MaterialBlock>(Priority.High, delegate(Context q)
			{
				return ((MineWagon)q).LinkedOre;
			}, delegate(Context q, MaterialBlock r)
			{
				((MineWagon)q).LinkedOre = r;
			}, new Func<int, Context>(FindById));
			this.RateNotifier = this.beamTimer.Sampler;
		}
		
		public MineWagon() : base("MineWagon_1", 1.6f, 0.75f, Switch.On)
		{
			this.labelAnchor = new Vector3(0f, 0f, this.GetLength());
			this.fuelTimer = new Countdown(this.fuelDuration, Priority.High, null, false);
			this.MaxLevel = 2;
			// The first cycle length is computed here from the level in effect at construction;
			// later cycles use MineInterval again on every restart.
			this.cycleTimer = new Countdown(MineInterval, Priority.Low, null, false);
			this.cycleTimer.Start();
			this.beamTimer = new Countdown(BeamDuration, Priority.High, null, false);
			this.leftBeam = new Contracts.ParticleEmitter(null, 0.2f);
			this.leftBeam.SetMode(Contracts.ParticleEmitter.EmitterMode.Jet);
			this.leftBeam.ParentNode = (SceneObject)this;
			this.leftBeam.Scale = new Vector3(GetLength(), 0.1f, 0.1f);
			this.rightBeam = new Contracts.ParticleEmitter(null, 0.2f);
			this.rightBeam.SetMode(Contracts.ParticleEmitter.EmitterMode.Jet);
			this.rightBeam.ParentNode = (SceneObject)this;
			this.rightBeam.Velocity = new Vector3(0f, 0f, 3.1415927f);
			this.rightBeam.Scale = new Vector3(GetLength(), this.stepLength, 0.1f);
		}
		
		protected override void AttachSprite()
		{
			base.AttachSprite();
			this.OreModel = LabelFactory.CreateEmojiLabel("Iron");
			this.OreModel.BaseOffset = this.oreOffset;
			Attach(this.OreModel);
		}
		
		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			int num = GetLevel() + 1;
			if (num >= 3)
			{
				num = 3;
			}
			if (num <= 1)
			{
				num = 1;
			}
			renderState = GetPrimaryService().LoadModel("MineWagon_" + num.ToString());
		}
		
		/// <summary>
		/// Takes a stone MaterialBlock only while fewer than Capacity children are held, which is 3
		/// plus the boosted level.
		/// </summary>
		public override bool CanTake(SceneObject q)
		{
			MaterialBlock block;
			return ObjectLookup.TryCast<MaterialBlock, SceneObject>(q, out block) && block.GetKind() == MaterialBlock.MaterialKind.Stone && Children.Count < Capacity;
		}
		
		public override bool CanAcceptKind(MaterialBlock.MaterialKind q)
		{
			return q == MaterialBlock.MaterialKind.Stone && Children.Count < Capacity;
		}
		
		/// <summary>
		/// When r is true this only reports whether the link would succeed; when r is false the
		/// block is stopped and parented to the wagon.
		/// </summary>
		public override bool TryLink(SceneObject q, bool r)
		{
			if (base.TryLink(q, r))
			{
				return true;
			}
			if (CanTake(q) && !IsBlocked())
			{
				if (!r)
				{
					q.SetVelocity(Vector3.Zero);
					q.Parent = this;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns nothing while blocked or while holding at most one child. Otherwise it returns
		/// the first child that is not the burning ore, whatever q is.
		/// </summary>
		public override SceneObject PickAt(Vector3 q)
		{
			if (IsBlocked())
			{
				return null;
			}
			int num = GetChildren<SceneObject>().Count();
			if (num <= 1)
			{
				return null;
			}
			foreach (SceneObject child in GetChildren<SceneObject>())
			{
				if ((Context)child != (Context)LinkedOre)
				{
					return child;
				}
			}
			return null;
		}
		
		private void FireBeam(UpdateContext q, float r, bool s)
		{
			// Turns the sweep fraction into a step count. For example, with BeamLength 5 and
			// fraction 0.5, round(0.5*5/0.5) gives step 5, an offset of 2.5.
			int num3 = (int)(Math.Round(r * BeamLength / this.stepLength));
			// Forward never fires step 0. Backward can fire it once, because the steps are reset
			// to -1, so the cell at the wagon is struck a single time per sweep.
			if (num3 == 0 && s)
			{
				return;
			}
			// A step fires only after it passes the last step fired in the same direction, so each
			// step is struck at most once per sweep.
			if (s && num3 <= this.forwardStep)
			{
				return;
			}
			if (!s && num3 <= this.backwardStep)
			{
				return;
			}
			if (s)
			{
				this.forwardStep = num3;
			}
			else
			{
				this.backwardStep = num3;
			}
			float num4 = (float)(num3) * this.stepLength;
			if (!s)
			{
				num4 *= -1f;
			}
			// The shape is built from beamWidth, stepLength and the signed offset, which is
			// negative for the backward beam.
			Shape beamLine = new Shape(this.beamWidth, this.stepLength, 0f, num4);
			AreaQuery area = beamLine.GetBounds(this);
			ParticlePool beamFilter = new ParticlePool(1);
			Query(new Func<IEntity, bool>(delegate(IEntity entity)
			{
				Vector3 position = entity.WorldPosition;
				// Bounds from the area query are narrowed by an exact collision test against each
				// entity's XY position.
				if (beamLine.CollideWithPoint(this, new Vector2(position.X, position.Y), beamFilter) != null)
				{
					PropertyState tree;
					ObjectProperty rock;
					if (ObjectLookup.TryCast<PropertyState, IEntity>(entity, out tree))
					{
						tree.ChopOnce();
						if (tree.IsFullyChopped)
						{
							StatisticsUpdate.Schedule(this, StatisticsType.TreesChopped, StatisticsCategory.Add, 1f, null, null);
						}
					}
					else if (ObjectLookup.TryCast<ObjectProperty, IEntity>(entity, out rock))
					{
						rock.Mine();
						if (rock.IsDepleted)
						{
							StatisticsUpdate.Schedule(this, StatisticsType.RocksMined, StatisticsCategory.Add, 1f, null, null);
						}
					}
				}
				// The pooled filter is released after each entity, whether or not it was hit.
				beamFilter.Release();
				return true;
			}), ref area);
		}
		
		public override void Attach(UpdateContext q)
		{
			if (GameContext.EnableReplays)
			{
				return;
			}
			base.Attach(q);
			if (!IsBlocked() && !IsInZoomArea)
			{
				this.fuelTimer.ApplyState(q);
				// When fuel runs out, the burning block is destroyed and unlinked, and the next
				// block is linked just below.
				if (this.fuelTimer.IsExpired)
				{
					this.fuelTimer.Stop();
					if (LinkedOre != null)
					{
						LinkedOre.Destroy(true);
						LinkedOre = null;
					}
				}
				if (LinkedOre == null)
				{
					// Links the first MaterialBlock child and gives it a fresh 15 s of fuel; with
					// no child, fuelTimer stays stopped and the else branch stops the cycle.
					LinkedOre = FindChild<MaterialBlock>();
					if (LinkedOre != null)
					{
						this.fuelTimer.Restart(this.fuelDuration);
					}
				}
				if (this.fuelTimer.IsRunning)
				{
					if (!this.cycleTimer.IsRunning)
					{
						this.cycleTimer.Start();
					}
					this.cycleTimer.ApplyState(q);
					this.beamTimer.ApplyState(q);
					// Each expired cycle starts a new sweep and a new cycle, both with the
					// durations for the current level, and resets the steps so FireBeam can strike
					// from the start again. At level 0 this means a 1 s sweep every 5 s.
					if (this.cycleTimer.IsExpired)
					{
						this.beamTimer.Restart(BeamDuration);
						this.cycleTimer.Restart(MineInterval);
						this.forwardStep = -1;
						this.backwardStep = -1;
					}
					if (this.beamTimer.IsRunning)
					{
						float num = this.beamTimer.GetElapsedFraction();
						// Fires both directions at the same fraction, so the two beams advance
						// symmetrically.
						FireBeam(q, num, true);
						FireBeam(q, num, false);
						if (this.beamTimer.IsExpired)
						{
							this.beamTimer.Stop();
							return;
						}
					}
				}
				else
				{
					this.cycleTimer.Stop();
					this.beamTimer.Stop();
				}
			}
		}
		
		/// <summary>
		/// Stacks the cargo from oreSlot upward by each block's render height, with the burning ore
		/// at the bottom, and sets every block to idle.
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			Vector3 vector = this.oreSlot;
			if (LinkedOre != null && Children.Contains(LinkedOre))
			{
				LinkedOre.Position2 = vector;
				vector += new Vector3(0f, 0f, LinkedOre.RenderState.GetHeight());
			}
			foreach (MaterialBlock block in GetChildren<MaterialBlock>())
			{
				block.RenderState.Play(AnimationData.Type.Idle);
				if ((Context)block != (Context)LinkedOre)
				{
					block.Position2 = vector;
					vector += new Vector3(0f, 0f, block.RenderState.GetHeight());
				}
			}
			Frozen();
			if (this.OreModel != null)
			{
				this.OreModel.RequestClose();
				this.OreModel = null;
			}
		}
		
		public override void Add(FrameContext q)
		{
			base.Add(q);
			float num;
			// The emitters move outward by fraction times BeamLength on opposite sides. They are
			// stopped when no sweep is running or the wagon is in the zoom area.
			if (this.beamTimer.IsRunning)
			{
				if (IsInZoomArea)
				{
					this.leftBeam.Stop();
					this.rightBeam.Stop();
				}
				else
				{
					if (!this.leftBeam.IsActive)
					{
						this.leftBeam.Restart();
					}
					if (!this.rightBeam.IsActive)
					{
						this.rightBeam.Restart();
					}
					num = this.beamTimer.GetElapsedFraction();
					this.leftBeam.Position = new Vector3(0f, num * BeamLength, 0f);
					this.rightBeam.Position = new Vector3(0f, -num * BeamLength, 0f);
				}
			}
			else
			{
				this.leftBeam.Stop();
				this.rightBeam.Stop();
			}
			if (this.fuelTimer.IsRunning && !IsInZoomArea)
			{
				RenderState.Play(AnimationData.Type.Crunch);
				// The sound key includes the train's path id, so each train's miner loop is
				// started and stopped separately.
				GetTertiaryService().PlaySoundByName("sfx_wagon_miner", WorldPosition, GetLayer(), "WMine" + GetTrain()?.GetPathId());
			}
			else
			{
				RenderState.Play(AnimationData.Type.Idle);
				GetTertiaryService().GetSoundHandle("WMine" + GetTrain()?.GetPathId())?.Stop(false);
			}
			this.leftBeam.Update(q, true);
			this.rightBeam.Update(q, true);
		}
		
		public override void Remove(FrameContext q)
		{
			base.Remove(q);
			// Draws both beam emitters after the base wagon.
			this.leftBeam.Draw(q.Input2);
			this.rightBeam.Draw(q.Input2);
		}
		
		protected override void OnDetach()
		{
			this.leftBeam.Stop();
			this.rightBeam.Stop();
			// Only the master instance stops the timers; the beam emitters are stopped in every
			// case.
			if (IsMaster)
			{
				this.cycleTimer.Stop();
				this.beamTimer.Stop();
			}
			base.OnDetach();
		}
		
		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();
			if (this.OreModel != null)
			{
				this.OreModel.Destroy(false);
				this.OreModel = null;
			}
			this.leftBeam.Stop();
			this.rightBeam.Stop();
			if (IsMaster)
			{
				this.cycleTimer.Stop();
				this.beamTimer.Stop();
			}
			// Destroys children from a copy of Children, so the loop is unaffected if destroying a
			// child changes that collection.
			foreach (IMovable child in new List<IMovable>(Children))
			{
				((Context)child).Destroy(false);
			}
		}
	}
}
