/*
 * Minable rock physics body. mineLevel tracks progress: 0 is untouched, and from 1 up to the Mine
 * animation's frame count the model is drawn with that animation at frame mineLevel minus 1. Above
 * the frame count the rock is depleted. Mine advances one step, while ApplyState jumps straight
 * past the last frame, may drop a stone block and stops the body. The level and the neighbour
 * flags are synced through two Senders built in Initialize, whose delegates are cached in
 * MineCache. An unmined rock draws emitter puffs, which under GameContext.EnableExperiments also
 * go into a shared vertex buffer.
 */
using GameEngine;
using Support;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Interop2;
using Profiles;
using Layout;
using Effects;
using Microsoft.Xna.Framework;
using Components;
using Screens;
using Contracts;
using Entities;
using Discord;
using Game.Terrain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Gameplay
{
	public class ObjectProperty : PhysicsBody, IStatisticsSource, IStatisticsSink, IAffected, IStatisticsRecorder, IResettable, IStatisticsProvider, Game.Terrain.IShopReceiver, IEntityMover, IAnimatable, Scripting.IUpdatable
	{
		public override void Serialize(ref LqBuffer q) {
			q.PushAll(this.mineLevelSender, this.neighborSender, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
		}

		// Drawn from its slice of the shared vertex buffer (AppendVertices, CaptureVertices).
		protected override bool UsesVertexBuffer {
			get { return true; }
		}

		public bool IsEnabled() {
			// True while the rock is not depleted.
			return !this.IsDepleted;
		}

		public void AddMineLevel(int q) {
			// On a rise, a debris emitter is sized by the step. For example, going from 2 to 4
			// gives capacity 2. The debris is attached as a child, and the sound names are passed
			// to ShowTooltip: two for the depleting hit, one otherwise.
			if (q > this.mineLevel) {
				Profiles.ParticleEmitter debris = new Profiles.ParticleEmitter(this.RenderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Default);
				debris.Position = this.WorldPosition;
				debris.capacity = q - this.mineLevel;
				debris.surfaceType = this.GetLayer();
				this.mineLevel = q;
				base.AddChild(new Emitter(debris, false));
				if (this.IsDepleted) {
					this.ShowTooltip("sfx_pickaxe_stone", null);
					this.ShowTooltip("sfx_stone_debris", null);
				}
				else {
					this.ShowTooltip("sfx_pickaxe_stone", null);
				}
			}
			else {
				// A lower or equal level is stored with no debris and no sound.
				this.mineLevel = q;
			}
			// This runs on both branches, so every call reaches mineLevelSender, even one that
			// leaves the level unchanged.
			this.mineLevelSender.Remove(this);
		}

		[Browsable(false)]
		public bool IsFullyMined {
			get {
				// True only when mineLevel is 0.
				return this.mineLevel == 0;
			}
		}

		protected void UpdateTransform() {
			// The roll comes from mineRoll instead of rotation.Z. The translation is then
			// overwritten with WorldPosition.
			this.mineTransform = Matrix.CreateScale(this.scale) * Matrix.CreateFromYawPitchRoll(this.rotation.X, this.rotation.Y, this.mineRoll);
			this.mineTransform.Translation = this.WorldPosition;
		}

		public SceneObject GetParent() {
			// Children are searched through FindChild rather than reading Parent; the link and
			// selection overrides delegate to this.
			return base.FindChild<SceneObject>();
		}

		protected override void ApplyTerrain() {
			base.ApplyTerrain();
			this.RefreshModel();
		}

		public bool CanRecord(SceneObject q) {
			// The argument is ignored; the answer is the flag set by Record, which stores whether
			// its argument was non-null.
			return this.attached;
		}

		public void Record(SceneObject q) {
			this.attached = (q != null);
		}

		public override void SetEnabled(bool q) {
			base.SetEnabled(q);
			this.emitter.Transform(this.TransformMatrix);
			// Both the puff transform and mineTransform follow the new state.
			this.UpdateTransform();
		}

		public override void Initialize() {
			base.Initialize();
			// Each `??` builds a delegate only the first time and stores it in MineCache, so later
			// instances reuse it. The level travels as a byte, and an incoming value goes through
			// AddMineLevel.
			this.mineLevelSender = LqFactory.Create<byte>(Priority.Medium, ObjectProperty.MineCache.getMineLevel ?? (ObjectProperty.MineCache.getMineLevel = new ValueFactory<byte>(ObjectProperty.MineCache.instance.GetMineLevel)), ObjectProperty.MineCache.setMineLevel ?? (ObjectProperty.MineCache.setMineLevel = new ItemHandler<byte>(ObjectProperty.MineCache.instance.SetMineLevel)));
			this.neighborSender = LqFactory.Create<FlagSet>(Priority.Medium, ObjectProperty.MineCache.getNeighbors ?? (ObjectProperty.MineCache.getNeighbors = new ValueFactory<FlagSet>(ObjectProperty.MineCache.instance.GetNeighbors)), ObjectProperty.MineCache.setNeighbors ?? (ObjectProperty.MineCache.setNeighbors = new ItemHandler<FlagSet>(ObjectProperty.MineCache.instance.SetNeighbors)));
		}

		private void SyncEmitterTransform() {
			this.emitter.Transform(this.TransformMatrix);
		}

		public ObjectProperty()
			: this(Kind.Option1, false) {
		}

		/// <summary>
		/// Passing r as true starts the rock one step mined and not Settled.
		/// </summary>
		public ObjectProperty(Kind q, bool r = false)
			: base(false, 0f, 0.2f, 0f, new Shape(1f, 1f, 0f, 0f), Priority.Medium, Scripting.Switch.On) 
		{
			this.SetLayer(q);
			this.SyncEmitterTransform();
			if (r) {
				this.mineLevel = 1;
				this.Settled = false;
			}
		}

		protected override void OnActionUpdated(UpdateContext q, Worker r, SceneObject s) {
			// The action time depends on the track's class. For example, Option3 gives 0.48, and a
			// speed multiplier of 2 turns that into 0.24.
			float num = 0.58f;
			switch (q.Input.TrackLocator(r.WorldPosition, r).GetTrainClass()) {
				case Kind.Option1:
					num = 0.58f;
					break;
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
				case Kind.Option6:
					num = 0.53f;
					break;
				case Kind.Option7:
				case Kind.Option8:
					num = 0.33f;
					break;
				default:
					num = 0.58f;
					break;
			}
			num /= (float)r.speedMultiplier;
			// The duration is set before the base call so the base sees it.
			this.movement.Duration = num;
			base.OnActionUpdated(q, r, s);
		}

		/// <summary>
		/// The ground under the rock hands its neighbourhood on; the rock takes its edge flags
		/// from it as UpdateNeighbors does.
		/// </summary>
		public void Configure(TileNeighbors q, FlagSet r, bool s, bool t, int u) {
			this.UpdateNeighbors(q, u);
		}

		public void UpdateNeighbors(TileNeighbors q, int r) {
			FlagSet flags = q.GetEdgeFlags(r);
			if (!this.neighborFlags.Equals(flags)) {
				this.neighborFlags = flags;
				this.emitter.Transform(this.TransformMatrix);
				this.emitter.SpawnForInput(this.neighborFlags);
				// The change is reported only when the flags really differ.
				this.neighborSender.Remove(this);
			}
		}

		private void RefreshModel() {
			string modelName = string.Empty;
			// Option7 and Option8 share a model, and any unlisted layer gets the plain one.
			switch (this.GetLayer()) {
				case Kind.Option2: {
					modelName = "RockDesert";
					break;
				}
				case Kind.Option4: {
					modelName = "RockLava";
					break;
				}
				case Kind.Option3: {
					modelName = "RockSnow";
					break;
				}
				case Kind.Option5: {
					modelName = "RockSpace";
					break;
				}
				case Kind.Option6: {
					modelName = "RockUnderwater";
					break;
				}
				case Kind.Option7:
				case Kind.Option8: {
					modelName = "RockMars";
					break;
				}
				default: {
					modelName = "Rock";
					break;
				}
			}
			this.renderState = this.GetPrimaryService().LoadModel(modelName);
			// Looping is turned off on the loaded model.
			this.renderState.SetLooping(false);
			// The emitter is created once, then re-anchored to each newly loaded mesh.
			if (this.emitter == null) {
				this.emitter = new ParticleEmitter2(this.renderState.GetMesh());
			}
			else {
				this.emitter.Anchor(this.renderState.GetMesh());
			}
			this.emitter.Transform(this.TransformMatrix);
			this.emitter.SpawnForInput(this.neighborFlags);
		}

		public override bool CanAcceptItem(TrackMap q) {
			// Accepting an item mines the rock completely, dropping a stone block. A depleted rock
			// refuses.
			if (!this.IsDepleted) {
				this.ApplyState(true);
				return true;
			}
			return false;
		}

		[Browsable(false)]
		public bool IsDepleted {
			get {
				// ApplyState sets the level to the frame count plus 1. For example, with 4 frames
				// the rock is depleted at level 5.
				return this.mineLevel > AnimationData.FrameCounts[AnimationData.Type.Mine];
			}
		}

		public override SceneObject FindSelectable() {
			if (this.GetParent() == null) {
				return null;
			}
			return this.GetParent().FindSelectable();
		}

		public override SceneObject ResolveLink(SceneObject q, bool r) {
			SceneObject parent = this.GetParent();
			if (parent != null) {
				SceneObject result = parent.ResolveLink(q, r);
				if (result == parent && !r && q != null) {
					q.Parent = this;
				}
				return result;
			}
			return null;
		}

		public override bool TryLink(SceneObject q, bool r) {
			// A rock that is not depleted refuses every link before any other check.
			if (!this.IsDepleted) {
				return false;
			}
			SceneObject parent = this.GetParent();
			// With no visible target, the rock takes the link itself. A true r makes this a check
			// only; otherwise hosts are dropped at height 0 and detached, and any other object
			// becomes a child.
			if (parent == null || parent.Hidden) {
				if (!r) {
					if (q is IChildHost) {
						q.Position2 = new Vector3(this.WorldPosition.X, this.WorldPosition.Y, 0f);
						q.Parent = null;
					}
					else {
						SceneObject child = q;
						if (child != null) {
							child.Parent = this;
						}
					}
				}
				return true;
			}
			return parent.TryLink(q, r);
		}

		public override bool CanLinkTo(SceneObject q) {
			SceneObject parent = this.GetParent();
			if (parent == null || parent.Hidden) {
				// This moves q to the rock as a side effect; q must not be null.
				q.Position2 = this.WorldPosition;
				return true;
			}
			return parent.CanLinkTo(q);
		}

		public override SceneObject FindSelectableRoot() {
			SceneObject parent = this.GetParent();
			if (parent != null) {
				return parent.FindSelectableRoot();
			}
			return null;
		}

		public void ApplyState(bool q = true) {
			// Calling this on a depleted rock does nothing, so repeat calls drop no more blocks.
			if (!this.IsDepleted) {
				// For a recorder like this class, Record(null) clears its attached flag.
				if (this.Parent is IStatisticsRecorder) {
					(this.Parent as IStatisticsRecorder).Record(null);
				}
				// q chooses whether a stone block drops; the mined rock holds it on its cell.
				if (q) {
					MaterialBlock block = new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark);
					base.AddChild(block);
					block.Parent = this;
				}
				// The rock becomes unselectable and unsettled, is pushed past the last frame, and
				// is stopped and put to sleep.
				this.Selectable = false;
				this.Settled = false;
				this.AddMineLevel(AnimationData.FrameCounts[AnimationData.Type.Mine] + 1);
				this.SetVelocity(Vector3.Zero);
				this.SetAwake(false);
				// A coin dropper is added only when the GoldenPickaxe ability is present.
				if (Ability.ContainsAbility<GoldenPickaxe>()) {
					base.AddChild(new CoinDropper(this.Position2));
				}
			}
		}

		[SpecialName]
		public bool GetMined() {
			// This returns the flag set by SetSuspended.
			return this.suspended;
		}

		[SpecialName]
		public void SetSuspended(bool q) {
			this.suspended = q;
			// Setting true recomputes mineTransform; setting false leaves it as it was.
			if (q) {
				this.UpdateTransform();
			}
		}

		public override bool CanInteractWith(Worker q, SceneObject r) {
			// Only a Rock, or a Barrel held by a burning worker, counts, and only while the rock
			// is not depleted. A null worker never passes the Barrel test.
			return (r is Rock || (q != null && r is Barrel && q.IsBurning())) && !this.IsDepleted;
		}

		protected override void OnActionStarted(UpdateContext q, Worker r, SceneObject s) {
			// A confused worker finishes the rock at once instead of taking one step.
			if (r.IsConfused()) {
				this.ApplyState(true);
			}
			else {
				this.Mine();
			}
			// Statistics and the tool's hasMined flag are set only on the hit that depleted the
			// rock.
			if (this.IsDepleted) {
				Rock tool;
				if (ObjectLookup.TryCast<Rock, SceneObject>(s, out tool)) {
					tool.hasMined = true;
				}
				StatisticsUpdate.Schedule(this, StatisticsType.RocksMined, StatisticsCategory.Add, 1f, r, null);
			}
		}

		public void Mine() {
			// At the last frame, or while the tutorial shows, one more hit finishes the rock. With
			// 3 frames, hits take the level 0→1→2→3, and the next hit calls ApplyState, which sets
			// 4.
			if (this.mineLevel == AnimationData.FrameCounts[AnimationData.Type.Mine] || GameContext.GetCurrent().GetShowTutorial()) {
				this.ApplyState(true);
				return;
			}
			if (this.mineLevel == 1) {
				// The random roll is drawn on the step from level 1 to 2, and mineTransform is
				// rebuilt with it.
				this.mineRoll = this.GetPrimaryService().Speed();
				this.UpdateTransform();
			}
			this.AddMineLevel(this.mineLevel + 1);
		}

		public override void Add(FrameContext q) {
			base.Add(q);
			// Level 1 shows frame 0 and the last level shows the last frame; untouched and
			// depleted rocks play nothing.
			if (this.mineLevel >= 1 && this.mineLevel <= AnimationData.FrameCounts[AnimationData.Type.Mine]) {
				this.renderState.Play(AnimationData.Type.Mine);
				this.renderState.SetFrame(this.mineLevel - 1);
			}
		}

		public override void Remove(FrameContext q) {
			// With experiments on and the buffer not dirty, nothing is drawn here.
			if (!this.bufferDirty && GameContext.EnableExperiments) {
				return;
			}
			if (this.Settled) {
				if (this.mineLevel >= 1) {
					if ((!this.UsesVertexBuffer || !GameContext.EnableExperiments || this.bufferDirty) && !this.Removed) {
						// Flags are built from the rock's current physics and override state.
						Permissions flags = Permissions.None;
						if (this.IsSolid) {
							flags |= Permissions.Option8;
						}
						if (this.IsMovable) {
							flags |= Permissions.Option4;
						}
						if (this.Pinned) {
							flags |= Permissions.Option2;
						}
						if (this.HasPendingOverride) {
							flags |= Permissions.Option1;
						}
						this.renderState.Draw(this.mineTransform, q.Input2, flags);
						return;
					}
				}
				else {
					// An untouched rock draws its puffs instead of the model.
					this.emitter.DrawPuffs(q, this.HasPendingOverride);
				}
			}
		}

		public override void Stop() {
			// Children are stacked along Z by their render heights, starting at 0.
			base.Stop();
			float num = 0f;
			foreach (SceneObject current in this.Children) {
				current.Position2 = new Vector3(0f, 0f, num);
				num += current.RenderState.GetHeight();
			}
		}

		public int GetRenderLayer() {
			return 1;
		}

		public void PlayOpenAnimation(FrameContext q) {
			if (this.Settled) {
				if (this.mineLevel >= 1) {
					// The open pass uses Combo139 and the close pass uses Combo72, with the same
					// split between a mined model and puffs.
					this.renderState.Draw(this.mineTransform, q.Input2, Permissions.Combo139);
					return;
				}
				this.emitter.DrawWithFlags(q, Permissions.Combo139);
			}
		}

		public override void AppendVertices(MeshBuilder q) {
			if (!GameContext.EnableExperiments) {
				return;
			}
			if (this.RenderState != null) {
				// With a render state, its mesh is copied once per puff at the puff's world
				// matrix. Without one, each puff gets three quads: the top at Z 1 and the faces at
				// Y −0.5 and X −0.5.
				foreach (Particle2 current in this.emitter.Puffs()) {
					q.AddMesh(this.RenderState.GetMesh(), current.Instance.World, false);
				}
			}
			else {
				foreach (Particle2 current2 in this.emitter.Puffs()) {
					q.AddQuad(ObjectProperty.TransformCorner(-0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, 0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(0.5f, 0.5f, 1f, current2.Instance), new Color(current2.Instance.Tint));
					q.AddQuad(ObjectProperty.TransformCorner(-0.5f, -0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(0.5f, -0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(0.5f, -0.5f, 1f, current2.Instance), new Color(current2.Instance.Tint));
					q.AddQuad(ObjectProperty.TransformCorner(-0.5f, -0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, 0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, 0.5f, 1f, current2.Instance), new Color(current2.Instance.Tint));
				}
			}
		}

		public override void CaptureVertices(MeshBuilder q, Screens.TileMap r) {
			if (!GameContext.EnableExperiments) {
				return;
			}
			// The count is read first, so later steps know where this rock's vertices start.
			this.uploadOffset = q.GetVertices().Count;
			if (this.RenderState != null) {
				foreach (Particle2 current in this.emitter.Puffs()) {
					q.AddMesh(this.RenderState.GetMesh(), current.Instance.World, false);
				}
			}
			else {
				foreach (Particle2 current2 in this.emitter.Puffs()) {
					q.AddQuad(ObjectProperty.TransformCorner(-0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, 0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(0.5f, 0.5f, 1f, current2.Instance), new Color(current2.Instance.Tint));
					q.AddQuad(ObjectProperty.TransformCorner(-0.5f, -0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(0.5f, -0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(0.5f, -0.5f, 1f, current2.Instance), new Color(current2.Instance.Tint));
					q.AddQuad(ObjectProperty.TransformCorner(-0.5f, -0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, 0.5f, 0f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, -0.5f, 1f, current2.Instance), ObjectProperty.TransformCorner(-0.5f, 0.5f, 1f, current2.Instance), new Color(current2.Instance.Tint));
				}
			}
			// Only the vertices added by this call are copied out.
			this.vertexData = q.GetVertices().Skip(this.uploadOffset).ToArray<ColoredVertex>();
			// The start index becomes a byte offset. For example, 10 earlier vertices of 16 bytes
			// each would give 160.
			this.uploadOffset *= Marshal.SizeOf(typeof(ColoredVertex));
			this.lastSource = this.renderState.GetMesh();
			// The mesh used and the tile map are kept with the copied data.
			this.bufferHolder = r;
		}

		private static Vector3 TransformCorner(float q, float r, float s, InstancedVertex t) {
			// A corner of the unit cell is moved into the puff's world space.
			return Vector3.Transform(new Vector3(q, r, s), t.World);
		}

		public void PlayCloseAnimation(FrameContext q) {
			if (this.Settled) {
				if (this.mineLevel >= 1) {
					this.renderState.Draw(this.mineTransform, q.Input2, Permissions.Combo72);
					return;
				}
				this.emitter.DrawWithFlags(q, Permissions.Combo72);
			}
		}

		/// <summary>
		/// Drawing matrix for a rock that is being mined, rebuilt by UpdateTransform.
		/// </summary>
		private Matrix mineTransform;

		/// <summary>
		/// Random roll chosen on the second mining step.
		/// </summary>
		private float mineRoll;

		/// <summary>
		/// Mining progress, from 0 up to the frame count plus 1.
		/// </summary>
		private int mineLevel;

		private ParticleEmitter2 emitter;

		private bool attached;

		private bool suspended;

		private Sender mineLevelSender;

		private Sender neighborSender;

		private FlagSet neighborFlags = new FlagSet();

		/// <summary>
		/// The static delegate fields are filled on first use and shared by all rocks. Each method
		/// casts the context to ObjectProperty.
		/// </summary>
		[Serializable]
		private sealed class MineCache
		{
			public static ValueFactory<byte> getMineLevel;

			public static ItemHandler<byte> setMineLevel;

			public static ValueFactory<FlagSet> getNeighbors;

			public static ItemHandler<FlagSet> setNeighbors;

			public static readonly ObjectProperty.MineCache instance = new ObjectProperty.MineCache();

			public MineCache() {
			}

			internal byte GetMineLevel(Context q) {
				return (byte)(q as ObjectProperty).mineLevel;
			}

			internal void SetMineLevel(Context q, byte r) {
				ObjectProperty property = (ObjectProperty)q;
				// A synced level goes through AddMineLevel, so debris and sounds follow on the
				// receiving side too.
				property.AddMineLevel((int)r);
			}

			internal FlagSet GetNeighbors(Context q) {
				return (q as ObjectProperty).neighborFlags;
			}

			internal void SetNeighbors(Context q, FlagSet r) {
				ObjectProperty property = (ObjectProperty)q;
				// A changed value respawns the puffs but does not report back to neighborSender,
				// unlike UpdateNeighbors.
				if (!property.neighborFlags.Equals(r)) {
					property.neighborFlags = r;
					property.emitter.Transform(property.TransformMatrix);
					property.emitter.SpawnForInput(property.neighborFlags);
				}
			}
		}
	}
}
