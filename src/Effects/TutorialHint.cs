/*
 * Draws a blocking popup that dims the screen around a framed box, writes text beside an anchor
 * and shows a continue prompt at the bottom right. The anchor is one of three kinds: a screen
 * point scaled at draw time, a world point projected once in the constructor, or a world-position
 * source projected on every draw with the box recentered on it. On the first draw, DrawContent
 * picks Option0 or Option2 from the anchor's half of the screen. It then calls SetAlignment, which
 * rebuilds the text and its inline shapes into the timeline used from then on.
 */
using System;
using System.Linq;
using Protocols;
using Statistics;
using Support;
using GameEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects
{
	/// <summary>
	/// Floating description.
	/// </summary>
	public class TutorialHint : Profiles.RenderPass
	{
		/// <summary>
		/// Shared by every hint; the shadow uses it times FadeAlpha, and the frame uses a further
		/// 0.62 of that.
		/// </summary>
		public static Microsoft.Xna.Framework.Color BackdropColor = Microsoft.Xna.Framework.Color.Black * 0.6f;
		private Microsoft.Xna.Framework.Vector2 anchor;
    /// <summary>
    /// Set only by the Func constructors; when followsAnchor is true it replaces anchor on every
    /// draw.
    /// </summary>
    private System.Func<Microsoft.Xna.Framework.Vector2> anchorSource;
		private Microsoft.Xna.Framework.Vector2 textOffset;
		private System.String text;
		private Discord.ShapeTimeline timeline;
		private Contracts.Axis alignment;

    private Microsoft.Xna.Framework.Vector2 boxPosition;
		private Microsoft.Xna.Framework.Vector2 boxSize;
		private System.Boolean followsAnchor;
		private System.Boolean isAligned;
		/// <summary>
		/// True when anchor and boxSize are already in scaled screen units. It is false for the
		/// Vector2 constructor, whose values are multiplied by the overlay scale at draw time.
		/// </summary>
		private bool isScaled;

    public static void ShowAtWorldPosition(Vector3 position) {
      // Adds a hint with fixed text at the projected point; the zero frame gives a zero-size box,
      // so the shadow covers the screen outside the border.
      Protocols.GameContext.GetCurrent().GetRenderer().AddScreen(new TutorialHint(position, Vector2.Zero, "hallo dfs\ntes\nExtremly Unalgined", new Vector2()));
    }

    Callbacks.ControllerState.Button continueButton = Callbacks.ControllerState.Button.MenuAccept;
		Discord.ShapeTimeline continuePrompt = Protocols.Strings.BuildPromptForCurrentGroups(Protocols.Strings.GetText(Protocols.Strings.Instance.BtnContinue), Callbacks.ControllerState.Button.MenuAccept);
		/// <summary>
		/// Passed as the third argument of IsPressed; false only for hints built with a
		/// ShapeTimeline.
		/// </summary>
		bool useDefaultButton = true;

    /// <summary>
		/// Initializes a new hint at a screen position.
		/// </summary>
		/// <param name="position">Screen position.</param>
		/// <param name="offset">Text offset.</param>
		/// <param name="description">Text.</param>
		/// <param name="framePosition">Frame position.</param>
		/// <param name="frameSize">Frame size.</param>
    public TutorialHint(Vector2 position, Vector2 offset, System.String description, Vector2 framePosition = new Vector2(), Vector2 frameSize = new Vector2())
      : base()
      {
        SetBlocking(true);
        anchor = position;
        textOffset = offset;
        text = description;
        IsPopup = true;
        boxPosition = framePosition;
        boxSize = frameSize;
			}

    public TutorialHint(Vector3 position, Vector2 offset, System.String description, Vector2 frameSize = new Vector2())
      : base()
      {
        SetBlocking(true);
				// Projected once here, so this hint keeps that screen point for its whole life.
				anchor = Protocols.GameContext.GetCurrent().GetViewManager().Batcher.ProjectToScreen(position);
				isScaled = true;
        textOffset = offset;
        text = description;
        IsPopup = true;
        // Frame size is a fraction of viewport height: 0.08 at height 1080 and batcher scale 1
        // gives an 86.4 pixel square centered on the anchor.
        boxSize = frameSize * Protocols.GameContext.GetCurrent().GetViewManager().ViewportHeight * Protocols.GameContext.GetCurrent().GetViewManager().Batcher.Scale;
        boxPosition = anchor - boxSize / 2;
      }

    public TutorialHint(System.Func<Vector3> source, Vector2 offset, System.String description, Vector2 frameSize = new Vector2())
      : base()
      {
				SetBlocking(true);
        followsAnchor = true;
				// Projection is deferred into the lambda so each draw uses the source's current
				// position.
				anchorSource = () => Protocols.GameContext.GetCurrent().GetViewManager().Batcher.ProjectToScreen(source());
				isScaled = true;
        textOffset = offset;
        text = description;
        IsPopup = true;
				boxSize = frameSize * Protocols.GameContext.GetCurrent().GetViewManager().ViewportHeight * Protocols.GameContext.GetCurrent().GetViewManager().Batcher.Scale;
      }

		/// <summary>
		/// Keeps the timeline so SetAlignment can take one shape per '@' from it.
		/// </summary>
		public TutorialHint(System.Func<Vector3> source, Vector2 offset, Discord.ShapeTimeline description, Vector2 frameSize = new Vector2(), Callbacks.ControllerState.Button option = Callbacks.ControllerState.Button.MenuAccept) : this(source, offset, description.Name(), frameSize) {
			timeline = description;
			continueButton = option;
			continuePrompt = Protocols.Strings.BuildPromptForCurrentGroups(Protocols.Strings.GetText(Protocols.Strings.Instance.BtnContinue), option);
			useDefaultButton = false;
		}

		public override void Initialize() {
		}

		/// <summary>
		/// To be called every update step.
		/// </summary>
		/// <param name="gameTime">Time of the current game.</param>
		public override void Update(GameTime gameTime) {
			// Closes on the continue button, which is MenuAccept unless the ShapeTimeline
			// constructor set another.
			if(Protocols.GameContext.GetCurrent().GetWorldState().IsPressed(continueButton, false, useDefaultButton)) {
				ExitScreen();
			} else {
				base.Update(gameTime);
			}
		}

    /// <summary>
    /// Must run before the timeline is drawn, since text-only hints have none until this builds it.
    /// isAligned stops reruns, so the side chosen on the first draw stays fixed.
    /// </summary>
    public void SetAlignment(Contracts.Axis side) {
      alignment = side;
      // replace some characters and insert empty return values for additinal @ characters and return values inside
      text = text.Replace("\r", "");
      System.Collections.Generic.List<Contracts.SpriteAnimation> shapes = new System.Collections.Generic.List<Contracts.SpriteAnimation>();
      int lineCount = 0;
      int markerCount = 0;
      foreach(char character in text) {
        if(character == '\n') {
          // One shape is queued per line break: PointerRight for the first break under Option2,
          // PointerEmpty for all others.
          if(lineCount == 0 && side == Contracts.Axis.Option2) {
            shapes.Add(Protocols.GameContext.GetCurrent().GetScreenManager().FindNode("PointerRight"));
          } else {
            shapes.Add(Protocols.GameContext.GetCurrent().GetScreenManager().FindNode("PointerEmpty"));
          }
          lineCount++;
        } else if(timeline != null && "@".Contains(character)) {
          shapes.Add(timeline.Shapes()[markerCount]);
          markerCount++;
        }
      }
      if(side == Contracts.Axis.Option0) {
        text = text.Replace("\n", "\n\uE002 ");
        text = "\uE002 " + text;
        shapes.Insert(0, Protocols.GameContext.GetCurrent().GetScreenManager().FindNode("PointerLeft"));
      } else {
        text = text.Replace("\n", " \uE002\n");
        text += " \uE002";
        shapes.Add(Protocols.GameContext.GetCurrent().GetScreenManager().FindNode("PointerEmpty"));
      }
      timeline = new Discord.ShapeTimeline(text, shapes);
      isAligned = true;
    }

    private void DrawBackdrop(Support.BlueprintRenderer renderer) {
      Contracts.OverlayRenderer overlay = renderer.Batcher;
			Discord.GridPoint2 position = new Discord.GridPoint2(boxPosition);
			Discord.GridPoint2 size = new Discord.GridPoint2(boxSize);
      int height = renderer.ViewportHeight;
      int width = renderer.ViewportWidth;
			// Vector2-built hints hold unscaled values, so box and border are multiplied by the
			// overlay scale here.
			if(!isScaled) {
				position = new Discord.GridPoint2(boxPosition * overlay.Scale);
				size = new Discord.GridPoint2(boxSize * overlay.Scale);
			}
      float borderRatio = 0.005f;
      // Border is 0.5% of viewport height, truncated: 1080 gives 5 pixels.
      int border = (int)(borderRatio * height);
			if(!isScaled) {
				border = (int)(borderRatio * height * overlay.Scale);
			}
      Microsoft.Xna.Framework.Color color = BackdropColor * FadeAlpha;
      // The four shadows cover everything outside the box and its border: full-height strips left
      // and right, and strips above and below as wide as the box plus two borders.
      overlay.DrawRectangleAt(0, 0, position.X - border, height, Vector2.Zero, color); // left shadow
      overlay.DrawRectangleAt(position.X - border, 0, size.X + 2 * border, position.Y - border, Vector2.Zero, color); // upper shadow
      overlay.DrawRectangleAt(position.X - border, position.Y + size.Y + border, size.X + 2 * border, height - (position.Y + size.Y + border), Vector2.Zero, color); // lower shadow
      overlay.DrawRectangleAt(position.X + size.X + border, 0, width - (position.X + size.X + border), height, Vector2.Zero, color); // right shadow
      // box values
      color *= 0.62f;
      overlay.DrawRectangleAt(position.X - border, position.Y - border, border, size.Y + 2 * border, Vector2.Zero, color); // left
      overlay.DrawRectangleAt(position.X - border, position.Y - border, size.X + 2 * border, border, Vector2.Zero, color); // upper
      overlay.DrawRectangleAt(position.X - border, position.Y + size.Y, size.X + 2 * border, border, Vector2.Zero, color); // lower
      overlay.DrawRectangleAt(position.X + size.X, position.Y - border, border, size.Y + 2 * border, Vector2.Zero, color); // right
    }

    /// <summary>
    /// Same layout as DrawBackdrop, in floats and without the scale step, since following hints are
    /// always built scaled.
    /// </summary>
    private void DrawFollowingBackdrop(Support.BlueprintRenderer renderer) {
      Contracts.OverlayRenderer overlay = renderer.Batcher;
      float height = renderer.ViewportHeight;
      float width = renderer.ViewportWidth;
      float border = 0.005f * height;
      Microsoft.Xna.Framework.Color color = BackdropColor * FadeAlpha;
      overlay.DrawScaledTexture(Vector2.Zero, new Vector2(boxPosition.X - border, height), Vector2.Zero, color); // left shadow
      overlay.DrawScaledTexture(new Vector2(boxPosition.X - border, 0), new Vector2(boxSize.X + 2 * border, boxPosition.Y - border), Vector2.Zero, color); // upper shadow
      overlay.DrawScaledTexture(new Vector2(boxPosition.X - border, boxPosition.Y + boxSize.Y + border), new Vector2(boxSize.X + 2 * border, height - (boxPosition.Y + boxSize.Y + border)), Vector2.Zero, color); // lower shadow
      overlay.DrawScaledTexture(new Vector2(boxPosition.X + boxSize.X + border, 0), new Vector2(width - (boxPosition.X + boxSize.X + border), height), Vector2.Zero, color); // right shadow
      // box values
      color *= 0.62f;
      overlay.DrawScaledTexture(new Vector2(boxPosition.X - border, boxPosition.Y - border), new Vector2(border, boxSize.Y + 2 * border), Vector2.Zero, color); // left
      overlay.DrawScaledTexture(new Vector2(boxPosition.X - border, boxPosition.Y - border), new Vector2(boxSize.X + 2 * border, border), Vector2.Zero, color); // upper
      overlay.DrawScaledTexture(new Vector2(boxPosition.X - border, boxPosition.Y + boxSize.Y), new Vector2(boxSize.X + 2 * border, border), Vector2.Zero, color); // lower
      overlay.DrawScaledTexture(new Vector2(boxPosition.X + boxSize.X, boxPosition.Y - border), new Vector2(border, boxSize.Y + 2 * border), Vector2.Zero, color); // right
    }

    /// <summary>
		/// To be called every draw step.
		/// </summary>
		/// <param name="target">Render target.</param>
		/// <param name="renderer">Renderer.</param>
		/// <param name="gameTime">Time of the current game.</param>
    public override void DrawContent(RenderTarget2D target, Support.BlueprintRenderer renderer, GameTime gameTime)
		{
      float scale = renderer.Batcher.Scale;
      Contracts.OverlayRenderer overlay = renderer.Batcher;
      float width = renderer.ViewportWidth * scale;
      float height = renderer.ViewportHeight * scale;
			// Text scale grows with height: 0.27 at height 1080 and scale 1.
			float textScale = 0.00025f * height;

      Vector2 position;
      if(followsAnchor) {
        position = anchorSource();
      } else {
        position = anchor;
      }
			if(!isScaled) {
				position *= scale;
			}
      if(followsAnchor) {
				// Following hints recenter the box on the new projected point each draw.
				boxPosition = position - boxSize / 2;
      }
      
      // An anchor in the right half gives Option2, and the X offset is negated so the text moves
      // toward the center; offset 0.025 at width 1920 shifts it 48 pixels.
      Contracts.Axis side = position.X > width / 2 ? Contracts.Axis.Option2 : Contracts.Axis.Option0; // direction
			position.X += textOffset.X * width * ((side == Contracts.Axis.Option2) ? -1 : 1);
      position.Y += textOffset.Y * height;
			// Clamping keeps the text origin on screen after the offset.
			position = Microsoft.Xna.Framework.Vector2.Clamp(position, Vector2.Zero, new Vector2(renderer.ViewportWidth, renderer.ViewportHeight));

      if(!isAligned) {
        SetAlignment(side);
      }

			overlay.GetSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend); // draw text

      if(followsAnchor) {
        DrawFollowingBackdrop(renderer);
      } else {
        DrawBackdrop(renderer);
      }

      overlay.DrawRichText2D(timeline.Name(), timeline.GetShapesAt(gameTime), position, Vector2.Zero, Protocols.GameContext.GetCurrent().GetScreenManager().Font(), textScale, Color.White, alignment);
      // Same placement as the help prompt: right-aligned, 1.2 text heights from the right edge and
      // two above the bottom.
      Vector2 promptSize = Protocols.GameContext.GetCurrent().GetScreenManager().Font().MeasureString(continuePrompt.Name()) * textScale;
      overlay.DrawRichText2D(continuePrompt.Name(), continuePrompt.GetShapesAt(gameTime), new Vector2(renderer.ViewportWidth - promptSize.Y * 1.2f, renderer.ViewportHeight - promptSize.Y * 2), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), textScale, Color.White, Contracts.Axis.Option2);
			overlay.GetSpriteBatch().End();
    }
	}
}
