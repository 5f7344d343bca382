using System.Collections.Generic;
using System.Linq;
using Layout;
using Presentation;
using Scripting;
using Statistics;

namespace Entities
{
    public class OrderedUpdateSystem : SingleCollectionComponent<IScalable>, IPresentationPass
    {
        private readonly List<IScalable> pendingItems = new List<IScalable>();
        private UpdateContext context;
        private EntityFilter<TrackMap> maps;
        private EntityFilter<ValueStore> stores;
        private readonly bool handled;

        public OrderedUpdateSystem(bool markHandled) : base(true)
        {
            handled = markHandled;
        }


        public override void Attach(GameSession gameSession)
        {
            base.Attach(gameSession);
            context = new UpdateContext();
            maps = new EntityFilter<TrackMap>(gameSession.GetEntityManager());
            stores = new EntityFilter<ValueStore>(gameSession.GetEntityManager());
        }

        /// <summary>
        /// Items are only queued here; they are processed in the next Update that finds a TrackMap.
        /// </summary>
        protected override void Attach(IScalable item)
        {
            pendingItems.Add(item);
        }

        protected override void OnItemAdded(IScalable item)
        {
        }

        public void Present(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.GameTime elapsedTime)
        {
            // Without a TrackMap the queue is kept, so items wait until a map exists.
            if (maps.Items.Count == 0)
            {
                return;
            }

            context.Handled = handled;
            context.PreviousTime = elapsedTime;
            context.Time = gameTime;
            context.Input = maps.Items.First();
            if (stores.Items.Count > 0)
            {
                context.Screen = stores.Items.First();
            }
            else
            {
                context.Screen = EntityUpdater.DefaultEnvironment;
            }

            // Items are resized in ascending Scale order; OrderBy is stable, so equal scales keep
            // their arrival order. Each item runs once, then the queue is emptied.
            var ordered = pendingItems.OrderBy(item => item.Scale()).ToList();
            pendingItems.Clear();
            foreach (var item in ordered)
            {
                item.Resize(context);
            }
        }
    }
}
