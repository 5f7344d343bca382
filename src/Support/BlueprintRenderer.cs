/*
 * Renders a scene in up to three passes each frame. A shadow map is drawn from the light. Every
 * shadowUpdateInterval frames, a camera-view depth image goes into sceneTarget. A lit pass then
 * draws into a stencil-bearing screen target, and a full-screen pass hands off to the Blueprint
 * object. Draw runs the frame. The game mode queues meshes through the Queue methods into
 * ObjectBatch lists tracked by dirtyObjects, and DrawSceneObjects replays them for both passes
 * after DrawShadowMap or DrawShadowedScene has swapped the shared technique fields. SetMode (via
 * LoadBlueprint) must run before Draw, because it picks the Effect, caches its parameters and
 * techniques, and builds the render targets. The rest of the class handles screenshots, captured
 * in two calls and encoded on a background task, and exports the queued scene as OBJ/MTL text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using App.Contracts;
using Protocols;
using Statistics;
using Rendering;
using Discord;
using Profiles;
using Entities;
using Gameplay;
using Contracts;
using Callbacks;
using Scripting;
using Interop2;
using Layout;
using Effects;
using Components;
using GameSession = Scripting.GameSession;
using IRenderable = Rendering.IRenderable;

namespace Support
{
    /// <summary>
    /// Owns one Effect with cached parameter and technique handles, the render targets sized by the
    /// current RenderQuality, and the per-frame view and light matrices. Most public draw methods
    /// rely on Draw having set viewProjection and the technique slots for the pass in progress.
    /// </summary>
    public class BlueprintRenderer
    {
        /// <summary>
        /// Replaced by ApplyMode and SetEffect. Every change must be followed by
        /// LoadEffectBindings, since the cached ParameterSet and TechniqueSet handles belong to one
        /// Effect instance.
        /// </summary>
        public Effect Effect { get; private set; }

        /// <summary>
        /// Created only when the constructor receives a device. Reinitialize checks Device before
        /// rebinding it, and RebuildRenderTargets checks it for null.
        /// </summary>
        public OverlayRenderer Batcher { get; private set; }

        /// <summary>
        /// Replaced wholesale by Reinitialize. Batcher keeps its own camera reference, so a new
        /// camera must also be handed to Batcher.SetCamera.
        /// </summary>
        public CameraBase Camera { get; set; }

        /// <summary>
        /// Gives UpdateLighting its target light values and receives the final full-screen pass in
        /// PostProcess through Present.
        /// </summary>
        public Blueprint ObjectRenderer
        {
            get { return this.objectRenderer; }
            internal set { this.objectRenderer = value; }
        }

        /// <summary>
        /// Places the light 8 units back along the light direction from a point at the camera's X
        /// offset and height 10. Example: offset 20 and direction (-0.5, 0.3, -1) give (20+4,
        /// 10-2.4, 0+8) = (24, 7.6, 8).
        /// </summary>
        private Vector3 LightPosition
        {
            get { return new Vector3(this.Camera.GetOffsetX(), 10f, 0f) - 8f * this.lightDirection; }
        }

        /// <summary>
        /// Setting any of the five lighting properties marks IsDirty, which stops UpdateLighting
        /// from blending these values toward the Blueprint's. Nothing in this class sets IsDirty
        /// back to false.
        /// </summary>
        public float Ambient
        {
            get { return this.ambient; }
            set
            {
                this.ambient = value;
                this.IsDirty = true;
            }
        }

        public float LightPower
        {
            get { return this.lightPower; }
            set
            {
                this.lightPower = value;
                this.IsDirty = true;
            }
        }

        public Vector3 LightColor
        {
            get { return this.lightColor; }
            set
            {
                this.lightColor = value;
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Unlike power, colour and fog, the direction is copied outright by UpdateLighting rather
        /// than blended, as long as IsDirty is false.
        /// </summary>
        public Vector3 LightDirection
        {
            get { return this.lightDirection; }
            set
            {
                this.lightDirection = value;
                this.IsDirty = true;
            }
        }

        public float FogAmount
        {
            get { return this.fogAmount; }
            set
            {
                this.fogAmount = value;
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Does not mark IsDirty. PostProcess sends at least minBlurScale (0.5) to the shader, so
        /// any value below 0.5, including the 0 from ResetSettings, renders as 0.5.
        /// </summary>
        public float BlurScale
        {
            get { return this.blurScale; }
            set { this.blurScale = value; }
        }

        /// <summary>
        /// PostProcess sends 21 minus this value as the blur start, for example 16 for a BlurStart
        /// of 5. While the renderer reports an overlay active, it sends a fixed 30 instead.
        /// </summary>
        public float BlurStart
        {
            get { return this.blurStart; }
            set { this.blurStart = value; }
        }

        /// <summary>
        /// ResetSettings restores 33. FadeOut keeps 33 fixed (33 × 0.95 + 1.65 = 33) and pulls
        /// other values toward it.
        /// </summary>
        public float BlurEnd
        {
            get { return this.blurEnd; }
            set { this.blurEnd = value; }
        }

        /// <summary>
        /// PostProcess multiplies this by 0.003 before sending it, so 10 reaches the shader as
        /// 0.03.
        /// </summary>
        public float DistortionScale
        {
            get { return this.distortionScale; }
            set { this.distortionScale = value; }
        }

        /// <summary>
        /// Used as the sigma of the blur kernel that SetBlurParameters builds for PostProcess.
        /// ResetSettings sets it to 2, while the field starts at 1.
        /// </summary>
        public float DistortionAmount
        {
            get { return this.distortionAmount; }
            set { this.distortionAmount = value; }
        }

        /// <summary>
        /// Sent to the distortion uniform as 1 or 0 in PostProcess.
        /// </summary>
        public bool DistortionEnabled
        {
            get { return this.distortionEnabled; }
            set { this.distortionEnabled = value; }
        }

        /// <summary>
        /// ApplyMode handles each value. LoadBlueprint casts the stored "quality" setting (default
        /// 3, High) straight to this enum, so the numbers must stay stable.
        /// </summary>
        public enum RenderQuality
        {
            Minimal = 0,
            Low = 1,
            Medium = 2,
            High = 3,
            Ultra = 4,
            Disabled = 5,
        }

        /// <summary>
        /// Looks up every shader parameter once by name. A name the Effect lacks leaves that field
        /// null, which is why the blueprint texture and SSAO fields are null-checked before use
        /// while the rest are used directly.
        /// </summary>
        public struct ParameterSet
        {
            public EffectParameter WorldViewProjection;
            public EffectParameter LightsWorldViewProjection;
            public EffectParameter World;
            public EffectParameter ColorParameter;
            public EffectParameter LightPosition;
            public EffectParameter LightDirectionParameter;
            public EffectParameter LightColorParameter;
            public EffectParameter CameraPosition;
            public EffectParameter MapCenter;
            public EffectParameter LightPowerParameter;
            public EffectParameter AmbientParameter;
            public EffectParameter BoilerHeight;
            public EffectParameter TexelSizeParameter;
            public EffectParameter ScreenTexelSizeParameter;
            public EffectParameter FogAmountParameter;
            public EffectParameter DistortionUniform;
            public EffectParameter DistortionScaleParameter;
            public EffectParameter BlurScaleParameter;
            public EffectParameter BlurStartParameter;
            public EffectParameter BlurEndParameter;
            public EffectParameter HeatPosition;
            public EffectParameter TimeParameter;
            public EffectParameter BlueprintOrigin;
            public EffectParameter BlueprintScale;
            public EffectParameter BlueprintCenter;
            public EffectParameter BlueprintRadius;
            public EffectParameter ShowOnBlueprint;
            public EffectParameter ShowOnNonBlueprint;
            public EffectParameter EnableSsao;
            public EffectParameter RatioParameter;
            public EffectParameter BlueprintTextureOffset;
            public EffectParameter BlueprintTextureSize;
            public EffectParameter BlueprintTextureMax;
            public EffectParameter ShadowMapParameter;
            public EffectParameter ScreenTextureParameter;
            public EffectParameter BlueprintTextureParameter;
            public EffectParameter SampleWeights;
            public EffectParameter SampleOffsets;
            public EffectParameter PostProcessColor;
            public EffectParameter PostProcessColorUniform;
            public EffectParameter DepthOffset;

            public ParameterSet(Effect effect)
            {
                this.WorldViewProjection = effect.Parameters["xWorldViewProjection"];
                this.LightsWorldViewProjection = effect.Parameters["xLightsWorldViewProjection"];
                this.World = effect.Parameters["xWorld"];
                this.ColorParameter = effect.Parameters["xColor"];
                this.LightPosition = effect.Parameters["xLightPos"];
                this.LightDirectionParameter = effect.Parameters["xLightDir"];
                this.LightColorParameter = effect.Parameters["xLightColor"];
                this.CameraPosition = effect.Parameters["xCameraPosition"];
                this.MapCenter = effect.Parameters["xMapCenter"];
                this.LightPowerParameter = effect.Parameters["xLightPower"];
                this.AmbientParameter = effect.Parameters["xAmbient"];
                this.BoilerHeight = effect.Parameters["xBoilerHeight"];
                this.TexelSizeParameter = effect.Parameters["xTexelSize"];
                this.FogAmountParameter = effect.Parameters["xFogAmount"];
                this.DistortionUniform = effect.Parameters["xDistortionUniform"];
                this.DistortionScaleParameter = effect.Parameters["xDistortionScale"];
                this.BlurScaleParameter = effect.Parameters["xBlurScale"];
                this.BlurStartParameter = effect.Parameters["xBlurStart"];
                this.BlurEndParameter = effect.Parameters["xBlurEnd"];
                this.HeatPosition = effect.Parameters["xHeatPosition"];
                this.TimeParameter = effect.Parameters["xTime"];
                this.BlueprintOrigin = effect.Parameters["xBlueprintOrigin"];
                this.BlueprintScale = effect.Parameters["xBlueprintScale"];
                this.BlueprintCenter = effect.Parameters["xBlueprintCenter"];
                this.BlueprintRadius = effect.Parameters["xBlueprintRadius"];
                this.ShowOnBlueprint = effect.Parameters["xShowOnBlueprint"];
                this.ShowOnNonBlueprint = effect.Parameters["xShowOnNonBlueprint"];
                this.EnableSsao = effect.Parameters["xEnableSSAO"];
                this.RatioParameter = effect.Parameters["xRatio"];
                this.BlueprintTextureOffset = effect.Parameters["xBlueprintTextureOffset"];
                this.BlueprintTextureSize = effect.Parameters["xBlueprintTextureSize"];
                this.BlueprintTextureMax = effect.Parameters["xBlueprintTextureMax"];
                this.ShadowMapParameter = effect.Parameters["xShadowMap"];
                this.ScreenTextureParameter = effect.Parameters["xScreenTexture"];
                this.BlueprintTextureParameter = effect.Parameters["xBlueprintTexture"];
                this.SampleWeights = effect.Parameters["SampleWeights"];
                this.SampleOffsets = effect.Parameters["SampleOffsets"];
                this.PostProcessColor = effect.Parameters["xPostProcessColor"];
                this.PostProcessColorUniform = effect.Parameters["xPostProcessColorUniform"];
                this.DepthOffset = effect.Parameters["xDepthOffset"];
                this.ScreenTexelSizeParameter = effect.Parameters["xScreenTexelSize"];
            }
        }

        /// <summary>
        /// Technique handles fetched once by name. DrawShadowMap and DrawShadowedScene copy chosen
        /// handles into the renderer's technique slots, so the same draw calls render either the
        /// shadow-map pass or the lit pass.
        /// </summary>
        public struct TechniqueSet
        {
            public EffectTechnique DistortTechnique;
            public EffectTechnique LampsInstancedTechnique;
            public EffectTechnique PostProcessLampsTechnique;
            public EffectTechnique BlackAndWhiteTechnique;
            public EffectTechnique SimplestTechnique;
            public EffectTechnique ShadowMapInstancedCompositeTechnique;
            public EffectTechnique ShadowMapTechnique;
            public EffectTechnique ShadowMapTexturedTechnique;
            public EffectTechnique ShadowedVertexColorTechnique;
            public EffectTechnique ShadowedVertexColorBlueprintRadiusTechnique;
            public EffectTechnique ShadowedVertexColorWaterTechnique;
            public EffectTechnique ShadowedVertexColorLavaTechnique;
            public EffectTechnique ShadowedBlueprintTechnique;
            public EffectTechnique ShadowedTexturedTechnique;
            public EffectTechnique ShadowedTechnique;
            public EffectTechnique ShadowedBlueprintRadiusTechnique;
            public EffectTechnique ShadowedInstancedCompositeTechnique;
            public EffectTechnique ShadowedEnergyShieldTechnique;

            /// <summary>
            /// Chaining to the default constructor starts every field at null before the
            /// assignments below.
            /// </summary>
            public TechniqueSet(Effect raw)
                : this()
            {
                this.DistortTechnique = raw.Techniques["Distort"];
                this.LampsInstancedTechnique = raw.Techniques["LampsInstanced"];
                this.PostProcessLampsTechnique = raw.Techniques["PostProcessWithLampsInstanced"];
                this.BlackAndWhiteTechnique = raw.Techniques["BlackAndWhite"];
                this.SimplestTechnique = raw.Techniques["Simplest"];
                this.ShadowMapInstancedCompositeTechnique = raw.Techniques["ShadowMapInstancedComposite"];
                this.ShadowMapTechnique = raw.Techniques["ShadowMap"];
                this.ShadowMapTexturedTechnique = raw.Techniques["ShadowMapTextured"];
                this.ShadowedVertexColorTechnique = raw.Techniques["ShadowedSceneVertexColor"];
                this.ShadowedVertexColorBlueprintRadiusTechnique = raw.Techniques["ShadowedSceneVertexColorBlueprintRadius"];
                this.ShadowedVertexColorWaterTechnique = raw.Techniques["ShadowedSceneVertexColorWater"];
                this.ShadowedVertexColorLavaTechnique = raw.Techniques["ShadowedSceneVertexColorLava"];
                this.ShadowedBlueprintTechnique = raw.Techniques["ShadowedSceneBlueprint"];
                this.ShadowedTexturedTechnique = raw.Techniques["ShadowedSceneTextured"];
                this.ShadowedTechnique = raw.Techniques["ShadowedScene"];
                this.ShadowedBlueprintRadiusTechnique = raw.Techniques["ShadowedSceneBlueprintRadius"];
                this.ShadowedInstancedCompositeTechnique = raw.Techniques["ShadowedSceneInstancedComposite"];
                this.ShadowedEnergyShieldTechnique = raw.Techniques["ShadowedSceneInstancedCompositeEnergyShield"];
            }
        }

        /// <summary>
        /// Sample count requested for screenTarget, set by ApplyMode: 16 at Ultra, 8 at High, 2 at
        /// Medium and Low, 0 at Minimal and Disabled.
        /// </summary>
        private int multiSampleCount;
        private int blurSampleCount;
        private TechniqueSet techniques;
        private ParameterSet parameters;
        /// <summary>
        /// The "Block" mesh loaded by LoadBlueprint. QueueDefaultInstance and QueueDefaultWithColor
        /// add to its batch, so they need LoadBlueprint to have run.
        /// </summary>
        private MeshNode defaultMesh;
        /// <summary>
        /// Starts as Minimal (0), so SetMode(Minimal) without force returns at once and leaves the
        /// Effect, bindings and targets unset.
        /// </summary>
        private RenderQuality mode;
        /// <summary>
        /// One over the shadow map size on each axis, e.g. about 0.000488 for 2048. Sent as
        /// xTexelSize.
        /// </summary>
        private Vector2 shadowTexelSize;
        private Vector2 screenTexelSize;
        /// <summary>
        /// Read for the xTime uniform in several methods but never assigned here, so it must be set
        /// before Draw or DrawObjects run.
        /// </summary>
        public GameTime GameTime;
        private Texture2D noiseTexture;
        /// <summary>
        /// Single-channel float target with a 24-bit depth buffer. It is drawn from the light every
        /// frame while shadows are on and bound as xShadowMap during the lit pass.
        /// </summary>
        private RenderTarget2D shadowMapTarget;
        /// <summary>
        /// Single-channel float target, refreshed by the camera-view DrawShadowMap pass every
        /// shadowUpdateInterval frames. ApplyTechniqueParameters binds it as xScreenTexture.
        /// </summary>
        private RenderTarget2D sceneTarget;
        /// <summary>
        /// Multisampled colour target with an 8-bit stencil. It receives the lit scene when
        /// post-processing or bDontApplyFilters is on, and PostProcess reads it as xScreenTexture.
        /// </summary>
        private RenderTarget2D screenTarget;
        private RenderTarget2D spareTarget;
        /// <summary>
        /// Frames since sceneTarget was last refreshed. Reset by ApplyMode and each time the
        /// refresh runs in Draw.
        /// </summary>
        private int shadowFrameCounter;
        private int shadowMapWidth;
        private int shadowMapHeight;
        public GraphicsDevice Device;
        /// <summary>
        /// Camera view times projection, recomputed at the start of Draw and in DrawBlurredShadow.
        /// ApplyMaterialParameters multiplies each world matrix by it.
        /// </summary>
        private Matrix viewProjection;
        /// <summary>
        /// Result of ComputeLightMatrix. Draw swaps viewProjection in temporarily while sceneTarget
        /// is drawn, then puts this back.
        /// </summary>
        private Matrix lightViewProjection;
        public bool IsDirty;
        /// <summary>
        /// Turns the PostProcessTint uniform on or off (sent as 1 or 0). It is separate from
        /// postProcessingEnabled, which the quality mode sets and which chooses the post technique
        /// and the scene target.
        /// </summary>
        public bool PostProcessEnabled;
        private float fogAmount;
        private float blurScale;
        private float blurStart;
        private float distortionScale;
        private bool distortionEnabled;
        /// <summary>
        /// Screen width over height relative to 16:9: 1 at 1920x1080, and 2560/1920 ≈ 1.33 at
        /// 2560x1080. ComputeLightMatrix widens the light box only when this is 1 or more.
        /// </summary>
        private float aspectRatioFactor;
        private float inverseAspectRatioFactor;
        /// <summary>
        /// Per-pass technique slots. DrawShadowMap fills them with depth-only techniques and
        /// DrawShadowedScene with lit ones, so DrawIndexed, DrawShadowed, DrawTexturedMesh and
        /// DrawObjects pick the right technique for the pass in progress.
        /// </summary>
        private EffectTechnique shadowedTechnique;
        private EffectTechnique shadowedRadiusTechnique;
        private EffectTechnique vertexColorTechnique;
        private EffectTechnique vertexColorRadiusTechnique;
        private EffectTechnique waterTechnique;
        private EffectTechnique blueprintTechnique;
        private EffectTechnique texturedTechnique;
        private EffectTechnique instancedTechnique;
        /// <summary>
        /// Indexed by a mesh's GetRenderOrder. LoadBlueprint fills it with one batch per ready host
        /// slot, so any queued mesh's render order must be below that count.
        /// </summary>
        private List<ObjectBatch> objectBatches;
        private BatchRenderer spriteBatch;
        public Action<GameTime> UpdateCallback;
        public bool IsRenderingScene;
        /// <summary>
        /// Six-vertex quad (two triangles) used by the full-screen and blueprint passes via
        /// DrawPrimitives(TriangleList, 0, 2).
        /// </summary>
        private VertexBuffer quadVertices;
        private VertexBufferBinding quadBinding;
        private IndexBuffer quadIndices;
        private Blueprint objectRenderer;
        /// <summary>
        /// Entry chosen by screen height in LoadBlueprint; DrawBlueprintOverlay draws it, and
        /// DrawTexturedMesh reads its offset, size and max.
        /// </summary>
        private Entry blueprintTexture;
        /// <summary>
        /// Radius of the blueprint circle in world units, sent as xBlueprintRadius. At 0 or less
        /// nothing is inside it and no overlay is drawn; at 35 or more IsInZoomArea counts every
        /// position as inside.
        /// </summary>
        public float ZoomLevel;
        public const float TargetFrameRate = 60f;
        /// <summary>
        /// Screenshot state. RequestScreenshot stores the callback, rectangle and output size, and
        /// CaptureScreenshot consumes them. EncodeScreenshot keeps the raw pixels and their size
        /// for RestoreScreenshotPixels.
        /// </summary>
        private Color[] screenshotPixels;
        private int screenshotWidth;
        private int screenshotHeight;
        private Action<byte[]> screenshotCallback;
        private Rectangle screenshotRect;
        private int screenshotImageWidth;
        private int screenshotImageHeight;
        private Vector3 blueprintAnchor;

        /// <summary>
        /// Base shadow map size: 4096 in debug mode, otherwise 2048. ApplyMode doubles, keeps,
        /// halves or quarters it depending on quality.
        /// </summary>
        private int baseShadowWidth = GameContext.GetCurrent().GetDebugMode() ? 4096 : 2048;
        private int baseShadowHeight = GameContext.GetCurrent().GetDebugMode() ? 4096 : 2048;
        private bool postProcessingEnabled = true;
        /// <summary>
        /// Frames between sceneTarget refreshes: 1 at Medium and above, 2 at Low, 10 at Minimal and
        /// Disabled.
        /// </summary>
        private int shadowUpdateInterval = 1;
        /// <summary>
        /// Clip-space position of Vector3.One when sceneTarget was last refreshed. The difference
        /// from its current position is sent as xDepthOffset.
        /// </summary>
        private Vector3 lastDepthOrigin = Vector3.Zero;
        public bool SsaoEnabled = true;


        private Vector3 lightDirection = new Vector3(-0.5f, 0.3f, -1);
        private float lightPower = 0.4f;
        private float ambient = 0.65f;
        /// <summary>
        /// Added to ambient for draws that ask for a depth offset, so the default 0.65 becomes
        /// 0.95.
        /// </summary>
        private float depthOffsetAmbient = 0.3f;
        private Vector3 lightColor = Color.White.ToVector3();
        public Vector3 PostProcessTint = Vector3.Zero;
        private float minBlurScale = 0.5f;
        private float blurEnd = 33f;
        private float distortionAmount = 1f;
        /// <summary>
        /// Colour the lit target is cleared to in Draw, together with stencil 1.
        /// </summary>
        public Color BackgroundColor = AssetLibrary.shadowColor;




        public float BlurSpacingX = 0.0015f;



        public float BlurSpacingY = 0.0009f;

        public float BlurGain = 1.5f;
        public float BlurIntensity = 2f;
        /// <summary>
        /// Render-order indices of the batches that received instances since the last clear.
        /// DrawObjects visits only these, and ClearDirtyObjects empties exactly these batches.
        /// </summary>
        private HashSet<int> dirtyObjects = new HashSet<int>();
        /// <summary>
        /// Read from settings in LoadBlueprint. ApplyMode overwrites it (true for every mode except
        /// Disabled), which is why LoadBlueprint combines it with the setting again after SetMode.
        /// </summary>
        private bool shadowsEnabled = true;
        /// <summary>
        /// Centre of the blueprint circle, sent as xBlueprintCenter and used by IsInZoomArea.
        /// </summary>
        public Vector3 ZoomCenter = new Vector3(15f, 10f, 0f);
        /// <summary>
        /// Depth-stencil presets for the passes. Draw clears the stencil to 1 and starts the lit
        /// pass with ReferenceOneState. The Shadow* and Stencil* write states replace with fixed
        /// references or increment, and the Equal or Less states test against those marks.
        /// </summary>
        public readonly DepthStencilState StencilWriteState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 0,
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true
        };
        public readonly DepthStencilState StencilBlueprintState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 2,
            DepthBufferEnable = false
        };
        /// <summary>
        /// Passes only where the stored stencil equals 0 and the depth test passes, then decrements
        /// the stencil there.
        /// </summary>
        public readonly DepthStencilState StencilRadiusState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Decrement,
            ReferenceStencil = 0,
            DepthBufferEnable = true,
            DepthBufferFunction = CompareFunction.Greater
        };
        protected readonly DepthStencilState DepthWriteState = new DepthStencilState
        {
            StencilEnable = false,
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.Greater
        };
        protected readonly DepthStencilState ShadowStencilState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 0,
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.LessEqual
        };
        protected readonly DepthStencilState ShadowReferenceState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 255,
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.LessEqual
        };
        protected readonly DepthStencilState ShadowReferenceOneState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 1,
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.LessEqual
        };
        protected readonly DepthStencilState ShadowIncrementState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Increment,
            ReferenceStencil = 0,
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.LessEqual
        };
        protected readonly DepthStencilState DepthDisabledState = new DepthStencilState
        {
            StencilEnable = false,
            DepthBufferEnable = false,
            DepthBufferWriteEnable = false,
            DepthBufferFunction = CompareFunction.LessEqual
        };
        /// <summary>
        /// Stencil is disabled here, so the reference of 1 has no effect. It acts as a plain
        /// LessEqual depth test with depth writes on.
        /// </summary>
        protected readonly DepthStencilState ReferenceOneState = new DepthStencilState
        {
            StencilEnable = false,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 1,
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.LessEqual
        };
        /// <summary>
        /// Passes where the reference 1 is less than the stored value, so only on stencil values of
        /// 2 or more, such as pixels written with StencilBlueprintState's reference 2. Depth is
        /// ignored.
        /// </summary>
        protected readonly DepthStencilState StencilNotEqualState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Less,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 1,
            DepthBufferEnable = false
        };
        public readonly DepthStencilState RadiusNoDepthState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 0,
            DepthBufferEnable = true,
            DepthBufferFunction = CompareFunction.Greater
        };
        public readonly DepthStencilState RadiusNoDepthStateAlt = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 0,
            DepthBufferEnable = false
        };
        public readonly DepthStencilState DepthOnlyState = new DepthStencilState
        {
            StencilEnable = false,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 0,
            DepthBufferEnable = true
        };
        public readonly DepthStencilState DepthOnlyStateAlt = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 0,
            DepthBufferEnable = false
        };
        public readonly DepthStencilState ReferenceNoDepthState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 1,
            DepthBufferEnable = false
        };
        /// <summary>
        /// Masks all colour channels, for draws that should only affect depth or stencil.
        /// </summary>
        public readonly BlendState ColorlessBlendState = new BlendState
        {
            ColorWriteChannels = ColorWriteChannels.None
        };

        /// <summary>
        /// Selectable batches gathered by DrawObjects and drawn after the other batches with the
        /// energy-shield technique.
        /// </summary>
        private List<int> shieldObjects = new List<int>();
        /// <summary>
        /// Also works with a null device. All GPU objects are then skipped, the quad buffers stay
        /// null and Blueprint receives nulls. Initialize does nothing. ResetObjects loads the
        /// Blueprint with no save data and resets the post settings.
        /// </summary>
        public BlueprintRenderer(GraphicsDevice graphicsDevice)
        {
            this.Device = graphicsDevice;
            this.Camera = new OrthographicCamera(this.Device);
            this.objectBatches = new List<ObjectBatch>();
            if (this.Device != null)
            {
                this.Batcher = new OverlayRenderer(this.Device, this.Camera);
                this.noiseTexture = this.CreateNoiseTexture(32, 32);
                this.spriteBatch = new BatchRenderer(this.Device);
                this.quadVertices = new VertexBuffer(this.Device, typeof(ColoredVertex), 6, BufferUsage.WriteOnly);
                // The quad spans x from -50 to 59 and y from -80 to 80 at z 0, with normals facing
                // +Z. The full-screen passes translate it to the camera X so it covers the view.
                int num = -50;
                int num2 = 59;
                int num3 = -80;
                int num4 = 80;
                Vector3 normal = new Vector3(0f, 0f, 1f);
                ColoredVertex[] array = new ColoredVertex[]
                {
                        new ColoredVertex(new Vector3((float)num, (float)num3, 0f), normal, Color.White),
                        new ColoredVertex(new Vector3((float)num, (float)num4, 0f), normal, Color.White),
                        new ColoredVertex(new Vector3((float)num2, (float)num4, 0f), normal, Color.White),
                        new ColoredVertex(new Vector3((float)num, (float)num3, 0f), normal, Color.White),
                        new ColoredVertex(new Vector3((float)num2, (float)num4, 0f), normal, Color.White),
                        new ColoredVertex(new Vector3((float)num2, (float)num3, 0f), normal, Color.White)
                };
                this.quadVertices.SetData<ColoredVertex>(array);
                this.quadVertices.SetData<ColoredVertex>(array);
                this.quadBinding = new VertexBufferBinding(this.quadVertices);
                // Indices 0 to 5 map one-to-one onto the six vertices. The full-screen draws here
                // clear Device.Indices and use DrawPrimitives; the index buffer is handed to
                // Blueprint.
                this.quadIndices = new IndexBuffer(this.Device, IndexElementSize.SixteenBits, 6, BufferUsage.WriteOnly);
                this.quadIndices.SetData<short>(new short[]
                {
                        0,
                        1,
                        2,
                        3,
                        4,
                        5
                });
            }
            this.objectRenderer = new Blueprint(this.Device, this.quadVertices, this.quadIndices);
            this.Initialize();
            this.ResetObjects();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Tests the X and Y distance from ZoomCenter and ignores Z. Example: ZoomLevel 5 and
        /// centre (15, 10): the point (18, 14) gives 9 + 16 = 25 ≤ 25, so it is inside.
        /// </summary>
        internal bool IsInZoomArea(Vector3 position)
        {
            if (this.ZoomLevel <= 0f)
            {
                return false;
            }
            if (this.ZoomLevel >= 35f)
            {
                return true;
            }
            float dx = position.X - this.ZoomCenter.X;
            float dy = position.Y - this.ZoomCenter.Y;
            float radiusSquared = this.ZoomLevel * this.ZoomLevel;
            return dx * dx + dy * dy <= radiusSquared;
        }

        /// <summary>
        /// Maps pixel coordinates to fractions of the back buffer. Example: 960, 540 on a 1920x1080
        /// buffer gives (0.5, 0.5).
        /// </summary>
        public Vector2 NormalizeScreenPoint(int X, int Y)
        {
            return new Vector2((float)X / (float)this.Device.PresentationParameters.BackBufferWidth, (float)Y / (float)this.Device.PresentationParameters.BackBufferHeight);
        }

        /// <summary>
        /// Inverse of NormalizeScreenPoint; the pixel position is truncated to whole pixels.
        /// </summary>
        public void SetMousePosition(float X, float Y)
        {
            Microsoft.Xna.Framework.Input.Mouse.SetPosition((int)(X * (float)this.Device.PresentationParameters.BackBufferWidth), (int)(Y * (float)this.Device.PresentationParameters.BackBufferHeight));
        }

        /// <summary>
        /// Keeps only the camera's X offset. The old Blueprint is unloaded and the camera destroyed
        /// before the new ones are made, then the offset is reapplied and OnViewChanged refreshes
        /// the view. Batcher is rebound only when a device exists, since it is only created then.
        /// </summary>
        public void Reinitialize()
        {
            float num = this.Camera.GetOffsetX();
            this.objectRenderer.Unload();
            this.Camera.Destroy();
            this.objectRenderer = new Blueprint(this.Device, this.quadVertices, this.quadIndices);
            this.Camera = new OrthographicCamera(this.Device);
            this.Camera.MoveX(num);
            this.Camera.OnViewChanged();
            if (this.Device != null)
            {
                this.Batcher.SetCamera(this.Camera);
            }
        }

        public RenderQuality GetMode()
        {
            return this.mode;
        }
        /// <summary>
        /// Quality changes go through here. Pass force to rebuild even when the mode is unchanged,
        /// as LoadBlueprint does for the first setup.
        /// </summary>
        public void SetMode(RenderQuality value, bool force = false)
        {
            this.ApplyMode(value, force);
        }
        /// <summary>
        /// Each branch sets sample counts, shadow map size, post-processing, SSAO and shadow flags,
        /// the Effect from the screen manager, IRenderer.DetailLevel and the sceneTarget refresh
        /// interval. Afterwards, the bindings are reloaded for the possibly new Effect, the shadow
        /// texel size is derived and all targets are rebuilt. Example: High with a 2048 base gives
        /// a 2048x2048 shadow map and a texel size of 1/2048.
        /// </summary>
        private void ApplyMode(RenderQuality value, bool force = false)
        {
            if (this.mode == value && !force)
            {
                return;
            }
            this.mode = value;
            // Restarting the counter makes the next sceneTarget refresh happen after a full
            // interval under the new mode.
            this.shadowFrameCounter = 0;
            // Defaults for the sample counts. A value matching no branch keeps these, along with
            // the Effect, sizes and flags from before.
            this.multiSampleCount = 8;
            this.blurSampleCount = 8;
            if (this.mode == RenderQuality.Ultra)
            {
                this.multiSampleCount = 16;
                this.blurSampleCount = 2;
                this.postProcessingEnabled = true;
                // Ultra doubles the base: 4096 normally, 8192 in debug mode.
                this.shadowMapHeight = 2 * this.baseShadowWidth;
                this.shadowMapWidth = 2 * this.baseShadowHeight;
                this.SsaoEnabled = true;
                this.shadowsEnabled = true;

                this.Effect = GameContext.GetCurrent().GetScreenManager().PostEffect();
                IRenderer.DetailLevel = 0;
                this.shadowUpdateInterval = 1;
            }
            else
            {
                if (this.mode == RenderQuality.High)
                {
                    this.multiSampleCount = 8;
                    this.blurSampleCount = 2;
                    this.postProcessingEnabled = true;
                    this.shadowMapHeight = this.baseShadowWidth;
                    this.shadowMapWidth = this.baseShadowHeight;
                    this.SsaoEnabled = true;
                    this.shadowsEnabled = true;
                    this.Effect = GameContext.GetCurrent().GetScreenManager().PostEffect();
                    IRenderer.DetailLevel = 0;
                    this.shadowUpdateInterval = 1;
                }
                else
                {
                    if (this.mode == RenderQuality.Medium)
                    {
                        this.multiSampleCount = 2;
                        this.blurSampleCount = 0;
                        this.postProcessingEnabled = true;
                        this.shadowMapHeight = this.baseShadowWidth;
                        this.shadowMapWidth = this.baseShadowHeight;
                        this.SsaoEnabled = true;
                        this.shadowsEnabled = true;
                        this.Effect = GameContext.GetCurrent().GetScreenManager().PostEffect();
                        IRenderer.DetailLevel = 0;
                        this.shadowUpdateInterval = 1;
                    }
                    else
                    {
                        if (this.mode == RenderQuality.Low)
                        {
                            this.multiSampleCount = 2;
                            this.blurSampleCount = 0;
                            // Low halves the base, to 1024 for 2048, and refreshes sceneTarget
                            // every second frame.
                            this.shadowMapHeight = this.baseShadowWidth >> 1;
                            this.shadowMapWidth = this.baseShadowHeight >> 1;
                            this.postProcessingEnabled = false;
                            this.SsaoEnabled = false;
                            this.shadowsEnabled = true;
                            this.Effect = GameContext.GetCurrent().GetScreenManager().Effect();
                            IRenderer.DetailLevel = 2;
                            this.shadowUpdateInterval = 2;
                        }
                        else
                        {
                            if (this.mode == RenderQuality.Minimal)
                            {
                                this.multiSampleCount = 0;
                                this.blurSampleCount = 0;
                                // Minimal quarters the base, to 512 for 2048, and refreshes
                                // sceneTarget every tenth frame.
                                this.shadowMapHeight = this.baseShadowWidth >> 2;
                                this.shadowMapWidth = this.baseShadowHeight >> 2;
                                this.postProcessingEnabled = false;
                                this.SsaoEnabled = false;
                                this.shadowsEnabled = true;
                                this.Effect = GameContext.GetCurrent().GetScreenManager().Effect();
                                IRenderer.DetailLevel = 2;
                                this.shadowUpdateInterval = 10;
                            }
                            else
                            {
                                if (this.mode == RenderQuality.Disabled)
                                {
                                    this.multiSampleCount = 0;
                                    this.blurSampleCount = 0;
                                    this.shadowsEnabled = false;
                                    this.postProcessingEnabled = false;
                                    this.SsaoEnabled = false;
                                    this.Effect = GameContext.GetCurrent().GetScreenManager().Effect();
                                    IRenderer.DetailLevel = 2;
                                    this.shadowUpdateInterval = 10;
                                }
                            }
                        }
                    }
                }
            }
            // With shadows off only a 128x128 shadow target is built, since Draw then just clears
            // it to white.
            if (!this.shadowsEnabled)
            {
                this.shadowMapHeight = 128;
                this.shadowMapWidth = 128;
            }
            // Bindings must be reloaded before UpdateLayout because the Effect may have changed.
            // The texel size needs the shadow size set above.
            this.LoadEffectBindings();
            this.shadowTexelSize = new Vector2(1f / (float)this.shadowMapWidth, 1f / (float)this.shadowMapHeight);
            this.UpdateLayout();
        }

        private void LoadEffectBindings()
        {
            this.techniques = new TechniqueSet(this.Effect);
            this.parameters = new ParameterSet(this.Effect);
        }

        /// <summary>
        /// Reports the fullscreen resolution, not the back buffer. The blur kernels use it as the
        /// texel step.
        /// </summary>
        public virtual int ViewportWidth
        {
            get { return GameApp.FullscreenResolution.X; }
        }

        public virtual int ViewportHeight
        {
            get { return GameApp.FullscreenResolution.Y; }
        }

        public void UpdateLayout()
        {
            this.RebuildRenderTargets();
        }
        /// <summary>
        /// While a scene is loading, first brings zoom mode in line with the file check below. It
        /// then disposes and recreates every target at the current sizes, so references to the old
        /// targets are no longer usable after this call. Needs Camera and Device to be set.
        /// </summary>
        private void RebuildRenderTargets()
        {
            if (GameApp.IsSceneLoading())
            {
                try
                {
                    // Zoom mode is on when this file's text starts with "enabled". Turning it on
                    // locks the camera target, scales Batcher to 1.2 and updates every IUpdatable
                    // of the last GameSession; turning it off reverses these. Any exception, such
                    // as a missing file, is logged and the rebuild continues.
                    if (System.IO.File.ReadAllText("/sys/class/drm/card0-eDP-1/enabled").StartsWith("enabled"))
                    {
                        if (!OrthographicCamera.TargetLocked)
                        {
                            OrthographicCamera.TargetLocked = true;
                            this.Batcher.Scale = 1.2f;
                            GameSession session = GameContext.GetCurrent().GetEntities().LastOrDefault<GameSession>();
                            if (session != null && session.EnumerateOfType<IUpdatable>() != null)
                            {
                                foreach (IUpdatable current in session.EnumerateOfType<IUpdatable>())
                                {
                                    current.Update();
                                }
                            }
                            Log.Write("Enable Zoom Mode", Log.LogLevel.Info);
                        }
                    }
                    else if (OrthographicCamera.TargetLocked)
                    {
                        OrthographicCamera.TargetLocked = false;
                        this.Batcher.Scale = 1f;
                        GameSession session = GameContext.GetCurrent().GetEntities().LastOrDefault<GameSession>();
                        if (session != null && session.EnumerateOfType<IUpdatable>() != null)
                        {
                            foreach (IUpdatable current2 in session.EnumerateOfType<IUpdatable>())
                            {
                                current2.Update();
                            }
                        }
                        Log.Write("Disable Zoom Mode", Log.LogLevel.Info);
                    }
                }

                catch (Exception ex)
                {
                    Log.Write(ex.ToString(), Log.LogLevel.Error);
                }
            }
            if (this.Batcher != null)
            {
                this.Batcher.RebuildOverlayTarget();
            }
            // The screen and scene targets use the fullscreen resolution rather than the back
            // buffer size.
            int num = GameApp.FullscreenResolution.X;
            int num2 = GameApp.FullscreenResolution.Y;
            // 16:9 as a float. Example: 1920x1080 gives aspectRatioFactor 1920 / (1080 × 1.778) =
            // 1.
            float num4 = 1.77777779f;
            this.aspectRatioFactor = (float)num / ((float)num2 * num4);
            this.inverseAspectRatioFactor = (float)num2 / ((float)num / num4);
            this.Camera.OnViewChanged();
            if (this.shadowMapTarget != null)
            {
                this.shadowMapTarget.Dispose();
            }
            if (this.screenTarget != null)
            {
                this.screenTarget.Dispose();
            }
            if (this.spareTarget != null)
            {
                this.spareTarget.Dispose();
            }
            if (this.sceneTarget != null)
            {
                this.sceneTarget.Dispose();
            }
            // Single-channel float colour plus 24-bit depth, no multisampling, at the size chosen
            // by ApplyMode.
            this.shadowMapTarget = new RenderTarget2D(this.Device, this.shadowMapWidth, this.shadowMapHeight, false, SurfaceFormat.Single, DepthFormat.Depth24, 0, RenderTargetUsage.PlatformContents);
            // The 8-bit stencil here is what the stencil presets act on during the lit pass.
            this.screenTarget = new RenderTarget2D(this.Device, num, num2, false, this.Device.DisplayMode.Format, DepthFormat.Depth24Stencil8, this.multiSampleCount, RenderTargetUsage.PlatformContents);
            // MonoGame clamps MultiSampleCount to the device's most but makes the buffers with the
            // count asked, which the device refuses above its most: ask again at the clamped count.
            if (this.screenTarget.MultiSampleCount != this.multiSampleCount)
            {
                this.screenTarget.Dispose();
                this.screenTarget = new RenderTarget2D(this.Device, num, num2, false, this.Device.DisplayMode.Format, DepthFormat.Depth24Stencil8, this.screenTarget.MultiSampleCount, RenderTargetUsage.PlatformContents);
            }
            this.spareTarget = null;
            // Same size as the screen, with a single float channel and depth, matching the depth
            // values the camera-view DrawShadowMap pass writes into it.
            this.sceneTarget = new RenderTarget2D(this.Device, num, num2, false, SurfaceFormat.Single, DepthFormat.Depth24, GameApp.EnableVsync ? 0 : 0, RenderTargetUsage.PlatformContents);
            // One over the screen size, e.g. 1/1920 by 1/1080, sent as xScreenTexelSize.
            this.screenTexelSize = new Vector2(1f / (float)num, 1f / (float)num2);
        }
        /// <summary>
        /// Disposes the previous Effect only when a different one is given, so passing the current
        /// Effect just reloads the bindings.
        /// </summary>
        public void SetEffect(Effect value)
        {
            if (this.Effect != null && value != this.Effect)
            {
                this.Effect.Dispose();
            }
            this.Effect = value;
            this.LoadEffectBindings();
        }

        /// <summary>
        /// Must run before Draw. It loads the default Block mesh, applies the stored quality with
        /// force (so bindings and targets are always built), picks the blueprint texture by screen
        /// height, and creates one ObjectBatch per ready host slot.
        /// </summary>
        public void LoadBlueprint()
        {
            GameApp.FileStorage.SetEnabled(false);
            IGameHost host = GameContext.GetCurrent().GetScreenManager();
            this.defaultMesh = host.CreateAsset("Block", AnimationData.Type.Idle);
            this.shadowsEnabled = GameContext.GetCurrent().GetSettings().GetBool("shadows", true);
            // The stored quality is cast directly to RenderQuality; the default 3 is High.
            int num = GameContext.GetCurrent().GetSettings().GetInt("quality", 3);
            this.SetMode((RenderQuality)num, true);
            // SetMode has overwritten shadowsEnabled, so the stored setting is applied again here.
            this.shadowsEnabled = this.shadowsEnabled && GameContext.GetCurrent().GetSettings().GetBool("shadows", true);
            // The 1080p texture is used for heights up to 1080, the 4K one above that. Debug mode
            // always uses 4K.
            if (GameApp.FullscreenResolution.Y <= 1080)
            {
                this.blueprintTexture = host.LoadSettings("Textures/Blueprint_Skewed_1080p");
            }
            else
            {
                this.blueprintTexture = host.LoadSettings("Textures/Blueprint_Skewed_4K");
            }
            if (GameContext.GetCurrent().GetDebugMode())
            {
                this.blueprintTexture = host.LoadSettings("Textures/Blueprint_Skewed_4K");
            }
            // The batch list is rebuilt from scratch. QueueObject indexes it by GetRenderOrder, so
            // that value must stay within the slot count.
            this.objectBatches.Clear();
            for (int i = 0; i < host.ReadyCount(); i++)
            {
                MeshNode mesh = host.FindSlot(i);
                this.objectBatches.Add(new ObjectBatch(this, mesh));
            }
        }

        /// <summary>
        /// Releases the GPU objects owned here and asks Batcher and objectRenderer to release
        /// theirs. It calls Dispose on the quad buffers, sprite batch and targets directly, so it
        /// assumes a device was present and the targets were built.
        /// </summary>
        public void DisposeBuffers()
        {
            this.quadIndices.Dispose();
            this.quadVertices.Dispose();
            this.spriteBatch.Dispose();
            this.shadowMapTarget.Dispose();
            this.screenTarget.Dispose();
            this.Batcher.DisposeResources();
            this.objectRenderer.DisposeBuffers();
        }

        /// <summary>
        /// Loads the Blueprint with no save code and returns the post effects to rest.
        /// </summary>
        public void ResetObjects()
        {
            this.objectRenderer.Load((SaveCode)null, true);
            this.ResetSettings();
        }

        /// <summary>
        /// Each call eases the post effects 5% toward rest: blur scale and start, tint, distortion
        /// scale and camera angle shrink toward zero, while BlurEnd converges on 33. Example:
        /// BlurEnd 43 becomes 43 × 0.95 + 1.65 = 42.5. The tint toggle is switched off at once.
        /// </summary>
        public void FadeOut()
        {
            this.BlurScale = this.BlurScale * 0.95f;
            this.BlurStart = this.BlurStart * 0.95f;
            this.PostProcessTint *= 0.95f;
            this.DistortionScale = this.DistortionScale * 0.95f;
            CameraBase camera = this.Camera;
            camera.SetAngle(camera.GetAngle() * 0.95f);
            this.PostProcessEnabled = false;
            this.BlurEnd = this.BlurEnd * 0.95f + 1.65f;
        }

        /// <summary>
        /// Rest values for the post effects and camera angle. DistortionAmount becomes 2 here, not
        /// the field's initial 1.
        /// </summary>
        public void ResetSettings()
        {
            this.DistortionEnabled = false;
            this.BlurStart = 0f;
            this.BlurScale = 0f;
            this.DistortionScale = 0f;
            this.PostProcessEnabled = false;
            this.PostProcessTint = Vector3.Zero;
            this.DistortionAmount = 2f;
            this.ZoomLevel = 0f;
            this.Camera.SetAngle(0f);
            this.BlurEnd = 33f;
        }

        /// <summary>
        /// Runs once per Draw. Until a setter has marked IsDirty, it takes the Blueprint's light
        /// direction outright and moves power, colour and fog 10% of the way toward its values.
        /// Example: power 0.4 heading to 0.9 becomes 0.45, then 0.495.
        /// </summary>
        private void UpdateLighting()
        {
            if (!this.IsDirty)
            {
                this.lightDirection = this.objectRenderer.GetLightDirection();
                this.lightPower = 0.9f * this.lightPower + 0.1f * this.objectRenderer.GetLightPower();
                this.lightColor = 0.9f * this.lightColor + 0.1f * this.objectRenderer.GetLightColor();
                this.fogAmount = 0.9f * this.fogAmount + 0.1f * this.objectRenderer.GetFogAmount();
            }
        }

        /// <summary>
        /// Builds an orthographic light view that looks along the light direction at a point 5
        /// units right of the camera X and half of yTop up, shifted 1.5 left. The box width and
        /// depth scale with the light's X component and the screen aspect. The projected world
        /// origin is then snapped to whole shadow texels, so the shadow map shifts in texel steps
        /// as the camera moves.
        /// </summary>
        private Matrix ComputeLightMatrix(float yTop)
        {
            // A yTop of 0 from the game mode falls back to 18, putting the centre at height 9.
            if (yTop == 0f)
            {
                yTop = 18f;
            }
            bool flag = GameContext.GetCurrent().GetRenderer().IsOverlayActive();
            // The extra box height grows with zoom, capped at 23. ZoomLevel 12 gives 10, for a
            // height of 35. An active overlay fixes it at 20.
            float num = Math.Min(23f, this.ZoomLevel / 1.2f);
            if (flag)
            {
                num = 20f;
            }
            Vector3 vector = this.lightDirection;
            Vector3 vector2 = new Vector3(this.Camera.GetPosition().X + 5f, yTop / 2f, 0f);
            float num2 = -4.5f;
            float num3 = 32f;
            // Example: an aspect factor of 1.333 raises the far plane from 32 to 32 + 1.333 / 3 ×
            // 30 ≈ 45.3.
            if (this.aspectRatioFactor >= 1f)
            {
                num3 += this.aspectRatioFactor / 3f * 30f;
            }
            // With the default light X of -0.5: near = -4.5 - 0.5 / 3 × 7 ≈ -5.67, far grows by
            // about 3.33, and width = 42 - 3.33 ≈ 38.67.
            float zNearPlane = num2 - Math.Abs(vector.X) / 3f * 7f;
            float zFarPlane = num3 + Math.Abs(vector.X) / 3f * 20f;
            float width = 42f - Math.Abs(vector.X) / 3f * 20f;
            if (this.aspectRatioFactor >= 1f)
            {
                width *= this.aspectRatioFactor;
            }
            Matrix matrix = Matrix.CreateOrthographic(width, 25f + num, zNearPlane, zFarPlane);
            Matrix result = Matrix.CreateLookAt(vector2 - 10f * vector - new Vector3(1.5f, 0f, 0f), vector2 - new Vector3(1.5f, 0f, 0f), new Vector3(0f, 1f, 0f)) * matrix;
            // Projects the world origin, converts it to shadow texels using half the width,
            // rounds, and turns the rounding error back into clip units as a translation. Example:
            // width 2048 and x 0.10002 give 102.42 texels, so the shift is -0.42 / 1024. The width
            // is used for the Y axis as well.
            Vector3 vector3 = Vector3.Transform(Vector3.Zero, result);
            vector3 *= (float)this.shadowMapWidth / 2f;
            Vector2 vector4 = new Vector2((float)Math.Round((double)vector3.X), (float)Math.Round((double)vector3.Y)) - new Vector2(vector3.X, vector3.Y);
            vector4 /= (float)this.shadowMapWidth / 2f;
            Matrix matrix2 = Matrix.CreateTranslation(new Vector3(vector4.X, vector4.Y, 0f));
            result *= matrix2;
            return result;
        }

        /// <summary>
        /// On a Zoom press, toggles OrthographicCamera.TargetLocked. While a scene is loading it
        /// also updates every IUpdatable first, and sets Batcher.Scale to 1 or 1.2, the same values
        /// the file check in RebuildRenderTargets uses.
        /// </summary>
        private void HandleZoomInput()
        {
            if (GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.Zoom, false, false, (Controller)null))
            {
                if (GameApp.IsSceneLoading())
                {
                    // With no GameSession the null-conditional falls back to an empty sequence, so
                    // nothing is updated.
                    foreach (IUpdatable current in GameContext.GetCurrent().GetEntities().LastOrDefault<GameSession>()?.EnumerateOfType<IUpdatable>() ?? Enumerable.Empty<IUpdatable>())
                    {
                        current.Update();
                    }
                }
                if (OrthographicCamera.TargetLocked)
                {
                    OrthographicCamera.TargetLocked = false;
                    if (GameApp.IsSceneLoading())
                    {
                        this.Batcher.Scale = 1f;
                        return;
                    }
                }
                else
                {
                    OrthographicCamera.TargetLocked = true;
                    if (GameApp.IsSceneLoading())
                    {
                        this.Batcher.Scale = 1.2f;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters. Camera and lighting update before the matrices are built. PrepareObjects
        /// empties last frame's batches before the game mode queues this frame's. The shadow map is
        /// drawn before DrawShadowedScene binds it. With bDontApplyFilters (the default) or
        /// post-processing on, the lit scene goes to screenTarget and PostProcess composites it
        /// into oOutputTarget; otherwise it is drawn straight into oOutputTarget.
        /// </summary>
        public void Draw(RenderTarget2D oOutputTarget, TrackMap cGameplayState, IRenderable cGameModeManager, GameTime dGameTime, bool bDontApplyFilters = true)
        {
            this.HandleZoomInput();
            cGameModeManager.OnBeginFrame(this);
            this.Camera.Update(this, cGameplayState, dGameTime);
            this.UpdateLighting();
            this.viewProjection = this.Camera.GetViewMatrix() * this.Camera.GetProjection();
            this.lightViewProjection = this.ComputeLightMatrix(cGameModeManager.GetCameraZoom());
            this.PrepareObjects(cGameModeManager, dGameTime);
            this.Device.DepthStencilState = DepthStencilState.Default;
            this.Device.SamplerStates[0] = SamplerState.LinearWrap;
            this.Device.RasterizerState = RasterizerState.CullNone;
            // The light-view pass fills shadowMapTarget, or just clears it to white (far) when
            // shadows are off.
            this.Device.SetRenderTarget(this.shadowMapTarget);
            if (this.shadowsEnabled)
            {
                this.DrawShadowMap(cGameModeManager, dGameTime);
            }
            else
            {
                this.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1f, 0);
            }
            // Flags to callers that the camera-view depth pass may be running.
            this.IsRenderingScene = true;
            this.shadowFrameCounter++;
            this.Device.SetRenderTarget(this.sceneTarget);
            // At interval 1 this runs every frame, at 2 every other frame. viewProjection is
            // swapped in so DrawShadowMap writes camera-view depth into sceneTarget, then the
            // light matrix is restored for the lit pass.
            if (this.shadowFrameCounter == this.shadowUpdateInterval)
            {
                Matrix savedLightViewProjection = this.lightViewProjection;
                this.lightViewProjection = this.viewProjection;
                this.DrawShadowMap(cGameModeManager, dGameTime);
                this.lightViewProjection = savedLightViewProjection;
                this.shadowFrameCounter = 0;
                // Recording where Vector3.One projected at refresh time lets xDepthOffset report
                // how far the view has moved since sceneTarget was drawn.
                this.lastDepthOrigin = this.Camera.ToViewProjection(Vector3.One);
            }
            this.IsRenderingScene = false;
            this.Device.SetRenderTarget(this.postProcessingEnabled || bDontApplyFilters ? this.screenTarget : oOutputTarget);
            // The stencil is cleared to 1, which the Equal and Less presets compare against.
            this.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, this.BackgroundColor, 1f, 1);
            this.Device.DepthStencilState = this.ReferenceOneState;
            this.DrawShadowedScene(cGameModeManager, dGameTime);
            this.DrawEffects(cGameModeManager, dGameTime);
            // RenderPostPass and RenderSprites run only while GameContext.EnableAudio is set.
            if (GameContext.EnableAudio)
            {
                cGameModeManager.RenderPostPass(this.Batcher, dGameTime);
            }
            this.PostProcess(oOutputTarget, cGameModeManager, dGameTime, true);
            if (GameContext.EnableAudio)
            {
                cGameModeManager.RenderSprites(this.Batcher, dGameTime);
            }
        }
        /// <summary>
        /// Does something only after RequestScreenshot has stored a callback. It reads the stored
        /// rectangle from the back buffer on the calling thread and clears the callback, so each
        /// request fires once, then encodes on a thread-pool task. The callback runs on that task
        /// and receives null if encoding throws.
        /// </summary>
        public void CaptureScreenshot()
        {
            if (this.screenshotCallback != null)
            {
                Color[] pixels = new Color[this.screenshotRect.Width * this.screenshotRect.Height];
                this.Device.GetBackBufferData<Color>(new Rectangle?(this.screenshotRect), pixels, 0, this.screenshotRect.Width * this.screenshotRect.Height);
                Action<byte[]> callback = this.screenshotCallback;
                this.screenshotCallback = null;
                Task.Run(() =>
                             {
                                 byte[] array = null;
                                 try
                                 {
                                     array = this.EncodeScreenshot(pixels, this.screenshotRect, this.screenshotImageWidth, this.screenshotImageHeight);
                                 }
                                 catch (Exception)
                                 {
                                     callback(null);
                                     return;
                                 }
                                 callback(array);
                             });

            }
        }

        /// <summary>
        /// The game mode draws its own effects here, after the lit objects and before
        /// post-processing.
        /// </summary>
        private void DrawEffects(IRenderable cGameModeManager, GameTime dGameTime)
        {
            cGameModeManager.RenderScene(this);
        }

        /// <summary>
        /// Copies a target opaquely at its own size to the top-left corner, then resets depth,
        /// sampler and rasterizer state after the sprite batch. The rasterizer is left at
        /// CullCounterClockwise.
        /// </summary>
        public void DrawTexture(RenderTarget2D texture)
        {
            this.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            this.spriteBatch.Draw(texture, new Rectangle(0, 0, texture.Width, texture.Height), Color.White);
            this.spriteBatch.End();
            this.Device.DepthStencilState = DepthStencilState.Default;
            this.Device.SamplerStates[0] = SamplerState.LinearWrap;
            this.Device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Computes a back-buffer rectangle that bounds the visible scene items and stores it, with
        /// the callback and output size, for the next CaptureScreenshot. Each item contributes its
        /// position plus the first model frame's min and max corners, projected to clip space.
        /// Characters whose min corner falls at or beyond -0.7 or 0.8 in X are left out. When no
        /// items are found or the rectangle is empty, only an error is logged.
        /// </summary>
        public void RequestScreenshot(Action<byte[]> onComplete, int targetWidth, int targetHeight, float aspectRatioLimit = 0f)
        {
            List<ISceneItem> visObjects = new List<ISceneItem>();
            GameSession lastSession = GameContext.GetCurrent().GetEntities().Last<GameSession>();
            AreaQuery frustum = this.Camera.GetWorldBounds();
            lastSession.GetSelector().Filter(delegate(IEntity entity)
                                     {
                                         ISceneItem item;
                                         if (ObjectLookup.TryCast<ISceneItem, IEntity>(entity, out item))
                                         {
                                             visObjects.Add(item);
                                         }
                                         return true;
                                     }, ref frustum);
            if (visObjects.Count > 0)
            {
                // A margin of 6.5% of the screen, added on every side after conversion to screen
                // fractions.
                float num = 0.065f;
                // The bounds start from the first item's projected position, then widen for every
                // corner accepted below.
                Vector3 vector = this.Camera.ToViewProjection(visObjects[0].GetPosition());
                float num2 = vector.X;
                float num3 = vector.Y;
                float num4 = num2;
                float num5 = num3;
                foreach (ISceneItem current in visObjects)
                {
                    Vector3 vector2 = this.Camera.ToViewProjection(current.GetPosition() + current.GetModel().GetFrames()[0].GetBoundsMin());
                    if (!(current is Character) || (!(vector2.X <= -0.7f) && !(vector2.X >= 0.8f)))
                    {
                        if (vector2.X > num2)
                        {
                            num2 = vector2.X;
                        }
                        if (vector2.X < num4)
                        {
                            num4 = vector2.X;
                        }
                        if (vector2.Y > num3)
                        {
                            num3 = vector2.Y;
                        }
                        if (vector2.Y < num5)
                        {
                            num5 = vector2.Y;
                        }
                        vector2 = this.Camera.ToViewProjection(current.GetPosition() + current.GetModel().GetFrames()[0].GetBoundsMax());
                        if (vector2.X > num2)
                        {
                            num2 = vector2.X;
                        }
                        if (vector2.X < num4)
                        {
                            num4 = vector2.X;
                        }
                        if (vector2.Y > num3)
                        {
                            num3 = vector2.Y;
                        }
                        if (vector2.Y < num5)
                        {
                            num5 = vector2.Y;
                        }
                    }
                }
                // Converts clip coordinates (-1..1, Y up) to screen fractions (0..1, Y down).
                // Example: a clip Y range of -0.2..0.6 becomes 0.4..0.8, so top = 1 - 0.8 = 0.2
                // and bottom = 1 - 0.4 = 0.6.
                num4 += 1f;
                num4 /= 2f;
                num5 += 1f;
                num5 /= 2f;
                num2 += 1f;
                num2 /= 2f;
                num3 += 1f;
                num3 /= 2f;
                float num6 = num5;
                num5 = 1f - num3;
                num3 = 1f - num6;
                num4 -= num;
                num2 += num;
                num5 -= num;
                num3 += num;
                num4 = MathHelper.Clamp(num4, 0f, 1f);
                num5 = MathHelper.Clamp(num5, 0f, 1f);
                num2 = MathHelper.Clamp(num2, 0f, 1f);
                num3 = MathHelper.Clamp(num3, 0f, 1f);
                int backBufferWidth = this.Device.PresentationParameters.BackBufferWidth;
                int backBufferHeight = this.Device.PresentationParameters.BackBufferHeight;
                num4 *= (float)backBufferWidth;
                num2 *= (float)backBufferWidth;
                num5 *= (float)backBufferHeight;
                num3 *= (float)backBufferHeight;
                // With an aspect limit, the shorter side is padded equally at both ends until
                // width / height equals the limit. Example: an 800x200 rectangle with limit 2
                // needs height 400, so 100 is added above and below.
                if (aspectRatioLimit != 0f)
                {
                    float num7 = (num2 - num4) / (num3 - num5);
                    if (num7 > aspectRatioLimit)
                    {
                        float num8 = ((num2 - num4) / aspectRatioLimit - (num3 - num5)) / 2f;
                        if (num5 >= num8)
                        {
                            num5 -= num8;
                        }
                        else
                        {
                            // Padding that would pass the near edge moves to the far side.
                            // Example: top at 30 with padding 100 puts the top at 0 and gives the
                            // bottom 170, keeping the 200 total. The far side is then clamped to
                            // the buffer.
                            num8 += num8 - num5;
                            num5 = 0f;
                        }
                        if (num3 + num8 <= (float)backBufferHeight)
                        {
                            num3 += num8;
                        }
                        else
                        {
                            num3 = (float)backBufferHeight;
                        }
                    }
                    else
                    {
                        if (num7 < aspectRatioLimit)
                        {
                            float num9 = ((num3 - num5) * aspectRatioLimit - (num2 - num4)) / 2f;
                            if (num4 >= num9)
                            {
                                num4 -= num9;
                            }
                            else
                            {
                                num9 += num9 - num4;
                                num4 = 0f;
                            }
                            if (num2 + num9 <= (float)backBufferWidth)
                            {
                                num2 += num9;
                            }
                            else
                            {
                                num2 = (float)backBufferWidth;
                            }
                        }
                    }
                }
                // Casting to int truncates the fractional pixel edges.
                Rectangle rectangle = new Rectangle((int)num4, (int)num5, (int)(num2 - num4), (int)(num3 - num5));
                if (rectangle.Width > 0 && rectangle.Height > 0)
                {
                    this.screenshotCallback = onComplete;
                    this.screenshotRect = rectangle;
                    this.screenshotImageWidth = targetWidth;
                    this.screenshotImageHeight = targetHeight;
                    return;
                }
                Log.Write("Invalid rectangle format for screenshot " + rectangle.ToString(), Log.LogLevel.Error);
                return;
            }
            Log.Write("No sreenshot items found", Log.LogLevel.Error);
        }

        /// <summary>
        /// Box-downsamples the captured RGB pixels to iNewWidth x iNewHeight and writes them row by
        /// row as RGBA bytes with alpha 255. It keeps the raw pixels for RestoreScreenshotPixels,
        /// then returns the new width as two little-endian bytes followed by the data read from a
        /// CipherStream opened over the RGBA bytes in compress mode.
        /// </summary>
        private byte[] EncodeScreenshot(Color[] oColor, Rectangle oRectangle, int iNewWidth, int iNewHeight)
        {
            byte[] array = new byte[iNewWidth * iNewHeight * 4];
            // Source pixels per output pixel on each axis. The box is that ratio rounded, with a
            // minimum of 1. Example: 800x400 down to 200x100 gives a 4x4 box and a weight of 1/16.
            Vector2 vector = new Vector2((float)oRectangle.Width, (float)oRectangle.Height) / new Vector2((float)iNewWidth, (float)iNewHeight);
            GridPoint2 sampleSize = new GridPoint2(Math.Max(1, (int)(vector.X + 0.5f)), Math.Max(1, (int)(vector.Y + 0.5f)));
            float num = 1f / (float)(sampleSize.X * sampleSize.Y);
            for (int i = 0; i < iNewWidth; i++)
            {
                for (int j = 0; j < iNewHeight; j++)
                {
                    // Each output pixel samples a box starting at its rounded source position.
                    GridPoint2 origin = new GridPoint2((int)((float)i * vector.X + 0.5f), (int)((float)j * vector.Y + 0.5f));
                    Vector4 zero = Vector4.Zero;
                    for (int k = 0; k < sampleSize.Y; k++)
                    {
                        for (int l = 0; l < sampleSize.X; l++)
                        {
                            int num2 = l + origin.X;
                            int num3 = k + origin.Y;
                            // Box samples beyond the rectangle's right or bottom edge are not
                            // read. The source array is row-major at the rectangle's width.
                            if (num2 < oRectangle.Width && num3 < oRectangle.Height)
                            {
                                Color color = oColor[num2 + num3 * oRectangle.Width];
                                zero.X += (float)color.R;
                                zero.Y += (float)color.G;
                                zero.Z += (float)color.B;
                            }
                        }
                    }
                    zero.X *= num;
                    zero.Y *= num;
                    zero.Z *= num;
                    zero.W = 255f;
                    // Output is row-major RGBA, so pixel (i, j) starts at byte 4 × (width × j +
                    // i).
                    int num4 = 4 * (iNewWidth * j + i);
                    array[num4] = (byte)zero.X;
                    array[num4 + 1] = (byte)zero.Y;
                    array[num4 + 2] = (byte)zero.Z;
                    array[num4 + 3] = (byte)zero.W;
                }
            }
            this.screenshotWidth = oRectangle.Width;
            this.screenshotHeight = oRectangle.Height;
            this.screenshotPixels = oColor;
            CipherStream encodedStream = new CipherStream(new System.IO.MemoryStream(array), System.IO.Compression.CompressionMode.Compress);
            byte[] array2 = new byte[array.Length + 2];
            // Width 300 is stored as the bytes 44 and 1.
            array2[0] = (byte)(iNewWidth & 255);
            array2[1] = (byte)(iNewWidth >> 8 & 255);
            int num5 = 2;
            int num6;
            do
            {
                // Reads until the stream returns 0, then trims the buffer to the header plus the
                // bytes actually read.
                num6 = encodedStream.Read(array2, num5, int.MaxValue);
                num5 += num6;
            }
            while (num6 > 0);
            byte[] array3 = array2.Take(num5).ToArray<byte>();
            return array3;
        }

        /// <summary>
        /// Writes the last encoded screenshot's raw pixels into the top-left of the given target at
        /// their captured size. Does nothing before any screenshot has been encoded.
        /// </summary>
        public void RestoreScreenshotPixels(RenderTarget2D repeatTarget)
        {
            if (this.screenshotPixels == null)
            {
                return;
            }
            this.Device.SetRenderTarget(repeatTarget);
            repeatTarget.SetData<Color>(0, new Rectangle?(new Rectangle(0, 0, this.screenshotWidth, this.screenshotHeight)), this.screenshotPixels, 0, this.screenshotPixels.Length);
        }

        /// <summary>
        /// Runs the Distort technique over a given texture into whatever target is currently set.
        /// Distortion offset and tint are off, blur scale is 1, and the blur kernel uses
        /// distortionValue as its sigma. The quad is drawn at the camera X with depth off and
        /// opaque blending. This also recomputes viewProjection, and does nothing without an
        /// Effect.
        /// </summary>
        public void DrawBlurredShadow(RenderTarget2D texture, float distortionValue)
        {
            if (this.Effect == null)
            {
                return;
            }
            this.Device.DepthStencilState = this.DepthDisabledState;
            VertexBufferExtensions.SetOneVertexBuffer(this.Device, this.quadBinding);
            this.Device.Indices = null;
            this.Effect.CurrentTechnique = this.techniques.DistortTechnique;
            this.parameters.ScreenTextureParameter.SetValue(texture);
            this.parameters.DistortionScaleParameter.SetValue(0f);
            this.parameters.DistortionUniform.SetValue(1f);
            this.parameters.PostProcessColor.SetValue(Vector3.Zero);
            this.parameters.ScreenTexelSizeParameter.SetValue(this.screenTexelSize);
            this.viewProjection = this.Camera.GetViewMatrix() * this.Camera.GetProjection();
            Matrix world = Matrix.CreateTranslation(new Vector3(this.Camera.GetPosition().X, 0f, 0f));
            Matrix worldViewProjection = world * this.viewProjection;
            this.parameters.MapCenter.SetValue(new Vector3(this.Camera.GetOffsetX() + 4f, 10f, 0f));
            this.parameters.World.SetValue(world);
            this.parameters.WorldViewProjection.SetValue(worldViewProjection);
            this.parameters.BlurScaleParameter.SetValue(1f);
            this.SetBlurParameters(1f / (float)this.ViewportWidth, 1f / (float)this.ViewportHeight, distortionValue);
            this.Effect.CurrentTechnique.Passes[0].Apply();
            this.Device.BlendState = BlendState.Opaque;
            this.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
        }

        /// <summary>
        /// Returns exp(-x² / 2σ²) scaled by 1 / sqrt(2πσ). Only the ratios between weights matter,
        /// because SetBlurParameters divides by their sum.
        /// </summary>
        private float Gaussian(float x, float sigma)
        {
            return (float)(1.0 / Math.Sqrt(6.2831853071795862 * (double)sigma) * Math.Exp((double)(-(x * x) / (2f * sigma * sigma))));
        }

        /// <summary>
        /// Fills the shader's sample arrays. Slot 0 is the centre. Each ring at distance s uses
        /// four slots at ±(dx, dy)·s and ±(-dx, dy)·s, so samples run along both diagonals, all
        /// weighted Gaussian(s). The array length comes from the parameter's element count.
        /// Example: 9 elements give the centre plus two rings.
        /// </summary>
        private void SetBlurParameters(float dx, float dy, float sigma)
        {
            EffectParameter sampleWeights = this.parameters.SampleWeights;
            EffectParameter sampleOffsets = this.parameters.SampleOffsets;
            int count = sampleWeights.Elements.Count;
            float[] array = new float[count];
            Vector2[] array2 = new Vector2[count];
            array[0] = this.Gaussian(0f, sigma);
            array2[0] = new Vector2(0f);
            float num = array[0];
            for (int i = 0; i < count / 4; i++)
            {
                float num2 = this.Gaussian((float)(i + 1), sigma);
                array[i * 4 + 1] = num2;
                array[i * 4 + 2] = num2;
                array[i * 4 + 3] = num2;
                array[i * 4 + 4] = num2;
                num += num2 * 4f;
                float s = (float)(i + 1);
                Vector2 vector = new Vector2(dx, dy) * s;
                Vector2 vector2 = new Vector2(-dx, dy) * s;
                array2[i * 4 + 1] = vector;
                array2[i * 4 + 2] = -vector;
                array2[i * 4 + 3] = vector2;
                array2[i * 4 + 4] = -vector2;
            }
            // Normalising makes the weights sum to 1, so the blur keeps overall brightness
            // whatever sigma is.
            for (int j = 0; j < array.Length; j++)
            {
                array[j] /= num;
            }
            sampleWeights.SetValue(array);
            sampleOffsets.SetValue(array2);
        }

        /// <summary>
        /// Composites screenTarget into oOutputTarget. The lamps-post technique is used when the
        /// quality mode enables post-processing, the plain lamps technique otherwise. All post
        /// uniforms and the blur kernel are set, the target is cleared to black, and
        /// objectRenderer.Present then draws the final result.
        /// </summary>
        private void PostProcess(RenderTarget2D oOutputTarget, IRenderable cGameModeManager, GameTime dGameTime, bool composite)
        {
            this.Device.DepthStencilState = this.DepthDisabledState;
            this.Device.SetRenderTarget(oOutputTarget);
            VertexBufferExtensions.SetOneVertexBuffer(this.Device, this.quadBinding);
            this.Device.Indices = null;
            this.Device.BlendState = BlendState.NonPremultiplied;
            this.Device.DepthStencilState = DepthStencilState.None;
            Matrix world = Matrix.CreateTranslation(new Vector3(this.Camera.GetPosition().X, 0f, 0f));
            Matrix worldViewProjection = world * this.viewProjection;
            if (this.postProcessingEnabled)
            {
                this.Effect.CurrentTechnique = this.techniques.PostProcessLampsTechnique;
            }
            else
            {
                this.Effect.CurrentTechnique = this.techniques.LampsInstancedTechnique;
            }
            this.parameters.ScreenTextureParameter.SetValue(this.screenTarget);
            this.parameters.ScreenTexelSizeParameter.SetValue(this.screenTexelSize);
            this.parameters.DistortionScaleParameter.SetValue(0.003f * this.DistortionScale);
            this.parameters.DistortionUniform.SetValue(this.DistortionEnabled ? 1f : 0f);
            this.parameters.PostProcessColor.SetValue(this.PostProcessTint);
            this.parameters.PostProcessColorUniform.SetValue(this.PostProcessEnabled ? 1f : 0f);
            this.parameters.MapCenter.SetValue(new Vector3(this.Camera.GetOffsetX() + 4f, 10f, 0f));
            this.parameters.BlurScaleParameter.SetValue((this.BlurScale < this.minBlurScale) ? this.minBlurScale : this.BlurScale);
            // Example: BlurStart 5 gives a start of 16. While an overlay is active the start is
            // fixed at 30.
            this.parameters.BlurStartParameter.SetValue(GameContext.GetCurrent().GetRenderer().IsOverlayActive() ? 30f : (21f - this.BlurStart));
            this.parameters.BlurEndParameter.SetValue(this.BlurEnd);
            // Wrapping time at an hour keeps the float small enough to keep fractional seconds
            // precise.
            this.parameters.TimeParameter.SetValue((float)this.GameTime.TotalGameTime.TotalSeconds % 3600f);
            world = Matrix.Identity;
            worldViewProjection = this.viewProjection;
            this.parameters.World.SetValue(world);
            this.parameters.WorldViewProjection.SetValue(worldViewProjection);
            this.SetBlurParameters(1f / (float)this.ViewportWidth, 1f / (float)this.ViewportHeight, this.DistortionAmount);
            this.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1f, 0);
            this.objectRenderer.Present(this, cGameModeManager, composite);
        }

        /// <summary>
        /// Clears colour to white and depth to 1, points every technique slot at a depth-only
        /// technique (instanced and textured meshes get their own variants), and draws the same
        /// object set as the lit pass. Draw uses it for both the light-view shadow map and the
        /// camera-view sceneTarget.
        /// </summary>
        private void DrawShadowMap(IRenderable cGameModeManager, GameTime dGameTime)
        {
            this.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1f, 0);
            this.vertexColorTechnique = this.techniques.ShadowMapTechnique;
            this.vertexColorRadiusTechnique = this.techniques.ShadowMapTechnique;
            this.waterTechnique = this.techniques.ShadowMapTechnique;
            this.shadowedTechnique = this.techniques.ShadowMapTechnique;
            this.shadowedRadiusTechnique = this.techniques.ShadowMapTechnique;
            this.instancedTechnique = this.techniques.ShadowMapInstancedCompositeTechnique;
            this.blueprintTechnique = this.techniques.ShadowMapTechnique;
            this.texturedTechnique = this.techniques.ShadowMapTexturedTechnique;
            this.Device.BlendState = BlendState.Opaque;
            this.DrawSceneObjects(cGameModeManager, dGameTime);
        }

        /// <summary>
        /// Fills the technique slots with the lit variants, including water and blueprint-radius
        /// ones, and draws the scene with non-premultiplied blending under ReferenceOneState.
        /// </summary>
        private void DrawShadowedScene(IRenderable cGameModeManager, GameTime dGameTime)
        {
            this.vertexColorTechnique = this.techniques.ShadowedVertexColorTechnique;
            this.vertexColorRadiusTechnique = this.techniques.ShadowedVertexColorBlueprintRadiusTechnique;
            this.waterTechnique = this.techniques.ShadowedVertexColorWaterTechnique;
            this.instancedTechnique = this.techniques.ShadowedInstancedCompositeTechnique;
            this.shadowedTechnique = this.techniques.ShadowedTechnique;
            this.shadowedRadiusTechnique = this.techniques.ShadowedBlueprintRadiusTechnique;
            this.blueprintTechnique = this.techniques.ShadowedBlueprintTechnique;
            this.texturedTechnique = this.techniques.ShadowedTexturedTechnique;
            this.Device.BlendState = BlendState.NonPremultiplied;
            this.Device.DepthStencilState = this.ReferenceOneState;
            this.DrawSceneObjects(cGameModeManager, dGameTime);
        }

        /// <summary>
        /// Empties last frame's batches before the game mode queues this frame's deferred objects.
        /// </summary>
        private void PrepareObjects(IRenderable cGameModeManager, GameTime dGameTime)
        {
            this.ClearDirtyObjects();
            cGameModeManager.ProcessDeferred(this, dGameTime);
        }

        /// <summary>
        /// Binds the frame-wide uniforms while making each of four techniques current, then draws
        /// in a fixed order: game-mode finalizers, the blueprint overlay, the queued batches, and
        /// the game-mode overlays. DrawShadowMap and DrawShadowedScene both use it, so the slots
        /// decide which pass it renders.
        /// </summary>
        private void DrawSceneObjects(IRenderable cGameModeManager, GameTime dGameTime)
        {
            this.ApplyTechniqueParameters(dGameTime, this.blueprintTechnique);
            this.ApplyTechniqueParameters(dGameTime, this.texturedTechnique);
            this.ApplyTechniqueParameters(dGameTime, this.vertexColorTechnique);
            this.ApplyTechniqueParameters(dGameTime, this.shadowedTechnique);
            cGameModeManager.ApplyFinalizers(this, dGameTime);
            this.DrawBlueprintOverlay(cGameModeManager, dGameTime);
            this.DrawObjects(dGameTime);
            cGameModeManager.DrawOverlays(this, dGameTime);
        }

        /// <summary>
        /// Records the camera position as the anchor when zoom is exactly 1, and otherwise draws
        /// nothing while ZoomLevel is 0 or less. It draws the camera-X quad with the blueprint
        /// technique and texture. Three points near the camera's whole-unit offset at height 10 are
        /// projected to place the pattern and size it on screen.
        /// </summary>
        private void DrawBlueprintOverlay(IRenderable cGameModeManager, GameTime dGameTime)
        {
            float radiusPercentage = this.Camera.GetZoom();
            if (radiusPercentage == 1f)
            {
                this.blueprintAnchor = this.Camera.GetPosition();
            }
            if (this.ZoomLevel <= 0f)
            {
                return;
            }
            VertexBufferExtensions.SetOneVertexBuffer(this.Device, this.quadBinding);
            this.Device.Indices = null;
            this.ApplyBlueprintParameters(this.blueprintTechnique);
            this.parameters.BlueprintTextureParameter.SetValue(this.blueprintTexture.GetTexture());
            if (this.parameters.BlueprintTextureOffset != null)
            {
                this.parameters.BlueprintTextureOffset.SetValue(this.blueprintTexture.GetTextureOffset());
            }
            if (this.parameters.BlueprintTextureSize != null)
            {
                this.parameters.BlueprintTextureSize.SetValue(this.blueprintTexture.GetTextureSize());
            }
            if (this.parameters.BlueprintTextureMax != null)
            {
                this.parameters.BlueprintTextureMax.SetValue(this.blueprintTexture.GetTextureMax());
            }
            Matrix matrix = Matrix.CreateTranslation(new Vector3(this.Camera.GetPosition().X, 0f, 0f));
            Matrix worldViewProjection = matrix * this.viewProjection;
            Vector3 vector = new Vector3((float)((int)this.Camera.GetOffsetX()), 10f, 0f);
            Vector3 vector2 = this.Camera.ToViewProjection(vector);
            Vector3 vector3 = this.Camera.ToViewProjection(vector + new Vector3(-1f, -5f, 0f));
            Vector3 vector4 = this.Camera.ToViewProjection(vector + new Vector3(5f, -1f, 0f));
            // Half the clip-space distance of a 5-unit step down and a 5-unit step right converts
            // those steps into screen fractions, which become the pattern cell size.
            float y = (vector2.Y - vector3.Y) / 2f;
            float x = (vector4.X - vector2.X) / 2f;
            // The screen position of the lower point, divided by the cell size and negated,
            // anchors the pattern there. Y is flipped to match screen coordinates.
            Vector2 value = new Vector2(0.5f * (vector3.X + 1f) / x, 0.5f * (-vector3.Y + 1f) / y);
            this.parameters.BlueprintOrigin.SetValue(-value);
            this.parameters.BlueprintScale.SetValue(new Vector2(1f / x, 1f / y));
            // Untinted, marked to show on the blueprint and not on the non-blueprint area.
            this.ApplyMaterialParameters(matrix, this.blueprintTechnique, false, new Vector4(1f, 1f, 1f, 1f), true, false);
            this.parameters.World.SetValue(matrix);
            this.parameters.WorldViewProjection.SetValue(worldViewProjection);
            this.Effect.CurrentTechnique.Passes[0].Apply();
            this.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
        }

        /// <summary>
        /// Empties only the batches that were filled, then forgets them. Draw calls this through
        /// PrepareObjects; ExportObj calls it before letting entities queue their instances.
        /// </summary>
        public void ClearDirtyObjects()
        {
            foreach (int index in this.dirtyObjects)
            {
                this.objectBatches[index].Clear();
            }
            this.dirtyObjects.Clear();
        }

        /// <summary>
        /// Draws each filled batch once with the instanced slot, switching to ShadowStencilState
        /// for meshes that cast shadows and restoring the previous state after each. Selectable
        /// meshes are held back. They are drawn afterwards with the energy-shield technique and
        /// depth off, but only when the slot holds the lit composite, so the shadow-map passes
        /// leave them out.
        /// </summary>
        public void DrawObjects(GameTime dGameTime)
        {
            this.ApplyTechniqueParametersWithView(dGameTime, this.techniques.ShadowedEnergyShieldTechnique);
            this.ApplyTechniqueParametersWithView(dGameTime, this.instancedTechnique);
            this.shieldObjects.Clear();
            DepthStencilState depthStencilState = null;
            // Batches are visited in HashSet order, not sorted by render order.
            foreach (int num in this.dirtyObjects)
            {
                depthStencilState = this.Device.DepthStencilState;
                if (this.objectBatches[num].Mesh.CastsShadow)
                {
                    this.Device.DepthStencilState = this.ShadowStencilState;
                }
                if (this.objectBatches[num].Mesh.IsSelectable)
                {

                    this.shieldObjects.Add(num);
                }
                else
                {
                    this.objectBatches[num].Draw(this, this.instancedTechnique);
                }
                this.Device.DepthStencilState = depthStencilState;
            }
            depthStencilState = this.Device.DepthStencilState;
            for (int i = 0; i < this.shieldObjects.Count; i++)
            {
                if (this.instancedTechnique == this.techniques.ShadowedInstancedCompositeTechnique)
                {
                    this.Effect.CurrentTechnique = this.techniques.ShadowedEnergyShieldTechnique;
                    this.parameters.TimeParameter.SetValue((float)this.GameTime.TotalGameTime.TotalSeconds % 3600f);
                    this.Device.DepthStencilState = this.DepthDisabledState;
                    this.objectBatches[this.shieldObjects[i]].Draw(this, this.techniques.ShadowedEnergyShieldTechnique);
                    this.Effect.CurrentTechnique = this.instancedTechnique;
                }
            }
            this.Device.DepthStencilState = depthStencilState;
        }

        /// <summary>
        /// Flags choose the technique: Option512 gives the blueprint-radius variant, Option32
        /// water, and otherwise plain vertex colour. Option2 applies the overlay tint. Option16 and
        /// Option256 switch to the shadow stencil or reference-one state; Option256 wins when both
        /// are set because it is applied last. Option1, Option4 and Option8 become the depth-offset
        /// ambient and the two blueprint visibility flags. The previous depth-stencil state is
        /// restored afterwards.
        /// </summary>
        public void DrawIndexed(VertexBuffer mesh, IndexBuffer indices, Matrix matrix, PrimitiveType primitiveType, int baseVertex, int startIndex,
                             int primitiveCount, Permissions flags)
        {
            if ((flags & Permissions.Option512) != 0)
            {
                this.Effect.CurrentTechnique = this.vertexColorRadiusTechnique;
            }
            else if ((flags & Permissions.Option32) != 0)
            {
                this.Effect.CurrentTechnique = this.waterTechnique;
            }
            else
            {
                this.Effect.CurrentTechnique = this.vertexColorTechnique;
            }
            Vector4 unit = Vector4.One;
            if ((flags & Permissions.Option2) != 0)
            {
                unit = Palette.OverlayTint;
            }
            DepthStencilState depthStencilState = this.Device.DepthStencilState;
            if ((flags & Permissions.Option16) != 0)
            {
                this.Device.DepthStencilState = this.ShadowStencilState;
            }
            if ((flags & Permissions.Option256) != 0)
            {
                this.Device.DepthStencilState = this.ShadowReferenceOneState;
            }
            this.ApplyMaterialParameters(matrix, this.vertexColorTechnique, (flags & Permissions.Option1) != 0, unit, (flags & Permissions.Option4) != 0,
                      (flags & Permissions.Option8) != 0);
            this.Effect.CurrentTechnique.Passes[0].Apply();
            this.Device.SetVertexBuffer(mesh);
            this.Device.Indices = indices;
            GraphicsDeviceExtensions.DrawIndexed(this.Device, primitiveType, baseVertex, startIndex, primitiveCount);
            this.Device.DepthStencilState = depthStencilState;
        }

        /// <summary>
        /// Non-indexed draw with whatever technique is current. It always sets ShowOnNonBlueprint
        /// and never ShowOnBlueprint; bBlueprint only switches to the overlay tint.
        /// </summary>
        public void DrawPrimitive(VertexBuffer mesh, Matrix matrix, PrimitiveType primitiveType, int baseVertex, int primitiveCount, bool bDepthOffset, bool bBlueprint)
        {
            Vector4 unit = Vector4.One;
            if (bBlueprint)
            {
                unit = Palette.OverlayTint;
            }
            this.ApplyMaterialParameters(matrix, this.vertexColorTechnique, bDepthOffset, unit, false, true);
            this.Effect.CurrentTechnique.Passes[0].Apply();
            this.Device.SetVertexBuffer(mesh);
            this.Device.DrawPrimitives(primitiveType, baseVertex, primitiveCount);
        }

        /// <summary>
        /// Option512 picks the radius variant of the shadowed slot. Option1, Option4 and Option8
        /// map to the depth offset and blueprint visibility, as in DrawIndexed.
        /// </summary>
        public void DrawShadowed(VertexBuffer mesh, IndexBuffer indices, int verticesUsed, Matrix matrix, Vector4 color,
                             Permissions flags)
        {
            if ((flags & Permissions.Option512) == 0)
            {
                this.Effect.CurrentTechnique = this.shadowedTechnique;
            }
            else
            {
                this.Effect.CurrentTechnique = this.shadowedRadiusTechnique;
            }
            this.ApplyMaterialParameters(matrix, this.shadowedTechnique, (flags & Permissions.Option1) != 0, color, (flags & Permissions.Option4) != 0,
                      (flags & Permissions.Option8) != 0);
            this.Effect.CurrentTechnique.Passes[0].Apply();
            this.Device.SetVertexBuffer(mesh);
            this.Device.Indices = indices;
            GraphicsDeviceExtensions.DrawIndexed(this.Device, PrimitiveType.TriangleList, 0, 0, verticesUsed);
        }

        /// <summary>
        /// Binds the given texture but takes offset, size and max from the blueprint texture. SSAO
        /// is turned off for this draw only. Afterwards the SSAO setting and the noise-texture
        /// defaults that ApplyTechniqueParameters sets are restored, so later draws see the usual
        /// state.
        /// </summary>
        public void DrawTexturedMesh(VertexBuffer mesh, IndexBuffer indices, int verticesUsed, Entry texture, Matrix matrix,
                             Vector4 color, Permissions flags)
        {
            this.Effect.CurrentTechnique = this.texturedTechnique;
            this.ApplyMaterialParameters(matrix, this.texturedTechnique, (flags & Permissions.Option1) != 0, color, (flags & Permissions.Option4) != 0,
                      (flags & Permissions.Option8) != 0);
            this.parameters.BlueprintTextureParameter.SetValue(texture.GetTexture());
            if (this.parameters.BlueprintTextureOffset != null)
            {
                this.parameters.BlueprintTextureOffset.SetValue(this.blueprintTexture.GetTextureOffset());
            }
            if (this.parameters.BlueprintTextureSize != null)
            {
                this.parameters.BlueprintTextureSize.SetValue(this.blueprintTexture.GetTextureSize());
            }
            if (this.parameters.BlueprintTextureMax != null)
            {
                this.parameters.BlueprintTextureMax.SetValue(this.blueprintTexture.GetTextureMax());
            }
            if (this.parameters.EnableSsao != null)
            {
                this.parameters.EnableSsao.SetValue(false);
            }
            this.Effect.CurrentTechnique.Passes[0].Apply();
            this.Device.SetVertexBuffer(mesh);
            this.Device.Indices = indices;
            GraphicsDeviceExtensions.DrawIndexed(this.Device, PrimitiveType.TriangleList, 0, 0, verticesUsed);
            if (this.parameters.EnableSsao != null)
            {
                this.parameters.EnableSsao.SetValue(this.SsaoEnabled);
            }
            this.parameters.BlueprintTextureParameter.SetValue(this.noiseTexture);
            if (this.parameters.BlueprintTextureOffset != null)
            {
                this.parameters.BlueprintTextureOffset.SetValue(Vector2.Zero);
            }
            if (this.parameters.BlueprintTextureSize != null)
            {
                this.parameters.BlueprintTextureSize.SetValue(Vector2.One);
            }
            if (this.parameters.BlueprintTextureMax != null)
            {
                this.parameters.BlueprintTextureMax.SetValue(Vector2.One);
            }
        }

        /// <summary>
        /// Marks the mesh's batch as filled and adds the instance. It is drawn this frame by
        /// DrawObjects and emptied at the next PrepareObjects.
        /// </summary>
        public void QueueObject(MeshNode mesh, Matrix matrix, Permissions flags)
        {
            this.dirtyObjects.Add(mesh.GetRenderOrder());
            this.objectBatches[mesh.GetRenderOrder()].Add(matrix, flags);
        }

        public void QueueObjectWithColor(MeshNode mesh, Matrix matrix, Vector4 color, Permissions flags)
        {
            this.dirtyObjects.Add(mesh.GetRenderOrder());
            this.objectBatches[mesh.GetRenderOrder()].Add(matrix, color, flags);
        }

        public void QueueObjectInstance(MeshNode mesh, InstancedVertex texture)
        {
            this.dirtyObjects.Add(mesh.GetRenderOrder());
            this.objectBatches[mesh.GetRenderOrder()].Add(texture);
        }

        /// <summary>
        /// Uses the Block mesh from LoadBlueprint, which must have run first.
        /// </summary>
        public void QueueDefaultInstance(InstancedVertex texture)
        {
            this.dirtyObjects.Add(this.defaultMesh.GetRenderOrder());
            this.objectBatches[this.defaultMesh.GetRenderOrder()].Add(texture);
        }

        public void QueueDefaultWithColor(Matrix matrix, Vector4 color, Permissions flags)
        {
            this.dirtyObjects.Add(this.defaultMesh.GetRenderOrder());
            this.objectBatches[this.defaultMesh.GetRenderOrder()].Add(matrix, color, flags);
        }

        /// <summary>
        /// Sets the uniforms shared by every draw in a pass: camera, fog and light values, the
        /// light matrix and shadow map, time, depth offset, SSAO, sceneTarget as the screen
        /// texture, and noise as the default blueprint texture with zero offset and unit size. It
        /// also sets the texel sizes and the blueprint circle. Per-draw values come from
        /// ApplyMaterialParameters.
        /// </summary>
        public void ApplyTechniqueParameters(GameTime dGameTime, EffectTechnique effectTechnique)
        {
            this.Effect.CurrentTechnique = effectTechnique;
            this.parameters.CameraPosition.SetValue(this.Camera.GetPosition());
            this.parameters.FogAmountParameter.SetValue(this.fogAmount);
            this.parameters.LightPosition.SetValue(this.LightPosition);
            this.parameters.LightDirectionParameter.SetValue(this.lightDirection);
            this.parameters.LightPowerParameter.SetValue(this.lightPower);
            this.parameters.LightColorParameter.SetValue(this.lightColor);
            this.parameters.LightsWorldViewProjection.SetValue(this.lightViewProjection);
            this.parameters.ShadowMapParameter.SetValue(this.shadowMapTarget);
            this.parameters.TimeParameter.SetValue((float)this.GameTime.TotalGameTime.TotalSeconds % 3600f);
            // Zero right after a sceneTarget refresh; it grows as the camera moves before the next
            // one.
            this.parameters.DepthOffset.SetValue(this.lastDepthOrigin - this.Camera.ToViewProjection(Vector3.One));
            if (this.parameters.EnableSsao != null)
            {
                this.parameters.EnableSsao.SetValue(this.SsaoEnabled);
            }
            this.parameters.ScreenTextureParameter.SetValue(this.sceneTarget);
            this.parameters.BlueprintTextureParameter.SetValue(this.noiseTexture);
            if (this.parameters.BlueprintTextureOffset != null)
            {
                this.parameters.BlueprintTextureOffset.SetValue(Vector2.Zero);
            }
            if (this.parameters.BlueprintTextureSize != null)
            {
                this.parameters.BlueprintTextureSize.SetValue(Vector2.One);
            }
            if (this.parameters.BlueprintTextureMax != null)
            {
                this.parameters.BlueprintTextureMax.SetValue(Vector2.One);
            }
            this.parameters.TexelSizeParameter.SetValue(this.shadowTexelSize);
            this.parameters.ScreenTexelSizeParameter.SetValue(this.screenTexelSize);
            this.ApplyBlueprintParameters(effectTechnique);
        }

        /// <summary>
        /// Same frame-wide uniforms as ApplyTechniqueParameters, plus WorldViewProjection set to
        /// the bare view-projection with no world matrix. DrawObjects uses it for the batch
        /// techniques.
        /// </summary>
        public void ApplyTechniqueParametersWithView(GameTime dGameTime, EffectTechnique effectTechnique)
        {
            this.Effect.CurrentTechnique = effectTechnique;
            this.parameters.WorldViewProjection.SetValue(this.viewProjection);
            this.parameters.FogAmountParameter.SetValue(this.fogAmount);
            this.parameters.CameraPosition.SetValue(this.Camera.GetPosition());
            this.parameters.LightPosition.SetValue(this.LightPosition);
            this.parameters.LightDirectionParameter.SetValue(this.lightDirection);
            this.parameters.LightPowerParameter.SetValue(this.lightPower);
            this.parameters.LightColorParameter.SetValue(this.lightColor);
            this.parameters.LightsWorldViewProjection.SetValue(this.lightViewProjection);
            this.parameters.ShadowMapParameter.SetValue(this.shadowMapTarget);
            this.parameters.TimeParameter.SetValue((float)this.GameTime.TotalGameTime.TotalSeconds % 3600f);
            this.parameters.DepthOffset.SetValue(this.lastDepthOrigin - this.Camera.ToViewProjection(Vector3.One));
            if (this.parameters.EnableSsao != null)
            {
                this.parameters.EnableSsao.SetValue(this.SsaoEnabled);
            }
            this.parameters.ScreenTextureParameter.SetValue(this.sceneTarget);
            this.parameters.BlueprintTextureParameter.SetValue(this.noiseTexture);
            if (this.parameters.BlueprintTextureOffset != null)
            {
                this.parameters.BlueprintTextureOffset.SetValue(Vector2.Zero);
            }
            if (this.parameters.BlueprintTextureSize != null)
            {
                this.parameters.BlueprintTextureSize.SetValue(Vector2.One);
            }
            if (this.parameters.BlueprintTextureMax != null)
            {
                this.parameters.BlueprintTextureMax.SetValue(Vector2.One);
            }
            this.parameters.TexelSizeParameter.SetValue(this.shadowTexelSize);
            this.parameters.ScreenTexelSizeParameter.SetValue(this.screenTexelSize);
            this.ApplyBlueprintParameters(effectTechnique);
        }

        private void ApplyBlueprintParameters(EffectTechnique effectTechnique)
        {
            this.Effect.CurrentTechnique = effectTechnique;
            this.parameters.BlueprintCenter.SetValue(this.ZoomCenter);
            this.parameters.BlueprintRadius.SetValue(this.ZoomLevel);
        }

        /// <summary>
        /// Per-draw uniforms: world and world-view-projection, colour, the two blueprint visibility
        /// flags, and ambient raised by depthOffsetAmbient when bDepthOffset is set (0.65 → 0.95 by
        /// default).
        /// </summary>
        public void ApplyMaterialParameters(Matrix matrix, EffectTechnique effectTechnique, bool bDepthOffset, Vector4 color, bool bBlueprint,
                             bool bUsePostProcessColor)
        {
            this.parameters.WorldViewProjection.SetValue(matrix * this.viewProjection);
            this.parameters.World.SetValue(matrix);
            this.parameters.ColorParameter.SetValue(color);
            this.parameters.ShowOnBlueprint.SetValue(bBlueprint);
            this.parameters.ShowOnNonBlueprint.SetValue(bUsePostProcessColor);
            float value = this.ambient;
            if (bDepthOffset)
            {
                value += this.depthOffsetAmbient;
            }
            this.parameters.AmbientParameter.SetValue(value);
        }

        /// <summary>
        /// Sets only world, colour and ambient, leaving WorldViewProjection and the blueprint flags
        /// as they were, so callers must have set those.
        /// </summary>
        public void ApplyColorParameters(Matrix matrix, EffectTechnique effectTechnique, bool bDepthOffset, Vector4 color)
        {
            this.parameters.World.SetValue(matrix);
            this.parameters.ColorParameter.SetValue(color);
            float value = this.ambient;
            if (bDepthOffset)
            {
                value += this.depthOffsetAmbient;
            }
            this.parameters.AmbientParameter.SetValue(value);
        }

        public virtual Entry RenderText(SpriteFont font, string text, Color color, float scale = 1f, List<Entry> lettersToDraw = null)
        {
            scale *= LanguageExtensions.GlyphScale(Strings.GetCurrentLanguage());
            Vector2 vector = font.MeasureString(text);
            // With a newline after the first character, only the first line's height is used for
            // the offset.
            int num = text.IndexOf('\n');
            float y = vector.Y;
            if (num > 0)
            {
                y = font.MeasureString(text.Substring(0, num)).Y;
            }
            float num2 = LanguageExtensions.LineSpacingOffset(Strings.GetCurrentLanguage()) * y;
            vector.Y += num2;
            RenderTarget2D renderTarget2D = new RenderTarget2D(this.Device, (int)(vector.X * scale), (int)(vector.Y * scale), false, SurfaceFormat.Color, DepthFormat.None, 8, RenderTargetUsage.PlatformContents);
            this.Device.SetRenderTarget(renderTarget2D);
            this.Device.Clear(Color.Transparent);
            this.spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null);
            if (lettersToDraw == null)
            {
                this.spriteBatch.DrawString(font, text, new Vector2(0f, num2), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
            else
            {
                this.spriteBatch.DrawTextScaled(font, text, new Vector2(0f, num2), color, 0f, Vector2.Zero, scale * Vector2.One, SpriteEffects.None, 0f, lettersToDraw, color);
            }
            this.spriteBatch.End();
            this.Device.SetRenderTarget(null);
            return new Entry(renderTarget2D, true);
        }

        /// <summary>
        /// Renders a button prompt unscaled with point sampling into a new target sized to the text
        /// plus the language offset, drawing the prompt's shapes as they are at gameTime. The
        /// caller receives the render target itself.
        /// </summary>
        public Texture2D RenderButtonText(SpriteFont font, string text, Controller[] savedInputDevices, GameTime gameTime, params ControllerState.Button[] buttons)
        {
            Vector2 vector = font.MeasureString(text);
            float num = LanguageExtensions.LineSpacingOffset(Strings.GetCurrentLanguage()) * vector.Y;
            vector.Y += num;
            RenderTarget2D renderTarget2D = new RenderTarget2D(this.Device, (int)vector.X, (int)vector.Y, false, SurfaceFormat.Color, DepthFormat.None, 8, RenderTargetUsage.PlatformContents);
            this.Device.SetRenderTarget(renderTarget2D);
            this.Device.Clear(Color.Transparent);
            ShapeTimeline prompt = Strings.BuildPromptForGroups(text, savedInputDevices, buttons);
            this.spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
            SpriteBatchExtensions.DrawTextUniform(this.spriteBatch, font, prompt.Name(), new Vector2(0f, num), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f,
                      prompt.GetShapesAt(gameTime));
            this.spriteBatch.End();
            this.Device.SetRenderTarget(null);
            return renderTarget2D;
        }

        /// <summary>
        /// Writes the scene as OBJ text that references a material library. Static meshes from
        /// entity behaviours come first, then every instance the entities queue during a one-off
        /// frame, named Static or Obj with a shared counter. Finally, one MTL material is written
        /// per distinct colour collected along the way. The thread culture is switched to a copy
        /// with a "." decimal separator so numbers print in OBJ form.
        /// </summary>
        public void ExportObj(EntityManager entityManager, string materialFilename, StringBuilder objFile, StringBuilder mtlFile)
        {
            CultureInfo cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            objFile.Append("mtllib ");
            objFile.Append(materialFilename);
            objFile.AppendLine();
            int num = 0;
            // OBJ vertex indices start at 1; the running index is passed by reference so every
            // mesh continues the count.
            int i = 1;
            // Maps each colour met during export to its material name, and is filled by the mesh
            // ExportObj calls.
            Dictionary<Color, string> dictionary = new Dictionary<Color, string>(DelegateEqualityComparer<Color>.Default());
            foreach (Context current in entityManager.Entities)
            {
                if (current is IEntityBehavior)
                {
                    MeshBuilder meshBuilder = (current as IEntityBehavior).GetStaticMesh();
                    if (meshBuilder != null)
                    {
                        meshBuilder.ExportObj("Static" + num.ToString(), objFile, dictionary, ref i, Matrix.Identity);
                        num++;
                    }
                }
            }
            // Empties the batches, then drives entities through a frame context holding this
            // renderer, a fresh GameTime and the first TrackMap, so they queue their instances
            // into the batches read below.
            this.ClearDirtyObjects();
            FrameContext frameContext = new FrameContext();
            frameContext.Input2 = this;
            frameContext.Time = new GameTime();
            frameContext.Input = entityManager.GetFirst<TrackMap>();
            foreach (Context current in entityManager.Entities)
            {
                if (current is IEntityResizer)
                {
                    (current as IEntityResizer).Process(frameContext);
                }
                else
                {
                    if (current is IComposite)
                    {
                        (current as IComposite).Remove(frameContext);
                    }
                }
            }
            foreach (ObjectBatch current2 in this.objectBatches)
            {
                foreach (InstancedVertex current3 in current2.GetInstances())
                {
                    // Each instance is written with the mesh's own world matrix times the
                    // instance's world matrix.
                    current2.Mesh.GetMeshData().ExportObj("Obj" + num.ToString(), objFile, dictionary, ref i, current2.Mesh.GetWorldMatrix() * current3.World);
                    num++;
                }
            }
            foreach (KeyValuePair<Color, string> current4 in dictionary)
            {
                mtlFile.Append("newmtl ");
                mtlFile.Append(current4.Value);
                mtlFile.AppendLine();
                // Each material has black ambient and specular, and its colour as diffuse in the
                // 0..1 range.
                mtlFile.Append("ka 0.0000 0.0000 0.0000");
                mtlFile.AppendLine();
                mtlFile.Append("kd ");
                Vector3 vector = current4.Key.ToVector3();
                mtlFile.Append(vector.X);
                mtlFile.Append(" ");
                mtlFile.Append(vector.Y);
                mtlFile.Append(" ");
                mtlFile.Append(vector.Z.ToString());
                mtlFile.AppendLine();
                mtlFile.Append("ks 0.0000 0.0000 0.0000");
                mtlFile.AppendLine();
            }
        }

        /// <summary>
        /// Fills a width × height texture with a random value per RGB channel from
        /// Loader.NextDouble. The constructor makes a 32x32 one, which serves as the default
        /// blueprint texture binding.
        /// </summary>
        private Texture2D CreateNoiseTexture(int width, int height)
        {
            int num = width * height;
            Color[] array = new Color[num];
            Loader random = new Loader();
            for (int i = 0; i < num; i++)
            {
                float r = (float)random.NextDouble();
                float g = (float)random.NextDouble();
                float b = (float)random.NextDouble();
                array[i] = new Color(r, g, b);
            }
            Texture2D texture2D = new Texture2D(this.Device, width, height, false, SurfaceFormat.Color);
            texture2D.SetData<Color>(array);
            return texture2D;
        }
    }
}
