/*
 * A variant of SpeedGauge that shows the train's forward force and, while a worker is placing a
 * LimitedWagon, the change to the force of the next step. It reports itself as disabled, inherits
 * Prepare and the binding setup unchanged, and draws through DrawBase so that SpeedGauge.Draw does
 * not overwrite its text.
 */
using System;
using System.Linq;
using Callbacks;
using Statistics;
using Scripting;
using Interop2;
using Profiles;
using Entities;
using Gameplay;
using Wagons;
using Contracts;
using Microsoft.Xna.Framework;

namespace Screens
{
	public class ProjectedSpeedGauge : SpeedGauge
	{
		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(SpeedValueBinding, SpeedDeltaBinding, TargetBinding, (Sender)ModeSource, (Sender)Slot);
		}

		public override bool IsEnabled()
		{
			return false;
		}

		public ProjectedSpeedGauge(Mode q)
			: base(q)
		{
		}

		/// <summary>
		/// With a forward force of 0.3 and a next-step force of 0.35, the delta is 0.05, so the
		/// text reads ".300 + .050 m/s". Without a projection source, the delta is 0 and only the
		/// value is shown.
		/// </summary>
		public override void Apply(UpdateContext q)
		{
			if (GetTarget() == null)
			{
				return;
			}
			GetTarget().GetTrainClass();
			float r = GetTarget().GetForwardForce();
			float s = 0f;
			if (q.Input.GetUnits().Any(ProjectedGaugeCache.ControlPredicate ?? (ProjectedGaugeCache.ControlPredicate = new Func<Worker, bool>(ProjectedGaugeCache.PredicateInstance.IsProjectionSource))))
			{
				s = GetTarget().GetNextStepForce() - r;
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

		/// <summary>
		/// Unlike the base Draw, this shows the delta without requiring a locomotive. It ends in
		/// DrawBase, which skips SpeedGauge.Draw and its own SetText.
		/// </summary>
		public override Vector2 Draw(FrameContext q, float r, Vector2 s, Vector2 u)
		{
			if (GetTarget() != null && SpeedDelta != 0f)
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
			return DrawBase(q, r, s, u);
		}

		[Serializable]
		private sealed class ProjectedGaugeCache
		{
			public static Func<Worker, bool> ControlPredicate;

			public static readonly ProjectedGaugeCache PredicateInstance;

			static ProjectedGaugeCache()
			{
				PredicateInstance = new ProjectedGaugeCache();
			}

			public ProjectedGaugeCache()
			{
			}

			/// <summary>
			/// A worker counts as a projection source when it holds a WorldEntity and its carried
			/// item is a LimitedWagon.
			/// </summary>
			internal bool IsProjectionSource(Worker q)
			{
				return q.FindChild<WorldEntity>() != null && q.GetCarriedItem() is LimitedWagon;
			}
		}
	}
}
