/*
 * Maps each achievement id to a resource path under "Achievements/". The switch has one case per
 * listed id, and any id without a case falls back to the same "Locked" path that the debug
 * achievement uses. Several paths do not follow the wording of their id names, so code that
 * searches for an achievement's resource by name should use the path strings here rather than the
 * enum names.
 */
namespace Protocols
{
	public static class AchievementExtensions
	{
		public static string GetPath(this GameEngine.AchievementID achievement)
		{
			switch (achievement)
			{
			// The debug achievement deliberately shares the Locked path with the default case.
			case GameEngine.AchievementID._00_00_DEBUG_ACHIEVEMENT:
				return "Achievements/Locked";
			// Distance ids name the distance first and the difficulty second. For example, the 500
			// medium id maps to "500Medium".
			case GameEngine.AchievementID._01_00_DISTANCE_100_EASY:
				return "Achievements/100Easy";
			case GameEngine.AchievementID._01_01_DISTANCE_200_EASY:
				return "Achievements/200Easy";
			case GameEngine.AchievementID._01_02_DISTANCE_500_EASY:
				return "Achievements/500Easy";
			case GameEngine.AchievementID._01_03_DISTANCE_1000_EASY:
				return "Achievements/1000Easy";
			case GameEngine.AchievementID._01_04_DISTANCE_2000_EASY:
				return "Achievements/2000Easy";
			case GameEngine.AchievementID._01_05_DISTANCE_100_MEDIUM:
				return "Achievements/100Medium";
			case GameEngine.AchievementID._01_06_DISTANCE_200_MEDIUM:
				return "Achievements/200Medium";
			case GameEngine.AchievementID._01_07_DISTANCE_500_MEDIUM:
				return "Achievements/500Medium";
			case GameEngine.AchievementID._01_08_DISTANCE_1000_MEDIUM:
				return "Achievements/1000Medium";
			case GameEngine.AchievementID._01_09_DISTANCE_2000_MEDIUM:
				return "Achievements/2000Medium";
			case GameEngine.AchievementID._01_10_DISTANCE_100_HARD:
				return "Achievements/100Hard";
			case GameEngine.AchievementID._01_11_DISTANCE_200_HARD:
				return "Achievements/200Hard";
			case GameEngine.AchievementID._01_12_DISTANCE_500_HARD:
				return "Achievements/500Hard";
			case GameEngine.AchievementID._01_13_DISTANCE_1000_HARD:
				return "Achievements/1000Hard";
			case GameEngine.AchievementID._01_14_DISTANCE_2000_HARD:
				return "Achievements/2000Hard";
			// Track-count ids put the count before the word, as in "500Tracks", matching the
			// distance pattern.
			case GameEngine.AchievementID._01_20_TRACKS_500:
				return "Achievements/500Tracks";
			case GameEngine.AchievementID._01_21_TRACKS_1000:
				return "Achievements/1000Tracks";
			case GameEngine.AchievementID._01_22_TRACKS_2000:
				return "Achievements/2000Tracks";
			case GameEngine.AchievementID._01_23_TRACKS_4000:
				return "Achievements/4000Tracks";
			case GameEngine.AchievementID._01_30_LEET:
				return "Achievements/Leet";
			case GameEngine.AchievementID._01_31_WRONG_WAY:
				return "Achievements/WrongWay";
			case GameEngine.AchievementID._01_32_MARATHON:
				return "Achievements/Marathon";
			case GameEngine.AchievementID._02_00_DUCKY_DANGER:
				return "Achievements/DuckyDanger";
			case GameEngine.AchievementID._02_01_SHEPHERD:
				return "Achievements/Shepherd";
			// The engineer id maps to "10KTracks", continuing the track-count naming instead of
			// using its own name.
			case GameEngine.AchievementID._02_02_ENGINEER:
				return "Achievements/10KTracks";
			case GameEngine.AchievementID._02_03_DESTRUCTIONIST:
				return "Achievements/Destructionist";
			case GameEngine.AchievementID._02_04_INDUSTRIALIST:
				return "Achievements/Industrialist";
			case GameEngine.AchievementID._02_05_ROCKETMAN:
				return "Achievements/Rocketman";
			// The path here is "MissedOpportunities", not a name built from the id.
			case GameEngine.AchievementID._02_06_MISSED_STATIONS:
				return "Achievements/MissedOpportunities";
			case GameEngine.AchievementID._02_07_UNCLE_SCROOGE:
				return "Achievements/Scrooge";
			case GameEngine.AchievementID._02_08_COWTER_SPACE:
				return "Achievements/CowterSpace";
			// The ids in group 03 map to short names such as Grass, Desert and Snow rather than to
			// their id names.
			case GameEngine.AchievementID._03_00_INCURIOUS:
				return "Achievements/Grass";
			case GameEngine.AchievementID._03_01_MOJAVE_COURIER:
				return "Achievements/Desert";
			case GameEngine.AchievementID._03_02_NANUK:
				return "Achievements/Snow";
			case GameEngine.AchievementID._03_03_SATANS_MINION:
				return "Achievements/Lava";
			case GameEngine.AchievementID._03_04_APPOLLO_13:
				return "Achievements/Space";
			case GameEngine.AchievementID._03_05_DIVE_MASTER:
				return "Achievements/Water";
			case GameEngine.AchievementID._03_06_MARTIAN:
				return "Achievements/Mars";
			case GameEngine.AchievementID._03_07_SHOPAHOLIC:
				return "Achievements/Shopaholic";
			case GameEngine.AchievementID._04_00_COLLECTOR:
				return "Achievements/Collector";
			case GameEngine.AchievementID._04_01_ACHIEVEMENT_MASTER:
				return "Achievements/AchievementMaster";
			case GameEngine.AchievementID._10_00_LOST_IN_MENU:
				return "Achievements/Lost";
			// Several ids share the 11_00 prefix, but each one is a separate enum member with its
			// own case and path.
			case GameEngine.AchievementID._11_00_CLIMATE_CHANGE:
				return "Achievements/ClimateChange";
			case GameEngine.AchievementID._11_00_NO_SPACE_FOR_IMPROVEMENT:
				return "Achievements/NoSpaceForImprovement";
			case GameEngine.AchievementID._11_00_WHERE_THEY_BELONG:
				return "Achievements/WhereTheyBelong";
			case GameEngine.AchievementID._11_00_MEGALOMANIAC:
				return "Achievements/Megalomaniac";
			case GameEngine.AchievementID._11_00_FIRE_FIGHTER:
				return "Achievements/Firefighter";
			// The terminal station id maps to "FinalStation".
			case GameEngine.AchievementID._11_00_TERMINAL_STATION:
				return "Achievements/FinalStation";
			case GameEngine.AchievementID._12_00_SNOWMANS_LAND:
				return "Achievements/Snowmansland";
			case GameEngine.AchievementID._12_00_TOUGH_NUT:
				return "Achievements/ToughNut";
			case GameEngine.AchievementID._13_00_BLAST_FISHING:
				return "Achievements/Blowfish";
			// The miles-under id maps to "20KUnder", and the Nausicaa id below it maps to its
			// short name.
			case GameEngine.AchievementID._13_00_MILES_UNDER:
				return "Achievements/20KUnder";
			case GameEngine.AchievementID._13_00_SAVED_BY_NAUSICAA:
				return "Achievements/Nausicaa";
			// The fireworks id maps to "Rocket", which is a different path from the "Rocketman"
			// used by the rocketman id.
			case GameEngine.AchievementID._13_00_FIREWORKS:
				return "Achievements/Rocket";
			// Any id not listed above, including out-of-range values cast to the enum, shows the
			// Locked resource.
			default:
				return "Achievements/Locked";
			}
		}
	}
}
