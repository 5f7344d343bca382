using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Contracts;
using Components;
using Discord;
using Entities;
using Game.Terrain;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Gameplay
{
	/// <summary>
	/// The player character: a worker with a character id, steered by a controller (or by its
	/// work planner when it is a bot), who carries tools and items, takes from and gives to
	/// wagons, and can dash, burn, be stunned or die.
	/// </summary>
	public class Worker : PhysicsBody, IMovement
	{
		/// <summary>
		/// Walking speed in units a second before speedMultiplier and boosts.
		/// </summary>
		public const float WalkSpeed = 3.5f;

		private const float DashSpeed = 9f;

		private const float DashTime = 0.15f;

		private const float DashCooldown = 0.8f;

		private const float EmoteTime = 2f;

		private const float BoostTime = 10f;

		/// <summary>
		/// Seconds a full breath lasts under water.
		/// </summary>
		private const float BreathTime = 20f;

		private const float StunTime = 2f;

		/// <summary>
		/// Seconds a killed worker lies dead before it stands again.
		/// </summary>
		private const float RespawnTime = 3f;

		/// <summary>
		/// Distance in front of the worker where items are carried and placed.
		/// </summary>
		private const float ReachDistance = 0.8f;

		public Worker(int index, int workerId, Controller controller, int toolIndex) : base(false, 1f, 1f, 0.9f, new Shape(0.4f), Priority.Low, Switch.On)
		{
			this.workerId = workerId;
			this.toolIndex = toolIndex;
			this.stateMachine = new WagonWorkPlanner();
			RefreshHatSprite();
			this.displayNameProperty = LqFactory.Create<string>(Priority.Low);
			this.leaderboardNameProperty = LqFactory.Create<string>(Priority.Low);
			this.GroupId = LqFactory.Create<int>(Priority.Low);
			SetAssignedController(controller);
			this.workerIdSync = LqFactory.Create<int>(Priority.Low, q => ((Worker)q).workerId, (q, r) => { ((Worker)q).workerId = r; ((Worker)q).RefreshHatSprite(); });
			this.toolIndexSync = LqFactory.Create<int>(Priority.Low, q => ((Worker)q).toolIndex, (q, r) => ((Worker)q).toolIndex = r);
			this.pingController = new PingController();
			AddChild(this.pingController);
		}

		private Sender workerIdSync, toolIndexSync;

		/// <summary>
		/// The sync layout: the character id, the local index and the player's names and group,
		/// then the body's channels as every character pushes them, with the owner's peer id (Slot)
		/// last, so another machine's copy is matched to its player (GetWorkerIds).
		/// </summary>
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(workerIdSync, toolIndexSync, displayNameProperty, leaderboardNameProperty, GroupId, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		/// <summary>
		/// The worker's ping controller: the line of points its player draws to direct the bots.
		/// </summary>
		public PingController GetInteractionMenu()
		{
			return pingController;
		}

		public Controller GetAssignedController()
		{
			return controller;
		}

		public void SetAssignedController(Controller value)
		{
			if (value != null && value != controller)
			{
				// A player at this machine carries the platform user's name and global id (its name
				// label) from the moment it has its controller (made with it, or handed it later in
				// an online room or a loaded save); other machines get them through the tracked values.
				this.displayNameProperty.Set(GameApp.Profiler.GetUserName(-1), this);
				this.leaderboardNameProperty.Set(GameApp.Profiler.GetPrefixedPartyId(-1), this);
			}
			controller = value;
		}

		/// <summary>
		/// A worker whose controller is switched off ignores its input but keeps its controller.
		/// </summary>
		public void SetControllerActive(bool value)
		{
			controllerActive = value;
		}

		/// <summary>
		/// The character id (which worker model, name and colour this player has).
		/// </summary>
		public int GetWorkerId()
		{
			return workerId;
		}

		public void SetWorkerId(int value)
		{
			workerId = value;
			RefreshHatSprite();
			workerIdSync.Remove(this);
		}

		public Color GetWorkerColor()
		{
			return AssetLibrary.GetCharacterColor(workerId);
		}

		public string GetDisplayName()
		{
			return displayNameProperty.GetOrDefault2("", this);
		}

		/// <summary>
		/// Reloads the worker's model: character 31 wears its hat while the sombrero setting is
		/// on.
		/// </summary>
		public void RefreshHatSprite()
		{
			string model = "Worker_" + workerId;
			if (workerId == 31 && GameContext.GetCurrent().GetSettings().GetBool(SavedSettings.SombreroEnable, false))
			{
				model += "_With_Hat";
			}
			this.renderState = GetPrimaryService().LoadModel(model);
		}

		/// <summary>
		/// Switches to the next available character that no other worker uses.
		/// </summary>
		public void SelectNextCharacter(HashSet<int> taken)
		{
			SelectCharacter(taken, 1);
		}

		/// <summary>
		/// Switches to the previous available character that no other worker uses.
		/// </summary>
		public void SelectPreviousCharacter(HashSet<int> taken)
		{
			SelectCharacter(taken, -1);
		}

		private void SelectCharacter(HashSet<int> taken, int step)
		{
			List<int> ids = AssetLibrary.GetAvailableIds();
			int start = Math.Max(0, ids.IndexOf(workerId));
			for (int i = 1; i < ids.Count; i++)
			{
				int id = ids[((start + step * i) % ids.Count + ids.Count) % ids.Count];
				if (!taken.Contains(id))
				{
					workerId = id;
					RefreshHatSprite();
					workerIdSync.Remove(this);
					return;
				}
			}
		}

		public Entry GetBodySprite()
		{
			return GameContext.GetCurrent().GetScreenManager().LoadSettings("Characters/Worker_" + workerId);
		}

		/// <summary>
		/// The local player index of this worker on its machine.
		/// </summary>
		public int GetToolIndex()
		{
			return toolIndex;
		}

		public void SetToolIndex(int value)
		{
			toolIndex = value;
			toolIndexSync.Remove(this);
		}

		/// <summary>
		/// The local player (session) this worker belongs to on this machine: the one with its
		/// local index; null for workers of other machines and bots.
		/// </summary>
		public Protocols.GameSession FindCurrentWorkSite()
		{
			foreach (Protocols.GameSession session in Protocols.GameSession.GetAll())
			{
				if (session.GetLocalId() == toolIndex && session.Controller == controller && controller != null)
				{
					return session;
				}
			}
			return null;
		}

		/// <summary>
		/// The character ids the given workers use.
		/// </summary>
		public static HashSet<int> GetWorkerIds(IEnumerable<Worker> workers)
		{
			return new HashSet<int>(workers.Select(worker => worker.workerId));
		}

		/// <summary>
		/// Workers walk in the blueprint world of the menu as well as on the ground.
		/// </summary>
		public override bool IsMovable => true;

		/// <summary>
		/// The player entry of this worker: the one with its local index on its owner's machine.
		/// </summary>
		public PlayerInfo GetWorkerIds(IEnumerable<PlayerInfo> players)
		{
			foreach (PlayerInfo player in players)
			{
				if (player.PlayerId == toolIndex && player.PersistentId == Slots.GetOrDefault2(-1, this))
				{
					return player;
				}
			}
			return null;
		}

		public bool IsLocal
		{
			get
			{
				return controller != null;
			}
		}

		/// <summary>
		/// A bot is steered by its work planner (its state machine is active) instead of a
		/// controller.
		/// </summary>
		public bool IsBot
		{
			get
			{
				return stateMachine.IsActive();
			}
		}

		/// <summary>
		/// A worker taken off the map counts as dead, as does a killed one until it stands again.
		/// </summary>
		public bool IsDead()
		{
			return Removed || !deadTimer.IsExpired;
		}

		public bool IsAlive
		{
			get
			{
				return !Removed;
			}
		}

		public bool IsRemoved
		{
			get
			{
				return Removed;
			}
		}

		/// <summary>
		/// Active while it is alive, enabled and not set aside.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return IsAlive && !isDisabled;
			}
		}

		public bool IsHidden
		{
			get
			{
				return isDisabled || Removed;
			}
		}

		/// <summary>
		/// Set once the worker has been placed and has run its first update.
		/// </summary>
		public bool IsSetUp
		{
			get
			{
				return firstUpdate;
			}
		}

		public bool GetFirstUpdate()
		{
			return firstUpdate;
		}

		/// <summary>
		/// A worker put to sleep stops where it stands; its input still steers it (the tutorial's
		/// workers sleep until its bridge step, through steps they walk in).
		/// </summary>
		public void SetAwake(bool value)
		{
			if (!value)
			{
				Thrust(Vector3.Zero);
			}
		}

		public void SetTutorialActive(bool value)
		{
			tutorialActive = value;
		}

		/// <summary>
		/// Shows or hides the player label above the worker (hidden while a menu banner covers
		/// the screen).
		/// </summary>
		public void SetJoinPromptVisible(bool value)
		{
			if (value == (joinPrompt != null))
			{
				return;
			}
			if (value)
			{
				joinPrompt = LabelFactory.CreatePlayerLabel(GetDisplayName(), this);
				joinPrompt.BaseOffset = new Vector3(0f, 0f, 1.6f);
				Attach(joinPrompt);
			}
			else
			{
				joinPrompt.BeginFadeOut();
				joinPrompt = null;
			}
		}

		/// <summary>
		/// Shows the named emoji above the worker for two seconds, replacing the one shown.
		/// </summary>
		public void ShowEmote(string name)
		{
			if (emoteEffect != null)
			{
				emoteEffect.BeginFadeOut();
			}
			emoteEffect = LabelFactory.CreateEmojiLabel(name);
			emoteEffect.BaseOffset = new Vector3(0f, 0f, 1.6f);
			Attach(emoteEffect);
			emoteTimer.Restart(EmoteTime);
		}

		/// <summary>
		/// Shows the named emoji above the worker for the given number of seconds.
		/// </summary>
		public void ShowMessage(string name, float seconds)
		{
			ShowEmote(name);
			emoteTimer.Restart(seconds);
		}

		public void AddStatusFlags(CommodityFlags flags)
		{
			statusFlags |= flags;
			boostTimer.Restart(BoostTime);
		}

		/// <summary>
		/// A speed boost (milk) is on while boost flags are set and their time has not run out.
		/// </summary>
		public bool HasSpeedBoost()
		{
			return statusFlags != CommodityFlags.None && !boostTimer.IsExpired;
		}

		/// <summary>
		/// A frightened worker is confused: its stick works the other way round until it passes.
		/// </summary>
		/// <summary>
		/// While a wagon's boost lasts the worker's tool works on trees and iron alike.
		/// </summary>
		public bool IsBurning()
		{
			return HasSpeedBoost();
		}

		/// <summary>
		/// Breath left under water, from 1 (full) down to 0.
		/// </summary>
		public float GetBreathFuel()
		{
			return breathFuel;
		}

		/// <summary>
		/// Seconds of breath left: a full breath lasts BreathTime.
		/// </summary>
		public float GetBreathSeconds()
		{
			return breathFuel * BreathTime;
		}

		/// <summary>
		/// Fills the breath up (a geyser does this), to the given amount or to full.
		/// </summary>
		public void ResetBreathTimer(float? amount)
		{
			breathFuel = amount ?? 1f;
		}

		/// <summary>
		/// A stunned worker (out of breath) cannot move or act until it recovers.
		/// </summary>
		public bool IsStunned()
		{
			return !stunTimer.IsExpired;
		}

		public bool IsConfused()
		{
			return !confusionTimer.IsExpired;
		}

		public void Frighten(float seconds)
		{
			confusionTimer.Restart(seconds);
		}

		/// <summary>
		/// The dash's timer: it runs from the worker's first dash on.
		/// </summary>
		public Countdown GetCarryTimer()
		{
			return dashTimer;
		}

		/// <summary>
		/// How many stackable items the worker can carry at once.
		/// </summary>
		public int GetCarryCapacity()
		{
			return WagonWorkPlanner.CarryCapacity;
		}

		/// <summary>
		/// The point in front of the worker where carried items are held and placed.
		/// </summary>
		public Vector3 GetCarryPoint()
		{
			return WorldPosition + ReachDistance * Facing();
		}

		public SceneObject GetCarriedItem()
		{
			return FindChild<SceneObject>();
		}

		private Vector3 Facing()
		{
			return new Vector3((float) Math.Cos(rotation.Z), (float) Math.Sin(rotation.Z), 0f);
		}

		/// <summary>
		/// Starts a dash in the facing direction when the last one has cooled down.
		/// </summary>
		public bool TryDash()
		{
			if (Removed || !dashCooldown.IsExpired)
			{
				return false;
			}
			dashTimer.Restart(DashTime);
			dashCooldown.Restart(DashCooldown);
			return true;
		}

		/// <summary>
		/// Steers toward the direction of the stick (or the given direction) at the worker's
		/// speed: dashing, boosts and speedMultiplier raise it.
		/// </summary>
		private void Walk(Vector2 stick)
		{
			if (IsConfused())
			{
				stick = -stick;
			}
			float speed = WalkSpeed * speedMultiplier;
			if (HasSpeedBoost())
			{
				speed *= 1.5f;
			}
			if (!dashTimer.IsExpired)
			{
				base.Thrust(Facing() * DashSpeed);
				return;
			}
			if (stick.LengthSquared() < ControllerState.DeadZone * ControllerState.DeadZone)
			{
				base.Thrust(Vector3.Zero);
				return;
			}
			rotation.Z = (float) Math.Atan2(stick.Y, stick.X);
			InvalidateMatrix();
			base.Thrust(new Vector3(stick, 0f) * speed);
		}

		/// <summary>
		/// A bot's path step (AimingBehaviour.MoveTo): walks toward the direction at the worker's
		/// speed as the stick does, however far the next point lies; a zero direction stands still.
		/// </summary>
		public new void Thrust(Vector3 direction)
		{
			if (direction.X == 0f && direction.Y == 0f)
			{
				base.Thrust(Vector3.Zero);
				return;
			}
			Walk(Vector2.Normalize(new Vector2(direction.X, direction.Y)));
		}

		/// <summary>
		/// Turns the worker to where it moves.
		/// </summary>
		public void UpdateRotationFromAim()
		{
			Vector3 velocity = Velocity2();
			if (velocity.X * velocity.X + velocity.Y * velocity.Y > 0.01f)
			{
				rotation.Z = (float) Math.Atan2(velocity.Y, velocity.X);
				InvalidateMatrix();
			}
		}

		/// <summary>
		/// Shakes the worker's controller with the given strength for the given seconds, as a
		/// nudge when something happens to it.
		/// </summary>
		public void MoveTowardTarget(float strength, float seconds)
		{
			if (controller != null)
			{
				controller.Rumble(strength, seconds);
			}
		}

		/// <summary>
		/// Kills the worker (a meteor, the debug menu's "Kill players"): it puts down what it
		/// carries and lies dead for RespawnTime, then stands again where it fell; with
		/// respawnAtOnce (a worker placed into a running round) it stands at once. False when it
		/// is dead already.
		/// </summary>
		public bool TryTakeItem(TrackMap map, bool respawnAtOnce)
		{
			if (IsDead())
			{
				return false;
			}
			DropCarried(map);
			Thrust(Vector3.Zero);
			if (!respawnAtOnce)
			{
				deadTimer.Restart(RespawnTime);
			}
			return true;
		}

		/// <summary>
		/// A blast, a tentacle or a thrown item hits the worker: it dies (TryTakeItem). False when
		/// it is dead already.
		/// </summary>
		public override bool CanAcceptItem(TrackMap map)
		{
			return TryTakeItem(map, false);
		}

		/// <summary>
		/// The worker's model is not drawn while it lies dead.
		/// </summary>
		public override void Remove(FrameContext frame)
		{
			if (!IsDead())
			{
				base.Remove(frame);
			}
		}

		private void Hold(SceneObject item)
		{
			item.Parent = this;
			item.Position2 = new Vector3(ReachDistance, 0f, 0.5f);
		}

		private void DropCarried(TrackMap map)
		{
			SceneObject item = GetCarriedItem();
			if (item != null)
			{
				item.ClearParentKeepingTransform();
				map.CanPlaceOnPart(item, GetCarryPoint(), true, false, this);
			}
		}

		/// <summary>
		/// Puts what the worker carries down at the given point; a track piece joins the track end
		/// through the map.
		/// </summary>
		public bool PlaceItem(TrackMap map, Vector3 position, TrackPiece previous = null)
		{
			SceneObject item = GetCarriedItem();
			if (item == null)
			{
				return false;
			}
			TrackPiece track = item as TrackPiece;
			if (track != null && map.TryConnectTrack(track, position, this, previous, true))
			{
				item.ClearParentKeepingTransform();
				return map.TryConnectTrack(track, position, this, previous, false);
			}
			if (!map.CanPlaceOnPart(item, position, true, true, this))
			{
				return false;
			}
			item.ClearParentKeepingTransform();
			return map.CanPlaceOnPart(item, position, true, false, this);
		}

		/// <summary>
		/// The main action at a point: give what is carried to the wagon there when it takes it
		/// (a wagon from the station couples behind it, an engine from the station or shelf becomes
		/// the train's engine), else put it down; with empty hands use
		/// the wagon there (or take from it), or else pick up what lies there.
		/// </summary>
		public void InteractAt(TrackMap map, Vector3 position)
		{
			SceneObject item = map.GetNodeForPlacement(position, true, true, this);
			WagonBase wagon = map.GetPartNear(position, 1f, this);
			if (GetCarriedItem() != null)
			{
				if (wagon != null && wagon.CanTake(GetCarriedItem()))
				{
					DeliverTo(wagon, GetCarryCapacity());
					return;
				}
				Wagons.Wagon offer = GetCarriedItem() as Wagons.Wagon;
				if (wagon != null && offer != null && offer.CanAttach(wagon))
				{
					offer.SetTrain(wagon);
					offer.RequestReplace();
					return;
				}
				Wagons.Locomotive engine = GetCarriedItem() as Wagons.Locomotive;
				if (wagon is Wagons2.Train && engine != null && wagon.GetTrain() != null)
				{
					wagon.AddChild(new ShopPlacement(engine, wagon.GetTrain()));
					return;
				}
				PlaceItem(map, position);
				return;
			}
			if (wagon != null)
			{
				if (!wagon.TryRelease(false, true, this))
				{
					TakeFromWagon(wagon);
				}
				return;
			}
			if (item != null && !(item is Worker) && item.Selectable)
			{
				Hold(item);
			}
		}

		/// <summary>
		/// Works on what stands in front with the carried tool (chopping, mining, filling), or on
		/// the wagon in front when the tool is for it (a filled bucket cools the tank).
		/// </summary>
		public void UpdateSurfaceAction(UpdateContext context)
		{
			SceneObject node = context.Input.GetPartNear(GetCarryPoint(), 1f, this);
			if (node == null || !node.CanInteractWith(this, GetCarriedItem()))
			{
				node = context.Input.GetNodeOnTile(TrackMap.ToTile(GetCarryPoint()));
			}
			// At water (a flat crater or a geyser in front) the carried bucket fills itself, as
			// WaterFillBehavior has a bot's bucket do.
			WorldObject ground = context.Input.GetTileAt(TrackMap.ToTile(GetCarryPoint()));
			if (GetCarriedItem() is Breakable && (node is OptionSetting || (ground is CraterTile && BiomeExtensions.IsFlat(ground.GetKind()) && (node == null || !node.CanInteractWith(this, GetCarriedItem())))))
			{
				node = GetCarriedItem();
			}
			if (node != null && node != this)
			{
				node.ProcessAction(context, this, GetCarriedItem());
			}
		}

		/// <summary>
		/// Takes one piece out of a wagon into the hands.
		/// </summary>
		public void TakeFromWagon(WagonBase wagon)
		{
			SceneObject piece = wagon.PickAt(GetCarryPoint());
			if (piece != null && GetCarriedItem() == null)
			{
				Hold(piece);
			}
		}

		/// <summary>
		/// Takes one piece of the given material out of a transformer wagon into the hands.
		/// </summary>
		public void TakeFromWagon(Wagons2.TransformerWagon wagon, MaterialBlock.MaterialKind kind)
		{
			SceneObject piece = wagon.FindCargoOfKind(kind);
			if (piece != null && GetCarriedItem() == null)
			{
				Hold(piece);
			}
		}

		/// <summary>
		/// Gives carried pieces to the wagon, at most limit of them.
		/// </summary>
		public void DeliverTo(WagonBase wagon, int limit)
		{
			int given = 0;
			foreach (SceneObject item in GetChildren<SceneObject>().ToList())
			{
				if (given >= limit)
				{
					break;
				}
				if (wagon.TryLink(item, false))
				{
					given++;
				}
			}
		}

		public void RideOn(Creature creature)
		{
			((SceneNode) this).Parent = creature;
			Position2 = new Vector3(0f, 0f, 0.6f);
		}

		/// <summary>
		/// Steps to the middle of its stand area (the tile it stands on).
		/// </summary>
		public void SnapToWorkSite()
		{
			Position2 = TrackMap.TileToWorld(TrackMap.ToTile(Position2));
			Velocity(Vector3.Zero);
		}

		public void RemoveFromMap(TrackMap map)
		{
			DropCarried(map);
			// Through the entity manager, so the map's unit list lets it go too.
			Destroy(true);
		}

		/// <summary>
		/// Respawns the worker: it is put back where it first stood, stopped.
		/// </summary>
		public void RequestRefresh()
		{
			Position2 = spawnPosition;
			Velocity(Vector3.Zero);
			Thrust(Vector3.Zero);
		}

		/// <summary>
		/// The stencil pass of a ping line: the worker's model is drawn into the mask, as items
		/// are, so the line does not cover the worker.
		/// </summary>
		public void PlayCloseAnimation(FrameContext frame)
		{
			renderState.Draw(TransformMatrix, frame.Input2, Permissions.Combo76);
		}

		/// <summary>
		/// A worker is simulated by the machine of the player it belongs to.
		/// </summary>
		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Middle;
		}

		/// <summary>
		/// One update (the entity updater runs it): timers, then the controller's stick, dash and
		/// actions, unless the worker is disabled or dead, or a bot steers it.
		/// </summary>
		public void Apply(UpdateContext context)
		{
			if (!firstUpdate)
			{
				spawnPosition = Position2;
			}
			firstUpdate = true;
			emoteTimer.ApplyState(context);
			dashTimer.ApplyState(context);
			dashCooldown.ApplyState(context);
			boostTimer.ApplyState(context);
			confusionTimer.ApplyState(context);
			stunTimer.ApplyState(context);
			deadTimer.ApplyState(context);
			if (GameplayScreen.CurrentSetting() == Kind.Option6)
			{
				breathFuel -= (float) context.Time.ElapsedGameTime.TotalSeconds / BreathTime;
				if (breathFuel <= 0f)
				{
					// Out of breath: the worker is stunned and surfaces with full breath.
					stunTimer.Restart(StunTime);
					breathFuel = 1f;
				}
			}
			if (emoteEffect != null && emoteTimer.IsExpired)
			{
				emoteEffect.BeginFadeOut();
				emoteEffect = null;
			}
			if (boostTimer.IsExpired)
			{
				statusFlags = CommodityFlags.None;
			}
			if (IsDead() || isDisabled || IsStunned())
			{
				return;
			}
			// A bot's planner steers it; it does nothing while the planner is inactive.
			stateMachine.Update(context, this);
			if (!controllerActive || controller == null)
			{
				return;
			}
			ControllerState state = controller.GetState();
			pingController.Tick(this, controller, context, new Vector3(state.GetStick(), 0f));
			if (pingController.HasDraft())
			{
				// While its ping line is drawn the worker stands and the stick moves the line's
				// cursor: accept adds a point, or ends the line where it can end; cancel takes the
				// last point back.
				Walk(Vector2.Zero);
				if (controller.ConsumePress(ControllerState.Button.PingAccept, false))
				{
					if (pingController.CanFinish() || pingController.IsFull())
					{
						pingController.Finish();
					}
					else
					{
						pingController.AddPoint(controller);
					}
				}
				else if (controller.ConsumePress(ControllerState.Button.PingCancel, false))
				{
					pingController.Undo(true);
				}
				return;
			}
			if (controller.ConsumeHeld(ControllerState.Button.PingStart))
			{
				pingController.BeginDraft(controller, context, this, true, false);
			}
			Walk(state.GetStick());
			if (controller.ConsumePress(ControllerState.Button.Dash, false))
			{
				TryDash();
			}
			if (controller.ConsumeHeld(ControllerState.Button.EmojiTrigger))
			{
				AddChild(MenuFactory2.CreateEmojiPicker(this, false));
			}
			if (controller.ConsumePress(ControllerState.Button.MainAction, false))
			{
				InteractAt(context.Input, GetCarryPoint());
			}
			if (controller.IsHeld(ControllerState.Button.SecondaryAction))
			{
				UpdateSurfaceAction(context);
			}
		}

		public WagonWorkPlanner stateMachine;

		public TrackedValue<string> displayNameProperty;

		public TrackedValue<string> leaderboardNameProperty;

		/// <summary>
		/// Group (team) the worker was spawned into; unset when it joined without one.
		/// </summary>
		public TrackedValue<int> GroupId;

		public bool isDisabled;

		public float speedMultiplier = 1f;

		public bool IsConfirmPressed
		{
			get
			{
				return controller != null && controller.IsHeld(ControllerState.Button.MenuAccept);
			}
		}

		/// <summary>
		/// Set while only one player plays; the nameplate then leaves out the ping readout.
		/// </summary>
		public bool ForceSinglePlayer;

		public bool IsZoomedIn;

		public FadeTransition emoteEffect;

		private FadeTransition joinPrompt;

		private PingController pingController;

		private int workerId;

		private int toolIndex;

		private Controller controller;

		private bool controllerActive = true;

		private bool tutorialActive;

		private bool firstUpdate;

		private float breathFuel = 1f;

		private Vector3 spawnPosition;

		private CommodityFlags statusFlags;

		// Timers start expired (zero duration); Restart(duration) arms them when used.
		private Countdown emoteTimer = new Countdown(0f, Priority.Low, null, false);

		private Countdown dashTimer = new Countdown(0f, Priority.Low, null, false);

		private Countdown dashCooldown = new Countdown(0f, Priority.Low, null, false);

		private Countdown boostTimer = new Countdown(0f, Priority.Low, null, false);

		private Countdown stunTimer = new Countdown(0f, Priority.Low, null, false);

		private Countdown confusionTimer = new Countdown(0f, Priority.Low, null, false);

		private Countdown deadTimer = new Countdown(0f, Priority.Low, null, false);

		/// <summary>
		/// An action a worker runs after a delay. An entity kind the registry builds (id 219) for
		/// the network and replay protocol; nothing in this commit spawns one.
		/// </summary>
		public class DelayedAction : Context
		{
			private readonly System.Action action;

			private readonly float delay;

			private readonly float elapsed;

			public DelayedAction(System.Action action, float delay, float elapsed) : base(Switch.On)
			{
				this.action = action;
				this.delay = delay;
				this.elapsed = elapsed;
			}
		}

		/// <summary>
		/// An alert shown over a worker for a while. An entity kind the registry builds (id 235)
		/// for the network and replay protocol; nothing in this commit spawns one.
		/// </summary>
		public class WorkerAlert : Context
		{
			private readonly Worker worker;

			private readonly string message;

			private readonly float duration;

			public WorkerAlert(Worker worker, string message, float duration) : base(Switch.On)
			{
				this.worker = worker;
				this.message = message;
				this.duration = duration;
			}
		}
	}
}
