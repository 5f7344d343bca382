/*
 * Queues and applies changes to game statistics. Schedule compares the requested change with the
 * current game-events value and, only when it would alter it, packs the change into a
 * StatisticsUpdateData and adds a new StatisticsUpdate as a child of the given context. Resize
 * later applies that data for the local player. It routes the change to a global or a keyed
 * game-events entry, copies it into the saved progress unless the update is replayed, and may show
 * an unlock notice. It ends by putting itself to sleep. Initialize builds the sender from getter
 * and setter lambdas over debugData, and Serialize pushes that sender with Slot.
 */
using System.Linq;
using Callbacks;
using Discord;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Effects
{
	public sealed class StatisticsUpdate : Context, IScalable, IUpdatable
	{
		/// <summary>
		/// The whole pending change; the sender made in Initialize reads and replaces this field
		/// through its lambdas.
		/// </summary>
		private StatisticsUpdateData debugData;
		private Sender sender;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(sender, Slot);
		}

		public int Scale()
		{
			return 0;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Until Initialize runs, sender is null, so Serialize would push a null sender. The
			// lambdas cast the context back to StatisticsUpdate to reach debugData.
			sender = LqFactory.Create<StatisticsUpdateData>(Priority.Medium, context => (context as StatisticsUpdate).debugData, (context, data) => (context as StatisticsUpdate).debugData = data);
		}

		public StatisticsUpdate(ref StatisticsUpdateData data) : base(Switch.On)
		{
			this.debugData = data;
		}
		public StatisticsUpdate() : base(Switch.On) { }

		/// <summary>
		/// A change is queued only when it would alter the stored value. Max needs a value above
		/// the current maximum: with a current maximum of 50, a value of 40 queues nothing. Add
		/// needs a nonzero value. Set needs a value that differs from what GetMax returns. Any
		/// other rule never queues anything.
		/// </summary>
		public static void Schedule(Context context, GameEngine.StatisticsType statisticsType, StatisticsCategory rule, float value, Worker worker = null, int[] tt = null)
		{
			bool hasModified = false;
			if (rule == StatisticsCategory.Max)
			{
				if (GameContext.GetCurrent().GetGameEvents().GetMax(statisticsType) < value)
				{
					hasModified = true;
				}
			} else if (rule == StatisticsCategory.Add)
			{
				if (value != 0)
				{
					hasModified = true;
				}
			}
			else if (rule == StatisticsCategory.Set)
			{
				if (GameContext.GetCurrent().GetGameEvents().GetMax(statisticsType) != value)
				{
					hasModified = true;
				}
			}

			if (hasModified)
			{
				StatisticsUpdateData dsd;
				dsd = new StatisticsUpdateData();

				if (worker != null)
                {
					// Target packs the worker's slot (-1 when unset) and tool index; (-1, -1)
					// means the change is not tied to a spot.
					dsd.Target = (GridPoint2)PairFactory.Create<int, int>(worker.Slots.IsSet(worker) ? (int)worker.Slots : -1, worker.GetToolIndex());
                } else
                {
					dsd.Target = (GridPoint2)PairFactory.Create<int, int>(-1, -1);
                }
				// A null filter is replaced by the shared empty array, which Resize treats as
				// matching every player.
				if (tt == null)
				{
					tt = StatisticsUpdateData.EmptyFilter;
				}
				dsd.ValueFilter = tt;
				dsd.Amount = value;
				dsd.Statistic = statisticsType;
				dsd.Operation = rule;
				// Nothing is applied here; the change takes effect when Resize runs on the new
				// child.
				context.AddChild(new StatisticsUpdate(ref dsd));
			}
		}

		public void Resize(UpdateContext updateContext)
		{
			int trainType = GameApp.GetActiveScreen().GetLocalPlayerIndex();
			// The update applies when the local index is -1, the filter is empty, or the filter
			// contains the index. For example, a filter of {0, 2} with a local index of 1 skips
			// it. A null filter skips it for everyone.
			if (debugData.ValueFilter != null && (trainType == -1 || debugData.ValueFilter.Length == 0 || debugData.ValueFilter.Contains(trainType)))
			{
				// Target (-1, -1) goes to the global entry, and any other target goes to the entry
				// keyed by Target. The saved progress receives the same statistic either way, with
				// no key.
				if (debugData.Target.X == -1 && debugData.Target.Y == -1)
				{
					switch (debugData.Operation)
					{
						case StatisticsCategory.Add:
							GameContext.GetCurrent().GetGameEvents().UpdateGlobalAdd(debugData.Statistic, debugData.Amount);
							if (!IsReplayed)
								GameContext.GetCurrent().GetMenuController().AddStatistic(debugData.Statistic, debugData.Amount);
							break;
						case StatisticsCategory.Max:
							GameContext.GetCurrent().GetGameEvents().UpdateGlobalMax(debugData.Statistic, debugData.Amount);
							if (!IsReplayed)
								GameContext.GetCurrent().GetMenuController().SetStatisticIfHigher(debugData.Statistic, debugData.Amount);
							break;
						case StatisticsCategory.Set:
							GameContext.GetCurrent().GetGameEvents().SetGlobal(debugData.Statistic, debugData.Amount);
							if (!IsReplayed)
								GameContext.GetCurrent().GetMenuController().SetStatistic(debugData.Statistic, debugData.Amount);
							break;
					}
				} else
				{
					switch (debugData.Operation)
					{
						case StatisticsCategory.Add:
							GameContext.GetCurrent().GetGameEvents().UpdateAddAtKey(debugData.Target, debugData.Statistic, debugData.Amount);
							if (!IsReplayed)
								GameContext.GetCurrent().GetMenuController().AddStatistic(debugData.Statistic, debugData.Amount);
							break;
						case StatisticsCategory.Max:
							GameContext.GetCurrent().GetGameEvents().UpdateMaxAtKey(debugData.Target, debugData.Statistic, debugData.Amount);
							if (!IsReplayed)
								GameContext.GetCurrent().GetMenuController().SetStatisticIfHigher(debugData.Statistic, debugData.Amount);
							break;
						case StatisticsCategory.Set:
							GameContext.GetCurrent().GetGameEvents().SetAtKey(debugData.Target, debugData.Statistic, debugData.Amount);
							if (!IsReplayed)
								GameContext.GetCurrent().GetMenuController().SetStatistic(debugData.Statistic, debugData.Amount);
							break;
					}
				}
			}

			// Replayed updates never touch the saved progress or trigger notices.
			if (!IsReplayed)
			{
				// This block sits outside the filter check, so it runs even when the filter
				// skipped the update for this player.
				if (debugData.Statistic == GameEngine.StatisticsType.StationReachedEndless || debugData.Statistic == GameEngine.StatisticsType.StationReachedQuick || debugData.Statistic == GameEngine.StatisticsType.StationReachedVersus)
				{
					ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();

					if (progress.CanLevelUp() && !GameContext.GetCurrent().GetIsPaused())
					{
						// The unlock shown is indexed by level minus one, so at level 3 it shows
						// unlockedIds[2].
						NotificationPopup.ShowCharacterUnlock(AssetLibrary.unlockedIds[progress.GetLevel() - 1]);
					}
				}
				else if (debugData.Statistic == GameEngine.StatisticsType.MaxDistanceHalloween && debugData.Amount >= 120f)
				{
					// This check uses the amount of this single update, not a stored total. The id
					// is recorded and saved before the popup, so the popup appears once.
					ProgressSaveData progress2 = GameContext.GetCurrent().GetMenuController();
					if (!progress2.seenIds.Contains(40) && !GameContext.GetCurrent().GetIsPaused())
					{
						progress2.seenIds.Add(40);
						progress2.SaveProgress();
						NotificationPopup.ShowNewCharacter(40);
					}
				}
				else if (debugData.Statistic == GameEngine.StatisticsType.KilledSnowmans && GameContext.GetCurrent().GetMenuController().GetStatisticValue(GameEngine.StatisticsType.KilledSnowmans) >= 20f && !GameContext.GetCurrent().GetMenuController().seenIds.Contains(42) && !GameContext.GetCurrent().GetIsPaused())
				{
					// Unlike the check above, this one reads the stored progress total, so many
					// small kills add up to the threshold of 20.
					GameContext.GetCurrent().GetMenuController().seenIds.Add(42);
					GameContext.GetCurrent().GetMenuController().SaveProgress();
					NotificationPopup.ShowNewCharacter(42);
				}
			}
			// This is reached on every path, including filtered-out and replayed updates, so each
			// update runs once.
			SetAwake(false);
		}

		public struct StatisticsUpdateData
		{
			public StatisticsCategory Operation;
			public GameEngine.StatisticsType Statistic;
			public int[] ValueFilter;
			public GridPoint2 Target;
			public float Amount;
			/// <summary>
			/// One shared zero-length array stands for "no filter", which matches every player.
			/// </summary>
			public static readonly int[] EmptyFilter = new int[0];
		}
	}
}
