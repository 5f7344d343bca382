/*
 * Keeps a set of entities that pass a Filter, updated from the entity manager's update and removal
 * events, and raises Added and Removed when the set changes.
 */
using System;
using System.Collections.Generic;
using Components;
using Rendering;

namespace Scripting
{
	internal class ItemTracker : IDisposable
	{
		private readonly HashSet<Context> items;
		private readonly EntityManager entityManager;
		private readonly Filter filter;
		/// <summary>
		/// Items rebuilds the set from every manager entity when this is true, and both the
		/// constructor and Rebuild leave it false.
		/// </summary>
		private bool dirty;
		public ICollection<Context> Items
		{
			get
			{
				if (dirty)
				{
					Rebuild();
				}
				return items;
			}
		}
		private void Rebuild()
		{
			// Clearing first means every matching entity is added again during the rebuild and
			// raises Added once more.
			items.Clear();
			foreach (Context item in entityManager.Entities)
			{
				OnEntityUpdated(item);
			}
			dirty = false;
		}
		public event Action<Context> Removed;
		public event Action<Context> Added;
		internal ItemTracker(EntityManager manager, Filter itemFilter)
		{
			entityManager = manager;
			filter = itemFilter;
			items = new HashSet<Context>(IdentityComparer<Context>.Instance);
			dirty = false;
			entityManager.SubscribeUpdated(OnEntityUpdated);
			entityManager.SubscribeRemoved(OnEntityRemoved);
		}
		public bool Matches(Context entity)
		{
			return filter.Matches(entity);
		}
		private void OnEntityUpdated(Context entity)
		{
			if (Matches(entity))
			{
				// Adding an entity that is already tracked leaves the set unchanged and raises
				// nothing.
				Track(entity);
			}
		}
		/// <summary>
		/// Only removal from the manager untracks an entity, so an updated entity that stops
		/// matching stays in the set.
		/// </summary>
		private void OnEntityRemoved(Context entity)
		{
			if (items.Contains(entity))
			{
				Untrack(entity);
			}
		}
		private void Untrack(Context entity)
		{
			items.Remove(entity);
			Removed?.Invoke(entity);
		}
		private void Track(Context entity)
		{
			if (items.Add(entity))
			{
				Added?.Invoke(entity);
			}
		}
		public void Dispose()
		{
			entityManager.UnsubscribeUpdated(OnEntityUpdated);
			entityManager.UnsubscribeRemoved(OnEntityRemoved);
		}
	}
}
