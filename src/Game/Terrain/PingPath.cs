/*
 * Committed line, created switched on with its 12-unit Animator already running. While any unit's
 * state machine is active, Apply only hides the path after expiry, unless a worker on its train
 * has an emote or an open draft. It also nulls removed nodes so they fall back to stored
 * positions. Otherwise the path destroys itself on expiry and prunes points: a child is promoted
 * to its snappable parent and overlapping neighbours are thinned. An unresolvable pair with a
 * special node destroys the whole path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Effects;
using Entities;
using Gameplay;
using Layout;
using Scripting;
using Statistics;

namespace Game.Terrain
{
	public class PingPath : PingLine, IMovement, Scripting.IUpdatable
	{
		/// <summary>
		/// 0.9 squared: neighbours closer than 0.9 units count as overlapping.
		/// </summary>
		private const float OverlapDistanceSquared = 0.80999994f;

		private const float FarDistanceSquared = 2.25f;

		/// <summary>
		/// 0.95 squared: between 0.9 and 0.95 units, only a free point beside a snapped one is
		/// dropped.
		/// </summary>
		private const float NearDistanceSquared = 0.9025f;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.PrimaryEffect, this.SecondaryEffect, this.Slot);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public PingPath() : base(Switch.On)
		{
			this.Animator.Start();
		}

		public PingPath(PingLine source) : base(source, Switch.On)
		{
			this.Animator.Start();
		}

		/// <summary>
		/// Returns the first unit, skipping those whose stateMachine.IsActive() is true, that TrackLocator
		/// resolves to the same train as the line's first point. Returns null when the line has no
		/// points.
		/// </summary>
		private Worker FindWorkerOnTrack(TrackMap map)
		{
			if (this.Positions.Count == 0)
			{
				return null;
			}
			Train train = map.TrackLocator(new Vector3(this.Positions[0], 0f), null);
			for (int i = 0; i < map.GetUnits().Count; i++)
			{
				Worker worker = map.GetUnits()[i];
				if (!worker.stateMachine.IsActive() && train == map.TrackLocator(worker.WorldPosition, worker))
				{
					return worker;
				}
			}
			return null;
		}

		protected bool ShouldStayVisible(UpdateContext context)
		{
			Worker worker = this.FindWorkerOnTrack(context.Input);
			// True when the worker found on the path's train has an emote effect or its
			// interaction menu holds a draft.
			return worker != null && worker.emoteEffect != null || (worker != null && worker.GetInteractionMenu().HasDraft());
		}

		public void Apply(UpdateContext context)
		{
			this.Animator.ApplyState(context);
			if (context.Input.GetUnits().Any(worker => worker.stateMachine.IsActive()))
			{
				if (this.Animator.IsExpired)
				{
					this.IsEnabled = false;
				}
				if (this.ShouldStayVisible(context))
				{
					this.IsEnabled = true;
				}
				for (int i = 0; i < this.Nodes.Count; i++)
				{
					SceneObject node = this.Nodes[i];
					if (node != null && node.Removed)
					{
						this.Nodes[i] = null;
					}
				}
				return;
			}
			// Pruning runs only when the active host's b() is false or this line's IsMaster is set.
			if (!GameApp.GetActiveHost().GetIsHandshaking() || this.IsMaster)
			{
				if (this.Animator.IsExpired)
				{
					this.Destroy(false);
				}
				List<int> list = new List<int>();
				for (int j = 0; j < this.Nodes.Count; j++)
				{
					SceneObject previous = (j > 0) ? this.Nodes[j - 1] : null;
					SceneObject current = this.Nodes[j];
					SceneObject next = (j + 1 < this.Nodes.Count) ? this.Nodes[j + 1] : null;
					if (current != null)
					{
						SceneObject parent = current.Parent as SceneObject;
						// A node is replaced by its parent when the parent is an enabled
						// IResettable or an IDrawable and is not already the previous or next
						// node.
						if (((parent is IResettable && ((IResettable)parent).IsEnabled()) || parent is Statistics.IDrawable) && parent != previous && parent != next)
						{
							current = parent;
							this.Nodes[j] = current;
						}
					}
					if (j >= 1)
					{
						Vector3 position = this.GetNodePosition(j);
						Vector3 previousPosition = this.GetNodePosition(j - 1);
						float distanceSquared = (position - previousPosition).LengthSquared();
						bool removePrevious = false;
						bool removeCurrent = false;
						// Within 0.9 units the rules run in order: drop the child of a
						// parent-child pair, then any special node; failing that, drop the free
						// point; between a wagon and a worker, keep the wagon.
						if (distanceSquared < OverlapDistanceSquared)
						{
							if (previous != null && current != null)
							{
								if (previous.Parent as Context == current)
								{
									removePrevious = true;
								}
								if (current.Parent as Context == previous)
								{
									removeCurrent = true;
								}
							}
							if (previous != null && this.IsSpecialNode(previous))
							{
								removePrevious = true;
							}
							if (current != null && this.IsSpecialNode(current))
							{
								removeCurrent = true;
							}
							if (!removePrevious && !removeCurrent)
							{
								if (previous == null)
								{
									removePrevious = true;
								}
								else if (current == null)
								{
									removeCurrent = true;
								}
								if (!removePrevious && !removeCurrent)
								{
									if (previous is WagonBase && current is Worker)
									{
										removeCurrent = true;
									}
									else if (current is WagonBase && previous is Worker)
									{
										removePrevious = true;
									}
								}
							}
						}
						else if (distanceSquared < NearDistanceSquared)
						{
							if (previous == null && current != null)
							{
								removePrevious = true;
							}
							if (current == null && previous != null)
							{
								removeCurrent = true;
							}
						}
						// A special node that none of the rules removed ends the path entirely.
						if (!removePrevious && !removeCurrent && ((previous != null && this.IsSpecialNode(previous)) || (current != null && this.IsSpecialNode(current))))
						{
							this.Destroy(false);
							break;
						}
						if (removePrevious && !list.Contains(j - 1))
						{
							list.Add(j - 1);
						}
						if (removeCurrent && !list.Contains(j))
						{
							list.Add(j);
						}
					}
				}
				if (list.Count > 0)
				{
					// Indexes were collected in ascending order, so removing from the end keeps
					// the rest valid; a path left with one point or none is destroyed.
					for (int k = list.Count - 1; k >= 0; k--)
					{
						this.Positions.RemoveAt(list[k]);
						this.Nodes.RemoveAt(list[k]);
					}
					if (this.Nodes.Count <= 1)
					{
						this.Destroy(false);
					}
				}
			}
		}
	}
}
