/*
 * Popup render pass that stores a replay screen and a track map from its constructor; its update
 * only calls the base update, and its draw step renders nothing.
 */
namespace Entities
{
	public class BlankScreen : Profiles.RenderPass
	{
		private Profiles.ReplayScreen replayScreen;

		private TrackMap trackMap;

		public BlankScreen(Profiles.ReplayScreen replay, TrackMap map)
		{
			IsPopup = true;
			replayScreen = replay;
			trackMap = map;
		}

		public override void Update(Microsoft.Xna.Framework.GameTime q)
		{
			base.Update(q);
		}

		public override void DrawContent(Microsoft.Xna.Framework.Graphics.RenderTarget2D q, Support.BlueprintRenderer r, Microsoft.Xna.Framework.GameTime s)
		{
			_ = r.Batcher;
		}
	}
}
