/*
 * Applies one reused UpdateContext to every tracked IMovement on each presentation pass. It first
 * fills the context with the frame's times, the first ValueStore (or the shared DefaultEnvironment
 * when there is none) and the first TrackMap, then skips items whose Context is inactive or
 * asleep.
 */
using System.Linq;
using Layout;
using Presentation;
using Scripting;
using Statistics;

namespace Entities
{
    public class EntityUpdater : SingleCollectionComponent<IMovement>, IPresentationPass
    {
        private UpdateContext context;
        private EntityFilter<TrackMap> maps;
        private EntityFilter<ValueStore> stores;

        public EntityUpdater() : base(false)
        {
        }


        public override void Attach(GameSession gameSession)
        {
            base.Attach(gameSession);
            context = new UpdateContext();
            maps = new EntityFilter<TrackMap>(gameSession.GetEntityManager());
            stores = new EntityFilter<ValueStore>(gameSession.GetEntityManager());
        }

        public void Present(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.GameTime elapsedTime)
        {
            context.PreviousTime = elapsedTime;
            context.Time = gameTime;
            if (stores.Items.Count == 0)
            {
                context.Screen = DefaultEnvironment;
            }
            else
            {
                context.Screen = stores.Items.First();
            }

            // With no map present, Input keeps whatever map an earlier pass stored, because the
            // same context object is reused.
            if (maps.Items.Count > 0)
            {
                context.Input = maps.Items.First();
            }

            foreach (var item in Items)
            {
                // Every item is expected to also be a Context; any other item gives null here.
                var entity = item as Context;
                if (entity.IsActive && !entity.IsAsleep)
                {
                    item.Apply(context);
                }
            }
        }


        /// <summary>
        /// Shared fallback store, also used by OrderedUpdateSystem when no ValueStore entity
        /// exists.
        /// </summary>
        public static ValueStore DefaultEnvironment = new ValueStore();
    }
}
