/*
 * Shows a localized, formatted string in a Hint text box tied to a scene node's size and position.
 * SetText stores a format, string id and optional entries, then RefreshText formats the looked-up
 * string into the box; calling RefreshText again re-reads the string. Draw skips Removed nodes and
 * Destroy releases the box.
 */
using System.Collections.Generic;
using Protocols;
using Contracts;
using Microsoft.Xna.Framework;
using Layout;
using Rendering;
using Interop2;
using Discord;
using Callbacks;
using Scripting;
using Presentation;
using Entities;

namespace Components
{
	public class TextEntity : SceneNode, IEntityBehavior, IAnimatable, IUpdatable, IRenderVisitor, IPositioned
	{
		protected Hint textBox;

		private string format;

		private Strings.Instance textId;

		private List<Entry> entries;

		private readonly MeshBuilder layer;

		public const float DefaultScale = 2f;

		public BoundingBox GetBounds()
		{
			// The box runs from WorldPosition to WorldPosition plus the inherited scale vector, so
			// scale acts as the extent.
			return new BoundingBox(WorldPosition, WorldPosition + scale);
		}

		public MeshBuilder GetStaticMesh()
		{
			return layer;
		}

		public override Vector3 GetPosition()
		{
			return Position2;
		}

		public override void Attach(Vector3 q)
		{
			Position2 = q;
			// The SetEnabled override also moves the text box to WorldPosition.
			SetEnabled(false);
		}

		public override Vector3 Position()
		{
			return base.Position();
		}

		public override void SetPosition(Vector3 q)
		{
			base.SetPosition(q);
			// Only scale's X and Y reach the box, read after the base call.
			textBox.SetSize(new Vector2(scale.X, scale.Y));
		}

		public TextEntity(Switch q = Switch.Off)
			: base(false, Priority.Medium, q)
		{
			textBox = new Hint();
			SetPosition(new Vector3(7f, 2f, 1f));
		}

		public Hint GetTextBox()
		{
			return textBox;
		}

		public void Attach(Hint.Alignment q)
		{
			textBox.SetAlignment(q);
			SetPosition(new Vector3(textBox.GetSize(), 1f));
		}

		public void Attach(GameModeBase q)
		{
			((Context)q).AddChild((Context)this);
			Parent = (IMovable)q;
		}

		public override void SetEnabled(bool q)
		{
			textBox.SetPosition(WorldPosition);
			base.SetEnabled(q);
		}

		public void SetText(Strings.Instance q, string r, Axis s = Axis.Option0, List<Entry> t = null)
		{
			if (r == null)
			{
				// A null format becomes "{0}", so the looked-up string is shown unchanged.
				r = "{0}";
			}
			textBox.SetAxis(s);
			format = r;
			textId = q;
			entries = t;
			RefreshText();
		}

		public void RefreshText()
		{
			// format stays null until SetText runs, so earlier calls do nothing.
			if (format != null)
			{
				textBox.SetText(string.Format(format, Strings.GetText(textId)), entries);
			}
		}

		public virtual void PreDraw(FrameContext q)
		{
		}

		public virtual void Draw(FrameContext q)
		{
			if (!Removed)
			{
				textBox.Draw(q);
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			if (textBox != null)
			{
				textBox.Release();
			}
		}
	}
}
