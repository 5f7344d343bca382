/*
 * Places one Crate for a model name at a given position and then removes itself. The name and
 * position are public fields, replicated at Low priority through two senders that write the fields
 * directly. On the first update, only the local authority creates the crate, and only if the name
 * resolves to some loaded resource. Every instance is destroyed after that single update.
 */
using Support;
using Protocols;
using Callbacks;
using Scripting;
using Interop2;
using Profiles;
using Layout;
using Presentation;
using Statistics;
using Wagons2;

namespace Components
{
    public sealed class PropSpawner : Context, IScalable, Scripting.IUpdatable
    {
        public Sender SyncedModelName;

        public Sender SyncedPosition;

        public Microsoft.Xna.Framework.Vector3 Position;

        public string ModelName;

        public int Scale()
        {
            return 0;
        }

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(SyncedPosition, SyncedModelName, Slot);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Unlike Crate and ModelSpawner, the name setter only stores the string; it does not
            // trigger a definition lookup.
            SyncedModelName = LqFactory.Create<string>(Priority.Low, (Context entity) => (entity as PropSpawner).ModelName, delegate(Context entity, string value)
            {
                (entity as PropSpawner).ModelName = value;
            });
            SyncedPosition = LqFactory.Create<Microsoft.Xna.Framework.Vector3>(Priority.Low, (Context entity) => (entity as PropSpawner).Position, delegate(Context entity, Microsoft.Xna.Framework.Vector3 value)
            {
                (entity as PropSpawner).Position = value;
            });
        }

        public PropSpawner(string modelName, Microsoft.Xna.Framework.Vector3 position)
            : base(Switch.On)
        {
            ModelName = modelName;
            Position = position;
        }

        public void Resize(UpdateContext context)
        {
            // Both conditions must hold. Non-authoritative copies and names that don't resolve
            // create nothing and only destroy themselves.
            if (IsLocalAuthority && GameContext.GetCurrent().GetScreenManager().LoadOrDefault(ModelName, (string)null) != null)
            {
                // The Crate constructor loads the definition itself. The position is assigned
                // afterwards through SceneNode.Position2.
                Crate crate = new Crate(ModelName);
                (crate as SceneNode).Position2 = Position;
                AddChild(crate);
            }
            // Reached on every path, so the spawner lives for exactly one update.
            Destroy(false);
        }
    }
}
