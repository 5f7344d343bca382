/*
 * Draws a text label on a blueprint box mesh: SetText renders the string to a texture in the
 * current font and text color, and Draw puts that texture on the box, scaled by its pixel size and
 * moved to the stored position. Changes mark the transform dirty, so it is rebuilt only on the
 * next Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Interop2;

namespace Contracts
{
	public class BlueprintLabel
	{
		private readonly Vector4 borderColor;

		protected Vector4 GetBorderColor()
		{
			return borderColor;
		}

		private readonly Vector4 textColor;

		protected Vector4 GetTextColor()
		{
			return textColor;
		}

		protected MeshNode blueprintBox;

		private Matrix textTransform;

		private bool dirty = true;

		protected float depthOffset = 0.1f;

		private Discord.Entry textTexture;

		private string text;

		private Vector3 position;

		public BlueprintLabel()
		{
			blueprintBox = Protocols.GameContext.GetCurrent().GetScreenManager().CreateAsset("BlueprintBox", AnimationData.Type.Idle);
		}

		public void SetPosition(Vector3 q)
		{
			position = q;
			dirty = true;
		}

		public void SetText(string q)
		{
			if (text != q)
			{
				if (textTexture != null)
				{
					// The previous texture is disposed before a new one replaces it.
					textTexture.Dispose();
				}
				textTexture = Protocols.GameContext.GetCurrent().GetViewManager().RenderText(Protocols.GameContext.GetCurrent().GetScreenManager().Font(), q, new Microsoft.Xna.Framework.Color(this.GetTextColor()), 0.288f, null);
				((RenderTarget2D)textTexture.GetTexture()).Name = "BlueprintText.textTexture";
				dirty = true;
			}
		}

		public void Clear()
		{
			if (textTexture != null)
			{
				textTexture.Dispose();
				textTexture = null;
			}
		}

		private void UpdateTransform()
		{
			if (dirty && textTexture != null)
			{
				// 45 pixels map to one unit: a 90 by 45 texture scales the box to 2 by 1 before it
				// is moved to position.
				float scaleX = (float)textTexture.GetWidth() / 45f;
				float scaleY = (float)textTexture.GetHeight() / 45f;
				textTransform = Matrix.CreateScale(scaleX, scaleY, 1f) * Matrix.CreateTranslation(position);
				dirty = false;
			}
		}

		public void Draw(FrameContext q)
		{
			UpdateTransform();
			// Nothing is drawn before SetText or after Clear.
			if (textTexture != null)
			{
				blueprintBox.DrawWithMaterial(textTransform, textTexture, q.Input2, Permissions.None);
			}
		}
	}
}
