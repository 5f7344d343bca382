/*
 * Runs a wagon that carries a single Dynamite child, timed by a ten-second Countdown fuse. Attach,
 * called on each update, applies the incoming fuse state and then runs or pauses the fuse
 * depending on whether the wagon is blocked or inside the zoom area. When no dynamite is left, the
 * master instance starts a new one and restarts the fuse. The dynamite can be selected only once
 * the fuse has expired, and dropping or releasing cargo triggers it. UpdateVisuals and Update use
 * the remaining fuse time to choose the animation, sound and countdown text.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;

namespace Wagons2 {
public class DynamiteWagon : WagonBase, IUpdateListener, IStatisticsRecorder {
	/// <summary>
	/// Set in Record through an "as" cast, so a piece that is not Dynamite leaves it null.
	/// </summary>
	private Dynamite craft;
	/// <summary>
	/// Taken from Fuse.Sampler in Initialize and serialized first; Attach calls Remove on it.
	/// </summary>
	private Sender fuseSender;
	/// <summary>
	/// Starting point for stacking cargo in ArrangeCargo; from the level 2 model up it moves to X
	/// -0.3375, Z 1.2.
	/// </summary>
	private Microsoft.Xna.Framework.Vector3 dynamiteDropItemOffset = new Microsoft.Xna.Framework.Vector3(0.3375f, 0f, 1.125f);

	/// <summary>
	/// Offset from WorldPosition where the countdown digits are drawn.
	/// </summary>
	private readonly Microsoft.Xna.Framework.Vector3 progressOffset = new Microsoft.Xna.Framework.Vector3(0.16f, 0.15f, 0.31f);

	/// <summary>
	/// Remaining-time threshold: below 2.5 s the craft animation and sound play, and above it the
	/// digits are drawn.
	/// </summary>
	private const float MinIdleTimeForSoundFeedback = 2.5f;

	/// <summary>
	/// Full fuse length, used by Restart and also shown in GetStats.
	/// </summary>
	private const float DynamiteWagonFastTime = 10f;

    public Countdown Fuse;

    /// <summary>
    /// Records whether the previous Attach was inside the zoom area, so the Remove call on entry
    /// happens only once.
    /// </summary>
    private bool wasOnRails;

    public DynamiteWagon() : base("DynamiteWagonFast_1", 1.6f, 0.75f, Switch.On) {
		MaxLevel = 20;
		labelAnchor = new Microsoft.Xna.Framework.Vector3(0f, 0f, 1.125f);
		Fuse = new Countdown(DynamiteWagonFastTime, Priority.High, null, false);
	}

	public override void Serialize(ref LqBuffer buffer) {
		buffer.PushAll(fuseSender, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
	}

	public override ItemKind GetKind() {
		return ItemKind.DynamiteWagonFast;
	}

	public bool CanRecord(SceneObject piece) {
		return craft != null;
	}

	public void Record(SceneObject piece) {
		craft = piece as Dynamite;
	}

	/// <summary>
	/// Searches the children on each call instead of reading craft.
	/// </summary>
	private Dynamite GetDynamite() {
		return this.FindChild<Dynamite>();
	}

	public override bool CanTake(SceneObject A_1) {
		return false;
	}

	public override bool CanAcceptKind(MaterialBlock.MaterialKind A_1) {
		return false;
	}

	public override float GetFillRatio(MaterialBlock.MaterialKind E) {
		return 1f;
	}


	public override bool TryLink(SceneObject E, bool dontAttach) {
		if (base.TryLink(E, dontAttach)) {
			return true;
		}
		if (CanTake(E) && !IsBlocked()) {
			if (!dontAttach) {
				E.SetVelocity(Microsoft.Xna.Framework.Vector3.Zero);
				E.Parent = this;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds a level-0 dynamite and resets the fuse.
	/// </summary>
	public override void ResetState() {
		Dynamite dynamite = new Dynamite(0);
		dynamite.Parent = this;
		AddChild(dynamite);
		Fuse.Reset(true);
	}

    private float getDynamiteFastDuration() {
		return DynamiteWagonFastTime;
	}

	protected override void RefreshLevelVisuals() {
		base.RefreshLevelVisuals();
		// Level plus one is clamped to 1..3 to pick the model. Example: level 0 gives
		// "DynamiteWagonFast_1", and level 5 gives 6, which is clamped to "_3".
		int num = GetLevel() + 1;
		if (num >= 3) {
			num = 3;
		}
		if (num <= 1) {
			num = 1;
		}
		renderState = GetPrimaryService().LoadModel("DynamiteWagonFast_" + num);
		if (num >= 2) {
			labelAnchor = new Microsoft.Xna.Framework.Vector3(0f, 0f, 1.2f);
			dynamiteDropItemOffset = new Microsoft.Xna.Framework.Vector3(-0.3375f, 0f, 1.2f);
		}
	}

	protected override void OnUpgraded() {
		base.OnUpgraded();
		// Only the master changes the fuse count, and only when it differs from the boosted level.
		if (IsMaster && GetDynamite() != null && GetDynamite().GetFuseCount() != GetBoostedLevel()) {
			GetDynamite().SetFuseCount(GetBoostedLevel());
		}
	}

	public override string FormatDescription(string labelFormat) {
		return string.Format(labelFormat, 2);
	}

	/// <summary>
	/// Three rows: the fuse time, a base of "3" with "+level", and an icon name.
	/// </summary>
	public override List<Pair<string, string>> GetStats() {
		return new List<Pair<string, string>>
		{
			PairFactory.Create<string, string>(Strings.FormatSeconds(DynamiteWagonFastTime), (string)null),
			PairFactory.Create<string, string>("3", "+" + GetLevel()),
			PairFactory.Create<string, string>("Emoji/Iron", (string)null)
		};
	}


	public override void Initialize() {
		base.Initialize();
		// Must follow base.Initialize; Attach and Serialize both use fuseSender.
		fuseSender = Fuse.Sampler;
	}

	public override void Reset() {
		base.Reset();
	}

    protected override void DropCargo() {
		// Cargo triggers the dynamite here only after the fuse has expired.
		if (Fuse.IsExpired && GetDynamite() != null) {
			GetDynamite().Trigger();
		}
		base.DropCargo();
	}

	protected override void OnDetach() {
		base.OnDetach();
	}

	protected override void ReleaseCargo() {
		base.ReleaseCargo();
		if (GetDynamite() != null) {
			GetDynamite().Trigger();
		}
		base.ReleaseCargo();
	}

	public bool IsFuseLit() {
		return Fuse.IsExpired;
	}

	/// <summary>
	/// Returns null while the fuse runs; once it expires, returns the dynamite, which may itself be
	/// null.
	/// </summary>
	public override SceneObject FindSelectable() {
		if (!Fuse.IsExpired) {
			return null;
		}
		return GetDynamite();
	}

    public override SceneObject FindSelectableRoot() {
        if (!Fuse.IsExpired) {
			return null;
		}
		return GetDynamite();
	}

    /// <summary>
    /// Master only: restarts the fuse at the full 10 s and places a new dynamite at the boosted
    /// level at the wagon's origin.
    /// </summary>
    private void attackDynamite() {
		if (!IsMaster) {
			return;
		}
		Fuse.Restart(getDynamiteFastDuration());
		Dynamite dynamite = new Dynamite(GetBoostedLevel());
		dynamite.Parent = this;
		dynamite.Position2 = Microsoft.Xna.Framework.Vector3.Zero;
		AddChild(dynamite);
	}

	public override void Attach(UpdateContext updateArgs) {
		// The fuse state is applied from the update context before any check below reads it.
		Fuse.ApplyState(updateArgs);

        if (!IsBlocked() && !IsInZoomArea) {
			if (GetDynamite() != null) {
				Fuse.Resume();
			}
			// True only during the first two seconds after a restart. Example: remaining 9.5 > 8
			// calls Remove on every update, and 7.9 stops it.
			if (Fuse.Remaining > getDynamiteFastDuration() - 2f) {
				fuseSender.Remove(this);
			}
			if (!Fuse.IsExpired) {
				_ = Fuse.Remaining;
			}
			// Because attackDynamite restarts the fuse, a missing dynamite also resets the timer.
			if (GetDynamite() == null && !IsInactive()) {
				attackDynamite();
			}
		} else {
			// Blocked wagons and wagons inside the zoom area hold the fuse paused.
			Fuse.Pause();
        }
        if (IsInZoomArea)
        {
            if (!wasOnRails)
            {
                fuseSender.Remove(this);
                wasOnRails = true;
            }
        }
        else
        {
            wasOnRails = false;
        }
		// The base update runs after the fuse logic.
		base.Attach(updateArgs);
	}

	public override void UpdateVisuals(FrameContext state) {
		base.UpdateVisuals(state);
		if (IsInZoomArea) {
			renderState.Play(AnimationData.Type.Idle);
			return;
		}
		if (Fuse.IsRunning && !Fuse.IsExpired) {
			float num = Fuse.GetElapsedFraction();
			// The frame runs from 0 at 2.5 s to the last frame at 0 s. Example: remaining 1.0
			// gives num 0.4, so with 11 frames it picks frame round(0.6*10) = 6. The sound is
			// requested on each visual update inside this window.
			if (Fuse.Remaining < MinIdleTimeForSoundFeedback) {
				renderState.Play(AnimationData.Type.CraftDynamite);
				renderState.SetLooping(false);
				num = Fuse.Remaining / MinIdleTimeForSoundFeedback;
				renderState.SetFrame((int)Math.Round((1f - num) * (float)(AnimationData.FrameCounts[AnimationData.Type.CraftDynamite] - 1)));
				GetTertiaryService().PlaySoundByName("sfx_wagon_dynamite", WorldPosition, GetLayer(), null);
			} else {
				renderState.Play(AnimationData.Type.Idle);
			}
		} else if (Fuse.IsExpired && GetDynamite() != null) {
			renderState.Play(AnimationData.Type.IdleCraft);
		} else {
			renderState.Play(AnimationData.Type.Idle);
		}
		// Outside the zoom area, the dynamite child plays IdleCraft whatever the fuse state.
		if (GetDynamite() != null) {
			GetDynamite().RenderState.Play(AnimationData.Type.IdleCraft);
		}
	}

	public void Update(FrameContext state) {
		// Shows the whole seconds plus one as three digits. Example: 7.4 remaining draws "008".
		// Nothing is drawn at or below 2.5 s.
		if (!IsInactive() && Fuse.IsRunning && !Fuse.IsExpired && Fuse.Remaining > MinIdleTimeForSoundFeedback) {
			state.Input2.Batcher.DrawString3D(string.Format("{0:000}", (int)(Fuse.Remaining + 1f)), WorldPosition + progressOffset, GetPrimaryService().Font(), 0.0026f, Microsoft.Xna.Framework.Color.White, Axis.Option1);
		}
	}

	public override void ArrangeCargo() {
		base.ArrangeCargo();
		Microsoft.Xna.Framework.Vector3 beginPosition = dynamiteDropItemOffset;
		// Each MaterialBlock is placed above the previous one by its model height. Example:
		// heights of 0.2 from Z 1.125 give 1.125, 1.325 and 1.525.
		foreach (MaterialBlock wagon in this.GetChildren<MaterialBlock>()) {
			wagon.RenderState.Play(AnimationData.Type.Idle);
			wagon.Position2 = beginPosition;
			beginPosition += new Microsoft.Xna.Framework.Vector3(0f, 0f, wagon.RenderState.GetHeight());
		}
		// Called after all blocks have been placed.
		this.Frozen();
	}
}
}
