/*
 * Base class for a ping polyline. Each point is stored in two parallel lists: Nodes holds a scene
 * object or null, and Positions holds a fallback 2D point. GetNodePosition prefers the object's
 * live world position. The first constructor loads the shared models into statics, and ApplyMode
 * picks the default or winter set. PreUpdate turns every pair of neighbouring points into a
 * segment matrix that DrawBase and DrawMask reuse. Two senders replicate both lists and call
 * SyncNodes after each update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Callbacks;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Wagons2;

namespace Components
{
	public class PingLine : Context, IEntityResizer, IAnimatable, Scripting.IUpdatable, IEntityRotator
	{
		/// <summary>
		/// Replicates Nodes as object references, resolved through FindById on receipt.
		/// </summary>
		protected Sender PrimaryEffect;

		/// <summary>
		/// Replicates Positions.
		/// </summary>
		protected Sender SecondaryEffect;

		public const int MaxPoints = 4;

		/// <summary>
		/// Parallel to Positions; both lists must stay the same length and be edited together.
		/// </summary>
		protected List<SceneObject> Nodes;

		protected List<Vector2> Positions;

		private ModelAsset selectorModel;

		private ModelAsset circleModel;

		private ModelAsset lineModel;

		private ModelAsset pointerModel;

		private Entry gridEntry;

		private static ModelAsset lineMaskModel;

		private static ModelAsset defaultSelectorModel;

		private static ModelAsset defaultCircleModel;

		private static ModelAsset defaultLineModel;

		private static ModelAsset defaultPointerModel;

		private static Entry defaultGridEntry;

		private static ModelAsset winterSelectorModel;

		private static ModelAsset winterCircleModel;

		private static ModelAsset winterLineModel;

		private static ModelAsset winterPointerModel;

		private static Entry winterGridEntry;

		private const float AnimationDuration = 12f;

		/// <summary>
		/// IsFilled of the last Breakable node seen by SyncNodes; IsSpecialNode flags a Breakable
		/// once its state differs from this.
		/// </summary>
		private bool breakableState;

		/// <summary>
		/// One matrix per segment, at the segment's end index minus one; SyncNodes only grows it,
		/// so entries past the current segments may be stale.
		/// </summary>
		private List<Matrix> segmentMatrices;

		/// <summary>
		/// Consecutive DrawBase frames whose last node is null; it resets to zero when the last
		/// point snaps or the line is empty.
		/// </summary>
		private int emptyTailFrames;

		private Kind mode;

		private Vector3 labelOffset = new Vector3(0f, 0f, 0.75f);

		/// <summary>
		/// 12-unit countdown; PingPath starts it and hides or destroys itself once it expires.
		/// </summary>
		protected Countdown Animator = new Countdown(AnimationDuration, Priority.Low, (Action)null, false);

		/// <summary>
		/// PingPath clears it to hide the line, and every draw pass returns early while it is
		/// false.
		/// </summary>
		public bool IsEnabled = true;

		public Vector2 LastPosition()
		{
			// Returns zero for an empty line.
			if (this.Positions.Count == 0)
			{
				return Vector2.Zero;
			}
			return this.Positions[this.Positions.Count - 1];
		}

		public Kind Mode()
		{
			return this.mode;
		}

		public void ApplyMode(Kind value)
		{
			if (this.mode != value)
			{
				this.mode = value;
			}
			// Option3 and Option6 pick the winter set, and every other mode picks the default set.
			// Fields are assigned even when the mode is unchanged, which lets the constructor use
			// this to set the first models.
			if (this.mode == Kind.Option3 || this.mode == Kind.Option6)
			{
				this.circleModel = PingLine.winterCircleModel;
				this.lineModel = PingLine.winterLineModel;
				this.pointerModel = PingLine.winterPointerModel;
				this.selectorModel = PingLine.winterSelectorModel;
				this.gridEntry = PingLine.winterGridEntry;
				return;
			}
			this.circleModel = PingLine.defaultCircleModel;
			this.lineModel = PingLine.defaultLineModel;
			this.pointerModel = PingLine.defaultPointerModel;
			this.selectorModel = PingLine.defaultSelectorModel;
			this.gridEntry = PingLine.defaultGridEntry;
		}

		public PingLine(Switch state) : base(state)
		{
			// Statics are filled on first construction and must be loaded before ApplyMode reads
			// them.
			if (PingLine.lineMaskModel == null)
			{
				PingLine.lineMaskModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingLine_mask");
			}
			if (PingLine.defaultCircleModel == null)
			{
				PingLine.defaultCircleModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingCircle");
			}
			if (PingLine.defaultLineModel == null)
			{
				PingLine.defaultLineModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingLine");
			}
			if (PingLine.defaultPointerModel == null)
			{
				PingLine.defaultPointerModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingPointer");
			}
			if (PingLine.defaultSelectorModel == null)
			{
				PingLine.defaultSelectorModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingCircleSelector");
			}
			if (PingLine.defaultGridEntry == null)
			{
				PingLine.defaultGridEntry = GameContext.GetCurrent().GetScreenManager().LoadSettings("Textures/CircleGrid_3");
			}
			if (PingLine.winterCircleModel == null)
			{
				PingLine.winterCircleModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingCircleWinter");
			}
			if (PingLine.winterLineModel == null)
			{
				PingLine.winterLineModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingLineWinter");
			}
			if (PingLine.winterPointerModel == null)
			{
				PingLine.winterPointerModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingPointerWinter");
			}
			if (PingLine.winterSelectorModel == null)
			{
				PingLine.winterSelectorModel = GameContext.GetCurrent().GetScreenManager().LoadModel("PingCircleSelectorWinter");
			}
			if (PingLine.winterGridEntry == null)
			{
				PingLine.winterGridEntry = GameContext.GetCurrent().GetScreenManager().LoadSettings("Textures/CircleGrid_3");
			}
			this.ApplyMode(Kind.Option1);
			this.Positions = new List<Vector2>();
			this.Nodes = new List<SceneObject>();
			this.segmentMatrices = new List<Matrix>();
		}

		public override void Initialize()
		{
			base.Initialize();
			// Each setter replaces the list wholesale and calls SyncNodes, so segmentMatrices
			// covers the incoming node count before PreUpdate indexes it.
			this.PrimaryEffect = NetSerializers.CreateSender<SceneObject>(Priority.Medium, (Context owner) => ((PingLine)owner).Nodes, delegate(Context owner, List<SceneObject> nodes)
			{
				((PingLine)owner).Nodes = nodes;
				((PingLine)owner).SyncNodes();
			}, new Func<int, Context>(base.FindById));
			this.SecondaryEffect = LqFactory.Create<List<Vector2>>(Priority.Medium, (Context owner) => ((PingLine)owner).Positions, delegate(Context owner, List<Vector2> positions)
			{
				((PingLine)owner).Positions = positions;
				((PingLine)owner).SyncNodes();
			});
		}

		public PingLine(PingLine source, Switch state) : this(state)
		{
			// Copies the lists so later edits to either line leave the other alone; SyncNodes then
			// sizes the matrices for the copied nodes.
			this.Nodes = new List<SceneObject>(source.Nodes);
			this.Positions = new List<Vector2>(source.Positions);
			this.ApplyMode(source.Mode());
			this.SyncNodes();
		}

		private void SyncNodes()
		{
			// Refreshes breakableState and pads segmentMatrices to Nodes.Count - 1 entries; for
			// example, four nodes and no matrices adds three.
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				Breakable breakable = this.Nodes[i] as Breakable;
				if (breakable != null)
				{
					this.breakableState = breakable.IsFilled();
				}
			}
			while (this.segmentMatrices.Count + 1 < this.Nodes.Count)
			{
				this.segmentMatrices.Add(default(Matrix));
			}
		}

		public void AddNode(SceneObject node, Vector2 position)
		{
			this.Nodes.Add(node);
			this.Positions.Add(position);
			this.SyncNodes();
		}

		public void ReplaceLastNode(SceneObject node, Vector2 position)
		{
			int count = this.Nodes.Count;
			// Does nothing on an empty line.
			if (count > 0)
			{
				int index = count - 1;
				this.Nodes[index] = node;
				this.Positions[index] = position;
				this.SyncNodes();
			}
		}

		public void RemoveLastNode()
		{
			// Never leaves the line without a point: when one node remains, the line destroys
			// itself instead.
			if (this.Nodes.Count > 1)
			{
				this.Nodes.RemoveAt(this.Nodes.Count - 1);
				this.Positions.RemoveAt(this.Positions.Count - 1);
				return;
			}
			this.Destroy(false);
		}

		/// <summary>
		/// PingDraft hides this with a trimming method of the same name, so callers holding a
		/// PingDraft reference cast to PingLine to get the count.
		/// </summary>
		public int NodeCount()
		{
			return this.Nodes.Count;
		}

		public void PreUpdate(FrameContext frame)
		{
			// Builds each segment's transform from point i back to point i-1, with the origin at
			// point i. The x axis points toward the previous point and is scaled by the length, y
			// is perpendicular in the plane, and z is up. For (0,0) then (3,4): length 5, x
			// (-0.6,-0.8,0), y (0.8,-0.6,0), so model point (1,0,0) lands on (0,0).
			for (int i = 1; i < this.Nodes.Count; i++)
			{
				Vector3 previousPosition = this.GetNodePosition(i - 1);
				Vector3 position = this.GetNodePosition(i);
				Vector3 direction = previousPosition - position;
				float length = direction.Length();
				direction /= length;
				Vector3 up = new Vector3(0f, 0f, 1f);
				Vector3 side = Vector3.Cross(up, direction);
				side.Normalize();
				Matrix basis = default(Matrix);
				basis.M11 = direction.X;
				basis.M12 = direction.Y;
				basis.M13 = direction.Z;
				basis.M14 = 0f;
				basis.M21 = side.X;
				basis.M22 = side.Y;
				basis.M23 = side.Z;
				basis.M24 = 0f;
				basis.M31 = up.X;
				basis.M32 = up.Y;
				basis.M33 = up.Z;
				basis.M34 = 0f;
				basis.M41 = position.X;
				basis.M42 = position.Y;
				basis.M43 = position.Z;
				basis.M44 = 1f;
				Matrix transform = Matrix.CreateScale(length, 1f, 1f) * basis;
				this.segmentMatrices[i - 1] = transform;
			}
		}

		public SceneObject GetNode(int index)
		{
			if (this.Nodes.Count <= index)
			{
				return null;
			}
			return this.Nodes[index];
		}

		public Vector3 GetNodePosition(int index)
		{
			// A live node's current world position wins over the stored one; z is fixed at 0.01 in
			// both cases, so all points lie in one plane.
			SceneObject node = this.Nodes[index];
			if (node != null)
			{
				Vector3 worldPosition = node.WorldPosition;
				return new Vector3(worldPosition.X, worldPosition.Y, 0.01f);
			}
			return new Vector3(this.Positions[index], 0.01f);
		}

		public Vector2 GetPlanarPosition(int index)
		{
			// Same rule as GetNodePosition, without z.
			SceneObject node = this.Nodes[index];
			if (node != null)
			{
				Vector3 worldPosition = node.WorldPosition;
				return new Vector2(worldPosition.X, worldPosition.Y);
			}
			return this.Positions[index];
		}

		/// <summary>
		/// A node counts as special when it is flagged Removed, is a block inside a BoxWagon, is a
		/// wrecked wagon, is a depleted ObjectProperty, or is a Breakable whose state changed.
		/// </summary>
		protected bool IsSpecialNode(SceneObject node)
		{
			return node.Removed || (node is MaterialBlock && (node as MaterialBlock).Parent is BoxWagon) || (node is WagonBase && (node as WagonBase).IsWrecked()) || (node is ObjectProperty && (node as ObjectProperty).IsDepleted) || (node is Breakable && (node as Breakable).IsFilled() != this.breakableState);
		}

		public void Process(FrameContext frame)
		{
		}

		public void DrawBase(FrameContext frame)
		{
			if (this.Removed || !this.IsEnabled)
			{
				return;
			}
			if (this.Nodes.Count > 0 && this.Nodes[this.Nodes.Count - 1] == null)
			{
				this.emptyTailFrames++;
			}
			else
			{
				this.emptyTailFrames = 0;
			}
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				Vector3 position = this.GetNodePosition(i);
				SceneObject node = this.Nodes[i];
				// The end circle shows for an unsnapped last point only after more than 3 frames.
				// It is never shown for nodes that draw their own outline (IEntityMover).
				if (!(node is IEntityMover) && (i < this.Nodes.Count - 1 || node != null || this.emptyTailFrames > 3))
				{
					this.circleModel.Draw(Matrix.CreateTranslation(position), frame.Input2, Permissions.Combo143);
				}
				if (i > 0)
				{
					// Relies on PreUpdate having filled the segment matrices this frame.
					this.lineModel.Draw(this.segmentMatrices[i - 1], frame.Input2, Permissions.Combo143);
				}
				// Mover nodes start their open animation here; DrawStencil calls
				// PlayCloseAnimation on the same nodes.
				if (node is IEntityMover)
				{
					(node as IEntityMover).PlayOpenAnimation(frame);
				}
			}
		}

		public void DrawPlaceholder(FrameContext frame)
		{
		}

		public void DrawMask(FrameContext frame)
		{
			if (this.Removed || !this.IsEnabled)
			{
				return;
			}
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				this.GetNodePosition(i);
				SceneObject node = this.Nodes[i];
				if (i > 0)
				{
					// Draws the mask model over the same segment matrices that DrawBase uses.
					PingLine.lineMaskModel.Draw(this.segmentMatrices[i - 1], frame.Input2, Permissions.Combo76);
				}
			}
		}

		public void DrawStencil(FrameContext frame)
		{
			if (this.Removed || !this.IsEnabled)
			{
				return;
			}
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				SceneObject node = this.Nodes[i];
				if (node is IEntityMover)
				{
					(node as IEntityMover).PlayCloseAnimation(frame);
				}
			}
			// Every unit on the map also gets PlayCloseAnimation, not only nodes of this line.
			foreach (Worker worker in frame.Input.GetUnits())
			{
				worker.PlayCloseAnimation(frame);
			}
		}

		public void DrawOverlay(FrameContext frame)
		{
			if (this.Removed || !this.IsEnabled)
			{
				return;
			}
			// Only drafts show the selector. It sits on the cell centre of the last point (x 2.3
			// gives 2.5), scaled sixfold and drawn with the grid material.
			if (this.Nodes.Count > 0 && this is PingDraft)
			{
				Vector3 position = this.GetNodePosition(this.Nodes.Count - 1);
				position.X = (float)Math.Round((double)(position.X + 0.5f)) - 0.5f;
				position.Y = (float)Math.Round((double)(position.Y + 0.5f)) - 0.5f;
				this.selectorModel.GetMesh().DrawWithMaterial(Matrix.CreateScale(6f) * Matrix.CreateTranslation(position), this.gridEntry, frame.Input2, Permissions.Option8);
			}
		}
	}
}
