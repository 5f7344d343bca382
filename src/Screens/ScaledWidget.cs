/*
 * Draws a titled box with a progress label under it, sized by the scale vector, which holds the
 * width, the title height plus one row for the progress label, and the depth. Every change of
 * position or scale goes through OnBehaviorDetached, which places the title at the world position
 * and the progress label one title height below. Initialize creates X and Y notifiers whose
 * setters change the position only when the value differs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Screens
{
	public class ScaledWidget : Presentation.SceneNode, Entities.IEntityBehavior, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor, Callbacks.IPositioned
	{
		private readonly Discord.MeshBuilder cellKey;

		protected Contracts.Hint TitleLabel;

		private Contracts.Hint progressLabel;

		private const float ProgressLabelHeight = 1f;

		protected float MinBarWidth = 2.5f;

		/// <summary>
		/// The scale accessors read and write the scale, and setting it lays the labels out again.
		/// </summary>
		public override Vector3 Position()
		{
			return scale;
		}

		public override void SetPosition(Vector3 value)
		{
			base.SetPosition(value);
			OnBehaviorDetached(this);
		}

		public BoundingBox GetBounds()
		{
			return new BoundingBox(WorldPosition, WorldPosition + Position());
		}

		public Discord.MeshBuilder GetStaticMesh()
		{
			return cellKey;
		}

		public override void Initialize()
		{
			base.Initialize();
			xNotifier = Callbacks.LqFactory.Create<float>(Callbacks.Priority.Medium, delegate (Scripting.Context context)
			{
				return (context as ScaledWidget).position.X;
			}, SetPositionX);
			yNotifier = Callbacks.LqFactory.Create<float>(Callbacks.Priority.Medium, (Scripting.Context context) => (context as ScaledWidget).position.Y, SetPositionY);
		}

		public ScaledWidget(bool showHint, float width, float height, string title, Scripting.Switch state) : base(false, Callbacks.Priority.Medium, state)
		{
			TitleLabel = new Contracts.Hint(showHint);
			progressLabel = new Contracts.Hint(showHint);
			// Height gets one extra row for the progress label: width 12 and height 3 give a scale
			// of 12 by 4.
			scale = new Vector3(width, height + 1f, 1f);
			TitleLabel.SetAlignment(Contracts.Hint.Alignment.BrT);
			TitleLabel.SetSize(new Vector2(width, height));
			TitleLabel.SetText(title, (List<Discord.Entry>)null);
			progressLabel.SetAlignment(Contracts.Hint.Alignment.BrT);
			progressLabel.SetSize(new Vector2(width, 1f));
			progressLabel.SetActive(true);
			OnBehaviorDetached(this);
		}

		/// <summary>
		/// The bar width is the title width scaled by current / total, with MinBarWidth as its
		/// floor: a 12-wide title at 3 / 12 gives 3, and at 1 / 12 gives 1, which is raised to 2.5.
		/// </summary>
		public void SetProgress(int current, int total)
		{
			float barWidth = TitleLabel.GetSize().X * (float)current / (float)total;
			if (barWidth <= MinBarWidth)
			{
				barWidth = MinBarWidth;
			}
			progressLabel.SetText($"{current} / {total}", (List<Discord.Entry>)null);
			progressLabel.SetSize(new Vector2(barWidth, 1f));
		}

		/// <summary>
		/// Places the title at WorldPosition and the progress label just under it, then calls
		/// SetEnabled(false); each position or scale change in this class calls it.
		/// </summary>
		public virtual void OnBehaviorDetached(Scripting.Context context)
		{
			TitleLabel.SetPosition(WorldPosition);
			progressLabel.SetPosition(TitleLabel.GetPosition() - new Vector3(0f, TitleLabel.GetSize().Y, 0f));
			SetEnabled(false);
		}

		public virtual void Draw(Interop2.FrameContext frame)
		{
			TitleLabel.Draw(frame);
			progressLabel.Draw(frame);
		}

		public void PreDraw(Interop2.FrameContext frame)
		{
		}

		/// <summary>
		/// Adds the widget as a child of the game mode, makes that mode its parent and lays it out
		/// again.
		/// </summary>
		public void Attach(Entities.GameModeBase gameMode)
		{
			((Scripting.Context)gameMode).AddChild(this);
			Parent = (Scripting.IMovable)gameMode;
			OnBehaviorDetached(this);
		}

		/// <summary>
		/// Applies a received X only when it differs from this widget's X, then rebuilds the matrix
		/// and the layout.
		/// </summary>
		private void SetPositionX(Scripting.Context context, float value)
		{
			if (position.X != value)
			{
				ScaledWidget widget = (context as ScaledWidget);
				widget.position.X = value;
				widget.InvalidateMatrix();
				widget.OnBehaviorDetached(this);
			}
		}

		private void SetPositionY(Scripting.Context context, float value)
		{
			if (position.Y != value)
			{
				ScaledWidget widget = (context as ScaledWidget);
				widget.position.Y = value;
				widget.InvalidateMatrix();
				widget.OnBehaviorDetached(this);
			}
		}
	}
}
