/*
 * Carries per-update game data and tracks achievement progress from statistics. UpdateArgs bundles
 * the game time, player and global statistics, and progress save data. On each Update,
 * StatisticTracker shifts its target into its value and then reads a new target, either from
 * progress data or from player stats. AchievementRequirement pairs an achievement with a condition
 * and an optional tracker. It reports each time the tracker's target crosses a new multiple of its
 * step.
 */
using Statistics;
using Callbacks;
using Scripting;
using Layout;
using Profiles;
using Effects;
using Gameplay;
using System;
using System.Runtime.CompilerServices;

namespace Protocols
{
	public class UpdateArgs
	{
		public Microsoft.Xna.Framework.GameTime Time;

		public StatisticsRecord PlayerStats;

		public ProgressSaveData Progress;

		public StatisticsRecord GlobalStats;

		/// <summary>
		/// The constructor does not set this field, so it stays null unless it is assigned
		/// afterward.
		/// </summary>
		public SaveCode Context;

		public UpdateArgs(Microsoft.Xna.Framework.GameTime time, StatisticsRecord playerStats, ProgressSaveData progress, StatisticsRecord globalStats)
		{
			this.Time = time;
			this.PlayerStats = playerStats;
			this.Progress = progress;
			this.GlobalStats = globalStats;
		}
	}

	public class AchievementRequirement
	{
		private GameEngine.AchievementID achievementId;

		private Strings.Instance sourceId;

		private Strings.Instance targetId;

		public readonly Predicate<UpdateArgs> condition;

		private StatisticTracker statistic;

		private float step;

		/// <summary>
		/// Highest step count already reported by TryAdvanceStep. It starts at 0, so the first step
		/// that can be reported is 1.
		/// </summary>
		private int lastStep;

		private float progress;

		[CompilerGenerated]
		public GameEngine.AchievementID AchievementId()
		{
			return this.achievementId;
		}

		[CompilerGenerated]
		private void SetAchievementId(GameEngine.AchievementID value)
		{
			this.achievementId = value;
		}

		[CompilerGenerated]
		public Strings.Instance SourceId()
		{
			return this.sourceId;
		}

		[CompilerGenerated]
		private void SetSourceId(Strings.Instance value)
		{
			this.sourceId = value;
		}

		[CompilerGenerated]
		public Strings.Instance TargetId()
		{
			return this.targetId;
		}

		[CompilerGenerated]
		private void SetTargetId(Strings.Instance value)
		{
			this.targetId = value;
		}

		[CompilerGenerated]
		public StatisticTracker Statistic()
		{
			return this.statistic;
		}

		[CompilerGenerated]
		private void SetStatistic(StatisticTracker value)
		{
			this.statistic = value;
		}

		[CompilerGenerated]
		public float Step()
		{
			return this.step;
		}

		[CompilerGenerated]
		private void SetStep(float value)
		{
			this.step = value;
		}

		/// <summary>
		/// Returns the tracker's latest target, or 0 when no tracker is configured.
		/// </summary>
		[CompilerGenerated]
		public float StatValue()
		{
			if (this.Statistic() == null)
			{
				return 0f;
			}
			return this.Statistic().Target();
		}

		[CompilerGenerated]
		public float Progress()
		{
			return this.progress;
		}

		[CompilerGenerated]
		private void SetProgress(float value)
		{
			this.progress = value;
		}

		public AchievementRequirement(GameEngine.AchievementID achievementId, Strings.Instance sourceId, Strings.Instance targetId, Predicate<UpdateArgs> condition)
		{
			this.SetAchievementId(achievementId);
			this.SetSourceId(sourceId);
			this.SetTargetId(targetId);
			this.condition = condition;
			this.SetStatistic(null);
			// Progress is 1 until Configure supplies a value, and a requirement with no tracker
			// never advances a step.
			this.SetProgress(1f);
		}

		public void Configure(StatisticTracker statistic, float step, float progress)
		{
			this.SetStatistic(statistic);
			this.SetStep(step);
			this.SetProgress(progress);
		}

		public bool TryAdvanceStep()
		{
			if (this.Statistic() == null)
			{
				return false;
			}
			// Example: a target of 250 with a step of 100 gives 2. If lastStep is 1 and the
			// tracker changed on this update, the call returns true once and stores 2. Later calls
			// return false until the target reaches 300.
			int reached = (int)(this.Statistic().Target() / this.Step());
			if (this.Statistic().HasChanged() && this.lastStep < reached)
			{
				this.lastStep = reached;
				return true;
			}
			return false;
		}
	}

	public class StatisticTracker
	{
		private GameEngine.StatisticsType statisticType;

		private float currentValue;

		private float targetValue;

		private bool initialized;

		private bool started;

		[CompilerGenerated]
		public GameEngine.StatisticsType StatisticType()
		{
			return this.statisticType;
		}

		[CompilerGenerated]
		private void SetStatisticType(GameEngine.StatisticsType value)
		{
			this.statisticType = value;
		}

		[CompilerGenerated]
		public float Value()
		{
			return this.currentValue;
		}

		[CompilerGenerated]
		private void SetValue(float value)
		{
			this.currentValue = value;
		}

		[CompilerGenerated]
		public float Target()
		{
			return this.targetValue;
		}

		[CompilerGenerated]
		private void SetTarget(float value)
		{
			this.targetValue = value;
		}

		[CompilerGenerated]
		public bool Initialized()
		{
			return this.initialized;
		}

		[CompilerGenerated]
		private void SetInitialized(bool value)
		{
			this.initialized = value;
		}

		[CompilerGenerated]
		public bool HasChanged()
		{
			// True only after Initialize, and only on an update where the new target differs from
			// the previous value.
			return this.Target() != this.Value() && this.started;
		}

		public StatisticTracker(GameEngine.StatisticsType statisticType, bool initialized)
		{
			this.SetStatisticType(statisticType);
			this.SetInitialized(initialized);
		}

		public void Update(UpdateArgs args)
		{
			// The old target becomes the previous value before a new target is read, so Value lags
			// Target by one update.
			this.SetValue(this.Target());
			if (this.Initialized())
			{
				this.SetTarget(args.Progress.GetStatisticValue(this.StatisticType()));
				return;
			}
			// Without player stats, the target stays at the previous value, so HasChanged reports
			// no change.
			float? stat = args.PlayerStats?.GetStatisticValue(this.StatisticType());
			float target = stat ?? this.Value();
			this.SetTarget(target);
		}

		public void Initialize(UpdateArgs args)
		{
			this.Update(args);
			// Copying the target into the value makes the first reading a baseline, so the
			// starting amount never counts as a change.
			this.SetValue(this.Target());
			this.started = true;
			Log.Write(">>> Initialized Stat_" + this.StatisticType().ToString() + " to " + this.Target().ToString(), Log.LogLevel.Info);
		}
	}
}
