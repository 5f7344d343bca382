/*
 * Creates a one-shot particle effect from an item definition. The position, direction and model
 * name are replicated through three senders. A received name goes through LoadDefinition, which
 * destroys the spawner if the lookup fails. On its first update, Resize loads the definition's
 * model and, if that model has frames, attaches an emitter using the rain preset at the stored
 * position and velocity. The spawner then destroys itself whether or not an emitter was made.
 */
using Support;
using Protocols;
using Callbacks;
using Scripting;
using Interop2;
using Profiles;
using Layout;
using Presentation;
using Screens;
using Statistics;

namespace Components
{
    public sealed class ModelSpawner : Context, IScalable, Scripting.IUpdatable
    {
        private Sender positionSender;

        private Sender directionSender;

        private string modelName;

        private Microsoft.Xna.Framework.Vector3 position;

        private Microsoft.Xna.Framework.Vector3 direction;

        private ItemDefinition definition;

        private Sender modelNameSender;

        public int Scale()
        {
            return 0;
        }

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(positionSender, directionSender, modelNameSender, Slot);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Each sender reads and writes through a cast to ModelSpawner. Position and direction
            // are Medium priority and their setters write the fields directly.
            positionSender = LqFactory.Create<Microsoft.Xna.Framework.Vector3>(Priority.Medium, (Context entity) => (entity as ModelSpawner).position, delegate(Context entity, Microsoft.Xna.Framework.Vector3 value)
            {
                (entity as ModelSpawner).position = value;
            });
            directionSender = LqFactory.Create<Microsoft.Xna.Framework.Vector3>(Priority.Medium, (Context entity) => (entity as ModelSpawner).direction, delegate(Context entity, Microsoft.Xna.Framework.Vector3 value)
            {
                (entity as ModelSpawner).direction = value;
            });
            // The name is High priority, and its setter runs LoadDefinition rather than only
            // storing the name. A received name therefore also resolves the definition and may
            // destroy this instance.
            modelNameSender = LqFactory.Create<string>(Priority.High, (Context entity) => (entity as ModelSpawner).modelName, delegate(Context entity, string value)
            {
                (entity as ModelSpawner).LoadDefinition(value);
            });
        }

        /// <summary>
        /// Looks the name up through the screen manager with a null default. A result that is not
        /// an ItemDefinition becomes null, and the spawner is destroyed at once.
        /// </summary>
        private void LoadDefinition(string name)
        {
            modelName = name;
            definition = GameContext.GetCurrent().GetScreenManager().LoadOrDefault(name, (string)null) as ItemDefinition;
            if (definition == null)
            {
                Destroy(false);
            }
        }

        public ModelSpawner(Microsoft.Xna.Framework.Vector3 position, Microsoft.Xna.Framework.Vector3 direction, string name)
            : base(Switch.On)
        {
            // The name is stored even when it is null. In that case LoadDefinition is skipped and
            // definition stays null, so the first Resize only destroys the spawner.
            modelName = name;
            if (name != null)
            {
                LoadDefinition(name);
            }
            this.position = position;
            this.direction = direction;
        }

        public void Resize(UpdateContext context)
        {
            // This covers both a null name and a failed lookup that has not yet led to
            // destruction.
            if (definition == null)
            {
                Destroy(false);
                return;
            }
            Contracts.ModelAsset model = GameContext.GetCurrent().GetScreenManager().LoadModel(definition.Model);
            // The emitter is built only when the model exists and has at least one frame, and only
            // frame 0 is used.
            if (model != null && model.GetFrames() != null && model.GetFrames().Count > 0)
            {
                Profiles.ParticleEmitter emitter = new Profiles.ParticleEmitter(model.GetFrames()[0], Profiles.ParticleEmitter.EmitterPreset.Rain);
                emitter.Position = position;
                emitter.Velocity = direction;
                emitter.Scale = definition.Scale;
                emitter.Restart();
                // The emitter is added as a child before this spawner destroys itself on the next
                // line.
                AddChild(new Emitter(emitter, false));
            }
            Destroy(false);
        }
    }
}
