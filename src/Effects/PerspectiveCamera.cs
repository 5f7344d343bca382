/*
 * Perspective camera with a 45-degree vertical field of view and near and far planes at 1 and 30,
 * rebuilt from the viewport aspect in OnViewChanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;

namespace Effects
{
	public class PerspectiveCamera : CameraBase
	{
		public PerspectiveCamera(GraphicsDevice graphicsDevice) : base(graphicsDevice)
		{
			this.OnViewChanged();
			this.SetLookDirection(new Vector3(0f, 0.5f, -1f));
			this.SetHorizontalAxis(new Vector3(0f, 0f, 1f));
		}

		public override void OnViewChanged()
		{
			this.SetProjection(Matrix.CreatePerspectiveFieldOfView(0.7853982f, this.graphicsDevice.Viewport.AspectRatio, 1f, 30f));
		}
	}
}
