/*
 * A HUD countdown that shows RemainingSeconds formatted by TimeFormatter and turns from neutral to
 * caution to warning over the last minute. Prepare chooses the tint and Draw refreshes the text
 * each frame.
 */
using System;
using Protocols;
using Statistics;
using Rendering;
using Layout;
using Profiles;
using Discord;
using Interop2;
using Microsoft.Xna.Framework;

namespace Entities
{
	public class TimeGauge : TextWidget, IRenderContext
	{
		public static Color WarningColor;

		private static Color NeutralColor;

		public static Color CautionColor;

		/// <summary>
		/// Set from outside. The constructor shows a formatted 1200 until the first draw replaces
		/// it.
		/// </summary>
		public int RemainingSeconds;

		public override void Serialize(ref Callbacks.LqBuffer q)
		{
			q.Append(Slot);
		}

		static TimeGauge()
		{
			WarningColor = new Color(219, 72, 46, 180);
			NeutralColor = new Color(30, 30, 30, 180);
			CautionColor = new Color(238, 183, 23, 180);
			float q = WarningColor.A / 255f;
			WarningColor = new Color(WarningColor.ToVector3() - (1f - q) * AssetLibrary.shadowColor.ToVector3());
			WarningColor.A = (byte)(q * 255f);
			float r = WarningColor.A / 255f;
			CautionColor = new Color(CautionColor.ToVector3() - (1f - r) * AssetLibrary.shadowColor.ToVector3());
			CautionColor.A = (byte)(r * 255f);
		}

		public override bool IsEnabled()
		{
			return true;
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public TimeGauge()
		{
			SetShadowText(Strings.GetText(Strings.Instance.Time).ToUpperInvariant());
			SetText(TimeFormatter.FormatMinutes(1200));
		}

		public Vector2 DrawBase(FrameContext q, float r, Vector2 s, Vector2 t)
		{
			return base.Draw(q, r, s, t);
		}

		public override Vector2 Draw(FrameContext q, float r, Vector2 s, Vector2 t)
		{
			SetText(TimeFormatter.FormatMinutes(RemainingSeconds));
			return base.Draw(q, r, s, t);
		}

		public void Prepare(UpdateContext q)
		{
			if (Removed)
			{
				return;
			}
			// At 60 seconds or less the tint moves from caution at 60 to warning at 0. For
			// example, 30 seconds gives 0.5, halfway between the two, and negative values clamp to
			// full warning.
			if (RemainingSeconds <= 60f)
			{
				float r = (float)System.Math.Max((float)RemainingSeconds / 60f, 0f);
				tint = Color.Lerp(WarningColor, CautionColor, r);
				return;
			}
			tint = NeutralColor;
		}
	}
}
