/*
 * Marks the lobby floor area where players stand to start a game, using firstHint and, in versus
 * modes, secondHint below it. On each update Apply decides whether the players are ready. In
 * versus, each stand needs one or two units and every unit must be on a stand. Otherwise every
 * unit must be inside the first hint. While the players are ready, holdCountdown runs, and when it
 * expires BeginGame asks the lobby to start. PreDraw shows the countdown's progress on both hints
 * and plays or stops the confirm sound. Position changes and OnTransformChanged both place the
 * hints through UpdateSlotsAt.
 */
using Microsoft.Xna.Framework;
using System;

namespace Screens
{
  public class StandArea : Presentation.SceneNode, Callbacks.IPositioned, Layout.IMovement, Scripting.IUpdatable, Entities.IEntityBehavior, Layout.IAnimatable, Rendering.IRenderVisitor
  {
    /// <summary>
    /// One byte carries the hint kind. The getter reads only firstHint, while the setter writes it
    /// to both hints, so the second always mirrors the first.
    /// </summary>
    protected Profiles.Sender StandSync;
    private Contracts.Hint firstHint;
    private Contracts.Hint secondHint;
    private readonly Discord.MeshBuilder area;
    private bool wasHolding;
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(StandSync, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender)Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      StandSync = Callbacks.LqFactory.Create<byte>(animationClock, delegate(Scripting.Context q)
      {
        return (byte) (int) ((StandArea) q).firstHint.GetKind();
      }, delegate(Scripting.Context q, byte r)
      {
        ((StandArea) q).firstHint.SetKind((Contracts.Kind) r, false);
        ((StandArea) q).secondHint.SetKind((Contracts.Kind) r, false);
      });
    }

    public Microsoft.Xna.Framework.BoundingBox GetBounds()
    {
      // scale acts as the box's extent from WorldPosition. For example, a position of (0,0,0) and
      // a scale of (2,1,2) give a box from (0,0,0) to (2,1,2).
      return new Microsoft.Xna.Framework.BoundingBox(WorldPosition, WorldPosition + scale);
    }

    public Discord.MeshBuilder GetStaticMesh()
    {
      return area;
    }

    /// <summary>
    /// On set, the first hint is moved right away, then UpdateSlotsAt places both hints, keeping
    /// the second below the first.
    /// </summary>
    public override Microsoft.Xna.Framework.Vector3 Position2
    {
      get
      {
        return base.Position2;
      }
      set
      {
        base.Position2 = value;
        firstHint.SetPosition(WorldPosition);
        UpdateSlotsAt((Scripting.Context) this);
      }
    }

    public override Microsoft.Xna.Framework.Vector3 Position()
    {
      return base.Position();
    }

    public override void SetPosition(Microsoft.Xna.Framework.Vector3 q)
    {
      base.SetPosition(q);
    }

    /// <summary>
    /// Starting at None makes the first Apply under a lobby see a change and set the hint texts.
    /// </summary>
    private GameEngine.GameMode gameMode = GameEngine.GameMode.None;
    /// <summary>
    /// Counts how long the players have been ready, created with 4f. Apply starts, advances and
    /// stops it, and PreDraw reads its progress.
    /// </summary>
    private Protocols.Countdown holdCountdown = new Protocols.Countdown(4f, Callbacks.Priority.Low);
    public StandArea() : base(false, Callbacks.Priority.Medium, Scripting.Switch.On)
    {
      firstHint = new Contracts.Hint();
      secondHint = new Contracts.Hint();
      firstHint.SetAlignment(Contracts.Hint.Alignment.Center);
      secondHint.SetAlignment(Contracts.Hint.Alignment.Center);
      firstHint.SetAxis(Contracts.Axis.Option0);
      secondHint.SetAxis(Contracts.Axis.Option0);
      // Moving the node through a transform also places both hints again.
      OnTransformChanged += UpdateSlotsAt;
    }

    private void BeginGame(Statistics.UpdateContext q)
    {
      if (Parent is LobbyScreen)
        (Parent as LobbyScreen).StartGame(q, firstHint.GetWorkersInside(q.Input.GetUnits()), false);
    }

    public Scripting.Layer Layer()
    {
      return Scripting.Layer.Back;
    }

    private bool IsVersusMode()
    {
      // Both QuickVS and QuickVSMerged count as versus, which turns on the second stand in every
      // check, in the text and in drawing.
      if (gameMode != GameEngine.GameMode.QuickVS)
        return gameMode == GameEngine.GameMode.QuickVSMerged;
      return true;
    }

    public bool HasPlayersOnStands(Statistics.UpdateContext q)
    {
      if (IsVersusMode())
        return firstHint.GetWorkersInside(q.Input.GetUnits()).Count > 0 || secondHint.GetWorkersInside(q.Input.GetUnits()).Count > 0;
      return firstHint.GetWorkersInside(q.Input.GetUnits()).Count > 0;
    }

    public bool IsStandAt(Microsoft.Xna.Framework.Vector3 q)
    {
      return firstHint.Contains(q);
    }

    private bool IsLocalWorker(Gameplay.Worker q)
    {
      return q.IsLocal;
    }

    public bool HasAnyPlayerOnStands(Statistics.UpdateContext q)
    {
      if (IsVersusMode())
        return firstHint.GetWorkersInside(q.Input.GetUnits(), IsLocalWorker).Count > 0 || secondHint.GetWorkersInside(q.Input.GetUnits(), IsLocalWorker).Count > 0;
      return firstHint.GetWorkersInside(q.Input.GetUnits(), IsLocalWorker).Count > 0;
    }

    public virtual void Apply(Statistics.UpdateContext q)
    {
      // With more than four units, both hints are hidden and the method returns before the
      // readiness check, so the countdown is neither advanced nor stopped.
      if (q.Input.GetUnits().Count > 4)
      {
        firstHint.SetVisible(false);
        secondHint.SetVisible(false);
      }
      else
      {
        if (Parent is LobbyScreen && gameMode != (Parent as LobbyScreen).GameMode())
        {
          gameMode = (Parent as LobbyScreen).GameMode();
          UpdateHintTexts();
        }
        // When replays are enabled outside EndlessRouge, the method returns before the readiness
        // check, and the hints keep their last visibility.
        if (gameMode != GameEngine.GameMode.EndlessRouge && global::Protocols.GameContext.EnableReplays)
          return;
        bool r = false;
        if (IsVersusMode())
        {
          int minPerStand = 1;
          firstHint.SetVisible(firstHint.GetWorkersInside(q.Input.GetUnits()).Count >= minPerStand);
          secondHint.SetVisible(secondHint.GetWorkersInside(q.Input.GetUnits()).Count >= minPerStand);
          int firstCount = firstHint.GetWorkersInside(q.Input.GetUnits()).Count;
          int secondCount = secondHint.GetWorkersInside(q.Input.GetUnits()).Count;
          // For example, with 3 units: 2 on the first stand and 1 on the second is ready, 3 and 0
          // is not, and 1 and 1 is not because one unit is off both stands.
          if (firstCount >= minPerStand && firstCount <= 2 && secondCount >= minPerStand && secondCount <= 2 && firstCount + secondCount == q.Input.GetUnits().Count)
            r = true;
          // A worker on the first stand gets team 0 and one on the second gets team 1. Workers
          // with no current work site, or on neither stand, are left unchanged.
          foreach (Gameplay.Worker worker in q.Input.GetUnits())
          {
            if (worker.FindCurrentWorkSite() != null)
            {
              if (firstHint.Contains(worker))
                worker.FindCurrentWorkSite().SetTeam(0);
              else if (secondHint.Contains(worker))
                worker.FindCurrentWorkSite().SetTeam(1);
            }
          }
        }
        else
        {
          int count = q.Input.GetUnits().Count;
          // A single worker counts only if chat is shown and this area has no owning peer, or the
          // leaderboard is shown; two or more always count.
          if ((count > 0 && ((global::Protocols.GameContext.GetCurrent().GetShowChat() && !Slots.IsSet(this)) || global::Protocols.GameContext.GetCurrent().GetShowLeaderboard())) || count > 1)
          {
            // The hint shows if any unit is inside, but the players are ready only when all units
            // are. For example, with 2 units and 1 inside, the hint is visible but the countdown
            // does not run.
            firstHint.SetVisible(firstHint.FindInside(q.Input.GetUnits()) != null);
            if (firstHint.GetWorkersInside(q.Input.GetUnits()).Count == count)
              r = true;
          }
        }
        if (r)
        {
          // The countdown starts only when it is not already running, so the time elapsed keeps
          // adding up across updates while the players stay ready.
          if (!holdCountdown.IsRunning)
            holdCountdown.Start();
          holdCountdown.ApplyState(q);
        }
        else
          holdCountdown.Stop();
        if (holdCountdown.IsExpired)
          BeginGame(q);
      }
    }

    private void UpdateHintTexts()
    {
      if (IsVersusMode())
      {
        firstHint.SetText(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Party1StandHere));
        secondHint.SetText(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Party2StandHere));
      }
      else
        firstHint.SetText(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.StartGameStandHere));
    }

    public void UpdateSlotsAt(Scripting.Context q)
    {
      firstHint.SetPosition(WorldPosition);
      // The second hint goes below the first by the first hint's height plus 1. For example, with
      // the first at y = 10 and a height of 2, the second sits at y = 7.
      secondHint.SetPosition(WorldPosition - new Microsoft.Xna.Framework.Vector3(0.0f, firstHint.GetSize().Y + 1f, 0.0f));
    }

    public void Draw(Interop2.FrameContext q)
    {
      if (Removed)
        return;
      firstHint.Draw(q);
      // The second hint is drawn only in versus modes.
      if (!IsVersusMode())
        return;
      secondHint.Draw(q);
    }

    public override void Destroy()
    {
      base.Destroy();
      // Each hint is released only if it is non-null.
      if (firstHint != null)
        firstHint.Release();
      if (secondHint == null)
        return;
      secondHint.Release();
    }

    public void Attach(Entities.GameModeBase q)
    {
      ((Scripting.Context) q).AddChild((Scripting.Context) this);
      // Setting Parent is what lets the LobbyScreen checks in Apply and BeginGame succeed.
      Parent = (Scripting.IMovable) q;
    }

    public void PreDraw(Interop2.FrameContext q)
    {
      // The progress falls back to 0 when the countdown is not running, which clears both bars.
      float r = holdCountdown.IsRunning ? holdCountdown.GetElapsedFraction() : 0.0f;
      firstHint.SetProgress(r);
      secondHint.SetProgress(r);
      // The sound plays once, on the update when the countdown starts, because wasHolding holds
      // the previous state. A stop is sent on every update while it is not running.
      if (!wasHolding && holdCountdown.IsRunning)
        global::Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_UI_confirm", new Microsoft.Xna.Framework.Vector3?(Position2), Contracts.Kind.Option0, "uiConfirm");
      else if (!holdCountdown.IsRunning)
        global::Protocols.GameContext.GetCurrent().GetUserSession().StopSoundByName("uiConfirm");
      wasHolding = holdCountdown.IsRunning;
    }
  }
}
