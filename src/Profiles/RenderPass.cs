/*
 * Subclasses draw into the batcher's overlay target through DrawContent; Draw clears that overlay
 * first and afterwards presents it onto the given target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Statistics;
using Support;

namespace Profiles
{
	public abstract class RenderPass : IScreen
	{
		public abstract void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime);

		public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime)
		{
			renderer.Batcher.ClearOverlay();
			this.DrawContent(renderer.Batcher.OverlayTarget, renderer, gameTime);
			renderer.Batcher.PresentOverlay(target);
		}
	}
}
