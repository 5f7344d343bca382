/*
 * A HUD label whose text is an icon looked up by name, with a float value carried through the
 * widget's opacity field. The icon name and the value each have a binding built in Initialize, and
 * changes to either call Remove on its binding.
 */
using System;
using System.Collections.Generic;
using Protocols;
using Statistics;
using Callbacks;
using Interop2;
using Profiles;
using Layout;
using Scripting;
using Contracts;
using Microsoft.Xna.Framework;

namespace Entities
{
	public class ValueLabel : TextWidget
	{
		private Sender IconBinding;

		private Sender ValueBinding;

		private string iconName;

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(ValueBinding, IconBinding, (Sender)Slot);
		}

		public override bool IsEnabled()
		{
			return true;
		}

		/// <summary>
		/// The value and the opacity are the same field, so setting the value also changes how
		/// transparent the label draws.
		/// </summary>
		public float GetValue()
		{
			return opacity;
		}

		/// <summary>
		/// Stores q as the value and calls Remove on ValueBinding, even when q has not changed.
		/// </summary>
		public void MeasureWidth(float q)
		{
			opacity = q;
			ValueBinding.Remove(this);
		}

		private string GetIconName()
		{
			return iconName;
		}

		/// <summary>
		/// Only a new name has any effect. A null or empty name rebuilds no segments, so the
		/// previous icon stays visible, but the name is stored and Remove is still called on
		/// IconBinding.
		/// </summary>
		private void SetIconName(string q)
		{
			if (q != iconName)
			{
				iconName = q;
				if (!string.IsNullOrEmpty(iconName))
				{
					SetSegments(new[] { Strings.BuildPromptFromBindings("\uE000", new List<SpriteAnimation> { GameContext.GetCurrent().GetScreenManager().FindNode(iconName) }) });
				}
				IconBinding.Remove(this);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			IconBinding = LqFactory.Create<string>(Priority.High, ValueLabelCache.TextGetter ?? (ValueLabelCache.TextGetter = new ValueFactory<string>(ValueLabelCache.Instance.ReadText)), ValueLabelCache.TextSetter ?? (ValueLabelCache.TextSetter = new ItemHandler<string>(ValueLabelCache.Instance.WriteText)));
			ValueBinding = LqFactory.Create<float>(Priority.High, ValueLabelCache.ValueGetter ?? (ValueLabelCache.ValueGetter = new ValueFactory<float>(ValueLabelCache.Instance.ReadValue)), ValueLabelCache.ValueSetter ?? (ValueLabelCache.ValueSetter = new ItemHandler<float>(ValueLabelCache.Instance.WriteValue)));
		}

		/// <summary>
		/// The string is treated as an icon node name, not as shadow text.
		/// </summary>
		public void SetShadowText(string q)
		{
			SetIconName(q);
		}

		public override Vector2 Draw(FrameContext q, float r, Vector2 s, Vector2 t)
		{
			return base.Draw(q, r, s, t);
		}

		public void Update(UpdateContext q)
		{
		}

		/// <summary>
		/// Accessors for the two bindings. Each casts its Context to ValueLabel, and the value
		/// accessors read and write opacity directly.
		/// </summary>
		[Serializable]
		private sealed class ValueLabelCache
		{
			public static ValueFactory<string> TextGetter;

			public static ItemHandler<string> TextSetter;

			public static ValueFactory<float> ValueGetter;

			public static ItemHandler<float> ValueSetter;

			public static readonly ValueLabelCache Instance;

			static ValueLabelCache()
			{
				Instance = new ValueLabelCache();
			}

			public ValueLabelCache()
			{
			}

			internal string ReadText(Context q)
			{
				return ((ValueLabel)q).GetIconName();
			}

			internal void WriteText(Context q, string r)
			{
				((ValueLabel)q).SetIconName(r);
			}

			internal float ReadValue(Context q)
			{
				return ((ValueLabel)q).opacity;
			}

			internal void WriteValue(Context q, float r)
			{
				((ValueLabel)q).opacity = r;
			}
		}
	}
}
