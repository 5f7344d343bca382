using Callbacks;
using Components;
using Contracts;
using Microsoft.Xna.Framework;
using Scripting;

namespace Game.Terrain
{
	/// <summary>
	/// A bridge laid on a crater tile. Workers can cross the tile while it is there, and track or
	/// tools put down on the tile are placed on the bridge. It looks like the bridge of its layer's
	/// kind; until a layer is set, a bridge over walkable ground is wooden and any other is iron.
	/// </summary>
	public class BridgeSupport : SceneObject, Statistics.IStatisticsSource
	{
		public BridgeSupport() : this(true)
		{
		}

		public BridgeSupport(bool walkable) : base(false, Priority.High, Switch.On)
		{
			this.renderState = this.GetPrimaryService().LoadModel((walkable ? Kind.Option0 : Kind.Option4).GetBridgeName());
		}

		protected override void ApplyTerrain()
		{
			this.renderState = this.GetPrimaryService().LoadModel(this.GetLayer().GetBridgeName());
		}

		/// <summary>
		/// The object on top (a track laid over the crater), which the map's track lookups take.
		/// </summary>
		public SceneObject GetParent()
		{
			return this.FindChild<SceneObject>();
		}

		/// <summary>
		/// Takes one object on top; with simulate set it only reports whether it would.
		/// </summary>
		public override bool TryLink(SceneObject item, bool simulate)
		{
			if (item == null || item == this || this.FindChild<SceneObject>() != null)
			{
				return false;
			}
			if (!simulate)
			{
				item.Parent = this;
			}
			return true;
		}

		/// <summary>
		/// What is put on the bridge stands on its middle, as on the other holders (a piece laid by
		/// a worker comes with its place in the world).
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			foreach (SceneObject item in this.GetChildren<SceneObject>())
			{
				item.Position2 = Vector3.Zero;
			}
		}
	}
}
