// Stands in for the rooms client library's room: its name and properties as the rooms server
// last sent them. Capacity is the actor number of the room's master client.
namespace Core
{
	public class RoomRecord
	{
		private readonly string name;
		private readonly bool isPrivate;
		private readonly bool isVisible;

		internal RoomRecord(string name, bool isPrivate, bool isVisible, int maxPlayers, int playerCount, int latency, int connection, int status, int mode, int port, int masterActor)
		{
			this.name = name;
			this.isPrivate = isPrivate;
			this.isVisible = isVisible;
			this.MaxPlayers = maxPlayers;
			this.PlayerCount = playerCount;
			this.Latency = latency;
			this.Connection = connection;
			this.Status = status;
			this.Mode = mode;
			this.Port = port;
			this.Capacity = masterActor;
		}

		public int MaxPlayers { get; }

		public int PlayerCount { get; }

		public int Latency { get; }

		public int Connection { get; }

		public int Status { get; }

		public int Mode { get; }

		public int Port { get; }

		public int Capacity { get; }

		public string GetName()
		{
			return this.name;
		}

		public bool IsPrivate()
		{
			return this.isPrivate;
		}

		public bool GetVisibility()
		{
			return this.isVisible;
		}
	}
}
