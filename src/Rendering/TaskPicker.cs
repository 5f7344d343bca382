/*
 * Holds a fixed catalogue of tasks. Each task pairs a localized text with a rule that rates game
 * statistics and a test of whether it suits the current run. Each picker draws from its own pool
 * of these tasks. PickTask stores the update and the current game events in a shared StepContext
 * and filters the pool through each task's availability test. When one candidate or none remains,
 * it refills the pool from the catalogue, then returns a random candidate. RemoveTask can push a
 * task's children into the pool so that its higher targets can follow.
 */
using System.Collections.Generic;
using GameEngine;
using Contracts;
using Protocols;
using Statistics;
using Scripting;
using Profiles;
using Entities;
using Components;
using Screens;
using Wagons2;
using Gameplay;
using Wagons;
using Layout;

namespace Rendering {
  public class TaskPicker {
    /// <summary>
    /// Static and shared by every picker. In BranchNode tasks, the only-one-player rules stay Kept
    /// while at most one player has a positive pickup count, and those tasks need more than one
    /// unit. The all-players rules stay Pending until as many players have a positive count as
    /// there are units, so 2 of 3 gives Pending. The don't-do rules become Broken once their
    /// statistic exceeds zero. TimedBranchNode tasks are Reached once the chosen statistic reaches
    /// the target. AddChild chains larger targets, and GetParent returns the node stored here.
    /// </summary>
    public static List<ISceneNode> AllTasks = new List<ISceneNode> {
      new BranchNode(Strings.Instance.TaskPickAxeOnlyOnePlayer,
          context => context.Scene.CountPositive(StatisticsType.NumberOfPickaxePickups) <= 1 ? RenderMode.Kept : RenderMode.Broken,
          context => context.World.Input.GetUnits().Count > 1),
      new BranchNode(Strings.Instance.TaskAxeOnlyOnePlayer,
          context => context.Scene.CountPositive(StatisticsType.NumberOfAxePickups) <= 1 ? RenderMode.Kept : RenderMode.Broken,
          context => context.World.Input.GetUnits().Count > 1),
      new BranchNode(Strings.Instance.TaskBucketOnlyOnePlayer,
          context => context.Scene.CountPositive(StatisticsType.NumberOfBucketPickups) <= 1 ? RenderMode.Kept : RenderMode.Broken,
          context => context.World.Input.GetUnits().Count > 1),
      new BranchNode(Strings.Instance.TaskAllPlayersChopTree,
          context => context.Scene.CountPositive(StatisticsType.TreesChopped) < context.World.Input.GetUnits().Count
              ? RenderMode.Pending
              : RenderMode.Reached,
          context => context.World.Input.GetUnits().Count > 1),
      new BranchNode(Strings.Instance.TaskAllPlayersMineRock,
          context => context.Scene.CountPositive(StatisticsType.RocksMined) < context.World.Input.GetUnits().Count
              ? RenderMode.Pending
              : RenderMode.Reached,
          context => context.World.Input.GetUnits().Count > 1),
      new BranchNode(Strings.Instance.TaskDontDie,
          context => ((IStatisticsStore) context.Scene).GetStatisticValue(StatisticsType.Deaths) > 0f
              ? RenderMode.Broken
              : RenderMode.Kept,
          context => {
            // Reads the train class of the first track, so the test needs at least one track. The
            // task is available only for the four listed classes.
            var biome = context.World.Input.Tracks[0].GetTrainClass();
            return biome == Kind.Option3 || biome == Kind.Option4 || biome == Kind.Option5 || biome == Kind.Option7;
          }),
      new BranchNode(Strings.Instance.TaskNothingStolen,
          context => ((IStatisticsStore) context.Scene).GetStatisticValue(StatisticsType.StolenCommodities) > 0f
              ? RenderMode.Broken
              : RenderMode.Kept,
          context => CountMatchingAhead(context, entity => entity is Bandit) > 0),
      new BranchNode(Strings.Instance.TaskKillNoAnimals,
          context => ((IStatisticsStore) context.Scene).GetStatisticValue(StatisticsType.KilledAnimals) > 0f
              ? RenderMode.Broken
              : RenderMode.Kept,
          context => CountMatchingAhead(context, entity => entity is IInteractive) > 0),
      new BranchNode(Strings.Instance.TaskNoFire,
          context => ((IStatisticsStore) context.Scene).GetStatisticValue(StatisticsType.TrainBurningDuration) > 0f
              ? RenderMode.Broken
              : RenderMode.Kept,
          context => BiomeExtensions.IsNatural(context.World.Input.Tracks[0].GetTrainClass())),
      new BranchNode(Strings.Instance.TaskDontDashIntoPlayers,
          context => ((IStatisticsStore) context.Scene).GetStatisticValue(StatisticsType.DashedIntoPlayers) > 0f
              ? RenderMode.Broken
              : RenderMode.Kept,
          null),
      new TimedBranchNode(Strings.Instance.TaskUseNDynamites, 5f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.DynamitesUsed),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.World.Input.Tracks[0].HasWagonOfType<DynamiteWagon2>() && context.Mode != GameMode.TimeAttack)
          .AddChild(8f)
          .GetParent(),
      new TimedBranchNode(Strings.Instance.TaskUseNDynamites, 2f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.DynamitesUsed),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.World.Input.Tracks[0].HasWagonOfType<DynamiteWagon2>() && context.Mode == GameMode.TimeAttack),
      new TimedBranchNode(Strings.Instance.TaskBuildAtLeastNTracksAhead, 8f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxTracksAheadOfTrain),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          null)
          .AddChild(12f)
          .AddChild(14f)
          .GetParent(),
      new TimedBranchNode(Strings.Instance.TaskNTimesDashed, 50f, true,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.Dashed),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          null)
          .AddChild(80f)
          .GetParent(),
      new TimedBranchNode(Strings.Instance.TaskTransformNCommodities, 15f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.TransformedCommodities),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.World.Input.Tracks[0].HasWagonOfType<TransformerWagon>())
          .AddChild(30f)
          .GetParent(),
      new TimedBranchNode(
          Strings.Instance.TaskAtLeastNAnimalsAtMilkWagon, 3f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxAnimalsAtMilkWagon),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.World.Input.Tracks[0].HasWagonOfType<MilkWagon>() &&
                     CountMatchingAhead(context, entity => entity is Creature && (entity as Creature).Selectable) >= 3),
      new TimedBranchNode(
          Strings.Instance.TaskCrafterProductivityForNSeconds, 15f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxCraftingWagonProductivityTime),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.Mode != GameMode.TimeAttack && HasWagonInSlot<CraftingWagon>(context, 0))
          .AddChild(20f)
          .GetParent(),
      new TimedBranchNode(
          Strings.Instance.TaskCrafterProductivityForNSeconds, 9f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxCraftingWagonProductivityTime),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.Mode != GameMode.TimeAttack && HasWagonInSlot<CraftingWagon>(context, 1))
          .AddChild(12f)
          .GetParent(),
      new TimedBranchNode(
          Strings.Instance.TaskCrafterProductivityForNSeconds, 6f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxCraftingWagonProductivityTime),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.Mode != GameMode.TimeAttack && HasWagonInSlot<CraftingWagon>(context, 2))
          .AddChild(8f)
          .GetParent(),
      new TimedBranchNode(
          Strings.Instance.TaskCrafterProductivityForNSeconds, 10f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxCraftingWagonProductivityTime),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.Mode == GameMode.TimeAttack && HasWagonInSlot<CraftingWagon>(context, 0))
          .AddChild(20f)
          .GetParent(),
      new TimedBranchNode(
          Strings.Instance.TaskCrafterProductivityForNSeconds, 5f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxCraftingWagonProductivityTime),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.Mode == GameMode.TimeAttack && HasWagonInSlot<CraftingWagon>(context, 1))
          .AddChild(12f)
          .GetParent(),
      new TimedBranchNode(
          Strings.Instance.TaskCrafterProductivityForNSeconds, 3f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxCraftingWagonProductivityTime),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.Mode == GameMode.TimeAttack && HasWagonInSlot<CraftingWagon>(context, 2))
          .AddChild(8f)
          .GetParent(),
      new TimedBranchNode(
          Strings.Instance.TaskCrafterUnProductivityForNSeconds, 40f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.MaxCraftingWagonStallTime),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => context.Mode != GameMode.TimeAttack),
      new TimedBranchNode(Strings.Instance.TaskStackUpNCommodities, 20f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.HighestStack),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          null)
          .AddChild(30f)
          .AddChild(40f)
          .GetParent(),
      new TimedBranchNode(Strings.Instance.TaskFireNSeconds, 10f, false,
          stats => ((IStatisticsStore) stats).GetStatisticValue(StatisticsType.TrainBurningDuration),
          (value, target) => value >= target ? RenderMode.Reached : RenderMode.Pending,
          context => {
            // Same kind of test with three classes. The 10, 20 and 30 targets apply to
            // TrainBurningDuration.
            var biome = context.World.Input.Tracks[0].GetTrainClass();
            return biome == Kind.Option2 || biome == Kind.Option3 || biome == Kind.Option4;
          })
          .AddChild(20f)
          .AddChild(30f)
          .GetParent()
    };

    /// <summary>
    /// Set from the first loader passed to PickTask and kept afterwards, so later loaders are
    /// ignored.
    /// </summary>
    private Loader random;

    /// <summary>
    /// The pool that tasks are drawn from. It starts as a copy of AllTasks and can hold the same
    /// task more than once after a refill.
    /// </summary>
    private List<ISceneNode> availableTasks = new List<ISceneNode>();

    /// <summary>
    /// Shared by every availability check. PickTask overwrites World and Scene before filtering, so
    /// the predicates see the latest update.
    /// </summary>
    private StepContext context = new StepContext();

    /// <summary>
    /// The mode is fixed for each picker and is read by the mode-gated tasks, such as the
    /// TimeAttack variants of the dynamite and crafting tasks.
    /// </summary>
    public TaskPicker(GameEngine.GameMode mode) {
      availableTasks.AddRange(AllTasks);
      context.Mode = mode;
    }

    /// <summary>
    /// Each call also adds a new MenuScreen as a child of update.Input before picking.
    /// </summary>
    public ISceneNode PickTask(Loader loader, UpdateContext update) {
      if (random == null) {
        random = loader;
      }

      ((Context) update.Input).AddChild(new MenuScreen());
      context.World = update;
      // Scene is the game events object found with ascending sort order. The BranchNode rules cast
      // it to IStatisticsStore to read statistics.
      context.Scene = GameContext.GetCurrent().GetGameEvents().Find(SortOrder.Ascending);
      var list = availableTasks.FindAll(IsAvailable);
      // With one candidate or none, the whole catalogue is appended again without removing what is
      // left. A lone available task A then appears twice beside each other available catalogue
      // task, which doubles its chance.
      if (list.Count <= 1) {
        availableTasks.AddRange(AllTasks);
        list = availableTasks.FindAll(IsAvailableAfterRefill);
      }

      // Returns null when no task passes even after the refill.
      if (list.Count == 0) {
        return null;
      }

      // The index comes from the stored loader, not from the one passed to this call.
      return list[random.NextIntBelow(list.Count)];
    }

    /// <summary>
    /// Adds one entry; duplicates are allowed and raise that task's chance in later picks.
    /// </summary>
    public void AddTask(ISceneNode task) {
      availableTasks.Add(task);
    }

    public bool ContainsTask(ISceneNode task) {
      return availableTasks.Contains(task);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so a duplicate left by a refill stays in
    /// the pool.
    /// </summary>
    public void RemoveTask(ISceneNode task, bool addChildren) {
      availableTasks.Remove(task);
      if (addChildren) {
        // Adds the task's children, such as targets chained with AddChild, so they can be picked
        // next.
        availableTasks.AddRange(task.GetChildren());
      }
    }

    private static int CountMatchingAhead(StepContext step, System.Func<SceneObject, bool> filter) {
      // Uses the last map part, so at least one map part must exist.
      var lastMap = step.World.Input.GetMapParts()[step.World.Input.GetMapParts().GetCount() - 1];
      // Counts nodes that pass the filter, from the first track's head X to the right edge of the
      // last map part. For example, a head X of 120 and a last part at offset 300 with width 100
      // give the range 120 to 400.
      return step.World.Input.CountNodes(step.World.Input.Tracks[0].GetHeadPosition().X,
          lastMap.OffsetX + lastMap.GetWidth(), filter);
    }

    /// <summary>
    /// True when the first track has a wagon of type T whose GetLevel equals slot. The crafting
    /// tasks use this to set targets by wagon level.
    /// </summary>
    private static bool HasWagonInSlot<T>(StepContext step, int slot) {
      // The scan runs only when the first track has a CraftingWagon, whatever T is.
      if (step.World.Input.Tracks[0].HasWagonOfType<CraftingWagon>()) {
        foreach (WagonBase wagon in step.World.Input.Tracks[0].GetWagons()) {
          if (wagon is T && wagon.GetLevel() == slot) {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Both this method and IsAvailableAfterRefill ask the task with the shared context. They serve
    /// the filtering before and after the refill.
    /// </summary>
    private bool IsAvailable(ISceneNode task) {
      return task.IsAvailable(context);
    }

    private bool IsAvailableAfterRefill(ISceneNode task) {
      return task.IsAvailable(context);
    }
  }
}
