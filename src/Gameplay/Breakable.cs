/*
 * A bucket tool that is either empty or filled, and each state has its own model and its own icon
 * and warning labels. ApplyState swaps them, and filledSignal syncs the flag through that same
 * method. A worker's action fills the bucket only while it has a parent link, is empty and sits on
 * a natural layer. The fill sound starts during action updates and stops on a state change, a
 * motion reset or a drop. While a worker carries it filled, a splash emitter follows the carry
 * point, and each Update draws a bar from the movement countdown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using App.NativeLayouts;
using c;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Interop2;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;
using Wagons;

namespace Gameplay
{
	public class Breakable : Tool, IUpdateListener
	{
		private Sender filledSignal;

		private ModelAsset emptyModel;

		private ModelAsset filledModel;

		private Statistics.Tile fillSound;

		private SoundCue? fillCue;

		private Contracts.ParticleEmitter splash;

		private bool filled;

		private FadeTransition emptyIconLabel;

		private FadeTransition emptyWarningLabel;

		private FadeTransition filledIconLabel;

		private FadeTransition filledWarningLabel;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(filledSignal, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		private EnergyShield GetShield()
		{
			return this.FindChild<EnergyShield>();
		}

		public float GetShieldStrength()
		{
			if (GetShield() == null)
			{
				return 0f;
			}
			return GetShield().Mass();
		}

		public void SetShieldStrength(float value)
		{
			if (GetShield() != null)
			{
				GetShield().SetStrength(value);
			}
		}

		public bool IsFilled()
		{
			return filled;
		}

		public void ApplyState(bool value)
		{
			// Only a real change does the swap. It changes the model and copies the old model's
			// state with Match, and resets or stops the countdown behind the bar. It repoints
			// iconLabel and warningLabel so the base warning logic uses the new pair, and it hides
			// and detaches the old pair. A call with the current value only reassigns filled.
			if (filled != value)
			{
				if (value)
				{
					renderState = filledModel;
					renderState.Match(emptyModel);
					movement.Reset(true);
					iconLabel = filledIconLabel;
					warningLabel = filledWarningLabel;
					emptyIconLabel.Hide();
					RemoveBehavior(emptyIconLabel);
					emptyWarningLabel.Hide();
					RemoveBehavior(emptyWarningLabel);
				}
				else
				{
					renderState = emptyModel;
					renderState.Match(filledModel);
					movement.Stop();
					iconLabel = emptyIconLabel;
					warningLabel = emptyWarningLabel;
					filledIconLabel.Hide();
					RemoveBehavior(filledIconLabel);
					filledWarningLabel.Hide();
					RemoveBehavior(filledWarningLabel);
				}
				StopFillSound();
				filledSignal.Remove(this);
			}
			filled = value;
		}

		public override void Initialize()
		{
			base.Initialize();
			filledSignal = LqFactory.Create<bool>(Priority.Medium, (Context entity) => (entity as Breakable).IsFilled(), delegate(Context entity, bool value)
			{
				(entity as Breakable).ApplyState(value);
			});
		}

		private Vector3 barOffset = new Vector3(0f, 0f, 0.65f);

		private int barAlpha = 255;

		public Breakable()
			: base("Bucket", 2f)
		{
			movement = new Countdown(1f, Priority.Low, null, false);
			emptyModel = GetPrimaryService().LoadModel("Bucket");
			filledModel = GetPrimaryService().LoadModel("BucketWater");
			renderState = emptyModel;
			// filled is still false here, so this call changes nothing and never touches the label
			// fields, which are assigned further down.
			ApplyState(false);
			InvalidateMatrix();
			fillSound = GetPrimaryService().LoadEntries("sfx_bucket_fill");
			restAnimation = AnimationData.Type.Idle;
			splash = new Contracts.ParticleEmitter(null, 0.2f);
			splash.SetMode(Contracts.ParticleEmitter.EmitterMode.Splash);
			// The base class's labels, built from "Bucket", become the empty set; the filled set
			// is built below from "BucketWater".
			emptyIconLabel = iconLabel;
			emptyWarningLabel = warningLabel;
			filledIconLabel = LabelFactory.CreateEmojiLabel("BucketWater");
			filledIconLabel.BaseOffset = new Vector3(0f, 0f, 0.6f);
			filledIconLabel.Hide();
			List<SpriteAnimation> animations = new List<SpriteAnimation>
			{
				GetPrimaryService().FindNode("WarningAni"),
				GetPrimaryService().FindNode("BucketWater")
			};
			filledWarningLabel = LabelFactory.CreateMessageLines(animations);
			filledWarningLabel.BaseOffset = new Vector3(0f, 0f, 0.6f);
			filledWarningLabel.Hide();
		}

		protected override void AttachChildren(bool value)
		{
			base.AttachChildren(value);
			if (value)
			{
				// Creates a shield child only when children are attached.
				EnergyShield shield = new EnergyShield("EnergyShield_5");
				shield.SetLayer(GetLayer());
				shield.Parent = this;
				AddChild((Context)shield);
			}
		}

		public override bool CanInteractWith(Worker worker, SceneObject item)
		{
			// Filling is allowed only with a parent link, an empty bucket and a natural layer;
			// OnActionStarted then sets the filled state at once.
			return HasParentLink && !IsFilled() && BiomeExtensions.IsNatural(GetLayer());
		}

		protected override void OnActionStarted(UpdateContext context, Worker worker, SceneObject item)
		{
			ApplyState(true);
		}

		public override void ResetMotion()
		{
			base.ResetMotion();
			if (fillCue.HasValue)
			{
				fillCue?.Stop(VolumeLevel.FadeOut);
				fillCue?.Release();
				fillCue = null;
			}
		}

		protected override void ApplyTerrain()
		{
			if (GetShield() != null)
			{
				GetShield().SetLayer(GetLayer());
			}
			if (!BiomeExtensions.IsNatural(GetLayer()))
			{
				// On a non-natural layer both states share one model, and filled is left
				// unchanged, so only the look changes.
				emptyModel = GetPrimaryService().LoadModel("EnergyShieldGenerator_1");
				filledModel = GetPrimaryService().LoadModel("EnergyShieldGenerator_1");
				renderState = emptyModel;
			}
			else
			{
				emptyModel = GetPrimaryService().LoadModel("Bucket");
				filledModel = GetPrimaryService().LoadModel("BucketWater");
				// Toggling twice keeps the flag but reapplies it with the reloaded models. An
				// empty bucket goes to filled and back, ending on the new Bucket model with the
				// empty labels, and the fill sound is stopped.
				ApplyState(!IsFilled());
				ApplyState(!IsFilled());
			}
		}

		protected override void OnActionUpdated(UpdateContext context, Worker worker, SceneObject item)
		{
			// Once fillCue has a value, later updates do not start a second cue; the cue plays at
			// the worker's position.
			if (!fillCue.HasValue && !IsFilled())
			{
				fillCue = GetTertiaryService().PlaySound(fillSound, new Vector3?(worker.WorldPosition), GetKind(), null);
			}
		}

		public void PlayUseSound()
		{
			GetTertiaryService().PlaySoundByName("sfx_bucket_use", new Vector3?(WorldPosition), GetKind(), null);
		}

		protected override void OnParentAssigned(IMovable parent)
		{
			base.OnParentAssigned(parent);
			barOffset = new Vector3(0f, 0f, 0.65f);
			barAlpha = 255;
			GetTertiaryService().PlaySoundByName("sfx_bucket_pickup", new Vector3?(WorldPosition), GetKind(), null);
		}

		private void StopFillSound()
		{
			fillCue?.Stop(VolumeLevel.FadeOut);
			fillCue?.Release();
			fillCue = null;
		}

		protected override void OnParentRemoved(IMovable parent)
		{
			if (Removed)
			{
				return;
			}
			GetTertiaryService().PlaySoundByName("sfx_bucket_place", new Vector3?(WorldPosition), GetKind(), null);
			renderState.Play(restAnimation);
			// When dropped, the bar moves aside and lower with alpha 200; OnParentAssigned
			// restores the offset (0, 0, 0.65) and alpha 255.
			barOffset = new Vector3(-0.45f, 0f, 0.35f);
			barAlpha = 200;
			if (IsMaster && parent != null)
			{
				// When IsMaster holds, dropping may make a train entity from the parent, and the bucket
				// then takes that train's layer.
				Train train = this.GetComponent<Effects.LevelBase>()?.CreateEntity(parent.WorldPosition, this);
				if (train != null)
				{
					SetLayer(train.GetTrainClass());
				}
			}
			StopFillSound();
		}

		protected override void OnParentChanged(IMovable parent)
		{
			base.OnParentChanged(parent);
			// The place sound plays only when the passed parent is a BuffWagon while Parent is a
			// Worker.
			if (parent is BuffWagon && Parent is Worker)
			{
				GetTertiaryService().PlaySoundByName("sfx_bucket_place", new Vector3?(WorldPosition), GetKind(), null);
			}
		}

		public override void ProcessAction(UpdateContext context, Worker worker, SceneObject item = null)
		{
			base.ProcessAction(context, worker, item);
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
			splash.Update(frame, true);
			// The emitter is updated every frame, but only a filled bucket held by a Worker keeps
			// it running. It is restarted if inactive and placed 0.9 above the carry point;
			// otherwise it is stopped.
			if (Parent is Worker && IsFilled())
			{
				if (!splash.IsActive)
				{
					splash.Restart();
				}
				splash.Position = ((Worker)Parent).GetCarryPoint() + new Vector3(0f, 0f, 0.9f);
				return;
			}
			splash.Stop();
		}

		public override void Update(FrameContext frame)
		{
			base.Update(frame);
			// After the base update, draws the bar from the movement countdown at WorldPosition
			// plus barOffset, then the splash.
			frame.Input2.Batcher.DrawModel(movement, WorldPosition + barOffset, StatusBar.BarStyle.DrainRight, barAlpha);
			splash.Draw(frame.Input2);
		}
	}
}
