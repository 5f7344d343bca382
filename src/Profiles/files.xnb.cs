/*
 * Loads and serves a game's content: fonts, shaders, whole textures and sprite atlas regions, mesh
 * models, sound events, button and text icons, and entity definitions, next to static tables of
 * palette colours, character ids and attachment offsets. Construction reads the content file list
 * and draws the library's own random source. Pause then loads translations, the language, the two
 * main fonts and the loading-screen sprites, and SetLevel runs six numbered steps that LoadAll
 * walks in order, the last one marking the library ready. Lookups such as LoadSettings, FindAsset,
 * FindNode, LoadEntries and LoadOrDefault read dictionaries those steps fill, so calls made before
 * the matching step see null or an exception. GetService keeps a static per-type call counter
 * under a lock, and several static id lists decide from GameContext flags which ids are available,
 * grouped or allowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Contracts;
using Discord;
using Effects;
using Protocols;
using Scripting;
using Statistics;
using Support;
using AnimationType = Contracts.AnimationData.Type;

namespace Profiles
{
	/// <summary>
	/// One instance owns the loaded content, while the palette, id lists, character table, turn
	/// constants, lobby data cache and random counters are static and so shared by every instance
	/// and by static callers such as GetCharacterColor. Instance state fills up in stages: the
	/// constructor sets the file list, transform and random source, Pause adds the main fonts and
	/// loading sprites, and SetLevel steps 0 to 5 add everything else. An accessor used before its
	/// stage has run returns null, an empty result or throws, depending on how it reads its table.
	/// </summary>
	public class AssetLibrary : IGameHost
	{
		/// <summary>
		/// Stays false through construction, Pause and SetLevel steps 0 to 4; only step 5 sets it
		/// to true, after the blueprint and entity definitions are in place, and no shown code sets
		/// it back to false.
		/// </summary>
		private bool isReady;

		/// <summary>
		/// Every texture, font, shader, video and atlas page in this class is loaded through this
		/// manager with a path relative to its root, such as "fonts/font" or "sprites/tex_0", while
		/// raw data files are opened separately through TitleContainer with a "Content/" prefix.
		/// </summary>
		protected ContentManager contentManager;

		/// <summary>
		/// Created only by LoadSoundBanks in SetLevel step 4 and handed out by Screen(), which
		/// therefore returns null until that step has run.
		/// </summary>
		private AudioManager audioManager;

		private const float BaseHeight = 1.5f;

		/// <summary>
		/// Holds each path listed in Content/files.xnb with its extension cut off and backslashes
		/// turned into slashes, for example "meshes/Cow_1". It is filled once by LoadFileList in
		/// the constructor, and HasMesh and GetPath test membership here instead of probing the
		/// file system.
		/// </summary>
		private HashSet<string> loadedFiles;

		private Dictionary<string, Tile> songs;

		/// <summary>
		/// Maps each event name reported by the master sound bank to its Tile. It is null until
		/// LoadSoundBanks replaces it with a new empty dictionary, which is why LoadEntries checks
		/// for null first; running step 4 again starts from an empty table.
		/// </summary>
		private Dictionary<string, Tile> soundEvents;

		/// <summary>
		/// Uniform scale matrix set in the constructor from Volume(); with the base scale of 0.005
		/// a point at (200, 0, 0) maps to (1, 0, 0) under Transform().
		/// </summary>
		private Matrix transform;

		/// <summary>
		/// Main font for languages that LanguageExtensions does not report as Asian script. Pause
		/// loads it and resizes its private-use glyphs; LoadFontsIfMissing loads it again only when
		/// it is still null, so those changes survive step 0.
		/// </summary>
		private SpriteFont font;

		/// <summary>
		/// Returned by Font() for Asian scripts and always by MonoFont(). Pause gives its
		/// private-use glyphs a different set of widths from the main font's.
		/// </summary>
		private SpriteFont unicodeFont;

		/// <summary>
		/// Title and small fonts are not touched by Pause; step 0 loads both on every run,
		/// replacing whatever was stored before.
		/// </summary>
		private SpriteFont titleFont;

		private SpriteFont smallFont;

		/// <summary>
		/// Single factor behind both Volume() and the constructor's scale transform, so a change
		/// here rescales Transform() as well.
		/// </summary>
		private readonly float baseScale = 0.005f;

		/// <summary>
		/// Returned by Tint(); its components equal those of the static shadowColor, but this is a
		/// separate read-only instance value that assignments to shadowColor do not change.
		/// </summary>
		private readonly Color tint = new Color(0.2509804f, 0.2509804f, 0.2509804f);

		/// <summary>
		/// Returned by ClearColor(); being readonly it is fixed for the life of the instance.
		/// </summary>
		private readonly Color clearColor = new Color(1f, 0.19607843f, 0f);

		private Dictionary<string, Model> models = new Dictionary<string, Model>(DelegateEqualityComparer<string>.Default());

		private Dictionary<string, VertexBuffer> vertexBuffers = new Dictionary<string, VertexBuffer>();

		/// <summary>
		/// Model name to ModelAsset, filled during SetLevel step 2 by LoadModelGroups through
		/// AddModelGroup. Dictionary Add rejects a second model with the same name, so names in
		/// models.xnb must be unique; FindAsset never returns these stored objects themselves.
		/// </summary>
		protected Dictionary<string, ModelAsset> modelGroups = new Dictionary<string, ModelAsset>();

		/// <summary>
		/// Flat list of every mesh node, each followed by its parent when it has one, in the order
		/// BuildInstanceList appends them. Each node's render order is set to its index here, so
		/// FindSlot(i) returns the node whose render order is i, and the list must not be reordered
		/// once step 2 has built it.
		/// </summary>
		protected List<MeshNode> instances = new List<MeshNode>();

		/// <summary>
		/// Lock object for the random state: every access to randomCounters and every replacement
		/// of the random field in this class happens inside a lock on it.
		/// </summary>
		private object syncRoot = new object();

		/// <summary>
		/// Random source for the library itself. Reset replaces it with a fresh Loader from
		/// GetService, and RandomVector2, RandomVector3, PickRandom, NextAngle and Speed all draw
		/// from it, so each result depends on how many draws came before.
		/// </summary>
		private Loader random;

		/// <summary>
		/// Sprite name to Entry. Pause stores whole textures for the loading screen, then
		/// LoadSpriteAtlas adds atlas regions; since the atlas skips names starting with "Textures"
		/// or "Loading_Icon", the whole-texture entries Pause made under those prefixes stay in
		/// place instead of being overwritten.
		/// </summary>
		protected Dictionary<string, Entry> sprites = new Dictionary<string, Entry>(DelegateEqualityComparer<string>.Default());

		/// <summary>
		/// Main shader loaded in step 1; postEffect holds the HQ variant from the same step, and
		/// both stay null until SetLevel(1) runs.
		/// </summary>
		private Microsoft.Xna.Framework.Graphics.Effect effect;

		private Microsoft.Xna.Framework.Graphics.Effect postEffect;

		/// <summary>
		/// Added to the LineSpacing of both main fonts at the end of Pause, so a font loaded with
		/// spacing 40 ends up at 60.
		/// </summary>
		public const int LineSpacingOffset = 20;

		/// <summary>
		/// Icon name to SpriteAnimation, created and filled by LoadButtonIcons in SetLevel step 3.
		/// FindNode reads it and falls back to its "DEBUG" entry; before step 3 the field is null.
		/// </summary>
		private Dictionary<string, SpriteAnimation> buttonIcons;

		/// <summary>
		/// Cache for GetTextIcon keyed only by the upper-cased text. The font argument is not part
		/// of the key, so a later call with the same text and another font returns the icon
		/// rendered with the first font; nothing in the shown code removes entries.
		/// </summary>
		private Dictionary<string, SpriteAnimation> textIcons = new Dictionary<string, SpriteAnimation>();

		public static bool isDebug = false;

		/// <summary>
		/// Models whose meshes BuildInstanceList keeps out of its sorted first pass and appends in
		/// the second pass, after GameContext.FrameCount has been fixed. The second pass removes
		/// each name as it handles it, so after step 2 the set holds only names that models.xnb did
		/// not contain.
		/// </summary>
		private HashSet<string> deferredModels = new HashSet<string>
		{
			"Worker_42",
			"Worker_43",
			"TunnelWater",
			"TunnelWater_1",
			"TunnelWater_Underwater",
			"TunnelWater_1_Underwater",
			"Rocket_1",
			"Ground_1_Underwater",
			"Ground_2_Underwater",
			"Ground_3_Underwater",
			"RockUnderwater",
			"RockHardUnderwater",
			"Station_7_Ball",
			"Wood_Coral1",
			"Wood_Coral2",
			"PingLineWinter",
			"PingCircleWinter",
			"PingCircleSelectorWinter",
			"PingPointerWinter",
			"Fish_1",
			"Fish_2",
			"Bridge_underwater",
			"Snowman_1",
			"DivingHelmet_1",
			"DivingHelmet_1_Rest",
			"Totem_7",
			"MenuTitles_1/Audio_CZ",
			"MenuTitles_1/Cleared_CZ",
			"MenuTitles_1/Controls_CZ",
			"MenuTitles_1/Credits_CZ",
			"MenuTitles_1/GameOver_CZ",
			"MenuTitles_1/Graphics_CZ",
			"MenuTitles_1/Language_CZ",
			"MenuTitles_1/Lobby_CZ",
			"MenuTitles_1/MainMenu_CZ",
			"MenuTitles_1/Network_CZ",
			"MenuTitles_1/Progress_CZ",
			"MenuTitles_1/Settings_CZ",
			"MenuTitles_1/SupporterPack_CZ",
			"CraterU_1",
			"CraterU_2",
			"CraterU_3",
			"CraterU_4",
			"CraterU_5",
			"CraterU_6",
			"CraterU_7",
			"CraterU_8",
			"CraterU_9",
			"Heart_1"
		};

		/// <summary>
		/// Built once per instance by the static BuildAnimationCache during field initialisation.
		/// It reads the static quarterTurn and halfTurn, which already hold their values because
		/// static fields are initialised before the first instance is created.
		/// </summary>
		private readonly AnimationCache animationCache = BuildAnimationCache();

		/// <summary>
		/// Public and writable static count; nothing in this class reads it, so its meaning is set
		/// by the code that uses it.
		/// </summary>
		public static int LevelCount = 29;

		/// <summary>
		/// Entity id to Resolved definition, filled in SetLevel step 5, first by ItemDataParser
		/// from entityDefinitionsJson and then by four definitions built in code. LoadOrDefault is
		/// the only reader in this class.
		/// </summary>
		private Dictionary<string, Resolved> entityDefinitions = new Dictionary<string, Resolved>();

		/// <summary>
		/// Text handed unchanged to ItemDataParser in LoadEntityDefinitions, together with
		/// entityDefinitions as the table to fill; which entries come out of it and how each
		/// property is read is decided by that parser.
		/// </summary>
		private string entityDefinitionsJson = "{\r\n                \"EmitterDash\" : {\r\n                            \"type\" : \"emitter\",\r\n\t\t            \"price\" : 10,\r\n\t\t            \"name\" : \"Dash\",\r\n\t\t            \"desc\" : \"Help\",\r\n\t\t            \"properties\" : \r\n\t\t\t            {\r\n                                \"minLifeTime\":0.5,\r\n\t\t\t\t            \"maxLifeTime\":0.6,\r\n\t\t\t\t            \"scale\":0.2,\r\n\t\t\t\t            \"spawnInterval\":0.05,\r\n\t\t\t\t            \"direction\": \"(0, 0, 0.4)\",\r\n\t\t\t\t            \"addParentDirection\":false,\r\n\t\t\t\t            \"acceleration\":\"(0, 0, -0.4)\",\r\n\t\t\t\t            \"enableGravity\":false,\r\n\t\t\t\t            \"randomModelSelection\":false,\r\n\t\t\t\t            \"takeParentTransformation\":false,\r\n\t\t\t\t            \"enableAmbient\":false,\r\n\t\t\t\t            \"color1\":\"#FFFFFFFF\",\r\n\t\t\t\t            \"maxParticles\":10,\r\n\t\t\t\t            \"numberOfSpawns\":5,\r\n\t\t\t\t            \"model\":null,\r\n\t\t\t\t            \"maxParticlesPerSpawn\":1\r\n\r\n                        }\r\n                        },\r\n\t            \"EmitterDashHearth\" : {\r\n                            \"type\" : \"emitter\",\r\n\t\t            \"price\" : 10,\r\n\t\t            \"name\" : \"Dash\",\r\n\t\t            \"desc\" : \"Help\",\r\n\t\t            \"properties\" : \r\n\t\t            {\r\n                                \"preset\" : \"EmitterDash\",\r\n\t\t\t            \"model\" : \"Heart_1\",\r\n\t\t\t            \"scale\" : 1.5,\r\n\t\t\t            \"useModelColor\" : true,\r\n\t\t\t            \"takeParentTransformation\" : true,\r\n\t\t\t            \"rotationSpeed\" :\"(0, 0, 2)\",\r\n                         \"direction\": \"(0, 0, 0.6)\",\r\n\r\n                    }\r\n                        },\r\n\r\n\t            \"EmitterDashNotes\" : {\r\n                            \"type\" : \"emitter\",\r\n\t\t            \"price\" : 10,\r\n\t\t            \"name\" : \"Dash\",\r\n\t\t            \"desc\" : \"Help\",\r\n\t\t            \"properties\" : \r\n\t\t            {\r\n                                \"preset\" : \"EmitterDash\",\r\n\t\t\t            \"models\" : [\"Note_1\", \"Note_2\"],\r\n\t\t\t            \"scale\" : 0.6,\r\n\t\t\t            \"useModelColor\" : true,\r\n\t\t\t            \"takeParentTransformation\" : true,\r\n\t\t\t            \"rotationSpeed\" :\"(0,0,2)\"\r\n\t\t            }\r\n            },\r\n\t\r\n\t            \"EmitterExplode\" : {\r\n\t\t            \"type\" : \"emitter\",\r\n\t\t            \"price\" : 10,\r\n\t\t            \"name\" : \"Dash\",\r\n\t\t            \"desc\" : \"Help\",\r\n\t\t            \"properties\" : \r\n\t\t            {\r\n\t\t\t            \"model\":\"Grass_lava_1\",\r\n\t\t\t            \"radius\":0,\r\n\t\t\t            \"minLifeTime\":1,\r\n\t\t\t            \"maxLifeTime\":1.2,\r\n\t\t\t            \"direction\":\"(0,0,1)\",\r\n\t\t\t            \"acceleration\":\"(0,0,0)\" ,\r\n\t\t\t            \"spawnInterval\":0,\r\n\t\t\t            \"scale\":2,\r\n\t\t\t            \"addParentDirection\":false,\r\n\t\t\t            \"randomDirectionScale\":false,\r\n\t\t\t            \"randomModelSelection\":false,\r\n\t\t\t            \"enableGravity\":false ,\r\n\t\t\t            \"maxParticles\":1,\r\n\t\t\t            \"maxParticlesPerSpawn\":1,\r\n\t\t\t            \"color1\":\"#FFFFFFFF\",\r\n\t\t\t            \"color2\":\"#00000000\" ,\r\n\t\t\t            \"randomPosition\":false,\r\n\t\t\t            \"modelEmitter\":false,\r\n\t\t\t            \"enableAmbient\":false ,\r\n\t\t\t            \"numberOfSpawns\":0 ,\r\n\t\t\t            \"takeParentTransformation\":false,\r\n\t\t\t            \"useModelColor\":true,\r\n\t\t\t            \"rotationSpeed\":\"(0:0:0)\",\r\n\t\t\t            \"nextCopyLastPosition\":true,\r\n\t\t\t            \"overTime\":0.1,\r\n\t\t\t            \"next\":\r\n\t\t\t            {\r\n\t\t\t\t            \"id\" : \"EmitterExplode_Inner\";\r\n\t\t\t\t            \"type\" : \"emitter\",\r\n\t\t\t\t            \"price\" : 10,\r\n\t\t\t\t            \"name\" : \"Dash\",\r\n\t\t\t\t            \"desc\" : \"Help\",\r\n\t\t\t\t            \"properties\" : \r\n\t\t\t\t            {\r\n\t\t\t\t\t            \"model\": \"Grass_lava_1\",\r\n\t\t\t\t\t            \"radius\": 2f,\r\n\t\t\t\t\t            \"minLifeTime\": 0.5f,\r\n\t\t\t\t\t            \"maxLifeTime\": 0.6f,\r\n\t\t\t\t\t            \"direction\": \"(0:0:0f)\",\r\n\t\t\t\t\t            \"acceleration\": Vector3.Zero,\r\n\t\t\t\t\t            \"spawnInterval\": 0.01f,\r\n\t\t\t\t\t            \"scale\": 0.15f,\r\n\t\t\t\t\t            \"addParentDirection\": false,\r\n\t\t\t\t\t            \"randomDirectionScale\": \"(0)\",\r\n\t\t\t\t\t            \"randomModelSelection\": false,\r\n\t\t\t\t\t            \"enableGravity\": true,\r\n\t\t\t\t\t            \"maxParticles\": 50,\r\n\t\t\t\t\t            \"maxParticlesPerSpawn\": 40,\r\n\t\t\t\t\t            \"color1\": \"#FFFFFFFF\",\r\n\t\t\t\t\t            \"randomPosition\": false,\r\n\t\t\t\t\t            \"modelEmitter\": true,\r\n\t\t\t\t\t            \"enableAmbient\": false,\r\n\t\t\t\t\t            \"numberOfSpawns\": 2,\r\n\t\t\t\t\t            \"takeParentTransformation\": false,\r\n\t\t\t\t\t            \"useModelColor\": true,\r\n\t\t\t\t\t            \"rotationSpeed\": \"(0:0:0)\",\r\n\t\t\t\t\t            \"nextCopyLastPosition\": false,\r\n\t\t\t\t\t            \"positionDirectionScale\": \"(3,3,3)\"\r\n\t\t\t\t            }\r\n\t\t\t\t\r\n\t\t\t            }\r\n\t\t            }\t\r\n\t            }\r\n            }";

		/// <summary>
		/// Public static and writable, with the same components as the instance tint; an assignment
		/// here changes the colour for every user at once.
		/// </summary>
		public static Color shadowColor = new Color(0.2509804f, 0.2509804f, 0.2509804f);

		public static Color backgroundColor = new Color(0.19607843f, 0.19607843f, 0.19607843f);

		/// <summary>
		/// Integer key to colour, used by ColorAt, PaletteColorOf, GetPrimaryColor,
		/// GetCharacterColor and the per-model colour index in models.xnb. Keys run from 1 to 105
		/// with gaps at 72, 90 and 96 to 100, and reading a missing key through the indexer throws
		/// KeyNotFoundException. Several keys share one colour, for example 15 and 24, 11 and 87,
		/// and 53 and 58; key 54 is converted from gamma to linear by GammaToLinear while the table
		/// is built.
		/// </summary>
		public static Dictionary<int, Color> colorPalette = new Dictionary<int, Color>(DelegateEqualityComparer<int>.Default())
		{
			{ 1, new Color(0.22f, 0.446f, 0.06f) },
			{ 2, new Color(0.034f, 0.371f, 0.103f) },
			{ 3, new Color(0.115f, 0.115f, 0.115f) },
			{ 4, new Color(0.8f, 0.8f, 0.8f) },
			{ 5, new Color(0.306f, 0.202f, 0.119f) },
			{ 6, new Color(0.109f, 0.8f, 0.58f) },
			{ 7, new Color(0.463f, 0.673f, 0.052f) },
			{ 8, new Color(0.165f, 0.063f, 0.063f) },
			{ 9, new Color(0.087f, 0.041f, 0.028f) },
			{ 10, new Color(0.256f, 0.8f, 0.064f) },
			{ 11, new Color(0.442f, 0.081f, 0.032f) },
			{ 12, new Color(0.032f, 0.032f, 0.032f) },
			{ 13, new Color(0.18f, 0.099f, 0.037f) },
			{ 14, new Color(0.011f, 0.011f, 0.011f) },
			{ 15, new Color(0.002f, 0.401f, 1f) },
			{ 16, new Color(0.8f, 0.057f, 0.03f) },
			{ 17, new Color(0.12f, 0.12f, 0.12f) },
			{ 18, new Color(0.089f, 0.05f, 0.033f) },
			{ 19, new Color(0.317f, 0.098f, 0.038f) },
			{ 20, new Color(0.345f, 0.215f, 0.11f) },
			{ 21, new Color(0.8f, 0.015f, 0.004f) },
			{ 22, new Color(0.8f, 0.317f, 0f) },
			{ 23, new Color(0.27f, 0.03f, 0.657f) },
			{ 24, new Color(0.002f, 0.401f, 1f) },
			{ 25, new Color(0.8f, 0.648f, 0.024f) },
			{ 26, new Color(0.8f, 0.069f, 0.012f) },
			{ 27, new Color(0.229f, 0.088f, 0.048f) },
			{ 28, new Color(0.611f, 0.433f, 0.294f) },
			{ 29, new Color(0.8f, 0.208f, 0.273f) },
			{ 30, new Color(0.064f, 0.414f, 0.27f) },
			{ 31, new Color(0.764f, 0.496f, 0.225f) },
			{ 32, new Color(0.846f, 0.292f, 0.048f) },
			{ 33, new Color(0.8f, 0.058f, 0.13f) },
			{ 34, new Color(0.101f, 0.061f, 0.055f) },
			{ 35, new Color(0.8f, 0.115f, 0f) },
			{ 36, new Color(1f, 0.494f, 0f) },
			{ 37, new Color(0.51f, 0.243f, 0.078f) },
			{ 38, new Color(0.179f, 0.092f, 0.054f) },
			{ 39, new Color(0.431f, 0.718f, 0.8f) },
			{ 40, new Color(0.667f, 0.525f, 0.422f) },
			{ 41, new Color(0.182f, 0.251f, 0.303f) },
			{ 42, new Color(0.99f, 0.235f, 0f) },
			{ 43, new Color(0.303f, 0.129f, 0.063f) },
			{ 44, new Color(0.345f, 0.33f, 0.286f) },
			{ 45, new Color(0.089f, 0.277f, 0.022f) },
			{ 46, new Color(0.363f, 0.036f, 0.015f) },
			{ 47, new Color(0.165f, 0.11f, 0.066f) },
			{ 48, new Color(0.285f, 0.206f, 0.119f) },
			{ 49, new Color(0.013f, 0.026f, 0.089f) },
			{ 50, new Color(0.308f, 0.273f, 0.249f) },
			{ 51, new Color(0.774f, 0.447f, 0.085f) },
			{ 52, new Color(0.723f, 0.241f, 0.029f) },
			{ 53, new Color(0.313f, 0.043f, 0.028f) },
			{ 54, GammaToLinear(new Vector3(0.09019608f, 0.59607846f, 0.8156863f)) },
			{ 55, Color.White },
			{ 56, new Color(0.374f, 0.374f, 0.374f) },
			{ 57, new Color(0.26f, 0.585f, 0.735f) },
			{ 58, new Color(0.313f, 0.043f, 0.028f) },
			{ 59, new Color(0.106f, 0.319f, 0.029f) },
			{ 60, new Color(0.047f, 0.133f, 0.014f) },
			{ 61, new Color(0.027f, 0.073f, 0.009f) },
			{ 62, new Color(0.005f, 0.01f, 0.002f) },
			{ 63, new Color(0.504f, 0.008f, 0.009f) },
			{ 64, new Color(0.171f, 0.004f, 0.005f) },
			{ 65, new Color(0.073f, 0.003f, 0.003f) },
			{ 66, new Color(1f, 0.235f, 0f, 0.5f) },
			{ 67, new Color(0.2f, 0.2f, 0.2f) },
			{ 68, new Color(0.133f, 0.102f, 0.073f) },
			{ 69, new Color(0.109f, 0.8f, 1f) },
			{ 70, new Color(0f, 0.7921569f, 1f) },
			{ 71, new Color(0.42352942f, 1f, 0.91764706f) },
			{ 73, new Color(0.075f, 0.384f, 0.458f) },
			{ 74, new Color(0.075f, 0.0006f, 0.657f) },
			{ 75, new Color(0.165f, 0.165f, 0.165f) },
			{ 76, new Color(0.8f, 0.367f, 0.041f) },
			{ 77, new Color(0.079f, 0.024f, 0.657f) },
			{ 78, new Color(0.17f, 0.007f, 0.01f) },
			{ 79, new Color(0.177f, 0.087f, 0.041f) },
			{ 80, new Color(0.148f, 0.508f, 0.8f) },
			{ 81, new Color(0.032f, 0.418f, 0.784f) },
			{ 82, new Color(0.021f, 0.17f, 0.552f) },
			{ 83, new Color(0.159f, 0.037f, 0.58f) },
			{ 84, new Color(0.009f, 0.055f, 0.22f) },
			{ 85, new Color(0.01f, 0.21f, 0.212f) },
			{ 86, new Color(0.019f, 0.286f, 0.58f) },
			{ 87, new Color(0.442f, 0.081f, 0.032f) },
			{ 88, new Color(0.2f, 0.063f, 0.063f) },
			{ 89, new Color(0.101f, 0.061f, 0.055f) },
			{ 91, new Color(0.055f, 0.04f, 0.04f) },
			{ 92, new Color(0.208f, 0.077f, 0.021f) },
			{ 93, new Color(0.7f, 0.4f, 0.01f) },
			{ 94, new Color(0.016f, 0.159f, 0.099f) },
			{ 95, new Color(0.8f, 0.32f, 0.15f) },
			{ 101, new Color(0.1f, 0.574f, 0.363f) },
			{ 102, new Color(0.068f, 0.319f, 0.238f) },
			{ 103, new Color(0.004f, 0.037f, 0.159f) },
			{ 104, new Color(0f, 0f, 0f) },
			{ 105, new Color(0.757f, 0.358f, 0.128f) }
		};

		/// <summary>
		/// Cache for LoadStaticLobbyData: null until the first call, after which every call returns
		/// this same array, so a caller that changes its bytes changes what later callers get.
		/// </summary>
		private static byte[] staticLobbyData = null;

		/// <summary>
		/// Per-type count of GetService calls. Reset replaces the whole table, restarting every
		/// type at zero, so the next Loader for each type is built with the same arguments as the
		/// first one after the previous Reset, given the same session id.
		/// </summary>
		private static Dictionary<Type, int> randomCounters = new Dictionary<Type, int>(DelegateEqualityComparer<Type>.Default());

		/// <summary>
		/// Order matters: GetFilteredIds takes the first GetLevel() entries of this list, so 1, 3,
		/// 5, 9 and so on come before 2, 4, 6. ResetUnlockedIds replaces these initial contents,
		/// and it runs on every TryLoadSavedLanguage call, which Pause reaches through Resume.
		/// </summary>
		public static List<int> unlockedIds = new List<int>
		{
			1, 3, 5, 9, 13, 17, 2, 4, 6, 10, 14, 18, 7, 11, 15, 19, 8, 12, 16, 20, 36, 39, 41, 42, 43, 44
		};

		/// <summary>
		/// Ids used only when GameContext.GetUseDebugCamera() is true: GetGroupedIds adds this list
		/// as its own group and GetFilteredIds adds its members as allowed ids.
		/// </summary>
		public static List<int> extraIds = new List<int>
		{
			21, 22, 23, 24, 25, 26, 27, 28
		};

		/// <summary>
		/// Kept equal to unlockedIds.Count by ResetUnlockedIds, which sets it to 22, or to 23 when
		/// id 40 is appended.
		/// </summary>
		public static int unlockedCount = 22;

		/// <summary>
		/// Id to a pair of localisation key and palette key. GetCharacterName turns First into text
		/// and GetCharacterColor looks Second up in colorPalette; each Second value listed here is
		/// a key present in the palette, so for ids 1 to 44 that lookup succeeds, while any other
		/// id already throws on this table.
		/// </summary>
		public static Dictionary<int, Pair<Strings.Instance, int>> characterInfos = new Dictionary<int, Pair<Strings.Instance, int>>(DelegateEqualityComparer<int>.Default())
		{
			{ 1, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char1, 16) },
			{ 2, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char2, 23) },
			{ 3, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char3, 42) },
			{ 4, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char4, 30) },
			{ 5, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char5, 9) },
			{ 6, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char6, 14) },
			{ 7, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char7, 15) },
			{ 8, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char8, 4) },
			{ 9, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char9, 14) },
			{ 10, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char10, 4) },
			{ 11, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char11, 35) },
			{ 12, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char12, 49) },
			{ 13, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char13, 14) },
			{ 14, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char14, 49) },
			{ 15, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char15, 25) },
			{ 16, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char16, 16) },
			{ 17, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char17, 45) },
			{ 18, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char18, 26) },
			{ 19, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char19, 40) },
			{ 20, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char20, 23) },
			{ 21, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char21, 10) },
			{ 22, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char22, 42) },
			{ 23, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char23, 74) },
			{ 24, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char24, 30) },
			{ 25, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char25, 37) },
			{ 26, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char26, 46) },
			{ 27, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char27, 9) },
			{ 28, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char28, 4) },
			{ 29, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char29, 3) },
			{ 30, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char30, 60) },
			{ 31, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char31, 78) },
			{ 32, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char32, 79) },
			{ 33, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char33, 81) },
			{ 34, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char34, 81) },
			{ 35, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char35, 81) },
			{ 36, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char36, 92) },
			{ 37, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char37, 35) },
			{ 38, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char38, 4) },
			{ 39, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char39, 36) },
			{ 40, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char40, 35) },
			{ 41, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char41, 20) },
			{ 42, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char42, 20) },
			{ 43, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char43, 20) },
			{ 44, PairFactory.Create<Strings.Instance, int>(Strings.Instance.Char44, 51) }
		};

		/// <summary>
		/// Pi/2 in float precision, with halfTurn holding pi. Both are public static and writable,
		/// and BuildAnimationCache reads them each time an instance is created, so a change affects
		/// only caches built afterwards.
		/// </summary>
		public static float quarterTurn = 1.5707964f;

		public static float halfTurn = 3.1415927f;

		/// <summary>
		/// Order matters: LoadFileList runs first so HasMesh and GetPath work right after
		/// construction, the transform comes from Volume(), and Reset asks GetService for a Loader,
		/// which calls GameContext.GetCurrent().GetSessionId(); a current GameContext must
		/// therefore exist before an AssetLibrary is constructed.
		/// </summary>
		public AssetLibrary(ContentManager contentManager)
		{
			this.contentManager = contentManager;
			this.LoadFileList();
			this.SetTransform(Matrix.CreateScale(this.Volume()));
			this.Reset();
		}

		/// <summary>
		/// True only after SetLevel step 5; LoadAll ends in that state, while a caller stepping
		/// through SetLevel itself sees false until its last step.
		/// </summary>
		public bool IsReady()
		{
			return this.isReady;
		}

		private void SetReady(bool value)
		{
			this.isReady = value;
		}

		/// <summary>
		/// Returns the audio manager built in step 4, or null before that step.
		/// </summary>
		public AudioManager Screen()
		{
			return this.audioManager;
		}

		/// <summary>
		/// Builds a new list of the sprite entries on every call, so adding to or removing from the
		/// result never changes the sprites dictionary, and each call costs a copy of all values.
		/// </summary>
		public List<Entry> Layers()
		{
			return this.sprites.Values.ToList<Entry>();
		}

		/// <summary>
		/// Returns the live set, not a copy, so changes made through it alter what HasMesh and
		/// GetPath report.
		/// </summary>
		public HashSet<string> LoadedFiles()
		{
			return this.loadedFiles;
		}

		private void SetLoadedFiles(HashSet<string> files)
		{
			this.loadedFiles = files;
		}

		/// <summary>
		/// Fixed at 0.1 and independent of baseScale, so it does not follow changes to Volume() or
		/// Transform().
		/// </summary>
		public float Scale()
		{
			return 0.1f;
		}

		public Matrix Transform()
		{
			return this.transform;
		}

		private void SetTransform(Matrix value)
		{
			this.transform = value;
		}

		public float Volume()
		{
			return this.baseScale;
		}

		/// <summary>
		/// Always the Unicode font, whatever the current language.
		/// </summary>
		public SpriteFont MonoFont()
		{
			return this.unicodeFont;
		}

		/// <summary>
		/// Decides on every call from the current language: unicodeFont when
		/// LanguageExtensions.IsAsianScript reports it as Asian script, the main font otherwise, so
		/// a language switch changes the returned font without reloading anything.
		/// </summary>
		public SpriteFont Font()
		{
			if (!LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage()))
			{
				return this.font;
			}
			return this.unicodeFont;
		}

		public SpriteFont TitleFont()
		{
			return this.titleFont;
		}

		private void SetTitleFont(SpriteFont value)
		{
			this.titleFont = value;
		}

		public SpriteFont SmallFont()
		{
			return this.smallFont;
		}

		private void SetSmallFont(SpriteFont value)
		{
			this.smallFont = value;
		}

		/// <summary>
		/// Always the main font, even for Asian-script languages where Font() would return
		/// unicodeFont instead.
		/// </summary>
		public SpriteFont LargeFont()
		{
			return this.font;
		}

		public Color Tint()
		{
			return this.tint;
		}

		public Color ClearColor()
		{
			return this.clearColor;
		}

		/// <summary>
		/// Reads palette key 6 straight from the static table, so it works before any AssetLibrary
		/// exists.
		/// </summary>
		public static Color GetPrimaryColor()
		{
			return colorPalette[6];
		}

		/// <summary>
		/// Instance wrapper over the static palette; like PaletteColorOf, it throws
		/// KeyNotFoundException for absent keys such as 72 or 90.
		/// </summary>
		public Color ColorAt(int index)
		{
			return colorPalette[index];
		}

		public static Color PaletteColorOf(int index)
		{
			return colorPalette[index];
		}

		/// <summary>
		/// Reads Content/staticLobby.dat only on the first call and caches the bytes in the static
		/// field. The loop copies up to 16384 bytes per Read until Read returns 0, so a 40000-byte
		/// file arrives in reads of 16384, 16384 and 7232 bytes; later calls skip the file
		/// entirely.
		/// </summary>
		public static byte[] LoadStaticLobbyData()
		{
			if (staticLobbyData == null)
			{
				Stream stream = TitleContainer.OpenStream("Content/staticLobby.dat");
				byte[] buffer = new byte[16384];
				using (MemoryStream memoryStream = new MemoryStream())
				{
					int count;
					while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						memoryStream.Write(buffer, 0, count);
					}
					staticLobbyData = memoryStream.ToArray();
				}
			}
			return staticLobbyData;
		}

		/// <summary>
		/// Raises each component to the power 2.2 to turn gamma-encoded values into linear ones, so
		/// 0.5 becomes about 0.2176; palette key 54 is built this way from its gamma-space triple.
		/// </summary>
		public static Color GammaToLinear(Vector3 value)
		{
			return new Color((float)Math.Pow((double)value.X, 2.2), (float)Math.Pow((double)value.Y, 2.2), (float)Math.Pow((double)value.Z, 2.2));
		}

		/// <summary>
		/// Inverse of GammaToLinear with the exponent 1/2.2, so about 0.2176 maps back to 0.5; 0
		/// and 1 are left unchanged in both directions.
		/// </summary>
		public static Color LinearToGamma(Vector3 value)
		{
			return new Color((float)Math.Pow((double)value.X, 0.45454545454545453), (float)Math.Pow((double)value.Y, 0.45454545454545453), (float)Math.Pow((double)value.Z, 0.45454545454545453));
		}

		/// <summary>
		/// Converts a linear colour to gamma space through its Vector3 components in the 0 to 1
		/// range; the colour's alpha is not carried over, and the result gets the opaque alpha of
		/// the three-component Color constructor.
		/// </summary>
		public static Color ConvertColorToGamma(Color color)
		{
			return LinearToGamma(color.ToVector3());
		}

		/// <summary>
		/// Returns the live list rather than a copy, so callers see nodes as BuildInstanceList
		/// appends them and must not add or remove entries themselves.
		/// </summary>
		public List<MeshNode> Instances()
		{
			return this.instances;
		}

		/// <summary>
		/// Returns the live dictionary; FindAsset is the accessor that hands out new ModelAsset
		/// objects instead of the stored ones.
		/// </summary>
		public Dictionary<string, ModelAsset> ModelGroups()
		{
			return this.modelGroups;
		}

		/// <summary>
		/// Restarts the counters for every Type, then requests this library's own Loader as the
		/// first typeof(AssetLibrary) request, so after each Reset the library's Loader is built
		/// from counter 0 and the seed 0, varying only with the session id.
		/// </summary>
		public void Reset()
		{
			lock (this.syncRoot)
			{
				randomCounters = new Dictionary<Type, int>(DelegateEqualityComparer<Type>.Default());
				this.random = this.GetService(typeof(AssetLibrary));
			}
		}

		public Video LoadVideo(string name)
		{
			return this.contentManager.Load<Video>(name);
		}

		/// <summary>
		/// Parses the embedded localisation bytes into a language-to-strings table. A new
		/// MemoryStream wraps the same byte array on every call, and the table is rebuilt each time
		/// rather than kept here.
		/// </summary>
		public Dictionary<Strings.LanguageID, Dictionary<Strings.Instance, string>> LoadLocalizationTable()
		{
			return LocalizationCsvReader.ReadLocalizationTable(new MemoryStream(App.Contracts.EmbeddedData.bytes));
		}

		/// <summary>
		/// Builds a Loader from two numbers: the current GameContext's session id multiplied by the
		/// number of earlier requests for this Type plus one, and a seed that is fixed for the
		/// listed types and the Type's hash code otherwise. With session id 5 the first request for
		/// a type passes 5, the second 10 and the third 15. The counter is read and advanced inside
		/// the lock, so each call made under it gets its own count.
		/// </summary>
		public Loader GetService(Type type)
		{
			int counter = 0;
			lock (this.syncRoot)
			{
				if (!randomCounters.ContainsKey(type))
				{
					randomCounters.Add(type, 0);
				}
				counter = randomCounters[type];
				randomCounters[type]++;
			}
			int seed = type.GetHashCode();
			// Fixed seeds replace the hash code for these types, so their Loaders depend only on
			// the session id and call count; every other type falls back to type.GetHashCode().
			if (type == typeof(AssetLibrary))
			{
				seed = 0;
			}
			else if (type == typeof(Palette))
			{
				seed = 2;
			}
			else if (type == typeof(LevelBase))
			{
				seed = 18740985;
			}
			else if (type == typeof(Gameplay.Creature))
			{
				seed = 50161303;
			}
			else if (type == typeof(Rendering.MessagePump))
			{
				seed = 1102047;
			}
			else if (type == typeof(ParticleEmitter))
			{
				seed = 47435789;
			}
			else if (type == typeof(Blueprint))
			{
				seed = 50056167;
			}
			else if (type == typeof(SoundManager))
			{
				seed = 159465;
			}
			// The first argument changes with both the session and the call count while the second
			// stays fixed per type, so repeated requests for one type in one session get different
			// first arguments.
			return new Loader((ulong)(GameContext.GetCurrent().GetSessionId() * (counter + 1)), (ulong)seed);
		}

		public void Stop()
		{
		}

		/// <summary>
		/// Returns a new ModelAsset constructed from the stored one, so callers never hold the
		/// dictionary's own instance; a name with no exact match yields null.
		/// </summary>
		public ModelAsset FindAsset(string name)
		{
			ModelAsset asset;
			if (this.modelGroups.TryGetValue(name, out asset))
			{
				return new ModelAsset(asset);
			}
			return null;
		}

		/// <summary>
		/// Bounds-checked read of the instance list: an index below 0 or at or above Count yields
		/// null instead of an ArgumentOutOfRangeException.
		/// </summary>
		public MeshNode FindSlot(int index)
		{
			if (index >= 0 && index < this.instances.Count)
			{
				return this.instances[index];
			}
			return null;
		}

		/// <summary>
		/// Counts instance nodes and has nothing to do with isReady; it is 0 until step 2 builds
		/// the list.
		/// </summary>
		public int ReadyCount()
		{
			return this.instances.Count;
		}

		/// <summary>
		/// Takes the first frame of the requested animation from a fresh ModelAsset. An unknown
		/// name makes FindAsset return null, and the chained call then throws
		/// NullReferenceException rather than returning null.
		/// </summary>
		public MeshNode CreateAsset(string name, AnimationType type = AnimationType.Idle)
		{
			return this.FindAsset(name).GetFrames(type)[0];
		}

		public ModelAsset LoadModel(string name)
		{
			return this.FindAsset(name);
		}

		/// <summary>
		/// Returns null for a name without a sprite; the ContainsKey test keeps the indexer from
		/// throwing KeyNotFoundException.
		/// </summary>
		public Entry LoadSettings(string name)
		{
			if (!this.sprites.ContainsKey(name))
			{
				return null;
			}
			return this.sprites[name];
		}

		/// <summary>
		/// Null before SetLevel step 4 has created the event table, and null for unknown names
		/// after it, so callers only need a null check.
		/// </summary>
		public Tile LoadEntries(string name)
		{
			if (this.soundEvents == null)
			{
				return null;
			}
			Tile tile;
			if (this.soundEvents.TryGetValue(name, out tile))
			{
				return tile;
			}
			return null;
		}

		/// <summary>
		/// Collects a song and its suffixed variants. The base name must exist or an Exception is
		/// thrown; "_rain", "_fog", "_snow", "_night" and "_earthquake" then fill Option3, Option2,
		/// Option3, Option4 and Option3. Option3 is written in the order rain, snow, earthquake, so
		/// the last present one wins: with "X", "X_rain" and "X_snow" present, Option1 maps to X
		/// and Option3 to X_snow.
		/// </summary>
		public Dictionary<Binding, Tile> GetGroups(string name)
		{
			Dictionary<Binding, Tile> groups = new Dictionary<Binding, Tile>(DelegateEqualityComparer<Binding>.Default());
			if (this.songs.ContainsKey(name))
			{
				groups[Binding.Option1] = this.songs[name];
			}
			else
			{
				throw new Exception("Song " + name + " not existing");
			}
			if (this.songs.ContainsKey(name + "_rain"))
			{
				groups[Binding.Option3] = this.songs[name + "_rain"];
			}
			if (this.songs.ContainsKey(name + "_fog"))
			{
				groups[Binding.Option2] = this.songs[name + "_fog"];
			}
			if (this.songs.ContainsKey(name + "_snow"))
			{
				groups[Binding.Option3] = this.songs[name + "_snow"];
			}
			if (this.songs.ContainsKey(name + "_night"))
			{
				groups[Binding.Option4] = this.songs[name + "_night"];
			}
			if (this.songs.ContainsKey(name + "_earthquake"))
			{
				groups[Binding.Option3] = this.songs[name + "_earthquake"];
			}
			return groups;
		}

		/// <summary>
		/// Returns the library's own Loader, the same object every draw helper below uses, so draws
		/// made through it and through those helpers advance one shared sequence.
		/// </summary>
		public Loader Random()
		{
			return this.random;
		}

		/// <summary>
		/// Each component is a draw shifted down by 0.5 and multiplied by its extent, so a draw of
		/// 0.75 with x = 4 gives 1 and a draw of 0.25 gives -1. Draws are taken in X, Y, Z order
		/// from the shared random field.
		/// </summary>
		public Vector3 RandomVector3(float x, float y, float z)
		{
			return new Vector3(((float)this.random.NextDouble() - 0.5f) * x, ((float)this.random.NextDouble() - 0.5f) * y, ((float)this.random.NextDouble() - 0.5f) * z);
		}

		/// <summary>
		/// Same centring as RandomVector3 on two axes, taking two draws in X, Y order.
		/// </summary>
		public Vector2 RandomVector2(float x, float y)
		{
			return new Vector2(((float)this.random.NextDouble() - 0.5f) * x, ((float)this.random.NextDouble() - 0.5f) * y);
		}

		public Microsoft.Xna.Framework.Graphics.Effect Effect()
		{
			return this.effect;
		}

		private void SetEffect(Microsoft.Xna.Framework.Graphics.Effect value)
		{
			this.effect = value;
		}

		public Microsoft.Xna.Framework.Graphics.Effect PostEffect()
		{
			return this.postEffect;
		}

		private void SetPostEffect(Microsoft.Xna.Framework.Graphics.Effect value)
		{
			this.postEffect = value;
		}

		/// <summary>
		/// Reads Content/files.xnb line by line, cuts each line at its last dot and turns
		/// backslashes into slashes. The set is replaced before reading, so it ends up holding only
		/// this file's entries; lines with no dot are dropped.
		/// </summary>
		private void LoadFileList()
		{
			StreamReader reader = new StreamReader(TitleContainer.OpenStream("Content/files.xnb"));
			this.SetLoadedFiles(new HashSet<string>());
			string text;
			while ((text = reader.ReadLine()) != null)
			{
				// LastIndexOf finds the final dot, so "sprites\Emoji\Star.xnb" becomes
				// "sprites/Emoji/Star"; a folder name with a dot in it keeps everything up to the
				// last dot only.
				int num = text.LastIndexOf(".");
				if (num >= 0)
				{
					text = text.Substring(0, num);
					text = text.Replace('\\', '/');
					this.LoadedFiles().Add(text);
				}
			}
			reader.Close();
		}

		/// <summary>
		/// Returns the element at an index from NextIntBelow(array.Length) as object, so callers
		/// must cast it; each call advances the shared random sequence.
		/// </summary>
		public object PickRandom(Array array)
		{
			return array.GetValue(this.random.NextIntBelow(array.Length));
		}

		/// <summary>
		/// Scales one draw by 2 pi, so a draw of 0.25 gives pi/2 and 0.5 gives pi.
		/// </summary>
		public float NextAngle()
		{
			return 2f * (float)this.random.NextDouble() * 3.1415927f;
		}

		/// <summary>
		/// Returns whole quarter turns: the integer n from NextIntInRange(0, 4) becomes n times
		/// pi/2, so n = 1 gives pi/2 and n = 2 gives pi.
		/// </summary>
		public float Speed()
		{
			return 0.5f * (float)this.random.NextIntInRange(0, 4) * 3.1415927f;
		}

		/// <summary>
		/// Passes the font, character, width and scale-down flag unchanged to
		/// SpriteFontInternals.ScaleCharacterWidth.
		/// </summary>
		private void ScaleGlyph(SpriteFont spriteFont, char character, float width, bool scaleDown)
		{
			App.Contracts.SpriteFontInternals.ScaleCharacterWidth(spriteFont, character, width, scaleDown);
		}

		/// <summary>
		/// Applies the language saved in language.txt and returns true, or logs a warning and
		/// returns false when file storage is missing, the file does not exist, or its text does
		/// not parse as a LanguageID. Resume uses false to fall back to the profiler's language.
		/// </summary>
		private bool TryLoadSavedLanguage()
		{
			// The unlock list is reset before any check, so it is rebuilt even on every path that
			// returns false.
			this.ResetUnlockedIds();
			if (GameApp.FileStorage == null)
			{
				Console.WriteLine("   Warning: no platform file access");
				return false;
			}
			// Result waits for the storage task, so both this check and the read below block the
			// calling thread until the platform answers.
			if (!GameApp.FileStorage.Exists("language.txt").Result)
			{
				Console.WriteLine("   Warning: no language.txt");
				return false;
			}
			Strings.LanguageID languageID;
			if (!Enum.TryParse<Strings.LanguageID>(GameApp.FileStorage.ReadText("language.txt").Result, out languageID))
			{
				Console.WriteLine("   Warning: failed reading or parsing language.txt");
				return false;
			}
			Console.WriteLine("   Using loaded language '{0}'.", languageID);
			// Passes false here while the fallback in Resume passes true, so the two paths differ
			// only in that second argument to ApplyLanguage.
			Strings.ApplyLanguage(languageID, false);
			return true;
		}

		/// <summary>
		/// Picks the language: the saved one when TryLoadSavedLanguage succeeds, otherwise the
		/// profiler's language; either way the unlocked id list has already been reset.
		/// </summary>
		public void Resume()
		{
			Console.WriteLine("Assets.LoadOrAssignPreferredLanguage() called.");
			bool flag = this.TryLoadSavedLanguage();
			if (!flag)
			{
				Strings.LanguageID languageID = GameApp.Profiler.GetLanguage();
				Console.WriteLine("   Using default language '{0}'.", languageID);
				Strings.ApplyLanguage(languageID, true);
			}
		}

		/// <summary>
		/// First loading stage, run by LoadAll before the numbered steps. Translations load before
		/// Resume so the chosen language has its table, then the two main fonts and the
		/// loading-screen textures are loaded, and the fonts' private-use glyphs and line spacing
		/// are adjusted.
		/// </summary>
		public void Pause()
		{
			Strings.LoadTranslations(this.LoadLocalizationTable());
			this.Resume();
			// These two fonts are loaded here and again only when null in step 0, so the glyph
			// widths and spacing set below stay on the font objects step 0 keeps.
			this.font = this.contentManager.Load<SpriteFont>("fonts/font");
			this.unicodeFont = this.contentManager.Load<SpriteFont>("fonts/fontUnicode");
			string[] array = new string[]
			{
				"Splashscreen/Splashscreen_1080p",
				"Splashscreen/Splashscreen_4K",
				"Loading_Icon/Loading_Icon_0",
				"Loading_Icon/Loading_Icon_1",
				"Loading_Icon/Loading_Icon_2",
				"Loading_Icon/Loading_Icon_3",
				"Loading_Icon/Loading_Icon_4",
				"Loading_Icon/Loading_Icon_5",
				"Loading_Icon/Loading_Icon_6",
				"Loading_Icon/Loading_Icon_7",
				"Update/Underwater",
				"Booth/BoothBannerReplay",
				"Booth/BoothBannerInGame",
				"Update/DemoBanner720h",
				"Update/DemoBanner1080h",
				"Update/DemoBanner2160h",
				"Textures/Grid_1",
				"Textures/CircleGrid_2",
				"Textures/CircleGrid_3",
				"Textures/Blueprint_Skewed_1080p",
				"Textures/Blueprint_Skewed_4K",
				// The loading screen's background, which LoadingScreen2 asks for by an empty name.
				""
			};
			// Each name becomes a sprite covering its whole texture: both rectangles span from 0,0
			// to the texture's size, the stored path keeps the "sprites/" prefix, and the last
			// value is 1. A 1920 by 1080 texture gets two 1920 by 1080 rectangles.
			foreach (string text in array)
			{
				Texture2D texture2D = this.contentManager.Load<Texture2D>("sprites/" + text);
				this.sprites[text] = new Entry(texture2D, new Rectangle(0, 0, texture2D.Width, texture2D.Height), new Rectangle(0, 0, texture2D.Width, texture2D.Height), "sprites/" + text, false, 1f);
			}
			// Private-use characters U+E000 to U+E004 get rising widths in each font with separate
			// values: 5 to 18 for unicodeFont with the flag false, 3.28 to about 12.06 for the
			// main font with the flag true.
			this.ScaleGlyph(this.unicodeFont, '\uE000', 5f, false);
			this.ScaleGlyph(this.unicodeFont, '\uE001', 6f, false);
			this.ScaleGlyph(this.unicodeFont, '\uE002', 8f, false);
			this.ScaleGlyph(this.unicodeFont, '\uE003', 10f, false);
			this.ScaleGlyph(this.unicodeFont, '\uE004', 18f, false);
			this.ScaleGlyph(this.font, '\uE000', 3.28f, true);
			this.ScaleGlyph(this.font, '\uE001', 4f, true);
			this.ScaleGlyph(this.font, '\uE002', 5.3f, true);
			this.ScaleGlyph(this.font, '\uE003', 6.7f, true);
			this.ScaleGlyph(this.font, '\uE004', 12.059999f, true);
			// Adds the offset to whatever spacing the font objects have at this point, after
			// loading and glyph changes.
			this.font.LineSpacing += LineSpacingOffset;
			this.unicodeFont.LineSpacing += LineSpacingOffset;
		}

		/// <summary>
		/// Six labels, one per SetLevel step; LoadAll uses this array's length as its step count,
		/// so a label added without a matching case in SetLevel gives a step that does nothing.
		/// </summary>
		public Strings.Instance[] Meshes()
		{
			return new Strings.Instance[]
			{
				Strings.Instance.LoadingFonts,
				Strings.Instance.LoadingShader,
				Strings.Instance.LoadingModels,
				Strings.Instance.LoadingTextures,
				Strings.Instance.LoadingSounds,
				Strings.Instance.LoadingMusic
			};
		}

		/// <summary>
		/// Runs one numbered loading step and returns, so callers can spread loading over several
		/// frames; numbers outside 0 to 5 do nothing. Steps are meant to run in order: step 3
		/// builds icons from atlas sprites loaded just before, and step 5 sets readiness after
		/// everything else.
		/// </summary>
		public void SetLevel(int step)
		{
			switch (step)
			{
			case 0:
				this.LoadFontsIfMissing();
				return;
			case 1:
				this.LoadShaders();
				return;
			case 2:
				this.BuildInstanceList();
				return;
			// Atlas first, because LoadButtonIcons builds the "Floppy" icon from the atlas entry
			// "Emoji/Floppy" and hands this library to every SpriteAnimation it creates.
			case 3:
				this.LoadSpriteAtlas();
				this.LoadButtonIcons();
				return;
			// Volume settings are loaded through the current user session right after the banks
			// have registered their events.
			case 4:
				this.LoadSoundBanks();
				GameContext.GetCurrent().GetUserSession().LoadVolumeSettings();
				return;
			// Readiness is set last, after the save manager call, the blueprint load and the
			// entity definitions, so IsReady() turns true only once this step's work has finished.
			case 5:
				GameContext.GetCurrent().GetSaveManager().n();
				GameContext.GetCurrent().GetViewManager().LoadBlueprint();
				this.LoadEntityDefinitions();
				this.SetReady(true);
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Only the two main fonts are skipped when already present; the title and small fonts are
		/// loaded on every call.
		/// </summary>
		public void LoadFontsIfMissing()
		{
			if (this.font == null)
			{
				this.font = this.contentManager.Load<SpriteFont>("fonts/font");
			}
			if (this.unicodeFont == null)
			{
				this.unicodeFont = this.contentManager.Load<SpriteFont>("fonts/fontUnicode");
			}
			this.SetTitleFont(this.contentManager.Load<SpriteFont>("fonts/polyrail"));
			this.SetSmallFont(this.contentManager.Load<SpriteFont>("fonts/monorail"));
		}

		/// <summary>
		/// Loads the regular and HQ shadow shaders; effect and postEffect stay null until this
		/// runs.
		/// </summary>
		public void LoadShaders()
		{
			this.SetEffect(this.contentManager.Load<Microsoft.Xna.Framework.Graphics.Effect>("shaders/shadowShader"));
			this.SetPostEffect(this.contentManager.Load<Microsoft.Xna.Framework.Graphics.Effect>("shaders/shadowShader.HQ"));
		}

		/// <summary>
		/// Loads everything synchronously in one call: Pause, then SetLevel(0) to SetLevel(5) in
		/// order, ending with IsReady() true.
		/// </summary>
		public void LoadAll()
		{
			this.Pause();
			for (int i = 0; i < this.Meshes().Length; i++)
			{
				this.SetLevel(i);
			}
		}

		/// <summary>
		/// Returns the live event table, null before step 4.
		/// </summary>
		public Dictionary<string, Tile> SoundEvents()
		{
			return this.soundEvents;
		}

		/// <summary>
		/// Replaces the audio manager and the event table, then loads the strings bank with no
		/// callback before the master bank, whose callback records each reported event Tile by
		/// name.
		/// </summary>
		private void LoadSoundBanks()
		{
			this.audioManager = new AudioManager();
			this.soundEvents = new Dictionary<string, Tile>(DelegateEqualityComparer<string>.Default());
			this.audioManager.LoadBank("Content\\sounds\\Master Bank.strings.bank", null);
			this.audioManager.LoadBank("Content\\sounds\\Master Bank.bank", new Action<Tile>(this.RegisterSoundEvent));
		}

		/// <summary>
		/// Indexer assignment, so a later event with the same name replaces the earlier Tile
		/// instead of throwing.
		/// </summary>
		private void RegisterSoundEvent(Tile tile)
		{
			this.soundEvents[tile.GetName()] = tile;
		}

		/// <summary>
		/// Reads the table with its indexer, so any id outside 1 to 44 throws KeyNotFoundException.
		/// </summary>
		public static string GetCharacterName(int id)
		{
			return Strings.GetText(characterInfos[id].First);
		}

		/// <summary>
		/// Two table lookups: id 3 gives palette key 42, which is Color(0.99, 0.235, 0).
		/// </summary>
		public static Color GetCharacterColor(int id)
		{
			return colorPalette[characterInfos[id].Second];
		}

		/// <summary>
		/// Builds a new list on each call: ids 1 to 20 and 30 to 32 always, plus 21 to 28 with the
		/// debug camera, then 33 to 35 and the single ids 36 to 44, each behind its own GameContext
		/// flag. With no flags set the list holds 31 ids with the debug camera and 23 without.
		/// </summary>
		public static List<int> GetAvailableIds()
		{
			List<int> list = null;
			if (GameContext.GetUseDebugCamera())
			{
				list = new List<int>
				{
					1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 30, 31, 32
				};
			}
			else
			{
				list = new List<int>
				{
					1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 30, 31, 32
				};
			}
			// Flag-driven ids are appended after the base ids in rising order, so the list stays
			// sorted ascending.
			if (GameContext.GetCurrent().GetShowMenuHints())
			{
				list.Add(33);
				list.Add(34);
				list.Add(35);
			}
			if (GameContext.GetCurrent().GetShowPlayerNames())
			{
				list.Add(36);
			}
			if (GameContext.GetCurrent().GetIsOfflineMode())
			{
				list.Add(37);
			}
			if (GameContext.GetCurrent().GetShowWarnings())
			{
				list.Add(38);
			}
			if (GameContext.GetCurrent().GetShowDebugOverlay())
			{
				list.Add(39);
			}
			if (GameContext.GetCurrent().GetShowIntro())
			{
				list.Add(40);
			}
			if (GameContext.GetCurrent().IsAfterVersion2021())
			{
				list.Add(41);
			}
			if (GameContext.GetCurrent().IsAfterVersion2022())
			{
				list.Add(42);
			}
			if (GameContext.GetCurrent().IsAfterVersion2022Alt())
			{
				list.Add(43);
			}
			if (GameContext.GetCurrent().GetAlwaysTrueAlt())
			{
				list.Add(44);
			}
			return list;
		}

		/// <summary>
		/// Restores the 22 default ids in their fixed order, then appends 40 only when the game is
		/// not a new version, the intro flag is on and the progress data has not yet seen id 40;
		/// unlockedCount is updated to match.
		/// </summary>
		private void ResetUnlockedIds()
		{
			unlockedIds.Clear();
			unlockedIds.AddRange(new List<int>
			{
				1, 3, 5, 9, 13, 17, 2, 4, 6, 10, 14, 18, 7, 11, 15, 19, 8, 12, 16, 20, 36, 39
			});
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			if (!GameContext.GetCurrent().GetIsNewVersion() && GameContext.GetCurrent().GetShowIntro() && !progress.seenIds.Contains(40))
			{
				unlockedIds.Add(40);
			}
			unlockedCount = unlockedIds.Count;
		}

		/// <summary>
		/// Builds groups in a fixed order: six groups covering 1 to 20, then one group of whichever
		/// ids 36 to 44 pass their flags, then 30 to 32, then 33 to 35 behind the menu-hint flag,
		/// then the extra ids with the debug camera.
		/// </summary>
		public static List<List<int>> GetGroupedIds()
		{
			List<List<int>> list = new List<List<int>>
			{
				new List<int> { 1, 2 },
				new List<int> { 3, 4 },
				new List<int> { 5, 6, 7, 8 },
				new List<int> { 9, 10, 11, 12 },
				new List<int> { 13, 14, 15, 16 },
				new List<int> { 17, 18, 19, 20 }
			};
			List<int> list2 = new List<int>();
			if (GameContext.GetCurrent().GetShowPlayerNames())
			{
				list2.Add(36);
			}
			if (GameContext.GetCurrent().GetIsOfflineMode())
			{
				list2.Add(37);
			}
			if (GameContext.GetCurrent().GetShowWarnings())
			{
				list2.Add(38);
			}
			if (GameContext.GetCurrent().GetShowDebugOverlay())
			{
				list2.Add(39);
			}
			if (GameContext.GetCurrent().GetShowIntro())
			{
				list2.Add(40);
			}
			if (GameContext.GetCurrent().IsAfterVersion2021())
			{
				list2.Add(41);
			}
			if (GameContext.GetCurrent().IsAfterVersion2022())
			{
				list2.Add(42);
			}
			if (GameContext.GetCurrent().IsAfterVersion2022Alt())
			{
				list2.Add(43);
			}
			if (GameContext.GetCurrent().GetAlwaysTrueAlt())
			{
				list2.Add(44);
			}
			// The flag-driven group is added only when it has members, so this method adds no
			// empty inner list.
			if (list2.Count > 0)
			{
				list.Add(list2);
			}
			list.Add(new List<int> { 30, 31, 32 });
			if (GameContext.GetCurrent().GetShowMenuHints())
			{
				list.Add(new List<int> { 33, 34, 35 });
			}
			if (GameContext.GetUseDebugCamera())
			{
				// Adds the static extraIds list itself, not a copy, so a caller that changes this
				// inner list changes extraIds for every later call.
				list.Add(extraIds);
			}
			return list;
		}

		/// <summary>
		/// Gathers allowed ids, then filters GetAvailableIds by them, so the result keeps that
		/// method's ascending order and holds only ids that are also available.
		/// </summary>
		public static List<int> GetFilteredIds()
		{
			// Takes the first GetLevel() entries of unlockedIds in list order: level 3 allows 1, 3
			// and 5, and level 7 allows 1, 3, 5, 9, 13, 17 and 2. GetRange throws when the level
			// is negative or exceeds the list's count.
			List<int> allowedIds = unlockedIds.GetRange(0, GameContext.GetCurrent().GetMenuController().GetLevel());
			// Ids 30 to 35 are always allowed here; whether they appear still depends on
			// GetAvailableIds, which offers 33 to 35 only with the menu-hint flag.
			allowedIds.Add(30);
			allowedIds.Add(31);
			allowedIds.Add(32);
			allowedIds.Add(33);
			allowedIds.Add(34);
			allowedIds.Add(35);
			if (GameContext.GetCurrent().GetIsOfflineMode())
			{
				allowedIds.Add(37);
			}
			if (GameContext.GetCurrent().GetShowWarnings())
			{
				// Id 38 needs its flag plus one of: the game being paused, 38 already in seenIds,
				// or the Option8 achievement unlocked.
				if (GameContext.GetCurrent().GetIsPaused() || GameContext.GetCurrent().GetMenuController().seenIds.Contains(38) || GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(Kind.Option8))
				{
					allowedIds.Add(38);
				}
			}
			// Ids 40 to 43 share one pattern: their flag, then either the pause state or the id
			// already being in seenIds.
			if (GameContext.GetCurrent().GetShowIntro())
			{
				if (GameContext.GetCurrent().GetIsPaused() || GameContext.GetCurrent().GetMenuController().seenIds.Contains(40))
				{
					allowedIds.Add(40);
				}
			}
			if (GameContext.GetCurrent().IsAfterVersion2021())
			{
				if (GameContext.GetCurrent().GetIsPaused() || GameContext.GetCurrent().GetMenuController().seenIds.Contains(41))
				{
					allowedIds.Add(41);
				}
			}
			if (GameContext.GetCurrent().IsAfterVersion2022())
			{
				if (GameContext.GetCurrent().GetIsPaused() || GameContext.GetCurrent().GetMenuController().seenIds.Contains(42))
				{
					allowedIds.Add(42);
				}
			}
			if (GameContext.GetCurrent().IsAfterVersion2022Alt())
			{
				if (GameContext.GetCurrent().GetIsPaused() || GameContext.GetCurrent().GetMenuController().seenIds.Contains(43))
				{
					allowedIds.Add(43);
				}
			}
			// With the debug camera, ids 21 to 28 are allowed and GetAvailableIds also lists them,
			// so they pass the final filter.
			if (GameContext.GetUseDebugCamera())
			{
				allowedIds.AddRange(extraIds);
			}
			// Id 44 needs its flag and a seen entry; unlike 38 and 40 to 43, the pause state alone
			// does not admit it.
			if (GameContext.GetCurrent().GetAlwaysTrueAlt() && GameContext.GetCurrent().GetMenuController().seenIds.Contains(44))
			{
				allowedIds.Add(44);
			}
			// Allowed ids that are not available are dropped here, for example 36 and 39 from the
			// unlock list when their flags are off.
			return GetAvailableIds().Where(id => allowedIds.Contains(id)).ToList();
		}

		/// <summary>
		/// Reads Content/sprites/info, a run of records describing atlas regions, until PeekChar
		/// reports no more data. Atlas pages "sprites/tex_N" are loaded lazily the first time a
		/// record refers to page N, and each kept record becomes an Entry in sprites under its
		/// normalised name.
		/// </summary>
		public virtual void LoadSpriteAtlas()
		{
			List<Texture2D> list = new List<Texture2D>();
			BinaryReader binaryReader = new BinaryReader(TitleContainer.OpenStream("Content/sprites/info"));
			while (binaryReader.PeekChar() > 0)
			{
				// Record layout: an Int32 name length and that many UTF-8 bytes, an Int32 page
				// index, two rectangles of four Int32 values each as x, y, width, height, and a
				// Single passed as the Entry's last argument.
				int count = binaryReader.ReadInt32();
				string text = Encoding.UTF8.GetString(binaryReader.ReadBytes(count));
				int num = binaryReader.ReadInt32();
				int x = binaryReader.ReadInt32();
				int y = binaryReader.ReadInt32();
				int width = binaryReader.ReadInt32();
				int height = binaryReader.ReadInt32();
				int x2 = binaryReader.ReadInt32();
				int y2 = binaryReader.ReadInt32();
				int width2 = binaryReader.ReadInt32();
				int height2 = binaryReader.ReadInt32();
				float z = binaryReader.ReadSingle();
				// Normalises the name: backslashes to slashes, one leading slash dropped, then the
				// last four characters cut, so "\Emoji\Star.png" becomes "Emoji/Star". A name
				// shorter than four characters at this point makes Substring throw.
				text = text.Replace('\\', '/');
				if (text[0] == '/')
				{
					text = text.Substring(1);
				}
				text = text.Substring(0, text.Length - 4);
				// Records under "Textures" are skipped entirely and load no page.
				if (!text.StartsWith("Textures"))
				{
					// A page is loaded only when its index equals the number loaded so far, so
					// pages must first appear in the order 0, 1, 2 and so on; a record naming page
					// 3 while only pages 0 and 1 are loaded leaves the list short and list[num]
					// throws.
					if (list.Count<Texture2D>() == num)
					{
						list.Add(this.contentManager.Load<Texture2D>(string.Format("sprites/tex_{0}", num)));
					}
					// Loading icons can still trigger a page load above but are not stored, so the
					// whole-texture entries Pause registered under those names remain the ones in
					// use.
					if (!text.StartsWith("Loading_Icon"))
					{
						this.sprites[text] = new Entry(list[num], new Rectangle(x, y, width, height), new Rectangle(x2, y2, width2, height2), text, false, z);
					}
				}
			}
			binaryReader.Close();
		}

		/// <summary>
		/// Copies the rest of the stream into a new array in 16384-byte chunks; the stream is read
		/// to its end but not closed, so the caller keeps ownership of it.
		/// </summary>
		public static byte[] ReadStreamBytes(Stream stream)
		{
			byte[] array = new byte[16384];
			byte[] result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				int count;
				while ((count = stream.Read(array, 0, array.Length)) > 0)
				{
					memoryStream.Write(array, 0, count);
				}
				result = memoryStream.ToArray();
			}
			return result;
		}

		/// <summary>
		/// Creates the icon table anew and fills it with controller and keyboard button animations,
		/// pointers, emoji, wagon icons and single icons. Every SpriteAnimation receives this
		/// library, and "Floppy" is built from an existing atlas Entry, so LoadSpriteAtlas must
		/// have run first.
		/// </summary>
		public void LoadButtonIcons()
		{
			this.buttonIcons = new Dictionary<string, SpriteAnimation>(DelegateEqualityComparer<string>.Default());
			foreach (Pair<string, int> button in new Pair<string, int>[]
			{
				PairFactory.Create<string, int>("XBox/A", 1),
				PairFactory.Create<string, int>("XBox/B", 1),
				PairFactory.Create<string, int>("XBox/L", 1),
				PairFactory.Create<string, int>("XBox/LBump", 2),
				PairFactory.Create<string, int>("XBox/LTrig", 1),
				PairFactory.Create<string, int>("XBox/R", 1),
				PairFactory.Create<string, int>("XBox/RBump", 2),
				PairFactory.Create<string, int>("XBox/RTrig", 1),
				PairFactory.Create<string, int>("XBox/X", 1),
				PairFactory.Create<string, int>("XBox/Y", 1),
				PairFactory.Create<string, int>("XBox/DPAD", 1),
				PairFactory.Create<string, int>("XBox/DPAD_D", 1),
				PairFactory.Create<string, int>("XBox/DPAD_L", 1),
				PairFactory.Create<string, int>("XBox/DPAD_R", 1),
				PairFactory.Create<string, int>("XBox/DPAD_U", 1),
				PairFactory.Create<string, int>("XBox/Menu", 1),
				PairFactory.Create<string, int>("XBox/Select", 1),
				PairFactory.Create<string, int>("XBox/L_PRESS", 1),
				PairFactory.Create<string, int>("XBox/R_PRESS", 1),
				PairFactory.Create<string, int>("PS/A", 1),
				PairFactory.Create<string, int>("PS/B", 1),
				PairFactory.Create<string, int>("PS/L", 1),
				PairFactory.Create<string, int>("PS/LBump", 2),
				PairFactory.Create<string, int>("PS/LTrig", 1),
				PairFactory.Create<string, int>("PS/R", 1),
				PairFactory.Create<string, int>("PS/RBump", 2),
				PairFactory.Create<string, int>("PS/RTrig", 1),
				PairFactory.Create<string, int>("PS/X", 1),
				PairFactory.Create<string, int>("PS/Y", 1),
				PairFactory.Create<string, int>("PS/DPAD", 1),
				PairFactory.Create<string, int>("PS/DPAD_D", 1),
				PairFactory.Create<string, int>("PS/DPAD_L", 1),
				PairFactory.Create<string, int>("PS/DPAD_R", 1),
				PairFactory.Create<string, int>("PS/DPAD_U", 1),
				PairFactory.Create<string, int>("PS/Menu", 1),
				PairFactory.Create<string, int>("PS/L_PRESS", 1),
				PairFactory.Create<string, int>("PS/R_PRESS", 1),
				PairFactory.Create<string, int>("PC/W", 1),
				PairFactory.Create<string, int>("PC/Empty", 1),
				PairFactory.Create<string, int>("PC/W_AZERTY", 1),
				PairFactory.Create<string, int>("PC/W_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/A", 1),
				PairFactory.Create<string, int>("PC/A_AZERTY", 1),
				PairFactory.Create<string, int>("PC/A_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/S", 1),
				PairFactory.Create<string, int>("PC/S_AZERTY", 1),
				PairFactory.Create<string, int>("PC/S_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/D", 1),
				PairFactory.Create<string, int>("PC/D_AZERTY", 1),
				PairFactory.Create<string, int>("PC/D_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/Z_AZERTY", 1),
				PairFactory.Create<string, int>("PC/Q", 1),
				PairFactory.Create<string, int>("PC/Q_AZERTY", 1),
				PairFactory.Create<string, int>("PC/Q_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/G", 1),
				PairFactory.Create<string, int>("PC/G_AZERTY", 1),
				PairFactory.Create<string, int>("PC/G_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/H", 1),
				PairFactory.Create<string, int>("PC/H_AZERTY", 1),
				PairFactory.Create<string, int>("PC/H_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/K", 1),
				PairFactory.Create<string, int>("PC/K_AZERTY", 1),
				PairFactory.Create<string, int>("PC/K_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/L", 1),
				PairFactory.Create<string, int>("PC/L_AZERTY", 1),
				PairFactory.Create<string, int>("PC/L_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/M", 1),
				PairFactory.Create<string, int>("PC/M_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/N_AZERTY", 1),
				PairFactory.Create<string, int>("PC/BACKSPACE_Symbol", 4),
				PairFactory.Create<string, int>("PC/CTRL", 4),
				PairFactory.Create<string, int>("PC/ENTER", 4),
				PairFactory.Create<string, int>("PC/ENTER_Symbol", 4),
				PairFactory.Create<string, int>("PC/ESC", 3),
				PairFactory.Create<string, int>("PC/SHIFT", 4),
				PairFactory.Create<string, int>("PC/SHIFT_Symbol", 4),
				PairFactory.Create<string, int>("PC/SPACE", 4),
				PairFactory.Create<string, int>("PC/SPACE_Symbol", 4),
				PairFactory.Create<string, int>("PC/WASD", 1),
				PairFactory.Create<string, int>("PC/WASD_AZERTY", 1),
				PairFactory.Create<string, int>("PC/WASD_JCUKEN", 1),
				PairFactory.Create<string, int>("PC/ArrowKeys", 1),
				PairFactory.Create<string, int>("PC/Arrow_Left", 1),
				PairFactory.Create<string, int>("PC/Arrow_Right", 1),
				PairFactory.Create<string, int>("PC/Arrow_Up", 1),
				PairFactory.Create<string, int>("PC/Arrow_Down", 1),
				PairFactory.Create<string, int>("PC/DEL", 3),
				PairFactory.Create<string, int>("PC/END", 3),
				PairFactory.Create<string, int>("PC/MouseLeft", 1),
				PairFactory.Create<string, int>("PC/MouseRight", 1),
				PairFactory.Create<string, int>("Discord", 4),
				PairFactory.Create<string, int>("Switch/A", 1),
				PairFactory.Create<string, int>("Switch/B", 1),
				PairFactory.Create<string, int>("Switch/X", 1),
				PairFactory.Create<string, int>("Switch/Y", 1),
				PairFactory.Create<string, int>("Switch/L", 1),
				PairFactory.Create<string, int>("Switch/R", 1),
				PairFactory.Create<string, int>("Switch/Stick", 1),
				PairFactory.Create<string, int>("Switch/Stick_PRESS", 1),
				PairFactory.Create<string, int>("Switch/LBump", 2),
				PairFactory.Create<string, int>("Switch/RBump", 2),
				PairFactory.Create<string, int>("Switch/RTrig", 1),
				PairFactory.Create<string, int>("Switch/LTrig", 1),
				PairFactory.Create<string, int>("Switch/R_PRESS", 1),
				PairFactory.Create<string, int>("Switch/LB_RB", 4),
				PairFactory.Create<string, int>("Switch/R_PRESS", 1),
				PairFactory.Create<string, int>("Switch/L_PRESS", 1),
				PairFactory.Create<string, int>("Switch/DPAD", 1),
				PairFactory.Create<string, int>("Switch/DPAD_D", 1),
				PairFactory.Create<string, int>("Switch/DPAD_L", 1),
				PairFactory.Create<string, int>("Switch/DPAD_R", 1),
				PairFactory.Create<string, int>("Switch/DPAD_U", 1),
				PairFactory.Create<string, int>("Switch/Menu", 1),
				PairFactory.Create<string, int>("Switch/Select", 1),
				PairFactory.Create<string, int>("Switch/SL", 1),
				PairFactory.Create<string, int>("Switch/SR", 1)
			})
			{
				// Button paths get a trailing slash while the single icons further down do not;
				// the integer paired with each name is passed as the second constructor argument,
				// for example 2 for "XBox/LBump" and 4 for "PC/CTRL". Indexer assignment lets the
				// repeated "Switch/R_PRESS" replace its first entry without throwing.
				this.buttonIcons[button.First] = new SpriteAnimation("Buttons/" + button.First + "/", button.Second, this, true, 0.25f);
			}
			// Both keys point at the same debug art; FindNode falls back to the "DEBUG" entry for
			// any unknown name, so it must exist before FindNode is used.
			this.buttonIcons["None"] = new SpriteAnimation("Buttons/DEBUG", 1, this, false, 0.25f);
			this.buttonIcons["DEBUG"] = new SpriteAnimation("Buttons/DEBUG", 1, this, false, 0.25f);
			// Pointers take their frame value from the tuple's third item, 0.125, instead of the
			// 0.25 the buttons use.
			foreach (CountdownSnapshot<string, int, float> pointer in new CountdownSnapshot<string, int, float>[]
			{
				PairFactory.Create<string, int, float>("PointerLeft", 4, 0.125f),
				PairFactory.Create<string, int, float>("PointerRight", 4, 0.125f),
				PairFactory.Create<string, int, float>("PointerEmpty", 4, 0.125f)
			})
			{
				this.buttonIcons[pointer.First] = new SpriteAnimation("Buttons/" + pointer.First + "/", pointer.Second, this, true, pointer.Third);
			}
			// Emoji names share one table with button names; a name present in both emoji lists,
			// or equal to a button name, keeps whichever entry is assigned last.
			foreach (string emoji in MenuFactory2.BoltEmojiNamesA)
			{
				this.buttonIcons[emoji] = new SpriteAnimation("Emoji/" + emoji, 1, this, true, 0.25f);
			}
			foreach (string emoji in MenuFactory2.ChineseEmojiNamesA)
			{
				this.buttonIcons[emoji] = new SpriteAnimation("Emoji/" + emoji, 1, this, true, 0.25f);
			}
			// Wagon icons are stored under the bare wagon name and loaded from the Emoji folder.
			foreach (string wagon in new string[]
			{
				"TrackWagon",
				"DynamiteWagon",
				"TankWagon",
				"GhostWagon",
				"SuperchargerWagon",
				"CompassWagon",
				"LightWagon",
				"BoxWagon",
				"MilkWagon",
				"TransformerWagon",
				"BrakeWagon",
				"CollectorWagon",
				"MineWagon",
				"SlotMachineWagon",
				"BuffWagon"
			})
			{
				this.buttonIcons[wagon] = new SpriteAnimation("Emoji/" + wagon, 1, this, true, 0.25f);
			}
			this.buttonIcons["Kick"] = new SpriteAnimation("Emoji/Kick", 1, this, true, 0.25f);
			this.buttonIcons["Loading"] = new SpriteAnimation("Connection/Loading", 1, this, true, 0.125f);
			this.buttonIcons["NoConnection"] = new SpriteAnimation("Connection/NoConnection", 1, this, true, 0.25f);
			this.buttonIcons["Skull"] = new SpriteAnimation("Emoji/Skull", 1, this, true, 0.25f);
			// Built from the atlas Entry itself instead of a path; if "Emoji/Floppy" is missing
			// from sprites, LoadSettings returns null and the animation is created with a null
			// frame.
			this.buttonIcons["Floppy"] = new SpriteAnimation(1, new Entry[]
			{
				this.LoadSettings("Emoji/Floppy")
			});
			// From here on the single icons pass false as the fourth argument, unlike the buttons,
			// pointers, emoji, wagons and the four icons above, which pass true.
			this.buttonIcons["FloppyNo"] = new SpriteAnimation("Emoji/FloppyNo", 1, this, false, 0.25f);
			this.buttonIcons["FloppyAuto"] = new SpriteAnimation("Emoji/FloppyAuto", 1, this, false, 0.25f);
			this.buttonIcons["Surprised"] = new SpriteAnimation("Emoji/Surprised", 1, this, false, 0.25f);
			this.buttonIcons["ZZZ"] = new SpriteAnimation("Emoji/ZZZ", 1, this, false, 0.25f);
			this.buttonIcons["Star"] = new SpriteAnimation("Emoji/Star", 1, this, false, 0.25f);
			this.buttonIcons["WarningAni"] = new SpriteAnimation("Emoji/AnimatedTools/Warning", 1, this, false, 0.25f);
			this.buttonIcons["Bucket"] = new SpriteAnimation("Emoji/AnimatedTools/Bucket", 1, this, false, 0.25f);
			this.buttonIcons["BucketWater"] = new SpriteAnimation("Emoji/AnimatedTools/WaterBucket", 1, this, false, 0.25f);
			this.buttonIcons["Axe"] = new SpriteAnimation("Emoji/AnimatedTools/Axe", 1, this, false, 0.25f);
			this.buttonIcons["Pickaxe"] = new SpriteAnimation("Emoji/AnimatedTools/Pickaxe", 1, this, false, 0.25f);
			this.buttonIcons["Scroll"] = new SpriteAnimation("Emoji/Scroll", 1, this, false, 0.25f);
			this.buttonIcons["Controller"] = new SpriteAnimation("Emoji/Controller", 1, this, false, 0.25f);
			this.buttonIcons["Joycon"] = new SpriteAnimation("Emoji/Joycon", 1, this, false, 0.25f);
			this.buttonIcons["Console"] = new SpriteAnimation("Emoji/Console", 1, this, false, 0.25f);
			this.buttonIcons["PSN"] = new SpriteAnimation("Emoji/PSN_Logo", 1, this, false, 0.25f);
			this.buttonIcons["Steam"] = new SpriteAnimation("Emoji/Steam_Logo", 1, this, false, 0.25f);
			this.buttonIcons["Switch"] = new SpriteAnimation("Emoji/Switch_Logo", 1, this, false, 0.25f);
			this.buttonIcons["Xbox"] = new SpriteAnimation("Emoji/xbox_Logo", 1, this, false, 0.25f);
			this.buttonIcons["New_Pill"] = new SpriteAnimation("Emoji/New_Pill", 1, this, false, 0.25f);
		}

		/// <summary>
		/// Renders a text label onto every frame of the "PC/Empty" key icon and caches the result
		/// as a new SpriteAnimation. It switches the device's render target and back to the back
		/// buffer, so it must be called where changing the render target is allowed, not inside
		/// another SpriteBatch pass on the same device.
		/// </summary>
		public SpriteAnimation GetTextIcon(string text, SpriteFont spriteFont)
		{
			// The text is upper-cased before the cache lookup, so it is also measured, drawn and
			// stored under the upper-cased key.
			text = text.ToUpper();
			if (this.textIcons.ContainsKey(text))
			{
				return this.textIcons[text];
			}
			// FindNode falls back to the debug icon when "PC/Empty" is missing, so a label is
			// still produced, drawn over that fallback art.
			SpriteAnimation emptyKey = this.FindNode("PC/Empty");
			List<Entry> list = emptyKey.GetFrames();
			GraphicsDevice graphicsDevice = GameContext.GetCurrent().GetGraphicsDevice();
			SpriteBatch spriteBatch = new SpriteBatch(graphicsDevice);
			List<Entry> list2 = new List<Entry>();
			// Text is measured and drawn at the same 0.35 scale; using different factors would
			// break the centring computed below.
			Vector2 textSize = 0.35f * LanguageExtensions.MeasureText(spriteFont, text);
			// Centres the label in a 72 by 72 area: text measuring 100 by 40 scales to 35 by 14,
			// giving a start of (18.5, 29).
			Vector2 vector = new Vector2(72f, 72f) / 2f;
			vector.X -= textSize.X / 2f;
			vector.Y -= textSize.Y / 2f;
			foreach (Entry current in list)
			{
				// Each frame gets its own render target sized from the frame's dimensions and
				// cleared to transparent before drawing.
				RenderTarget2D renderTarget2D = new RenderTarget2D(graphicsDevice, current.GetHeight(), current.GetWidth(), false, SurfaceFormat.Color, DepthFormat.None);
				graphicsDevice.SetRenderTarget(renderTarget2D);
				graphicsDevice.Clear(Color.Transparent);
				// Background and text are drawn in separate Begin and End pairs; within one batch,
				// Texture sort mode orders draws by texture rather than by call order, and the key
				// art could end up over the text.
				spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null);
				current.Draw(spriteBatch, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
				spriteBatch.End();
				spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null);
				spriteBatch.DrawString(spriteFont, text, vector, Color.White, 0f, Vector2.Zero, 0.35f * Vector2.One, SpriteEffects.None, 1f);
				spriteBatch.End();
				// Restores the back buffer before the target is wrapped as an Entry, so later
				// drawing does not land in the icon.
				graphicsDevice.SetRenderTarget(null);
				// Each later frame draws the text 7 pixels lower than the one before, so in the
				// example above the second frame starts at y = 36.
				vector.Y += 7f;
				list2.Add(new Entry(renderTarget2D, false));
			}
			// Combines the key's frame size with the rendered frames; the next call with the same
			// upper-cased text returns this object without rendering.
			this.textIcons[text] = new SpriteAnimation(emptyKey.GetFrameSize(), list2.ToArray());
			return this.textIcons[text];
		}

		/// <summary>
		/// Returns the named icon, else the stored "DEBUG" icon, and builds a new debug animation
		/// only when even that key is missing. It reads buttonIcons directly, so it must not be
		/// called before step 3 has created the table.
		/// </summary>
		public SpriteAnimation FindNode(string name)
		{
			SpriteAnimation result;
			if (!this.buttonIcons.TryGetValue(name, out result) && !this.buttonIcons.TryGetValue("DEBUG", out result))
			{
				return new SpriteAnimation("Buttons/DEBUG", 1, this, false, 0.25f);
			}
			return result;
		}

		/// <summary>
		/// True only when both tests pass: the name starts with one of four prefixes and ends with
		/// one of four suffixes. "Button_Play_Lava" matches, while "GridGround_1" and "Lava_Button"
		/// do not.
		/// </summary>
		private bool IsThemedVariant(string name)
		{
			return (name.StartsWith("GridGround") || name.StartsWith("Blueprint") || name.StartsWith("Button") || name.StartsWith("TextInputBox_1")) && (name.EndsWith("_Lava") || name.EndsWith("_Winter") || name.EndsWith("_Desert") || name.EndsWith("_Underwater"));
		}

		/// <summary>
		/// Step 2. Loads every model into modelGroups, then flattens their mesh nodes into
		/// instances in two passes: first all ordinary models in sorted name order, then themed
		/// variants and deferred models. GameContext.FrameCount is set between the passes to the
		/// last index of the first pass.
		/// </summary>
		protected virtual void BuildInstanceList()
		{
			LoadModelGroups(new Action<ModelAsset>(this.OnModelGroupLoaded));
			GameContext.GetCurrent();
			List<KeyValuePair<string, ModelAsset>> list = this.ModelGroups().ToList<KeyValuePair<string, ModelAsset>>();
			// Sorting by key makes the first pass's order, and so each node's render order,
			// independent of the dictionary's enumeration order.
			list.Sort((left, right) => left.Key.CompareTo(right.Key));
			foreach (KeyValuePair<string, ModelAsset> current in list)
			{
				// Themed variants and deferred names are skipped here and added by the second loop
				// instead.
				if (!this.IsThemedVariant(current.Key) && !this.deferredModels.Contains(current.Key))
				{
					foreach (List<MeshNode> nodes in current.Value.GetMeshLists())
					{
						foreach (MeshNode node in nodes)
						{
							// A node's render order is its index at the moment it is added, and a
							// node with a parent is followed at once by that parent: a node at 0
							// with a parent puts the parent at 1 and the next node at 2.
							lock (this.instances)
							{
								node.SetRenderOrder(this.instances.Count);
								this.instances.Add(node);
								if (node.GetParent() != null)
								{
									node.GetParent().SetRenderOrder(this.instances.Count);
									this.instances.Add(node.GetParent());
								}
							}
						}
					}
				}
			}
			// Index of the last node from the first pass: with 120 nodes added there, FrameCount
			// becomes 119, and with none it is -1.
			GameContext.FrameCount = this.instances.Count - 1;
			foreach (KeyValuePair<string, ModelAsset> current in this.ModelGroups())
			{
				// Remove both tests membership and deletes the name, so each deferred model is
				// added once here and the set loses every name found in modelGroups. This pass
				// walks the dictionary unsorted, so its order follows the dictionary's
				// enumeration.
				if (this.IsThemedVariant(current.Key) || this.deferredModels.Remove(current.Key))
				{
					foreach (List<MeshNode> nodes in current.Value.GetMeshLists())
					{
						foreach (MeshNode node in nodes)
						{
							lock (this.instances)
							{
								node.SetRenderOrder(this.instances.Count);
								this.instances.Add(node);
								if (node.GetParent() != null)
								{
									node.GetParent().SetRenderOrder(this.instances.Count);
									this.instances.Add(node.GetParent());
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads Content/meshes/models.xnb and hands each model to onLoaded as soon as it is built.
		/// The file starts with an Int32 model count; each model begins with an Int64 that is read
		/// and ignored, two strings (the name and a second text passed to ModelAsset), a detach
		/// flag, a palette index and an Int32 count of animation types.
		/// </summary>
		protected static void LoadModelGroups(Action<ModelAsset> onLoaded)
		{
			BufferedStream stream = new BufferedStream(TitleContainer.OpenStream("Content/meshes/models.xnb"));
			BinaryReader binaryReader = null;
			binaryReader = new BinaryReader(stream);
			int num = binaryReader.ReadInt32();
			while (num > 0)
			{
				num--;
				binaryReader.ReadInt64();
				string name = binaryReader.ReadString();
				string text = binaryReader.ReadString();
				bool detach = binaryReader.ReadBoolean();
				int colorIndex = binaryReader.ReadInt32();
				int num3 = binaryReader.ReadInt32();
				// One list of mesh nodes per animation type; Add rejects a type listed twice for
				// one model.
				Dictionary<AnimationType, List<MeshNode>> meshesByType = new Dictionary<AnimationType, List<MeshNode>>(DelegateEqualityComparer<AnimationType>.Default());
				for (int i = 0; i < num3; i++)
				{
					AnimationType type;
					// Type names are stored as text and parsed into the AnimationType enum.
					if (Enum.TryParse<AnimationType>(binaryReader.ReadString(), out type))
					{
						// Each type holds this many meshes, each stored as a vertex block followed
						// by an index block.
						int num4 = binaryReader.ReadInt32();
						List<MeshNode> list = new List<MeshNode>(num4);
						for (int j = 0; j < num4; j++)
						{
							int num5 = binaryReader.ReadInt32();
							MeshBuilder builder = new MeshBuilder(0);
							// Names each mesh from model, type and position, such as
							// "Cow_1_Idle_0" for the first Idle mesh of Cow_1.
							builder.Name = string.Format("{0}_{1}_{2}", name, type, j);
							// Capacity grows by the known count before the adds, so the list does
							// not reallocate repeatedly for large meshes; the same is done for
							// indices below.
							builder.GetVertices().Capacity += num5;
							for (int k = 0; k < num5; k++)
							{
								// Each vertex is six floats, a position then a second vector
								// passed as the vertex's second argument, followed by a packed
								// 32-bit colour.
								float x = binaryReader.ReadSingle();
								float y = binaryReader.ReadSingle();
								float z = binaryReader.ReadSingle();
								float x2 = binaryReader.ReadSingle();
								float y2 = binaryReader.ReadSingle();
								float z2 = binaryReader.ReadSingle();
								Color value = default(Color);
								value.PackedValue = binaryReader.ReadUInt32();
								builder.GetVertices().Add(new ColoredVertex(new Vector3(x, y, z), new Vector3(x2, y2, z2), value));
							}
							// The stored count is in triangles, so it is multiplied by 3: 12
							// triangles give 36 indices. Each index is stored as Int32 and cast to
							// short, so every index must fit in a short; a value above 32767 wraps
							// to a negative number.
							int num6 = binaryReader.ReadInt32() * 3;
							builder.GetShortIndices().Capacity += num6;
							for (int l = 0; l < num6; l++)
							{
								builder.GetShortIndices().Add((short)binaryReader.ReadInt32());
							}
							// Flush runs after all vertices and indices are added and before the
							// builder is wrapped in a MeshNode.
							builder.Flush();
							MeshNode node = new MeshNode(builder, (Matrix?)null);
							// Models flagged to detach get AttachTo(null) on every mesh node.
							if (detach)
							{
								node.AttachTo(null);
							}
							list.Add(node);
						}
						meshesByType.Add(type, list);
					}
				}
				Color? color;
				// A negative palette index means no colour; any other value must be a palette key,
				// or the indexer throws KeyNotFoundException.
				if (colorIndex < 0)
				{
					color = null;
				}
				else
				{
					color = new Color?(colorPalette[colorIndex]);
				}
				// The callback gets each model right away, so modelGroups grows model by model
				// while the file is still being read.
				onLoaded(new ModelAsset(meshesByType, color, name, text));
			}
			binaryReader.Close();
		}

		/// <summary>
		/// Adds under a lock on modelGroups; a duplicate name throws ArgumentException.
		/// </summary>
		private void AddModelGroup(ModelAsset asset)
		{
			lock (this.modelGroups)
			{
				this.modelGroups.Add(asset.Name, asset);
			}
		}

		/// <summary>
		/// Callback passed to LoadModelGroups by BuildInstanceList; it only forwards to
		/// AddModelGroup.
		/// </summary>
		private void OnModelGroupLoaded(ModelAsset asset)
		{
			this.AddModelGroup(asset);
		}

		/// <summary>
		/// Builds attachment data for models such as Axe_1, Sombrero_1, Jetpack_1 and
		/// DivingHelmet_1 and for carried models such as Crate_1 or Cow_1. Each Filter call takes a
		/// mix of AnimationType values, model-name strings and integer ids; the chained calls give
		/// a rotation as three angles and offset arrays per axis. Offset arrays hold one value,
		/// eight values in the varying Walk and Carry entries, or seven in Slash entries.
		/// </summary>
		private static AnimationCache BuildAnimationCache()
		{
			AnimationCache cache = new AnimationCache();
			// Idle tool placement for the largest id group; quarterTurn and -quarterTurn rotate by
			// plus or minus pi/2 on the first and third axes.
			cache.Filter(new object[] { AnimationType.Idle, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[] { -0.2625f }).SetOffsetsZ(new float[] { 0.55f });
			// Hat height depends on the id: 1.8 for ids 1 and 2, then 1.6, 1.65 and 1.5 for the
			// groups in the next three calls.
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 1, 2 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.8f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 3, 4, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.6f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 33 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.65f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 5, 6, 7, 8, 9, 10, 11, 12, 31 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f });
			// Walk Z values alternate in pairs, 0.55, 0.55, 0.45, 0.45 and so on, while the X list
			// varies on its own pattern.
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 43 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.35f, 0.25f, 0.25f, 0.25f, 0.35f, 0.45f, 0.45f, 0.45f }).SetOffsetsY(new float[] { -0.2625f }).SetOffsetsZ(new float[] { 0.55f, 0.55f, 0.45f, 0.45f, 0.55f, 0.55f, 0.45f, 0.45f });
			// Id 40 is absent from the Walk list above and gets its own placement with no third
			// rotation angle and Z raised to 1.35.
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 40 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { -0.2625f }).SetOffsetsZ(new float[] { 1.35f, 1.35f, 1.25f, 1.25f, 1.35f, 1.35f, 1.25f, 1.25f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 1, 2 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.8f, 1.8f, 1.7f, 1.7f, 1.8f, 1.8f, 1.7f, 1.7f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 3, 4, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.6f, 1.6f, 1.5f, 1.5f, 1.6f, 1.6f, 1.5f, 1.5f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 33 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.65f, 1.65f, 1.55f, 1.55f, 1.65f, 1.65f, 1.55f, 1.55f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 5, 6, 7, 8, 9, 10, 11, 12, 31 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.4f, 1.4f, 1.5f, 1.5f, 1.4f, 1.4f });
			// IdleCarry entries start here; each item family has its own height, 1.1 for crates,
			// iron and wood, 0.9 for buckets and shield generators.
			cache.Filter(new object[] { AnimationType.IdleCarry, "Crate_1", "Iron_1", "Wood_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.225f });
			// Dynamite_3 adds a half turn on the second axis on top of the quarter turn the other
			// dynamite models use.
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.35f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.725f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_2", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.5f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f });
			// Carry repeats the IdleCarry values as eight-entry lists that drop by 0.1 in the
			// pattern high, high, low, low.
			cache.Filter(new object[] { AnimationType.Carry, "Crate_1", "Iron_1", "Wood_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f, 1.1f, 1f, 1f, 1.1f, 1.1f, 1f, 1f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 1.225f, 1.225f, 1.125f, 1.125f, 1.225f, 1.225f, 1.125f, 1.125f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 1.35f, 1.35f, 1.25f, 1.25f, 1.35f, 1.35f, 1.25f, 1.25f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f, 1.1f, 1f, 1f, 1.1f, 1.1f, 1f, 1f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.725f, 0.725f, 0.625f, 0.625f, 0.725f, 0.725f, 0.625f, 0.625f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f, 0.7f, 0.6f, 0.6f, 0.7f, 0.7f, 0.6f, 0.6f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_2", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.5f, 0.5f, 0.4f, 0.4f, 0.5f, 0.5f, 0.4f, 0.4f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f, 1.1f, 1f, 1f, 1.1f, 1.1f, 1f, 1f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f, 1.1f, 1f, 1f, 1.1f, 1.1f, 1f, 1f });
			// All-zero offsets for Jetpack_1 in this id group; new float[1] is a one-element array
			// holding 0.
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Jetpack_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[1]);
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "DivingHelmet_1_Rest", "DivingHelmet_1", 1, 2, 9 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.3f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "DivingHelmet_1_Rest", "DivingHelmet_1", 3, 4, 5, 6, 7, 8, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.2f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Jetpack_1", 1, 2, 3, 4, 5, 6, 7, 8, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0f, 0f, -0.1f, -0.1f, 0f, 0f, -0.1f, -0.1f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 1, 2, 9 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.3f, 0.3f, 0.2f, 0.2f, 0.3f, 0.3f, 0.2f, 0.2f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 3, 4, 5, 6, 7, 8, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.2f, 0.2f, 0.1f, 0.1f, 0.2f, 0.2f, 0.1f, 0.1f });
			// Slash lists have seven entries: here X rises by 0.1 on the fifth and sixth entries
			// while Z drops by 0.1 on the last two.
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0f, 0f, 0f, 0f, 0f, -0.1f, -0.1f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 1, 2, 9 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.3f, 0.3f, 0.3f, 0.3f, 0.3f, 0.2f, 0.2f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 3, 4, 5, 6, 7, 8, 10, 11, 12, 31, 33, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.1f, 0.1f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 1, 2 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.8f, 1.8f, 1.8f, 1.8f, 1.8f, 1.7f, 1.7f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 3, 4, 34, 35, 38, 39, 40, 43 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.6f, 1.6f, 1.6f, 1.6f, 1.6f, 1.5f, 1.5f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 33 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.65f, 1.65f, 1.65f, 1.65f, 1.65f, 1.55f, 1.55f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 5, 6, 7, 8, 9, 10, 11, 12, 31 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.4f, 1.4f });
			// Ids 13 to 16 start here with lower tool and hat heights, 0.375 for tools and 1.325
			// for the hat.
			cache.Filter(new object[] { AnimationType.Idle, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 13, 14, 15, 16 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[] { -0.2375f }).SetOffsetsZ(new float[] { 0.375f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.325f });
			// This Walk list uses the pattern high, low, low, high for Z, unlike the pairwise
			// pattern used for the other id groups.
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 13, 14, 15, 16 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[] { -0.2375f }).SetOffsetsZ(new float[] { 0.375f, 0.275f, 0.275f, 0.375f, 0.375f, 0.275f, 0.275f, 0.375f });
			cache.Filter(new object[] { AnimationType.Walk, "Sombrero_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.325f, 1.225f, 1.225f, 1.325f, 1.325f, 1.225f, 1.225f, 1.325f });
			cache.Filter(new object[] { AnimationType.Carry, "Sombrero_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.325f, 1.325f, 1.225f, 1.225f, 1.325f, 1.325f, 1.225f, 1.225f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", "Crate_1", "Iron_1", "Wood_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 13, 14, 15, 16 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.85f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 13, 14, 15, 16 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.975f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.575f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.35f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_2", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.15f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", "Crate_1", "Iron_1", "Wood_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f, 0.75f, 0.65f, 0.65f, 0.75f, 0.75f, 0.65f, 0.65f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 13, 14, 15, 16 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.85f, 0.85f, 0.75f, 0.75f, 0.85f, 0.85f, 0.75f, 0.75f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 13, 14, 15, 16 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.975f, 0.975f, 0.875f, 0.875f, 0.975f, 0.975f, 0.875f, 0.875f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f, 0.825f, 0.725f, 0.725f, 0.825f, 0.825f, 0.725f, 0.725f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.575f, 0.575f, 0.475f, 0.475f, 0.575f, 0.575f, 0.475f, 0.475f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.35f, 0.35f, 0.25f, 0.25f, 0.35f, 0.35f, 0.25f, 0.25f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_2", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.15f, 0.15f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f, 0.05f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f, 0.75f, 0.65f, 0.65f, 0.75f, 0.75f, 0.65f, 0.65f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f, 0.75f, 0.65f, 0.65f, 0.75f, 0.75f, 0.65f, 0.65f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Jetpack_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f });
			cache.Filter(new object[] { AnimationType.Walk, "Jetpack_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.3f, -0.3f, -0.2f, -0.2f, -0.3f, -0.3f, -0.2f });
			cache.Filter(new object[] { AnimationType.Carry, "Jetpack_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.3f, -0.3f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f, -0.05f, -0.05f, -0.05f, 0.05f, 0.05f, -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.2f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "DivingHelmet_1_Rest", "DivingHelmet_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.1f });
			cache.Filter(new object[] { AnimationType.Walk, "DivingHelmet_1_Rest", "DivingHelmet_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.1f, -0.2f, -0.2f, -0.1f, -0.1f, -0.32f, -0.2f, -0.1f });
			cache.Filter(new object[] { AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.1f, -0.1f, -0.2f, -0.2f, -0.1f, -0.1f, -0.2f, -0.2f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f, -0.05f, -0.05f, -0.05f, 0.05f, 0.05f, -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.1f, -0.1f, -0.1f, -0.1f, -0.1f, -0.2f, -0.2f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 13, 14, 15, 16 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.325f, 1.325f, 1.325f, 1.325f, 1.325f, 1.225f, 1.225f });
			// Ids 17 to 20 share one tool placement across Idle, Walk and Respawn, with a single
			// height of 1.05 and no third rotation angle.
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.Walk, AnimationType.Respawn, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 17, 18, 19, 20 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[] { -0.2625f }).SetOffsetsZ(new float[] { 1.05f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Crate_1", "Iron_1", "Wood_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 17, 18, 19, 20 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 17, 18, 19, 20 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.025f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.725f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.5f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_2", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.3f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.Carry, "Crate_1", "Iron_1", "Wood_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f, 0.7f, 0.6f, 0.6f, 0.7f, 0.7f, 0.6f, 0.6f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 17, 18, 19, 20 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 17, 18, 19, 20 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.025f, 1.025f, 0.925f, 0.925f, 1.025f, 1.025f, 0.925f, 0.925f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.625f, 0.625f, 0.525f, 0.525f, 0.625f, 0.625f, 0.525f, 0.525f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.5f, 0.5f, 0.4f, 0.4f, 0.5f, 0.5f, 0.4f, 0.4f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_2", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.3f, 0.3f, 0.2f, 0.2f, 0.3f, 0.3f, 0.2f, 0.2f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Jetpack_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.05f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Jetpack_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.05f, -0.05f, -0.15f, -0.15f, -0.05f, -0.05f, -0.15f, -0.15f });
			// Respawn entries for ids 17 to 20 move the Y offset to -0.3.
			cache.Filter(new object[] { AnimationType.Respawn, "Jetpack_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[] { -0.3f }).SetOffsetsZ(new float[] { -0.05f });
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f, -0.05f, -0.05f, -0.05f, 0.05f, 0.05f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.05f, -0.05f, -0.05f, -0.05f, -0.05f, -0.05f, -0.05f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "DivingHelmet_1_Rest", "DivingHelmet_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.075f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.075f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.075f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.075f, 0.075f, -0.025f, -0.025f, 0.075f, 0.075f, -0.025f, -0.025f });
			cache.Filter(new object[] { AnimationType.Respawn, "DivingHelmet_1_Rest", "DivingHelmet_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.075f }).SetOffsetsY(new float[] { -0.3f }).SetOffsetsZ(new float[] { 0.075f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Sombrero_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.025f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.6f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 17, 18, 19, 20 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.025f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.6f, 1.6f, 1.5f, 1.5f, 1.6f, 1.6f, 1.5f, 1.5f });
			// Sombrero respawn for ids 17 to 20 turns by quarterTurn on the second axis and shifts
			// X to -0.2.
			cache.Filter(new object[] { AnimationType.Respawn, "Sombrero_1", 17, 18, 19, 20 })
				.WithRotation(0f, quarterTurn, 0f).SetOffsetsX(new float[] { -0.2f }).SetOffsetsY(new float[] { -0.3f }).SetOffsetsZ(new float[] { 1.6f });
			// SetRotations supplies one rotation per entry instead of a single WithRotation; its
			// seven rotations line up with the seven X and Z offsets that follow.
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 17, 18, 19, 20 })
				.SetRotations(new CountdownSnapshot<float, float, float>[]
				{
					PairFactory.Create<float, float, float>(0f, 0f, 0f),
					PairFactory.Create<float, float, float>(0f, 0f, 0f),
					PairFactory.Create<float, float, float>(0f, quarterTurn, 0f),
					PairFactory.Create<float, float, float>(0f, quarterTurn, 0f),
					PairFactory.Create<float, float, float>(0f, 0f, 0f),
					PairFactory.Create<float, float, float>(0f, -quarterTurn, 0f),
					PairFactory.Create<float, float, float>(0f, 0f, 0f)
				}).SetOffsetsX(new float[] { 0.025f, -0.175f, -0.4f, -0.4f, 0.175f, 0.75f, 0.175f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.6f, 1.7f, 1.4f, 1.4f, 1.6f, 1.25f, 1.6f });
			// Ids 21 to 28 with 36 and 41; in the following hat calls id 41 takes SantaHat_1 while
			// the others use Sombrero_1.
			cache.Filter(new object[] { AnimationType.Idle, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.3f }).SetOffsetsY(new float[] { -0.2125f }).SetOffsetsZ(new float[] { 0.375f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Sombrero_1", 21, 22, 23, 24, 25, 26, 27, 28, 36 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "SantaHat_1", 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f });
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.3f, 0.25f, 0.25f, 0.25f, 0.3f, 0.35f, 0.35f, 0.35f }).SetOffsetsY(new float[] { -0.2125f }).SetOffsetsZ(new float[] { 0.375f, 0.375f, 0.275f, 0.275f, 0.375f, 0.375f, 0.275f, 0.275f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 21, 22, 23, 24, 25, 26, 27, 28, 36 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.4f, 1.4f, 1.5f, 1.5f, 1.4f, 1.4f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "SantaHat_1", 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.4f, 1.4f, 1.5f, 1.5f, 1.4f, 1.4f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", "Crate_1", "Iron_1", "Wood_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.85f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.975f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.575f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.35f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_2", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.15f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", "Crate_1", "Iron_1", "Wood_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f, 0.75f, 0.65f, 0.65f, 0.75f, 0.75f, 0.65f, 0.65f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.85f, 0.85f, 0.75f, 0.75f, 0.85f, 0.85f, 0.75f, 0.75f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.975f, 0.975f, 0.875f, 0.875f, 0.975f, 0.975f, 0.875f, 0.875f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f, 0.825f, 0.725f, 0.725f, 0.825f, 0.825f, 0.725f, 0.725f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.575f, 0.575f, 0.475f, 0.475f, 0.575f, 0.575f, 0.475f, 0.475f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.35f, 0.35f, 0.25f, 0.25f, 0.35f, 0.35f, 0.25f, 0.25f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_2", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.15f, 0.15f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f, 0.05f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f, 0.75f, 0.65f, 0.65f, 0.75f, 0.75f, 0.65f, 0.65f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f, 0.75f, 0.65f, 0.65f, 0.75f, 0.75f, 0.65f, 0.65f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Jetpack_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Jetpack_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.3f, -0.3f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f, -0.05f, -0.05f, -0.05f, 0.05f, 0.05f, -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.2f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "DivingHelmet_1_Rest", "DivingHelmet_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.05f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.05f, 0.05f, -0.05f, -0.05f, 0.05f, 0.05f, -0.05f, -0.05f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.05f, -0.05f, -0.05f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 21, 22, 23, 24, 25, 26, 27, 28, 36 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.4f, 1.4f });
			cache.Filter(new object[] { AnimationType.Slash, "SantaHat_1", 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.4f, 1.4f });
			cache.Filter(new object[] { AnimationType.Respawn, "Sombrero_1", 21, 22, 23, 24 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[] { -0.25f }).SetOffsetsZ(new float[] { 1.5f });
			cache.Filter(new object[] { AnimationType.Respawn, "Sombrero_1", 25, 26, 27, 28, 36 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f });
			cache.Filter(new object[] { AnimationType.Respawn, "SantaHat_1", 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f });
			cache.Filter(new object[] { AnimationType.Respawn, "Jetpack_1", 21, 22, 23, 24 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[] { 0.25f }).SetOffsetsZ(new float[] { -0.2f });
			cache.Filter(new object[] { AnimationType.Respawn, "Jetpack_1", 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f });
			cache.Filter(new object[] { AnimationType.Respawn, "Jetpack_1", 21, 22, 23, 24, 25, 26, 27, 28, 36, 41 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[] { 0.25f }).SetOffsetsZ(new float[] { 0.01f });
			// Ids 30 and 37 share tool and item placements but get separate hat heights, 1.75 and
			// 1.5.
			cache.Filter(new object[] { AnimationType.Idle, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 30, 37 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.3f }).SetOffsetsY(new float[] { -0.3125f }).SetOffsetsZ(new float[] { 0.6875f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 30 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.75f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f });
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 30, 37 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { -0.3125f }).SetOffsetsZ(new float[] { 1.4f, 1.4f, 1.3f, 1.3f, 1.4f, 1.4f, 1.3f, 1.3f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 30 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.75f, 1.75f, 1.65f, 1.65f, 1.75f, 1.75f, 1.65f, 1.65f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.4f, 1.4f, 1.5f, 1.5f, 1.4f, 1.4f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Crate_1", "Iron_1", "Wood_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 30, 37 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.35f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 30, 37 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.475f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.225f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.85f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_2", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.625f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.225f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.225f });
			cache.Filter(new object[] { AnimationType.Carry, "Crate_1", "Iron_1", "Wood_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f, 1.1f, 1f, 1f, 1.1f, 1.1f, 1f, 1f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1f, 1f, 0.9f, 0.9f, 1f, 1f, 0.9f, 0.9f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 30, 37 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 1.35f, 1.35f, 1.25f, 1.25f, 1.35f, 1.35f, 1.25f, 1.25f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 30, 37 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 1.475f, 1.475f, 1.375f, 1.375f, 1.475f, 1.475f, 1.375f, 1.375f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.225f, 1.225f, 1.125f, 1.125f, 1.225f, 1.225f, 1.125f, 1.125f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.85f, 0.85f, 0.75f, 0.75f, 0.85f, 0.85f, 0.75f, 0.75f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f, 0.825f, 0.725f, 0.725f, 0.825f, 0.825f, 0.725f, 0.725f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_2", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.625f, 0.625f, 0.525f, 0.525f, 0.625f, 0.625f, 0.525f, 0.525f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 30, 37 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.225f, 1.225f, 1.125f, 1.125f, 1.225f, 1.225f, 1.125f, 1.125f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.225f, 1.225f, 1.125f, 1.125f, 1.225f, 1.225f, 1.125f, 1.125f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Jetpack_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.15f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Jetpack_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.15f, -0.15f, -0.25f, -0.25f, -0.15f, -0.15f, -0.25f, -0.25f });
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0f, 0f, 0f, 0f, 0.075f, 0.075f, 0f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.15f, -0.15f, -0.15f, -0.15f, -0.15f, -0.25f, -0.25f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "DivingHelmet_1_Rest", "DivingHelmet_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.2f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.2f, 0.2f, 0.1f, 0.1f, 0.2f, 0.2f, 0.1f, 0.1f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 30, 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.125f, 0.125f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.1f, 0.1f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 30 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.75f, 1.75f, 1.75f, 1.75f, 1.75f, 1.65f, 1.65f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 37 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.4f, 1.4f });
			// Id 32 wears SantaHat_1 and uses smaller X offsets for carried items, from 0.35 to
			// 0.7.
			cache.Filter(new object[] { AnimationType.Idle, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 32 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[] { -0.4f }).SetOffsetsZ(new float[] { 1.1f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "SantaHat_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.1f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f });
			cache.Filter(new object[] { AnimationType.Respawn, "SantaHat_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[] { 0.15f }).SetOffsetsZ(new float[] { 1.975f });
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 32 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[] { -0.4f }).SetOffsetsZ(new float[] { 1.1f, 1.1f, 1.025f, 1.025f, 1.1f, 1.1f, 1.025f, 1.025f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "SantaHat_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.1f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.425f, 1.425f, 1.5f, 1.5f, 1.425f, 1.425f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Crate_1", "Iron_1", "Wood_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.4f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.85f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 32 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.4f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 0.95f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 32 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.4f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.075f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.7f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 32 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.55f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.55f });
			// Cow_1 and Cow_2 share one placement for id 32, while the other id groups give them
			// separate heights.
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", "Cow_2", 32 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.55f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 32 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.55f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.95f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.95f });
			cache.Filter(new object[] { AnimationType.Carry, "Crate_1", "Iron_1", "Wood_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.4f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.85f, 0.85f, 0.775f, 0.775f, 0.85f, 0.85f, 0.775f, 0.775f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f, 0.7f, 0.625f, 0.625f, 0.7f, 0.7f, 0.625f, 0.625f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 32 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.4f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.95f, 0.95f, 0.875f, 0.875f, 0.95f, 0.95f, 0.875f, 0.875f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 32 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.4f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 1.075f, 1.075f, 1f, 1f, 1.075f, 1.075f, 1f, 1f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.7f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.825f, 0.825f, 0.9f, 0.9f, 0.825f, 0.825f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 32 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.55f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.55f, 0.55f, 0.475f, 0.475f, 0.55f, 0.55f, 0.475f, 0.475f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", "Cow_2", 32 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.55f, 0.55f, 0.475f, 0.475f, 0.55f, 0.55f, 0.475f, 0.475f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 32 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.55f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.95f, 0.95f, 0.875f, 0.875f, 0.95f, 0.95f, 0.875f, 0.875f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.95f, 0.95f, 0.875f, 0.875f, 0.95f, 0.95f, 0.875f, 0.875f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Jetpack_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.25f });
			cache.Filter(new object[] { AnimationType.Respawn, "Jetpack_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f }).SetOffsetsY(new float[] { 0.15f }).SetOffsetsZ(new float[] { 0.225f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Jetpack_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.25f, -0.25f, -0.325f, -0.325f, -0.25f, -0.25f, -0.325f, -0.325f });
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.125f, 0.125f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.25f, -0.25f, -0.25f, -0.25f, -0.25f, -0.325f, -0.325f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "DivingHelmet_1_Rest", "DivingHelmet_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[1]);
			cache.Filter(new object[] { AnimationType.Respawn, "DivingHelmet_1_Rest", "DivingHelmet_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f }).SetOffsetsY(new float[] { 0.15f }).SetOffsetsZ(new float[] { 0.5f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0f, 0f, -0.075f, -0.075f, 0f, 0f, -0.075f, -0.075f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.125f, 0.125f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0f, 0f, 0f, 0f, 0f, -0.075f, -0.075f });
			cache.Filter(new object[] { AnimationType.Slash, "SantaHat_1", 32 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.1f, -0.1f, -0.1f, -0.1f, -0.025f, -0.025f, -0.1f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.425f, 1.425f });
			// Id 29 mostly uses single values even for Walk, Carry and Slash, and is the only
			// group that places Radio_1 and Radio_1_Big.
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 29 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[] { -0.2625f }).SetOffsetsZ(new float[] { 1.15f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.Walk, AnimationType.IdleCarry, AnimationType.Carry, AnimationType.Slash, "Sombrero_1", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.325f });
			cache.Filter(new object[] { AnimationType.Respawn, "Sombrero_1", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[] { -0.3f }).SetOffsetsZ(new float[] { 1.325f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.Walk, AnimationType.IdleCarry, AnimationType.Carry, AnimationType.Slash, "Jetpack_1", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.25f });
			cache.Filter(new object[] { AnimationType.Respawn, "Jetpack_1", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[] { -0.3f }).SetOffsetsZ(new float[] { -0.25f });
			cache.Filter(new object[] { AnimationType.IdleCarry, AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", "Crate_1", "Iron_1", "Wood_1", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f });
			cache.Filter(new object[] { AnimationType.IdleCarry, AnimationType.Carry, "Dynamite_1", "Dynamite_2", 29 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 0.675f });
			cache.Filter(new object[] { AnimationType.IdleCarry, AnimationType.Carry, "Dynamite_3", 29 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 0.8f });
			cache.Filter(new object[] { AnimationType.IdleCarry, AnimationType.Carry, "Radio_1", "Radio_1_Big", 29 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.97499996f });
			cache.Filter(new object[] { AnimationType.IdleCarry, AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.7f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.IdleCarry, AnimationType.Carry, "Wagon", 29 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.5f });
			// Jetpack_1 for id 29 is listed again with Idle, Walk, Carry and Slash and the same
			// values as in the call above.
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.Walk, AnimationType.Carry, AnimationType.Slash, "Jetpack_1", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.25f });
			// Id -1 covers tracks, iron and wood with the same values the main group uses for
			// crates.
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", "Track_1", "Iron_1", "Wood_1", -1 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", "Track_1", "Iron_1", "Wood_1", -1 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.1f, 1.1f, 1f, 1f, 1.1f, 1.1f, 1f, 1f });
			cache.Filter(new object[] { AnimationType.Carry, AnimationType.IdleCarry, "Cow_1", 29 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.35f });
			cache.Filter(new object[] { AnimationType.Carry, AnimationType.IdleCarry, "Cow_2", 29 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.55f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.15f });
			cache.Filter(new object[] { AnimationType.Carry, AnimationType.IdleCarry, "Cow_3", 29 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.Carry, AnimationType.IdleCarry, "Blob_1", "Fish_2", 29 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.7f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			// Id 42 follows the main group's layout with a lower tool height of 0.35 and the hat
			// at 1.4.
			cache.Filter(new object[] { AnimationType.Idle, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 42 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.35f }).SetOffsetsY(new float[] { -0.2625f }).SetOffsetsZ(new float[] { 0.35f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Sombrero_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.4f });
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 42 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.35f, 0.25f, 0.25f, 0.25f, 0.35f, 0.45f, 0.45f, 0.45f }).SetOffsetsY(new float[] { -0.2625f }).SetOffsetsZ(new float[] { 0.35f, 0.35f, 0.25f, 0.25f, 0.35f, 0.35f, 0.25f, 0.25f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.4f, 1.4f, 1.3f, 1.3f, 1.4f, 1.4f, 1.3f, 1.3f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Crate_1", "Iron_1", "Wood_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 42 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.025f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 42 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.275f }).SetOffsetsZ(new float[] { 1.15f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.525f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_2", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.3f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f });
			cache.Filter(new object[] { AnimationType.Carry, "Crate_1", "Iron_1", "Wood_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.7f, 0.7f, 0.6f, 0.6f, 0.7f, 0.7f, 0.6f, 0.6f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 42 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 1.025f, 1.025f, 0.925f, 0.925f, 1.025f, 1.025f, 0.925f, 0.925f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 42 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 1.15f, 1.15f, 1.05f, 1.05f, 1.15f, 1.15f, 1.05f, 1.05f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.525f, 0.525f, 0.425f, 0.425f, 0.525f, 0.525f, 0.425f, 0.425f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.5f, 0.5f, 0.4f, 0.4f, 0.5f, 0.5f, 0.4f, 0.4f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_2", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.3f, 0.3f, 0.2f, 0.2f, 0.3f, 0.3f, 0.2f, 0.2f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 42 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.9f, 0.9f, 0.8f, 0.8f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "Jetpack_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Jetpack_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.3f, -0.3f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.2f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, AnimationType.Respawn, "DivingHelmet_1_Rest", "DivingHelmet_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.3f, -0.3f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.2f, -0.2f, -0.2f, -0.2f, -0.2f, -0.3f, -0.3f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 42 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.4f, 1.4f, 1.4f, 1.4f, 1.4f, 1.3f, 1.3f });
			// Id 44 has its own set, with the hat at 1.7875 and tracks at 1.0625.
			cache.Filter(new object[] { AnimationType.Idle, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 44 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.3f }).SetOffsetsY(new float[] { -0.2125f }).SetOffsetsZ(new float[] { 0.475f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Sombrero_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.7875f });
			cache.Filter(new object[] { AnimationType.Walk, "Axe_1", "Pickaxe_1", "Axe_Supercharged_1", "Pickaxe_Supercharged_1", 44 })
				.WithRotation(-quarterTurn, 0f, quarterTurn).SetOffsetsX(new float[] { 0.3f }).SetOffsetsY(new float[] { -0.2125f }).SetOffsetsZ(new float[] { 0.475f, 0.475f, 0.375f, 0.375f, 0.475f, 0.475f, 0.375f, 0.375f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Sombrero_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.7875f, 1.7875f, 1.6875f, 1.6875f, 1.7875f, 1.7875f, 1.6875f, 1.6875f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Bucket_1", "EnergyShieldGenerator_1", "Crate_1", "Iron_1", "Wood_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_1", "Dynamite_2", 44 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.85f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Dynamite_3", 44 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.975f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.0625f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Wagon", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_1", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.6f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_2", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.4f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Cow_3", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1f });
			cache.Filter(new object[] { AnimationType.IdleCarry, "Blob_1", "Fish_2", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1f });
			cache.Filter(new object[] { AnimationType.Carry, "Bucket_1", "EnergyShieldGenerator_1", "Crate_1", "Iron_1", "Wood_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.75f, 0.75f, 0.65f, 0.65f, 0.75f, 0.75f, 0.65f, 0.65f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_1", "Dynamite_2", 44 })
				.WithRotation(-quarterTurn, 0f, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.85f, 0.85f, 0.75f, 0.75f, 0.85f, 0.85f, 0.75f, 0.75f });
			cache.Filter(new object[] { AnimationType.Carry, "Dynamite_3", 44 })
				.WithRotation(-quarterTurn, halfTurn, 0f).SetOffsetsX(new float[] { 0.5f }).SetOffsetsY(new float[] { 0.2751f }).SetOffsetsZ(new float[] { 0.975f, 0.975f, 0.875f, 0.875f, 0.975f, 0.975f, 0.875f, 0.875f });
			cache.Filter(new object[] { AnimationType.Carry, "Track_1", "Track_2", "Track_3", "Track_4", "Track_5", "Track_6", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.758f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.0625f, 1.0625f, 0.9625f, 0.9625f, 1.0625f, 1.0625f, 0.9625f, 0.9625f });
			cache.Filter(new object[] { AnimationType.Carry, "Wagon", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.725f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.825f, 0.825f, 0.725f, 0.725f, 0.825f, 0.825f, 0.725f, 0.725f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_1", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.6f, 0.6f, 0.5f, 0.5f, 0.6f, 0.6f, 0.5f, 0.5f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_2", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.6f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.4f, 0.4f, 0.3f, 0.3f, 0.4f, 0.4f, 0.3f, 0.3f });
			cache.Filter(new object[] { AnimationType.Carry, "Cow_3", 44 })
				.WithRotation(0f, 0f, -quarterTurn).SetOffsetsX(new float[] { 0.65f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1f, 1f, 0.9f, 0.9f, 1f, 1f, 0.9f, 0.9f });
			cache.Filter(new object[] { AnimationType.Carry, "Blob_1", "Fish_2", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.75f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1f, 1f, 0.9f, 0.9f, 1f, 1f, 0.9f, 0.9f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "Jetpack_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.0875f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "Jetpack_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.0875f, -0.0875f, -0.1875f, -0.1875f, -0.0875f, -0.0875f, -0.1875f, -0.1875f });
			cache.Filter(new object[] { AnimationType.Slash, "Jetpack_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { -0.05f, -0.05f, -0.05f, -0.05f, 0.05f, 0.05f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { -0.0875f, -0.0875f, -0.0875f, -0.0875f, -0.0875f, -0.1875f, -0.1875f });
			cache.Filter(new object[] { AnimationType.Idle, AnimationType.IdleCarry, "DivingHelmet_1_Rest", "DivingHelmet_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.25f });
			cache.Filter(new object[] { AnimationType.Walk, AnimationType.Carry, "DivingHelmet_1_Rest", "DivingHelmet_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.25f, 0.25f, 0.15f, 0.15f, 0.25f, 0.25f, 0.15f, 0.15f });
			cache.Filter(new object[] { AnimationType.Slash, "DivingHelmet_1_Rest", "DivingHelmet_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.15f, 0.15f, 0.05f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.15f, 0.15f });
			cache.Filter(new object[] { AnimationType.Slash, "Sombrero_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.2f, 0.2f, 0.2f }).SetOffsetsY(new float[1]).SetOffsetsZ(new float[] { 1.7875f, 1.7875f, 1.7875f, 1.7875f, 1.7875f, 1.6875f, 1.6875f });
			cache.Filter(new object[] { AnimationType.Respawn, "Sombrero_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[] { 0.1f }).SetOffsetsY(new float[] { 0.0375f }).SetOffsetsZ(new float[] { 1.7875f });
			cache.Filter(new object[] { AnimationType.Respawn, "Jetpack_1", 44 })
				.WithRotation(0f, 0f, 0f).SetOffsetsX(new float[1]).SetOffsetsY(new float[] { 0.0375f }).SetOffsetsZ(new float[] { -0.0875f });
			return cache;
		}

		public AnimationCache GetAnimationCache()
		{
			return this.animationCache;
		}

		/// <summary>
		/// Checks the file list only, so "Cow_1" is true when files.xnb listed "meshes\Cow_1.xnb";
		/// it says nothing about whether models.xnb held a model of that name.
		/// </summary>
		public bool HasMesh(string name)
		{
			string path = "meshes/" + name;
			return this.LoadedFiles().Contains(path);
		}

		/// <summary>
		/// Returns the UTF-8 text of Content/Ui/ plus fileName when the file list has it, and the
		/// text "[]" otherwise. Every ".json" in the name is removed for the lookup, so "menu.json"
		/// is checked as "Ui/menu" but opened as "Content/Ui/menu.json".
		/// </summary>
		public string GetPath(string fileName)
		{
			if (this.LoadedFiles().Contains("Ui/" + fileName.Replace(".json", "")))
			{
				byte[] bytes = ReadStreamBytes(TitleContainer.OpenStream("Content/Ui/" + fileName));
				return Encoding.UTF8.GetString(bytes);
			}
			return "[]";
		}

		/// <summary>
		/// A null key is replaced by the fallback first; the key is then looked up, and on a miss
		/// the fallback is tried. With no hit on either, the out variable keeps its default and
		/// null is returned.
		/// </summary>
		public Resolved LoadOrDefault(string key, string fallback = null)
		{
			key = key == null ? fallback : key;
			Resolved definition;
			if (this.entityDefinitions.TryGetValue(key, out definition))
			{
				return definition;
			}
			if (fallback != null)
			{
				this.entityDefinitions.TryGetValue(fallback, out definition);
			}
			return definition;
		}

		/// <summary>
		/// Step 5 definitions: the parsed JSON entries first, then four physical objects built in
		/// code and added under their Id with Add, so an Id the parser already produced throws
		/// ArgumentException.
		/// </summary>
		public void LoadEntityDefinitions()
		{
			new ItemDataParser(this.entityDefinitionsJson, this.entityDefinitions).Load();
			// Each SetValue stores one named property, with value types that vary by key (string,
			// bool, int, float, Vector3), so readers of these keys must expect the type written
			// here, for example an int 7 for timeAlive rather than a float.
			Resolved definition = Resolved.Create("Physical", "ExplodingRadio", Strings.Instance.Dash, Strings.Instance.Help, 10);
			definition.SetValue("model", "Radio_1_Big");
			definition.SetValue("collideWithScreenBorders", true);
			definition.SetValue("explosionRadiusOnTimeover", 3);
			definition.SetValue("destroyOnBlueprint", false);
			definition.SetValue("destroyOnNonBlueprint", true);
			definition.SetValue("timeAlive", 7);
			definition.SetValue("friction", 0.95f);
			definition.SetValue("restitution", 1f);
			definition.SetValue("mass", 0.1f);
			definition.SetValue("ball", true);
			definition.SetValue("scale", new Vector3(1f, 1f, 1f));
			definition.SetValue("boundingBox", new Vector3(0.8f, 0.8f, 0.8f));
			this.entityDefinitions.Add(definition.Id, definition);
			// PhysicalBall differs from the radio in model Coin_1, deleteWithParticleExplosion, an
			// explosion radius of 0, timeAlive 42 and friction 0.99.
			definition = Resolved.Create("Physical", "PhysicalBall", Strings.Instance.Dash, Strings.Instance.Help, 10);
			definition.SetValue("deleteWithParticleExplosion", true);
			definition.SetValue("model", "Coin_1");
			definition.SetValue("collideWithScreenBorders", true);
			definition.SetValue("explosionRadiusOnTimeover", 0);
			definition.SetValue("destroyOnBlueprint", false);
			definition.SetValue("destroyOnNonBlueprint", true);
			definition.SetValue("timeAlive", 42);
			definition.SetValue("friction", 0.99f);
			definition.SetValue("restitution", 1f);
			definition.SetValue("mass", 0.1f);
			definition.SetValue("ball", true);
			definition.SetValue("scale", new Vector3(1f, 1f, 1f));
			definition.SetValue("boundingBox", new Vector3(0.8f, 0.8f, 0.8f));
			this.entityDefinitions.Add(definition.Id, definition);
			// PhysicalDynamite turns off screen-border collision, keeps explosion radius 3 and has
			// mass 0.3, three times the ball's 0.1.
			definition = Resolved.Create("Physical", "PhysicalDynamite", Strings.Instance.Dash, Strings.Instance.Help, 10);
			definition.SetValue("deleteWithParticleExplosion", true);
			definition.SetValue("model", "Dynamite_1");
			definition.SetValue("collideWithScreenBorders", false);
			definition.SetValue("explosionRadiusOnTimeover", 3);
			definition.SetValue("destroyOnBlueprint", false);
			definition.SetValue("destroyOnNonBlueprint", true);
			definition.SetValue("timeAlive", 42);
			definition.SetValue("friction", 0.6f);
			definition.SetValue("restitution", 1f);
			definition.SetValue("mass", 0.3f);
			definition.SetValue("ball", true);
			definition.SetValue("scale", new Vector3(1f, 1f, 1f));
			definition.SetValue("boundingBox", new Vector3(0.8f, 0.8f, 0.8f));
			this.entityDefinitions.Add(definition.Id, definition);
			// PhysicalWall is the only one with ball set to false: zero friction and mass, and a
			// scale of 14 by 1 by 0.5 that differs from its bounding box of 10 by 1 by 1.
			definition = Resolved.Create("Physical", "PhysicalWall", Strings.Instance.Dash, Strings.Instance.Help, 10);
			definition.SetValue("deleteWithParticleExplosion", true);
			definition.SetValue("model", "Coin_1");
			definition.SetValue("collideWithScreenBorders", false);
			definition.SetValue("explosionRadiusOnTimeover", 0);
			definition.SetValue("destroyOnBlueprint", false);
			definition.SetValue("destroyOnNonBlueprint", true);
			definition.SetValue("timeAlive", 24);
			definition.SetValue("friction", 0f);
			definition.SetValue("restitution", 1f);
			definition.SetValue("mass", 0f);
			definition.SetValue("ball", false);
			definition.SetValue("scale", new Vector3(14f, 1f, 0.5f));
			definition.SetValue("boundingBox", new Vector3(10f, 1f, 1f));
			this.entityDefinitions.Add(definition.Id, definition);
		}
	}
}
