/*
 * Polls two conditions on every update and, only when either result differs from the previous
 * poll, selects switch index 2 if the second holds, 1 if only the first holds, and 0 otherwise,
 * before the base group updates.
 */
using System;
using Callbacks;
using Microsoft.Xna.Framework;
using Presentation;

namespace Game.Terrain
{
	internal class StateWatcher : SwitchGroup
	{
		public StateWatcher(Func<bool> firstCondition, Func<bool> secondCondition)
		{
			this.firstCondition = firstCondition;
			this.secondCondition = secondCondition;
		}

		public override bool Update(GameTime gameTime, Controller controller)
		{
			bool flag = this.secondCondition();
			bool flag2 = this.firstCondition();
			if (flag != this.lastSecond || flag2 != this.lastFirst)
			{
				this.lastSecond = flag;
				this.lastFirst = flag2;
				if (flag)
				{
					this.SelectIndex(2);
				}
				else if (flag2)
				{
					this.SelectIndex(1);
				}
				else
				{
					this.SelectIndex(0);
				}
				// Reset runs only after a change of index and only when SwitchEnableSizeMatch is
				// false.
				if (!this.SwitchEnableSizeMatch)
				{
					this.Reset();
				}
			}
			return base.Update(gameTime, controller);
		}

		/// <summary>
		/// Both cached results start false, so the first Update selects nothing unless a condition
		/// is already true.
		/// </summary>
		private bool lastFirst;

		private bool lastSecond;

		private Func<bool> firstCondition;

		private Func<bool> secondCondition;
	}
}
