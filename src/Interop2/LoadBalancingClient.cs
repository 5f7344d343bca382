/*
 * Manages one player's online multiplayer session through a peer transport: connecting to a name
 * server, choosing a region by ping, creating or joining rooms by short codes, and exchanging game
 * events. Outgoing events are copied into outgoingQueue by EnqueueMessage, which splits large
 * payloads into event-126 chunks with a 9-byte header. Flush must be called every tick to drain
 * that queue under a per-second byte budget, pump the transport, snapshot its state and refresh
 * cached room and player data. Incoming events arrive through HandleIncomingMessage, which
 * reassembles chunks per channel before handing them to the Target delegate and turns status
 * events 255 and 254 into join and leave callbacks. ConnectAsync connects on a thread-pool task,
 * and Flush, the send methods, OpGetRegions and SetRegionList synchronise on lock(this).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using GameEngine;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Discord;
using Profiles;
using Effects;

namespace Interop2
{
    public class LoadBalancingClient : IController
    {
        /// <summary>
        /// SetDefaultRegionalMasters or SetDefaultMasters copies one of these four into
        /// serverAppId, depending on UsePrimaryAppId and on whether regional masters are used.
        /// </summary>
        private const string RegionalSecondaryAppId = "YOUR_PHOTON_APP_ID_1";
        private const string SecondaryAppId = "YOUR_PHOTON_APP_ID_2";
        private const string PrimaryAppId = "YOUR_PHOTON_APP_ID_3";
        private const string RegionalPrimaryAppId = "YOUR_PHOTON_APP_ID_4";
        /// <summary>
        /// Payloads longer than this are split by EnqueueMessage. Each full chunk is exactly this
        /// size including the header, so it carries 199991 payload bytes.
        /// </summary>
        private const int MaxPacketSize = 200000;
        /// <summary>
        /// Chunk header layout: the inner event code in byte 0, the chunk's offset in bytes 1 to 4,
        /// and the total message size in bytes 5 to 8, both in BitConverter byte order.
        /// </summary>
        private const int HeaderSize = 9;
        // Senders chunk at most their 1 MiB replication stream buffer.
        private const int MaxMessageSize = 1048576;
        public const bool IsVerbose = true;

        private ChunkWriter target;
        /// <summary>
        /// Called by SendChunk and SendChunkTagged after queueing, with the caller's whole unsplit
        /// array and the target group.
        /// </summary>
        private DataReceived operationResponseHandler;
        /// <summary>
        /// Invoked with the actor number when status event 255 (a player joined) arrives.
        /// </summary>
        private IndexChanged indexHandler;
        /// <summary>
        /// Invoked with the actor number when status event 254 (a player left) arrives.
        /// </summary>
        private IndexHandler state;
        /// <summary>
        /// Set once PingRegion has been called for every available region. OpGetRegions then waits
        /// until the transport holds at least that many ping results. Clearing it makes the next
        /// tick ping all regions again.
        /// </summary>
        private bool updateRegionPing;
        /// <summary>
        /// Maps region name to its "host:port" master address. SetRegionList rebuilds it, and it
        /// stays null until the first region list arrives or after Configure.
        /// </summary>
        private Dictionary<string, string> cachedRegionMasterAddresses;
        /// <summary>
        /// Set to 100 after a successful automatic region-master connect. OpGetRegions counts it
        /// down by one per call before it will pick and connect again.
        /// </summary>
        private int connectToRegionMasterTimer;
        /// <summary>
        /// Name of the selected region. Empty means OpGetRegions picks the region with the lowest
        /// ping.
        /// </summary>
        private string hostName;
        private bool useRegionalMaster;
        private List<StringPair> availableRegions;
        /// <summary>
        /// Bytes handed to the transport by Flush in the current one-second window. It is compared
        /// with throttleMaxBytesPerSecond.
        /// </summary>
        private int bytesSent;
        private string nickName;
        private string userId;
        private QualityLevel qualityLevel;
        private string appId;
        private string serverAppId;
        private string nameServerHost;
        /// <summary>
        /// Room entry of the local actor, found in the cached player snapshot by Flush every 10
        /// ticks.
        /// </summary>
        private RoomEntry localPlayer;
        private bool isAttachedRoom;
        private bool connecting;
        /// <summary>
        /// Transport state captured by Flush. GetPacketKind and Clear read it between ticks.
        /// </summary>
        private LeaderboardKind lastClientState;
        private int lastErrorCode;
        private bool lastIsConnected;
        /// <summary>
        /// Room summary rebuilt every 10 ticks by UpdateRoomInfo while joined. It is null outside a
        /// room, which also disables RefreshRoomProperties, GetTimeout and Finish.
        /// </summary>
        private ServerEntry cachedRoomInfo;
        private RoomRecord roomRecord;
        private bool disposed;
        /// <summary>
        /// Stored by SetRoomFlags and sent along with the player count by RefreshRoomProperties.
        /// </summary>
        private int networkLag;
        /// <summary>
        /// Counts completed Flush calls and drives the periodic work: transport service every 2nd
        /// tick, room refresh every 10th, room properties every 60th.
        /// </summary>
        private int loopTimer;
        private Action tickCallback;
        /// <summary>
        /// Sum of the total sizes of chunked messages seen by HandleIncomingMessage since Flush
        /// last reset it.
        /// </summary>
        private int networkThrottle;
        private BinaryReader roomPlayersReader;
        private BinaryWriter playerListWriter;
        /// <summary>
        /// Callback from Subscribe(Action&lt;bool&gt;). It is called with true once regions are
        /// listed, or false on failure, disconnect or timeout, and is cleared after each call.
        /// </summary>
        private Action<bool> nextConnectCallback;
        /// <summary>
        /// Set by MarkConnectReset when a region-listing connect is still pending after one second.
        /// The next Flush then calls Clear.
        /// </summary>
        private bool currentlyConnectReset;

        private bool isEnabled = true;
        /// <summary>
        /// Supplies the buffers that EnqueueMessage puts in outgoingQueue. Flush returns each one
        /// after sending it.
        /// </summary>
        private BufferPool bufferPool = new BufferPool(500, 200000);
        internal int maxFramesPerTick = 10;
        /// <summary>
        /// Start of the current one-second throttle window, measured in Environment.TickCount
        /// milliseconds.
        /// </summary>
        internal int bandwidthWindowStart = Environment.TickCount;
        internal int maxResendsPerTick = 10;
        internal int lastResendTick = Environment.TickCount;
        /// <summary>
        /// True after ConnectAsync, so OpGetRegions goes on to a region master. False after
        /// Subscribe, so it only lists regions and then disconnects.
        /// </summary>
        private bool NextConnectIsListingRegions = true;
        /// <summary>
        /// Items are (event code, target group, rented buffer, payload length, reliable). The
        /// length is stored because a rented buffer may be longer than the payload.
        /// </summary>
        public Queue<Tuple<byte, int, byte[], int, bool>> outgoingQueue = new Queue<Tuple<byte, int, byte[], int, bool>>();
        /// <summary>
        /// Byte budget per window. A single item can never exceed it, because EnqueueMessage caps
        /// chunks at MaxPacketSize, which equals this value.
        /// </summary>
        private int throttleMaxBytesPerSecond = 200000;
        private PhotonPeerTransport client = PhotonPeerTransport.Default;
        /// <summary>
        /// Cached query-string form of the auth ticket. It stays empty while the profiler has none,
        /// so GetTicket asks again on the next call.
        /// </summary>
        private string authTicket = "";
        /// <summary>
        /// (actor number, room entry) pairs copied from the transport every 10 ticks while joined.
        /// Find, GetMatches, CanAccept and GetPlayers read this copy, so their data can be up to 10
        /// ticks old.
        /// </summary>
        private List<KeyValuePair<int, RoomEntry>> cachedLocalRoomInfo = new List<KeyValuePair<int, RoomEntry>>(4);
        /// <summary>
        /// Starts as a completed task so that the first ConnectAsync, Flush or Subscribe is not
        /// treated as busy.
        /// </summary>
        private Task<bool> connectTask = Task.FromResult(true);
        /// <summary>
        /// Reassembly buffer per channel id for chunked messages that are still incomplete.
        /// </summary>
        private Dictionary<int, byte[]> msgUnfinished = new Dictionary<int, byte[]>();
        /// <summary>
        /// Reused by GetPlayers, which points it at each room entry's player data in turn.
        /// </summary>
        private ByteStream roomPlayersStream = new ByteStream();
        /// <summary>
        /// GetPlayers returns this same list every time and clears it on each call, so a caller
        /// holding it sees its contents change.
        /// </summary>
        private List<PlayerInfo> lastRoomPlayers = new List<PlayerInfo>(4);
        /// <summary>
        /// Given a fixed 84-byte buffer by Load, and that whole buffer is published as the local
        /// player's data.
        /// </summary>
        private ByteStream playerListStream = new ByteStream();

        public bool GetIsEnabled()
        {
            return isEnabled;
        }

        public void SetIsEnabled(bool value)
        {
            isEnabled = value;
        }

        public ChunkWriter Target()
        {
            return target;
        }

        public void SetTarget(ChunkWriter value)
        {
            target = value;
        }

        public DataReceived GetOperationResponseHandler()
        {
            return operationResponseHandler;
        }

        public void SetOperationResponseHandler(DataReceived value)
        {
            operationResponseHandler = value;
        }

        public IndexChanged IndexHandler()
        {
            return indexHandler;
        }

        public void SetIndexHandler(IndexChanged value)
        {
            indexHandler = value;
        }

        public IndexHandler State()
        {
            return state;
        }

        public void SetState(IndexHandler value)
        {
            state = value;
        }

        /// <summary>
        /// Builds "ticket=" plus the profiler's ticket and caches it. If the profiler returns
        /// nothing, the cache stays empty and this returns empty, which every caller treats as
        /// "cannot connect".
        /// </summary>
        private string GetTicket(bool useFallback)
        {
            if (string.IsNullOrEmpty(authTicket))
            {
                string ticket = GameApp.Profiler.GetAuthTicket(useFallback);
                authTicket = string.IsNullOrEmpty(ticket) ? "" : "ticket=" + ticket;
            }

            return authTicket;
        }

        /// <summary>
        /// Picks default region and app id, sets up the transport only if it is not yet
        /// initialised, and subscribes to its message and region-list events. Close removes those
        /// subscriptions. nickName and userId are read again on each ConnectAsync, so values
        /// captured here may be replaced.
        /// </summary>
        public LoadBalancingClient(bool _useRegionalMaster, string _appId)
        {
            this.appId = _appId;
            useRegionalMaster = _useRegionalMaster;
            if (_useRegionalMaster)
            {
                SetDefaultRegionalMasters();
            }
            else
            {
                SetDefaultMasters();
            }

            if (!this.client.IsInitialized())
            {
                this.client.Setup(this.serverAppId, _appId);
            }

            this.client.MessageReceived += this.HandleIncomingMessage;
            this.client.RegionListReceived += this.SetRegionList;
            this.qualityLevel = QualityLevel.Low;
            this.nickName = GameApp.Profiler.GetUserName(-1);
            this.userId = GameApp.Profiler.GetUserId(-1);
            // The low quality set a few lines above is overwritten here, so every connection uses
            // High.
            this.qualityLevel = QualityLevel.High;
        }

        private void CheckState()
        {
        }

        public void Commit()
        {
        }

        public void ReleaseResources()
        {
        }

        /// <summary>
        /// Starts a name-server connection on a background task and returns that task. A call made
        /// while an earlier connect is still running gets the earlier task back. Clear runs first,
        /// so any pending region-listing callback from Subscribe is failed and its connection
        /// dropped.
        /// </summary>
        public Task<bool> ConnectAsync(string region, bool secure)
        {
            this.CheckState();
            this.Clear();
            if (!this.connectTask.IsCompleted)
            {
                return this.connectTask;
            }

            // A secure connect asks for the ticket without the fallback.
            string ticket = this.GetTicket(!secure);
            if (string.IsNullOrEmpty(ticket))
            {
                // Without a ticket the client is marked Disconnected and any live connection is
                // dropped; the caller receives a completed false task.
                this.lastClientState = LeaderboardKind.Disconnected;
                Log.Write("Disconnect by user because of missing t", Log.LogLevel.Info);
                if (this.client.IsConnected())
                {
                    this.Restart();
                }

                return Task.FromResult(false);
            }

            this.connecting = true;
            OptInPanel connectingScreen = null;
            StackPanel content = MenuFactory2.CreateStaticLabel(Strings.GetText(Strings.Instance.Connecting), Strings.GetText(Strings.Instance.PleaseWait), false);
            connectingScreen = new OptInPanel(content);
            connectingScreen.SetBlocking(true);
            IRenderer renderer = GameContext.GetCurrent().GetRenderer();
            // The blocking "connecting" panel is only pushed over an active, non-exiting screen
            // that is not already such a panel, so repeated calls do not stack panels.
            if (renderer.GetScreen() != null && !renderer.GetScreen().IsExiting() && renderer.GetScreen().GetState() == IScreen.ActionState.Active && !(renderer.GetScreen() is OptInPanel))
            {
                renderer.AddScreen(connectingScreen);
            }

            this.connectTask = Task.Run(() =>
            {
                Log.Write("Call connect", Log.LogLevel.Info);
                // A null region keeps the current hostName, which is either the default or an
                // earlier choice.
                if (region != null)
                {
                    this.hostName = region;
                }

                bool innerConnect = false;
                this.nickName = GameApp.Profiler.GetUserName(-1);
                this.userId = GameApp.Profiler.GetUserId(-1);
                if (string.IsNullOrEmpty(this.nickName) || string.IsNullOrEmpty(this.userId))
                {
                    Console.WriteLine("Can't connect without a nickName or userId!");
                }
                else
                {
                    innerConnect = this.client.ConnectToNameServer(this.serverAppId, this.nameServerHost, this.nickName, this.qualityLevel, this.userId, ticket);
                    // With this set, once the name server is reached, Flush calls OpGetRegions,
                    // which goes on to a region master instead of stopping after listing.
                    this.NextConnectIsListingRegions = true;
                }

                // The panel is released on every path, including missing user data and connect
                // failure.
                connectingScreen.IsDone = true;
                if (!innerConnect)
                {
                    Log.Write("Can't connect to server", Log.LogLevel.Error);
                    return false;
                }

                return true;
            });
            return this.connectTask;
        }

        private bool UsePrimaryAppId()
        {
            return true;
        }

        /// <summary>
        /// Presets region "cn". When its address appears in the region list, OpGetRegions connects
        /// there directly without pinging.
        /// </summary>
        private void SetDefaultRegionalMasters()
        {
            hostName = "cn";
            if (UsePrimaryAppId())
            {
                serverAppId = RegionalPrimaryAppId;
            }
            else
            {
                serverAppId = RegionalSecondaryAppId;
            }

            nameServerHost = "ns.photonengine.cn";
        }

        private void SetDefaultMasters()
        {
            // An empty hostName makes OpGetRegions choose the region by lowest ping.
            hostName = "";
            if (UsePrimaryAppId())
            {
                serverAppId = PrimaryAppId;
            }
            else
            {
                serverAppId = SecondaryAppId;
            }

            nameServerHost = "ns.exitgames.com";
        }

        /// <summary>
        /// Length of room codes. GetLabel generates codes of this length, JoinPrivateRoom checks
        /// for it, and UpdateRoomInfo cuts it from the end of room names.
        /// </summary>
        public int GetSessionKeyLength()
        {
            return 4;
        }

        /// <summary>
        /// Creates a room named "room" plus a fresh random code, for example "room7kx2".
        /// </summary>
        public bool CreatePublicRoom(int lossThreshold)
        {
            return this.JoinRoomInternal("room" + this.GetLabel(), true, lossThreshold);
        }

        /// <summary>
        /// Builds a random code from 31 allowed characters. With four characters that gives 31^4 =
        /// 923521 possible codes.
        /// </summary>
        public string GetLabel()
        {
            int roomCodeLetterLength = this.GetSessionKeyLength();
            string roomCodeAllowedLetters = "123456789abcdefghjkmnorstuvwxyz";
            string roomCode = "";
            Random r = new Random();

            roomCode = string.Empty;
            for (int charIndex = 0; charIndex < roomCodeLetterLength; charIndex++)
            {
                roomCode += roomCodeAllowedLetters[r.Next(roomCodeAllowedLetters.Length)];
            }

            return roomCode;
        }

        public bool CreatePrivateRoom(string roomCode, int lossThreshold)
        {
            return this.JoinRoomInternal("room" + roomCode, false, lossThreshold);
        }

        public bool JoinRoomInternal(string roomCode, bool newRoom, int lossThreshold)
        {
            this.CheckState();
            // The crossplay mode is passed as an int so the room can be matched later against the
            // C3 filter built by JoinRandomRoom.
            return this.client.JoinOrCreateRoom(roomCode, newRoom, lossThreshold, 14, 0, (int)GameApp.GetCrossplayMode());
        }

        /// <summary>
        /// A code of any other length is ignored without notice. A valid code such as "ab3k" joins
        /// room "roomab3k".
        /// </summary>
        public void JoinPrivateRoom(string joinRegionCode)
        {
            this.CheckState();
            var expectedCountofSubstring = this.GetSessionKeyLength();
            if (joinRegionCode.Length == expectedCountofSubstring)
            {
                var roomName = "room" + joinRegionCode.Substring(0, expectedCountofSubstring);
                this.client.JoinRoom(roomName);
            }
        }

        /// <summary>
        /// Inverse of RegionToChar, for example 'b' gives "us". Any other character, including the
        /// 'x' and 'X' markers, gives an empty string.
        /// </summary>
        public string GetRegionForCode(char codeRegion)
        {
            switch (codeRegion)
            {
                case '0':
                    return "asia";
                case '1':
                    return "au";
                case '2':
                    return "cae";
                case '3':
                    return "cn";
                case '4':
                    return "eu";
                case '5':
                    return "in";
                case '6':
                    return "jp";
                case '7':
                    return "ru";
                case '8':
                    return "rue";
                case '9':
                    return "sa";
                case 'a':
                    return "kr";
                case 'b':
                    return "us";
                case 'c':
                    return "usw";
                case 'd':
                    return "za";
            }

            return "";
        }

        public char GetRegionCode()
        {
            return this.RegionToChar(this.Title());
        }

        /// <summary>
        /// A null region gives lowercase 'x' and an unlisted region gives uppercase 'X', so a
        /// caller can tell the two cases apart.
        /// </summary>
        private char RegionToChar(string region)
        {
            if (region == null)
            {
                return 'x';
            }

            switch (region)
            {
                case "asia":
                    return '0';
                case "au":
                    return '1';
                case "cae":
                    return '2';
                case "cn":
                    return '3';
                case "eu":
                    return '4';
                case "in":
                    return '5';
                case "jp":
                    return '6';
                case "ru":
                    return '7';
                case "rue":
                    return '8';
                case "sa":
                    return '9';
                case "kr":
                    return 'a';
                case "us":
                    return 'b';
                case "usw":
                    return 'c';
                case "za":
                    return 'd';
            }

            return 'X';
        }

        /// <summary>
        /// Saves the config through the profiler, then creates the room with it. The player count
        /// comes from GetPlayers, and Mode is narrowed through byte in the same way UpdateRoomInfo
        /// reads it back.
        /// </summary>
        public bool UpdateRoom(ServerEntry roomConfig)
        {
            this.CheckState();
            GameApp.Profiler.SetFriendList(roomConfig);
            return this.client.CreateRoom(roomConfig.ServerName, roomConfig.IsPrivate, roomConfig.IsVisible, this.GetPlayers().Count, (int) (byte) roomConfig.Mode, (int) roomConfig.Connection, (int) roomConfig.Status, roomConfig.Port);
        }

        public void SetRoomFlags(int networkLag)
        {
            this.networkLag = networkLag;
        }

        public bool JoinRandomRoom(int minimumProtocolVersion)
        {
            this.CheckState();
            // Example: with minimumProtocolVersion 2 the filter starts "C0 < 3 AND C1 = 0 ".
            string sqlLobbyFilter = string.Format("C0 < {0} AND C1 = {1} ", 5 - minimumProtocolVersion, 0);
            // Excludes every room name recorded by Finish. Double quotes are doubled so a name
            // cannot end the quoted literal early.
            sqlLobbyFilter += string.Join(" ", streamerRoomsNames.Select(x => string.Format("AND NOT (C2 = \"{0}\")", x.Replace("\"", "\"\""))));
            // With crossplay on, rooms tagged 0 or the same mode match; with it off, only rooms
            // tagged 0 match.
            if ((int) GameApp.GetCrossplayMode() != 0)
            {
                sqlLobbyFilter += string.Format("AND (C3 = 0 OR C3 = {0} )", (int) GameApp.GetCrossplayMode());
            }
            else
            {
                sqlLobbyFilter += string.Format("AND ( C3 = {0} )", 0);
            }

            return this.client.JoinRandomRoom(sqlLobbyFilter);
        }

        public void LeaveRoom()
        {
            this.CheckState();
            this.client.LeaveRoom();
        }

        /// <summary>
        /// Returns the transport's local actor number, which is -1 while not in a room.
        /// </summary>
        public int GetPriority()
        {
            this.CheckState();
            return this.client.GetLocalActorNumber();
        }

        /// <summary>
        /// Gives the local player's position in the transport's player list, not its actor number.
        /// It returns -1 when not in a room or not listed.
        /// </summary>
        public int GetLocalPlayerIndex()
        {
            this.CheckState();
            int localActorNumber = this.GetPriority();
            if (localActorNumber == -1)
            {
                return -1;
            }

            var list = this.client.GetPlayers();
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].Key == localActorNumber)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Per-tick pump. It sends queued events within the byte budget, services the transport,
        /// records its state, advances region selection and refreshes the room snapshots.
        /// </summary>
        public void Flush()
        {
            this.CheckState();
            // The whole tick, including the loopTimer increment, is skipped while a ConnectAsync
            // task is still running.
            if (!this.connectTask.IsCompleted)
            {
                return;
            }

            lock (this)
            {
                // Set by MarkConnectReset when a region-listing connect did not finish within a
                // second. Clear fails its callback and may disconnect.
                if (this.currentlyConnectReset)
                {
                    this.Clear();
                    this.currentlyConnectReset = false;
                }

                this.connecting = false;
                this.lastClientState = this.client.GetState();
                this.lastErrorCode = this.client.GetErrorCode();
                this.lastIsConnected = this.client.IsConnected();
                // Queued events are kept, not sent, while the transport is Disconnected or only
                // PeerCreated.
                if (this.lastClientState != LeaderboardKind.Disconnected && this.lastClientState != LeaderboardKind.PeerCreated)
                {
                    Tuple<byte, int, byte[], int, bool> queue;
                    while (outgoingQueue.Count > 0)
                    {
                        // Throttle
                        if (bytesSent + outgoingQueue.Peek().Item4 > throttleMaxBytesPerSecond)
                        {
                            break;
                        }

                        queue = outgoingQueue.Dequeue();
                        this.client.SendEvent(queue.Item1, queue.Item3, queue.Item4, queue.Item5, queue.Item2);
                        // The buffer goes back to the pool right after SendEvent, so nothing else
                        // may keep a reference to it.
                        bufferPool.Return(queue.Item3);
                        bytesSent += queue.Item4;

                        // Large sends are followed by one Service call per 1200 bytes. A full
                        // 200000-byte chunk triggers 166 calls.
                        if (queue.Item4 > 1200)
                        {
                            int sendAmount = queue.Item4 / 1200;
                            for (int i = 0; i < sendAmount; i++)
                            {
                                this.client.Service();
                            }
                        }
                    }

                    //Throttle Time
                    if (Environment.TickCount - bandwidthWindowStart > 1000)
                    {
                        bandwidthWindowStart = Environment.TickCount;
                        bytesSent = 0;
                    }

                    networkThrottle = 0;
                    // The transport is normally serviced only on even ticks. Incoming chunked
                    // messages raise networkThrottle during this call.
                    if (loopTimer % 2 == 0)
                    {
                        this.client.Service();
                    }

                    while (networkThrottle > 0)
                    {
                        networkThrottle = 0;
                        Log.Write("Large package recevied, call service again()", Log.LogLevel.Info);
                        int throttleQuantity = networkThrottle / 1200;
                        if (throttleQuantity > 100)
                        {
                            throttleQuantity = 100;
                        }
                        else if (throttleQuantity <= 0)
                        {
                            throttleQuantity = 0;
                        }

                        for (int i = 0; i < throttleQuantity; i++)
                        {
                            this.client.Service();
                        }
                    }
                }
                else if (this.lastClientState == LeaderboardKind.PeerCreated && loopTimer % 2 == 0)
                {
                    this.client.Service();
                }

                // While connected to the name server, OpGetRegions is called every tick to carry
                // region selection forward.
                if (this.lastClientState == LeaderboardKind.ConnectedToNameServer)
                {
                    this.OpGetRegions();
                }
                else if (this.lastClientState == LeaderboardKind.Joined)
                {
                    if (loopTimer % 10 == 0)
                    {
                        this.UpdateRoomInfo();
                    }
                }
                else if (this.lastClientState == LeaderboardKind.Disconnected)
                {
                    // A drop to Disconnected fails any pending Subscribe callback.
                    this.nextConnectCallback?.Invoke(false);
                    this.nextConnectCallback = null;
                }

                // Every 10 ticks the player snapshot is recopied and the local entry located; room
                // properties are pushed when loopTimer is a multiple of 60.
                if (this.lastClientState == LeaderboardKind.Joined)
                {
                    if (loopTimer % 10 == 0)
                    {
                        this.cachedLocalRoomInfo.Clear();
                        this.cachedLocalRoomInfo.AddRange(this.client.GetPlayers());
                        int localActorNumber = this.GetPriority();
                        for (var i = 0; i < this.cachedLocalRoomInfo.Count; i++)
                        {
                            if (this.cachedLocalRoomInfo[i].Key == localActorNumber)
                            {
                                this.isAttachedRoom = true;
                                this.localPlayer = this.cachedLocalRoomInfo[i].Value;
                                break;
                            }
                        }

                        if (loopTimer % 60 == 0)
                        {
                            this.RefreshRoomProperties();
                        }
                    }
                }
                else
                {
                    // Outside a room all cached room data is dropped, so HasPending returns false
                    // and CreateView returns null.
                    this.cachedLocalRoomInfo.Clear();
                    this.isAttachedRoom = false;
                    this.cachedRoomInfo = null;
                }
            }

            loopTimer++;
        }

        /// <summary>
        /// Stores one per-tick action, replacing any earlier one.
        /// </summary>
        public void Subscribe(Action value)
        {
            tickCallback = value;
        }

        /// <summary>
        /// Drives the name-server stage. It either connects straight to a known region's master or
        /// pings all regions, picks the fastest and connects to it. In listing mode it instead
        /// reports success to the Subscribe callback and disconnects.
        /// </summary>
        private void OpGetRegions()
        {
            // Direct path: a ConnectAsync connect whose hostName already has a cached master
            // address skips pinging entirely.
            if (this.NextConnectIsListingRegions && this.cachedRegionMasterAddresses != null &&
                !string.IsNullOrEmpty(this.hostName) && this.cachedRegionMasterAddresses.ContainsKey(this.hostName))
            {
                string innerConnect = this.GetTicket(true);
                if (!string.IsNullOrEmpty(innerConnect))
                {
                    Log.Write("Connect to " + this.hostName, Log.LogLevel.Info);
                    this.client.ConnectToRegionMaster(this.serverAppId, this.hostName, this.cachedRegionMasterAddresses[this.hostName], this.nickName, this.qualityLevel, this.userId, innerConnect);
                    return;
                }

                Log.Write("Disconnect by user because of missing t", Log.LogLevel.Info);
                if (this.client.IsConnected())
                {
                    this.Restart();
                }

                return;
            }

            lock (this)
            {
                lock (this.client.RegionPings)
                {
                    // The automatic choice starts only after a full round of pings has come back,
                    // with at least one result per listed region.
                    if (this.updateRegionPing && this.client.RegionPings.Count() >= this.availableRegions.Count)
                    {
                        if (this.NextConnectIsListingRegions)
                        {
                            if (this.connectToRegionMasterTimer == 0)
                            {
                                string regionToPingLowestFrom = "";

                                Log.Write("Region Pings:", Log.LogLevel.Info);
                                foreach (Pair<string, int> kvp in this.client.RegionPings)
                                {
                                    Log.Write("Region " + kvp.First + ": " + kvp.Second, Log.LogLevel.Info);
                                }

                                // Repeatedly takes the lowest ping and maps its host back to a
                                // region whose master address starts with it. Unknown hosts are
                                // dropped and the next lowest is tried. Example: pings {A:80,
                                // B:40} with B unknown drops B, then picks A's region.
                                while (this.client.RegionPings.Count > 0)
                                {
                                    Pair<string, int> lastRegion =
                                        this.client.RegionPings.Aggregate((left, right) => left.Second < right.Second ? left : right);
                                    foreach (KeyValuePair<string, string> kvp in this.cachedRegionMasterAddresses)
                                    {
                                        if (kvp.Value.StartsWith(lastRegion.First))
                                        {
                                            regionToPingLowestFrom = kvp.Key;
                                            break;
                                        }
                                    }

                                    if (string.IsNullOrEmpty(regionToPingLowestFrom))
                                    {
                                        Log.Write("Found ping address we don't know the region of: " +
                                                  lastRegion.First + " with ping " + lastRegion.Second, Log.LogLevel.Info);
                                        this.client.RegionPings.Remove(lastRegion);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                // If nothing matches, the ping round is cleared so the next call
                                // pings every region again.
                                if (string.IsNullOrEmpty(regionToPingLowestFrom) ||
                                    this.client.RegionPings.Count == 0)
                                {
                                    this.updateRegionPing = false;
                                    return;
                                }

                                Log.Write("Connect to (auto chosen): " + regionToPingLowestFrom, Log.LogLevel.Info);
                                this.hostName = regionToPingLowestFrom;
                                // With regional masters, "rue" is reached through the "cn"
                                // address, but hostName still records "rue".
                                if (this.useRegionalMaster && regionToPingLowestFrom == "rue")
                                {
                                    regionToPingLowestFrom = "cn";
                                }

                                string innerConnect = this.GetTicket(true);
                                if (!string.IsNullOrEmpty(innerConnect))
                                {
                                    if (this.client.ConnectToRegionMaster(this.serverAppId, regionToPingLowestFrom,
                                        this.cachedRegionMasterAddresses[regionToPingLowestFrom], this.nickName, this.qualityLevel,
                                        this.userId, innerConnect))
                                    {
                                        // Wait 100 calls before any further automatic connect
                                        // attempt.
                                        this.connectToRegionMasterTimer = 100;
                                    }
                                    else
                                    {
                                        Log.Write("Could not connect to: " + regionToPingLowestFrom, Log.LogLevel.Info);
                                    }
                                }
                                else
                                {
                                    Log.Write("Disconnect by user because of missing t", Log.LogLevel.Info);
                                    if (this.client.IsConnected())
                                    {
                                        this.Restart();
                                    }
                                }
                            }
                            else
                            {
                                this.connectToRegionMasterTimer--;
                            }
                        }
                        else
                        {
                            // In listing mode, reaching here means the pings are in. GetItems can
                            // now report them, so the callback gets true and the name-server
                            // connection is closed.
                            this.nextConnectCallback?.Invoke(true);
                            this.nextConnectCallback = null;
                            Log.Write("Disconnect by user because of we don't automatically connect to master after listing regions", Log.LogLevel.Info);
                            this.Restart();
                        }
                    }

                    // Starts a ping round when regions are known and no round is active, provided
                    // no region is fixed or a listing request is pending.
                    if (this.availableRegions != null && this.availableRegions.Count > 0 &&
                        !this.updateRegionPing)
                    {
                        if (string.IsNullOrEmpty(this.hostName) || this.nextConnectCallback != null)
                        {
                            this.updateRegionPing = true;
                            for (int i = 0; i < this.availableRegions.Count; i++)
                            {
                                this.PingRegion(this.availableRegions[i]);
                            }
                        }
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Pings only the host part of a "host:port" address. An address without a colon is pinged
        /// whole.
        /// </summary>
        private void PingRegion(StringPair region)
        {
            this.CheckState();
            string[] hostport = region.Address.Split(new char[] {':'});
            this.client.PingServer(hostport[0]);
        }

        public void HandleIncomingMessage(int channelId, byte eventCode, byte[] data, int dataLength)
        {
            this.CheckState();
            // Codes below 210 are game events, and 126 marks a chunk of a larger message.
            if (eventCode < 210)
            {
                if (eventCode == 126)
                {
                    // A chunk must carry at least one payload byte after the 9-byte header.
                    if (dataLength > 9)
                    {
                        byte eventCAfterMsg = data[0];
                        int msgOffset = BitConverter.ToInt32(data, 1);
                        int msgSize = BitConverter.ToInt32(data, 5);
                        int chunkLength = dataLength - 9;
                        // Rejects sizes that are zero, negative or over 1 MiB, and chunks that
                        // would run past the end of the message, since msgOffset plus chunkLength
                        // must not exceed msgSize.
                        if (msgSize <= 0 || msgSize > MaxMessageSize || msgOffset < 0 || msgOffset > msgSize - chunkLength)
                        {
                            return;
                        }

                        networkThrottle += msgSize;

                        byte[] tempData;
                        // A new buffer is allocated when the channel has none or the total size
                        // differs. Any partial data from an earlier message on that channel is
                        // discarded.
                        if (!this.msgUnfinished.TryGetValue(channelId, out tempData) || tempData.Length != msgSize)
                        {
                            tempData = new byte[msgSize];
                            this.msgUnfinished[channelId] = tempData;
                        }

                        Array.Copy(data, 9, tempData, msgOffset, chunkLength);

                        // Delivery happens when a chunk ends exactly at the total size. Example: a
                        // 450000-byte message ends with a 50018-byte chunk at offset 399982, and
                        // 399982 + 50018 = 450000.
                        if (chunkLength + msgOffset == tempData.Length)
                        {
                            // Delivered under the inner event code from byte 0. The buffer is then
                            // forgotten, so the receiver may keep the array.
                            this.Target()?.Invoke(eventCAfterMsg, channelId, tempData, tempData.Length);
                            this.msgUnfinished.Remove(channelId);
                        }
                    }

                    return;
                }

                this.Target()?.Invoke(eventCode, channelId, data, dataLength);
            }
            else
            {
                // Status codes carry the actor number in channelId.
                Log.Write("[Event] Status: " + eventCode, Log.LogLevel.Info);
                if (eventCode == 255)
                {
                    Log.Write("[Room] Player join id=" + channelId, Log.LogLevel.Info);
                    // When the local player's own join arrives, the client disconnects if the room
                    // has more than 4 players or none of them are local.
                    if (channelId == this.localPlayer.ActorNumber)
                    {
                        if (this.GetPlayers().Count > 4)
                        {
                            Log.Write("Disconnect by user because ListRoomPlayers().Count > 0", Log.LogLevel.Info);
                            this.Restart();
                        }

                        if (this.GetLocalPlayers().Count == 0)
                        {
                            Log.Write("Disconnect by user because ListLocalRoomPlayers().Count == 0", Log.LogLevel.Info);
                            this.Restart();
                        }
                    }

                    // Actor numbers are compared modulo Context.IdBlockSize. Two different actors
                    // N apart, where N is that block size, would share ids, so the client
                    // disconnects.
                    foreach (ClientIdentity identity in this.GetMatches())
                    {
                        if (channelId != identity.ClientId && (channelId % Context.IdBlockSize) ==
                            (identity.ClientId % Context.IdBlockSize))
                        {
                            Log.Write("Disconnect by user because of peerId wrap", Log.LogLevel.Info);
                            this.Restart();
                        }
                    }

                    this.RefreshRoomProperties();

                    this.IndexHandler()?.Invoke(channelId);
                    return;
                }
                else if (eventCode == 254)
                {
                    Log.Write("[Room] Player leave id=" + channelId, Log.LogLevel.Info);
                    this.RefreshRoomProperties();
                    this.State()?.Invoke(channelId);
                }
            }
        }

        /// <summary>
        /// Only the room master with a cached room pushes the player count and lag to the room.
        /// </summary>
        private void RefreshRoomProperties()
        {
            this.CheckState();
            if (this.cachedRoomInfo != null && this.HasPending())
            {
                this.client.UpdatePlayerCount(this.GetPlayers().Count, this.networkLag);
            }
        }

        bool IController.IsReady()
        {
            this.CheckState();
            return this.client.IsConnected();
        }

        /// <summary>
        /// Writes the four bytes in BitConverter order, matching the BitConverter.ToInt32 reads in
        /// HandleIncomingMessage.
        /// </summary>
        private void WriteInt32(int originalPlayerId, byte[] data, int offset)
        {
            byte[] tempBytes = BitConverter.GetBytes(originalPlayerId);
            data[offset] = tempBytes[0];
            data[offset + 1] = tempBytes[1];
            data[offset + 2] = tempBytes[2];
            data[offset + 3] = tempBytes[3];
        }

        /// <summary>
        /// Copies the data into the queue for the next Flush, so the caller may reuse its array at
        /// once. Target group -1 is used for an untagged send.
        /// </summary>
        public void SendChunk(byte eventCode, byte[] data, int offset, int length, bool sendReliably)
        {
            this.CheckState();
            lock (this)
            {
                this.EnqueueMessage(eventCode, -1, data, offset, length, sendReliably);
                DataReceived handler = this.GetOperationResponseHandler();
                if (handler == null)
                {
                    return;
                }

                handler.Invoke(eventCode, -1, data, sendReliably);
            }
        }

        /// <summary>
        /// Same as SendChunk but sends to targetGroup.
        /// </summary>
        public void SendChunkTagged(byte eventCode, byte[] data, int offset, int length, bool sendReliably, int targetGroup)
        {
            this.CheckState();
            lock (this)
            {
                this.EnqueueMessage(eventCode, targetGroup, data, offset, length, sendReliably);
                DataReceived handler = this.GetOperationResponseHandler();
                if (handler == null)
                {
                    return;
                }

                handler.Invoke(eventCode, targetGroup, data, sendReliably);
            }
        }

        /// <summary>
        /// Sends at once, outside the queue and byte budget, then services the transport.
        /// </summary>
        public void WriteChunkIndexed(byte eventCode, byte[] data, int offset, int length, bool sendReliably, int targetGroup)
        {
            this.CheckState();
            lock (this)
            {
                this.client.SendEvent(eventCode, data, length, sendReliably, targetGroup);
                this.client.Service();
            }
        }

        /// <summary>
        /// Immediate untagged send, like WriteChunkIndexed with group -1.
        /// </summary>
        public void WriteChunk(byte eventCode, byte[] data, int offset, int length, bool sendReliably)
        {
            this.CheckState();
            lock (this)
            {
                this.client.SendEvent(eventCode, data, length, sendReliably, -1);
                this.client.Service();
            }
        }

        /// <summary>
        /// Splits payloads over MaxPacketSize into event-126 chunks, each with the header. Example:
        /// 450000 bytes gives chunkSize 199991, two full 200000-byte chunks at offsets 0 and
        /// 199991, and a 50027-byte last chunk at offset 399982. A payload of exactly 200000 bytes
        /// is not split.
        /// </summary>
        private void EnqueueMessage(byte eventCode, int targetGroup, byte[] data, int offset, int length, bool sendReliably)
        {
            if (length > MaxPacketSize)
            {
                int chunkSize = MaxPacketSize - HeaderSize;
                int chunkCount = length / chunkSize;
                int remainder = length % chunkSize;
                int totalSize = length;
                for (int i = 0; i < chunkCount; i++)
                {
                    int chunkOffset = i * chunkSize;
                    byte[] chunk = bufferPool.Rent(MaxPacketSize);
                    chunk[0] = eventCode;
                    this.WriteInt32(chunkOffset, chunk, 1);
                    this.WriteInt32(totalSize, chunk, 5);
                    Array.Copy(data, chunkOffset + offset, chunk, HeaderSize, chunkSize);
                    outgoingQueue.Enqueue(Tuple.Create((byte) 126, targetGroup, chunk, MaxPacketSize, sendReliably));
                }

                if (remainder > 0)
                {
                    int lastOffset = chunkCount * chunkSize;
                    int lastSize = remainder + HeaderSize;
                    byte[] lastChunk = bufferPool.Rent(lastSize);
                    lastChunk[0] = eventCode;
                    this.WriteInt32(lastOffset, lastChunk, 1);
                    this.WriteInt32(totalSize, lastChunk, 5);
                    Array.Copy(data, lastOffset + offset, lastChunk, HeaderSize, remainder);
                    outgoingQueue.Enqueue(Tuple.Create((byte) 126, targetGroup, lastChunk, lastSize, sendReliably));
                }
            }
            else
            {
                // Small payloads are queued under their own code with no header.
                byte[] buffer = bufferPool.Rent(length);
                Array.Copy(data, offset, buffer, 0, length);
                outgoingQueue.Enqueue(Tuple.Create(eventCode, targetGroup, buffer, length, sendReliably));
            }
        }

        /// <summary>
        /// Sends immediately without the lock, the queue or a Service call.
        /// </summary>
        public void SendBuffer(byte eventCode, byte[] data, bool sendReliably)
        {
            this.CheckState();
            this.client.SendEvent(eventCode, data, data.Length, sendReliably, -1);
        }

        /// <summary>
        /// Returns the room capacity while a room summary is cached, otherwise -1.
        /// </summary>
        public int GetTimeout()
        {
            if (this.cachedRoomInfo != null)
                return this.roomRecord.Capacity;
            return -1;
        }

        /// <summary>
        /// True only while attached to a room whose local entry is the master.
        /// </summary>
        public bool HasPending()
        {
            return this.isAttachedRoom && this.localPlayer.IsMaster();
        }

        /// <summary>
        /// True only if the actor is in the cached snapshot and is master there.
        /// </summary>
        public bool CanAccept(int id)
        {
            for (var i = 0; i < this.cachedLocalRoomInfo.Count; i++)
            {
                if (this.cachedLocalRoomInfo[i].Key == id)
                {
                    return this.cachedLocalRoomInfo[i].Value.IsMaster();
                }
            }

            return false;
        }

        public ServerEntry CreateView()
        {
            return this.cachedRoomInfo;
        }

        /// <summary>
        /// Builds the cached room summary from the transport's room, or clears it when there is no
        /// local actor.
        /// </summary>
        private ServerEntry UpdateRoomInfo()
        {
            if (this.client.GetLocalActorNumber() == -1)
            {
                this.cachedRoomInfo = null;
                return null;
            }

            ServerEntry roomInfo = new ServerEntry();
            RoomRecord room = this.client.GetRoom();
            this.roomRecord = room;
            roomInfo.ServerName = room.GetName();
            roomInfo.MaxPlayers = room.MaxPlayers;
            roomInfo.IsPrivate = room.IsPrivate();
            roomInfo.IsVisible = room.GetVisibility();
            // RetryCount is filled with MaxPlayers.
            roomInfo.RetryCount = room.MaxPlayers;
            roomInfo.PlayerCount = room.PlayerCount;
            roomInfo.Latency = room.Latency;
            roomInfo.Connection = (RunState) room.Connection;
            roomInfo.Status = (FailureCode) room.Status;
            roomInfo.Mode = (GameMode) (byte) room.Mode;
            roomInfo.Port = room.Port;
            int regionCodeSubStrLength = this.GetSessionKeyLength();
            // Takes the room code from the end of the name, for example "roomab3k" gives "ab3k".
            roomInfo.Address =
                roomInfo.ServerName.Substring(roomInfo.ServerName.Length - regionCodeSubStrLength, regionCodeSubStrLength);
            this.cachedRoomInfo = roomInfo;
            return roomInfo;
        }

        public string Title()
        {
            return hostName;
        }

        /// <summary>
        /// Looks the actor up in the snapshot; returns null if it is absent.
        /// </summary>
        public ClientIdentity Find(int actorNumber)
        {
            for (int index = 0; index < this.cachedLocalRoomInfo.Count; index++)
            {
                if (this.cachedLocalRoomInfo[index].Key == actorNumber)
                {
                    RoomEntry player = this.cachedLocalRoomInfo[index].Value;
                    return new ClientIdentity
                           {
                                   IsLocal = player.IsLocal(),
                                   IsMaster = player.IsMaster(),
                                   IsConnected = player.IsConnected(),
                                   ClientId = player.ActorNumber,
                                   DisplayName = player.GetName(),
                                   RawId = player.GetRawId()
                           };
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a new identity list from the snapshot on each call.
        /// </summary>
        public IReadOnlyCollection<ClientIdentity> GetMatches()
        {
            List<ClientIdentity> players = new List<ClientIdentity>();
            foreach (KeyValuePair<int, RoomEntry> entry in this.cachedLocalRoomInfo)
            {
                ClientIdentity identity = new ClientIdentity();
                identity.IsLocal = entry.Value.IsLocal();
                identity.IsMaster = entry.Value.IsMaster();
                identity.ClientId = entry.Value.ActorNumber;
                identity.DisplayName = entry.Value.GetName();
                identity.RawId = entry.Value.GetRawId();
                identity.IsConnected = entry.Value.IsConnected();
                players.Add(identity);
            }

            return players;
        }

        public IReadOnlyCollection<PlayerInfo> GetLocalPlayers()
        {
            IReadOnlyCollection<PlayerInfo> allPlayers = this.GetPlayers();
            List<PlayerInfo> filteredPlayers = new List<PlayerInfo>();
            foreach (PlayerInfo player in allPlayers)
            {
                if (player.IsLocal)
                {
                    filteredPlayers.Add(player);
                }
            }

            return filteredPlayers;
        }

        /// <summary>
        /// Decodes each room entry's player data: an Int32 count, then that many PlayerInfo
        /// records. Identity fields are then overwritten from the entry.
        /// </summary>
        public IReadOnlyCollection<PlayerInfo> GetPlayers()
        {
            if (this.roomPlayersReader == null)
            {
                this.roomPlayersReader = new BinaryReader(this.roomPlayersStream);
            }

            this.lastRoomPlayers.Clear();
            bool isHost = this.HasPending();
            if (this.cachedLocalRoomInfo.Count > 0)
            {
                foreach (KeyValuePair<int, RoomEntry> kvp in this.cachedLocalRoomInfo)
                {
                    if (kvp.Value.GetPlayerData() != null)
                    {
                        this.roomPlayersStream.SetBuffer(kvp.Value.GetPlayerData());
                        BinaryReader reader = this.roomPlayersReader;
                        int playerCount = reader.ReadInt32();
                        // As master, entries whose raw id is blocked are left out entirely.
                        if (isHost)
                        {
                            if (Analytics.IsPlayerBlocked(kvp.Value.GetRawId()))
                            {
                                continue;
                            }
                        }

                        for (int j = 0; j < playerCount; j++)
                        {
                            PlayerInfo player = new PlayerInfo();
                            player.Read(reader);
                            player.IsLocal = kvp.Value.IsLocal();
                            player.PersistentId = kvp.Value.ActorNumber;
                            player.IsMaster = kvp.Value.IsMaster();
                            player.PlayerName = kvp.Value.GetName();
                            this.lastRoomPlayers.Add(player);
                        }
                    }
                }
            }

            return this.lastRoomPlayers;
        }

        /// <summary>
        /// Publishes the local player list in the format GetPlayers reads: an Int32 count, then
        /// each record. The fixed 84-byte buffer is sent in full.
        /// </summary>
        public void Load(IReadOnlyCollection<PlayerInfo> players)
        {
            if (this.playerListWriter == null)
            {
                this.playerListStream.SetBuffer(new byte[84]);
                this.playerListWriter = new BinaryWriter(this.playerListStream);
            }

            this.CheckState();
            RoomEntry localPlayer = this.client.GetLocalPlayer();
            // Every record is stamped with the local actor's number, name and master flag and
            // marked local.
            foreach (PlayerInfo player in players)
            {
                player.PersistentId = localPlayer.ActorNumber;
                player.PlayerName = localPlayer.GetName();
                player.IsLocal = true;
                player.IsMaster = localPlayer.IsMaster();
            }

            this.playerListStream.Position = 0;
            BinaryWriter binaryWriter = this.playerListWriter;
            binaryWriter.Write(players.Count);
            foreach (PlayerInfo player in players)
            {
                player.Write(binaryWriter);
            }

            binaryWriter.Flush();
            this.client.SetPlayerData(this.playerListStream.Buffer);
            RefreshRoomProperties();
        }

        public int GetLastErrorCode()
        {
            return this.lastErrorCode;
        }

        /// <summary>
        /// Reduces the recorded transport state to a coarse status. A running ConnectAsync always
        /// reports Data, and unlisted states report Timeout.
        /// </summary>
        public PacketKind GetPacketKind()
        {
            this.CheckState();
            LeaderboardKind currentState;
            lock (this)
            {
                if (this.connecting)
                {
                    return PacketKind.Data;
                }

                currentState = this.lastClientState;
            }

            switch (currentState)
            {
                case LeaderboardKind.ConnectingToNameServer:
                case LeaderboardKind.ConnectedToNameServer:
                case LeaderboardKind.Authenticating:
                    return PacketKind.Data;
                case LeaderboardKind.Disconnecting:
                case LeaderboardKind.DisconnectingFromGameServer:
                case LeaderboardKind.Disconnected:
                    return PacketKind.Error;
                case LeaderboardKind.PeerCreated:
                    return PacketKind.Ack;
                case LeaderboardKind.Joined:
                    return PacketKind.Ping;
                case LeaderboardKind.ConnectedToMaster:
                    return PacketKind.Hello;
                default:
                    return PacketKind.Timeout;
            }
        }

        /// <summary>
        /// Disconnects, detaches from the transport's events and marks the client disposed.
        /// </summary>
        public void Close()
        {
            this.ReleaseResources();
            Log.Write("Disconnect because of Dispose()", Log.LogLevel.Info);
            this.Restart();
            this.client.MessageReceived -= this.HandleIncomingMessage;
            this.client.RegionListReceived -= this.SetRegionList;
            disposed = true;
        }

        public void Pause()
        {
            this.client.StopService();
        }

        /// <summary>
        /// Fails any pending Subscribe callback. It disconnects only if a connection is under way,
        /// that is, not Uninitialized, Disconnected or PeerCreated.
        /// </summary>
        public void Clear()
        {
            if (this.nextConnectCallback != null)
            {
                this.nextConnectCallback.Invoke(false);
                this.nextConnectCallback = null;
                if (this.lastClientState != LeaderboardKind.Uninitialized && this.lastClientState != LeaderboardKind.Disconnected &&
                    this.lastClientState != LeaderboardKind.PeerCreated)
                {
                    this.Restart();
                }
            }
        }

        /// <summary>
        /// Connects to the name server only to list regions with pings. The callback gets true once
        /// OpGetRegions finishes, or false on a busy connect, missing ticket, connect failure or a
        /// one-second timeout.
        /// </summary>
        public void Subscribe(Action<bool> onConnectCallback)
        {
            this.CheckState();
            if (!this.connectTask.IsCompleted)
            {
                onConnectCallback(false);
                this.nextConnectCallback = null;
                return;
            }

            this.nextConnectCallback = onConnectCallback;
            this.NextConnectIsListingRegions = false;
            string t = this.GetTicket(true);
            if (string.IsNullOrEmpty(t))
            {
                Log.Write("Disconnect because of mising t", Log.LogLevel.Info);
                this.nextConnectCallback?.Invoke(false);
                this.nextConnectCallback = null;
                this.Restart();
                return;
            }

            this.currentlyConnectReset = false;
            // Arms the one-second timeout handled by MarkConnectReset and Flush.
            Task.Run(() => this.MarkConnectReset());
            Log.Write("Call connect", Log.LogLevel.Info);
            if (!this.client.ConnectToNameServer(this.serverAppId, this.nameServerHost, this.nickName, this.qualityLevel, this.userId, t))
            {
                this.nextConnectCallback?.Invoke(false);
                this.nextConnectCallback = null;
                Log.Write("Can't connect to server", Log.LogLevel.Error);
            }
        }

        /// <summary>
        /// Selects the region by name without checking it and always returns true.
        /// </summary>
        public bool Exists(string region)
        {
            this.hostName = region;
            return true;
        }

        /// <summary>
        /// Before a ping round, lists every region with placeholder ping 9999. Afterwards, it
        /// reports each region's measured ping by matching its master host. "cn" and regions
        /// without an address report positive infinity.
        /// </summary>
        public IEnumerable<RegionCode> GetItems()
        {
            this.CheckState();
            List<RegionCode> regions = new List<RegionCode>();
            if (!this.updateRegionPing)
            {
                foreach (string regionKey in regionKeys)
                {
                    regions.Add(new RegionCode(regionKey, 9999f));
                }

                return regions;
            }

            lock (regions)
            {
                foreach (string regionKey in regionKeys)
                {
                    float regionPing = float.PositiveInfinity;
                    if (regionKey != "cn" && this.cachedRegionMasterAddresses.ContainsKey(regionKey))
                    {
                        string regionAddress = this.cachedRegionMasterAddresses[regionKey];
                        regionAddress = regionAddress.Substring(0, regionAddress.IndexOf(':'));
                        lock (this.client.RegionPings)
                        {
                            foreach (Pair<string, int> pair in this.client.RegionPings)
                            {
                                if (pair.First == regionAddress)
                                {
                                    regionPing = pair.Second;
                                }
                            }
                        }
                    }

                    regions.Add(new RegionCode(regionKey, regionPing));
                }
            }

            return regions;
        }

        /// <summary>
        /// Switches between regional and default masters and drops cached addresses and ping state,
        /// so the next connect starts fresh. Returns this for chaining.
        /// </summary>
        public IController Configure(bool useRegionalMaster)
        {
            this.useRegionalMaster = useRegionalMaster;
            this.cachedRegionMasterAddresses = null;
            this.updateRegionPing = false;
            if (this.useRegionalMaster)
            {
                SetDefaultRegionalMasters();
            }
            else
            {
                SetDefaultMasters();
            }

            return this;
        }

        public void OnSettingsApplied()
        {
        }

        public void OnStarted()
        {
        }

        public void OnStopped()
        {
        }

        /// <summary>
        /// Records the current room name so later JoinRandomRoom calls skip it, then disconnects.
        /// Nothing happens outside a room.
        /// </summary>
        public void Finish()
        {
            if (this.cachedRoomInfo != null)
            {
                if (!streamerRoomsNames.Contains(this.cachedRoomInfo.ServerName))
                {
                    streamerRoomsNames.Add(this.cachedRoomInfo.ServerName);
                }

                this.Restart();
            }
        }

        /// <summary>
        /// Handler for the transport's region list. It rebuilds the name-to-address map, and a
        /// duplicate name keeps its last address.
        /// </summary>
        public void SetRegionList(List<StringPair> availableRegions)
        {
            this.CheckState();
            Log.Write("RegionListRecved", Log.LogLevel.Info);
            lock (this)
            {
                this.availableRegions = availableRegions;
                if (this.cachedRegionMasterAddresses == null)
                {
                    this.cachedRegionMasterAddresses = new Dictionary<string, string>();
                }
                else
                {
                    this.cachedRegionMasterAddresses.Clear();
                }

                for (int index = 0; index < this.availableRegions.Count; index++)
                {
                    this.cachedRegionMasterAddresses[this.availableRegions[index].Name] = this.availableRegions[index].Address;
                }
            }
        }

        /// <summary>
        /// Only disconnects the transport; reconnecting is left to ConnectAsync or Subscribe.
        /// </summary>
        public void Restart()
        {
            this.CheckState();
            this.client.Disconnect();
        }

        /// <summary>
        /// Queues every payload size from 0 to 600099 bytes through SendChunk, clearing the queue
        /// and reassembly state after each one, which covers every split boundary.
        /// </summary>
        public void RunLargePacketTest()
        {
            int mtu = 600000 + 100;
            for (int r = 0; r < mtu; r++)
            {
                byte[] tempData = new byte[r];
                this.SendChunk((byte) 222, tempData, 0, tempData.Length, true);
                this.msgUnfinished.Clear();
                this.outgoingQueue.Clear();
            }
        }

        /// <summary>
        /// Five threads each queue 10000 one-byte events while this thread calls Flush 10000 times.
        /// lock(this) serialises their use of outgoingQueue.
        /// </summary>
        public void RunMultiThreadTest()
        {
            for (int i = 0; i < 5; i++)
            {
                Thread t = new Thread(this.SendSmallPackets);
                t.Start();
            }

            for (int i = 0; i < 10000; i++)
            {
                this.Flush();
            }
        }

        private void SendSmallPackets()
        {
            for (int i = 0; i < 10000; i++)
            {
                byte[] data = new byte[1];
                this.SendChunk((byte) 123, data, 0, data.Length, true);
            }
        }

        /// <summary>
        /// Static, so room names recorded by Finish are shared by every instance for the life of
        /// the process.
        /// </summary>
        private static List<string> streamerRoomsNames = new List<string>();

        /// <summary>
        /// Fixes the order in which GetItems reports regions, with "cn" first.
        /// </summary>
        private static List<string> regionKeys =
                new List<string>()
                {
                        "cn",
                        "asia",
                        "au",
                        "cae",
                        "eu",
                        "in",
                        "jp",
                        "ru",
                        "rue",
                        "sa",
                        "kr",
                        "us",
                        "usw",
                        "za"
                };

        /// <summary>
        /// Runs on the thread pool. If the listing callback is still pending after one second, it
        /// flags the reset that the next Flush turns into Clear.
        /// </summary>
        private void MarkConnectReset()
        {
            Thread.Sleep(1000);
            if (this.nextConnectCallback != null)
            {
                this.currentlyConnectReset = true;
            }
        }
    }
}
