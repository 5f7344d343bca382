// Stands in for the rooms client library's player of a room (actor): its number, name, user id
// and the custom data it set (SetPlayerData). Local, master and connected are read from the
// client that lists it. A value, as the game reads its last player before it has one.
namespace Core
{
	public struct RoomEntry
	{
		private readonly PhotonPeerTransport owner;
		private readonly string name;
		private readonly string rawId;
		private readonly byte[] playerData;

		internal RoomEntry(PhotonPeerTransport owner, int actorNumber, string name, string rawId, byte[] playerData)
		{
			this.owner = owner;
			this.ActorNumber = actorNumber;
			this.name = name;
			this.rawId = rawId;
			this.playerData = playerData;
		}

		public int ActorNumber { get; }

		public string GetName()
		{
			return this.name;
		}

		public string GetRawId()
		{
			return this.rawId;
		}

		public byte[] GetPlayerData()
		{
			return this.playerData;
		}

		public bool IsLocal()
		{
			return this.ActorNumber == this.owner.GetLocalActorNumber();
		}

		public bool IsMaster()
		{
			RoomRecord room = this.owner.GetRoom();
			return room != null && room.Capacity == this.ActorNumber;
		}

		public bool IsConnected()
		{
			if (!this.owner.IsConnected())
			{
				return false;
			}

			foreach (var player in this.owner.GetPlayers())
			{
				if (player.Key == this.ActorNumber)
				{
					return true;
				}
			}

			return false;
		}
	}
}
