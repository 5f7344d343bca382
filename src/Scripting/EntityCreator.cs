/*
 * Keeps a two-way map between numeric ids and entity types, plus one factory delegate per type
 * that builds a Context instance for it. The constructor fills the tables by calling
 * RegisterEntities and then derives the type-to-id map from the id-to-type map, so both lookups
 * agree once construction ends. Create resolves a type to an instance through its factory and
 * falls back to reflection for types with no factory. Callers can turn an id into a Type with
 * TryGetType and pass it to Create, or go from an instance's type back to its id with TryGetId or
 * GetId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Callbacks;
using Contracts;
using Protocols;
using Discord;
using Layout;
using Profiles;
using Effects;
using Presentation;
using Components;
using Entities;
using Screens;
using Game.Terrain;
using Wagons2;
using Gameplay;
using Wagons;
using Statistics;
using Rendering;

namespace Scripting
{
	/// <summary>
	/// Holds the id and factory tables, which are filled once during construction; RegisterEntities
	/// is virtual, so a subclass can supply its own set of registrations.
	/// </summary>
	public class EntityCreator
	{
		/// <summary>
		/// Primary id-to-type table, written by Register; the reverse table is always rebuilt from
		/// this one.
		/// </summary>
		private readonly Dictionary<ushort, Type> typesById;
		/// <summary>
		/// Reverse lookup derived from typesById by BuildIdLookup, which only the constructor
		/// calls, so a later Register call adds nothing here.
		/// </summary>
		private Dictionary<Type, ushort> idsByType;
		public bool TryGetType(ushort id, out Type type)
		{
			return typesById.TryGetValue(id, out type);
		}
		public bool TryGetId(Type type, out ushort id)
		{
			return idsByType.TryGetValue(type, out id);
		}
		/// <summary>
		/// TryGetValue sets result to 0 when the type is unknown, so an unregistered type yields id
		/// 0; no registration in RegisterEntities uses 0, so callers can treat 0 as "not found".
		/// </summary>
		public ushort GetId(Type type)
		{
			ushort result;
			idsByType.TryGetValue(type, out result);
			return result;
		}
		/// <summary>
		/// Factories are keyed by type and must be unique: Register uses Add, so a second
		/// registration of the same type throws ArgumentException.
		/// </summary>
		private readonly Dictionary<Type, Func<Context>> factories = new Dictionary<Type, Func<Context>>(DelegateEqualityComparer<Type>.Default());
		public EntityCreator()
		{
			// typesById must exist before RegisterEntities runs, because every Register call
			// writes into it.
			typesById = new Dictionary<ushort, Type>(DelegateEqualityComparer<ushort>.Default());
			idsByType = new Dictionary<Type, ushort>(DelegateEqualityComparer<Type>.Default());
			// RegisterEntities is a virtual call made from the base constructor, so an override
			// runs before any constructor body of the derived class and cannot rely on fields that
			// body sets.
			RegisterEntities();
			// Must follow RegisterEntities, since it copies whatever typesById holds at this
			// moment; swapping the two steps would leave idsByType empty.
			BuildIdLookup();
		}
		/// <summary>
		/// Returns the result of the type's factory when there is one; otherwise it builds the
		/// object by reflection.
		/// </summary>
		public Context Create(Type type)
		{
			if (factories.ContainsKey(type))
			{
				return factories[type]();
			}
			// Forces the type's static constructor to run (it runs at most once), then the
			// dictionary is checked again, so a factory registered while that constructor ran is
			// used instead of reflection.
			RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			if (!factories.ContainsKey(type))
			{
				// The true argument lets Activator use a non-public parameterless constructor.
				// With no parameterless constructor Activator throws MissingMethodException, and
				// an object that is not a Context makes the cast throw InvalidCastException.
				return (Context)Activator.CreateInstance(type, true);
			}
			return factories[type]();
		}
		/// <summary>
		/// Each entry ties a fixed numeric id to a type and a factory. Ids have gaps and are not
		/// listed in numeric order (405, 902 and 903 come between 102 and 103, and 1214 between 214
		/// and 215), which does not matter because every lookup goes through a dictionary. Most
		/// factories pass null, zero, default or Vector3.Zero arguments, so each result is a blank
		/// shell of its type.
		/// </summary>
		protected virtual void RegisterEntities()
		{
			Register(1, typeof (Components.Mode), () => new Components.Mode(null, null, null));
			Register(2, typeof(TerrainGroup), () => new TerrainGroup(null, null, null));
			Register(3, typeof(AirdropPlane), () => new AirdropPlane());
			Register(4, typeof (AirdropPlane.PendingDrop), () => new AirdropPlane.PendingDrop(null, Microsoft.Xna.Framework.Vector3.Zero, null));
			Register(7, typeof(TimedActor), () => new TimedActor());
			Register(9, typeof(Bandit), () => new Bandit());
			Register(10, typeof(Bird), () => new Bird());
			Register(11, typeof(BlobCreature), () => new BlobCreature());
			// Factories may pick fixed constructor values; here every CamelCreature produced by
			// Create gets Kind.Option2.
			Register( 12, typeof(CamelCreature ), () => new CamelCreature( Kind.Option2 ) );
			Register(13, typeof(Worker), () => new Worker(1, 1, null, -1));
			Register(14, typeof(Cloud2), () => new Cloud2());
			Register(15, typeof(PlayerMarker), () => new PlayerMarker());
			Register(16, typeof(Cow), () => new Cow());
			Register(17, typeof(Duck), () => new Duck());
			Register(18, typeof(Flamingo), () => new Flamingo());
			Register(19, typeof(Ghost), () => new Ghost());
			Register(20, typeof(Snowman), () => new Snowman());
			Register(21, typeof(Sheep), () => new Sheep());
			Register(22, typeof(Effects.Train), () => new Effects.Train(0));
			Register(23, typeof(CarBinding), () => new CarBinding(null));
			Register(24, typeof(CannonWagon), () => new CannonWagon());
			Register(25, typeof(CannonShot), () => new CannonShot(null, null, true, 0.1f, false));
			Register(26, typeof(CouplableWagon), () => new CouplableWagon());
			Register(27, typeof(RailCraftWagon), () => new RailCraftWagon());
			Register(28, typeof(CraftWagon), () => new CraftWagon());
			Register(29, typeof(DynamiteWagon2), () => new DynamiteWagon2());
			Register(30, typeof(Wagons2.Train), () => new Wagons2.Train());
			Register(31, typeof(OverheatingWagon), () => new OverheatingWagon());
			Register(32, typeof(TankWagon), () => new TankWagon());
			Register(33, typeof(Walrus), () => new Walrus());
			Register(34, typeof(RockTile), () => new RockTile());
			Register(36, typeof(QuickVersusScreen), () => new QuickVersusScreen(null, null));
			Register(37, typeof(KingOfTheHillMatch), () => new KingOfTheHillMatch(null, null));
			Register(39, typeof(TrackMap), () => new TrackMap());
			Register(40, typeof(Screens.TileMap), () => new Screens.TileMap());
			Register(41, typeof(BlockObject), () => new BlockObject());
			Register(42, typeof(TerrainTile), () => new TerrainTile());
			Register(43, typeof(Game.Terrain.HardRock), () => new Game.Terrain.HardRock());
			Register(44, typeof(Game.Terrain.Rock), () => new Game.Terrain.Rock());
			Register(45, typeof(Plant), () => new Plant());
			Register(46, typeof(CraterTile), () => new CraterTile());
			Register(47, typeof(ThrownProjectile), () => new ThrownProjectile(null, false));
			// Returns the camera owned by the current view manager rather than a new object, so
			// repeated Create calls for this type give back the same shared instance.
			Register(48, typeof(CameraBase), () => GameContext.GetCurrent().GetViewManager().Camera);
			// Reuses the live camera when a view manager exists, resetting it first so the caller
			// gets it in a reset state instead of carrying over earlier state.
			Register(49, typeof(OrthographicCamera), delegate
			{
				if (GameContext.GetCurrent().GetViewManager() != null)
				{
					GameContext.GetCurrent().GetViewManager().Camera.Reset();
					// Clearing IsInitialized after Reset marks the reused camera as not yet
					// initialized.
					GameContext.GetCurrent().GetViewManager().Camera.IsInitialized = false;
					return GameContext.GetCurrent().GetViewManager().Camera;
				}
				// With no view manager there is nothing to reuse, so a standalone camera is built
				// with a null argument.
				return new OrthographicCamera(null);
			});
			Register(50, typeof(ScreenFlash), () => new ScreenFlash());
			Register(51, typeof(DebrisSpawner), () => new DebrisSpawner());
			Register(52, typeof(ShockwaveZone), () => new ShockwaveZone());
			Register(53, typeof(ForceFieldZone), () => new ForceFieldZone());
			Register(54, typeof(FlashTintEffect), () => new FlashTintEffect());
			// Same reuse pattern as the camera: when a view manager exists, its ObjectRenderer is
			// reset and returned, so this factory hands out one shared instance.
			Register(55, typeof(Blueprint), delegate
			{
				if (GameContext.GetCurrent().GetViewManager() != null)
				{
					GameContext.GetCurrent().GetViewManager().ObjectRenderer.Reset();
					return GameContext.GetCurrent().GetViewManager().ObjectRenderer;
				}
				return new Blueprint(null, null, null);
			});
			Register(57, typeof(TerrainDecal), () => new TerrainDecal());
			Register(59, typeof(BridgeSupport), () => new BridgeSupport());
			Register(60, typeof(Pillars), () => new Pillars());
			Register(61, typeof(Wagons.Tower), () => new Wagons.Tower());
			Register(62, typeof(Wall), () => new Wall());
			Register(63, typeof(MaterialBlock), () => new MaterialBlock());
			Register( 64, typeof( ModelExplosion ), () => new ModelExplosion( null, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.One, Profiles.ParticleEmitter.EmitterPreset.Default ) );
			Register(65, typeof(Effects.DynamiteBlast), () => new Effects.DynamiteBlast(Microsoft.Xna.Framework.Vector3.Zero, 0f));
			Register(67, typeof(Dynamite), () => new Dynamite(0));
			Register(68, typeof(GrassTile2), () => new GrassTile2(Kind.Option0));
			Register(69, typeof(ParamSetting), () => new ParamSetting());
			Register(70, typeof(Plant2), () => new Plant2());
			Register(71, typeof(Emitter), () => new Emitter(null, false));
			Register(72, typeof(SpawnArea), () => new SpawnArea());
			Register(73, typeof(ObjectProperty), () => new ObjectProperty());
			Register(74, typeof(Gameplay.HardRock), () => new Gameplay.HardRock());
			Register(75, typeof(TargetBlock), () => new TargetBlock());
			Register(76, typeof(Character), () => new Character());
			Register(77, typeof(PitWallWrapper), () => new PitWallWrapper(null));
			Register(78, typeof(Hub), () => new Hub(null));
			Register(79, typeof(Gameplay.Rock), () => new Gameplay.Rock());
			Register(80, typeof(Barrel), () => new Barrel());
			Register(81, typeof(Breakable), () => new Breakable());
			Register(82, typeof(TrackPiece), () => new TrackPiece());
			Register(83, typeof(CraftStation), () => new CraftStation());
			Register(84, typeof(PropertyState), () => new PropertyState());
			Register(85, typeof(Game.Terrain.GrassTile), () => new Game.Terrain.GrassTile());
			Register(87, typeof(BoundaryBehavior), () => new BoundaryBehavior());
			Register(89, typeof(QuickModeScreen), () => new QuickModeScreen(null, null));
			Register(90, typeof(Squirrel), () => new Squirrel());
			Register(91, typeof(TrackSegment), () => new TrackSegment());
			Register(92, typeof(MineCart), () => new MineCart(null, null));
			Register(93, typeof(CartLink), () => new CartLink(null));
			Register(94, typeof(TrackEnd), () => new TrackEnd());
			Register(95, typeof(BoxWagon), () => new BoxWagon());
			Register(96, typeof(CraftingWagon), () => new CraftingWagon());
			Register(97, typeof(SuperchargerWagon), () => new SuperchargerWagon());
			Register(98, typeof(GhostWagon), () => new GhostWagon());
			Register(99, typeof(SeedWagon), () => new SeedWagon());
			Register(100, typeof(CannonFireEffect), () => new CannonFireEffect(Microsoft.Xna.Framework.Vector3.Zero));
			Register(101, typeof(QuickVersusLevel), () => new QuickVersusLevel(null, null));
			Register(102, typeof(EndlessRougeScene), () => new EndlessRougeScene(null, null));
			// Ids above 255 are allowed because ids are ushort values, so anything from 0 to 65535
			// fits.
			Register(405, typeof(BotLevel), () => new BotLevel(null, null));
			Register(902, typeof(PlayScene), () => new PlayScene(null, null));
			Register(903, typeof(PlayScene.UnitSlot), () => new PlayScene.UnitSlot());
			Register(103, typeof(CrateEntity), () => new CrateEntity(null));
			Register(104, typeof(Wagon), () => new Wagon(null, 0, ItemKind.None, 0));
			Register(105, typeof(StandScreen), () => new StandScreen(null));
			Register(106, typeof(EmptyTile), () => new EmptyTile(new GridPoint2(0, 0)));
			Register(107, typeof(Locomotive), () => new Locomotive((StandScreen)null, Kind.Option0));
			Register(108, typeof(ComboEffect), () => new ComboEffect(default(GridPoint2), null, null));
			Register(109, typeof(ScrewPart), () => new ScrewPart());
			Register(110, typeof(EffectSprite), () => new EffectSprite(default(GridPoint2), false));
			Register(111, typeof(ShockwaveEffect), () => new ShockwaveEffect(Microsoft.Xna.Framework.Vector3.Zero));
			Register(112, typeof(DashAbility), () => new DashAbility(null));
			Register(113, typeof(WagonCoupler), () => new WagonCoupler(null));
			Register(114, typeof(ActionController), () => new ActionController(null, null));
			Register(115, typeof(ShopPlacement), () => new ShopPlacement(null, null));
			Register(116, typeof(Collector), () => new Collector(null, null));
			Register(117, typeof(OptionSetting), () => new OptionSetting());
			Register(118, typeof(CompassWagon), () => new CompassWagon());
			Register(119, typeof(LightWagon), () => new LightWagon());
			Register(120, typeof(ItemSlot), () => new ItemSlot());
			Register(121, typeof(MilkWagon), () => new MilkWagon());
			Register(122, typeof(EarthquakeEffect), () => new EarthquakeEffect(null, 0, false));
			Register(124, typeof(DomesticatorWagon), () => new DomesticatorWagon());
			Register(125, typeof(EnergyShield), () => new EnergyShield("EnergyShield_5"));
			Register(126, typeof(Pursuit), () => new Pursuit(null, 1f));
			Register(127, typeof(StatisticsUpdate), () => new StatisticsUpdate());
			Register(128, typeof(TransformerWagon), () => new TransformerWagon());
			Register(130, typeof(CannonHitEffect), () => new CannonHitEffect(Microsoft.Xna.Framework.Vector3.Zero));
			Register(131, typeof(WagonLink), () => new WagonLink(null, null));
			Register(132, typeof(RadioSpeaker), () => new RadioSpeaker());
			Register(133, typeof(Robot), () => new Robot(false));
			Register(136, typeof(ChatBox), () => new ChatBox());
			Register(137, typeof(ChatMessage), () => new ChatMessage(null, string.Empty));
			Register(138, typeof(PingPath), () => new PingPath());
			Register(139, typeof(PingDraft), () => new PingDraft());
			Register(141, typeof(Torch), () => new Torch());
			Register(142, typeof(ModelSwitchWagon), () => new ModelSwitchWagon());
			Register(143, typeof(Pickup), () => new Pickup());
			Register(144, typeof(PortalWagon), () => new PortalWagon());
			Register(145, typeof(Coupler), () => new Coupler(null, 0));
			Register(147, typeof(FallingItem), () => new FallingItem(Microsoft.Xna.Framework.Vector3.Zero, 0f, Microsoft.Xna.Framework.Vector3.Zero, null));
			Register(148, typeof(CoinDropper), () => new CoinDropper(Microsoft.Xna.Framework.Vector3.Zero));
			Register(149, typeof(ToolbarPanel), () => new ToolbarPanel());
			Register(150, typeof(PlainLabel), () => new PlainLabel());
			Register(151, typeof(ActionPanel), () => new ActionPanel());
			Register(152, typeof(SlotMachineWagon), () => new SlotMachineWagon());
			Register(153, typeof(SlotMachineWagon.FallingItem), () => new SlotMachineWagon.FallingItem());
			Register(154, typeof(UpgradeWarningPanel), () => new UpgradeWarningPanel(null));
			Register(155, typeof(PetCreature), () => new PetCreature());
			Register(200, typeof(ScriptedSequence), () => new ScriptedSequence(null));
			Register(201, typeof(LobbyScreen), () => new LobbyScreen(true, true, false, true));
			Register(202, typeof(BackScreen), () => new BackScreen());
			Register(203, typeof(StandArea), () => new StandArea());
			Register(204, typeof(DifficultyPicker), () => new DifficultyPicker());
			Register(205, typeof(GameModePicker), () => new GameModePicker(false, false));
			Register(206, typeof(SeedOptionPicker), () => new SeedOptionPicker());
			Register(207, typeof(SaveTaskScene), () => new SaveTaskScene());
			Register(208, typeof(SettingsButton), () => new SettingsButton());
			Register(209, typeof(GameModeButton), () => new GameModeButton(GameEngine.GameMode.None, null));
			Register(210, typeof(LobbyMenu), () => new LobbyMenu());
			Register(211, typeof(TutorialOption), () => new TutorialOption());
			Register(212, typeof(ToggleOption), () => new ToggleOption(false));
			Register(213, typeof(SettingsScreen), () => new SettingsScreen());
			Register(214, typeof(Meteor), () => new Meteor(Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero));
			// Id 1214 sits between 214 and 215 in the list, but only the number matters; moving
			// this line would not change any lookup.
			Register(1214, typeof(OffsetWagon), () => new OffsetWagon(Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero));
			Register(215, typeof(Meteor.BlockDrop), () => new Meteor.BlockDrop(null, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero));
			Register(216, typeof(Meteor.ColorBurst), () => new Meteor.ColorBurst(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero));
			Register(217, typeof(OptionsScreen), () => new OptionsScreen());
			Register(218, typeof(SeedPicker), () => new SeedPicker());
			Register(219, typeof(Worker.DelayedAction), () => new Worker.DelayedAction(null, 0f, 0f));
			Register(220, typeof(SessionStatusPage), () => new SessionStatusPage());
			Register(221, typeof(SessionInfoPage), () => new SessionInfoPage());
			Register(223, typeof(EndlessIntroduction), () => new EndlessIntroduction(null, null, null));
			Register(224, typeof(QuickIntroduction), () => new QuickIntroduction(null, null));
			Register(225, typeof(PvpIntroduction), () => new PvpIntroduction(null, null));
			Register(226, typeof(ShopTutorialStep), () => new ShopTutorialStep(Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero, null));
			Register(227, typeof(WorldEntity), () => new WorldEntity());
			Register(228, typeof(RandomJoinOption), () => new RandomJoinOption(false));
			Register(229, typeof(SpeedGauge), () => new SpeedGauge(Contracts.Mode.Option0));
			Register(230, typeof(ResultScreen.ReturnToLobbyAction), () => new ResultScreen.ReturnToLobbyAction());
			Register(232, typeof(TierUnit), () => new TierUnit(ItemKind.None, 0, 1, null));
			Register(233, typeof(CollectorWagon), () => new CollectorWagon());
			Register(234, typeof(MineWagon), () => new MineWagon());
			Register(235, typeof(Worker.WorkerAlert), () => new Worker.WorkerAlert(null, null, 3f));
			Register(236, typeof(PlayerPair), () => new PlayerPair());
			Register(237, typeof(BrakeWagon), () => new BrakeWagon());
			Register(238, typeof(WagonBase.Coupling), () => new WagonBase.Coupling(null, null, true));
			Register(239, typeof(BotBig), () => new BotBig());
			Register(240, typeof(GhostEnemy), () => new GhostEnemy());
			Register(241, typeof(SaveGameButton), () => new SaveGameButton());
			Register(242, typeof(CheckpointsOption), () => new CheckpointsOption(false));
			Register(243, typeof(Floppy), () => new Floppy());
			Register(244, typeof(EasedLift), () => new EasedLift(null));
			Register(245, typeof(MenuScreen), () => new MenuScreen());
			Register(246, typeof(SandboxScreen), () => new SandboxScreen(null, null));
			Register(247, typeof(Station), () => new Station());
			Register(248, typeof(StationBuilder), () => new StationBuilder(default(GridPoint2), null, null));
			Register(249, typeof(EngineShelf), () => new EngineShelf());
			Register(250, typeof(WagonShelf), () => new WagonShelf());
			Register(251, typeof(CarUnbinding), () => new CarUnbinding(null));
			Register(252, typeof(ToggleBinding), () => new ToggleBinding(null, true));
			Register(253, typeof(DistanceSelector), () => new DistanceSelector());
			Register(254, typeof(LinkedLocomotive), () => new LinkedLocomotive(false, Kind.Option1));
			Register(255, typeof(ActivatableEntity), () => new ActivatableEntity(false, ItemKind.None, 0));
			Register(256, typeof(BotIntroduction), () => new BotIntroduction(null, null, null));
			Register(257, typeof(SandboxIntroduction), () => new SandboxIntroduction(Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero));
			Register(258, typeof(Tunnel), () => new Tunnel());
			Register(259, typeof(WagonVehicle), () => new WagonVehicle(null));
			Register(260, typeof(PieceConnection), () => new PieceConnection(null, null));
			Register(261, typeof(PieceLink), () => new PieceLink(null, null));
			Register(262, typeof(BuffWagon), () => new BuffWagon());
			Register(363, typeof(ExplodingProjectile), () => new ExplodingProjectile());
			Register(364, typeof(CellView), () => new CellView());
			Register(365, typeof(CreditEntryTrigger), () => new CreditEntryTrigger(GridPoint2.InvalidTile));
			Register(366, typeof(CreditsTrigger), () => new CreditsTrigger(0));
			Register(367, typeof(PlayerProgress), () => new PlayerProgress());
			Register(368, typeof(TotemPiece), () => new TotemPiece());
			Register(369, typeof(Totem), () => new Totem(null));
			Register(370, typeof(TentacleStrike), () => new TentacleStrike(Microsoft.Xna.Framework.Vector3.Zero, 0f));
			Register(371, typeof(SelectableTotem), () => new SelectableTotem());
			Register(372, typeof(LimitedEngineShelf), () => new LimitedEngineShelf());
			Register(373, typeof(HalloweenLevel), () => new HalloweenLevel(null, null));
			Register(374, typeof(CreepEnemy), () => new CreepEnemy());
			Register(375, typeof(DynamiteWagon), () => new DynamiteWagon());
			Register(376, typeof(TimeAttackScreen), () => new TimeAttackScreen());
			Register(377, typeof(TimeAttackLevel), () => new TimeAttackLevel(null, null));
			Register(378, typeof(DailyChallengeButton), () => new DailyChallengeButton());
			Register(379, typeof(LimitedWagon), () => new LimitedWagon());
			Register(380, typeof(ProjectedSpeedGauge), () => new ProjectedSpeedGauge(Contracts.Mode.Option0));
			Register(381, typeof(TimeGauge), () => new TimeGauge());
			Register(382, typeof(TimeIntroduction), () => new TimeIntroduction(null, null));
			Register(383, typeof(MiningSpeedGauge), () => new MiningSpeedGauge());
			Register(384, typeof(LabeledCharacter), () => new LabeledCharacter(Kind.Option1));
			Register(385, typeof(ScrollingActionPanel), () => new ScrollingActionPanel());
			Register(386, typeof(Wagons2.Crate), () => new Wagons2.Crate(null));
			Register(387, typeof(ModelSpawner), () => new ModelSpawner(Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero, null));
			Register(388, typeof(PropSpawner), () => new PropSpawner(null, Microsoft.Xna.Framework.Vector3.Zero));
			Register(389, typeof(ValueStore), () => new ValueStore());
			Register(390, typeof(ValueStore.PendingWrite), () => new ValueStore.PendingWrite(RenderFlags.None, null));
			Register(391, typeof(Balloon), () => new Balloon());
			Register(392, typeof(ValueLabel), () => new ValueLabel());
			Register(393, typeof(Pufferfish), () => new Pufferfish());
			Register(394, typeof(BlastMine), () => new BlastMine(Microsoft.Xna.Framework.Vector3.Zero, 0f, false));
			Register(395, typeof(FlamingoBot), () => new FlamingoBot());
			Register(396, typeof(Snowball), () => new Snowball(null, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero));
			Register(397, typeof(TentacleHitEffect), () => new TentacleHitEffect(null, Microsoft.Xna.Framework.Vector3.Zero));
			Register(398, typeof(UnitProperty), () => new UnitProperty(false, true));
			Register(399, typeof(Conveyor), () => new Conveyor(Microsoft.Xna.Framework.Vector3.Zero));
			Register(400, typeof(AchievementTrigger), () => new AchievementTrigger());
			Register(401, typeof(Screens.DynamiteBlast), () => new Screens.DynamiteBlast(Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero));
			Register(402, typeof(DynamiteFuse), () => new DynamiteFuse(null));
			Register(403, typeof(AchievementSync), () => new AchievementSync(Kind.Option0));
			Register(404, typeof(DamageFlashTrigger), () => new DamageFlashTrigger());
			// Last registration; BuildIdLookup runs after this method returns, so nothing added
			// beyond this point reaches idsByType.
			Register(1000, typeof(DebugPlaygroundLevel), () => new DebugPlaygroundLevel(null, null));
		}
		/// <summary>
		/// Because of Conditional("DEBUG"), the compiler drops every call to this method, including
		/// evaluation of its argument, when DEBUG is not defined.
		/// </summary>
		[Conditional("DEBUG")]
		public void CheckInstantiation(GameSession session)
		{
			// Calls every registered factory once, so each type's construction with its
			// placeholder arguments runs at least once.
			foreach (KeyValuePair<Type, Func<Context>> current in factories)
			{
				Context entity = current.Value();
				// Factories that hand back shared objects, such as the camera and renderer ones,
				// can return an entity the manager already holds; the Contains check on EntityId
				// keeps such an entity from being added twice.
				if (!session.GetEntityManager().Contains(entity.EntityId))
				{
					session.GetEntityManager().Add(entity, false);
				}
			}
			Log.Write("Finished entityCreator.CheckInstantiation()", Log.LogLevel.Info);
		}
		/// <summary>
		/// Records the factory before the id mapping, so a duplicate type throws from factories.Add
		/// and leaves typesById unchanged.
		/// </summary>
		protected void Register(ushort id, Type type, Func<Context> factory)
		{
			factories.Add(type, factory);
			// The indexer overwrites: if two registrations share an id, the later type wins in
			// typesById while both types keep their factories.
			typesById[id] = type;
		}
		/// <summary>
		/// Rebuilds the reverse map from scratch. For example, after Register(1,
		/// typeof(Components.Mode), ...) the entry 1 → Mode becomes Mode → 1 here, which is what
		/// GetId returns.
		/// </summary>
		private void BuildIdLookup()
		{
			// Replaces the dictionary made in the constructor with a new empty one, so earlier
			// contents never mix with the rebuilt entries.
			idsByType = new Dictionary<Type, ushort>(DelegateEqualityComparer<Type>.Default());
			foreach (KeyValuePair<ushort, Type> current in typesById)
			{
				// Add throws ArgumentException if one type appears under two ids; since
				// factories.Add already rejects a repeated type in Register, that case cannot
				// arise through Register alone.
				idsByType.Add(current.Value, current.Key);
			}
		}
	}
}
