using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Callbacks;
using Protocols;

namespace Statistics
{
	/// <summary>
	/// A one-shot callback that runs once its countdown expires, held in a static pending set.
	/// </summary>
	public class ScheduledCallback
	{
		private Action callback;

		private Countdown countdown;

		private ScheduledCallback(float q, Action r)
		{
			this.countdown = new Countdown(q, Priority.Low, null, false);
			this.callback = r;
		}

		public void Restart()
		{
			this.countdown.Start();
		}

		/// <summary>
		/// Returns true once it has fired, so UpdateAll can drop it.
		/// </summary>
		private bool Tick(GameTime q)
		{
			this.countdown.Update(q);
			if (this.countdown.IsExpired)
			{
				this.callback();
				return true;
			}
			return false;
		}

		public void Cancel()
		{
			ScheduledCallback.Remove(this);
		}

		public bool IsExpired()
		{
			return this.countdown.IsRunning;
		}

		public static ScheduledCallback Schedule(float q, Action r)
		{
			ScheduledCallback callback = new ScheduledCallback(q, r);
			callback.Restart();
			ScheduledCallback.pending.Add(callback);
			return callback;
		}

		/// <summary>
		/// Removals are collected first, because the set cannot change while it is being
		/// enumerated. The loop walks a copy, so a callback may schedule or cancel others during
		/// Tick; one cancelled earlier in the same pass no longer fires.
		/// </summary>
		public static void UpdateAll(GameTime q)
		{
			List<ScheduledCallback> list = new List<ScheduledCallback>();
			foreach (ScheduledCallback current in new List<ScheduledCallback>(ScheduledCallback.pending))
			{
				if (ScheduledCallback.pending.Contains(current) && current.Tick(q))
				{
					list.Add(current);
				}
			}
			foreach (ScheduledCallback current2 in list)
			{
				ScheduledCallback.pending.Remove(current2);
			}
		}

		public static void Remove(ScheduledCallback q)
		{
			ScheduledCallback.pending.Remove(q);
		}

		private static HashSet<ScheduledCallback> pending = new HashSet<ScheduledCallback>();
	}
}
