/*
 * Holds the game's localized UI text and builds on-screen button prompts. Translation tables come
 * in through LoadTranslations, keyed first by LanguageID and then by Instance. ApplyLanguage or
 * SetLanguage then picks one table as the current one, so loading has to happen before a language
 * is applied. GetText looks a key up in the current table, then in the English table, then falls
 * back to the enum name. The BuildPrompt methods ask the world state for the bindings of the
 * requested buttons. They turn each binding into one of four fixed characters chosen by its frame
 * size, fill those into a format string's placeholders, and return the text together with the
 * bindings in a Discord.ShapeTimeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Protocols
{
    /// <summary>
    /// Declared abstract, so `new Strings()` is impossible; every member is static and all state
    /// lives in the static fields below, shared by every caller.
    /// </summary>
    public abstract class Strings
    {
        /// <summary>
        /// Maps each of the 18 real LanguageID values (all except Max) to a short language code
        /// string. The codes are used exactly as written, including their mixed letter case. The
        /// field is public, static and mutable. A lookup with Max or any other value that has no
        /// entry throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<LanguageID, string> LanguageNames = new Dictionary<LanguageID, string>
        {
            {
                LanguageID.English, "en"
            },
            {
                LanguageID.German, "de"
            },
            {
                LanguageID.French, "fr"
            },
            {
                LanguageID.Russian, "ru"
            },
            {
                LanguageID.BrazilianPortuguese, "pt-BR"
            },
            {
                LanguageID.Korean, "ko"
            },
            {
                LanguageID.ChineseSimpl, "chs"
            },
            {
                LanguageID.ChineseTrad, "cht"
            },
            {
                LanguageID.Turkish, "tur"
            },
            {
                LanguageID.Italian, "it"
            },
            {
                LanguageID.Polish, "pl"
            },
            {
                LanguageID.Spanish, "es"
            },
            {
                LanguageID.SpanishLat, "es-latam"
            },
            {
                LanguageID.Japanese, "JP"
            },
            {
                LanguageID.Czech, "CZ"
            },
            {
                LanguageID.SwissGerman, "sg"
            },
            {
                LanguageID.Slovak, "sk"
            },
            {
                LanguageID.Thai, "th"
            }
        };

        /// <summary>
        /// Holds one entry for the same 18 languages as LanguageNames. French maps to "_AZERTY" and
        /// Russian to "_JCUKEN", which are the names of those keyboard layouts; every other
        /// language maps to an empty suffix. Like LanguageNames, a lookup with Max throws.
        /// </summary>
        public static Dictionary<LanguageID, string> LanguageKeyboardSuffixes = new Dictionary<LanguageID, string>
        {
            {
                LanguageID.English, ""
            },
            {
                LanguageID.German, ""
            },
            {
                LanguageID.French, "_AZERTY"
            },
            {
                LanguageID.Russian, "_JCUKEN"
            },
            {
                LanguageID.BrazilianPortuguese, ""
            },
            {
                LanguageID.Korean, ""
            },
            {
                LanguageID.ChineseSimpl, ""
            },
            {
                LanguageID.ChineseTrad, ""
            },
            {
                LanguageID.Turkish, ""
            },
            {
                LanguageID.Italian, ""
            },
            {
                LanguageID.Polish, ""
            },
            {
                LanguageID.Spanish, ""
            },
            {
                LanguageID.SpanishLat, ""
            },
            {
                LanguageID.Japanese, ""
            },
            {
                LanguageID.Czech, ""
            },
            {
                LanguageID.SwissGerman, ""
            },
            {
                LanguageID.Slovak, ""
            },
            {
                LanguageID.Thai, ""
            }
        };

        /// <summary>
        /// Every translatable text has a key here, and the translation dictionaries use these keys.
        /// Members carry no explicit values, so each member's number is its position counting from
        /// None = 0. Inserting or reordering members changes the number of every later member,
        /// while their ToString() names stay the same. Those names are what GetText and
        /// GetTextInLanguage return when no translation is found.
        /// </summary>
        public enum Instance
        {
            /// <summary>
            /// This is the first member, so it has value 0 and is what default(Instance) produces.
            /// </summary>
            None,
            Tasks,
            SlowHostInformation,
            EnableVibration,
            BtnAccept,
            BtnContinue,
            PressBtnToContinue,
            BtnBack,
            Congratulations,
            ReplayText,
            TextInputTextFinished,
            TextInputTextUnfinished,
            TextInputTitle,
            TutorialMove,
            TutorialDash,
            TutorialMineWood,
            TutorialMineIron,
            TutorialCraftTrack,
            TutorialPlaceBridge,
            TutorialFillBucket,
            TutorialFillTrain,
            TutorialFinalMessage,
            TutorialPVPTrainWood,
            TutorialPVPCannonWood,
            TutorialPVPCannonIron,
            TutorialPVPFasterThanOpponents,
            TutorialBubbleWaitForOthers1,
            TutorialBubbleWaitForOthers2,
            TutorialStart,
            TutorialQuit,
            TutorialResume,
            TutorialQuitQuestion,
            TutorialSkipQuestion,
            TutorialRestartQuestion,
            TutorialSkip,
            TutorialMenuCharacter,
            TutorialMenuMove,
            Pause,
            TutorialBubbleBuildABridge,
            NormalTrainEngineName,
            DesertTrainEngineName,
            WinterTrainEngineName,
            LavaTrainEngineName,
            SpaceTrainEngineName,
            NormalTrainEngineDescription,
            DesertTrainEngineDescription,
            WinterTrainEngineDescription,
            LavaTrainEngineDescription,
            SpaceTrainEngineDescription,
            CanonWagonName,
            BoxWagonName,
            CraftingWagonName,
            DynamiteWagonName,
            GhostWagonName,
            SuperChargerWagonName,
            TankWagonName,
            TeleporterWagonName,
            SeedWagonName,
            CircusWagonName,
            LightWagonName,
            ReplicatorWagonName,
            CompassWagonName,
            BuffWagonName,
            BlueprintWagonName,
            DroneWagonName,
            MilkWagonName,
            ToasterWagonName,
            CanonWagonDescription,
            BoxWagonDescription,
            CraftingWagonDescription,
            ReplicatorWagonDescription,
            DynamiteWagonDescription,
            GhostWagonDescription,
            SuperChargerDescription,
            TankWagonDescription,
            TeleporterWagonDescription,
            SeedWagonDescription,
            GoatWagonDescription,
            CircusWagonDescription,
            LightWagonDescription,
            CompassWagonDescription,
            BuffWagonDescription,
            BlueprintWagonDescription,
            DroneWagonDescription,
            MilkWagonDescription,
            ToasterWagonDescription,
            MainMenu,
            StartGame,
            Settings,
            Credits,
            Quit,
            RemoveInput,
            SplitInput,
            Graphics,
            Controls,
            KeyboardControls,
            GamepadControls,
            Audio,
            Back,
            Quality,
            Low,
            Medium,
            High,
            Exquisite,
            Resolution,
            Window,
            Windowed,
            Fullscreen,
            BorderlessWindowed,
            Borderless,
            MusicVolume,
            SoundVolume,
            Scheme,
            Move,
            PickUp,
            PutDown,
            Dash,
            Mine,
            Commands,
            Emotes,
            Accept,
            Select,
            ChangeChar,
            DeveloperCredits,
            PublisherCredits,
            AudioCredits,
            FontCredits,
            SpecialThanks,
            Friends,
            EarlyTesters,
            Network,
            Local,
            Online,
            OnlineWithFriends,
            Connecting,
            Lobby,
            Party1StandHere,
            Party2StandHere,
            StartGameStandHere,
            GameMode,
            GameModeQuick,
            GameModeEndless,
            GameModeVersus,
            GameModeKingOfTheHill,
            GameModeSameMap,
            GameModeSplitMap,
            GameModeVersusDescription,
            GameModeEndlessDescripton,
            GameModeQuickDescription,
            GameModeKingOfTheHillDescription,
            GameModeSameMapDescription,
            GameModeSplitMapDescription,
            DifficultyDescription,
            DifficultyLow,
            DifficultyMedium,
            DifficultyHard,
            Seed,
            EnterSeed,
            Randomize,
            PlayTutorial,
            PlayTutorialStandHere,
            Highscore,
            World,
            WorldRank,
            History,
            YouNeedXPlayersToStart,
            YouNeedAtLeastXPlayersToStart,
            GameOver,
            Done,
            Cleared,
            TryAgainStandHere,
            WatchReplayStandHere,
            ReconfigureGameStandHeree,
            Stats,
            Score,
            Now,
            Rank,
            TeamWins,
            TeamRed,
            TeamBlue,
            TeamYellow,
            TeamOrange,
            TeamPurple,
            Resume,
            Restart,
            Reset,
            DoYouReallyWantToRestart,
            QuittoLobby,
            SkipTutorial,
            ScrewsX,
            WagonUpgrade,
            NewWagon,
            NewEngine,
            Exit,
            ExitStandHere,
            ToBeContinued,
            Wagons,
            Engines,
            Characters,
            WagonsUnlocked,
            EnginesUnlocked,
            CharactersUnlocked,
            Char1,
            Char2,
            Char3,
            Char4,
            Char5,
            Char6,
            Char7,
            Char8,
            Char9,
            Char10,
            Char11,
            Char12,
            Char13,
            Char14,
            Char15,
            Char16,
            Char17,
            Char18,
            Char19,
            Char20,
            Char21,
            Char22,
            Char23,
            Char24,
            Char25,
            Rewind,
            RewindToLast,
            Lives,
            SpareEngines,
            StartFromHere,
            Continue,
            DisconnectGameQuestion,
            NewGame,
            SoundVolumeDescription,
            MusicVolumeDescription,
            BtnMenu,
            QuitToMain,
            ContinueFromHere,
            RestartReplay,
            ShowHighscore,
            BtnClose,
            BtnStatistics,
            Loading,
            GeneratingMap,
            NotConnected,
            Ready,
            BtnStart,
            DemoGameplay,
            Replay,
            ExportFiles,
            ExportFilesQuersion,
            LastReplays,
            BtnDelete,
            PressBtnToStart,
            BtnHighscore,
            DistanceWalked,
            TracksPlaced,
            TreesCut,
            RocksMinded,
            DynamitesUsed,
            EnemiesKilled,
            PlayersKilled,
            Suicides,
            TutorialRestart,
            BtnStyle,
            BtnAddBot,
            BtnSelect,
            BtnHelp,
            BtnOpen,
            YourScore,
            WelcomeGameMessage,
            Language,
            PressBtnToJoin,
            QuitToLobby,
            ShowSeed,
            CreatePrivate,
            JoinGame,
            SessionId,
            JoinPrivate,
            RandomMatching,

            Progress,
            CharacterProgress,
            WagonProgress,
            OverallProgress,
            NextInXStations,
            NextIn1Station,
            Encyclopedia,
            NewCharacterUnlocked,
            CharacterXUnlocked,
            TransformerWagonDescription,

            ScrewTrainStation,
            ScrewOptimalPath,
            ScrewCollectible,
            PressXToVoiceChat,
            PressXAcceptYAbort,
            PressXToMark,
            PressXToChat,
            LoadingSounds,
            LoadingModels,
            LoadingTextures,
            LoadingMusic,
            LoadingFonts,
            LoadingShader,

            TaskPickAxeOnlyOnePlayer,
            TaskAxeOnlyOnePlayer,
            TaskBucketOnlyOnePlayer,
            TaskDontDie,
            TaskNothingStolen,
            TaskKillNoAnimals,
            TaskNoFire,
            TaskUseNDynamites,
            TaskBuildAtLeastNTracksAhead,
            TaskNTimesDashed,
            TaskTransformNCommodities,
            TaskAtLeastNAnimalsAtMilkWagon,
            TaskRunNMeters,
            TaskCrafterProductivityForNSeconds,
            TaskStackUpNCommodities,
            TaskFireNSeconds,
            TaskUseLessThanNTracks,

            TutorialEndless0,
            TutorialEndless1,
            TutorialEndless2,
            TutorialEndless3,
            TutorialEndless4,
            TutorialQuick0,
            TutorialQuick1,
            TutorialVS0,
            TutorialVS1,
            TutorialShop0,
            TutorialShop1,
            TutorialShop2,
            TutorialShop3,
            TutorialBot0,
            TutorialBot1,
            TutorialBot2,
            TutorialSandbox0,
            TutorialSandbox1,
            TutorialBotLobby,
            DiscordButton,
            InviteButton,
            ChooseFriendToInviteToGame,
            ChooseRegion,
            ReportBug,
            AutoUploadOptInText,
            AutoUploadOptInTitle,
            AutoUploadOptInTitleShort,
            BtnReject,
            BothTeamsAtXm,
            BottomTeamLeadingWithXm,
            TopTeamLeadingWithXm,
            AddPointAcceptCancel,
            AcceptCancel,
            RegionAuto,
            RegionEU,
            RegionUS,
            RegionASIA,
            RegionAU,
            RegionCAE,
            RegionCN,
            RegionIN,
            RegionJP,
            RegionRU,
            RegionRUE,
            RegionSA,
            RegionKR,
            RegionUSW,
            Region,
            SearchingRegion,
            AllowRandomPlayersToJoin,
            WarningTitle,
            Success,
            Error,
            YouGiftedYourKeyToYourFriend,
            YouNeedToBeOnlineToGrantACopy,
            CantGiftNotOnline,
            SureToGift,
            AllowToJoin,
            DiscordUserXWantsToJoinYourGame,
            LobbyPrivate,

            TaskCrafterUnProductivityForNSeconds,
            TaskDontDashIntoPlayers,

            Distance,
            Screws,
            Speed,
            Time,
            Status,
            Tutorial,
            ChineseHealthInfo,
            ChineseHealthInfoTitle,
            SupporterPack,
            SombreroEnable,
            PrivacyPolicy,

            Disconnect,
            ConnectionLost,
            TryingToReconnect,
            QuitGameQuestion,
            TransformerWagonName,
            WaitingForMasterToReconnect,
            InviteToLobby,
            MasterDisconnected,
            SteamNameInBubble,
            SteamNameInWindow,
            SteamNameDisplay,

            EnablePing,
            PlayerManage,
            Kick,
            Chat,
            AddFriend,
            BoxWagonUpgrade,
            CraftingWagonUpgrade,
            DynamiteWagonUpgrade,
            GhostWagonUpgrade,
            SuperChargerWagonUpgrade,
            TankWagonUpgrade,
            LightWagonUpgrade,
            CompassWagonUpgrade,
            TransformerWagonUpgrade,
            MilkWagonUpgrade,
            MinerWagonDescription,
            MinerWagonName,
            BrakeWagonDescription,
            BrakeWagonName,
            SlotWagonDescription,
            SlotWagonName,
            CollectorWagonDescription,
            CollectorWagonName,
            WarningUpgradeEngine,
            SupporterPackEnableWagon,
            BrakeWagonUpgrade,
            CollectorWagonUpgrade,
            MinerWagonUpgrade,
            SlotWagonUpgrade,

            loadReplayWrongVersion,
            replayReadingError,
            tutorialEmoji,
            TaskAllPlayersChopTree,
            TaskAllPlayersMineRock,
            SaveAndExitStandHere,
            SaveGameLabel,
            BtnChooseSaveGame,
            saveGameReadingError,
            Checkpoints,
            SaveAtLastCheckpointAndQuitToLobby,

            RestartAtXm,
            RestartAtXmStandHere,
            Crashes,
            RetryAtXmStandHere,

            CheckpointsExplanation,
            CheckpointsExplanation2,
            ChooseSavegameOnlyForHost,
            SaveAndQuitExplanation,
            SavegamesOnlyLoadedOnce,
            BrakeWagonUpgrade2,

            BoxWagonDescriptionExtended,
            CraftingWagonDescriptionExtended,
            DynamiteWagonDescriptionExtended,
            GhostWagonDescriptionExtended,
            SuperChargerDescriptionExtended,
            TankWagonDescriptionExtended,
            LightWagonDescriptionExtended,
            CompassWagonDescriptionExtended,
            MilkWagonDescriptionExtended,
            BrakeWagonDescriptionExtended,
            TransformerWagonDescriptionExtended,
            CollectorWagonDescriptionExtended,
            MinerWagonDescriptionExtended,
            SlotWagonDescriptionExtended,
            Reject,
            SecondsAbrv,
            MetersAbrv,
            SecondsAbrvAlt,
            MetersAbrvAlt,
            Info,
            MoreInfo,
            DescriptorHighscores,
            Personal,
            Period,
            Day,
            Week,
            Month,
            Year,
            AllTime,
            PersonalOnly,
            MaxCrashes,
            Filter,
            WatchReplay,
            Report,
            AreYouSureToReport,
            UploadingHighscore,
            MotionSicknessModeExp,
            ColorBlindnessModeExp,
            Accessibility,
            MotionSicknessMode,
            ColorBlindnessMode,
            Gameplay,
            ErrorNotEnoughController,
            Char26,
            Char27,
            Char28,
            Char29,
            Char30,
            Char31,
            Char32,
            Char33,
            Char34,
            Char35,
            PleaseWait,
            ReplayFavorites,
            Empty,
            Favorite,
            Sandbox,
            CraftingBoxAndTankWagonNeededToContinue,
            LobbyStandHere,
            TutorialEmojiMessage,
            AcceptBack,
            AcceptBackCancel,
            AddPointCancel,
            AddPointBackCancel,
            AddPointBack,
            UploadHighscore,
            BotComDescrIron,
            BotComDescrWood,
            BotComDescrTrack,
            BotComDescrBucketWater,
            BotComDescrDynamite,
            BotComDescrBolt,
            BotComDescrRestock,
            BotComDescrBridge,
            DoYouReallyWantToDispose,
            DoYouReallyWantToOverwrite,
            SaveSlotExplanation,
            ContinueStandHere,
            ManageGamepads,
            BotComDescrBoxRestock,
            ReplacingAWagonCanNotBeUndone,
            SureToReplace,
            RespawnPlayer,
            CreateNew,

            _01_00_DISTANCE_100_EASY_Name,
            _01_01_DISTANCE_200_EASY_Name,
            _01_02_DISTANCE_500_EASY_Name,
            _01_03_DISTANCE_1000_EASY_Name,
            _01_04_DISTANCE_2000_EASY_Name,
            _02_00_DUCKY_DANGER_Name,
            _02_01_SHEPHERD_Name,
            _02_02_ENGINEER_Name,
            _02_03_DESTRUCTIONIST_Name,
            _01_30_LEET_Name,
            _02_04_INDUSTRIALIST_Name,
            _02_05_ROCKETMAN_Name,
            _03_02_NANUK_Name,
            _03_01_MOJAVE_COURIER_Name,
            _03_00_INCURIOUS_Name,
            _03_03_SATANS_MINION_Name,
            _03_04_APPOLLO_13_Name,
            _01_31_WRONG_WAY_Name,
            _02_06_MISSED_STATIONS_Name,
            _02_07_UNCLE_SCROOGE_Name,
            _04_00_COLLECTOR_Name,
            _04_01_ACHIEVEMENT_MASTER_Name,
            _01_32_MARATHON_Name,
            _10_00_LOST_IN_MENU_Name,
            _03_07_SHOPAHOLIC_Name,
            _01_05_DISTANCE_100_MEDIUM_Name,
            _01_06_DISTANCE_200_MEDIUM_Name,
            _01_07_DISTANCE_500_MEDIUM_Name,
            _01_08_DISTANCE_1000_MEDIUM_Name,
            _01_09_DISTANCE_2000_MEDIUM_Name,
            _01_10_DISTANCE_100_HARD_Name,
            _01_11_DISTANCE_200_HARD_Name,
            _01_12_DISTANCE_500_HARD_Name,
            _01_13_DISTANCE_1000_HARD_Name,
            _01_14_DISTANCE_2000_HARD_Name,
            _01_20_TRACKS_500_Name,
            _01_21_TRACKS_1000_Name,
            _01_22_TRACKS_2000_Name,
            _01_23_TRACKS_4000_Name,
            _02_08_COWTER_SPACE_Name,
            _03_06_MARTIAN_Name,
            _01_00_DISTANCE_100_EASY_Description,
            _01_01_DISTANCE_200_EASY_Description,
            _01_02_DISTANCE_500_EASY_Description,
            _01_03_DISTANCE_1000_EASY_Description,
            _01_04_DISTANCE_2000_EASY_Description,
            _02_00_DUCKY_DANGER_Description,
            _02_01_SHEPHERD_Description,
            _02_02_ENGINEER_Description,
            _02_03_DESTRUCTIONIST_Description,
            _01_30_LEET_Description,
            _02_04_INDUSTRIALIST_Description,
            _02_05_ROCKETMAN_Description,
            _03_02_NANUK_Description,
            _03_01_MOJAVE_COURIER_Description,
            _03_00_INCURIOUS_Description,
            _03_03_SATANS_MINION_Description,
            _03_04_APPOLLO_13_Description,
            _01_31_WRONG_WAY_Description,
            _02_06_MISSED_STATIONS_Description,
            _02_07_UNCLE_SCROOGE_Description,
            _04_00_COLLECTOR_Description,
            _04_01_ACHIEVEMENT_MASTER_Description,
            _01_32_MARATHON_Description,
            _10_00_LOST_IN_MENU_Description,
            _03_07_SHOPAHOLIC_Description,
            _01_05_DISTANCE_100_MEDIUM_Description,
            _01_06_DISTANCE_200_MEDIUM_Description,
            _01_07_DISTANCE_500_MEDIUM_Description,
            _01_08_DISTANCE_1000_MEDIUM_Description,
            _01_09_DISTANCE_2000_MEDIUM_Description,
            _01_10_DISTANCE_100_HARD_Description,
            _01_11_DISTANCE_200_HARD_Description,
            _01_12_DISTANCE_500_HARD_Description,
            _01_13_DISTANCE_1000_HARD_Description,
            _01_14_DISTANCE_2000_HARD_Description,
            _01_20_TRACKS_500_Description,
            _01_21_TRACKS_1000_Description,
            _01_22_TRACKS_2000_Description,
            _01_23_TRACKS_4000_Description,
            _02_08_COWTER_SPACE_Description,
            _11_00_CLIMATE_CHANGE_Name,
            _11_00_FIRE_FIGHTER_Name,
            _11_00_MEGALOMANIAC_Name,
            _11_00_NO_SPACE_FOR_IMPROVEMENT_Name,
            _11_00_WHERE_THEY_BELONG_Name,
            _11_00_CLIMATE_CHANGE_Description,
            _11_00_FIRE_FIGHTER_Description,
            _11_00_MEGALOMANIAC_Description,
            _11_00_NO_SPACE_FOR_IMPROVEMENT_Description,
            _11_00_WHERE_THEY_BELONG_Description,
            _03_06_MARTIAN_Description,

            Achievements,
            ActivateHighscoresInPrivacyPolicy,
            YouWantToReconnect,
            ErrorNotEnoughControllerRetry,
            Respawn,
            CouldntReachMultiplayerServer,
            WrongSessionID,
            VeryLow,
            SavegamesFullVersionOnly,
            OnlineFullVersionOnly,
            GameModesFullVersionOnly,
            HighscoresFullVersionOnly,
            SeedFullVersionOnly,
            CheckpointsFullVersionOnly,
            ThankYouForPlayingTheDemo,
            ThankYouForPlayingTheDemoDescription,
            BtnSeeMore,

            BucketBuffWagonDescription,
            BucketBuffWagonUpgrade,
            BucketBuffWagonUpgrade2,
            BucketBuffWagonName,
            BucketBuffWagonDescriptionExtended,

            QuitGameHost,
            MarsTrainEngineDescription,
            MoreInfoWithoutButton,
            AchievementsOnlyInFullVersion,
            CreditsTrainEngineDescription,
            YouHaveBeenKicked,

            ThankYouForPlayingTheDemoDescription2,
            DifficultyKids,
            DifficultyKidsExplanation,
            DifficultyVeryHard,
            Char36,
            Char37,
            Char38,
            Char39,
            Char40,
            Char41,
            TutorialMove2,
            DemoMessage,
            ButtonSteam,
            _11_00_TERMINAL_STATION_Name,
            _11_00_TERMINAL_STATION_Description,
            LobbyFull,
            PlayStationNetworkOnly,
            Xb1SwitchProfile,
            Xb1SignOutMessage,
            Xb1SignIn,
            Special,
            CrossPlay,
            WrongPlatform,
            CrossPlayNews,
            HalloweenMode,

            State,
            Players,
            BrowseSessions,
            StateLobby,
            StateGameStart,
            StateGame,
            StateGameEnd,
            Sessions,
            NoValue,
            Toggle,
            ReplayUGCBlocked,
            BlockContent,
            BlockContentOfPlayers,
            Blocked,
            NoSessionsFound,
            RegionZA,
            XVoteKickY,
            XOfYWagons,
            AutosaveHint,
            TimeAttackMode,
            StatisticsCategoryPlayer,
            StatisticsCategoryTrain,
            StatisticsCategoryBiomes,
            StatisticsCategoryModes,
            MinutesAbrvAlt,
            StolenCommodities,
            BlobExtinguished,
            TrainBurningDuration,
            MaxCraftingWagonProductivityTime,
            MaxAnimalsAtMilkWagon,
            MaxCraftingWagonStallTime,
            MaxTracksAheadOfTrain,
            TransformedCommodities,
            StationReachedQuick,
            StationReachedVersus,
            StationReachedEndless,
            StationMissedEndless,
            KilledAnimals,
            WalkedDistance,
            HighestStack,
            TreesChopped,
            RocksMined,
            DashedIntoPlayers,
            Deaths,
            FlyingTime,
            Dashed,
            BridgesBuild,
            MaxScrews,
            TimeInGrass,
            TimeInDesert,
            TimeInWinter,
            TimeInLava,
            TimeInSpace,
            TimeInMars,
            TimeInShop,
            NumberOfPickaxePickups,
            NumberOfBucketPickups,
            NumberOfAxePickups,
            PutOnBoxWagonIron,
            PutOnBoxWagonWood,
            KilledDucksWithDynamite,
            killedDifferentAnimalsAtOnceUsingDynamite,
            TracksCrafted,
            MaxDifferentAnimalsAtMilkWagon,
            MaxDistanceEasy,
            MaxDistanceMedium,
            MaxDistanceHard,
            MaxDistanceKids,
            MaxDistanceExtreme,
            BoltsSpent,
            Statistics,
            CreateTimeModeLobby,
            WeeklyChallenge,
            TrainCrashed,
            EndStationReached,
            TimeAttackModeDescription,
            TimeAttackModeDescription2,
            TimeAttackModeDescription3,
            TimeAttackModeDescription4,
            WeeklySeed,
            WeeklyChallengeDescription,
            CurrentWeek,
            OneWeekAgo,
            NWeeksAgo,
            TwoWeeksAgo,
            ThreeWeeksAgo,
            MiningSpeed,
            MenuLeft,
            MenuUp,
            MenuRight,
            MenuDown,
            MenuAccept,
            MenuBack,
            MainAction,
            SecondaryAction,
            EmojiX,
            TextInputBack,
            Join,
            GameLeft,
            GameRight,
            GameUp,
            GameDown,
            ReplayFaster,
            ReplaySlower,
            ReplayHalt,
            ReplayResume,
            PingStart,
            PingCancel,
            PingAccept,
            PingUp,
            PingDown,
            PingLeft,
            PingRight,
            Zoom,
            Help,
            EmojiTrigger,
            EmojiTrigger2,
            EmojiTrigger3,
            EmojiModifier,
            BtnAdd,
            BtnSet,
            BtnRemove,
            PingMove,
            ChangeCharacter1,
            ChangeCharacter2,
            JoinDiscordHint,
            JoinOurDiscordLong,
            JoinOurDiscord,
            BtnJoin,
            Char42,
            KilledSnowmans,
            Char43,
            _12_00_SNOWMANS_LAND_Name,
            _12_00_SNOWMANS_LAND_Description,
            _12_00_TOUGH_NUT_Name,
            _12_00_TOUGH_NUT_Description,
            UnderwaterTrainEngineDescirption,
            _13_00_FIREWORKS_Name,
            _13_00_FIREWORKS_Description,
            _13_00_BLAST_FISHING_Name,
            _13_00_BLAST_FISHING_Description,
            _13_00_MILES_UNDER_Name,
            _13_00_MILES_UNDER_Description,
            _13_00_SAVED_BY_NAUSICAA_Name,
            _13_00_SAVED_BY_NAUSICAA_Description,
            TimeInUnderwater,
            UnderWaterVision,
            MiniMapSize,
            MiniMapOrient,
            Small,
            Large,
            LeftUp,
            RightUp,
            RightDown,
            LeftDown,
            UnderwaterVisionExp,
            MiniMapExp,
            UnderwaterVisionExp2,
            MiniMap,
            Left,
            Up,
            Right,
            Down,
            UnderwaterUpdateTitle,
            UnderwaterUpdateTitle2,
            UnderwaterUpdateTitle3,
            UnderwaterUpdateText,
            UnderwaterUpdateMore,
            UnderwaterUpdateMore2,
            UnderwaterUpdateMore3,
            UnderwaterUpdateMore4,
            UnderwaterUpdateMore5,
            UnderwaterUpdateMore6,
            UnderwaterUpdateMore7,
            UnderwaterUpdateMore8,
            WishlistBtn,
            Atmosphere,
            DefaultCharacter,
            BannedFromLobby,
            BannedFromLobbyDesc,
            BlockPlayer,
            ShouldBeToBlockList,
            OnlyKick,
            KickBlock,
            BlockedDescription,
            YouHaveBeenBlocked,
            Global,
            Unrailed2,
            TrailerMenuHeader,
            HideBtn,
            HideSessionId,
            JumpToNextBiome,
            JumpNMeter,
            JumpToEnd,
            JumpToBiome,
            DifficultyZen,
            DeadZone,
            RespawnBot,
            JoinSetting,
            JoinAlways,
            JoinLobby,
            JoinShopLobby,
            Desert,
            Lava,
            Space,
            Winter,
            Mars,
            Grass,
            Underwater,
            Char44,
            ThemedMainMenu,
            WatchTrailerMessage,

            /// <summary>
            /// News is the last member and therefore has the highest numeric value; a member added
            /// below it leaves every existing number unchanged.
            /// </summary>
            News,
        }
        
        /// <summary>
        /// Starts as the enum default, English (0). Only ApplyLanguage changes it, and only for a
        /// language that is present in allTranslations, so it always names either English or a
        /// loaded language.
        /// </summary>
        private static LanguageID currentLanguage;

        /// <summary>
        /// The values are stored as ushort and assigned explicitly, so their numbers do not depend
        /// on declaration order. Thai is 0x0e, which puts it before Czech, even though it comes
        /// last in the two dictionaries above; dictionary order has no effect on lookups.
        /// </summary>
        public enum LanguageID : ushort
        {
            English = 0x0000, // en
            German = 0x0001, // de
            French = 0x0002, // fr
            Russian = 0x0003, // ru
            BrazilianPortuguese = 0x0004, // pt-BR
            Korean = 0x0005, // ko
            ChineseSimpl = 0x0006, // chs
            ChineseTrad = 0x0007, // cht
            Turkish = 0x0008, // tur
            Italian = 0x0009, // it
            Polish = 0x000a, // pl
            Spanish = 0x000b, // es
            SpanishLat = 0x000c, // es-latam
            Japanese = 0x000d, // JP
            Thai = 0x000e, // th
            Czech = 0x000f, // CZ
            Slovak = 0x0010, // sk
            SwissGerman = 0x0011, // sg
            /// <summary>
            /// Max (18) is one past the last language and is not itself a language. It has no entry
            /// in LanguageNames or LanguageKeyboardSuffixes. GetLanguageDisplayName returns "" for
            /// it, and IsLanguageSupported returns true for it.
            /// </summary>
            Max = 0x0012,
        }

        /// <summary>
        /// The outer key is the language and the inner dictionary maps text keys to translated
        /// strings. LoadTranslations replaces the whole object, and this class never adds entries
        /// to it.
        /// </summary>
        private static Dictionary<LanguageID, Dictionary<Instance, string>> allTranslations = new Dictionary<LanguageID, Dictionary<Instance, string>>();
        /// <summary>
        /// Starts as an empty dictionary, so until a loaded language is applied, every GetText call
        /// falls through to the English table. After ApplyLanguage, this field refers to the same
        /// inner dictionary object that allTranslations holds, not to a copy.
        /// </summary>
        private static Dictionary<Instance, string> currentTranslations = new Dictionary<Instance, string>();

        /// <summary>
        /// GetText consults this language when the current table has no usable entry. No code in
        /// this class assigns it after its initializer.
        /// </summary>
        private static LanguageID fallbackLanguage = LanguageID.English;

        static Strings()
        {
            // Because LoadTranslations cannot have run yet at this point, this log line is written
            // on every static construction.
            if (allTranslations.Count == 0) 
                Log.Write("No languages loaded", Log.LogLevel.Info);
            // English is not loaded yet, so ApplyLanguage returns at its first check. Nothing is
            // persisted and currentLanguage stays at its default, English. Callers must call
            // SetLanguage again after LoadTranslations.
            SetLanguage(LanguageID.English);
        }

        /// <summary>
        /// Decides whether the Discord hint can be shown.
        /// </summary>
        public static bool IsDiscordHintAvailable()
        {
            // The result is true when the current table has a non-empty JoinDiscordHint entry, or
            // when the current language is English whatever its table holds. For example, German
            // with no entry gives false, while English with no entry gives true.
            return HasTranslation(Instance.JoinDiscordHint) || currentLanguage == LanguageID.English;
        }

        /// <summary>
        /// Returns each language's name written in that language itself, which makes the result
        /// suitable for a language picker. These names do not depend on the loaded translations.
        /// </summary>
        public static string GetLanguageDisplayName(LanguageID language)
        {
            switch (language)
            {
                case LanguageID.English:
                    return "English";
                case LanguageID.BrazilianPortuguese:
                    return "português brasileiro";
                case LanguageID.German:
                    return "Deutsch";
                case LanguageID.Korean:
                    return "한국어";
                case LanguageID.Russian:
                    return "русский";
                case LanguageID.ChineseSimpl:
                    return "简体中文";
                case LanguageID.ChineseTrad:
                    return "繁體中文";
                case LanguageID.French:
                    return "Français";
                case LanguageID.Turkish:
                    return "Türkçe";
                case LanguageID.Italian:
                    return "italiano";
                case LanguageID.Polish:
                    return "polski";
                case LanguageID.Spanish:
                    return "castellano";
                case LanguageID.SpanishLat:
                    return "español latinoamericano";
                case LanguageID.Japanese:
                    return "日本語";
                case LanguageID.Czech:
                    return "Cestina";
                case LanguageID.Slovak:
                    return "Slovensky";
                case LanguageID.SwissGerman:
                    return "Schwiizerdütsch";
                case LanguageID.Thai:
                    return "ไทย";
                default:
                    // Max, or any other ushort value that has no case above, gives an empty
                    // string.
                    return "";
            }
        }
        /// <summary>
        /// The translated MetersAbrvAlt text serves as the format string and the float is placed at
        /// {0}. string.Format is called without a provider, so the number is formatted with the
        /// current culture. If that text has no {0}, the number does not appear in the result.
        /// </summary>
        public static string FormatMeters(float meters) => string.Format(GetText(Instance.MetersAbrvAlt), meters);
        /// <summary>
        /// Works the same way as FormatMeters, but uses the SecondsAbrvAlt text as the format
        /// string.
        /// </summary>
        public static string FormatSeconds(float seconds) => string.Format(GetText(Instance.SecondsAbrvAlt), seconds);

        /// <summary>
        /// Returns true for every value except Thai, including Max and any unnamed ushort value.
        /// Thai still has a code, a keyboard suffix and a display name.
        /// </summary>
        public static bool IsLanguageSupported(LanguageID language)
        {
            // Thai is the only value checked here.
            if (language == LanguageID.Thai) return false;
            return true;
        }

        public static LanguageID GetCurrentLanguage()
        {
            return currentLanguage;
        }
        /// <summary>
        /// Always persists the choice. ApplyLanguage with persist = false switches the language
        /// without writing the file.
        /// </summary>
        public static void SetLanguage(LanguageID language)
        {
            ApplyLanguage(language, true);
        }

        /// <summary>
        /// Switches the current table to an already-loaded language and can optionally save the
        /// choice.
        /// </summary>
        public static void ApplyLanguage(LanguageID language, bool persist)
        {
            // A language that has not been loaded is ignored silently. The current table,
            // currentLanguage and the saved file all stay unchanged, and no error is reported.
            if (!allTranslations.ContainsKey(language)) return;
            // The table is shared by reference with allTranslations, so a later LoadTranslations
            // that supplies a new outer dictionary does not change what is current until this
            // method runs again.
            currentTranslations = allTranslations[language];
            currentLanguage = language;

            // The file receives the enum member's name, for example "German", and not the numeric
            // value or the code from LanguageNames. When FileStorage is null, the null-conditional
            // call skips the write without throwing.
            if (persist)
                Statistics.GameApp.FileStorage?.WriteText("language.txt", language.ToString());
        }

        /// <summary>
        /// Replaces the whole set of tables with the caller's dictionary object, which is not
        /// copied. currentTranslations and currentLanguage keep their old values, so SetLanguage or
        /// ApplyLanguage must follow before GetText uses the new current-language data.
        /// </summary>
        public static void LoadTranslations(Dictionary<LanguageID, Dictionary<Instance, string>> translations)
        {
            allTranslations = translations;
        }

        /// <summary>
        /// Checks only the current language, not the English fallback. A key that is present but
        /// maps to an empty string counts as missing, the same rule GetText applies at its first
        /// step.
        /// </summary>
        public static bool HasTranslation(Instance id)
        {
            return currentTranslations.ContainsKey(id) && currentTranslations[id] != string.Empty;
        }

        /// <summary>
        /// Resolves a key in up to three steps. First it returns a non-empty entry from the current
        /// table. Otherwise, when English is loaded, it returns the English entry, or the key's
        /// enum name if English has no entry. When English is not loaded, it returns an empty
        /// string.
        /// </summary>
        public static string GetText(Instance id)
        {
            // Empty entries are treated as untranslated, so a language can leave a key blank and
            // still show the English text.
            if (currentTranslations.ContainsKey(id) && currentTranslations[id] != string.Empty)
                return currentTranslations[id];

            // This is where the English fallback starts. If English was never loaded, every miss
            // in the current table returns string.Empty from the end of the method.
            if (allTranslations.ContainsKey(fallbackLanguage))
            {
                var fallback = allTranslations[fallbackLanguage];
                var result = "";
                // This step does not skip empty strings. If English holds the key with an empty
                // value, the result is "" rather than the enum name. A key missing entirely, such
                // as TutorialMove2 when English lacks it, returns "TutorialMove2".
                if (!fallback.TryGetValue(id, out result))
                    result = id.ToString();
                return result;
            }

            // This line is reached only when the current table has no usable entry and English is
            // not loaded, so the caller gets an empty string rather than the key name.
            return string.Empty;
        }

        /// <summary>
        /// Looks a key up in one named language without changing the current language and without
        /// falling back to English.
        /// </summary>
        public static string GetTextInLanguage(Instance id, LanguageID language)
        {
            // The dictionary indexer throws KeyNotFoundException when this language was never
            // loaded; GetText has no such failure path.
            var translations = allTranslations[language];
            if (translations.ContainsKey(id) && translations[id] != string.Empty)
                return translations[id];
            // A missing or empty entry is logged with the key and language names at Info level
            // despite the "Error:" prefix. The enum name, for example "Pause", is then returned in
            // place of text.
            Log.Write("Error: missing translation for " + id.ToString() + " in language " + language.ToString(), Log.LogLevel.Info);
            return id.ToString();
        }

        /// <summary>
        /// Fills every placeholder from {0} to {count-1} with nothing and tidies the spacing around
        /// the gaps. For example, "Press {0} to join" with count 1 becomes "Press  to join" and
        /// then "Press to join".
        /// </summary>
        public static string FormatWithBlanks(string format, int count)
        {
            // The array holds count null elements. string.Format renders a null argument as an
            // empty string. A placeholder index of count or higher throws FormatException, and a
            // negative count throws OverflowException when the array is created.
            var blanks = new string[count];
            // Replace makes a single pass over non-overlapping pairs, so two spaces become one but
            // three become two. Trim then removes whitespace left at either end when a placeholder
            // stood at the start or end of the format.
            return string.Format(format, blanks).Replace("  ", " ").Trim();
        }

        /// <summary>
        /// Wraps the single controller in a one-element array and returns exactly what
        /// BuildPromptForGroups produces for it.
        /// </summary>
        public static Discord.ShapeTimeline BuildPromptForGroup(string format, Callbacks.Controller controller, params Callbacks.ControllerState.Button[] buttons)
        {
            return BuildPromptForGroups(format, new[] { controller }, buttons);
        }
        /// <summary>
        /// The world state returns binding groups for the requested buttons and controllers. Each
        /// group becomes one slash-separated text part, and part i fills placeholder {i} of the
        /// format. The result pairs the formatted text with the list of bindings that produced
        /// characters, in the order they were used.
        /// </summary>
        public static Discord.ShapeTimeline BuildPromptForGroups(string format, Callbacks.Controller[] controllers, params Callbacks.ControllerState.Button[] buttons)
        {
            // The number and order of the groups come from QueryButtons, and that order decides
            // which placeholder each group fills.
            var bindingGroups = GameContext.GetCurrent().GetWorldState().QueryButtons(buttons, false, controllers);
            // This is only an initial capacity, one slot per button-controller pair. The list
            // grows if more bindings come back.
            var usedBindings = new List<Contracts.SpriteAnimation>(buttons.Length * controllers.Length);
            var parts = new List<string>(bindingGroups.Count);
            // Tracks bindings already used in earlier groups, or earlier in the same group. Only
            // looping bindings are skipped on a repeat.
            var seen = new HashSet<Contracts.SpriteAnimation>();

            foreach (var bindings in bindingGroups)
            {
                var text = string.Empty;

                foreach (var binding in bindings)
                {
                    // A looping binding is emitted once across the whole prompt. A non-looping one
                    // is emitted, and added to usedBindings, every time it appears. For example,
                    // with groups [[A, B], [A]] where A loops, the second group yields an empty
                    // part.
                    if (binding.IsLooping() && seen.Contains(binding)) continue;

                    seen.Add(binding);
                    usedBindings.Add(binding);

                    switch (binding.GetFrameSize())
                    {
                        case 1:
                            text += "\ue000";
                            break;
                        case 2:
                            text += "\ue001";
                            break;
                        case 3:
                            text += "\ue002";
                            break;
                        case 4:
                            text += "\ue003";
                            break;
                        default:
                            // Any frame size outside 1 to 4 aborts the whole prompt with an
                            // exception. Because the binding was already recorded in seen and
                            // usedBindings just above, that happens after recording but before any
                            // text is returned.
                            throw new ArgumentOutOfRangeException();
                    }

                    // A separator follows every character, including the last one, and the trim
                    // below removes the trailing one.
                    text += "/";
                }

                parts.Add(text.Trim(new[] { '/', ' ' }));
            }

            // The string[] is passed as the params object[] argument through array covariance, so
            // each group fills its own placeholder. Parts beyond the highest placeholder are
            // ignored, and a placeholder with no matching part throws FormatException.
            return new Discord.ShapeTimeline(string.Format(format, parts.ToArray()), usedBindings);
        }

        /// <summary>
        /// Uses bindings the caller already chose, with no grouping, separators or repeat check.
        /// The binding at index i fills placeholder {i} as a single character, using the same
        /// frame-size mapping as BuildPromptForGroups.
        /// </summary>
        public static Discord.ShapeTimeline BuildPromptFromBindings(string format, List<Contracts.SpriteAnimation> bindings)
        {
            var parts = new List<string>();

            foreach (var binding in bindings)
            {
                var item = string.Empty;
                switch (binding.GetFrameSize())
                {
                    case 1:
                        item = "\ue000";
                        break;
                    case 2:
                        item = "\ue001";
                        break;
                    case 3:
                        item = "\ue002";
                        break;
                    case 4:
                        item = "\ue003";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                parts.Add(item);
            }

            // The caller's list object itself is handed to ShapeTimeline along with the formatted
            // text.
            return new Discord.ShapeTimeline(string.Format(format, parts.ToArray()), bindings);
        }

        /// <summary>
        /// Limits the prompt to the controllers that GetTouchedControllers returns. When that list
        /// is empty, no groups are produced; BuildPromptWithFallback covers that case by using the
        /// last controller.
        /// </summary>
        public static Discord.ShapeTimeline BuildPromptForCurrentGroups(string format, params Callbacks.ControllerState.Button[] buttons)
        {
            var controllers = GameContext.GetCurrent().GetWorldState().GetTouchedControllers();

            return BuildPromptForGroups(format, controllers, buttons);
        }
        /// <summary>
        /// Uses every controller that GetAll returns, whether touched or not. The method is
        /// internal, so it can only be called from within the same assembly.
        /// </summary>
        internal static Discord.ShapeTimeline BuildPromptForActiveGroups(string format, params Callbacks.ControllerState.Button[] buttons)
        {
            var controllers = GameContext.GetCurrent().GetWorldState().GetAll();

            return BuildPromptForGroups(format, controllers, buttons);
        }
        /// <summary>
        /// Uses the touched controllers when there are any; otherwise it prompts for
        /// the last controller used. The touched list is read twice.
        /// </summary>
        public static Discord.ShapeTimeline BuildPromptWithFallback(string format, params Callbacks.ControllerState.Button[] buttons)
        {
            // An empty touched list switches to the fallback branch. Otherwise the method behaves
            // the same as BuildPromptForCurrentGroups.
            if (GameContext.GetCurrent().GetWorldState().GetTouchedControllers().Count() == 0)
            {
                // Wraps the single LastController result in a one-element array so that it goes
                // through the same grouping and formatting path as a touched list.
                var controllers = new[] { GameContext.GetCurrent().GetWorldState().LastController() };
                return BuildPromptForGroups(format, controllers, buttons);
            }
            // This branch produces the same result as BuildPromptForCurrentGroups with the same
            // format and buttons.
            return BuildPromptForGroups(format, GameContext.GetCurrent().GetWorldState().GetTouchedControllers(), buttons);
        }
    }
}
