/*
 * A HUD gauge that shows MiningRate as a whole-number percentage under an upper-case label. Its
 * colours are computed once in the static constructor, but no member shown here assigns them to
 * the tint.
 */
using System;
using Protocols;
using Statistics;
using Rendering;
using Layout;
using Profiles;
using Interop2;
using Microsoft.Xna.Framework;

namespace Entities
{
	public class MiningSpeedGauge : TextWidget, IRenderContext
	{
		public static Color WarningColor;

		private static Color NeutralColor;

		public static Color CautionColor;

		public float MiningRate;

		public override void Serialize(ref Callbacks.LqBuffer q)
		{
			q.Append(Slot);
		}

		static MiningSpeedGauge()
		{
			WarningColor = new Color(219, 72, 46, 180);
			NeutralColor = new Color(30, 30, 30, 180);
			CautionColor = new Color(238, 183, 23, 180);
			// Uses the same premultiply as SpeedGauge; the colours are worked out but Prepare
			// leaves the tint alone.
			float q = WarningColor.A / 255f;
			WarningColor = new Color(WarningColor.ToVector3() - (1f - q) * AssetLibrary.shadowColor.ToVector3());
			// A Color built from a Vector3 has full alpha, so the original alpha is written back.
			// Caution also takes its alpha from the already rebuilt Warning colour.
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

		public MiningSpeedGauge()
		{
			SetShadowText(Strings.GetText(Strings.Instance.MiningSpeed).ToUpperInvariant());
			SetText("100%");
		}

		public Vector2 DrawBase(FrameContext q, float r, Vector2 s, Vector2 t)
		{
			return base.Draw(q, r, s, t);
		}

		public override Vector2 Draw(FrameContext q, float r, Vector2 s, Vector2 t)
		{
			// The rate is scaled and rounded. For example, 1.25 becomes 125 and is shown as
			// "125%".
			SetText(((int)Math.Round((double)(MiningRate * 100f))).ToString() + "%");
			return base.Draw(q, r, s, t);
		}

		public void Prepare(UpdateContext q)
		{
		}
	}
}
