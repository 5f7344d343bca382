/*
 * Records the session into a single static 32 MiB buffer as a deflate-compressed stream. The
 * stream opens with a header of format version and game version, followed by frames that each
 * start with the record time and then hold timeline state. Present writes a frame whenever the
 * time since the last frame exceeds an interval that grows as the buffer fills. It waits while a
 * NetworkReplicator exists without replicated state. SaveReplayAsync stops recording and hands the
 * stream to a background job that writes the buffer to storage; a later recorder waits for that
 * job before reusing the buffer.
 */
using App.Contracts;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using GameSession = Scripting.GameSession;

namespace Entities
{
    public class ReplayRecorder : ISession, IDisposable, IPresentationPass
    {
        private const int BufferSize = 32 * 1024 * 1024; // 32 MiB

        private const int FormatVersion = 2;
        /// <summary>
        /// Passes between player scans: 6 * 60 = 360.
        /// </summary>
        private const int PlayerScanInterval = 6 * 60;
        /// <summary>
        /// Static, so every recorder writes into the same buffer; this is why the constructor waits
        /// for the previous save job.
        /// </summary>
        private static readonly byte[] ReplayBuffer = new byte[BufferSize];
        private static bool isRecording;
        private static Task<string> saveJob;
        private const InputKey Compression = InputKey.Default;
        private TimelineManager timelines;
        private BufferedStream2 compressedStream;
        private ReplayStream replayStream;
        private BinaryWriter writer;
        private bool stopped;
        private DateTime startTime;
        private bool saving;
        private float baseIntervalMs;
        private bool profilerTriggered;
        private double elapsedSinceFrame;
        private double recordTime;
        private GameSession session;
        /// <summary>
        /// Keyed by leaderboard name; each entry holds the display name and every worker id seen
        /// under that name.
        /// </summary>
        private readonly Dictionary<string, Pair<string, List<int>>> players = new Dictionary<string, Pair<string, List<int>>>(DelegateEqualityComparer<string>.Default());

        private int scanCountdown;
        private int maxPlayers;
        private int framesSinceFullUpdate;

        /// <summary>
        /// The interval widens as the buffer fills. Below 16 MiB the base interval is used. Up to
        /// 24 MiB it is 250 ms, up to 27.2 MiB 333 ms, up to 30 MiB 500 ms, and after that 1000 ms.
        /// For example, a position of 20 MiB gives 250 ms.
        /// </summary>
        private float GetRecordInterval()
        {
            var position = replayStream.Position;
            if (position < 16 * 1048576)
            {
                return baseIntervalMs;
            }

            if (position < 24 * 1048576)
            {
                return 250;
            }

            if (position < 27.2 * 1048576)
            {
                return 333.333333f;
            }

            if (position < 30 * 1048576)
            {
                return 500;
            }

            return 1000;
        }

        /// <summary>
        /// Used when GetVolume returns 0 or less: 30 frames per second in debug mode, otherwise 5,
        /// which gives a 200 ms base interval.
        /// </summary>
        private float defaultFrameRate = GameContext.GetCurrent().GetDebugMode() ? 30 : 5;
        private Countdown countdown = new Countdown(5, Priority.Low);

        public ReplayRecorder(EntityCreator entityCreator)
        {
            // The previous round's save job still writes the shared buffer; it ends before this recorder takes it.
            saveJob?.Wait();
            isRecording = true;
            timelines = new TimelineManager(entityCreator, false);
            replayStream = new ReplayStream(ReplayBuffer);
            // The deflate stream is opened with leaveOpen true, so disposing it finishes
            // compressed output without closing replayStream.
            compressedStream = new BufferedStream2(new System.IO.Compression.DeflateStream(replayStream, System.IO.Compression.CompressionLevel.Optimal, true), 1048576, 1024);

            var frameRate = GameContext.GetCurrent().GetVolume();
            frameRate = frameRate > 0 ? frameRate : defaultFrameRate;
            baseIntervalMs = 1000f / frameRate;
            writer = new BinaryWriter(compressedStream, Encoding.Default, true);
            WriteHeader();
        }

        private void WriteHeader()
        {
            writer.Write(FormatVersion);
            writer.Write(GameVersion.CurrentVersion());
        }

        public void Attach(GameSession gameSession)
        {
            // Entity update and removal events register and unregister entities with the timelines
            // at the current recordTime.
            gameSession.GetEntityManager().SubscribeUpdated(OnEntityAdded);
            gameSession.GetEntityManager().SubscribeRemoved(OnEntityRemoved);
            startTime = DateTime.Now;
            session = gameSession;
            GameApp.Profiler.RunOnCondition(false, OnProfilerEvent);
        }


        public virtual IEnumerable Enumerate()
        {
            yield return this;
        }

        private void OnEntityAdded(Context entity)
        {
            timelines.RegisterEntity(entity, recordTime);
        }

        private void OnEntityRemoved(Context entity)
        {
            timelines.UnregisterEntity(entity, recordTime);
        }

        /// <summary>
        /// Writes every entity at the given time into a caller's writer, separately from the
        /// recording stream.
        /// </summary>
        public void WriteState(BinaryWriter output, double time)
        {
            timelines.WriteAll(session.GetEntityManager(), output, time);
        }

        public void SetMaxPeers(int count)
        {
            maxPlayers = count;
        }

        private void TrackPlayers()
        {
            // scanCountdown starts at 0, so the first pass scans; it is then reset to 360, and 360
            // passes return early before the next scan.
            if (scanCountdown-- > 0)
            {
                return;
            }

            var player1 = session.FindEntity<TrackMap>();

            if (player1 != null)
            {
                // maxPlayers only rises here, to the largest unit count seen; SetMaxPeers can set
                // it directly.
                if (player1.GetUnits().Count > maxPlayers)
                {
                    maxPlayers = player1.GetUnits().Count;
                }

                foreach (var worker in player1.GetUnits())
                {
                    string str1 = worker.displayNameProperty.IsSet(worker) ? worker.displayNameProperty.Get(worker) : "";
                    string str2 = worker.leaderboardNameProperty.IsSet(worker) ? worker.leaderboardNameProperty.Get(worker) : "";
                    // Units missing either name are skipped; a new worker id under a known
                    // leaderboard name is appended and logged.
                    if (!string.IsNullOrEmpty(str2) && !string.IsNullOrEmpty(str1))
                    {
                        Pair<string, List<int>> entry;
                        if (players.TryGetValue(str2, out entry))
                        {
                            if (!entry.Second.Contains(worker.GetWorkerId()))
                            {
                                entry.Second.Add(worker.GetWorkerId());
                                Log.Write("New player during session with id=" + str2 + " name=" + str1, Log.LogLevel.Info);
                            }

                        }
                        else
                        {
                            players[str2] = PairFactory.Create(str1, new List<int>() {worker.GetWorkerId()});
                        }
                    }
                }
            }

            scanCountdown = PlayerScanInterval;
        }

        public void Present(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.GameTime elapsedTime)
        {
            if (stopped)
            {
                return;
            }

            // Compressed-stream ticking, timeline release and player scans happen on every pass,
            // even while replication is not ready.
            compressedStream.Tick();

            timelines.ReleasePooledTimelines(1);

            TrackPlayers();

            var replicator = session.GetSystem<NetworkReplicator>();
            if (replicator != null && !replicator.HasReplicatedState())
            {
                return;
            }

            var elapsed = gameTime.ElapsedGameTime.TotalMilliseconds;

            elapsedSinceFrame += elapsed;

            // With a replicator, record time follows total game time; without one, it builds up
            // from elapsed time.
            if (replicator != null)
            {
                recordTime = gameTime.TotalGameTime.TotalMilliseconds;
            }
            else
            {
                recordTime += gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            if (elapsedSinceFrame > GetRecordInterval())
            {
                WriteFrame();
            }
        }

        /// <summary>
        /// Forces a frame at the given time regardless of the interval; NetworkReplicator calls it
        /// before a full update replaces all entities.
        /// </summary>
        public void RecordFrame(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (stopped)
            {
                return;
            }

            recordTime = gameTime.TotalGameTime.TotalMilliseconds;
            WriteFrame();
        }

        private void WriteFrame()
        {
            // When the stream asks to compact, the writer and deflate stream are disposed to
            // finish the current part. A new part then begins like a fresh recording, with header,
            // record time and every entity.
            if (replayStream.ShouldCompact())
            {
                writer.Dispose();
                compressedStream.Dispose();
                replayStream.EndPart();

                compressedStream = new BufferedStream2(new System.IO.Compression.DeflateStream(replayStream, System.IO.Compression.CompressionLevel.Optimal, true), 1048576, 1024);
                writer = new BinaryWriter(compressedStream, Encoding.Default, true);
                elapsedSinceFrame = 0;
                writer.Write(FormatVersion);
                writer.Write(GameVersion.CurrentVersion());
                writer.Write(recordTime);
                timelines.WriteAllReplay(session.GetEntityManager(), writer, recordTime);
                return;
            }

            writer.Write(recordTime);

            // With an interval of 3, frames 1 and 2 write the full timeline state, frame 3 writes
            // the padded replay of all entities and resets the counter. An interval of 0 or less
            // never does this.
            var fullUpdateInterval = GameContext.GetCurrent().GetPriority();
            if (fullUpdateInterval > 0)
            {
                framesSinceFullUpdate = framesSinceFullUpdate + 1;
                if (framesSinceFullUpdate == fullUpdateInterval)
                {
                    framesSinceFullUpdate = 0;
                    timelines.WriteReplayPadded(session.GetEntityManager(), writer, recordTime);
                }
                else
                {
                    timelines.WriteFullState(writer, recordTime);
                }
            }
            else
            {
                timelines.WriteFullState(writer, recordTime);
            }
            elapsedSinceFrame = 0;
        }

        public void CopyTo(BinaryWriter output, int count)
        {
            // A last frame is written and both writers are flushed, so the compressed data for it
            // is in the stream before count is copied out.
            WriteFrame();
            output.Flush();
            compressedStream.Flush();
            replayStream.Replay(output, count);
        }

        public void LoadState(BinaryReader input)
        {
            replayStream.ReadParts(input);
        }

        private void OnProfilerEvent()
        {
            profilerTriggered = true;
        }

        public Task<string> SaveReplayAsync(string reason, bool writeToDisk)
        {
            var job = new ReplaySaveJob();

            // Returns null once the stream has been handed off or the recorder disposed, so a
            // second call does nothing.
            if (replayStream == null)
            {
                return null;
            }

            var loader = new Loader();
            saving = true;

            job.sourceState = session.FindEntity<LevelBase>();
            job.context = new LoadOptions(job.sourceState);
            job.context.PlayersById = players;
            job.context.MaxPlayers = maxPlayers;
            job.context.Crashes = job.sourceState.GetTick();
            // The recording stops first, so its last frame is in the stream the job takes.
            Stop();
            job.replayStream = replayStream;
            // The stream is moved to the job and cleared here, which makes IsReplayStopped true.
            replayStream = null;

            // Writes results to disk only when not in replay mode, not quitting, asked to, with at
            // least one tracked player, in one of the three listed level types, and not in the
            // Option4 mode variant.
            job.saveToDisk = !GameContext.EnableReplays && reason != "Quit"
                         && writeToDisk && players.Count > 0
                         && ((job.sourceState is EndlessRougeScene) || (job.sourceState is HalloweenLevel) || (job.sourceState is TimeAttackLevel))
                         && job.sourceState.GetModeSetting().GetVariant() != Contracts.Mode.Option4;

            // Stored in the static saveJob, so the next recorder's constructor can wait for it.
            return saveJob = Task.Run<string>(job.Run);
        }

        public bool IsReplayStopped()
        {
            return replayStream == null;
        }

        public void Stop()
        {
            // Runs only once: a final frame is written before the writers are disposed.
            if (!stopped)
            {
                WriteFrame();
                stopped = true;
                writer.Dispose();
                compressedStream.Dispose();
            }
        }

        public void Dispose()
        {
            Stop();
            timelines.ResetTimelines();
            Log.Write("ReplayRecorder: Disposed stateTimeline", Log.LogLevel.Info);
            isRecording = false;
            replayStream = null;
        }

        /// <summary>
        /// REALLY ONLY FOR TESTING, ALWAYS TRUNCATES THIS WHICH WILL YIELD PARSING FAILURES
        /// </summary>
        internal void ResetTimeline()
        {
            timelines.ResetTimelines();
        }

        private sealed class ReplaySaveJob
        {
            public LoadOptions context;
            public LevelBase sourceState;
            public ReplayStream replayStream;
            public bool saveToDisk;

            /// <summary>
            /// Runs on a thread-pool task. It writes the buffer up to the stream position, capped
            /// at the buffer length, and returns the path. A failure is logged and returns an empty
            /// string; isRecording is cleared in both cases.
            /// </summary>
            internal string Run()
            {
                context.Screenshot = sourceState.GetScreenshot();
                replayStream.SaveState(context);
                long length = replayStream.Position;
                string path = SaveFileSystem.NewReplayPath();
                try
                {
                    GameApp.FileStorage.WriteBytes(path, ReplayBuffer, 0, (int) Math.Min(ReplayBuffer.Length, length));
                    if (saveToDisk)
                    {
                        GameApp.FileStorage.WriteResults(path, context, false);
                    }
                }
                catch (Exception e)
                {
                    Log.Write("Error: cound not write replay to disc", Log.LogLevel.Error);
                    Log.Write(e.ToString(), Log.LogLevel.Error);
                    return string.Empty;
                }
                finally
                {
                    isRecording = false;
                }

                return path;
            }
        }
    }
}
