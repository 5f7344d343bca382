using Contracts;
using Microsoft.Xna.Framework;

namespace Support
{
	/// <summary>
	/// An entity a screenshot frames: where it stands and the model it shows.
	/// </summary>
	public interface ISceneItem
	{
		Vector3 GetPosition();

		ModelAsset GetModel();
	}
}
