/*
 * Plays a one-shot wear effect on a terrain tile. When Resize runs, it lowers the tile's stage,
 * bursts particles from the tile's model over its cell, and then destroys itself. The constructor
 * fixes its cell and tint flag, and Initialize exposes them through two notifiers, which Serialize
 * writes together with Slot.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Discord;
using Layout;
using Profiles;
using Screens;
using Scripting;
using Statistics;
namespace Entities {
    public class EffectSprite : Context, IScalable, IUpdatable {
        private Sender positionNotifier;
        private Sender tintedNotifier;

        private GridPoint2 gridPosition;
        private bool tinted;

        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(positionNotifier, tintedNotifier, (Sender)Slot);
        }

        public override void Initialize() {
            base.Initialize();
            positionNotifier=LqFactory.Create<GridPoint2>(Priority.Medium, context => (context as EffectSprite).gridPosition, (context, value) => (context as EffectSprite).gridPosition=value);
            tintedNotifier=LqFactory.Create<bool>(Priority.Medium, context => (context as EffectSprite).tinted, (context, value) => (context as EffectSprite).tinted=value);
        }

        public EffectSprite(GridPoint2 position, bool isTinted) : base(Switch.On) {
            gridPosition=position;
            tinted=isTinted;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Scale() {
            return 1;
        }

        public void Resize(UpdateContext context) {
            WorldObject target=context.Input.GetTileAt(gridPosition);
            // An update that nobody has handled yet takes one stage off the tile before any effect
            // plays.
            if(!context.Handled)
                target.Decay();

            if(target.Model!=null) {
                Profiles.ParticleEmitter emitter=new Profiles.ParticleEmitter(target.Model, Profiles.ParticleEmitter.EmitterPreset.Burst);
                emitter.Position = context.Input.GetTileCenter(gridPosition);
                // The emitter's height follows the stage left after that decay, so a tile at stage
                // 2 gives 2 × 0.28 = 0.56.
                emitter.Scale = new Vector3(1, 1, target.Height*2);
                emitter.Restart();
                if(tinted) {
                    Vector4 tint = AssetLibrary.colorPalette[6].ToVector4();

                    emitter.fadeAction=(UpdateContext updateContext, Loader random, Contracts.Particle particle) => {
                        particle.Tint = tint;
                    }
                    ;
                    // Height is at most 4 × 0.14 = 0.56 and is read again on each pass, so this
                    // loop removes one more stage whenever any is left: at stage 2, i = 0 is below
                    // 0.28, then 1 is not.
                    for(int i=0; i<target.Height; i++)
                        target.Decay();
                }

                this.AddChild(new Emitter(emitter, false));
            }

            this.Destroy(false);
        }
    }
}
