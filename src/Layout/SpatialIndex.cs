/*
 * Keeps a spatial index of the entity manager's T0 entities, storing each as a 2D area projected
 * from its bounding box through the camera view matrix. Entities arrive through the manager's
 * update and removal callbacks. An unseen entity is inserted and gets an index id, while a known
 * one is queued as dirty and re-projected only when FlushDirtyEntities runs. The itemIds map links
 * each item to its id, and RemoveItem and UpdateItem both look the id up there. Dispose detaches
 * from the manager.
 */
using Components;
using Game.Terrain;
using Protocols;
using Rendering;
using Scripting;
using System.Collections.Generic;

namespace Layout
{
	public class SpatialIndex<T0> : IRenderPass, System.IDisposable where T0 : class, IRenderVisitor
	{
		private readonly EntityManager entityManager;

		/// <summary>
		/// This is a set, so an entity reported several times before a flush is updated only once.
		/// </summary>
		private System.Collections.Generic.HashSet<T0> dirtyItems = new System.Collections.Generic.HashSet<T0>();

		private App.Contracts.SpatialIndex<T0> index;

		/// <summary>
		/// An item is in the index exactly when it has an entry here, holding the id that Insert
		/// returned.
		/// </summary>
		private System.Collections.Generic.Dictionary<T0, int> itemIds;

		private System.Action<T0> itemAdded;

		private System.Action<T0> itemRemoved;

		/// <summary>
		/// Captured once in the constructor, so every later ToArea call projects with this same
		/// matrix.
		/// </summary>
		private Microsoft.Xna.Framework.Matrix viewMatrix;

		private bool isUpdating;

		public void AddItemAddedHandler(System.Action<T0> handler)
		{
			// Lock-free subscribe: the handler is combined with the last value read and published
			// only if the field still holds that value. If another thread changed it meanwhile,
			// CompareExchange returns the newer value and the loop retries from there.
			System.Action<T0> current = this.itemAdded;
			System.Action<T0> previous;
			do
			{
				previous = current;
				System.Action<T0> combined = (System.Action<T0>)System.Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange<System.Action<T0>>(ref this.itemAdded, combined, previous);
			}
			while (current != previous);
		}

		public void RemoveItemAddedHandler(System.Action<T0> handler)
		{
			System.Action<T0> current = this.itemAdded;
			System.Action<T0> previous;
			do
			{
				previous = current;
				System.Action<T0> combined = (System.Action<T0>)System.Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange<System.Action<T0>>(ref this.itemAdded, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Same retry loop as AddItemAddedHandler, applied to the removed-item handlers; the two
		/// Remove methods use Delegate.Remove instead of Combine.
		/// </summary>
		public void AddItemRemovedHandler(System.Action<T0> handler)
		{
			System.Action<T0> current = this.itemRemoved;
			System.Action<T0> previous;
			do
			{
				previous = current;
				System.Action<T0> combined = (System.Action<T0>)System.Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange<System.Action<T0>>(ref this.itemRemoved, combined, previous);
			}
			while (current != previous);
		}

		public void RemoveItemRemovedHandler(System.Action<T0> handler)
		{
			System.Action<T0> current = this.itemRemoved;
			System.Action<T0> previous;
			do
			{
				previous = current;
				System.Action<T0> combined = (System.Action<T0>)System.Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange<System.Action<T0>>(ref this.itemRemoved, combined, previous);
			}
			while (current != previous);
		}

		public SpatialIndex(EntityManager manager)
		{
			this.entityManager = manager;
			// Added entities are indexed through the update subscription; an entity seen again is
			// marked dirty rather than added a second time.
			this.entityManager.SubscribeUpdated(new System.Action<Context>(this.OnEntityAdded));
			this.entityManager.SubscribeRemoved(new System.Action<Context>(this.OnEntityRemoved));
			this.itemIds = new System.Collections.Generic.Dictionary<T0, int>(IdentityComparer<T0>.Instance);
			this.index = new App.Contracts.SpatialIndex<T0>();
			this.dirtyItems = new System.Collections.Generic.HashSet<T0>();
			this.viewMatrix = GameContext.GetCurrent().GetViewManager().Camera.GetViewMatrix();
			// Must run after itemIds is created, because OnEntityAdded looks up every existing
			// entity in it.
			this.Rebuild();
		}

		/// <summary>
		/// Entities whose Removed flag is set are skipped, yet the whole set is still cleared, so they
		/// are not retried on the next flush.
		/// </summary>
		public void FlushDirtyEntities()
		{
			using (System.Collections.Generic.HashSet<T0>.Enumerator enumerator = this.dirtyItems.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					T0 item = enumerator.Current;
					if (!(item as Context).Removed)
					{
						this.UpdateItem(item);
					}
				}
			}
			// Cleared after the loop, because changing a HashSet while enumerating it throws.
			this.dirtyItems.Clear();
		}

		public void QueryMatching(System.Func<T0, bool> predicate, ref App.Contracts.AreaQuery area)
		{
			this.index.Filter(predicate, ref area);
		}

		public bool IsMatchingType(Context entity)
		{
			return entity is T0;
		}

		private void OnEntityAdded(Context entity)
		{
			if (this.IsMatchingType(entity))
			{
				if (this.itemIds.ContainsKey(entity as T0))
				{
					this.dirtyItems.Add(entity as T0);
				}
				else
				{
					this.AddItem(entity as T0);
				}
			}
		}

		private void OnEntityRemoved(Context entity)
		{
			// Entities of another type, or ones never indexed, are ignored.
			if (entity is T0 && this.itemIds.ContainsKey(entity as T0))
			{
				this.RemoveItem(entity as T0);
			}
		}

		private App.Contracts.AreaQuery ToArea(Microsoft.Xna.Framework.BoundingBox bounds)
		{
			// Transforms two opposite corners and builds the area from their X and Y. With an
			// identity view and bounds (0,0,0)-(4,2,1), first is (4,0,0) and second is (0,2,1),
			// giving an area from (0,0) to (4,2).
			Microsoft.Xna.Framework.Vector3 size = bounds.Max - bounds.Min;
			Microsoft.Xna.Framework.Vector3 first = Microsoft.Xna.Framework.Vector3.Transform(bounds.Min + new Microsoft.Xna.Framework.Vector3(size.X, 0f, 0f), this.viewMatrix);
			Microsoft.Xna.Framework.Vector3 second = Microsoft.Xna.Framework.Vector3.Transform(bounds.Max - new Microsoft.Xna.Framework.Vector3(size.X, 0f, 0f), this.viewMatrix);
			return new App.Contracts.AreaQuery(new Microsoft.Xna.Framework.Vector2(second.X, first.Y), new Microsoft.Xna.Framework.Vector2(first.X, second.Y));
		}

		private void RemoveItem(T0 item)
		{
			// The id is read before its map entry is removed. Dropping the item from dirtyItems
			// keeps a later flush from reaching UpdateItem, whose itemIds lookup would throw for
			// it.
			this.index.Remove(this.itemIds[item]);
			this.itemIds.Remove(item);
			item.RemoveListener(this);
			this.dirtyItems.Remove(item);
		}

		private void AddItem(T0 item)
		{
			App.Contracts.AreaQuery area = this.ToArea(item.GetBounds());
			int id = this.index.Insert(ref area, item);
			this.itemIds.Add(item, id);
			item.AddListener(this);
		}

		public void TrackDirty(Context entity)
		{
			this.dirtyItems.Add(entity as T0);
		}

		private void UpdateItem(T0 item)
		{
			this.isUpdating = true;
			App.Contracts.AreaQuery area = this.ToArea(item.GetBounds());
			// Non-physics items report zero motion; a PhysicsBody passes the X and Y of its last
			// step, and its Z is dropped.
			Microsoft.Xna.Framework.Vector2 motion = Microsoft.Xna.Framework.Vector2.Zero;
			if (item is PhysicsBody)
			{
				Microsoft.Xna.Framework.Vector3 step = (item as PhysicsBody).LastStep;
				motion.X = step.X;
				motion.Y = step.Y;
			}
			this.index.Update(this.itemIds[item], ref area, motion);
			this.isUpdating = false;
		}

		public void Dispose()
		{
			// New delegate instances still unsubscribe, because delegates compare equal by target
			// and method.
			this.entityManager.UnsubscribeUpdated(new System.Action<Context>(this.OnEntityAdded));
			this.entityManager.UnsubscribeRemoved(new System.Action<Context>(this.OnEntityRemoved));
		}

		private void Rebuild()
		{
			this.index = new App.Contracts.SpatialIndex<T0>();
			foreach (Context entity in this.entityManager.Entities)
			{
				this.OnEntityAdded(entity);
			}
		}
	}
}
