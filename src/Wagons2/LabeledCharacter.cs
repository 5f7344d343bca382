/*
 * A Character that is always movable and solid and carries two synced values, a long and a label
 * string. labelSignal's setter goes through UpdateLabel, so a received label rebuilds the view the
 * same way ShowLabel does locally.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Gameplay;
using Interop2;
using Profiles;
using Scripting;
using Support;

namespace Wagons2
{
	public class LabeledCharacter : Character
	{
		protected Sender labelSignal;

		protected Sender valueSignal;

		protected long syncedValue;

		private string label;

		public FadeTransition labelView;

		public override bool IsMovable
		{
			get { return true; }
		}

		public override bool IsSolid
		{
			get { return true; }
		}

		protected string GetLabelText()
		{
			return label;
		}

		protected void UpdateLabel(string text)
		{
			// Unchanged text does nothing. A change calls labelSignal.Remove and destroys any old
			// view. Null or empty text leaves no label; otherwise a new emoji label is attached at
			// labelOffset.
			if (label != text)
			{
				label = text;
				labelSignal.Remove(this);
				if (string.IsNullOrEmpty(label))
				{
					if (labelView != null)
					{
						labelView.Destroy(false);
					}
					return;
				}
				if (labelView != null)
				{
					labelView.Destroy(false);
				}
				labelView = LabelFactory.CreateEmojiLabel(label);
				labelView.BaseOffset = labelOffset;
				Attach(labelView);
			}
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(valueSignal, labelSignal, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override void Initialize()
		{
			base.Initialize();
			// Both signals take animationClock as their first argument, and the long's setter only
			// stores the value.
			valueSignal = LqFactory.Create<long>(animationClock, (Context entity) => (entity as LabeledCharacter).syncedValue, delegate(Context entity, long value)
			{
				(entity as LabeledCharacter).syncedValue = value;
			});
			labelSignal = LqFactory.Create<string>(animationClock, (Context entity) => (entity as LabeledCharacter).GetLabelText(), delegate(Context entity, string value)
			{
				(entity as LabeledCharacter).UpdateLabel(value);
			});
		}

		protected Vector3 labelOffset = new Vector3(-0.53f, -0.25f, 2.5f);

		public LabeledCharacter(Kind kind)
			: base(kind)
		{
		}

		public void ShowLabel(string text)
		{
			UpdateLabel(text);
		}
	}
}
