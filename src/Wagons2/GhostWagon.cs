/*
 * Defines a ghost-kind wagon that starts pinned and unsettled, serializes only the fields shared
 * by the wagon base, and shows a base value of 1 plus its level in its stats. HasMinimumLevel
 * checks requirements against the boosted level.
 */
using System.Collections.Generic;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;

namespace Wagons2
{
	public class GhostWagon : WagonBase
	{
		public GhostWagon() : base("GhostWagon_1", 1.6f, 0.75f, Switch.On)
		{
			this.Settled = false;
			this.renderState.Play(AnimationData.Type.IdleGhostWagon);
			this.Pinned = true;
			this.labelAnchor = new Vector3(0f, 0f, 1.125f);
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override ItemKind GetKind()
		{
			return ItemKind.Ghost;
		}

		public override string FormatDescription(string format)
		{
			return string.Format(format, 1);
		}

		public override List<Pair<string, string>> GetStats()
		{
			// A single stat row pairs the base "1" with "+" and the plain level, so a level-2
			// wagon shows "1" and "+2".
			return new List<Pair<string, string>>
			{
				PairFactory.Create<string, string>("1", "+" + this.GetLevel().ToString())
			};
		}

		public bool HasMinimumLevel(int level)
		{
			// Uses GetBoostedLevel(), not GetLevel(). With a boosted level of 2, requests for
			// levels 1 and 2 pass and 3 fails.
			return this.GetBoostedLevel() >= level;
		}
	}
}
