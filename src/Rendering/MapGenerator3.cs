/*
 * Builds a terrain grid and defines the lifecycle of map cells. MapGenerator3.Collapse seeds each
 * cell with a weighted random kind. It then repeatedly re-picks every cell from weights shaped by
 * its eight neighbours and by how common each kind already is. Generate then turns those kinds
 * into tiles, so Collapse must run first. MapCell is the common base for cells that carry an
 * index, a mode and five handler chains. StateBase advances a node state machine one Transition
 * per Update, LeafTask runs until Accepts returns false, and PluginBase lists its own subclasses
 * by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Components;
using Contracts;
using Effects;
using Entities;
using Layout;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Rendering;
using Statistics;
using Mode = Components.Mode;

namespace Rendering {
	/// <summary>
	/// Holds the grid size and per-cell kinds; Collapse fills the kinds and Generate reads them, so
	/// one instance is used as Collapse followed by Generate.
	/// </summary>
	internal class MapGenerator3 {
		private const float Spread = 0.075f;

		/// <summary>
		/// Shared random source for every weighted pick in Collapse and for tile creation in
		/// Generate, so a given seed state reproduces the same map.
		/// </summary>
		private readonly Loader random;

		private readonly int width;

		private readonly int height;

		private readonly int cellCount;

		private int step;

		private readonly WorldObject[] objects;

		private readonly int objectLimit;

		private readonly ControlBase[] patches;

		/// <summary>
		/// Sum of every patch's Width(); the constructor rejects a sum larger than the map width,
		/// for example patches of widths 4 and 7 on a 10-wide map.
		/// </summary>
		private int patchWidth;

		/// <summary>
		/// Terrain kind per cell, indexed [x, y]; it is assigned only in Collapse, so calling
		/// Generate before Collapse dereferences a null array.
		/// </summary>
		private CullMode[,] kinds;

		public MapGenerator3(Loader random, Kind kind, int width, ControlBase[] patches, WorldObject[] objects, int objectLimit, int height) {
			this.random = random;
			this.width = width;
			this.patches = patches;
			this.objects = objects;
			this.objectLimit = objectLimit;
			this.height = height;
			// Summed before the check below so that the check compares the combined width of all
			// patches, not any single patch.
			patchWidth = this.patches.Sum((ControlBase patch) => patch.Width());
			cellCount = this.width * this.height;
			if (patchWidth > width) {
				throw new ArgumentOutOfRangeException("MapPatches too long");
			}
		}

		/// <summary>
		/// Fresh starting weights for each call: water 0.5 and the other four kinds 1 each, so a
		/// seeded cell is water with chance 0.5 / 4.5, about 11%.
		/// </summary>
		private WeightedTable<CullMode> CreateWeights(Vector2 position) {
			WeightedTable<CullMode> weights = new WeightedTable<CullMode>();
			weights.Add(CullMode.Water, 0.5f);
			weights.Add(CullMode.Stone, 1f);
			weights.Add(CullMode.Sand, 1f);
			weights.Add(CullMode.Forest, 1f);
			weights.Add(CullMode.Road, 1f);
			return weights;
		}

		public LevelBase Generate() {
			// The tile array comes from the grid itself, so writing into it below fills the level
			// that is returned.
			WeightedGrid level = new WeightedGrid(Kind.Option1, width, height, 10);
			WorldObject[,] tiles = level.GetTiles();
			Tile template = new Tile {
				Style = Kind.Option1
			};
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					// One template is reused and only its anchor moves per cell, so each
					// TileBehavior sees the current cell's coordinates at creation time.
					template.Anchor = new GridBounds((Scalar)x, (Scalar)y);
					TileBehavior behavior = new TileBehavior(template) {
						kind = kinds[x, y]
					};
					tiles[x, y] = behavior.CreateTile((Discord.GridPoint2)PairFactory.Create((int)x, y), random, new Tower(height));
					if (behavior.kind == CullMode.Road) {
						behavior.radius = (Scalar)2f;
					}
				}
			}
			return level;
		}

		/// <summary>
		/// Random seeding followed by width*height relaxation passes over every cell; a 10x10 map
		/// runs 100 passes of 100 re-picks, so the cost grows with the square of the cell count.
		/// </summary>
		public bool Collapse() {
			// Running totals per kind, used to damp kinds that are already common; every kind a
			// weight table can return has a key here, so the increments below cannot miss.
			Dictionary<CullMode, int> counts = new Dictionary<CullMode, int>();
			counts[CullMode.Road] = 0;
			counts[CullMode.Forest] = 0;
			counts[CullMode.Sand] = 0;
			counts[CullMode.Water] = 0;
			counts[CullMode.Stone] = 0;
			kinds = new CullMode[width, height];
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					// Seeding pass: each cell is drawn independently from the starting weights and
					// counted.
					kinds[x, y] = CreateWeights(new Vector2(x, y)).PickFrom(random);
					counts[kinds[x, y]]++;
				}
			}
			// Cells are updated in place, so a cell re-picked earlier in a pass already affects
			// the neighbour counts of later cells in the same pass.
			for (int pass = 0; pass < width * height; pass++) {
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						WeightedTable<CullMode> weights = CreateWeights(new Vector2(x, y));
						int forest = 0;
						int water = 0;
						int stone = 0;
						int sand = 0;
						int road = 0;
						// Tallies the up to eight surrounding cells; edge cells have fewer
						// neighbours because out-of-range positions are skipped.
						for (int dx = -1; dx < 2; dx++) {
							for (int dy = -1; dy < 2; dy++) {
								if (dy == 0 && dx == 0) {
									continue;
								}
								int nx = x + dx;
								if (nx >= 0 && nx < width) {
									int ny = y + dy;
									if (ny >= 0 && ny < height) {
										switch (kinds[nx, ny]) {
											case CullMode.Water: water++; break;
											case CullMode.Road: road++; break;
											case CullMode.Sand: sand++; break;
											case CullMode.Stone: stone++; break;
											case CullMode.Forest: forest++; break;
										}
									}
								}
							}
						}
						// Water spreads only from existing water, except on the top and bottom
						// rows, where a cell with no water neighbours still keeps weight 0.1.
						if (water == 0) {
							if (y == 0 || y == height - 1) {
								weights.AddOrSet(CullMode.Water, 0.1f);
							}
							else {
								weights.AddOrSet(CullMode.Water, 0f);
							}
						}
						else if (water == 1 || water == 2) {
							// One or two water neighbours give the full weight 1. Exactly three
							// fall to the final branch and get weight 0.
							weights.AddOrSet(CullMode.Water, 1f);
						}
						else if (water >= 4) {
							// Four or more neighbours give a small weight that grows with the
							// count, for example 8 gives 8/16 + 0.01 = 0.51.
							weights.AddOrSet(CullMode.Water, (float)water / 16f + 0.01f);
						}
						else {
							weights.AddOrSet(CullMode.Water, 0f);
						}
						// Each neighbour count is squared and divided by 16, then scaled down by
						// how common the kind already is on the map; 4 stone neighbours with 50
						// stone cells in total gives 0.1 + 16/16/50 = 0.12. A kind with a count of
						// zero is divided by one instead, leaving only its base weight.
						weights.AddOrSet(CullMode.Stone, 0.1f + (float)(stone * stone) / 16f * 1f / (float)Math.Max(1, counts[CullMode.Stone]));
						weights.AddOrSet(CullMode.Sand, 0.1f + (float)(sand * sand) / 16f * 1f / (float)Math.Max(1, counts[CullMode.Sand]));
						// Road has a base of 0.01 instead of 0.1, so a road cell with no road
						// neighbours is ten times less likely than stone, sand or forest. Because
						// every non-water base is above zero, the table never sums to zero.
						weights.AddOrSet(CullMode.Road, 0.01f + (float)(road * road) / 16f * 1f / (float)Math.Max(1, counts[CullMode.Road]));
						weights.AddOrSet(CullMode.Forest, 0.1f + (float)(forest * forest) / 16f * 1f / (float)Math.Max(1, counts[CullMode.Forest]));
						// The old kind is uncounted before the pick and the new one counted after,
						// so counts always match the grid.
						counts[kinds[x, y]]--;
						kinds[x, y] = weights.PickFrom(random);
						counts[kinds[x, y]]++;
					}
				}
			}
			// Always returns true once every pass has finished.
			return true;
		}
	}

	/// <summary>
	/// Base for a cell that is entered with an index and mode and then driven by Update. Subclasses
	/// report progress through the five handler chains and the start, end and active endpoints.
	/// </summary>
	public abstract class MapCell {
		/// <summary>
		/// Signature shared by every lifecycle handler; each handler receives the cell that raised
		/// it.
		/// </summary>
		public delegate void CellHandler(MapCell cell);

		private int index;

		private Mode currentMode;

		public abstract List<ControlBase> GetPatches();

		public abstract bool CanMove(int value, int first, int second);

		public abstract Endpoint StartNode();

		public abstract Endpoint EndNode();

		public abstract Endpoint ActiveNode();

		internal abstract void AddSettled(CellHandler handler);

		internal abstract void RemoveSettled(CellHandler handler);

		internal abstract void AddStarted(CellHandler handler);

		internal abstract void RemoveStarted(CellHandler handler);

		internal abstract void AddLeaving(CellHandler handler);

		internal abstract void RemoveLeaving(CellHandler handler);

		internal abstract void AddTransitioned(CellHandler handler);

		internal abstract void RemoveTransitioned(CellHandler handler);

		internal abstract void AddChanged(CellHandler handler);

		internal abstract void RemoveChanged(CellHandler handler);

		public abstract void Enter(TrackMap map, Mode mode, int index);

		public abstract void Update(UpdateContext context);

		/// <summary>
		/// Returns the index stored by Enter; StateBase and PluginBase hide this name with members
		/// of other types, so the result depends on the static type of the reference.
		/// </summary>
		public int Index() {
			return index;
		}

		protected void SetIndex(int value) {
			index = value;
		}

		protected Mode GetMode() {
			return currentMode;
		}

		protected void SetMode(Mode value) {
			currentMode = value;
		}
	}

	public abstract class Endpoint { }
}

namespace Layout {
	/// <summary>
	/// Generic over its own concrete type so that nodes receive the owning cell as T0 without
	/// casting.
	/// </summary>
	public abstract class StateBase<T0> : MapCell where T0 : StateBase<T0> {
		private readonly List<ControlBase> patches = new List<ControlBase>();

		/// <summary>
		/// Current node; it is compared to FinalNode() by reference, so FinalNode must return the
		/// same instance each time, for example one obtained from GetNode.
		/// </summary>
		private NodeState<T0> activeNode;

		private TrackMap map;

		/// <summary>
		/// One node instance per node type, per cell; entries are created on first request and kept
		/// for the cell's lifetime.
		/// </summary>
		private Dictionary<Type, object> nodeCache = new Dictionary<Type, object>();

		private CellHandler settledHandlers;

		private CellHandler startedHandlers;

		private CellHandler leavingHandlers;

		private CellHandler transitionedHandlers;

		private CellHandler changedHandlers;

		public abstract NodeState<T0> InitialNode();

		public abstract NodeState<T0> FinalNode();

		public override List<ControlBase> GetPatches() {
			return patches;
		}

		public override bool CanMove(int value, int first, int second) {
			// True only when value is at least 20 past first and at least 5 past second; for
			// example value 30, first 10, second 26 gives 20 and 4, so false.
			if (value - first >= 20) {
				return value - second >= 5;
			}
			return false;
		}

		/// <summary>
		/// Hides MapCell.Index: through a StateBase reference this returns the map passed to Enter,
		/// while a MapCell reference still returns the integer index.
		/// </summary>
		public new TrackMap Index() {
			return map;
		}

		private void SetMap(TrackMap value) {
			map = value;
		}

		/// <summary>
		/// Returns the cached instance for TNode, so repeated calls with the same type give the
		/// same object and reference comparisons of nodes hold.
		/// </summary>
		public TNode GetNode<TNode>() where TNode : NodeState<T0> {
			if (!nodeCache.ContainsKey(typeof(TNode))) {
				// Activator needs a public parameterless constructor on TNode; without one this
				// throws at runtime, because the generic constraint does not require it.
				nodeCache[typeof(TNode)] = Activator.CreateInstance<TNode>();
			}
			return (TNode)nodeCache[typeof(TNode)];
		}

		/// <summary>
		/// Stores index, mode and map before the initial node's OnEnter, so that node can already
		/// read them from its owner.
		/// </summary>
		public sealed override void Enter(TrackMap map, Mode mode, int index) {
			SetIndex(index);
			SetMode(mode);
			SetMap(map);
			activeNode = InitialNode();
			activeNode.OnEnter((T0)this);
			// Started fires after OnEnter, so handlers see the cell already in its initial node.
			startedHandlers?.Invoke(this);
		}

		public sealed override Endpoint StartNode() {
			return InitialNode();
		}

		public sealed override Endpoint EndNode() {
			return FinalNode();
		}

		public sealed override Endpoint ActiveNode() {
			return activeNode;
		}

		/// <summary>
		/// Lock-free add: builds the combined delegate from a snapshot and swaps it in only if the
		/// field still holds that snapshot, otherwise it retries with the newer value so concurrent
		/// adds are not lost. The other add and remove methods use the same loop.
		/// </summary>
		internal sealed override void AddSettled(CellHandler handler) {
			CellHandler current = settledHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref settledHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveSettled(CellHandler handler) {
			CellHandler current = settledHandlers;
			CellHandler previous;
			do {
				previous = current;
				// Delegate.Remove drops the last matching entry; a handler that was never added
				// leaves the chain unchanged.
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref settledHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddStarted(CellHandler handler) {
			CellHandler current = startedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref startedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveStarted(CellHandler handler) {
			CellHandler current = startedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref startedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddLeaving(CellHandler handler) {
			CellHandler current = leavingHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref leavingHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveLeaving(CellHandler handler) {
			CellHandler current = leavingHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref leavingHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddTransitioned(CellHandler handler) {
			CellHandler current = transitionedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref transitionedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveTransitioned(CellHandler handler) {
			CellHandler current = transitionedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref transitionedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddChanged(CellHandler handler) {
			CellHandler current = changedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref changedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveChanged(CellHandler handler) {
			CellHandler current = changedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref changedHandlers, value, previous);
			} while (current != previous);
		}

		/// <summary>
		/// Reference check against FinalNode(), true only once a transition has reached that exact
		/// instance.
		/// </summary>
		public bool IsFinal() {
			return activeNode == FinalNode();
		}

		/// <summary>
		/// One step: leaving, Transition, transitioned, then changed if the node differs, and
		/// settled on reaching the final node.
		/// </summary>
		public override void Update(UpdateContext context) {
			NodeState<T0> previousNode = activeNode;
			// Once final, further calls do nothing and raise no handlers.
			if (activeNode == FinalNode()) {
				return;
			}
			leavingHandlers?.Invoke(this);
			// A node returns itself to stay; in that case only the leaving and transitioned
			// handlers fire.
			activeNode = activeNode.Transition(context, (T0)this);
			transitionedHandlers?.Invoke(this);
			// OnExit of the old node runs before OnEnter of the new one, and changed fires after
			// both.
			if (activeNode != previousNode) {
				previousNode.OnExit((T0)this);
				activeNode.OnEnter((T0)this);
				changedHandlers?.Invoke(this);
			}
			// Reaching the final node calls its OnExit right after its OnEnter in the same step,
			// then raises settled once.
			if (activeNode == FinalNode()) {
				activeNode.OnExit((T0)this);
				settledHandlers?.Invoke(this);
			}
		}

		/// <summary>
		/// Forwards the type to the mode given in Enter, so it must be called after Enter.
		/// </summary>
		public void Preload(Type type) {
			GetMode().Preload(type, null);
		}
	}

	/// <summary>
	/// A state in a StateBase machine; each instance may be shared through GetNode, so per-cell
	/// data belongs on the owner passed to each call.
	/// </summary>
	public abstract class NodeState<T0> : Endpoint where T0 : StateBase<T0> {
		/// <summary>
		/// Returns the node to run next, or this node to remain in it.
		/// </summary>
		public abstract NodeState<T0> Transition(UpdateContext context, T0 owner);

		public virtual void OnEnter(T0 owner) { }

		public virtual void OnExit(T0 owner) { }
	}

	/// <summary>
	/// Single-state task that keeps running while Accepts returns true; it has no nodes and no
	/// patches.
	/// </summary>
	public abstract class LeafTask : MapCell {
		/// <summary>
		/// Private marker type giving each task two distinct endpoint objects that no other code
		/// can create.
		/// </summary>
		private class Sentinel : Endpoint { }

		private Endpoint startNode = new Sentinel();

		private Endpoint endNode = new Sentinel();

		protected Mode mode;

		private bool running;

		private CellHandler settledHandlers;

		private CellHandler startedHandlers;

		private CellHandler leavingHandlers;

		private CellHandler transitionedHandlers;

		private CellHandler changedHandlers;

		public abstract bool Accepts(UpdateContext context);

		/// <summary>
		/// A new empty list on each call, so anything a caller adds to it is not kept.
		/// </summary>
		public sealed override List<ControlBase> GetPatches() {
			return new List<ControlBase>();
		}

		internal sealed override void AddSettled(CellHandler handler) {
			CellHandler current = settledHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref settledHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveSettled(CellHandler handler) {
			CellHandler current = settledHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref settledHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddStarted(CellHandler handler) {
			CellHandler current = startedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref startedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveStarted(CellHandler handler) {
			CellHandler current = startedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref startedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddLeaving(CellHandler handler) {
			CellHandler current = leavingHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref leavingHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveLeaving(CellHandler handler) {
			CellHandler current = leavingHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref leavingHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddTransitioned(CellHandler handler) {
			CellHandler current = transitionedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref transitionedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveTransitioned(CellHandler handler) {
			CellHandler current = transitionedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref transitionedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void AddChanged(CellHandler handler) {
			CellHandler current = changedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref changedHandlers, value, previous);
			} while (current != previous);
		}

		internal sealed override void RemoveChanged(CellHandler handler) {
			CellHandler current = changedHandlers;
			CellHandler previous;
			do {
				previous = current;
				CellHandler value = (CellHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref changedHandlers, value, previous);
			} while (current != previous);
		}

		/// <summary>
		/// Always true, unlike StateBase.CanMove.
		/// </summary>
		public override bool CanMove(int value, int first, int second) {
			return true;
		}

		public sealed override Endpoint StartNode() {
			return startNode;
		}

		public sealed override Endpoint EndNode() {
			return endNode;
		}

		/// <summary>
		/// Start endpoint while running and end endpoint otherwise, including before Enter has been
		/// called.
		/// </summary>
		public sealed override Endpoint ActiveNode() {
			if (!running) {
				return endNode;
			}
			return startNode;
		}

		/// <summary>
		/// Unlike StateBase.Enter, no map is stored; running is set before started fires, so
		/// handlers see ActiveNode as the start endpoint.
		/// </summary>
		public override void Enter(TrackMap map, Mode mode, int index) {
			SetIndex(index);
			SetMode(mode);
			running = true;
			startedHandlers?.Invoke(this);
		}

		/// <summary>
		/// Leaving and transitioned fire on every call, even after the task has stopped; Accepts is
		/// also asked again each time.
		/// </summary>
		public sealed override void Update(UpdateContext context) {
			leavingHandlers?.Invoke(this);
			// A false from Accepts stops the task and raises settled and then changed, before
			// transitioned.
			if (!Accepts(context)) {
				running = false;
				settledHandlers?.Invoke(this);
				changedHandlers?.Invoke(this);
			}
			transitionedHandlers?.Invoke(this);
		}
	}
}

namespace Entities {
	/// <summary>
	/// Marker base whose concrete subclasses are found by reflection through Index.
	/// </summary>
	public abstract class PluginBase : LeafTask {
		public new static Type[] Index() {
			// Includes every direct or indirect subclass in PluginBase's assembly, abstract ones
			// as well, but not PluginBase itself; each call rescans the assembly.
			return typeof(PluginBase).Assembly.GetTypes().Where((Type type) => type.IsSubclassOf(typeof(PluginBase))).ToArray();
		}
	}
}
