/*
 * Rebuilds, on each presentation pass, which track pieces every train on the first TrackMap is
 * bound to. For each train it walks from the head car, piece by piece, through the piece found at
 * each end point. Pieces it reaches are bound to that train. The walk stops at a piece owned by
 * another train, at an already visited piece, at a gap, or at a piece that does not face the
 * current one. Afterwards, every enabled piece that no train reached is unbound.
 */
using System.Linq;
using Callbacks;
using Components;
using Effects;
using Game.Terrain;
using Presentation;
using Protocols;
using Scripting;
using GameSession = Scripting.GameSession;

namespace Entities
{
    internal class ConnectionResolver : SingleCollectionComponent<TrackPiece>, IPresentationPass
    {
        private EntityFilter<TrackMap> maps;
        private EntityManager entities;
        private Countdown countdown = new Countdown(1.5f, Priority.Low);

        public ConnectionResolver() : base(false)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }


        public override void Attach(GameSession gameSession)
        {
            base.Attach(gameSession);
            countdown.Start();

            maps = new EntityFilter<TrackMap>(gameSession.GetEntityManager());
            entities = gameSession.GetEntityManager();
        }

        public void Present(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.GameTime elapsedTime)
        {
            if (maps.Items.Count == 0)
            {
                return;
            }

            var map = maps.Items.First();

            ResolveConnections(map);
        }

        private void ResolveConnections(TrackMap map)
        {
            // One set is shared by every train, so a piece reached by an earlier train's walk also
            // ends any later walk and is spared by the clearing loop at the end.
            var hashSet = new System.Collections.Generic.HashSet<TrackPiece>();
            foreach (Train item in map.Tracks)
            {
                item.ReleaseTracks(map);

                // Holds the piece the walk came from, so a step that would lead straight back can
                // be detected; it is null on the first step.
                TrackPiece next = null;
                var current = item.GetHeadCar();
                item.ResetState();
                hashSet.Add(current);
                while (current != null)
                {
                    var tilePos = current.EndPoint();
                    var nextGood = map.GetTrackAt(TrackMap.ToTile(tilePos));
                    var nextBad = nextGood?.ConnectedRail;
                    // A piece bound to a different train blocks the walk; a piece bound to this
                    // train or to none lets it continue.
                    if (nextBad != null && nextBad != item)
                    {
                        break;
                    }

                    // If the end point leads back to the previous piece, the current piece points
                    // the wrong way, so its ends are swapped and the lookup is repeated from the
                    // other end.
                    if (nextGood == next && nextGood != null)
                    {
                        current.SwapEnds();
                        tilePos = current.EndPoint();
                        nextGood = map.GetTrackAt(TrackMap.ToTile(tilePos));
                    }

                    // Stops on a revisit, an empty tile or a piece that does not face the current
                    // one, so a closed loop of track cannot make the walk run forever.
                    if (hashSet.Contains(nextGood) || nextGood == null || !nextGood.IsFacing(current, map))
                    {
                        break;
                    }

                    hashSet.Add(nextGood);
                    nextGood.TryPlaceRail(item, false);
                    next = current;
                    current = nextGood;

                    nextGood.SetRecursing(false);
                }

                // Only the last piece reached gets true; every piece passed through was given
                // false inside the loop.
                current?.SetRecursing(true);
            }

            foreach (var item in Items)
            {
                // Disabled pieces are left as they are; enabled pieces that no walk reached get
                // false and are unbound by passing null.
                if (!item.IsDisabled && !hashSet.Contains(item))
                {
                    item.SetRecursing(false);
                    item.TryPlaceRail(null, false);
                }
            }
        }
    }
}
