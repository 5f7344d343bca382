/*
 * Runs a particle emitter whose behaviour is chosen by SetMode, which fills a set of delegate
 * slots (launch vector, size, lifetime, per-frame update, acceptance, spawn interval) along with
 * capacity, tint and emitter time. Each Update call prunes the static SharedParticles list,
 * advances a countdown that gates spawning, and spawns particles inside the emitter's local unit
 * square transformed by WorldMatrix. It then runs the update and fade delegates on each live
 * particle, advances it, and recycles dead ones through a stack pool. Restart starts emission;
 * Stop, ResetCounter and the maxSpawns budget end it, and Draw renders the live particles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Discord;
using Entities;
using Game.Terrain;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Contracts
{
    /// <summary>
    /// Holds the emitter transform, the spawn settings and the live and pooled particle
    /// collections. Subclasses can override Velocity and SpawnParticle, and Update checks whether
    /// the runtime type is the ParticleEmitter from the Profiles namespace before it applies its
    /// frame-time capacity reduction.
    /// </summary>
    public class ParticleEmitter
    {
        /// <summary>
        /// Local translation of the emitter. It goes into the local matrix, and SpreadFromCenter
        /// and ChipSpread also measure spawn points from it.
        /// </summary>
        protected Vector3 position;

        /// <summary>
        /// Added to every launch vector in SpawnParticle after positionFunc runs. It is not part of
        /// the local matrix, which is why its setter does not mark the matrix dirty.
        /// </summary>
        protected Vector3 offset;

        /// <summary>
        /// Not a motion value for the emitter itself: UpdateLocalMatrix uses its X, Y and Z as yaw,
        /// pitch and roll angles in radians, and JetDirection reads its Z as a heading.
        /// </summary>
        protected Vector3 velocity;

        /// <summary>
        /// Optional scene node whose TransformMatrix is applied after the local matrix; when it is
        /// null the local matrix alone is the world matrix.
        /// </summary>
        private SceneObject parentNode;

        /// <summary>
        /// Colour handed to each particle at spawn. Update delegates may overwrite a particle's own
        /// tint later, and changing this field only affects particles spawned afterwards.
        /// </summary>
        public Vector4 tint;

        /// <summary>
        /// When set, SpawnParticle places particles on one of the four edges of the local unit
        /// square instead of anywhere inside it. Only the Dust and Chips modes set it, and SetMode
        /// never clears it.
        /// </summary>
        public bool useRandomEdge;

        /// <summary>
        /// When set, every particle starts at the local origin, so only the world transform decides
        /// the spawn point. Only Puff sets it, and SetMode never clears it.
        /// </summary>
        public bool isStationary;

        /// <summary>
        /// Scale, rotation and translation of the emitter without the parent, rebuilt by
        /// UpdateLocalMatrix while matrixDirty is set.
        /// </summary>
        private Matrix localMatrix;

        /// <summary>
        /// Model drawn once per particle by Draw; when it is null the renderer's default instance
        /// is queued instead. Notes and Snow are the modes that set it.
        /// </summary>
        public ModelAsset sourceNote;

        /// <summary>
        /// The constant 0.2 is used well beyond size: default particle size, several random spreads
        /// and lifetime ranges, the smallest capacity fraction in Update, and the emitter time of
        /// Mist.
        /// </summary>
        public const float BaseSize = 0.2f;

        /// <summary>
        /// Number of countdown expiries Update allows; 0 means no limit. Jet, the burst modes, Dust
        /// and Chips set 1, so all their spawning happens inside a single Update call.
        /// </summary>
        public int maxSpawns;

        /// <summary>
        /// Counts the Update calls in which the countdown had expired, one per call rather than one
        /// per particle spawned in it.
        /// </summary>
        public int spawnCount;

        /// <summary>
        /// Optional. When it is not null, Update calls it after each spawn and uses the result as
        /// the next countdown duration, so the spawn interval can change from particle to particle.
        /// </summary>
        public Func<Loader, float> spawnRateFunc;

        /// <summary>
        /// Timer that gates spawning; its Duration is the emitter time read and written by
        /// GetEmitterTime and SetEmitterTime.
        /// </summary>
        private Countdown countdown;

        /// <summary>
        /// Live particles in spawn order; Update removes the dead ones at the end of every call.
        /// </summary>
        protected List<Particle> particles;

        /// <summary>
        /// Dead or rejected particles kept for reuse so SpawnParticle can avoid allocating a new
        /// one.
        /// </summary>
        protected Stack<Particle> pool;

        /// <summary>
        /// Random source passed to every delegate. Several lifetime methods read this field
        /// directly, which is the same object SpawnParticle passes to them.
        /// </summary>
        protected Loader random;

        /// <summary>
        /// Given the world spawn point and the random source, returns the vector that SpawnParticle
        /// adds offset to and passes to Particle.Initialize as its last argument.
        /// </summary>
        public Func<Vector3, Loader, Vector3> positionFunc;

        /// <summary>
        /// Returns the size vector given to each new particle.
        /// </summary>
        public Func<Loader, Vector3> sizeFunc;

        /// <summary>
        /// Runs on each live particle in every Update before fadeAction and before the particle
        /// advances; most modes set acceleration, tint or size here.
        /// </summary>
        public Action<UpdateContext, Loader, Particle> updateAction;

        /// <summary>
        /// Second per-particle step in Update. SetMode never assigns it, so it stays the no-op set
        /// by the constructor unless changed from outside.
        /// </summary>
        public Action<UpdateContext, Loader, Particle> fadeAction;

        /// <summary>
        /// Checked right after a particle is initialised; returning false sends the particle back
        /// to the pool instead of into the live list. TileDebris is the only mode that replaces the
        /// default.
        /// </summary>
        public Func<UpdateContext, Loader, Particle, bool> acceptFunc;

        /// <summary>
        /// Returns the lifetime passed to Particle.Initialize for each spawn.
        /// </summary>
        public Func<Loader, float> lifeFunc;

        /// <summary>
        /// Local scale, applied first in the local matrix. Shrinking it also shrinks the unit
        /// square that spawn points come from; Trail sets 0.01, so its spawn area is 0.01 units
        /// across.
        /// </summary>
        protected Vector3 scale = Vector3.One;

        /// <summary>
        /// Set by the Position, Velocity and Scale setters and by SetPositionAndVelocity, and true
        /// from the start so the first WorldMatrix read builds the matrix.
        /// </summary>
        private bool matrixDirty = true;

        /// <summary>
        /// Kind of the tile under the most recent spawn point. GetGravity reads it for every
        /// particle, so a single spawn over a different tile changes gravity for all live particles
        /// of this emitter.
        /// </summary>
        public Kind surfaceType = Kind.Option1;

        /// <summary>
        /// Cap on live particles for the spawn loop in Update, before the frame-time reduction is
        /// applied.
        /// </summary>
        public int capacity = 100;

        /// <summary>
        /// Static list shared by all emitters; each Update call removes the entries whose Removed
        /// flag is set.
        /// </summary>
        public static List<EnergyShield> SharedParticles = new List<EnergyShield>();

        /// <summary>
        /// Uses the given Loader or, when none is given, one taken from the current screen
        /// manager's services. The default delegates come from static cache fields: the first
        /// emitter creates each delegate and stores it, and later emitters reuse the stored one.
        /// emitterTime becomes the first countdown duration.
        /// </summary>
        public ParticleEmitter(Loader loader = null, float emitterTime = 0.2f)
        {
            if (loader == null)
            {
                random = GameContext.GetCurrent().GetScreenManager().GetService(typeof(ParticleEmitter));
            }
            else
            {
                random = loader;
            }

            particles = new List<Particle>();
            pool = new Stack<Particle>();
            countdown = new Countdown(emitterTime, Priority.Low, null, false);
            // Each ?? pair reads the static cache and creates the delegate only while the cache is
            // still null.
            positionFunc = EmitterCallbacks.PositionSpreadCache ?? (EmitterCallbacks.PositionSpreadCache = EmitterCallbacks.Instance.FixedSpread);
            updateAction = EmitterCallbacks.NoopUpdateCache ?? (EmitterCallbacks.NoopUpdateCache = EmitterCallbacks.Instance.NoopUpdate);
            fadeAction = EmitterCallbacks.NoopFadeCache ?? (EmitterCallbacks.NoopFadeCache = EmitterCallbacks.Instance.NoopFade);
            acceptFunc = EmitterCallbacks.DropFadeCache ?? (EmitterCallbacks.DropFadeCache = EmitterCallbacks.Instance.DropFade);
            lifeFunc = EmitterCallbacks.DefaultLifeCache ?? (EmitterCallbacks.DefaultLifeCache = EmitterCallbacks.Instance.DefaultLife);
            tint = Color.White.ToVector4();
            sizeFunc = EmitterCallbacks.DefaultSizeCache ?? (EmitterCallbacks.DefaultSizeCache = EmitterCallbacks.Instance.DefaultSize);
        }

        /// <summary>
        /// True between Restart and Stop; Update only spawns while it is set.
        /// </summary>
        public bool IsActive { get; private set; }

        public Vector3 Position
        {
            get => position;
            // Moving the emitter marks the local matrix dirty, so the next WorldMatrix read
            // includes the new translation.
            set
            {
                position = value;
                MarkDirty();
            }
        }

        public Vector3 Offset
        {
            get => offset;
            set => offset = value;
        }

        /// <summary>
        /// Virtual, so a subclass can change what UpdateLocalMatrix and JetDirection read as the
        /// emitter's orientation.
        /// </summary>
        public virtual Vector3 Velocity
        {
            get => velocity;
            set
            {
                velocity = value;
                MarkDirty();
            }
        }

        /// <summary>
        /// Writes both fields directly and marks the matrix dirty once, without going through the
        /// virtual Velocity setter.
        /// </summary>
        public void SetPositionAndVelocity(Vector3 newPosition, Vector3 newVelocity)
        {
            position = newPosition;
            velocity = newVelocity;
            MarkDirty();
        }

        /// <summary>
        /// Starts true, is cleared by Restart, and is set again by Update once spawning is off or
        /// its budget is spent and the last particle has died, so it reads as the emitter having
        /// nothing left to show.
        /// </summary>
        public bool IsEnabled { get; private set; } = true;

        [Browsable(false)]
        public SceneObject ParentNode
        {
            get => parentNode;
            set => parentNode = value;
        }

        public Vector3 Scale
        {
            get => scale;
            set
            {
                scale = value;
                MarkDirty();
            }
        }

        /// <summary>
        /// Protected so subclasses that change transform inputs can force the local matrix to be
        /// rebuilt.
        /// </summary>
        protected void MarkDirty()
        {
            matrixDirty = true;
        }

        /// <summary>
        /// Rebuilds the local matrix while matrixDirty is set.
        /// </summary>
        private void UpdateLocalMatrix()
        {
            if (matrixDirty)
            {
                // XNA multiplies row vectors, so the order is scale, then rotation, then
                // translation: Scale and the rotation act about the emitter's own origin before it
                // is moved to Position.
                localMatrix = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(Velocity.X, Velocity.Y, Velocity.Z) *
                              Matrix.CreateTranslation(Position);
            }
        }

        public Matrix WorldMatrix
        {
            get
            {
                UpdateLocalMatrix();
                if (ParentNode == null)
                {
                    return localMatrix;
                }

                // The parent transform comes after the local one, so the emitter moves, turns and
                // scales with its parent.
                return localMatrix * ParentNode.TransformMatrix;
            }
        }

        /// <summary>
        /// Last mode passed to SetMode. It starts at None, which has no setup case, so a new
        /// emitter keeps the constructor's defaults.
        /// </summary>
        public EmitterMode Mode { get; private set; } = EmitterMode.None;

        /// <summary>
        /// For modes with a spawnRateFunc, the next spawn overwrites this duration again.
        /// </summary>
        public void SetEmitterTime(float time)
        {
            countdown.Duration = time;
        }

        public float GetEmitterTime()
        {
            return countdown.Duration;
        }

        public List<Particle> Particles => particles;

        public int ParticleCount => particles.Count;

        /// <summary>
        /// Replaces the random source for all later delegate calls, including the lifetime methods
        /// that read the field directly.
        /// </summary>
        public void SetRandom(Loader loader)
        {
            random = loader;
        }

        /// <summary>
        /// Scales the camera's up vector by a surface-dependent strength: -9 by default, -3 over
        /// Option5 tiles and +1 over Option6 tiles, where the positive sign pushes particles along
        /// the up vector. With an up vector of (0,0,1) the default result is (0,0,-9). It is
        /// recomputed on every call, so the current camera applies every frame.
        /// </summary>
        protected Vector3 GetGravity()
        {
            float strength = -9f;
            if (surfaceType == Kind.Option5)
            {
                strength = -3f;
            }
            else if (surfaceType == Kind.Option6)
            {
                strength = 1f;
            }

            return strength * GameContext.GetCurrent().GetViewManager().Camera.ComputeUpVector();
        }

        /// <summary>
        /// Only the fields named in a case are written; everything else keeps its value from
        /// construction or an earlier mode. Switching from Debris to Steam keeps capacity 10, the
        /// fixed size delegate and the flattened Scale, and maxSpawns, useRandomEdge and
        /// isStationary are never reset. Passing the current mode does nothing, and modes without a
        /// case, such as Burst or Continuous, only change Mode.
        /// </summary>
        public void SetMode(EmitterMode mode)
        {
            if (Mode == mode)
            {
                return;
            }

            Mode = mode;
            // One OrbitMotion per call. Swirl, Bubbles, Embers and Flame bind its methods, so all
            // particles of this emitter share its phase and colour fields.
            var orbit = new OrbitMotion();
            switch (mode)
            {
                // Spawns every 0.1 with at most 10 live particles that fall under camera gravity,
                // bounce off Z 0 and are launched partly against gravity by ScatterAgainstGravity.
                case EmitterMode.Debris:
                    sizeFunc = EmitterCallbacks.FixedSizeCache ?? (EmitterCallbacks.FixedSizeCache = EmitterCallbacks.Instance.FixedSize);
                    SetEmitterTime(0.1f);
                    capacity = 10;
                    updateAction = FallBounceAndShrink;
                    positionFunc = ScatterAgainstGravity;
                    lifeFunc = EmitterCallbacks.ScaleByRandomCache ?? (EmitterCallbacks.ScaleByRandomCache = EmitterCallbacks.Instance.ScaleByRandom);
                    // Going through the Scale property marks the matrix dirty, so the flattened
                    // spawn area applies from the next spawn.
                    Scale = new Vector3(BaseSize, BaseSize, 0.9f);
                    tint = Color.White.ToVector4();
                    break;
                // Like Debris but with a small random upward launch and particles that keep their
                // spawn size.
                case EmitterMode.Splash:
                    updateAction = FallAndBounce;
                    positionFunc = EmitterCallbacks.SpreadXYCache ?? (EmitterCallbacks.SpreadXYCache = EmitterCallbacks.Instance.SpreadXY);
                    tint = new Vector4(AssetLibrary.colorPalette[6].ToVector3(), 1f);
                    lifeFunc = EmitterCallbacks.ScaleByRandomSmallCache ?? (EmitterCallbacks.ScaleByRandomSmallCache = EmitterCallbacks.Instance.ScaleByRandomSmall);
                    Scale = Vector3.One * BaseSize;
                    SetEmitterTime(0.4f);
                    capacity = 10;
                    break;
                // Emitter time 0 with a budget of one expiry, so all jet particles spawn in one
                // Update after Restart and head along Velocity.Z.
                case EmitterMode.Jet:
                    lifeFunc = JetLife;
                    positionFunc = JetDirection;
                    sizeFunc = EmitterCallbacks.JetSizeCache ?? (EmitterCallbacks.JetSizeCache = EmitterCallbacks.Instance.JetSize);
                    SetEmitterTime(0f);
                    capacity = 30;
                    spawnCount = 0;
                    maxSpawns = 1;
                    break;
                // This case assigns no positionFunc, so Drip keeps the launch function of the
                // constructor or of the previous mode.
                case EmitterMode.Drip:
                    updateAction = EmitterCallbacks.SinkSlowlyCache ?? (EmitterCallbacks.SinkSlowlyCache = EmitterCallbacks.Instance.SinkSlowly);
                    lifeFunc = EmitterCallbacks.ScaleRandomBaseCache ?? (EmitterCallbacks.ScaleRandomBaseCache = EmitterCallbacks.Instance.ScaleRandomBase);
                    Scale = Vector3.One * 0.1f;
                    SetEmitterTime(0.1f);
                    tint = Color.White.ToVector4();
                    break;
                case EmitterMode.Steam:
                    SetEmitterTime(0.15f);
                    lifeFunc = SteamLife;
                    positionFunc = EmitterCallbacks.SpreadUpwardCache ?? (EmitterCallbacks.SpreadUpwardCache = EmitterCallbacks.Instance.SpreadUpward);
                    updateAction = EmitterCallbacks.ResetOffsetCache ?? (EmitterCallbacks.ResetOffsetCache = EmitterCallbacks.Instance.ResetOffset);
                    tint = Color.White.ToVector4();
                    break;
                // The zero phases are overwritten by SpreadOrbit at the first spawn.
                case EmitterMode.Swirl:
                    SetEmitterTime(0.75f);
                    lifeFunc = SwirlLife;
                    orbit.phaseX = 0f;
                    orbit.phaseY = 0f;
                    positionFunc = orbit.SpreadOrbit;
                    updateAction = orbit.SwirlPosition;
                    tint = Color.White.ToVector4();
                    break;
                // The zero phases are overwritten by SpreadDrift at the first spawn.
                case EmitterMode.Bubbles:
                    SetEmitterTime(0.1f);
                    lifeFunc = BubbleLife;
                    orbit.phaseX2 = 0f;
                    orbit.phaseY2 = 0f;
                    positionFunc = orbit.SpreadDrift;
                    updateAction = orbit.DriftPosition;
                    tint = Color.White.ToVector4();
                    break;
                // Particles are drawn with the Note_1 model instead of the default instance.
                case EmitterMode.Notes:
                    ModelAsset note = GameContext.GetCurrent().GetScreenManager().FindAsset("Note_1");
                    GameContext.GetCurrent().GetScreenManager().FindAsset("Note_2");
                    sourceNote = note;
                    SetEmitterTime(0.75f);
                    lifeFunc = NoteLife;
                    positionFunc = EmitterCallbacks.ScaleFromCenterCache ?? (EmitterCallbacks.ScaleFromCenterCache = EmitterCallbacks.Instance.ScaleFromCenter);
                    updateAction = EmitterCallbacks.LerpFadeColorCache ?? (EmitterCallbacks.LerpFadeColorCache = EmitterCallbacks.Instance.LerpFadeColor);
                    tint = AssetLibrary.colorPalette[23].ToVector4();
                    sizeFunc = EmitterCallbacks.LargeSizeCache ?? (EmitterCallbacks.LargeSizeCache = EmitterCallbacks.Instance.LargeSize);
                    break;
                // A new ColorFade per call gives each Fire setup its own pair of colours.
                case EmitterMode.Fire:
                {
                    var fade = new ColorFade();
                    SetEmitterTime(0.05f);
                    lifeFunc = FireLife;
                    positionFunc = EmitterCallbacks.SpreadScaledUpCache ?? (EmitterCallbacks.SpreadScaledUpCache = EmitterCallbacks.Instance.SpreadScaledUp);
                    fade.fromColor = AssetLibrary.colorPalette[22].ToVector4();
                    fade.toColor = Color.DarkRed.ToVector4();
                    updateAction = fade.FadeColor;
                    break;
                }
                // GlowFade both fades the colour and damps the velocity on every update.
                case EmitterMode.Fireball:
                {
                    var glow = new GlowFade();
                    SetEmitterTime(0.05f);
                    sizeFunc = EmitterCallbacks.SmallSizeCache ?? (EmitterCallbacks.SmallSizeCache = EmitterCallbacks.Instance.SmallSize);
                    lifeFunc = FireballLife;
                    positionFunc = FireballSpread;
                    glow.fromGlow = Color.Yellow.ToVector4() * 1.2f;
                    glow.toGlow = Color.DarkRed.ToVector4();
                    updateAction = glow.FadeGlow;
                    break;
                }
                // Uses the shared orbit object only for its two colour fields and LerpColor.
                case EmitterMode.Embers:
                    SetEmitterTime(0.05f);
                    lifeFunc = EmberLife;
                    positionFunc = EmitterCallbacks.SpreadCubeCache ?? (EmitterCallbacks.SpreadCubeCache = EmitterCallbacks.Instance.SpreadCube);
                    orbit.startColor = AssetLibrary.colorPalette[22].ToVector4();
                    orbit.endColor = Color.DarkRed.ToVector4();
                    updateAction = orbit.LerpColor;
                    break;
                // The three colours feed PulseColor's ramp; size comes from a constant 0.1 vector.
                case EmitterMode.Flame:
                    SetEmitterTime(0.25f);
                    lifeFunc = EmitterCallbacks.LifeRandomCache ?? (EmitterCallbacks.LifeRandomCache = EmitterCallbacks.Instance.LifeRandom);
                    positionFunc = EmitterCallbacks.SlowFallCache ?? (EmitterCallbacks.SlowFallCache = EmitterCallbacks.Instance.SlowFall);
                    sizeFunc = EmitterCallbacks.LifeRandomSmallCache ?? (EmitterCallbacks.LifeRandomSmallCache = EmitterCallbacks.Instance.LifeRandomSmall);
                    Scale = new Vector3(0.25f, 0.25f, 1f);
                    orbit.midStart = AssetLibrary.colorPalette[16].ToVector4();
                    orbit.midColor = AssetLibrary.colorPalette[36].ToVector4();
                    orbit.midEnd = AssetLibrary.colorPalette[4].ToVector4();
                    updateAction = orbit.PulseColor;
                    break;
                // Capacity 200 with emitter time 0; BlowWithWind adds a positive X and Y push on
                // top of gravity each frame.
                case EmitterMode.Rain:
                    updateAction = BlowWithWind;
                    positionFunc = EmitterCallbacks.FastFallCache ?? (EmitterCallbacks.FastFallCache = EmitterCallbacks.Instance.FastFall);
                    lifeFunc = EmitterCallbacks.LifeRandomMidCache ?? (EmitterCallbacks.LifeRandomMidCache = EmitterCallbacks.Instance.LifeRandomMid);
                    tint = new Vector4(AssetLibrary.colorPalette[6].ToVector3(), 0.9f);
                    SetEmitterTime(0f);
                    capacity = 200;
                    break;
                // SetBrightTint as acceptFunc drops particles over block, hard rock or crater
                // tiles and colours the rest from the tile beneath them.
                case EmitterMode.TileDebris:
                    acceptFunc = EmitterCallbacks.SetBrightTintCache ?? (EmitterCallbacks.SetBrightTintCache = EmitterCallbacks.Instance.SetBrightTint);
                    updateAction = BounceOnTile;
                    positionFunc = EmitterCallbacks.ThrowUpCache ?? (EmitterCallbacks.ThrowUpCache = EmitterCallbacks.Instance.ThrowUp);
                    lifeFunc = EmitterCallbacks.LifeRandomWideCache ?? (EmitterCallbacks.LifeRandomWideCache = EmitterCallbacks.Instance.LifeRandomWide);
                    tint = new Vector4(AssetLibrary.colorPalette[12].ToVector3(), 0.9f);
                    SetEmitterTime(0.12f);
                    capacity = 25;
                    break;
                // Particles fall under camera gravity with no ground test, so they pass below Z 0
                // until their life ends.
                case EmitterMode.Leaves:
                    updateAction = ApplyGravity;
                    positionFunc = EmitterCallbacks.ThrowWideCache ?? (EmitterCallbacks.ThrowWideCache = EmitterCallbacks.Instance.ThrowWide);
                    lifeFunc = EmitterCallbacks.LifeRandomAltCache ?? (EmitterCallbacks.LifeRandomAltCache = EmitterCallbacks.Instance.LifeRandomAlt);
                    tint = new Vector4(AssetLibrary.colorPalette[12].ToVector3(), 0.9f);
                    SetEmitterTime(0f);
                    capacity = 150;
                    break;
                // Particles are drawn with the Snowflake_1 model.
                case EmitterMode.Snow:
                    updateAction = EmitterCallbacks.LerpFadeColorRedCache ?? (EmitterCallbacks.LerpFadeColorRedCache = EmitterCallbacks.Instance.LerpFadeColorRed);
                    positionFunc = EmitterCallbacks.SnowFallCache ?? (EmitterCallbacks.SnowFallCache = EmitterCallbacks.Instance.SnowFall);
                    lifeFunc = EmitterCallbacks.LifeRandomHighCache ?? (EmitterCallbacks.LifeRandomHighCache = EmitterCallbacks.Instance.LifeRandomHigh);
                    tint = new Vector4(1f, 1f, 1f, 0.95f);
                    SetEmitterTime(0f);
                    capacity = 200;
                    sizeFunc = EmitterCallbacks.HeightRandomCache ?? (EmitterCallbacks.HeightRandomCache = EmitterCallbacks.Instance.HeightRandom);
                    sourceNote = GameContext.GetCurrent().GetScreenManager().FindAsset("Snowflake_1");
                    break;
                // The five burst cases share one pattern: emitter time 0, spawnCount reset and
                // maxSpawns 1, so one Update call emits up to capacity particles and later calls
                // only animate them.
                case EmitterMode.RedBurst:
                    SetEmitterTime(0f);
                    spawnCount = 0;
                    maxSpawns = 1;
                    lifeFunc = RedBurstLife;
                    positionFunc = EmitterCallbacks.BurstWideCache ?? (EmitterCallbacks.BurstWideCache = EmitterCallbacks.Instance.BurstWide);
                    updateAction = UpdateRedBurst;
                    capacity = 50;
                    break;
                case EmitterMode.WhiteBurst:
                    SetEmitterTime(0f);
                    spawnCount = 0;
                    maxSpawns = 1;
                    lifeFunc = WhiteBurstLife;
                    positionFunc = EmitterCallbacks.BurstNarrowCache ?? (EmitterCallbacks.BurstNarrowCache = EmitterCallbacks.Instance.BurstNarrow);
                    updateAction = UpdateWhiteBurst;
                    capacity = 40;
                    break;
                case EmitterMode.SmallRedBurst:
                    SetEmitterTime(0f);
                    spawnCount = 0;
                    maxSpawns = 1;
                    lifeFunc = SmallRedBurstLife;
                    positionFunc = EmitterCallbacks.BurstMediumCache ?? (EmitterCallbacks.BurstMediumCache = EmitterCallbacks.Instance.BurstMedium);
                    updateAction = UpdateSmallRedBurst;
                    capacity = 40;
                    break;
                case EmitterMode.VioletBurst:
                    SetEmitterTime(0f);
                    spawnCount = 0;
                    maxSpawns = 1;
                    lifeFunc = VioletBurstLife;
                    positionFunc = EmitterCallbacks.BurstLargeCache ?? (EmitterCallbacks.BurstLargeCache = EmitterCallbacks.Instance.BurstLarge);
                    updateAction = UpdateVioletBurst;
                    capacity = 40;
                    break;
                case EmitterMode.GreenBurst:
                    SetEmitterTime(0f);
                    spawnCount = 0;
                    maxSpawns = 1;
                    lifeFunc = GreenBurstLife;
                    positionFunc = EmitterCallbacks.BurstHalfCache ?? (EmitterCallbacks.BurstHalfCache = EmitterCallbacks.Instance.BurstHalf);
                    updateAction = UpdateGreenBurst;
                    capacity = 20;
                    break;
                // Spawns on the square's edges, and SpreadFromCenter throws each particle outward
                // from the emitter position and upward.
                case EmitterMode.Dust:
                    SetEmitterTime(0f);
                    spawnCount = 0;
                    maxSpawns = 1;
                    useRandomEdge = true;
                    lifeFunc = DustLife;
                    positionFunc = SpreadFromCenter;
                    tint = AssetLibrary.colorPalette[42].ToVector4();
                    updateAction = ApplyDustGravity;
                    capacity = 20;
                    break;
                // DustCloudRate replaces the interval after every spawn with 3 times a random
                // draw, so the 0.8 set here only applies until the first spawn.
                case EmitterMode.DustCloud:
                    SetEmitterTime(0.8f);
                    spawnRateFunc = DustCloudRate;
                    lifeFunc = DustCloudLife;
                    positionFunc = EmitterCallbacks.RiseSlowCache ?? (EmitterCallbacks.RiseSlowCache = EmitterCallbacks.Instance.RiseSlow);
                    tint = AssetLibrary.colorPalette[42].ToVector4();
                    capacity = 20;
                    break;
                // DustPuffRate replaces the interval after every spawn with a random draw, so the
                // 0.6 set here only applies until the first spawn.
                case EmitterMode.DustPuff:
                    SetEmitterTime(0.6f);
                    spawnRateFunc = DustPuffRate;
                    lifeFunc = DustPuffLife;
                    positionFunc = EmitterCallbacks.RiseMediumCache ?? (EmitterCallbacks.RiseMediumCache = EmitterCallbacks.Instance.RiseMedium);
                    sizeFunc = EmitterCallbacks.SizeRandomMidCache ?? (EmitterCallbacks.SizeRandomMidCache = EmitterCallbacks.Instance.SizeRandomMid);
                    tint = AssetLibrary.colorPalette[42].ToVector4();
                    capacity = 20;
                    break;
                // A capacity of 4 keeps only a handful of particles alive at once.
                case EmitterMode.Glow:
                    positionFunc = EmitterCallbacks.SpreadSmallCache ?? (EmitterCallbacks.SpreadSmallCache = EmitterCallbacks.Instance.SpreadSmall);
                    lifeFunc = EmitterCallbacks.SizeRandomSmallCache ?? (EmitterCallbacks.SizeRandomSmallCache = EmitterCallbacks.Instance.SizeRandomSmall);
                    sizeFunc = EmitterCallbacks.GlowSizeCache ?? (EmitterCallbacks.GlowSizeCache = EmitterCallbacks.Instance.GlowSize);
                    SetEmitterTime(0.1f);
                    tint = AssetLibrary.colorPalette[36].ToVector4();
                    capacity = 4;
                    break;
                case EmitterMode.Haze:
                    positionFunc = EmitterCallbacks.HazeSpreadCache ?? (EmitterCallbacks.HazeSpreadCache = EmitterCallbacks.Instance.HazeSpread);
                    lifeFunc = EmitterCallbacks.SizeRandomShortCache ?? (EmitterCallbacks.SizeRandomShortCache = EmitterCallbacks.Instance.SizeRandomShort);
                    sizeFunc = EmitterCallbacks.SizeRandomFixedCache ?? (EmitterCallbacks.SizeRandomFixedCache = EmitterCallbacks.Instance.SizeRandomFixed);
                    SetEmitterTime(0.1f);
                    tint = AssetLibrary.colorPalette[42].ToVector4();
                    capacity = 4;
                    break;
                // The emitter time is BaseSize, 0.2.
                case EmitterMode.Mist:
                    positionFunc = EmitterCallbacks.MistSpreadCache ?? (EmitterCallbacks.MistSpreadCache = EmitterCallbacks.Instance.MistSpread);
                    lifeFunc = EmitterCallbacks.MistLifeCache ?? (EmitterCallbacks.MistLifeCache = EmitterCallbacks.Instance.MistLife);
                    sizeFunc = EmitterCallbacks.RateByCountCache ?? (EmitterCallbacks.RateByCountCache = EmitterCallbacks.Instance.RateByCount);
                    SetEmitterTime(BaseSize);
                    tint = AssetLibrary.colorPalette[20].ToVector4();
                    capacity = 4;
                    break;
                // Like Dust but with capacity 3, edge spawns thrown outward by ChipSpread, and a
                // fixed downward acceleration with a bounce at Z 0.
                case EmitterMode.Chips:
                    SetEmitterTime(0f);
                    spawnCount = 0;
                    maxSpawns = 1;
                    useRandomEdge = true;
                    lifeFunc = ChipLife;
                    positionFunc = ChipSpread;
                    tint = AssetLibrary.colorPalette[31].ToVector4();
                    updateAction = EmitterCallbacks.LerpFadeVioletCache ?? (EmitterCallbacks.LerpFadeVioletCache = EmitterCallbacks.Instance.LerpFadeViolet);
                    capacity = 3;
                    break;
                // Capacity int.MaxValue removes the live-count cap, so only the 0.05 interval
                // limits spawning; spawnRateFunc is cleared so that interval stays fixed.
                case EmitterMode.Trail:
                    updateAction = EmitterCallbacks.LerpFadeGreenCache ?? (EmitterCallbacks.LerpFadeGreenCache = EmitterCallbacks.Instance.LerpFadeGreen);
                    positionFunc = EmitterCallbacks.TrailDropCache ?? (EmitterCallbacks.TrailDropCache = EmitterCallbacks.Instance.TrailDrop);
                    Scale = Vector3.One * 0.01f;
                    SetEmitterTime(0.05f);
                    lifeFunc = TrailLife;
                    capacity = int.MaxValue;
                    spawnRateFunc = null;
                    break;
                // StreamRate raises the interval from 0.04 to 0.4 once 20 particles are alive,
                // which holds the live count near 20.
                case EmitterMode.Stream:
                    updateAction = EmitterCallbacks.ResetBaseCache ?? (EmitterCallbacks.ResetBaseCache = EmitterCallbacks.Instance.ResetBase);
                    positionFunc = EmitterCallbacks.StreamDropCache ?? (EmitterCallbacks.StreamDropCache = EmitterCallbacks.Instance.StreamDrop);
                    Scale = Vector3.One * 0.01f;
                    SetEmitterTime(0.04f);
                    lifeFunc = StreamLife;
                    capacity = int.MaxValue;
                    spawnRateFunc = StreamRate;
                    break;
                // isStationary makes every particle start at the emitter origin, and
                // ShrinkOverLife shrinks them quadratically over their life.
                case EmitterMode.Puff:
                    SetEmitterTime(0.05f);
                    lifeFunc = PuffLife;
                    positionFunc = EmitterCallbacks.SizeRandomLongCache ?? (EmitterCallbacks.SizeRandomLongCache = EmitterCallbacks.Instance.SizeRandomLong);
                    isStationary = true;
                    tint = Color.White.ToVector4();
                    updateAction = EmitterCallbacks.ShrinkOverLifeCache ?? (EmitterCallbacks.ShrinkOverLifeCache = EmitterCallbacks.Instance.ShrinkOverLife);
                    break;
            }
        }

        /// <summary>
        /// Starts the countdown and turns spawning on, and clears IsEnabled so callers can wait for
        /// it to turn true again. spawnCount is left as it is, so an emitter with maxSpawns 1 needs
        /// ResetCounter before it can fire again.
        /// </summary>
        public void Restart()
        {
            countdown.Start();
            IsActive = true;
            IsEnabled = false;
        }

        /// <summary>
        /// Live particles keep updating after this, and IsEnabled turns true once they are all
        /// gone.
        /// </summary>
        public void Stop()
        {
            countdown.Stop();
            IsActive = false;
        }

        /// <summary>
        /// Clears the expiry budget used by maxSpawns and stops the countdown without changing
        /// IsActive.
        /// </summary>
        public void ResetCounter()
        {
            spawnCount = 0;
            countdown.Stop();
        }

        /// <summary>
        /// One frame of emitter work. usePreviousTime picks which GameTime drives the countdown and
        /// the particle advance, while the frame-time reduction reads context.Time regardless.
        /// </summary>
        public void Update(UpdateContext context, bool usePreviousTime = true)
        {
            GameTime time = usePreviousTime ? context.PreviousTime : context.Time;
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (int index = SharedParticles.Count - 1; index >= 0; index--)
            {
                if (((Context)SharedParticles[index]).Removed)
                {
                    SharedParticles.RemoveAt(index);
                }
            }

            // maxSpawns 0 means unlimited. With maxSpawns 1, spawnCount becomes 1 on the first
            // expiry, the spawn loop runs in that same call, and later calls fall through to the
            // else branch.
            if (IsActive && (maxSpawns == 0 || spawnCount < maxSpawns))
            {
                countdown.Update(time);
                if (countdown.IsExpired)
                {
                    // Counted once per call, however many particles the loop below spawns.
                    spawnCount++;
                }

                // Starts at capacity and is only reduced on slow frames below.
                int limit = capacity;
                // Elapsed time in units of a 60 Hz frame of about 16.67 ms, so a 100 ms frame
                // gives about 6.
                float frames = (float)(context.Time.ElapsedGameTime.TotalMilliseconds / 16.66659927368164);
                // On frames of 6 or more, and only for the Profiles namespace's ParticleEmitter,
                // the cap becomes capacity × (0.2 + 0.8 × (1 − frames/50)). Example: 200 ms gives
                // frames ≈ 12, factor 0.2 + 0.8 × 0.76 = 0.808, so capacity 100 becomes 80.
                if (frames >= 6f && this is Profiles.ParticleEmitter)
                {
                    // Clamped at 50 so the factor never falls below 0.2.
                    if (frames >= 50f)
                    {
                        frames = 50f;
                    }

                    limit = (int)(capacity * (BaseSize + 0.8f * (1f - frames / 50f)));
                    // Small capacities can truncate to zero: capacity 4 at 50 frames gives
                    // (int)0.8 = 0, which is raised to 1 so the emitter still emits. A capacity of
                    // 0 stays 0.
                    if (limit <= 0 && capacity > 0)
                    {
                        limit = 1;
                    }
                }

                // Each pass spawns one particle, optionally picks a new interval and restarts the
                // countdown; the loop ends when the restarted countdown no longer reports expiry
                // or the live list reaches the limit.
                while (countdown.IsExpired && particles.Count < limit)
                {
                    SpawnParticle(context);
                    // The new duration is set before Start, so the restarted countdown already
                    // uses it.
                    if (spawnRateFunc != null)
                    {
                        countdown.Duration = spawnRateFunc(random);
                    }

                    countdown.Start();
                }
            }
            else if (particles.Count == 0)
            {
                // Reached when spawning is off or its budget is spent; the emitter reports itself
                // finished only once no live particles remain.
                IsEnabled = true;
            }

            // Order per particle is update delegate, fade delegate, then Advance, so any
            // acceleration, tint or size the delegates set is in place before Advance runs.
            foreach (Particle particle in particles)
            {
                updateAction(context, random, particle);
                fadeAction(context, random, particle);
                particle.Advance(time);
                // Dead particles go to the pool here but stay in the list until RemoveAll below,
                // because removing them inside the foreach would break the enumeration.
                if (!particle.isAlive)
                {
                    pool.Push(particle);
                }
            }

            // AliveFilter returns true for particles whose isAlive is false, so RemoveAll drops
            // exactly the ones just pushed to the pool.
            particles.RemoveAll(EmitterCallbacks.AliveFilter ?? (EmitterCallbacks.AliveFilter = EmitterCallbacks.Instance.IsAlive));
        }

        /// <summary>
        /// Takes a particle from the pool or allocates one, picks a local spawn point, moves it
        /// into world space, records the tile kind under it, fills the particle from the delegates
        /// and keeps it only if acceptFunc agrees.
        /// </summary>
        protected virtual void SpawnParticle(UpdateContext context)
        {
            Particle particle;
            if (pool.Count > 0)
            {
                particle = pool.Pop();
            }
            else
            {
                particle = new Particle();
            }

            // In local coordinates the spawn square spans −0.5 to 0.5 in X and Y at Z 0; with
            // isStationary the point stays at the origin.
            Vector3 spawn = Vector3.Zero;
            if (!isStationary)
            {
                if (useRandomEdge)
                {
                    // Edges 0 and 1 lie at Y = 0.5 and Y = −0.5, edges 2 and 3 at X = 0.5 and X =
                    // −0.5, and along picks the position on that edge. Example: edge 2 with a draw
                    // of 0.8 gives (0.5, 0.3, 0).
                    int edge = random.NextIntBelow(4);
                    float along = (float)random.NextDouble() - 0.5f;
                    if (edge == 0)
                    {
                        spawn = new Vector3(along, 0.5f, 0f);
                    }

                    if (edge == 1)
                    {
                        spawn = new Vector3(along, -0.5f, 0f);
                    }

                    if (edge == 2)
                    {
                        spawn = new Vector3(0.5f, along, 0f);
                    }

                    if (edge == 3)
                    {
                        spawn = new Vector3(-0.5f, along, 0f);
                    }
                }
                else
                {
                    // Example: draws of 0.25 and 0.9 give (−0.25, 0.4, 0) before the world
                    // transform.
                    spawn = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, 0f);
                }
            }

            // Applies Scale, the Velocity rotation, Position and any parent transform, so with
            // Scale 0.01 the whole spawn square is 0.01 units across.
            spawn = Vector3.Transform(spawn, WorldMatrix);
            // The tile lookup uses the world spawn point; when no tile is found, surfaceType keeps
            // its previous value.
            WorldObject tile = context.Input.GetTileAt(TrackMap.ToTile(spawn));
            if (tile != null)
            {
                surfaceType = tile.GetKind();
            }

            // offset is added after positionFunc, so it shifts every launch vector by the same
            // amount whatever the mode.
            Vector3 launch = positionFunc(spawn, random) + offset;
            // Arguments are evaluated left to right, so random draws are taken in the order
            // positionFunc, sizeFunc, lifeFunc for each spawn.
            particle.Initialize(sizeFunc(random), tint, lifeFunc(random), spawn, launch);
            // A null acceptFunc accepts everything; a rejected particle goes straight back to the
            // pool and is never updated or drawn.
            if (acceptFunc != null && !acceptFunc(context, random, particle))
            {
                pool.Push(particle);
                return;
            }

            particles.Add(particle);
        }

        /// <summary>
        /// Draws each particle in the live list from its data, through sourceNote's model when one
        /// is set and through the renderer's default instance otherwise. After Update has run, the
        /// list holds only live particles.
        /// </summary>
        public void Draw(BlueprintRenderer renderer)
        {
            if (sourceNote != null)
            {
                foreach (Particle particle in Particles)
                {
                    sourceNote.DrawInstance(renderer, particle.data);
                }
            }
            else
            {
                foreach (Particle particle in Particles)
                {
                    renderer.QueueDefaultInstance(particle.data);
                }
            }
        }

        /// <summary>
        /// Debris step: camera gravity as acceleration, size forced to 1e-05 every frame, and a
        /// bounce at Z 0. The bounce negates the whole velocity and keeps 5%, so (1, 0, −4) becomes
        /// (−0.05, 0, 0.2), and Z is clamped to 0 so the particle starts back at the plane.
        /// </summary>
        private void FallBounceAndShrink(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            particle.Size = 1e-05f;
            if (particle.position.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = 0f;
            }
        }

        /// <summary>
        /// Random launch of up to ±1.5 on each axis, with Z raised by 30% of gravity's Z taken
        /// against gravity. With gravity (0,0,−9) Z gains 2.7, so draws of 0.5 on every axis give
        /// (0, 0, 2.7).
        /// </summary>
        private Vector3 ScatterAgainstGravity(Vector3 spawn, Loader loader)
        {
            float spread = 3f;
            float x = (float)loader.NextDouble() - 0.5f;
            float y = (float)loader.NextDouble() - 0.5f;
            float z = (float)loader.NextDouble() - 0.5f;
            return new Vector3(x * spread, y * spread, z * spread - GetGravity().Z * 0.3f);
        }

        /// <summary>
        /// Splash step: the same gravity and bounce as Debris, but the size set at spawn is kept.
        /// </summary>
        private void FallAndBounce(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            if (particle.position.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = 0f;
            }
        }

        /// <summary>
        /// Lifetime 1 plus up to 2 from one draw; a draw of 0.5 gives 2.
        /// </summary>
        private float JetLife(Loader loader)
        {
            return 1f + 2f * (float)random.NextDouble();
        }

        /// <summary>
        /// Rotates (0, 1, 0.1) about Z by Velocity.Z plus up to ±0.5 radians, so jets point along
        /// the emitter's heading with a small lift. Example: Velocity.Z 0 and a draw of 0.5 leave
        /// (0, 1, 0.1) unchanged.
        /// </summary>
        private Vector3 JetDirection(Vector3 spawn, Loader loader)
        {
            return Vector3.Transform(new Vector3(0f, 1f, 0.1f), Matrix.CreateRotationZ(Velocity.Z + (float)(loader.NextDouble() - 0.5)));
        }

        /// <summary>
        /// Lifetime 2 plus up to 0.2.
        /// </summary>
        private float SteamLife(Loader loader)
        {
            return 2f + BaseSize * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 8 plus up to 0.6.
        /// </summary>
        private float SwirlLife(Loader loader)
        {
            return 8f + 0.6f * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 0.8 plus up to 0.2.
        /// </summary>
        private float BubbleLife(Loader loader)
        {
            return 0.8f + BaseSize * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 8 plus up to 0.6, the same range as Swirl.
        /// </summary>
        private float NoteLife(Loader loader)
        {
            return 8f + 0.6f * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 1 plus up to 0.4.
        /// </summary>
        private float FireLife(Loader loader)
        {
            return 1f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 0.4 plus up to 0.4.
        /// </summary>
        private float FireballLife(Loader loader)
        {
            return 0.4f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// Adds a jitter of ±0.1 per axis to a push of length 2 × |forward| along the emitter's
        /// world-space local Y axis, signed by which side of the emitter the spawn point lies on.
        /// If local Y maps to world (0,1,0) and the spawn lies 0.3 along it, the push is (0, 2, 0);
        /// a spawn exactly on the middle gets no push because Math.Sign returns 0.
        /// </summary>
        private Vector3 FireballSpread(Vector3 spawn, Loader loader)
        {
            float spread = BaseSize;
            float x = (float)loader.NextDouble() - 0.5f;
            float y = (float)loader.NextDouble() - 0.5f;
            float z = (float)loader.NextDouble() - 0.5f;
            // Transforming the unit Y vector and subtracting the translation leaves only the
            // rotated and scaled direction of local Y.
            Vector3 forward = Vector3.Transform(new Vector3(0f, 1f, 0f), WorldMatrix) - WorldMatrix.Translation;
            Vector3 origin = WorldMatrix.Translation;
            float side = Vector3.Dot(spawn - origin, forward);
            Vector3 push = (float)(2 * Math.Sign(side)) * forward;
            return new Vector3(x * spread, y * spread, z * spread) + push;
        }

        /// <summary>
        /// Lifetime 1 plus up to 0.4.
        /// </summary>
        private float EmberLife(Loader loader)
        {
            return 1f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// Acceleration of 1.6 to 1.8 in X and 0.8 to 1.0 in Y plus gravity, drawn again every
        /// frame so the drift varies slightly from frame to frame.
        /// </summary>
        private void BlowWithWind(UpdateContext context, Loader loader, Particle particle)
        {
            float windX = (float)loader.NextDouble() * BaseSize;
            float windY = (float)loader.NextDouble() * BaseSize;
            particle.acceleration = new Vector3(1.6f + windX, 0.8f + windY, 0f) + GetGravity();
        }

        /// <summary>
        /// Bounces against the total height of the tile under the particle's current position
        /// rather than Z 0, and only while the particle moves down, so a particle below the surface
        /// that is rising is left alone.
        /// </summary>
        private void BounceOnTile(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            float groundHeight = context.Input.GetTileAt(tile).GetTotalHeight();
            if (particle.position.Z < groundHeight && particle.velocity.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = groundHeight;
            }
        }

        /// <summary>
        /// Leaves step: camera gravity only, with no ground test.
        /// </summary>
        private void ApplyGravity(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
        }

        /// <summary>
        /// Lifetime 1.4 plus up to 0.4.
        /// </summary>
        private float RedBurstLife(Loader loader)
        {
            return 1.4f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// Gravity, a colour fade from a palette colour toward dark red over the particle's life, a
        /// quadratic shrink from 0.4 and the bounce at Z 0. At progress 0.5 the size is (1 − 0.25)
        /// × 0.4 = 0.3 and the tint is halfway between the two colours.
        /// </summary>
        private void UpdateRedBurst(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            float progress = particle.Progress();
            particle.Tint = Vector4.Lerp(AssetLibrary.colorPalette[22].ToVector4(), Color.DarkRed.ToVector4(), progress);
            particle.Size = (1f - progress * progress) * 0.4f;
            if (particle.position.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = 0f;
            }
        }

        /// <summary>
        /// Lifetime 1 plus up to 0.4.
        /// </summary>
        private float WhiteBurstLife(Loader loader)
        {
            return 1f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// Gravity and the Z 0 bounce with a fixed near-white tint written every frame; unlike the
        /// other bursts, size is not changed.
        /// </summary>
        private void UpdateWhiteBurst(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            particle.Tint = new Vector4(0.99f, 1f, 1f, 1f);
            if (particle.position.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = 0f;
            }
        }

        /// <summary>
        /// Lifetime 1 plus up to 0.4.
        /// </summary>
        private float SmallRedBurstLife(Loader loader)
        {
            return 1f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// The same step as UpdateRedBurst; the two modes differ in launch function, lifetime range
        /// and capacity.
        /// </summary>
        private void UpdateSmallRedBurst(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            float progress = particle.Progress();
            particle.Tint = Vector4.Lerp(AssetLibrary.colorPalette[22].ToVector4(), Color.DarkRed.ToVector4(), progress);
            particle.Size = (1f - progress * progress) * 0.4f;
            if (particle.position.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = 0f;
            }
        }

        /// <summary>
        /// Lifetime 1.2 plus up to 0.5.
        /// </summary>
        private float VioletBurstLife(Loader loader)
        {
            return 1.2f + 0.5f * (float)random.NextDouble();
        }

        /// <summary>
        /// Like UpdateRedBurst, but the colour fades toward dark violet.
        /// </summary>
        private void UpdateVioletBurst(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            float progress = particle.Progress();
            particle.Tint = Vector4.Lerp(AssetLibrary.colorPalette[22].ToVector4(), Color.DarkViolet.ToVector4(), progress);
            particle.Size = (1f - progress * progress) * 0.4f;
            if (particle.position.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = 0f;
            }
        }

        /// <summary>
        /// Lifetime 1 plus up to 0.4.
        /// </summary>
        private float GreenBurstLife(Loader loader)
        {
            return 1f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// Like UpdateRedBurst, but the colour fades between two palette colours.
        /// </summary>
        private void UpdateGreenBurst(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
            float progress = particle.Progress();
            particle.Tint = Vector4.Lerp(AssetLibrary.colorPalette[12].ToVector4(), AssetLibrary.colorPalette[4].ToVector4(), progress);
            particle.Size = (1f - progress * progress) * 0.4f;
            if (particle.position.Z < 0f)
            {
                particle.velocity *= -0.05f;
                particle.position.Z = 0f;
            }
        }

        /// <summary>
        /// Lifetime 0.6 plus up to 0.6.
        /// </summary>
        private float DustLife(Loader loader)
        {
            return 0.6f + 0.6f * (float)random.NextDouble();
        }

        /// <summary>
        /// Launch is the horizontal offset from the emitter position to the spawn point, with Z
        /// forced to 0.6, all times 4. Example: an offset of (0.5, 0.2, 0) gives (2, 0.8, 2.4), so
        /// edge spawns fly outward and up.
        /// </summary>
        private Vector3 SpreadFromCenter(Vector3 spawn, Loader loader)
        {
            Vector3 direction = spawn - position;
            direction.Z = 0.6f;
            direction *= 4f;
            return direction;
        }

        /// <summary>
        /// Dust step: camera gravity only, the same as ApplyGravity.
        /// </summary>
        private void ApplyDustGravity(UpdateContext context, Loader loader, Particle particle)
        {
            particle.acceleration = GetGravity();
        }

        /// <summary>
        /// Next spawn interval: 3 times one draw.
        /// </summary>
        private float DustCloudRate(Loader loader)
        {
            return 3f * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 0.8 plus up to 0.6.
        /// </summary>
        private float DustCloudLife(Loader loader)
        {
            return 0.8f + 0.6f * (float)random.NextDouble();
        }

        /// <summary>
        /// Next spawn interval: one draw, so between spawns there is at most the largest value the
        /// draw returns.
        /// </summary>
        private float DustPuffRate(Loader loader)
        {
            return 1f * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 0.8 plus up to 0.3.
        /// </summary>
        private float DustPuffLife(Loader loader)
        {
            return 0.8f + 0.3f * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 0.6 plus up to 0.6.
        /// </summary>
        private float ChipLife(Loader loader)
        {
            return 0.6f + 0.6f * (float)random.NextDouble();
        }

        /// <summary>
        /// Like SpreadFromCenter but with Z 0.8 and a factor of 2. Example: an offset of (−0.5,
        /// 0.1, 0) gives (−1, 0.2, 1.6).
        /// </summary>
        private Vector3 ChipSpread(Vector3 spawn, Loader loader)
        {
            Vector3 direction = spawn - position;
            direction.Z = 0.8f;
            direction *= 2f;
            return direction;
        }

        /// <summary>
        /// Lifetime 1 plus up to 1.
        /// </summary>
        private float TrailLife(Loader loader)
        {
            return 1f + 1f * (float)random.NextDouble();
        }

        /// <summary>
        /// Lifetime 1 plus up to 1.
        /// </summary>
        private float StreamLife(Loader loader)
        {
            return 1f + 1f * (float)random.NextDouble();
        }

        /// <summary>
        /// Below 20 live particles the interval is 0.04; from 20 on it is 0.4, ten times longer, so
        /// spawning slows until particles die.
        /// </summary>
        private float StreamRate(Loader loader)
        {
            if (ParticleCount >= 20)
            {
                return 0.4f;
            }

            return 0.04f;
        }

        /// <summary>
        /// Lifetime 1 plus up to 0.4.
        /// </summary>
        private float PuffLife(Loader loader)
        {
            return 1f + 0.4f * (float)random.NextDouble();
        }

        /// <summary>
        /// Preset names for SetMode. None is the starting value, and None, Burst and Continuous
        /// have no setup case. The values are implicit, so inserting or reordering members changes
        /// the numbers of every member after it.
        /// </summary>
        public enum EmitterMode
        {
            Steam,

            Fire,

            Drip,

            Rain,

            Snow,

            SmallRedBurst,

            RedBurst,

            WhiteBurst,

            GreenBurst,

            Dust,

            Debris,

            Splash,

            Leaves,

            Embers,

            TileDebris,

            DustPuff,

            DustCloud,

            Glow,

            Chips,

            Trail,

            Stream,

            None,

            Puff,

            Jet,

            Flame,

            Swirl,

            Fireball,

            Notes,

            Haze,

            Mist,

            Bubbles,

            VioletBurst,

            Burst,

            Continuous
        }

        [Serializable]
        private sealed class EmitterCallbacks
        {
            public static readonly EmitterCallbacks Instance = new EmitterCallbacks();

            public static Func<Vector3, Loader, Vector3> PositionSpreadCache;

            public static Action<UpdateContext, Loader, Particle> NoopUpdateCache;

            public static Action<UpdateContext, Loader, Particle> NoopFadeCache;

            public static Func<UpdateContext, Loader, Particle, bool> DropFadeCache;

            public static Func<Loader, float> DefaultLifeCache;

            public static Func<Loader, Vector3> DefaultSizeCache;

            public static Func<Loader, Vector3> FixedSizeCache;

            public static Func<Loader, float> ScaleByRandomCache;

            public static Func<Vector3, Loader, Vector3> SpreadXYCache;

            public static Func<Loader, float> ScaleByRandomSmallCache;

            public static Func<Loader, Vector3> JetSizeCache;

            public static Action<UpdateContext, Loader, Particle> SinkSlowlyCache;

            public static Func<Loader, float> ScaleRandomBaseCache;

            public static Func<Vector3, Loader, Vector3> SpreadUpwardCache;

            public static Action<UpdateContext, Loader, Particle> ResetOffsetCache;

            public static Func<Vector3, Loader, Vector3> ScaleFromCenterCache;

            public static Action<UpdateContext, Loader, Particle> LerpFadeColorCache;

            public static Func<Loader, Vector3> LargeSizeCache;

            public static Func<Vector3, Loader, Vector3> SpreadScaledUpCache;

            public static Func<Loader, Vector3> SmallSizeCache;

            public static Func<Vector3, Loader, Vector3> SpreadCubeCache;

            public static Func<Loader, float> LifeRandomCache;

            public static Func<Vector3, Loader, Vector3> SlowFallCache;

            public static Func<Loader, Vector3> LifeRandomSmallCache;

            public static Func<Vector3, Loader, Vector3> FastFallCache;

            public static Func<Loader, float> LifeRandomMidCache;

            public static Func<UpdateContext, Loader, Particle, bool> SetBrightTintCache;

            public static Func<Vector3, Loader, Vector3> ThrowUpCache;

            public static Func<Loader, float> LifeRandomWideCache;

            public static Func<Vector3, Loader, Vector3> ThrowWideCache;

            public static Func<Loader, float> LifeRandomAltCache;

            public static Action<UpdateContext, Loader, Particle> LerpFadeColorRedCache;

            public static Func<Vector3, Loader, Vector3> SnowFallCache;

            public static Func<Loader, float> LifeRandomHighCache;

            public static Func<Loader, Vector3> HeightRandomCache;

            public static Func<Vector3, Loader, Vector3> BurstWideCache;

            public static Func<Vector3, Loader, Vector3> BurstNarrowCache;

            public static Func<Vector3, Loader, Vector3> BurstMediumCache;

            public static Func<Vector3, Loader, Vector3> BurstLargeCache;

            public static Func<Vector3, Loader, Vector3> BurstHalfCache;

            public static Func<Vector3, Loader, Vector3> RiseSlowCache;

            public static Func<Vector3, Loader, Vector3> RiseMediumCache;

            public static Func<Loader, Vector3> SizeRandomMidCache;

            public static Func<Vector3, Loader, Vector3> SpreadSmallCache;

            public static Func<Loader, float> SizeRandomSmallCache;

            public static Func<Loader, Vector3> GlowSizeCache;

            public static Func<Vector3, Loader, Vector3> HazeSpreadCache;

            public static Func<Loader, float> SizeRandomShortCache;

            public static Func<Loader, Vector3> SizeRandomFixedCache;

            public static Func<Vector3, Loader, Vector3> MistSpreadCache;

            public static Func<Loader, float> MistLifeCache;

            public static Func<Loader, Vector3> RateByCountCache;

            public static Action<UpdateContext, Loader, Particle> LerpFadeVioletCache;

            public static Action<UpdateContext, Loader, Particle> LerpFadeGreenCache;

            public static Func<Vector3, Loader, Vector3> TrailDropCache;

            public static Action<UpdateContext, Loader, Particle> ResetBaseCache;

            public static Func<Vector3, Loader, Vector3> StreamDropCache;

            public static Func<Vector3, Loader, Vector3> SizeRandomLongCache;

            public static Action<UpdateContext, Loader, Particle> ShrinkOverLifeCache;

            /// <summary>
            /// Predicate for RemoveAll in Update; it selects particles whose isAlive is false.
            /// </summary>
            public static Predicate<Particle> AliveFilter;

            /// <summary>
            /// Default launch: 0.4 straight along Z, ignoring both the spawn point and the random
            /// source.
            /// </summary>
            internal Vector3 FixedSpread(Vector3 spawn, Loader loader)
            {
                return new Vector3(0f, 0f, 0.4f);
            }

            /// <summary>
            /// Default updateAction; the particle is left to Advance alone.
            /// </summary>
            internal void NoopUpdate(UpdateContext context, Loader loader, Particle particle)
            {
            }

            internal void NoopFade(UpdateContext context, Loader loader, Particle particle)
            {
            }

            /// <summary>
            /// Default acceptFunc: every particle is kept.
            /// </summary>
            internal bool DropFade(UpdateContext context, Loader loader, Particle particle)
            {
                return true;
            }

            /// <summary>
            /// Default lifetime: a constant 2.
            /// </summary>
            internal float DefaultLife(Loader loader)
            {
                return 2f;
            }

            /// <summary>
            /// 0.2 on each axis, with Z up to 0.02 larger; a draw of 0.5 gives (0.2, 0.2, 0.21).
            /// </summary>
            internal Vector3 DefaultSize(Loader loader)
            {
                return Vector3.One * BaseSize + new Vector3(0f, 0f, 0.020000001f * (float)loader.NextDouble());
            }

            /// <summary>
            /// Debris size: a constant 0.15 on every axis.
            /// </summary>
            internal Vector3 FixedSize(Loader loader)
            {
                return new Vector3(0.15f, 0.15f, 0.15f);
            }

            /// <summary>
            /// Debris lifetime: 0.5 plus up to 0.6.
            /// </summary>
            internal float ScaleByRandom(Loader loader)
            {
                return 0.5f + 0.6f * (float)loader.NextDouble();
            }

            /// <summary>
            /// Splash launch: X and Y within ±0.05 and Z 0.4 within ±0.1.
            /// </summary>
            internal Vector3 SpreadXY(Vector3 spawn, Loader loader)
            {
                var num = 0.1f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 0.4f + num4 / 5f);
            }

            /// <summary>
            /// Splash lifetime: 0.7 plus up to 0.2.
            /// </summary>
            internal float ScaleByRandomSmall(Loader loader)
            {
                return 0.7f + BaseSize * (float)loader.NextDouble();
            }

            /// <summary>
            /// 0.2 times 1 to 2.5 on every axis; a draw of 0.4 gives 0.2 × 1.6 = 0.32.
            /// </summary>
            internal Vector3 JetSize(Loader loader)
            {
                return Vector3.One * BaseSize * (float)(loader.NextDouble() * 1.5 + 1.0);
            }

            /// <summary>
            /// Drip step: a slow downward acceleration, with the size forced to 1e-05 every frame.
            /// </summary>
            internal void SinkSlowly(UpdateContext context, Loader loader, Particle particle)
            {
                particle.acceleration = new Vector3(0f, 0f, -0.4f);
                particle.Size = 0.00001f;
            }

            /// <summary>
            /// Drip lifetime: 0.5 plus up to 0.1.
            /// </summary>
            internal float ScaleRandomBase(Loader loader)
            {
                return 0.5f + 0.1f * (float)loader.NextDouble();
            }

            /// <summary>
            /// Steam launch: X and Y within ±0.1 and Z 0.4 within ±0.1.
            /// </summary>
            internal Vector3 SpreadUpward(Vector3 spawn, Loader loader)
            {
                var num = BaseSize;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 0.4f + num4 / 5f);
            }

            /// <summary>
            /// Steam step: a constant −0.3 X acceleration, so puffs drift toward negative X.
            /// </summary>
            internal void ResetOffset(UpdateContext context, Loader loader, Particle particle)
            {
                particle.acceleration = new Vector3(-0.3f, 0f, 0f);
            }

            /// <summary>
            /// Notes launch: X and Y within ±0.1 and Z 0.7 within ±0.1.
            /// </summary>
            internal Vector3 ScaleFromCenter(Vector3 spawn, Loader loader)
            {
                var num = BaseSize;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 0.7f + num4 / 5f);
            }

            /// <summary>
            /// Notes step: a constant −0.08 X acceleration, a gentler drift than Steam.
            /// </summary>
            internal void LerpFadeColor(UpdateContext context, Loader loader, Particle particle)
            {
                particle.acceleration = new Vector3(-0.08f, 0f, 0f);
            }

            /// <summary>
            /// Notes size: a constant 0.5 on every axis.
            /// </summary>
            internal Vector3 LargeSize(Loader loader)
            {
                return new Vector3(0.5f, 0.5f, 0.5f);
            }

            /// <summary>
            /// Fire launch: X and Y within ±0.2 and Z 0.8 within ±0.125.
            /// </summary>
            internal Vector3 SpreadScaledUp(Vector3 spawn, Loader loader)
            {
                var num = 0.4f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 0.8f + num4 / 4f);
            }

            /// <summary>
            /// Fireball size: a constant 0.1 on every axis.
            /// </summary>
            internal Vector3 SmallSize(Loader loader)
            {
                return new Vector3(0.1f, 0.1f, 0.1f);
            }

            /// <summary>
            /// Embers launch: within ±0.2 on all three axes, so embers can start downward.
            /// </summary>
            internal Vector3 SpreadCube(Vector3 spawn, Loader loader)
            {
                var num = 0.4f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, num4 * num);
            }

            /// <summary>
            /// Flame lifetime: a constant 1.
            /// </summary>
            internal float LifeRandom(Loader loader)
            {
                return 1f;
            }

            /// <summary>
            /// Flame launch: a slow −0.1 along Z.
            /// </summary>
            internal Vector3 SlowFall(Vector3 spawn, Loader loader)
            {
                return new Vector3(0f, 0f, -0.1f);
            }

            /// <summary>
            /// Flame size: 0.1 on every axis.
            /// </summary>
            internal Vector3 LifeRandomSmall(Loader loader)
            {
                return new Vector3(0.1f);
            }

            /// <summary>
            /// Rain launch: a fast −30 along Z.
            /// </summary>
            internal Vector3 FastFall(Vector3 spawn, Loader loader)
            {
                return new Vector3(0f, 0f, -30f);
            }

            /// <summary>
            /// Rain lifetime: 0.4 plus up to 0.3.
            /// </summary>
            internal float LifeRandomMid(Loader loader)
            {
                return 0.4f + (float)loader.NextDouble() * 0.3f;
            }

            /// <summary>
            /// Acceptance test for TileDebris: rejects particles spawned over a BlockObject,
            /// HardRock or CraterTile; otherwise copies the tile's tint and lifts the particle to
            /// the tile's total height so it starts on the surface.
            /// </summary>
            internal bool SetBrightTint(UpdateContext context, Loader loader, Particle particle)
            {
                var tile = TrackMap.ToTile(particle.position);
                var worldObject = context.Input.GetTileAt(tile);
                if (worldObject is BlockObject || worldObject is HardRock || worldObject is CraterTile) return false;
                particle.Tint = worldObject.GetTint().ToVector4();
                particle.position.Z = worldObject.GetTotalHeight();
                return true;
            }

            /// <summary>
            /// TileDebris launch: X and Y within ±0.5 and Z from 2.5 to 4.
            /// </summary>
            internal Vector3 ThrowUp(Vector3 spawn, Loader loader)
            {
                var y = (float)loader.NextDouble() - 0.5f;
                var x = (float)loader.NextDouble() - 0.5f;
                return new Vector3(y, x, 2.5f + (float)loader.NextDouble() * 1.5f);
            }

            /// <summary>
            /// TileDebris lifetime: 0.8 plus up to 0.4.
            /// </summary>
            internal float LifeRandomWide(Loader loader)
            {
                return 0.8f + (float)loader.NextDouble() * 0.4f;
            }

            /// <summary>
            /// Leaves launch: X and Y within ±1 and Z from 2.5 to 5.
            /// </summary>
            internal Vector3 ThrowWide(Vector3 spawn, Loader loader)
            {
                var num = (float)loader.NextDouble() - 0.5f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(2f * num, 2f * num2, 2.5f + (float)loader.NextDouble() * 2.5f);
            }

            /// <summary>
            /// Leaves lifetime: 1.3 plus up to 0.4.
            /// </summary>
            internal float LifeRandomAlt(Loader loader)
            {
                return 1.3f + (float)loader.NextDouble() * 0.4f;
            }

            /// <summary>
            /// Snow step: a random X and Y drift of up to 0.4 drawn again every frame, a steady
            /// −0.5 Z acceleration, and alpha forced to 0.4 each frame.
            /// </summary>
            internal void LerpFadeColorRed(UpdateContext context, Loader loader, Particle particle)
            {
                var num = (float)loader.NextDouble() * 0.4f;
                var num2 = (float)loader.NextDouble() * 0.4f;
                particle.acceleration = new Vector3(num, num2, -0.5f);
                particle.data.Alpha = 0.4f;
            }

            /// <summary>
            /// Snow launch: −2 along Z.
            /// </summary>
            internal Vector3 SnowFall(Vector3 spawn, Loader loader)
            {
                return new Vector3(0f, 0f, -2f);
            }

            /// <summary>
            /// Snow lifetime: 5.5 plus up to 0.5.
            /// </summary>
            internal float LifeRandomHigh(Loader loader)
            {
                return 5.5f + (float)loader.NextDouble() * 0.5f;
            }

            /// <summary>
            /// Snow size: 1 on every axis.
            /// </summary>
            internal Vector3 HeightRandom(Loader loader)
            {
                return new Vector3(1f);
            }

            /// <summary>
            /// RedBurst launch: X and Y within ±2.5 and Z from 4 to 5; draws of 0.5 give (0, 0,
            /// 4.5).
            /// </summary>
            internal Vector3 BurstWide(Vector3 spawn, Loader loader)
            {
                var num = 5f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 4.5f + num4);
            }

            /// <summary>
            /// WhiteBurst launch: X and Y within ±1 and Z from 2 to 3.
            /// </summary>
            internal Vector3 BurstNarrow(Vector3 spawn, Loader loader)
            {
                var num = 2f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 2.5f + num4);
            }

            /// <summary>
            /// SmallRedBurst launch: X and Y within ±1.5 and Z from 4 to 5.
            /// </summary>
            internal Vector3 BurstMedium(Vector3 spawn, Loader loader)
            {
                var num = 3f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 4.5f + num4);
            }

            /// <summary>
            /// VioletBurst launch: X and Y within ±2 and Z from 3 to 4.
            /// </summary>
            internal Vector3 BurstLarge(Vector3 spawn, Loader loader)
            {
                var num = 4f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 3.5f + num4);
            }

            /// <summary>
            /// GreenBurst launch: the BurstMedium ranges halved, giving X and Y within ±0.75 and Z
            /// from 2 to 2.5.
            /// </summary>
            internal Vector3 BurstHalf(Vector3 spawn, Loader loader)
            {
                var num = 3f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 4.5f + num4) / 2f;
            }

            /// <summary>
            /// DustCloud launch: a rise of 0.3 along Z only.
            /// </summary>
            internal Vector3 RiseSlow(Vector3 spawn, Loader loader)
            {
                var result = Vector3.Zero;
                result.Z = 0.3f;
                return result;
            }

            /// <summary>
            /// DustPuff launch: a rise of 0.4 along Z only.
            /// </summary>
            internal Vector3 RiseMedium(Vector3 spawn, Loader loader)
            {
                var result = Vector3.Zero;
                result.Z = 0.4f;
                return result;
            }

            /// <summary>
            /// DustPuff size: 0.14 on every axis.
            /// </summary>
            internal Vector3 SizeRandomMid(Loader loader)
            {
                return new Vector3(0.14f);
            }

            /// <summary>
            /// Glow launch: 0 to 0.1 on every axis, never negative, so glow particles drift toward
            /// positive X, Y and Z.
            /// </summary>
            internal Vector3 SpreadSmall(Vector3 spawn, Loader loader)
            {
                return new Vector3((float)loader.NextDouble(), (float)loader.NextDouble(), (float)loader.NextDouble()) * 0.1f;
            }

            /// <summary>
            /// Glow lifetime: 0.5 plus up to 0.5.
            /// </summary>
            internal float SizeRandomSmall(Loader loader)
            {
                return 0.5f + 0.5f * (float)loader.NextDouble();
            }

            /// <summary>
            /// Glow size: a constant 0.15.
            /// </summary>
            internal Vector3 GlowSize(Loader loader)
            {
                return new Vector3(0.15f, 0.15f, 0.15f);
            }

            /// <summary>
            /// Haze launch: the same 0 to 0.1 per axis as SpreadSmall.
            /// </summary>
            internal Vector3 HazeSpread(Vector3 spawn, Loader loader)
            {
                return new Vector3((float)loader.NextDouble(), (float)loader.NextDouble(), (float)loader.NextDouble()) * 0.1f;
            }

            /// <summary>
            /// Haze lifetime: 0.6 plus up to 0.6.
            /// </summary>
            internal float SizeRandomShort(Loader loader)
            {
                return 0.6f + 0.6f * (float)loader.NextDouble();
            }

            internal Vector3 SizeRandomFixed(Loader loader)
            {
                return new Vector3(0.15f, 0.15f, 0.15f);
            }

            /// <summary>
            /// Mist launch: X and Y from 0 to 0.03 and Z from 0 to 0.1.
            /// </summary>
            internal Vector3 MistSpread(Vector3 spawn, Loader loader)
            {
                return new Vector3(0.3f * (float)loader.NextDouble(), 0.3f * (float)loader.NextDouble(), (float)loader.NextDouble()) * 0.1f;
            }

            /// <summary>
            /// Mist lifetime: 0.9 plus up to 0.5.
            /// </summary>
            internal float MistLife(Loader loader)
            {
                return 0.9f + 0.5f * (float)loader.NextDouble();
            }

            /// <summary>
            /// Mist size: a constant 0.15 on every axis.
            /// </summary>
            internal Vector3 RateByCount(Loader loader)
            {
                return new Vector3(0.15f, 0.15f, 0.15f);
            }

            /// <summary>
            /// Chips step: a fixed −9 Z acceleration that, unlike GetGravity, ignores the camera
            /// and the surface, with the usual bounce at Z 0.
            /// </summary>
            internal void LerpFadeViolet(UpdateContext context, Loader loader, Particle particle)
            {
                particle.acceleration = new Vector3(0f, 0f, -9f);
                if (particle.position.Z < 0f)
                {
                    particle.velocity *= -0.05f;
                    particle.position.Z = 0f;
                }
            }

            /// <summary>
            /// Trail step does nothing, so trail particles move only by their launch vector and
            /// Advance.
            /// </summary>
            internal void LerpFadeGreen(UpdateContext context, Loader loader, Particle particle)
            {
            }

            /// <summary>
            /// Trail launch: X and Y within ±0.5 and −3 along Z.
            /// </summary>
            internal Vector3 TrailDrop(Vector3 spawn, Loader loader)
            {
                return new Vector3((float)loader.NextDouble() * 1f - 0.5f, (float)loader.NextDouble() * 1f - 0.5f, -3f);
            }

            /// <summary>
            /// Stream step does nothing either.
            /// </summary>
            internal void ResetBase(UpdateContext context, Loader loader, Particle particle)
            {
            }

            /// <summary>
            /// Stream launch: the same ranges as TrailDrop.
            /// </summary>
            internal Vector3 StreamDrop(Vector3 spawn, Loader loader)
            {
                return new Vector3((float)loader.NextDouble() * 1f - 0.5f, (float)loader.NextDouble() * 1f - 0.5f, -3f);
            }

            /// <summary>
            /// Puff launch: X and Y within ±0.2 and Z 0.8 within ±0.125, the same ranges as
            /// SpreadScaledUp.
            /// </summary>
            internal Vector3 SizeRandomLong(Vector3 spawn, Loader loader)
            {
                var num = 0.4f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                return new Vector3(num2 * num, num3 * num, 0.8f + num4 / 4f);
            }

            /// <summary>
            /// Quadratic shrink from 0.4: at progress 0.5 the size is 0.3, and at progress 1 it is
            /// 0.
            /// </summary>
            internal void ShrinkOverLife(UpdateContext context, Loader loader, Particle particle)
            {
                var num = particle.Progress();
                particle.Size = (1f - num * num) * 0.4f;
            }

            internal bool IsAlive(Particle particle)
            {
                return !particle.isAlive;
            }
        }

        /// <summary>
        /// Per-SetMode state for the swirling, drifting and colour-ramp modes. The phase fields are
        /// overwritten at each spawn, so all live particles move with the phases chosen by the
        /// latest spawn rather than their own.
        /// </summary>
        private sealed class OrbitMotion
        {
            public float phaseX;

            public float phaseY;

            public float phaseX2;

            public float phaseY2;

            public Vector4 startColor;

            public Vector4 endColor;

            public Vector4 midStart;

            public Vector4 midColor;

            public Vector4 midEnd;

            /// <summary>
            /// Swirl launch: X and Y within ±0.1 and Z 0.7 within ±0.1, plus new phases between 0
            /// and 2π for SwirlPosition.
            /// </summary>
            internal Vector3 SpreadOrbit(Vector3 spawn, Loader loader)
            {
                var num = BaseSize;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                phaseX = (float)(loader.NextDouble() * 3.1415926535897931 * 2.0);
                phaseY = (float)(loader.NextDouble() * 3.1415926535897931 * 2.0);
                return new Vector3(num2 * num, num3 * num, 0.7f + num4 / 5f);
            }

            /// <summary>
            /// Acceleration follows sine waves of total game time shifted by the phases, amplitude
            /// 0.08, so particles sway in X and Y with a period of 2π seconds.
            /// </summary>
            internal void SwirlPosition(UpdateContext context, Loader loader, Particle particle)
            {
                var num = (float)Math.Sin(phaseX + context.Time.TotalGameTime.TotalSeconds);
                var num2 = (float)Math.Sin(phaseY + context.Time.TotalGameTime.TotalSeconds);
                particle.acceleration = new Vector3(num * 0.08f, num2 * 0.08f, 0f);
            }

            /// <summary>
            /// Bubbles launch: within ±0.005 per axis with Z lowered by 0.3, plus new phases for
            /// DriftPosition.
            /// </summary>
            internal Vector3 SpreadDrift(Vector3 spawn, Loader loader)
            {
                var num = 0.01f;
                var num2 = (float)loader.NextDouble() - 0.5f;
                var num3 = (float)loader.NextDouble() - 0.5f;
                var num4 = (float)loader.NextDouble() - 0.5f;
                phaseX2 = (float)(loader.NextDouble() * 3.1415926535897931 * 2.0);
                phaseY2 = (float)(loader.NextDouble() * 3.1415926535897931 * 2.0);
                return new Vector3(num2 * num, num3 * num, num4 * num - 0.3f);
            }

            /// <summary>
            /// Like SwirlPosition with amplitude 0.02, plus a steady −0.5 Z acceleration so bubbles
            /// sink as they sway.
            /// </summary>
            internal void DriftPosition(UpdateContext context, Loader loader, Particle particle)
            {
                var num = (float)Math.Sin(phaseX2 + context.Time.TotalGameTime.TotalSeconds);
                var num2 = (float)Math.Sin(phaseY2 + context.Time.TotalGameTime.TotalSeconds);
                particle.acceleration = new Vector3(num * 0.02f, num2 * 0.02f, -0.5f);
            }

            /// <summary>
            /// Embers step: tint fades from startColor to endColor over life while the size shrinks
            /// quadratically from 0.4.
            /// </summary>
            internal void LerpColor(UpdateContext context, Loader loader, Particle particle)
            {
                var num = particle.Progress();
                particle.Tint = Vector4.Lerp(startColor, endColor, num);
                particle.Size = (1f - num * num) * 0.4f;
            }

            /// <summary>
            /// Flame step. Example: progress 0.9 uses (0.9 − 0.75) / 0.25 = 0.6 of the way toward
            /// the end colour and gives a size of (1 − 0.81) × 0.4 = 0.076.
            /// </summary>
            internal void PulseColor(UpdateContext context, Loader loader, Particle particle)
            {
                var num = particle.Progress();
                var num2 = 0.75f;
                // Up to 75% of life the tint moves from start to middle colour. After that it
                // moves from middle colour toward end colour as p goes from 0.75 to 1, so it starts
                // at the middle colour and reaches the end colour only at p = 1.
                if (num < num2)
                    particle.Tint = Vector4.Lerp(midStart, midColor, num / num2);
                else
                    particle.Tint = Vector4.Lerp(midColor, midEnd, (num - num2) / (1f - num2));
                particle.Size = (1f - num * num) * 0.4f;
            }
        }

        /// <summary>
        /// Fire's per-frame step with its own colour pair, bound by SetMode to a fresh instance.
        /// </summary>
        private sealed class ColorFade
        {
            public Vector4 fromColor;

            public Vector4 toColor;

            /// <summary>
            /// Steady −0.3 X drift, a tint fading from fromColor to toColor over life, and a
            /// quadratic shrink from 0.4.
            /// </summary>
            internal void FadeColor(UpdateContext context, Loader loader, Particle particle)
            {
                particle.acceleration = new Vector3(-0.3f, 0f, 0f);
                var num = particle.Progress();
                particle.Tint = Vector4.Lerp(fromColor, toColor, num);
                particle.Size = (1f - num * num) * 0.4f;
            }
        }

        /// <summary>
        /// Fireball's per-frame step with its own pair of glow colours.
        /// </summary>
        private sealed class GlowFade
        {
            public Vector4 fromGlow;

            public Vector4 toGlow;

            /// <summary>
            /// Drifts toward negative X and upward while multiplying the velocity by 0.96 on every
            /// call, whatever the frame length, so after ten updates about 66% of it remains.
            /// </summary>
            internal void FadeGlow(UpdateContext context, Loader loader, Particle particle)
            {
                particle.acceleration = new Vector3(-0.3f, 0f, 0.3f);
                particle.velocity *= 0.96f;
                var num = particle.Progress();
                particle.Tint = Vector4.Lerp(fromGlow, toGlow, num);
                particle.Size = (1f - num * num) * 0.4f;
            }
        }
    }
}
