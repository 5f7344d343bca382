// Part of the rooms service stand-in: the rooms server itself, a small TCP service on this
// machine. The first game process that finds no server at the GAME_ROOMS_SERVER setting hosts it
// (see PhotonPeerTransport); every client, in any process, talks to it over loopback. It lists the
// regions, keeps the rooms of each app and region with their players (actors), properties and
// player data, and relays events between the players of a room in the order they were sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Core
{
	internal static class RoomWire
	{
		// Client to server.
		public const byte Hello = 1;
		public const byte EnterRegion = 2;
		public const byte JoinOrCreate = 3;
		public const byte Join = 4;
		public const byte JoinRandom = 5;
		public const byte Create = 6;
		public const byte UpdateRoom = 7;
		public const byte Leave = 8;
		public const byte Event = 9;
		public const byte PlayerData = 10;
		public const byte PlayerCount = 11;

		// Server to client.
		public const byte Regions = 101;
		public const byte EnteredRegion = 102;
		public const byte JoinResult = 103;
		public const byte RoomState = 104;
		public const byte RoomEvent = 105;
		public const byte Left = 106;

		// Error codes of a failed join, as the rooms service gives them.
		public const int GameIdAlreadyExists = 32766;
		public const int GameFull = 32765;
		public const int NoRandomMatchFound = 32760;
		public const int GameDoesNotExist = 32758;

		public const byte JoinEvent = 255;
		public const byte LeaveEvent = 254;

		public const int MaxPlayers = 4;

		public static void Send(Stream stream, object sendLock, byte op, Action<BinaryWriter> write)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(body);
			writer.Write(0);
			writer.Write(op);
			write?.Invoke(writer);
			writer.Flush();
			byte[] frame = body.GetBuffer();
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), (int)body.Length - 4);
			lock (sendLock)
			{
				stream.Write(frame, 0, (int)body.Length);
				stream.Flush();
			}
		}

		/// <summary>Null when the connection is closed.</summary>
		public static byte[] Receive(Stream stream)
		{
			byte[] header = new byte[4];
			if (!ReadFully(stream, header))
			{
				return null;
			}

			byte[] frame = new byte[BitConverter.ToInt32(header, 0)];
			return ReadFully(stream, frame) ? frame : null;
		}

		private static bool ReadFully(Stream stream, byte[] buffer)
		{
			int done = 0;
			while (done < buffer.Length)
			{
				int n = stream.Read(buffer, done, buffer.Length - done);
				if (n <= 0)
				{
					return false;
				}

				done += n;
			}

			return true;
		}

		public static void WriteBytes(BinaryWriter writer, byte[] data)
		{
			writer.Write(data == null ? -1 : data.Length);
			if (data != null)
			{
				writer.Write(data);
			}
		}

		public static byte[] ReadBytes(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			return length < 0 ? null : reader.ReadBytes(length);
		}
	}

	internal sealed class RoomServer
	{
		private sealed class Peer
		{
			public TcpClient Socket;
			public Stream Stream;
			public readonly object SendLock = new object();
			public string App;
			public string NickName;
			public string UserId;
			public string Region;
			public Room Room;
			public int ActorNumber = -1;
			public byte[] PlayerData;
		}

		private sealed class Room
		{
			public string Key;
			public string Name;
			public bool IsPrivate;
			public bool IsVisible;
			public int PlayerCount;
			public int Latency;
			public int Connection;
			public int Status;
			public int Mode;
			public int Port;
			public int NextActor = 1;
			public readonly List<Peer> Actors = new List<Peer>();

			public int Master()
			{
				int master = -1;
				foreach (Peer actor in this.Actors)
				{
					if (master == -1 || actor.ActorNumber < master)
					{
						master = actor.ActorNumber;
					}
				}

				return master;
			}

			/// <summary>The values a lobby filter compares: C0 players, C1 latency, C2 name, C3 status.</summary>
			public object Column(string name)
			{
				switch (name.ToUpperInvariant())
				{
					case "C0":
						return this.PlayerCount;
					case "C1":
						return this.Latency;
					case "C2":
						return this.Name;
					case "C3":
						return this.Status;
				}

				return null;
			}
		}

		private readonly TcpListener listener;
		private readonly string[] regions;
		private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		private readonly List<Room> roomOrder = new List<Room>();
		private readonly List<Peer> peers = new List<Peer>();
		private bool stopped;

		private RoomServer(TcpListener listener, string[] regions)
		{
			this.listener = listener;
			this.regions = regions;
		}

		/// <summary>Starts a server on the end point, or gives null when it is taken already.</summary>
		public static RoomServer TryHost(IPEndPoint endPoint, string[] regions)
		{
			TcpListener listener = new TcpListener(endPoint);
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				return null;
			}

			RoomServer server = new RoomServer(listener, regions);
			Thread thread = new Thread(server.AcceptLoop);
			thread.IsBackground = true;
			thread.Name = "Rooms server";
			thread.Start();
			return server;
		}

		public void Stop()
		{
			lock (this)
			{
				this.stopped = true;
				this.listener.Stop();
				foreach (Peer peer in this.peers)
				{
					peer.Socket.Close();
				}
			}
		}

		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient socket;
				try
				{
					socket = this.listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}

				socket.NoDelay = true;
				Peer peer = new Peer { Socket = socket, Stream = socket.GetStream() };
				lock (this)
				{
					if (this.stopped)
					{
						socket.Close();
						return;
					}

					this.peers.Add(peer);
				}

				Thread thread = new Thread(() => this.Serve(peer));
				thread.IsBackground = true;
				thread.Name = "Rooms server peer";
				thread.Start();
			}
		}

		private void Serve(Peer peer)
		{
			try
			{
				byte[] frame;
				while ((frame = RoomWire.Receive(peer.Stream)) != null)
				{
					BinaryReader reader = new BinaryReader(new MemoryStream(frame));
					byte op = reader.ReadByte();
					lock (this)
					{
						this.Handle(peer, op, reader);
					}
				}
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				// A dropped connection ends the peer: it leaves its room below.
			}
			finally
			{
				lock (this)
				{
					this.LeaveRoom(peer, false);
					this.peers.Remove(peer);
				}

				peer.Socket.Close();
			}
		}

		private void Handle(Peer peer, byte op, BinaryReader reader)
		{
			switch (op)
			{
				case RoomWire.Hello:
					peer.App = reader.ReadString();
					peer.NickName = reader.ReadString();
					peer.UserId = reader.ReadString();
					this.Send(peer, RoomWire.Regions, w =>
					{
						w.Write(this.regions.Length);
						foreach (string region in this.regions)
						{
							w.Write(region);
						}
					});
					break;
				case RoomWire.EnterRegion:
					peer.Region = reader.ReadString();
					this.Send(peer, RoomWire.EnteredRegion, null);
					break;
				case RoomWire.JoinOrCreate:
				{
					string name = reader.ReadString();
					bool createOnly = reader.ReadBoolean();
					int playerCount = reader.ReadInt32();
					int mode = reader.ReadInt32();
					int connection = reader.ReadInt32();
					int status = reader.ReadInt32();
					peer.PlayerData = RoomWire.ReadBytes(reader);
					Room room;
					if (this.rooms.TryGetValue(this.RoomKey(peer, name), out room))
					{
						if (createOnly)
						{
							this.SendJoinResult(peer, RoomWire.GameIdAlreadyExists);
						}
						else if (room.PlayerCount + playerCount > RoomWire.MaxPlayers || room.Actors.Count >= RoomWire.MaxPlayers)
						{
							this.SendJoinResult(peer, RoomWire.GameFull);
						}
						else
						{
							this.Enter(peer, room);
						}
					}
					else
					{
						// The game's new-room flag (CreatePublicRoom's) also opens the room to random joins:
						// its lobby reads the public choice back from the room's visibility.
						this.Enter(peer, this.NewRoom(peer, name, false, createOnly, playerCount, mode, connection, status, 0));
					}

					break;
				}
				case RoomWire.Join:
				{
					string name = reader.ReadString();
					peer.PlayerData = RoomWire.ReadBytes(reader);
					Room room;
					if (!this.rooms.TryGetValue(this.RoomKey(peer, name), out room))
					{
						this.SendJoinResult(peer, RoomWire.GameDoesNotExist);
					}
					else if (room.PlayerCount >= RoomWire.MaxPlayers || room.Actors.Count >= RoomWire.MaxPlayers)
					{
						this.SendJoinResult(peer, RoomWire.GameFull);
					}
					else
					{
						this.Enter(peer, room);
					}

					break;
				}
				case RoomWire.JoinRandom:
				{
					string filter = reader.ReadString();
					peer.PlayerData = RoomWire.ReadBytes(reader);
					string prefix = this.RoomKey(peer, "");
					Room found = null;
					foreach (Room room in this.roomOrder)
					{
						if (room.Key.StartsWith(prefix, StringComparison.Ordinal) && room.IsVisible && room.Actors.Count < RoomWire.MaxPlayers && LobbyFilter.Matches(filter, room.Column))
						{
							found = room;
							break;
						}
					}

					if (found == null)
					{
						this.SendJoinResult(peer, RoomWire.NoRandomMatchFound);
					}
					else
					{
						this.Enter(peer, found);
					}

					break;
				}
				case RoomWire.Create:
				{
					string name = reader.ReadString();
					bool isPrivate = reader.ReadBoolean();
					bool isVisible = reader.ReadBoolean();
					int playerCount = reader.ReadInt32();
					int mode = reader.ReadInt32();
					int connection = reader.ReadInt32();
					int status = reader.ReadInt32();
					int port = reader.ReadInt32();
					peer.PlayerData = RoomWire.ReadBytes(reader);
					if (this.rooms.ContainsKey(this.RoomKey(peer, name)))
					{
						this.SendJoinResult(peer, RoomWire.GameIdAlreadyExists);
					}
					else
					{
						this.Enter(peer, this.NewRoom(peer, name, isPrivate, isVisible, playerCount, mode, connection, status, port));
					}

					break;
				}
				case RoomWire.UpdateRoom:
				{
					bool isPrivate = reader.ReadBoolean();
					bool isVisible = reader.ReadBoolean();
					int playerCount = reader.ReadInt32();
					int mode = reader.ReadInt32();
					int connection = reader.ReadInt32();
					int status = reader.ReadInt32();
					int port = reader.ReadInt32();
					Room room = peer.Room;
					if (room != null)
					{
						room.IsPrivate = isPrivate;
						room.IsVisible = isVisible;
						room.PlayerCount = playerCount;
						room.Mode = mode;
						room.Connection = connection;
						room.Status = status;
						room.Port = port;
						this.SendRoomState(room);
					}

					break;
				}
				case RoomWire.PlayerCount:
				{
					int playerCount = reader.ReadInt32();
					int latency = reader.ReadInt32();
					if (peer.Room != null)
					{
						peer.Room.PlayerCount = playerCount;
						peer.Room.Latency = latency;
						this.SendRoomState(peer.Room);
					}

					break;
				}
				case RoomWire.PlayerData:
					peer.PlayerData = RoomWire.ReadBytes(reader);
					if (peer.Room != null)
					{
						this.SendRoomState(peer.Room);
					}

					break;
				case RoomWire.Leave:
					this.LeaveRoom(peer, true);
					this.Send(peer, RoomWire.Left, null);
					break;
				case RoomWire.Event:
				{
					byte code = reader.ReadByte();
					int target = reader.ReadInt32();
					byte[] data = RoomWire.ReadBytes(reader);
					if (peer.Room != null)
					{
						foreach (Peer other in peer.Room.Actors)
						{
							if (other != peer && (target == -1 || other.ActorNumber == target))
							{
								this.SendEvent(other, peer.ActorNumber, code, data);
							}
						}
					}

					break;
				}
			}
		}

		private string RoomKey(Peer peer, string name)
		{
			return peer.App + "\n" + peer.Region + "\n" + name;
		}

		private Room NewRoom(Peer peer, string name, bool isPrivate, bool isVisible, int playerCount, int mode, int connection, int status, int port)
		{
			Room room = new Room
			{
				Key = this.RoomKey(peer, name),
				Name = name,
				IsPrivate = isPrivate,
				IsVisible = isVisible,
				PlayerCount = playerCount,
				Mode = mode,
				Connection = connection,
				Status = status,
				Port = port
			};
			this.rooms[room.Key] = room;
			this.roomOrder.Add(room);
			return room;
		}

		private void Enter(Peer peer, Room room)
		{
			this.LeaveRoom(peer, true);
			peer.Room = room;
			peer.ActorNumber = room.NextActor++;
			room.Actors.Add(peer);
			this.SendRoomState(room);
			this.SendJoinResult(peer, 0);
			foreach (Peer other in room.Actors)
			{
				if (other != peer)
				{
					this.SendEvent(other, peer.ActorNumber, RoomWire.JoinEvent, new byte[0]);
				}
			}
		}

		/// <summary>The others are told; the leaver itself is told too when it asked to leave.</summary>
		private void LeaveRoom(Peer peer, bool tellLeaver)
		{
			Room room = peer.Room;
			if (room == null)
			{
				return;
			}

			room.Actors.Remove(peer);
			peer.Room = null;
			if (tellLeaver)
			{
				this.SendEvent(peer, peer.ActorNumber, RoomWire.LeaveEvent, new byte[0]);
			}

			if (room.Actors.Count == 0)
			{
				this.rooms.Remove(room.Key);
				this.roomOrder.Remove(room);
			}
			else
			{
				this.SendRoomState(room);
				foreach (Peer other in room.Actors)
				{
					this.SendEvent(other, peer.ActorNumber, RoomWire.LeaveEvent, new byte[0]);
				}
			}

			peer.ActorNumber = -1;
		}

		private void SendJoinResult(Peer peer, int errorCode)
		{
			this.Send(peer, RoomWire.JoinResult, w =>
			{
				w.Write(errorCode);
				w.Write(peer.ActorNumber);
			});
		}

		private void SendEvent(Peer peer, int sender, byte code, byte[] data)
		{
			this.Send(peer, RoomWire.RoomEvent, w =>
			{
				w.Write(sender);
				w.Write(code);
				RoomWire.WriteBytes(w, data);
			});
		}

		private void SendRoomState(Room room)
		{
			foreach (Peer member in room.Actors)
			{
				this.Send(member, RoomWire.RoomState, w =>
				{
					w.Write(room.Name);
					w.Write(room.IsPrivate);
					w.Write(room.IsVisible);
					w.Write(RoomWire.MaxPlayers);
					w.Write(room.PlayerCount);
					w.Write(room.Latency);
					w.Write(room.Connection);
					w.Write(room.Status);
					w.Write(room.Mode);
					w.Write(room.Port);
					w.Write(room.Master());
					w.Write(room.Actors.Count);
					foreach (Peer actor in room.Actors)
					{
						w.Write(actor.ActorNumber);
						w.Write(actor.NickName ?? "");
						w.Write(actor.UserId ?? "");
						RoomWire.WriteBytes(w, actor.PlayerData);
					}
				});
			}
		}

		private void Send(Peer peer, byte op, Action<BinaryWriter> write)
		{
			try
			{
				RoomWire.Send(peer.Stream, peer.SendLock, op, write);
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				// The peer's own thread sees the closed connection and takes it out of its room.
			}
		}
	}
}
