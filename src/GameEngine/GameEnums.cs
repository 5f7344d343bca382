/*
 * Declares the game's value types as enums: achievement, leaderboard and statistic identifiers,
 * game modes, and layout options for alignment, axis matching and stacking. Each enum has an
 * explicit underlying type, and every value must fit its range: byte for GameMode and
 * StatisticsType, ushort for AchievementID and LeaderboardID, and int for Align, AxisMatch and
 * Stacking. Align and AxisMatch are bit flags meant to be combined. The others are single-choice
 * codes, where the number, not the name, identifies a member.
 */
using System;

namespace GameEngine
{
    /// <summary>
    /// Values form separate blocks: 0, 103 to 131, and 801 to 826. The numeric prefix in a name
    /// doesn't follow value order. For example, _01_30_LEET is 113, between _02_03_DESTRUCTIONIST
    /// at 112 and _02_04_INDUSTRIALIST at 114. Match members by value, not by name prefix or
    /// declaration position.
    /// </summary>
    public enum AchievementID : ushort
    {
        /// <summary>
        /// Zero is also default(AchievementID), so an unset field of this type reads as this
        /// member.
        /// </summary>
        _00_00_DEBUG_ACHIEVEMENT = 0,
        _01_00_DISTANCE_100_EASY = 103,
        _01_01_DISTANCE_200_EASY = 104,
        _01_02_DISTANCE_500_EASY = 105,
        _01_03_DISTANCE_1000_EASY = 106,
        _01_04_DISTANCE_2000_EASY = 107,
        _02_00_DUCKY_DANGER = 109,
        _02_01_SHEPHERD = 110,
        _02_02_ENGINEER = 111,
        _02_03_DESTRUCTIONIST = 112,
        _01_30_LEET = 113,
        _02_04_INDUSTRIALIST = 114,
        _02_05_ROCKETMAN = 115,
        _03_02_NANUK = 116,
        _03_01_MOJAVE_COURIER = 117,
        _03_00_INCURIOUS = 118,
        _03_03_SATANS_MINION = 119,
        _03_04_APPOLLO_13 = 120,
        _01_31_WRONG_WAY = 121,
        _02_06_MISSED_STATIONS = 122,
        _02_07_UNCLE_SCROOGE = 123,
        _04_00_COLLECTOR = 124,
        _04_01_ACHIEVEMENT_MASTER = 125,
        _01_32_MARATHON = 126,
        _10_00_LOST_IN_MENU = 127,
        _03_05_DIVE_MASTER = 128,
        _03_06_MARTIAN = 129,
        _03_07_SHOPAHOLIC = 130,
        _02_08_COWTER_SPACE = 131,
        _01_05_DISTANCE_100_MEDIUM = 801,
        _01_06_DISTANCE_200_MEDIUM = 802,
        _01_07_DISTANCE_500_MEDIUM = 803,
        _01_08_DISTANCE_1000_MEDIUM = 804,
        _01_09_DISTANCE_2000_MEDIUM = 805,
        _01_10_DISTANCE_100_HARD = 806,
        _01_11_DISTANCE_200_HARD = 807,
        _01_12_DISTANCE_500_HARD = 808,
        _01_13_DISTANCE_1000_HARD = 809,
        _01_14_DISTANCE_2000_HARD = 810,
        _01_20_TRACKS_500 = 811,
        _01_21_TRACKS_1000 = 812,
        _01_22_TRACKS_2000 = 813,
        _01_23_TRACKS_4000 = 814,
        _11_00_CLIMATE_CHANGE = 815,
        _11_00_FIRE_FIGHTER = 816,
        _11_00_MEGALOMANIAC = 817,
        _11_00_NO_SPACE_FOR_IMPROVEMENT = 818,
        _11_00_WHERE_THEY_BELONG = 819,
        _11_00_TERMINAL_STATION = 820,
        _12_00_SNOWMANS_LAND = 821,
        _12_00_TOUGH_NUT = 822,
        _13_00_BLAST_FISHING = 823,
        _13_00_MILES_UNDER = 824,
        _13_00_SAVED_BY_NAUSICAA = 825,
        _13_00_FIREWORKS = 826
    }

    /// <summary>
    /// Each member is its own bit, so several combine with |. For example, Left | Up is 17 and
    /// CenterV | CenterH is 12. There is no zero member, so a value of 0 means no alignment bit is
    /// set and has no name.
    /// </summary>
    [Flags]
    public enum Align : int
    {
        Left = 1,
        Right = 2,
        CenterV = 4,
        CenterH = 8,
        Up = 16,
        Down = 32
    }

    /// <summary>
    /// Horizontal | Vertical gives 3, which matches on both axes. None is 0, the default, with no
    /// bit set.
    /// </summary>
    [Flags]
    public enum AxisMatch : int
    {
        Horizontal = 1,
        Vertical = 2,
        None = 0
    }

    /// <summary>
    /// Values run 0 to 14 without gaps. None is the last value, 14, not zero, so default(GameMode)
    /// is Tutorial. A field meant to hold no mode has to be set to None explicitly.
    /// </summary>
    public enum GameMode : byte
    {
        Tutorial = 0,
        Halloween = 1,
        QuickVS = 2,
        Endless = 3,
        BotsOnly = 4,
        TimeAttack = 5,
        Quick = 6,
        KingOfTheHill = 7,
        Sandbox = 8,
        Challenge = 9,
        QuickVSMerged = 10,
        EndlessRouge = 11,
        DebugPlayground = 12,
        MenuBackground = 13,
        None = 14
    }

    /// <summary>
    /// Identifiers run 0 to 19 in declaration order, and default(LeaderboardID) is DebugRecord.
    /// </summary>
    public enum LeaderboardID : ushort
    {
        DebugRecord = 0,
        EndlessRecord = 1,
        QuickRecord = 2,
        LongestTrack = 3,
        DailyEndlessChallenge = 4,
        DailyQuickChallenge = 5,
        EndlessRecordEasy = 6,
        EndlessRecordMedium = 7,
        EndlessRecordHard = 8,
        QuickRecordEasy = 9,
        QuickRecordMedium = 10,
        QuickRecordHard = 11,
        RunningDistance = 12,
        StationsMissed = 13,
        DynamitesUsed = 14,
        EndlessRecordEasyNonHardcore = 15,
        EndlessRecordMediumNonHardcore = 16,
        EndlessRecordHardNonHardcore = 17,
        EndlessBestScore = 18,
        TimeAttackScore = 19
    }

    /// <summary>
    /// default(Stacking) is Horizontal, since Horizontal holds 0.
    /// </summary>
    public enum Stacking : int
    {
        Horizontal = 0,
        Vertical = 1
    }

    /// <summary>
    /// Values are grouped in bands with gaps: 0 to 4, 20, 100 to 126, and 200 to 247, with 242 to
    /// 244 unused. The byte underlying type caps any new member at 255, so only 248 to 255 remain
    /// above the last member. Casting an unlisted byte still gives a value, but one with no name.
    /// </summary>
    public enum StatisticsType : byte
    {
        None = 0,
        StolenCommodities = 1,
        CowsInSpace = 2,
        BanditInHell = 3,
        BlobExtinguished = 4,
        MenuDistance = 20,
        TracksCrafted = 100,
        TrainBurningDuration = 101,
        MaxCraftingWagonProductivityTime = 102,
        MaxCraftingWagonStallTime = 103,
        MaxAnimalsAtMilkWagon = 104,
        MaxTracksAheadOfTrain = 105,
        TransformedCommodities = 106,
        StationReachedQuick = 107,
        StationReachedVersus = 108,
        StationReachedEndless = 109,
        StationMissedEndless = 110,
        CrashLocation = 111,
        MaxDifferentAnimalsAtMilkWagon = 112,
        TrainLength = 113,
        QuickWagonCount = 114,
        TimeAttackWagons = 115,
        TimeAttackScore = 116,
        TimeAttackRunsFinished = 117,
        TimeAttackBestScore = 118,
        DistanceToTrain = 119,
        AnimalsBridged = 120,
        ObjectsBridged = 121,
        CompletedBiomes = 122,
        QuickVsFirstTeamWon = 123,
        JeepExtractedAlive = 124,
        JeepCrushed = 125,
        OrbPickups = 126,
        KilledAnimals = 200,
        WalkedDistance = 201,
        DynamitesUsed = 202,
        HighestStack = 203,
        TreesChopped = 204,
        RocksMined = 205,
        DashedIntoPlayers = 206,
        Deaths = 207,
        FlyingTime = 208,
        NumberOfPickaxePickups = 209,
        NumberOfBucketPickups = 210,
        NumberOfAxePickups = 211,
        Dashed = 212,
        BridgesBuild = 213,
        PutOnBoxWagonIron = 214,
        PutOnBoxWagonWood = 215,
        KilledDucksWithDynamite = 216,
        MeltSnowWithBucket = 217,
        killedDifferentAnimalsAtOnceUsingDynamite = 218,
        KilledSnowmans = 219,
        TimeInGrass = 220,
        TimeInDesert = 221,
        TimeInWinter = 222,
        TimeInLava = 223,
        TimeInSpace = 224,
        TimeInUnderwater = 225,
        TimeInMars = 226,
        TimeInShop = 227,
        MaxScrews = 228,
        CurrentDistance = 229,
        MaxDistance = 230,
        MaxDistanceEasy = 231,
        MaxDistanceMedium = 232,
        MaxDistanceHard = 233,
        TrackLength = 234,
        WagonsUpgraded = 235,
        WagonsBought = 236,
        MaxDistanceKids = 237,
        MaxDistanceExtreme = 238,
        EndStationReached = 239,
        TrainCrashed = 240,
        ExtremeWinterReached = 241,
        BoltsSpent = 245,
        MaxDistanceHalloween = 246,
        NumberOfTotemsCollected = 247
    }
}
