/*
 * Spawns falling debris once per second near a randomly picked unit of the track map, and keeps
 * the live pieces updated, drawn and pruned. Apply advances the spawn timer and steps every piece.
 * When the timer has run out it spawns a piece and restarts the timer, then drops pieces whose
 * IsExpired reports them landed and faded. Process draws each remaining piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Contracts;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Interop2;
using Layout;
using Profiles;
using Entities;
using Discord;
using Gameplay;
using Presentation;
using Game.Terrain;
namespace Components
{
    public class DebrisSpawner : ActorBase, IEntityResizer, IAnimatable, IUpdatable, IMovement
    {
        private List<FloatingDebris> debris = new List<FloatingDebris>();
        /// <summary>
        /// Restarted after each spawn, so with its 1-second length one piece appears per second of
        /// game time.
        /// </summary>
        private Countdown spawnTimer;
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.Append((Sender)Slot);
        }
        public Layer Layer()
        {
            return Scripting.Layer.Front;
        }
        public override Choice GetLayer()
        {
            return Choice.Option3;
        }
        public DebrisSpawner()
        {
            maxIntensity *= 0.8f;
            spawnTimer = new Countdown(1f, Priority.Low, (Action)null, false);
            spawnTimer.Start();
        }
        public void Apply(UpdateContext context)
        {
            spawnTimer.ApplyState(context);
            foreach (FloatingDebris item in debris)
                item.Apply(context);
            if (spawnTimer.IsExpired)
            {
                // Spawning comes after the existing pieces are stepped, so a new piece gets its
                // first Apply on the next frame.
                this.SpawnDebris(context.Input);
                spawnTimer.Start();
            }
            // Pruning runs after the spawn, but a piece added this frame has not landed, so it is
            // never removed at once.
            debris.RemoveAll((Predicate<FloatingDebris>)(item =>
            {
                return item.IsExpired();
            }));
        }
        private void SpawnDebris(TrackMap map)
        {
            // Picks one unit at random from the map's units to anchor the spawn.
            Worker worker = (Worker)GameContext.GetCurrent().GetScreenManager().PickRandom((Array)map.GetUnits().ToArray());
            GridPoint2 tile;
            // Searches for a free tile around the anchor's position, passing 5 and no filter; the
            // tile it writes out is used as is.
            map.TryFindFreeTile(((SceneNode)worker).Position2, (SceneObject)null, out tile, 5, (Func<GridPoint2, bool>)null);
            Vector3 vector3 = map.GetTileCenter(tile);
            // Starting 10 units up, a piece over a tile centre at height 0 falls at
            // FloatingDebris's 4 units per second for 2.5 seconds before it lands.
            Vector3 vecPosition = new Vector3(0, 0, 10);
            debris.Add(new FloatingDebris(vector3 + vecPosition));
        }
        public void Process(FrameContext frame)
        {
            // FloatingDebris.Remove is its drawing step: it draws the trail emitter and queues the
            // body instance.
            foreach (FloatingDebris item in debris)
                item.Remove(frame);
        }
        public void PreUpdate(FrameContext frame)
        {
        }
    }
}
