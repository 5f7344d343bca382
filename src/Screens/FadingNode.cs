/*
 * A scene node that slides its meshes along Z into place when appearing, or away when
 * disappearing. Appear positions the node and starts a start delay. Each Prepare call then
 * advances the timers in order: the delay, then the movement, then a hold. When the hold expires,
 * the node detaches its children and raises FadeCompleted once. Draw renders up to three optional
 * mesh layers using the node's transform.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Contracts;
using Discord;
using Entities;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;

namespace Screens
{
	internal class FadingNode : SceneNode, IEntityBehavior, IAnimatable, Scripting.IUpdatable, IRenderVisitor, IRenderContext
	{
		private Countdown startDelay;

		private Countdown moveTimer;

		private Countdown holdTimer;

		private readonly MeshBuilder content;

		private const float MinOffset = 30f;

		private const float MaxOffset = 50f;

		private MeshNode baseMesh;

		private MeshNode overlayMesh;

		private MeshNode detailMesh;

		private BoundingBox bounds;

		private float startOffset;

		private float endOffset;

		/// <summary>
		/// Raised once when the hold expires; it is set to null afterwards so that it never fires
		/// twice.
		/// </summary>
		public Action<FadingNode> FadeCompleted;

		private float moveDuration = 0.8f;

		private float holdDuration = 3f;

		private readonly Rendering.Tile tile;

		/// <summary>
		/// Chooses the easing direction in ComputeOffset and which end of the slide is at zero
		/// depth.
		/// </summary>
		private bool appearing = true;

		private bool delayDone;

		public Microsoft.Xna.Framework.BoundingBox GetBounds()
		{
			return bounds;
		}

		public MeshBuilder GetStaticMesh()
		{
			return content;
		}

		public Rendering.Tile Controller
		{
			get
			{
				return tile;
			}
		}

		public bool DelayDone
		{
			get
			{
				return delayDone;
			}
			private set
			{
				delayDone = value;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Meshes whose builders have no vertices are left null, so Draw and Destroy can skip them.
		/// The slide distance is random in the range 30–50 and is negated unless upward is set. It
		/// becomes the start offset when appearing and the end offset when disappearing. The hold
		/// lasts 3 s plus up to half a second of random extra.
		/// </summary>
		public FadingNode(bool appearing, Rendering.Tile tile, MeshBuilder mesh, MeshBuilder baseBuilder, MeshBuilder overlayBuilder, MeshBuilder detailBuilder, bool upward = false, float delay = 1f)
			: base(true, Priority.Medium, Switch.Off)
		{
			this.appearing = appearing;
			if (baseBuilder.GetVertices().Count > 0)
			{
				// Shifting the base layer back by 0.001 keeps it just behind the overlay and
				// detail layers drawn at the same depth.
				baseMesh = new MeshNode(baseBuilder, Microsoft.Xna.Framework.Matrix.CreateTranslation(0f, 0f, -0.001f));
			}
			if (overlayBuilder.GetVertices().Count > 0)
			{
				overlayMesh = new MeshNode(overlayBuilder);
			}
			if (detailBuilder.GetVertices().Count > 0)
			{
				detailMesh = new MeshNode(detailBuilder);
			}
			this.tile = tile;
			Loader random = new Loader();
			content = mesh;
			startDelay = new Countdown(delay, Priority.Low);
			if (mesh != null && mesh.GetVertices().Count > 0)
			{
				bounds = mesh.GetBounds();
			}
			float num = (float)((double)random.NextDouble() * 20.0 + 30.0);
			if (!upward)
			{
				num *= -1f;
			}
			if (!appearing)
			{
				startOffset = 0f;
				endOffset = num;
			}
			else
			{
				startOffset = num;
				endOffset = 0f;
			}
			holdTimer = new Countdown(holdDuration + (float)random.NextIntInRange(0, 500) / 1000f, Priority.Low);
			moveTimer = new Countdown(moveDuration, Priority.Low);
			InvalidateMatrix();
			Refresh();
		}

		public void PreDraw(FrameContext frame)
		{
		}

		public void Prepare(UpdateContext update)
		{
			if (startDelay.IsExpired)
			{
				moveTimer.Start();
				startDelay.Stop();
			}
			else
			{
				startDelay.ApplyState(update);
			}
			// The hold timer only starts after the move timer has expired, so this completion can
			// only follow the slide.
			if (holdTimer.IsExpired && FadeCompleted != null)
			{
				DetachChildren();
				DelayDone = true;
				FadeCompleted?.Invoke(this);
				FadeCompleted = null;
			}
			else
			{
				holdTimer.ApplyState(update);
			}
			if (moveTimer.IsRunning)
			{
				moveTimer.ApplyState(update);
				position.Z = ComputeOffset();
				// Values within 0.01 of zero snap to exactly 0, and the matrix is invalidated only
				// if Z actually changed.
				if (Math.Abs(position.Z) < 0.01)
				{
					if (position.Z != 0f)
					{
						position.Z = 0f;
						InvalidateMatrix();
					}
				}
				else
				{
					InvalidateMatrix();
				}
			}
			if (moveTimer.IsExpired && !holdTimer.IsRunning)
			{
				holdTimer.Start();
			}
		}

		/// <summary>
		/// Iterates over copies of the child lists because clearing Parent changes them. A
		/// secondary occupant is re-set to its saved world position after unparenting so that it
		/// stays where it was.
		/// </summary>
		private void DetachChildren()
		{
			foreach (IMovable item in new List<IMovable>(Children))
			{
				if (item is WorldObject && (item as WorldObject).HasSecondaryObject())
				{
					foreach (IMovable item2 in new List<IMovable>((item as WorldObject).Children))
					{
						if (item2 is Context && item2 == (item as WorldObject).SecondaryOccupant)
						{
							Microsoft.Xna.Framework.Vector3 savedPosition = item2.WorldPosition;
							((SceneNode)item2).Parent = null;
							((SceneNode)item2).Position2 = savedPosition;
						}
					}
				}
				((SceneNode)item).Parent = null;
			}
		}

		public void Disable()
		{
			DetachChildren();
			Destroy(false);
		}

		/// <summary>
		/// Each mesh is disposed and then nulled, so a second call does nothing for that mesh.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			if (baseMesh != null)
			{
				baseMesh.Dispose3();
				baseMesh = null;
			}
			if (overlayMesh != null)
			{
				overlayMesh.Dispose3();
				overlayMesh = null;
			}
			if (detailMesh != null)
			{
				detailMesh.Dispose3();
				detailMesh = null;
			}
		}

		public void ResetDepth()
		{
			position.Z = 0f;
			InvalidateMatrix();
		}

		public void Appear()
		{
			this.Position2 = new Microsoft.Xna.Framework.Vector3(0f, 0f, startOffset);
			SetPosition(Microsoft.Xna.Framework.Vector3.One);
			startDelay.Start();
		}

		/// <summary>
		/// With f from the move timer, the eased weight is f⁴ when appearing and (1−f)⁴ when
		/// disappearing. For example, appearing with a start offset of −40 and f=0.5 gives
		/// 0.0625·(−40)+0 = −2.5.
		/// </summary>
		private float ComputeOffset()
		{
			float num = moveTimer.GetRemainingFraction();
			if (!appearing)
			{
				num = 1f - num;
				num = num * num * num * num;
				return num * endOffset + (1f - num) * startOffset;
			}
			num = num * num * num * num;
			return num * startOffset + (1f - num) * endOffset;
		}

		/// <summary>
		/// The same transform is used for every layer, and the permission flags passed differ per
		/// layer.
		/// </summary>
		public void Draw(FrameContext frame)
		{
			BlueprintRenderer renderer = frame.Input2;
			if (baseMesh != null)
			{
				baseMesh.DrawPrimitives(TransformMatrix, renderer, Permissions.Option8 | Permissions.Option256);
			}
			if (overlayMesh != null)
			{
				overlayMesh.DrawPrimitives(TransformMatrix, renderer, Permissions.Option8 | Permissions.Option16);
			}
			if (detailMesh != null)
			{
				detailMesh.DrawPrimitives(TransformMatrix, renderer, Permissions.Option8 | Permissions.Option32 | Permissions.Option256);
			}
		}
	}
}
