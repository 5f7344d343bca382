/*
 * Measures wall-clock time between successive RecordFrame calls, turns it into frames per second,
 * and keeps the last 60 rates in a ring buffer; timing comes only from DateTime ticks. Every tenth
 * frame the newest ten rates are condensed into a group, normalised against 60 fps and stored in a
 * second ring of 50 groups. DrawGraph plots those groups as four step lines running right to left.
 * Once more than 60 frames have been seen, each call also refreshes the public min, max and mean
 * fields from the full rate buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Contracts;
using Statistics;


namespace Callbacks;

internal sealed class FrameTimeGraph
{
	private const int SampleCount = 60;

	private const int GroupSize = 10;

	private const int GroupCount = 50;

	private const float VerticalScale = 0.1f;

	private const float LeftMargin = 0.01f;

	private const float TargetFrameRate = 60f;

	private const float LineWidth = 0.0015f;

	/// <summary>
	/// Next slot of frameRates to write; wraps at 60.
	/// </summary>
	private int frameIndex;

	/// <summary>
	/// Most recent group, used as the starting level of each plotted line.
	/// </summary>
	private FrameSample currentGroup;

	/// <summary>
	/// Next slot of groups to write, so the newest group sits just before it.
	/// </summary>
	private int groupIndex;

	public float MaxFrameTime;

	public float MinFrameTime;

	public float AverageFrameTime;

	private int frameCount;

	/// <summary>
	/// Zero until the first call, which only stores the time and records nothing.
	/// </summary>
	private long lastTicks;

	private float[] frameRates = new float[SampleCount];

	private FrameSample[] groups = new FrameSample[GroupCount];

	/// <summary>
	/// DateTime ticks are 100 ns, so ten million make one second.
	/// </summary>
	private long ticksPerSecond = 10000000L;

	private static long GetTicks()
	{
		return DateTime.Now.Ticks;
	}

	public void RecordFrame(float elapsedSeconds)
	{
		if (lastTicks == 0L)
		{
			lastTicks = GetTicks();
			return;
		}
		long now = GetTicks();
		long elapsed = now - lastTicks;
		lastTicks = now;
		// Example: 166,667 ticks elapsed gives 10,000,000 / 166,667 ≈ 60 frames per second.
		float rate = (float)((double)ticksPerSecond / (double)elapsed);
		frameRates[frameIndex] = rate;
		// Runs at frameCount 10, 20, 30 and so on, reading the current slot and the nine before
		// it.
		if (frameCount % GroupSize == 0 && frameCount > 0)
		{
			FrameSample group = new FrameSample
			{
				Total = 0f,
				Peak = float.NegativeInfinity,
				Trough = float.PositiveInfinity
			};
			for (int x = 0; x < GroupSize; x++)
			{
				// Adding SampleCount keeps the index non-negative when it wraps: frameIndex 3 and
				// x 5 give (60 + 3 - 5) % 60 = 58.
				float value = frameRates[(SampleCount + (frameIndex - x)) % SampleCount];
				group.Total += value;
				group.Trough = Math.Min(group.Trough, value);
				group.Peak = Math.Max(group.Peak, value);
				// The sum of reciprocals is the group's duration in seconds, about 0.167 for ten
				// frames at 60 fps.
				group.InverseSum += 1f / value;
			}
			// Dividing by 600 is the ten-frame mean divided by 60, so a steady 60 fps gives 1.0.
			group.Total /= 600f;
			group.Trough /= TargetFrameRate;
			group.Peak /= TargetFrameRate;
			groups[groupIndex] = group;
			groupIndex = (groupIndex + 1) % GroupCount;
			currentGroup = group;
		}
		// Skipped until the buffer has been filled once, so empty zero slots do not drag the
		// minimum and mean down.
		if (frameCount > SampleCount)
		{
			FrameSample summary = new FrameSample
			{
				Total = 0f,
				Peak = float.NegativeInfinity,
				Trough = float.PositiveInfinity
			};
			for (int x = 0; x < SampleCount; x++)
			{
				float value = frameRates[x];
				summary.Total += value;
				summary.Trough = Math.Min(summary.Trough, value);
				summary.Peak = Math.Max(summary.Peak, value);
			}
			summary.Total /= SampleCount;
			MaxFrameTime = summary.Peak;
			MinFrameTime = summary.Trough;
			AverageFrameTime = summary.Total;
		}
		frameIndex = (frameIndex + 1) % SampleCount;
		frameCount++;
	}

	public void DrawGraph(OverlayRenderer renderer, Vector2 position)
	{
		renderer.DrawOverlayTarget(null, null);
		renderer.DrawScaledTexture(Vector2.Zero, new Vector2(0.22f, 0.120000005f), position, MenuFactory2.OverlayColor);
		DrawSeries(sample => sample.Total, position, Color.Blue, renderer);
		DrawSeries(sample => sample.Peak, position, Color.Green, renderer);
		DrawSeries(sample => sample.Trough, position, Color.Red, renderer);
		DrawSeries(sample => 10f * sample.InverseSum / 10f, position, Color.White, renderer);
		renderer.EndBatch();
	}

	private void DrawSeries(Func<FrameSample, float> selector, Vector2 position, Color color, OverlayRenderer renderer)
	{
		float left = position.X + LeftMargin;
		// Moves to the panel's lower-right corner; the line is drawn leftwards from there.
		position += new Vector2(0.21000001f, 0.11f);
		int count = GroupCount;
		float previous = selector(currentGroup);
		for (int x = 1; x < count; x++)
		{
			// x = 1 picks the group two slots before groupIndex, the one preceding currentGroup;
			// groupIndex 0 gives index 48.
			FrameSample sample = groups[(count + groupIndex - x - 1) % count];
			float value = selector(sample);
			// Step width follows the group's duration, clamped to the space left before the
			// margin.
			float width = Math.Min(sample.InverseSum * 0.02f, position.X - left);
			// Negative Y puts larger values higher; a value of 1.0 rises 0.1 panel units.
			renderer.DrawLine(new Vector2(0f, -previous * VerticalScale), new Vector2(0f, -value * VerticalScale), LineWidth, position, color);
			renderer.DrawLine(new Vector2(0f, -value * VerticalScale), new Vector2(-width, -value * VerticalScale), LineWidth, position, color);
			position.X -= width;
			if (position.X < left)
			{
				return;
			}
			previous = value;
		}
	}

	private struct FrameSample
	{
		public float Total;

		public float Peak;

		public float Trough;

		public float InverseSum;
	}
}
