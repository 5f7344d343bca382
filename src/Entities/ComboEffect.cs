/*
 * Keeps a character laid out on a stand at a grid position. The position, stand and character are
 * synced at high priority. Apply re-lays the character while the stand is stopped and puts the
 * effect to sleep once the stand is running. Resize lays it out whenever a stand exists and
 * cancels the open interaction menus of local workers.
 */
using System;

namespace Entities
{
    public sealed class ComboEffect : Scripting.Context, Layout.IScalable, Scripting.IUpdatable, Layout.IMovement
    {
        private Discord.GridPoint2 position;
        private Screens.StandScreen stand;
        private Gameplay.Character character;
        private Profiles.Sender positionSync;
        private Profiles.Sender standSync;
        private Profiles.Sender characterSync;

        public override void Serialize(
          ref Callbacks.LqBuffer q)
        {
            q.PushAll(this.positionSync, this.standSync, this.characterSync, (Profiles.Sender)this.Slot);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Scale()
        {
            return 0;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Position is a plain value, so it is synced through LqFactory without an id lookup.
            // Stand and character are references, resolved from received ids through FindById.
            this.positionSync = Callbacks.LqFactory.Create<Discord.GridPoint2>(Callbacks.Priority.High, (Callbacks.ValueFactory<Discord.GridPoint2>)(q => (q as Entities.ComboEffect).position), (Callbacks.ItemHandler<Discord.GridPoint2>)((q, r) => (q as Entities.ComboEffect).position = r));
            this.standSync = Statistics.NetSerializers.CreateSender<Screens.StandScreen>(Callbacks.Priority.High, (Callbacks.ValueFactory<Screens.StandScreen>)(q => (q as Entities.ComboEffect).stand), (Callbacks.ItemHandler<Screens.StandScreen>)((q, r) => (q as Entities.ComboEffect).stand = r), (Func<int, Scripting.Context>)(r => this.FindById(r)));
            this.characterSync = Statistics.NetSerializers.CreateSender<Gameplay.Character>(Callbacks.Priority.High, (Callbacks.ValueFactory<Gameplay.Character>)(q => (q as Entities.ComboEffect).character), (Callbacks.ItemHandler<Gameplay.Character>)((q, r) => (q as Entities.ComboEffect).character = r), (Func<int, Scripting.Context>)(r => this.FindById(r)));
        }

        public ComboEffect(Discord.GridPoint2 q, Screens.StandScreen r, Gameplay.Character s)
          : base(Scripting.Switch.On)
        {
            this.position = q;
            this.stand = r;
            this.character = s;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        public void Apply(Statistics.UpdateContext q)
        {
            // Without a stand there is nothing to lay out, and the effect stays awake.
            if ((Scripting.Context)this.stand == (Scripting.Context)null)
              return;
            if (this.stand.IsStopped())
            {
                this.stand.Layout(this.position, this.character);
            }
            else
            {
                // A running stand ends the effect. The first Apply that finds the stand not
                // stopped puts the effect to sleep, and later calls return early.
                if (!this.IsAwake)
                  return;
                this.SetAwake(false);
            }
        }

        public void Resize(Statistics.UpdateContext q)
        {
            if ((Scripting.Context)this.stand != (Scripting.Context)null)
              this.stand.Layout(this.position, this.character);
            // Only local workers that have an interaction menu are touched. Remote units and
            // workers without a menu are skipped.
            foreach (Gameplay.Worker pk in q.Input.GetUnits())
            {
                if (pk.IsLocal && (Scripting.Context)pk.GetInteractionMenu() != (Scripting.Context)null)
                  pk.GetInteractionMenu().Cancel();
            }
        }
    }
}
