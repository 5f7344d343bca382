/*
 * Drives a compass wagon that shows where laid track along the train's optimal path runs out. At
 * level 1, Attach walks that path from the head car's tile across consecutive tracks and derives a
 * needle state from the step past the last laid track. That state is synced as a byte through
 * stateBinding. DrawNormal shows a needle aimed at the train's next cell at level 0, or a symbol
 * frame chosen by the state at level 1, and plays a sound on each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons
{
	public class CompassWagon : WagonBase
	{
		/// <summary>
		/// Values double as symbol frame indices in DrawNormal, Lost 0 through Down 5, and fit the
		/// byte stateBinding carries.
		/// </summary>
		private enum NeedleState
		{
			Lost,
			Fault,
			Up,
			Left,
			Right,
			Down
		}

		private NeedleState lastNeedleState;
		protected Sender stateBinding;
		private TrackPiece targetTrack;
		private NeedleState needleState;
		private ModelAsset needleModel;
		private ModelAsset symbolsModel;
		private static readonly Vector3 SymbolOffset = new Vector3(-0.4125f, -0.3125f, 0.85f);
		/// <summary>
		/// Twice the base sizes, so NeedleTransform scales to about 0.118 × 0.125 × 0.1 and shifts
		/// 0.1 down on Z.
		/// </summary>
		private static readonly Vector3 NeedleHeight = 2f * new Vector3(0f, 0.0625f, 0f);
		private static readonly Vector3 NeedleWidth = 2f * new Vector3(0.05892857f, 0f, 0f);
		private static readonly Matrix NeedleTransform = Matrix.CreateScale(NeedleWidth.X, NeedleHeight.Y, 0.1f) * Matrix.CreateTranslation(0f, 0f, -0.1f);
		private const int GridHeight = 5;
		private const int GridWidth = 7;
		public override ItemKind GetKind()
		{
			return ItemKind.Compass;
		}

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(stateBinding, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
		}
		private NeedleState GetNeedleState()
		{
			return needleState;
		}

		/// <summary>
		/// Touches stateBinding only on an actual change; repeating the current state does nothing.
		/// </summary>
		private void SetNeedleState(NeedleState q)
		{
			if (q != needleState)
			{
				needleState = q;
				stateBinding.Remove(this);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			this.stateBinding = LqFactory.Create<byte>(Priority.High, q => (byte)(q as CompassWagon).needleState, (q, r) =>
			{
				(q as CompassWagon).needleState = (NeedleState)r;
			});
		}

		public CompassWagon() : base("CompassWagon_1", 1.6f, 0.75f, Switch.On)
		{
			needleModel = ((SceneObject)this).GetPrimaryService().LoadModel("CompassWagon_Needle");
			symbolsModel = ((SceneObject)this).GetPrimaryService().LoadModel("CompassWagonSymbols");
			MaxLevel = 1;
		}

		public override void Attach(UpdateContext q)
		{
			if (GameContext.EnableReplays)
			{
				return;
			}
			base.Attach(q);
			if (GetTrain() == null)
			{
				return;
			}
			if (GetLevel() == 1)
			{
				TrackPiece lastTrack = null;
				if (!q.Input.OptimalPaths.ContainsKey(GetTrain()))
				{
					SetNeedleState(NeedleState.Lost);
					return;
				}
				GridPoint2[] s = q.Input.OptimalPaths[GetTrain()];
				if (s == null)
				{
					SetNeedleState(NeedleState.Lost);
					return;
				}
				TrackPiece headTrack = GetTrain().GetHeadCar();
				GridPoint2 ab = TrackMap.ToTile(headTrack.WorldPosition);
				int num = Array.IndexOf<GridPoint2>(s, ab);
				// A head tile missing from the path triggers one recomputation, unless the needle
				// already reads Lost.
				if (num < 0 && GetNeedleState() != NeedleState.Lost)
				{
					q.Input.RecomputeOptimalPaths();
					ab = TrackMap.ToTile(headTrack.WorldPosition);
					num = Array.IndexOf<GridPoint2>(s, ab);
				}
				if (num < 0)
				{
					SetNeedleState(NeedleState.Lost);
					return;
				}
				// Stops at the first path cell with no track, leaving lastTrack as the end of the
				// unbroken run from the head.
				using (IEnumerator<GridPoint2> enumerator = s.Skip(num).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						TrackPiece track = q.Input.GetTrackAt(enumerator.Current);
						if (track == null)
						{
							break;
						}
						lastTrack = track;
					}
					if (lastTrack == null)
					{
						SetNeedleState(NeedleState.Lost);
						return;
					}
					GridPoint2 ac = TrackMap.ToTile(lastTrack.WorldPosition);
					// A non-null neighbour at lastTrack's end selects Fault instead of a
					// direction.
					if (lastTrack.NeighbourAtEnd(q.Input) != null)
					{
						SetNeedleState(NeedleState.Fault);
						return;
					}
					// Last track at (3, 4) and missing cell (4, 4) give (1, 0) and Right; a step
					// matching none of the four leaves the state unchanged.
					GridPoint2 ad = enumerator.Current - ac;
					if (ad.X == 1)
					{
						SetNeedleState(NeedleState.Right);
						return;
					}
					if (ad.X == -1)
					{
						SetNeedleState(NeedleState.Left);
						return;
					}
					if (ad.Y == -1)
					{
						SetNeedleState(NeedleState.Down);
						return;
					}
					if (ad.Y == 1)
					{
						SetNeedleState(NeedleState.Up);
					}
				}
			}
		}
		/// <summary>
		/// Column-major index into a 7 × 5 grid: (2, 3) gives 2·5 + 3 = 13; any cell outside gives
		/// −1.
		/// </summary>
		private static int GetCellIndex(GridPoint2 q)
		{
			if (q.X < 0 || q.Y < 0 || q.X >= 7 || q.Y >= 5)
			{
				return -1;
			}
			return q.X * 5 + q.Y;
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			// Sprite index is GetLevel()+1, clamped to 1..2.
			int num = GetLevel() + 1;
			if (num >= 2)
			{
				num = 2;
			}
			if (num <= 1)
			{
				num = 1;
			}
			renderState = ((SceneObject)this).GetPrimaryService().LoadModel("CompassWagon_" + num.ToString());
		}

		public override void DrawNormal(FrameContext q)
		{
			base.DrawNormal(q);
			if (IsBlocked() || GetTrain() == null)
			{
				return;
			}
			if (HasParentLink)
			{
				return;
			}
			int num = GetLevel();
			switch (num)
			{
			case 0:
			{
				// A next cell of (−1, −1) skips the needle.
				if (GetTrain().GetNextCell().X == -1 && GetTrain().GetNextCell().Y == -1)
				{
					break;
				}
				if (!IsInactive())
				{
					Vector3 vector = q.Input.GetTileCenter(GetTrain().GetNextCell()) - WorldPosition;
					// The world angle to the next cell minus the wagon's yaw, applied before
					// TransformMatrix; a cell straight along +Y gives atan2(1, 0) = π/2.
					Matrix matrix = Matrix.CreateRotationZ((float)System.Math.Atan2(vector.Y, vector.X) - rotation.Z) * TransformMatrix;
					needleModel.Draw(matrix, q.Input2, Permissions.Combo12);
				}

					break;
			}
			case 1:
			{
				// With telemetry allowed, frame 4 is drawn turned toward the next cell, and the
				// state symbol and sounds are skipped.
				if (GameContext.AllowTelemetry)
				{
					Vector3 vector2 = q.Input.GetTileCenter(GetTrain().GetNextCell()) - WorldPosition;
					float num2 = (float)System.Math.Atan2(vector2.Y, vector2.X);
					symbolsModel.SetFrame(4);
					Matrix matrix2 = Matrix.CreateScale(scale) * Matrix.CreateRotationZ(num2) * Matrix.CreateTranslation(WorldPosition);
					symbolsModel.Draw(matrix2, q.Input2, Permissions.Combo12);
					break;
				}
				symbolsModel.SetFrame((int)GetNeedleState());
				// 0.3926990… is π/8, so only the yaw modulo π/8 tilts the symbol; a yaw of π/2
				// gives no tilt.
				Matrix matrix3 = Matrix.CreateScale(scale) * Matrix.CreateRotationZ((float)(rotation.Z % 0.39269908169872414)) * Matrix.CreateTranslation(WorldPosition);
				symbolsModel.Draw(matrix3, q.Input2, Permissions.Combo12);
				if (GetNeedleState() != lastNeedleState)
				{
					if (GetNeedleState() != NeedleState.Fault && GetNeedleState() != NeedleState.Fault)
					{
						((SceneObject)this).GetTertiaryService().PlaySoundByName("sfx_wagon_compass_2_advice", WorldPosition, ((SceneObject)this).GetLayer());
					}
					else if (GetNeedleState() == NeedleState.Fault)
					{
						((SceneObject)this).GetTertiaryService().PlaySoundByName("sfx_wagon_compass_2_fault", WorldPosition, ((SceneObject)this).GetLayer());
					}
				}
				// Updated on every draw along this path, so each change plays its sound once.
				lastNeedleState = GetNeedleState();
				break;
			}
			}
		}
	}
}
