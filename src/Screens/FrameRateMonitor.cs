using System;

namespace Screens
{
	/// <summary>
	/// Frame times of the last 120 updates (about two seconds): the longest one and the average
	/// rate, for the lobby's slow-host notice.
	/// </summary>
	public class FrameRateMonitor
	{
		private const int SampleCount = 120;

		private readonly float[] seconds = new float[SampleCount];

		private int next;

		private int count;

		public void AddSample(float elapsedSeconds)
		{
			this.seconds[this.next] = elapsedSeconds;
			this.next = (this.next + 1) % SampleCount;
			this.count = Math.Min(this.count + 1, SampleCount);
		}

		public float PeakMilliseconds()
		{
			float peak = 0f;
			for (int i = 0; i < this.count; i++)
			{
				peak = Math.Max(peak, this.seconds[i]);
			}

			return peak * 1000f;
		}

		/// <summary>
		/// Frames over the time they took; with no samples yet, 0.
		/// </summary>
		public float AverageFps()
		{
			float total = 0f;
			for (int i = 0; i < this.count; i++)
			{
				total += this.seconds[i];
			}

			return total > 0f ? this.count / total : 0f;
		}
	}
}
