using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Contracts;
using Components;
using Effects;
using Game.Terrain;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Gameplay
{
	/// <summary>
	/// Base of every wagon: a model on the train with a level, a place between its front and
	/// back neighbours, heat, and the state every wagon shares (on fire, running).
	/// </summary>
	public abstract partial class WagonBase : PhysicsBody, IMovement, ITrackPiece
	{
		/// <summary>
		/// Wagons go from level 0 to 2 (model suffixes 1 to 3).
		/// </summary>
		public const int HighestLevel = 2;

		protected WagonBase(string model, float length, float width, Switch state) : base(false, 1f, 1f, 0.9f, new Shape(length, width, 0f, 0f), Priority.High, state)
		{
			this.modelName = model;
			this.length = length;
			this.renderState = GetPrimaryService().LoadModel(model);
			AttachedParts.Add(this);
		}

		/// <summary>
		/// The kind of wagon this is (the item kind the shop and the saved consist use).
		/// </summary>
		public abstract ItemKind GetKind();

		/// <summary>
		/// Makes a new wagon of the given kind. Each wagon type with a constructor without
		/// arguments is made once to learn its kind; null when no type has that kind.
		/// </summary>
		public static WagonBase Create(ItemKind kind)
		{
			if (kinds == null)
			{
				kinds = new Dictionary<ItemKind, Type>();
				foreach (Type type in typeof(WagonBase).Assembly.GetTypes())
				{
					if (!type.IsAbstract && typeof(WagonBase).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
					{
						WagonBase sample = (WagonBase) Activator.CreateInstance(type);
						if (!kinds.ContainsKey(sample.GetKind()))
						{
							kinds[sample.GetKind()] = type;
						}
					}
				}
			}
			Type found;
			if (!kinds.TryGetValue(kind, out found))
			{
				return null;
			}
			return (WagonBase) Activator.CreateInstance(found);
		}

		public override void Initialize()
		{
			base.Initialize();
			this.upgradeSync = LqFactory.Create<int>(Priority.High, (Context q) => (q as WagonBase).level, (Context q, int r) => (q as WagonBase).SetLevel(r));
			this.slotSync = LqFactory.Create<int>(Priority.High, (Context q) => (q as WagonBase).boost, (Context q, int r) => (q as WagonBase).boost = r);
			this.indexSync = LqFactory.Create<bool>(Priority.High, (Context q) => (q as WagonBase).running, (Context q, bool r) => (q as WagonBase).running = r);
			this.burnSync = LqFactory.Create<bool>(Priority.High, (Context q) => (q as WagonBase).broken, (Context q, bool r) => (q as WagonBase).broken = r);
			this.damageSync = LqFactory.Create<float>(Priority.High, (Context q) => (q as WagonBase).heat, (Context q, float r) => (q as WagonBase).heat = r);
			AttachSprite();
		}

		public int GetLevel()
		{
			return level;
		}

		/// <summary>
		/// Sets the level, kept within 0..MaxLevel, and loads the model of that level.
		/// </summary>
		public void SetLevel(int value)
		{
			value = Math.Max(0, Math.Min(MaxLevel, value));
			if (value == level)
			{
				return;
			}
			level = value;
			upgradeSync.Remove(this);
			RefreshLevelVisuals();
			OnUpgraded();
		}

		/// <summary>
		/// The highest level this kind of wagon reaches.
		/// </summary>
		public int MaxLevel = HighestLevel;

		/// <summary>
		/// The level with the boost a supercharger gives on top.
		/// </summary>
		public int GetBoostedLevel()
		{
			return level + boost;
		}

		public Effects.Train GetTrain()
		{
			return train;
		}

		public void SetTrain(Effects.Train value)
		{
			if (train != null && value == null)
			{
				OnDetach();
			}
			train = value;
		}

		/// <summary>
		/// The hub (the shop's track piece) the wagon stands on, null once it is taken from it.
		/// </summary>
		public void SetHub(Hub value)
		{
			hub = value;
		}

		/// <summary>
		/// The wagon coupled in front of this one, null for the first.
		/// </summary>
		public void SetFrontWagon(WagonBase value)
		{
			frontWagon = value;
		}

		/// <summary>
		/// The wagon coupled behind this one, null for the last.
		/// </summary>
		public void SetBackWagon(WagonBase value)
		{
			backWagon = value;
		}

		/// <summary>
		/// The length the wagon takes up on the track.
		/// </summary>
		public float GetLength()
		{
			return length;
		}

		public float GetHeat()
		{
			return heat;
		}

		public void SetHeat(float value)
		{
			if (heat != value)
			{
				heat = value;
				damageSync.Remove(this);
			}
		}

		/// <summary>
		/// The heat at which the wagon catches fire.
		/// </summary>
		public float GetMaxHeat()
		{
			return maxHeat;
		}

		public void SetMaxHeat(float value)
		{
			maxHeat = value;
		}

		/// <summary>
		/// Heat as a share of the maximum, 0 to 1.
		/// </summary>
		public float GetHeatFraction()
		{
			return heat / maxHeat;
		}

		/// <summary>
		/// A blocked wagon is on fire: it does no work until it is put out.
		/// </summary>
		public bool IsBlocked()
		{
			return broken;
		}

		/// <summary>
		/// An inactive wagon is not coupled to a train (it stands in the shop or was taken off), so
		/// it does no work either.
		/// </summary>
		public bool IsInactive()
		{
			return train == null;
		}

		/// <summary>
		/// A wagon the train pushed past the end of its track is wrecked and stays where it
		/// stopped; once every wagon is wrecked the run is over.
		/// </summary>
		public bool IsWrecked()
		{
			return wrecked;
		}

		public void SetWrecked(bool value)
		{
			wrecked = value;
		}

		/// <summary>
		/// Sets the wagon on fire or puts it out. A wagon set on fire is at its full heat; it
		/// burns until its heat falls below that (Attach).
		/// </summary>
		public void SetBlocked(bool value)
		{
			if (broken != value)
			{
				broken = value;
				burnSync.Remove(this);
				if (value && heat < maxHeat)
				{
					SetHeat(maxHeat);
				}
			}
		}

		/// <summary>
		/// The train starts moving: its wagons run from now on.
		/// </summary>
		public virtual void StartEngine()
		{
			running = true;
			indexSync.Remove(this);
		}

		/// <summary>
		/// The train stops (its brakes are released to a halt).
		/// </summary>
		public virtual void StopEngine()
		{
			running = false;
			indexSync.Remove(this);
		}

		public bool IsHidden()
		{
			return !IsInZoomArea;
		}

		/// <summary>
		/// Called after the train has set every wagon's neighbours.
		/// </summary>
		public virtual void ResetState()
		{
			RefreshLevelVisuals();
		}

		/// <summary>
		/// Loads the model of the current level: the model name with the level's suffix 1..3 in
		/// place of its number (a model without a number, as the cannon's, has no levels).
		/// </summary>
		protected virtual void RefreshLevelVisuals()
		{
			int underscore = modelName.LastIndexOf('_');
			if (underscore < 0 || !int.TryParse(modelName.Substring(underscore + 1), out _))
			{
				return;
			}
			string model = modelName.Substring(0, underscore + 1) + Math.Min(3, Math.Max(1, level + 1));
			this.renderState = GetPrimaryService().LoadModel(model);
		}

		/// <summary>
		/// The text for the next level: wagons fill in the numbers their level changes.
		/// </summary>
		public virtual string FormatDescription(string format)
		{
			return format;
		}

		/// <summary>
		/// The rows of the info panel: the level, then what each wagon adds.
		/// </summary>
		public virtual List<Pair<string, string>> GetStats()
		{
			return new List<Pair<string, string>> { PairFactory.Create<string, string>("1", (GetLevel() + 1).ToString()) };
		}

		/// <summary>
		/// Puts the wagon's hint labels above it: here the water bucket shown while it burns;
		/// wagons add the labels of what they take.
		/// </summary>
		protected virtual void AttachSprite()
		{
			waterHint = LabelFactory.CreateEmojiLabel("BucketWater");
			waterHint.BaseOffset = labelAnchor;
			Attach(waterHint);
			waterHint.BeginFadeOut();
		}

		/// <summary>
		/// Releases what the wagon holds when it is released: its labels, and its cargo, which is
		/// left where it is.
		/// </summary>
		protected virtual void ReleaseCargo()
		{
			if (waterHint != null)
			{
				waterHint.Destroy();
				waterHint = null;
			}
			DropCargo();
		}

		public override void Destroy()
		{
			ReleaseCargo();
			base.Destroy();
		}

		/// <summary>
		/// The wagon has left its train: it stops running.
		/// </summary>
		protected virtual void OnDetach()
		{
			running = false;
			indexSync.Remove(this);
		}

		/// <summary>
		/// Drops what the wagon holds onto the ground around it, as when it breaks.
		/// </summary>
		protected virtual void DropCargo()
		{
			foreach (SceneObject item in GetChildren<SceneObject>().ToList())
			{
				item.ClearParentKeepingTransform();
			}
		}

		/// <summary>
		/// The train is simulated by the host.
		/// </summary>
		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		Vector3 ITrackPiece.Position { get { return Position2; } set { Position2 = value; } }

		Vector3 ITrackPiece.Direction { get { return Velocity(); } set { SetVelocity(value); } }

		/// <summary>
		/// A wrecked wagon stays where it stopped: the train no longer places it.
		/// </summary>
		bool ITrackPiece.IsLocked()
		{
			return wrecked;
		}

		float ITrackPiece.GetMass()
		{
			return length;
		}

		void ITrackPiece.SetOffset(Vector3 value)
		{
			Velocity(value);
		}

		void IMovement.Apply(UpdateContext context)
		{
			this.Attach(context);
		}

		/// <summary>
		/// One update (the entity updater runs it through IMovement.Apply): a running wagon whose
		/// heat reaches the maximum catches fire, a burning wagon whose heat has fallen below it
		/// goes out (the tank, which shows the locomotive's heat, with the locomotive; water
		/// poured into the tank cools both), and a wagon that catches fire drops its cargo once.
		/// </summary>
		public virtual void Attach(UpdateContext context)
		{
			if (running && IsLocalAuthority && !broken && heat >= maxHeat)
			{
				SetBlocked(true);
			}
			else if (IsLocalAuthority && broken && heat < maxHeat)
			{
				SetBlocked(false);
			}
			if (IsBlocked() && !cargoDropped)
			{
				DropCargo();
				cargoDropped = true;
			}
			else if (!IsBlocked())
			{
				cargoDropped = false;
			}
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
			UpdateVisuals(frame);
		}

		/// <summary>
		/// The per-frame look of the wagon: the water hint shows while it burns.
		/// </summary>
		public virtual void UpdateVisuals(FrameContext frame)
		{
			if (waterHint != null && IsBlocked() != hintShown)
			{
				hintShown = IsBlocked();
				if (hintShown)
				{
					waterHint.BeginFadeIn();
				}
				else
				{
					waterHint.BeginFadeOut();
				}
			}
		}

		/// <summary>
		/// Draws the wagon's model at the given (grounded) transform; wagons draw their extra
		/// parts after it.
		/// </summary>
		public virtual void Draw(Matrix grounded, Matrix basic, FrameContext frame, Permissions permissions)
		{
			foreach (Pair<MeshNode, Vector4?> part in GetMeshParts())
			{
				if (part.First == null)
				{
					continue;
				}
				if (part.Second.HasValue)
				{
					part.First.DrawTinted(grounded, part.Second.Value, frame.Input2, permissions);
				}
				else
				{
					part.First.Draw(grounded, frame.Input2, permissions);
				}
			}
		}

		public virtual void DrawNormal(FrameContext frame)
		{
			renderState.Draw(TransformMatrix, frame.Input2, Permissions.Combo143);
		}

		public virtual void DrawHighlighted(FrameContext frame)
		{
			renderState.Draw(TransformMatrix, frame.Input2, Permissions.Combo76);
		}

		/// <summary>
		/// How full the wagon is with the given material, 0 to 1; a wagon that takes no material
		/// holds none.
		/// </summary>
		public virtual float GetFillRatio(MaterialBlock.MaterialKind kind)
		{
			return 0f;
		}

		/// <summary>
		/// Whether the wagon takes this material; by default a wagon takes none.
		/// </summary>
		public virtual bool CanAcceptKind(MaterialBlock.MaterialKind kind)
		{
			return false;
		}

		/// <summary>
		/// A burning wagon is worked with a filled bucket (the water hint asks for one; bots carry
		/// water to burning wagons).
		/// </summary>
		public override bool CanInteractWith(Worker worker, SceneObject item)
		{
			return IsBlocked() && item is Breakable && (item as Breakable).IsFilled();
		}

		/// <summary>
		/// The water puts the fire out: the wagon is cool again and the bucket is empty.
		/// </summary>
		protected override void OnActionStarted(UpdateContext context, Worker worker, SceneObject item)
		{
			if (IsBlocked() && item is Breakable)
			{
				SetBlocked(false);
				SetHeat(0f);
				(item as Breakable).ApplyState(false);
				(item as Breakable).PlayUseSound();
			}
		}

		/// <summary>
		/// Whether the wagon takes this item from a worker; by default it takes nothing.
		/// </summary>
		public virtual bool CanTake(SceneObject item)
		{
			return false;
		}

		/// <summary>
		/// A worker uses the wagon (pulls its lever, drinks from it); by default a wagon has no
		/// use and refuses.
		/// </summary>
		public virtual bool TryRelease(bool mustBeAccepted, bool mustBeVisible, Worker worker)
		{
			return false;
		}

		/// <summary>
		/// A piece was put on or taken off the wagon (SceneNode.Parent tells both parents): the
		/// cargo is laid out again.
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			ArrangeCargo();
		}

		/// <summary>
		/// Lays the cargo out: each piece idles and stacks on the one before it.
		/// </summary>
		public virtual void ArrangeCargo()
		{
			Vector3 stack = Vector3.Zero;
			foreach (SceneObject piece in GetChildren<SceneObject>())
			{
				piece.RenderState.Play(AnimationData.Type.Idle);
				piece.Position2 = stack;
				stack.Z += piece.RenderState.GetHeight();
			}
		}

		/// <summary>
		/// Where the level label of the wagon sits above it.
		/// </summary>
		public Vector3 labelAnchor = new Vector3(0f, 0f, 1f);

		/// <summary>
		/// The bodies the train places along the track for this wagon: the wagon itself first,
		/// then what is coupled to it.
		/// </summary>
		public List<ITrackPiece> AttachedParts = new List<ITrackPiece>();

		protected Sender upgradeSync;

		protected Sender slotSync;

		protected Sender indexSync;

		protected Sender burnSync;

		protected Sender damageSync;

		private static Dictionary<ItemKind, Type> kinds;

		private readonly string modelName;

		private int level;

		private int boost;

		private bool broken;

		private bool running;

		private bool wrecked;

		private float heat;

		private readonly float length;

		/// <summary>
		/// The heat at which the wagon catches fire; wagons that overheat sooner lower it.
		/// </summary>
		protected float maxHeat = 100f;

		private bool cargoDropped;

		private FadeTransition waterHint;

		private bool hintShown;

		private Effects.Train train;

		private Hub hub;

		private WagonBase frontWagon;

		private WagonBase backWagon;
	}
}
