/*
 * Ties a Station to a grid tile and a character, so the station's layout follows them while it is
 * active. Resize lays out the station once and cancels interaction menus for local workers. Each
 * Apply repeats the layout while the station reports itself active. Once the station is inactive,
 * the non-remote copy destroys the builder. The tile, station and character are network-synced by
 * three senders built in Initialize and pushed in Serialize.
 */
using System;
using Microsoft.Xna.Framework;
using Screens;
using Gameplay;

namespace Entities
{
    public sealed class StationBuilder : Scripting.Context, Layout.IScalable, Scripting.IUpdatable, Layout.IMovement
    {
        private Discord.GridPoint2 tile;

        private Screens.Station station;

        private Gameplay.Character character;

        private Profiles.Sender tileSync;

        private Profiles.Sender stationSync;

        private Profiles.Sender characterSync;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(tileSync, stationSync, characterSync, base.Slot);
        }

        public int Scale()
        {
            return 0;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The tile is a plain value and goes through LqFactory, while the station and
            // character are entity references resolved back through FindById.
            tileSync = Callbacks.LqFactory.Create<Discord.GridPoint2>(Callbacks.Priority.Low, (Scripting.Context owner) => (owner as StationBuilder).tile, delegate (Scripting.Context owner, Discord.GridPoint2 value)
            {
                (owner as StationBuilder).tile = value;
            });
            stationSync = Statistics.NetSerializers.CreateSender<Screens.Station>(Callbacks.Priority.Low, (Scripting.Context owner) => (owner as StationBuilder).station, delegate (Scripting.Context owner, Screens.Station value)
            {
                (owner as StationBuilder).station = value;
            }, new Func<int, Scripting.Context>(this.FindById));
            characterSync = Statistics.NetSerializers.CreateSender<Gameplay.Character>(Callbacks.Priority.Low, (Scripting.Context owner) => (owner as StationBuilder).character, delegate (Scripting.Context owner, Gameplay.Character value)
            {
                (owner as StationBuilder).character = value;
            }, new Func<int, Scripting.Context>(this.FindById));
        }

        public StationBuilder(Discord.GridPoint2 tile, Screens.Station station, Gameplay.Character character) : base(Scripting.Switch.On)
        {
            this.tile = tile;
            this.station = station;
            this.character = character;
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        public void Apply(Statistics.UpdateContext context)
        {
            // With no station assigned, Apply does nothing and the builder is never destroyed
            // here.
            if (station != (Scripting.Context)null)
            {
                if (station.IsActiveNow())
                {
                    // Station.UpdateLayout also activates the station on the master, so this call
                    // is what keeps it active.
                    station.UpdateLayout(this.tile, this.character);
                }
                else
                {
                    // Only the authority (not a remote copy) removes the builder, so it goes once.
                    if (!IsRemote())
                    {
                        Destroy();
                    }
                }
            }
        }

        public void Resize(Statistics.UpdateContext context)
        {
            if (station != (Scripting.Context)null)
            {
                // Lays out immediately on Resize instead of waiting for the first Apply.
                station.UpdateLayout(this.tile, this.character);
            }
            // Only local workers have their menus cancelled; remote units are left to their own
            // copies.
            foreach (Gameplay.Worker worker in context.Input.GetUnits())
            {
                if (worker.IsLocal)
                {
                    worker.GetInteractionMenu().Cancel();
                }
            }
        }
    }
}
