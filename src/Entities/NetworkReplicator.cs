/*
 * Replicates networked entity state between peers over three message channels: periodic updates,
 * full-state requests and full-state replies. Messages arrive on a receiver thread and are only
 * queued there. Each presentation pass then drains the queue on the game thread, re-evaluates the
 * master role when the client's attempts count changes, and derives a strictly increasing send
 * time. While replicating, it sends an update once more than 40 ms have built up. A synced
 * non-master that is not replicating requests a full update, and the master answers pending
 * requests on its next send tick. A TimelineManager holds the state that is written to and read
 * from the reused compression streams.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Contracts;
using Callbacks;
using Components;
using Discord;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using GameSession = Scripting.GameSession;

namespace Entities
{
    /// <summary>
    ///     Handles replication of networked entities based on server state.
    ///     Also keeps timeline of replicated data.
    /// </summary>
    public class NetworkReplicator : ISession, IDisposable, IPresentationPass
    {
        private const float FastSendIntervalMs = 25f;
        private const float SendIntervalMs = 40f;
        /// <summary>
        /// OnMessageReceived only enqueues here from the receiver thread, and Present dequeues on
        /// the game thread.
        /// </summary>
        private readonly ConcurrentQueue<PooledPacket> incoming = new ConcurrentQueue<PooledPacket>();
        private Microsoft.Xna.Framework.GameTime replicationTime = new Microsoft.Xna.Framework.GameTime();
        /// <summary>
        /// -1 means no previous send time, so the next clock value above -1 is used unchanged;
        /// ResetTimer and screen changes set it back.
        /// </summary>
        private double lastSendTime = -1;
        /// <summary>
        /// Peers that asked for full state; the master answers them on its next send tick and then
        /// empties the set.
        /// </summary>
        private HashSet<int> pendingRequests = new HashSet<int>();
        /// <summary>
        /// Peers that were sent full state; a master applies update messages only from these peers.
        /// </summary>
        private HashSet<int> syncedPeers = new HashSet<int>();
        /// <summary>
        /// Peers sent the encoded id payload; it is sent again to each of them after 2000 ms, and
        /// then the set is cleared.
        /// </summary>
        private HashSet<int> handshakePeers = new HashSet<int>();
        /// <summary>
        /// Starts at -1 so that the first pass seeing any other attempts count re-evaluates the
        /// master role.
        /// </summary>
        private int lastAttempts = -1;
        private BufferedCompressionStream receiveStream
            = new BufferedCompressionStream(Visibility.Read);
        private BufferedCompressionStream sendStream
            = new BufferedCompressionStream(Visibility.Write);
        private GameSession session;
        private TimelineManager stateTimeline;
        private double sendTimer;
        private double handshakeTimer;
        private double sendTime;
        private EntityManager entities;
        private IController activeScreen;
        private bool fullUpdateReceived = false;
        private bool awaitingAck;
        private bool isReplicating;
        /// <summary>
        /// Counts presentation passes, not milliseconds: after a full-update request it is set to
        /// 1000, so a non-master asks again only after 1000 more passes.
        /// </summary>
        private int fullUpdateCooldown;
        private bool isConnected;
        public const double MinSignalLevel = -70;
        private bool hasLeft;
        private bool isEnabled = false;
        private EntityCreator creator;
        private ChannelKind updateChannel;
        private ChannelKind requestChannel;
        private ChannelKind fullUpdateChannel;
        private bool updatesEnabled = true;
        private bool isMaster;
        private BinaryReader reader;
        private BinaryWriter writer;

        public void DisableUpdates()
        {
            updatesEnabled = false;
        }

        public TimelineManager GetStateTimeline()
        {
            return stateTimeline;
        }

        private NetworkClient GetClient()
        {
            return GameApp.GetActiveHost();
        }

        private static ClockSync GetClockSync()
        {
            return GameContext.GetCurrent().GetReplayRecorder();
        }

        public static ClockSync GetCurrentGameState()
        {
            return NetworkReplicator.GetClockSync();
        }

        public bool HasReplicatedState()
        {
            return isReplicating && GetClockSync().Synced;
        }

        public double GetGameTimeMs()
        {
            return GetClockSync().LocalTime;
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public void SetEnabled(bool enabled)
        {
            isEnabled = enabled;
        }

        public double GetPlayerTime(int peerId)
        {
            return GetClockSync().AverageDelta(peerId);
        }

        public void ResetState()
        {
            GetClockSync().SendTime();
        }

        /// <summary>
        /// HandleMessage compares a packet's type with these kinds in order update, request, full
        /// update, and the first match wins.
        /// </summary>
        public NetworkReplicator(EntityCreator entityCreator, ChannelKind updateKind = ChannelKind.Option3, ChannelKind requestKind = ChannelKind.Option4, ChannelKind fullUpdateKind = ChannelKind.Option5)
        {
            updateChannel = updateKind;
            requestChannel = requestKind;
            fullUpdateChannel = fullUpdateKind;
            creator = entityCreator;
            stateTimeline = new TimelineManager(entityCreator, true);
            // The synced flag is cleared, so HasReplicatedState stays false until the clock sync
            // reports synced again.
            GetClockSync().Synced = false;
            isReplicating = false;
            reader = new BinaryReader(receiveStream);
            writer = new BinaryWriter(sendStream);
        }

        public virtual IEnumerable Enumerate()
        {
            yield break;
        }

        /// <summary>
        /// Undoes Attach, which must have run first because session is used here. Removing a
        /// freshly built delegate works because delegate equality compares target and method.
        /// </summary>
        public void Dispose()
        {
            stateTimeline.ResetTimelines();
            Log.Write("NetworkReplication: Disposed stateTimeline", Log.LogLevel.Info);
            session.GetEntityManager().UnsubscribeAdded(OnEntityAdded);
            session.GetEntityManager().UnsubscribeRemoved(OnEntityRemoved);
            var targetScreen = GameApp.GetActiveScreen();
            targetScreen.SetTarget(targetScreen.Target() - new ChunkWriter(OnMessageReceived));
            var indexScreen = GameApp.GetActiveScreen();
            indexScreen.SetIndexHandler(indexScreen.IndexHandler() - new IndexChanged(OnPeerChanged));
            activeScreen = null;
            reader?.Dispose();
        }


        /// <summary>
        /// GetTimeoutSeconds is used as the local peer id: it is passed to Find and to Slots.Set,
        /// and a negative value marks a client that quit. Only a connected master with such an id
        /// starts out replicating.
        /// </summary>
        public void Attach(GameSession gameSession)
        {
            session = gameSession;
            gameSession.GetEntityManager().SubscribeAdded(OnEntityAdded);
            gameSession.GetEntityManager().SubscribeRemoved(OnEntityRemoved);
            entities = gameSession.GetEntityManager();
            var targetScreen = GameApp.GetActiveScreen();
            targetScreen.SetTarget(targetScreen.Target() + new ChunkWriter(OnMessageReceived));
            var indexScreen = GameApp.GetActiveScreen();
            indexScreen.SetIndexHandler(indexScreen.IndexHandler() + new IndexChanged(OnPeerChanged));
            activeScreen = GameApp.GetActiveScreen();
            isMaster = GetClient().GetIsConnected();
            isReplicating = isMaster && GetClient().GetTimeoutSeconds() >= 0;
        }

        private void OnPeerChanged(int peerId)
        {
            GetClockSync().RemoveSamples(peerId);
        }

        private void OnPeerLeft(int peerId)
        {
            if (peerId == GetClient().GetTimeoutSeconds())
            {
                isConnected = false;
                isReplicating = false;
                return;
            }

            GetClockSync().ForgetSamples(peerId);
            lock (pendingRequests)
            {
                if (pendingRequests.Contains(peerId))
                {
                    pendingRequests.Remove(peerId);
                }

                if (syncedPeers.Contains(peerId))
                {
                    syncedPeers.Remove(peerId);
                }
            }
        }

        /// <summary>
        /// A local, networked entity whose slot is unset is initialized if needed and stamped with
        /// the local id. Every added entity, local or remote, is registered with the timeline at
        /// the current send time.
        /// </summary>
        private void OnEntityAdded(Context entity)
        {
            if (!entity.IsRemote() && entity.IsNetworked && GetClient().GetTimeoutSeconds() >= 0)
            {
                if (!entity.Slots.IsSet(entity))
                {
                    if (!entity.IsInitialized)
                    {
                        entity.Initialize();
                    }

                    entity.Slots.Set(GetClient().GetTimeoutSeconds(), entity);
                }
            }

            stateTimeline.RegisterEntity(entity, sendTime);
        }

        private void OnEntityRemoved(Context entity)
        {
            stateTimeline.UnregisterEntity(entity, sendTime);
        }

        /// <summary>
        /// Called by receiver thread!
        /// </summary>
        private void OnMessageReceived(byte kind, int channel, byte[] payload, int length)
        {
            if (Enum.IsDefined(typeof(ChannelKind), kind))
            {
                var packet = PooledPacket.Rent((ChannelKind) kind, channel, payload, length);
                incoming.Enqueue(packet);
            }
        }

        private void OnOtherMasterSelected()
        {
            Log.Write("New other master selected", Log.LogLevel.Info);
            isReplicating = false;
        }

        /// <summary>
        /// Clears both peer sets, so every peer must request full state again before the new master
        /// applies its updates.
        /// </summary>
        private void OnBecameMaster()
        {
            Log.Write("I am new master", Log.LogLevel.Info);
            isReplicating = true;
            pendingRequests.Clear();
            syncedPeers.Clear();
        }

        public void ResetTimer()
        {
            lastSendTime = -1;
            GetClockSync().Reset();
        }

        public void Present(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.GameTime elapsedTime)
        {
            // While GameContext.EnableReplays is set, the pass returns before any timeline or
            // network work.
            if (GameContext.EnableReplays)
            {
                return;
            }

            // Pooled timelines are released even when updates are disabled.
            stateTimeline.ReleasePooledTimelines(1);

            if (!updatesEnabled)
            {
                return;
            }

            // When the active screen changes, the message and peer handlers move from the old
            // screen to the new one, and the clock and last send time are reset.
            if (GameApp.GetActiveScreen() != activeScreen)
            {
                GetClockSync().Reset();
                lastSendTime = -1;
                if (activeScreen != null)
                {
                    activeScreen.SetTarget(activeScreen.Target() - new ChunkWriter(OnMessageReceived));
                    activeScreen.SetIndexHandler(activeScreen.IndexHandler() - new IndexChanged(OnPeerChanged));
                }

                if (GameApp.GetActiveScreen() != null)
                {
                    var screen = GameApp.GetActiveScreen();
                    screen.SetTarget(screen.Target() + new ChunkWriter(OnMessageReceived));
                    screen.SetIndexHandler(screen.IndexHandler() + new IndexChanged(OnPeerChanged));
                }
            }

            activeScreen = GameApp.GetActiveScreen();


            sendTime = GetGameTimeMs();
            // Fixup of sendTime, we sendTime should be > clientSendTime (for all clients except resimulating on this node)
            if (sendTime <= lastSendTime)
            {
                // Adding 1 to the bit pattern of a non-negative double gives the next larger
                // double, and subtracting 1 from that of a negative one moves it toward zero. So
                // sendTime ends just above the last one: a clock stuck at 1000.0 yields 1000.0
                // plus 2^-43 on the next pass.
                sendTime = lastSendTime;
                var bits = BitConverter.DoubleToInt64Bits(sendTime);
                if (sendTime >= 0)
                {
                    sendTime = BitConverter.Int64BitsToDouble(bits + 1);
                }
                else if (sendTime < 0)
                {
                    sendTime = BitConverter.Int64BitsToDouble(bits - 1);
                }
            }

            lastSendTime = sendTime;

            // The replication clock uses sendTime as total time and the frame's elapsed time, so
            // both timers below advance by real frame time.
            replicationTime = new Microsoft.Xna.Framework.GameTime(TimeSpan.FromMilliseconds(sendTime), gameTime.ElapsedGameTime);
            GameContext.GetCurrent().GetReplayRecorder().ReplicationTime = sendTime;

            sendTimer += replicationTime.ElapsedGameTime.TotalMilliseconds;
            handshakeTimer += replicationTime.ElapsedGameTime.TotalMilliseconds;

            // Any change in the attempts count re-evaluates the role. Becoming connected while not
            // master calls OnBecameMaster. Every other case, including staying master, calls
            // OnOtherMasterSelected, and that stops replication until the check at the synced
            // branch below turns it back on for a master.
            if (lastAttempts != GetClient().GetAttempts())
            {
                lastAttempts = GetClient().GetAttempts();
                if (!isMaster && GetClient().GetIsConnected())
                {
                    isMaster = GetClient().GetIsConnected();
                    OnBecameMaster();
                }
                else
                {
                    isMaster = GetClient().GetIsConnected();
                    OnOtherMasterSelected();
                }
            }

            // A negative local id marks a client that quit; hasLeft makes the timeline refresh
            // happen once per quit, not on every pass.
            if (GetClient().GetTimeoutSeconds() < 0)
            {
                isConnected = false;
                // Client that quit
                if (!hasLeft)
                {
                    stateTimeline.RefreshTimelines();
                    hasLeft = true;
                }

                return;
            }

            // On the first connected pass, pending incremental changes are committed, a master
            // replicates at once, and the cooldown is zeroed so a non-master can request full
            // state on this same pass.
            if (!isConnected)
            {
                stateTimeline.CommitIncrementalChanges();
                hasLeft = false;
                isConnected = true;
                isReplicating = isMaster;
                fullUpdateCooldown = 0;
            }

            if (GetClockSync().Synced && !isReplicating && fullUpdateCooldown <= 0)
            {
                if (!isMaster)
                {
                    fullUpdateReceived = false;
                    RequestFullUpdate();
                    fullUpdateCooldown = 1000;

                    Log.Write("req full update", Log.LogLevel.Info);
                }
                else
                {
                    isReplicating = true;
                }
            }
            else
            {
                // Also runs while replicating, so the counter keeps falling below zero and the
                // next loss of replication can request immediately.
                fullUpdateCooldown--;
            }

            // A packet is removed only after HandleMessage returns true, so a false result would
            // leave it at the head for the next pass; every path in the shown handlers returns
            // true.
            while (incoming.TryPeek(out var packet))
            {
                if (!HandleMessage(replicationTime, packet))
                {
                    break;
                }

                if (!incoming.TryDequeue(out packet))
                {
                    Log.Write("could not deq msg", Log.LogLevel.Info);
                }
                else
                {
                    packet.Return();
                }
            }

            // Nothing below runs until replication is active and the clock is synced.
            if (!HasReplicatedState())
            {
                return;
            }

            stateTimeline.ApplyPendingChanges(entities, sendTime);

            if (handshakeTimer > 2000)
            {
                handshakeTimer = 0;
                foreach (var peerId in handshakePeers)
                {
                    var peer = GameApp.GetActiveScreen().Find(peerId);
                    if (peer != null)
                    {
                        // The payload encodes the local peer's raw id together with the target's
                        // raw id and goes only to that peer on the full-update channel.
                        var payload = DeltaCodec.Encode(GameApp.GetActiveScreen().Find(GameApp.GetActiveHost().GetTimeoutSeconds()).RawId, peer.RawId);
                        GameApp.GetActiveScreen().SendChunkTagged((byte) fullUpdateChannel, payload, 0, payload.Length, true, peerId);
                    }
                }

                handshakePeers.Clear();
            }

            // sendTimer builds up frame milliseconds; at 60 frames per second (about 16.7 ms each)
            // the third frame passes 40 ms and triggers a send.
            if (sendTimer > SendIntervalMs && isReplicating)
            {
                SendUpdate(replicationTime);

                sendTimer = 0;

                if (isMaster)
                {
                    foreach (var peerId in syncedPeers)
                    {
                        var peer = GameApp.GetActiveScreen().Find(peerId);
                        // Synced peers for which Analytics.IsPlayerBlocked is true are added to
                        // the handshake set and sent the encoded id payload.
                        if (peer != null && Analytics.IsPlayerBlocked(peer.RawId))
                        {
                            handshakePeers.Add(peerId);

                            var payload = DeltaCodec.Encode(GameApp.GetActiveScreen().Find(GameApp.GetActiveHost().GetTimeoutSeconds()).RawId, peer.RawId);
                            GameApp.GetActiveScreen().SendChunkTagged((byte) fullUpdateChannel, payload, 0, payload.Length, true, peerId);
                        }
                    }
                }

                if (pendingRequests.Count > 0 && isMaster)
                {
                    // The same lock is taken in OnPeerLeft; peers that Find cannot resolve are
                    // dropped from the set without an answer.
                    lock (pendingRequests)
                    {
                        foreach (var peerId in pendingRequests)
                        {
                            var peer = GameApp.GetActiveScreen().Find(peerId);
                            if (peer == null)
                            {
                                continue;
                            }

                            // With cross play enabled, a peer that is neither connected nor has a
                            // valid id receives static lobby data instead of game state.
                            if (GameApp.CrossEnabled && !peer.IsConnected && !peer.IsValidId())
                            {
                                SendLobbyData(peerId);
                            }
                            else if (Analytics.IsPlayerBlocked(peer.RawId))
                            {
                                handshakeTimer = 0;
                                handshakePeers.Add(peerId);

                                var payload = DeltaCodec.Encode(GameApp.GetActiveScreen().Find(GameApp.GetActiveHost().GetTimeoutSeconds()).RawId, peer.RawId);
                                GameApp.GetActiveScreen().SendChunkTagged((byte) fullUpdateChannel, payload, 0, payload.Length, true, peerId);
                            }
                            else
                            {
                                // The clock time is sent before the state, and the peer is marked
                                // synced only afterwards, so its updates are applied from now on.
                                GetClockSync().SendTimeTo(peerId);
                                SendFullState(peerId);
                                syncedPeers.Add(peerId);
                            }
                        }

                        pendingRequests.Clear();
                    }
                }
            }

            // Runs on every pass that gets past the replication check, so the session follows the
            // replicated clock.
            session.SetTime(replicationTime);
        }

        /// <summary>
        /// Dispatches a queued packet by type. Updates are applied only while replicating, and a
        /// master applies them only from synced peers. Requests are queued by a master. Full
        /// updates are applied only by non-masters, and any other type goes to the clock sync.
        /// </summary>
        private bool HandleMessage(Microsoft.Xna.Framework.GameTime gameTime, PooledPacket packet)
        {
            // fully updated, just apply updates
            if (packet.MessageType == updateChannel)
            {
                if (isReplicating)
                {
                    if (!isMaster || syncedPeers.Contains(packet.Channel))
                    {
                        ApplyUpdate(packet);
                    }
                }

                return true;
            }

            if (packet.MessageType == requestChannel)
            {
                if (isMaster)
                {
                    // Removing the peer from the synced set stops its updates from being applied
                    // until the full state has been sent back.
                    pendingRequests.Add(packet.Channel);
                    // respond in next update tick
                    syncedPeers.Remove(packet.Channel);
                }

                return true;
            }

            if (packet.MessageType == fullUpdateChannel)
            {
                if (isMaster)
                {
                    // A master ignores full updates; the packet is dropped.
                    return true;
                }

                Log.Write("NetRepl: Full update received at=" + sendTime, Log.LogLevel.Info);
                return ApplyFullUpdate(packet);
            }

            GetClockSync().HandleMessage(packet);
            return true;
        }

        private void ApplyUpdate(PooledPacket packet)
        {
            // The payload is loaded into the shared receive stream, which the reused reader reads
            // from.
            receiveStream.CompressChunk(packet.Payload, packet.PayloadLength);

            try
            {
                stateTimeline.ReadFullState(reader);
            }
            catch (Exception)
            {
                // A malformed update is logged and dropped; replication continues with the next
                // packet.
                Log.Write("Invalid update message", Log.LogLevel.Error);
            }
        }

        /// <summary>
        /// NOTE: This is used to send updates, e.g. state of entities from master, and on joining clients to become non-master
        /// </summary>
        private void SendUpdate(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // The shared send stream is reset and the state is written stamped with sendTime. The
            // writer is flushed so buffered bytes reach the stream, and then the span the stream
            // reports goes to all peers on the update channel.
            sendStream.ResetPosition();
            stateTimeline.WriteFullState(writer, sendTime);
            writer.Flush();
            sendStream.FlushOutput(out var offset, out var length);

            GameApp.GetActiveScreen().SendChunk((byte) updateChannel, sendStream.Buffer, offset, length, true);
        }

        public void RequestFullUpdate()
        {
            Log.Write("NetRepl: Request full update at=" + GetClockSync().LocalTime, Log.LogLevel.Info);
            // The payload is empty; the request channel alone marks the message as a full-state
            // request.
            GameApp.GetActiveScreen().SendBuffer((byte) requestChannel, new byte[0], true);
        }

        /// <summary>
        /// NOTE: This is used to synchronize replication on non-master clients (e.g. on joining the game and becoming non-master) and during replays for all players
        /// </summary>
        private bool ApplyFullUpdate(PooledPacket packet)
        {
            // Order matters here. The timelines are refreshed and every entity is removed. The
            // entity manager is then run once with null times, and a replay frame is recorded at
            // the current replication time. Only after that are the timelines reset and the new
            // state read.
            SetEnabled(true);
            stateTimeline.RefreshTimelines();
            entities.RemoveAll();
            fullUpdateReceived = true;
            session.GetEntityManager().Present(null, null);

            var recorder = session.GetSystem<ReplayRecorder>();
            if (recorder != null)
            {
                recorder.RecordFrame(replicationTime);
            }

            stateTimeline.ResetTimelines();

            receiveStream.CompressChunk(packet.Payload, packet.PayloadLength);

            try
            {
                stateTimeline.ReadAllEntities(reader);

                // Replication starts only if the whole state was read; on failure it stays off,
                // and the cooldown in Present later requests again.
                isReplicating = true;
            }
            catch (Exception)
            {
                Log.Write("Invalid full update", Log.LogLevel.Error);
            }

            // Returns true even after a failed read, so the packet is always dequeued.
            return true;
        }

        private static bool AlwaysTrue()
        {
            return true;
        }

        private void SendFullState(int peerId)
        {
            sendStream.ResetPosition();
            // Writes every entity from the entity manager at sendTime into the reset send stream,
            // and sends it only to the requesting peer.
            stateTimeline.WriteAll(entities, writer, sendTime);
            sendStream.FlushOutput(out var offset, out var length);

            GameApp.GetActiveScreen().SendChunkTagged((byte) fullUpdateChannel, sendStream.Buffer, offset, length, true, peerId);
        }

        private void SendLobbyData(int peerId)
        {
            // Static lobby data is sent as is on the full-update channel, in place of entity
            // state.
            var data = AssetLibrary.LoadStaticLobbyData();
            GameApp.GetActiveScreen().SendChunkTagged((byte) fullUpdateChannel, data, 0, data.Length, true, peerId);
        }
    }
}
