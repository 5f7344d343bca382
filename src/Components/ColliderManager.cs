/*
 * Keeps a spatial index of the session's entities that have a collider. Attach(GameSession)
 * creates the handle map and index, so it must run before any entity is attached. Attaching an
 * entity inserts its collider bounds, records the returned handle and makes this manager the
 * entity's controller. OnItemAdded does the reverse: it drops the index entry, the handle and any
 * queued update. Attach(Context) queues entities whose bounds changed, and Present reindexes the
 * whole queue once per pass, while Filter and Score pass queries straight to the index.
 */
using System;
using System.Collections.Generic;
using App.Contracts;
using Game.Terrain;
using Microsoft.Xna.Framework;
using Support;
using Protocols;
using Scripting;
using Interop2;
using Layout;
using Presentation;
using GameSession = Scripting.GameSession;

namespace Components
{
    public class ColliderManager : SingleCollectionComponent<IEntity>, ISelector, IPresentationPass, ISession, IDisposable
    {
        /// <summary>
        /// Created in Attach(GameSession); the entity-level methods assume it already exists.
        /// </summary>
        private App.Contracts.SpatialIndex<IEntity> index;

        /// <summary>
        /// Holds the handle that index.Insert returned for each entity, keyed by reference
        /// identity. Reindex and removal look entities up here.
        /// </summary>
        private Dictionary<IEntity, int> handles;

        /// <summary>
        /// True only while Present walks the pending set. Attach(Context) checks it so nothing is
        /// added to the set during its foreach, since changing a HashSet while it is enumerated
        /// throws.
        /// </summary>
        private bool updating;

        /// <summary>
        /// Identity set, so an entity queued several times in one pass is reindexed only once.
        /// </summary>
        private HashSet<IEntity> pending = new HashSet<IEntity>(IdentityComparer<IEntity>.Instance);

        public ColliderManager()
            : base(true)
        {
        }

        public override void Attach(GameSession session)
        {
            base.Attach(session);
            handles = new Dictionary<IEntity, int>(IdentityComparer<IEntity>.Instance);
            index = new App.Contracts.SpatialIndex<IEntity>();
        }

        protected override void Attach(IEntity entity)
        {
            if (entity.Collider() != null)
            {
                AreaQuery area = entity.Collider().GetBounds(entity);
                int handle = index.Insert(ref area, entity);
                handles[entity] = handle;
                // Only logs when another shape already owns the entity; the entity is still
                // indexed and handed to this manager on the next line.
                if (entity.Shape() != null && entity.Shape() != this)
                {
                    Log.Write("Only one collider allowed entity has two", Log.LogLevel.Error);
                }
                entity.Controller(this);
            }
        }

        protected override void OnItemAdded(IEntity entity)
        {
            // Only entities that were indexed have a handle. The controller link is cleared only
            // when it still points to this manager.
            if (handles.ContainsKey(entity))
            {
                index.Remove(handles[entity]);
                handles.Remove(entity);
                if (entity.Shape() == this)
                {
                    entity.Controller((ColliderManager)null);
                }
            }
            // Also drops a queued update, because Reindex would otherwise look up a handle that
            // was just removed.
            pending.Remove(entity);
        }

        public void Filter(Func<IEntity, bool> predicate, ref AreaQuery area)
        {
            index.Filter(predicate, ref area);
        }

        public void Score(Func<GlyphLayout, IEntity, float> scorer, ref GlyphLayout layout)
        {
            index.Score(scorer, ref layout);
        }

        public void Attach(Context context)
        {
            // Entities without a collider are never queued.
            if (!updating && (context as IEntity).Collider() != null)
            {
                pending.Add(context as IEntity);
            }
        }

        public void Present(GameTime gameTime, GameTime elapsed)
        {
            updating = true;
            foreach (IEntity entity in pending)
            {
                Reindex(entity);
            }
            pending.Clear();
            updating = false;
        }

        /// <summary>
        /// Recomputes the bounds and passes the last physics step as the movement hint. For
        /// example, a PhysicsBody with LastStep (2, -1, 5) gives step (2, -1), because Z is
        /// dropped. Any other entity passes Vector2.Zero.
        /// </summary>
        private void Reindex(IEntity entity)
        {
            AreaQuery area = entity.Collider().GetBounds(entity);
            Microsoft.Xna.Framework.Vector2 step = Microsoft.Xna.Framework.Vector2.Zero;
            if (entity as PhysicsBody != null)
            {
                Microsoft.Xna.Framework.Vector3 lastStep = (entity as PhysicsBody).LastStep;
                step.X = lastStep.X;
                step.Y = lastStep.Y;
            }
            index.Update(handles[entity], ref area, step);
        }
    }
}
