/*
 * Extension methods on Mode give the biome lists and the text id for each difficulty. When the
 * static ForcedBiome holds anything other than Option0, it overrides every list, so one biome can
 * be pinned for all modes.
 */
using System.Collections.Generic;
using Protocols;

namespace Contracts
{
	internal static class DifficultyExtensions
	{
		public static Kind ForcedBiome;

		/// <summary>
		/// For Option2 and Option3, the list with AllowTrades on stops at Option5, and the list
		/// with it off adds Option7. Unlisted modes get Option1 to Option4.
		/// </summary>
		public static List<Kind> GetAvailableBiomes(this Mode q)
		{
			if (ForcedBiome != Kind.Option0)
			{
				return new List<Kind> { ForcedBiome };
			}
			switch (q)
			{
			case Mode.Option0:
				return new List<Kind> { Kind.Option1, Kind.Option2 };
			case Mode.Option1:
				return new List<Kind>
				{
					Kind.Option1,
					Kind.Option2,
					Kind.Option3
				};
			case Mode.Option2:
			case Mode.Option3:
				if (GameContext.GetCurrent().GetAllowTrades())
				{
					return new List<Kind>
					{
						Kind.Option1,
						Kind.Option2,
						Kind.Option3,
						Kind.Option4,
						Kind.Option5
					};
				}
				return new List<Kind>
				{
					Kind.Option1,
					Kind.Option2,
					Kind.Option3,
					Kind.Option4,
					Kind.Option5,
					Kind.Option7
				};
			default:
				return new List<Kind>
				{
					Kind.Option1,
					Kind.Option2,
					Kind.Option3,
					Kind.Option4
				};
			}
		}

		/// <summary>
		/// Matches GetAvailableBiomes without the trade check: Option2 and Option3 stop at Option4.
		/// </summary>
		public static List<Kind> GetBasicBiomes(this Mode q)
		{
			if (ForcedBiome != Kind.Option0)
			{
				return new List<Kind> { ForcedBiome };
			}
			switch (q)
			{
			case Mode.Option0:
				return new List<Kind> { Kind.Option1, Kind.Option2 };
			case Mode.Option1:
				return new List<Kind>
				{
					Kind.Option1,
					Kind.Option2,
					Kind.Option3
				};
			case Mode.Option2:
			case Mode.Option3:
				return new List<Kind>
				{
					Kind.Option1,
					Kind.Option2,
					Kind.Option3,
					Kind.Option4
				};
			default:
				return new List<Kind>
				{
					Kind.Option1,
					Kind.Option2,
					Kind.Option3,
					Kind.Option4
				};
			}
		}

		/// <summary>
		/// Ignores q. A forced biome fills three slots instead of the usual six.
		/// </summary>
		public static List<Kind> GetAllBiomes(this Mode q)
		{
			if (ForcedBiome != Kind.Option0)
			{
				return new List<Kind> { ForcedBiome, ForcedBiome, ForcedBiome };
			}
			return new List<Kind>
			{
				Kind.Option1,
				Kind.Option2,
				Kind.Option3,
				Kind.Option4,
				Kind.Option5,
				Kind.Option7
			};
		}

		public static bool IsLowDifficulty(this Mode q)
		{
			return q == Mode.Option0;
		}

		/// <summary>
		/// The default branch sits mid-switch but still catches only unlisted modes, so Option1
		/// maps to DifficultyMedium.
		/// </summary>
		public static Strings.Instance ToDifficultyId(this Mode q)
		{
			switch (q)
			{
			case Mode.Option4:
				return Strings.Instance.DifficultyKids;
			case Mode.Option0:
				return Strings.Instance.DifficultyLow;
			default:
				return Strings.Instance.DifficultyMedium;
			case Mode.Option2:
				return Strings.Instance.DifficultyHard;
			case Mode.Option3:
				return Strings.Instance.DifficultyVeryHard;
			}
		}
	}
}
