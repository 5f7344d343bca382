/*
 * Base classes that keep live sets of session entities, through two typed filters, one typed
 * filter or a tracker built from a Filter. Attach must run first: it stores the session, builds
 * the filters or tracker and subscribes the virtual hooks, which Dispose unsubscribes again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Scripting;
using Rendering;

namespace Presentation
{
	/// <summary>
	/// Subclasses override the hooks: Attach(T0) and Attach(T1) run when an item enters a filter,
	/// and OnFirstAdded and OnSecondAdded run when an item leaves one.
	/// </summary>
	public abstract class DualCollectionComponent<T0, T1> : ISession, IDisposable where T0 : class where T1 : class
	{
		private EntityFilter<T0> firstFilter;
		private EntityFilter<T1> secondFilter;
		private GameSession session;
		protected DualCollectionComponent()
		{
		}
		/// <summary>
		/// The null checks let Dispose run before Attach, and it removes each handler with the same
		/// method group Attach subscribed before disposing both filters.
		/// </summary>
		public void Dispose()
		{
			if (firstFilter != null)
			{
				firstFilter.UnsubscribeAdded(Attach);
				firstFilter.UnsubscribeRemoved(OnFirstAdded);
				firstFilter.Dispose();
			}
			if (secondFilter != null)
			{
				secondFilter.UnsubscribeAdded(Attach);
				secondFilter.UnsubscribeRemoved(OnSecondAdded);
				secondFilter.Dispose();
			}
		}
		protected virtual void Attach(T0 item)
		{
		}
		protected virtual void OnFirstAdded(T0 item)
		{
		}
		protected virtual void Attach(T1 item)
		{
		}
		protected virtual void OnSecondAdded(T1 item)
		{
		}
		public ICollection<T0> FirstItems
		{
			get
			{
				return firstFilter.Items;
			}
		}
		public ICollection<T1> SecondItems
		{
			get
			{
				return secondFilter.Items;
			}
		}
		/// <summary>
		/// The method group Attach picks the T0 or T1 overload from the delegate type each filter
		/// expects.
		/// </summary>
		public virtual void Attach(GameSession gameSession)
		{
			session = gameSession;
			firstFilter = new EntityFilter<T0>(session.GetEntityManager(), false, false);
			secondFilter = new EntityFilter<T1>(session.GetEntityManager(), false, false);
			firstFilter.SubscribeAdded(Attach);
			firstFilter.SubscribeRemoved(OnFirstAdded);
			secondFilter.SubscribeAdded(Attach);
			secondFilter.SubscribeRemoved(OnSecondAdded);
		}
		public virtual IEnumerable Enumerate()
		{
			return Enumerable.Empty<object>();
		}
		/// <summary>
		/// This, Register and Lookup forward to the stored session, so they need Attach to have
		/// run.
		/// </summary>
		protected void Release(int id)
		{
			session.MarkForRemoval(id, false);
		}
		protected void Register(Context entity)
		{
			session.Add(entity);
		}
		protected Context Lookup(int id)
		{
			return session.GetEntity(id);
		}
	}
	/// <summary>
	/// Same pattern for one entity type, where the flag given to the constructor becomes the second
	/// EntityFilter argument.
	/// </summary>
	public abstract class SingleCollectionComponent<T0> : ISession, IDisposable where T0 : class
	{
		private readonly bool filterFlag;
		private EntityFilter<T0> itemFilter;
		private GameSession session;
		protected SingleCollectionComponent(bool flag)
		{
			filterFlag = flag;
		}
		public virtual void Dispose()
		{
			if (itemFilter != null)
			{
				itemFilter.UnsubscribeAdded(Attach);
				itemFilter.UnsubscribeRemoved(OnItemAdded);
			}
		}
		protected virtual void Attach(T0 item)
		{
		}
		protected virtual void OnItemAdded(T0 item)
		{
		}
		public ICollection<T0> Items
		{
			get
			{
				return itemFilter.Items;
			}
		}
		public virtual void Attach(GameSession gameSession)
		{
			session = gameSession;
			itemFilter = new EntityFilter<T0>(session.GetEntityManager(), filterFlag, false);
			itemFilter.SubscribeAdded(Attach);
			itemFilter.SubscribeRemoved(OnItemAdded);
		}
		/// <summary>
		/// Unlike the other two bases, this yields the component itself as its only object.
		/// </summary>
		public virtual IEnumerable Enumerate()
		{
			yield return this;
		}
		protected void Release(int id)
		{
			session.MarkForRemoval(id, false);
		}
		/// <summary>
		/// This overload takes a Context and adds it to the session, unlike the hook overload that
		/// takes T0.
		/// </summary>
		protected void Attach(Context entity)
		{
			session.Add(entity);
		}
		protected Context Lookup(int id)
		{
			return session.GetEntity(id);
		}
	}
	/// <summary>
	/// Tracks entities through an ItemTracker built from the Filter given at construction, and also
	/// hears every update and removal the entity manager reports.
	/// </summary>
	public abstract class ItemTrackingComponent : ISession, IDisposable
	{
		private readonly Filter filter;
		private ItemTracker tracker;
		private GameSession session;
		protected ItemTrackingComponent(Filter itemFilter)
		{
			filter = itemFilter;
		}
		public void Dispose()
		{
			if (session != null)
			{
				session.GetEntityManager().UnsubscribeUpdated(OnItemAdded);
				session.GetEntityManager().UnsubscribeRemoved(OnItemRemoved);
			}
			if (tracker != null)
			{
				tracker.Added -= OnTrackedAdded;
				tracker.Removed -= OnTrackedRemoved;
			}
		}
		public virtual IEnumerable Enumerate()
		{
			return Enumerable.Empty<object>();
		}
		/// <summary>
		/// Called for every entity update from the manager, whether or not it matches the filter,
		/// while OnTrackedAdded fires only when the tracker newly includes an entity.
		/// </summary>
		protected virtual void OnItemAdded(Context entity)
		{
		}
		protected virtual void OnItemRemoved(Context entity)
		{
		}
		protected virtual void OnTrackedAdded(Context entity)
		{
		}
		protected virtual void OnTrackedRemoved(Context entity)
		{
		}
		public ICollection<Context> TrackedItems
		{
			get
			{
				return tracker.Items;
			}
		}
		public virtual void Attach(GameSession gameSession)
		{
			session = gameSession;
			tracker = new ItemTracker(session.GetEntityManager(), filter);
			session.GetEntityManager().SubscribeUpdated(OnItemAdded);
			session.GetEntityManager().SubscribeRemoved(OnItemRemoved);
			tracker.Added += OnTrackedAdded;
			tracker.Removed += OnTrackedRemoved;
		}
		protected void Release(int id)
		{
			session.MarkForRemoval(id, false);
		}
		protected void Register(Context entity)
		{
			session.Add(entity);
		}
		protected Context Lookup(int id)
		{
			return session.GetEntity(id);
		}
	}
}
