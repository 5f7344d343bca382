namespace Game.Terrain
{
	/// <summary>
	/// An object the replay view draws in render layers: it groups these by descending
	/// GetRenderLayer and draws each group twice, first the PlayCloseAnimation pass (stencil),
	/// then the PlayOpenAnimation pass (opaque). The members come from IEntityMover.
	/// </summary>
	public interface IShopReceiver : Rendering.IRenderVisitor, Entities.IEntityMover
	{
	}
}
