namespace Game.Terrain
{
	/// <summary>
	/// An object drawn in render layers: the replay view groups these by descending
	/// GetRenderLayer and draws each group twice, first the PlayCloseAnimation pass (stencil),
	/// then the PlayOpenAnimation pass (opaque).
	/// </summary>
	public interface IShopReceiver : Rendering.IRenderVisitor
	{
		int GetRenderLayer();

		void PlayCloseAnimation(Interop2.FrameContext frame);

		void PlayOpenAnimation(Interop2.FrameContext frame);
	}
}
