/*
 * Keeps a live collection of the manager's entities that are of type T0, updated from the
 * manager's events. The constructor subscribes either to EntityAdded or, by default, to
 * EntityUpdated, so a match is picked up either at Add or at the next Present. Removals always
 * come from EntityRemoved, and ItemAdded and ItemRemoved are raised again for this filter's
 * listeners. Dispose detaches these handlers from the manager.
 */
using System;
using System.Collections.Generic;
using Components;

namespace Scripting
{
    public class EntityFilter<T0> : IDisposable where T0 : class
    {
        private readonly EntityManager _manager;
        
        private readonly ICollection<T0> _items;

        private readonly bool _trackOnAdd;
        
        private event Action<T0> ItemRemoved;

        private event Action<T0> ItemAdded;

        public void SubscribeRemoved(Action<T0> handler)
        {
            ItemRemoved += handler;
        }

        public void UnsubscribeRemoved(Action<T0> handler)
        {
            ItemRemoved -= handler;
        }

        public void SubscribeAdded(Action<T0> handler)
        {
            ItemAdded += handler;
        }

        public void UnsubscribeAdded(Action<T0> handler)
        {
            ItemAdded -= handler;
        }

        public EntityFilter(EntityManager manager, bool trackOnAdd = false, bool keepOrder = false)
        {
            _manager = manager;

            // With keepOrder, items are kept in a List in arrival order. Otherwise a HashSet using
            // IdentityComparer<T0>.Instance holds them with no order.
            if (keepOrder)
            {
                _items = new List<T0>();
            }
            else
            {
                _items = new HashSet<T0>(IdentityComparer<T0>.Instance);
            }

            _trackOnAdd = trackOnAdd;
            if (trackOnAdd)
            {
                _manager.SubscribeAdded(OnEntityAdded);
            }
            else
            {
                _manager.SubscribeUpdated(OnEntityAdded);
            }
            
            _manager.SubscribeRemoved(OnEntityRemoved);
        }
        
        public bool Matches(Context entity)
        {
            return entity is T0;
        }


        private void OnEntityAdded(Context entity)
        {
            if (Matches(entity))
            {
                AddItem(entity as T0);
            }
        }

        private void OnEntityRemoved(Context entity)
        {
            // ItemRemoved fires only for items this filter actually holds.
            if (entity is T0 && _items.Contains(entity as T0))
            {
                RemoveItem(entity as T0);
            }
        }

        private void RemoveItem(T0 item)
        {
            _items.Remove(item);
            ItemRemoved?.Invoke(item);
        }

        private void AddItem(T0 item)
        {
            _items.Add(item);
            ItemAdded?.Invoke(item);
        }

        public void Dispose()
        {
            // _trackOnAdd selects the same manager event the constructor subscribed to, so the
            // matching handler is removed.
            if (_trackOnAdd)
            {
                _manager.UnsubscribeAdded(OnEntityAdded);
            }
            else
            {
                _manager.UnsubscribeUpdated(OnEntityAdded);
            }
            
            
            _manager.UnsubscribeRemoved(OnEntityRemoved);
        }
        
        public ICollection<T0> Items
        {
            get { return _items; }
        }

        public List<T0> ToList
        {
            // With keepOrder this returns the stored list itself, so changing it changes the
            // filter. Otherwise it returns a new copy.
            get { return _items as List<T0> ?? new List<T0>(_items); }
        }

        public void Refresh()
        {
            // Refresh raises ItemAdded again for every match but raises no ItemRemoved for the
            // items it clears.
            _items.Clear();
            foreach (var entity in _manager.Entities)
            {
                OnEntityAdded(entity);
            }
        }
    }
}
