/*
 * Keeps a registry of Context entities keyed by EntityId, reports them to listeners and removes
 * them in deferred batches. Add stores an entity, lists its id in ActiveIds, raises EntityAdded
 * and then attaches the entity with the selector taken from the session. Removal requests only
 * queue the id. Present first raises EntityUpdated for each id added since the last pass, then
 * drains the queue, destroying and dropping each entity and raising EntityRemoved, and finally
 * clears ActiveIds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Contracts;
using Gameplay;
using Microsoft.Xna.Framework;
using Presentation;
using Protocols;
using Scripting;
using Statistics;
using GameSession = Scripting.GameSession;

namespace Components
{
    #region Class

    public class EntityManager : IPresentationPass, ISession, IDisposable
    {
        private const int InitialCapacity = 128;

        /// <summary>
        /// Ids added since the last Present. Present raises EntityUpdated once for each and then
        /// clears the list, so an entity is reported as updated only on the first pass after it is
        /// added.
        /// </summary>
        public readonly List<int> ActiveIds;

        /// <summary>
        /// Ids waiting for Present to remove them, in request order. _pendingRemoval mirrors this
        /// queue so an id is queued at most once.
        /// </summary>
        private readonly Queue<int> _removalQueue;
        
        private int _activeCount;
        
        private readonly IntKeyedMap<Context> _entities;

        private readonly HashSet<int> _pendingRemoval;

        private ISelector _selector;

        #endregion

        #region Values

        private event Action<Context> EntityUpdated;

        private event Action<Context> EntityAdded;

        private event Action<Context> EntityRemoved;

        public int EntityCount
        {
            get { return _entities.GetCount(); }
        }

        public IEnumerable<Context> Entities
        {
            get { return _entities.GetValues(); }
        }

        /// <summary>
        /// Raised by one for each id Present reports and lowered by one for each entity Present
        /// drops from the map. Dispose resets it to zero.
        /// </summary>
        public int ActiveCount
        {
            get { return _activeCount; }
            private set { _activeCount = value; }
        }

        public void SubscribeUpdated(Action<Context> handler)
        {
            EntityUpdated += handler;
        }

        public void UnsubscribeUpdated(Action<Context> handler)
        {
            EntityUpdated -= handler;
        }

        public void SubscribeAdded(Action<Context> handler)
        {
            EntityAdded += handler;
        }

        public void UnsubscribeAdded(Action<Context> handler)
        {
            EntityAdded -= handler;
        }

        public void SubscribeRemoved(Action<Context> handler)
        {
            EntityRemoved += handler;
        }

        public void UnsubscribeRemoved(Action<Context> handler)
        {
            EntityRemoved -= handler;
        }

        #endregion

        #region Constructors

        public EntityManager()
        {
            ActiveIds = new List<int>(InitialCapacity);
            _removalQueue = new Queue<int>(InitialCapacity);
            _entities = new IntKeyedMap<Context>(InitialCapacity);
            _pendingRemoval = new HashSet<int>();
        }

        #endregion

        #region Functions

        public void Add(Context entity, bool activate = true)
        {
            if (entity.Removed || entity.Removed)
            {
                return;
            }

            int id = entity.EntityId;

            // An id already stored is ignored, so adding it twice neither lists it again nor
            // raises EntityAdded.
            if (_entities.ContainsKey(id))
            {
                return;
            }

            _entities.Add(id, entity);

            ActiveIds.Add(id);
            

            if (entity is Worker)
            {
                Console.WriteLine("added char " + entity.EntityId);
            }

            // Listeners are told before entity.Attach runs, so a handler sees the entity before
            // its own setup has run.
            EntityAdded?.Invoke(entity);
            
            // _selector stays null until Attach(GameSession) runs, so entities added before that
            // get a null selector.
            entity.Attach(this, _selector, activate);
        }

        /// <summary>
        /// Yields the manager and its three collections, then everything each stored entity yields
        /// from its own Enumerate.
        /// </summary>
        public virtual IEnumerable Enumerate()
        {
            yield return this;
            yield return _entities;
            yield return ActiveIds;
            yield return _removalQueue;

            // The enumerator is disposed in finally, so it is released even when the caller stops
            // iterating early.
            IntKeyedMap<Context>.Enumerator2 entries = _entities.GetEnumerator2();
            try
            {
                while (entries.MoveNext())
                {
                    foreach (object item in entries.Current.Value.Enumerate())
                    {
                        yield return item;
                    }
                }
            }
            finally
            {
                entries.Dispose();
            }
        }
        
        public void Attach(GameSession session)
        {
            _selector = session.GetSelector();
        }

        public void MarkForRemoval(int id, bool releaseNow)
        {
            // An id already queued is skipped, so each id sits in _removalQueue at most once until
            // Present dequeues it.
            if (_pendingRemoval.Contains(id))
            {
                return;
            }

            if (!_entities.ContainsKey(id) && !ActiveIds.Contains(id))
            {
                return;
            }

            _removalQueue.Enqueue(id);

            _pendingRemoval.Add(id);

            // With releaseNow the entity is destroyed at once, but it stays in the map until the
            // next Present removes it.
            if (_entities.ContainsKey(id) & releaseNow)
            {
                _entities[id].Destroy();
            }
        }

        public void Remove(Context entity, bool releaseNow)
        {
            MarkForRemoval(entity.EntityId, releaseNow);
        }

        public bool Contains(int id)
        {
            return _entities.ContainsKey(id);
        }

        public bool IsMarkedForRemoval(int id)
        {
            return _pendingRemoval.Contains(id);
        }

        public Context GetEntity(int id)
        {
            return _entities[id];
        }

        public Context TryGetEntity(int id)
        {
            if (_entities.TryGetValue(id, out var entity))
            {
                return entity;
            }

            return null;
        }
        
        /// <summary>
        /// Returns the first stored entity that is a T, in the map's value order, or null when
        /// there is none.
        /// </summary>
        public T GetFirst<T>() where T : class
        {
            foreach (Context entity in _entities.GetValues())
            {
                if (entity is T)
                {
                    return entity as T;
                }
            }
            return null;
        }
        
        public IEnumerable<T> EnumerateOfType<T>() where T : class
        {
            foreach (var entity in _entities.GetValues())
            {
                if (!(entity is T))
                {
                    continue;
                }
                yield return entity as T;
            }
        }

        public void Present(GameTime gameTime = null, GameTime realTime = null)
        {
            // ActiveIds is read by index, so ids appended by an EntityUpdated handler during this
            // loop are reported in the same pass.
            for (int index = 0; index < ActiveIds.Count; index++)
            {
                int id = ActiveIds[index];

                // TickScreen runs after every 1000th id: index 999 is the 1000th, and index 1999
                // is the 2000th.
                if ((index + 1) % 1000 == 0)
                {
                    GameApp.TickScreen();
                }

                int count = ActiveCount;

                ActiveCount = count + 1;

                EntityUpdated?.Invoke(GetEntity(id));
            }

            int processed = 0;
            // Removal runs after all updates, so listeners still see entities that were queued for
            // removal during this pass.
            while (_removalQueue.Count > 0)
            {
                processed++;
                if (processed % 1000 == 0)
                {
                    GameApp.TickScreen();
                }

                int removedId = _removalQueue.Dequeue();


                // The id leaves _pendingRemoval as soon as it is dequeued, so it can be queued
                // again even if its entity is not found.
                _pendingRemoval.Remove(removedId);

                if (!_entities.ContainsKey(removedId))
                {
                    Log.Write("failed to remove non existing entity of id " + removedId, Log.LogLevel.Info);
                    // An id missing from the map ends the drain loop. Ids still queued stay in
                    // both the queue and _pendingRemoval until the next Present.
                    break;
                }

                Context entity = _entities[removedId];

                // Destroy is skipped for entities whose Removed flag is already set.
                if (!entity.Removed)
                {
                    entity.Destroy();
                }

                if (_entities.ContainsKey(entity.EntityId))
                {
                    _entities.Remove(entity.EntityId);
                    int remaining = ActiveCount;
                    ActiveCount = remaining - 1;
                }
                else
                {
                    Log.Write("Tried to remove entity that is not in the entityBag", Log.LogLevel.Info);
                }

                // EntityRemoved is raised after the entity has left the map, so a handler's lookup
                // by its id no longer finds it.
                EntityRemoved?.Invoke(entity);
            }


            ActiveIds.Clear();
        }

        public void RemoveAll()
        {
            // Remove with releaseNow false only queues ids, so the map is not changed while it is
            // iterated. The entities leave it on the next Present.
            foreach (var entity in _entities.GetValues())
            {
                if (entity != null && !entity.Removed)
                {
                    Remove(entity, false);
                }
            }
        }

        public void RemoveAllOfType<T>() where T : Context
        {
            foreach (var entity in _entities.GetValues())
            {
                if (entity != null && entity is T && !entity.Removed)
                {
                    Remove(entity, false);
                }
            }
        }
        
        public void Dispose()
        {
            // Destroys every entity not yet marked Removed, then empties all collections directly
            // without raising EntityRemoved. Subscribed handlers stay attached.
            foreach (var entity in _entities.GetValues())
            {
                if (entity != null && !entity.Removed)
                {
                    entity.Destroy();
                }
            }


            while (_removalQueue.Count > 0)
            {
                int id = _removalQueue.Dequeue();

                if (!_entities.ContainsKey(id))
                {
                    Log.Write("failed to remove non existing entity of id " + id, Log.LogLevel.Info);
                    continue;
                }

                _entities.TryGetValue(id, out _);
            }
            
            ActiveCount = 0;
            
            _entities.Clear();
            ActiveIds.Clear();
            _removalQueue.Clear();
            _pendingRemoval.Clear();
        }

        #endregion
    }
}
