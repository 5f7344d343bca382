/*
 * Runs a two-wheel slot machine wagon. A lever pull accepted in TryRelease starts a lever timer,
 * and the per-update Attach picks a weighted pair of symbols once the lever passes LeverThreshold,
 * then spins both wheels for computed durations. When both spin timers expire, the wheels snap to
 * the chosen symbols and a matching pair drops a prize through DropPrize, which fills a
 * FallingItem and launches it toward a route tile. UpdateVisuals turns the shared timers and
 * offsets into wheel frames.
 */
using System;
using System.Collections.Generic;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Discord;
using Layout;
using Profiles;
using Effects;
using Components;
using Entities;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Wagons;
using Game.Terrain;
using Support;
using Contracts;
using Interop2;
using Presentation;

namespace Wagons
{
  public class SlotMachineWagon : WagonBase
  {
    /// <summary>
    /// Fraction of the lever timer that must pass before the wheels start spinning.
    /// </summary>
    private const float LeverThreshold = 0.7f;
    private float[] outcomeWeights;
    /// <summary>
    /// Scales every spin duration; at 1, one unit of Countdown duration turns a wheel through all
    /// 12 frames once. It is static, so it applies to every instance.
    /// </summary>
    private static float turnsPerSpin = 1f;
    private Loader rng = new Loader();
    private Sender leverSignal;
    private Sender topSpinSignal;
    /// <summary>
    /// Resting frame of the top wheel, 0 to 11; at rest it is 3 times the symbol index.
    /// </summary>
    private TrackedValue<int> topOffset;
    private ModelAsset topWheel;
    /// <summary>
    /// Maps a (top, bottom) symbol pair, stored as a GridPoint2, to its pick weight.
    /// </summary>
    private WeightedTable<GridPoint2> outcomeTable = new WeightedTable<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
    // Store the last sequence.
    private Pair<AccessMode, AccessMode> lastOutcome = PairFactory.Create<AccessMode, AccessMode>(AccessMode.Off, AccessMode.Off);
    /// <summary>
    /// Runs from a pull until Attach stops it on expiry; its progress drives the lever animation
    /// and the moment the spin starts.
    /// </summary>
    private Countdown leverTimer = new Countdown(1f, Priority.High);
    private Countdown topSpin = new Countdown(1f, Priority.High);
    private Countdown bottomSpin = new Countdown(1f, Priority.High);
    private ModelAsset bottomWheel;
    private Sender bottomSpinSignal;
    private TrackedValue<int> bottomOffset;
    public FadeTransition DashObject;

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(leverSignal, topSpinSignal, bottomSpinSignal, topOffset, bottomOffset, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
    }

    public override ItemKind GetKind()
    {
      return ItemKind.SlotMachine;
    }

    public override void Initialize()
    {
      base.Initialize();
      leverSignal = leverTimer.Sampler;
      topSpinSignal = topSpin.Sampler;
      bottomSpinSignal = bottomSpin.Sampler;
      topOffset = LqFactory.Create<int>(Priority.High, 0);
      bottomOffset = LqFactory.Create<int>(Priority.High, 0);
      if (IsMaster)
      {
        // A wheel has 12 frames and 4 symbols, so each symbol is 3 frames apart. Only the side
        // where IsMaster holds picks the random starting symbol, and the value then syncs to the
        // others.
        topOffset.Set(rng.NextIntInRange(0, 4) * 3, this);
        bottomOffset.Set(rng.NextIntInRange(0, 4) * 3, this);
      }
    }

    public SlotMachineWagon() : base("SlotMachineWagon_1", 1.6f, 0.75f, Switch.On)
    {
      // One weight per symbol pair, in the order the nested loop below visits them: top symbol
      // outer, bottom symbol inner. The first entry weights the first enum value paired with
      // itself.
      outcomeWeights = new float[16]
      {
        2.75f,
        0.5f,
        0.5f,
        0.5f,
        0.5f,
        GetLength(),
        1.25f,
        1.25f,
        0.5f,
        1.25f,
        1f,
        1f,
        0.5f,
        1.25f,
        1f,
        2f
      };
      labelAnchor = new Vector3(-0.0625f, 0.0f, 1.2f);
      topWheel = GetPrimaryService().LoadModel("SlotMachineWagonWheel_1");
      topWheel.Play(AnimationData.Type.Spin);
      topWheel.SetLooping(false);

      // num walks outcomeWeights in step with the nested loop, so each enum pair reads the next
      // weight.
      int num = 0;
      foreach (AccessMode mode1 in Enum.GetValues(typeof (AccessMode)))
      {
        foreach (AccessMode mode2 in Enum.GetValues(typeof (AccessMode)))
        {
          outcomeTable.Add(new GridPoint2((int) mode1, (int) mode2), outcomeWeights[num]);
          ++num;
        }
      }
      bottomWheel = GetPrimaryService().LoadModel("SlotMachineWagonWheel_1");
      bottomWheel.Play(AnimationData.Type.Spin);
      bottomWheel.SetLooping(false);
    }

    protected override void AttachSprite()
    {
      base.AttachSprite();
      DashObject = LabelFactory.CreateEmojiLabel("Dash");
      DashObject.BaseOffset = new Vector3(0.0f, 0.0f, 1.6f);
      Attach(DashObject);
    }

    public override void Attach(UpdateContext q)
    {
      // With replays enabled the machine does no update at all, not even the base update or timer
      // state.
      if (GameContext.EnableReplays) return;

      base.Attach(q);
      // An expired lever timer is stopped so IsRunning turns false and TryRelease can accept a new
      // pull.
      if (leverTimer.IsExpired)
      {
        leverTimer.Stop();
      }
      // The spin ends when both wheels are done. Offsets are set to 3 × symbol so the wheels rest
      // exactly on the chosen outcome, and only equal symbols pay out.
      if (topSpin.IsExpired && bottomSpin.IsExpired)
      {
        topSpin.Stop();
        topOffset.Set(3 * (int) lastOutcome.First, this);
        bottomSpin.Stop();
        bottomOffset.Set(3 * (int) lastOutcome.Second, this);
        if (lastOutcome.First == lastOutcome.Second)
          this.DropPrize(q.Input, lastOutcome.First);
      }
      // Starts the spin while the lever is past LeverThreshold; once the spins run, their
      // IsRunning keeps this branch from running again.
      if (leverTimer.GetElapsedFraction() > LeverThreshold && leverTimer.IsRunning && (!topSpin.IsRunning && !bottomSpin.IsRunning))
      {
        lastOutcome = PickOutcome();
        // Sets the starting point for the top wheel.
        float val1 = WheelStart(lastOutcome.First, (int) topOffset);
        // Sets the starting point for the bottom wheel.
        float val2 = WheelStart(lastOutcome.Second, (int) bottomOffset);

        // Adds whole turns to the bottom duration until it is strictly longer than the top one, so
        // the bottom wheel stops last without changing where it lands. Example: val1 = 3.25 and
        // val2 = 2.5 give val2 = 3.5.
        while (val1 - val2 >= 0)
          val2 += 1f / turnsPerSpin;
        topSpin.Duration = val1;
        // Stop then Start restarts each timer from zero with its new Duration.
        topSpin.Stop();
        topSpin.Start();
        bottomSpin.Duration = val2;
        bottomSpin.Stop();
        bottomSpin.Start();
      }
      leverTimer.ApplyState(q);
      bottomSpin.ApplyState(q);
      topSpin.ApplyState(q);
    }

    /// <summary>
    /// Returns whether a lever pull is possible now. With q true it only checks, playing no sound
    /// and starting no timer. The first real pull also closes and drops the Dash label.
    /// </summary>
    public override bool TryRelease(bool q, bool r, Worker s)
    {
      if (!q && !topSpin.IsRunning && (!bottomSpin.IsRunning && !this.IsBlocked()))
      {
        GetTertiaryService().PlaySoundByName("sfx_shop_item_place", new Vector3?(WorldPosition), Kind.Option0, null);
        if (DashObject != null)
        {
          DashObject.RequestClose();
          DashObject = null;
        }
      }
      // A new pull is accepted only when the lever and both wheels are idle. Only the side where
      // IsMaster holds actually starts the timer.
      if (!leverTimer.IsRunning && !topSpin.IsRunning && (!bottomSpin.IsRunning && !this.IsBlocked()))
      {
        if (!q && IsMaster)
        {
          leverTimer.Stop();
          leverTimer.Start();
        }
        return true;
      }
      return false;
    }

    protected override void ReleaseCargo()
    {
      base.ReleaseCargo();
      if (DashObject != null)
      {
        DashObject.Destroy(false);
        DashObject = null;
      }
    }

    public override void Draw(Matrix q, Matrix r, FrameContext s, Permissions u)
    {
      base.Draw(q, r, s, u);
      float num = 0.95f;
      // Wheel height rises with level: 0.95 by default, 1.05 at level 1 and 1.1 at level 2.
      if (this.GetLevel() == 1) num = 1.05f;
      if (this.GetLevel() == 2) num = 1.1f;
      // The two wheels sit side by side, offset in x, and are placed relative to the wagon
      // transform r.
      s.Input2.QueueObject(topWheel.GetMesh(), Matrix.CreateTranslation(new Vector3(-0.3125f, 0.0f, num)) * r, u);
      s.Input2.QueueObject(bottomWheel.GetMesh(), Matrix.CreateTranslation(new Vector3(0.1875f, 0.0f, num )) * r, u);
    }

    public override void UpdateVisuals(FrameContext q)
    {
      base.UpdateVisuals(q);
      // During a pull the lever animation is synced to the lever timer; otherwise the wagon idles.
      if (leverTimer.IsRunning && !leverTimer.IsExpired)
      {
        renderState.Play(AnimationData.Type.ActivateLever);
        renderState.SyncTo(leverTimer, true);
      }
      else
        renderState.Play(AnimationData.Type.Idle);
      // A spinning wheel shows a frame derived from its timer, and a stopped one shows its resting
      // offset.
      if (topSpin.IsRunning)
        this.SetWheelFrame(topWheel, topSpin, (int) topOffset);
      else
        topWheel.SetFrame((int) topOffset);
      if (bottomSpin.IsRunning)
        this.SetWheelFrame(bottomWheel, bottomSpin, (int) bottomOffset);
      else
        bottomWheel.SetFrame((int) bottomOffset);
    }

    private Pair<AccessMode, AccessMode> PickOutcome()
    {
      // Picks a cell with probability proportional to its weight and turns X and Y back into the
      // top and bottom symbols.
      GridPoint2 tile = outcomeTable.PickFrom(rng);
      return PairFactory.Create<AccessMode, AccessMode>((AccessMode) tile.X, (AccessMode) tile.Y);
    }

    // Place the wheel starting point to match the sequence.
    private float WheelStart(AccessMode q, int r)
    {
      // Duration is a random count of whole turns, plus the turns to the target symbol, minus the
      // wheel's current position. Example with turnsPerSpin 1, target symbol 2, offset 3 and
      // random 3: 3 + 0.5 − 0.25 = 3.25, and SetWheelFrame ends at (3 + 39) % 12 = 6, which is 3 ×
      // 2.
      float val = (rng.NextIntInRange(2, 6) / turnsPerSpin + (int) q / (4f * turnsPerSpin) - (float) r / (12f * turnsPerSpin));
      // A negative result gains one whole turn, which keeps the landing frame the same.
      if ((double) val < 0.0) val += 1f / (float) turnsPerSpin;
      return val;
    }

    /// <summary>
    /// Converts elapsed spin time into a frame: turns done × 12 frames, rounded, added to the
    /// starting offset s and wrapped to 0–11.
    /// </summary>
    private void SetWheelFrame(ModelAsset q, Countdown r, int s = 0)
    {
      float val = r.GetFraction(true);
      val *= r.Duration / turnsPerSpin;
      int int32 = (int) Math.Round((double) (12 * val));
      int val2 = (s + int32)%12;
      q.SetFrame(val2);
    }

    private void FillPrize(AccessMode q, SlotMachineWagon.FallingItem r)
    {
      // The prize depends on the matched symbol, and counts scale with GetBoostedLevel. For
      // example, boosted level 1 gives 4 blocks or 2 track pieces.
      switch (q)
      {
        case AccessMode.ReadWrite:
          if (rng.NextBool())
          {
            for (int index = 0; index < (this.GetBoostedLevel() + 1)*2; ++index)
              new MaterialBlock(MaterialBlock.MaterialKind.Wood, MaterialBlock.WoodType.Dark).Parent = r;
            break;
          }
          for (int index = 0; index < (this.GetBoostedLevel() + 1)*2; ++index)
            new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark).Parent = r;
          break;
        // Off attaches lit dynamite to the wagon itself, not to r, so r stays empty and DropPrize
        // launches nothing.
        case AccessMode.Off:
          Dynamite dynamite = new Dynamite(this.GetBoostedLevel());
          this.AddChild(dynamite);
          dynamite.Parent = this;
          dynamite.Trigger();
          break;
        case AccessMode.Read:
          new Dynamite(this.GetBoostedLevel()).Parent = r;
          break;
        case AccessMode.Write:
          for (int index = 0; index < this.GetBoostedLevel() + 1; ++index)
            new TrackPiece().Parent = r;
          break;
      }
    }

    private void DropPrize(TrackMap q, AccessMode r)
    {
      FallingItem item = new FallingItem();
      this.FillPrize(r, item);
      // An item left empty, as with the Off symbol, returns before it is added anywhere.
      if (item.Children.Count == 0)
        return;
      this.AddChild(item);
      // Each prize inside the item is also added as a child of the wagon through AdoptChild.
      item.Children.ForEach(new Action<IMovable>(this.AdoptChild));
      item.Position2 = this.WorldPosition;

      GridPoint2 tile;
      // Without a route tile the item keeps zero velocity and only falls under its gravity.
      if (!q.TryFindRoute(this.WorldPosition, item.FindChild<SceneObject>(), out tile, 10))
        return;
      Vector3 vector3_1 = TrackMap.TileToWorld(tile) - this.WorldPosition;
      Vector2 vector2_1 = new Vector2(vector3_1.X, vector3_1.Y);
      float length = vector2_1.Length();
      // The launch is timed for a flight of num1 = 0.5 s. Horizontal speed is distance / 0.5, and
      // a vertical speed of 6 × 0.5 = 3 with FallingItem gravity −12 gives height 3t − 6t², which
      // returns to 0 at t = 0.5. Example: a tile 2 units away gives a horizontal speed of 4.
      float num1 = 0.5f;
      float num2 = length / num1;
      float num3 = 6f * num1;
      Vector2 vector2_2 = vector2_1 / length * num2;
      Vector3 vector3_2 = new Vector3(vector2_2.X, vector2_2.Y, num3);
      item.Velocity3 = vector3_2;
    }

    // Different sized slot machines. By Level.
    protected override void RefreshLevelVisuals()
    {
      // The model index is level + 1, clamped to 1..3. The wheel models are reloaded too, so their
      // Spin animation and non-looping setting are applied again, and the label anchor rises with
      // size.
      base.RefreshLevelVisuals();
      int num = this.GetLevel() + 1;
      if (num >= 3) num = 3;
      if (num <= 1) num = 1;
      this.renderState = this.GetPrimaryService().LoadModel("SlotMachineWagon_" + num);
      this.topWheel = this.GetPrimaryService().LoadModel("SlotMachineWagonWheel_" + num);
      this.topWheel.Play(AnimationData.Type.Spin);
      this.topWheel.SetLooping(false);
      this.bottomWheel = this.GetPrimaryService().LoadModel("SlotMachineWagonWheel_" + num);
      this.bottomWheel.Play(AnimationData.Type.Spin);
      this.bottomWheel.SetLooping(false);
      if (num == 1) this.labelAnchor = new Vector3(-0.0625f, 0.0f, 1.2f);
      if (num == 2) this.labelAnchor = new Vector3(-0.0625f, 0.0f, 1.3f);
      if (num == 3) this.labelAnchor = new Vector3(-0.0625f, 0.0f, 1.35f);
    }

    private void AdoptChild(IMovable q)
    {
      this.AddChild(q as Context);
    }

    /// <summary>
    /// Prize carrier launched by DropPrize; each Apply moves it ballistically under Gravity.
    /// </summary>
    public class FallingItem : SceneNode, IMovement, Scripting.IUpdatable, IAffected
    {
      public Vector3 Gravity = new Vector3(0.0f, 0.0f, -12f);
      public Vector3 Velocity3 = Vector3.Zero;
      protected Sender positionSync;
      protected Sender rotationSync;
      public float Restitution = 0.9f;

      public override void Serialize(ref LqBuffer q)
      {
        q.PushAll(this.positionSync, this.rotationSync, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
      }

      public override void Initialize()
      {
        // positionSync carries Velocity3. rotationSync carries position.Z, rebuilds the matrix
        // when a value is received, and uses HasParent as its condition.
        positionSync = NetSerializers.CreateSender(Priority.Medium, (ValueFactory<Vector3>) ((q) => ((FallingItem) q).Velocity3), (ItemHandler<Vector3>) ((q, r) => ((FallingItem) q).Velocity3 = r), (Func<bool>) (() => false));
        rotationSync = NetSerializers.CreateSender(Priority.Medium, (ValueFactory<float>) ((q) => ((FallingItem) q).position.Z), (ItemHandler<float>) ((q, r) =>
        {
          ((FallingItem) q).position.Z = r;
          ((FallingItem) q).InvalidateMatrix();
        }), new Func<bool>(HasParent));
        base.Initialize();
      }

      public FallingItem() : base(true, Priority.Medium, Switch.On)
      {
      }

      public void Apply(UpdateContext q)
      {
        // Velocity is updated before position, so each step moves with the new velocity.
        this.Velocity3 += this.Gravity * (float) q.Time.ElapsedGameTime.TotalSeconds;
        this.Position2 += this.Velocity3 * (float) q.Time.ElapsedGameTime.TotalSeconds;
        this.rotationSync.Remove(this);

        // Below −20 the item returns early and stops refreshing its matrix.
        if (this.WorldPosition.Z < -20.0) return;

        if (this.WorldPosition.Z < 0.0 && this.GetCarriedObject() != null)
        {
          while (q.Input.CanPlaceOnPart(this.GetCarriedObject(), this.WorldPosition, false, false, (Worker) null)) ;
          this.Destroy(false);
        }
        this.InvalidateMatrix();
      }

      public bool IsBelowGround()
      {
        return (double) this.WorldPosition.Z < 0.0;
      }

      public Scripting.Layer Layer()
      {
        return Scripting.Layer.Front;
      }

      public bool IsCollidable()
      {
        return true;
      }

      private SceneObject GetCarriedObject()
      {
        return this.FindChild<SceneObject>();
      }

      private bool HasParent()
      {
        return Parent != null;
      }
    }

  }
}
