/*
 * Drives interactive drawing of a ping line. BeginDraft creates a PingDraft child. Each Tick moves
 * a world-space cursor, taken from direction input or, in free-form mode, from SetCursor. It snaps
 * the cursor onto nearby scene objects or grid cells and writes the result into the draft's last
 * node as a live preview. AddPoint freezes that preview by appending a new node, Undo and Cancel
 * remove nodes or the whole draft, and Finish copies the draft into a PingPath held as
 * finishedLine. One prompt label is destroyed and rebuilt whenever its text switches between
 * add-point and accept, and PreUpdate keeps it beside the cursor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Callbacks;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Layout;
using Protocols;
using Scripting;
using Screens;
using Statistics;
using Support;

namespace Components
{
	public class PingController : Context, IEntityResizer, IAnimatable, Scripting.IUpdatable
	{
		/// <summary>
		/// The line being edited: its last node is always the live cursor preview and the earlier
		/// nodes are fixed points.
		/// </summary>
		private PingDraft draft;

		/// <summary>
		/// Object the cursor currently snaps to; null means the cursor rests on a free position.
		/// </summary>
		private SceneObject hoverTarget;

		/// <summary>
		/// Last object the cursor snapped to. While the cursor moves it is excluded from the
		/// search, and CanSnapTo makes other candidates near it lie ahead of the move.
		/// </summary>
		private SceneObject lockedTarget;

		private ModelAsset pointerModel;

		/// <summary>
		/// Button-hint label, added as a child; every replacement destroys the old label first.
		/// </summary>
		private FadeTransition prompt;

		/// <summary>
		/// Records which hint text the prompt shows, so Tick rebuilds the label only when the
		/// result of CanFinish or IsFull changes.
		/// </summary>
		private bool acceptPromptShown;

		/// <summary>
		/// World units per second at full input; at 1/60 s per frame a unit direction moves the
		/// cursor about 0.18 units.
		/// </summary>
		private const float CursorSpeed = 11f;

		private const float EdgeLimit = 0.9f;

		private const float SmoothingStep = 0.05f;

		/// <summary>
		/// When set, direction input is ignored and the cursor comes from SetCursor; snapping still
		/// updates smoothedCursor but no longer moves the cursor itself.
		/// </summary>
		public bool FreeFormMode;

		/// <summary>
		/// The committed path. Finish, BeginDraft with replaceFinished, CancelFinished and Reset
		/// destroy the previous one, so at most one is held.
		/// </summary>
		private PingLine finishedLine;

		/// <summary>
		/// Recomputed on every Tick; it refuses AddPoint and fades the prompt out.
		/// </summary>
		private bool isBlocked;

		private Vector3 cursor = Vector3.Zero;

		private Vector3 targetPosition = Vector3.Zero;

		/// <summary>
		/// Eased copy of the cursor that is written into the draft; each Tick moves it 30% of the
		/// way to targetPosition.
		/// </summary>
		private Vector3 smoothedCursor = Vector3.Zero;

		/// <summary>
		/// Hold after acquiring a target: while a target is held, the cursor moves again only once
		/// this has expired, so it sticks briefly on each object.
		/// </summary>
		private Protocols.Countdown hoverTimer = new Protocols.Countdown(0.1f, Priority.Low, (Action)null, false);

		/// <summary>
		/// Places the prompt one unit above the cursor on the z axis.
		/// </summary>
		private Vector3 promptOffset = new Vector3(0f, 0f, 1f);

		/// <summary>
		/// Cleared in Tick whenever the input reports player parts, which turns off all snapping.
		/// </summary>
		private bool canSnap = true;

		public bool HasDraft()
		{
			// A draft the scene has flagged Removed counts as absent; Tick then drops the
			// reference.
			return this.draft != null && !this.draft.Removed;
		}

		public PingLine FinishedLine()
		{
			return this.finishedLine;
		}

		public void CancelFinished()
		{
			if (this.finishedLine != null)
			{
				this.finishedLine.Destroy(false);
			}
			this.finishedLine = null;
		}

		/// <summary>
		/// Starts switched off, and no prompt exists until BeginDraft.
		/// </summary>
		public PingController() : base(Switch.Off)
		{
			this.pointerModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingPointer");
			this.prompt = null;
		}

		public void PreUpdate(FrameContext frame)
		{
			if (this.prompt != null)
			{
				this.prompt.BaseOffset = this.cursor + this.promptOffset;
			}
		}

		public void Process(FrameContext frame)
		{
			this.HasDraft();
		}

		private bool CanSnapTo(SceneObject candidate, Vector3 direction)
		{
			if (!this.canSnap)
			{
				return false;
			}
			// A candidate qualifies only if it is an enabled IResettable or an IDrawable. It must
			// also be solid when the view is not zoomed, or movable when it is. A null candidate
			// fails because neither type test matches.
			bool isTarget = (candidate is IResettable && ((IResettable)candidate).IsEnabled()) || candidate is Statistics.IDrawable;
			bool isZoomed = GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f;
			if (isTarget && ((candidate.IsSolid && !isZoomed) || (candidate.IsMovable && isZoomed)))
			{
				if (this.lockedTarget != null && this.lockedTarget != candidate)
				{
					// Near the locked target, a different candidate is accepted only if it is at
					// least one unit away or its offset points along the move: offset (0.5,0) with
					// direction (1,0) gives a dot of 0.5 and passes.
					Vector3 offset = candidate.WorldPosition - this.lockedTarget.WorldPosition;
					return offset.LengthSquared() >= 1f || Vector3.Dot(offset, direction) > 0.2f;
				}
				return true;
			}
			return false;
		}

		public void SetCursor(Vector2 screenPosition)
		{
			if (!this.FreeFormMode)
			{
				return;
			}
			// Maps a 0-to-1 screen coordinate with y downward onto the -1..1 range with y upward
			// before unprojecting; for example, (0.75, 0.25) becomes (0.5, 0.5).
			this.cursor = GameContext.GetCurrent().GetViewManager().Camera.ScreenToWorld(new Vector2(screenPosition.X * 2f - 1f, 1f - screenPosition.Y * 2f));
		}

		public void SetCursorAndSmooth(Vector2 screenPosition)
		{
			if (!this.FreeFormMode)
			{
				return;
			}
			this.SetCursor(screenPosition);
			// Skips the easing, so the drawn point lands on the new position at once.
			this.smoothedCursor = this.cursor;
		}

		public void Tick(Worker worker, Controller controller, UpdateContext context, Vector3 moveDirection)
		{
			Vector3 direction = moveDirection;
			SceneObject excluded = null;
			if (this.finishedLine != null && this.finishedLine.Removed)
			{
				this.finishedLine = null;
			}
			this.canSnap = !context.Input.HasPlayerParts;
			// Blocked when the view is not zoomed and the cursor's tile is HardRock.
			this.isBlocked = (GameContext.GetCurrent().GetViewManager().ZoomLevel <= 0f && context.Input.GetTileAt(TrackMap.ToTile(this.cursor)) is Game.Terrain.HardRock);
			// With more than one track, the cursor may not leave the worker's side of the band
			// around y 10. A train head at y 12 with the cursor at 8.5 blocks, and so does a head
			// at 8 with the cursor at 11.5.
			if (context.Input.Tracks.Count > 1)
			{
				Vector3 trackPosition = context.Input.TrackLocator(worker.WorldPosition, worker).GetHeadPosition();
				if (trackPosition.Y >= 10f && this.cursor.Y < 9f)
				{
					this.isBlocked = true;
				}
				if (trackPosition.Y <= 10f && this.cursor.Y > 11f)
				{
					this.isBlocked = true;
				}
			}
			if (this.FreeFormMode)
			{
				direction = Vector3.Zero;
			}
			// The prompt of a draft removed elsewhere is only faded here, not destroyed.
			if (this.draft != null && this.draft.Removed)
			{
				this.draft = null;
				if (this.prompt != null)
				{
					this.prompt.BeginFadeOut();
				}
			}
			if (this.isBlocked)
			{
				if (this.prompt != null)
				{
					this.prompt.BeginFadeOut();
				}
			}
			else if (this.draft != null && this.HasDraft() && this.prompt != null)
			{
				this.prompt.BeginFadeIn();
			}
			if (this.HasDraft())
			{
				// Camera-space position, used to cancel any movement that would push the cursor
				// past 0.95 toward a screen edge on either axis.
				Vector3 screenPosition = GameContext.GetCurrent().GetViewManager().Camera.ToViewProjection(this.cursor);
				if (this.hoverTarget != null)
				{
					this.hoverTimer.ApplyState(context);
				}
				// Movement and the snap search run only when no target is held or the hold timer
				// has run out.
				if (this.hoverTarget == null || this.hoverTimer.IsExpired)
				{
					if ((screenPosition.X > 0.95f && direction.X > 0f) || (screenPosition.X < -0.95f && direction.X < 0f))
					{
						direction.X = 0f;
					}
					if ((screenPosition.Y > 0.95f && direction.Y > 0f) || (screenPosition.Y < -0.95f && direction.Y < 0f))
					{
						direction.Y = 0f;
					}
					this.cursor += CursorSpeed * (float)context.Time.ElapsedGameTime.TotalSeconds * direction;
					// Clamps the cursor vertically against terrain height, and only when the
					// height minus 0.5 is positive. With height 8 at the cursor's x and a map
					// OffsetY of 2, the cursor is kept between 2.5 and 9.5.
					float upperLimit = context.Input.GetHeightAtX(this.cursor.X) - 0.5f;
					if (upperLimit > 0f)
					{
						Screens.TileMap tileMap = context.Input.GetMapParts()[0];
						float offsetY = (tileMap != null) ? tileMap.OffsetY : 0f;
						upperLimit += offsetY;
						if (this.cursor.Y > upperLimit)
						{
							this.cursor.Y = upperLimit;
							direction.Y = 0f;
						}
						else if (this.cursor.Y < offsetY + 0.5f)
						{
							this.cursor.Y = offsetY + 0.5f;
							direction.Y = offsetY;
						}
					}
					// While moving, the locked target is excluded and the hold timer is restarted
					// if idle or expired, so the cursor can leave the object it is on.
					excluded = null;
					if (direction.LengthSquared() > 0f)
					{
						excluded = this.lockedTarget;
						if (!this.hoverTimer.IsRunning || this.hoverTimer.IsExpired)
						{
							this.hoverTimer.Start();
						}
					}
					// Search order: the nearest qualifying node within 0.1 units, then the node
					// GetNodeForPlacement reports, then the object on the cursor's tile. Each
					// fallback is rechecked against CanSnapTo and the exclusion.
					this.hoverTarget = context.Input.FindNearestNode(this.cursor, (SceneObject node) => this.CanSnapTo(node, direction) && node != excluded, 0.1f);
					if (this.hoverTarget == null)
					{
						this.hoverTarget = context.Input.GetNodeForPlacement(this.cursor, false, false, null);
						if (this.hoverTarget == excluded || !this.CanSnapTo(this.hoverTarget, direction))
						{
							this.hoverTarget = null;
						}
						if (this.hoverTarget == null)
						{
							this.hoverTarget = (context.Input.GetTileAt(TrackMap.ToTile(this.cursor)).Child as SceneObject);
							if (this.hoverTarget == excluded || !this.CanSnapTo(this.hoverTarget, direction))
							{
								this.hoverTarget = null;
							}
						}
					}
					// A new target restarts the hold and becomes the locked target.
					if (this.hoverTarget != null && this.lockedTarget != this.hoverTarget)
					{
						this.hoverTimer.Start();
						this.lockedTarget = this.hoverTarget;
					}
				}
				if (this.hoverTarget != null)
				{
					this.targetPosition = this.hoverTarget.WorldPosition;
					// Eases toward the target: going from x 0 to a target at 1, successive ticks
					// give 0.3, 0.51 and 0.657.
					this.smoothedCursor = this.smoothedCursor * 0.7f + 0.3f * this.targetPosition;
					if (!this.FreeFormMode)
					{
						this.cursor = this.smoothedCursor;
					}
				}
				else if (this.FreeFormMode || (direction.X == 0f && direction.Y == 0f))
				{
					// Settles on the nearest cell centre at n+0.5: x 2.3 and x 2.9 both give 2.5,
					// and x 3.1 gives 3.5. Exact boundaries follow Math.Round's default
					// round-to-even, so 2.0 gives 1.5.
					this.targetPosition = new Vector3((float)Math.Round((double)(this.cursor.X + 0.5f)) - 0.5f, (float)Math.Round((double)(this.cursor.Y + 0.5f)) - 0.5f, 0f);
					this.smoothedCursor = this.smoothedCursor * 0.7f + 0.3f * this.targetPosition;
					if (!this.FreeFormMode)
					{
						this.cursor = this.smoothedCursor;
					}
				}
				else if (!this.FreeFormMode)
				{
					// Moving without a target in direction mode draws the cursor with no lag.
					this.smoothedCursor = this.cursor;
				}
				if (this.draft != null)
				{
					// A null hoverTarget leaves the last node free at the smoothed position.
					this.draft.ReplaceLastNode(this.hoverTarget, new Vector2(this.smoothedCursor.X, this.smoothedCursor.Y));
				}
			}
			else
			{
				// Without a draft the lock is released, so the next draft can snap anywhere.
				this.lockedTarget = null;
			}
			if (this.HasDraft())
			{
				// Accept is offered once the live point is back within about 0.77 units (squared
				// 0.6) of the last fixed point, or the draft holds four nodes.
				bool canAccept = this.CanFinish() || this.IsFull();
				if (canAccept && !this.acceptPromptShown)
				{
					if (this.prompt != null)
					{
						this.prompt.Destroy(false);
					}
					this.prompt = LabelFactory.WrapMessage(this.BuildPrompt(Strings.Instance.AcceptCancel, controller), false);
					base.AddChild(this.prompt);
					this.acceptPromptShown = true;
					return;
				}
				if (!canAccept && this.acceptPromptShown)
				{
					if (this.prompt != null)
					{
						this.prompt.Destroy(false);
					}
					this.prompt = LabelFactory.WrapMessage(this.BuildPrompt(Strings.Instance.AddPointCancel, controller), false);
					base.AddChild(this.prompt);
					this.acceptPromptShown = false;
				}
			}
		}

		private ShapeTimeline BuildPrompt(Strings.Instance textId, Controller controller)
		{
			// Uses the controller's accept and cancel buttons when a controller is given outside
			// free-form mode, and the left and right mouse icons otherwise.
			if (controller != null && !this.FreeFormMode)
			{
				return Strings.BuildPromptForGroup(Strings.GetText(textId), controller, new ControllerState.Button[]
				{
					ControllerState.Button.PingAccept,
					ControllerState.Button.PingCancel
				});
			}
			return Strings.BuildPromptFromBindings(Strings.GetText(textId), new List<SpriteAnimation>
			{
				GameContext.GetCurrent().GetScreenManager().FindNode("PC/MouseLeft"),
				GameContext.GetCurrent().GetScreenManager().FindNode("PC/MouseRight")
			});
		}

		public void BeginDraft(Controller controller, UpdateContext context, SceneObject start, bool replaceFinished, bool freeForm)
		{
			this.FreeFormMode = freeForm;
			// Mode and the finished line are handled even when a live draft already exists; in
			// that case nothing else changes.
			if (this.finishedLine != null && replaceFinished)
			{
				this.finishedLine.Destroy(false);
				this.finishedLine = null;
			}
			if (!this.HasDraft())
			{
				if (start != null)
				{
					// Without a start object, the cursor keeps its previous position; its z is
					// then flattened to 0.
					this.cursor = start.WorldPosition;
				}
				this.cursor.Z = 0f;
				this.draft = new PingDraft();
				if (context.Input.Tracks != null && context.Input.Tracks.Count > 0)
				{
					this.draft.ApplyMode(context.Input.Tracks[0].GetTrainClass());
				}
				base.AddChild(this.draft);
				if (this.prompt != null)
				{
					this.prompt.Destroy(false);
					this.prompt = null;
				}
				this.prompt = LabelFactory.WrapMessage(this.BuildPrompt(Strings.Instance.AddPointCancel, controller), false);
				base.AddChild(this.prompt);
				// Holds the cursor on the start object for one hold period; the first node added
				// below is the live preview that Tick overwrites.
				this.hoverTimer.Start();
				this.hoverTarget = start;
				this.draft.AddNode(this.hoverTarget, new Vector2(this.cursor.X, this.cursor.Y));
			}
		}

		public void AddPoint(Controller controller)
		{
			// Refused while blocked, or once four nodes exist, matching IsFull.
			if (this.HasDraft() && ((PingLine)this.draft).NodeCount() < 4 && !this.isBlocked)
			{
				// Resolves to PingDraft.NodeCount, which trims trailing points lying within
				// sqrt(0.65) of their predecessor and returns no count. Appending then freezes the
				// old live point and makes the new node live.
				this.draft.NodeCount();
				this.draft.AddNode(this.hoverTarget, new Vector2(this.cursor.X, this.cursor.Y));
				if (controller != null)
				{
					if (this.prompt != null)
					{
						this.prompt.Destroy(false);
					}
					// With a controller, the prompt switches to accept right after adding; Tick
					// switches it back once neither CanFinish nor IsFull holds.
					this.acceptPromptShown = true;
					this.prompt = LabelFactory.WrapMessage(this.BuildPrompt(Strings.Instance.AcceptCancel, controller), false);
					base.AddChild(this.prompt);
				}
			}
		}

		public bool CanFinish()
		{
			// For last points (0,0) and (0.5,0.5) the squared gap is 0.5, which is below 0.6, so
			// the draft can finish.
			return this.draft != null && ((PingLine)this.draft).NodeCount() >= 2 && (this.draft.GetNodePosition(((PingLine)this.draft).NodeCount() - 1) - this.draft.GetNodePosition(((PingLine)this.draft).NodeCount() - 2)).LengthSquared() < 0.6f;
		}

		public bool IsFull()
		{
			return this.draft != null && ((PingLine)this.draft).NodeCount() >= 4;
		}

		public void Finish()
		{
			if (this.finishedLine != null)
			{
				this.finishedLine.Destroy(false);
				this.finishedLine = null;
			}
			if (this.draft != null)
			{
				// Trims trailing near-duplicate points, so a live point resting on the last fixed
				// point is dropped before the copy.
				this.draft.NodeCount();
				// The path copies the node and position lists, so destroying the draft afterwards
				// leaves it intact.
				PingPath path = new PingPath(this.draft);
				base.AddChild(path);
				this.finishedLine = path;
				this.draft.Destroy(false);
				this.draft = null;
				this.prompt.BeginFadeOut();
			}
		}

		public void Undo(bool moveCursor = true)
		{
			if (this.HasDraft())
			{
				// The cursor jumps to the last fixed point and the live node is removed, so that
				// fixed point becomes the new live preview. A draft with a single node is
				// cancelled instead.
				if (((PingLine)this.draft).NodeCount() > 1)
				{
					if (moveCursor)
					{
						Vector3 position = this.draft.GetNodePosition(((PingLine)this.draft).NodeCount() - 2);
						this.cursor = position;
						this.smoothedCursor = position;
					}
					this.draft.RemoveLastNode();
					return;
				}
				this.Cancel();
			}
		}

		public void Cancel()
		{
			// Leaves finishedLine untouched; only the draft and its prompt go.
			if (this.HasDraft())
			{
				this.draft.Destroy(false);
				this.draft = null;
				if (this.prompt != null)
				{
					this.prompt.Destroy(false);
				}
				this.prompt = null;
			}
		}

		public override void Reset()
		{
			base.Reset();
			// Destroys draft, finished line and prompt without checking their Removed flags.
			if (this.draft != null)
			{
				this.draft.Destroy(false);
				this.draft = null;
			}
			if (this.finishedLine != null)
			{
				this.finishedLine.Destroy(false);
				this.finishedLine = null;
			}
			if (this.prompt != null)
			{
				this.prompt.Destroy(false);
			}
			this.prompt = null;
		}
	}
}
