/*
 * A tutorial level built on LevelBase. The constructor and StartGame record the tutorial index,
 * and StartGame then queues the tutorial map and waits for its parts. SpawnUnit places each worker
 * relative to a slot from TutorialController.BuildSlots, and PlaceTrain lays a short track beside
 * it and stores a new train in trains. CreateEntity later maps a position back to a train by
 * finding which slot's square contains it and returning the train at that slot's index, so it
 * relies on trains having been added in slot order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Effects;
using Profiles;
using Discord;
using Callbacks;
using Protocols;
using Layout;
using Game.Terrain;
using Statistics;
using Gameplay;
using Entities;


namespace Components
{
	public class TutorialLevel : LevelBase
	{
		/// <summary>
		/// Pushes the level's stores and Slot in this fixed order; reordering the arguments changes
		/// the serialized layout.
		/// </summary>
		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(this.MapStore, this.ValueStore, this.ModeStore, this.TimerStore, this.TerrainStore, this.ActionStore, this.StepStore, this.PlayerStore, this.TimeStore, this.CountStore, this.PausedStore, this.TickStore, this.BoardStore, this.Slot);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override int GetPlayerCount()
		{
			return 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override int GetTeamCount()
		{
			return -1;
		}

		public override GameEngine.GameMode GetGameMode()
		{
			return GameEngine.GameMode.Tutorial;
		}

		/// <summary>
		/// Passes null as the base's second argument and marks the weather as already triggered
		/// from construction.
		/// </summary>
		public TutorialLevel(TrackMap q, int r) : base(q, null)
		{
			this.tutorialIndex = r;
			this.WeatherTriggered = true;
		}

		/// <summary>
		/// The index is stored before base.StartGame runs, so anything reached from the base call
		/// that reads tutorialIndex sees the new value.
		/// </summary>
		public override bool StartGame(EntityManager q, int r, bool s)
		{
			this.tutorialIndex = r;
			base.StartGame(q, r, s);
			GameContext.GetCurrent().GetLobby().ZoomLevel(0f);
			TutorialMap map = new TutorialMap(3, this.tutorialIndex);
			this.QueueAction(map);
			this.QueueAction(map);
			this.WaitForMapParts();
			this.WaitForMapParts();
			return true;
		}

		private int tutorialIndex;

		/// <summary>
		/// q indexes the slot array, so it must be below the number of slots BuildSlots returns for
		/// this tutorial; r == 29 spawns nothing. The worker stands one column right and six rows
		/// down from the slot corner, while its track is laid from the corner itself.
		/// </summary>
		public override Worker SpawnUnit(int q, int r, Controller s)
		{
			GridPoint2[] array = TutorialController.BuildSlots(this.tutorialIndex);
			if (r == 29)
			{
				return null;
			}
			Worker worker = new Worker(q, r, s, -1);
			this.PlaceUnit(worker, array[q].X + 1, array[q].Y + 6);
			this.PlaceTrain(worker, array[q].X, array[q].Y, this.Map);
			return worker;
		}

		/// <summary>
		/// Sets the queued theme to Idle and requests the tutorial track; once five requests have
		/// been made it stops repeating as long as the theme stays Idle.
		/// </summary>
		protected override void UpdateMusic(UpdateContext q)
		{
			float num = GameContext.GetCurrent().GetViewManager().Camera.GetOffsetX();
			Vector3 position = new Vector3(num, q.Input.GetHeightAtX(num) / 2f, 0f);
			this.Map.GetTileAt(TrackMap.ToTile(position));
			if (this.QueuedMusic != LevelBase.MusicTheme.Idle || this.musicRequests < 5u)
			{
				this.QueuedMusic = LevelBase.MusicTheme.Idle;
				GameContext.GetCurrent().GetUserSession().PlayMusic("atm_tutorial");
				this.musicRequests += 1u;
			}
		}

		protected override void OnPartAdded(int q)
		{
		}

		/// <summary>
		/// The train id is 1 for the first train, 0 for the second and the current count after
		/// that, so with two trains already the third gets 2. Target speed is 0.14 minus the
		/// train's own speed limit.
		/// </summary>
		private void PlaceTrain(Worker q, int r, int s, TrackMap ak)
		{
			Train train = new Train((this.Map.Tracks.Count<Train>() == 0) ? 1 : ((this.Map.Tracks.Count<Train>() == 1) ? 0 : this.Map.Tracks.Count<Train>()));
			train.SetTargetSpeed(0.14f - train.GetSpeedLimit());
			this.AddChild(train);
			train.crashWarningMuted = true;
			this.trains.Add(train);
			this.Map.Tracks.Add(train);
			// Lays eight pieces at columns r to r+7 on row s+7 and appends a car on the first
			// seven (i = 0 to 6), then two pieces at columns r+9 and r+10 on row s+6, leaving
			// column r+8 empty.
			for (int i = 0; i <= 7; i++)
			{
				TrackPiece track = new TrackPiece();
				track.Selectable = false;
				ak.PlaceNode(track, i + r, 7 + s, false);
				if (i < 7)
				{
					train.TryAppendCar(ak.GetNodeAtCell(i + r, 7 + s) as TrackPiece, true, false);
				}
			}
			for (int i = 9; i <= 10; i++)
			{
				TrackPiece track = new TrackPiece();
				track.Selectable = false;
				ak.PlaceNode(track, i + r, 6 + s, false);
			}
			// Wagons are reset, a refresh is scheduled and brakes are released only after every
			// piece is placed.
			train.ResetWagons();
			train.ScheduleRefresh(0f);
			train.ReleaseBrakes();
		}

		/// <summary>
		/// Checks each slot's square from (X-1, Y-1) to (X+12, Y+12) inclusive; the first slot
		/// containing q picks the train at the same index. Example: slot (10, 20) covers X 9 to 22
		/// and Y 19 to 32. Returns null with no trains, when the matching slot has no train yet, or
		/// when no slot matches.
		/// </summary>
		public override Train CreateEntity(Vector3 q, SceneObject r)
		{
			if (this.trains.Count == 0)
			{
				return null;
			}
			int num = 0;
			foreach (GridPoint2 slot in TutorialController.BuildSlots(this.tutorialIndex))
			{
				if (q.X >= (double)(slot.X - 1) && q.X <= (double)(slot.X + 12) && q.Y >= (double)(slot.Y - 1) && q.Y <= (double)(slot.Y + 12))
				{
					if (this.trains.Count > num)
					{
						return this.trains[num];
					}
					return null;
				}
				else
				{
					num++;
				}
			}
			return null;
		}

		public override bool HasFinished()
		{
			return false;
		}

		protected override float GetBaseValue()
		{
			return 12f;
		}

		/// <summary>
		/// Returns the train at index q and throws if q is out of range.
		/// </summary>
		public Train SetActionCounter(int q)
		{
			return this.trains[q];
		}

		public override Type GetUnitType()
		{
			return typeof(TutorialMap.TutorialLevel);
		}

		private List<Train> trains = new List<Train>();

		/// <summary>
		/// Counts music requests; UpdateMusic keeps asking while fewer than five were made or the
		/// queued theme is not Idle.
		/// </summary>
		private uint musicRequests;
	}
}
