/*
 * Carries a placed locomotive and the train it joins, replicates both references through two
 * senders built in Initialize, and applies the placement in Resize. Resize sets the train's speed
 * from its head X, then records statistics, seen ids and unlocked layers in the current progress
 * data, except for linked locomotives or replays. When IsMaster is set and the locomotive's own
 * GetLayer() is false, Resize calls ApplyState(true) on it, detaches it, sets the train class and
 * may trim wagons. Every Resize ends with Destroy(false). Serialize pushes both senders, so
 * Initialize has to run before serialization.
 */
namespace Entities
{
    public sealed class ShopPlacement : Scripting.Context, Layout.IScalable, Scripting.IUpdatable
    {
        /// <summary>
        /// Replicates the locomotive field. It stays null until Initialize creates it.
        /// </summary>
        private Profiles.Sender locomotiveSync;

        private Profiles.Sender trainSync;

        private Wagons.Locomotive locomotive;

        private Effects.Train train;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(locomotiveSync, trainSync, Slot);
        }

        /// <summary>
        /// Only stores the two references. The senders that replicate them are created later in
        /// Initialize.
        /// </summary>
        public ShopPlacement(Wagons.Locomotive placedLocomotive, Effects.Train targetTrain)
            : base(Scripting.Switch.On)
        {
            locomotive = placedLocomotive;
            train = targetTrain;
        }

        public override void Initialize()
        {
            // The getter and setter cast the context back to ShopPlacement, so one sender can read
            // and write the field of whichever instance it is serializing. FindById is passed
            // along as the sender's lookup.
            locomotiveSync = Statistics.NetSerializers.CreateSender<Wagons.Locomotive>(Callbacks.Priority.Medium, (Scripting.Context context) => ((ShopPlacement)context).locomotive, delegate (Scripting.Context context, Wagons.Locomotive value)
            {
                ((ShopPlacement)context).locomotive = value;
            }, FindById);
            trainSync = Statistics.NetSerializers.CreateSender<Effects.Train>(Callbacks.Priority.Medium, (Scripting.Context context) => ((ShopPlacement)context).train, delegate (Scripting.Context context, Effects.Train value)
            {
                ((ShopPlacement)context).train = value;
            }, FindById);
            // Runs after both senders exist, so the base setup already sees them.
            base.Initialize();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Scale()
        {
            return 0;
        }

        public void Resize(Statistics.UpdateContext context)
        {
            // If either reference is missing, the placement is skipped and only Destroy(false)
            // below runs.
            if (locomotive != null && train != null)
            {
                train.SetCurrentSpeed(train.GetHeadPosition().X);
                // Progress, notifications and the network message are skipped for linked
                // locomotives and when IsReplayed is set.
                if (!IsReplayed && !(locomotive is Wagons.LinkedLocomotive))
                {
                    // All statistics, seen ids and unlocked layers below go into this one progress
                    // object.
                    Profiles.ProgressSaveData progress = Protocols.GameContext.GetCurrent().GetMenuController();
                    if (((Components.SceneObject)locomotive).GetLayer() == Contracts.Kind.Option8)
                    {
                        progress.AddStatistic(GameEngine.StatisticsType.OrbPickups, 1f);
                    }

                    if (Protocols.GameContext.GetCurrent().GetShowWarnings() && ((Components.SceneObject)locomotive).GetLayer() == Contracts.Kind.Option8)
                    {
                        if (!progress.seenIds.Contains(38))
                        {
                            progress.seenIds.Add(38);
                            progress.SaveProgress();
                            if (!progress.unlockedAchievements.Contains(((Components.SceneObject)locomotive).GetLayer()))
                            {
                                Profiles.NotificationPopup.ShowNewCharacter(38);
                            }
                        }
                    }
                    else if (Protocols.GameContext.GetCurrent().IsAfterVersion2021() && ((Components.SceneObject)locomotive).GetLayer() == Contracts.Kind.Option3 && !progress.seenIds.Contains(41))
                    {
                        // Reached only for an Option3 layer when IsAfterVersion2021 is true. As
                        // with id 38, id 41 is saved before its popup so the popup is not
                        // repeated.
                        progress.seenIds.Add(41);
                        progress.SaveProgress();
                        Profiles.NotificationPopup.ShowNewCharacter(41);
                    }

                    if (((Components.SceneObject)locomotive).GetLayer() == Contracts.Kind.Option3)
                    {
                        // The component may be missing. In that case neither the statistic nor id
                        // 43 is touched.
                        Components.EndlessRougeScene scene = GetComponent<Components.EndlessRougeScene>();
                        if (scene != null && scene.GetModeSetting().GetVariant() == Contracts.Mode.Option3)
                        {
                            // SetStatistic writes a fixed 1 rather than adding to it, so repeated
                            // placements leave it at 1.
                            progress.SetStatistic(GameEngine.StatisticsType.ExtremeWinterReached, 1f);
                            if (!progress.seenIds.Contains(43))
                            {
                                progress.seenIds.Add(43);
                                progress.SaveProgress();
                                Profiles.NotificationPopup.ShowNewCharacter(43);
                            }
                        }
                    }

                    // Runs after the popup checks above, which test this same collection before
                    // the layer is added.
                    if (!progress.unlockedAchievements.Contains(((Components.SceneObject)locomotive).GetLayer()))
                    {
                        progress.unlockedAchievements.Add(((Components.SceneObject)locomotive).GetLayer());
                        progress.SaveProgress();
                    }
                }

                // On the locomotive itself, GetLayer() returns a bool, unlike the SceneObject cast
                // used above. ApplyState(true) is called next, so this branch acts once per
                // locomotive as long as that flag reads back true.
                if (IsMaster && !locomotive.GetLayer())
                {
                    locomotive.ApplyState(true);
                    // Clearing Parent detaches the locomotive from whatever was holding it.
                    locomotive.Parent = null;
                    train.SetTrainClass(((Components.SceneObject)locomotive).GetLayer());
                    if (!IsReplayed && !(locomotive is Wagons.LinkedLocomotive))
                    {
                        // Network may be null; the ?. then skips the event without failing.
                        Statistics.GameApp.Network?.OnItemEvent(((Components.SceneObject)locomotive).GetLayer(), Protocols.ItemKind.Locomotive, 0, train.GetHeadPosition().X, true);
                    }

                    if (locomotive is Wagons.LinkedLocomotive)
                    {
                        // Drops the last wagon until the count is within GetMaxCars. For example,
                        // 7 wagons with a max of 5 removes the two final wagons.
                        while (train.GetWagonList().Count > train.GetMaxCars())
                        {
                            train.RemoveWagon(train.GetWagonList()[train.GetWagonList().Count - 1]);
                        }
                    }
                }
            }

            // Runs whether or not anything was applied, so this context handles a single Resize.
            Destroy(false);
        }
    }
}
