// Stands in for the online rooms service's client peer (Photon): connecting to the name server,
// the region list and region pings, the region's master server, joining, creating and leaving
// rooms, the players of the room and their data, and events between them. It talks to the rooms
// server stand-in (RoomServer) at the GAME_ROOMS_SERVER setting (host:port, default
// 127.0.0.1:5055); the host names and app ids the game passes are not called. When no server
// answers there, this process hosts it. GAME_ROOMS_REGIONS lists the regions it offers (default
// "eu"). Like the library, replies and events are handed on inside Service(), on the caller's
// thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Effects;

namespace Core
{
	public class PhotonPeerTransport
	{
		private static readonly object hostLock = new object();
		private static RoomServer hostedServer;

		private readonly string serverHost;
		private readonly int serverPort;
		private readonly ConcurrentQueue<Tuple<Connection, byte[]>> incoming = new ConcurrentQueue<Tuple<Connection, byte[]>>();
		private Connection connection;
		private LeaderboardKind state = LeaderboardKind.Uninitialized;
		private int errorCode;
		private string appId;
		private string appVersion;
		private string nickName;
		private string userId;
		private byte[] playerData;
		private int localActorNumber = -1;
		private int leavingActorNumber = -1;
		private RoomRecord room;
		private List<KeyValuePair<int, RoomEntry>> players = new List<KeyValuePair<int, RoomEntry>>();

		private sealed class Connection
		{
			public TcpClient Socket;
			public Stream Stream;
			public readonly object SendLock = new object();
		}

		public static PhotonPeerTransport Default { get; } = new PhotonPeerTransport();

		public PhotonPeerTransport()
		{
			string setting = Environment.GetEnvironmentVariable("GAME_ROOMS_SERVER");
			if (string.IsNullOrEmpty(setting))
			{
				setting = "127.0.0.1:5055";
			}

			int colon = setting.LastIndexOf(':');
			this.serverHost = setting.Substring(0, colon);
			this.serverPort = int.Parse(setting.Substring(colon + 1));
		}

		/// <summary>The sender's actor number (or the player's, for 255 join / 254 leave), the event code, the data and its length.</summary>
		public event Action<int, byte, byte[], int> MessageReceived;

		public event Action<List<StringPair>> RegionListReceived;

		/// <summary>Pairs of a pinged host and its round trip in milliseconds.</summary>
		public List<Pair<string, int>> RegionPings { get; } = new List<Pair<string, int>>();

		public bool IsInitialized()
		{
			return this.state != LeaderboardKind.Uninitialized;
		}

		public void Setup(string appId, string appVersion)
		{
			this.appId = appId;
			this.appVersion = appVersion;
			this.state = LeaderboardKind.PeerCreated;
		}

		public LeaderboardKind GetState()
		{
			return this.state;
		}

		public int GetErrorCode()
		{
			return this.errorCode;
		}

		public bool IsConnected()
		{
			Connection current = this.connection;
			return current != null && current.Socket.Connected;
		}

		public bool ConnectToNameServer(string appId, string nameServerHost, string nickName, QualityLevel level, string userId, string ticket)
		{
			lock (this.RegionPings)
			{
				this.RegionPings.Clear();
			}

			if (!this.Connect(appId, nickName, userId))
			{
				return false;
			}

			this.state = LeaderboardKind.ConnectingToNameServer;
			return true;
		}

		public bool ConnectToRegionMaster(string appId, string region, string address, string nickName, QualityLevel level, string userId, string ticket)
		{
			if (!this.IsConnected() && !this.Connect(appId, nickName, userId))
			{
				return false;
			}

			this.state = LeaderboardKind.Authenticating;
			return this.Send(RoomWire.EnterRegion, w => w.Write(region));
		}

		/// <summary>Measures a connection to the host on the rooms server's port, in the background.</summary>
		public void PingServer(string host)
		{
			ThreadPool.QueueUserWorkItem(_ =>
			{
				int milliseconds = int.MaxValue;
				Stopwatch watch = Stopwatch.StartNew();
				try
				{
					using (TcpClient probe = new TcpClient())
					{
						probe.Connect(host, this.serverPort);
						milliseconds = (int)watch.ElapsedMilliseconds;
					}
				}
				catch (SocketException)
				{
					// Unreachable: it stays the slowest.
				}

				lock (this.RegionPings)
				{
					this.RegionPings.Add(new Pair<string, int>(host, milliseconds));
				}
			});
		}

		public bool JoinOrCreateRoom(string name, bool createOnly, int playerCount, int mode, int connection, int status)
		{
			return this.SendJoin(RoomWire.JoinOrCreate, w =>
			{
				w.Write(name);
				w.Write(createOnly);
				w.Write(playerCount);
				w.Write(mode);
				w.Write(connection);
				w.Write(status);
				RoomWire.WriteBytes(w, this.playerData);
			});
		}

		public bool JoinRoom(string name)
		{
			return this.SendJoin(RoomWire.Join, w =>
			{
				w.Write(name);
				RoomWire.WriteBytes(w, this.playerData);
			});
		}

		public bool JoinRandomRoom(string lobbyFilter)
		{
			return this.SendJoin(RoomWire.JoinRandom, w =>
			{
				w.Write(lobbyFilter ?? "");
				RoomWire.WriteBytes(w, this.playerData);
			});
		}

		/// <summary>Creates and joins the room; for the room this client is in, sets its properties.</summary>
		public bool CreateRoom(string name, bool isPrivate, bool isVisible, int playerCount, int mode, int connection, int status, int port)
		{
			if (this.room != null && this.room.GetName() == name)
			{
				return this.Send(RoomWire.UpdateRoom, w =>
				{
					w.Write(isPrivate);
					w.Write(isVisible);
					w.Write(playerCount);
					w.Write(mode);
					w.Write(connection);
					w.Write(status);
					w.Write(port);
				});
			}

			return this.SendJoin(RoomWire.Create, w =>
			{
				w.Write(name);
				w.Write(isPrivate);
				w.Write(isVisible);
				w.Write(playerCount);
				w.Write(mode);
				w.Write(connection);
				w.Write(status);
				w.Write(port);
				RoomWire.WriteBytes(w, this.playerData);
			});
		}

		public void LeaveRoom()
		{
			if (this.localActorNumber == -1 || !this.Send(RoomWire.Leave, null))
			{
				return;
			}

			this.leavingActorNumber = this.localActorNumber;
			this.ClearRoom();
			this.state = LeaderboardKind.ConnectedToMaster;
		}

		public int GetLocalActorNumber()
		{
			return this.localActorNumber;
		}

		public RoomEntry GetLocalPlayer()
		{
			foreach (KeyValuePair<int, RoomEntry> player in this.players)
			{
				if (player.Key == this.localActorNumber)
				{
					return player.Value;
				}
			}

			return new RoomEntry(this, this.localActorNumber, this.nickName, this.userId, this.playerData);
		}

		/// <summary>The room's players by actor number, in joining order.</summary>
		public List<KeyValuePair<int, RoomEntry>> GetPlayers()
		{
			return new List<KeyValuePair<int, RoomEntry>>(this.players);
		}

		public RoomRecord GetRoom()
		{
			return this.room;
		}

		/// <summary>The data is copied: the caller may reuse its array.</summary>
		public void SetPlayerData(byte[] data)
		{
			this.playerData = (byte[])data.Clone();
			if (this.localActorNumber != -1)
			{
				this.Send(RoomWire.PlayerData, w => RoomWire.WriteBytes(w, this.playerData));
			}
		}

		public void UpdatePlayerCount(int playerCount, int latency)
		{
			if (this.localActorNumber != -1)
			{
				this.Send(RoomWire.PlayerCount, w =>
				{
					w.Write(playerCount);
					w.Write(latency);
				});
			}
		}

		/// <summary>Target -1 sends to every other player of the room, else to that actor number.</summary>
		public void SendEvent(byte eventCode, byte[] data, int length, bool reliable, int target)
		{
			if (this.localActorNumber == -1)
			{
				return;
			}

			this.Send(RoomWire.Event, w =>
			{
				w.Write(eventCode);
				w.Write(target);
				w.Write(length);
				w.Write(data, 0, length);
			});
		}

		/// <summary>Hands on what the server sent since the last call: state changes, room updates and events.</summary>
		public void Service()
		{
			Tuple<Connection, byte[]> message;
			while (this.incoming.TryDequeue(out message))
			{
				if (message.Item1 != this.connection)
				{
					continue;
				}

				if (message.Item2 == null)
				{
					this.Disconnect();
					continue;
				}

				this.Handle(new BinaryReader(new MemoryStream(message.Item2)));
			}
		}

		public void Disconnect()
		{
			Connection current = this.connection;
			this.connection = null;
			current?.Socket.Close();
			this.leavingActorNumber = -1;
			this.ClearRoom();
			if (this.state != LeaderboardKind.Uninitialized)
			{
				this.state = LeaderboardKind.Disconnected;
			}
		}

		/// <summary>Ends the connection and, when this process hosts it, the rooms server.</summary>
		public void StopService()
		{
			this.Disconnect();
			lock (hostLock)
			{
				hostedServer?.Stop();
				hostedServer = null;
			}
		}

		private void Handle(BinaryReader reader)
		{
			switch (reader.ReadByte())
			{
				case RoomWire.Regions:
				{
					int count = reader.ReadInt32();
					List<StringPair> regions = new List<StringPair>(count);
					for (int i = 0; i < count; i++)
					{
						regions.Add(new StringPair { Name = reader.ReadString(), Address = this.serverHost + ":" + this.serverPort });
					}

					this.state = LeaderboardKind.ConnectedToNameServer;
					this.RegionListReceived?.Invoke(regions);
					break;
				}
				case RoomWire.EnteredRegion:
					this.state = LeaderboardKind.ConnectedToMaster;
					break;
				case RoomWire.JoinResult:
				{
					this.errorCode = reader.ReadInt32();
					int actorNumber = reader.ReadInt32();
					if (this.errorCode == 0)
					{
						this.localActorNumber = actorNumber;
						this.state = LeaderboardKind.Joined;
					}
					else
					{
						this.state = LeaderboardKind.ConnectedToMaster;
					}

					break;
				}
				case RoomWire.RoomState:
					if (this.leavingActorNumber == -1)
					{
						this.ReadRoom(reader);
					}

					break;
				case RoomWire.RoomEvent:
				{
					int sender = reader.ReadInt32();
					byte code = reader.ReadByte();
					byte[] data = RoomWire.ReadBytes(reader);
					// While a leave is on its way, only the own leave event still comes through.
					bool ownLeave = code == RoomWire.LeaveEvent && sender == this.leavingActorNumber;
					if (this.leavingActorNumber == -1 || ownLeave)
					{
						this.MessageReceived?.Invoke(sender, code, data, data.Length);
					}

					break;
				}
				case RoomWire.Left:
					this.leavingActorNumber = -1;
					break;
			}
		}

		private void ReadRoom(BinaryReader reader)
		{
			string name = reader.ReadString();
			bool isPrivate = reader.ReadBoolean();
			bool isVisible = reader.ReadBoolean();
			int maxPlayers = reader.ReadInt32();
			int playerCount = reader.ReadInt32();
			int latency = reader.ReadInt32();
			int connection = reader.ReadInt32();
			int status = reader.ReadInt32();
			int mode = reader.ReadInt32();
			int port = reader.ReadInt32();
			int master = reader.ReadInt32();
			int count = reader.ReadInt32();
			List<KeyValuePair<int, RoomEntry>> list = new List<KeyValuePair<int, RoomEntry>>(count);
			for (int i = 0; i < count; i++)
			{
				int actorNumber = reader.ReadInt32();
				RoomEntry entry = new RoomEntry(this, actorNumber, reader.ReadString(), reader.ReadString(), RoomWire.ReadBytes(reader));
				list.Add(new KeyValuePair<int, RoomEntry>(actorNumber, entry));
			}

			this.room = new RoomRecord(name, isPrivate, isVisible, maxPlayers, playerCount, latency, connection, status, mode, port, master);
			this.players = list;
		}

		private void ClearRoom()
		{
			this.localActorNumber = -1;
			this.room = null;
			this.players = new List<KeyValuePair<int, RoomEntry>>();
		}

		private bool SendJoin(byte op, Action<BinaryWriter> write)
		{
			if (!this.Send(op, write))
			{
				return false;
			}

			this.state = LeaderboardKind.Joining;
			return true;
		}

		private bool Send(byte op, Action<BinaryWriter> write)
		{
			Connection current = this.connection;
			if (current == null)
			{
				return false;
			}

			try
			{
				RoomWire.Send(current.Stream, current.SendLock, op, write);
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				this.incoming.Enqueue(Tuple.Create<Connection, byte[]>(current, null));
				return false;
			}
		}

		/// <summary>Opens the connection to the rooms server, hosting it first when none answers.</summary>
		private bool Connect(string appId, string nickName, string userId)
		{
			this.Disconnect();
			this.nickName = nickName;
			this.userId = userId;
			TcpClient socket = this.TryOpen();
			if (socket == null)
			{
				IPAddress address;
				if (IPAddress.TryParse(this.serverHost, out address))
				{
					lock (hostLock)
					{
						if (hostedServer == null)
						{
							hostedServer = RoomServer.TryHost(new IPEndPoint(address, this.serverPort), Regions());
						}
					}
				}

				socket = this.TryOpen();
				if (socket == null)
				{
					return false;
				}
			}

			Connection opened = new Connection { Socket = socket, Stream = socket.GetStream() };
			this.connection = opened;
			Thread reader = new Thread(() =>
			{
				byte[] frame;
				do
				{
					try
					{
						frame = RoomWire.Receive(opened.Stream);
					}
					catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
					{
						frame = null;
					}

					this.incoming.Enqueue(Tuple.Create(opened, frame));
				}
				while (frame != null);
			});
			reader.IsBackground = true;
			reader.Name = "Rooms client";
			reader.Start();
			return this.Send(RoomWire.Hello, w =>
			{
				w.Write((appId ?? this.appId) + "/" + this.appVersion);
				w.Write(nickName ?? "");
				w.Write(userId ?? "");
			});
		}

		private TcpClient TryOpen()
		{
			TcpClient socket = new TcpClient();
			try
			{
				socket.Connect(this.serverHost, this.serverPort);
				socket.NoDelay = true;
				return socket;
			}
			catch (SocketException)
			{
				socket.Close();
				return null;
			}
		}

		private static string[] Regions()
		{
			string setting = Environment.GetEnvironmentVariable("GAME_ROOMS_REGIONS");
			return (string.IsNullOrEmpty(setting) ? "eu" : setting).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		}
	}
}
