/*
 * A HUD gauge that shows a train's speed, optionally with a signed delta, and tints itself by how
 * far that speed lies inside a range set by the number of workers. Apply reads forces from the
 * target Train into SpeedValue and SpeedDelta. Prepare maps them onto the range from GetSpeedRange
 * to choose a tint and IsWarning, and Draw formats the text. The speed, delta and target fields
 * each have a binding built in Initialize, and ModeSource carries the mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protocols;
using Statistics;
using Callbacks;
using Interop2;
using Profiles;
using Layout;
using Rendering;
using Scripting;
using Effects;
using Components;
using Gameplay;
using Wagons;
using Contracts;
using Microsoft.Xna.Framework;

namespace Entities
{
	public class SpeedGauge : TextWidget, IMovement, IUpdatable, IRenderContext
	{
		public static Color WarningColor;

		private static Color NeutralColor;

		public static Color CautionColor;

		private Train target;

		/// <summary>
		/// Set by Prepare: it becomes true only when the speed is within or above the range and the
		/// first wagon is in the zoom area. It is cleared when a worker carries a Locomotive on
		/// layer Option8.
		/// </summary>
		public bool IsWarning;

		protected float SpeedValue;

		protected float SpeedDelta;

		protected Sender SpeedValueBinding;

		protected Sender SpeedDeltaBinding;

		protected Sender TargetBinding;

		/// <summary>
		/// Prepare reads the mode from here rather than from the mode field, and only a master
		/// instance writes the field's value into it.
		/// </summary>
		protected TrackedValue<byte> ModeSource;

		private Contracts.Mode mode;

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(SpeedValueBinding, SpeedDeltaBinding, TargetBinding, (Sender)ModeSource, (Sender)Slot);
		}

		/// <summary>
		/// Applies the same channel reduction and alpha restore as MiningSpeedGauge to the warning
		/// and caution colours.
		/// </summary>
		static SpeedGauge()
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

		public Train GetTarget()
		{
			return target;
		}

		public void SetTarget(Train q)
		{
			target = q;
			// Calls Remove on TargetBinding even when the same train is set again.
			TargetBinding.Remove(this);
		}

		public override void Initialize()
		{
			base.Initialize();
			// TargetBinding differs from the others: it is made by NetSerializers and resolves a
			// Train from an id through FindById.
			SpeedValueBinding = LqFactory.Create<float>(Priority.High, SpeedGaugeCache.SpeedValueGetter ?? (SpeedGaugeCache.SpeedValueGetter = new ValueFactory<float>(SpeedGaugeCache.Instance.ReadSpeedValue)), SpeedGaugeCache.SpeedValueSetter ?? (SpeedGaugeCache.SpeedValueSetter = new ItemHandler<float>(SpeedGaugeCache.Instance.WriteSpeedValue)));
			SpeedDeltaBinding = LqFactory.Create<float>(Priority.High, SpeedGaugeCache.SpeedDeltaGetter ?? (SpeedGaugeCache.SpeedDeltaGetter = new ValueFactory<float>(SpeedGaugeCache.Instance.ReadSpeedDelta)), SpeedGaugeCache.SpeedDeltaSetter ?? (SpeedGaugeCache.SpeedDeltaSetter = new ItemHandler<float>(SpeedGaugeCache.Instance.WriteSpeedDelta)));
			TargetBinding = NetSerializers.CreateSender<Train>(Priority.High, SpeedGaugeCache.TargetGetter ?? (SpeedGaugeCache.TargetGetter = new ValueFactory<Train>(SpeedGaugeCache.Instance.ReadTarget)), SpeedGaugeCache.TargetSetter ?? (SpeedGaugeCache.TargetSetter = new ItemHandler<Train>(SpeedGaugeCache.Instance.WriteTarget)), new Func<int, Context>(FindById));
			ModeSource = LqFactory.Create<byte>(Priority.High);
			if (IsMaster)
			{
				ModeSource.Set((byte)mode, this);
			}
		}

		public SpeedGauge(Contracts.Mode q)
		{
			SetShadowText(Strings.GetText(Strings.Instance.Speed).ToUpperInvariant());
			mode = q;
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		/// <summary>
		/// By default the value is the stop force and the delta is the stop force minus the braking
		/// force. A locomotive swaps the value for the braking force, and any worker holding a
		/// non-linked Locomotive overrides both with the maximum power force and a zero delta.
		/// Remove is called on a binding only when its value actually changes.
		/// </summary>
		public virtual void Apply(UpdateContext q)
		{
			if (GetTarget() == null)
			{
				return;
			}
			GetTarget().GetTrainClass();
			float r = GetTarget().GetStopForce();
			float s = GetTarget().GetStopForce() - GetTarget().GetBrakingForce();
			if (GetTarget().HasLocomotive())
			{
				r = GetTarget().GetBrakingForce();
			}
			if (q.Input.GetUnits().Any(SpeedGaugeCache.HasControlPredicate ?? (SpeedGaugeCache.HasControlPredicate = new Func<Worker, bool>(SpeedGaugeCache.Instance.IsControlSource))))
			{
				r = GetTarget().GetMaxPowerForce();
				s = 0f;
			}
			if (SpeedValue != r)
			{
				SpeedValue = r;
				SpeedValueBinding.Remove(this);
			}
			if (SpeedDelta != s)
			{
				SpeedDelta = s;
				SpeedDeltaBinding.Remove(this);
			}
		}

		public Vector2 DrawBase(FrameContext q, float r, Vector2 s, Vector2 u)
		{
			return base.Draw(q, r, s, u);
		}

		public override Vector2 Draw(FrameContext q, float r, Vector2 s, Vector2 u)
		{
			// The delta is shown only for a target with a locomotive. The "#.000" format drops a
			// leading zero, so 0.5 prints as ".500" and 1.25 as "1.250".
			if (GetTarget() != null && GetTarget().HasLocomotive() && SpeedDelta != 0f)
			{
				if (SpeedDelta > 0f)
				{
					SetText(string.Format("{0:#.000} + {1:#.000} m/s", SpeedValue, SpeedDelta));
				}
				else if (SpeedDelta < 0f)
				{
					SetText(string.Format("{0:#.000} - {1:#.000} m/s", SpeedValue, Math.Abs(SpeedDelta)));
				}
			}
			else
			{
				SetText(string.Format("{0:#.000}m/s", SpeedValue));
			}
			return base.Draw(q, r, s, u);
		}

		/// <summary>
		/// Base bounds come from the worker count: 0 gives 0.1 to 0.2, 1 gives 0.137 to 0.206, 2
		/// gives 0.17 to 0.259, 3 gives 0.22 to 0.343, and 4 or more gives 0.26 to 0.416. Both
		/// bounds are then shifted by the delay for the first track's train class minus the delay
		/// for Option1. Tracks must hold at least one entry, and r is not read.
		/// </summary>
		private void GetSpeedRange(UpdateContext q, Contracts.Mode r, out float s, out float u)
		{
			int v = q.Input.GetUnits().Count;
			float w = EndlessRougeScene.GetDelayFor(v, Kind.Option1);
			float x = EndlessRougeScene.GetDelayFor(v, q.Input.Tracks[0].GetTrainClass());
			s = 0.1f;
			if (v == 1)
			{
				s = 0.137f;
			}
			else if (v == 2)
			{
				s = 0.17f;
			}
			else if (v == 3)
			{
				s = 0.22f;
			}
			else if (v >= 4)
			{
				s = 0.26f;
			}
			u = 0.2f;
			if (v == 1)
			{
				u = 0.206f;
			}
			else if (v == 2)
			{
				u = 0.259f;
			}
			else if (v == 3)
			{
				u = 0.343f;
			}
			else if (v >= 4)
			{
				u = 0.416f;
			}
			s = s - w + x;
			u = u - w + x;
		}

		public void Prepare(UpdateContext q)
		{
			if (Removed)
			{
				return;
			}
			float r;
			float s;
			GetSpeedRange(q, (Contracts.Mode)ModeSource.Get(this), out r, out s);
			float u = SpeedValue;
			if (GetTarget() != null && GetTarget().HasLocomotive())
			{
				u += SpeedDelta;
			}
			// The speed's position in the range: with bounds 0.17 and 0.259 and a speed of 0.2145,
			// v is 0.0445 / 0.089 = 0.5, giving a tint halfway from caution to warning. Speeds
			// above the range are clamped to full warning, and speeds below it (v < 0) get the
			// neutral tint.
			float v = (u - r) / (s - r);
			if (v >= 0f && GetTarget() != null)
			{
				// The target's wagon list must be non-empty here.
				IsWarning = ((SceneObject)GetTarget().GetWagonList()[0]).IsInZoomArea;
				float x = (float)Math.Min(Math.Max(v, 0f), 1f);
				tint = Color.Lerp(CautionColor, WarningColor, x);
			}
			else
			{
				IsWarning = false;
				tint = NeutralColor;
			}
			if (IsWarning && q.Input != null)
			{
				for (int num = 0; num < q.Input.GetUnits().Count; num++)
				{
					if (q.Input.GetUnits()[num].GetCarriedItem() is Locomotive && ((SceneObject)(q.Input.GetUnits()[num].GetCarriedItem() as Locomotive)).GetLayer() == Kind.Option8)
					{
						IsWarning = false;
						return;
					}
				}
			}
		}

		[Serializable]
		private sealed class SpeedGaugeCache
		{
			public static ValueFactory<float> SpeedValueGetter;

			public static ItemHandler<float> SpeedValueSetter;

			public static ValueFactory<float> SpeedDeltaGetter;

			public static ItemHandler<float> SpeedDeltaSetter;

			public static ValueFactory<Train> TargetGetter;

			public static ItemHandler<Train> TargetSetter;

			public static Func<Worker, bool> HasControlPredicate;

			public static readonly SpeedGaugeCache Instance;

			static SpeedGaugeCache()
			{
				Instance = new SpeedGaugeCache();
			}

			public SpeedGaugeCache()
			{
			}

			internal float ReadSpeedValue(Context q)
			{
				return ((SpeedGauge)q).SpeedValue;
			}

			internal void WriteSpeedValue(Context q, float r)
			{
				((SpeedGauge)q).SpeedValue = r;
			}

			internal float ReadSpeedDelta(Context q)
			{
				return ((SpeedGauge)q).SpeedDelta;
			}

			internal void WriteSpeedDelta(Context q, float r)
			{
				((SpeedGauge)q).SpeedDelta = r;
			}

			internal Train ReadTarget(Context q)
			{
				return ((SpeedGauge)q).target;
			}

			internal void WriteTarget(Context q, Train r)
			{
				((SpeedGauge)q).SetTarget(r);
			}

			/// <summary>
			/// True for a worker whose Locomotive child exists and is not a LinkedLocomotive.
			/// </summary>
			internal bool IsControlSource(Worker q)
			{
				Locomotive locomotive = q.FindChild<Locomotive>();
				return locomotive != null && !(locomotive is LinkedLocomotive);
			}
		}
	}
}
