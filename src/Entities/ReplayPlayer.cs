/*
 * Plays back a recorded session and drives the per-frame scene passes of a game session.
 * ReplayPlayer reads a header of load options and a list of compressed parts up front. It then
 * decompresses one part at a time and reads timestamped full-state frames into a TimelineManager,
 * pushing the resulting replay time into the attached GameSession. Present moves the replay
 * forward in real time scaled by PlaybackSpeed, while Advance and WaitForState jump ahead.
 * SceneRenderer keeps entity filters and spatial indexes over the session's entity manager and
 * passes one shared FrameContext through its update, deferred, overlay, sprite and stencil-layered
 * scene passes. On both classes, Attach must run before any per-frame method, because those
 * methods use the session or the filters that Attach creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Entities
{
    public class ReplayPlayer : Scripting.ISession, IDisposable, Presentation.IPresentationPass, Presentation.IRenderLayerPass
    {
        /// <summary>
        /// Set only by Attach; Render, LoadNextPart, Advance, Present and WaitForState all
        /// dereference it.
        /// </summary>
        private Scripting.GameSession session;

        public bool Playing;

        /// <summary>
        /// Decompressing reader over the current part; it is null until the first part loads and is
        /// replaced each time a new part starts.
        /// </summary>
        private BinaryReader reader;

        private GameTime currentTime;

        /// <summary>
        /// Multiplier applied to real frame time in Present: 1 is real time, 0 freezes playback,
        /// and WaitForState temporarily uses 50.
        /// </summary>
        private double playbackSpeed = 1;

        /// <summary>
        /// Overwritten with the first Int32 of every part as it loads.
        /// </summary>
        private int formatVersion = 2;

        internal bool finished;

        public string recordingLabel;

        /// <summary>
        /// Timestamp, in replay milliseconds, of the last frame read; Present keeps reading while
        /// the replay clock is past it.
        /// </summary>
        private double nextFrameTime;

        private double previousFrameTime;

        private Callbacks.TimelineManager timelines;

        /// <summary>
        /// Every compressed part of the recording, read from the stream by the constructor and kept
        /// in memory for the player's lifetime.
        /// </summary>
        private List<byte[]> parts = new List<byte[]>();

        private Scripting.EntityCreator entityCreator;

        private GameTime replayTime = new GameTime();

        /// <summary>
        /// Replay clock in milliseconds; it restarts at the first frame's time whenever a part
        /// loads.
        /// </summary>
        private double elapsed;

        /// <summary>
        /// Gate for LoadNextPart: only when this is true does the next call move to another part.
        /// </summary>
        private bool needsNextPart;

        /// <summary>
        /// Index into parts of the part being read; it is -1 before the first part, so the first
        /// load increments it to 0.
        /// </summary>
        private int partIndex;

        private Profiles.LoadOptions profile;

        public bool paused;

        public double PlaybackSpeed
        {
            get
            {
                return playbackSpeed;
            }
            set
            {
                playbackSpeed = value;
            }
        }

        public Profiles.LoadOptions Profile
        {
            get
            {
                return profile;
            }
            private set
            {
                profile = value;
            }
        }

        public GameTime CurrentTime
        {
            get
            {
                return currentTime;
            }
            private set
            {
                currentTime = value;
            }
        }

        /// <summary>
        /// The header is the profile's fields, an Int32 part count, and then each part as an Int32
        /// length followed by that many bytes. Disposing the BinaryReader also closes the passed
        /// stream, so everything is buffered here; a count of 0 leaves a player whose first
        /// LoadNextPart immediately marks it finished.
        /// </summary>
        public ReplayPlayer(Scripting.EntityCreator creator, Stream stream)
        {
            entityCreator = creator;
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            parts = new List<byte[]>();
            using (BinaryReader headerReader = new BinaryReader(stream, System.Text.Encoding.Default))
            {
                Profile = new Profiles.LoadOptions();
                Profile.ReadFields(headerReader);
                int count = headerReader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int length = headerReader.ReadInt32();
                    parts.Add(headerReader.ReadBytes(length));
                }
            }
            // Arms the first LoadNextPart to start at part 0 with a fresh timeline manager.
            ResetTimeline();
        }

        public void Attach(Scripting.GameSession gameSession)
        {
            session = gameSession;
            // From here on, every entity added to the session, including those created while
            // frames are read, is flagged as replayed.
            gameSession.GetEntityManager().SubscribeAdded(OnEntityAdded);
        }

        public virtual System.Collections.IEnumerable Enumerate()
        {
            yield return this;
            yield break;
        }

        private void OnEntityAdded(Scripting.Context entity)
        {
            entity.IsReplayed = true;
        }

        /// <summary>
        /// Any existing timelines are reset before being replaced. Setting partIndex to -1 with
        /// needsNextPart set makes playback restart from the first part on the next LoadNextPart.
        /// </summary>
        public void ResetTimeline()
        {
            if (timelines != null)
            {
                timelines.ResetTimelines();
            }
            finished = false;
            partIndex = -1;
            needsNextPart = true;
            timelines = new Callbacks.TimelineManager(entityCreator, false);
        }

        public void Play()
        {
            Playing = true;
        }

        /// <summary>
        /// Besides releasing the timelines and the current reader, this marks the player finished,
        /// so any later Present call returns early.
        /// </summary>
        public void Dispose()
        {
            timelines.ResetTimelines();
            if (reader != null)
            {
                reader.Dispose();
            }
            finished = true;
            Protocols.GameContext.GetCurrent().GetGameEvents().Remove(Statistics.SortOrder.ReplayClosed);
        }

        /// <summary>
        /// Rendering only pushes the current replay time into the session; the frame data itself is
        /// applied in Present and Advance.
        /// </summary>
        public void Render(RenderTarget2D target, Support.BlueprintRenderer renderer, GameTime gameTime, GameTime previousTime)
        {
            session.SetTime(replayTime);
        }

        /// <summary>
        /// Does nothing unless needsNextPart is set, and clears it at once so each request loads at
        /// most one part. Running past the last part sets finished. A zero-length part disables
        /// file storage and recurses to the following part. A non-empty part must hold a format
        /// Int32, a label string and at least two frames; the first frame's time becomes the clock
        /// and the second becomes nextFrameTime.
        /// </summary>
        public void LoadNextPart()
        {
            if (!needsNextPart)
            {
                return;
            }
            needsNextPart = false;
            partIndex++;
            if (partIndex >= parts.Count)
            {
                finished = true;
                return;
            }
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
            byte[] part = parts[partIndex];
            Protocols.Log.Write("starting next replay part: size=" + part.Length.ToString(), Protocols.Log.LogLevel.Info);
            if (part.Length == 0)
            {
                needsNextPart = true;
                Statistics.GameApp.FileStorage.SetEnabled(false);
                LoadNextPart();
                return;
            }
            System.IO.Compression.DeflateStream stream = new System.IO.Compression.DeflateStream(new MemoryStream(part), System.IO.Compression.CompressionMode.Decompress);
            reader = new BinaryReader(stream);
            formatVersion = reader.ReadInt32();
            recordingLabel = reader.ReadString();
            // A label that fails the version check switches the game context to headless.
            Protocols.GameContext.GetCurrent().IsHeadless = !Support.GameVersion.IsCompatibleVersion(recordingLabel);
            // World updates run on both sides of the timeline reset so entities from the previous
            // part are flushed before new state is read; that flush is the update the reset skips,
            // so the first frames read are applied by the next call (a fast-forward that ends in
            // this part has no other).
            session.GetEntityManager().Present(null, null);
            timelines.ResetTimelines();
            session.GetEntityManager().Present(null, null);
            // The pending changes are applied at the old clock value, before elapsed is moved to
            // the new part's first frame.
            timelines.ApplyPendingChanges(session.GetEntityManager(), elapsed);
            double firstTime = ReadFrame();
            double secondTime = ReadFrame();
            Protocols.Log.Write("t1=" + firstTime.ToString(), Protocols.Log.LogLevel.Info);
            Protocols.Log.Write("t2=" + secondTime.ToString(), Protocols.Log.LogLevel.Info);
            previousFrameTime = firstTime;
            nextFrameTime = secondTime;
            elapsed = firstTime;
        }

        /// <summary>
        /// Reads frames + 1 frames, so the default of 120 reads 121, crossing into later parts when
        /// a part runs out and stopping early once the last part ends. The clock jumps to the last
        /// frame's time, and the frame's elapsed time is the span covered. For example, if
        /// nextFrameTime goes from 1000 to 2936, the session updates with total 2936 ms and elapsed
        /// 1936 ms.
        /// </summary>
        public void Advance(int frames = 120, GameTime gameTime = null)
        {
            double startTime = nextFrameTime;
            // Only acts when a previous read hit the end of a part or playback has just been
            // reset.
            LoadNextPart();
            for (; frames >= 0; frames--)
            {
                try
                {
                    nextFrameTime = ReadFrame();
                }
                catch (EndOfStreamException)
                {
                    needsNextPart = true;
                    LoadNextPart();
                    if (finished)
                    {
                        break;
                    }
                }
            }
            elapsed = nextFrameTime;
            timelines.ClearPendingInserts();
            timelines.ApplyPendingChanges(session.GetEntityManager(), elapsed);
            CurrentTime = replayTime = new GameTime(TimeSpan.FromMilliseconds(elapsed), TimeSpan.FromMilliseconds(nextFrameTime - startTime));
            // Unlike Present, this runs a full session update so entities react to the
            // skipped-over state.
            session.Update(replayTime);
            timelines.ReleasePooledTimelines(100);
        }

        /// <summary>
        /// Adds real frame time times PlaybackSpeed to the clock, then reads frames until the clock
        /// is no later than the newest frame read. For example, a 16 ms frame at speed 50 adds 800
        /// ms, which may consume many frames. Hitting the end of a part only sets needsNextPart,
        /// and the switch happens at the start of the next call.
        /// </summary>
        public void Present(GameTime gameTime, GameTime previousTime)
        {
            if (playbackSpeed == 0 || !Playing || paused)
            {
                return;
            }
            if (finished)
            {
                return;
            }
            // Rounds the speed to the nearest whole number for the release count: 1 releases 1, 50
            // releases 50, and 0.4 releases 0.
            timelines.ReleasePooledTimelines((int)(playbackSpeed + 0.5));
            double delta = gameTime.ElapsedGameTime.TotalMilliseconds * playbackSpeed;
            elapsed += delta;
            try
            {
                LoadNextPart();
                while (elapsed > nextFrameTime)
                {
                    previousFrameTime = nextFrameTime;
                    double frameTime = ReadFrame();
                    nextFrameTime = frameTime;
                }
            }
            catch (EndOfStreamException)
            {
                needsNextPart = true;
            }
            timelines.ClearPendingInserts();
            timelines.ApplyPendingChanges(session.GetEntityManager(), elapsed);
            CurrentTime = replayTime = new GameTime(TimeSpan.FromMilliseconds(elapsed), TimeSpan.FromMilliseconds(delta));
            session.SetTime(replayTime);
        }

        /// <summary>
        /// A frame is a double timestamp followed by the full timeline state, which is read
        /// straight into the timeline manager.
        /// </summary>
        private double ReadFrame()
        {
            double time = reader.ReadDouble();
            timelines.ReadFullState(reader);
            return time;
        }

        public bool IsFinished()
        {
            return finished;
        }

        /// <summary>
        /// Plays at speed 50 in simulated 16 ms steps, with user input disabled, until a train
        /// whose class equals target appears. A null target plays on without checking any train.
        /// Option0 means the biome after the train tender's layer, or Option2 when there is no
        /// train yet. Playback also stops when the replay finishes or once the level's action count
        /// plus 15 exceeds Profile.Score. The result is true only when the train matched, and the
        /// speed is set back to 1 on both exits.
        /// </summary>
        public bool WaitForState(Contracts.Kind? target)
        {
            Effects.Train train = session.FindEntity<Effects.Train>();
            Effects.LevelBase level = session.FindEntity<Effects.LevelBase>();
            bool untilEnd = false;
            if (!target.HasValue)
            {
                untilEnd = true;
            }
            else if (target == Contracts.Kind.Option0)
            {
                if (train == null)
                {
                    target = Contracts.Kind.Option2;
                }
                else
                {
                    target = Contracts.BiomeExtensions.NextBiome(((Components.SceneObject)train.GetTender()).GetLayer());
                }
            }
            Protocols.GameContext.GetCurrent().GetUserSession().isDisabled = true;
            playbackSpeed = 50;
            // This also replaces replayTime; its elapsed 16 ms times speed 50 advances the clock
            // 800 ms per iteration.
            GameTime step = replayTime = new GameTime(TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(16));
            do
            {
                Present(step, step);
                if (!untilEnd)
                {
                    if (train == null)
                    {
                        train = session.FindEntity<Effects.Train>();
                    }
                    if (train != null && train.GetTrainClass() == target)
                    {
                        playbackSpeed = 1;
                        return true;
                    }
                }
            } while (!finished && level.GetActionCount() + 15 <= Profile.Score);
            playbackSpeed = 1;
            return false;
        }

        /// <summary>
        /// Reads only the load-options header of a recording file. It returns null for an empty
        /// path, a missing file, or any exception, which is logged. The storage calls are waited on
        /// synchronously through Result.
        /// </summary>
        public static Profiles.LoadOptions LoadProfile(string path)
        {
            if (string.IsNullOrEmpty(path) || !Statistics.GameApp.FileStorage.Exists(path).Result)
            {
                return null;
            }
            try
            {
                using (Stream stream = Statistics.GameApp.FileStorage.OpenStream(path).Result)
                {
                    using (BinaryReader profileReader = new BinaryReader(stream))
                    {
                        Profiles.LoadOptions loaded = new Profiles.LoadOptions();
                        loaded.ReadFields(profileReader);
                        return loaded;
                    }
                }
            }
            catch (Exception exception)
            {
                Protocols.Log.Write(exception.ToString(), Protocols.Log.LogLevel.Error);
                return null;
            }
        }
    }

    public class SceneRenderer : Scripting.ISession, IDisposable, Presentation.IPresentationPass, Presentation.IRenderLayerPass, Rendering.IRenderable
    {
        /// <summary>
        /// Spatial indexes are queried with visibleArea, so only entries inside the camera bounds
        /// captured in Render take part in the later passes.
        /// </summary>
        private Layout.SpatialIndex<Components.IComposite> composites;

        private Layout.SpatialIndex<IEntityBehavior> behaviors;

        private Interop2.FrameContext frameContext;

        private Scripting.EntityFilter<Layout.IRenderable> renderables;

        private Scripting.EntityFilter<TrackMap> trackMaps;

        private Scripting.EntityFilter<Scripting.IEventSink> eventSinks;

        private Scripting.EntityFilter<Rendering.IEventListener> eventListeners;

        private Scripting.EntityFilter<Rendering.IUpdateListener> updateListeners;

        private Scripting.EntityFilter<Rendering.IEventHandler> eventHandlers;

        private Scripting.EntityFilter<IEntityResizer> resizers;

        private Layout.SpatialIndex<Game.Terrain.IShopReceiver> shopReceivers;

        private Scripting.EntityFilter<Rendering.IRenderContext> renderContexts;

        private Matrix viewMatrix;

        private bool enabled = true;

        /// <summary>
        /// Counts the composites that got past the zoom-area filter in the last ProcessDeferred.
        /// </summary>
        private int processedCount;

        /// <summary>
        /// Consecutive failed draws; it resets to 0 on any successful draw.
        /// </summary>
        private int errorCount;

        /// <summary>
        /// Capacity hint for the next RenderScene list, which is the previous visible count plus
        /// 10.
        /// </summary>
        private int lastShopReceiverCount = 10;

        private Scripting.EntityFilter<IEntityRotator> rotators;

        private Scripting.EntityFilter<IEntityPlacer> placers;

        private Scripting.EntityFilter<Layout.ValueStore> valueStores;

        private App.Contracts.AreaQuery visibleArea;

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// Uses the first track map's part height for index 0; with no track map it falls back to
        /// 20.
        /// </summary>
        public float GetCameraZoom()
        {
            if (trackMaps.Items.Count != 0)
            {
                return trackMaps.Items.First().GetPartHeight(0);
            }
            return 20;
        }

        /// <summary>
        /// Every filter and index is created over the same entity manager. The view matrix is
        /// captured once here and is not refreshed later.
        /// </summary>
        public void Attach(Scripting.GameSession session)
        {
            composites = new Layout.SpatialIndex<Components.IComposite>(session.GetEntityManager());
            behaviors = new Layout.SpatialIndex<IEntityBehavior>(session.GetEntityManager());
            frameContext = new Interop2.FrameContext();
            frameContext.Input2 = Protocols.GameContext.GetCurrent().GetViewManager();
            renderables = new Scripting.EntityFilter<Layout.IRenderable>(session.GetEntityManager(), false, false);
            trackMaps = new Scripting.EntityFilter<TrackMap>(session.GetEntityManager(), false, false);
            eventSinks = new Scripting.EntityFilter<Scripting.IEventSink>(session.GetEntityManager(), false, false);
            eventListeners = new Scripting.EntityFilter<Rendering.IEventListener>(session.GetEntityManager(), false, false);
            updateListeners = new Scripting.EntityFilter<Rendering.IUpdateListener>(session.GetEntityManager(), false, false);
            eventHandlers = new Scripting.EntityFilter<Rendering.IEventHandler>(session.GetEntityManager(), false, false);
            renderContexts = new Scripting.EntityFilter<Rendering.IRenderContext>(session.GetEntityManager(), false, false);
            shopReceivers = new Layout.SpatialIndex<Game.Terrain.IShopReceiver>(session.GetEntityManager());
            rotators = new Scripting.EntityFilter<IEntityRotator>(session.GetEntityManager(), false, false);
            placers = new Scripting.EntityFilter<IEntityPlacer>(session.GetEntityManager(), false, false);
            resizers = new Scripting.EntityFilter<IEntityResizer>(session.GetEntityManager(), false, false);
            valueStores = new Scripting.EntityFilter<Layout.ValueStore>(session.GetEntityManager(), false, false);
            viewMatrix = Protocols.GameContext.GetCurrent().GetViewManager().Camera.GetViewMatrix();
        }

        private App.Contracts.AreaQuery ToScreenArea(BoundingBox box)
        {
            Vector3 size = box.Max - box.Min;
            Vector3 lower = Vector3.Transform(box.Min + new Vector3(size.X, 0, 0), viewMatrix);
            Vector3 upper = Vector3.Transform(box.Max - new Vector3(size.X, 0, 0), viewMatrix);
            return new App.Contracts.AreaQuery(new Vector2(upper.X, lower.Y), new Vector2(lower.X, upper.Y));
        }

        /// <summary>
        /// Fills the shared FrameContext for this frame and returns early, doing nothing more, when
        /// there is no track map. Screen falls back to the default environment when no value store
        /// exists. Dirty shop receivers are flushed before the render contexts prepare.
        /// </summary>
        public void Present(GameTime gameTime, GameTime previousTime)
        {
            frameContext.PreviousTime = previousTime;
            frameContext.Time = gameTime;
            if (trackMaps.Items.Count > 0)
            {
                frameContext.Input = trackMaps.Items.First();
            }
            else
            {
                return;
            }
            if (valueStores.Items.Count > 0)
            {
                frameContext.Screen = valueStores.Items.First();
            }
            else
            {
                frameContext.Screen = EntityUpdater.DefaultEnvironment;
            }
            shopReceivers.FlushDirtyEntities();
            foreach (Rendering.IRenderContext context in renderContexts.Items)
            {
                context.Prepare(frameContext);
            }
        }

        public bool NoCameras
        {
            get
            {
                return trackMaps.Items.Count == 0;
            }
        }

        /// <summary>
        /// Resizers only get PreUpdate while enabled. The composite filter below skips a scene
        /// object that is non-solid and outside the zoom area, or non-movable and inside it; a
        /// solid, movable object always passes. For example, a solid, fixed object inside the zoom
        /// area is skipped, while a non-solid, movable one inside it is added.
        /// </summary>
        public virtual void UpdateObjects(GameTime gameTime, GameTime previousTime)
        {
            foreach (IEntityResizer resizer in resizers.Items)
            {
                if (Enabled)
                {
                    resizer.PreUpdate(frameContext);
                }
            }
            composites.QueryMatching(delegate (Components.IComposite composite)
            {
                Components.SceneObject sceneObject;
                if (Support.ObjectLookup.TryCast<Components.SceneObject, Components.IComposite>(composite, out sceneObject))
                {
                    bool isSolid = sceneObject.IsSolid;
                    bool isMovable = sceneObject.IsMovable;
                    if (!isSolid || !isMovable)
                    {
                        bool inZoomArea = frameContext.Input2.IsInZoomArea(sceneObject.WorldPosition);
                        if (!isSolid && !inZoomArea || !isMovable & inZoomArea)
                        {
                            return true;
                        }
                    }
                }
                if (Enabled)
                {
                    composite.Add(frameContext);
                }
                return true;
            }, ref visibleArea);
        }

        /// <summary>
        /// Like Present, this needs a track map to do anything. Dirty entries are flushed first so
        /// the spatial queries in the passes see current positions, and visibleArea is refreshed
        /// from the renderer's camera for those queries.
        /// </summary>
        public virtual void Render(RenderTarget2D target, Support.BlueprintRenderer renderer, GameTime gameTime, GameTime previousTime)
        {
            frameContext.PreviousTime = previousTime;
            frameContext.Time = gameTime;
            if (trackMaps.Items.Count > 0)
            {
                frameContext.Input = trackMaps.Items.First();
            }
            else
            {
                return;
            }
            composites.FlushDirtyEntities();
            behaviors.FlushDirtyEntities();
            Protocols.GameContext.GetCurrent().GetViewManager().GameTime = previousTime;
            visibleArea = renderer.Camera.GetWorldBounds();
            try
            {
                Protocols.GameContext.GetCurrent().GetViewManager().Draw(target, frameContext.Input, this, gameTime, true);
                errorCount = 0;
            }
            catch (Exception exception)
            {
                // Failures are logged and tolerated. After more than 100 in a row, the inner
                // exception is rethrown with its original stack trace.
                if (errorCount > 100)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                }
                Protocols.Log.Write(exception.ToString(), Protocols.Log.LogLevel.Error);
                errorCount++;
            }
        }

        public void OnBeginFrame(Support.BlueprintRenderer renderer)
        {
        }

        /// <summary>
        /// Returns the movable scene objects inside the visible area captured by the last Render.
        /// </summary>
        public IEnumerable<Components.SceneObject> GetVisibleObjects()
        {
            List<Components.SceneObject> visible = new List<Components.SceneObject>();
            composites.QueryMatching(delegate (Components.IComposite composite)
            {
                if ((composite is Components.SceneObject) && (composite as Components.SceneObject).IsMovable)
                {
                    visible.Add(composite as Components.SceneObject);
                }
                return true;
            }, ref visibleArea);
            return visible;
        }

        /// <summary>
        /// Resizers always Process, but PreUpdate runs only while enabled. Composites are filtered
        /// as in UpdateObjects. A non-static composite is added and removed at once, while static
        /// ones keep their added state until every composite has been visited and are removed
        /// afterwards.
        /// </summary>
        public void ProcessDeferred(Support.BlueprintRenderer renderer, GameTime gameTime)
        {
            processedCount = 0;
            foreach (IEntityResizer resizer in resizers.Items)
            {
                if (Enabled)
                {
                    resizer.PreUpdate(frameContext);
                }
                resizer.Process(frameContext);
            }
            List<Components.IComposite> deferred = new List<Components.IComposite>();
            composites.QueryMatching(delegate (Components.IComposite composite)
            {
                Components.SceneObject sceneObject;
                if (Support.ObjectLookup.TryCast<Components.SceneObject, Components.IComposite>(composite, out sceneObject))
                {
                    bool isSolid = sceneObject.IsSolid;
                    bool isMovable = sceneObject.IsMovable;
                    if (!isSolid || !isMovable)
                    {
                        bool inZoomArea = frameContext.Input2.IsInZoomArea(sceneObject.WorldPosition);
                        if (!isSolid && !inZoomArea || !isMovable & inZoomArea)
                        {
                            return true;
                        }
                    }
                }
                if (Enabled)
                {
                    composite.Add(frameContext);
                }
                if (composite.IsStatic())
                {
                    deferred.Add(composite);
                }
                else
                {
                    composite.Remove(frameContext);
                }
                processedCount++;
                return true;
            }, ref visibleArea);
            foreach (Components.IComposite composite in deferred)
            {
                composite.Remove(frameContext);
            }
        }

        public void ApplyFinalizers(Support.BlueprintRenderer renderer, GameTime gameTime)
        {
            foreach (IEntityPlacer placer in placers.Items)
            {
                placer.Complete(frameContext);
            }
        }

        /// <summary>
        /// PreDraw runs only while enabled, but Draw runs for every behavior in the visible area.
        /// </summary>
        public void DrawOverlays(Support.BlueprintRenderer renderer, GameTime gameTime)
        {
            behaviors.QueryMatching(delegate (IEntityBehavior behavior)
            {
                if (Enabled)
                {
                    behavior.PreDraw(frameContext);
                }
                behavior.Draw(frameContext);
                return true;
            }, ref visibleArea);
        }

        public void UpdateHud(Effects.Blueprint blueprint, float alpha)
        {
            foreach (Layout.IRenderable renderable in renderables.Items)
            {
                renderable.Draw(blueprint, alpha);
            }
        }

        public void RenderPostPass(Contracts.OverlayRenderer overlay, GameTime gameTime)
        {
            overlay.BeginOverlay(true, false);
            foreach (Scripting.IEventSink sink in eventSinks.Items)
            {
                sink.Handle(frameContext);
            }
            overlay.EndOverlay();
        }

        /// <summary>
        /// Runs three separate batches: update listeners in one overlay mode, event handlers in
        /// another, and event listeners inside an alpha-blended sprite batch.
        /// </summary>
        public void RenderSprites(Contracts.OverlayRenderer overlay, GameTime gameTime)
        {
            overlay.BeginOverlay(true, true);
            foreach (Rendering.IUpdateListener listener in updateListeners.Items)
            {
                listener.Update(frameContext);
            }
            overlay.EndOverlay();
            overlay.BeginOverlay(false, true);
            foreach (Rendering.IEventHandler handler in eventHandlers.Items)
            {
                handler.HandleEvent(frameContext);
            }
            overlay.EndOverlay();
            overlay.GetSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            foreach (Rendering.IEventListener listener in eventListeners.Items)
            {
                listener.Draw(frameContext);
            }
            overlay.GetSpriteBatch().End();
        }

        /// <summary>
        /// Visible shop receivers are sorted so the highest render layer comes first and are then
        /// handled one layer at a time. Each receiver queues its close animation; when the layer
        /// changes, the queued group is drawn without colour using the stencil-radius state, then
        /// its open animations are drawn opaque. The last group is flushed after the loop. For
        /// example, layers 3, 3, 1 give two groups, the layer-3 pair and then the single layer-1
        /// receiver.
        /// </summary>
        public void RenderScene(Support.BlueprintRenderer renderer)
        {
            List<Game.Terrain.IShopReceiver> receivers = new List<Game.Terrain.IShopReceiver>(lastShopReceiverCount + 10);
            shopReceivers.QueryMatching(delegate (Game.Terrain.IShopReceiver receiver)
            {
                receivers.Add(receiver);
                return true;
            }, ref visibleArea);
            receivers.Sort(delegate (Game.Terrain.IShopReceiver first, Game.Terrain.IShopReceiver second)
            {
                return second.GetRenderLayer().CompareTo(first.GetRenderLayer());
            });
            lastShopReceiverCount = receivers.Count;
            // -1 means no layer has started yet, so the first receiver opens a group without
            // flushing anything.
            int currentLayer = -1;
            List<Game.Terrain.IShopReceiver> layerGroup = new List<Game.Terrain.IShopReceiver>();
            renderer.ClearDirtyObjects();
            foreach (Game.Terrain.IShopReceiver receiver in receivers)
            {
                if (receiver.GetRenderLayer() != currentLayer)
                {
                    if (currentLayer != -1)
                    {
                        renderer.Device.BlendState = renderer.ColorlessBlendState;
                        renderer.Device.DepthStencilState = renderer.StencilRadiusState;
                        renderer.DrawObjects(frameContext.Time);
                        renderer.ClearDirtyObjects();
                        foreach (Game.Terrain.IShopReceiver grouped in layerGroup)
                        {
                            grouped.PlayOpenAnimation(frameContext);
                        }
                        renderer.Device.BlendState = BlendState.Opaque;
                        renderer.Device.DepthStencilState = renderer.RadiusNoDepthState;
                        renderer.DrawObjects(frameContext.Time);
                        renderer.ClearDirtyObjects();
                        layerGroup.Clear();
                    }
                    currentLayer = receiver.GetRenderLayer();
                }
                receiver.PlayCloseAnimation(frameContext);
                layerGroup.Add(receiver);
            }
            if (currentLayer != -1 && layerGroup.Count > 0)
            {
                renderer.Device.BlendState = renderer.ColorlessBlendState;
                renderer.Device.DepthStencilState = renderer.StencilRadiusState;
                renderer.DrawObjects(frameContext.Time);
                renderer.ClearDirtyObjects();
                foreach (Game.Terrain.IShopReceiver grouped in layerGroup)
                {
                    grouped.PlayOpenAnimation(frameContext);
                }
                renderer.Device.BlendState = BlendState.Opaque;
                renderer.Device.DepthStencilState = renderer.RadiusNoDepthState;
                renderer.DrawObjects(frameContext.Time);
                renderer.ClearDirtyObjects();
            }
            renderer.ClearDirtyObjects();
            // Rotators are then drawn in stages: base and mask go into colourless stencil passes,
            // the stencil geometry is drawn twice with different depth-stencil states, and
            // overlays are drawn last under non-premultiplied blending.
            foreach (IEntityRotator rotator in rotators.Items)
            {
                rotator.DrawBase(frameContext);
            }
            renderer.Device.BlendState = renderer.ColorlessBlendState;
            renderer.Device.DepthStencilState = renderer.StencilRadiusState;
            renderer.DrawObjects(frameContext.Time);
            renderer.ClearDirtyObjects();
            foreach (IEntityRotator rotator in rotators.Items)
            {
                rotator.DrawMask(frameContext);
            }
            renderer.Device.BlendState = renderer.ColorlessBlendState;
            renderer.Device.DepthStencilState = renderer.StencilBlueprintState;
            renderer.DrawObjects(frameContext.Time);
            renderer.ClearDirtyObjects();
            foreach (IEntityRotator rotator in rotators.Items)
            {
                rotator.DrawStencil(frameContext);
            }
            renderer.Device.BlendState = BlendState.Opaque;
            renderer.Device.DepthStencilState = renderer.DepthOnlyStateAlt;
            renderer.DrawObjects(frameContext.Time);
            renderer.Device.DepthStencilState = renderer.ReferenceNoDepthState;
            renderer.DrawObjects(frameContext.Time);
            renderer.Device.BlendState = BlendState.NonPremultiplied;
            renderer.Device.DepthStencilState = renderer.DepthOnlyState;
            foreach (IEntityRotator rotator in rotators.Items)
            {
                rotator.DrawOverlay(frameContext);
            }
        }

        public System.Collections.IEnumerable Enumerate()
        {
            return Enumerable.Empty<object>();
        }

        public void Dispose()
        {
            composites.Dispose();
            behaviors.Dispose();
            renderables.Dispose();
            trackMaps.Dispose();
            eventSinks.Dispose();
            eventListeners.Dispose();
            updateListeners.Dispose();
            renderContexts.Dispose();
            shopReceivers.Dispose();
            rotators.Dispose();
            placers.Dispose();
        }
    }
}
