/*
 * Floating countdown number drawn above its parent. SetProgress shows it only for progress
 * strictly between 0 and 1, and plays the Numbers_1 countdown animation in reverse of that
 * progress. It also caches a world transform, which GetBounds and drawing reuse. Drawing happens
 * in Remove; Add does nothing.
 */
using Callbacks;
using Components;
using Contracts;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Rendering;
using Scripting;

namespace Screens
{
	public class CountdownDisplay : SceneNode, IComposite, IAnimatable, IUpdatable, IRenderVisitor
	{
		private bool visible;

		private float lastFraction;

		private ModelAsset model;

		private Vector3 offset = Vector3.Zero;

		private Matrix transform;

		public CountdownDisplay() : base(false, Priority.Medium, Switch.Off)
		{
			this.model = global::Protocols.GameContext.GetCurrent().GetScreenManager().FindAsset("Numbers_1");
			this.model.Play(AnimationData.Type.Countdown);
			this.model.SetLooping(false);
			((SceneNode)this).SetPosition(new Vector3(2f, 2f, 2f));
		}

		public void SetProgress(float q)
		{
			// Both 0 and 1 hide the display.
			this.visible = (q > 0f && q < 1f);
			if (this.visible)
			{
				// The fractional part of the current frame drives the offset and position. If the
				// countdown had 10 frames, q 0.34 gives 3.4 and a fraction of 0.4. That yields
				// offset Z 1.7 and position 1.42 on each axis.
				float num = q * AnimationData.FrameCounts[AnimationData.Type.Countdown];
				float num2 = num - (float)((int)num);
				this.offset.Z = 1.5f + 0.5f * num2;
				((SceneNode)this).SetPosition(new Vector3(1.3f + 0.3f * num2));
				// The animation runs opposite to q, so q 0.34 shows it at 0.66.
				this.model.SetProgress(1f - q, true);
				// Built after SetPosition so it uses the new position. A parent is needed here.
				this.transform = (Matrix.CreateScale(scale) * Matrix.CreateTranslation(this.Parent.WorldPosition + position + this.offset));
				this.SetEnabled(false);
				this.lastFraction = num2;
			}
		}

		public BoundingBox GetBounds()
		{
			// Uses only the first frame's box, with its two corners moved by the cached transform.
			BoundingBox boundingBox = this.model.GetFrames()[0].GetBounds();
			return new BoundingBox(Vector3.Transform(boundingBox.Min, this.transform), Vector3.Transform(boundingBox.Max, this.transform));
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsStatic()
		{
			return false;
		}

		public void Remove(FrameContext q)
		{
			if (this.visible)
			{
				this.model.Draw(this.transform, q.Input2, Permissions.Combo12);
			}
		}

		public void Add(FrameContext q)
		{
		}
	}
}
