/*
 * An end-of-game scene. It shows a "team wins" or "game over" text taken from a HighScoreTable and
 * draws two flag boxes. While a 5.5 Countdown runs, it lines workers up beside the flags, with the
 * winning team by the right flag and everyone else by the left one. Two Sender bindings
 * synchronize the table: teamNames carries the game mode's SaveCode and creates a table if none
 * exists, while winningTeamId sets HighlightIndex and recomposes the text. Setting Position2 calls
 * SetEnabled(false), which moves the results text to the new world position. PreUpdate lifts any
 * worker standing inside a flag square to that flag's depth.
 */
using Microsoft.Xna.Framework;
using Protocols;
using Statistics;
using Rendering;
using Discord;
using Callbacks;
using Interop2;
using Layout;
using Profiles;
using Presentation;
using Entities;
using Game.Terrain;
using Gameplay;
using Contracts;
using System.Collections.Generic;
using System.Linq;
using Scripting;

namespace Screens
{
	public class EndScene : SceneNode, IEntityBehavior, IAnimatable, IUpdatable, IRenderVisitor, IPositioned, IEntityResizer, IMovement
	{
		Sender teamNames;
		Sender winningTeamId;
		Hint resultsText;

		/// <summary>
		/// The side length of each square flag box. It is also used for the hit test in
		/// isInsideFlag.
		/// </summary>
		private const float FLAG_SIZE = 2.5f;
		private const float VERTICAL_DISTANCE_BETWEEN_FLAGS = 2.5f;
		private const float LINE_LENGTH = 11.0f;
		private const float LINE_HEIGHT = 6.0f;
		private const float TEXT_OFFSET = 2.0f;

		private const float LINE_SOURCE_SIZE = 3.0f;
		readonly public int[] teamSlotIds = new int[] { 22, 21, 23, 24 };
		/// <summary>
		/// Indexed by HighlightIndex to name the winning team in the results text.
		/// </summary>
		readonly public Strings.Instance[] teamIds = { Strings.Instance.TeamRed, Strings.Instance.TeamYellow, Strings.Instance.TeamPurple, Strings.Instance.TeamBlue };

		private int lastFlagPosition = -1;
		private int lastRankedTeamFlagPosition = -1;
		private int lastNormalTeamFlagPosition = -1;
		private int normalTeamLength = -1;
		private int rankedTeamLength = -1;
		/// <summary>
		/// Started in the constructor. Apply arranges workers only until it expires.
		/// </summary>
		private Countdown lastFrameEvent = new Countdown(5.5f, Priority.Low, null, false);

		readonly MeshBuilder style;
		private HighScoreTable lastFrame;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(teamNames, winningTeamId, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public override Vector3 Position2
		{
			get
			{
				return base.Position2;
			}
			set
			{
				base.Position2 = value;
				// SetEnabled(false) is used here to re-place the results text at the new world
				// position.
				this.SetEnabled(false);
			}
		}

		public BoundingBox GetBounds()
		{
			// The bounds span the extent set in the constructor, 11 × 5.5 × 1, from the world
			// position.
			return new BoundingBox(WorldPosition, WorldPosition + this.Position());
		}

		public MeshBuilder GetStaticMesh()
		{
			return style;
		}

		public override void Initialize()
		{
			base.Initialize();
			// The setter only creates a table from the received code when none exists, so an
			// existing table is kept.
			teamNames = LqFactory.Create<SaveCode>(Priority.High, (Context x) => (x as EndScene).lastFrame.GameMode, delegate(Context x, SaveCode code)
			{
				if ((x as EndScene).lastFrame == null)
					(x as EndScene).lastFrame = new HighScoreTable(code);
			});
			// Receiving a winner goes through assignWinner, which also recomposes the text.
			winningTeamId = LqFactory.Create<int>(Priority.High, (Context x) => (x as EndScene).lastFrame.HighlightIndex, assignWinner);
		}

		public EndScene() : base(false, Priority.High, Scripting.Switch.On)
		{
			// We need the score from the previous run.
			this.lastFrame = HighScoreTable.Instance;
			// The lineup window starts when the scene is constructed, not when it is attached.
			lastFrameEvent.Start();
			this.SetPosition(new Vector3(LINE_LENGTH, 5.5f, 1));
			this.resultsText = new Hint();
			resultsText.SetShowBackground(false);
			resultsText.SetOutcome(Outcome.Option0);
			resultsText.SetAxis(Axis.Option0);
			resultsText.SetSize(new Vector2(LINE_LENGTH, LINE_HEIGHT));
			composeText();
		}

		private void composeText()
		{
			// With no table, or a HighlightIndex of −1, the scene shows the generic game-over
			// text.
			if (lastFrame == null || lastFrame.HighlightIndex == -1)
			{
				this.resultsText.SetText(Strings.GetText(Strings.Instance.GameOver), null);
				return;
			}
			// An index of 0–3 picks a team name, so 2 gives TeamPurple. Larger indices leave the
			// text unchanged.
			if (lastFrame.HighlightIndex < teamIds.Length)
			{
				this.resultsText.SetText(string.Format(Strings.GetText(Strings.Instance.TeamWins), Strings.GetText(teamIds[lastFrame.HighlightIndex])), null);
			}
		}

		public override void SetEnabled(bool enabled)
		{
			base.SetEnabled(enabled);
			// Keeps the results text anchored to the scene's world position.
			this.resultsText.SetPosition(this.WorldPosition);
		}
		public void Draw(FrameContext frame)
		{
			this.resultsText.Draw(frame);
		}
		public void Process(FrameContext frame)
		{
			// The flags are drawn only when a winner is set.
			if (lastFrame != null && lastFrame.HighlightIndex != -1)
			{
				renderBox(frame, origRankIconPos());
				renderBox(frame, rankedRankIconPos());
			}
		}

		/// <summary>
		/// Calculates the position in world-space of the other teams' flag.
		/// </summary>
		private Vector3 origRankIconPos()
		{
			// The left flag sits 3 right and 2 down of the scene origin at depth offset 0.2.
			return WorldPosition + new Vector3(LINE_SOURCE_SIZE, -2.0f, 0.2f);
		}

		/// <summary>
		/// The winners' flag sits 5.5 right and 2 down at depth offset 0.4.
		/// </summary>
		private Vector3 rankedRankIconPos()
		{
			return WorldPosition + new Vector3(5.5f, -2.0f, 0.4f);
		}

		/// <summary>
		/// Arranges the workers in two lines beside the flags.
		///
		/// Left line represents the other teams and right line is for the
		/// team which won the game.
		/// </summary>
		public void Apply(UpdateContext context)
		{
			lastFrameEvent.ApplyState(context);
			// The spacing between lined-up workers is (2.5 + 2.5) / 6 ≈ 0.83.
			float FLAG_DISTANCE = (FLAG_SIZE + VERTICAL_DISTANCE_BETWEEN_FLAGS) / 6;
			// Each line starts one spacing right of and 1.25 below its flag's corner, and every
			// placed worker shifts the next slot one spacing to the right.
			Vector3 victoriousTeam = rankedRankIconPos() + new Vector3(FLAG_DISTANCE, -1.25f, 0.0f);
			Vector3 otherTeams = origRankIconPos() + new Vector3(FLAG_DISTANCE, -1.25f, 0.0f);

			IController controller = GameApp.GetActiveScreen();
			if (!lastFrameEvent.IsExpired && lastFrame != null)
			{
				int inLine = 0;
				// With no active controller, or one whose priority is −1, the scene uses owned
				// workers that have a work site and reads each worker's team from that work site.
				if (controller == null || controller.GetPriority() == -1)
				{
					foreach (Worker worker in context.Input.GetUnits())
					{
						if (worker.FindCurrentWorkSite() != null && worker.IsOwner)
						{
							worker.Thrust(Vector3.Zero);
							worker.Velocity(Vector3.Zero);
							// The drift x is inLine / 4 − 0.5, so the first worker gets −0.5 and
							// the fifth gets 0.5.
							worker.Drift(new Vector3(inLine / 4.0f - 0.5f, -1.0f, 0));
							worker.UpdateRotationFromAim();
							if (worker.FindCurrentWorkSite().GetTeam() == lastFrame.HighlightIndex)
							{
								worker.Position2 = victoriousTeam;
								victoriousTeam += new Vector3(FLAG_DISTANCE, 0.0f, 0.0f);
							}
							else if (worker.FindCurrentWorkSite().GetTeam() != lastFrame.HighlightIndex)
							{
								worker.Position2 = otherTeams;
								otherTeams += new Vector3(FLAG_DISTANCE, 0.0f, 0.0f);
							}
							inLine++;
						}
					}
				}
				else
				{
					// Otherwise the scene walks the controller's players in order. For each player
					// it finds the worker whose GetWorkerIds(players) is that same player object.
					IReadOnlyCollection<PlayerInfo> players = controller.GetPlayers();
					foreach (PlayerInfo player in players)
					{
						Worker foundWorker = null;
						foreach (Worker candidate in context.Input.GetUnits())
						{
							if (object.ReferenceEquals(candidate.GetWorkerIds(players), player))
							{
								foundWorker = candidate;
								break;
							}
						}
						if (foundWorker != null)
						{
							// Only the owner or the master moves a worker. A worker that is not
							// moved still advances its line's slot, so each player's slot depends
							// only on the player's order in the list.
							if (foundWorker.IsOwner == true || IsMaster == true)
							{
								foundWorker.Thrust(Vector3.Zero);
								foundWorker.Velocity(Vector3.Zero);
								foundWorker.Drift(new Vector3(inLine / 4.0f - 0.5f, -1.0f, 0));
								foundWorker.UpdateRotationFromAim();
								if (player.Team == lastFrame.HighlightIndex)
								{
									foundWorker.Position2 = victoriousTeam;
									victoriousTeam += new Vector3(FLAG_DISTANCE, 0.0f, 0.0f);
								}
								else if (player.Team != lastFrame.HighlightIndex)
								{
									foundWorker.Position2 = otherTeams;
									otherTeams += new Vector3(FLAG_DISTANCE, 0.0f, 0.0f);
								}
							}
							else
							{
								if (player.Team != lastFrame.HighlightIndex)
									otherTeams += new Vector3(FLAG_DISTANCE, 0.0f, 0.0f);
								else if (player.Team == lastFrame.HighlightIndex)
									victoriousTeam += new Vector3(FLAG_DISTANCE, 0.0f, 0.0f);
							}
							// inLine counts only players whose worker was found.
							inLine++;
						}
					}
				}
			}
		}

		public void PreUpdate(FrameContext frame)
		{
			// A worker standing inside either flag square takes that flag's Z while its X and Y
			// are kept.
			foreach (Worker worker in frame.Input.GetUnits())
			{
				if (isInsideFlag(origRankIconPos(), worker.WorldPosition))
				{
					var position = worker.Position2;
					position.Z = origRankIconPos().Z;
					worker.Position2 = position;
				}
				else if (isInsideFlag(rankedRankIconPos(), worker.WorldPosition))
				{
					var position = worker.Position2;
					position.Z = rankedRankIconPos().Z;
					worker.Position2 = position;
				}
			}
		}

		private bool isInsideFlag(Vector3 flagScreenPos, Vector3 point)
		{
			// The square extends FLAG_SIZE to the right of and below the flag's top-left corner.
			return point.X >= flagScreenPos.X && point.X <= flagScreenPos.X + FLAG_SIZE &&
				point.Y <= flagScreenPos.Y && point.Y >= flagScreenPos.Y - FLAG_SIZE;
		}

		private void renderBox(FrameContext frame, Vector3 screenPos)
		{
			// The depth scale equals the flag's Z. The translation centres the box on the square
			// and cancels the Z, so the box starts at depth 0.
			frame.Input2.QueueDefaultInstance(new InstancedVertex(Matrix.CreateScale(FLAG_SIZE, FLAG_SIZE, screenPos.Z) * Matrix.CreateTranslation((screenPos + new Vector3(FLAG_SIZE / 2, -FLAG_SIZE / 2, -screenPos.Z))), new Vector4(0.9999f, 1, 1, 1), 0.00001f));
		}

		public void Attach(GameModeBase mode)
		{
			(mode as Context).AddChild(this);
			base.Parent = (IMovable)mode;
			return;
		}
		public void PreDraw(FrameContext frame) { }

		private void assignWinner(Context context, int winner)
		{
			var scene = context as EndScene;
			if (scene.lastFrame != null)
			{
				// A received winner updates the table only if one exists, and the text is then
				// rebuilt.
				scene.lastFrame.HighlightIndex = winner;
				composeText();
			}
		}

	}
}
