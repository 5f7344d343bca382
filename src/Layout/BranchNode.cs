/*
 * Defines a scene node whose render mode comes from a supplied delegate and whose availability
 * depends on an optional predicate. It keeps a child list and a parent link, and its spawn request
 * carries only its id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Layout
{
	public class BranchNode : Rendering.ISceneNode
	{
		private System.Func<Rendering.StepContext, bool> check;

		private Protocols.Strings.Instance id;

		private System.Func<Rendering.StepContext, Rendering.RenderMode> start;
		private Rendering.ISceneNode parent;
		private List<Rendering.ISceneNode> children;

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
		public BranchNode(Protocols.Strings.Instance id, System.Func<Rendering.StepContext, Rendering.RenderMode> start, System.Func<Rendering.StepContext, bool> check = null)
		{
			this.check = check;
			this.start = start;
			this.id = id;

			this.children = new List<Rendering.ISceneNode>();

		}
		//Добавление объекта
		public T AddChild<T>(T child) where T : Rendering.ISceneNode
		{
			this.children.Add(child);
			// The child's parent is this node's parent if it has one, and this node otherwise. So
			// in a tree built from the root downward, every descendant reports the root: root→A→B
			// gives B.Parent() == root.
			child.Parent(this.Parent() ?? this);
			return child;
		}

		public Effects.CountdownSnapshot<int, float, float> CreateSpawnRequest(Rendering.StepContext data)
		{
			// Ignores the step context, and both float values are always zero.
			return Effects.PairFactory.Create((int)this.id, 0f, 0f);
		}
		/// <inheritdoc />
		public Rendering.RenderMode Resolve(Rendering.StepContext q)
		{
			return start(q);
		}

		public bool IsAvailable(Rendering.StepContext data)
		{
			// A null predicate makes the node always available.
			return check == null || check(data);
		}
	}
}
