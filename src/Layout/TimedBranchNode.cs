/*
 * Defines a scene node whose render mode and spawn request are built from two values on each call.
 * One value comes from a delegate reading the step's statistics tracker; the other is the spacing,
 * optionally scaled by a unit count. Children are clones that share every delegate and the
 * per-unit flag but carry their own spacing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Protocols;

namespace Layout
{
	public class TimedBranchNode : Rendering.ISceneNode
	{
		private bool perUnit; // Умножать на число активных юнитов или нет
		private System.Func<Profiles.IStatisticsTracker, float> monuments;

		private Protocols.Strings.Instance id;
		private float spacing;
		private Func<float, float, Rendering.RenderMode> factory;
		private Rendering.ISceneNode parent;
		private Func<Rendering.StepContext, bool> check;
		private List<Rendering.ISceneNode> children;

		public float Spacing()
		{
			return this.spacing;
		}
		public void Spacing(float q)
		{
			this.spacing = q;
		}
		public IEnumerable<Rendering.ISceneNode> GetChildren()
		{
			return this.children;
		}
		/// <inheritdoc />
		public Rendering.ISceneNode Parent()
		{
			return this.parent;
		}
		/// <inheritdoc />
		public void Parent(Rendering.ISceneNode q)
		{
			this.parent = q;
		}

		//Конструктор
		public TimedBranchNode(Protocols.Strings.Instance id, float start, bool start_know_it, System.Func<Profiles.IStatisticsTracker, float> add_monuments, Func<float, float, Rendering.RenderMode> factory, Func<Rendering.StepContext, bool> check = null)
		{
			this.perUnit = start_know_it;
			this.id = id;
			this.monuments = add_monuments;
			this.factory = factory;
			this.check = check;
			this.spacing = start;

			this.children = new List<Rendering.ISceneNode>();
		}
		//Добавление объекта
		public TimedBranchNode AddChild(float start)
		{
			// The clone gets a new spacing and an empty child list; everything else is copied from
			// this node.
			TimedBranchNode child = new TimedBranchNode(this.id, start, perUnit, this.monuments, this.factory, this.check);
			this.children.Add(child);
			// The parent is this node's parent when it has one, so descendants added from the root
			// down all report the root.
			child.Parent(this.Parent() ?? this);
			return child;
		}
		public Rendering.ISceneNode GetParent()
		{
			return this.Parent();
		}

		// Расчет множителя
		private float ComputeMultiplier(Rendering.StepContext q)
		{
			// Counts the units whose state machine is not active. For example, 3 units with 1
			// active give a count of 2, so with perUnit set and a spacing of 1.5 the result is 3.
			int count = 0;
			for (int i = 0; i < q.World.Input.GetUnits().Count; i++)
			{
				if (!q.World.Input.GetUnits()[i].stateMachine.IsActive())
				{
					count++;
				}
			}
			// A count of zero is raised to 1, so a perUnit node falls back to plain spacing
			// instead of returning 0.
			if (count == 0)
			{
				count = 1;
			}
			if (perUnit)
			{
				return count * spacing;
			}
			else
			{
				return spacing;
			}
		}

		public Effects.CountdownSnapshot<int, float, float> CreateSpawnRequest(Rendering.StepContext data)
		{
			// Both values are recomputed on every call, so the request reflects the current
			// tracker and unit states.
			float monument = this.monuments(data.Scene);
			float count = this.ComputeMultiplier(data);
			return Effects.PairFactory.Create((int)this.id, monument, count);
		}
		/// <inheritdoc />
		public Rendering.RenderMode Resolve(Rendering.StepContext q)
		{
			float monument = this.monuments(q.Scene);
			return this.factory(monument, this.ComputeMultiplier(q));
		}

		public bool IsAvailable(Rendering.StepContext data)
		{
			return this.check == null || this.check(data);
		}
	}
}
