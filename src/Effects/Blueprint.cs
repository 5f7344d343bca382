using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Contracts;
using Layout;
using Profiles;
using Scripting;
using Support;

namespace Effects
{
    /// <summary>
    /// The level's sky: the time of day, the weathers running over it and the lamps that the
    /// scene adds each frame. BlueprintRenderer reads its light direction, power, colour and fog
    /// and has it draw the lamps over the finished picture in Present.
    /// </summary>
    public class Blueprint : Context, Scripting.IUpdatable
    {
        private const float DefaultDaytime = 13f;

        private readonly GraphicsDevice device;

        private readonly VertexBuffer quadVertices;

        private readonly IndexBuffer quadIndices;

        private readonly List<ActorBase> weathers = new List<ActorBase>();

        private readonly List<InstancedVertex> lamps = new List<InstancedVertex>();

        private DynamicVertexBuffer lampBuffer;

        private float daytime = DefaultDaytime;

        private float time;

        public Blueprint(GraphicsDevice device, VertexBuffer quadVertices, IndexBuffer quadIndices) : base(Switch.On)
        {
            this.device = device;
            this.quadVertices = quadVertices;
            this.quadIndices = quadIndices;
        }

        /// <summary>
        /// Starts the sky over for a new level. A reset also drops the weathers and puts the
        /// clock back to the default hour.
        /// </summary>
        public void Load(SaveCode code, bool reset)
        {
            this.time = 0f;
            this.lamps.Clear();
            if (reset)
            {
                this.weathers.Clear();
                this.daytime = DefaultDaytime;
            }
        }

        public override void Reset()
        {
            base.Reset();
            this.Load((SaveCode)null, true);
        }

        public void Update(Entities.TrackMap map, GameTime gameTime, bool paused)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.time += seconds;
            if (paused)
            {
                return;
            }
            foreach (ActorBase weather in this.weathers)
            {
                weather.Advance(seconds);
            }
            this.weathers.RemoveAll((ActorBase weather) => weather.IsOver());
        }

        /// <summary>
        /// A negative duration keeps the weather's own length.
        /// </summary>
        public void AddEffect(ActorBase weather, float duration)
        {
            if (duration >= 0f)
            {
                weather.SetDuration(duration);
            }
            weather.Advance(0f);
            this.weathers.Add(weather);
        }

        /// <summary>
        /// Layer of the newest weather; Option0 when the sky is clear.
        /// </summary>
        public Choice GetState()
        {
            return this.weathers.Count > 0 ? this.weathers[this.weathers.Count - 1].GetLayer() : Choice.Option0;
        }

        /// <summary>
        /// Layer of the weather the newest one is taking over from; Option0 when only one runs.
        /// </summary>
        public Choice GetFadingState()
        {
            return this.weathers.Count > 1 ? this.weathers[this.weathers.Count - 2].GetLayer() : Choice.Option0;
        }

        public float GetDaytime()
        {
            return this.daytime;
        }

        /// <summary>
        /// Hours wrap into 0..24, so 25 is one in the morning.
        /// </summary>
        public void SetDaytime(float hours)
        {
            this.daytime = ((hours % 24f) + 24f) % 24f;
        }

        public bool IsDaytime()
        {
            return this.daytime >= 6f && this.daytime < 20f;
        }

        public float GetTime()
        {
            return this.time;
        }

        /// <summary>
        /// The sun rises in the east at 6, stands highest at 12 and sets at 18; at night the
        /// light comes steeply from above.
        /// </summary>
        public Vector3 GetLightDirection()
        {
            float angle = (this.daytime - 6f) / 12f * MathHelper.Pi;
            float height = Math.Max((float)Math.Sin(angle), 0.3f);
            return Vector3.Normalize(new Vector3(-(float)Math.Cos(angle), -height, -0.5f));
        }

        /// <summary>
        /// Each weather lights the part of the day the clock is in (morning 5-7, day 7-18,
        /// evening 18-20, nightfall 20-22, night 22-5); their intensities multiply. A clear sky
        /// gives 1 by day and 0.5 by night.
        /// </summary>
        public float GetLightPower()
        {
            this.LightWeathers();
            float power = 1f;
            if (this.weathers.Count == 0)
            {
                float hours = this.daytime;
                if (hours >= 5f && hours < 7f)
                    power = MathHelper.Lerp(0.5f, 1f, (hours - 5f) / 2f);
                else if (hours >= 18f && hours < 22f)
                    power = MathHelper.Lerp(1f, 0.5f, (hours - 18f) / 4f);
                else if (hours >= 22f || hours < 5f)
                    power = 0.5f;
            }
            foreach (ActorBase weather in this.weathers)
            {
                power *= weather.GetIntensity();
            }
            return power;
        }

        public Vector3 GetLightColor()
        {
            this.LightWeathers();
            Vector3 color = Vector3.One;
            foreach (ActorBase weather in this.weathers)
            {
                color *= weather.GetTint();
            }
            return color;
        }

        /// <summary>
        /// Fog is as thick as the darkest weather makes the light.
        /// </summary>
        public float GetFogAmount()
        {
            this.LightWeathers();
            float fog = 0f;
            foreach (ActorBase weather in this.weathers)
            {
                fog = Math.Max(fog, 1f - weather.GetIntensity());
            }
            return MathHelper.Clamp(fog, 0f, 1f);
        }

        private void LightWeathers()
        {
            BlueprintRenderer renderer = Protocols.GameContext.GetCurrent() != null ? Protocols.GameContext.GetCurrent().GetViewManager() : null;
            float hours = this.daytime;
            foreach (ActorBase weather in this.weathers)
            {
                if (hours >= 5f && hours < 7f)
                    weather.Fade(renderer, (hours - 5f) / 2f);
                else if (hours >= 7f && hours < 18f)
                    weather.StartFlash(renderer, (hours - 7f) / 11f);
                else if (hours >= 18f && hours < 20f)
                    weather.Pulse(renderer, (hours - 18f) / 2f);
                else if (hours >= 20f && hours < 22f)
                    weather.Hold(renderer, (hours - 20f) / 2f);
                else
                    weather.Release(renderer, (hours >= 22f ? hours - 22f : hours + 2f) / 7f);
            }
        }

        /// <summary>
        /// Adds a lamp for this frame: a glow of the given radius at position, turned by angle
        /// about the view axis, as bright as intensity.
        /// </summary>
        public void AddLight(Vector3 position, float angle, float radius, float intensity)
        {
            Matrix world = Matrix.CreateScale(radius) * Matrix.CreateRotationZ(angle) * Matrix.CreateTranslation(position);
            this.lamps.Add(new InstancedVertex(world, Vector4.One, intensity));
        }

        /// <summary>
        /// Collects this frame's lamps from the scene, brighter the darker the sky, and draws
        /// them with the renderer's current technique in one instanced call. Without composite,
        /// or without lamps, one unlit instance still carries the picture through the pass.
        /// </summary>
        public void Present(BlueprintRenderer renderer, Rendering.IRenderable scene, bool composite)
        {
            this.lamps.Clear();
            if (composite)
            {
                scene.UpdateHud(this, MathHelper.Clamp(1f - this.GetLightPower(), 0f, 1f));
            }
            if (this.lamps.Count == 0)
            {
                this.lamps.Add(new InstancedVertex(Matrix.Identity, Vector4.Zero, 0f));
            }
            if (this.device == null || renderer.Effect == null)
            {
                return;
            }
            if (this.lampBuffer == null || this.lampBuffer.VertexCount < this.lamps.Count)
            {
                if (this.lampBuffer != null)
                {
                    this.lampBuffer.Dispose();
                }
                this.lampBuffer = new DynamicVertexBuffer(this.device, typeof(InstancedVertex), Math.Max(64, this.lamps.Count * 2), BufferUsage.WriteOnly);
            }
            InstancedVertex[] data = this.lamps.ToArray();
            this.lampBuffer.SetData<InstancedVertex>(data, 0, data.Length, SetDataOptions.Discard);
            this.device.SetVertexBuffers(new VertexBufferBinding(this.quadVertices), new VertexBufferBinding(this.lampBuffer, 0, 1));
            this.device.Indices = this.quadIndices;
            foreach (EffectPass pass in renderer.Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                this.device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, 2, data.Length);
            }
        }

        public void DisposeBuffers()
        {
            if (this.lampBuffer != null)
            {
                this.lampBuffer.Dispose();
                this.lampBuffer = null;
            }
        }

        public void Unload()
        {
            this.DisposeBuffers();
            this.weathers.Clear();
            this.lamps.Clear();
        }
    }
}
