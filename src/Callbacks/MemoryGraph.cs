/*
 * Samples process memory and garbage-collection counts on every sixth Record call and stores them
 * in a static ring buffer of 43,200 entries. All of this state is static and shared by Record,
 * Draw and GetStatusText. Draw plots the history as three step lines, each divided by the largest
 * private-memory figure seen so far. DrawSeries walks back in time from the newest sample until
 * the panel width is used up.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Contracts;
using Protocols;
using Statistics;


namespace Callbacks;

public class MemoryGraph
{
	public struct MemorySample
	{
		public long PrivateMemory;

		public long UnmanagedMemory;

		public int GcCount;

		public float ElapsedSeconds;
	}

	private const float VerticalScale = 0.1f;

	private const float LeftMargin = 0.01f;

	private const float LineWidth = 0.0015f;

	private const int SampleInterval = 6;

	private static int Capacity = 43200;

	/// <summary>
	/// Largest PrivateMemory recorded, used as the divisor for every plotted series.
	/// </summary>
	private static long peakPrivateMemory = 0L;

	public static MemorySample[] Samples = new MemorySample[Capacity];

	private static Process process = null;

	private static int writeIndex = 0;

	private static int frameCounter = 0;

	private static float labelOffset = 0f;

	public static void Record(GameTime gameTime)
	{
		if (frameCounter % SampleInterval == 0)
		{
			if (process == null)
			{
				process = Process.GetCurrentProcess();
			}
			// Process caches its figures, so Refresh is needed for each sample to be current.
			process.Refresh();
			Samples[writeIndex] = new MemorySample
			{
				PrivateMemory = process.PrivateMemorySize64,
				UnmanagedMemory = process.PrivateMemorySize64 - GC.GetTotalMemory(false),
				GcCount = GC.CollectionCount(0) * 1000000 + GC.CollectionCount(GC.MaxGeneration),
				ElapsedSeconds = (float)gameTime.TotalGameTime.TotalSeconds
			};
			peakPrivateMemory = Math.Max(peakPrivateMemory, Samples[writeIndex].PrivateMemory);
			writeIndex++;
			if (writeIndex == Capacity)
			{
				writeIndex = 0;
			}
		}
		frameCounter++;
	}

	public static void Draw(OverlayRenderer renderer, Vector2 position)
	{
		renderer.DrawOverlayTarget(null, null);
		renderer.DrawScaledTexture(Vector2.Zero, new Vector2(0.22f, 0.120000005f), position, MenuFactory2.OverlayColor);
		// Labels stack downward 0.03 apart and start again from the top on every draw.
		labelOffset = 0f;
		DrawSeries(sample => (float)sample.UnmanagedMemory / (float)peakPrivateMemory, position, Color.Blue, renderer, "Free");
		DrawSeries(sample => (float)sample.PrivateMemory / (float)peakPrivateMemory, position, Color.Green, renderer, "Heap");
		DrawSeries(sample => (float)(sample.PrivateMemory - sample.UnmanagedMemory) / (float)peakPrivateMemory, position, Color.Red, renderer, "Used");
		renderer.EndBatch();
	}

	private static void DrawSeries(Func<MemorySample, float> selector, Vector2 position, Color color, OverlayRenderer renderer, string label)
	{
		renderer.DrawStringAlignedColored(label, new Vector2(0f, labelOffset), position, GameContext.GetCurrent().GetScreenManager().Font(), 0.0002f, color, Axis.Option0);
		labelOffset += 0.03f;
		// With writeIndex at zero, only the label is drawn.
		if (writeIndex <= 0)
		{
			return;
		}
		float left = position.X + LeftMargin;
		position += new Vector2(0.21000001f, 0.11f);
		int index = writeIndex - 1;
		float previous = selector(Samples[index]);
		float previousTime = Samples[index].ElapsedSeconds;
		// Stops after a full lap of the ring if neither break below fires first.
		while (index != writeIndex)
		{
			// The post-decrement makes the first pass reuse the starting sample, which gives a
			// zero-width step.
			MemorySample sample = Samples[index--];
			if (index < 0)
			{
				index = Capacity - 1;
			}
			float value = selector(sample);
			// One second of game time is 1/300 panel units, so the 0.20-wide plot spans 60
			// seconds.
			float width = (previousTime - sample.ElapsedSeconds) * 0.0033333334f;
			if (position.X - width < left)
			{
				// The last step is cut at the margin and its value interpolated: if 30% of it
				// fits, the level moves 30% of the way to the new value.
				float fraction = Math.Abs((position.X - left) / width);
				value = previous + (value - previous) * fraction;
				width = position.X - left;
			}
			renderer.DrawLine(new Vector2(0f, -previous * VerticalScale), new Vector2(0f, -value * VerticalScale), LineWidth, position, color);
			renderer.DrawLine(new Vector2(0f, -value * VerticalScale), new Vector2(-width, -value * VerticalScale), LineWidth, position, color);
			position.X -= width;
			// A zero time marks an unwritten slot or the first game frame, so the history ends
			// there.
			if (position.X < left + 1e-10 || sample.ElapsedSeconds == 0f)
			{
				break;
			}
			previous = value;
			previousTime = sample.ElapsedSeconds;
		}
	}

	internal static string GetStatusText()
	{
		// Before any sample has been taken, slot zero holds all zeros.
		int index = Math.Max(0, writeIndex - 1);
		MemorySample sample = Samples[index];
		return $"GC Number {sample.GcCount} Memory  {sample.UnmanagedMemory}/{sample.PrivateMemory} ";
	}
}
