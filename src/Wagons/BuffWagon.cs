/*
 * Charges a shield around a bucket that the wagon carries, and applies its effects to nearby
 * workers and dynamite. A Breakable taken through TryLink becomes the bucket. On each update tick,
 * Attach(UpdateContext) raises Charge while the bucket rides the unblocked wagon and drains it
 * otherwise, within a cap that grows with the boosted level. Once Charge reaches readyThreshold,
 * that tick sets the bucket's shield strength, adds a fuse to dynamite found at the bucket, and
 * spawns effect sprites every two seconds, while Prepare flags owned workers inside the pulse
 * radius. The frame methods Add, Draw, Update and Remove all read that same Charge value to show
 * the tooltip, light, charge bar and shield model.
 */
namespace Wagons
{
	using global::System;
	using global::System.Collections.Generic;
	using global::Protocols;
	using global::Statistics;
	using global::Rendering;
	using global::Discord;
	using global::Profiles;
	using global::Entities;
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
	using global::Microsoft.Xna.Framework;
	
	public class BuffWagon : WagonBase, IStatisticsRecorder, IUpdateListener, IRenderContext
	{
		public override void Serialize(ref LqBuffer q)
		{
			// Pushes this wagon's own senders, TargetFinder and ChargeNotifier, ahead of the
			// shared wagon sync members and Slot.
			q.PushAll(
				TargetFinder,
				ChargeNotifier,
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
		
		public override ItemKind GetKind()
		{
				return ItemKind.Buff;
		}
		
		/// <summary>
		/// Every material kind reports a full ratio here, whatever the bucket holds.
		/// </summary>
		public override float GetFillRatio(MaterialBlock.MaterialKind q)
		{
			return 1f;
		}
		
		/// <summary>
		/// Only the linked flag decides; the object passed in is not inspected.
		/// </summary>
		public bool CanRecord(SceneObject q)
		{
			return linked;
		}
		
		public void Record(SceneObject q)
		{
			linked = (Context)q != (Context)null;
		}
		
		protected Sender SpareNotifier;
		private Breakable bucket;
		private Matrix shieldTransform;
		private ModelAsset shieldModel;
		private bool linked;
		private Vector3 looseBarOffset;
		private Vector3 mountedBarOffset;
		private Vector3 bucketSlot;
		protected Sender TargetFinder;
		private float charge;
		protected Sender ChargeNotifier;
		private List<Dynamite> boostedDynamite;
		private Countdown spreadTimer;
		public FadeTransition BucketModel;
		private float readyThreshold;
		private float drainRate;
		private float chargeRate;
		
		/// <summary>
		/// Clamps every write to the range 0 to MaxCharge, so a large tick can't overshoot. For
		/// example, at level 0 a write of 7 stores 6 and a write of -1 stores 0. Each assignment
		/// ends by calling ChargeNotifier.Remove with this wagon, even when the stored value does
		/// not change.
		/// </summary>
		private float Charge
		{
			get
			{
				return charge;
			}
			set
			{
				if (value < 0f)
				{
					charge = 0f;
				}
				else
				{
					if (value > MaxCharge)
					{
						charge = MaxCharge;
					}
					else
					{
						charge = value;
					}
				}
				this.ChargeNotifier.Remove(this);
			}
		}
		
		public bool IsFull()
		{
			return charge >= MaxCharge;
		}
		
		/// <summary>
		/// True from readyThreshold (0.5) upward; every effect, draw and pulse in this class is
		/// gated on this same comparison.
		/// </summary>
		public bool IsReady()
		{
			return charge >= readyThreshold;
		}
		
		/// <summary>
		/// Capacity grows by 3 per level: level 0 gives 6, level 1 gives 9 and level 2 gives 12.
		/// </summary>
		private float ChargeCapacityFor(int q)
		{
			return 6f + ((float)(q)) * 3f;
		}
		
		/// <summary>
		/// Accepts any Breakable that is not already parented to this wagon, whether or not a
		/// bucket is already held.
		/// </summary>
		public override bool CanTake(SceneObject q)
		{
			if (q is Breakable && ((Breakable)q).Parent != this)
			{
				return true;
			}
			return false;
		}
		
		private float MaxCharge
		{
			get
			{
				return ChargeCapacityFor(GetBoostedLevel());
			}
		}
		
		public float PulseRadius()
		{
			return ComputePulseRadius();
		}
		
		/// <summary>
		/// Radius grows by 0.5 per level: 3 at level 0, 3.5 at level 1 and 4 at level 2.
		/// </summary>
		private float ComputePulseRadius()
		{
			return 3f + 0.5f * ((float)(GetLevel()));
		}
		
		public override string FormatDescription(string q)
		{
			// The difference of two consecutive capacities is always 3, since each level adds 3,
			// so the description always receives "3".
			float num = ChargeCapacityFor(GetBoostedLevel()) - ChargeCapacityFor(GetBoostedLevel() - 1);
			return string.Format(q, num.ToString("0"));
		}
		
		public override List<Pair<string, string>> GetStats()
		{
			List<Pair<string, string>> list = new List<Pair<string, string>>();
			float num = ChargeCapacityFor(0);
			// Base capacity followed by the bonus at the level GetLevel() reports, e.g. "6" and "+6" at
			// level 2.
			list.Add(PairFactory.Create<string, string>(num.ToString(), "+" + (ChargeCapacityFor(GetLevel()) - ChargeCapacityFor(0)).ToString()));
			// Second entry carries only an emoji key, with no bonus text.
			list.Add(PairFactory.Create<string, string>("Emoji/Bucket", null));
			return list;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Links the bucket field to a sender through getter and setter delegates; a Breakable
			// on the other side is resolved by id through FindById.
			this.TargetFinder = NetSerializers.CreateSender<Breakable>(Priority.Medium, delegate(Context q)
			{
				return ((BuffWagon)q).bucket;
			}, delegate(Context q, Breakable r)
			{
				((BuffWagon)q).bucket = r;
			}, new Func<int, Context>(FindById));
			// The delegates go through the Charge property rather than the field, so incoming
			// values are clamped as well.
			this.ChargeNotifier = LqFactory.Create<float>(Priority.High, delegate(Context q)
			{
				return ((BuffWagon)q).Charge;
			}, delegate(Context q, float r)
			{
				((BuffWagon)q).Charge = r;
			});
		}
		
		/// <summary>
		/// Both rates are 1 per second, so a mounted bucket becomes ready after 0.5 s and, at level
		/// 0, full after 6 s.
		/// </summary>
		public BuffWagon() : base("BuffWagon_1", 1.6f, 0.75f, Switch.On)
		{
			this.looseBarOffset = new Vector3(0f, 0f, 0.65f);
			this.mountedBarOffset = new Vector3(-0.3f, 0f, 0.15f);
			this.boostedDynamite = new List<Dynamite>();
			// A 2-second countdown that paces SpawnEffectSprites; it is started here and restarted
			// after each spawn.
			this.spreadTimer = new Countdown(2f, Priority.Low, null, false);
			this.readyThreshold = 0.5f;
			this.chargeRate = 1f;
			this.drainRate = 1f;
			this.bucketSlot = new Vector3(-0.25625f, 0f, 0.725f);
			this.bucketOffset = new Vector3(0f, 0f, 1.6f);
			this.labelAnchor = new Vector3(0f, 0f, 1.025f);
			this.MaxLevel = 2;
			this.spreadTimer.Start();
			this.shieldModel = GetPrimaryService().LoadModel("EnergyShield_5");
		}
		
		protected Vector3 bucketOffset;
		
		protected override void AttachSprite()
		{
			base.AttachSprite();
			this.BucketModel = LabelFactory.CreateEmojiLabel("Bucket");
			this.BucketModel.BaseOffset = this.bucketOffset;
			Attach(this.BucketModel);
		}
		
		/// <summary>
		/// Maps level+1 into the range 1..3 to choose the model name, so levels 0, 1 and 2 load
		/// BuffWagon_1 to BuffWagon_3.
		/// </summary>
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
			renderState = GetPrimaryService().LoadModel("BuffWagon_" + num.ToString());
		}
		
		/// <summary>
		/// When r is true this only reports whether the link would succeed and changes nothing.
		/// When r is false it stores the bucket, calls TargetFinder.Remove, stops the object and
		/// parents it to the wagon.
		/// </summary>
		public override bool TryLink(SceneObject q, bool r)
		{
			if (base.TryLink(q, r))
			{
				return true;
			}
			if (q is Breakable && !IsBlocked())
			{
				if (!r)
				{
					this.bucket = q as Breakable;
					this.TargetFinder.Remove(this);
					q.SetVelocity(Vector3.Zero);
					q.Parent = this;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns the first child no matter where q points, or null when there are no children.
		/// </summary>
		public override SceneObject PickAt(Vector3 q)
		{
			foreach (SceneObject child in this.GetChildren<SceneObject>())
			{
				return child;
			}

			return null;
		}
		
		public override void Attach(UpdateContext q)
		{
			// With replays enabled, the whole update step is skipped, so charge and effects don't
			// advance.
			if (GameContext.EnableReplays)
			{
				return;
			}
			base.Attach(q);
			// Keeps the bucket on the wagon's layer.
			if (this.bucket != null && this.bucket.GetLayer() != GetLayer())
			{
				this.bucket.SetLayer(GetLayer());
			}
			// Walks backward so that RemoveAt doesn't shift entries not yet visited; entries for
			// removed or unparented dynamite are dropped.
			for (int num = this.boostedDynamite.Count - 1; num >= 0; num--)
			{
				Dynamite dynamite = this.boostedDynamite[num];
				if (dynamite.Removed || dynamite.Parent == null)
				{
					this.boostedDynamite.RemoveAt(num);
				}
			}
			// Drop a bucket that reports Removed so the later steps never touch it.
			if (this.bucket != null && this.bucket.Removed)
			{
				this.bucket = null;
				this.TargetFinder.Remove(this);
			}
			// All of the following work is skipped inside the zoom area, so Charge neither charges
			// nor drains there.
			if (!IsInZoomArea && this.bucket != null)
			{
				WorldObject tile = q.Input.GetTileAt(TrackMap.ToTile(WorldPosition));
				// On a flat crater tile, an unfilled bucket is put into its applied state.
				if (tile is CraterTile && BiomeExtensions.IsFlat(tile.GetKind()) && !this.bucket.IsFilled())
				{
					this.bucket.ApplyState(true);
				}
				// Charges only while the bucket is parented to this wagon and the wagon isn't
				// blocked; a bucket that is held but loose, or a blocked wagon, drains at
				// drainRate instead. At 60 ticks per second each tick moves Charge by about
				// 0.0167.
				if (this.bucket.Parent == this && !this.IsBlocked())
				{
					Charge = Charge + (float)(q.Time.ElapsedGameTime.TotalSeconds) * chargeRate;
				}
				else
				{
					Charge = Charge - (float)(q.Time.ElapsedGameTime.TotalSeconds) * drainRate;
				}
				if (Charge >= this.readyThreshold)
				{
					this.bucket.SetShieldStrength(ComputePulseRadius());
					Vector3 bucketPosition = this.bucket.WorldPosition;
					// Looks for a blocker exactly at the bucket's position, using a zero radius.
					Dynamite nearbyDynamite = q.Input.FindBlockerNear(bucketPosition, 0f) as Dynamite;
					// boostedDynamite makes sure each dynamite gets only one extra fuse while it
					// stays in the list.
					if (nearbyDynamite != null && nearbyDynamite.ShouldUseAltStatus() && !this.boostedDynamite.Contains(nearbyDynamite))
					{
						this.boostedDynamite.Add(nearbyDynamite);
						nearbyDynamite.SetFuseCount(nearbyDynamite.GetFuseCount() + 1);
					}
					// Advances spreadTimer only while the shield is ready, so the 2-second spawn
					// rhythm pauses below the threshold.
					this.spreadTimer.ApplyState(q);
					if (this.spreadTimer.IsExpired)
					{
						SpawnEffectSprites(q);
						this.spreadTimer.Start();
					}
				}
			}
		}
		
		public void Prepare(UpdateContext q)
		{
			if (IsReplayed)
			{
				return;
			}
			// Uses the bucket's position whether or not the bucket is mounted, as long as Charge
			// is ready.
			if (this.bucket != null && Charge >= this.readyThreshold)
			{
				Vector3 pulseCenter = this.bucket.WorldPosition;
				float num = ComputePulseRadius();
				// The area query is a 2r-by-2r box around the bucket, and the squared distance
				// check inside trims it to a circle. For example, at radius 3 the box is 6 by 6
				// and the cutoff is 9.
				AreaQuery area = new AreaQuery(new Vector2(pulseCenter.X, pulseCenter.Y), 2f * num, 2f * num);
				float pulseRadiusSquared = num * num;
				Query(new Func<IEntity, bool>(delegate(IEntity entity)
				{
					// The distance includes the Z difference, because both positions are Vector3.
					float distanceSquared = (entity.WorldPosition - pulseCenter).LengthSquared();
					Worker worker = entity as Worker;
					// Only owned workers inside the circle that don't already have a speed boost
					// get the flags; the callback returns true for every entity.
					if (worker != null && worker.IsOwner && distanceSquared < pulseRadiusSquared && !worker.HasSpeedBoost())
					{
						CommodityFlags flags = CommodityFlags.SecondOutput;
						// From level 1 the shielded worker also receives the ThirdOutput flag.
						if (GetBoostedLevel() >= 1)
						{
							flags |= CommodityFlags.ThirdOutput;
						}
						worker.AddStatusFlags(flags);
					}
					return true;
				}), ref area);
			}
		}
		
		private void SpawnEffectSprites(UpdateContext q)
		{
			if (this.bucket == null)
			{
				return;
			}
			// Rounds the radius to whole tiles: 3 at level 0, and 4 at level 2. Math.Round also
			// turns level 1's 3.5 into 4, because halves round to the even number.
			int num = (int)(Math.Round(ComputePulseRadius()));
			GridPoint2 center = TrackMap.ToTile(this.bucket.WorldPosition);
			// The offsets run from -num to num-1, and only cells strictly inside num² are kept.
			// For example, with num 3 the cell (-3, 0) gives 9, which is not less than 9, so it is
			// skipped.
			for (int i = 0; i < 2 * num; i++)
			{
				for (int j = 0; j < 2 * num; j++)
				{
					int num2 = i - num;
					int num3 = j - num;
					if (num2 * num2 + num3 * num3 < num * num)
					{
						int num4 = center.X + num2;
						int num5 = center.Y + num3;
						// Only cells whose tile height is above zero get an effect sprite.
						if (q.Input.GetTileAtCell(num4, num5).Height > 0f)
						{
							AddChild(new EffectSprite((GridPoint2)PairFactory.Create<int, int>(num4, num5), false));
						}
					}
				}
			}
		}
		
		public override void Add(FrameContext q)
		{
			base.Add(q);
			// In the zoom area, stops this train's energy sound, which is keyed by the train's
			// path id, and returns before previousCharge is updated.
			if (IsInZoomArea)
			{
				GetTertiaryService().GetSoundHandle("wagonBucketEnergy" + GetTrain().GetPathId().ToString())?.Stop(false);
				return;
			}
			if (this.bucket != null && Charge >= this.readyThreshold)
			{
				this.bucket.SetShieldStrength(ComputePulseRadius());
				// Shows the charging tooltip only on the frame Charge crosses readyThreshold from
				// below, by comparing with the value stored at the end of the last frame.
				if (this.previousCharge < this.readyThreshold)
				{
					ShowTooltip("sfx_wagon_bucket_charging", null);
				}
			}
			this.previousCharge = Charge;
		}
		
		public override void Draw(Blueprint q, float r)
		{
			base.Draw(q, r);
			if (this.bucket != null && Charge >= this.readyThreshold && Settled)
			{
				// The Charge value is passed straight to AddLight, so it grows with Charge up to
				// MaxCharge.
				q.AddLight(this.bucket.WorldPosition, 0f, Charge, r);
			}
		}
		
		/// <summary>
		/// Puts a bucket that is still a child back at bucketSlot, playing its idle animation, and
		/// closes the emoji label.
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			Vector3 vector = this.bucketSlot;
			if (this.bucket != null && Children.Contains(this.bucket))
			{
				this.bucket.Position2 = vector;
				this.bucket.RenderState.Play(AnimationData.Type.Idle);
			}
			if (this.BucketModel != null)
			{
				this.BucketModel.RequestClose();
				this.BucketModel = null;
			}
		}
		
		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();
			if (this.BucketModel != null)
			{
				this.BucketModel.Destroy(false);
				this.BucketModel = null;
			}
			// Destroys children from a copy of Children, so the loop is unaffected if destroying a
			// child changes that collection.
			foreach (IMovable child in new List<IMovable>(Children))
			{
				((Context)child).Destroy(false);
			}
		}
		
		private float previousCharge;
		
		public override void Destroy()
		{
			base.Destroy();
			if (this.bucket != null)
			{
				// Sets the bucket's shield strength to 3, the same value as the pulse radius at
				// level 0.
				this.bucket.SetShieldStrength(3f);
			}
		}
		
		public virtual void Update(FrameContext q)
		{
			if (this.bucket != null && Charge >= this.readyThreshold)
			{
				if (q.Input2.ZoomLevel <= 0f)
				{
					Vector3 vector = this.bucket.WorldPosition;
					if (this.bucket.Parent == this)
					{
						vector += this.mountedBarOffset;
					}
					else
					{
						vector += this.looseBarOffset;
					}
					// The bar value runs from 1 at readyThreshold down to 0 at MaxCharge. For
					// example, at level 0 a Charge of 3.25 gives 1 - 2.75/5.5 = 0.5. The bar sits
					// higher above a loose bucket than above a mounted one.
					q.Input2.Batcher.DrawModelScaled(1f - (Charge - this.readyThreshold) / (MaxCharge - this.readyThreshold), vector, StatusBar.BarStyle.DrainLeft, 255);
				}
			}
		}
		
		public override void Remove(FrameContext q)
		{
			base.Remove(q);
			// Builds draw permissions from Option8, adding one flag each for movable, pinned and
			// pending override.
			Permissions permissions = Permissions.Option8;
			if (IsMovable)
			{
				permissions |= Permissions.Option4;
			}
			if (Pinned)
			{
				permissions |= Permissions.Option2;
			}
			if (HasPendingOverride)
			{
				permissions |= Permissions.Option1;
			}
			if (this.bucket != null && Charge >= this.readyThreshold && q.Input2.ZoomLevel <= 0f)
			{
				Vector3 shieldPosition = this.bucket.WorldPosition;
				// Z is zeroed so the shield is drawn on the ground plane under the bucket.
				shieldPosition.Z = 0f;
				// The model is scaled to the pulse radius plus 0.1 and tinted by the charge
				// fraction above readyThreshold, which goes from 0 when just ready to 1 when full.
				shieldTransform = Matrix.CreateScale(ComputePulseRadius() + 0.1f) * Matrix.CreateTranslation(shieldPosition);
				shieldModel.DrawTinted(shieldTransform, new Vector4(1f, (Charge - this.readyThreshold) / (MaxCharge - this.readyThreshold), 0f, 0f), q.Input2, permissions);
			}
		}
	}
}
