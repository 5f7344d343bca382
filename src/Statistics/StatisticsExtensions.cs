/*
 * Supplies per-statistic metadata as extension methods on GameEngine.StatisticsType: a weight, a
 * group of related statistics, a sum over that group read from an IStatisticsStore, and a display
 * unit. GetAggregatedValue depends on GetRelatedStatistics, and any statistic without a group
 * yields 0 there.
 */
namespace Statistics
{
    public static class StatisticsExtensions
    {
        public static int totalCount;

        /// <summary>
        /// Only the distance, burning, walking and flying statistics listed here have a weight.
        /// Every other statistic, including MaxDistanceHalloween, gets 0.
        /// </summary>
        public static float GetStatisticWeight(this GameEngine.StatisticsType statistic)
        {
            switch (statistic)
            {
                case GameEngine.StatisticsType.CurrentDistance:
                    return 10f;
                case GameEngine.StatisticsType.MenuDistance:
                    return 5f;
                case GameEngine.StatisticsType.TrainBurningDuration:
                    return 2f;
                case GameEngine.StatisticsType.WalkedDistance:
                    return 10f;
                case GameEngine.StatisticsType.FlyingTime:
                    return 2f;
                case GameEngine.StatisticsType.MaxDistance:
                case GameEngine.StatisticsType.MaxDistanceEasy:
                case GameEngine.StatisticsType.MaxDistanceMedium:
                case GameEngine.StatisticsType.MaxDistanceHard:
                    return 2f;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Each call builds a new array. Most groups contain the queried statistic itself, but
        /// DashedIntoPlayers maps only to Dashed. Statistics without a group return null.
        /// </summary>
        public static GameEngine.StatisticsType[] GetRelatedStatistics(this GameEngine.StatisticsType statistic)
        {
            switch (statistic)
            {
                case GameEngine.StatisticsType.DashedIntoPlayers:
                    return new GameEngine.StatisticsType[] { GameEngine.StatisticsType.Dashed };
                case GameEngine.StatisticsType.TreesChopped:
                    return new GameEngine.StatisticsType[] { GameEngine.StatisticsType.TreesChopped, GameEngine.StatisticsType.RocksMined };
                case GameEngine.StatisticsType.RocksMined:
                    return new GameEngine.StatisticsType[] { GameEngine.StatisticsType.TreesChopped, GameEngine.StatisticsType.RocksMined };
                case GameEngine.StatisticsType.NumberOfPickaxePickups:
                case GameEngine.StatisticsType.NumberOfBucketPickups:
                case GameEngine.StatisticsType.NumberOfAxePickups:
                    return new GameEngine.StatisticsType[] { GameEngine.StatisticsType.NumberOfPickaxePickups, GameEngine.StatisticsType.NumberOfBucketPickups, GameEngine.StatisticsType.NumberOfAxePickups };
                case GameEngine.StatisticsType.PutOnBoxWagonIron:
                case GameEngine.StatisticsType.PutOnBoxWagonWood:
                    return new GameEngine.StatisticsType[] { GameEngine.StatisticsType.PutOnBoxWagonIron, GameEngine.StatisticsType.PutOnBoxWagonWood };
                case GameEngine.StatisticsType.TimeInGrass:
                case GameEngine.StatisticsType.TimeInDesert:
                case GameEngine.StatisticsType.TimeInWinter:
                case GameEngine.StatisticsType.TimeInLava:
                case GameEngine.StatisticsType.TimeInSpace:
                case GameEngine.StatisticsType.TimeInUnderwater:
                case GameEngine.StatisticsType.TimeInMars:
                case GameEngine.StatisticsType.TimeInShop:
                    // This holds the same eight time statistics as the cases above, in a different
                    // order, so a sum over it does not depend on which one was asked for.
                    return new GameEngine.StatisticsType[] { GameEngine.StatisticsType.TimeInGrass, GameEngine.StatisticsType.TimeInDesert, GameEngine.StatisticsType.TimeInWinter, GameEngine.StatisticsType.TimeInLava, GameEngine.StatisticsType.TimeInSpace, GameEngine.StatisticsType.TimeInMars, GameEngine.StatisticsType.TimeInShop, GameEngine.StatisticsType.TimeInUnderwater };
                default:
                    return null;
            }
        }

        /// <summary>
        /// This sums the store values of the whole group, not just the queried statistic. With
        /// TreesChopped at 30 and RocksMined at 12, either one yields 42. DashedIntoPlayers yields
        /// the value of Dashed. Ungrouped statistics yield 0, not their own value.
        /// </summary>
        public static float GetAggregatedValue(this GameEngine.StatisticsType statistic, IStatisticsStore store)
        {
            GameEngine.StatisticsType[] related = GetRelatedStatistics(statistic);
            if (related != null && related.Length != 0)
            {
                float total = 0f;
                for (int i = 0; i < related.Length; i++)
                {
                    total += store.GetStatisticValue(related[i]);
                }
                return total;
            }
            return 0f;
        }

        /// <summary>
        /// Returns Meters for distances, Seconds for durations, and Count for everything else. The
        /// listed Count cases give the same result as the default.
        /// </summary>
        public static MeasureUnit GetStatisticCategory(this GameEngine.StatisticsType statistic)
        {
            switch (statistic)
            {
                case GameEngine.StatisticsType.MenuDistance:
                case GameEngine.StatisticsType.CrashLocation:
                case GameEngine.StatisticsType.CurrentDistance:
                case GameEngine.StatisticsType.MaxDistance:
                case GameEngine.StatisticsType.MaxDistanceEasy:
                case GameEngine.StatisticsType.MaxDistanceMedium:
                case GameEngine.StatisticsType.MaxDistanceHard:
                case GameEngine.StatisticsType.MaxDistanceHalloween:
                    return MeasureUnit.Meters;
                case GameEngine.StatisticsType.TrainBurningDuration:
                case GameEngine.StatisticsType.MaxCraftingWagonProductivityTime:
                case GameEngine.StatisticsType.MaxCraftingWagonStallTime:
                case GameEngine.StatisticsType.FlyingTime:
                case GameEngine.StatisticsType.TimeInGrass:
                case GameEngine.StatisticsType.TimeInDesert:
                case GameEngine.StatisticsType.TimeInWinter:
                case GameEngine.StatisticsType.TimeInLava:
                case GameEngine.StatisticsType.TimeInSpace:
                case GameEngine.StatisticsType.TimeInUnderwater:
                case GameEngine.StatisticsType.TimeInMars:
                case GameEngine.StatisticsType.TimeInShop:
                    return MeasureUnit.Seconds;
                case GameEngine.StatisticsType.CowsInSpace:
                case GameEngine.StatisticsType.BanditInHell:
                case GameEngine.StatisticsType.BlobExtinguished:
                case GameEngine.StatisticsType.TracksCrafted:
                case GameEngine.StatisticsType.MaxAnimalsAtMilkWagon:
                case GameEngine.StatisticsType.MaxTracksAheadOfTrain:
                case GameEngine.StatisticsType.TransformedCommodities:
                case GameEngine.StatisticsType.StationReachedQuick:
                case GameEngine.StatisticsType.StationReachedVersus:
                case GameEngine.StatisticsType.StationReachedEndless:
                case GameEngine.StatisticsType.StationMissedEndless:
                case GameEngine.StatisticsType.MaxDifferentAnimalsAtMilkWagon:
                case GameEngine.StatisticsType.KilledAnimals:
                case GameEngine.StatisticsType.DynamitesUsed:
                case GameEngine.StatisticsType.HighestStack:
                case GameEngine.StatisticsType.TreesChopped:
                case GameEngine.StatisticsType.RocksMined:
                case GameEngine.StatisticsType.DashedIntoPlayers:
                case GameEngine.StatisticsType.Deaths:
                case GameEngine.StatisticsType.NumberOfPickaxePickups:
                case GameEngine.StatisticsType.NumberOfBucketPickups:
                case GameEngine.StatisticsType.NumberOfAxePickups:
                case GameEngine.StatisticsType.BridgesBuild:
                case GameEngine.StatisticsType.PutOnBoxWagonIron:
                case GameEngine.StatisticsType.PutOnBoxWagonWood:
                case GameEngine.StatisticsType.KilledDucksWithDynamite:
                case GameEngine.StatisticsType.killedDifferentAnimalsAtOnceUsingDynamite:
                case GameEngine.StatisticsType.KilledSnowmans:
                case GameEngine.StatisticsType.MaxScrews:
                case GameEngine.StatisticsType.TrackLength:
                case GameEngine.StatisticsType.WagonsUpgraded:
                case GameEngine.StatisticsType.WagonsBought:
                case GameEngine.StatisticsType.BoltsSpent:
                    return MeasureUnit.Count;
                default:
                    return MeasureUnit.Count;
            }
        }
    }
}
