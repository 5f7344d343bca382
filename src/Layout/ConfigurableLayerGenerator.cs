/*
 * Copies an existing level or tile map into a new base layer, stacks it in front of ExtraLayers,
 * and hands the stack to a MapGenerator driven by a configured Tower. The built map is then
 * wrapped in a LayerCopy. The base layer is sized up to the last row that holds a highlighted
 * tile. The poison and stun choices fixed in the constructor decide how the Tower is set up.
 */
using Effects;
using Components;
using System;
using System.Linq;

namespace Layout
{
    public class ConfigurableLayerGenerator : Rendering.Generator
    {
        public Rendering.ControlBase[] ExtraLayers;
        private bool usePoison;
        private bool useStun;

        public ConfigurableLayerGenerator(bool q, bool r)
        {
            usePoison = q;
            useStun = r;
        }
        /// <summary>
        /// Sets up the Tower for rank q with ammo of rank minus 2, so q = 12 gives 10. s picks
        /// poisoning, but useStun then turns poisoning and slowing off and stunning on, so stun
        /// overrides both.
        /// </summary>
        private Rendering.Tower CreateLayer(int q, Contracts.Kind r, bool s)
        {
            Rendering.Tower jk = new Rendering.Tower(q);
            jk.Level = Style;
            jk.Range = Size;
            jk.Rank = q;
            jk.SetTargetingHandler(Filter);
            jk.SetAmmo(jk.Rank - 2);
            jk.SetIsUpgrading(true);
            jk.SetIsSniping(true);
            jk.SetIsSlowing(true);
            if (s)
            {
                jk.SetIsPoisoning(true);
            }
            else
            {
                jk.SetIsPoisoning(false);
            }
            if (useStun)
            {
                jk.SetIsPoisoning(false);
                jk.SetIsSlowing(false);
                jk.SetIsStunning(true);
            }
            jk.SetIsSold(true);
            jk.State = r;
            jk.ApplyUpgrade();
            return jk;
        }
        /// <summary>
        /// q takes priority as the source of tiles and start row, and r supplies them only when q
        /// is null. r.GetHeight() is read either way, so r must not be null.
        /// </summary>
        public override Rendering.LevelBase Generate(Rendering.LevelBase q, Screens.TileMap r)
        {
            int num = 0;
            Entities.WorldObject[,] array;
            int num2 = 0;
            if (q != null)
            {
                array = q.GetTiles();
                num2 = q.GetSpawnRadius();
            }
            else
            {
                array = r.tiles;
                num2 = r.GetLayer();
            }
            int length = array.GetLength(0);
            int length2 = array.GetLength(1);
            // Each row stops scanning at its first highlighted tile, and num ends as the largest
            // row index with any highlight. Example: highlights in rows 2 and 5 give num 5 and a
            // 6-row layer.
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length2; j++)
                {
                    if (array[i, j].IsHighlighted)
                    {
                        num = Math.Max(i, num);
                        break;
                    }
                }
            }
            Rendering.ControlBase jk = new Rendering.ControlBase(num + 1, length2, true, Contracts.Kind.Option0);
            for (int k = 0; k < length; k++)
            {
                for (int l = 0; l < length2; l++)
                {
                    Entities.WorldObject nw = array[k, l];
                    if (nw.Occupant is Game.Terrain.TrackPiece)
                    {
                        jk.ScrollX(l);
                    }
                    jk.SetTile(k, l, nw);
                }
            }
            jk.IsDirty(true);
            jk.Overlay = new App.Contracts.GridBounds(Protocols.Scalar.Zero(), Protocols.Scalar.Zero());
            // Enumerable.Concat throws on a null sequence, so ExtraLayers must be set before
            // Generate runs.
            Rendering.ControlBase[] array2 = Enumerable.ToArray(Enumerable.Concat(new Rendering.ControlBase[]
            {
                jk
            }, ExtraLayers));
            Rendering.Tower jk2 = this.CreateLayer(r.GetHeight(), Kind, usePoison);
            Rendering.MapGenerator jr = new Rendering.MapGenerator(Rng.GetKey(), array2, jk2, null);
            jr.SetStartY(num2);
            ParallelMapBuilder.RunStages(jr, true);
            return new LayerCopy(jr.BuildMap());
        }
        public class LayerCopy : WeightedGrid
        {
            private WeightedGrid source;
            /// <summary>
            /// The copy always reports itself terminal.
            /// </summary>
            public override bool IsTerminal()
            {
                return true;
            }
            /// <summary>
            /// Copies the built map's grid, theme, spawn radius and entities, then stamps each
            /// tile's Position3 with its own column and row so that positions match the copy's
            /// indices.
            /// </summary>
            public LayerCopy(WeightedGrid q) : base(q.GetTheme(), q.GetColumns(), q.GetRows(), 0)
            {
                source = q;
                SetTiles(source.GetTiles());
                SetTheme(source.GetTheme());
                Limit = source.GetSpawnRadius();
                SetEntities(source.GetEntities());
                Tiles = source.Tiles;
                SetEntities(source.GetSpawnPoints());
                for (int i = 0; i < GetColumns(); i++)
                {
                    for (int j = 0; j < GetRows(); j++)
                    {
                        GetTiles()[i, j].Position3 = (Discord.GridPoint2)PairFactory.Create(i, j);
                    }
                }
            }
        }
    }
}
