/*
 * Runs a one-time shop introduction with up to four hints, anchored at three given world points
 * and a character's position. CanStart records in the settings that the introduction has run. Each
 * CreateHint index offsets one stored point into a hint. The step ends when an index has no point,
 * or when the first wagon has entered and then left the zoom area after the first hint.
 */
using System;
using System.Linq;
using Statistics;
using Scripting;
using Rendering;
using Discord;
using Profiles;
using Gameplay;
using Support;
using Callbacks;
using Protocols;
using GameEngine;
using Microsoft.Xna.Framework;
using Effects;

namespace Components
{
  public class ShopTutorialStep : TutorialStep {
    /// <summary>
    /// Latches true once the wagon is seen in the zoom area, so completion needs it to enter and
    /// later leave.
    /// </summary>
    bool wasVisible;

    /// <summary>
    /// stepVisual is only set by the base Initialize, so that must run before this pushes it with
    /// the slot.
    /// </summary>
    public override void Serialize(ref LqBuffer buffer) {
			buffer.PushAll(stepVisual, (Sender)Slot);
    }

    /// <summary>
    /// Creates the shop introduction for three positions and the character's position.
    /// </summary>
    public ShopTutorialStep(Vector3 first, Vector3 second, Vector3 third, Character character) 
      : base(new Vector3?[] { new Vector3?(first), new Vector3?(second), new Vector3?(third), character == null ? (Vector3?) null : character.WorldPosition }) {      
    }
      
    /// <summary>
    /// The check also writes the flag, so it returns true only on the first call per settings
    /// store. Forced introductions skip this call in the base Resize and leave the flag unset.
    /// </summary>
    protected override bool CanStart() {
      if(!Protocols.GameContext.GetCurrent().GetSettings().GetBool("ShopIntroduction", false)) { // only show at first
        Protocols.GameContext.GetCurrent().GetSettings().SetBool("ShopIntroduction", true);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Needs at least one track with at least one wagon. The hintIndex &gt; 0 test keeps the step
    /// from finishing before its first hint exists.
    /// </summary>
    protected override bool IsComplete(Statistics.UpdateContext context) {
      if(!wasVisible && ((SceneObject)context.Input.Tracks[0].GetWagons()[0]).IsInZoomArea) {
        wasVisible = true;
      }
      return hintIndex > 0 && wasVisible && (!((SceneObject)context.Input.Tracks[0].GetWagons()[0]).IsInZoomArea);
    }

    protected override TutorialHint CreateHint(int index) {
			switch (index) {
			case 0:
				if (stepPositions == null || stepPositions.Count < 1) {
					return null;
				}
				// Example for index 0: stored point (10, 5, 0) becomes (12.6, 4.1, 0), and the
				// 0.08 frame is scaled by viewport height inside the hint.
				Vector3 firstPosition = stepPositions[0];
				firstPosition.X += 2.6f;
				firstPosition.Y -= 0.9f;
        Vector2 firstOffset = new Vector2(0.025f, 0);
        return new TutorialHint(firstPosition, firstOffset, Strings.GetText(Strings.Instance.TutorialShop0), new Vector2(0.08f, 0.08f));
			case 1:
				if (stepPositions == null || stepPositions.Count < 2) {
					return null;
				}
        Vector3 secondPosition = stepPositions[1];
				secondPosition.X += 2.6f;
				secondPosition.Y -= 0.8f;
        Vector2 secondOffset = new Vector2(0.022f, 0);
        return new TutorialHint(secondPosition, secondOffset, Strings.GetText(Strings.Instance.TutorialShop1), new Vector2(0.08f, 0.08f));
			case 2:
				if (stepPositions == null || stepPositions.Count < 3) {
					return null;
				}
        Vector3 thirdPosition = stepPositions[2];
				thirdPosition.X += 4.65f;
				thirdPosition.Y -= 0.9f;
        Vector2 thirdOffset = new Vector2(0.02f, 0);
        return new TutorialHint(thirdPosition, thirdOffset, Strings.GetText(Strings.Instance.TutorialShop2), new Vector2(0.13f, 0.1f));
			case 3:
				if (stepPositions == null || stepPositions.Count < 4) {
					return null;
				}
        Vector3 fourthPosition = stepPositions[3];
				fourthPosition.X += -0.8f;
				fourthPosition.Y += 0.2f;
        Vector2 fourthOffset = new Vector2(0.04f, 0);
        return new TutorialHint(fourthPosition, fourthOffset, Strings.GetText(Strings.Instance.TutorialShop3), new Vector2(0.13f, 0.1f));
			// An index past three returns null, which the base Apply treats as the end of the
			// step.
			default:
				return null;
			}
    }
  }
}
