/*
 * A dark-tinted panel, headed with the uppercased localized status text, that shows the resource
 * sprite for the work mode of one tracked worker. Each Apply first keeps or re-picks the tracked
 * worker. When there is no worker, it hides the background. It rebuilds the displayed sprite only
 * when the worker's mode differs from the last mode seen.
 */
using Callbacks;
using Contracts;
using Discord;
using Protocols;
using Statistics;
using Scripting;
using Layout;
using Gameplay;

namespace Entities {
  public sealed class StatusPanel : TextWidget, IMovement, IUpdatable {
    private static Microsoft.Xna.Framework.Color PanelColor =
        new Microsoft.Xna.Framework.Color(30, 30, 30, 180);

    /// <summary>
    /// Kept across updates until it is removed or its state machine is no longer active.
    /// </summary>
    private Worker trackedWorker;

    /// <summary>
    /// Compared with the tracked worker's mode so that the segment is rebuilt only when the mode
    /// changes.
    /// </summary>
    private WagonWorkPlanner.WorkMode lastMode;

    public override void Serialize(ref LqBuffer buffer) {
      buffer.Append(Slot);
    }

    /// <summary>
    /// Overrides the base default of true.
    /// </summary>
    public override bool IsEnabled() {
      return false;
    }

    public override void Initialize() {
      base.Initialize();
    }

    public StatusPanel() {
      tint = PanelColor;
      SetShadowText(Strings.GetText(Strings.Instance.Status).ToUpperInvariant());
    }

    public Scripting.Layer Layer() {
      return Scripting.Layer.Back;
    }

    /// <summary>
    /// The panel tint is restored on every update that has a worker, because the no-worker branch
    /// replaces it with Transparent.
    /// </summary>
    public void Apply(UpdateContext update) {
      FindTrackedWorker(update);
      if (trackedWorker != null) {
        tint = PanelColor;
        if (trackedWorker.stateMachine.Mode != lastMode) {
          lastMode = trackedWorker.stateMachine.Mode;
          switch (trackedWorker.stateMachine.Mode) {
          case WagonWorkPlanner.WorkMode.RailFocus:
            ShowResource("Wood");
            break;
          case WagonWorkPlanner.WorkMode.WaterFocus:
            ShowResource("Iron");
            break;
          case WagonWorkPlanner.WorkMode.BridgeFocus:
            ShowResource("Bridge");
            break;
          }
        }
      } else {
        tint = Microsoft.Xna.Framework.Color.Transparent;
      }
    }

    private void FindTrackedWorker(UpdateContext update) {
      // A search runs only when no usable worker is held, and only when there is exactly one
      // track. It takes the first unit whose state machine is active and leaves the field null if
      // none is.
      if (trackedWorker == null || trackedWorker.Removed ||
          !((ComponentSlot<Worker>) trackedWorker.stateMachine).IsActive()) {
        trackedWorker = null;
        if (update.Input.Tracks.Count == 1) {
          for (var i = 0; i < update.Input.GetUnits().Count; i++) {
            var worker = update.Input.GetUnits()[i];
            if (((ComponentSlot<Worker>) worker.stateMachine).IsActive()) {
              trackedWorker = worker;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Looks up the scene node by name and wraps it in a prompt with a single {0} binding, which
    /// becomes the only segment.
    /// </summary>
    private void ShowResource(string resource) {
      var animation = GameContext.GetCurrent().GetScreenManager().FindNode(resource);
      SetSegments(new[] {
          Strings.BuildPromptFromBindings("{0}",
              new System.Collections.Generic.List<SpriteAnimation> {
                  animation
              })
      });
    }
  }
}
