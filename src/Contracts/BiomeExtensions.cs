/*
 * Extension methods on Kind turn a biome value into rendering, terrain, audio and progression
 * settings. Most are switches or range tests. The range tests compare Kind's underlying values, so
 * reordering the enum changes their answers. GetGround shares four static mesh arrays among all
 * callers and fills them on its first call, from the host passed in then. NextBiome reads flags
 * from the current GameContext, so the same biome can lead to different successors between calls.
 */
using System;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;

namespace Contracts
{
	internal static class BiomeExtensions
	{
		private static MeshNode[] spaceGrounds;

		private static MeshNode[] marsGrounds;

		private static MeshNode[] defaultGrounds;

		private static MeshNode[] underwaterGrounds;

		/// <summary>
		/// Option5, the value ToLevelId maps to Space, gets the background colour; every other
		/// value gets the shadow colour.
		/// </summary>
		public static Color GetTint(this Kind q)
		{
			if (q == Kind.Option5)
			{
				return AssetLibrary.backgroundColor;
			}
			return AssetLibrary.shadowColor;
		}

		/// <summary>
		/// With small set, a listed Kind returns its small height; Option0 and unlisted values fall
		/// through to the full-size switch. Example: Option7 gives 87 when small and 54 from the
		/// default branch otherwise.
		/// </summary>
		public static int GetSpriteHeight(this Kind q, bool small = false)
		{
			if (small)
			{
				switch (q)
				{
				case Kind.Option1:
					return 1;
				case Kind.Option2:
					return 31;
				case Kind.Option3:
					return 39;
				case Kind.Option4:
					return 34;
				case Kind.Option5:
					return 56;
				case Kind.Option6:
					return 31;
				case Kind.Option7:
				case Kind.Option8:
					return 87;
				}
			}
			switch (q)
			{
			case Kind.Option0:
			case Kind.Option1:
			case Kind.Option5:
				return 54;
			case Kind.Option2:
				return 105;
			case Kind.Option3:
				return 80;
			case Kind.Option4:
				return 34;
			case Kind.Option6:
				return 95;
			default:
				return 54;
			}
		}

		public static int GetLayer(this Kind q)
		{
			switch (q)
			{
			case Kind.Option1:
				return 1;
			case Kind.Option2:
				return 2;
			case Kind.Option3:
				return 3;
			case Kind.Option4:
				return 4;
			case Kind.Option5:
			case Kind.Option7:
			case Kind.Option8:
				return 5;
			default:
				return 0;
			}
		}

		public static Strings.Instance ToLevelId(this Kind q)
		{
			switch (q)
			{
			case Kind.Option1:
				return Strings.Instance.Grass;
			case Kind.Option2:
				return Strings.Instance.Desert;
			case Kind.Option3:
				return Strings.Instance.Winter;
			case Kind.Option4:
				return Strings.Instance.Lava;
			case Kind.Option5:
				return Strings.Instance.Space;
			case Kind.Option7:
				return Strings.Instance.Mars;
			case Kind.Option8:
				return Strings.Instance.Credits;
			case Kind.Option6:
				return Strings.Instance.Underwater;
			default:
				return Strings.Instance.None;
			}
		}

		/// <summary>
		/// False for values from Option5 through Option8 in numeric order; IsNatural and IsSurface
		/// use the same test.
		/// </summary>
		public static bool IsSolid(this Kind q)
		{
			if (q >= Kind.Option5 && q <= Kind.Option8)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// False for the Option4 to Option5 span and the Option7 to Option8 span, true for
		/// everything else.
		/// </summary>
		public static bool IsWalkable(this Kind q)
		{
			if ((q >= Kind.Option4 && q <= Kind.Option5) || (q >= Kind.Option7 && q <= Kind.Option8))
			{
				return false;
			}
			return true;
		}

		public static string GetBridgeName(this Kind q)
		{
			switch (q)
			{
			case Kind.Option7:
			case Kind.Option8:
				return "Bridge_mars";
			case Kind.Option5:
				return "Bridge_space";
			case Kind.Option4:
				return "Bridge_iron";
			case Kind.Option6:
				return "Bridge_underwater";
			default:
				return "Bridge_wood";
			}
		}

		/// <summary>
		/// Option5 through Option6 get "_space" and Option7 through Option8 get "_mars"; all others
		/// get an empty suffix, which leaves base asset names unchanged.
		/// </summary>
		public static string GetSuffix(this Kind q)
		{
			if (q < Kind.Option5 || q > Kind.Option6)
			{
				if (q >= Kind.Option7 && q <= Kind.Option8)
				{
					return "_mars";
				}
				return "";
			}
			return "_space";
		}

		public static bool IsOutdoor(this Kind q)
		{
			if (q >= Kind.Option1 && q <= Kind.Option3)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only sets the cue's "SpaceSound" parameter. Every unlisted Kind sets 0, so a cue reused
		/// after a space or Mars biome is put back rather than left at the old value.
		/// </summary>
		public static void PlayAmbientSound(this Kind q, c.SoundCue r)
		{
			switch (q)
			{
			case Kind.Option5:
				r.SetParameter("SpaceSound", 1f, false);
				break;
			case Kind.Option6:
				r.SetParameter("SpaceSound", 3f, false);
				break;
			case Kind.Option7:
			case Kind.Option8:
				r.SetParameter("SpaceSound", 2f, false);
				break;
			default:
				r.SetParameter("SpaceSound", 0f, false);
				break;
			}
		}

		public static Scalar GetGravityScale(this Kind q)
		{
			if (q == Kind.Option5)
			{
				return (Scalar)1.5f;
			}
			return (Scalar)2.25f;
		}

		public static bool IsSpaceLike(this Kind q)
		{
			switch (q)
			{
			case Kind.Option5:
			case Kind.Option7:
				return true;
			default:
				return q == Kind.Option8;
			}
		}

		public static bool IsSpecialTerrain(this Kind q)
		{
			if (q >= Kind.Option3 && q <= Kind.Option5)
			{
				return true;
			}
			return false;
		}

		public static bool IsNatural(this Kind q)
		{
			if (q >= Kind.Option5 && q <= Kind.Option8)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false only for values from Option5 through Option8; the Option1 to Option4
		/// clause already lies within q &lt; Option5.
		/// </summary>
		public static bool IsDecorated(this Kind q)
		{
			if ((q >= Kind.Option1 && q <= Kind.Option4) || q < Kind.Option5 || q > Kind.Option8)
			{
				return true;
			}
			return false;
		}

		public static bool IsFlat(this Kind q)
		{
			if (q >= Kind.Option4 && q <= Kind.Option8)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A new Loader is built from s on every call. A negative s wraps to a large ulong through
		/// the unchecked cast.
		/// </summary>
		public static MeshNode GetGround(this Kind q, IGameHost r, int s)
		{
			Loader lb = new Loader((ulong)s, 0ul);
			// Only spaceGrounds is tested, so all four arrays are built together on the first call
			// with that call's r; later calls reuse them and ignore r.
			if (spaceGrounds == null)
			{
				spaceGrounds = new MeshNode[3]
				{
					r.CreateAsset("Ground_1_Space", AnimationData.Type.Idle),
					r.CreateAsset("Ground_2_Space", AnimationData.Type.Idle),
					r.CreateAsset("Ground_3_Space", AnimationData.Type.Idle)
				};
				marsGrounds = new MeshNode[3]
				{
					r.CreateAsset("Ground_1_Mars", AnimationData.Type.Idle),
					r.CreateAsset("Ground_2_Mars", AnimationData.Type.Idle),
					r.CreateAsset("Ground_3_Mars", AnimationData.Type.Idle)
				};
				defaultGrounds = new MeshNode[3]
				{
					r.CreateAsset("Ground_1", AnimationData.Type.Idle),
					r.CreateAsset("Ground_2", AnimationData.Type.Idle),
					r.CreateAsset("Ground_3", AnimationData.Type.Idle)
				};
				underwaterGrounds = new MeshNode[3]
				{
					r.CreateAsset("Ground_1_Underwater", AnimationData.Type.Idle),
					r.CreateAsset("Ground_2_Underwater", AnimationData.Type.Idle),
					r.CreateAsset("Ground_3_Underwater", AnimationData.Type.Idle)
				};
			}
			// Option7 and Option8 share the Mars set; Option0 to Option4 and any other value use
			// the default set.
			switch (q)
			{
			case Kind.Option5:
				return spaceGrounds[lb.NextIntBelow(3)];
			case Kind.Option7:
			case Kind.Option8:
				return marsGrounds[lb.NextIntBelow(3)];
			case Kind.Option6:
				return underwaterGrounds[lb.NextIntBelow(3)];
			default:
				return defaultGrounds[lb.NextIntBelow(3)];
			}
		}

		public static bool IsSurface(this Kind q)
		{
			if (q >= Kind.Option5 && q <= Kind.Option8)
			{
				return false;
			}
			return true;
		}

		public static bool HasSnow(this Kind q)
		{
			if (q == Kind.Option3 || q == Kind.Option5)
			{
				return true;
			}
			return false;
		}

		public static bool IsEnclosed(this Kind q)
		{
			if (q == Kind.Option2 || (q >= Kind.Option4 && q <= Kind.Option6))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Option0 marks the end of the chain and leads to itself. Example: from Option5 with
		/// AllowTrades off and ShowCredits on, the result is Option8; with both off it is Option0.
		/// Option1 skips straight to Option8 whenever GetLogEnabled is true.
		/// </summary>
		public static Kind NextBiome(this Kind q)
		{
			switch (q)
			{
			case Kind.Option1:
				if (GameContext.GetCurrent().GetLogEnabled())
				{
					return Kind.Option8;
				}
				return Kind.Option2;
			case Kind.Option2:
				return Kind.Option3;
			case Kind.Option3:
				return Kind.Option4;
			case Kind.Option4:
				return Kind.Option5;
			case Kind.Option5:
				if (GameContext.GetCurrent().GetAllowTrades())
				{
					return Kind.Option7;
				}
				if (GameContext.GetCurrent().GetShowCredits())
				{
					return Kind.Option8;
				}
				return Kind.Option0;
			case Kind.Option7:
				if (GameContext.GetCurrent().GetShowCredits())
				{
					return Kind.Option8;
				}
				return Kind.Option0;
			case Kind.Option8:
				return Kind.Option0;
			default:
				return Kind.Option0;
			}
		}

		/// <summary>
		/// Steps back only within Option1 to Option5; every other value, including Option7 and
		/// Option8, returns Option0.
		/// </summary>
		public static Kind PreviousBiome(this Kind q)
		{
			switch (q)
			{
			case Kind.Option1:
				return Kind.Option0;
			case Kind.Option2:
				return Kind.Option1;
			case Kind.Option3:
				return Kind.Option2;
			case Kind.Option4:
				return Kind.Option3;
			case Kind.Option5:
				return Kind.Option4;
			default:
				return Kind.Option0;
			}
		}
	}
}
