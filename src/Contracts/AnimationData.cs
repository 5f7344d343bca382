/*
 * Static tables describing each AnimationData.Type: how many frames it has and how long each frame
 * lasts relative to the others, plus helpers that sum a type's durations and swap a generic type
 * for a variant chosen by an integer code. FrameCounts sizes the per-frame arrays AnimationCache
 * builds, and GetTotalDuration reads both tables, so a type must appear in each before it is used.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Scripting;
using Effects;
using Components;

namespace Contracts
{
	public class AnimationData
	{
		/// <summary>
		/// Members key both tables below and AnimationCache keys; ResolveVariant maps Idle, Slash,
		/// Walk and Carry onto the numbered, Bot and IdleCarry members.
		/// </summary>
		public enum Type
		{
			Idle,
			Idle7,
			Idle8,
			IdleBot,
			Carry,
			IdleCarry,
			Slash,
			Slash7,
			Slash8,
			Slash12,
			Slash14,
			SlashBot,
			Walk,
			Walk7,
			Walk8,
			WalkBot,
			GhostWalk,
			Mine,
			Floor,
			Respawn,
			Respawn8,
			RespawnBlob,
			Craft,
			Craft1,
			Craft2,
			Craft2A,
			Craft2B,
			Craft3A,
			Craft3B,
			CraftDynamite,
			Fly,
			Swim,
			Ride,
			IdleCraft,
			IdleCraft1,
			IdleCraft2,
			IdleCraft3,
			Stomp,
			Drink,
			WalkWalrus,
			Open,
			Opened,
			IdleCart,
			IdleGhostWagon,
			IdleSuperchargerWagon,
			CannonShoot,
			CraftSeed,
			Countdown,
			Wagon,
			Wagon2Wagon,
			Active,
			Inactive,
			Selected,
			ActiveLeft,
			SelectedLeft,
			ActiveRight,
			SelectedRight,
			CompassWagonSymbols,
			MakeShieldActiveSoNoOneGetsHitByAnIncomingAsteroid,
			Pet,
			Collect,
			Crunch,
			Spin,
			ActivateLever,
			ActiveBrakeWagon,
			Activate,
			Deactivate,
			BossMine,
			SpecialTotem,
			Wave
		}

		/// <summary>
		/// Read through the indexer, so a type with no entry throws KeyNotFoundException; counts
		/// run from 1 up to 16 for Stomp.
		/// </summary>
		public static Dictionary<Type, int> FrameCounts = new Dictionary<Type, int>(DelegateEqualityComparer<Type>.Default()) { 
		{
			Type.Idle,
			1
		},
		{
			Type.Idle7,
			1
		},
		{
			Type.Idle8,
			1
		},
		{
			Type.IdleBot,
			1
		},
		{
			Type.Floor,
			1
		},
		{
			Type.Carry,
			8
		},
		{
			Type.IdleCarry,
			1
		},
		{
			Type.Slash,
			7
		},
		{
			Type.Slash7,
			7
		},
		{
			Type.Slash8,
			7
		},
		{
			Type.Slash12,
			7
		},
		{
			Type.Slash14,
			7
		},
		{
			Type.SlashBot,
			7
		},
		{
			Type.Walk,
			8
		},
		{
			Type.Walk7,
			8
		},
		{
			Type.Walk8,
			8
		},
		{
			Type.WalkBot,
			1
		},
		{
			Type.WalkWalrus,
			10
		},
		{
			Type.GhostWalk,
			4
		},
		{
			Type.Mine,
			2
		},
		{
			Type.Craft1,
			14
		},
		{
			Type.Craft2,
			8
		},
		{
			Type.Craft2A,
			8
		},
		{
			Type.Craft2B,
			8
		},
		{
			Type.Craft3A,
			7
		},
		{
			Type.Craft3B,
			7
		},
		{
			Type.CraftDynamite,
			7
		},
		{
			Type.IdleCraft,
			1
		},
		{
			Type.IdleCraft1,
			1
		},
		{
			Type.IdleCraft2,
			1
		},
		{
			Type.IdleCraft3,
			1
		},
		{
			Type.Fly,
			4
		},
		{
			Type.Swim,
			6
		},
		{
			Type.Ride,
			1
		},
		{
			Type.Respawn,
			1
		},
		{
			Type.Respawn8,
			1
		},
		{
			Type.RespawnBlob,
			10
		},
		{
			Type.Stomp,
			16
		},
		{
			Type.Drink,
			10
		},
		{
			Type.Open,
			6
		},
		{
			Type.Opened,
			1
		},
		{
			Type.IdleCart,
			1
		},
		{
			Type.IdleGhostWagon,
			5
		},
		{
			Type.IdleSuperchargerWagon,
			4
		},
		{
			Type.CannonShoot,
			5
		},
		{
			Type.CraftSeed,
			4
		},
		{
			Type.Countdown,
			6
		},
		{
			Type.Wagon,
			4
		},
		{
			Type.Wagon2Wagon,
			4
		},
		{
			Type.Active,
			1
		},
		{
			Type.Inactive,
			1
		},
		{
			Type.Selected,
			1
		},
		{
			Type.SelectedLeft,
			1
		},
		{
			Type.SelectedRight,
			1
		},
		{
			Type.ActiveLeft,
			1
		},
		{
			Type.ActiveRight,
			1
		},
		{
			Type.CompassWagonSymbols,
			6
		},
		{
			Type.MakeShieldActiveSoNoOneGetsHitByAnIncomingAsteroid,
			2
		},
		{
			Type.Pet,
			12
		},
		{
			Type.Collect,
			3
		},
		{
			Type.Crunch,
			5
		},
		{
			Type.Spin,
			12
		},
		{
			Type.ActivateLever,
			9
		},
		{
			Type.ActiveBrakeWagon,
			1
		},
		{
			Type.Activate,
			4
		},
		{
			Type.Deactivate,
			6
		},
		{
			Type.BossMine,
			6
		},
		{
			Type.SpecialTotem,
			6
		},
		{
			Type.Wave,
			6
		} };

		/// <summary>
		/// Per-frame durations in frame order; a value above 1 holds that frame longer, as with
		/// Slash, whose fifth and seventh frames last 3 while the rest last 1.
		/// </summary>
		public static Dictionary<Type, float[]> FrameDurations = new Dictionary<Type, float[]>(DelegateEqualityComparer<Type>.Default()) { 
		{
			Type.Idle,
			new float[1] { 1f }
		},
		{
			Type.Idle7,
			new float[1] { 1f }
		},
		{
			Type.Idle8,
			new float[1] { 1f }
		},
		{
			Type.IdleBot,
			new float[1] { 1f }
		},
		{
			Type.Floor,
			new float[1] { 1f }
		},
		{
			Type.Carry,
			new float[8] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.CraftDynamite,
			new float[7] { 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.IdleCarry,
			new float[1] { 1f }
		},
		{
			Type.Slash,
			new float[7] { 1f, 1f, 1f, 1f, 3f, 1f, 3f }
		},
		{
			Type.Slash7,
			new float[7] { 1f, 1f, 1f, 1f, 3f, 1f, 3f }
		},
		{
			Type.Slash8,
			new float[7] { 1f, 1f, 1f, 1f, 3f, 1f, 3f }
		},
		{
			Type.Slash12,
			new float[7] { 1f, 1f, 1f, 1f, 3f, 1f, 3f }
		},
		{
			Type.Slash14,
			new float[7] { 1f, 1f, 1f, 1f, 3f, 1f, 3f }
		},
		{
			Type.SlashBot,
			new float[7] { 1f, 1f, 1f, 1f, 3f, 1f, 3f }
		},
		{
			Type.Walk,
			new float[8] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Walk7,
			new float[8] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Walk8,
			new float[8] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.WalkBot,
			new float[8] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.WalkWalrus,
			new float[10] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.GhostWalk,
			new float[4] { 8f, 1f, 8f, 1f }
		},
		{
			Type.Mine,
			new float[2] { 1f, 1f }
		},
		{
			Type.Craft1,
			new float[14]
			{
				3f, 1f, 3f, 3f, 1f, 3f, 3f, 1f, 3f, 3f,
				1f, 3f, 3f, 1f
			}
		},
		{
			Type.Craft2,
			new float[8] { 1f, 1f, 5f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Craft2A,
			new float[8] { 1f, 1f, 5f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Craft2B,
			new float[8] { 1f, 1f, 5f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Craft3A,
			new float[7] { 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Craft3B,
			new float[7] { 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.IdleCraft,
			new float[1] { 1f }
		},
		{
			Type.IdleCraft1,
			new float[1] { 1f }
		},
		{
			Type.IdleCraft2,
			new float[1] { 1f }
		},
		{
			Type.IdleCraft3,
			new float[1] { 1f }
		},
		{
			Type.Fly,
			new float[4] { 1f, 1f, 1f, 1f }
		},
		{
			Type.Swim,
			new float[6] { 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Ride,
			new float[1] { 1f }
		},
		{
			Type.Respawn,
			new float[1] { 1f }
		},
		{
			Type.Respawn8,
			new float[1] { 1f }
		},
		{
			Type.RespawnBlob,
			new float[10] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Stomp,
			new float[16]
			{
				1f, 1f, 1f, 1f, 4f, 1f, 1f, 1f, 1f, 1f,
				1f, 1f, 1f, 1f, 2f, 1f
			}
		},
		{
			Type.Drink,
			new float[10] { 1f, 1f, 1f, 1f, 1f, 5f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Open,
			new float[6] { 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Opened,
			new float[1] { 1f }
		},
		{
			Type.IdleCart,
			new float[1] { 1f }
		},
		{
			Type.IdleGhostWagon,
			new float[5] { 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.IdleSuperchargerWagon,
			new float[4] { 1f, 1f, 1f, 1f }
		},
		{
			Type.CannonShoot,
			new float[5] { 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.CraftSeed,
			new float[4] { 1f, 1f, 1f, 1f }
		},
		{
			Type.Countdown,
			new float[6] { 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.Wagon,
			new float[4] { 1f, 1f, 1f, 1f }
		},
		{
			Type.Wagon2Wagon,
			new float[4] { 1f, 1f, 1f, 1f }
		},
		{
			Type.Active,
			new float[1] { 1f }
		},
		{
			Type.Inactive,
			new float[1] { 1f }
		},
		{
			Type.Selected,
			new float[1] { 1f }
		},
		{
			Type.SelectedLeft,
			new float[1] { 1f }
		},
		{
			Type.SelectedRight,
			new float[1] { 1f }
		},
		{
			Type.ActiveLeft,
			new float[1] { 1f }
		},
		{
			Type.ActiveRight,
			new float[1] { 1f }
		},
		{
			Type.CompassWagonSymbols,
			new float[6] { 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.MakeShieldActiveSoNoOneGetsHitByAnIncomingAsteroid,
			new float[2] { 1f, 1f }
		},
		{
			Type.Pet,
			new float[12]
			{
				1f, 1f, 1f, 1f, 1f, 5f, 1f, 1f, 1f, 1f,
				1f, 1f
			}
		},
		{
			Type.Collect,
			new float[3] { 0.7f, 0.7f, 0.7f }
		},
		{
			Type.Crunch,
			new float[5] { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f }
		},
		{
			Type.Spin,
			new float[12]
			{
				1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f,
				1f, 1f
			}
		},
		{
			Type.ActivateLever,
			new float[9] { 1f, 1f, 1f, 1f, 3f, 1f, 1f, 1f, 1f }
		},
		{
			Type.ActiveBrakeWagon,
			new float[1] { 1f }
		},
		{
			Type.Activate,
			new float[4] { 1f, 1f, 1f, 1f }
		},
		{
			Type.Deactivate,
			new float[6] { 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.BossMine,
			new float[6] { 1f, 1f, 1f, 1f, 1f, 1f }
		},
		{
			Type.SpecialTotem,
			new float[6] { 6f, 6f, 6f, 6f, 6f, 6f }
		},
		{
			Type.Wave,
			new float[6] { 3f, 2f, 1f, 1f, 1f, 2f }
		} };

		/// <summary>
		/// Sums the first FrameCounts[q] durations: Slash gives 1+1+1+1+3+1+3 = 11, Wave
		/// 3+2+1+1+1+2 = 10, and Stomp fourteen 1s plus 4 and 2 = 20.
		/// </summary>
		public static float GetTotalDuration(Type q)
		{
			float total = 0f;
			// Throws KeyNotFoundException for a type absent from FrameCounts; FrameDurations is
			// read the same way.
			int frameCount = FrameCounts[q];
			// The bound is the frame count, not the array length, so WalkBot, counted as one
			// frame, totals 1 although its array lists eight durations.
			for (int i = 0; i < frameCount; i++)
			{
				total += FrameDurations[q][i];
			}
			return total;
		}

		/// <summary>
		/// Returns r unchanged unless q is one of the listed codes and r is a generic type that
		/// code has a variant for.
		/// </summary>
		public static Type ResolveVariant(int q, Type r)
		{
			// Codes 13 to 16, 21 to 28 and 41 use the 7 variants: q = 14 with Walk gives Walk7,
			// while Carry passes through.
			if ((q >= 13 && q <= 16) || (q >= 21 && q <= 28) || q == 41)
			{
				// The code ranges tested here and below do not overlap, so at most one branch
				// applies.
				if (r == Type.Idle)
				{
					return Type.Idle7;
				}
				if (r == Type.Slash)
				{
					return Type.Slash7;
				}
				if (r == Type.Walk)
				{
					return Type.Walk7;
				}
				return r;
			}
			// Codes 17 to 20 use the 8 variants, e.g. q = 18 with Slash gives Slash8.
			if (q >= 17 && q <= 20)
			{
				if (r == Type.Idle)
				{
					return Type.Idle8;
				}
				if (r == Type.Slash)
				{
					return Type.Slash8;
				}
				if (r == Type.Walk)
				{
					return Type.Walk8;
				}
				return r;
			}
			// Code 29 also maps Carry to IdleCarry, so its carry animation has one frame instead
			// of eight.
			if (q == 29)
			{
				if (r == Type.Carry)
				{
					return Type.IdleCarry;
				}
				if (r == Type.Idle)
				{
					// IdleBot and WalkBot each count one frame, while SlashBot keeps Slash's
					// seven.
					return Type.IdleBot;
				}
				if (r == Type.Slash)
				{
					return Type.SlashBot;
				}
				if (r == Type.Walk)
				{
					return Type.WalkBot;
				}
				return r;
			}
			// Codes 30 and 32 change only Slash, to Slash12 and Slash14, which share Slash's 7
			// frames and durations.
			if (q == 30)
			{
				if (r == Type.Slash)
				{
					return Type.Slash12;
				}
				return r;
			}
			if (q == 32)
			{
				if (r == Type.Slash)
				{
					return Type.Slash14;
				}
				return r;
			}
			// Any other code, such as 31 or 0, keeps r.
			return r;
		}
	}
}
