using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Contracts;
using Gameplay;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Rendering;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Entities
{
	/// <summary>
	/// Base of the in-world menu screens: each builds its buttons (text entities the workers
	/// stand on) in BuildItems, runs a back or start handler on the menu buttons, and hands over
	/// to the next screen with NavigateTo.
	/// </summary>
	public abstract class GameModeBase : SceneNode, IMovement, IRenderContext
	{
		/// <summary>
		/// With the animation clock the node's position and parent senders exist, which a
		/// networked screen (the online lobby) sends to the other players.
		/// </summary>
		protected GameModeBase(Switch state) : base(false, Priority.Medium, state)
		{
		}

		/// <summary>
		/// Builds the screen's buttons and texts; runs when the screen is added to its session.
		/// </summary>
		public abstract void BuildItems();

		/// <summary>
		/// The name of the screen ("Settings", "Audio", ...), set while it builds its items.
		/// </summary>
		public void SetModName(string name)
		{
			modName = name;
		}

		/// <summary>
		/// The handler the menu buttons run with the worker whose controller pressed them: the
		/// start (menu) button when onStart, else the back button.
		/// </summary>
		public void SetStartHandler(Action<UpdateContext, Worker> handler, bool onStart)
		{
			startHandler = handler;
			startOnMenuButton = onStart;
		}

		/// <summary>
		/// Whether the screen's state is sent to the other players of an online game.
		/// </summary>
		public void SetNetworked(bool value)
		{
			networked = value;
		}

		/// <summary>
		/// Whether players may join (with the join button) while this screen is shown.
		/// </summary>
		public virtual bool CanAcceptPlayers()
		{
			return true;
		}

		/// <summary>
		/// Whether the workers on this screen may switch characters and leave by stepping into
		/// the water tunnel.
		/// </summary>
		public virtual bool AllowsCharacterChange()
		{
			return true;
		}

		/// <summary>
		/// A start point for a player near the middle of the view: the spawn row at the camera, a
		/// few columns either way.
		/// </summary>
		public static Vector3 GetSpawnPosition(Loader random)
		{
			random = random ?? new Loader();
			float x = GameContext.GetCurrent().GetViewManager().Camera.GetOffsetX();
			return GameplayScreen.MakeOffset(x + random.NextIntInRange(-3, 4));
		}

		/// <summary>
		/// A player joins with this controller: a worker for its local session appears on the
		/// screen where the session last stood.
		/// </summary>
		public virtual void AddPlayer(Controller controller, TrackMap map)
		{
			Protocols.GameSession player = ControllerManager.FindTouch(controller);
			if (player == null)
			{
				// A controller with no local player yet joins as a new one: the next character, at
				// the spawn point, and its local session is made from the worker.
				Worker joined = new Worker(map.GetUnits().Count, map.GetUnits().Count, controller, -1);
				joined.Position2 = GetSpawnPosition(null);
				AddChild(joined);
				Protocols.GameSession.AssignWorker(joined);
				return;
			}
			Worker worker = new Worker(map.GetUnits().Count, player.GetPlayerIndex(), controller, -1);
			worker.SetToolIndex(player.GetLocalId());
			worker.Position2 = player.GetPosition();
			AddChild(worker);
		}

		/// <summary>
		/// The map whose workers use this screen; null while it is not linked.
		/// </summary>
		public void SetTrackMap(TrackMap map)
		{
			trackMap = map;
		}

		/// <summary>
		/// One update (the entity updater runs it for every IMovement): a worker whose
		/// controller presses the handler's button runs it.
		/// </summary>
		public virtual void Apply(UpdateContext context)
		{
			if (startHandler == null || context.Input == null)
			{
				return;
			}
			ControllerState.Button button = startOnMenuButton ? ControllerState.Button.Menu : ControllerState.Button.MenuBack;
			foreach (Worker worker in context.Input.GetUnits().ToList())
			{
				Controller controller = worker.GetAssignedController();
				if (controller != null && controller.ConsumeHeld(button, true))
				{
					startHandler(context, worker);
					return;
				}
			}
		}

		/// <summary>
		/// The hint under the menu: a note on the button a worker stands on, or the screen's own
		/// hint (ResetHint).
		/// </summary>
		protected Hint hintLabel = new Hint(new Vector2(12f, 1.5f), false);

		/// <summary>
		/// Back to the screen's own hint: the join prompt while another player may still join
		/// (fewer than four workers on the map), else none.
		/// </summary>
		public void ResetHint(TrackMap input)
		{
			bool canJoin = CanAcceptPlayers() && input != null && input.GetUnits().Count < 4;
			hintLabel.SetText(canJoin ? Strings.GetText(Strings.Instance.PressBtnToJoin) : "");
			hintLabel.SetVisible(canJoin);
		}

		/// <summary>
		/// Draws the hint below the screen's buttons. The scene renderer prepares its render
		/// contexts with its frame context (a FrameContext is an UpdateContext).
		/// </summary>
		public void Prepare(UpdateContext context)
		{
			Interop2.FrameContext frame = context as Interop2.FrameContext;
			if (frame == null)
			{
				return;
			}
			hintLabel.SetPosition(Position2 + new Vector3(-6f, -6f, 0f));
			hintLabel.Draw(frame);
		}

		/// <summary>
		/// Menu screens update on the back layer.
		/// </summary>
		public virtual Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		/// <summary>
		/// Replaces this screen with next: next takes this screen's place and map, builds its
		/// items and joins the session, and this screen is removed.
		/// </summary>
		public virtual void NavigateTo(UpdateContext context, GameModeBase next)
		{
			Scripting.GameSession session = GameContext.GetCurrent().GetEntities().Last<Scripting.GameSession>();
			next.Position2 = Position2;
			next.SetTrackMap(context.Input ?? trackMap);
			next.BuildItems();
			session.Add(next);
			Destroy(false);
		}

		private string modName = "";

		private Action<UpdateContext, Worker> startHandler;

		private bool startOnMenuButton;

		private bool networked;

		private TrackMap trackMap;
	}
}
