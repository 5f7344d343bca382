/*
 * A label/value row made of two Hint boxes placed side by side. The label box is always 6 wide and
 * the value box takes the rest of the row. SetPosition(size) resizes both boxes and re-places them
 * through SetEnabled, and setting Position2 re-places them directly. SetValue applies one kind to
 * both boxes. Destroy releases both boxes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Rendering;
using Discord;
using Interop2;
using Layout;
using Profiles;
using Presentation;
using Entities;
using Gameplay;
using Contracts;

namespace Screens
{
	public class ScoreRow : SceneNode, IPositioned, IEntityBehavior, IAnimatable, IUpdatable, IRenderVisitor
	{
		protected Hint labelBox, valueBox;
		private readonly MeshBuilder style;
		private const float HEADING_WIDTH = 6f;
		private const float HEADING_HEIGHT = 1.5f;

		public BoundingBox GetBounds()
		{
			return new BoundingBox(WorldPosition, WorldPosition + scale);
		}
		public MeshBuilder GetStaticMesh()
		{
			return style;
		}

		public Kind GetValue()
		{
			return valueBox.GetKind();
		}

		public void SetValue(Kind kind)
		{
			valueBox.SetKind(kind, false);
			labelBox.SetKind(kind, false);
		}

		public override Vector3 Position2
		{
			get => base.Position2;
			set
			{
				base.Position2 = value;
				arrangeBoxes();
			}
		}
		public override Vector3 Position() => base.Position();
		public override void SetPosition(Vector3 size)
		{
			base.SetPosition(size);
			// The row must be wider than the label. The default width of 12 gives a value box 6
			// wide, while any width of 6 or less throws.
			if(this.Position().X <= HEADING_WIDTH)
			{
				throw new System.Exception("Can't make whole element smaller than the label");
			}
			labelBox.SetSize(new Vector2(HEADING_WIDTH, scale.Y));
			valueBox.SetSize(new Vector2(scale.X - HEADING_WIDTH, scale.Y));
			this.SetEnabled(false);
		}

		public override void SetEnabled(bool enabled)
		{
			base.SetEnabled(enabled);
			arrangeBoxes();
		}

		private void arrangeBoxes()
		{
			labelBox.SetPosition(WorldPosition);
			// The value box starts HEADING_WIDTH to the right of the label.
			valueBox.SetPosition(WorldPosition + new Vector3(HEADING_WIDTH, 0, 0));
		}

		public void SetValueText(string text, Axis axis = Axis.Option1)
		{
			valueBox.SetAxis(axis);
			valueBox.SetText(text, null);
		}

		public void SetLabelText(string text, Axis axis = Axis.Option0)
		{
			labelBox.SetAxis(axis);
			labelBox.SetText(text, null);
		}

		public ScoreRow(Scripting.Switch mode = Scripting.Switch.Off) : base(false, Priority.Medium, mode)
		{
			labelBox = new Hint();
			valueBox = new Hint();
			labelBox.SetShowBackground(false);
			// Runs after both boxes exist because SetPosition sizes them. The default row is 12 ×
			// 1.5 × 1.
			this.SetPosition(new Vector3(HEADING_WIDTH * 2, HEADING_HEIGHT, 1));
		}

		public void Attach(GameModeBase mode)
		{
			(mode as Context).AddChild(this);
			base.Parent = (IMovable)mode;
		}

		public void PreDraw(FrameContext frame)
		{
		}

		public bool HasMatch(UpdateContext context, Predicate<Worker> filter)
		{
			// Only the value box is tested for workers, not the label.
			return valueBox.FindInside(context.Input.GetUnits(), BackActionButton.AsFilter(filter)) != null;
		}

		public void Draw(FrameContext frame)
		{
			// A removed row draws nothing.
			if (Removed)
				return;
			valueBox.Draw(frame);
			labelBox.Draw(frame);
		}
		public override void Destroy()
		{
			base.Destroy();
			// Releases each box that was created.
			if (valueBox != null)
				valueBox.Release();
			if (labelBox != null)
				labelBox.Release();
		}
	}
}
