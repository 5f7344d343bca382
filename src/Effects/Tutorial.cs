/*
 * Holds a popup that shows the help prompt until the help button is pressed, and the abstract base
 * for tutorial steps. Resize gates a step once. Apply then advances it each update: it shows
 * CreateHint(hintIndex) whenever no hint is open, ends the step when IsComplete holds or
 * CreateHint returns null, and rebuilds the open hint after Update() asks for it. Derived steps
 * supply CanStart, CreateHint and optionally IsComplete, and read their anchors from
 * stepPositions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protocols;
using Statistics;
using Callbacks;
using Support;
using Scripting;
using GameEngine;
using Discord;
using Profiles;
using Contracts;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects {
  public class HelpHint : RenderPass {
    ShapeTimeline helpPrompt = Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.BtnHelp), ControllerState.Button.Help);
    /// <summary>
		/// Shows the help prompt.
		/// </summary>
    public HelpHint() : base() {
      IsPopup = true;
    }

		public override void Initialize() {

    }

    /// <summary>
		/// To be called every update step.
		/// </summary>
		/// <param name="gameTime">Time of the current game.</param>
		public override void Update(GameTime gameTime) {
			// Pressing help again closes the popup; the base update runs only on frames where it
			// stays open.
			if(GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.Help, false, true)) {
				ExitScreen();
			} else {
				base.Update(gameTime);
			}
    }

    public override void DrawContent(Microsoft.Xna.Framework.Graphics.RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime) {
      OverlayRenderer overlay = renderer.Batcher;
      float width = renderer.ViewportWidth;
      float height = renderer.ViewportHeight;
      float textScale = 0.00015f * width;
      overlay.GetSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend); // draw text
      Vector2 promptSize = Protocols.GameContext.GetCurrent().GetScreenManager().Font().MeasureString(helpPrompt.Name()) * textScale;
      // The prompt is right-aligned 1.2 measured text heights from the right edge and two heights
      // above the bottom; at width 1920 the text scale is 0.288.
      overlay.DrawRichText2D(helpPrompt.Name(), helpPrompt.GetShapesAt(gameTime), new Vector2(width - promptSize.Y * 1.2f, height - promptSize.Y * 2), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), textScale, Color.White, Axis.Option2);
      overlay.GetSpriteBatch().End();
    }
  }

  public abstract class TutorialStep : Context, IMovement, Scripting.IUpdatable, IScalable, Support.IUpdatable {
    /// <summary>
    /// Creates a tutorial step for the given positions.
    /// </summary>
    public TutorialStep(Switch state, params Vector3?[] positions)
      : base(state) {
      // If any entry is null, the default empty list stays. Count checks in a derived CreateHint
      // then return null, and the step ends at its first hint.
      if(!positions.Any(pos => !pos.HasValue)) { // the positions are only taken when every one is set
        stepPositions = positions.Select(pos => pos.Value).ToList();
      }
    }

    public TutorialStep(params Vector3?[] positions) : this(Switch.On, positions) {
    }
      
    public override void Initialize() {
      base.Initialize();
      // Exposes stepPositions through a getter and setter on the owning step; derived Serialize
      // methods push this accessor.
      stepVisual = LqFactory.Create<List<Vector3>>(Priority.Medium, owner => ((TutorialStep)owner).stepPositions, (owner, value) => ((TutorialStep)owner).stepPositions = value);
    }

    public virtual void Apply(Statistics.UpdateContext context) {
      if(!IsActive || GameContext.GetCurrent().GetIsReady()) {
        return;
      } else if(IsComplete(context)) {
        IsActive = false;
        currentHint?.ExitScreen();
      } else if(currentHint == null || currentHint.GetState() == IScreen.ActionState.Closed) {
        // hintIndex is advanced after creation, so it always names the hint after the one on
        // screen.
        this.currentHint = CreateHint(hintIndex);
        hintIndex++;
        if(currentHint == null) {
          IsActive = false;
          return;
        }
        GameContext.GetCurrent().GetRenderer().AddScreen(currentHint);
      } else if(restartRequested) {
        restartRequested = false;
        GameContext.GetCurrent().GetRenderer().RemoveScreen(currentHint);
        try {
          // hintIndex - 1 is the hint currently shown. Any exception while rebuilding ends the
          // step instead of leaving it half open.
          this.currentHint = CreateHint(System.Math.Max(0, hintIndex - 1));
          GameContext.GetCurrent().GetRenderer().AddScreen(currentHint);
        } catch(System.Exception) {
          IsActive = false;
          currentHint?.ExitScreen();
        }
      }
    }

    public Layer Layer() {
				return Scripting.Layer.Back;
    }

    public int Scale() {
        return 0;
    }

    /// <summary>
    /// Acts as the start gate: simulated steps never run, and in the forced case CanStart is not
    /// consulted at all, so its side effects do not happen.
    /// </summary>
    public void Resize(Statistics.UpdateContext context) {
      if(IsSimulated) {
        IsActive = false;
        return;
      }
      if(GameContext.GetCurrent().GetSettings().GetBool("ForceIntroduction", false)) { // forced introductions are always shown
        return;
      }
      if(!CanStart()) { // don't show this tutorial
        IsActive = false;
        return;
      }
    }

    protected Sender stepVisual;
    protected abstract bool CanStart();
		protected List<Vector3> stepPositions = new List<Vector3>();
    protected TutorialHint currentHint;
    protected int hintIndex;
    private bool restartRequested;
    protected abstract TutorialHint CreateHint(int index);
		public bool IsActive = true;
		protected virtual bool IsComplete(Statistics.UpdateContext context) {
			return false;
		}

    /// <summary>
		/// Shows the current hint again.
		/// </summary>
		public void Update() {
			restartRequested = true;
		}
  }
}
