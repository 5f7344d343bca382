/*
 * Draws a localized title sprite that eases from depth -1 to depth 0 along a sigmoid curve over a
 * countdown, or sits at depth 0 when not animated. The constructor picks the asset and starts the
 * countdown, and PreDraw then moves the Z position each frame until the countdown expires.
 */
using Microsoft.Xna.Framework;
using System;

namespace Screens
{
	public class FloatingTitle : Presentation.SceneNode, Entities.IEntityBehavior, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor
	{
		private BoundingBox bounds;

		public Contracts.ModelAsset Sprite;

		/// <summary>
		/// Start Z of the slide; the end, endDepth, keeps its default of 0.
		/// </summary>
		private float startDepth = -1f;

		private Protocols.Countdown pulse;

		private bool animate;

		private float endDepth;

		public BoundingBox GetBounds()
		{
			return bounds;
		}

		public void SetBounds(BoundingBox box)
		{
			bounds = box;
		}

		public Discord.MeshBuilder GetStaticMesh()
		{
			// The sprite is drawn each frame in Draw, so there is no static mesh to export.
			return null;
		}

		public float GetSpriteHeight()
		{
			return Sprite.GetHeight();
		}

		public FloatingTitle(string key, Scripting.Switch state = Scripting.Switch.Off, bool localized = true, bool animated = true, float duration = 1.5f) : base(false, Callbacks.Priority.Medium, state)
		{
			animate = animated;
			pulse = new Protocols.Countdown(duration, Callbacks.Priority.Low, (Action)null, false);
			if (animate)
			{
				position.Z = startDepth;
			}
			else
			{
				position.Z = endDepth;
			}
			// Asset names are made of the key, the language name and an optional "_Underwater"
			// suffix, which is used when the current setting is Option6 unless the key already
			// ends with it; if no asset is found, the "_en" variant is tried.
			string language = Protocols.Strings.LanguageNames[Protocols.Strings.GetCurrentLanguage()];
			string suffix = "";
			if (Profiles.GameplayScreen.CurrentSetting() == Contracts.Kind.Option6)
			{
				suffix = "_Underwater";
			}
			if (key.EndsWith(suffix))
			{
				suffix = "";
			}
			if (localized)
			{
				Sprite = Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset(key + "_" + language + suffix);
			}
			else
			{
				Sprite = Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset(key + suffix);
			}
			if (Sprite == null)
			{
				Sprite = Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset(key + "_en" + suffix);
			}
			pulse.Start();
		}

		public void PreDraw(Interop2.FrameContext frame)
		{
			if (animate)
			{
				pulse.ApplyState((Statistics.UpdateContext)frame);
				if (pulse.IsRunning)
				{
					// On expiry Z is set exactly to endDepth, because the curve only approaches 1.
					if (pulse.IsExpired)
					{
						position.Z = endDepth;
						InvalidateMatrix();
						pulse.Stop();
					}
					else
					{
						float progress = Sigmoid(pulse.GetElapsedFraction());
						position.Z = startDepth * (1f - progress) + endDepth * progress;
						InvalidateMatrix();
					}
				}
			}
		}

		/// <summary>
		/// Logistic curve 1 / (1 + e^(4 - 9x)): about 0.02 at x = 0, 0.62 at x = 0.5 and 0.99 at x
		/// = 1, so Z starts near -0.98 and reaches about -0.01 before the final snap.
		/// </summary>
		private float Sigmoid(float value)
		{
			return 1f / (1f + (float)Math.Exp(-9f * value + 4f));
		}

		public void Draw(Interop2.FrameContext frame)
		{
			// Removed nodes draw nothing.
			if (!Removed)
			{
				Sprite.GetMesh().Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo12);
			}
		}
	}
}
