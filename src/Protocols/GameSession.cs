using System.Collections.Generic;
using Callbacks;
using GameEngine.Network;
using Gameplay;
using Microsoft.Xna.Framework;
using Profiles;
using Statistics;

namespace Protocols
{
	/// <summary>
	/// A player at this machine: the controller it plays with, its character, its local id (the
	/// tool index of its worker), where it stands and its state in an online room. The sessions
	/// outlive screens, so each new world spawns the same players; Refresh hands them to the
	/// active online controller as this machine's players.
	/// </summary>
	public class GameSession
	{
		/// <summary>
		/// The local id of an entry no local player owns (a bot).
		/// </summary>
		public const int DefaultLocalId = 0;

		private static readonly List<GameSession> sessions = new List<GameSession>();

		private readonly PlayerInfo info = new PlayerInfo();

		public Controller Controller;

		public static IReadOnlyList<GameSession> GetAll()
		{
			return sessions;
		}

		public static int GetLocalCount()
		{
			return sessions.Count;
		}

		/// <summary>
		/// Forgets every local player.
		/// </summary>
		public static void e()
		{
			sessions.Clear();
			Refresh();
		}

		/// <summary>
		/// Records the worker's controller, character and position in the session of its local id,
		/// or in a new session with the lowest free local id, which the worker then takes.
		/// </summary>
		public static void AssignWorker(Worker worker)
		{
			GameSession session = Find(worker.GetToolIndex());
			if (session == null || (session.Controller != null && session.Controller != worker.GetAssignedController()))
			{
				int localId = 0;
				while (Find(localId) != null)
				{
					localId++;
				}
				session = new GameSession();
				session.info.PlayerId = localId;
				sessions.Add(session);
				worker.SetToolIndex(localId);
			}
			session.Controller = worker.GetAssignedController();
			session.info.PlayerIndex = (short)worker.GetWorkerId();
			session.info.Position = worker.Position2;
			Refresh();
		}

		/// <summary>
		/// Drops the session of the worker's local id: that player has left.
		/// </summary>
		public static void A(Worker worker)
		{
			GameSession session = Find(worker.GetToolIndex());
			if (session != null)
			{
				sessions.Remove(session);
				Refresh();
			}
		}

		/// <summary>
		/// Hands the local players to the active online controller.
		/// </summary>
		public static void Refresh()
		{
			List<PlayerInfo> players = new List<PlayerInfo>();
			foreach (GameSession session in sessions)
			{
				players.Add(session.info);
			}
			GameApp.GetActiveScreen().Load(players);
		}

		private static GameSession Find(int localId)
		{
			foreach (GameSession session in sessions)
			{
				if (session.info.PlayerId == localId)
				{
					return session;
				}
			}
			return null;
		}

		public int GetPlayerIndex()
		{
			return info.PlayerIndex;
		}

		public int GetLocalId()
		{
			return info.PlayerId;
		}

		public Vector3 GetPosition()
		{
			return info.Position;
		}

		public void SetPosition(Vector3 position)
		{
			info.Position = position;
		}

		public int GetTeam()
		{
			return info.Team;
		}

		/// <summary>
		/// A changed team is handed to the online controller as SetState does, so the room's
		/// player list (which the host's round start reads) carries it.
		/// </summary>
		public void SetTeam(int team)
		{
			if (info.Team == team)
			{
				return;
			}
			info.Team = (byte)team;
			Refresh();
		}

		public void SetState(NetworkPlayerState state)
		{
			info.State = state;
			Refresh();
		}
	}
}
